/*
 * Drives a legacy Animation's movement clips from movement handlers. Each speed handler crossfades
 * to its clip over FadeLength, with playback speed set to the clip's recorded base speed times a
 * random factor, and turning blends bank clips on top. Init runs on every enable to cache the clip
 * states and base speeds and randomize start phases. It turns banking on only when both bank clips
 * exist.
 */
using UnityEngine;

public class ChangeAnimationWithSpeed : MonoBehaviour
{
	public float FadeLength = 0.3f;
	public float BankLength = 0.15f;

	/// <summary>
	/// True only when both bank clips exist; OnMovementTurning does nothing otherwise.
	/// </summary>
	private bool _hasBanking = false;
	
	private string _animBankLeft = "bankleft";
	private string _animBankRight = "bankright";
	private string _animIdle = "idle";
	private string _animMove = "fly";
	private string _animMoveFast = "boost";
	private string _animReverse = "reverse";

    /// <summary>
    /// Bounds of the random speed factor; with base speed 1.0, a roll of 1.03 plays the clip at
    /// 1.03.
    /// </summary>
    public float m_MinAnimationOffsetValue = 0.95f;
    public float m_MaxAnimationOffsetValue = 1.05f;

    /// <summary>
    /// Missing-clip warnings are logged only on the first enable.
    /// </summary>
    private bool _firstInit = true;

    private float m_baseIdleSpeed = 1.0f;
    private float m_baseMoveSpeed = 1.0f;
    private float m_baseMoveFastSpeed = 1.0f;
    private float m_baseReverseSpeed = 1.0f;

    private AnimationState m_stateIdle = null;
    private AnimationState m_stateMove = null;
    private AnimationState m_stateMoveFast = null;
    private AnimationState m_stateReverse = null;

	void OnEnable()
	{
		Init();
	}
	
	void OnDisable()
	{
	}

    private void Init()
    {
		if (!string.IsNullOrEmpty(_animBankLeft) && 
			!string.IsNullOrEmpty(_animBankRight) &&
			animation[_animBankLeft] != null &&
			animation[_animBankRight] != null)
		{
			// Layer 1 sits above the movement clips on default layer 0, so blending bank weights
			// does not fade out fly or idle.
			animation[_animBankLeft].layer = 1; 
			animation[_animBankRight].layer = 1;
			_hasBanking = true;
		}

        // A clip name that is empty, or missing from the Animation, leaves its state null, and the
        // matching handler then returns without doing anything.
        m_stateIdle = string.IsNullOrEmpty(_animIdle) ? null : animation[_animIdle];
        m_stateMove = string.IsNullOrEmpty(_animMove) ? null : animation[_animMove];
        m_stateMoveFast = string.IsNullOrEmpty(_animMoveFast) ? null : animation[_animMoveFast];
        m_stateReverse = string.IsNullOrEmpty(_animReverse) ? null : animation[_animReverse];

        if (null == m_stateIdle)
        {
            if (_firstInit)
            {
                Debug.LogWarning("Missing Idle Animation! ("+this.name+")");
            }
        }
        else
        {
            m_baseIdleSpeed = m_stateIdle.speed;
            m_stateIdle.normalizedTime = Random.value; //start at different times.
        }

        if (null == m_stateMove)
        {
            if (_firstInit)
            {
                Debug.LogWarning("Missing Move Animation! (" + this.name + ")");
            }
        }
        else
        {
            m_baseMoveSpeed = m_stateMove.speed;
            m_stateMove.normalizedTime = Random.value; //start at different times.
        }

        if (null == m_stateMoveFast)
        {
            if (_firstInit)
            {
                Debug.LogWarning("Missing MoveFast Animation! (" + this.name + ")");
            }
        }
        else
        {
            m_baseMoveFastSpeed = m_stateMoveFast.speed;
            m_stateMoveFast.normalizedTime = Random.value; //start at different times.
        }

        if (null == m_stateReverse)
        {
            if (_firstInit)
            {
                Debug.LogWarning("Missing Reverse Animation! (" + this.name + ")");
            }
        }
        else
        {
            m_baseReverseSpeed = m_stateReverse.speed;
            m_stateReverse.normalizedTime = Random.value; //start at different times.
        }

        _firstInit = false;
    }

    private void OnMovementSpeedIdle()
	{
		if (null == m_stateIdle)
		{
			return;
		}

        // Each call rolls a new factor, so the speed varies slightly each time idle is entered.
        m_stateIdle.speed = m_baseIdleSpeed * Random.Range(m_MinAnimationOffsetValue, m_MaxAnimationOffsetValue);
		animation.CrossFade(_animIdle, FadeLength);
	}
	
	private void OnMovementSpeedNormal()
	{
		if (null == m_stateMove)
		{
			return;
		}

        m_stateMove.speed = m_baseMoveSpeed * Random.Range(m_MinAnimationOffsetValue, m_MaxAnimationOffsetValue);
        animation.CrossFade(_animMove, FadeLength);
	}
	
	private void OnMovementSpeedBoost()
	{
		if (null == m_stateMoveFast)
		{
			return;
		}

        m_stateMoveFast.speed = m_baseMoveFastSpeed * Random.Range(m_MinAnimationOffsetValue, m_MaxAnimationOffsetValue);
        animation.CrossFade(_animMoveFast, FadeLength);
	}
	
	private void OnMovementSpeedReverse()
	{
		if (null == m_stateReverse)
		{
			return;
		}

        m_stateReverse.speed = m_baseReverseSpeed * Random.Range(m_MinAnimationOffsetValue, m_MaxAnimationOffsetValue);
        animation.CrossFade(_animReverse, FadeLength);
	}
	
	private void OnMovementTurning(float val)
	{
		if (!_hasBanking)
		{
			return;
		}
		// Bank weight is the magnitude of the turn value: -0.4 blends bankleft to 0.4 and
		// bankright to 0 over BankLength, 0.15 seconds by default.
		float absVal = Mathf.Abs(val);
		bool found = false;
		if (val > 0)
		{
			animation.Blend(_animBankRight, absVal, BankLength);
			animation.Blend(_animBankLeft, 0.0f, BankLength);
			found = true;
		}
		else if (val < 0)
		{
			animation.Blend(_animBankLeft, absVal, BankLength);
			animation.Blend(_animBankRight, 0.0f, BankLength);
			found = true;
		}
		// A zero turn value, where neither branch ran, fades both bank clips out.
		if (!found)
		{
			animation.Blend(_animBankLeft, 0.0f, BankLength);
			animation.Blend(_animBankRight, 0.0f, BankLength);
		}
	}
}
