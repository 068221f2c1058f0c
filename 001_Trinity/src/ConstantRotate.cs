/*
 * Spins its transform every frame at m_AngularVelocity radians per second about a world-space
 * axis, which Awake normalises once.
 */
using UnityEngine;

public class ConstantRotate : MonoBehaviour
{
	public Vector3 m_Axis;

	public float m_AngularVelocity = 1f;

	protected Transform m_Transform;

	private void Awake()
	{
		this.m_Transform = base.transform;
		float magnitude = this.m_Axis.magnitude;
		// A zero-length axis falls back to forward.
		if (magnitude <= float.Epsilon)
		{
			this.m_Axis = Vector3.forward;
		}
		else if (!Mathf.Approximately(magnitude, 1f))
		{
			this.m_Axis /= magnitude;
		}
	}

	public void Update()
	{
		// 57.29578 converts radians to degrees for Rotate; for example, 1 rad/s turns about 57.3
		// degrees per second.
		this.m_Transform.Rotate(this.m_Axis, this.m_AngularVelocity * Time.deltaTime * 57.29578f, Space.World);
	}
}
