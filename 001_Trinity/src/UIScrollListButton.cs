/*
 * Turns a UIButton into a step control for a scroll list. Awake routes the button's tap to OnTap.
 * Start waits one frame, settles the item-index bounds and scrolls to the lower bound. Each tap
 * moves the list by one item, by a distance, or by a fraction, depending on m_ScrollBy. Every
 * frame, Update hides the button once the snapped item sits at the bound in its direction.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(UIButton))]
public class UIScrollListButton : MonoBehaviour 
{
	public UIScrollList m_ScrollList = null;

	public enum Direction
	{
		Forward = 0,
		Backward = 1
	}
	public Direction m_Direction = Direction.Forward;
	
	public enum Type
	{
		Item,
		Distance,
		Percent
	}
	public Type m_ScrollBy = Type.Item;

	public float m_ScrollTime = 0.5f;
	public int m_MinScrollListItemIndex = -1;
	public int m_MaxScrollListItemIndex = -1;
	public float m_Distance = 10.0f;
	public float m_Percent = 0.1f;

	private UIButton m_Button = null;

    #region MonoBehaviour
	public void Awake()
	{	
		m_Button = gameObject.GetComponent<UIButton>();
		if (null != m_Button)
		{
			// The button invokes OnTap by name, so renaming OnTap breaks the tap.
			m_Button.scriptWithMethodToInvoke = this;
			m_Button.methodToInvoke = "OnTap";
		}
		
		// Keeps every scroll animation's duration above zero.
		m_ScrollTime = Mathf.Max(m_ScrollTime, 0.0001f);
	}
	
	public IEnumerator Start()
	{
		//This must run after the View.LateUpdate() has run and laid out the scroll list items.
		yield return null;
		
		if (null != m_ScrollList)
		{
			// A value of -1 means "use the whole list": with Count 5 the bounds become 0 and 4.
			if (m_MinScrollListItemIndex < 0)
			{
				m_MinScrollListItemIndex = 0;
			}

			if (m_MaxScrollListItemIndex < 0)
			{
				m_MaxScrollListItemIndex = m_ScrollList.Count - 1;
			}

			// Keeps max no lower than min; an empty list gives Count - 1 = -1, which this raises
			// to min.
			m_MaxScrollListItemIndex = Mathf.Max(m_MaxScrollListItemIndex, m_MinScrollListItemIndex);
		}
		
		ScrollListToItemIndex(m_MinScrollListItemIndex);
		
		UpdateButtonState();
	}

	public void Update()
	{
		UpdateButtonState();
	}

	public void OnTap()
	{ 
		AttemptToScroll();
	}
    #endregion
		
	private int GetScrollListCurrentItemIndex()
	{
		// Falls back to 0 when nothing is snapped, so bound checks then treat the list as at item
		// 0.
		int CurrentItemIndex = 0;
		
		if (null != m_ScrollList && null != m_ScrollList.SnappedItem)
		{
			CurrentItemIndex = m_ScrollList.SnappedItem.Index;
		}
		
		return CurrentItemIndex;
	}
	
	private void ScrollListToItemIndex(int ItemIndex)
	{
		if (null != m_ScrollList)
		{
			m_ScrollList.ScrollToItem(ItemIndex, m_ScrollTime);
		}
	}
	
	private void ScrollListByAmount(float Amount)
	{
		if (null != m_ScrollList && m_ScrollList.ContentExtents > 0.0f)
		{
			// Converts a distance to a fraction of the content: distance 10 over extents 200
			// scrolls by 0.05.
			ScrollListByPercent(Amount / m_ScrollList.ContentExtents);
		}
	}
	
	private void ScrollListByPercent(float Percent)
	{
        if (null != m_ScrollList)
        {
            // Clamps to the ends: position 0.97 plus 0.1 gives 1.
            float FinalPosition = Mathf.Clamp01(m_ScrollList.ScrollPosition + Percent);
            m_ScrollList.ScrollToPos(FinalPosition, m_ScrollTime, SmoothStep3());
        }
	}
	
	private void AttemptToScroll()
	{
		if (null != m_ScrollList && m_ScrollList.Count > 0)
		{
			switch (m_ScrollBy)
			{
			case Type.Item:
			{
				int CurrentItemIndex = GetScrollListCurrentItemIndex();
				int TargetItemIndex = 0;
				switch (m_Direction)
				{
				case Direction.Forward:
					// Steps one item, capped at the bound: current 3, max 4 gives 4, and at 4 it
					// stays 4.
					TargetItemIndex = Mathf.Min(CurrentItemIndex + 1, m_MaxScrollListItemIndex);
					break;
				case Direction.Backward:
					TargetItemIndex = Mathf.Max(CurrentItemIndex - 1, m_MinScrollListItemIndex);
					break;
				default:
					break;
				}
				ScrollListToItemIndex(TargetItemIndex);
			}		
				break;
			case Type.Distance:
				ScrollListByAmount(m_Direction == Direction.Backward ? -m_Distance : m_Distance);
				break;
			case Type.Percent:
                ScrollListByPercent(m_Direction == Direction.Backward ? -m_Percent : m_Percent);
				break;
			default:
				break;
			}
		}
	}
	
	private void UpdateButtonState()
	{ 
		if (null != m_ScrollList)
		{
			int CurrentItemIndex = GetScrollListCurrentItemIndex();
			bool ButtonEnabled = true;

			if ((m_MinScrollListItemIndex == CurrentItemIndex && Direction.Backward == m_Direction) 
			|| (m_MaxScrollListItemIndex == CurrentItemIndex && Direction.Forward == m_Direction))
			{
				ButtonEnabled = false;
			}

			// Calls Hide only when the visible state has to change.
			if(ButtonEnabled == m_Button.IsHidden())
			{
				m_Button.Hide(!ButtonEnabled);
			}
		}
	}

	private EZAnimation.EASING_TYPE SmoothStep3()
	{
		// Supplies the easing used by percent and distance scrolls.
		return EZAnimation.EASING_TYPE.QuarticIn;
	}
}
