/*
 * Counts elapsed time toward a fixed length from the Delta values passed to Update, which the
 * caller must call each frame. Start and Stop only decide whether Update adds time, while Reset
 * clears the elapsed time and restarts it. Elapse jumps straight to the end. The remaining time,
 * the elapsed time and both percentages are all derived from the same two fields.
 */
using UnityEngine;

[System.Serializable]
public class Timer
{
    private float m_Length;
    private float m_Elapsed;
    private bool m_Running = true;

    public Timer(float Length) : this(Length, false)
    {
    }

    public Timer(float Length, bool BeginElapsed)
    {
        // A negative length is clamped to zero here, but SetLength stores its value unclamped.
        m_Length = Mathf.Max(Length, 0f);
        if (BeginElapsed)
        {
            Elapse();
        }
        else
        {
            Reset();
        }
    }

    public void Stop()
    {
        m_Running = false;
    }

    public void Start()
    {
        m_Running = true;
    }

    public bool IsStopped()
    {
        return !m_Running;
    }

    public float GetLength()
    {
        return m_Length;
    }

    public void SetLength(float Length)
    {
        m_Length = Length;
    }

    public float GetRemaining()
    {
        return m_Length - m_Elapsed;
    }

    public float GetRemainingAsPercent()
    {
        if (m_Length != 0f)
        {
            return GetRemaining() / m_Length;
        }
        return 0f;
    }

    public float GetElapsed()
    {
        return m_Elapsed;
    }

    public float GetElapsedAsPercent()
    {
        if (m_Length != 0f)
        {
            return GetElapsed() / m_Length;
        }
        return 0f;
    }

    public void SetRemaining(float Remaining)
    {
        // With length 10: Remaining 3 gives elapsed 7, Remaining 15 gives 0, and Remaining -2
        // gives 12, which is clamped to 10.
        m_Elapsed = Mathf.Min(Mathf.Max(m_Length - Remaining, 0f), m_Length);
    }

    public bool GetIsElapsed()
    {
        // A zero-length timer counts as elapsed at once, so Update adds no Delta to it. A negative
        // length never elapses.
        return m_Length >= 0f && m_Elapsed >= m_Length;
    }

    /// <summary>
    /// When true, this returns the Start/Stop flag. Otherwise it only reports whether time is left,
    /// so a stopped timer with time remaining still counts as running.
    /// </summary>
    public bool GetIsRunning(bool getRunningVariable = false)
    {
        if (getRunningVariable)
        {
            return m_Running;
        }
        return !GetIsElapsed();
    }

    public void Reset()
    {
        m_Elapsed = 0f;
        Start();
    }

    public void Elapse()
    {
        m_Elapsed = m_Length;
    }

    public void Update(float Delta)
    {
        if (!m_Running)
        {
            return;
        }

        if (!GetIsElapsed())
        {
            m_Elapsed = m_Elapsed + Delta;
            // Overshoot is clamped: with length 2, elapsed 1.9 and Delta 0.5, the sum 2.4 becomes
            // 2.
            if (m_Length > 0f && m_Elapsed > m_Length)
            {
                m_Elapsed = m_Length;
            }
        }
    }
}
