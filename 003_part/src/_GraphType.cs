/// <summary>How NodeGeneratorJS builds its graph: grid cells, merged rectangles or waypoints.</summary>
public enum _GraphType { Grid, AGrid, Line }
