// The game's web API data model: reply to games/dragon/leaderboard.
namespace QuavaVoAPIModels
{
    public class LeaderboardResponse : EndApiResponse
    {
        public Leader[] Leaders;
    }
}
