/*
 * Answers spawn and warp position requests by sampling random points inside this object's collider
 * bounds. A sample is rejected while a sphere there overlaps anything on m_LayerFilter. Spawn
 * requests are filtered by team, and warp requests are answered only by grids with no team. Warp
 * requests also shrink the sampling area and widen the check radius to fit the warping object's
 * collider.
 */
using System;

using UnityEngine;

///<summary>
/// ZoneGrid - Used for generating positions within it's bounds
/// Currently used for generating valid warp positions and spawn location in a level
///</summary>
public class ZoneGrid : MonoBehaviour
{
	/// <summary>
	/// The retry cap. Because the check runs after each attempt and before the counter increments,
	/// up to 102 samples are tried.
	/// </summary>
	private const int s_MaxLoopsForPositionChecks = 100;
	private const int s_NoTeam = -1;

	public int m_Team = s_NoTeam;

	public LayerMask m_LayerFilter;

    public void OnEnable()
    {
		Messenger<Vector3, GameObject>.AddListener(gameObject, "GetValidWarpPosition", OnGetValidWarpPosition);
		Messenger<Vector3, int>.AddListener(gameObject, "GetValidSpawnPosition", OnGetValidSpawnPosition);
    }

    public void OnDisable()
    {
		Messenger<Vector3, GameObject>.RemoveListener(gameObject, "GetValidWarpPosition", OnGetValidWarpPosition);
		Messenger<Vector3, int>.RemoveListener(gameObject, "GetValidSpawnPosition", OnGetValidSpawnPosition);
    }

	public void Update()
	{
	}

	// Logic for determining good locations within the given bounds
	void GetGoodLocation(float Radius, ref Vector3 Min, ref Vector3 Max, out Vector3 Position)
	{
		bool NotFoundGoodLocation = true;

		// Sanity
		int LoopCount = 0;

		Position = Vector3.zero;
		
		while (NotFoundGoodLocation)
		{
			// An axis whose bounds are inverted stays at 0. Only x and y are sampled, so z is
			// always 0.
			if (Max.x >= Min.x)
			{
				Position.x = UnityEngine.Random.Range(Min.x, Max.x);
			}

			if (Max.y >= Min.y)
			{
				Position.y = UnityEngine.Random.Range(Min.y, Max.y);
			}

			// The loop keeps going while the sphere overlaps something. If the cap is hit,
			// Position keeps the last overlapping sample.
			NotFoundGoodLocation = Physics.CheckSphere(Position, Radius, m_LayerFilter);

			if (LoopCount > s_MaxLoopsForPositionChecks)
			{
				Debug.Log("ZoneGrid unable to find a valid warp position, LoopCount:" + LoopCount);
				break;
			}
			LoopCount++;
		}
	}

	void OnGetValidSpawnPosition(ref Vector3 Position, ref int Team)
	{
		// A request for team -1 is answered by any grid. Otherwise only a grid with a matching
		// team answers.
		if (Team != s_NoTeam && Team != m_Team)
		{
			return;
		}

		Vector3 Min = Vector3.zero;
		Vector3 Max = Vector3.zero;

		float Radius = 20.0f;

		// Without a collider, the bounds are both zero, so the only candidate is the origin.
		if (null != collider)
		{
			Min = collider.bounds.min;
			Max = collider.bounds.max;
		}

		GetGoodLocation(Radius, ref Min, ref Max, out Position);
	}


	void OnGetValidWarpPosition(ref Vector3 Position, ref GameObject WarpingObject)
	{
		// Team-owned grids never supply warp positions.
		if (m_Team != s_NoTeam)
		{
			return;
		}

		Vector3 Min = Vector3.zero;
		Vector3 Max = Vector3.zero;

		float Radius = 20.0f;

		if (null != collider)
		{
			Min = collider.bounds.min;
			Max = collider.bounds.max;
		}

		if (null != WarpingObject && null != WarpingObject.collider)
		{
			// The radius is the larger of the object's x and y half-sizes. Shrinking the bounds by
			// the extents keeps the object inside: zone x 0..100 with an extent of 5 samples
			// 5..95.
			Radius = Mathf.Max(WarpingObject.collider.bounds.extents.x, WarpingObject.collider.bounds.extents.y);

			Min += WarpingObject.collider.bounds.extents;
			Max -= WarpingObject.collider.bounds.extents;
		}

		GetGoodLocation(Radius, ref Min, ref Max, out Position);

	}
}
