/// <summary>A PhotonView's setting for ownership transfer of PhotonViews. Default: Fixed.</summary>
public enum OwnershipOption
{
    /// <summary>Ownership is fixed.</summary>
    Fixed = 0,

    /// <summary>Ownership can be taken away from the current owner who can't object.</summary>
    Takeover = 1,

    /// <summary>Owner can be switched if the current owner agrees.</summary>
    Request = 2
}
