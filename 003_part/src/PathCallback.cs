namespace CompilerGenerated
{
    /// <summary>
    /// The callable type UnityScript made for a path callback (one Array argument, no result).
    /// </summary>
    public class PathCallback : Boo.Lang.ICallable
    {
        private readonly System.Action<UnityScript.Lang.Array> target;

        public PathCallback(System.Action<UnityScript.Lang.Array> target)
        {
            this.target = target;
        }

        public object Call(object[] args)
        {
            target((UnityScript.Lang.Array) Boo.Lang.Runtime.RuntimeServices.Coerce(args[0], typeof(UnityScript.Lang.Array)));
            return null;
        }
    }
}
