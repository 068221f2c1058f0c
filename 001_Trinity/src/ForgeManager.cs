/*
 * Runs the forge scene through Messenger events: it registers listeners on enable, answers queries
 * for the definition, visit list and in-progress records, and requests the current loadout once
 * the lobby connection is up. The static ActiveWeaponID and m_LoadRequestQueued carry state across
 * scene loads. OnActivateForge sets both and loads the forge scene, and the next instance's
 * OnEnable sees the queued flag and starts GetActiveLoadout. Element changes are queued as
 * name:value strings and played back one at a time: the camera moves to the element, then the
 * loadout entry is updated and rebroadcast.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

using QuavaVo.Localization;

public class ForgeManager : MonoBehaviour
{
	#region Inspector Exposed Fields
	public ForgeDefinition m_ForgeDefinition;
	public bool m_LoadDefaultLoadout = true;
	public int m_DefaultWeaponID = 6;
	#endregion

	#region Protected Fields
	// Flag that we only ever want to do this once
	protected bool m_ObjIsEnabled = false;
	/// <summary>
	/// Keeps Start and OnConnectedToLobby from starting a second GetActiveLoadout once a request is
	/// under way.
	/// </summary>
	protected bool m_SentLoadRequest = false;
	/// <summary>
	/// Static so that it survives the scene load started in OnActivateForge.
	/// </summary>
	protected static bool m_LoadRequestQueued = false;
	protected bool m_DisplayedLobbyConnectionError = false;

	protected int[] m_ForgeRequiresVisitList = new int[0];

	protected ForgeLoadout m_CurrentForgeLoadout = null;

	/// <summary>
	/// Each item is 'elementName:value', consumed by UpdateForgeElementQueue.
	/// </summary>
	protected Queue<string> m_UpdateQueue = new Queue<string>();
	protected bool m_UpdateForgeElementQueueInProgress = false;
	#endregion

	#region Monobehavior Callbacks
	/// <summary>
	/// Shared with ForgeElementUI and ForgeWeaponListener and passed by reference into broadcasts;
	/// -1 means unset.
	/// </summary>
	public static int ActiveWeaponID = -1;

	public void Awake()
	{
		// Only a negative value is replaced, so a weapon chosen before a scene load survives Awake
		// in the new scene.
		if (ActiveWeaponID < 0)
		{
			ActiveWeaponID = m_DefaultWeaponID;
		}
	}

	public void OnEnable()
	{
		// Guards against registering every listener twice.
		if (m_ObjIsEnabled) { return; }
		m_ObjIsEnabled = true;

		m_CurrentForgeLoadout = null;

		Messenger<ForgeDefinition>.AddListener(gameObject, "GetForgeDefinition", OnGetForgeDefinition);
		Messenger<bool, int>.AddListener(gameObject, "ActivateForge", OnActivateForge);
		Messenger.AddListener(gameObject, MsgKeys.ConnectedToLobby, OnConnectedToLobby);
		Messenger<string>.AddListener(gameObject, "QueueForgeElementChange", OnQueueForgeElementChange);
		Messenger<ForgeLoadout>.AddListener(gameObject, "SetCurrentForgeLoadout", OnSetCurrentForgeLoadout);
		Messenger<int[]>.AddListener(gameObject, "SetForgeRequiresVisitList", OnSetForgeRequiresVisitList);
		Messenger<int[]>.AddListener(gameObject, "GetForgeRequiresVisitList", OnGetForgeRequiresVisitList);
		Messenger<long, int, string>.AddListener(gameObject, "EndAPI:UpdateForgeLoadoutLocal", OnUpdateForgeLoadoutLocal);
		Messenger<int, ForgeInProgress>.AddListener(gameObject, "GetForgeInProgress", OnGetForgeInProgress);
		Messenger<List<ForgeInProgress>>.AddListener(gameObject, "GetAllForgeInProgress", OnGetAllForgeInProgress);

		if (m_LoadRequestQueued)
		{
			m_LoadRequestQueued = false;
			m_SentLoadRequest = true;
			this.StartCoroutine("GetActiveLoadout");
		}
	}

	public void OnDisable()
	{
		if (!m_ObjIsEnabled) { return; }
		m_ObjIsEnabled = false;

		// Remove callbacks
		Messenger<ForgeDefinition>.RemoveListener(gameObject, "GetForgeDefinition", OnGetForgeDefinition);
		Messenger<bool, int>.RemoveListener(gameObject, "ActivateForge", OnActivateForge);
		Messenger.RemoveListener(gameObject, MsgKeys.ConnectedToLobby, OnConnectedToLobby);
		Messenger<string>.RemoveListener(gameObject, "QueueForgeElementChange", OnQueueForgeElementChange);
		Messenger<ForgeLoadout>.RemoveListener(gameObject, "SetCurrentForgeLoadout", OnSetCurrentForgeLoadout);
		Messenger<int[]>.RemoveListener(gameObject, "SetForgeRequiresVisitList", OnSetForgeRequiresVisitList);
		Messenger<int[]>.RemoveListener(gameObject, "GetForgeRequiresVisitList", OnGetForgeRequiresVisitList);
		Messenger<long, int, string>.RemoveListener(gameObject, "EndAPI:UpdateForgeLoadoutLocal", OnUpdateForgeLoadoutLocal);
		Messenger<int, ForgeInProgress>.RemoveListener(gameObject, "GetForgeInProgress", OnGetForgeInProgress);
		Messenger<List<ForgeInProgress>>.RemoveListener(gameObject, "GetAllForgeInProgress", OnGetAllForgeInProgress);

		// Resets per-session state so that the next enable starts fresh and Start or a lobby
		// connection can send a new load request.
		m_ForgeRequiresVisitList = new int[0];
		m_CurrentForgeLoadout = null;
		m_UpdateQueue.Clear();
		m_UpdateForgeElementQueueInProgress = false;

		m_DisplayedLobbyConnectionError = false;
		m_SentLoadRequest = false;
	}

	public void Start()
	{
		if (m_LoadDefaultLoadout && !m_SentLoadRequest)
		{
			m_SentLoadRequest = true;
			// Stopping first keeps a single polling coroutine.
			this.StopCoroutine("GetActiveLoadout");
			this.StartCoroutine("GetActiveLoadout");
		}
	}
	#endregion

	private IEnumerator GetActiveLoadout()
	{
		float fStartTime = Time.time;
		bool isConnected = false;
		while (true)
		{
			Messenger<bool>.BroadcastToAllListeners(MsgKeys.IsConnectedToLobby, ref isConnected);
			if (isConnected) { break; }

			// The connection error is shown once, after 5 seconds without a connection;
			// OnConnectedToLobby and OnDisable clear the flag so it can appear again.
			if(!m_DisplayedLobbyConnectionError && (Time.time - fStartTime) > 5f)
			{
				string customMessage = LocalizationManager.Translate("Error_Thereisnoconnectionwiththeserver");
				MonoBehaviour  thisScript = this;
				string acceptFunc = string.Empty;
				string cancelFunc = string.Empty;
				string boxName = "MessageBox_YesNo";
				string customButtonText = "|" + LocalizationManager.Translate("UImainmenuassets_OK");

				Messenger<string, MonoBehaviour, string, string, string, string>.BroadcastToAllListeners("MessageBoxCustom", ref boxName, ref thisScript, ref acceptFunc, ref cancelFunc, ref customMessage, ref customButtonText);
				m_DisplayedLobbyConnectionError = true;
			}

			yield return null;
		}


		yield return null; // wait a frame so the server can be ready to handle incoming requests
		Messenger<int>.BroadcastToAllListeners("RequestCurrentForgeLoadout", ref ForgeManager.ActiveWeaponID);
	}

	#region ForgeManager Event Responses
	protected void OnGetForgeDefinition(ref ForgeDefinition fDef)
	{
		fDef = m_ForgeDefinition;
	}

	protected void OnActivateForge(ref bool Active, ref int weaponID)
	{
		if (Active)
		{
			ActiveWeaponID = weaponID;
			ForgeManager.m_LoadRequestQueued = true;
			m_SentLoadRequest = false;
			// The scene is chosen by PlatformExtraInfo.IsMobile.
			SceneLoader.GetInstance().LoadScene((PlatformExtraInfo.IsMobile(true)) ? "Zone-Forge - Mobile" : "Zone-Forge", true);
		}
		else
		{
			UserPressedExit.LoadScene("UI - Main Menu - NEW");
		}
	}

	protected void OnConnectedToLobby()
	{
		// Clearing the flag lets a later connection failure show the error box again.
		m_DisplayedLobbyConnectionError = false;
		if (m_LoadDefaultLoadout && !m_SentLoadRequest)
		{
			m_SentLoadRequest = true;
			this.StopCoroutine("GetActiveLoadout");
			this.StartCoroutine("GetActiveLoadout");
		}
	}

	protected void OnQuit()
	{
		// Return back to the main menu
		UserPressedExit.LoadScene("UI - Main Menu");
	}

	protected void OnSetCurrentForgeLoadout(ref ForgeLoadout curLoadout)
	{
		m_CurrentForgeLoadout = curLoadout;
	}

	protected void OnSetForgeRequiresVisitList(ref int[] requiresVisitList)
	{
		m_ForgeRequiresVisitList = requiresVisitList;
	}

	protected void OnGetForgeRequiresVisitList(ref int[] requiresVisitList)
	{
		requiresVisitList = m_ForgeRequiresVisitList;
	}

	protected void OnUpdateForgeLoadoutLocal(ref long endAccount, ref int weaponID, ref string loadout)
	{
		ForgeInProgress inProgress = null;
		// This lookup creates the record if it is missing, so the weapon always gets an entry.
		OnGetForgeInProgress(ref weaponID, ref inProgress);
		if (null != inProgress)
		{
			List<DateTime> updatedInProgress = new List<DateTime>();

			// FromString throws if the loadout repeats a key.
			ForgeLoadout fLoadout = new ForgeLoadout(loadout);

			foreach (string fValue in fLoadout.Entries.Values)
			{
				if (!string.IsNullOrEmpty(fValue) && fValue.Length > 1 && fValue[0] == '1' && fValue[1] == '/')
				{
					// Each '1/<ticks>' value becomes a DateTime built from those ticks.
					// GetInProgressCount later compares it with DateTime.UtcNow, so it is read as
					// UTC.
					updatedInProgress.Add( new DateTime( long.Parse(fValue.Substring(2)) ) );
				}
			}

			// Replaces the whole array, so completion times missing from this loadout are dropped.
			inProgress.inProgress = updatedInProgress.ToArray();
		}
	}

	/// <summary>
	/// Keyed by weapon ID; this class only adds entries, on first lookup.
	/// </summary>
	protected Dictionary<int, ForgeInProgress> m_ForgingInProgress = new Dictionary<int,ForgeInProgress>();
	protected void OnGetForgeInProgress(ref int weaponID, ref ForgeInProgress inProgress)
	{
		if (!m_ForgingInProgress.TryGetValue(weaponID, out inProgress))
		{
			inProgress = new ForgeInProgress();
			inProgress.optionID = weaponID;
			m_ForgingInProgress.Add(weaponID, inProgress);
		}
	}

	protected void OnGetAllForgeInProgress(ref List<ForgeInProgress> inProgressList)
	{
		// Returns a new list holding only records that have at least one completion time still in
		// the future.
		inProgressList = new List<ForgeInProgress>();

		foreach (ForgeInProgress fForge in m_ForgingInProgress.Values)
		{
			if (null != fForge.inProgress && fForge.inProgress.Length > 0 && fForge.GetInProgressCount() > 0)
			{
				inProgressList.Add(fForge);
			}
		}
	}

	protected void OnQueueForgeElementChange(ref string elementData)
	{
		m_UpdateQueue.Enqueue(elementData);
		// Starts the coroutine only if none is running; items added during its waits are picked up
		// by the same loop.
		if (!m_UpdateForgeElementQueueInProgress)
		{
			this.StartCoroutine("UpdateForgeElementQueue");
		}
	}

	private IEnumerator UpdateForgeElementQueue()
	{
		m_UpdateForgeElementQueueInProgress = true;

		while (m_UpdateQueue.Count > 0)
		{
			string currentLoadout = m_UpdateQueue.Dequeue();
			// 'a:b:c' yields the name 'a' and the value 'b'; a missing value becomes empty.
			string[] tokens = currentLoadout.Split(':');

			string elementName = tokens.Length > 0 ? tokens[0] : string.Empty;
			string elementVal = tokens.Length > 1 ? tokens[1] : string.Empty;

			ForgeElement current = null;
			Messenger<string, ForgeElement>.BroadcastToAllListeners("GetForgeElementByName", ref elementName, ref current);
			// An unknown element is skipped without any camera move or wait.
			if (null == current) { continue; }

			float poi_x = current.transform.position.x;
			float poi_y = current.transform.position.y;
			float smoothtime = 0.0f;
			float dampening = 0.0f;
			Messenger<float, float, float, float>.BroadcastToAllListeners( "POIPositionNotification", ref poi_x, ref poi_y, ref smoothtime, ref dampening);

			// Wait until the camera has arrived
			bool cameraDone = true;
			while (true)
			{
				Messenger<bool>.BroadcastToAllListeners("IsCameraAtDestination", ref cameraDone);
				if (cameraDone) { break; }
				yield return null;
			}

			yield return new WaitForSeconds(0.2f);

			if (null != m_CurrentForgeLoadout) 
			{
				// The indexer adds a new key or overwrites an existing one.
				m_CurrentForgeLoadout.Entries[elementName] = elementVal;

				// This object also listens for SetCurrentForgeLoadout, so the broadcast reassigns
				// m_CurrentForgeLoadout to the same instance while other listeners receive the
				// update.
				Messenger<ForgeLoadout>.BroadcastToAllListeners("SetCurrentForgeLoadout", ref m_CurrentForgeLoadout);
			}

			yield return new WaitForSeconds(0.2f); // wait until the player can see the transition
		}

		m_UpdateForgeElementQueueInProgress = false;
	}
	#endregion

	/// <summary>
	/// Holds array of in-progress forge completion times
	/// </summary>
	public class ForgeInProgress
	{
		/// <summary>
		/// Holds the weapon ID assigned in OnGetForgeInProgress; -1 until then.
		/// </summary>
		public int optionID = -1;
		public DateTime[] inProgress = new DateTime[0];

		public int GetInProgressCount()
		{
			DateTime dontcare;
			return GetInProgressCount(out dontcare);
		}

		/// <summary>
		/// Counts times after now and reports the earliest: [past, now+5m, now+2m] gives 2 and
		/// now+2m. With none in the future, nextCompletion stays DateTime.MaxValue.
		/// </summary>
		public int GetInProgressCount(out DateTime nextCompletion)
		{
			nextCompletion = DateTime.MaxValue;

			int count = 0;
			DateTime curTime = DateTime.UtcNow;
			foreach ( DateTime fInProgress in inProgress )
			{
				if (fInProgress > curTime)
				{
					count++;
					if (fInProgress < nextCompletion)
					{
						nextCompletion = fInProgress;
					}
				}
			}

			return count;
		}
	}
}
