/// <summary>
/// Messenger handler; every argument is passed by ref, so the handler can answer into it.
/// </summary>
public delegate void Callback<Type1>(ref Type1 Argument1);
