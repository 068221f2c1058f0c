/*
 * Represents one calendar cell. SetReward fixes its day number, amount and border colour once.
 * SetStatus later recolours the border, toggles the lock overlay and switches the label to the
 * today text for the claimable day.
 */
using UnityEngine;

public class PanelDailyCalendarDay : MonoBehaviour
{
	public SpriteText m_DayNumber;
	public SpriteText m_Amount;
	public PackedSprite m_Border;
	public PackedSprite m_Overlay;
	
	private int m_Day;
	
	public void Start()
	{
		if (null != m_Border)
		{
			m_Border.gameObject.SetActive(true);
		}
		
		if (null != m_Overlay)
		{
			m_Overlay.gameObject.SetActive(true);
		}
	}

	public void SetReward(int day, QuavaVoAPIModels.DailyProperties.DayReward reward, Color color)
	{
		this.m_Day = day;

		if (null != m_DayNumber)
		{
			m_DayNumber.Text = LocalizationManager.Translate("UImainmenuassets_DayX", null, day);
		}

		if (null != m_Amount)
		{
			// "N0" formats with group separators and no decimals, so 1500 shows as 1,500 in an
			// English culture.
			m_Amount.Text = reward.Count.ToString("N0");
		}

		if (null != m_Border)
		{
			m_Border.Color = color;
		}		
	}

	public void SetStatus(Color color, bool locked, bool today)
	{
		if (null != m_DayNumber)
		{
			// Uses the stored m_Day, so SetReward must run before SetStatus for the day label to
			// be correct.
			m_DayNumber.Text = LocalizationManager.Translate(today ? "UImainmenuassets_Today" : "UImainmenuassets_DayX", null, m_Day);
		}
		
		if (null != m_Border)
		{
			m_Border.Color = color;
		}
		
		if (null != m_Overlay)
		{
			m_Overlay.gameObject.SetActive(locked);
		}
	}
}
