// Stand-in for the game's servers, which can't be had: the PHP web API (XML replies) and the TCP login
// server (LS) and game server (GS). Loopback only. Run: dotnet run --project stubs/GameServer [HttpPort=8080]
// [LsPort=3838] [GsPort=3839]; tests start it in-process with StandInServer.Start (port 0 = a free port).
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace GameServer
{
	public sealed class StandInServer : IDisposable
	{
		public Store Store { get; private set; }
		public int HttpPort { get; private set; }
		public int LsPort => m_tcp.LsPort;
		public int GsPort => m_tcp.GsPort;
		WebApi m_web;
		TcpServer m_tcp;

		public static StandInServer Start(int httpPort = 0, int lsPort = 0, int gsPort = 0, Settings settings = null)
		{
			StandInServer server = new StandInServer { Store = new Store(settings ?? new Settings()) };
			server.m_tcp = new TcpServer(server.Store, lsPort, gsPort);
			server.HttpPort = httpPort != 0 ? httpPort : FreePort();
			server.m_web = new WebApi(server.Store, server.HttpPort, server.LsPort);
			return server;
		}

		static int FreePort()
		{
			TcpListener l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			int port = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			return port;
		}

		public void Dispose()
		{
			m_web.Dispose();
			m_tcp.Dispose();
		}
	}

	static class Program
	{
		static void Main(string[] args)
		{
			Settings settings = Settings.Load(args);
			using StandInServer server = StandInServer.Start(settings.HttpPort, settings.LsPort, settings.GsPort, settings);
			Console.WriteLine($"[GameServer] stand-in servers: web API http://127.0.0.1:{server.HttpPort}/  LS 127.0.0.1:{server.LsPort}  GS 127.0.0.1:{server.GsPort}");
			Thread.Sleep(Timeout.Infinite);
		}
	}
}
