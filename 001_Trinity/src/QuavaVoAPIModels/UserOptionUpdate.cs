// The game's web API data model: one change to a user's option found when new options arrive.
namespace QuavaVoAPIModels
{
    public class UserOptionUpdate
    {
        public UserOption UserOption;
        public int CountDelta;
        public bool ProgressChanged;
        public bool UnlockChanged;
    }
}
