/*
 * Decides in Start whether this object's children stay on this machine. If they stay, it activates
 * them and, on a server, replaces each child that has a NetworkView with a networked instance of
 * the prefab named by its PrefabPointer. Start treats a non-empty result from GetServerZone as the
 * server side and an empty one as a client. Each replacement receives the placeholder's team,
 * immunity, energy alert, battery, emitter and teleporter data, and immunity and breakaway-monitor
 * references are then moved from placeholder to replacement before the placeholders are destroyed.
 * On a server, this work waits until both Start has run and the server has reported ready,
 * whichever happens last.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Object=UnityEngine.Object;
using uLink;

public class DestroyChildrenNetworked : uLink.MonoBehaviour
{
    /// <summary>
    /// Destroy_On_Both kills on either side; each of the other two kills only on the side it names.
    /// </summary>
    public enum KillObjects
    {
        Destroy_On_Client,
        Destroy_On_Server,
        Destroy_On_Both,

    }

    public KillObjects                          m_KillCondition;
    public bool                                 m_DebugEnable;

    public bool                                 m_DestroyDisabledChildren   = true;
    /// <summary>
    /// When this flag is set and OfflineManager reports offline mode, any kill decision is
    /// overridden and the children are enabled instead.
    /// </summary>
    public bool                                 m_EnableIfOffline           = true;

    /// <summary>
    /// m_ServerReady and m_Started are the two gates that ProcessNetworkedObjects checks. m_Killed
    /// stops a later ServerStarted message from enabling children that Start chose to remove.
    /// </summary>
    private bool                                m_ServerReady;
    private bool                                m_Started;
    private bool                                m_Killed;

    private void OnEnable()
    {
        Messenger.AddListener( this.gameObject, "ServerStarted", new Callback(OnServerStarted)); 
    }
    
    private void OnDisable()
    {
        Messenger.RemoveListener( this.gameObject, "ServerStarted", new Callback(OnServerStarted)); 
    }


    // Use this for initialization
    private void Start()
    {
        m_Started = true;
        // Start asks listeners for the current ready state, because ServerStarted may have been
        // sent before this object subscribed.
        Messenger<bool>.BroadcastToAllListeners( "IsServerStarted", ref m_ServerReady );

        bool kill = m_KillCondition==KillObjects.Destroy_On_Both;
        string zone = string.Empty;
        Messenger<string>.BroadcastToAllListeners("GetServerZone", ref zone);
        // zone stays empty when no listener answers, so with no answer the object takes the client
        // branch.
        if (zone.Length == 0) 
        {
            if (m_KillCondition == KillObjects.Destroy_On_Client)
            {
                kill = true;
            }
        }
        else
        {
            if (m_KillCondition == KillObjects.Destroy_On_Server)
            {
                kill = true;
            }
        }

        if ( m_EnableIfOffline && OfflineManager.IsOfflineMode() )
        {
            kill = false;   // you can disable anything if your in offline mode.
        }
        
        // m_DebugEnable sends every case down the enable path, even when kill is true.
        if ( m_DebugEnable || !kill)
        {
            Debug.Log( "Enabling " + gameObject.name + ":" + m_KillCondition );
            ProcessNetworkedObjects();
            return;
        }
        else
        {
            // With m_DestroyDisabledChildren false, killing only sets m_Killed and the children
            // stay as they were. When it is true, only inactive children are removed, and active
            // ones are left in place.
            m_Killed = true;
            if ( m_DestroyDisabledChildren )
            {
                Transform obj           = transform;
                int count               = obj.childCount;
                // Destroy is deferred to the end of the frame, so childCount and the child indices
                // do not shift while this loop runs.
                for ( int i=0; i< count; i++ )
                {
                    GameObject childObj                 =  obj.GetChild(i).gameObject;
                    if ( !childObj.activeInHierarchy )
                    {
                        Destroy(childObj);
                    }
                }
            }
        }
    }

    private void OnServerStarted()
    {
        m_ServerReady = true;
        if ( !m_Killed )
        {
            ProcessNetworkedObjects();
        }
    }

    private void ProcessNetworkedObjects()
    {
        // If ServerStarted arrives before Start, this call returns early because m_Started is
        // still false, and Start repeats the work later. On clients only m_Started gates it.
        if ( ( uLink.Network.isServerOrCellServer && !m_ServerReady ) || !m_Started )
        {
            return;
        }

        Transform obj           = transform;
        int count               = obj.childCount;
        for ( int i=0; i< count; i++ )
        {
            GameObject childObj                 =  obj.GetChild(i).gameObject;
            // All direct children are activated on every side, including placeholders that the
            // server replaces and destroys below.
            childObj.SetActive(true);
        }

        if ( m_DebugEnable )
        {
            AudioListener al    = gameObject.GetComponentInChildren<AudioListener>();
            if ( null!= al )
            {
                Debug.Log( "Disabled audio listener" );
                al.enabled      = false;
            }
        }

        // The dictionary maps each placeholder's transform to its spawned replacement. Only the
        // server branch fills it, so on clients the remapping and destroy steps below find nothing
        // to do.
        Dictionary<Transform, Transform>        objDictionary       = new Dictionary<Transform, Transform>();

        // Walk the heirarchy.
        uLink.NetworkView[]         viewList            = GetComponentsInChildren<uLink.NetworkView>(true);
        // Passing true to GetComponentsInChildren includes inactive objects as well as a
        // NetworkView on this object itself.
        foreach( uLink.NetworkView view in viewList)
        {

            if ( uLink.Network.isServerOrCellServer )
            {
                // A view that already has an id only triggers this warning; it is still replaced
                // like the others.
                if ( view.viewID != uLink.NetworkViewID.unassigned )
                {
                    Debug.LogWarning( "Have a Network View in DestroyChildrenNetworked with Manual ViewID.  That doesn't work! (" + view.name + ")" );
                }

                GameObject          viewObj             = view.gameObject;
                PrefabPointer       prefabRef           = viewObj.GetComponent<PrefabPointer>();
                Spawnable           targetSpawnable     = viewObj.GetComponent<Spawnable>();

                if ( null != prefabRef && null != prefabRef.GetPrefab() )
                {
                    // -1 is sent as the team when the placeholder has no Spawnable.
                    int             targetTeam          = -1;

                    if ( null != targetSpawnable )
                    {
                        targetTeam                  = targetSpawnable.m_Team;
                    }
                    // Create an instance of the prefab for all to see.
                    GameObject newObj               =  uLink.Network.Instantiate<int>( prefabRef.GetPrefab(), viewObj.transform.position, viewObj.transform.rotation, (uLink.NetworkGroup)0, targetTeam ) as GameObject;
                    // The team travels as the int initial data of Instantiate<int>, in network
                    // group 0. On a null result the placeholder is left out of the map, so it is
                    // never destroyed.
                    if ( null== newObj )
                    {
                        Debug.LogError( "Failed to instantiate new object from spawnable (" + viewObj.name + ") prefab (" + prefabRef.GetPrefabName() + ")" );
                    }
                    else
                    {
                        // Set the object name to match the parent placeholder so we can easily
                        // identify the network object
                        newObj.transform.parent         = viewObj.transform.parent;
                        newObj.name                     = viewObj.name;

                        // Also update the new ones spawnable with the old objects target
                        Spawnable           spawnable   = newObj.GetComponent<Spawnable>();
                        if ( null!= targetSpawnable && null != spawnable )
                        {
                            // These copies overwrite what the prefab's Spawnable held. The
                            // immunity entries can still point at placeholders until the remapping
                            // pass further down.
                            spawnable.m_Team                = targetSpawnable.m_Team;
                            spawnable.m_ImmunityObjects     = targetSpawnable.m_ImmunityObjects;
                            spawnable.m_ImmunitySelection   = targetSpawnable.m_ImmunitySelection;

                        }

                        PrefabPointer       newPointer      = newObj.GetComponent<PrefabPointer>();
                        if ( null != newPointer )
                        {
                            newPointer.SetPrefab( prefabRef.GetPrefab() );
                        }

                        // If we have energy battery( shields ), set them up to alert properly as well
                        EnergyPool []            powerObjList    = viewObj.GetComponents<EnergyPool>();
                        EnergyPool []            newPowerList    = newObj.GetComponents<EnergyPool>();

                        if ( ( powerObjList.Length > 0 ) && ( newPowerList.Length > 0 ) )
                        {
                            // For each EnergyPool on the new object, the first placeholder pool
                            // with the same m_EnergyType supplies the alert types, and a pool with
                            // no match keeps the prefab's settings.
                            foreach( EnergyPool newPower in newPowerList )
                            {
                                foreach( EnergyPool orgPow in powerObjList )
                                {
                                    if ( orgPow.m_EnergyType == newPower.m_EnergyType )
                                    {
                                        newPower.alertOnDamageType  = orgPow.alertOnDamageType;
                                        newPower.alertOnDestroyType = orgPow.alertOnDestroyType;
                                        break;
                                    }
                                }
                            }

                        }

                        // If we have a shield battery, make sure to pass that on
                        ShieldBattery       origBattery         = viewObj.GetComponent<ShieldBattery>();
                        ShieldBattery       newBattery          = newObj.GetComponent<ShieldBattery>();

                        if ( ( origBattery != null ) && ( newBattery != null ) )
                        {
                            newBattery.batteryID        = origBattery.batteryID;
                        }

                        // If we have a shield emitter, make sure to pass that on
                        ShieldEmitter       origEmitter         = viewObj.GetComponent<ShieldEmitter>();
                        ShieldEmitter       newEmitter          = newObj.GetComponent<ShieldEmitter>();
            
                        if ( ( origEmitter != null ) && ( newEmitter != null ) )
                        {
                            newEmitter.emitterID        = origEmitter.emitterID;
                        }

                        // If we have a capture point teleporter, make sure to pass that on
                        CapturePointTeleporter      origPort        = viewObj.GetComponent<CapturePointTeleporter>();
                        CapturePointTeleporter      newPort         = newObj.GetComponent<CapturePointTeleporter>();
            
                        if ( ( origPort != null ) && ( newPort != null ) )
                        {
                            newPort.m_SpawnerID         = origPort.m_SpawnerID;
                        }

                        // Notify all spawners if either need to be the target of this spawn
                        Messenger<GameObject, GameObject>.BroadcastToAllListeners( "UpdateSpawnerTarget", ref viewObj, ref newObj );
                        // Add throws if the transform is already a key, so two NetworkViews on one
                        // placeholder would make the second Add fail after its instance had
                        // already been spawned.
                        objDictionary.Add( viewObj.transform, newObj.transform );
                    }
                }
                else
                {
                    // Nothing is spawned for this child, and it stays active and is not destroyed.
                    Debug.LogWarning( "Missing Prefab Or Spawnable in obj " + viewObj.name + " for DestroyChildrenNetworked" );
                }
            }           
        }

        // Copy over immunity objects from the original
        foreach( KeyValuePair<Transform, Transform>     kvp in objDictionary )
        {
            // Value is the spawned replacement, not the placeholder, so the new object's immunity
            // list is the one remapped here.
            Transform       original        = kvp.Value;

            Spawnable       spawner         = original.GetComponent<Spawnable>();
            
            if ( null != spawner )
            {
                for ( int i=0; i<spawner.m_ImmunityObjects.Length; i++ )
                {
                    Transform       immunity;
                    // Entries that point at a placeholder now point at its replacement; null
                    // entries and entries outside the map are left as they were.
                    if ( ( null != spawner.m_ImmunityObjects[i] ) && ( objDictionary.TryGetValue( spawner.m_ImmunityObjects[i], out immunity ) ) )
                    {
                        spawner.m_ImmunityObjects[i]    = immunity;
                    }                        
                }
            }
        }
        
        // Check for breakaway sections and transfer that data to the new object relationship        
        BreakawaySectionMonitor[]       monitorList     = ( FindObjectsOfType( typeof( BreakawaySectionMonitor )) as BreakawaySectionMonitor[] );
        // FindObjectsOfType searches every active monitor in the loaded scenes, not just this
        // object's children, so any monitor that listed a placeholder ends up listing its
        // replacement.
        for ( int i=0; i<monitorList.Length; i++ )
        {
            for ( int j=0; j<monitorList[i].m_MonitorObjects.Length; j++ )
            {
                Transform   targetMonitor;
                
                if ( null != monitorList[i].m_MonitorObjects[j]             &&
                     objDictionary.TryGetValue( monitorList[i].m_MonitorObjects[j], out targetMonitor ) )
                {
                    monitorList[i].m_MonitorObjects[j]      = targetMonitor;
                }
            }
        }
        
        {
        
            // Now destroy the old objects
            if ( uLink.Network.isClient || uLink.Network.isServerOrCellServer)
            {
                // PrepareForSilentDeath is sent to each placeholder before its Destroy call, and
                // the removal itself happens at the end of the frame.
                foreach( Transform targetObj in objDictionary.Keys )
                {
                    Messenger.Broadcast(targetObj.gameObject, "PrepareForSilentDeath");
                    Destroy( targetObj.gameObject );
                }
            }
            
        }
    }
}
