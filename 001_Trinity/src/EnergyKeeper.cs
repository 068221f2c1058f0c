/*
 * A client-side HUD element that shows one energy type of a watched object as a number gauge, a
 * progress bar, or both; on a server it destroys itself. A player HUD with no target listens for
 * local-player energy messages. Otherwise MonitorObject subscribes to the target's EnergyAltered
 * and SetInvulnerable messages and pulls its starting current and max values. m_Enabled records
 * whether listeners are active, so a target given while disabled is only stored and is subscribed
 * by OnEnable. Energy drops play the attached animation, gated by m_SpazTimer. Visibility combines
 * the invulnerable and damaged flags and hides either a FollowShip component or the gauge
 * renderers.
 */
using UnityEngine;

public class EnergyKeeper : MonoBehaviour
{
	public UIGaugeNumber m_UIGaugeNumber;
	public UIProgressBar m_UIProgressBar;
	public GameObject m_ObjectToMonitor; //if not set, will be hooked up to local player object on start
	public bool m_IsPlayerHUD;
	public bool m_MonitorParentObject;
	public EnergyPool.Type m_EnergyTypeToMonitor;
	public bool m_HideWhenInvulnerable = true;
	public bool m_HideUntilDamaged;
	public float m_AnimationSpazTimer = 0.3f;

	protected Timer m_SpazTimer;
	protected Animation m_Animation;
	protected bool m_Enabled;
	protected bool m_MonitoringObject;
	protected bool m_Damaged;
	protected bool m_Invulnerable;
	protected FollowShip m_FollowShipComponent;
	protected float m_CurrentEnergy;
	protected float m_MaxEnergy;

	public void Awake()
	{
		if(uLink.Network.isServerOrCellServer)
		{
			// Unity destroys the object only at the end of the frame, so the rest of Awake still
			// runs.
			Destroy(gameObject);
		}
		
		m_FollowShipComponent = GetComponent<FollowShip>();
		m_Animation = GetComponent<Animation>();
		m_SpazTimer = new Timer(m_AnimationSpazTimer, true);
	}

	public virtual void Start()
	{
		// Start runs after OnEnable, so m_Enabled is already true and MonitorObject subscribes to
		// the parent right away.
		if(m_MonitorParentObject && null == m_ObjectToMonitor)
		{
			MonitorObject(transform.parent.gameObject);
			if (null == m_ObjectToMonitor.GetComponent<EnergyPool>()) {
				Debug.LogWarning("Couldn't find energy pool to monitor.");
			}
		}
	}

	public virtual void OnEnable()
	{
		if(!m_Enabled)
		{
			m_Enabled = true;
			// A player HUD without a target gets its values from the LocalPlayerEnergyAltered
			// broadcast on this object instead of subscribing to a target.
			if(m_IsPlayerHUD && null == m_ObjectToMonitor)
			{
				//find first local player if none is set
				Messenger<EnergyPool.Type, float, float>.AddListener(this.gameObject, "LocalPlayerEnergyAltered", OnEnergyAltered);
			}
			else if(null != m_ObjectToMonitor)
			{
				MonitorObject(m_ObjectToMonitor);
			}

			Messenger<int>.AddListener(this.gameObject, "SetLocalTeam", OnSetLocalTeam);
			Messenger<GameObject, PlayerNode, float>.AddListener(this.gameObject, "PlayerDied", OnPlayerDied);
			Messenger<PlayerNode>.AddListener(this.gameObject, "PlayerDisconnected", OnPlayerDisconnectedMessage);
		}
	}

	public virtual void OnDisable()
	{
		if(m_Enabled)
		{
			// Passing false keeps m_ObjectToMonitor, so the next OnEnable subscribes to the same
			// object again through its else-if branch.
			UnMonitorObject(false);
			
			if(m_IsPlayerHUD)
			{
				Messenger<EnergyPool.Type, float, float>.RemoveListener(this.gameObject, "LocalPlayerEnergyAltered", OnEnergyAltered);
			}
			
			Messenger<int>.RemoveListener(this.gameObject, "SetLocalTeam", OnSetLocalTeam);
			Messenger<GameObject, PlayerNode, float>.RemoveListener(this.gameObject, "PlayerDied", OnPlayerDied);
			Messenger<PlayerNode>.RemoveListener(this.gameObject, "PlayerDisconnected", OnPlayerDisconnectedMessage);
			m_Enabled = false;
		}
	}

