// The game's web API data model: reply to adventure/stagecontinue.
namespace QuavaVoAPIModels
{
    public class StageContinueResponse : EndApiResponse
    {
    }
}
