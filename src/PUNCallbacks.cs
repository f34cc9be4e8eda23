/// <summary>
/// Callback interface for PUN events.
/// </summary>
public interface PUNCallbacks
{
    /// <summary>
    /// Callback interface with a single method, OnJoinedRoom.
    /// </summary>
    void OnJoinedRoom();
}
