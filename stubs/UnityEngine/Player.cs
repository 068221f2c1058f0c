// Part of the UnityEngine stand-in: the old name of PlayerLoop, kept until the tests use PlayerLoop (the game has its own global Player class).
namespace UnityEngine
{
    public static class Player
    {
        public static void RunFrames(int n) => PlayerLoop.RunFrames(n);
        public static void Reset() => PlayerLoop.Reset();
        public static bool RunUntil(System.Func<bool> condition, int maxFrames) => PlayerLoop.RunUntil(condition, maxFrames);
    }
}
