/*
 * Shows one node of the forge view and keeps its state in step with the current loadout. While
 * enabled it answers SetCurrentForgeLoadout broadcasts on its GameObject. It works out LOCKED,
 * UNLOCKED, FORGING or FORGED from the loadout and its required elements, and redraws when the
 * state changes. UpdateVisualState either toggles state objects already in the hierarchy or
 * instantiates a copy of a parentless one under this transform, then passes the name and any
 * finish time to its ForgeElementUI. It also answers GetForgeElementByName by writing itself into
 * the ref argument when the name matches.
 */
using UnityEngine;

public class ForgeElement : MonoBehaviour
{
    /// <summary>
    /// Loadout key for this node; if left empty, the node counts as UNLOCKED and never reads a
    /// loadout value.
    /// </summary>
    public string m_ElementName = string.Empty;
    public GameObject m_ElementType;
    /// <summary>
    /// Nodes whose states gate this one; entries that are null or lack a ForgeElement are ignored.
    /// </summary>
    public GameObject[] m_RequiredElements;
    public bool m_RequireAllElements;
    /// <summary>
    /// Chooses between the four locked, unlocked, forging and forged objects and the simpler off
    /// and on pair.
    /// </summary>
    public bool m_IsForgebale;
    public int m_OptionID = 0;

    public GameObject m_OffState;
    public GameObject m_OnState;
    public GameObject m_LockedState;
    public GameObject m_UnlockedState;
    public GameObject m_ForgeingState;
    public GameObject m_ForgedState;

    public enum State
    {
        LOCKED,
        UNLOCKED,
        FORGING,
        FORGED,
    };

    private State m_ElementState;
    public State ElementState {
        get
        {
            return m_ElementState;
        }

        set
        {
            m_ElementState = value;
        }
    }

    /// <summary>
    /// Stays true until the first state change, which redraws without playing the upgrade effect.
    /// </summary>
    private bool m_InitialUpdate = true;
    /// <summary>
    /// Copy made from a parentless state object; it is destroyed before each redraw.
    /// </summary>
    private GameObject m_VisualInstance;
    /// <summary>
    /// Finish time read from a 1/ticks loadout value; null when the node is not forging.
    /// </summary>
    private System.Nullable<System.DateTime> m_TimeUntilNextState;

    void OnEnable()
    {
        Messenger<ForgeLoadout>.AddListener(this.gameObject, "SetCurrentForgeLoadout", OnSetCurrentForgeLoadout);
        Messenger<string, ForgeElement>.AddListener(gameObject, "GetForgeElementByName", OnGetForgeElementByName);
    }

    void OnDisable()
    {
        Messenger<ForgeLoadout>.RemoveListener(this.gameObject, "SetCurrentForgeLoadout", OnSetCurrentForgeLoadout);
        Messenger<string, ForgeElement>.RemoveListener(gameObject, "GetForgeElementByName", OnGetForgeElementByName);
    }

	// Use this for initialization
	void Start ()
    {
        m_InitialUpdate = true;

        UpdateVisualState();
	}

    private GameObject GetElementObjectByState(State state)
    {
        GameObject elementObject = null;

        if (m_IsForgebale == true)
        {
            switch (state)
            {
                case State.LOCKED:
                    {
                        elementObject = m_LockedState;
                        break;
                    }
                case State.UNLOCKED:
                    {
                        elementObject = m_UnlockedState;
                        break;
                    }
                case State.FORGING:
                    {
                        elementObject = m_ForgeingState;
                        break;
                    }
                case State.FORGED:
                    {
                        elementObject = m_ForgedState;
                        break;
                    }
            }
        }
        else
        {
            // Non-forgeable nodes show off when locked and on in every other state.
            switch (state)
            {
                case State.LOCKED:
                    {
                        elementObject = m_OffState;
                        break;
                    }
                case State.UNLOCKED:
                case State.FORGING:
                case State.FORGED:
                    {
                        elementObject = m_OnState;
                        break;
                    }
            }
        }

        return elementObject;
    }

    public void UpdateVisualState()
    {
        GameObject elementObject = GetElementObjectByState(m_ElementState);

        if (null != m_VisualInstance)
        {
            // Unparenting first removes the old copy from this hierarchy at once, since Destroy
            // takes effect later in the frame.
            m_VisualInstance.transform.parent = null;
            GameObject.Destroy(m_VisualInstance);
        }
        

        // With no object for the state, nothing new is shown and scene state objects keep their
        // active flags.
        if (null != elementObject)
        {
            // A state object with a parent is treated as part of the scene, so the others are
            // hidden and it is shown. One without a parent is used as a template and instantiated
            // below.
            if (null != elementObject.transform.parent)
            {
                if (null != m_LockedState && m_LockedState != elementObject)
                {
                    m_LockedState.SetActive(false);
                }
                if (null != m_UnlockedState && m_UnlockedState != elementObject)
                {
                    m_UnlockedState.SetActive(false);
                }
                if (null != m_ForgeingState && m_ForgeingState != elementObject)
                {
                    m_ForgeingState.SetActive(false);
                }
                if (null != m_ForgedState && m_ForgedState != elementObject)
                {
                    m_ForgedState.SetActive(false);
                }

                if (null != m_OffState && m_OffState != elementObject)
                {
                    m_OffState.SetActive(false);
                }
                if (null != m_OnState && m_OnState != elementObject)
                {
                    m_OnState.SetActive(false);
                }

                elementObject.SetActive(true);

                ForgeElementUI ElementData = elementObject.GetComponent<ForgeElementUI>(); 
                if(null != ElementData)
                {
					ElementData.m_ElementName = this.m_ElementName;
                    if(m_TimeUntilNextState.HasValue)
                    {   
                        ElementData.UpdateExpirationDate(m_TimeUntilNextState.Value);
                    }
                }
            }
            else
            {
                m_VisualInstance = Instantiate(elementObject, this.transform.position, this.transform.localRotation) as GameObject;
                m_VisualInstance.transform.parent = this.transform;

                ForgeElementUI ElementData = m_VisualInstance.GetComponent<ForgeElementUI>(); 
                if(null != ElementData)
                {
					ElementData.m_ElementName = this.m_ElementName;
                    if(m_TimeUntilNextState.HasValue)
                    {   
                        ElementData.UpdateExpirationDate(m_TimeUntilNextState.Value);
                    }
                }
            }
        }
    }
    
