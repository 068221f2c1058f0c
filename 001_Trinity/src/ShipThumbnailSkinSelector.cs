/*
 * Shows one sprite from m_Skins at a time and shows or hides every m_Abilities sprite together,
 * driven by "SetThumbnailSkin" and "ShowAbilities" messages heard only while enabled; Start hides
 * every skin except the current selection (0 at first) and hides all abilities.
 */
using UnityEngine;

public class ShipThumbnailSkinSelector : MonoBehaviour
{
	public PackedSprite[] m_Skins;
	public PackedSprite[] m_Abilities;
	protected int m_CurrentSelection = 0;

	private void OnEnable()
	{
		Messenger< int >.AddListener( gameObject, "SetThumbnailSkin", OnSetThumbnailSkin );
		Messenger< bool >.AddListener( gameObject, "ShowAbilities", OnShowAbilities );
	}

	private void OnDisable()
	{
		Messenger< int >.RemoveListener( gameObject, "SetThumbnailSkin", OnSetThumbnailSkin );
		Messenger< bool >.RemoveListener( gameObject, "ShowAbilities", OnShowAbilities );
	}

	private void Start()
	{
		for( int i = 0; i < m_Skins.Length; i++ )
		{
			m_Skins[ i ].Hide( ( i != m_CurrentSelection ) );
		}
		for( int i = 0; i < m_Abilities.Length; i++ )
		{
			m_Abilities[ i ].Hide( true );
		}
	}

	private void OnSetThumbnailSkin( ref int refSkinIndex )
	{
		int skinIndex = refSkinIndex;
		// With no skins there is nothing to show, and the indexing below would fail.
		if( 0 == m_Skins.Length )
		{
			return;
		}
	
		// An out-of-range index falls back to the first skin, e.g. index 5 with three skins shows
		// skin 0.
		if( skinIndex < 0 || skinIndex >= m_Skins.Length )
		{
			skinIndex = 0;
		}
		
		foreach( PackedSprite skin in m_Skins )
		{
			skin.Hide( true );
		}
		
		m_Skins[ skinIndex ].Hide( false );
		m_CurrentSelection = skinIndex;
	}

	private void OnShowAbilities( ref bool show )
	{
		for( int i = 0; i < m_Abilities.Length; i++ )
		{
			m_Abilities[ i ].Hide( !show );
		}
	}
}
