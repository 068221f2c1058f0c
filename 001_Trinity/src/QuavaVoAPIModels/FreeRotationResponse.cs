// The game's web API data model: reply to games/dragon/freerotation.
namespace QuavaVoAPIModels
{
    public class FreeRotationResponse : EndApiResponse
    {
        public int[] ThisWeek;
        public int[] LastWeek;
    }
}
