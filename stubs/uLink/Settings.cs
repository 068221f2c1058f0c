// Stand-in for the uLink networking library: settings holders (config, emulation, log levels); values are kept.
namespace uLink
{
    public class NetworkConfig
    {
        public float timeoutDelay = 10f;
        public NetworkTimeMeasurementFunction timeMeasurementFunction = NetworkTimeMeasurementFunction.Standard;
        public int handshakeRetriesMaxCount = 5;
        public float handshakeRetryDelay = 2.5f;
    }

    public class NetworkEmulation
    {
        public float chanceOfDuplicates;
        public float chanceOfLoss;
        public float maxBandwidth;
        public float maxLatency;
        public float minLatency;
    }

    public static class NetworkLog
    {
        private static NetworkLogLevel s_MaxLevel = NetworkLogLevel.Warning;
        public static NetworkLogLevel minLevel = NetworkLogLevel.Off;
        public static void SetLevel(NetworkLogFlags flags, NetworkLogLevel level) { s_MaxLevel = level; }
        public static NetworkLogLevel GetMaxLevel() { return s_MaxLevel; }
    }
}
