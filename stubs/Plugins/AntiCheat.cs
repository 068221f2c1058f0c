// Stand-in for the CodeStage Anti-Cheat Toolkit detectors: they never detect anything by themselves, so the callback is never called.
using System;

namespace CodeStage.AntiCheat.Detectors
{
    public static class ObscuredCheatingDetector
    {
        public static void StartDetection(Action callback) { }
    }

    public static class SpeedHackDetector
    {
        public static void StartDetection(Action callback) { }
    }
}
