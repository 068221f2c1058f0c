// The game's web API data model: reply to games/dragon/playerachievements.
using System.Collections.Generic;

namespace QuavaVoAPIModels
{
    public class PlayerAchievementsResponse : EndApiResponse
    {
        public List<Achievement> Achievements;
    }
}
