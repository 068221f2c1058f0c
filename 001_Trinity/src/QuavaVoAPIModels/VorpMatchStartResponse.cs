// The game's web API data model: reply to metrics/dragon/startmatch.
namespace QuavaVoAPIModels
{
    public class VorpMatchStartResponse : EndApiResponse
    {
        public int MatchID;
    }
}
