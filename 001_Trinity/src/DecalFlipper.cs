/*
 * Moves this object between two preset local poses depending on whether the camera is rotated for
 * the team. It asks once when enabled, by broadcasting GetIsCameraRotated with a bool that
 * listeners may set, and asks again on each RotateCameraForTeam message until it is disabled.
 */
using UnityEngine;

public class DecalFlipper : MonoBehaviour
{
    public Vector3                              m_NormalPosition;
    public Vector3                              m_NormalRotation;
    public Vector3                              m_FlippedPosition;
    public Vector3                              m_FlippedRotation;

    public void OnEnable()
    {
        CheckCameraRotation();

        Messenger.AddListener( this.gameObject, MsgKeys.RotateCameraForTeam, new Callback(CheckCameraRotation)); 
    }

    public void OnDisable()
    {
        Messenger.RemoveListener( this.gameObject, MsgKeys.RotateCameraForTeam, new Callback(CheckCameraRotation)); 
    }

    private void CheckCameraRotation()
    {
        bool                                    isFlipped = false;
        // If no listener sets the flag, it stays false and the normal pose is applied.
        Messenger<bool>.BroadcastToAllListeners(MsgKeys.GetIsCameraRotated, ref isFlipped);

        if ( isFlipped )
        {
            SetFlipped();
        }
        else
        {
            SetNormal();
        }
    }

    private void SetNormal()
    {
        transform.localPosition                     = m_NormalPosition;
        transform.localEulerAngles                  = m_NormalRotation;
    }

    private void SetFlipped()
    {
        transform.localPosition                     = m_FlippedPosition;
        transform.localEulerAngles                  = m_FlippedRotation;
    }
}
