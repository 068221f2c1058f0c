using System.Linq;
using UnityEngine;

/// <summary>
/// Drives every child TrailRenderer by a fade ratio from 0 to 1, scaling lifetime and widths so
/// trails grow in and shrink out instead of popping.
/// </summary>
[RequireComponent(typeof(TrailRenderer))]
public class TrailEffect : BasicEffect
{
    public float m_TrailLifetime = 1.0f;
    public float m_TrailStartWidth = 0.0f;
    public float m_TrailEndWidth = 0.0f;
    public float m_TrailFadeTime = 0.0f;

    private enum FadeState
    {
        FadingIn,
        FadedIn,
        FadingOut,
        FadedOut
    }

    private TrailRenderer[] m_TrailRenderers;
    private Timer m_FadeTimer;
    private FadeState m_FadeState = FadeState.FadedOut;

    public override void Awake()
    {
        base.Awake();

        m_TrailStartWidth = Mathf.Max(m_TrailStartWidth, 0.0f);
        m_TrailEndWidth = Mathf.Max(m_TrailEndWidth, 0.0f);
        m_TrailLifetime = Mathf.Max(m_TrailLifetime, 0.0f);
        // GetTrailParameters divides by the timer length, so a zero length would give NaN widths.
        m_TrailFadeTime = Mathf.Max(m_TrailFadeTime, 0.0001f); // 0 fade time isn't supported

        // Trail renderers need to turn off auto-destruct (or the match will break!)
        m_TrailRenderers = gameObject.GetComponentsInChildren<TrailRenderer>();
        // Renderers stay enabled but start at zero width and time, so nothing draws until a
        // fade-in raises the parameters.
        foreach (TrailRenderer trailRenderer in m_TrailRenderers)
        {
            trailRenderer.autodestruct = false;
            trailRenderer.enabled = true;
            trailRenderer.startWidth = 0.0f;
            trailRenderer.endWidth = 0.0f;
            trailRenderer.time = 0.0f;
        }

        m_FadeTimer = new Timer(m_TrailFadeTime, true);
    }

    public override void OnEnable()
    {
        base.OnEnable();
    }

    public override void OnDisable()
    {
        base.OnDisable();
    }

    public override bool GetIsPlaying()
    {
        // A fade still in progress counts as playing, so a fading-out trail keeps the effect alive
        // after the base stops.
        if (m_FadeState != FadeState.FadedOut)
        {
            return true;
        }
        return base.GetIsPlaying();
    }

    // Clear out any trails that are still visible - its important to update
    // here because if you call this mid-frame then the drawing won't occur
    // until the following frame
    public void KillExistingTrails()
    {
        m_FadeState = FadeState.FadedOut;
        m_FadeTimer.Elapse();
        UpdateTrailParameters();
    }

    /// <summary>
    /// Destroys the TrailEffect objects outright; KillExistingTrailEffects below keeps them and
    /// only clears what they have drawn.
    /// </summary>
    public static void KillTrailEffects(GameObject obj)
    {
        // Destroy all active trail effects
        TrailEffect[] trailEffects = obj.GetComponentsInChildren<TrailEffect>();
        foreach (TrailEffect trailEffect in trailEffects)
        {
            // Destroy is deferred to the end of the frame, so unparenting first removes the effect
            // from obj's hierarchy straight away.
            trailEffect.transform.parent = null;
            GameObject.Destroy(trailEffect.gameObject);
        }

        // Signal to the trail managers that they should kill spawned trails
        TrailManager[] trailManagers = obj.GetComponentsInChildren<TrailManager>();
        foreach (TrailManager trailManager in trailManagers)
        {
            trailManager.KillExistingTrails();
        }
    }

    public static void KillExistingTrailEffects(GameObject obj)
    {
        // Signal to the TrailEffects they should kill existing trail effects
        TrailEffect[] trailEffects = obj.GetComponentsInChildren<TrailEffect>();
        foreach (TrailEffect trailEffect in trailEffects)
        {
            trailEffect.KillExistingTrails();
        }

        // Signal to the trail managers that they should kill spawned trails
        TrailManager[] trailManagers = obj.GetComponentsInChildren<TrailManager>();
        foreach (TrailManager trailManager in trailManagers)
        {
            trailManager.KillExistingTrails();
        }
    }

    // Called when the effect first starts playing
    protected override void PlayVisual()
    {
        m_FadeState = FadeState.FadingIn;
        m_FadeTimer.Reset();
        UpdateTrail();

        base.PlayVisual();
    }

    // Called once per frame while the effect is playing
    protected override void UpdateVisual()
    {
        UpdateTrail();

        base.UpdateVisual();
    }

    // Called when the effect needs to stop
    protected override void StopVisual(bool OnlyLoops)
    {
        // Only a loop-only stop starts the fade-out; other stops leave the fade state as it is.
        if (OnlyLoops)
        {
            m_FadeState = FadeState.FadingOut;
            m_FadeTimer.Reset();
            UpdateTrail();
        }

        base.StopVisual(OnlyLoops);
    }

    private void GetTrailParameters(out float TrailLifetime, out float TrailStartWidth, out float TrailEndWidth)
    {
        float fadeRatio = 0.0f;
        switch (m_FadeState)
        {
            // Example: fade time 0.5, elapsed 0.2 gives ratio 0.4, so a 1.0 lifetime becomes 0.4
            // seconds and the widths shrink by the same factor.
            case FadeState.FadingIn: fadeRatio = m_FadeTimer.GetElapsed() / m_FadeTimer.GetLength(); break;
            case FadeState.FadedIn: fadeRatio = 1.0f; break;
            // Uses the remaining time, so the ratio runs from 1 down to 0.
            case FadeState.FadingOut: fadeRatio = m_FadeTimer.GetRemaining() / m_FadeTimer.GetLength(); break;
            case FadeState.FadedOut: fadeRatio = 0.0f; break;
        }

        TrailLifetime = fadeRatio * m_TrailLifetime;
        TrailStartWidth = fadeRatio * m_TrailStartWidth;
        TrailEndWidth = fadeRatio * m_TrailEndWidth;
    }

    private void UpdateTrailParameters()
    {
        float TrailLifetime = 0f;
        float TrailStartWidth = 0f;
        float TrailEndWidth = 0f;
        GetTrailParameters(out TrailLifetime, out TrailStartWidth, out TrailEndWidth);

        foreach (TrailRenderer trailRenderer in m_TrailRenderers)
        {
            trailRenderer.time = TrailLifetime;
            trailRenderer.startWidth = TrailStartWidth;
            trailRenderer.endWidth = TrailEndWidth;
        }
    }

    // Called once per-frame while the effect is playing
    private void UpdateTrail()
    {
        // Once the timer has elapsed the renderers keep their last values; the settled states need
        // no per-frame writes.
        if (!m_FadeTimer.GetIsElapsed())
        {
            m_FadeTimer.Update(Time.deltaTime);

            // The state changes before the write below, so the final frame of a fade uses exactly
            // 1 or 0 instead of a partial ratio.
            if (m_FadeState == FadeState.FadingIn && m_FadeTimer.GetIsElapsed())
            {
                m_FadeState = FadeState.FadedIn;
            }

            if (m_FadeState == FadeState.FadingOut && m_FadeTimer.GetIsElapsed())
            {
                m_FadeState = FadeState.FadedOut;
            }

            UpdateTrailParameters();
        }
    }
}
