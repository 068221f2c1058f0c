// The game's web API data model: the XP needed for one level.
namespace QuavaVoAPIModels
{
    public class GameLevel
    {
        public short Lvl;
        public int XP;
    }
}
