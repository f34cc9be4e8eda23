// Stand-in for Photon PUN's small public types: PhotonTargets, DisconnectCause, ErrorCode, PunRPC, PhotonMessageInfo, FriendInfo, RoomOptions, TypedLobby, IPunPrefabPool.
using System;
using UnityEngine;

/// <summary>Receivers of an RPC.</summary>
public enum PhotonTargets
{
	All,
	Others,
	MasterClient,
	AllBuffered,
	OthersBuffered,
	AllViaServer,
	AllBufferedViaServer
}

/// <summary>Why a connection failed or ended.</summary>
public enum DisconnectCause
{
	DisconnectByServerUserLimit = 1042,
	ExceptionOnConnect = 1023,
	DisconnectByServerTimeout = 1041,
	DisconnectByServerLogic = 1043,
	Exception = 1026,
	InvalidAuthentication = 0x7FFF,
	MaxCcuReached = 0x7FFD,
	InvalidRegion = 0x7FFC,
	SecurityExceptionOnConnect = 1022,
	DisconnectByClientTimeout = 1039,
	InternalReceiveException = 1039,
	AuthenticationTicketExpired = 0x7FF1,
	/// <summary>This client ended the connection itself (kicked by its own watchdog).</summary>
	DisconnectByKick = 2000,
}

/// <summary>Operation error codes, as the server sends them.</summary>
public class ErrorCode
{
	public const short Ok = 0;
	public const short OperationNotAllowedInCurrentState = -3;
	public const short InvalidOperationCode = -2;
	public const short InternalServerError = -1;
	public const short InvalidAuthentication = 0x7FFF;
	public const short GameIdAlreadyExists = 0x7FFF - 1;
	public const short GameFull = 0x7FFF - 2;
	public const short GameClosed = 0x7FFF - 3;
	public const short ServerFull = 0x7FFF - 5;
	public const short UserBlocked = 0x7FFF - 6;
	public const short NoRandomMatchFound = 0x7FFF - 7;
	public const short GameDoesNotExist = 0x7FFF - 9;
	public const short MaxCcuReached = 0x7FFF - 10;
}

/// <summary>Marks a method that can be called through PhotonView.RPC.</summary>
[AttributeUsage(AttributeTargets.Method)]
public class PunRPC : Attribute
{
}

/// <summary>Sender and time of a received RPC or serialize call.</summary>
public struct PhotonMessageInfo
{
	private readonly double timeInt;
	public readonly PhotonPlayer sender;
	public readonly PhotonView photonView;

	public PhotonMessageInfo(PhotonPlayer player, double timestamp, PhotonView view)
	{
		this.sender = player;
		this.timeInt = timestamp;
		this.photonView = view;
	}

	public double timestamp
	{
		get { return timeInt; }
	}

	public override string ToString()
	{
		return string.Format("[PhotonMessageInfo: Sender='{1}' Senttime={0}]", this.timestamp, this.sender);
	}
}

/// <summary>Answer to FindFriends for one name.</summary>
public class FriendInfo
{
	public string Name { get; internal protected set; }
	public bool IsOnline { get; internal protected set; }
	public string Room { get; internal protected set; }
	public bool IsInRoom
	{
		get { return IsOnline && !string.IsNullOrEmpty(this.Room); }
	}

	public override string ToString()
	{
		return string.Format("{0}\t is: {1}", this.Name, (!this.IsOnline) ? "offline" : this.IsInRoom ? "playing" : "on master");
	}
}

/// <summary>Settings of a room to create.</summary>
public class RoomOptions
{
	public bool isVisible = true;
	public bool isOpen = true;
	public byte maxPlayers;
	public ExitGames.Client.Photon.Hashtable customRoomProperties;
	public string[] customRoomPropertiesForLobby = new string[0];
}

/// <summary>A lobby by name and type.</summary>
public class TypedLobby
{
	public string Name;
	public LobbyType Type;
	public static readonly TypedLobby Default = new TypedLobby();

	public TypedLobby()
	{
		this.Name = string.Empty;
		this.Type = LobbyType.Default;
	}
}

/// <summary>Builds and removes networked objects instead of Resources.Load / Object.Instantiate.</summary>
public interface IPunPrefabPool
{
	GameObject Instantiate(string prefabId, Vector3 position, Quaternion rotation);

	void Destroy(GameObject gameObject);
}
