using UnityEngine;

/// <summary>
/// Runs the Lightning beside it again every m_Interval seconds while enabled, for ambient bolts.
/// </summary>
[RequireComponent(typeof(Lightning))]
public class LightningEmitter : MonoBehaviour
{
	public float m_Interval = 2.0f;

	void OnEnable()
	{
		InvokeRepeating("Emit", 0.0f, m_Interval);
	}

	void OnDisable()
	{
		CancelInvoke("Emit");
	}

	void Emit()
	{
		GetComponent<Lightning>().Run();
	}
}
