// Stand-in for the uLink networking library: its enums (modes, states, errors, log settings).
namespace uLink
{
    /// <summary>
    /// No buffered modes here, unlike uLink's RPCMode.
    /// </summary>
    public enum RPCMode { Server, Others, All }
    public enum PeerMode { Everyone }
    public enum NetworkStatus { Disconnected, Connecting, Connected, Disconnecting }
    public enum NetworkPeerType { Disconnected, Server, Client, Connecting }
    public enum NetworkDisconnection { Disconnected, LostConnection }
    public enum NetworkTimeMeasurementFunction { Standard, TickCountPrecise, UseRealTime }
    public enum NetworkLogLevel : byte { Off, Error, Warning, Info, Debug }

    [System.Flags]
    public enum NetworkLogFlags { none = 0, All = ~0 }

    public enum NetworkConnectionError
    {
        NoError,
        CreateSocketOrThreadFailure,
        AlreadyConnectedToServer,
        TooManyConnectedPlayers,
        ConnectionFailed,
        IncompatibleVersions,
    }
}
