/*
 * Builds the rebinding list from cInput's bindings, showing either the click-to-move rows or the
 * other rows according to the global click-to-move setting, and listing joystick rows either way.
 * Start fills the list once, and each "ToggleClickToMove" message clears it and fills it again,
 * reading the setting afresh rather than using the message's value.
 */
using System;
using UnityEngine;
using QuavaVo.Localization;

public class RebindControlsScrollList : MonoBehaviour
{
	public RebindControlsItemContainer m_ItemPrefab;
	public UIScrollList m_KeysScrollList;

	// Use this for initialization
	private void Start()
	{
		PopulateKeys();
	}

    private void OnEnable()
    {
        Messenger<bool>.AddListener(gameObject, "ToggleClickToMove", OnToggleClickToMove);
    }

    private void OnDisable()
    {
        Messenger<bool>.RemoveListener(gameObject, "ToggleClickToMove", OnToggleClickToMove);
    }

	private void PopulateKeys()
	{
		bool bShowingClickToMove = GlobalSettings.GetClickToMove();
		// One list item is instantiated for every cInput binding; the rows not listed are dropped.
		for (int buttonIndex = 0; buttonIndex < cInput.length; buttonIndex++)		// cInput.length
		{
			RebindControlsItemContainer item = Instantiate(m_ItemPrefab) as RebindControlsItemContainer;
			if (item != null)
			{
				item.m_KeyNameText.Text = this.GetLocalizedBindingName(buttonIndex);
				item.m_PrimaryKeyNameText.Text = cInput.GetText(buttonIndex, 1);
				item.m_SecondaryKeyNameText.Text = cInput.GetText(buttonIndex, 2);

				item.inputIndex = buttonIndex;
				// A binding counts as click-to-move when its name, column 0, ends in "CTM".
				item.clickToMove = cInput.GetText(buttonIndex, 0).EndsWith("CTM");

				// Example: with click-to-move on, a "CTM" row and a "JOY" row are added and a
				// plain row is destroyed; with it off, the plain row is added and the "CTM" row is
				// dropped unless its name also ends in "JOY".
				if (((m_KeysScrollList != null) && (bShowingClickToMove == item.clickToMove)) || (cInput.GetText(buttonIndex, 0).EndsWith("JOY")))
				{
					m_KeysScrollList.AddItem(item);
				}
				else
				{
					// A row of the other scheme is not listed, so it is not kept either.
					Destroy(item.gameObject);
				}
			}
		}
	}

    private string GetLocalizedBindingName(int index)
    {
        string key = cInput.GetText(index, 0);
        string localizedString = LocalizationManager.Translate(key);
        return localizedString;
    }

    private void OnToggleClickToMove(ref bool isClickToMove)
    {
        if (m_KeysScrollList != null)
        {
            m_KeysScrollList.ClearList(false);
        }

        PopulateKeys();
    }
}
