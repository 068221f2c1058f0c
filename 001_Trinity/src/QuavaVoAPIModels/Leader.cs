// The game's web API data model: one leaderboard row.
namespace QuavaVoAPIModels
{
    public class Leader
    {
        public int Rank;
        public string Handle;
        public int Rating;
    }
}
