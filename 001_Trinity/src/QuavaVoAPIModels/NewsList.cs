// The game's web API data model: reply to news.
using System.Collections.Generic;

namespace QuavaVoAPIModels
{
    public class NewsList : EndApiResponse
    {
        public List<NewsItem> NewsItems;
    }
}
