public partial class MetricsManager
{
	/// <summary>
	/// Metric event names; implicit ordinals run 0 (LeftMatch) through 10 (Party_Left).
	/// </summary>
	public enum MetricKeys
	{
		LeftMatch,
		Solo_JoinLobby,
		Solo_StartMatch,
		Solo_LeaveMatch,
		Solo_FinishMatch,
		Queue_Joined,
		Queue_Left,
		Room_Joined,
		Room_Left,
		Party_Joined,
		Party_Left
	}
}
