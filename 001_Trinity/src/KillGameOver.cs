/*
 * Ends the match when the object carrying this component runs out of energy. A server relays this
 * to the other peers through the GameOverTriggered RPC. On any peer that is not a connected
 * client, it then announces m_WinningTeam and requests the match end. Connected clients only
 * forward KillGameOverTriggered, which InputHandlerManager uses to stop its point-of-interest
 * timer.
 */
using UnityEngine;

public class KillGameOver : uLink.MonoBehaviour 
{
    /// <summary>
    /// Sent unchanged in NotifyWinningTeam; it is -1 unless set on the component.
    /// </summary>
    public int m_WinningTeam = -1;
    
    private void OnEnable()
    {
        Messenger<GameObject, GameObject, PlayerNode, GameObject>.AddListener(this.gameObject, MsgKeys.EnergyPoolDepleted, OnDying);
    }
    
    private void OnDisable()
    {
        Messenger<GameObject, GameObject, PlayerNode, GameObject>.RemoveListener(this.gameObject, MsgKeys.EnergyPoolDepleted, OnDying);
    }
    
    //network the game over!
    private void OnDying(ref GameObject Self, ref GameObject HighestDamager, ref PlayerNode InstigatorPlayerNode, ref GameObject ProjectileGameObject)
    {
        // Ignores the message unless the depleted object is this one.
        if(this.gameObject == Self)
        {
            bool isGameOver = false;
            Messenger<bool>.BroadcastToAllListeners("IsGameOver", ref isGameOver);
            
            if(isGameOver) //if we're already done and we're killed, it's an error
            {
                // Only servers and unconnected peers log this; a connected client returns
                // silently.
                if(!uLink.Network.isClient || uLink.Network.status != uLink.NetworkStatus.Connected)
                {
                    Utilities.LogDate("KillGameOver - " + this.gameObject.name + " was destroyed but game was already over!");
                }
                
                return;
            }
            
            //call our end result via RPC to the others
            if(uLink.Network.isServerOrCellServer)
            {
                if(null != this.networkView)
                {
                    NetworkManager.RPC(this.networkView, "GameOverTriggered", uLink.RPCMode.Others);
                }
            }
            
            if(!uLink.Network.isClient || uLink.Network.status != uLink.NetworkStatus.Connected)
            {
                Utilities.LogDate("KillGameOver - " + this.gameObject.name + " was destroyed so game is over!");
                
                Messenger<int>.BroadcastToAllListeners("NotifyWinningTeam", ref m_WinningTeam);
                
                Messenger.BroadcastToAllListeners("RequestEndMatch");
            }
        }
    }
    
    [RPC]
    private void GameOverTriggered()
    {
        if(uLink.Network.isClient && uLink.Network.status == uLink.NetworkStatus.Connected)
        {
            GameObject killTrigger = this.gameObject;
            Messenger<GameObject>.BroadcastToAllListeners("KillGameOverTriggered", ref killTrigger);
        }    
    }
}
