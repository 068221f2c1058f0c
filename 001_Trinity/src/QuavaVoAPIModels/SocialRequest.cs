// The game's web API data model: a social request as the API stores it (data is JSON).
namespace QuavaVoAPIModels
{
    public class SocialRequest
    {
        public string requestID;
        public string from;
        public string title;
        public string message;
        public Constants.SocialRequestType type;
        public string data;
    }
}
