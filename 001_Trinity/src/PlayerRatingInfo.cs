public partial class MetricsManager
{
	/// <summary>
	/// Working state for one player in CalculateAndApplyRatings: blended rating, split weight,
	/// unrounded and final delta.
	/// </summary>
	private class PlayerRatingInfo
	{
		public QuavaVoAPIModels.UserRecord userInfo;

		public PlayerNode playerNode;

		public bool leaver;

		public int rating;

		public float ratingPortion;

		public float ratingDeltaPreRounding;

		public int ratingDelta;

		public float connectionPercent = 1f;
	}
}
