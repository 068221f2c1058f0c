// The game's web API data model: the option IDs a user may not post to the social stream now.
using System.Collections.Generic;

namespace QuavaVoAPIModels
{
    public class UserStreamLockouts : List<int>
    {
    }
}
