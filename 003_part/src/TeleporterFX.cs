/*
 * On any trigger entry, spawns the teleported prefab, if one is assigned, at the prefab's own
 * stored position.
 */
using UnityEngine;

[System.Serializable]
public class TeleporterFX : MonoBehaviour
{
    public GameObject teleported;

    void OnTriggerEnter()
    {
        if (teleported != null)
        {
            Instantiate(teleported);
        }
    }
}
