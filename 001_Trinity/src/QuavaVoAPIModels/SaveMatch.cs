// The game's web API data model: a finished match sent to metrics/dragon/savematch.
using System.Collections.Generic;

namespace QuavaVoAPIModels
{
    public class SaveMatch
    {
        public long MatchID;
        public int Length;
        public int WinningTeam;
        public bool Conceded;
        public List<SaveMatchPlayer> Players = new List<SaveMatchPlayer>();
    }
}
