/*
 * Turns the object toward LookAtTarget by a fraction of the remaining angle each frame. The
 * fraction is deltaTime times damp, so at 60 frames per second with damp 6 it closes about a
 * tenth.
 */
using UnityEngine;

[System.Serializable]
public class LookAt : MonoBehaviour
{
    public Transform LookAtTarget;
    public float damp = 6f;
    public int savedTime;

    void Update()
    {
        if (LookAtTarget)
        {
            Quaternion rotation = Quaternion.LookRotation(LookAtTarget.position - transform.position);
            transform.rotation = Quaternion.Slerp(transform.rotation, rotation, Time.deltaTime * damp);
        }
    }
}
