using UnityEngine;
using System.Collections;

public class RebindControlsItemContainer : UIListItemContainer
{
	public SpriteText m_KeyNameText;
	public SpriteText m_PrimaryKeyNameText;
	public SpriteText m_SecondaryKeyNameText;
	public UIButton m_PrimaryButton;
	public UIButton m_SecondaryButton;

	private int m_InputIndex = -1;
	private bool m_IsClickToMoveBinding = false;

	public int inputIndex
	{
		set { m_InputIndex = value; }
	}

	public bool clickToMove
	{
		get { return m_IsClickToMoveBinding; }
		set { m_IsClickToMoveBinding = value; }
	}

	private void OnRequestRebindPrimaryKey()
	{
		// -1 means no binding index has been assigned, so clicks are ignored.
		if (m_InputIndex == -1)
			return;

		// Index 1 is the primary key, 2 the secondary, and 0 the binding name. The label updates
		// while cInput waits for a key.
		cInput.ChangeKey(m_InputIndex, 1);
		SetText(m_PrimaryKeyNameText, cInput.GetText(m_InputIndex, 1));

		// hide the buttons so that they don't close the menu
		m_PrimaryButton.gameObject.SetActive(false);

		// Stopping first keeps a single poller running when both buttons are pressed.
		StopCoroutine("CheckScanning");
		StartCoroutine("CheckScanning");
	}

	private void OnRequestRebindSecondaryKey()
	{
		if (m_InputIndex == -1)
			return;

		cInput.ChangeKey(m_InputIndex, 2);
		SetText(m_SecondaryKeyNameText, cInput.GetText(m_InputIndex, 2));

		// hide the buttons so that they don't close the menu
		m_SecondaryButton.gameObject.SetActive(false);

		StopCoroutine("CheckScanning");
		StartCoroutine("CheckScanning");
	}

	/// <summary>
	/// This polls every frame until the key scan ends. It then refreshes both labels and re-enables
	/// both buttons.
	/// </summary>
	private IEnumerator CheckScanning()
	{
		while (cInput.scanning)
			yield return null;

		SetText(m_PrimaryKeyNameText, cInput.GetText(m_InputIndex, 1));
		SetText(m_SecondaryKeyNameText, cInput.GetText(m_InputIndex, 2));

		// show the buttons again so they are clickable
		m_PrimaryButton.gameObject.SetActive(true);
		m_SecondaryButton.gameObject.SetActive(true);
	}

	private void SetText(SpriteText sprite, string text)
	{
		if (sprite.Text != text)
			sprite.Text = text;			// fonts will redraw when assigned
	}
}
