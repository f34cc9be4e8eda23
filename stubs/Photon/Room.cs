// Stand-in for Photon PUN's RoomInfo and Room: name, open/visible, player limit and custom properties of a room.
using ExitGames.Client.Photon;

public class RoomInfo
{
	protected string nameField;
	protected bool openField = true;
	protected bool visibleField = true;
	protected byte maxPlayersField = 0;
	protected Hashtable customPropertiesField = new Hashtable();

	public bool removedFromList { get; internal set; }

	public Hashtable customProperties
	{
		get { return this.customPropertiesField; }
	}

	public string name
	{
		get { return this.nameField; }
	}

	public int playerCount { get; internal set; }

	public byte maxPlayers
	{
		get { return this.maxPlayersField; }
	}

	public bool open
	{
		get { return this.openField; }
	}

	public bool visible
	{
		get { return this.visibleField; }
	}

	internal void InternalSet(string name, bool open, bool visible, byte maxPlayers, Hashtable props)
	{
		this.nameField = name;
		this.openField = open;
		this.visibleField = visible;
		this.maxPlayersField = maxPlayers;
		this.customPropertiesField = props ?? new Hashtable();
	}

	public override string ToString()
	{
		return string.Format("Room: '{0}' {1},{2} {4}/{3} players.", this.nameField, this.visibleField ? "visible" : "hidden", this.openField ? "open" : "closed", this.maxPlayersField, this.playerCount);
	}
}

public class Room : RoomInfo
{
	internal Room(string roomName)
	{
		this.nameField = roomName;
		this.propertiesListedInLobby = new string[0];
	}

	public new string name
	{
		get { return this.nameField; }
		internal set { this.nameField = value; }
	}

	public new bool open
	{
		get { return this.openField; }
		set
		{
			if (value == this.openField)
			{
				return;
			}
			this.openField = value;
			PhotonNetwork.SendRoomState(null, null, value, null);
		}
	}

	public new bool visible
	{
		get { return this.visibleField; }
		set
		{
			if (value == this.visibleField)
			{
				return;
			}
			this.visibleField = value;
			PhotonNetwork.SendRoomState(null, null, null, value);
		}
	}

	public string[] propertiesListedInLobby { get; internal set; }

	public new int playerCount
	{
		get { return PhotonNetwork.playerList.Length; }
	}

	public new byte maxPlayers
	{
		get { return this.maxPlayersField; }
	}

	/// <summary>Merges the given properties into the room's (a null value removes a key) and tells every player.</summary>
	public void SetCustomProperties(Hashtable propertiesToSet)
	{
		if (propertiesToSet == null)
		{
			return;
		}
		PhotonNetwork.SendRoomState((Hashtable)propertiesToSet.Clone(), null, null, null);
	}

	public void SetPropertiesListedInLobby(string[] propsListedInLobby)
	{
		PhotonNetwork.SendRoomState(null, propsListedInLobby ?? new string[0], null, null);
	}
}
