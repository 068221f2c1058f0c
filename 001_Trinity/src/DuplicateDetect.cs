/*
 * Keeps one object per m_Identifier: on Awake each instance joins a static list and immediately
 * destroys its own game object if another DuplicateDetect in the scene shares its identifier.
 */
using UnityEngine;
using System.Collections.Generic;

public class DuplicateDetect : MonoBehaviour {
	public string m_Identifier = "UniqueID";
	
	protected bool m_Enabled = false;
	protected static List<DuplicateDetect> sm_DuplicateDetectList = new List<DuplicateDetect>();
	
	//-----------------------------------------------------------------------------
	
	void  Awake(){
		sm_DuplicateDetectList.Add (this);
		DuplicateDetect[] duplicateDetects = GameObject.FindObjectsOfType(typeof(DuplicateDetect)) as DuplicateDetect[];
		for( int i=0; i<duplicateDetects.Length; ++i ){
			if( duplicateDetects[i] == this ){ continue; }
	
			if( duplicateDetects[i].m_Identifier == this.m_Identifier ){
				// The instance whose Awake finds a match is the one removed, and its OnDestroy
				// takes it back out of the static list.
				DestroyImmediate( this.gameObject );
				return;
			}
		}
	}
	
	void OnDestroy(){
		sm_DuplicateDetectList.Remove( this );
	}
	
	void OnEnable(){
		if( m_Enabled ){ return; }
		m_Enabled = true;
	}
	
	void OnDisable(){
		
		if( !m_Enabled ){ return; }
		m_Enabled = false;
	}
}
