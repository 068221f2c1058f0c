/*
 * Finds paths over whichever graph NodeGeneratorJS holds (Line, Grid or AGrid) and hands each one
 * back through a callback as a UnityScript Array of Vector3 points. GetPath first tests a direct
 * segment. Failing that, it maps both ends to graph nodes and redirects or abandons requests whose
 * ends lie in different sections. It then either starts the Search or SearchA coroutine at once or
 * appends a QueueItem to the static queue. Update starts at most one queued request per frame, and
 * only while no search runs and the 0.01 second frame budget is unspent. The searches share the
 * searching flag and frame-timing fields with Update, and clear node list states and parents when
 * done.
 */
using System.Collections;
using UnityEngine;
using UnityScript.Lang;
using Boo.Lang.Runtime;

[System.Serializable]
public class PathFinderJS : MonoBehaviour
{
	/// <summary>
	/// Passed to PathSmoothing.SmoothPath each time a finished search smooths its point list.
	/// </summary>
	public _PathSmoothing pathSmoothing = _PathSmoothing.MeanLOS;
	/// <summary>
	/// When start and goal lie in different sections: true moves the goal to the nearest node of
	/// the start's section, false calls back at once with an empty array.
	/// </summary>
	public bool searchToNearestCluster = true;
	/// <summary>
	/// Node expansions allowed before a search coroutine yields a frame; the test is strict, so the
	/// default of 3000 yields after the 3001st expansion.
	/// </summary>
	public int searchLimitPerFrame = 3000;
	/// <summary>
	/// True from the start of a Search or SearchA coroutine until after its callback, so only one
	/// search runs at a time and any other request is queued.
	/// </summary>
	private bool searching = false;
	[System.NonSerialized]
	public static PathFinderJS pathFinder;
	[System.NonSerialized]
	private static UnityScript.Lang.Array queue = new UnityScript.Lang.Array();
	public bool showDebugMessage = false;
	/// <summary>
	/// Seconds of search work done since thisFrameStartTime; any value of 0.01 or more blocks new
	/// searches this frame and makes running searches yield.
	/// </summary>
	private float thisFrameSearchedTime;
	/// <summary>
	/// Marks the start of the frame's search budget; set at the end of each Update.
	/// </summary>
	private float thisFrameStartTime;

	/// <summary>
	/// Each Awake overwrites the static pathFinder and replaces the queue, so the last instance to
	/// wake serves every static call and earlier queued requests are dropped.
	/// </summary>
	public virtual void Awake()
	{
		pathFinder = this;
		queue = new UnityScript.Lang.Array();
	}

	/// <summary>
	/// The idle and budget checks read the fields through pathFinder, so the instance that woke
	/// last decides.
	/// </summary>
	public virtual void Update()
	{
		if (((System.Collections.CollectionBase) queue).Count > 0 && !searching && !(pathFinder.thisFrameSearchedTime >= 0.01f))
		{
			// Line and Grid requests carry Node ends and go to Search; AGrid requests carry ANode
			// ends and go to SearchA.
			if (NodeGeneratorJS.GetGraphType() == _GraphType.Line || NodeGeneratorJS.GetGraphType() == _GraphType.Grid)
			{
				object item = queue[ 0 ];
				// Elements of a UnityScript Array come back as object and are coerced before the
				// cast.
				if (!(item is QueueItem))
					item = RuntimeServices.Coerce(item, typeof(QueueItem));
				QueueItem queueItem = (QueueItem) item;
				GetPathQueue(queueItem.startNode, queueItem.endNode, queueItem.startPoint, queueItem.endPoint, queueItem.callBackFunc);
				((System.Collections.CollectionBase) queue).RemoveAt(0);
			}
			else if (NodeGeneratorJS.GetGraphType() == _GraphType.AGrid)
			{
				object item = queue[ 0 ];
				if (!(item is QueueItem))
					item = RuntimeServices.Coerce(item, typeof(QueueItem));
				QueueItem queueItem = (QueueItem) item;
				GetPathQueue(queueItem.startANode, queueItem.endANode, queueItem.startPoint, queueItem.endPoint, queueItem.callBackFunc);
				((System.Collections.CollectionBase) queue).RemoveAt(0);
			}
		}

		// The budget window restarts here every frame, after any queued search has been started,
		// so later time checks measure from this point.
		thisFrameStartTime = Time.realtimeSinceStartup;
		thisFrameSearchedTime = 0;
	}

	/// <summary>
	/// Inclusive rectangle test on X and Z only, with the node's centre and its width and length;
	/// for pos.x 10 and width 4, x from 8 to 12 passes, whatever the height.
	/// </summary>
	public static bool IsPointWithinANode(Vector3 point, ANode aNode)
	{
		float maxX = aNode.pos.x + aNode.width / 2;
		float minX = aNode.pos.x - aNode.width / 2;
		float maxZ = aNode.pos.z + aNode.length / 2;
		float minZ = aNode.pos.z - aNode.length / 2;
		return !(point.x < minX) && !(point.x > maxX) && !(point.z < minZ) && !(point.z > maxZ);
	}

