// The game's web API data model: reply to account/getsocialrequests.
namespace QuavaVoAPIModels
{
    public class GetSocialRequestsResponse : EndApiResponse
    {
        public SocialRequest[] SocialRequests;
    }
}
