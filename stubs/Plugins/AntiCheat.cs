// Stand-in for the CodeStage Anti-Cheat Toolkit detectors: they keep the callback and never detect anything by themselves.
using System;

namespace CodeStage.AntiCheat.Detectors
{
    public static class ObscuredCheatingDetector
    {
        static Action s_OnDetected;

        public static void StartDetection(Action callback) { s_OnDetected = callback; }
    }

    public static class SpeedHackDetector
    {
        static Action s_OnDetected;

        public static void StartDetection(Action callback) { s_OnDetected = callback; }
    }
}
