using System;
using UnityEngine;

/*
 * RACE NODE A POINT ON THE MAP.  THIS COMPONENT SHOULD BE TIED TO EACH RACE NODE.
 */
public class RaceNode : MonoBehaviour
{
	//Publicly settable crap
	public RaceNode m_NextNode;
	
	//Private crap goes here
	private SphereCollider m_TriggerSphere;

	private void OnEnable()
	{
		// Every race node needs a SphereCollider on the same GameObject. Without one, enabling it
		// throws.
		m_TriggerSphere = this.gameObject.GetComponent<SphereCollider>();
		if(null == m_TriggerSphere)
		{
			throw new Exception("This RaceNode has no SphereCollider!");
		}
	}

	private void Start () 
	{
		/* NOTHING TO DO HERE*/
	}
	
	private void Update()
	{	
		/* NOTHING TO DO HERE */
	}
	
	private void OnTriggerEnter(Collider Other)
	{
	}
}
