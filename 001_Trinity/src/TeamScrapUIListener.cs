/*
 * Shows one team's scrap deposit progress. Each "TeamScrapDepositUpdate" message for the team in
 * _team sets the progress bar and may play the local player's deposit effect. It also switches
 * _activeEventObjs on while the deposit total is at or above the threshold. Updates for any other
 * team leave the bar and the objects untouched.
 */
using UnityEngine;


public class TeamScrapUIListener : MonoBehaviour
{
    public UnityEngine.GameObject[] _activeEventObjs;
    public int _team = -1;
    public BasicEffect _localPlayerDepositFX;
    public float m_SpazTimerDelay = 0.5f;
    
    protected UIProgressBar _progressBar = null;
    protected bool _activated = false;
    protected UnityEngine.GameObject _effectOriginPoint = null;
    protected bool m_OkToPlayEffect = true;


    void Awake()
    {
        _progressBar = GetComponent<UIProgressBar>();

        // The effect's origin is a child object, so it moves with this transform; setting position
        // after parenting puts it at world zero.
        _effectOriginPoint = new UnityEngine.GameObject("TeamScrapUIListenerFXObj");
        _effectOriginPoint.transform.parent = this.transform;
        _effectOriginPoint.transform.position = UnityEngine.Vector3.zero;
    }


    void OnEnable()
    {
        // Every enable starts with the event objects off and _activated false until an update
        // proves the threshold is reached.
        ActivateEventObjs(false);
        Messenger<int, int, int, PlayerNode>.AddListener(gameObject, "TeamScrapDepositUpdate", OnTeamScrapDepositUpdate);
    }

    void OnDisable()
    {
        Messenger<int, int, int, PlayerNode>.RemoveListener(gameObject, "TeamScrapDepositUpdate", OnTeamScrapDepositUpdate);
    }


    void OnTeamScrapDepositUpdate(ref int Deposited, ref int EventThreshold, ref int Team, ref PlayerNode Player)
    {
        if (null != _progressBar)
        {
            if (Team == _team)
            {
                // For example, 30 deposited with a threshold of 120 gives 0.25; a threshold of
                // zero gives infinity or NaN from float division rather than an exception.
                _progressBar.Value = (float)Deposited / (float)EventThreshold;
            }
        }

        if (null != Player && Player.m_IsMe && null != _localPlayerDepositFX && Team == _team && m_OkToPlayEffect)
        {
            BasicEffect.PlayEffect(_effectOriginPoint, _localPlayerDepositFX, gameObject, false);
            
            //prevent players from depositing too fast by making them wait a chunk of time
            m_OkToPlayEffect = false;
            // Until OkToPlayAgain runs (0.5 s by default), further deposits still move the bar but
            // play no effect.
            base.Invoke("OkToPlayAgain", m_SpazTimerDelay);
        }

        if (Deposited >= EventThreshold &&
            Team == _team)
        {
            // _activated limits toggling to crossings: with a threshold of 100, a total of 100
            // turns the objects on, and a later 80 turns them off.
            if (!_activated)
            {
                ActivateEventObjs(true);
            }
        }
        else if (_activated && Team == _team)
        {
            ActivateEventObjs(false);
        }
    }

    void OkToPlayAgain()
    {
        m_OkToPlayEffect = true;
    }

    void ActivateEventObjs(bool Active)
    {
        foreach (UnityEngine.GameObject obj in _activeEventObjs)
        {
            obj.SetActive(Active);
        }
        _activated = Active;
    }
}
