/// <summary>Where a node is in an A* search.</summary>
public enum _ListState { Unassigned, Open, Close }
