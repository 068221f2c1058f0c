/*
 * Pushes the body with the constant force m_Force every physics step.
 */
using UnityEngine;


public class AppliedForce : MonoBehaviour
{
	public Vector3 m_Force;

	public void FixedUpdate()
	{
		if (null != rigidbody)
		{
			rigidbody.AddForce(m_Force);
		}
	}
}
