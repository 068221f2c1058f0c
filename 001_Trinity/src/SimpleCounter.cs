/*
 * Counts up or down from a starting value as other code calls the increment and decrement methods.
 * It fires a content trigger once the value reaches the trigger value in the chosen direction. A
 * one-shot counter fires once and deactivates its object; any other counter resets to the starting
 * value after each firing.
 */
using UnityEngine;

public class SimpleCounter : MonoBehaviour
{
    public enum CounterDirection
    {
        Forwards,
        Backwards
    }

    public CounterDirection m_Direction;
    public bool m_OneShot = true;

    public int m_StartingValue;
    public int m_TriggerValue = 1;
    public ContentTrigger m_TriggerToFire;

    private int m_CurrentValue = 0;
    private bool m_HasFired = false;

    #region Public Methods
    public void IncrementSpawner(int incrementAmount)
    {
        m_CurrentValue += incrementAmount;

        if (CheckStatus())
        {
            TriggerCounter();
        }
    }

    public void DecrementSpawner(int decrementAmount)
    {
        m_CurrentValue -= decrementAmount;

        if (CheckStatus())
        {
            TriggerCounter();
        }
    }

    #endregion

    #region Private Methods
    void TriggerCounter()
    {
        // The public methods are still called on a deactivated counter, so a one-shot counter
        // remembers that it has fired.
        if (m_OneShot && m_HasFired)
        {
            return;
        }

        if (null != m_TriggerToFire)
        {
            m_TriggerToFire.FireTrigger(m_TriggerToFire.m_OneShotTrigger);
        }

        if (m_OneShot)
        {
            m_HasFired = true;
            gameObject.SetActive(false);
        }
        else
        {
            // The reset makes a repeating counter cover the full range again before it fires
            // again.
            m_CurrentValue = m_StartingValue;
        }
    }

    /// <summary>
    /// Forwards passes at value &gt;= trigger and Backwards at value &lt;= trigger, so passing the
    /// threshold counts as reaching it. For example, Backwards from 5 with trigger 0, decrementing
    /// by 2 gives 3, 1 and then -1, which fires.
    /// </summary>
    bool CheckStatus()
    {
        bool returnValue = false;

        if (m_Direction == CounterDirection.Forwards)
        {
            if (m_CurrentValue >= m_TriggerValue)
            {
                returnValue = true;
            }
        }
        else if (m_Direction == CounterDirection.Backwards)
        {
            if (m_CurrentValue <= m_TriggerValue)
            {
                returnValue = true;
            }
        }

        return returnValue;
    }
    #endregion

    #region Unity extension methods  
    void Awake()
    {
        // Setting the value in Awake means it is ready before other objects' Start methods can
        // call the public methods.
        m_CurrentValue = m_StartingValue;
    }

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    } 
    #endregion
}
