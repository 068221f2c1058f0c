/*
 * A table cell that finds a SpriteText and a PackedSprite in its children on demand and uses them
 * to set its text and background colour. Each setter initializes first, so the setters work even
 * when called before Start.
 */
using UnityEngine;

public class UITableCell : MonoBehaviour
{
    public int m_ColumnIndex = 0;

    private SpriteText      m_MySpriteText      = null;
    private PackedSprite    m_MySpriteBG        = null;

    #region MonoBehaviour Functions
    public virtual void Start()
    {
        InitializeIfNeeded(); 
    }	
    #endregion
	
	public virtual void SetText(string NewText)
	{
        InitializeIfNeeded();
		// Text is dropped silently when no SpriteText child exists.
		if (null != m_MySpriteText)
		{
			m_MySpriteText.Text = NewText;
		}		
	}
	
	public virtual void SetBGColor(Color color)
	{
        InitializeIfNeeded();
        if (null != m_MySpriteBG)
        {
            m_MySpriteBG.SetColor(color);
        }
	}

    public int GetColumnIndex()
    {
        return m_ColumnIndex;
    }

    private void InitializeIfNeeded()
    {
        // Each lookup repeats on every call while it has found nothing, so children added later
        // are picked up.
        if (null == m_MySpriteText)
        {
            m_MySpriteText = Utilities.GetComponentInChildren<SpriteText>(gameObject, true);
        }

        if (null == m_MySpriteBG)
        {
            m_MySpriteBG = Utilities.GetComponentInChildren<PackedSprite>(gameObject, true);
        }
    }
}
