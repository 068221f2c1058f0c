// The game's web API data model: the social requests a user sent lately, by request ID.
using System.Collections.Generic;

namespace QuavaVoAPIModels
{
    public class UserRecentRequests : Dictionary<string, string[]>
    {
    }
}
