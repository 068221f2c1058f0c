/*
 * Answers the "GetIsAnyRuneSlotEmpty" query by setting the flag true if any PanelTechSlot under
 * this object reports IsEmpty, and false otherwise, including when there are no slots.
 */
using UnityEngine;

public class RuneSlotListener : MonoBehaviour
{

	// Use this for initialization
	public void OnEnable()
	{
        Messenger<bool>.AddListener(gameObject, "GetIsAnyRuneSlotEmpty", GetIsAnyRuneSlotEmpty);
	}

	public void OnDisable()
	{
        Messenger<bool>.RemoveListener(gameObject, "GetIsAnyRuneSlotEmpty", GetIsAnyRuneSlotEmpty);
	}

    private void GetIsAnyRuneSlotEmpty(ref bool isAnyRuneSlotEmpty)
    {
        PanelTechSlot[] techSlotPanels = gameObject.GetComponentsInChildren< PanelTechSlot >();
        // The caller's flag is overwritten, not combined with any value set before this call.
        isAnyRuneSlotEmpty = false;
        foreach (PanelTechSlot techSlotPanel in techSlotPanels)
        {
            if (techSlotPanel.IsEmpty())
            {
                isAnyRuneSlotEmpty = true;
                break;
            }
        }
    }
}
