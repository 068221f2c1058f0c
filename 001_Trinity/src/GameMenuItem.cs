/*
 * Shows a menu entry's name and description on its text labels and keeps the properties object so
 * that the entry can be read back later.
 */
using UnityEngine;

public class GameMenuItem : MonoBehaviour
{
    public SpriteText m_Title;
    public SpriteText m_Description;

    private GameMenuManager.GameMenuItemProperties m_Properties;

    public void SetProperties(GameMenuManager.GameMenuItemProperties properties)
    {
        m_Properties = properties;

        // A name of "-" is blanked in the stored object itself, so later reads of the properties
        // see the empty name too.
        if(m_Properties.Name == "-")
        {
            m_Properties.Name = string.Empty;
        }

        if(null != m_Title)
        {
            Utilities.UpdateTextOnParentAndChildren(m_Title, m_Properties.Name, false);
        }
        if(null != m_Description)
        {
            Utilities.UpdateTextOnParentAndChildren(m_Description, m_Properties.Description, false);
        }
    }

    public GameMenuManager.GameMenuItemProperties GetProperties()
    {
        return m_Properties;
    }
}
