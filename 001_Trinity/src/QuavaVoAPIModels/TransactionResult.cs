// The game's web API data model: what a transaction unlocked, keyed "optionID#parentID" with counts.
using System.Collections.Generic;

namespace QuavaVoAPIModels
{
    public class TransactionResult
    {
        public Dictionary<string, int> Unlocks;
        public Dictionary<string, int> Unlocked;
    }
}
