/*
 * Shows or hides this object's renderer according to how many shield emitters a team has, or
 * whether one particular emitter exists. It rechecks whenever emitters are created, destroyed or
 * updated, or when the local team changes. The team is either fixed or, when relative, 0 for the
 * local team and 1 for the opposing one.
 */
using UnityEngine;

public class ShieldEmitterKeeper : MonoBehaviour
{
	public int m_TeamID;
	public bool m_TeamIsRelative;
	public bool m_CorrespondsToSpecificEmitter;
	public int m_RequiredEmittersForVisible = 1;
	
	/// <summary>
	/// Starts at -1 and is filled in by the GetLocalTeam broadcast in Start, or later by
	/// SetLocalTeam.
	/// </summary>
	protected int m_LocalTeamID = -1;
	
	public void OnEnable () 
	{
		Messenger<int,float>.AddListener(gameObject, MsgKeys.ShieldEmitterDestroyed, OnShieldEmitterDestroyed);
		Messenger<int>.AddListener(gameObject, MsgKeys.ShieldEmitterCreated, OnShieldEmitterCreated);
		Messenger<int>.AddListener(gameObject, MsgKeys.ShieldEmitterUpdated, OnShieldEmitterUpdated);
		Messenger<int>.AddListener(gameObject, "SetLocalTeam", OnSetLocalTeam);
	}
	
	public void OnDisable()
	{
		Messenger<int, float>.RemoveListener(gameObject, MsgKeys.ShieldEmitterDestroyed, OnShieldEmitterDestroyed);
		Messenger<int>.RemoveListener(gameObject, MsgKeys.ShieldEmitterCreated, OnShieldEmitterCreated);
		Messenger<int>.RemoveListener(gameObject, MsgKeys.ShieldEmitterUpdated, OnShieldEmitterUpdated);
		Messenger<int>.RemoveListener(gameObject, "SetLocalTeam", OnSetLocalTeam);
	}
	
	public void Start()
	{
		Messenger<int>.BroadcastToAllListeners(MsgKeys.GetLocalTeam, ref m_LocalTeamID);
		
		UpdateDisplay();
	}
	
	private void OnShieldEmitterDestroyed(ref int teamID, ref float change)
	{
		if(TeamIsApplicable(teamID))
		{
			UpdateDisplay();
		}
	}
	
	private void OnShieldEmitterCreated(ref int teamID)
	{
		if(TeamIsApplicable(teamID))
		{
			UpdateDisplay();
		}
	}
	
	private void OnShieldEmitterUpdated(ref int teamID)
	{
		if(TeamIsApplicable(teamID))
		{
			UpdateDisplay();
		}
	}
	
	private void OnSetLocalTeam(ref int LocalTeam)
	{
		if(m_LocalTeamID != LocalTeam)
		{
			m_LocalTeamID = LocalTeam;
			
			if(m_TeamIsRelative) UpdateDisplay();
		}
	}
	
	private bool TeamIsApplicable(int teamID)
	{
		// With a relative team of 1, any team other than the local one counts as applicable.
		return ((!m_TeamIsRelative && m_TeamID == teamID) || (m_TeamIsRelative && m_TeamID == 0 && m_LocalTeamID == teamID)
			|| (m_TeamIsRelative && m_TeamID == 1 && m_LocalTeamID != teamID));
	}
	
	private void UpdateDisplay()
	{
		if(null != renderer)
	    {
			int iTeamID = m_TeamID;
			if(m_TeamIsRelative)
			{
				if(m_TeamID == 0)
				{
					iTeamID = m_LocalTeamID;
				}
				else
				{
					// For example, local team 0 gives 1, while local team 1 or any other value
					// gives 0.
					iTeamID = (m_LocalTeamID == 0) ? 1 : 0;
				}
			}
			
			if(m_CorrespondsToSpecificEmitter)
			{
				ShieldEmitter emitter = null;
				// Here m_RequiredEmittersForVisible is passed as the emitter ID to look up, and
				// visibility depends only on whether some emitter answers.
				Messenger<int, int, ShieldEmitter>.BroadcastToAllListeners(MsgKeys.GetShieldEmitterByID, ref iTeamID, ref m_RequiredEmittersForVisible, ref emitter);
				ShowKeeper(null != emitter);
			}
			else
			{
				int shieldEmitterCount = 0;
				Messenger<int, int>.BroadcastToAllListeners(MsgKeys.GetShieldEmitterCount, ref iTeamID, ref shieldEmitterCount);
				// For example, with 2 required and one live emitter, the renderer is hidden.
				ShowKeeper(shieldEmitterCount >= m_RequiredEmittersForVisible);
			}
	    }
	}

	private void ShowKeeper(bool show)
	{
		renderer.enabled = show;
	}
}
