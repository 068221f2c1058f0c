/// <summary>
/// Messenger handler without arguments.
/// </summary>
public delegate void Callback();
