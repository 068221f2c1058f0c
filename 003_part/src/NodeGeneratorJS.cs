/*
 * Builds the pathfinding graph when the scene starts, either as a grid of Nodes sampled by
 * downward raycasts over a rectangular area or as a line graph from the children of a waypoint
 * transform. In grid mode, GenerateNode places and links the cells, Erode trims the edges of
 * walkable regions, and Clustering flood-fills connected sections. AGrid mode then merges cells
 * into rectangular ANodes with GenerateMacro and drops the fine grid. Line mode links every
 * waypoint pair that has a clear sphere cast between them, then clusters them. Static getters read
 * the single instance stored in Awake, so they depend on Awake having run first.
 */
using UnityEngine;
using Boo.Lang;
using UnityScript.Lang;

[System.Serializable]
[RequireComponent(typeof(PathFinderJS))]
public class NodeGeneratorJS : MonoBehaviour
{
	/// <summary>
	/// Fine nodes, stored so that each node's array index equals its ID; grid mode and AGrid mode
	/// set this back to null after macro generation.
	/// </summary>
	private Node[] nodeGraph;

	/// <summary>
	/// Merged rectangular nodes, built only in AGrid mode; each ANode's ID equals its index here.
	/// </summary>
	private ANode[] nodeGraphMacro;

	/// <summary>
	/// Each Awake overwrites this, so with several generators the static getters read the last one
	/// to wake.
	/// </summary>
	[System.NonSerialized]
	public static NodeGeneratorJS nodeGenerator;

	public _GraphType graphType = _GraphType.AGrid;

	public Transform waypoint;

	/// <summary>
	/// startX/startZ and widthX/widthZ give the world XZ rectangle that grid mode samples.
	/// </summary>
	public Area area = new Area(0, 0, 50, 50);

	/// <summary>
	/// Cell edge length; it also scales the neighbour distance limit, the macro slope tolerance and
	/// the gizmo sizes.
	/// </summary>
	public float gridSize = 1;

	/// <summary>
	/// In degrees: compared with GetSlope output and converted with Deg2Rad in GenerateMacro.
	/// </summary>
	public float maxSlope = 10;

	public bool connectDiagonalNeighbour = false;

	public int erodeIteration = 1;

	/// <summary>
	/// Radius of the sphere casts used for waypoint links and overhead clearance.
	/// </summary>
	public float agentRadius = 1;

	/// <summary>
	/// Nodes sit half this height above the ground hit; the clearance test scans roughly this
	/// height above them.
	/// </summary>
	public float agentHeight = 2;

	public LayerMask walkableLayer;

	/// <summary>
	/// Caps the steps taken in each direction from an ANode seed; because the check uses &gt;=, a
	/// side can reach maxANodeSize + 1 cells.
	/// </summary>
	public float maxANodeSize = 20;

	public bool showDebugMessage = false;

	/// <summary>
	/// Random colours for gizmos, indexed by section - 1 for grid cells and by ANode ID for macro
	/// rectangles.
	/// </summary>
	private Color[] sectionColor;

	public bool showGizmo = false;

	public virtual void Awake()
	{
		// Awake runs before any Start, so the instance is set before GenerateGraph and before
		// other scripts' Start methods read it.
		nodeGenerator = this;
	}

	public virtual void Update()
	{
	}

	public virtual void Start()
	{
		GenerateGraph();
	}

	public virtual void GenerateGraph()
	{
		// Grid and AGrid share GenerateNode; Line builds only when a waypoint is assigned; any
		// other value leaves the graph empty.
		if (graphType == _GraphType.Grid || graphType == _GraphType.AGrid)
		{
			GenerateNode();
		}
		else if (graphType == _GraphType.Line && waypoint != null)
		{
			GenerateWPMap();
		}
	}

