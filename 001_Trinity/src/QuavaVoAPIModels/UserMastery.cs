// The game's web API data model: the user's mastery XP on one option.
namespace QuavaVoAPIModels
{
    public class UserMastery
    {
        public int OptionID;
        public int XP;
    }
}
