/*
 * Answers tag queries for its object: while enabled it listens for the ENDTagIsA message and sets
 * the ref flag to whether the name matches one of m_Tags.
 */
using UnityEngine;
using System;

public class ENDTags : MonoBehaviour
{
	public string[] m_Tags;
	
	//-----------------------------------------------------------------------------
	
	void  OnEnable(){
		Messenger<bool, string>.AddListener( gameObject, MsgKeys.ENDTagIsA, OnENDTagIsA );
	}

	void OnDisable(){
		Messenger<bool, string>.RemoveListener( gameObject, MsgKeys.ENDTagIsA, OnENDTagIsA );
	}
	
	public bool IsA( string TagName ){
		// A null name never matches; string.Equals compares ordinally and is case-sensitive.
		if( TagName == null ){ return false; }
		
		for( int i=0; i<m_Tags.Length; ++i ){		
			if( m_Tags[i].Equals( TagName ) ){
				return true;
			}
		}
		
		return false;
	}
	
	private void OnENDTagIsA( ref bool isA, ref string tagName ){
		isA = IsA(tagName);
	}
}
