/*
 * Acts as a point of interest that a follower camera can track. While it is active, each
 * LateUpdate broadcasts its x/y position, the remaining activation smoothing time and a dampening
 * value to every "POIPositionNotification" listener. Other code activates and deactivates it
 * through messages sent to its own GameObject. On clients, the local player's POI asks the
 * POIManager object to activate it one frame after start. Depletion of this object's energy pool,
 * or a kill-game-over trigger on it, asks the manager to switch the POI. It also answers queries
 * about its state, its team and whether it is active.
 */
using UnityEngine;
using System.Xml.Serialization;
using System.Collections;
using System.Collections.Generic;

public class POI : MonoBehaviour {
	public bool m_ActivateForAllPlayersOnDeath;
	public bool m_ActivateIfLocalPlayer = true;
	public bool m_ActivateInstigatorOnDeath = true;
	public bool m_IsSecondaryTeamPOI;
	public float m_ActivationSmoothTime = 2.0f;
	public bool m_UseForTeamPOI = true;
	public float m_Dampening;

	private bool m_IsActive = false;
	private Timer m_ActivationSmoothTimer;
	private bool m_Visible = true;

	public void Awake() {
		// Keeps the smoothing time strictly positive before the timer is built from it, so an
		// inspector value of 0 or less becomes 0.0001 seconds.
		m_ActivationSmoothTime = Mathf.Max(m_ActivationSmoothTime, 0.0001f);
		m_ActivationSmoothTimer = new Timer(m_ActivationSmoothTime, true);
	}

	public IEnumerator Start() {
		// Resuming next frame means every component's Start has run, so listeners such as the one
		// answering "GetIsLocalPlayer" are in place.
		yield return null;
		//
		// If in this instance we're running the local player POI and they requested activation, let
		// the POIManager know.
		//
		if( !uLink.Network.isServerOrCellServer && m_ActivateIfLocalPlayer ) {
			// Stays false if no component answers, so a POI that cannot identify its player is
			// never auto-activated.
			bool bIsLocalPlayer = false;
			Messenger<bool>.Broadcast( gameObject, "GetIsLocalPlayer", ref bIsLocalPlayer );
			if( bIsLocalPlayer && POIManager.GetPOIManagerGameObject() != null ) {
				GameObject POIObject = gameObject;
				// Without smoothing, Activate does not reset the smoothing timer for this first
				// activation.
				bool UseSmoothing = false;
				Messenger<GameObject, bool>.Broadcast( POIManager.GetPOIManagerGameObject(), "POIManagerActivatePOI", ref POIObject, ref UseSmoothing );
			}
		}
	}

	public void OnEnable() {
		// Every listener added here has a matching removal in OnDisable; keep both lists in step
		// when adding a message.
		Messenger<bool>.AddListener( gameObject, "ActivatePOI", new Callback<bool>(OnActivatePOI) );
		Messenger.AddListener( gameObject, "DeactivatePOI", new Callback(OnDeactivatePOI) );
		Messenger<bool>.AddListener( gameObject, "GetIsPOIActive", new Callback<bool>(OnGetIsPOIActive) );
		Messenger<bool>.AddListener( gameObject, "GetIsPOIVisible", new Callback<bool>(OnGetIsPOIVisible) );
		Messenger<GameObject, GameObject, PlayerNode, GameObject>.AddListener( gameObject, MsgKeys.EnergyPoolDepleted, new Callback<GameObject, GameObject, PlayerNode, GameObject>(OnEnergyPoolDepleted) );
		Messenger<GameObject>.AddListener( gameObject, "KillGameOverTriggered", new Callback<GameObject>(OnKillGameOverTriggered) );
		Messenger<bool>.AddListener( gameObject, "VisibilityChanged", new Callback<bool>(OnVisibilityChanged) );
		Messenger<int, ArrayList>.AddListener( gameObject, "GetTeamPOI", new Callback<int, ArrayList>( OnGetTeamPOI ) );
		Messenger<GameObject>.AddListener( gameObject, "GetActivePOI", new Callback<GameObject>( OnGetActivePOI ) );
	}

	public void OnDisable() {
		Messenger<bool>.RemoveListener( gameObject, "ActivatePOI", new Callback<bool>(OnActivatePOI) );
		Messenger.RemoveListener( gameObject, "DeactivatePOI", new Callback(OnDeactivatePOI) );
		Messenger<bool>.RemoveListener( gameObject, "GetIsPOIActive", new Callback<bool>(OnGetIsPOIActive) );
		Messenger<bool>.RemoveListener( gameObject, "GetIsPOIVisible", new Callback<bool>(OnGetIsPOIVisible) );
		Messenger<GameObject, GameObject, PlayerNode, GameObject>.RemoveListener( gameObject, MsgKeys.EnergyPoolDepleted, new Callback<GameObject, GameObject, PlayerNode, GameObject>(OnEnergyPoolDepleted) );
		Messenger<GameObject>.RemoveListener( gameObject, "KillGameOverTriggered", new Callback<GameObject>(OnKillGameOverTriggered) );
		Messenger<bool>.RemoveListener( gameObject, "VisibilityChanged", new Callback<bool>(OnVisibilityChanged) );
		Messenger<int, ArrayList>.RemoveListener( gameObject, "GetTeamPOI", new Callback<int, ArrayList>( OnGetTeamPOI ) );
		Messenger<GameObject>.RemoveListener( gameObject, "GetActivePOI", new Callback<GameObject>( OnGetActivePOI ) );
	}

