/*
 * Lets the player hide and show everything the attached Camera draws, by swapping its culling mask
 * between 0 and the mask it had at Start. A toggle comes from the bound key in Update or from a
 * "ToggleUIRender" message. m_default records whether the camera is drawing normally, and the
 * component answers "IsUIRendering" queries with it. Every toggle broadcasts "EnableCustomCursor"
 * with the new state. m_CustomCursorDisabled remembers when that state was false, so that
 * OnDestroy can turn the cursor back on.
 */
using UnityEngine;

public class CameraListner : MonoBehaviour
{
	public bool m_AllowToggleUI = true;
	public bool m_DevsCanToggleUI = true;
	public bool m_WorksWhileChatting = false;

	private Camera m_Camera;
	private int m_CameraDefaultCulling;
	public string m_ToggleUIAxisName = "Toggle UI";
	/// <summary>
	/// True while the camera draws with its default culling mask, false while it draws nothing.
	/// </summary>
	private bool m_default = true;
	private bool m_CustomCursorDisabled = false;

	public void Start()
	{
		m_Camera = GetComponent<Camera>();
		if (null != m_Camera)
		{
			// The starting mask is cached so a second toggle can restore it; any mask change made
			// after Start is overwritten on restore.
			m_CameraDefaultCulling = m_Camera.cullingMask;

			if (m_AllowToggleUI)
			{
				// The state is announced at start-up only when players may toggle, and the cursor
				// flag is derived from the value left in m_default after the broadcast.
				Messenger<bool>.BroadcastToAllListeners("EnableCustomCursor", ref m_default);
				m_CustomCursorDisabled = !m_default;
			}
		}
	}

	public void OnDestroy()
	{
		if (m_CustomCursorDisabled)
		{
			// The broadcast takes its argument by ref, so a local variable carries the true value.
			bool t = true;
			Messenger<bool>.BroadcastToAllListeners("EnableCustomCursor", ref t);
			m_CustomCursorDisabled = false;
		}
	}
	
	public void OnEnable()
	{
		Messenger.AddListener(gameObject, "ToggleUIRender", OnToggleUIRender);
		Messenger<bool>.AddListener(gameObject, "IsUIRendering", OnIsUIRendering);
	}
	
	public void OnDisable()
	{
		Messenger.RemoveListener(gameObject, "ToggleUIRender", OnToggleUIRender);
		Messenger<bool>.RemoveListener(gameObject, "IsUIRendering", OnIsUIRendering);
	}
	
	public void Update()
	{
		// While chat input is being typed, the toggle key is ignored so that typing it into chat
		// does not hide the view.
		if (!m_WorksWhileChatting)
		{
			bool typing = false;
			Messenger<bool>.BroadcastToAllListeners(MsgKeys.GetIsTypingChatInput, ref typing);
			if (typing)
				return;
		}

		if (InputAdapter.GetKeyDown(Constants.KeyBindID.KeyToggleUI)) 
		{
			OnToggleUIRender();
		}
	}

	private void OnToggleUIRender()
	{
		// Start found no Camera on this object, so there is nothing to toggle.
		if (null == m_Camera)
			return;

		// check permission
		if (!m_AllowToggleUI)
		{
			if (!m_DevsCanToggleUI)
				return;

			// check if is dev
			if (!GlobalSettings.IsDev)
				return;
		}

		// toggle it
		if (m_default)
		{
			// A mask of 0 renders no layers at all.
			m_Camera.cullingMask = 0;
			m_default = false;
		}
		else
		{
			m_Camera.cullingMask = m_CameraDefaultCulling;
			m_default = true;	
		}

		Messenger<bool>.BroadcastToAllListeners("EnableCustomCursor", ref m_default);
		m_CustomCursorDisabled = !m_default;
	}

	private void OnIsUIRendering(ref bool isUIRendering)
	{
		isUIRendering = m_default;
	}
}
