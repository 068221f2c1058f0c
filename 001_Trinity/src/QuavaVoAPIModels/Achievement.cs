// The game's web API data model: a player's standing on one achievement option.
using System;

namespace QuavaVoAPIModels
{
    public class Achievement
    {
        public int OptionID;
        public bool IsUnlocked;
        public bool IsRepeatable;
        public int Unlocks;
        public float Progress;
        public DateTime? DateObtained;
    }
}
