/// <summary>Lobby type defines the matchmaking and behaviour of a Lobby in Photon.</summary>
public enum LobbyType : byte
{
    /// <summary>
    /// Stored as a byte; value 1 is not defined here.
    /// </summary>
    Default = 0,
    SqlLobby = 2,
}
