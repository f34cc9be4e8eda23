// Stand-in for Photon PUN's PhotonPlayer: one player in the current room (id, name, master flag, custom properties).
using ExitGames.Client.Photon;

public class PhotonPlayer
{
	private int actorID = -1;
	private string nameField = string.Empty;
	public readonly bool isLocal = false;

	public Hashtable customProperties { get; internal set; }

	public PhotonPlayer(bool isLocal, int actorID, string name)
	{
		this.customProperties = new Hashtable();
		this.isLocal = isLocal;
		this.actorID = actorID;
		this.nameField = name;
	}

	/// <summary>Actor number in the room; -1 outside a room.</summary>
	public int ID
	{
		get { return this.actorID; }
	}

	public string name
	{
		get { return this.nameField; }
		set
		{
			// A remote player's name stays unchanged here and nothing is reported, whereas PUN
			// logs an error when the name of a remote player is set.
			if (!isLocal)
			{
				return;
			}
			PhotonNetwork.playerName = value;
		}
	}

	public bool isMasterClient
	{
		get { return PhotonNetwork.MasterClientId == this.ID && this.ID > 0; }
	}

	internal void InternalSetId(int id)
	{
		this.actorID = id;
	}

	internal void InternalSetName(string name)
	{
		this.nameField = name;
	}

	public void SetCustomProperties(Hashtable propertiesToSet)
	{
		if (propertiesToSet == null)
		{
			return;
		}
		PhotonNetwork.SetPlayerCustomProperties(this, propertiesToSet);
	}

	public static PhotonPlayer Find(int ID)
	{
		return PhotonNetwork.GetPlayer(ID);
	}

	public override string ToString()
	{
		return string.Format("#{0:00} '{1}'{2}", this.ID, this.name, this.isMasterClient ? "(master)" : "");
	}
}
