/*
 * Shows a pack's thumbnail, fetched by option ID, and broadcasts PackThumbnailClicked with the
 * pack type when its button is pressed.
 */
using UnityEngine;
using QuavaVo.Localization;

public class PanelPackThumbnail : MonoBehaviour
{
	public enum PackType
	{
		WEAPON,
		SHIP
	}
	public UIButton				m_ButtonShip;
	public WebUIImage			m_WebThumbnail;
	public PackType				m_Type;
	public int					m_OptionID = -1;
	
	private void Start()
	{
		if(m_OptionID != -1)
		{
			QuavaVoAPIModels.Option option = null;
			if(QuavaVoAPIUtilities.GetOption(m_OptionID, out option, Locale.xx) && null != option)
			{
				if(m_WebThumbnail)
				{
					m_WebThumbnail.LoadImage(option.ThumbnailUrl);
				}
			}
		}
		if(m_ButtonShip != null)
		{
			// The button invokes OnBuyPackPressed by name, so renaming that method breaks the
			// click. With an ID of -1, a press does nothing.
			m_ButtonShip.scriptWithMethodToInvoke = this;
			m_ButtonShip.methodToInvoke = "OnBuyPackPressed";
		}
	}
	
	private void OnBuyPackPressed()
	{
		if(m_OptionID != -1)
		{
			Messenger<PackType>.BroadcastToAllListeners("PackThumbnailClicked", ref m_Type);
		}
	}
}