	public void MonitorObject(GameObject NewObjectToMonitor)
	{
		if(!m_Enabled)
		{
			// Only stores the target; m_MonitoringObject stays false so UnMonitorObject will not
			// remove listeners that were never added.
			m_ObjectToMonitor = NewObjectToMonitor;
			m_MonitoringObject = false;
			return;
		}

		//clean up current monitored object
		UnMonitorObject(true);

		if(null != NewObjectToMonitor)
		{
			m_ObjectToMonitor = NewObjectToMonitor;

			Messenger<EnergyPool.Type, float, float>.AddListener(m_ObjectToMonitor, "EnergyAltered", OnEnergyAltered);
			EnergyPool.Type InvulnerableType = EnergyPool.Type.HEALTH;
			Messenger<EnergyPool.Type, bool>.AddListener(m_ObjectToMonitor, MsgKeys.SetInvulnerable, OnSetInvulnerable);
			bool isInvulnerable = false;
			// Invulnerability is always queried for HEALTH, whatever type this keeper displays.
			Messenger<EnergyPool.Type, bool>.Broadcast(m_ObjectToMonitor, MsgKeys.GetInvulnerable, ref InvulnerableType, ref isInvulnerable, false);
			UpdateInvulnerability(isInvulnerable);

			int LocalTeam = -1;
			Messenger<int>.BroadcastToAllListeners(MsgKeys.GetLocalTeam, ref LocalTeam);
			UpdateTeamColors(LocalTeam);

			// Reset first so both stay 0 when no listener answers; the bar then shows 0 through
			// the guard in UpdateDisplay.
			m_CurrentEnergy = 0.0f;
			m_MaxEnergy = 0.0f;

			Messenger<EnergyPool.Type, float>.Broadcast(m_ObjectToMonitor, "GetCurrentEnergy", ref m_EnergyTypeToMonitor, ref m_CurrentEnergy, true);
			Messenger<EnergyPool.Type, float>.Broadcast(m_ObjectToMonitor, "GetMaxEnergy", ref m_EnergyTypeToMonitor, ref m_MaxEnergy, true);

			UpdateDisplay();

			m_MonitoringObject = true;
		}

	}

	public void UnMonitorObject(bool nullifyObject)
	{
		//remove listeners from old unit
		if(null != m_ObjectToMonitor && m_MonitoringObject)
		{
			Messenger<EnergyPool.Type, float, float>.RemoveListener(m_ObjectToMonitor, "EnergyAltered", OnEnergyAltered);
			Messenger<EnergyPool.Type, bool>.RemoveListener(m_ObjectToMonitor, MsgKeys.SetInvulnerable, OnSetInvulnerable);

			if(nullifyObject)
			{
				m_ObjectToMonitor = null;
			}
		}
		m_MonitoringObject = false;
	}

	private void OnEnergyAltered(ref EnergyPool.Type EnergyType, ref float CurrentEnergy, ref float MaxEnergy)
	{
		//ignore alterations from non-monitored energy types
		if(EnergyType != m_EnergyTypeToMonitor)
		{
			return;
		}

		// The stored value is compared before it is overwritten, so only decreases trigger the
		// animation, e.g. 100 to 80. A further drop while the timer runs does not restart it.
		if(m_CurrentEnergy > CurrentEnergy && null != m_Animation && false == m_SpazTimer.GetIsRunning())
		{
			m_Animation.Play();
			m_SpazTimer.SetRemaining(m_AnimationSpazTimer);
		}

		m_CurrentEnergy = CurrentEnergy;
		m_MaxEnergy = MaxEnergy;

		UpdateDisplay();
	}
	
