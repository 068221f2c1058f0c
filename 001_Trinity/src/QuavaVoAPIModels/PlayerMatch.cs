// The game's web API data model: one match of a player's history.
using System;

namespace QuavaVoAPIModels
{
    public class PlayerMatch
    {
        public long MatchID;
        public DateTime TimeEnded;
        public int MatchLength;
        public int Team0Players;
        public int Team1Players;
        public int Team;
        public int WinningTeam;
        public bool Conceded;
        public int Score;
        public int KillsPlayer;
        public int DeathsTotal;
        public int RewardOptionID;
        public int Igc;
    }
}
