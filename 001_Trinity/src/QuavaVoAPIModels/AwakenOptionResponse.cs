// The game's web API data model: reply to adventure/(Request)AwakeRestingOption.
namespace QuavaVoAPIModels
{
    public class AwakenOptionResponse : EndApiResponse
    {
        public int OptionIDAwoken;
    }
}
