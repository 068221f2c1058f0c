/*
 * Each frame sets the material's _Cutoff from 0 at the screen's left edge to 1 at its right,
 * following the mouse.
 */
using UnityEngine;

[System.Serializable]
public class LifeBar : MonoBehaviour
{
    void Update()
    {
        GetComponent<Renderer>().material.SetFloat("_Cutoff", Mathf.InverseLerp(0, Screen.width, Input.mousePosition.x));
    }
}