	public virtual void GenerateWPMap()
	{
		// One node per direct child of waypoint, with its ID set to the child's order.
		nodeGraph = new Node[waypoint.childCount];
		RaycastHit hit;
		hit = new RaycastHit();
		int i = 0;
		foreach (Transform p in waypoint)
		{
			nodeGraph[i] = new Node(p.position, i);
			i++;
		}

		if (showDebugMessage)
		{
			Debug.Log(i + " nodes generated");
		}

		i = 0;
		// Every ordered pair is tested, so the links from A are decided by casts from A only; n
		// waypoints cost n·(n−1) sphere casts.
		foreach (Node pNodeO in nodeGraph)
		{
			Array nn = new Array();
			Array ndist = new Array();
			foreach (Node pNode in nodeGraph)
			{
				if (!Equals(pNodeO, pNode))
				{
					Vector3 dir = (pNode.pos - pNodeO.pos).normalized;
					float dist = Vector3.Distance(pNodeO.pos, pNode.pos);
					// A sphere of agentRadius swept from A for the full distance toward B; any
					// collider hit drops the link, and the cost kept is the straight-line
					// distance.
					if (!Physics.SphereCast(pNodeO.pos, agentRadius, dir, out hit, dist))
					{
						nn.Add(pNode);
						ndist.Add(dist);
					}
				}
			}

			// Neighbours and costs go in as parallel arrays with matching order, which
			// ResetNeighbour relies on.
			pNodeO.SetNeighbour(nn, ndist);
			if (showDebugMessage && nn.Count == 0)
			{
				Debug.Log("node " + i + " has zero neighbour");
			}

			i++;
		}

		Clustering();
	}

