// The game's web API data model: reply to adventure/stagecomplete.
namespace QuavaVoAPIModels
{
    public class StageCompleteResponse : EndApiResponse
    {
        public bool AlreadyComplete;
        public int IgcReward;
        public int XpReward;
        public int ExtraIgc;
        public int[] ExtraRewards;
        public string UpdatedData;
    }
}
