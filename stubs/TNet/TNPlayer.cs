// Stand-in for TNet's Player and TcpPlayer: a connected player's id, name and shared data.
namespace TNet
{
public class Player
{
	public int id = 0;
	public string name = "Guest";
	public object data = null;

	public Player () { }

	public Player (string playerName) { name = playerName; }

	public override string ToString () { return "#" + id + " '" + name + "'"; }
}

/// <summary>The server's record of a player connected over TCP.</summary>
public class TcpPlayer : Player
{
	/// <summary>Time (ms) after which the server drops a silent player; 0 keeps it.</summary>
	public long timeoutTime = 0;
	internal TcpLink link;
	internal Channel channel;
}
}
