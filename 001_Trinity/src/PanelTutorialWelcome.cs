using UnityEngine;

public class PanelTutorialWelcome : PanelUtility
{
	// Which page of the tutorial to preview AFTER showing the Welcome panel
	public int m_PreviewDragon;
	public int m_PreviewWeapon;
	public int m_PreviewAvatar;
	// Preview these skins (note: must be preceded by setting a dragon, weapon, or avatar)
	public int m_PreviewDragonSkin = -1;
	public int m_PreviewWeaponSkin = -1;
	public int m_PreviewAvatarSkin = -1;
	
	public BasicEffect	m_EffectOnBringIn;
	
	public override void OnBringInStart(EZTransition EZTFinished)
	{
		base.OnBringInStart(EZTFinished);
		
		if (m_EffectOnBringIn != null)
		{
			BasicEffect.PlayEffect(gameObject, m_EffectOnBringIn);
		}
	}
	
	private void Skip()
	{
		// Prompt first to ensure they really want to skip
		MonoBehaviour callee = this;
        // The message box calls Skip_Confirm by name, so renaming that method breaks confirmation.
        string callback = "Skip_Confirm";
        string callbackArg = "";
        string messageKey = "MessageBox_TutorialSkip";
		Messenger<string, MonoBehaviour, string, string>.BroadcastToAllListeners("MessageBox", ref messageKey, ref callee, ref callback, ref callbackArg);		
	}
	
	private void Skip_Confirm()
	{
		// Broadcast before the scene load, while this scene's listeners still exist.
		Messenger.BroadcastToAllListeners("MarkTutorialComplete");
		
    	Debug.Log("Skipping Tutorial - Loading Main Menu");
    	UserPressedExit.LoadScene("Zone-Startup");
	}
}
