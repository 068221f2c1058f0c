/*
 * Shows a die result by snapping m_ObjToRotate to the preset rotation for a face from 1 to 6 and
 * replaying its animation; other values are ignored.
 */
using UnityEngine;

public class DailyGameDie : MonoBehaviour 
{
	public Transform m_ObjToRotate;
	public Vector3[] m_DieRotations = new Vector3[6];
	protected Animation m_AnimationComp;
	
	public void Awake() 
	{
		m_AnimationComp = animation;
	}
	
	public void ThrowDie(int faceVal)
	{
		if( faceVal < 1 || faceVal > 6 )
		{
			return;
		}
		
		m_ObjToRotate.localRotation = Quaternion.Euler( m_DieRotations[faceVal - 1] );
		if(null != m_AnimationComp)
		{
			m_AnimationComp.Play();
		}
	}
}
