// The game's web API data model: one player of a match's teams.
namespace QuavaVoAPIModels
{
    public class MatchPlayer
    {
        public string Handle;
        public string ImageUrl;
        public int MatchRank;
        public int Lvl;
        public int Score;
        public int KillsStructures;
        public int KillsPlayer;
        public int DeathsTotal;
        public int ShipOptionID;
        public int WeaponOptionID;
    }
}
