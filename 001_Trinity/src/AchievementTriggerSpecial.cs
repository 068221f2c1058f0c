/*
 * Base component for special achievements. Subclasses override the empty Unity hooks and call
 * TriggerAchievement. On the server or cell server, that call broadcasts m_AchievementID as
 * "AchieveSpecial" to the target player node's listener for the target object.
 */
using UnityEngine;

public class AchievementTriggerSpecial : MonoBehaviour {

    public Constants.Achievements m_AchievementID;

    protected bool m_IsTriggered;

	// Use this for initialization
	public virtual void Awake () {
	
	}
	
	public virtual void Start () {
	}

    public virtual void OnEnable() { }

    public virtual void OnDisable() { }

    public virtual void Update() { }

    protected void TriggerAchievement(GameObject TargetGameObject, PlayerNode TargetPlayerNode)
    {
        if (uLink.Network.isServerOrCellServer)
        {
            if (!m_IsTriggered && null != TargetGameObject && null != TargetPlayerNode)
            {
                Constants.Achievements
                    ach = m_AchievementID;

                Messenger<Constants.Achievements>.Broadcast(TargetPlayerNode.Achievements.GetListener(TargetGameObject), "AchieveSpecial", ref ach);

                // Nothing here clears this flag, so later calls do nothing and each instance
                // awards at most once.
                m_IsTriggered = true;
            }
        }
    }
}
