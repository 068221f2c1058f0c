/*
 * Ties a game object's visibility, colliders, health invulnerability, tag, child animations and
 * broadcast messages to one named tutorial sequence. Start checks whether the tutorial is active.
 * If it is not, Start removes this component or deactivates the object. If it is, Start registers
 * for the sequence activated/deactivated and ShowLoading messages, applies a deactivation with an
 * empty sequence name as a baseline, and then replays activation for every sequence reported
 * active. Each activation or deactivation runs through UpdateVisibility, UpdateInvulnerability and
 * CheckAnims, which act only on m_SequenceID, or on the empty name when deactivating. Player
 * trigger contacts and the dialog callbacks broadcast further messages.
 */
using System;
using System.Collections.Generic;
using HostSerializer;
using UnityEngine;
public class TutorialListener : MonoBehaviour
{
	public enum Visibility
	{
		ALWAYS = 0, 
		ONLY_DURING_SEQUENCE = 1, 
		NOT_DURING_SEQUENCE = 2
	}
	public enum Invulnerability
	{
		IGNORE = 0, 
		ALWAYS = 1, 
		ONLY_DURING_SEQUENCE = 2, 
		NOT_DURING_SEQUENCE = 3
	}
	/// <summary>
	/// Compared with ordinary string equality against every sequence name received; only a match
	/// changes this object's state.
	/// </summary>
	public string m_SequenceID;
	public TutorialListener.Visibility m_Visible;
	public bool m_VisibilityAffectsColliders;
	public TutorialListener.Invulnerability m_Invulnerable;
	/// <summary>
	/// Set only when a Player entered and an enter message is configured, so with no enter message
	/// the exit message is never sent either.
	/// </summary>
	private bool m_InTrigger;
	public string m_TriggerEnterBroadcastMessage = string.Empty;
	public string m_TriggerExitBroadcastMessage = string.Empty;
	public string m_MessageToBroadcastOnDeath = string.Empty;
	public bool m_DestroyAtSequence;
	public string m_ChangeTagAtSequenceStart = string.Empty;
	public string m_ChangeTagAtSequenceEnd = string.Empty;
	public bool m_PlayAnimationsAtSequenceStart;
	public bool m_KeepEnabledIfTutorialNotActive;
	private UIPanel m_Panel;
	/// <summary>
	/// Last value given to SetVisible; it starts false, which decides the panel path on the first
	/// call.
	/// </summary>
	private bool m_IsVisible;
	/// <summary>
	/// True only after Start ran with the tutorial active, so OnEnable and OnDisable do nothing for
	/// earlier or inactive instances; Start registers the listeners itself.
	/// </summary>
	private bool m_Started;
	/// <summary>
	/// Static and shared by all instances, so once the application is quitting no instance
	/// broadcasts its death message.
	/// </summary>
	private static bool sm_ApplicationQuitting;
	private void Awake()
	{
		m_Panel = GetComponent<UIPanel>();
		if (null != m_Panel)
		{
			// Renderers are hidden when either dismiss transition ends (OnPanelDismissEnd), not
			// when it starts, so the dismiss animation stays visible.
			EZTransition transition = m_Panel.GetTransition(UIPanelManager.SHOW_MODE.DismissForward);
			if (transition != null)
			{
				transition.AddTransitionEndDelegate(new EZTransition.OnTransitionEndDelegate(OnPanelDismissEnd));
			}
			transition = m_Panel.GetTransition(UIPanelManager.SHOW_MODE.DismissBack);
			if (transition != null)
			{
				transition.AddTransitionEndDelegate(new EZTransition.OnTransitionEndDelegate(OnPanelDismissEnd));
			}
		}
		// Includes inactive children; auto-play is turned off so these animations start only
		// through CheckAnims when the sequence activates.
		if (m_PlayAnimationsAtSequenceStart)
		{
			Animation[] animations = GetComponentsInChildren<Animation>(true);
			foreach (Animation anim in animations)
			{
				anim.playAutomatically = false;
				if (anim.isPlaying)
				{
					anim.Stop();
				}
			}
		}
	}
	/// <summary>
	/// Each of these three handlers calls OnDestroy directly, which only broadcasts the death
	/// message; the object itself is not destroyed.
	/// </summary>
	private void onFullScreen()
	{
		onWelcomeDismiss();
		ReportFPS();
		GlobalSettings.SetFullScreenInGame(true);
		OnDestroy();
	}
	private void onWindowed()
	{
		onWelcomeDismiss();
		ReportFPS();
		GlobalSettings.SetFullScreenInGame(false);
		OnDestroy();
	}
	private void onStayWindowed()
	{
		onWelcomeDismiss();
		ReportFPS();
		OnDestroy();
	}
	private void onWelcomeDismiss()
	{
		Messenger.BroadcastToAllListeners("WelcomePanelDismissed");
	}
	private void onSkip()
	{
		MonoBehaviour target = this;
		// The confirm callback is named by string and paired with this component as target; the
		// cancel callback is left empty.
		string confirmCallback = "onSkipConfirm";
		string cancelCallback = string.Empty;
		string boxType = "MessageBox_YesNo";
		string text = LocalizationManager.Translate("UImainmenuassets_ThisStageHasValuable", null, new object[0]);
		string buttons = string.Format("{0}|{1}", LocalizationManager.Translate("UImainmenuassets_Yes", null, new object[0]), LocalizationManager.Translate("UImainmenuassets_No", null, new object[0]));
		Messenger<string, MonoBehaviour, string, string, string, string>.BroadcastToAllListeners("MessageBoxCustom", ref boxType, ref target, ref confirmCallback, ref cancelCallback, ref text, ref buttons);
	}
	private void onSkipConfirm()
	{
		// The listener is added before the request is sent so the response cannot be missed, and
		// the handler removes it so it runs once.
		Messenger<QuavaVoAPIModels.StageCompleteResponse>.AddListener(gameObject, "StageCompleteResponse", new Callback<QuavaVoAPIModels.StageCompleteResponse>(OnStageCompleteResponse));
		TutorialPopup.SendAdventureComplete();
	}
	private void OnStageCompleteResponse(ref QuavaVoAPIModels.StageCompleteResponse response)
	{
		Messenger<QuavaVoAPIModels.StageCompleteResponse>.RemoveListener(gameObject, "StageCompleteResponse", new Callback<QuavaVoAPIModels.StageCompleteResponse>(OnStageCompleteResponse));
		TutorialPopup.LoadMainMenu();
	}
	private void SelfDestruct()
	{
		UnityEngine.Object.Destroy(gameObject);
	}
	private void ReportFPS()
	{
	}
	/// <summary>
	/// Pooled objects are not destroyed, so returning one to the pool forwards to OnDestroy to send
	/// the death message.
	/// </summary>
	private void OnPoolDestroy()
	{
		OnDestroy();
	}
	private void OnDestroy()
	{
		// Skipped while quitting or loading a level; a null or empty message means nothing is
		// broadcast.
		if (!sm_ApplicationQuitting && !LoadLevelUtility.isLoadingLevel && m_MessageToBroadcastOnDeath != null && m_MessageToBroadcastOnDeath.Length > 0)
		{
			Messenger.BroadcastToAllListeners(m_MessageToBroadcastOnDeath);
		}
	}
	private void OnEnable()
	{
		if (m_Started)
		{
			RegisterListeners();
		}
	}
	private void RegisterListeners()
	{
		Messenger<string>.AddListener(gameObject, "TutorialSequenceActivated", new Callback<string>(OnTutorialSequenceActivated));
		Messenger<string>.AddListener(gameObject, "TutorialSequenceDeactivated", new Callback<string>(OnTutorialSequenceDeactivated));
		Messenger.AddListener(gameObject, "ShowLoading", new Callback(OnShowLoading));
	}
	private void OnDisable()
	{
		if (m_Started)
		{
			UnregisterListeners();
		}
	}
	private void UnregisterListeners()
	{
		Messenger<string>.RemoveListener(gameObject, "TutorialSequenceActivated", new Callback<string>(OnTutorialSequenceActivated));
		Messenger<string>.RemoveListener(gameObject, "TutorialSequenceDeactivated", new Callback<string>(OnTutorialSequenceDeactivated));
		Messenger.RemoveListener(gameObject, "ShowLoading", new Callback(OnShowLoading));
	}
	private void OnTriggerEnter(Collider other)
	{
		// Only a collider with a Player component counts, and m_InTrigger stops further Player
		// colliders from repeating the message.
		if (!m_InTrigger && !string.IsNullOrEmpty(m_TriggerEnterBroadcastMessage))
		{
			Player player = other.gameObject.GetComponent<Player>();
			if (null != player)
			{
				m_InTrigger = true;
				BroadcastEnterTriggerMessage();
			}
		}
	}
	private void OnTriggerExit(Collider other)
	{
		if (m_InTrigger && null != other.gameObject.GetComponent<Player>())
		{
			if (!string.IsNullOrEmpty(m_TriggerExitBroadcastMessage))
			{
				BroadcastExitTriggerMessage();
			}
			Player player = other.gameObject.GetComponent<Player>();
			if (null != player)
			{
				m_InTrigger = false;
			}
		}
	}
	private void Start()
	{
		// With m_KeepEnabledIfTutorialNotActive, only this component is removed and the object
		// stays active; otherwise the object gets PrepareForSilentDeath and is deactivated. The
		// early return leaves m_Started false.
		if (!TutorialManager.IsTutorialActive())
		{
			if (m_KeepEnabledIfTutorialNotActive)
			{
				UnityEngine.Object.DestroyImmediate(this);
			}
			else
			{
				Messenger.Broadcast(gameObject, "PrepareForSilentDeath");
				gameObject.SetActive(false);
			}
			return;
		}
		m_Started = true;
		RegisterListeners();
		// The empty name matches the deactivation rules, giving a baseline. Example: with
		// ONLY_DURING_SEQUENCE, SetVisible(false) runs here; if m_SequenceID is among the active
		// sequences, the loop below calls SetVisible(true).
		TutorialSequenceDeactivated(string.Empty);
		HashSet<string> activeSequences = null;
		// The set is filled by reference by whichever listener answers; it stays null if none
		// does.
		Messenger<HashSet<string>>.BroadcastToAllListeners("GetActiveTutorialSequences", ref activeSequences);
		if (activeSequences != null)
		{
			foreach (string sequence in activeSequences)
			{
				TutorialSequenceActivated(sequence);
			}
		}
	}
	private void OnTutorialSequenceActivated(ref string sequence)
	{
		TutorialSequenceActivated(sequence);
	}
	private void TutorialSequenceActivated(string sequence)
	{
		bool handledByPopup = false;
		if (sequence == m_SequenceID && PlatformExtraInfo.IsMobile(true))
		{
			// A true result means a mobile popup took over the sequence. Then visibility is left
			// alone, but invulnerability, animations, tag and destruction still apply.
			handledByPopup = Messenger.Broadcast(gameObject, MsgKeys.MobileObjectivePopupRequest);
		}
		if (!handledByPopup)
		{
			UpdateVisibility(sequence, true);
		}
		UpdateInvulnerability(sequence, true);
		CheckAnims(sequence, true);
		if (sequence == m_SequenceID)
		{
			if (m_InTrigger && !string.IsNullOrEmpty(m_TriggerEnterBroadcastMessage))
			{
				// When the player was already inside before the sequence started, the enter
				// message is sent again through a zero-delay Invoke instead of inside this
				// handler.
				Invoke("BroadcastEnterTriggerMessage", 0f);
			}
			if (!string.IsNullOrEmpty(m_ChangeTagAtSequenceStart))
			{
				tag = m_ChangeTagAtSequenceStart;
			}
			if (m_DestroyAtSequence)
			{
				UnityEngine.Object.Destroy(gameObject);
			}
		}
	}
	private void BroadcastEnterTriggerMessage()
	{
		if (!string.IsNullOrEmpty(m_TriggerEnterBroadcastMessage))
		{
			Messenger.BroadcastToAllListeners(m_TriggerEnterBroadcastMessage);
		}
	}
	private void BroadcastExitTriggerMessage()
	{
		if (!string.IsNullOrEmpty(m_TriggerExitBroadcastMessage))
		{
			Messenger.BroadcastToAllListeners(m_TriggerExitBroadcastMessage);
		}
	}
	private void OnTutorialSequenceDeactivated(ref string sequence)
	{
		TutorialSequenceDeactivated(sequence);
	}
	private void TutorialSequenceDeactivated(string sequence)
	{
		UpdateVisibility(sequence, false);
		UpdateInvulnerability(sequence, false);
		CheckAnims(sequence, false);
		// The baseline call with the empty name changes the tag only if m_SequenceID is itself
		// empty.
		if (sequence == m_SequenceID && !string.IsNullOrEmpty(m_ChangeTagAtSequenceEnd))
		{
			tag = m_ChangeTagAtSequenceEnd;
		}
	}
	private void UpdateVisibility(string sequence, bool activating)
	{
		if (m_Visible == TutorialListener.Visibility.ALWAYS)
		{
			return;
		}
		// Activating another sequence leaves visibility unchanged. Deactivating this sequence or
		// the empty name gives: NOT_DURING_SEQUENCE visible, ONLY_DURING_SEQUENCE hidden.
		if (activating && sequence == m_SequenceID)
		{
			SetVisible(m_Visible == TutorialListener.Visibility.ONLY_DURING_SEQUENCE);
		}
		else if (!activating && (sequence == m_SequenceID || sequence == string.Empty))
		{
			SetVisible(m_Visible == TutorialListener.Visibility.NOT_DURING_SEQUENCE);
		}
	}
	private void SetVisible(bool visible)
	{
		if (null != m_Panel)
		{
			// Panel transitions run only on a real change. Hiding while already hidden (the
			// initial state, since m_IsVisible starts false) turns renderers off at once, because
			// no Dismiss transition will call OnPanelDismissEnd.
			if (m_IsVisible != visible)
			{
				if (visible)
				{
					SetAllRenderersVisible(true);
					m_Panel.BringIn();
				}
				else
				{
					m_Panel.Dismiss();
				}
			}
			else if (!visible)
			{
				SetAllRenderersVisible(false);
			}
		}
		else
		{
			SetAllRenderersVisible(visible);
		}
		if (m_VisibilityAffectsColliders)
		{
			// Inactive children are included, and colliders switch immediately even while a panel
			// is still dismissing.
			Collider[] colliders = GetComponentsInChildren<Collider>(true);
			foreach (Collider col in colliders)
			{
				col.enabled = visible;
			}
		}
		m_IsVisible = visible;
	}
	private void SetAllRenderersVisible(bool visible)
	{
		Renderer[] renderers = GetComponentsInChildren<Renderer>(true);
		foreach (Renderer rend in renderers)
		{
			rend.enabled = visible;
		}
	}
	public void OnPanelDismissEnd(EZTransition EZTFinished)
	{
		SetAllRenderersVisible(false);
	}
	private void UpdateInvulnerability(string sequence, bool activating)
	{
		if (m_Invulnerable == TutorialListener.Invulnerability.IGNORE)
		{
			return;
		}
		bool invulnerable;
		// ALWAYS resends true on every activation or deactivation, whatever the sequence.
		if (m_Invulnerable == TutorialListener.Invulnerability.ALWAYS)
		{
			invulnerable = true;
		}
		else if (activating && sequence == m_SequenceID)
		{
			invulnerable = m_Invulnerable == TutorialListener.Invulnerability.ONLY_DURING_SEQUENCE;
		}
		else if (!activating && (sequence == m_SequenceID || sequence == string.Empty))
		{
			invulnerable = m_Invulnerable == TutorialListener.Invulnerability.NOT_DURING_SEQUENCE;
		}
		else
		{
			return;
		}
		EnergyPool.Type pool = EnergyPool.Type.HEALTH;
		// Sent only to this object, and only for the HEALTH pool.
		Messenger<EnergyPool.Type, bool>.Broadcast(gameObject, MsgKeys.SetInvulnerable, ref pool, ref invulnerable, true);
	}
	private void CheckAnims(string sequence, bool activating)
	{
		// Animations are only started here; deactivation does not stop them.
		if (m_PlayAnimationsAtSequenceStart && activating && sequence == m_SequenceID)
		{
			Animation[] animations = GetComponentsInChildren<Animation>(true);
			foreach (Animation anim in animations)
			{
				anim.Play();
			}
		}
	}
	private void OnShowLoading()
	{
		Vector3 position = transform.position;
		// Each ShowLoading message moves the object another 10 units along z, so repeated messages
		// add up.
		position.z += 10f;
		transform.position = position;
	}
	private void OnApplicationQuit()
	{
		TutorialListener.sm_ApplicationQuitting = true;
	}
}
