public partial class MetricsManager
{
	/// <summary>
	/// Tally for one achievement: number of unlocks and their summed IGC reward.
	/// </summary>
	public class UnlockedAchievement
	{
		public int OptionID;

		public int Count = 1;

		public int IgcValue;
	}
}
