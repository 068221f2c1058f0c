// The game's web API data model: one friend from friends.
namespace QuavaVoAPIModels
{
    public class FriendRecord
    {
        public long EndAccountID;
        public string PlatformUserID;
        public string PlatformUserID2;
        public string Handle;
        public string FirstName;
        public string LastName;
        public string Locale;
        public string ImageUrl;
        public bool IsAppUser;
        public bool IsFriend;
        public bool IsNeighborOnly;
    }
}
