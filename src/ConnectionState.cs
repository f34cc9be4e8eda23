/// <summary>A number of states a client can be in, especially usefull to track if PUN is connected or currently setting up a connection.</summary>
public enum ConnectionState
{
    /// <summary>Not running / being started. As client, this connection is fully released.</summary>
    Disconnected,

    /// <summary>In the process of establishing a connection.</summary>
    Connecting,

    /// <summary>Connected. Depending on the other enums, this client can send/receive and communicate with some server.</summary>
    Connected,

    /// <summary>The process to gracefully close the connection is running. Not immediate...</summary>
    Disconnecting,

    /// <summary>The client is initializing ("booting") and not yet ready for connections etc..</summary>
    InitializingApplication
}
