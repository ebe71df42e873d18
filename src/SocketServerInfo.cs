/*
 * Holds the address, port and server type for one socket server.
 */
using UnityEngine;

public class SocketServerInfo
{
	public string ip;
	public int port;
	public ServerType type;

	public SocketServerInfo(string _ip, int _port, ServerType _type)
	{
		this.ip = _ip;
		this.port = _port;
		this.type = _type;
	}
}
