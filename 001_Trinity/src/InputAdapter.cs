using UnityEngine;
using System.Collections.Generic;

public class InputAdapter : MonoBehaviour {	
	public enum InputType
	{
	    Input_CTM,
	    Input_Legacy,
		Input_Joystick,
	};
	
	protected static InputAdapter sm_This = null;

	/// <summary>
	/// The mode stays CTM until SetCurrentInputMode is called. It is static, so it is shared by
	/// every caller.
	/// </summary>
	static InputType m_CurrentInputType = InputType.Input_CTM;

	/// <summary>
	/// These static maps are shared by all instances and outlive scene changes. Each map holds one
	/// binding string per KeyBindID.
	/// </summary>
	protected static Dictionary< Constants.KeyBindID, string > sm_KeyCTMBindIDs = new Dictionary<Constants.KeyBindID, string>();
	protected static Dictionary< Constants.KeyBindID, string > sm_KeyLegacyBindIDs = new Dictionary<Constants.KeyBindID, string>();
	protected static Dictionary< Constants.KeyBindID, string > sm_KeyJoystickBindIDs = new Dictionary<Constants.KeyBindID, string>();
	
	//================================
	// MonoBehaviour Methods
	//================================
	void Awake () 
	{
		// singleton check
	 	if ( null != sm_This )
		{
			// A later copy is destroyed at once, so only the first instance is kept across scene
			// loads.
			DestroyImmediate( gameObject );
			return;
		}
	
		sm_This = this;
        DontDestroyOnLoad( gameObject );
	}
	
	//================================
	// Public Generic Methods
	//================================
	
	/// <summary>
	/// Provide an input (keyboard) the type, the enum id and the ascii string which is the label of the input.
	/// </summary>
	/// <param name='keyBindType'>
	/// Key bind type.
	/// </param>
	/// <param name='keyID'>
	/// Key ID.
	/// </param>
	/// <param name='keyName'>
	/// Key name.
	/// </param>
	public static void AddKeyName(InputType keyBindType, Constants.KeyBindID keyID, string keyName )
	{
		// Dictionary.Add throws if keyID is already bound for this type, so an existing name is
		// never replaced.
		switch(keyBindType)
		{
		case InputType.Input_CTM:
		{
			sm_KeyCTMBindIDs.Add( keyID, keyName );
		}
		break;
		
		case InputType.Input_Joystick:
		{
			sm_KeyJoystickBindIDs.Add( keyID, keyName );
		}
		break;
		
		case InputType.Input_Legacy:
		{
			sm_KeyLegacyBindIDs.Add( keyID, keyName );
		}
		break;
		}
	}
	
	
	/// <summary>
	/// Returns true during the frame the user pressed down the virtual button defined using the KeyBindID.
	/// </summary>
	/// <returns>
	/// <c>true</c>, if key down was gotten, <c>false</c> otherwise.
	/// </returns>
	/// <param name='keyID'>
	/// Key ID.
	/// </param>
	public static bool GetKeyDown(Constants.KeyBindID keyID)
    {
		string inputString = string.Empty;
		
		bool inputPressed = false;
		
		// Joystick bindings are read in every mode. A keyboard map is read only when its mode is
		// current and nothing has registered yet. In Input_Joystick mode only the joystick map is
		// used.
		if( sm_KeyJoystickBindIDs.TryGetValue( keyID, out inputString ) )
		{
			inputPressed = cInput.GetKeyDown( inputString );
		}
		
		if( inputPressed == false && sm_KeyCTMBindIDs.TryGetValue( keyID, out inputString ) && m_CurrentInputType == InputType.Input_CTM )
		{
			inputPressed = cInput.GetKeyDown( inputString );
		}
		
		if( inputPressed == false && sm_KeyLegacyBindIDs.TryGetValue( keyID, out inputString ) && m_CurrentInputType == InputType.Input_Legacy )
		{
			inputPressed = cInput.GetKeyDown( inputString );
		}
		
		return inputPressed;
    }
	
	/// <summary>
	/// Returns true during the frame the user releases the virtual button defined using the KeyBindID.
	/// </summary>
	/// <returns>
	/// <c>true</c>, if key up was gotten, <c>false</c> otherwise.
	/// </returns>
	/// <param name='keyID'>
	/// Key ID.
	/// </param>
	public static bool GetKeyUp(Constants.KeyBindID keyID)
	{
		string inputString = string.Empty;
		
		bool inputPressed = false;
		
		// This uses the same order as GetKeyDown: joystick first, then the map for the current
		// mode.
		if( sm_KeyJoystickBindIDs.TryGetValue( keyID, out inputString ) )
		{
			inputPressed = cInput.GetKeyUp( inputString );
		}
		
		if( inputPressed == false && sm_KeyCTMBindIDs.TryGetValue( keyID, out inputString ) && m_CurrentInputType == InputType.Input_CTM  )
		{
			inputPressed = cInput.GetKeyUp( inputString );
		}
		
		if( inputPressed == false && sm_KeyLegacyBindIDs.TryGetValue( keyID, out inputString ) && m_CurrentInputType == InputType.Input_Legacy )
		{
			inputPressed = cInput.GetKeyUp( inputString );
		}
		
		return inputPressed;
	}
	
