/// <summary>
/// Messenger handler; every argument is passed by ref, so the handler can answer into it.
/// </summary>
public delegate void Callback<Type1, Type2, Type3, Type4, Type5>(ref Type1 Argument1, ref Type2 Argument2, ref Type3 Argument3, ref Type4 Argument4, ref Type5 Argument5);
