/*
 * On start, tints this renderer's material with each colour channel drawn separately from 0.6 to
 * 0.8.
 */
using UnityEngine;

[System.Serializable]
public class RandomTint : MonoBehaviour
{
    void Start()
    {
        GetComponent<Renderer>().material.color = new Color(Random.Range(0.6f, 0.8f), Random.Range(0.6f, 0.8f), Random.Range(0.6f, 0.8f));
    }
}
