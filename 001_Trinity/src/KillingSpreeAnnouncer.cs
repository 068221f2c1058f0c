/*
 * Shows a killing-spree announcement panel and effect on clients. On the server, announce and
 * abort requests are relayed by RPC to the other peers. Their RPC handlers re-broadcast the
 * message locally, so the same methods then run on the client path. Clients limit how often
 * announcements start with one timer and time how long each stays up with another, and both timers
 * advance in Update only while connected.
 */
using UnityEngine;

public class KillingSpreeAnnouncer : uLink.MonoBehaviour
{
    public BasicEffect m_AnnounceEffect;
    
    public UIPanel m_AnnouncePanel;

    /// <summary>
    /// Minimum seconds between announcement starts; Awake clamps it to at least 0.0001.
    /// </summary>
    public float m_AnnounceSpazTime = 1.0f;

    /// <summary>
    /// Seconds an announcement stays up before EndAnnounce runs; also clamped in Awake to at least
    /// 0.0001.
    /// </summary>
    public float m_AnnounceShowTime = 2.0f;
    
    private Timer m_AnnounceSpazTimer;
    private BasicEffect m_AnnounceEffectInstance;

    private Timer m_AnnounceShowTimer;

    public void Awake()
    {
        m_AnnounceSpazTime = Mathf.Max(m_AnnounceSpazTime, 0.0001f);
        m_AnnounceSpazTimer = new Timer(m_AnnounceSpazTime, true);

        m_AnnounceShowTime = Mathf.Max(m_AnnounceShowTime, 0.0001f);
        m_AnnounceShowTimer = new Timer(m_AnnounceShowTime, true);
    }

    public void OnEnable()
    {
        Messenger<string>.AddListener(this.gameObject, "KillingSpreeAnnounce", new Callback<string>(this.OnKillingSpreeAnnounce));
        Messenger.AddListener(this.gameObject, "AbortKillingSpreeAnnounce", new Callback(this.OnAbortKillingSpreeAnnounce));
    }

    public void OnDisable()
    {
        Messenger<string>.RemoveListener(this.gameObject, "KillingSpreeAnnounce", new Callback<string>(this.OnKillingSpreeAnnounce));
        Messenger.RemoveListener(this.gameObject, "AbortKillingSpreeAnnounce", new Callback(this.OnAbortKillingSpreeAnnounce));
    }

    public void Update()
    {
        if(uLink.Network.isClient && uLink.Network.status == uLink.NetworkStatus.Connected)
        {
            m_AnnounceSpazTimer.Update(Time.deltaTime);
            // The show timer advances only while running, so EndAnnounce runs once when it elapses
            // and not on every later frame.
            if (!m_AnnounceShowTimer.GetIsElapsed())
            {
                m_AnnounceShowTimer.Update(Time.deltaTime);

                if (m_AnnounceShowTimer.GetIsElapsed())
                {
                    EndAnnounce();
                }
            }
        }
    }

    private void OnKillingSpreeAnnounce(ref string Message)
    {
        KillingSpreeAnnounce(Message);
    }

    private void KillingSpreeAnnounce(string Message)
    {
        // Servers never show the announcement themselves. Clients ignore a new one until the spaz
        // timer has elapsed since the last one began; with 1 second, an announcement 0.5 seconds
        // after the previous one is dropped.
        if(uLink.Network.isServerOrCellServer)
        {
            NetworkManager.RPC(this.networkView, "RPCKillingSpreeAnnounce", uLink.RPCMode.Others, Message);
        }
        else if (m_AnnounceSpazTimer.GetIsElapsed())
        {
            m_AnnounceSpazTimer.Reset();
            
            BeginAnnounce();
        }
    }

    [RPC]
    private void RPCKillingSpreeAnnounce(string Message)
    {
        if(uLink.Network.isClient && uLink.Network.status == uLink.NetworkStatus.Connected)
        {
            Messenger<string>.BroadcastToAllListeners("KillingSpreeAnnounce", ref Message);
        }
    }
    
    private void OnAbortKillingSpreeAnnounce()
    {
        AbortKillingSpreeAnnounce();
    }
    
    private void AbortKillingSpreeAnnounce()
    {
        if(uLink.Network.isServerOrCellServer)
        {
            NetworkManager.RPC(this.networkView, "RPCAbortKillingSpreeAnnounce", uLink.RPCMode.Others);
        }
        else
        {
            // Elapsing the show timer after ending stops Update from calling EndAnnounce a second
            // time.
            EndAnnounce();
            m_AnnounceShowTimer.Elapse();
        }
    }

    [RPC]
    private void RPCAbortKillingSpreeAnnounce()
    {
        if(uLink.Network.isClient && uLink.Network.status == uLink.NetworkStatus.Connected)
        {
            Messenger.BroadcastToAllListeners("AbortKillingSpreeAnnounce");
        }
    }
    
    private void BeginAnnounce()
    {
        if (null != m_AnnouncePanel)
        {
            m_AnnouncePanel.BringIn();
        }

        // The effect instance is kept so EndAnnounce can stop it, and resetting the show timer
        // starts the display countdown.
        m_AnnounceEffectInstance = BasicEffect.PlayEffect(this.gameObject, m_AnnounceEffect);
        
        m_AnnounceShowTimer.Reset();
    }

    private void EndAnnounce()
    {
        BasicEffect.StopEffect(ref m_AnnounceEffectInstance);

        if (null != m_AnnouncePanel)
        {
            m_AnnouncePanel.Dismiss();
        }
    }
}
