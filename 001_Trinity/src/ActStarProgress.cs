/*
 * Shows an act's earned stars against its possible stars on the SpriteText on the same object.
 * Start passes control to ProcessText, which reschedules itself with a zero-delay Invoke until
 * both the act option and the loaded user are available. It then writes the string that
 * GetStarCountString builds from GetStarCounts.
 */
using UnityEngine;

[RequireComponent(typeof(SpriteText))]
public class ActStarProgress : MonoBehaviour {

	public int m_ActNumber;
	
	public void Start() {
		// A negative act number leaves the text as authored and never polls.
		if(m_ActNumber<0) return;
		ProcessText();
	}
	
	private void ProcessText() {
		QuavaVoAPIModels.Option actOption	= QuavaVoAPIUtilities.GetActOption(m_ActNumber);
		if(null==actOption) {
			// A zero-delay Invoke runs again on a later frame, so this keeps polling until the
			// option exists.
			Invoke("ProcessText",0.0f);
			return;
		}
		
		bool isUserLoaded 					= false;
		Messenger<bool>.BroadcastToAllListeners("EndAPI:IsUserLoaded",ref isUserLoaded);
		if(false==isUserLoaded) {
			Invoke("ProcessText",0.0f);
			return;
		}
		
		string text							= ActStarProgress.GetStarCountString(actOption);
		SpriteText spriteText				= GetComponent<SpriteText>();
		// Assigns only when the text differs, so an unchanged count causes no text update.
		if(null!=spriteText && spriteText.Text!=text) {
			spriteText.Text					= text;
		}
	}
	
	public static void GetStarCounts(QuavaVoAPIModels.Option actOption, out int curStars, out int maxStars) {
		curStars								= maxStars = 0;
		if(null!=actOption && null!=actOption.Children) {
			// int.Parse throws if the option's "act" extra is missing or not numeric.
			int actNumber						= int.Parse(actOption.GetExtra("act"));
			foreach (QuavaVoAPIModels.Option	stageOption in actOption.Children.Values) {
				if("stage"!=stageOption.Type) continue;
				QuavaVoAPIModels.UserOption userStageOption	= stageOption.GetSiblingValues(stageOption.OptionID);
				if(null!=userStageOption) {
					StageProgress progress					= userStageOption.DeserializeData<StageProgress>();
					if(null!=progress) {
						curStars							+= progress.TotalCount();
					}
				}
				// The maximum grows for every stage child, whether or not the user has progress on
				// it; for example 3 difficulties times 4 challenges adds 12 per stage.
				maxStars								+= QuavaVoAPIUtilities.GetNumDifficulties(actNumber)*QuavaVoAPIUtilities.GetNumChallenges(actNumber);
			}
		}
	}
	
	public static string GetStarCountString(QuavaVoAPIModels.Option actOption) {
		int curStars, maxStars;
		GetStarCounts(actOption, out curStars, out maxStars);
		// With no stage children maxStars stays 0, and "---" is shown instead of "0/0".
		string starCountString					= maxStars>0 ? curStars.ToString()+"/"+maxStars.ToString() : "---";
		return starCountString;
	}
}
