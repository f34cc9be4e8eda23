/// <summary>Defines in which ways the Synchronization of a PhotonView gets sent automatically.</summary>
public enum ViewSynchronization
{
    /// <summary>
    /// Values are explicit, 0 to 3.
    /// </summary>
    Off = 0,
    ReliableDeltaCompressed = 1,
    Unreliable = 2,
    UnreliableOnChange = 3
}
