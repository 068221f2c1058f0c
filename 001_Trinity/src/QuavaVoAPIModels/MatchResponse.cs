// The game's web API data model: reply to games/dragon/match.
namespace QuavaVoAPIModels
{
    public class MatchResponse : EndApiResponse
    {
        public PlayerMatch Match;
        public MatchPlayer[] Team0;
        public MatchPlayer[] Team1;
    }
}
