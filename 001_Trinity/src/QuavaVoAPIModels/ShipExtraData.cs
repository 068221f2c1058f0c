// The game's web API data model: the JSON Data of a dragon's user option.
using System;

namespace QuavaVoAPIModels
{
    public class ShipExtraData
    {
        public DateTime AdventureLastUsed;
        public DateTime AdventureRestingFinished;
    }
}
