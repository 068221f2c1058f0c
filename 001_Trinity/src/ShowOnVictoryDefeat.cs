using UnityEngine;

// displays an object when a match has ended ( either in victory or defeat )
public class ShowOnVictoryDefeat : MonoBehaviour
{
	public bool _showOffline = false;
	public bool _onlyHideText = true;
	public bool _enableTabOnShow = true;
	
	private void Start()
	{
		// The object starts hidden. This class never hides it again after a match end.
		Show( false );
	}
	
	private void OnEnable()
	{
		Messenger< string, string >.AddListener( gameObject, MsgKeys.DisplayMatchEndScoreboard, OnDisplayMatchEnd );
	}

	private void OnDisable()
	{
		Messenger< string, string >.RemoveListener( gameObject, MsgKeys.DisplayMatchEndScoreboard, OnDisplayMatchEnd );
	}

	private void OnDisplayMatchEnd(ref string PlayerStatsString, ref string Gamedata)
	{
		if( !_showOffline )
		{	// if we don't allow displaying in offline mode, only display if playermode is not singleplayer
			// The mode defaults to Singleplayer, so the object stays hidden when no listener
			// reports a mode.
			Arbiter.PlayerMode mode = Arbiter.PlayerMode.Singleplayer;
			Messenger< Arbiter.PlayerMode >.BroadcastToAllListeners( "GetPlayerMode", ref mode );
			if( Arbiter.PlayerMode.Singleplayer == mode )
			{
				return;
			}
		}
		
		Show( true );
	}
	
	private void Show( bool show )
	{
		// turn off all our renderers
		Renderer[] renderers = GetComponentsInChildren< Renderer >( true );
		foreach( Renderer renderer in renderers )
		{
			// turn off rendering for all child renderers, leaving our own renderer alone
			if( renderer.gameObject != gameObject )
			{
				renderer.enabled = show;
			}
		}
		
		// toggle our UIPanel tab
		if( _enableTabOnShow )
		{
			UIPanelTab tab = GetComponent< UIPanelTab >();
			if( null != tab )
			{
				tab.Value = show;
			}
		}
		
		// Exactly one of the two branches runs. The chosen component, AutoSpriteControlBase or
		// SpriteRoot, must be on this object.
		if( _onlyHideText )
		{
			AutoSpriteControlBase controller = GetComponent( typeof( AutoSpriteControlBase ) ) as AutoSpriteControlBase;
			controller.controlIsEnabled = show;
		}
		
		if( !_onlyHideText )
		{
			SpriteRoot root = GetComponent( typeof( SpriteRoot ) ) as SpriteRoot;
			root.Hide( !show );
		}
	}
}
