// The game's web API data model: the changes found when new options arrive.
using System.Collections.Generic;

namespace QuavaVoAPIModels
{
    public class UserOptionUpdateList
    {
        public List<UserOptionUpdate> Updates = new List<UserOptionUpdate>();
    }
}
