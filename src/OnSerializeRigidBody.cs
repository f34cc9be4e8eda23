/// <summary>Options to define how Physics components are synchronized in a PhotonView.</summary>
public enum OnSerializeRigidBody
{
    /// <summary>
    /// Values follow declaration order from 0.
    /// </summary>
    OnlyVelocity = 0,
    OnlyAngularVelocity,
    All
}