	public virtual void GenerateNode()
	{
		// One slot per cell, using rounded-up counts: widthX 50 with gridSize 3 gives ceil(16.67)
		// = 17 per axis, so 289 slots.
		nodeGraph = new Node[(int) (Mathf.Ceil(area.widthX / gridSize) * Mathf.Ceil(area.widthZ / gridSize))];
		float startT = Time.realtimeSinceStartup;
		int i = 0;
		float yOffset = agentHeight / 2;
		RaycastHit hit;
		hit = new RaycastHit();
		float x = area.startX;
		float z;
		// z is the inner loop and i advances with it, so a cell's index is xIndex * cellsPerZ +
		// zIndex.
		for (; x < area.startX + area.widthX; x += gridSize)
		{
			z = area.startZ;
			for (; z < area.startZ + area.widthZ; i++, z += gridSize)
			{
				// Cast from height 500 at the cell centre, hitting only walkableLayer, so ground
				// must lie below 500 to be found.
				if (Physics.Raycast(new Vector3(x + gridSize / 2, 500, z + gridSize / 2), Vector3.down, out hit, Mathf.Infinity, (int) walkableLayer))
				{
					nodeGraph[i] = new Node(new Vector3(x + gridSize / 2, hit.point.y + yOffset, z + gridSize / 2), i);
				}
				else
				{
					// A miss still fills the slot with an unwalkable placeholder, so later index
					// arithmetic never meets a null entry.
					nodeGraph[i] = new Node(new Vector3(0, 0, 0), i);
					nodeGraph[i].walkable = false;
				}
			}
		}

		float deltaT = Time.realtimeSinceStartup - startT;
		if (showDebugMessage)
		{
			Debug.Log("generate " + i + " nodes, used " + deltaT + "seconds");
		}

		i = 0;
		foreach (Node node in nodeGraph)
		{
			// Clearance test: with agentHeight 2, a node sits at ground + 1, and the sphere starts
			// at ground + 3.2 and travels down to ground + 1.2; a walkableLayer hit in that span
			// marks the cell blocked.
			if (node.walkable && Physics.SphereCast(node.pos + new Vector3(0, agentHeight + agentHeight * 0.1f, 0), agentRadius, Vector3.down, out hit, agentHeight, (int) walkableLayer))
			{
				node.walkable = false;
				i++;
			}
		}

		float dist = 0;
		float connectDist = 0;
		// 1.5 cells admits diagonals (√2 ≈ 1.41); 1.1 admits only the orthogonal cells at distance
		// 1.0.
		connectDist = (gridSize * 1.5f);
		if (!connectDiagonalNeighbour)
		{
			connectDist = (gridSize * 1.1f);
		}

		startT = Time.realtimeSinceStartup;
		// zNode is the index stride between neighbouring x columns; xNode is the number of
		// columns.
		int xNode = (int) (area.widthX / gridSize);
		int zNode = (int) (area.widthZ / gridSize);
		Node tNode;
		i = 0;
		foreach (Node node in nodeGraph)
		{
			if (node.walkable)
			{
				Array nn = new Array();
				Array ndist = new Array();
				Node[] temp = new Node[8];
				Array nodes = new Array();
				int node_id = node.ID;
				// Interior columns gather all eight surrounding cells: ±1 in the index moves along
				// z, ±zNode moves along x.
				if (node_id > zNode - 1 && node_id < zNode * xNode - zNode)
				{
					if (node_id != zNode)
					{
						// With zNode 50, node 99 (the top of column 1) picks up index 100 at the
						// bottom of column 2; its horizontal distance of about 49 fails the
						// connectDist test below.
						nodes.Add(nodeGraph[node_id - zNode - 1]);
					}

					nodes.Add(nodeGraph[node_id - zNode]);
					nodes.Add(nodeGraph[node_id - zNode + 1]);
					nodes.Add(nodeGraph[node_id - 1]);
					nodes.Add(nodeGraph[node_id + 1]);
					nodes.Add(nodeGraph[node_id + zNode - 1]);
					nodes.Add(nodeGraph[node_id + zNode]);
					if (node_id != zNode * xNode - zNode - 1)
					{
						nodes.Add(nodeGraph[node_id + zNode + 1]);
					}
				}
				else if (node_id <= zNode - 1)
				{
					if (node_id != 0)
					{
						nodes.Add(nodeGraph[node_id - 1]);
					}

					if (nodeGraph.Length > node_id + 1)
					{
						nodes.Add(nodeGraph[node_id + 1]);
					}

					if (xNode > 0)
					{
						if (nodeGraph.Length > node_id + zNode - 1)
						{
							nodes.Add(nodeGraph[node_id + zNode - 1]);
						}

						if (nodeGraph.Length > node_id + zNode)
						{
							nodes.Add(nodeGraph[node_id + zNode]);
						}

						if (nodeGraph.Length > node_id + zNode + 1)
						{
							nodes.Add(nodeGraph[node_id + zNode + 1]);
						}
					}
				}
				else if (node_id >= zNode * xNode - zNode)
				{
					nodes.Add(nodeGraph[node_id - 1]);
					if (node_id != zNode * xNode - 1)
					{
						nodes.Add(nodeGraph[node_id + 1]);
					}

					nodes.Add(nodeGraph[node_id - zNode - 1]);
					nodes.Add(nodeGraph[node_id - zNode]);
					nodes.Add(nodeGraph[node_id - zNode + 1]);
				}

				temp = (Node[]) nodes.ToBuiltin(typeof(Node));
				foreach (Node i_loopVariable in temp)
				{
					tNode = i_loopVariable;
					if (!Equals(tNode, null) && tNode.walkable)
					{
						// A candidate is rejected if it is too far horizontally, if a
						// walkableLayer collider lies between the two node positions, or if the
						// slope exceeds maxSlope; otherwise it becomes a neighbour with its
						// horizontal distance as the cost.
						dist = GetHorizontalDistance(node.pos, tNode.pos);
						if (dist >= connectDist)
						{
						}
						else if (Physics.Linecast(node.pos, tNode.pos, (int) walkableLayer))
						{
						}
						else if (Mathf.Abs(GetSlope(node.pos, tNode.pos)) > maxSlope)
						{
						}
						else
						{
							nn.Push(tNode);
							ndist.Push(dist);
						}
					}
				}

				node.SetNeighbour(nn, ndist);
				if (showDebugMessage && nn.Count == 0)
				{
					Debug.Log("no heighbour. node number " + i + "  " + nn.Count);
				}
			}

			i++;
		}

		if (showDebugMessage)
		{
			deltaT = Time.realtimeSinceStartup - startT;
			Debug.Log("connect neighbour for " + i + " nodes, used " + deltaT + "seconds");
		}

		// Erosion changes which nodes are walkable, so Clustering must run after it; GenerateMacro
		// then reads the resulting sections.
		Erode();
		if (showDebugMessage)
		{
			i = 0;
			foreach (Node node in nodeGraph)
			{
				if (!node.walkable)
				{
					i++;
				}
			}

			Debug.Log("total unwalkable nodes: " + i);
		}

		Clustering();
		if (graphType == _GraphType.AGrid)
		{
			// zNode is passed as the row length, meaning the index stride; clearing nodeGraph
			// afterwards makes GetNodeGraph return null in AGrid mode.
			GenerateMacro(zNode, xNode);
			nodeGraph = null;
		}
	}

