using ExitGames.Client.Photon;


/// <summary>Enumerates the base servers of the Photon Cloud.</summary>
public enum ServerConnection
{
    /// <summary>
    /// Values follow declaration order from 0.
    /// </summary>
    MasterServer,
    GameServer,
    NameServer,
}
