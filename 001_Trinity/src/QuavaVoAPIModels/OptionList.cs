// The game's web API data model: reply to options (the catalogue).
namespace QuavaVoAPIModels
{
    public class OptionList : EndApiResponse
    {
        public Option[] Options;
    }
}
