// The game's web API data model: the user's currency and how prices are written in it.
namespace QuavaVoAPIModels
{
    public class Currency
    {
        public string Code;
        public string Symbol;
        public string Format;
        public int MinorUnit;
    }
}
