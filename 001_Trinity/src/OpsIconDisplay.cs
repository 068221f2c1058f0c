/*
 * Shows the image of the perk chosen in one op slot for the local player, and can open the op
 * selection menu for that slot. Selections arrive as an index array. The entry at m_OpIndex is
 * looked up through the GetPerkInfoFromIndex broadcast, and its image URL is loaded into
 * m_WebImage.
 */
using UnityEngine;
using QuavaVo.Localization;

public class OpsIconDisplay : MonoBehaviour 
{
	public int m_OpIndex;
	public WebUIImage m_WebImage;
	/// <summary>
	/// -1 means no selection. When the same index arrives again, the image is not reloaded.
	/// </summary>
	protected int lastSelection = -1;
	
	private void OnEnable()
	{
		Messenger<int[], bool>.AddListener(gameObject, MsgKeys.SetOpsSelection, OnSetOpsSelection);
	}
	
	private void OnDisable()
	{
		Messenger<int[], bool>.RemoveListener(gameObject, MsgKeys.SetOpsSelection, OnSetOpsSelection);
	}
	
	private void OnSetOpsSelection(ref int[] ops, ref bool isLocalPlayer)
	{
		if (isLocalPlayer)
		{
			if (ops.Length > m_OpIndex)
			{
				int opIndex = ops[m_OpIndex];
				if (opIndex == lastSelection)
					return;
				else
					lastSelection = opIndex;
			}
			else
				lastSelection = -1;
			
			if (lastSelection != -1)
			{
				PerkListUI.SPerkInfo sPerkInfo = null;
				Messenger<int, PerkListUI.SPerkInfo>.BroadcastToAllListeners("GetPerkInfoFromIndex", ref lastSelection, ref sPerkInfo);
				if (sPerkInfo != null && null != m_WebImage)
				{					
						m_WebImage.LoadImage(sPerkInfo.option.ImageUrl);
				}
			}
		}
	}

	void SetOpsSelection()
	{
		// Both thumbnail panel types are told which slot is being chosen before the OpSelect menu
		// is shown.
		PanelOpsThumbnail.SetCurrentSlot(m_OpIndex);
		PanelOpsThumbnailBackflip.SetCurrentSlot(m_OpIndex);
		MainMenuManager.Menu opMenu = MainMenuManager.Menu.OpSelect;
		Messenger<MainMenuManager.Menu>.BroadcastToAllListeners(MsgKeys.DisplayMenu, ref opMenu);
		Messenger.BroadcastToAllListeners("OpenedSpells");
	}
}
