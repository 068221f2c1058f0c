// Enumerations of the web API's values used by the game.
public class QuavaVoAPIEnums
{
	// Honor option IDs (the Honor entries of Constants.Options).
	public enum Honors
	{
		HONOR_FRIENDLY = (int)Constants.Options.HonorFriendly,
		HONOR_TEAMWORK = (int)Constants.Options.HonorTeamwork,
		HONOR_HELPFUL = (int)Constants.Options.HonorHelpful,
		HONOR_OPPONENT = (int)Constants.Options.HonorOpponent,
	}
}
