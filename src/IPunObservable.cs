using UnityEngine;


/// <summary>
/// Defines what a PhotonView can observe and serialize.
/// </summary>
public interface IPunObservable
{
    /// <summary>
    /// Serializes a view through a stream together with message info.
    /// </summary>
    void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info);
}
