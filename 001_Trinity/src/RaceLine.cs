using UnityEngine;

/// <summary>
/// Asset listing a course's race nodes. Each node also points to its successor through m_NextNode.
/// </summary>
public class RaceLine : ScriptableObject
{
	//Publicly settable crap
	public RaceNode[] m_RaceNodeList;
}
