// The game's web API data model: reply carrying a user's options.
using System.Collections.Generic;

namespace QuavaVoAPIModels
{
    public class UserOptionsResponse : EndApiResponse
    {
        public List<UserOption> UserOptions;
    }
}
