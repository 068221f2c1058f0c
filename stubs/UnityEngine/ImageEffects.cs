// Stand-in for the Unity Pro Standard Assets image effects (global namespace): GlowEffect, GrayscaleEffect — camera post-effects kept as switches; nothing is drawn.
using UnityEngine;

public class ImageEffectBase : MonoBehaviour
{
}

public class GlowEffect : MonoBehaviour
{
    /// <summary>Set by the game when it turned the effect off for the quality level.</summary>
    public bool DisabledBecauseOfQualitySettings;

    /// <summary>True when the quality level is too low for the glow (below "Simple").</summary>
    public bool ShouldDisableDueToQuality() => QualitySettings.GetQualityLevel() < 2 || !SystemInfo.supportsImageEffects;
}

public class GrayscaleEffect : ImageEffectBase
{
}
