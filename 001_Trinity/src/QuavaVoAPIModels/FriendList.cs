// The game's web API data model: reply to friends.
using System.Collections.Generic;

namespace QuavaVoAPIModels
{
    public class FriendList : EndApiResponse
    {
        public List<FriendRecord> FriendInfo;
    }
}
