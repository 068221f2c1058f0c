// ====================================================================
//      UI dropdown menu element.
// ====================================================================

using UnityEngine;
using QuavaVoAPIModels;

public class PanelTechDropdownEntry : PanelUtility
{
	public int			m_PageNumber = 0;
    public SpriteText   m_PageName = null;
    public string       m_PageCustomName = string.Empty;
	
	private void OnSelect()
	{
		// Sends this entry's page number by ref; PanelTech's OnTechPageSelected treats numbers
		// past the owned pages as a purchase request.
		Messenger<int>.BroadcastToAllListeners("TechPageSelected", ref m_PageNumber);
	}

    public void SetPageNumber(int number)
    {
        m_PageNumber = number;
    }

    public void SetPageName(string name)
    {
        m_PageCustomName = name;
        // The name is always stored, but the shown text is only rewritten when it differs.
        if (null != m_PageName && m_PageName.Text != m_PageCustomName)
        {
            Utilities.UpdateTextOnParentAndChildren(m_PageName, m_PageCustomName);
        }
    }
}
