// The game's web API data model: what account/create is sent.
namespace QuavaVoAPIModels
{
    public class CreateAccountRequest
    {
        public string PlatformUserID;
        public string PlatformUserID2;
        public string UserToken;
        public string Handle;
        public string ImageUrl;
        public bool GetRecord;
        public int? TimezoneOffset;
        public string Locale;
        public string Email;
        public string IpAddress;
    }
}
