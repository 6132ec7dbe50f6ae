/// <summary>
/// Steps of a network connection, from disconnected through connected and back.
/// </summary>
public enum ConnectionState
{
    Disconnected,
    Connecting,
    Connected,
    Disconnecting,
    InitializingApplication
}
