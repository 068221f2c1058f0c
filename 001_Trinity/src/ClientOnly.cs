/*
 * Destroys its GameObject at Start on a server or cell server.
 */
using System;
using UnityEngine;

public class ClientOnly : MonoBehaviour
{
	private void Start()
	{
		if (uLink.Network.isServerOrCellServer)
		{
			UnityEngine.Object.Destroy(base.gameObject);
		}
	}
}
