/*
 * Keeps one manager GameObject per process that routes point-of-interest activation between the
 * server and its clients. Requests arrive as Messenger events registered in OnEnable. On a server
 * or cell server they become RPCs that carry network view IDs, sent either to one client or to all
 * other connections. On any other process they are applied locally by broadcasting DeactivatePOI
 * and then ActivatePOI to the target. The static cache of the manager object is filled in Awake
 * and cleared in OnDestroy. RPCs go through this object's NetworkView, which
 * SetUpNetworkedPOIManagerGameObject attaches and gives the allocated view ID.
 */
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Manages this process's POIs.
/// Handles RPC functions for POIs activation on server and client.
/// Manages client's access to individual POIs.
/// </summary>
public class POIManager : uLink.MonoBehaviour
{
    //Private Member Variables
    private const string s_GameObjectName = "POIManager";
    /// <summary>
    /// Guards registration so each listener is added once and removed once, even if OnEnable or
    /// OnDisable is called twice in a row.
    /// </summary>
    private bool m_Enabled = false;
    /// <summary>
    /// Holds the object of whichever instance woke most recently; it is cleared only by that same
    /// object's OnDestroy.
    /// </summary>
    private static GameObject s_POIManagerGameObject = null;
    
    
    //**************************************************************************
    //Unity callbacks
    //**************************************************************************
    
    /// <summary>
    /// Caches this POIManager gameobject.
    /// </summary>
    private void Awake()
    {
        // Unity runs Awake inside AddComponent on an active object, so SetUpPOIManagerGameObject
        // finds the cache filled as soon as it returns.
        s_POIManagerGameObject = this.gameObject;
    }
    
    /// <summary>
    /// Called when the component is enabled.
    /// Registers for events.
    /// </summary>
    public void OnEnable()
    {
        if (!m_Enabled)
        {
            m_Enabled = true;
            Messenger<GameObject, bool>.AddListener(this.gameObject, "POIManagerActivatePOI", OnPOIManagerActivatePOI);
            Messenger<uLink.NetworkPlayerWrapper, GameObject, bool>.AddListener(this.gameObject, "POIManagerActivatePOIOnClient", OnPOIManagerActivatePOIOnClient);
            Messenger<GameObject, GameObject, bool>.AddListener(this.gameObject, "POIManagerConditionalActivatePOI", OnPOIManagerConditionalActivatePOI);
            Messenger<int, bool>.AddListener(this.gameObject, MsgKeys.MoveNextTeamPOI, OnMoveNextTeamPOI);
        }
    }
    
    /// <summary>
    /// Called when the component is disabled.
    /// Deregisters for events.
    /// </summary>
    public void OnDisable()
    {
        if (m_Enabled)
        {
            m_Enabled = false;
            Messenger<GameObject, bool>.RemoveListener(this.gameObject, "POIManagerActivatePOI", OnPOIManagerActivatePOI);
            Messenger<uLink.NetworkPlayerWrapper, GameObject, bool>.RemoveListener(this.gameObject, "POIManagerActivatePOIOnClient", OnPOIManagerActivatePOIOnClient);
            Messenger<GameObject, GameObject, bool>.RemoveListener(this.gameObject, "POIManagerConditionalActivatePOI", OnPOIManagerConditionalActivatePOI);
            Messenger<int, bool>.RemoveListener(this.gameObject, MsgKeys.MoveNextTeamPOI, OnMoveNextTeamPOI);
        }
    }
    
    /// <summary>
    /// Called when destroying this component.
    /// Uncaches POIManager gameObject.
    /// </summary>
    private void OnDestroy()
    {
        // Clears the cache only if it still points at this object, so destroying an older instance
        // doesn't drop a newer one.
        if (POIManager.s_POIManagerGameObject == this.gameObject)
        {
            POIManager.s_POIManagerGameObject = null;
        }
    }
    
    //**************************************************************************
    //Static functions
    //**************************************************************************
    public static void SetUpPOIManagerGameObject()
    {
        if (null == POIManager.s_POIManagerGameObject)
        {
            // The new component's Awake stores this object in the static cache, so nothing is
            // assigned here.
            new GameObject("POIManager").AddComponent<POIManager>();
        }
    }
    
