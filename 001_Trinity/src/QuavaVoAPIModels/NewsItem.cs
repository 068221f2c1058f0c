// The game's web API data model: one news entry.
namespace QuavaVoAPIModels
{
    public class NewsItem
    {
        public int NewsID;
        public string Subject;
        public string Summary;
        public string Body;
        public string Image;
        public string Extra;
    }
}
