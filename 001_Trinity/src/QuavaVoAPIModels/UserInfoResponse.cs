// The game's web API data model: reply to account (the account record and the lists asked for).
using System.Collections.Generic;

namespace QuavaVoAPIModels
{
    public class UserInfoResponse : EndApiResponse
    {
        public UserRecord UserInfo;
        public List<UserOption> UserOptions;
        public List<UserMastery> UserMasteries;
        public List<UserAppointment> UserAppointments;
        public UserRecentRequests UserRecentRequests;
        public UserStreamLockouts UserStreamLockouts;
        public List<UserDiscipline> UserDisciplines;
        public List<UserForgeLoadout> UserForgeLoadouts;
    }
}
