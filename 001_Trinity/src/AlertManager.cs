using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Alert manager
/// </summary>
public class AlertManager : MonoBehaviour
{		
	/// <summary>
	/// Master panel to instantiate the alerts into.
	/// </summary>
	public PanelAlerts masterPanel;
		
	/// <summary>
	/// The active alert--the one that's currently being displayedAlert
	/// </summary>
	private Alert currentDisplayedAlert;
				
	/// <summary>
	/// The alert prefabs.
	/// </summary>
	public Alert[] alertPrefabs;
	
	/// <summary>
	/// The displayed alert countdown timer.
	/// </summary>
	private Timer displayTimer; 
		
	/// <summary>
	/// The display queue--these are alerts waiting to be displayed due to the display having not yet finished its cycle.
	/// </summary>
	private List<Alert> pendingAlerts = new List<Alert>();
	
	/// <summary>
	/// Whether or not to accept alerts. Set to false when the UI system isn't ready for them.
	/// </summary>
	private bool alertsEnabled = true;
	
	/// <summary>
	/// Bucket of alerts that we've shown recently to not hassle the player.
	/// </summary>
	private List<Alert> recentAlerts = new List<Alert>();
	
	/// <summary>
	/// Caching local player's team
	/// </summary>
	private int localTeam = -1;

	/// <summary>
	/// Bind our local methods to game object.
	/// </summary>
	private void OnEnable()
	{
		// Listeners are tied to this object and removed in OnDisable, so alerts sent while it is
		// disabled are not received.
		Messenger<Alert>.AddListener( gameObject, "Alert", OnAlert);
		Messenger<Alert.AlertType, Alert>.AddListener( gameObject, "GetAlertByType", OnGetAlertByType );
		Messenger<bool>.AddListener(gameObject, "EnableAlerts", OnEnableAlerts);
	}
	
	/// <summary>
	/// Unbind our local methods to game object.
	/// </summary>
	private void OnDisable()
	{
		Messenger<Alert>.RemoveListener( gameObject, "Alert", OnAlert);
		Messenger<Alert.AlertType, Alert>.RemoveListener( gameObject, "GetAlertByType", OnGetAlertByType );
		Messenger<bool>.RemoveListener(gameObject, "EnableAlerts", OnEnableAlerts);
	}
	
	
	/// <summary>
	/// Update this instance.
	/// </summary>
	private void Update()
	{
		// The timer exists only while an alert is on screen; FinishAlert clears it.
		if (null != displayTimer)
		{
			displayTimer.Update(Time.deltaTime);
			if (displayTimer.GetIsElapsed())
			{
				FinishAlert();
			}
		}
        if (recentAlerts.Count > 0) {
            // Get rid of nulls
            recentAlerts.RemoveAll(o => (o == null));
            
            // Expired alerts are collected first, because removing from recentAlerts inside its
            // own foreach would throw.
            List<Alert> expiredAlerts = new List<Alert>();
            // Update timers
            foreach (Alert alert in recentAlerts) {
                if (alert.UpdateSpazTimer(Time.deltaTime)) {
                    expiredAlerts.Add(alert);
                }
            }
            // Remove them from the main list and destory the game object.
            foreach (Alert alert in expiredAlerts) {
                recentAlerts.Remove(alert);
                // recentAlerts owns these objects, and expiry destroys them.
                Destroy(alert.gameObject);
            }
        }
        
	}
	
	/// <summary>
	/// Add a given alerts
	/// </summary>
	/// <param name="NewAlert">New alert.</param>
	private void OnAlert( ref Alert NewAlert )
	{		
		if( null != NewAlert )
		{					
			Debug.Log("Got alert:" + NewAlert.typeOfAlert + "," + NewAlert.teamID + "," + localTeam + "," + (null != NewAlert.victim ? NewAlert.victim.name : "null"));
			//if we are the server, just ignore alerts. We don't want them sliding into position.
			//THEN THEY DON"T BLINK when they should and thus for all intents and purposes the server is AFK!!!
			if (uLink.Network.isServerOrCellServer || IsAlertAlreadyActiveOrQueuedOrSpazzed(NewAlert)) {
				// On a server, or for a duplicate, the alert is parked unshown. It never got a
				// block timer, so the next Update destroys it.
				recentAlerts.Add(NewAlert);
				return;
			}
			
			DoAlert(NewAlert);
		}	
	}
	
	/// <summary>
	/// Gets an alert given a type.
	/// </summary>
	/// <param name="Type">Type.</param>
	/// <param name="FetchedAlert">Fetched alert.</param>
	private void OnGetAlertByType( ref Alert.AlertType Type, ref Alert FetchedAlert )
	{
		// Returns the prefab itself, not an instance, and null when no prefab has that type.
		FetchedAlert = null;
		
		foreach( Alert CurAlert in alertPrefabs )
		{
			if( CurAlert.typeOfAlert == Type )
			{
				FetchedAlert = CurAlert;
				break;
			}
		}
	}
	
	/// <summary>
	/// Sets the enabled state of the alert manager.
	/// </summary>
	/// <param name="enabled">Enabled.</param>
	private void OnEnableAlerts(ref bool enable)
	{
		alertsEnabled = enable;
	}
	
