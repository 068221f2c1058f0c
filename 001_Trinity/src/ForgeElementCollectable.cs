/*
 * Grants a forge element option when this pickup is collected, and tells the local client when its
 * own pickup goes away. On the server, the collector's player node supplies the account, which
 * gets one unit of OptionID tagged with the match ID. In offline mode a local request is broadcast
 * instead.
 */
using UnityEngine;
using uLink;
using QuavaVoAPIModels;

public class ForgeElementCollectable : Collectable
{
    public int OptionID = -1;

    protected override bool Collect(GameObject Collector)
    {
        bool wasCollected = base.Collect(Collector);
        if(wasCollected == true)
        {
            // An OptionID of -1 grants nothing, but the pickup still counts as collected.
            if(OptionID != -1)
            {
                if (uLink.Network.isServerOrCellServer)
                {
                    PlayerNode pNode = null;
                    Messenger<PlayerNode>.Broadcast(Collector, "GetPlayerNode", ref pNode, true);
                    if (pNode != null)
                    {
                        long endAccountID = pNode.Metrics.EndAccountID;
                        int numFound = 1;
                        string iName = "Collect-" + MetricsAPI.s_MatchID.ToString();
                        Messenger<long, int, int, string>.BroadcastToAllListeners("EndAPI:ForgeOption", ref endAccountID, ref OptionID, ref numFound, ref iName);
                    }
                }
                else if (OfflineManager.IsOfflineMode())
                {
                    Messenger<int>.BroadcastToAllListeners("EndAPI:RequestCollectForgeElement", ref OptionID);
                }
            }

            return true;
        }

        return false;
    }

    protected override void OnDisableAction()
    {
        base.OnDisableAction();

        // Only clients notify, and only for a pickup collected for the local account.
        if (m_IsCollected == true && !uLink.Network.isServerOrCellServer)
        {
            long currentAccountID = -1;
            Messenger<long>.BroadcastToAllListeners("EndAPI:GetLocalAccountID", ref currentAccountID);
            if (m_ForAccountID == currentAccountID)
            {
                Messenger<int>.BroadcastToAllListeners("CollectedForgeElement", ref OptionID);
            }
        }
    }
}
