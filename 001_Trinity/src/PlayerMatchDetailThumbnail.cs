/*
 * Shows one player's handle, score and portrait from a match, and acts as a tooltip source. Its
 * rollover delegate feeds that player into the tooltip's sub-details panel and tells the tooltip
 * whether to stay shown.
 */
using UnityEngine;

public class PlayerMatchDetailThumbnail : MonoBehaviour
{
	public SpriteText textUsername = null;
	public SpriteText textScore = null;
	public WebUIImage webPortrait = null;
	public WebUIImage webMedal = null;
	public UIButton btnRollover = null;

	protected QuavaVoAPIModels.MatchPlayer matchPlayer = null;

	protected PanelMatchSubDetails subDetailsPanel = null;

	public void Awake()
	{
		HasTooltip tooltip = GetComponent<HasTooltip>();
		if (null != tooltip)
		{
			tooltip.m_TooltipDelegate += OnButtonRollover;

			if (null != tooltip.m_TooltipInstance)
			{
				// Resolved only here; if the tooltip has no instance at Awake, rollovers still
				// allow or refuse but never fill a panel.
				subDetailsPanel = tooltip.m_TooltipInstance.GetComponent<PanelMatchSubDetails>();
			}
		}
	}
	
	public void SetFromMatchPlayer(QuavaVoAPIModels.MatchPlayer mplayer)
	{
		matchPlayer = mplayer;

		if (null != mplayer)
		{
			if (null != textUsername)
			{
				textUsername.Text = mplayer.Handle;
			}
			
			if (null != textScore)
			{
				textScore.Text = mplayer.Score.ToString();
			}

			if (null != webMedal)
			{
				webMedal.EndColor = Color.clear;
			}

			if (null != webPortrait)
			{
				webPortrait.EndColor = Color.white;
				webPortrait.LoadImage(mplayer.ImageUrl);
			}
		}
		else
		{
			if (null != textUsername)
			{
				textUsername.Text = string.Empty;
			}

			if (null != textScore)
			{
				textScore.Text = string.Empty;
			}
			
			if (null != webMedal)
			{
				webMedal.EndColor = Color.clear;
			}

			if (null != webPortrait)
			{
				webPortrait.EndColor = Color.clear;
			}
		}
	}

	/// <summary>
	/// Returns false when no player is set. On leaving, it also returns false when the sub-details
	/// panel now holds a different player than this thumbnail.
	/// </summary>
	public bool OnButtonRollover(bool over)
	{
		if (over)
		{
			if (null == matchPlayer)
			{
				return false;
			}
			
			if (null != subDetailsPanel)
			{
				subDetailsPanel.SetFromMatchPlayer(matchPlayer);
			}
		}
		else
		{
			if (null == matchPlayer)
			{
				return false;
			}
			
			if (null != subDetailsPanel)
			{
				if (subDetailsPanel.GetMatchPlayer() != matchPlayer)
				{
					return false;
				}
			}
		}
		return true;	// Allowed Rollover
	}
}