	/// <summary>
	/// Finishes the alert and then dequeues the next alert if applicable.
	/// </summary>
	public void FinishAlert()
	{
		if( null != currentDisplayedAlert )
		{
			if( null != masterPanel )
			{
				masterPanel.Dismiss();
			}
			// Assign the alert to a new parent, so it persists even after the panel moved out of view.
			// This avoids it getting reset.
			
			currentDisplayedAlert.transform.parent = null;
			// Kept in recentAlerts so that equal alerts are blocked for its spazTime; after that
			// it is destroyed.
			recentAlerts.Add(currentDisplayedAlert);
			currentDisplayedAlert = null;
		}
		
		displayTimer = null;
		// Queue a new alert.
		if( pendingAlerts.Count > 0 )
		{
			// The queue is first in, first out.
			Alert QueuedAlert = pendingAlerts[ 0 ];
			DoAlert( QueuedAlert );
			pendingAlerts.RemoveAt( 0 );
		}
	}
	
	private bool IsAlertAlreadyActiveOrQueuedOrSpazzed(Alert NewAlert) {
		// Uses the Alert.Equals overload; a null current alert gives false.
		if (NewAlert.Equals(currentDisplayedAlert)) {
			return true;
		}

		return pendingAlerts.Exists(a => NewAlert.Equals(a)) || recentAlerts.Exists(a => NewAlert.Equals(a));
	}
	
	/// <summary>
	/// Actually start an alert.
	/// </summary>
	/// <param name="NewAlert">New alert.</param>
	private void DoAlert( Alert NewAlert )
	{
		// While an alert is on screen, new ones wait in pendingAlerts.
		if( null == currentDisplayedAlert )
		{
			if( null != NewAlert && null != masterPanel )
			{
				// Runs before the enabled check, so stale attack alerts are dropped even when this
				// one is discarded.
				ProcessPendingAlerts(NewAlert);
				// don't spend cycles processing alerts we can't
				// even see.
			
				//If we can't see or hear it, kill it.
				if (!alertsEnabled)
				{
					Destroy(NewAlert.gameObject);
					return;
				}
				
				// Figure out local team and whether or not we should be notified.
				Messenger<int>.BroadcastToAllListeners(MsgKeys.GetLocalTeam, ref localTeam);
				// A teamID of -1 shows to everyone. Otherwise the viewer's side needs non-empty
				// text, or the alert is destroyed.
				if (-1 == NewAlert.teamID || 
					(NewAlert.teamID == localTeam && NewAlert.FriendlyText.Length > 0) ||
					(NewAlert.teamID != localTeam && NewAlert.EnemyText.Length > 0)
					)
				{					
					currentDisplayedAlert = NewAlert;
					currentDisplayedAlert.transform.parent = masterPanel.transform;
					// Tell the panel to animate it in.
					masterPanel.SetAlert( currentDisplayedAlert );
					masterPanel.BringIn();
					// displayTime counts from now, and the block timer starts at the same moment.
					displayTimer = new Timer( currentDisplayedAlert.displayTime, false );

                    currentDisplayedAlert.BeginSpazTimer();
				
					if (TutorialManager.IsTutorialActive()) {
						// get rid of (Clone) so we can look up the victim alert. 
						// Tutorial stuff will pick this message up via Messenger.AddTarget.
						string CleanedAlertName = NewAlert.name.Replace("(Clone)", string.Empty);										
						// Example: "Foo(Clone)" with team 1 sends "Foo" and then "Foo1".
						Messenger.BroadcastToAllListeners(CleanedAlertName);
						Messenger.BroadcastToAllListeners(CleanedAlertName + NewAlert.teamID.ToString() );
					}

					// Aurally notify everyone that this alert occurred.
					if (null != NewAlert.victim) {
						Vector3 	AlertCoordinate = NewAlert.victim.transform.position;
						// When playAudioOnPing is false, the ping sound is muted.
						bool		IsMuteAudio		= !NewAlert.playAudioOnPing;
						Messenger<Vector3, bool>.BroadcastToAllListeners(MsgKeys.ShowPingFromWorldSpace, ref AlertCoordinate, ref IsMuteAudio);
					}
				}
				else
				{
					Destroy(NewAlert.gameObject);

				}
			}		
		}
		else 
		{
			pendingAlerts.Add(NewAlert);
		}
	}
	
	/// <summary>
	/// Emergengy ejector seat. Just for those moments when active alert and new alert are equally
	/// important (destroy chaos titan vs UI_ShieldBattery, UI_ShieldEmitter).
	/// </summary>
	/// <param name="alertToBeAdded">Alert to be added.</param>
	private void ProcessPendingAlerts(Alert alertToBeAdded)
	{
		List<Alert> discardedAlerts = new List<Alert>();
		
		// A destroyed battery, emitter or titan makes queued attack or summon alerts of that kind
		// obsolete. Team and victim are not compared.
		if (alertToBeAdded.typeOfAlert == Alert.AlertType.Destroyed_ShieldBattery) {
			foreach (Alert alert in pendingAlerts) {
				if (alert.typeOfAlert == Alert.AlertType.UnderAttack_ShieldBattery) {
					discardedAlerts.Add(alert);
				}
			}
		}
		else if (alertToBeAdded.typeOfAlert == Alert.AlertType.Destroyed_ShieldEmitter) {
			foreach (Alert alert in pendingAlerts) {
				if (alert.typeOfAlert == Alert.AlertType.UnderAttack_ShieldEmitter) {
					discardedAlerts.Add(alert);
				}
			}
		}
		else if (alertToBeAdded.typeOfAlert == Alert.AlertType.Destroyed_ChaosTitan) {
			foreach (Alert alert in pendingAlerts) {
				if (alert.typeOfAlert == Alert.AlertType.Summoned_ChaosTitan || 
					alert.typeOfAlert == Alert.AlertType.Summoning_ChaosTitan) { 
					discardedAlerts.Add(alert);
				}
			}
		}
		
			
		// Removed in a second pass so pendingAlerts is not changed while it is being enumerated.
		foreach (Alert alert in discardedAlerts) {
			pendingAlerts.Remove(alert);
		}
	}
}
