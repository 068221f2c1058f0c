/*
 * Each frame, sets the material's _Cutoff to the cursor's x position as a 0 to 1 fraction of
 * screen width.
 */
using static Constants;
using UnityEngine;

public class LifeBarCooldown : MonoBehaviour
{
    private void Update()
    {
        Vector3 mousePos = VelsaZoUtilities.GetStereoscopicCameraMousePosition();
        renderer.material.SetFloat("_Cutoff", Mathf.InverseLerp(0.0f, (float)Screen.width, mousePos.x));
    }
}
