/*
 * Fills in one sell-item display: every instance listens for UpdateSellItem, but only the one
 * whose GameObject name equals the id reacts by loading the option's thumbnail and showing the IGC
 * reward, so 250 appears as +250.
 */
using UnityEngine;

public class PanelSellItem : MonoBehaviour
{
	public WebUIImage m_Thumbnail;

	public SpriteText m_SellReward;

	private void OnEnable()
	{
		Messenger<string, int, int>.AddListener(base.gameObject, "UpdateSellItem", new Callback<string, int, int>(this.OnUpdateSellItem));
	}

	private void OnDisable()
	{
		Messenger<string, int, int>.RemoveListener(base.gameObject, "UpdateSellItem", new Callback<string, int, int>(this.OnUpdateSellItem));
	}

	private void OnUpdateSellItem(ref string id, ref int optionID, ref int igc)
	{
		if (base.name != id)
		{
			return;
		}
		QuavaVoAPIModels.Option option;
		// The thumbnail loads only when the option lookup succeeds; the reward text is set either
		// way.
		if (QuavaVoAPIUtilities.GetOption(optionID, out option, QuavaVo.Localization.Locale.xx) && null != this.m_Thumbnail)
		{
			this.m_Thumbnail.LoadImage(option.ThumbnailUrl);
		}
		if (null != this.m_SellReward)
		{
			this.m_SellReward.Text = "+" + igc;
		}
	}
}