    /// <summary>
    /// Creates the manager if needed, then makes sure it has a NetworkView carrying the given ID,
    /// so RPCs addressed to that ID reach this component.
    /// </summary>
    public static void SetUpNetworkedPOIManagerGameObject(uLink.NetworkViewID AllocatedNetworkViewID)
    {
        if(null == POIManager.s_POIManagerGameObject)
        {
            POIManager.SetUpPOIManagerGameObject();
        }
        
        NetworkPOIManagerGameObject(AllocatedNetworkViewID);        
    }
    
    /// <summary>
    /// Returns the singleton instance of POIManager.
    /// </summary>
    public static GameObject GetPOIManagerGameObject()
    {
        // Lazily creates the manager only on a process that is neither a server nor a connected
        // client. A connected client or a server gets null until one of the setup functions has
        // run.
        if (null == POIManager.s_POIManagerGameObject)
        {
            if (!uLink.Network.isClient ||
                uLink.Network.status != uLink.NetworkStatus.Connected) //Must be connected to get gameobject
            {
                if (!uLink.Network.isServerOrCellServer)
                {
                    POIManager.SetUpPOIManagerGameObject();
                }
            }
        }   
        return POIManager.s_POIManagerGameObject;
    }
    
    
    //**************************************************************************
    //Member functions
    //**************************************************************************
    private void OnMoveNextTeamPOI(ref int OwnerTeam, ref bool IncludeSecondaryPOIs)
    {
        // A local copy, so forcing secondary POIs on below leaves the caller's ref flag unchanged.
        bool shouldIncludeSecondaryPOIs = IncludeSecondaryPOIs;

        if (OwnerTeam == (int)Team.NONE || OwnerTeam == (int)Team.TEAM_NEUTRAL)
        {
            //don't support iterating over teamless/neutral POIs for now
            return;
        }

        GameObject activePOI = null;
        // The ref stays null if no listener answers, which the index search below treats as no
        // active POI.
        Messenger<GameObject>.BroadcastToAllListeners("GetActivePOI", ref activePOI);

        ArrayList teamPOIs = new ArrayList();
        // The order the listeners fill this list in defines the cycling order.
        Messenger<int, ArrayList>.BroadcastToAllListeners("GetTeamPOI", ref OwnerTeam, ref teamPOIs);

        if (teamPOIs.Count <= 0)
        {
            return;
        }

        bool hasPrimaryTeamPOIs = false;
        // Each element is cast to POI by foreach, so any other object in the list would throw
        // InvalidCastException.
        foreach (POI entry in teamPOIs)
        {
            if (!entry.m_IsSecondaryTeamPOI)
            {
                hasPrimaryTeamPOIs = true;
                break;
            }
        }

        //there are no primary POIs for teh current map/sector so just cycle through secondary POIs
        if (!hasPrimaryTeamPOIs)
        {
            shouldIncludeSecondaryPOIs = true;
        }

        int activePOIIndex = 0;
        if (null != activePOI)
        {
            foreach (POI teamPOI in teamPOIs)
            {
                if (teamPOI.gameObject == activePOI)
                {
                    break;
                }

                activePOIIndex++;
            }
        }

        // Starts at the entry after the active one and wraps. For example, with 4 POIs, active at
        // index 1, and index 2 secondary and excluded: i=2 is skipped and i=3 is activated. With a
        // single POI, i = (0+1)%1 = 0, which equals the active index, so nothing is activated.
        int i = (activePOIIndex + 1) % teamPOIs.Count;

        // Stops on reaching the active index again, so the current POI is never reactivated. At
        // least one entry is eligible, because secondaries are forced on when no primaries exist.
        while(i != activePOIIndex)
        {
            POI newPOI = teamPOIs[i] as POI;
            if (!shouldIncludeSecondaryPOIs && newPOI.m_IsSecondaryTeamPOI)
            {
                i = (i + 1) % teamPOIs.Count;
            }
            else
            {
                // ActivatePOI does nothing on a server, so this only takes effect on non-server
                // processes.
                ActivatePOI(newPOI.gameObject, false);
                break;
            }
        }

    }


