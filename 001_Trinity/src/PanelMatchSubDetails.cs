/*
 * Fills one player's row of match stats from a MatchPlayer. It sets text for name, rank, level,
 * score, structure kills and kills/deaths, loads a portrait image, and loads ship and weapon
 * thumbnails looked up by option ID. Each UI field is optional and is skipped when unassigned. The
 * player is kept so GetMatchPlayer can return it.
 */
using QuavaVo.Localization;
using QuavaVoAPIModels;
using UnityEngine;

public class PanelMatchSubDetails : MonoBehaviour
{
	public SpriteText textUsername;

	public SpriteText textRank;

	public SpriteText textLevel;

	public SpriteText textGoldCollected;

	public SpriteText textAchievements;

	public SpriteText textScore;

	public SpriteText textBuildings;

	public SpriteText textKDR;

	public WebUIImage webPortrait;

	public WebUIImage webShip;

	public WebUIImage webWeapon;

	private MatchPlayer matchPlayer;

	public string formatKDR = "{0}/{1}";

	/// <summary>
	/// A null mplayer throws as soon as any UI field is assigned, because its members are read
	/// directly.
	/// </summary>
	public void SetFromMatchPlayer(MatchPlayer mplayer)
	{
		matchPlayer = mplayer;
		if (null != textUsername)
		{
			textUsername.Text = mplayer.Handle;
		}
		if (null != textRank)
		{
			textRank.Text = mplayer.MatchRank.ToString();
		}
		if (null != textLevel)
		{
			textLevel.Text = mplayer.Lvl.ToString();
		}
		if (null != textGoldCollected)
		{
			// Gold and achievements have no source here and show a placeholder.
			textGoldCollected.Text = "---";
		}
		if (null != textAchievements)
		{
			textAchievements.Text = "---";
		}
		if (null != textScore)
		{
			textScore.Text = mplayer.Score.ToString();
		}
		if (null != textBuildings)
		{
			textBuildings.Text = mplayer.KillsStructures.ToString();
		}
		if (null != textKDR)
		{
			// formatKDR receives kills as {0} and total deaths as {1}; for example 7 and 3 give
			// "7/3".
			textKDR.Text = string.Format(formatKDR, mplayer.KillsPlayer, mplayer.DeathsTotal);
		}
		if (null != webPortrait)
		{
			webPortrait.LoadImage(mplayer.ImageUrl);
		}
		if (null != webShip)
		{
			Option option = null;
			// A ship option that cannot be found leaves the previous image in place.
			if (QuavaVoAPIUtilities.GetOption(mplayer.ShipOptionID, out option))
			{
				webShip.LoadImage(option.ThumbnailUrl);
			}
		}
		if (null != webWeapon)
		{
			Option weaponOption = null;
			if (QuavaVoAPIUtilities.GetOption(mplayer.WeaponOptionID, out weaponOption))
			{
				webWeapon.LoadImage(weaponOption.ThumbnailUrl);
			}
		}
	}

	public MatchPlayer GetMatchPlayer()
	{
		return matchPlayer;
	}
}
