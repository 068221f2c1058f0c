/*
 * Pins chosen world axes of the object to fixed values each LateUpdate, optionally offset by the
 * parent's world position. When the team camera rotation changes, the X and Y targets are negated
 * and the X and Y scale flipped.
 */
using UnityEngine;

public class LockPosition : MonoBehaviour
{
	public bool				m_RelativeCoordinates;
	public bool				m_LockX;
	public bool				m_LockY;
	public bool				m_LockZ;
	public float			m_PositionX;
	public float			m_PositionY;
	public float			m_PositionZ;
	private bool			m_IsRotated;
	private void			Start()
	{	
		if (!m_LockX && !m_LockY && !m_LockZ)
		{
			// With no axis locked the component removes itself.
			Destroy(this);
			return;
		}
		Invoke("CheckCameraRotation",0.1f);
	}
	public void OnEnable()
	{
		Messenger.AddListener(gameObject, MsgKeys.RotateCameraForTeam, CheckCameraRotation);
	}
	public void OnDisable()
	{
		Messenger.RemoveListener(gameObject, MsgKeys.RotateCameraForTeam, CheckCameraRotation);
	}
	void CheckCameraRotation()
	{
		bool isCameraRotatedQueryResult = false;
		Messenger<bool>.BroadcastToAllListeners(MsgKeys.GetIsCameraRotated,ref isCameraRotatedQueryResult);
		if (isCameraRotatedQueryResult != m_IsRotated)
		{
			m_PositionX *= -1;
			m_PositionY *= -1;
			transform.localScale = new Vector3(transform.localScale.x*-1,transform.localScale.y*-1,transform.localScale.z);

		}
		// Storing the state stops repeated notifications from flipping again.
		m_IsRotated = isCameraRotatedQueryResult;
	}
	private void		LateUpdate()
	{						
		Vector3			position = transform.position;
		
		if (m_LockX)
		{
			// E.g. target 2 with relative coordinates and parent x 5 gives x 7; after a flip the
			// target is -2, giving 3.
			position.x		= m_PositionX + ( ( m_RelativeCoordinates ) ?
			                 transform.parent.position.x : 0 );
		}
		
		if (m_LockY)
		{
			position.y		= m_PositionY + ( ( m_RelativeCoordinates ) ?
			                 transform.parent.position.y : 0 );
		}
		
		if (m_LockZ)
		{
			position.z		= m_PositionZ + ( ( m_RelativeCoordinates ) ?
			                 transform.parent.position.z : 0 );
		}
		
		transform.position	= position;
	}
}
