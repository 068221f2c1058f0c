using UnityEngine;
using System.Collections;

public class PanelUpgradeLoadoutEffect : MonoBehaviour
{
	public UIPanel		m_MyPanel;
	public SpriteText	m_TextUpgraded;
	public SpriteText	m_TextUnlocked;
	public SpriteText	m_LoadoutName;
	public WebUIImage	m_LoadoutIcon;
	
	public void SetFromLoadout(string loadoutName, string imageURL)
	{
		if (m_LoadoutIcon != null)
		{
			// Reloads only when the URL differs, so the same icon is not fetched again.
			if (m_LoadoutIcon.m_URL != imageURL)
			{
				m_LoadoutIcon.LoadImage(imageURL);
			}
		}
		
		if (m_LoadoutName != null)
		{
			if (m_LoadoutName.Text != loadoutName)
			{
				m_LoadoutName.Text = loadoutName;
			}
		}
	}
	
	public void PlayEffect(bool isFirstPoint)
	{
		// Display text
		if (m_TextUpgraded != null)
		{
			// Exactly one label is active: "unlocked" for the first point, "upgraded" otherwise.
			m_TextUpgraded.gameObject.SetActive(!isFirstPoint);	
		}
		if (m_TextUnlocked != null)
		{
			m_TextUnlocked.gameObject.SetActive(isFirstPoint);	
		}
		
		// Pop in
		if (m_MyPanel == null)
		{
			return;
		}
		m_MyPanel.BringIn();
		
		// Just in case, do a once-over across and get this off the top
		StopCoroutine("DismissUpgradePanel");
		// Started by name so StopCoroutine(string) can find it. A repeat call restarts the dismiss
		// instead of stacking a second one.
		StartCoroutine("DismissUpgradePanel");
	}
	
	/// <summary>
	/// Relies on m_MyPanel being set; PlayEffect starts this only after checking it.
	/// </summary>
	private IEnumerator DismissUpgradePanel()
	{
		// Update panel
		m_MyPanel.transform.position = Vector3.zero;
		
		// Wait one frame
		yield return null;
		
		// Again
		m_MyPanel.transform.position = Vector3.zero;
		
		// Dismiss the panel
		m_MyPanel.Dismiss();
	}
}
