// The game's web API data model: reply to forge/forgeoption.
namespace QuavaVoAPIModels
{
    public class ForgeOptionResponse : EndApiResponse
    {
        public int NewCount;
    }
}
