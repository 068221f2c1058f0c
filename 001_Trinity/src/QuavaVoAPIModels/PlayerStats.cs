// The game's web API data model: a player's totals.
namespace QuavaVoAPIModels
{
    public class PlayerStats
    {
        public long EndAccountID;
        /// <summary>
        /// Counts over all the player's matches.
        /// </summary>
        public int Matches;
        public int Wins;
        public int Leaves;
        public int AfkScore;
        /// <summary>
        /// A long holds totals beyond int's 2,147,483,647.
        /// </summary>
        public long TotalScore;
        public double WinRatio;
        public double KdRatio;
        public double AvgScore;
        public int KillsPlayer;
        public int KillsStructures;
        public int KillsAI;
        public int AssistsPlayer;
        public int AssistsStructures;
        public int AssistsAI;
        public int DeathsPlayer;
        public int DeathsStructures;
        public int DeathsAI;
    }
}
