// The game's web API data model: reply to games/dragon/playermatches.
namespace QuavaVoAPIModels
{
    public class PlayerMatchesResponse : EndApiResponse
    {
        public PlayerMatch[] Matches;
    }
}
