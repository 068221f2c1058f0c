/*
 * Keeps an on-screen label showing the latest frame rate and latency, rebuilding the whole string
 * whenever either value arrives through Messenger. The label is looked up in Start, so updates
 * that arrive before then only log a warning.
 */
using UnityEngine;

public class GamePerformanceText : MonoBehaviour {
 
    private string m_OutPutString;
    private SpriteText m_spriteTextOutput;
    private float m_FPS;
    private int m_Latency;
 
    public virtual void OnEnable()
    {
        Messenger<float>.AddListener(gameObject, MsgKeys.UpdateFPS, OnUpdateFPS);
        Messenger<int>.AddListener(gameObject, MsgKeys.UpdateLatency, OnUpdateLatency);
    }
 
    public virtual void OnDisable()
    {
        Messenger<float>.RemoveListener(gameObject, MsgKeys.UpdateFPS, OnUpdateFPS);
        Messenger<int>.RemoveListener(gameObject, MsgKeys.UpdateLatency, OnUpdateLatency);
    }
 
    void Start()
    {
        m_spriteTextOutput = GetComponent<SpriteText>();
        UpdateText();
    }
 
    private void OnUpdateFPS(ref float FPS)
    {
        m_FPS = FPS;
        UpdateText();
    }
 
    private void OnUpdateLatency(ref int Latency)
    {
        m_Latency = Latency;
        UpdateText();
    }
 
    private void UpdateText()
    {
        // The cast truncates, so 59.9 frames per second displays as 59.
        int displayFPS = (int)m_FPS;
        // The latency label is localized, but the "FPS" prefix is fixed text.
        m_OutPutString = string.Format("FPS: {0} {1}: {2}", displayFPS, LocalizationManager.Translate("UImainmenuassets_FPSXLatencyX"), m_Latency);
        if (m_spriteTextOutput != null)
        {
            m_spriteTextOutput.Text = m_OutPutString;
        }
        else
        {
            Debug.LogWarning("Could not find SpriteText component for FPS and Lantency updates");
        }
    }
}
