// The game's web API data model: reply to games/dragon/playerstats.
namespace QuavaVoAPIModels
{
    public class PlayerStatsResponse : EndApiResponse
    {
        public PlayerStats Stats;
    }
}
