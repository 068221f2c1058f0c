/// <summary>Path smoothing method; None keeps the raw path (LOS only on AGrid graphs).</summary>
public enum _PathSmoothing { None, Mean, LOS, MeanLOS }
