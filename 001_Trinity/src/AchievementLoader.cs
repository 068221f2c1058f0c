/*
 * Creates the AchievementTrigger components that track a player's achievement progress for the
 * equipped ship. On a connected client, Start waits one frame and then schedules
 * InitializeAchievements. That method finds the AchievementList, resolves the PlayerNode and ship
 * ID, and gets the player's user options: directly from the PlayerNode on a server, or by API
 * broadcast on a client. It then requests that ship's achievement options. When
 * "ShipAchievementsLoaded" arrives, a connected client only stores the options. A server or
 * offline game adds one trigger for each applicable achievement that is unfinished or repeatable.
 * Awards made on the server are relayed to the owning client by RPC.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using QuavaVoAPIModels;

public class AchievementLoader : uLink.MonoBehaviour
{
    /// <summary>
    /// When true, completed achievements are loaded as well and their progress restarts at 0.
    /// </summary>
    public bool m_DEBUGLoadAllAchievements = false;

    PlayerNode m_PlayerNode;
    AchievementList m_AchievementList;
    Dictionary<int,Option> m_AchievementOptions;
    Dictionary<int,UserOption> m_PlayerOptions;
    /// <summary>
    /// Set by "AchievementResetRepeatableProgress" and used by the next OnShipAchievementsLoaded,
    /// which zeroes repeatable progress once and then clears the flag.
    /// </summary>
    bool m_ResetRepeatables = false;

    /// <summary>
    /// Stays -1 until SetPlayerNode copies the ship ID from the node's metrics.
    /// </summary>
    int m_ShipOptionID = -1;

    public IEnumerator Start()
    {
        if( uLink.Network.isClient && uLink.Network.status == uLink.NetworkStatus.Connected )
        {
            yield return null; // Wait for the PlayerNode to get instantiated first.
            // Invoke finds the method by its name string, so renaming InitializeAchievements
            // breaks this call.
            Invoke( "InitializeAchievements", 0.01f );
        }
    }

    public void SetPlayerNode( PlayerNode node )
    {
        m_PlayerNode = node;
        m_ShipOptionID = node.Metrics.ShipOptionID;
    }

    public void InitializeAchievements()
    {
        Messenger<AchievementList>.BroadcastToAllListeners( "GetAchievementList", ref m_AchievementList );
        if( null == m_AchievementList )
        {
            Debug.LogWarning( "Error initing achievements: need an AchievementList somewhere" );
            return;
        }

        // With no node set yet, the node is requested from this GameObject's own listeners; that
        // requires a network view and NetworkObject.sm_Self to exist first.
        if( m_PlayerNode == null )
        {
            if( null == networkView ||
                null == NetworkObject.sm_Self )
            {
                Debug.LogWarning( "Error initing achievements: need a uLink.NetworkView component on the ship, or missing NetworkObject." );
                return;
            }

            PlayerNode LocalPlayerNode = null;
            Messenger<PlayerNode>.Broadcast(gameObject, "GetPlayerNode", ref LocalPlayerNode, true );
            if( LocalPlayerNode == null )
            {
                Debug.LogWarning( "Error initing achievements: unable to find PlayerNode" );
                return;
            }

            SetPlayerNode( LocalPlayerNode );
        }

        if( uLink.Network.isServerOrCellServer )
        {  
            // Server haz the data
            m_PlayerOptions = m_PlayerNode.m_PlayerOptions;
        }
        else
        {
            // Client must do a deepcopy, and
            // beware, this will break when trying to make a BOT_SERVER version of this game that does its own shell stuff.
            Messenger<Dictionary<int, UserOption>>.BroadcastToAllListeners( "EndAPI:GetUserOptions", ref m_PlayerOptions );
        }

        if( null != m_PlayerOptions )
        {
            // we process in order of shipoptionid, but subprocess checks for pidship or pidto
            GameObject ReturnMessageTarget = gameObject;
            // This GameObject is passed as the reply target, so the answer reaches
            // OnShipAchievementsLoaded through the listener added in OnEnable.
            Messenger<int, GameObject>.BroadcastToAllListeners( "LoadAchievementsForShip", ref m_ShipOptionID, ref ReturnMessageTarget );
        }
        else
        {
            Debug.Log( "Had a null playeroptions: " + this );
        }
    }

    void OnEnable()
    {
        Messenger<Dictionary<int, Option>>.AddListener( gameObject, "ShipAchievementsLoaded", OnShipAchievementsLoaded );
        Messenger.AddListener( gameObject, "AchievementResetRepeatableProgress", OnAchievementResetRepeatableProgress );
        Messenger<int, bool>.AddListener( gameObject, "DoServerUIAchievement", OnDoServerUIAchievement );
    }

    void OnDisable()
    {
        Messenger<Dictionary<int,Option>>.RemoveListener( gameObject, "ShipAchievementsLoaded", OnShipAchievementsLoaded );
        Messenger.RemoveListener(gameObject, "AchievementResetRepeatableProgress", OnAchievementResetRepeatableProgress );
        Messenger<int, bool>.RemoveListener(gameObject, "DoServerUIAchievement", OnDoServerUIAchievement );
    }

    void OnDoServerUIAchievement( ref int ListIndex, ref bool FirstTime )
    {
        // Relays only from a server, and only for a human player who is still connected; the
        // client receives the same list index and first-time flag.
        if( m_PlayerNode != null &&
            uLink.Network.isServerOrCellServer &&
            !m_PlayerNode.m_IsBot &&
            !m_PlayerNode.IsDisconnected() &&
            null != NetworkObject.sm_Self )
        {
            NetworkManager.RPC( NetworkObject.sm_Self.networkView, "RPCClientDoAchievement", m_PlayerNode.m_NetworkPlayer, ListIndex, FirstTime );
        }
    }


    void OnShipAchievementsLoaded( ref Dictionary<int,Option> OptionsDict)
    {
        // Stored before the client check, so connected clients keep the options even though they
        // build no triggers.
        m_AchievementOptions = OptionsDict;

        if( uLink.Network.isClient && uLink.Network.status == uLink.NetworkStatus.Connected )
        {
            // achievements are visual only, and only when triggered by server on a client.
            return;
        }

        // Offline means neither a connected client nor a server; in that case repeatable progress
        // is reset on every load.
        bool IsClientOffline = !( uLink.Network.isClient && uLink.Network.status == uLink.NetworkStatus.Connected ) && !uLink.Network.isServerOrCellServer;

        // The player's progress entries that sit under the current ship.
        Dictionary<int, UserOption> ShipAchievementOptions = QuavaVoAPI.GetUserOptionChildren( m_ShipOptionID, ref m_PlayerOptions );
        GameMode.GameModeEnum CurrGameMode = GameMode.GameModeEnum.All;
        Messenger<GameMode.GameModeEnum>.BroadcastToAllListeners("GetGameMode", ref CurrGameMode);

        foreach (KeyValuePair<int, Option> AchievementKVP in m_AchievementOptions)
        {
            int CurrAchievementOptionIndex = AchievementKVP.Key;
            Option CurrOption = AchievementKVP.Value;

            // An achievement is skipped only when it belongs to another ship and has neither the
            // "All" extra nor the current game mode's extra. For example, on ship 5 an option with
            // parent 9 that carries the current mode's extra is still kept.
            if( CurrOption.ParentOptionID != m_ShipOptionID && // Check and see if this achievement applies to the currently equipped ship...
                                                               // OR if it applies to any ship at all...
                !CurrOption.HasExtra( GameMode.GameModeEnum.All.ToString() ) && 
                !CurrOption.HasExtra( CurrGameMode.ToString() ) ) 
            {
                continue; // use of a nonmatching ship for progress does not come here.
            }

            UserOption CurrUserOption;
            // Progress is looked up under the ship first, then in the player's full option set,
            // and otherwise starts as a new UserOption; whichever is found is recorded under the
            // ship.
            if( !ShipAchievementOptions.TryGetValue( CurrAchievementOptionIndex, out CurrUserOption ) )
            {
                if( !m_PlayerOptions.TryGetValue( CurrAchievementOptionIndex, out CurrUserOption ) )
                    CurrUserOption = new UserOption( CurrAchievementOptionIndex );
                ShipAchievementOptions.Add( CurrAchievementOptionIndex, CurrUserOption );
            }

            // The trigger gets a new UserOption built from the stored one. Below, a completed
            // achievement that is not repeatable is skipped unless the debug flag is set.
            CurrUserOption = new UserOption( CurrUserOption );
            // currUserOption represents current progress
            // currOption represents the defined achievement

            if( CurrUserOption.Progress != UserOption.s_ProgressCompleted ||
                CurrOption.IsRepeatable ||
                m_DEBUGLoadAllAchievements )
            {
                if( m_DEBUGLoadAllAchievements && 
                    CurrUserOption.Progress == UserOption.s_ProgressCompleted )
                {
                    CurrUserOption.Progress = 0.0f; // yikes!
                }
                if (IsClientOffline || m_ResetRepeatables)
                {
                    if( CurrOption.IsRepeatable )
                        CurrUserOption.Progress = 0.0f;
                }
                // Options with the "matchReset" extra restart from 0 on every load.
                if( CurrOption.HasExtra( "matchReset") )
                    CurrUserOption.Progress = 0.0f;

                // An option whose ID matches no Achievement definition gets no trigger.
                Achievement AchInfo = m_AchievementList.GetAchievementFromOption((Constants.Achievements)CurrAchievementOptionIndex);
                if (null != AchInfo)
                {
                    // Each load adds new components to this GameObject, one for each qualifying
                    // achievement.
                    AchievementTrigger AchComponent = gameObject.AddComponent<AchievementTrigger>();
                    if( null != AchComponent )
                    {
                        AchComponent.InitDynamic(m_PlayerNode, AchInfo, CurrOption, CurrUserOption);
                    }
                }
            }
        }

        // A reset request applies to a single load only.
        m_ResetRepeatables = false;
    }

    void OnAchievementResetRepeatableProgress()
    {
        AchievementResetRepeatableProgress();
    }

    /// <summary>
    /// Takes effect only at the next OnShipAchievementsLoaded.
    /// </summary>
    public void AchievementResetRepeatableProgress()
    {
        m_ResetRepeatables = true;
    }
}
