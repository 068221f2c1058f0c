/*
 * Zeroes the chosen Euler axes of the rotation, each LateUpdate or, with m_UseUICamera, on each
 * UICameraPreCull message instead.
 */
using UnityEngine;

public class LockRotation : MonoBehaviour
{
	public bool				m_LockX;
	public bool				m_LockY;
	public bool				m_LockZ;

	public bool				m_UseUICamera;

	protected Transform		m_Transform;

	private void			Awake()
	{	
		m_Transform			= transform;
	}
	
	private void			Start()
	{	
		if (!m_LockX && !m_LockY && !m_LockZ)
		{
			Destroy(this);
			return;
		}
	}
	
	private void			OnEnable()
	{
		// m_UseUICamera is read at enable and disable, so it needs to stay fixed while enabled to
		// keep subscription and removal paired.
		if( m_UseUICamera )
		{
			Messenger.AddListener( gameObject, "UICameraPreCull", OnUICameraPreCull );
		}
	}

	private void			OnDisable()
	{
		if( m_UseUICamera )
		{
			Messenger.RemoveListener( gameObject, "UICameraPreCull", OnUICameraPreCull );
		}
	}
	
	private void			LateUpdate()
	{
		if( m_UseUICamera )
		{
			return;
		}
		
		UpdateRotation();
	}

	private void			OnUICameraPreCull()
	{
		UpdateRotation();
	}

	private void			UpdateRotation()
	{
		if (m_LockX && m_LockY && m_LockZ)
		{
			m_Transform.rotation = Quaternion.identity;
		}
		else
		{
			Vector3			euler	= m_Transform.eulerAngles;
			
			if (m_LockX)
			{
				// E.g. euler (30, 45, 10) with X locked becomes (0, 45, 10).
				euler.x = 0;
			}
			
			if (m_LockY)
			{
				euler.y = 0;
			}
			
			if (m_LockZ)
			{
				euler.z = 0;
			}
			
			m_Transform.rotation = Quaternion.Euler(euler);
		}
	}
}
