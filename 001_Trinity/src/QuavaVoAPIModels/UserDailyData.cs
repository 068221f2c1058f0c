// The game's web API data model: the user's daily reward run (kept in the option's Data).
using System;

namespace QuavaVoAPIModels
{
    public class UserDailyData
    {
        public int Days;
        public DateTime? Last;
    }
}
