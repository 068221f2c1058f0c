/*
 * Keeps a running respawn time reduction for this object. One message adds to it and another
 * reports it back through its ref argument.
 */
using UnityEngine;
using QuavaVo.Localization;

public class Respawn : MonoBehaviour {
	public float m_RespawnTimeForShip = 0.0f;
	protected float m_RespawnTimeReduction = 0.0f;
	
	
	private void OnEnable()
	{
		Messenger<float>.AddListener(gameObject, "GetRespawnTimeReduction", OnGetRespawnTimeReduction);
		Messenger<float>.AddListener(gameObject, "AddRespawnTimeReduce", OnAddRespawnTimeReduce);
	}
	
	
	private void OnDisable()
	{
		Messenger<float>.RemoveListener(gameObject, "GetRespawnTimeReduction", OnGetRespawnTimeReduction);
		Messenger<float>.RemoveListener(gameObject, "AddRespawnTimeReduce", OnAddRespawnTimeReduce);
	}
	
	
	private void OnGetRespawnTimeReduction(ref float reduction)
	{
		reduction = m_RespawnTimeReduction;
	}
	
	
	private void OnAddRespawnTimeReduce(ref float reduction)
	{
		// Additions build up and are never reset here, so two adds of 1.5 report 3.
		m_RespawnTimeReduction += reduction;
	}
}
