// The game's web API data model: the user's saved forge loadout of one option.
namespace QuavaVoAPIModels
{
    public class UserForgeLoadout
    {
        public int OptionID;
        public string Loadout;
    }
}
