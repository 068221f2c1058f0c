using UnityEngine;

public class PanelAlerts : PanelUtility
{
	public GameObject[] positiveObjects;
	public GameObject[] negativeObjects;

  	public SpriteText[] displayText;

	Alert currentAlert;
    int localTeam = -1;

	
	/// <summary>
	/// Local team is queried again on every alert, so a team change since the last alert is picked
	/// up; it stays at its last value if no listener answers.
	/// </summary>
	public void SetAlert(Alert NewAlert)
	{
        Messenger<int>.BroadcastToAllListeners(MsgKeys.GetLocalTeam, ref localTeam);

        currentAlert = NewAlert;
        
		RefreshControls();
		
		// just always play the team-independent effect on the panel
		BasicEffect.PlayEffect(gameObject, currentAlert.displayEffect);

		// A teamID of -1 marks an alert for everyone and is treated as friendly, the same test
		// RefreshControls uses to pick the text.
		if (currentAlert.teamID == localTeam || currentAlert.teamID == -1)
		{
			// friendly team on the panel
			
			if (null != currentAlert.audioEffectFriendly)
			{
				// prefab has an audio effect to play for the local team
				BasicEffect.PlayEffect(gameObject, currentAlert.audioEffectFriendly);
			}

			// show the controls based on if the alert is positive for the local team
			ShowObjects(currentAlert.isPositiveForTeam);
		}
		else
		{
            // enemy team on the panel
            
			if (null != currentAlert.audioEffectEnemy)
			{
				// the prefab has an audio effect for the enemy team
				BasicEffect.PlayEffect(gameObject, currentAlert.audioEffectEnemy);
			}
			
			// show the controls for the opposite setting that the alert 
			//  is positive for the local team
			ShowObjects(!currentAlert.isPositiveForTeam);
		}
	}


	public void RefreshControls()
	{
		// set the text to the one for the local team or enemy team
		foreach (var text in displayText)
		{
			if (null == text)
			{
				continue;
			}

            string newText = (currentAlert.teamID == localTeam || currentAlert.teamID == -1)
                ? currentAlert.FriendlyText
                : currentAlert.EnemyText;

            if (text.Text != newText)
            {
                Utilities.UpdateTextOnParentAndChildren(text, newText, false);
            }
		}
	}

	



	
	
	/// <summary>
	/// Positive and negative sets are always switched in opposite directions, so one set renders
	/// while the other is hidden.
	/// </summary>
	protected void ShowObjects(bool positive)
	{
		foreach (var obj in positiveObjects)
		{
			SetRenderRecursively(obj, positive);
		}
		
		foreach (var obj in negativeObjects)
		{
			SetRenderRecursively(obj, !positive);
		}
	}
	
	protected void SetRenderRecursively(GameObject obj, bool enabled)
	{
		// Entries in both arrays must be non-null; unlike displayText, they are not checked.
		var renderers = obj.GetComponentsInChildren<Renderer>(obj);
		foreach (var rend in renderers)
		{
			rend.enabled = enabled;
		}
	}
}
