using UnityEngine;

/// <summary>
/// This is just an empty component that we can attach to SpecialtyShips in the Player Maker.
/// At runtime it creates a copy of our prefab class, which is most likely a child class.
/// This allows our DB to store the raw data for the SS, while our HasMastery ship will handle its actual component creation, because its based on Unity, the DB should NOT attempt to understand these classes.
/// </summary>
public class HasMastery : MonoBehaviour 
{
    public Mastery m_Mastery = null;

    void Awake()
    {
        // Copies the mastery prefab's components onto this ship. With none set, nothing is added.
        if (null != m_Mastery)
        {
            Utilities.CopyComponents(m_Mastery.gameObject, gameObject);
        }
    }
}