    /// <summary>
    /// Messenger handlers receive ref parameters. This one unwraps them and forwards to the
    /// GameObject overload.
    /// </summary>
    private void OnPOIManagerConditionalActivatePOI(ref GameObject FromPOIGameObject, ref GameObject ToPOIGameObject, ref bool UseSmoothing)
    {
        ConditionalActivatePOI(FromPOIGameObject, ToPOIGameObject, UseSmoothing);
    }
    
    private void OnPOIManagerActivatePOI(ref GameObject POIGameObject, ref bool UseSmoothing)
    {
        // Servers ignore local activation requests. Clients reach activation through the RPCs
        // instead.
        if(!uLink.Network.isServerOrCellServer)
        {
            ActivatePOI(POIGameObject, UseSmoothing);
        }
    }
    
    private void OnPOIManagerActivatePOIOnClient(ref uLink.NetworkPlayerWrapper ClientNetworkPlayer, ref GameObject POIGameObject, ref bool UseSmoothing)
    {
        // Only a server can forward an activation to a specific client.
        if(uLink.Network.isServerOrCellServer)
        {
            ActivatePOIOnClient(ClientNetworkPlayer, POIGameObject, UseSmoothing);
        }
    }

    //**************************************************************************
    //Static Member Functions
    //**************************************************************************    
    private static void NetworkPOIManagerGameObject(uLink.NetworkViewID AllocatedNetworkViewID)
    {
        // Reuses an existing NetworkView or adds one, then overwrites its view ID with the
        // allocated one.
        uLink.NetworkView networkView = POIManager.s_POIManagerGameObject.GetComponent<uLink.NetworkView>();
        if(null == networkView)
        {
            networkView = POIManager.s_POIManagerGameObject.AddComponent(typeof(uLink.NetworkView)) as uLink.NetworkView;
        }
        
        networkView.viewID = AllocatedNetworkViewID;
    }
    
    
        
    private void ActivatePOI(GameObject POIGameObject, bool UseSmoothing)
    {
        if(!uLink.Network.isServerOrCellServer && null != POIGameObject)
        {
            // Every listener is told to deactivate first, so after ActivatePOI is sent only the
            // target should remain active.
            Messenger.BroadcastToAllListeners("DeactivatePOI");
            Messenger<bool>.Broadcast(POIGameObject, "ActivatePOI", ref UseSmoothing);
        }
    }

    private void ActivatePOIOnClient(uLink.NetworkPlayerWrapper ClientNetworkPlayer, GameObject POIGameObject, bool UseSmoothing)
    {
        if (uLink.Network.isServerOrCellServer)
        {
            // Sends the POI's view ID, which RPCActivatePOI resolves on the client. POIGameObject
            // must be non-null and carry a NetworkView, otherwise this dereference throws.
            NetworkManager.RPC(this.networkView, "RPCActivatePOI", ClientNetworkPlayer.np, POIGameObject.GetComponent<uLink.NetworkView>().viewID, UseSmoothing);
        }
    }

