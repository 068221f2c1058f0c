/*
 * Spins a rigidbody by applying a fixed random torque every physics step, optionally pinning its
 * local position.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class RandomRotate : MonoBehaviour
{
	public float m_RotationScalar = 25000f;

	public Vector3 m_RandomVector;

	public bool m_PreserveLocalPosition;

	protected Vector3 m_OriginalLocalPosition = Vector3.zero;

	public void Awake()
	{
		bool destroySelf = false;
		// On a connected client the component removes itself unless NetworkHints sets
		// m_SkipRotation. Destroy is deferred, so the rest of Awake still runs.
		if (uLink.Network.isClient && uLink.Network.status == uLink.NetworkStatus.Connected)
		{
			NetworkHints hints = base.gameObject.GetComponent<NetworkHints>();
			if (null != hints && !hints.m_SkipRotation)
			{
				destroySelf = true;
			}
		}
		if (destroySelf)
		{
			Object.Destroy(this);
		}
		m_OriginalLocalPosition = base.transform.localPosition;
		m_RandomVector = default(Vector3);
		// Each axis gets a torque within plus or minus m_RotationScalar, 25000 by default.
		m_RandomVector.x = Random.Range(-1f, 1f) * m_RotationScalar;
		m_RandomVector.y = Random.Range(-1f, 1f) * m_RotationScalar;
		m_RandomVector.z = Random.Range(-1f, 1f) * m_RotationScalar;
	}

	public void FixedUpdate()
	{
		base.rigidbody.AddTorque(m_RandomVector, ForceMode.Force);
		if (m_PreserveLocalPosition)
		{
			base.transform.localPosition = m_OriginalLocalPosition;
		}
	}
}
