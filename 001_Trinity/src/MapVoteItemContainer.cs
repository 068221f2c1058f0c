/*
 * Fields for one map entry's image, title, description and zone dropdown in a list.
 */
using UnityEngine;

public class MapVoteItemContainer : UIListItemContainer
{
	public WebUIImage m_MapImage;
	public SpriteText m_MapTitle;
	public SpriteText m_MapDescription;
	public PanelZoneDropdownEntry m_DropDownEntry;
}