	/// <summary>
	/// Returns true as soon as any ANode's X-Z rectangle, edges included, contains the point; false
	/// for an empty graph.
	/// </summary>
	public static bool IsWithinWalkableAreaA(Vector3 point)
	{
		ANode[] nodeGraph = NodeGeneratorJS.GetNodeGraphA();
		for (int index = 0; index < nodeGraph.Length; index++)
		{
			float maxX = nodeGraph[ index ].pos.x + nodeGraph[ index ].width / 2;
			float minX = nodeGraph[ index ].pos.x - nodeGraph[ index ].width / 2;
			float maxZ = nodeGraph[ index ].pos.z + nodeGraph[ index ].length / 2;
			float minZ = nodeGraph[ index ].pos.z - nodeGraph[ index ].length / 2;
			if (!(point.x < minX) && !(point.x > maxX) && !(point.z < minZ) && !(point.z > maxZ))
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// The grid is stored column by column: index = column * rowLength + row, where rowLength is
	/// the count of cells along Z.
	/// </summary>
	public static bool IsWithinWalkableArea(Vector3 point)
	{
		Area area = NodeGeneratorJS.GetGridArea();
		float gridSize = NodeGeneratorJS.GetGridSize();
		Node[] nodeGraph = NodeGeneratorJS.GetNodeGraph();
		int rowLength = (int) (area.widthZ / gridSize);
		// The grid area is half open, so a point exactly on startX + widthX or startZ + widthZ
		// counts as outside.
		if (!(point.x < area.startX) && !(point.x >= area.startX + area.widthX) && !(point.z < area.startZ) && !(point.z >= area.startZ + area.widthZ))
		{
			// Worked example: startX 0, startZ 0, widthZ 100, gridSize 1 gives rowLength 100, and
			// point (3.5, y, 7.2) maps to column 3, row 7, index 307.
			int column = (int) ((point.x - area.startX) / gridSize);
			int row = (int) ((point.z - area.startZ) / gridSize);
			int index = column * rowLength + row;
			point.y = nodeGraph[ index ].pos.y;
			if (index > 0 && index < nodeGraph.Length && nodeGraph[ index ].walkable)
				return true;
		}

		return false;
	}

	/// <summary>
	/// Returns the point's own cell when it is walkable. Otherwise it checks rings of growing
	/// radius around that cell and returns the nearest walkable node of the first ring that has
	/// any. If the point is outside the grid or no ring succeeds, it falls back to scanning every
	/// node.
	/// </summary>
	public static Node GetNearestNode(Vector3 point)
	{
		Area area = NodeGeneratorJS.GetGridArea();
		float gridSize = NodeGeneratorJS.GetGridSize();
		Node[] nodeGraph = NodeGeneratorJS.GetNodeGraph();
		int rowLength = (int) (area.widthZ / gridSize);
		int columnLength = (int) (area.widthX / gridSize);
		if (!(point.x < area.startX) && !(point.x >= area.startX + area.widthX) && !(point.z < area.startZ) && !(point.z >= area.startZ + area.widthZ))
		{
			int column = (int) ((point.x - area.startX) / gridSize);
			int row = (int) ((point.z - area.startZ) / gridSize);
			int index = column * rowLength + row;
			if (nodeGraph[ index ].walkable)
				return nodeGraph[ index ];

			// The ring radius grows up to half the larger grid dimension; the nearest node in the
			// first ring with a walkable cell wins, even though a cell in the next ring could be
			// closer in straight-line distance.
			for (int iteration = 0; iteration < Mathf.Max(rowLength / 2, columnLength / 2); iteration++)
			{
				UnityScript.Lang.Array surroundingNodes = GetSurroundingNodes(index, iteration);
				// Reset for each ring, so only nodes of the current ring are compared.
				float nearestDistance = float.PositiveInfinity;
				Node nearestNode = null;
				IEnumerator enumerator = UnityRuntimeServices.GetEnumerator(surroundingNodes);
				while (enumerator.MoveNext())
				{
					object item = enumerator.Current;
					if (!(item is Node))
						item = RuntimeServices.Coerce(item, typeof(Node));
					Node node = (Node) item;
					if (node.walkable)
					{
						float distance = Vector3.Distance(node.pos, point);
						if (!(distance >= nearestDistance))
						{
							nearestDistance = distance;
							nearestNode = node;
						}
					}
				}

				if (!RuntimeServices.EqualityOperator(nearestNode, null))
				{
					return nearestNode;
				}
			}
		}

		return GetNearestNodeBruteForce(point);
	}

	/// <summary>
	/// Collects the cells on the square border at Chebyshev distance iteration + 1 from cell ID, in
	/// the column-major layout where +1 steps along Z and +rowLength steps along X. Indexes outside
	/// the node array are skipped.
	/// </summary>
	public static UnityScript.Lang.Array GetSurroundingNodes(int ID, int iteration)
	{
		UnityScript.Lang.Array result = new UnityScript.Lang.Array();
		Area area = NodeGeneratorJS.GetGridArea();
		float gridSize = NodeGeneratorJS.GetGridSize();
		Node[] nodeGraph = NodeGeneratorJS.GetNodeGraph();
		int rowLength = (int) (area.widthZ / gridSize);
		// For iteration i, the side becomes 2i + 3 and ID moves back by (i + 1) * (1 + rowLength)
		// to the square's corner; i = 0 gives a 3x3 square and its 8 border cells, i = 1 gives 16.
		iteration *= 2;
		ID -= iteration / 2 + 1 + rowLength * iteration / 2 + rowLength;
		// The outer loop steps across the square by rowLength; its first and last lines take every
		// cell, and the lines between take only the two end cells.
		for (int row = 0; row < iteration + 3; row++)
		{
			int column;
			int index;
			if (row == 0)
			{
				column = 0;
				for (; column < iteration + 3; column++)
				{
					index = ID + column + row * rowLength;
					if (index >= 0 && index < nodeGraph.Length)
						result.Add(nodeGraph[ index ]);
				}
			}
			else if (row == iteration + 2)
			{
				column = 0;
				for (; column < iteration + 3; column++)
				{
					index = ID + column + row * rowLength;
					if (index >= 0 && index < nodeGraph.Length)
						result.Add(nodeGraph[ index ]);
				}
			}
			else
			{
				column = 0;
				// Stepping by iteration + 2 visits only the first and last cell of the line, which
				// are the two border cells.
				for (; column < iteration + 3; column += iteration + 2)
				{
					index = ID + column + row * rowLength;
					if (index >= 0 && index < nodeGraph.Length)
						result.Add(nodeGraph[ index ]);
				}
			}
		}

		return result;
	}

	/// <summary>
	/// Prefers the first ANode whose X-Z rectangle contains the point; otherwise returns the ANode
	/// whose centre is nearest. It returns null only when the graph is empty.
	/// </summary>
	public static ANode GetNearestOccupiedANode(Vector3 point)
	{
		ANode[] nodeGraph = NodeGeneratorJS.GetNodeGraphA();
		for (int index = 0; index < nodeGraph.Length; index++)
		{
			float maxX = nodeGraph[ index ].pos.x + nodeGraph[ index ].width / 2;
			float minX = nodeGraph[ index ].pos.x - nodeGraph[ index ].width / 2;
			float maxZ = nodeGraph[ index ].pos.z + nodeGraph[ index ].length / 2;
			float minZ = nodeGraph[ index ].pos.z - nodeGraph[ index ].length / 2;
			if (!(point.x < minX) && !(point.x > maxX) && !(point.z < minZ) && !(point.z > maxZ))
			{
				return nodeGraph[ index ];
			}
		}

		// With a strict less-than comparison, the earliest ANode wins a tie.
		float nearestDistance = float.PositiveInfinity;
		ANode nearestNode = null;
		ANode[] allNodes = NodeGeneratorJS.GetNodeGraphA();
		for (int index = 0; index < allNodes.Length; index++)
		{
			float distance = Vector3.Distance(allNodes[ index ].pos, point);
			if (!(distance >= nearestDistance))
			{
				nearestDistance = distance;
				nearestNode = allNodes[ index ];
			}
		}

		return nearestNode;
	}

	/// <summary>
	/// Only walkable nodes with no collider across the straight line from the point count; it
	/// returns null when none qualify, and GetPath then falls back to GetNearestNodeBruteForce.
	/// </summary>
	public static Node GetNearestNodeLine(Vector3 point)
	{
		float distance = float.PositiveInfinity;
		float nearestDistance = float.PositiveInfinity;
		Node nearestNode = null;
		Node[] nodeGraph = NodeGeneratorJS.GetNodeGraph();
		for (int index = 0; index < nodeGraph.Length; index++)
			if (nodeGraph[ index ].walkable && !Physics.Linecast(point, nodeGraph[ index ].pos))
			{
				distance = Vector3.Distance(point, nodeGraph[ index ].pos);
				if (!(distance >= nearestDistance))
				{
					nearestDistance = distance;
					nearestNode = nodeGraph[ index ];
				}
			}
		return nearestNode;
	}

	/// <summary>
	/// Scans every walkable node and keeps the closest, the earliest on ties; returns null if no
	/// node is walkable.
	/// </summary>
	public static Node GetNearestNodeBruteForce(Vector3 point)
	{
		float distance = float.PositiveInfinity;
		float nearestDistance = float.PositiveInfinity;
		Node nearestNode = null;
		Node[] nodeGraph = NodeGeneratorJS.GetNodeGraph();
		for (int index = 0; index < nodeGraph.Length; index++)
			if (nodeGraph[ index ].walkable)
			{
				distance = Vector3.Distance(point, nodeGraph[ index ].pos);
				if (!(distance >= nearestDistance))
				{
					nearestDistance = distance;
					nearestNode = nodeGraph[ index ];
				}
			}
		return nearestNode;
	}

	/// <summary>
	/// Used to move a goal into the start's section: picks the walkable node of that section
	/// closest to targetNode, or null if the section has none.
	/// </summary>
	public static Node GetNearestNodeToCluster(Node targetNode, int section)
	{
		float distance = float.PositiveInfinity;
		float nearestDistance = float.PositiveInfinity;
		Node nearestNode = null;
		Node[] nodeGraph = NodeGeneratorJS.GetNodeGraph();
		for (int index = 0; index < nodeGraph.Length; index++)
			if (nodeGraph[ index ].walkable && nodeGraph[ index ].section == section)
			{
				distance = Vector3.Distance(targetNode.pos, nodeGraph[ index ].pos);
				if (!(distance >= nearestDistance))
				{
					nearestDistance = distance;
					nearestNode = nodeGraph[ index ];
				}
			}
		return nearestNode;
	}

	/// <summary>
	/// ANode counterpart of GetNearestNodeToCluster, measured from a position and filtered by
	/// sectionID only.
	/// </summary>
	public static ANode GetNearestANodeToCluster(Vector3 targetPos, int section)
	{
		float distance = float.PositiveInfinity;
		float nearestDistance = float.PositiveInfinity;
		ANode nearestNode = null;
		ANode[] nodeGraph = NodeGeneratorJS.GetNodeGraphA();
		for (int index = 0; index < nodeGraph.Length; index++)
			if (nodeGraph[ index ].sectionID == section)
			{
				distance = Vector3.Distance(targetPos, nodeGraph[ index ].pos);
				if (!(distance >= nearestDistance))
				{
					nearestDistance = distance;
					nearestNode = nodeGraph[ index ];
				}
			}
		return nearestNode;
	}

	/// <summary>
	/// A straight move is accepted only if a sphere of the agent's radius swept from p1 to p2 hits
	/// nothing. On Grid and AGrid graphs, every sample point along the segment must also lie in the
	/// walkable area. Line graphs skip the sampling.
	/// </summary>
	public static bool CheckIfStraightPathExist(Vector3 p1, Vector3 p2)
	{
		float gridSize = NodeGeneratorJS.GetGridSize();
		float agentRadius = NodeGeneratorJS.nodeGenerator.agentRadius;
		Vector3 direction = p2 - p1;
		RaycastHit hit;
		if (!Physics.SphereCast(p1, agentRadius, direction, out hit, Vector3.Distance(p2, p1)))
		{
			// One sample per two grid cells of length, at least one; for a 10 unit segment and
			// gridSize 1 that is 5 samples.
			int steps = (int) Mathf.Max(1, Mathf.Ceil(Vector3.Distance(p1, p2) / (gridSize * 2)));
			bool blocked = false;
			for (int step = 0; step < steps; step++)
			{
				// Samples lie at fractions 0, 1/steps and so on up to (steps - 1)/steps, so p1 is
				// always tested and p2 never is; with 5 steps that is 0, 0.2, 0.4, 0.6 and 0.8.
				Vector3 samplePoint = p1 + (p2 - p1) * ((float) step / steps);
				if (NodeGeneratorJS.GetGraphType() == _GraphType.Grid)
				{
					if (!IsWithinWalkableArea(samplePoint))
					{
						blocked = true;
						break;
					}
				}
				else if (NodeGeneratorJS.GetGraphType() == _GraphType.AGrid && !IsWithinWalkableAreaA(samplePoint))
				{
					blocked = true;
					break;
				}
			}

			return !blocked;
		}

		return false;
	}

	/// <summary>
	/// Gives two or three waypoints for crossing aNode from its neighbour with ID start to its
	/// neighbour with ID end, using the node lists in sortedNeighbourNodes at those neighbours'
	/// positions. It returns null when either ID is not among aNode's neighbours.
	/// </summary>
	public virtual Vector3[] GetShortestPathWithinANode(Vector3 originPos, ANode aNode, int start, int end)
	{
		int startIndex = -1;
		int i = 0;
		for (; i < aNode.neighboursList.Length; i++)
			if (aNode.neighboursList[ i ].ID == start)
			{
				startIndex = i;
				break;
			}

		int endIndex = -1;
		i = 0;
		for (; i < aNode.neighboursList.Length; i++)
			if (aNode.neighboursList[ i ].ID == end)
			{
				endIndex = i;
				break;
			}

		if (startIndex == -1 || endIndex == -1)
		{
			if (showDebugMessage)
				Debug.Log("error! aNode doesnt consist the start and end ID");

			return null;
		}

		float startDistance = float.PositiveInfinity;
		float endDistance = float.PositiveInfinity;
		Vector3 startPoint = Vector3.zero;
		Vector3 endPoint = Vector3.zero;
		Node startNode = null;
		Node endNode = null;
		float distance;
		UnityScript.Lang.Array nodes = null;

		// startPoint is the node in the start neighbour's list nearest to originPos.
		object startList = aNode.sortedNeighbourNodes[ startIndex ];
		if (!(startList is UnityScript.Lang.Array))
			startList = RuntimeServices.Coerce(startList, typeof(UnityScript.Lang.Array));
		nodes = (UnityScript.Lang.Array) startList;
		i = 0;
		for (; i < nodes.length; i++)
		{
			object item = nodes[ i ];
			if (!(item is Node))
				item = RuntimeServices.Coerce(item, typeof(Node));
			startNode = (Node) item;
			distance = Vector3.Distance(originPos, startNode.pos);
			if (!(distance >= startDistance))
			{
				startDistance = distance;
				startPoint = startNode.pos;
			}
		}

		// endPoint is the node in the end neighbour's list nearest to startPoint, and endDistance
		// keeps that gap.
		object endList = aNode.sortedNeighbourNodes[ endIndex ];
		if (!(endList is UnityScript.Lang.Array))
			endList = RuntimeServices.Coerce(endList, typeof(UnityScript.Lang.Array));
		nodes = (UnityScript.Lang.Array) endList;
		i = 0;
		for (; i < nodes.length; i++)
		{
			object item = nodes[ i ];
			if (!(item is Node))
				item = RuntimeServices.Coerce(item, typeof(Node));
			endNode = (Node) item;
			distance = Vector3.Distance(startPoint, endNode.pos);
			if (!(distance >= endDistance))
			{
				endPoint = endNode.pos;
				endDistance = distance;
			}
		}

		// Any other node of the start list that is closer to endPoint than startPoint becomes
		// middlePoint; endDistance is not lowered, so the last such node in the list wins.
		// Example: start list A (0,0,0) and B (2,0,0), origin (-1,0,0), end node E (3,0,0) gives
		// endDistance 3, B is 1 from E, and the result is A, B, E.
		Vector3 middlePoint = Vector3.zero;
		bool hasMiddlePoint = false;
		object middleList = aNode.sortedNeighbourNodes[ startIndex ];
		if (!(middleList is UnityScript.Lang.Array))
			middleList = RuntimeServices.Coerce(middleList, typeof(UnityScript.Lang.Array));
		nodes = (UnityScript.Lang.Array) middleList;
		i = 0;
		for (; i < nodes.length; i++)
		{
			object item = nodes[ i ];
			if (!(item is Node))
				item = RuntimeServices.Coerce(item, typeof(Node));
			startNode = (Node) item;
			if (startNode.pos != startPoint)
			{
				distance = Vector3.Distance(endPoint, startNode.pos);
				if (!(distance >= endDistance))
				{
					hasMiddlePoint = true;
					middlePoint = startNode.pos;
				}
			}
		}

		Vector3[] path = new Vector3[2];
		if (hasMiddlePoint)
		{
			path = new Vector3[3];
			path[ 0 ] = startPoint;
			path[ 1 ] = middlePoint;
			path[ 2 ] = endPoint;
		}
		else
		{
			path[ 0 ] = startPoint;
			path[ 1 ] = endPoint;
		}

		return path;
	}

	/// <summary>
	/// Returns the node in source's list for neighbour target that is closest to pos, or null if
	/// that list is empty.
	/// </summary>
	public virtual Node GetNearestNodeFromNeighbourANode(Vector3 pos, ANode source, ANode target)
	{
		float nearestDistance = float.PositiveInfinity;
		Node nearestNode = null;
		// Stays 0 if target is not among source's neighbours, so the first neighbour's list is
		// used then.
		int neighbourIndex = 0;
		for (int index = 0; index < source.neighboursList.Length; index++)
			if (RuntimeServices.EqualityOperator(source.neighboursList[ index ], target))
			{
				neighbourIndex = index;
				break;
			}

		Node node;
		float distance;
		IEnumerator enumerator = UnityRuntimeServices.GetEnumerator(source.sortedNeighbourNodes[ neighbourIndex ]);
		while (enumerator.MoveNext())
		{
			object item = enumerator.Current;
			if (!(item is Node))
				item = RuntimeServices.Coerce(item, typeof(Node));
			node = (Node) item;
			distance = Vector3.Distance(pos, node.pos);
			if (!(distance >= nearestDistance))
			{
				nearestNode = node;
				nearestDistance = distance;
			}
		}

		return nearestNode;
	}

	/// <summary>
	/// Entry point for all requests. The callback gets one argument, a UnityScript Array of Vector3
	/// points. For a direct segment it holds only endPoint; for a rejected cross-section request it
	/// is empty. On any graph type other than the three handled, no direct segment means the
	/// callback is never called.
	/// </summary>
	public static void GetPath(Vector3 startPoint, Vector3 endPoint, Boo.Lang.ICallable callBack)
	{
		UnityScript.Lang.Array path = new UnityScript.Lang.Array();
		if (CheckIfStraightPathExist(startPoint, endPoint))
		{
			path = new UnityScript.Lang.Array();
			path.Add(endPoint);
			callBack.Call(new object[] { path });
		}
		else if (NodeGeneratorJS.GetGraphType() == _GraphType.Line)
		{
			Node startNode = GetNearestNodeLine(startPoint) ?? GetNearestNodeBruteForce(startPoint);
			Node endNode = GetNearestNodeLine(endPoint) ?? GetNearestNodeBruteForce(endPoint);
			// Different section numbers mean the graph offers no route between the two nodes, so
			// the goal is either moved or the request ends here.
			if (startNode.section != endNode.section)
			{
				if (pathFinder.searchToNearestCluster)
					endPoint = (endNode = GetNearestNodeToCluster(endNode, startNode.section)).pos;
				else
				{
					path = new UnityScript.Lang.Array();
					callBack.Call(new object[] { path });
					return;
				}
			}

			// Starts now only if no search is running and this frame's budget is unspent;
			// otherwise the request waits in the queue for Update.
			if (!pathFinder.searching && !(pathFinder.thisFrameSearchedTime >= 0.01f))
				pathFinder.StartCoroutine(pathFinder.Search(startNode, endNode, startPoint, endPoint, callBack));
			else
				queue.Add(new QueueItem(startNode, endNode, startPoint, endPoint, callBack));
		}
		else if (NodeGeneratorJS.GetGraphType() == _GraphType.Grid)
		{
			Node startNode = GetNearestNode(startPoint);
			Node endNode = GetNearestNode(endPoint);
			if (startNode.section != endNode.section)
			{
				if (pathFinder.searchToNearestCluster)
					endPoint = (endNode = GetNearestNodeToCluster(endNode, startNode.section)).pos;
				else
				{
					path = new UnityScript.Lang.Array();
					callBack.Call(new object[] { path });
					return;
				}
			}

			if (!pathFinder.searching && !(pathFinder.thisFrameSearchedTime >= 0.01f))
				pathFinder.StartCoroutine(pathFinder.Search(startNode, endNode, startPoint, endPoint, callBack));
			else
				queue.Add(new QueueItem(startNode, endNode, startPoint, endPoint, callBack));
		}
		else if (NodeGeneratorJS.GetGraphType() == _GraphType.AGrid)
		{
			ANode startANode = GetNearestOccupiedANode(startPoint);
			ANode endANode = GetNearestOccupiedANode(endPoint);
			// Unlike the Node branches, endPoint keeps the caller's value here; only the goal
			// ANode moves into the start's section.
			if (startANode.sectionID != endANode.sectionID)
			{
				if (pathFinder.searchToNearestCluster)
					endANode = GetNearestANodeToCluster(endPoint, startANode.sectionID);
				else
				{
					path = new UnityScript.Lang.Array();
					callBack.Call(new object[] { path });
					return;
				}
			}

			if (!pathFinder.searching && !(pathFinder.thisFrameSearchedTime >= 0.01f))
				pathFinder.StartCoroutine(pathFinder.SearchA(startANode, endANode, startPoint, endPoint, callBack));
			else
				queue.Add(new QueueItem(startANode, endANode, startPoint, endPoint, callBack));
		}
	}

	/// <summary>
	/// Called by Update to start a dequeued Node request; unlike GetPath it does no idle or budget
	/// check of its own.
	/// </summary>
	public virtual void GetPathQueue(Node startNode, Node endNode, Vector3 startPoint, Vector3 endPoint, Boo.Lang.ICallable callBack)
	{
		StartCoroutine(Search(startNode, endNode, startPoint, endPoint, callBack));
	}

	public virtual void GetPathQueue(ANode startANode, ANode endANode, Vector3 startPos, Vector3 endPoint, Boo.Lang.ICallable callBack)
	{
		StartCoroutine(SearchA(startANode, endANode, startPos, endPoint, callBack));
	}

	/// <summary>
	/// A* over ANodes. The open list is a binary heap ordered by scoreF, and expansion pauses for a
	/// frame after each searchLimitPerFrame + 1 steps. The result is built from parent links,
	/// trimmed, smoothed, reversed and passed to the callback before node states are cleared.
	/// </summary>
	public virtual IEnumerator SearchA(ANode startANode, ANode endANode, Vector3 startPos, Vector3 endPos, Boo.Lang.ICallable callBack)
	{
		float timeStart = Time.realtimeSinceStartup;
		float timeUsed = 0;
		searching = true;
		bool pathFound = true;
		int searchCounter = 0;
		int loopCounter = 0;
		UnityScript.Lang.Array closeList = new UnityScript.Lang.Array();
		UnityScript.Lang.Array openList = new UnityScript.Lang.Array();
		BinaryHeap.ResetList();
		ANode[] nodeGraphMacro = NodeGeneratorJS.GetNodeGraphA();
		ANode currentANode = startANode;
		for (;;)
		{
			// The goal is tested before a node is closed, so a goal in the start's own ANode (one moved
			// there from another section) is found too.
			if (RuntimeServices.EqualityOperator(currentANode, endANode))
			{
				break;
			}

			// Closed nodes and nodes already open are never added again, since only Unassigned
			// neighbours are opened below.
			closeList.Add(currentANode);
			currentANode.listState = _ListState.Close;
			currentANode.ProcessNeighbour(endPos);
			ANode[] neighbours = currentANode.neighboursList;
			// ProcessNeighbour has just been given the goal position; the scoreF each new
			// neighbour carries is what the heap insertion orders by.
			for (int index = 0; index < neighbours.Length; index++)
				if (neighbours[ index ].listState == _ListState.Unassigned)
				{
					neighbours[ index ].listState = _ListState.Open;
					openList.Add(neighbours[ index ]);
					openList = BinaryHeap.InsertToListA(openList, neighbours[ index ].scoreF);
				}

			if (((System.Collections.CollectionBase) openList).Count == 0)
			{
				pathFound = false;
				break;
			}

			// Heap pop: the root is taken, the last element moves into slot 0, the tail is
			// removed, and BinaryHeap.RemoveFromListA reorders from slot 0.
			object first = openList[ 0 ];
			if (!(first is ANode))
				first = RuntimeServices.Coerce(first, typeof(ANode));
			currentANode = (ANode) first;
			openList[ 0 ] = openList[ ((System.Collections.CollectionBase) openList).Count - 1 ];
			((System.Collections.CollectionBase) openList).RemoveAt(((System.Collections.CollectionBase) openList).Count - 1);
			openList = BinaryHeap.RemoveFromListA(openList, 0);
			searchCounter++;
			loopCounter++;
			// timeUsed collects only working time, so frames spent waiting are left out of the
			// debug figure.
			if (loopCounter > searchLimitPerFrame)
			{
				timeUsed += Time.realtimeSinceStartup - timeStart;
				timeStart = Time.realtimeSinceStartup;
				loopCounter = 0;
				yield return null;
			}
		}

		// Built backwards, from the goal to the start, and reversed further down.
		UnityScript.Lang.Array path = new UnityScript.Lang.Array();
		if (pathFound)
		{
			// The chain starts at endPos, then the point where the goal ANode meets its parent
			// nearest to endPos.
			path.Add(endPos);
			if (!RuntimeServices.EqualityOperator(currentANode.parent, null))
				path.Add(GetNearestNodeFromNeighbourANode(endPos, currentANode, currentANode.parent).pos);
			// Each ANode with both a child and a parent on the chain adds its crossing points,
			// from the side of the ANode just left to the side of the next one.
			while (!RuntimeServices.EqualityOperator(currentANode.parent, null))
			{
				int previousID = currentANode.ID;
				currentANode = currentANode.parent;
				if (!RuntimeServices.EqualityOperator(currentANode.parent, null))
				{
					Vector3[] aNodePath = GetShortestPathWithinANode((Vector3) path[ ((System.Collections.CollectionBase) path).Count - 1 ], currentANode, previousID, currentANode.parent.ID);
					if (aNodePath != null)
					{
						for (int index = 0; index < aNodePath.Length; index++)
							path.Add(aNodePath[ index ]);
					}
					else if (showDebugMessage)
						Debug.Log("error");
				}
			}
			// When the loop ends currentANode is the start ANode, whose centre and then startPos
			// close the list.
			path.Add(currentANode.pos);
			path.Add(startPos);
		}

		// When the goal was moved to another section, endPos lies outside endANode, so the leading
		// endPos is dropped and the path ends at the moved goal.
		if (!IsPointWithinANode(endPos, endANode) && ((System.Collections.CollectionBase) path).Count > 1)
			((System.Collections.CollectionBase) path).RemoveAt(0);
		// If the frame budget is spent, smoothing waits for the next frame; the same test repeats
		// before the reversal.
		thisFrameSearchedTime = Time.realtimeSinceStartup - thisFrameStartTime;
		if (!(thisFrameSearchedTime <= 0.01f))
			yield return null;

		path = PathSmoothing.SmoothPath(path, pathSmoothing);
		thisFrameSearchedTime = Time.realtimeSinceStartup - thisFrameStartTime;
		if (!(thisFrameSearchedTime <= 0.01f))
			yield return null;

		// Reversal puts startPos first and the goal last before the second smoothing pass.
		path = InvertArray(path);
		path = PathSmoothing.SmoothPath(path, pathSmoothing);

		// The callback runs while searching is still true, so any GetPath call made inside it is
		// queued instead of starting on node states not yet cleared.
		callBack.Call(new object[] { path });

		// Clears listState and parent on every ANode so the next search starts from Unassigned
		// nodes with no parents.
		ResetA(nodeGraphMacro);

		searching = false;
		if (showDebugMessage)
		{
			timeUsed += Time.realtimeSinceStartup - timeStart;
			if (pathFound)
				Debug.Log("Path Found. Searched " + searchCounter + " nodes, used " + timeUsed + "seconds");
			else if (!pathFound)
				Debug.Log("No Path. Searched " + searchCounter + " nodes, used " + timeUsed + "seconds");
		}

		thisFrameSearchedTime = Time.realtimeSinceStartup - thisFrameStartTime;
	}

	/// <summary>
	/// A* over Nodes: only walkable neighbours are opened, and the goal is tested after each heap
	/// pop. The chain of parent links from the goal gives the path, which has startPos and endPos
	/// added around it, is smoothed twice and is passed to the callback before Reset.
	/// </summary>
	public virtual IEnumerator Search(Node start, Node end, Vector3 startPos, Vector3 endPos, Boo.Lang.ICallable callBack)
	{
		float timeStart = Time.realtimeSinceStartup;
		float timeUsed = 0;
		searching = true;
		bool pathFound = true;
		int searchCounter = 0;
		int loopCounter = 0;
		UnityScript.Lang.Array closeList = new UnityScript.Lang.Array();
		UnityScript.Lang.Array openList = new UnityScript.Lang.Array();
		BinaryHeap.ResetList();
		ANode[] nodeGraphMacro = NodeGeneratorJS.GetNodeGraphA();
		Node currentNode = start;
		for (;;)
		{
			closeList.Add(currentNode);
			currentNode.listState = _ListState.Close;
			currentNode.ProcessNeighbour(end.pos);
			Node[] neighbours = currentNode.neighbourNode;
			for (int index = 0; index < neighbours.Length; index++)
				if (neighbours[ index ].listState == _ListState.Unassigned && neighbours[ index ].walkable)
				{
					neighbours[ index ].listState = _ListState.Open;
					openList.Add(neighbours[ index ]);
					openList = BinaryHeap.InsertToList(openList, neighbours[ index ].scoreF);
				}

			if (((System.Collections.CollectionBase) openList).Count == 0)
			{
				pathFound = false;
				break;
			}

			object first = openList[ 0 ];
			if (!(first is Node))
				first = RuntimeServices.Coerce(first, typeof(Node));
			currentNode = (Node) first;
			openList[ 0 ] = openList[ ((System.Collections.CollectionBase) openList).Count - 1 ];
			((System.Collections.CollectionBase) openList).RemoveAt(((System.Collections.CollectionBase) openList).Count - 1);
			openList = BinaryHeap.RemoveFromList(openList, 0);
			searchCounter++;
			loopCounter++;
			// The goal test comes after the pop and before the yield check, so finding the goal
			// never costs an extra frame.
			if (RuntimeServices.EqualityOperator(currentNode, end))
			{
				break;
			}

			if (loopCounter > searchLimitPerFrame)
			{
				timeUsed += Time.realtimeSinceStartup - timeStart;
				timeStart = Time.realtimeSinceStartup;
				loopCounter = 0;
				yield return null;
			}
		}

		UnityScript.Lang.Array path = new UnityScript.Lang.Array();
		// Follows parent links from the goal until a null parent, adding positions goal first;
		// with no path found nothing is added.
		if (pathFound)
			for (; !RuntimeServices.EqualityOperator(currentNode, null); currentNode = currentNode.parent)
				path.Add(currentNode.pos);

		thisFrameSearchedTime = Time.realtimeSinceStartup - thisFrameStartTime;
		if (!(thisFrameSearchedTime <= 0.01f))
			yield return null;

		// When no path was found the list holds only startPos, and endPos is added below, so the
		// callback then gets those two points after smoothing.
		path.Add(startPos);
		path = PathSmoothing.SmoothPath(path, pathSmoothing);
		thisFrameSearchedTime = Time.realtimeSinceStartup - thisFrameStartTime;
		if (!(thisFrameSearchedTime <= 0.01f))
			yield return null;

		// After reversal the list runs from startPos to the goal node, and endPos is appended as
		// the last point.
		path = InvertArray(path);
		path.Add(endPos);
		path = PathSmoothing.SmoothPath(path, pathSmoothing);

		// Called while searching is still true, for the same reason as in SearchA.
		callBack.Call(new object[] { path });

		Reset();

		searching = false;
		if (showDebugMessage)
		{
			timeUsed += Time.realtimeSinceStartup - timeStart;
			if (pathFound)
				Debug.Log("Path Found. Searched " + searchCounter + " nodes, used " + timeUsed + "seconds");
			else if (!pathFound)
				Debug.Log("No Path. Searched " + searchCounter + " nodes, used " + timeUsed + "seconds");
		}

		thisFrameSearchedTime = Time.realtimeSinceStartup - thisFrameStartTime;
	}

	/// <summary>
	/// Returns a new array in reverse order and leaves p unchanged.
	/// </summary>
	public virtual UnityScript.Lang.Array InvertArray(UnityScript.Lang.Array p)
	{
		UnityScript.Lang.Array a = new UnityScript.Lang.Array();
		for (int b = ((System.Collections.CollectionBase) p).Count - 1; b >= 0; b--)
			a.Add(p[ b ]);
		return a;
	}

	/// <summary>
	/// Clears list state and parent on every Node; does nothing when there is no node graph.
	/// </summary>
	public virtual void Reset()
	{
		Node[] a = NodeGeneratorJS.GetNodeGraph();
		if (a == null)
			return;
		Node[] d = NodeGeneratorJS.GetNodeGraph();
		for (int c = 0; c < d.Length; c++)
		{
			d[ c ].listState = _ListState.Unassigned;
			d[ c ].parent = null;
		}
	}

	/// <summary>
	/// ANode counterpart of Reset, applied to the array SearchA fetched when it started; a null
	/// array is ignored.
	/// </summary>
	public virtual void ResetA(ANode[] nodeGraphMacro)
	{
		if (nodeGraphMacro == null)
			return;
		ANode[] d = nodeGraphMacro;
		for (int c = 0; c < d.Length; c++)
		{
			d[ c ].listState = _ListState.Unassigned;
			d[ c ].parent = null;
		}
	}

	public virtual void Main()
	{
	}
}
