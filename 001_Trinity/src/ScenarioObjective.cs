/*
 * Holds inspector data for one scenario objective: its type, name, description, target, progress
 * toward a required count, the objectives it unlocks and a lock flag.
 */
using UnityEngine;

public class ScenarioObjective : MonoBehaviour
{
	public enum ObjectiveTypeEnum
	{
	    Kill, 
	    Collect,
	    Deliver,
        Triggered
	}
	
	public ObjectiveTypeEnum m_Type;
	
	public string m_ObjectiveName = string.Empty;
	public string m_Description = string.Empty;
	public GameObject m_Target;
	public int m_CurrentCount = 0;
	public int m_RequiredCount = 1;
	public ScenarioObjective[] m_UnlockedObjectives;
    public bool m_Locked;
}
