using UnityEngine;

/// <summary>
/// Alert class.
/// </summary>
public class Alert : MonoBehaviour
{

	/// <summary>
	/// Kinds of alert.
	/// </summary>
	public enum AlertType
	{
		/// <summary>
		/// Unity stores enum fields as numbers, so add new kinds at the end to keep prefab values.
		/// </summary>
		Generic,
		UnderAttack_ShieldBattery,
		UnderAttack_ShieldEmitter,
		UnderAttack_Base,
		UnderAttack_CoreShieldsDown,
		Destroyed_ShieldBattery,
		Destroyed_ShieldEmitter,
		Destroyed_Player,
		Destroyed_ChaosTitan,
		Summoning_ChaosTitan,
		Summoned_ChaosTitan,
		Capture_LostCP,
		Capture_GainedCP,
		Capture_UnderAttackCP,
		NONE,
	}

	/// <summary>
	/// Type of the alert.
	/// </summary>
	public AlertType typeOfAlert;
	
	/// <summary>
	/// When triggering this alert, the text to display to the occupants of the friendly team.
	/// </summary>
	public string displayTextFriendly = string.Empty;
		  
	/// <summary>
	/// When triggering this alert, the text to display to the occupants of the enemy team.
	/// </summary>
	public string displayTextEnemy = string.Empty;
		  
	/// <summary>
	/// How long this alert should display.
	/// </summary>
	public float displayTime = 10.0f;

    /// <summary>
    /// how long before we can alert again.
    /// </summary>
    public float spazTime = 30.0f;
	
	/// <summary>
	/// Tell the alert whose side of the story you're hearing.
	/// </summary>
	public int teamID = -1;
	
	/// <summary>
	/// Display effect to add to the panel / object that represents the alert in the UI.
	/// </summary>
	public BasicEffect displayEffect;
	
	/// <summary>
	/// Sound effect for clans not on the pinged team.
	/// </summary>
	public BasicEffect audioEffectFriendly;
	
	/// <summary>
	/// Sound effect for clans on the pinged team.
	/// </summary>
	public BasicEffect audioEffectEnemy;
	
	/// <summary>
	/// Only play the "Sound effect for clans on the thbe pinged team" if this is true.  That way you can
	/// for instance choose to not ping a sound when a repucticator spawns (and thus not remind the opposing team when it gets destroyed)
	/// but play a sound when it is produced.
	/// </summary>
	public bool playAudioOnPing;
	
	/// <summary>
	/// True if the alert being displayed is positive for the local team (i.e. cp capture), false otherwise.
	/// </summary>
	public bool isPositiveForTeam;

	/// <summary>
	/// Translation key look-up for displaying text for
	/// friendlies.
	/// </summary>
	public string localizationCodeFriendly = string.Empty;

	/// <summary>
	/// This is the translation key for the enemy.
	/// </summary>
	public string localizationCodeEnemy = string.Empty;

	/// <summary>
	/// This is the text that shows on the UI for friendlies.
	/// </summary>
	private System.String _FriendlyText = null;

	/// <summary>
	/// Gets the friendly text shown to the fiendly players in the UI.
	/// </summary>
	public System.String FriendlyText {
		get {
			// Translated once and cached, so later changes to localizationCodeFriendly are not
			// picked up.
			if (_FriendlyText == null) {
				_FriendlyText = LocalizationManager.Translate(localizationCodeFriendly);

				// The default value is what's in the prefab.
				if (_FriendlyText == null) {
					// Only a null translation falls back to the prefab text. An empty one is kept,
					// which hides the alert for that side in AlertManager.
					_FriendlyText = displayTextFriendly;
				}
			}
			return _FriendlyText;
		}
	
	}

	private System.String _EnemyText = null;

	/// <summary>
	/// Gets the string for the text shown to the enemy players.
	/// </summary>
	public System.String EnemyText {
		get {
			// Same caching and null-only fallback as FriendlyText.
			if (_EnemyText == null) {
				_EnemyText = LocalizationManager.Translate(localizationCodeEnemy);
				if (_EnemyText == null) {
					_EnemyText = displayTextEnemy;
				}
			}
			return _EnemyText;
		}
	}

	/// <summary>
	/// Spaz varibales. Alerts cannot fire too quickly, so we add this to block it.
	/// </summary>
	private Timer timerSpaz;

    /// <summary>
    /// Starts the severe spaz timer
    /// </summary>
    public void BeginSpazTimer() {
        // Each call restarts the block period of spazTime seconds.
        timerSpaz = new Timer(spazTime, false);     
    }

    /// <summary>
    /// Update the spaz timer, returns whether it has elapsed.
    /// </summary>
    /// <param name="timeDelta">Just what you think it means.</param>
    public bool UpdateSpazTimer(float timeDelta) {
        // An alert whose timer was never started counts as already elapsed, so AlertManager drops
        // it on its next frame.
        if (timerSpaz != null) {
            timerSpaz.Update(timeDelta);
            return timerSpaz.GetIsElapsed();

        }
        return true;
    }

	/// <summary>
	/// Compares another alert to this one to see if the situation is the same.
	/// </summary>
	/// <param name="compareToAlert">Alert to compare to this one.</param>
	/// <returns>True if this alert is the same (or almost the same) as the sent one, false otherwise.</returns>
	public bool Equals (Alert compareToAlert) {
		// An overload, not an override of object.Equals. Two alerts match on type, team and
		// victim; text, attacker and timers are ignored.
		if (null == compareToAlert) {
			return false;
		}
		if (compareToAlert.typeOfAlert != typeOfAlert) {
			return false;
		}
		if (compareToAlert.teamID != teamID) {
			return false;
		}
		if (compareToAlert.victim != victim) {
			return false;
		}
		return true;
	}
	
	/// <summary>
	/// IsDisabled. True if the alert has effectively annotated
	/// </summary>
	private bool isDisabled = false;
	
	/// <summary>
	/// Sees if the alert prefab should not be queued, typically because its "status" is already active.
	/// Call a function on the alert to set this under the right conditions.  Used for reactive animations
	/// (like a base dying after you ping it, to prevent people re-pinging it.)
	/// </summary>
	public bool IsDisabled { get { return isDisabled; } 
		// Only stored here; nothing in this class reads it.
		set { isDisabled = value; } }
	
	/// <summary>
	/// The victim. This is so that you only show alerts that happened to your entitites (i.e. your player, your shield batteries, etc.)
	/// </summary>
	public GameObject victim;

	/// <summary>
	/// The attacker. This is so that other alert listeners (like leaderboard ping) would know what was specifically attacking the
	/// victim that established this alert. Not currently used for playback of alert audio.
	/// </summary>
	public GameObject attacker;
}
