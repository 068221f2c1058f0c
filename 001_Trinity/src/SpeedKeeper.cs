/*
 * Shows the player's speed on a UIGaugeNumber from the object's children, updating it on each
 * PlayerSpeed message while enabled.
 */
using UnityEngine;

public class SpeedKeeper : MonoBehaviour 
{
    public UIGaugeNumber m_UITextGauge;

	public void Awake()
	{
        // Looked up once; with no child gauge, speed messages change nothing.
        m_UITextGauge = gameObject.GetComponentInChildren<UIGaugeNumber>();
	}

    public void OnEnable()
    {
        Messenger<float>.AddListener(gameObject, MsgKeys.PlayerSpeed, OnPlayerSpeed);
    }

    public void OnDisable()
    {
        Messenger<float>.RemoveListener(gameObject, MsgKeys.PlayerSpeed, OnPlayerSpeed);
    }

    private void OnPlayerSpeed(ref float Speed)
    {
        UpdateDisplay(Speed);
    }

    private void UpdateDisplay(float Speed)
    {
        if (null != m_UITextGauge) {
            m_UITextGauge.SetValue(Speed, 0.0f);
        }
    }
}
