// Stand-in for the uLink networking library: uLinkTargetFrameRateFix (frame rate cap for servers); the value is kept.
public class uLinkTargetFrameRateFix : UnityEngine.MonoBehaviour
{
    public static int targetFrameRate = -1;
    public static void SetTargetFrameRate(int frameRate) { targetFrameRate = frameRate; }
}
