/*
 * Spawns the explosion prefab, unrotated, at this object's position on every collision it enters.
 */
using UnityEngine;

[System.Serializable]
public class HammerSparks : MonoBehaviour
{
    public GameObject explosion;

    void OnCollisionEnter()
    {
        Instantiate(explosion, transform.position, Quaternion.identity);
    }
}