	public void OnDestroy() {
		// re-enable the general follower audio if this is the active poi
		if (m_IsActive) {
			bool enable = true;
			Messenger<bool>.BroadcastToAllListeners(MsgKeys.UsePOIFollowerAudio, ref enable);
		}
	}

	/// <summary>
	/// Advances the smoothing timer by this frame's delta before reading it. When Activate runs in
	/// the same frame as LateUpdate, the timer advances twice that frame.
	/// </summary>
	public void SendUpdate(float dampening) {
		m_ActivationSmoothTimer.Update(Time.deltaTime);
	
		float xPos = transform.position.x;
		float yPos = transform.position.y;
		float smoothTimeLeft = m_ActivationSmoothTimer.GetRemaining();
		
		// Only x and y are sent; followers supply their own z from their offset.
		Messenger<float, float, float, float>.BroadcastToAllListeners("POIPositionNotification", ref xPos, ref yPos, ref smoothTimeLeft, ref dampening);
	}

	public void LateUpdate() {
		if (m_IsActive) {
			SendUpdate(m_Dampening);
		}
	}

	private void OnActivatePOI( ref bool UseSmoothing ) {
		Activate( UseSmoothing );
	}

	private void OnDeactivatePOI() {
		Deactivate();
	}

	private void OnGetIsPOIActive( ref bool IsActive ) {
		IsActive = m_IsActive;
	}

	private void OnGetIsPOIVisible( ref bool IsVisible ) {
		IsVisible = m_Visible;
	}

	//still tracked on all clients, so not "server only"
	private void OnEnergyPoolDepleted(ref GameObject DepletedGameObject, ref GameObject Instigator, ref PlayerNode InstigatorPlayerNode, ref GameObject Projectile) {
		// The event can name any depleted object, so it is acted on only when this object is the
		// one depleted.
		if (DepletedGameObject.GetInstanceID() == gameObject.GetInstanceID()) {
			// With ActivateForAllPlayersOnDeath, the manager is asked to move to this POI with no
			// source object and no smoothing. Otherwise, with ActivateInstigatorOnDeath, it is
			// asked to move from this POI to the instigator with smoothing.
			if (!m_ActivateForAllPlayersOnDeath) {
				if (m_ActivateInstigatorOnDeath) {
					GameObject InstigatorObject = Instigator;
					// If the instigator is missing or has no uLink NetworkView, the ship spawned
					// for the instigator's player node is used instead. This happens only when
					// every link in that chain is non-null.
					if (null == Instigator || null == Instigator.GetComponent<uLink.NetworkView>()) {
						if (null != InstigatorPlayerNode && null != InstigatorPlayerNode.m_SpawnedObject && null != InstigatorPlayerNode.m_SpawnedObject.m_ShipInstance) {
							InstigatorObject = InstigatorPlayerNode.m_SpawnedObject.m_ShipInstance.gameObject;
						}
					}
					if (null != InstigatorObject) {
						ConditionalActivatePOI(gameObject, InstigatorObject, true);
					}
				}
			} else {
				ConditionalActivatePOI(null, gameObject, false);
			}
		}
	}

	//still tracked on all clients, so not server-only
	private void OnKillGameOverTriggered( ref GameObject killTrigger ) {
		// A kill trigger on this object matters only for the activate-for-all case; the instigator
		// path is handled by energy depletion alone.
		if (killTrigger == gameObject) {
			if (m_ActivateForAllPlayersOnDeath) {
				ConditionalActivatePOI(null, gameObject, false);
			}
		}
	}
	
	private void ConditionalActivatePOI(GameObject FromObject, GameObject ToObject, bool UseSmoothing) {
		// Does nothing when no POIManager object exists.
		if (null != POIManager.GetPOIManagerGameObject()) {
			Messenger<GameObject, GameObject, bool>.Broadcast( POIManager.GetPOIManagerGameObject(), "POIManagerConditionalActivatePOI", ref FromObject, ref ToObject, ref UseSmoothing, false );
		}
	}
	
	private void OnVisibilityChanged( ref bool visible ) {
		m_Visible = visible;
		// Going hidden while active asks for the next team POI but does not deactivate this one
		// itself.
		if( !visible && m_IsActive ) {
			Messenger.BroadcastToAllListeners( MsgKeys.RequestMoveNextTeamPOI );
		}
	}

	// broadcast message handlers
	private void Activate( bool UseSmoothing ) {
		// Repeated activation is ignored, so it cannot reset the timer mid-transition. An
		// invisible POI can never become active.
		if( !m_IsActive && m_Visible ) {
			m_IsActive = true;
		
			// re-set the activation timer
			if(UseSmoothing) {
				m_ActivationSmoothTimer.Reset();
			}

			// Sends a position immediately with dampening 0, so followers move toward it this
			// frame without extra lerping.
			SendUpdate(0);
		}
	}

	private void Deactivate() {
		if (m_IsActive) {
			m_IsActive = false;
		}
	}

	private void OnGetTeamPOI( ref int Team, ref ArrayList POIList ) {
		if( !m_UseForTeamPOI ) {
			return;
		}
		// If nothing answers "GetTeam", MyTeam stays -2, so this POI is listed only for a request
		// with team -2.
		int MyTeam = -2;
		Messenger<int>.Broadcast( gameObject, "GetTeam", ref MyTeam, true );
		if( Team == MyTeam ) {
			// Adds this POI component itself, not its GameObject.
			POIList.Add( this );
		}
	}

	private void OnGetActivePOI( ref GameObject ActivePOIObject ) {
		if( m_IsActive ) {
			// Leaves the argument untouched when inactive, so the caller's initial value stands.
			ActivePOIObject = gameObject;
		}
	}
}
