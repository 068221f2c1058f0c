using UnityEngine;

/// <summary>
/// Add any scripted behavior to this component and it can be 'used'.
/// Using the item first checks to see if the player can use it.
/// 
/// ***SEE THE INSPECTOR FOR ESPLANTIONS OF SELECTED FIELDS***
/// </summary>
public class QuavaVoAPIUsuableItem : MonoBehaviour {


	#region MEMBER VARIABLES
	#region CONFIGURATION
	/// <summary>
	/// The QuavaVo API Option ID associated with this item.
	/// </summary>
	public int m_OptionID				= -1;
	
	/// <summary>
	/// The parent QuavaVo API Option ID associated with this item (full collection) - this is optional.
	/// </summary>
	public int m_ParentOptionID;

	/// <summary>
	/// The message that this component sends to check to see if it can be used.  A false return value from this message will block usage.
	/// </summary>
	public string m_UseConditionCheckMessage;

	/// <summary>
	/// The message that this component sends when the item is used - can be empty for only saving back the used item to the server.
	/// </summary>
	public string m_UseMessage;

	/// <summary>
	/// Should the item's id be sent with the use message
	/// </summary>
	public bool m_SendOptionIDWithUseMessage;

	/// <summary>
	/// The message that this component sends when the item failed to be used - can be empty.
	/// </summary>
	public string m_UseFailMessage;

	/// <summary>
	/// Should the item's id be sent with the use fail message
	/// </summary>
	public bool m_SendOptionIDWithUseFailMessage;
	
	/// <summary>
	/// The effect to play when this item is used - can be none
	/// </summary>
	public BasicEffect m_UseBasicEffect;
	#endregion CONFIGURATION
	#endregion MEMBER VARIABLES

	#region UNITY MESSAGES
	/// <summary>
	/// Awake this instance - set up any needed references.
	/// </summary>
	public virtual void Awake() {}

	/// <summary>
	/// Called before the first frame update.
	/// </summary>
	public virtual void Start() {}

	/// <summary>
	/// Calls when this instance becomes enabled and active.
	/// </summary>
	public virtual void OnEnable() {}

	/// <summary>
	/// Calls when this instance becomes disabled or inactive.
	/// </summary>
	public virtual void OnDisable() {}

	/// <summary>
	/// Updates this instance.
	/// </summary>
	public virtual void Update() {}
	#endregion UNITY MESSAGES

	#region PRIVATE METHODS
	/// <summary>
	/// Attempts to use the item.
	/// </summary>
	/// <returns><c>true</c>, if use was successful, <c>false</c> otherwise.</returns>
	protected virtual bool AttemptToUse()
	{
		//check for permission
		QuavaVoAPIModels.Option opt;
		// Ownership is checked first, then the optional condition message. On failure nothing is
		// consumed or saved, and only the fail message goes out.
		if(!QuavaVoAPIUtilities.GetCanUseOption(m_OptionID, m_UseConditionCheckMessage, out opt))
		{
			if(m_SendOptionIDWithUseFailMessage)
			{
				int optionId = m_OptionID;
				// The payload is passed by ref, so the id is copied to a local and a listener that
				// changes it cannot alter m_OptionID.
				Messenger<int>.BroadcastToAllListeners(m_UseFailMessage, ref optionId);
			}
			else
			{
				Messenger.BroadcastToAllListeners(m_UseFailMessage);
			}
			return false;
		}
		
		//decrement API * repeatable
		if(opt.IsRepeatable)
		{
			// Only repeatable options lose a count on use; others stay owned after use. The save
			// broadcast follows so the decrement is sent on.
			QuavaVoAPIUtilities.DecrementOptionCount(m_OptionID);
			QuavaVoAPIUtilities.SaveOptions();
		}
		
		//effect
		BasicEffect.PlayEffect(gameObject, m_UseBasicEffect);
		
		//send message
		if(m_UseMessage != string.Empty)
		{
			// Reached only when a use message is set. With an empty message the item is still
			// consumed, saved and its effect played.
			if(m_SendOptionIDWithUseMessage)
			{
				int optionId = m_OptionID;
				Messenger<int>.BroadcastToAllListeners(m_UseMessage, ref optionId);
			}
			else
			{
				Messenger.BroadcastToAllListeners(m_UseMessage);
			}
		}
		
		// Effect and listeners have already run by the time the caller sees true.
		return true;
	}
	#endregion PRIVATE METHODS
}