	/// <summary>
	/// Greedily merges cells into rectangles. Nodes are scanned in index order, and each walkable
	/// node not yet claimed (aNodeID -1) seeds an ANode. The ANode grows first along +1 indices
	/// within the column, then by whole strips of that width at +rowLength steps. A second pass
	/// computes each ANode's centre, extent, neighbouring ANodes and border nodes.
	/// </summary>
	public virtual void GenerateMacro(int rowLength, int columnLength)
	{
		Array nodeGraphMacroT = new Array();
		// Tolerance on the y part of unit directions: maxSlope 10 with gridSize 1 gives tan(10°) ·
		// 0.25 ≈ 0.044.
		float hDifLimit = Mathf.Tan(maxSlope * Mathf.Deg2Rad) * gridSize * 0.25f;
		int i;
		for (i = 0; i < nodeGraph.Length; i++)
		{
			Node curNode = nodeGraph[i];
			if (curNode.walkable && curNode.aNodeID == -1)
			{
				Array temp = new Array();
				int widthNode = 1;
				int widthDif = 0;
				int heightDif = 0;
				float tanSlope = 0;
				temp.Add(curNode);
				while (true)
				{
					// The reference incline is the y of the unit vector from the seed to its next
					// cell, taken once; the guard skips seeds at the end of a column.
					if (widthDif == 0 && i % rowLength + 1 < rowLength)
					{
						tanSlope = (nodeGraph[i + 1].pos - nodeGraph[i].pos).normalized.y;
					}

					widthDif++;
					Node y;
					// Stops at the end of the column: with rowLength 50 and seed 48, step 1
					// reaches 49, and step 2 gives 48 + 2 = 50, which stops.
					if (i % rowLength + widthDif >= rowLength)
					{
						break;
					}
					else if (nodeGraph[i + widthDif].walkable)
					{
						if (nodeGraph[i + widthDif].aNodeID == -1)
						{
							y = nodeGraph[i + widthDif];
							float difN = (y.pos - curNode.pos).normalized.y;
							// Each candidate's incline is measured from the seed itself, not from
							// the previous cell.
							if (Mathf.Abs(difN - tanSlope) >= hDifLimit)
							{
								break;
							}
							else
							{
								temp.Add(nodeGraph[i + widthDif]);
								widthNode++;
								if (widthDif >= maxANodeSize)
								{
									break;
								}
							}
						}
						else
						{
							break;
						}
					}
					else
					{
						break;
					}
				}

				while (true)
				{
					if (heightDif == 0 && i + rowLength < nodeGraph.Length)
					{
						tanSlope = (nodeGraph[i + rowLength].pos - curNode.pos).normalized.y;
					}

					heightDif++;
					// Stops once the next strip would begin past the end of the array.
					if (i + heightDif * rowLength >= nodeGraph.Length)
					{
						break;
					}

					Node y;
					Array extraNodes = new Array();
					bool rowAMatch = true;
					int s;
					// Every cell in the strip must be walkable, unclaimed and inclined from the
					// cell one strip back within the tolerance; one failure rejects the whole
					// strip and ends growth.
					for (s = 0; s < widthNode; s++)
					{
						int t = i + heightDif * rowLength + s;
						if (nodeGraph[t].walkable)
						{
							if (nodeGraph[t].aNodeID == -1)
							{
								float curSlope = (nodeGraph[t].pos - nodeGraph[t - rowLength].pos).normalized.y;
								if (Mathf.Abs(curSlope - tanSlope) >= hDifLimit)
								{
									rowAMatch = false;
									break;
								}
								else
								{
									extraNodes.Add(nodeGraph[t]);
								}
							}
							else
							{
								rowAMatch = false;
								break;
							}
						}
						else
						{
							rowAMatch = false;
							break;
						}
					}

					// Only complete strips are appended, which keeps the claimed set rectangular.
					if (rowAMatch)
					{
						foreach (Node i_loopVariable in extraNodes)
						{
							y = i_loopVariable;
							temp.Add(y);
						}

						if (heightDif >= maxANodeSize)
						{
							break;
						}
					}
					else
					{
						break;
					}
				}

				// The current count becomes the ID, so IDs match positions in nodeGraphMacro.
				ANode pANode = new ANode(nodeGraphMacroT.length);
				pANode.allNodesList = (Node[]) temp.ToBuiltin(typeof(Node));
				// The section comes from the seed, the first node added.
				pANode.sectionID = pANode.allNodesList[0].section;
				Node aNode;
				Node[] i_loopArr = pANode.allNodesList;
				for (int i_it = 0, i_len = i_loopArr.Length; i_it < i_len; i_it++)
				{
					aNode = i_loopArr[i_it];
					// Marking members claimed keeps later seeds and growth steps from reusing
					// them.
					aNode.aNodeID = nodeGraphMacroT.length;
				}

				nodeGraphMacroT.Add(pANode);
			}
		}

		nodeGraphMacro = (ANode[]) nodeGraphMacroT.ToBuiltin(typeof(ANode));
		int j;
		for (j = 0; j < nodeGraphMacro.Length; j++)
		{
			Array neighList = new Array();
			Array neighListNodes = new Array();
			Array neighListNodesNeigh = new Array();
			Node aNode;
			Node y;
			int k;
			Node[] i_loopArr = nodeGraphMacro[j].allNodesList;
			for (int i_it = 0, i_len = i_loopArr.Length; i_it < i_len; i_it++)
			{
				aNode = i_loopArr[i_it];
				// Positions are summed here and divided by the member count after the neighbour
				// scan.
				nodeGraphMacro[j].pos += aNode.pos;
				Node[] i_loopArr2 = aNode.neighbourNode;
				Node tNo;
				for (int tNo_it = 0, tNo_len = i_loopArr2.Length; tNo_it < tNo_len; tNo_it++)
				{
					tNo = i_loopArr2[tNo_it];
					// A fine link into another ANode makes three records: the target ANode ID on
					// the node, the node as a border node, and the target ANode in neighList, each
					// added at most once.
					if (tNo.aNodeID != nodeGraphMacro[j].ID)
					{
						if (!DoesArrayContainsElement(aNode.neighbourANodeID, tNo.aNodeID))
						{
							aNode.neighbourANodeID.Add(tNo.aNodeID);
						}

						if (!DoesArrayContainsElement(neighListNodesNeigh, aNode))
						{
							neighListNodesNeigh.Add(aNode);
						}

						if (!DoesArrayContainsElement(neighList, nodeGraphMacro[tNo.aNodeID]))
						{
							neighList.Add(nodeGraphMacro[tNo.aNodeID]);
						}
					}
				}
			}

			// For each neighbouring ANode, gathers the border nodes whose links reach it.
			for (k = 0; k < neighList.length; k++)
			{
				Array neighListNode = new Array();
				Color color = new Color(Random.Range(0.5f, 1), Random.Range(0.5f, 1), Random.Range(0.5f, 1), 1);
				ANode aNeigh = (ANode) neighList[k];
				foreach (Node i_loopVariable in neighListNodesNeigh)
				{
					y = i_loopVariable;
					if (DoesArrayContainsElement(y.neighbourANodeID, aNeigh.ID))
					{
						neighListNode.Add(y);
					}
				}

				// With more than one border node, the edge axis is read from the first two: equal
				// x means they run along z, so the max-z and min-z nodes are kept, and equal z
				// means the max-x and min-x nodes are kept.
				if (neighListNode.Count > 1)
				{
					Node nLN_F = null;
					Node nLN_L = null;
					Node y2 = (Node) neighListNode[0];
					y = (Node) neighListNode[1];
					Vector3 dis = y2.pos - y.pos;
					float zMax = float.NegativeInfinity;
					float zMin = Mathf.Infinity;
					if (dis.x == 0)
					{
						Node nLN;
						foreach (Node i_loopVariable in neighListNode)
						{
							nLN = i_loopVariable;
							if (nLN.pos.z > zMax)
							{
								zMax = nLN.pos.z;
								nLN_F = nLN;
							}

							if (nLN.pos.z < zMin)
							{
								zMin = nLN.pos.z;
								nLN_L = nLN;
							}
						}
					}

					if (dis.z == 0)
					{
						Node nLN;
						foreach (Node i_loopVariable in neighListNode)
						{
							nLN = i_loopVariable;
							if (nLN.pos.x > zMax)
							{
								zMax = nLN.pos.x;
								nLN_F = nLN;
							}

							if (nLN.pos.x < zMin)
							{
								zMin = nLN.pos.x;
								nLN_L = nLN;
							}
						}
					}

					// The list becomes [far end, near end] along the shared edge.
					neighListNode = new Array();
					neighListNode.Add(nLN_F);
					neighListNode.Add(nLN_L);
				}

				// Each neighbouring ANode was found through some border node, so its list is
				// non-empty and sortedNeighbourNodes stays index-aligned with neighboursList.
				if (neighListNode.Count > 0)
				{
					neighListNodes.Add(neighListNode);
				}
			}

			nodeGraphMacro[j].pos = nodeGraphMacro[j].pos / nodeGraphMacro[j].allNodesList.Length;
			nodeGraphMacro[j].neighboursList = (ANode[]) neighList.ToBuiltin(typeof(ANode));
			foreach (var i_loopVariable in neighListNodes)
			{
				var nL = (Array) i_loopVariable;
				Node[] arrayToPush = (Node[]) nL.ToBuiltin(typeof(Node));
				nodeGraphMacro[j].sortedNeighbourNodes.Add(arrayToPush);
			}

			float pXmax = float.NegativeInfinity;
			float pXmin = Mathf.Infinity;
			float pZmax = float.NegativeInfinity;
			float pZmin = Mathf.Infinity;
			for (int k_it = 0; k_it < nodeGraphMacro[j].allNodesList.Length; ++k_it)
			{
				Node n = nodeGraphMacro[j].allNodesList[k_it];
				if (n.pos.x > pXmax)
				{
					pXmax = n.pos.x;
				}

				if (n.pos.x < pXmin)
				{
					pXmin = n.pos.x;
				}

				if (n.pos.z > pZmax)
				{
					pZmax = n.pos.z;
				}

				if (n.pos.z < pZmin)
				{
					pZmin = n.pos.z;
				}
			}

			// The extent is the span of cell centres plus one cell: centres from x 0.5 to 3.5 with
			// gridSize 1 give width 4.
			nodeGraphMacro[j].width = pXmax - pXmin + gridSize;
			nodeGraphMacro[j].length = pZmax - pZmin + gridSize;
			// Members are released once the centre, extent and border lists are built.
			nodeGraphMacro[j].allNodesList = null;
		}

		if (showDebugMessage)
		{
			Debug.Log("finish generating nodeGraphMacro, total ANode count: " + nodeGraphMacro.Length);
		}

		// Replaces the section colours with colours indexed by ANode ID.
		GenerateColor(nodeGraphMacroT.Count + 2);
	}

