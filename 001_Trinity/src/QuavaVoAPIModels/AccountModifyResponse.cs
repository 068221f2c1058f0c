// The game's web API data model: reply to account/modify.
namespace QuavaVoAPIModels
{
    public class AccountModifyResponse : EndApiResponse
    {
        public UserRecord UserInfo;
        public bool DidLevelUp;
    }
}