	/// <summary>
	/// Returns true while the user holds down the virtual button defined using the KeyBindID.	
	/// </summary>
	/// <returns>
	/// <c>true</c>, if key was gotten, <c>false</c> otherwise.
	/// </returns>
	/// <param name='keyID'>
	/// Key ID.
	/// </param>
	public static bool GetKey(Constants.KeyBindID keyID)
	{
		string inputString = string.Empty;
		
		bool inputPressed = false;
		
		// This uses the same order as GetKeyDown: joystick first, then the map for the current
		// mode.
		if( sm_KeyJoystickBindIDs.TryGetValue( keyID, out inputString ) )
		{
			inputPressed = cInput.GetKey( inputString );
		}
		
		if( inputPressed == false && sm_KeyCTMBindIDs.TryGetValue( keyID, out inputString ) && m_CurrentInputType == InputType.Input_CTM  )
		{
			inputPressed = cInput.GetKey( inputString );
		}
		
		if( inputPressed == false && sm_KeyLegacyBindIDs.TryGetValue( keyID, out inputString ) && m_CurrentInputType == InputType.Input_Legacy )
		{
			inputPressed = cInput.GetKey( inputString );
		}
		
		return inputPressed;
	}
	
	/// <summary>
	/// Gets the current axis value of the virtual button represented by the KeyBindID.
	/// </summary>
	/// <returns>
	/// The axis.
	/// </returns>
	/// <param name='keyID'>
	/// Key ID.
	/// </param>
	public static float GetAxis(Constants.KeyBindID keyID)
	{
		string inputString = string.Empty;
		
		float inputPressed = 0.0f;
		
		if( sm_KeyJoystickBindIDs.TryGetValue( keyID, out inputString ) )
		{
			inputPressed = cInput.GetAxis( inputString );
		}
		
		// A joystick value under 0.5 either way is replaced by the keyboard value, even when that
		// is 0. Joystick 0.3 with an idle CTM binding gives 0, while joystick 0.7 is returned as
		// is. Without a keyboard binding for the current mode, the joystick value stands.
		if( Mathf.Abs(inputPressed) < 0.5f && sm_KeyCTMBindIDs.TryGetValue( keyID, out inputString ) && m_CurrentInputType == InputType.Input_CTM  )
		{
			inputPressed = cInput.GetAxis( inputString );
		}
		
		if( Mathf.Abs(inputPressed) < 0.5f && sm_KeyLegacyBindIDs.TryGetValue( keyID, out inputString ) && m_CurrentInputType == InputType.Input_Legacy )
		{
			inputPressed = cInput.GetAxis( inputString );
		}
		
		return inputPressed;
	}

	/// <summary>
	/// Gets the current raw axis value of this virtual axis.
	/// </summary>
	/// <returns>
	/// The axis raw.
	/// </returns>
	/// <param name='keyID'>
	/// Key ID.
	/// </param>
	public static float GetAxisRaw(Constants.KeyBindID keyID)
	{
		string inputString = string.Empty;
		
		float inputPressed = 0.0f;
		
		if( sm_KeyJoystickBindIDs.TryGetValue( keyID, out inputString ) )
		{
			inputPressed = cInput.GetAxisRaw( inputString );
		}

		// The same 0.5 threshold as GetAxis applies here to raw values.
		if( Mathf.Abs(inputPressed) < 0.5f && sm_KeyCTMBindIDs.TryGetValue( keyID, out inputString ) && m_CurrentInputType == InputType.Input_CTM  )
		{
			inputPressed = cInput.GetAxisRaw( inputString );
		}
		
		if( Mathf.Abs(inputPressed) < 0.5f && sm_KeyLegacyBindIDs.TryGetValue( keyID, out inputString ) && m_CurrentInputType == InputType.Input_Legacy )
		{
			inputPressed = cInput.GetAxisRaw( inputString );
		}
		return inputPressed;
	} 
	
	/// <summary>
	/// Sets the type of input to use, CTM, legacy or joystick.
	/// </summary>
	/// <param name='inputType'>
	/// Input type.
	/// </param>
	public static void SetCurrentInputMode(InputType inputType)
	{
		// The new mode takes effect on the next query.
		m_CurrentInputType = inputType;
	}
}
