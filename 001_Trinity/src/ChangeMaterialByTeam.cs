/*
 * Recolours this object's renderer material, SpriteText and AutoSpriteBase by team. It asks for
 * the local team, reads the team of a monitored object, and then picks one entry by index from the
 * material, tint and sprite colour arrays. While the component is enabled, team changes arrive as
 * SetCapturingTeam and SetLocalTeam messages on this object. Awake records the starting team, the
 * monitored object and the enabled state. PoolAwake restores them when the object is reused and
 * schedules Start again.
 */
using UnityEngine;

public class ChangeMaterialByTeam : MonoBehaviour
{
	/// <summary>
	/// -1 means no team is known yet; a negative index draws nothing.
	/// </summary>
	public int m_TeamID = -1;

	public GameObject m_GetTeamFromObject;

	public bool m_TeamIsRelative;

	public Material[] m_Materials = new Material[2];

	public Color[] m_TintColors;

	public Color[] m_SpriteColors;

	protected int m_LocalTeamID = -1;

	protected bool m_EnabledAtAwake = true;

	protected int m_OriginalTeamID;

	protected GameObject m_OriginalTeamObject;

	public void Awake()
	{
		this.m_EnabledAtAwake = this.enabled;
		this.m_OriginalTeamID = this.m_TeamID;
		this.m_OriginalTeamObject = this.m_GetTeamFromObject;
	}

	public void PoolAwake()
	{
		this.m_TeamID = this.m_OriginalTeamID;
		this.m_LocalTeamID = -1;
		this.m_GetTeamFromObject = this.m_OriginalTeamObject;
		if (this.enabled != this.m_EnabledAtAwake)
		{
			this.enabled = this.m_EnabledAtAwake;
		}
		if (this.enabled)
		{
			base.Invoke("Start", 0f);
		}
	}

	public void OnEnable()
	{
		// Queries again when the local team is unknown, or when a monitored object exists but no
		// team has been read from it yet.
		if (this.m_LocalTeamID == -1 || (null != this.m_GetTeamFromObject && this.m_TeamID == -1))
		{
			this.InitialUpdate();
		}
		Messenger<int>.AddListener(base.gameObject, "SetLocalTeam", new Callback<int>(this.OnSetLocalTeam));
		Messenger<int>.AddListener(base.gameObject, "SetCapturingTeam", new Callback<int>(this.OnSetTeam));
	}

	public void OnDisable()
	{
		Messenger<int>.RemoveListener(base.gameObject, "SetLocalTeam", new Callback<int>(this.OnSetLocalTeam));
		Messenger<int>.RemoveListener(base.gameObject, "SetCapturingTeam", new Callback<int>(this.OnSetTeam));
		// Also cancels a Start call still pending from PoolAwake.
		base.CancelInvoke();
	}

	public void SetObjectToMonitor(GameObject objToMonitor)
	{
		this.m_GetTeamFromObject = objToMonitor;
		this.InitialUpdate();
	}

	private void Start()
	{
		if (this.m_LocalTeamID == -1 || (null != this.m_GetTeamFromObject && this.m_TeamID == -1))
		{
			this.InitialUpdate();
		}
	}

	private void InitialUpdate()
	{
		// Whoever answers GetLocalTeam fills m_LocalTeamID by reference.
		Messenger<int>.BroadcastToAllListeners(MsgKeys.GetLocalTeam, ref this.m_LocalTeamID);
		if (null != this.m_GetTeamFromObject)
		{
			Messenger<int>.Broadcast(this.m_GetTeamFromObject, "GetTeam", ref this.m_TeamID, true);
		}
		this.UpdateDisplay();
	}

	private void OnSetTeam(ref int Team)
	{
		// The display is redrawn only when the team actually changes.
		if (this.m_TeamID != Team)
		{
			this.m_TeamID = Team;
			this.UpdateDisplay();
		}
	}

	private void OnSetLocalTeam(ref int LocalTeam)
	{
		if (this.m_LocalTeamID != LocalTeam)
		{
			this.m_LocalTeamID = LocalTeam;
			// The local team affects the chosen index only in relative mode.
			if (this.m_TeamIsRelative)
			{
				this.UpdateDisplay();
			}
		}
	}

	private void OnPlayBasicEffectVisual()
	{
		// Reads both teams again and redraws whenever this handler runs.
		this.InitialUpdate();
	}

	private void UpdateDisplay()
	{
		// In relative mode nothing is drawn until the local team is known.
		if (null != base.renderer && (!this.m_TeamIsRelative || this.m_LocalTeamID != -1))
		{
			int teamIndex = this.m_TeamID;
			// Example with local team 1: team 0 gives index 1 and any other team gives 0. With
			// local team 0: team 0 gives 0 and any other team gives 1.
			if (this.m_TeamIsRelative)
			{
				if (this.m_TeamID == 0)
				{
					teamIndex = this.m_LocalTeamID;
				}
				else
				{
					teamIndex = ((this.m_LocalTeamID != 0) ? 0 : 1);
				}
			}
			if (teamIndex >= 0)
			{
				// An index past the end of an array, or a null slot, leaves the current material
				// unchanged.
				if (this.m_Materials.Length > teamIndex && null != this.m_Materials[teamIndex])
				{
					base.renderer.material = this.m_Materials[teamIndex];
				}
				if (this.m_TintColors.Length > teamIndex)
				{
					// Both shader colour properties get the same tint, so shaders using either
					// name are coloured.
					base.renderer.material.SetColor("_TintColor", this.m_TintColors[teamIndex]);
					base.renderer.material.SetColor("_MainColor", this.m_TintColors[teamIndex]);
				}
				if (this.m_SpriteColors.Length > teamIndex)
				{
					SpriteText spriteText = base.GetComponent<SpriteText>();
					if (null != spriteText)
					{
						spriteText.Color = this.m_SpriteColors[teamIndex];
					}
					AutoSpriteBase autoSpriteBase = base.GetComponent<AutoSpriteBase>();
					if (null != autoSpriteBase)
					{
						autoSpriteBase.Color = this.m_SpriteColors[teamIndex];
					}
				}
			}
		}
	}
}
