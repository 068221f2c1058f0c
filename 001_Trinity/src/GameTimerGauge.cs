/*
 * Binds the attached time gauge to the match timer and refreshes the gauge from that timer every
 * frame.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(UIGaugeTime))]
public class GameTimerGauge : MonoBehaviour 
{
    protected UIGaugeTime m_Gauge;

    void Awake()
    {
        GetTimer();
    }
    
    private void GetTimer()
    {
        Timer _time = null;

        //query to get the current timer
        if ( !Messenger<Timer>.BroadcastToAllListeners("GetMatchTimer", ref _time) || null == _time )
        {
            // When no listener answers or the timer is null, the lookup is retried through Invoke
            // with zero delay until a timer arrives. The refresh coroutine starts only after that.
            Invoke("GetTimer", 0f);
            return;
        }

        m_Gauge = GetComponent<UIGaugeTime>();
        m_Gauge.SetTimer(_time);

        StartCoroutine("UpdateTimer");
    }

    IEnumerator UpdateTimer()
    {
        while (true)
        {
            m_Gauge.RefreshValueFromTimer();
            yield return null;
        }
    }
}