    private void ConditionalActivatePOI(GameObject FromPOIGameObject, GameObject ToPOIGameObject, bool UseSmoothing)
    {
        if (uLink.Network.isServerOrCellServer)
        {
            // Absent objects or views map to NetworkViewID.unassigned, so the RPC can still be
            // sent when either end is missing.
            uLink.NetworkView FromPOINetworkView = (null != FromPOIGameObject) ? FromPOIGameObject.GetComponent<uLink.NetworkView>() : null;
            uLink.NetworkView ToPOINetworkView = (null != ToPOIGameObject) ? ToPOIGameObject.GetComponent<uLink.NetworkView>() : null;
            uLink.NetworkViewID FromPOINetworkViewID = (null != FromPOINetworkView) ? FromPOINetworkView.viewID : uLink.NetworkViewID.unassigned;
            uLink.NetworkViewID ToPOINetworkViewID = (null != ToPOINetworkView) ? ToPOINetworkView.viewID : uLink.NetworkViewID.unassigned;

            // Sends to every other connection. Each receiver then applies the From/To rule itself.
            NetworkManager.RPC(this.networkView, "RPCConditionalActivatePOI", uLink.RPCMode.Others, FromPOINetworkViewID, ToPOINetworkViewID, UseSmoothing);
        }
        else
        {
            // Off-server path: resolves the views locally and applies the same rule the RPC
            // receivers use.
            uLink.NetworkView FromPOINetworkView = null;
            if(null != FromPOIGameObject)
            {
                FromPOINetworkView = FromPOIGameObject.GetComponent<uLink.NetworkView>();
            }
            
            uLink.NetworkView ToPOINetworkView = null;
            if(null != ToPOIGameObject)
            {
                ToPOINetworkView = ToPOIGameObject.GetComponent<uLink.NetworkView>();
            }
            
            ConditionalActivatePOI(FromPOINetworkView, ToPOINetworkView, UseSmoothing);
        }
    }
    
    /// <summary>
    /// Activates To only when From is absent or reports itself active, and To reports itself
    /// visible. For example, if From answers inactive, nothing happens, whatever To's state.
    /// </summary>
    private void ConditionalActivatePOI(uLink.NetworkView FromPOINetworkView, uLink.NetworkView ToPOINetworkView, bool UseSmoothing)
    {
        if(!uLink.Network.isServerOrCellServer)
        {
            bool allowToPOIActivation = false;
            // The second test uses Unity's overloaded equality, so a destroyed From object counts
            // as absent.
            if(null == FromPOINetworkView || null == FromPOINetworkView.gameObject)
            {
                allowToPOIActivation = true;
            }
            else
            {
                bool IsPOIActive = false;
                // The flag starts false and stays false if no listener on that object answers,
                // which blocks activation.
                Messenger<bool>.Broadcast(FromPOINetworkView.gameObject, "GetIsPOIActive", ref IsPOIActive);
                if(IsPOIActive)
                {
                    allowToPOIActivation = true;
                }
            }
            
            if(allowToPOIActivation && null != ToPOINetworkView)
            {
                bool IsPOIVisible = false;
                // Visibility defaults to false in the same way, so an unanswered query blocks
                // activation.
                Messenger<bool>.Broadcast(ToPOINetworkView.gameObject, "GetIsPOIVisible", ref IsPOIVisible);
                if(IsPOIVisible)
                {
                    ActivatePOI(ToPOINetworkView.gameObject, UseSmoothing);
                }
            }
        }
    }

    /// <summary>
    /// Invoked by name from ActivatePOIOnClient's RPC on the receiving client.
    /// </summary>
    [RPC]
    private void RPCActivatePOI(uLink.NetworkViewID POINetworkViewID, bool UseSmoothing)
    {
        if (!uLink.Network.isClient ||
            uLink.Network.status != uLink.NetworkStatus.Connected) //Must be connected to client to do RPC
        {
            return;
        }

        // Find yields null for an ID this client doesn't know, and the request is then dropped.
        uLink.NetworkView POIView = uLink.NetworkView.Find(POINetworkViewID);
        if (null != POIView)
        {
            ActivatePOI(POIView.gameObject, UseSmoothing);
        }       
    }    
    
    [RPC]
    private void RPCConditionalActivatePOI(uLink.NetworkViewID FromPOINetworkViewID, uLink.NetworkViewID ToPOINetworkViewID, bool UseSmoothing)
    {
        if (!uLink.Network.isClient ||
            uLink.Network.status != uLink.NetworkStatus.Connected) //Must be connected to client to do RPC
        {
            return;
        }
        
        // Either lookup may be null. ConditionalActivatePOI treats a null From as permission and a
        // null To as nothing to activate.
        uLink.NetworkView FromPOIView = uLink.NetworkView.Find(FromPOINetworkViewID);
        uLink.NetworkView ToPOIView = uLink.NetworkView.Find(ToPOINetworkViewID);
        ConditionalActivatePOI(FromPOIView, ToPOIView, UseSmoothing);
    }        
}
