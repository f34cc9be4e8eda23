/// <summary>Options to define how Transform is synchronized in a PhotonView.</summary>
public enum OnSerializeTransform
{
    /// <summary>
    /// Values follow declaration order from 0.
    /// </summary>
    OnlyPosition = 0,
    OnlyRotation,
    OnlyScale,
    PositionAndRotation,
    All
}
