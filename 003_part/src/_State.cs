/// <summary>PatrolChase's mode.</summary>
public enum _State { Patroling, Chasing }