	/// <summary>
	/// Linear scans: the int overload compares values, while the Node and ANode overloads compare
	/// IDs.
	/// </summary>
	public virtual bool DoesArrayContainsElement(Array list, int element)
	{
		int o;
		foreach (int i in list)
		{
			o = i;
			if (element == o)
			{
				return true;
			}
		}

		return false;
	}

	public virtual bool DoesArrayContainsElement(Array list, Node element)
	{
		Node o;
		foreach (Node i in list)
		{
			o = i;
			if (element.ID == o.ID)
			{
				return true;
			}
		}

		return false;
	}

	public virtual bool DoesArrayContainsElement(Array list, ANode element)
	{
		ANode o;
		foreach (ANode i in list)
		{
			o = i;
			if (element.ID == o.ID)
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Each pass makes any node with fewer than 4 neighbours (8 with diagonals) unwalkable, then
	/// prunes links to it, so walkable regions shrink by about one ring per pass.
	/// </summary>
	public virtual void Erode()
	{
		int neightboursLowerLimit = 4;
		if (connectDiagonalNeighbour)
		{
			neightboursLowerLimit = 8;
		}

		int i = 0;
		while (i < erodeIteration)
		{
			foreach (Node n in nodeGraph)
			{
				if (n.neighbourNode.Length < neightboursLowerLimit)
				{
					n.walkable = false;
				}
			}

			ResetNeighbour();
			i++;
		}

		// Orthogonal mode only: a walkable interior cell with at most two neighbours but more than
		// two walkable diagonal cells is also removed.
		if (!connectDiagonalNeighbour)
		{
			int xNode = (int) (area.widthX / gridSize);
			int zNode = (int) (area.widthZ / gridSize);
			i = 0;
			for (; i < nodeGraph.Length; i++)
			{
				Node node = nodeGraph[i];
				if (node.walkable && node.neighbourNode.Length <= 2)
				{
					int tempEmptySpaceCount = 0;
					if (i > zNode - 1 && i < zNode * xNode - zNode)
					{
						if (i - zNode - 1 < nodeGraph.Length && nodeGraph[i - zNode - 1].walkable)
						{
							tempEmptySpaceCount++;
						}

						if (i - zNode + 1 < nodeGraph.Length && nodeGraph[i - zNode + 1].walkable)
						{
							tempEmptySpaceCount++;
						}

						if (i + zNode - 1 < nodeGraph.Length && nodeGraph[i + zNode - 1].walkable)
						{
							tempEmptySpaceCount++;
						}

						if (i + zNode + 1 < nodeGraph.Length && nodeGraph[i + zNode + 1].walkable)
						{
							tempEmptySpaceCount++;
						}

						if (tempEmptySpaceCount > 2)
						{
							node.walkable = false;
						}
					}
				}
			}

			ResetNeighbour();
		}
	}

	/// <summary>
	/// Rebuilds each walkable node's lists without unwalkable targets; i counts every old entry, so
	/// each kept cost still matches its node.
	/// </summary>
	public virtual void ResetNeighbour()
	{
		foreach (Node node in nodeGraph)
		{
			if (node.walkable)
			{
				Array n = new Array();
				Array c = new Array();
				int i = 0;
				Node tNo;
				foreach (Node i_loopVariable in node.neighbourNode)
				{
					tNo = i_loopVariable;
					if (tNo.walkable)
					{
						n.Add(tNo);
						c.Add(node.neighbourCost[i]);
					}

					i++;
				}

				node.SetNeighbour(n, c);
			}
		}
	}

	/// <summary>
	/// Breadth-first flood fill over neighbour links, with clusterList as the queue and section 0
	/// meaning unassigned. When the queue empties, the next unassigned walkable node starts a new
	/// section number. With no walkable node, sectionNum stays 1.
	/// </summary>
	public virtual void Clustering()
	{
		int sectionNum = 1;
		Array clusterList = new Array();
		Node tNode = GetUnsectionedNode();
		// The first unsectioned node starts section 1; with no walkable node the loop does not run.
		if (!Equals(tNode, null))
		{
			tNode.section = sectionNum;
		}
		while (!Equals(tNode, null))
		{
			Node i_loopVariable;
			Node[] i_loopArr = tNode.neighbourNode;
			for (int i_it = 0, i_len = i_loopArr.Length; i_it < i_len; i_it++)
			{
				i_loopVariable = i_loopArr[i_it];
				if (i_loopVariable.section == 0 && i_loopVariable.walkable)
				{
					i_loopVariable.section = sectionNum;
					clusterList.Add(i_loopVariable);
				}
			}

			if (clusterList.Count > 0)
			{
				tNode = (Node) clusterList[0];
				clusterList.RemoveAt(0);
			}
			else
			{
				tNode = null;
			}

			if (Equals(tNode, null))
			{
				tNode = GetUnsectionedNode();
				if (!Equals(tNode, null))
				{
					sectionNum++;
					tNode.section = sectionNum;
				}
			}
		}

		// One colour per section, read at index section - 1.
		GenerateColor(sectionNum);
		if (showDebugMessage)
		{
			Debug.Log("Total section count: " + sectionNum);
		}
	}

	/// <summary>
	/// Returns the first walkable node in index order whose section is still 0, or null when there
	/// is none.
	/// </summary>
	public virtual Node GetUnsectionedNode()
	{
		Node uN = null;
		Node node;
		Node[] i_loopArr = nodeGraph;
		for (int i_it = 0, i_len = i_loopArr.Length; i_it < i_len; i_it++)
		{
			node = i_loopArr[i_it];
			if (node.walkable && node.section == 0)
			{
				uN = node;
				break;
			}
		}

		return uN;
	}

	public virtual void GenerateColor(int sum)
	{
		sectionColor = new Color[sum];
		for (int i = 0; i < sum; i++)
		{
			// Channels are kept between 0.25 and 1 so colours stay visible; alpha is opaque.
			sectionColor[i] = new Color(Random.Range(0.25f, 1), Random.Range(0.25f, 1), Random.Range(0.25f, 1), 1);
		}
	}

	public virtual float GetHorizontalDistance(Vector3 p1, Vector3 p2)
	{
		p1.y = 0;
		p2.y = 0;
		return Vector3.Distance(p1, p2);
	}

	/// <summary>
	/// Returns degrees, positive when p1 is higher: heights 1.0 and 0.5 one unit apart give
	/// atan(0.5) ≈ 26.6°.
	/// </summary>
	public virtual float GetSlope(Vector3 p1, Vector3 p2)
	{
		float p1H = p1.y;
		float p2H = p2.y;
		float distance = GetHorizontalDistance(p1, p2);
		float tempSlope = (p1H - p2H) / distance;
		return Mathf.Atan(tempSlope) * Mathf.Rad2Deg;
	}

	public virtual void ClearNode()
	{
		nodeGraph = null;
		nodeGraphMacro = null;
	}

	/// <summary>
	/// Unlike the graph getters below, these read nodeGenerator with no null check, so they need an
	/// awakened generator.
	/// </summary>
	public static _GraphType GetGraphType()
	{
		return nodeGenerator.graphType;
	}

	public static Node[] GetNodeGraph()
	{
		return (nodeGenerator != null) ? nodeGenerator.nodeGraph : null;
	}

	public static ANode[] GetNodeGraphA()
	{
		return (nodeGenerator != null) ? nodeGenerator.nodeGraphMacro : null;
	}

	public static float GetGridSize()
	{
		return nodeGenerator.gridSize;
	}

	public static Area GetGridArea()
	{
		return nodeGenerator.area;
	}

	/// <summary>
	/// Coroutine that steps through nodeGraph every 0.1 s, marking the current node blue and its
	/// neighbours red, each raised j units higher, and wraps at the end; it needs nodeGraph, which
	/// AGrid mode clears.
	/// </summary>
	public virtual System.Collections.IEnumerator CycleNode()
	{
		int i = 0;
		Node curN;
		int j;
		Node[] j_loopArr;
		while (true)
		{
			yield return new WaitForSeconds(0.1f);

			curN = nodeGraph[i];
			DebugDraw.Rect(curN.pos, 1, 1, Color.blue, 0.1f);
			j = 1;
			j_loopArr = curN.neighbourNode;
			for (int j_it = 0, j_len = j_loopArr.Length; j_it < j_len; j++, j_it++)
			{
				Node n = j_loopArr[j_it];
				DebugDraw.Rect(n.pos + new Vector3(0, j, 0), 1, 1, Color.red, 0.1f);
			}

			i++;
			if (i == nodeGraph.Length)
			{
				i = 0;
			}
		}
	}

	/// <summary>
	/// Draws the area outline at y = 0, then either fine cells coloured by section or waypoint
	/// spheres and links, and finally the ANode rectangles. The -agentHeight / 2 offset brings node
	/// markers back to ground level.
	/// </summary>
	public virtual void OnDrawGizmos()
	{
		if (showGizmo)
		{
			float xCenter = area.startX + (area.widthX / 2);
			float zCenter = area.startZ + (area.widthZ / 2);
			Gizmos.DrawWireCube(new Vector3(xCenter, 0, zCenter), new Vector3(area.widthX, 0, area.widthZ));
			if (!Equals(nodeGraph, null))
			{
				Node node;
				Node[] i_loopArr = nodeGraph;
				for (int i_it = 0, i_len = i_loopArr.Length; i_it < i_len; i_it++)
				{
					node = i_loopArr[i_it];
					if (!Equals(node, null) && node.walkable && node.section >= 0)
					{
						if (!Equals(sectionColor, null))
						{
							// Sections start at 1, so the colour index is section - 1.
							Gizmos.color = sectionColor[node.section - 1];
						}

						if (graphType == _GraphType.Grid)
						{
							Gizmos.DrawWireCube(node.pos + new Vector3(0, -agentHeight / 2, 0), new Vector3(gridSize, 0, gridSize));
						}
						else if (graphType == _GraphType.Line)
						{
							Gizmos.DrawWireSphere(node.pos + new Vector3(0, -agentHeight / 2, 0), gridSize);
							Node[] j_loopArr = node.neighbourNode;
							for (int j_it = 0, j_len = j_loopArr.Length; j_it < j_len; j_it++)
							{
								Gizmos.DrawLine(node.pos, j_loopArr[j_it].pos);
							}
						}
					}
				}
			}

			if (!Equals(nodeGraphMacro, null) && nodeGraphMacro.Length > 0)
			{
				ANode aNode;
				ANode[] i_loopArr = nodeGraphMacro;
				for (int i_it = 0, i_len = i_loopArr.Length; i_it < i_len; i_it++)
				{
					aNode = i_loopArr[i_it];
					// ANode IDs index the colours that GenerateMacro created, which holds two more
					// entries than there are ANodes.
					Gizmos.color = sectionColor[aNode.ID];
					Vector3 aPos = aNode.pos;
					float hwidth = aNode.width / 2;
					float hlength = aNode.length / 2;
					Gizmos.DrawLine(aPos + new Vector3(hwidth, 0, -hlength), aPos + new Vector3(hwidth, 0, hlength));
					Gizmos.DrawLine(aPos + new Vector3(hwidth, 0, -hlength), aPos + new Vector3(-hwidth, 0, -hlength));
					Gizmos.DrawLine(aPos + new Vector3(-hwidth, 0, hlength), aPos + new Vector3(-hwidth, 0, -hlength));
					Gizmos.DrawLine(aPos + new Vector3(-hwidth, 0, hlength), aPos + new Vector3(hwidth, 0, hlength));
				}
			}
		}
	}

	public virtual void Main()
	{
	}
}
