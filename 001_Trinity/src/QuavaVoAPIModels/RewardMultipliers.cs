// The game's web API data model: multipliers applied to the match rewards.
namespace QuavaVoAPIModels
{
    public class RewardMultipliers
    {
        public float IGC = 1f;
        public float XP = 1f;
    }
}
