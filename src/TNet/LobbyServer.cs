using System.Net;
using System.Net.Sockets;

namespace TNet
{
/// <summary>
/// Base class for a lobby server that keeps track of the servers added to it.
/// </summary>

public abstract class LobbyServer : FileServer
{
	/// <summary>
	/// Port the lobby is currently listening to.
	/// </summary>

	abstract public int port { get; }

	/// <summary>
	/// Whether there was an error opening the port.
	/// </summary>

	abstract public bool isError { get; }

	/// <summary>
	/// Whether the lobby server is currently listening to incoming connections.
	/// </summary>

	abstract public bool isActive { get; }

	/// <summary>
	/// Start listening to incoming connection attempts on the specified port.
	/// </summary>

	abstract public bool Start (int listenPort);

	/// <summary>
	/// Stop listening to incoming connections.
	/// </summary>

	abstract public void Stop ();

	/// <summary>
	/// Add a new server to the lobby.
	/// </summary>

	abstract public void AddServer (string name, int playerCount, IPEndPoint internalAddress, IPEndPoint externalAddress);

	/// <summary>
	/// Remove an existing server.
	/// </summary>

	abstract public void RemoveServer (IPEndPoint internalAddress, IPEndPoint externalAddress);
}
}
