/*
 * Decides whether this object is drawn for the local player. It learns its own team from
 * FollowObject and the local team from a query or a later "SetLocalTeam". Enemy objects that are
 * not always visible are polled, and they show only while a collider of another team is inside
 * their trigger. Colour changes go out as "OnChangeMaterialColor" only when the colour differs
 * from the last one sent. PoolAwake resets the state when the object is reused from a pool.
 */
using UnityEngine;
using System.Collections.Generic;

public class TestTeamVisibility : MonoBehaviour
{
	public GameObject FollowObject;
	public bool m_AlwaysVisible = false;
	/// <summary>
	/// Negative team values mean not yet known.
	/// </summary>
	public int m_Team = -2;

	private int m_PlayersTeam = -1;
	private Color m_ColorLastFrame = Color.black;
	private HashSet<Collider> m_Viewers = new HashSet<Collider>();

	private bool m_EnabledAtAwake = true;

	private void Awake()
	{
		m_EnabledAtAwake = this.enabled;
	}

	void PoolAwake() // this will be called when pooled.
	{
		m_PlayersTeam = -1;
		m_ColorLastFrame = Color.black;
		// A fresh set drops viewers left over from the previous use.
		m_Viewers = new HashSet<Collider>();

		if (this.enabled != m_EnabledAtAwake)
		{
			this.enabled = m_EnabledAtAwake;
		}

		if (this.enabled)
		{
			// A zero-delay Invoke reruns Start on a later frame rather than immediately.
			Invoke("Start", 0);
		}
	}

	void OnEnable()
	{
		Messenger<HashSet<Collider>>.AddListener(this.gameObject, "GetNearEnemies", OnGetNearEnemies);
		Messenger<int>.AddListener(this.gameObject, "SetLocalTeam", OnSetLocalTeam);
	}

	void OnDisable()
	{
		Messenger<HashSet<Collider>>.RemoveListener(this.gameObject, "GetNearEnemies", OnGetNearEnemies);
		Messenger<int>.RemoveListener(this.gameObject, "SetLocalTeam", OnSetLocalTeam);
		
		CancelInvoke();
	}

	public void Start()
	{
		if(null != FollowObject)
		{
			// If nothing answers, m_Team keeps its previous value, so InitWithTeam does nothing.
			Messenger<int>.Broadcast(FollowObject, "GetTeam", ref m_Team, true);
		}

		Messenger<int>.BroadcastToAllListeners(MsgKeys.GetLocalTeam, ref m_PlayersTeam);

		InitWithTeam();
	}

	/// <summary>
	/// Starts the visibility updates once both the object's team and the local team are known
	/// </summary>
	public void InitWithTeam()
	{
		if (m_Team > -1 && m_PlayersTeam > -1)
		{
			if (m_Team != m_PlayersTeam &&
				!m_AlwaysVisible)
			{
				// The first check runs after 0.1 s and later ones every 0.5 s. Teammates and
				// always-visible objects are never polled; their colour is set once below.
				InvokeRepeating("UpdateVisibility", 0.1f, 0.5f);
			}

			bool isLocalClient = false;
			if(null != FollowObject)
			{
				NetworkHints nh = FollowObject.GetComponent<NetworkHints>();
				if(null != nh)
				{
					isLocalClient = nh.GetIsLocalClient();
				}
			}

			// The local client's own object is not recoloured here.
			if(!isLocalClient)
			{
				UpdateRadarColor(m_Team == m_PlayersTeam || m_AlwaysVisible);
			}
		}
	}

	/// <summary>
	/// the list can end up being filled with objects that have been shot, dead, destroyed, deactivated, or disabled.  remove these from the list.
	/// </summary>
	private void CleanList()
	{
		if (m_Viewers.Count > 0)
		{
			// Builds a new set because removing from a HashSet while iterating it throws.
			// Destroyed Unity objects compare equal to null, so they are dropped.
			HashSet<Collider> newList = new HashSet<Collider>();
			foreach (Collider viewer in m_Viewers)
			{
				if (null != viewer && viewer.gameObject.activeInHierarchy)
				{
					newList.Add(viewer);
				}
			}

			m_Viewers = newList;
		}
	}

	private void UpdateVisibility()
	{
		CleanList();

		if (null == FollowObject)
		{
			return;
		}

		UpdateRadarColor(m_Viewers.Count > 0);
	}

	protected void UpdateRadarColor(bool Visible)
	{
		if (!uLink.Network.isServerOrCellServer)	//don't do any of this on the server or cell server, nobody cares
		{
			// An object no viewer sees is shown clear (hidden).
			Color curColor = Visible ? PlayerNode.GetRelativeTeamColor(m_Team == m_PlayersTeam) : Color.clear;

			GameObject callback = (null != FollowObject ? FollowObject : gameObject);

			// m_ColorLastFrame starts as black, so the first non-black colour is always sent.
			if (curColor != m_ColorLastFrame)
			{
				callback.BroadcastMessage("OnChangeMaterialColor", curColor, SendMessageOptions.DontRequireReceiver);

				m_ColorLastFrame = curColor;
			}
		}
	}

	protected void OnTriggerExit(Collider OtherCollider)
	{
		int otherTeam = -1;
		Messenger<int>.Broadcast(OtherCollider.gameObject, "GetTeam", ref otherTeam, true);

		// Colliders with no team answer keep -1 and are ignored. Same-team colliders are never
		// counted as viewers.
		if (otherTeam != -1)
		{
			if (otherTeam != m_Team)
			{
				m_Viewers.Remove(OtherCollider);
			}
		}
	}

	protected void OnTriggerEnter(Collider OtherCollider)
	{
		int otherTeam = -1;
		Messenger<int>.Broadcast(OtherCollider.gameObject, "GetTeam", ref otherTeam, true);

		if (otherTeam != -1)
		{
			if (otherTeam != m_Team)
			{
				m_Viewers.Add(OtherCollider);
			}
		}
	}

	private void OnGetNearEnemies(ref HashSet<Collider> Enemies)
	{
		CleanList();
		// Hands back the live set itself, so changes the caller makes also affect this object's
		// viewers.
		Enemies = m_Viewers;
	}

	private void OnSetLocalTeam(ref int LocalTeam)
	{
		// Only the first valid local team is accepted; later values are ignored once it is known.
		if (m_PlayersTeam <= -1 && LocalTeam != m_PlayersTeam)
		{
			m_PlayersTeam = LocalTeam;
			InitWithTeam();
		}
	}
}
