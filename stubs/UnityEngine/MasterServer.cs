// Stand-in for Unity 4's MasterServer client and HostData (the game server list); it talks to stubs/MasterServer on 127.0.0.1.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;

namespace UnityEngine
{
	/// <summary>
	/// Imitates Unity's master server client with one JSON line per message over TCP. Calls from
	/// the game only queue messages. One background thread opens the connection on first use,
	/// reopens it when the address or port changes, and writes each message. A reader thread per
	/// connection parses the answers and hands them to the main thread through Network.Post, as
	/// OnMasterServerEvent broadcasts or a new host list.
	/// </summary>
	public enum MasterServerEvent { RegistrationFailedGameName = 0, RegistrationFailedGameType = 1, RegistrationFailedNoServer = 2, RegistrationSucceeded = 3, HostListReceived = 4 }

	public sealed class HostData
	{
		public string gameName, comment, guid;
		public string[] ip;
		public int port, playerLimit, connectedPlayers;
		public bool passwordProtected;
	}

	/// <summary>One JSON line per request (protocol: stubs/MasterServer/Program.cs); a worker thread sends, a reader thread hands answers to the main thread.</summary>
	public static class MasterServer
	{
		public static string ipAddress { get; set; } = "127.0.0.1";
		public static int port { get; set; } = 7777;
		public static int updateRate { get; set; }

		static readonly BlockingCollection<JsonObject> outbox = new BlockingCollection<JsonObject>();
		static readonly string guid = Guid.NewGuid().ToString("N");
		static Thread worker;
		static TcpClient connection;	// worker thread only
		static StreamWriter writer;
		static string connectedTo;
		static HostData[] hosts = new HostData[0];
		static JsonObject registration;

		public static void RegisterHost(string gameTypeName, string gameName, string comment)
		{
			registration = new JsonObject { ["op"] = "register", ["gameType"] = gameTypeName ?? "", ["gameName"] = gameName ?? "", ["comment"] = comment ?? "" };
			Refresh();
		}

		/// <summary>Sends the registration again with this server's current figures (Network calls it when players come and go).</summary>
		internal static void Refresh()
		{
			if (registration == null) return;
			var r = (JsonObject)registration.DeepClone();
			r["port"] = Network.ServerPort;
			r["playerLimit"] = Network.maxConnections + 1;
			r["connectedPlayers"] = Network.ClientCount + 1;
			r["passwordProtected"] = !string.IsNullOrEmpty(Network.incomingPassword);
			r["guid"] = guid;
			Send(r);
		}

		public static void UnregisterHost()
		{
			if (registration == null) return;
			registration = null;
			Send(new JsonObject { ["op"] = "unregister" });
		}

		public static void RequestHostList(string gameTypeName) { Send(new JsonObject { ["op"] = "list", ["gameType"] = gameTypeName ?? "" }); }
		public static HostData[] PollHostList() { return hosts; }

		internal static void Shutdown()
		{
			registration = null; hosts = new HostData[0];
			while (outbox.TryTake(out _)) { }
			if (worker != null) outbox.Add(null);
		}

		/// <summary>null closes the connection.</summary>
		static void Send(JsonObject message)
		{
			lock (outbox)
				if (worker == null) { worker = new Thread(Work) { IsBackground = true, Name = "MasterServer" }; worker.Start(); }
			outbox.Add(message);
		}

		static void Work()
		{
			foreach (JsonObject message in outbox.GetConsumingEnumerable())
			{
				string target = ipAddress + ":" + port;
				if (connection != null && (message == null || target != connectedTo || !connection.Connected))
				{
					connection.Close(); connection = null;
				}
				if (message == null) continue;
				try
				{
					if (connection == null)
					{
						IPAddress address = Network.Loopback(ipAddress) ?? throw new SocketException((int)SocketError.HostNotFound);
						var tcp = new TcpClient();
						try { tcp.Connect(address, port); } catch { tcp.Close(); throw; }
						connection = tcp; connectedTo = target;
						writer = new StreamWriter(tcp.GetStream(), new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\n" };
						var reader = new StreamReader(tcp.GetStream(), new UTF8Encoding(false));
						new Thread(() => Listen(tcp, reader)) { IsBackground = true, Name = "MasterServer reader" }.Start();
					}
					writer.WriteLine(message.ToJsonString());
				}
				catch (Exception)
				{
					connection?.Close(); connection = null;
					Network.Post(() => Engine.Broadcast("OnFailedToConnectToMasterServer", NetworkConnectionError.ConnectionFailed));
				}
			}
		}

		static void Listen(TcpClient tcp, StreamReader reader)
		{
			try
			{
				string line;
				while ((line = reader.ReadLine()) != null)
				{
					JsonObject answer = JsonNode.Parse(line).AsObject();
					string op = (string)answer["op"];
					if (op == "registered")
						Network.Post(() => Engine.Broadcast("OnMasterServerEvent", MasterServerEvent.RegistrationSucceeded));
					else if (op == "failed" && Enum.TryParse((string)answer["reason"], out MasterServerEvent failure))
						Network.Post(() => Engine.Broadcast("OnMasterServerEvent", failure));
					else if (op == "list")
					{
						HostData[] list = answer["hosts"].AsArray().Select(h => new HostData
						{
							gameName = (string)h["gameName"], comment = (string)h["comment"], guid = (string)h["guid"],
							ip = h["ip"].AsArray().Select(a => (string)a).ToArray(), port = (int)h["port"],
							playerLimit = (int)h["playerLimit"], connectedPlayers = (int)h["connectedPlayers"],
							passwordProtected = (bool)h["passwordProtected"],
						}).ToArray();
						Network.Post(() => { hosts = list; Engine.Broadcast("OnMasterServerEvent", MasterServerEvent.HostListReceived); });
					}
				}
			}
			catch (Exception) { }
			tcp.Close();
		}
	}
}
