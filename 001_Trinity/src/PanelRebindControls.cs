/*
 * Rebind-controls panel whose callbacks reset all cInput bindings to defaults or dismiss its own
 * UIPanel.
 */
using UnityEngine;

public class PanelRebindControls : PanelUtility
{
	
	public override void Start()
	{
	}
	
	
	#region CALLBACK_FUNCTIONS
	
	private void DefaultsButtonPressed()
	{
		cInput.ResetInputs();
	}
	
	private void OnDismissPressed()
	{
		// dismiss ourselves
		if( m_MyUIPanel != null )
			m_MyUIPanel.Dismiss();
	}			
	
	#endregion CALLBACK_FUNCTIONS
}
