// The game's web API data model: one player of a SaveMatch.
namespace QuavaVoAPIModels
{
    public class SaveMatchPlayer
    {
        public long ID;
        public string Handle;
        /// <summary>
        /// Byte fields hold 0–255 and short fields −32768 to 32767, so larger values do not fit.
        /// </summary>
        public short Team;
        public bool IsBot;
        public int Ship;
        public int Weapon;
        public byte ShipMastery;
        public byte WeaponMastery;
        public short Rank;
        public byte Lvl;
        public short Rating;
        public short RatingDelta;
        public int Score;
        public short Afk;
        public short Speedhacks;
        public short AvgLatency;
        public int Igc;
        public int Xp;
        public MetricsManager.MetricsData Metrics;
    }
}