    private void OnSetCurrentForgeLoadout(ref ForgeLoadout fLoadout)
    {
        bool unlockElement = false;
        // Unlock test: no requirements means unlocked. All mode needs each valid requirement to be
        // FORGED or UNLOCKED, and any mode needs just one. A named requirement is never UNLOCKED
        // from GetForgeElementState, so for it only FORGED counts.
        if (m_RequiredElements.Length == 0)
        {
            unlockElement = true;
        }
        else if (m_RequireAllElements == true)
        {
            unlockElement = true;

            foreach (GameObject requiredElement in m_RequiredElements)
            {
                if (null == requiredElement)
                {
                    continue;
                }

                ForgeElement forgeReqElement = requiredElement.GetComponent<ForgeElement>();
                if (null == forgeReqElement)
                {
                    continue;
                }

                State reqState = GetForgeElementState(forgeReqElement, fLoadout);
                if (reqState != State.FORGED && reqState != State.UNLOCKED)
                {
                    unlockElement = false;
                    break;
                }
            }
        }
        else if (m_RequireAllElements == false)
        {
            foreach (GameObject requiredElement in m_RequiredElements)
            {
                if (null == requiredElement)
                {
                    continue;
                }

                ForgeElement forgeReqElement = requiredElement.GetComponent<ForgeElement>();
                if (null == forgeReqElement)
                {
                    continue;
                }

                State reqState = GetForgeElementState(forgeReqElement, fLoadout);
                if (reqState == State.FORGED || reqState == State.UNLOCKED)
                {
                    unlockElement = true;
                    break;
                }
            }
        }

        m_TimeUntilNextState = null;

        string fForgeValue;
        if (!string.IsNullOrEmpty(m_ElementName) && fLoadout.TryGetValue(m_ElementName, out fForgeValue)
            && !string.IsNullOrEmpty(fForgeValue) && fForgeValue[0] == '1' && fForgeValue[1] == '/')
        {
            m_TimeUntilNextState = new System.DateTime(System.Int64.Parse(fForgeValue.Substring(2)));
        }
        
        // The loadout decides FORGING and FORGED; the requirement test only chooses between LOCKED
        // and UNLOCKED.
        State curState = GetForgeElementState(this, fLoadout);
        if (curState == State.UNLOCKED || curState == State.LOCKED)
        {
            curState = (unlockElement) ? State.UNLOCKED : State.LOCKED;
        }

        if (curState != m_ElementState)
        {
            m_ElementState = curState;

            // The effect plays only for later changes into LOCKED, FORGING or FORGED. Example: a
            // change from FORGING to FORGED after the first update redraws and plays the FORGED
            // object's effect.
            if (m_InitialUpdate == true || curState == State.UNLOCKED)
            {
                m_InitialUpdate = false;
                UpdateVisualState();
            }
            else
            {
                UpdateVisualState();
                PlayUpgradeFX();
            }
        }
    }

    void OnGetForgeElementByName(ref string elementName, ref ForgeElement forgeElement)
    {
        if (m_ElementName == elementName)
        {
            forgeElement = this;
        }
    }

    public void PlayUpgradeFX()
    {
        PlayUpgradeFX(m_ElementState);
    }

    /// <summary>
    /// Reads the effect from the state object itself, not from the instantiated copy, and plays it
    /// on this node.
    /// </summary>
    public void PlayUpgradeFX(State state)
    {
        GameObject elementObject = GetElementObjectByState(state);

        if (null != elementObject)
        {
            ForgeElementUI ElementData = elementObject.GetComponent<ForgeElementUI>();

            if (null != ElementData )
            {
				if(null != ElementData.m_UpgradeEffect)
				{
					BasicEffect.PlayEffect(this.gameObject, ElementData.m_UpgradeEffect);
				}
            }
        }
    }

    /// <summary>
    /// A named node absent from the loadout is LOCKED, present with an empty value is FORGED, and
    /// present with any other value is FORGING; an unnamed node is UNLOCKED.
    /// </summary>
    private State GetForgeElementState(ForgeElement FE, ForgeLoadout fLoadout)
    {
        if (!string.IsNullOrEmpty(FE.m_ElementName))
        {   string forgeValue;
            if (fLoadout.TryGetValue(FE.m_ElementName, out forgeValue))
            {
                if (string.IsNullOrEmpty(forgeValue))
                {
                    return State.FORGED;
                }
                else
                {
                    return State.FORGING;
                }
            }
            else
            {
                return State.LOCKED;
            }
        }
        else
        {
            return State.UNLOCKED;
        }
    }
}
