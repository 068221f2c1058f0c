// The game's web API data model: reply to adventure/stagechest.
namespace QuavaVoAPIModels
{
    public class StageChestResponse : EndApiResponse
    {
        public bool AlreadyOpened;
        public int[] RewardOptionIDs;
    }
}
