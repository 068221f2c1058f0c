using UnityEngine;


///<summary>
/// Arbiter - Game wide singleton which provides cross component data and access
///</summary>
public class Arbiter : MonoBehaviour
{
	public enum PlayerMode
	{
		Singleplayer,
		Multiplayer
	}

	public GameMode m_GameMode;

	public int m_KillingSpreeThreshold = 3;
	// Players are identified as Singleplayer, unless the game allows more than one player and is not in offline mode.
	private PlayerMode m_PlayerMode;

	public void Awake()
	{
		// Negative thresholds are clamped to 0.
		m_KillingSpreeThreshold = Mathf.Max(m_KillingSpreeThreshold, 0);

		// Check if the game is Single or Multiplayer
		DeterminePlayerMode();
	}

	// Non-virtual, do not override in derived classes
	public void OnEnable()
	{
		Messenger<PlayerMode>.AddListener(gameObject, "GetPlayerMode", OnGetPlayerMode);
		Messenger<GameMode.GameModeEnum>.AddListener(gameObject, "GetGameMode", OnGetGameModeType);
		Messenger<int>.AddListener(gameObject, "GetKillingSpreeThreshold", OnGetKillingSpreeThreshold);
	}

	public void OnDisable()
	{
		Messenger<PlayerMode>.RemoveListener(gameObject, "GetPlayerMode", OnGetPlayerMode);
		Messenger<GameMode.GameModeEnum>.RemoveListener(gameObject, "GetGameMode", OnGetGameModeType);
		Messenger<int>.RemoveListener(gameObject, "GetKillingSpreeThreshold", OnGetKillingSpreeThreshold);
	}

	// Retrieves the PlayerMode
	void OnGetPlayerMode(ref PlayerMode PlayerMode)
	{
		PlayerMode = m_PlayerMode;
	}

	void OnGetGameModeType(ref GameMode.GameModeEnum GameModeType)
	{
		// With no game mode the caller's value is left untouched.
		if (null != m_GameMode)
		{
			m_GameMode.OnGetGameModeType(ref GameModeType);
		}
	}

	void OnGetKillingSpreeThreshold(ref int KillingSpreeThreshold)
	{
		KillingSpreeThreshold = m_KillingSpreeThreshold;
	}

	void DeterminePlayerMode()
	{
		if (null != m_GameMode)
		{			
			// Decided once in Awake. Example: 8 max players online gives Multiplayer; offline, or
			// 1 player, gives Singleplayer.
			if (m_GameMode.GetMaxPlayers() > 1 && !OfflineManager.IsOfflineMode())
			{
				m_PlayerMode = PlayerMode.Multiplayer;
			}
			else
			{
				m_PlayerMode = PlayerMode.Singleplayer;
			}
		}
	}
}
