/*
 * Holds inspector references for a ship details panel, with a name, a role, five stat bars and two
 * abilities, but fills none of them. Awake logs an error on every load marking the panel obsolete.
 */
using System;

public class PanelShipDetails : PanelUtility
{
	public PanelShipThumbnail.Type _type;
	public SpriteText textName;
	public SpriteText textDescription;
	public SpriteText textRole;
	
	public PackedSprite iconShip;
	
	
	public UIProgressBar PB_Stat1;
	public UIProgressBar PB_Stat2;
	public UIProgressBar PB_Stat3;
	public UIProgressBar PB_Stat4;
	public UIProgressBar PB_Stat5;
	
	public SpriteText[] textAbilityName = new SpriteText[2];
	public SpriteText[] textAbilityDescription = new SpriteText[2];
	public PackedSprite[] iconAbility = new PackedSprite[2];
	

	public bool beginFaded = true;
	public float MaxProgressBarValue = 100.0f;
	public override void Awake ()
	{
		base.Awake();
		
		UnityEngine.Debug.LogError("PanelShipDetails is now obsolete!  Please don't use it!");
	}

}
