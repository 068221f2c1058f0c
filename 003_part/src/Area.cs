/// <summary>
/// Holds an axis-aligned rectangle on the XZ plane as a start corner plus its widths along X and Z.
/// </summary>
[System.Serializable]
public class Area
{
    public float startX;
    public float startZ;
    public float widthX;
    public float widthZ;

    public Area(float sx, float sy, float wx, float wz)
    {
        startX = sx;
        startZ = sy;
        widthX = wx;
        widthZ = wz;
    }
}