	private void UpdateDisplay()
	{
		if(null != m_UIGaugeNumber)
		{
			m_UIGaugeNumber.SetValue(m_CurrentEnergy);
		}
		
		if(null != m_UIProgressBar)
		{
			// Guarded against a zero max. Example: 30 of 120 gives 0.25.
			m_UIProgressBar.Value = (0.0f < m_MaxEnergy) ? m_CurrentEnergy / m_MaxEnergy : 0.0f;
		}

		if (m_HideUntilDamaged) {
			// Any difference from max counts as damaged, e.g. 99 of 100.
			m_Damaged = (m_CurrentEnergy != m_MaxEnergy);
			UpdateHideStatus();
		}
	}

	private void OnSetInvulnerable(ref EnergyPool.Type energyType, ref bool Invulnerable) {
		UpdateInvulnerability(Invulnerable);
	}
	
	private void OnPlayerDied(ref GameObject DeadPlayer, ref PlayerNode DeadPlayerNode, ref float RespawnTime)
	{
		// On death only the current value is zeroed; max is kept, so the bar reads 0.
		if(DeadPlayer == m_ObjectToMonitor)
		{
			m_CurrentEnergy = 0;
			UpdateDisplay();
		}
	}

	private void OnPlayerDisconnectedMessage(ref PlayerNode DisconnectedPlayer)
	{
		if(DisconnectedPlayer.m_SpawnedObject != null && null != DisconnectedPlayer.m_SpawnedObject.m_ShipInstance && DisconnectedPlayer.m_SpawnedObject.m_ShipInstance.gameObject == m_ObjectToMonitor)
		{
			m_CurrentEnergy = 0;
			UpdateDisplay();
		}
	}

	private void UpdateInvulnerability(bool Invulnerable)
	{
		// Acts only on a change, so repeated identical messages do not redo the hide logic.
		if(m_Invulnerable != Invulnerable)
		{
			m_Invulnerable = Invulnerable;
			if(m_HideWhenInvulnerable)
			{
				UpdateHideStatus();
			}
		}
	}

	private void UpdateHideStatus() {
		// Shown unless hidden by invulnerability, and only once damaged when m_HideUntilDamaged is
		// set. Example: at full energy with that flag set, the element is hidden even while
		// vulnerable.
		bool show = (!(m_HideWhenInvulnerable && m_Invulnerable) && (!m_HideUntilDamaged || m_Damaged));
		Hide(!show);
	}

	private void Hide(bool hide) {
		//hide either keeper or follow ship depending on which component is on here
		if(null != m_FollowShipComponent) {
			m_FollowShipComponent.SetHiddenByKeeper(hide);
		}
		else {
			if(null != m_UIGaugeNumber) {
				//use power of recursion to hide all children buttons/textures/texts
				Utilities.HideParentAndChildrenButtonsSpritesAndText(m_UIGaugeNumber.gameObject, hide);
				// Passing true includes inactive children, so their renderers are toggled too.
				Renderer[] GaugeNumberRenderers = m_UIGaugeNumber.GetComponentsInChildren<Renderer>(true);
				foreach(Renderer Renderer in GaugeNumberRenderers) {
					Renderer.enabled = !hide;
				}
			}
			if(null != m_UIProgressBar) {
				//use power of recursion to hide progress bar children
				Utilities.HideParentAndChildrenButtonsSpritesAndText(m_UIProgressBar.gameObject, hide);
				Renderer[] UIProgressBarRenderers = m_UIProgressBar.GetComponentsInChildren<Renderer>(true);
				foreach(Renderer Renderer in UIProgressBarRenderers) {
					Renderer.enabled = !hide;
				}
			}
		}
	}

	private void OnSetLocalTeam(ref int LocalTeam)
	{
		UpdateTeamColors(LocalTeam);
	}
	
	private void UpdateTeamColors(int LocalTeam)
	{
	}

	private void Update() {
		// The timer is advanced every frame; it is what lets a later energy drop play the
		// animation again.
		if(null != m_SpazTimer) {
			m_SpazTimer.Update(Time.deltaTime);
		}
	}
}
