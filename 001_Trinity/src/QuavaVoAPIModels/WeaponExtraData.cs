// The game's web API data model: the JSON Data of a weapon's user option.
using System;

namespace QuavaVoAPIModels
{
    public class WeaponExtraData
    {
        public DateTime AdventureLastUsed;
        public DateTime AdventureRestingFinished;
    }
}
