// Stand-in for Unity 4's legacy networking (Network, NetworkView, RPCs) over TCP on 127.0.0.1; the engine is not available here.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
	public enum RPCMode { Server = 0, Others = 1, All = 2, OthersBuffered = 5, AllBuffered = 6 }

	public enum NetworkConnectionError
	{
		InternalDirectConnectFailed = -5, EmptyConnectTarget = -4, IncorrectParameters = -3, CreateSocketOrThreadFailure = -2,
		AlreadyConnectedToAnotherServer = -1, NoError = 0, ConnectionFailed = 15, AlreadyConnectedToServer = 16,
		TooManyConnectedPlayers = 18, RSAPublicKeyMismatch = 21, ConnectionBanned = 22, InvalidPassword = 23,
		NATTargetNotConnected = 69, NATTargetConnectionLost = 71, NATPunchthroughFailed = 73
	}

	/// <summary>DisconnectedFromServer is the name src uses for a normal disconnect (Unity's Disconnected).</summary>
	public enum NetworkDisconnection { LostConnection = 20, Disconnected = 19, DisconnectedFromServer = 19 }

	[AttributeUsage(AttributeTargets.Method)] public sealed class RPC : Attribute { }

	public struct NetworkViewID
	{
		internal int id;
		internal bool scene;
		internal NetworkViewID(int id, bool scene) { this.id = id; this.scene = scene; }

		public static NetworkViewID unassigned { get { return default(NetworkViewID); } }
		/// <summary>Scene IDs belong to the server; allocated IDs carry their allocator's player number (see Network.AllocateViewID).</summary>
		internal int owner { get { return scene ? 0 : id / Network.IdsPerPlayer; } }

		public static bool operator ==(NetworkViewID lhs, NetworkViewID rhs) { return lhs.id == rhs.id && lhs.scene == rhs.scene; }
		public static bool operator !=(NetworkViewID lhs, NetworkViewID rhs) { return !(lhs == rhs); }
		public override bool Equals(object other) { return other is NetworkViewID v && v == this; }
		public override int GetHashCode() { return scene ? ~id : id; }
		public override string ToString() { return scene ? "SceneID: " + id + " Level Prefix: 0" : "AllocatedID: " + id; }
	}

	public struct NetworkPlayer
	{
		internal int index;
		internal NetworkPlayer(int index) { this.index = index; }

		public string ipAddress { get { return "127.0.0.1"; } }
		public int port { get { return Network.PortOf(index); } }

		public static bool operator ==(NetworkPlayer lhs, NetworkPlayer rhs) { return lhs.index == rhs.index; }
		public static bool operator !=(NetworkPlayer lhs, NetworkPlayer rhs) { return lhs.index != rhs.index; }
		public override bool Equals(object other) { return other is NetworkPlayer p && p.index == index; }
		public override int GetHashCode() { return index; }
		public override string ToString() { return index.ToString(); }
	}

	public struct NetworkMessageInfo
	{
		public double timestamp;
		public NetworkPlayer sender;
		public NetworkView networkView;
	}

	/// <summary>
	/// Only RPCs and instantiation travel through this stub's NetworkView, unlike Unity's, which
	/// also synchronizes the state of its observed component across the network.
	/// </summary>
	public sealed class NetworkView : Behaviour
	{
		/// <summary>Public so Instantiate copies it: a clone keeps its prefab's (unassigned) ID.</summary>
		public NetworkViewID viewID;

		/// <summary>A NetworkView made while a scene is built gets the next scene ID, the same in every process building that scene.</summary>
		public NetworkView() { if (Engine.BuildingScene) viewID = new NetworkViewID(++Network.sceneViews, true); }

		public void RPC(string name, RPCMode mode, params object[] args) { Network.Rpc(this, name, mode, -1, args); }
		public void RPC(string name, NetworkPlayer target, params object[] args) { Network.Rpc(this, name, Network.ToPlayer, target.index, args); }
	}

	public static partial class Engine
	{
		internal static bool BuildingScene { get { return loading != null && !BuildingTemplate; } }
		static partial void BeforeFrame() { Network.Pump(); }
		static partial void SceneLoading(int index) { Network.sceneViews = 0; }
	}

	public static class Network
	{
		internal const int IdsPerPlayer = 100000;
		internal const RPCMode ToPlayer = (RPCMode)(-1);

		internal enum Kind : byte { Hello, Welcome, Refuse, Rpc, Instantiate, DestroyPlayer, Ping, Pong, Bye }

		/// <summary>One frame on the wire; every kind uses the fields it needs.</summary>
		internal sealed class Message
		{
			public Kind kind;
			public int sender, target;
			public double time;
			public NetworkViewID view;
			public string name = "";
			public RPCMode mode;
			public object[] args = new object[0];
		}

		/// <summary>A TCP peer: the server (seen from a client) or one client (seen from the server).</summary>
		sealed class Connection
		{
			public TcpClient tcp;
			public NetworkStream stream;
			public int player = -1, lastPing = -1;
			public double averagePing = -1;
			public volatile bool closed, bye;
			public NetworkConnectionError refusal = NetworkConnectionError.NoError;

			public void Open(TcpClient client)
			{
				tcp = client; tcp.NoDelay = true; stream = tcp.GetStream();
				new Thread(Read) { IsBackground = true, Name = "Network reader" }.Start();
			}
			public void Send(Message m) { Send(Encode(m)); }
			public void Send(byte[] frame)
			{
				lock (this)
				{
					if (closed || stream == null) return;
					try { stream.Write(BitConverter.GetBytes(frame.Length), 0, 4); stream.Write(frame, 0, frame.Length); }
					catch (Exception) { tcp.Close(); }
				}
			}
			/// <summary>Ends the connection on purpose: no notification follows; the peer reads what was sent, then the end.</summary>
			public void Close(bool hard = false)
			{
				lock (this)
				{
					closed = true;
					try { if (hard) tcp?.Close(); else tcp?.Client.Shutdown(SocketShutdown.Send); } catch (Exception) { }
				}
			}
			void Read()
			{
				try
				{
					var reader = new BinaryReader(stream);
					while (true)
					{
						int length = reader.ReadInt32();
						Message m = Decode(reader.ReadBytes(length));
						if (m.kind == Kind.Ping) Send(new Message { kind = Kind.Pong, time = m.time });
						else if (m.kind == Kind.Pong)
						{
							lastPing = (int)((DateTime.UtcNow.Ticks - m.time) / TimeSpan.TicksPerMillisecond);
							averagePing = averagePing < 0 ? lastPing : (averagePing * 3 + lastPing) / 4;
						}
						else if (m.kind == Kind.Bye) bye = true;
						else if (m.kind == Kind.Refuse) refusal = (NetworkConnectionError)m.target;
						else inbox.Enqueue(() => { if (!closed) Handle(this, m); });
					}
				}
				catch (Exception) { }
				tcp.Close();
				if (!closed) inbox.Enqueue(() => Ended(this));
			}
		}

		static readonly ConcurrentQueue<Action> inbox = new ConcurrentQueue<Action>();
		static readonly List<Connection> clients = new List<Connection>();
		static readonly List<Message> buffered = new List<Message>();
		static readonly Dictionary<(Type, string), MethodInfo[]> rpcMethods = new Dictionary<(Type, string), MethodInfo[]>();
		static TcpListener listener;
		static Connection server;
		static int serverPort, nextPlayer, nextViewID;
		static DateTime nextPing;
		internal static int sceneViews;

		public static bool isServer { get; private set; }
		public static bool isClient { get; private set; }
		public static NetworkPlayer player { get; private set; } = new NetworkPlayer(-1);
		public static string incomingPassword { get; set; } = "";
		public static int maxConnections { get; set; }
		/// <summary>
		/// natFacilitatorIP and natFacilitatorPort are stored but never read by this stub, unlike
		/// Unity, which contacts that facilitator for NAT punchthrough.
		/// </summary>
		public static string natFacilitatorIP { get; set; } = "127.0.0.1";
		public static int natFacilitatorPort { get; set; } = 50005;
		/// <summary>Seconds on the wall clock, so every process of this machine agrees.</summary>
		public static double time { get { return (DateTime.UtcNow - DateTime.UnixEpoch).TotalSeconds; } }
		internal static int ClientCount { get { return clients.Count; } }
		internal static int ServerPort { get { return serverPort; } }

		// ---- server ----
		public static NetworkConnectionError InitializeServer(int connections, int listenPort, bool useNat)
		{
			if (isServer || isClient || server != null)
			{
				Debug.LogWarning("Network.InitializeServer: a server or client is already running");
				return NetworkConnectionError.AlreadyConnectedToServer;
			}
			// The server listens on the loopback address only, and useNat is ignored. Unity
			// instead accepts players from other machines and can use NAT punchthrough when useNat
			// is true.
			try { listener = new TcpListener(IPAddress.Loopback, listenPort); listener.Start(); }
			catch (SocketException)
			{
				listener = null;
				Debug.LogError("Failed to initialize network interface. Is the listen port already in use?");
				return NetworkConnectionError.CreateSocketOrThreadFailure;
			}
			isServer = true; player = new NetworkPlayer(0); maxConnections = connections; serverPort = listenPort;
			nextPlayer = 1; nextViewID = 0;
			TcpListener accepting = listener;
			new Thread(() =>
			{
				try { while (true) { TcpClient c = accepting.AcceptTcpClient(); new Connection().Open(c); } }
				catch (Exception) { }
			}) { IsBackground = true, Name = "Network listener" }.Start();
			inbox.Enqueue(() => { if (isServer) Engine.Broadcast("OnServerInitialized"); });
			return NetworkConnectionError.NoError;
		}

		// ---- client ----
		public static NetworkConnectionError Connect(string IP, int remotePort) { return Connect(new[] { IP }, remotePort, ""); }
		public static NetworkConnectionError Connect(HostData hostData, string password) { return Connect(hostData.ip, hostData.port, password); }
		public static NetworkConnectionError Connect(string[] IPs, int remotePort, string password)
		{
			if (isServer || isClient || server != null) return NetworkConnectionError.AlreadyConnectedToAnotherServer;
			var attempt = server = new Connection();
			new Thread(() =>
			{
				foreach (string ip in IPs ?? new string[0])
				{
					// Any address other than a loopback address or localhost is skipped. If no
					// address is left, the attempt ends in OnFailedToConnect with
					// ConnectionFailed, unlike Unity, which connects to any reachable host.
					IPAddress address = Loopback(ip);
					if (address == null) continue;
					var tcp = new TcpClient();
					try { tcp.Connect(address, remotePort); }
					catch (SocketException) { tcp.Close(); continue; }
					lock (attempt) { if (attempt.closed) { tcp.Close(); return; } attempt.Open(tcp); }
					attempt.Send(new Message { kind = Kind.Hello, name = password ?? "" });
					return;
				}
				inbox.Enqueue(() => Ended(attempt));
			}) { IsBackground = true, Name = "Network connect" }.Start();
			return NetworkConnectionError.NoError;
		}

		/// <summary>127.0.0.1 / localhost only: this stand-in never leaves the machine.</summary>
		internal static IPAddress Loopback(string host)
		{
			if (host == "localhost") return IPAddress.Loopback;
			return IPAddress.TryParse(host ?? "", out IPAddress a) && IPAddress.IsLoopback(a) ? a : null;
		}

		public static void Disconnect()
		{
			if (isServer)
			{
				foreach (Connection c in clients) { c.Send(new Message { kind = Kind.Bye }); c.Close(); }
				clients.Clear(); buffered.Clear();
				listener.Stop(); listener = null;
				isServer = false; player = new NetworkPlayer(-1);
				Engine.Broadcast("OnDisconnectedFromServer", NetworkDisconnection.DisconnectedFromServer);
			}
			else if (server != null)
			{
				bool connected = isClient;
				server.Send(new Message { kind = Kind.Bye });
				server.Close();
				server = null; isClient = false; player = new NetworkPlayer(-1);
				if (connected) Engine.Broadcast("OnDisconnectedFromServer", NetworkDisconnection.DisconnectedFromServer);
			}
		}

		/// <summary>Closes every connection without messages and forgets all state (tests, Engine.Reset).</summary>
		public static void Shutdown()
		{
			foreach (Connection c in clients) c.Close(true);
			server?.Close(true);
			listener?.Stop();
			clients.Clear(); buffered.Clear();
			listener = null; server = null; isServer = isClient = false; player = new NetworkPlayer(-1);
			incomingPassword = ""; maxConnections = 0; serverPort = 0; nextPlayer = nextViewID = sceneViews = 0;
			while (inbox.TryDequeue(out _)) { }
			MasterServer.Shutdown();
		}

		// ---- main-thread handling ----
		internal static void Post(Action action) { inbox.Enqueue(action); }

		internal static void Pump()
		{
			while (inbox.TryDequeue(out Action action))
			{
				try { action(); }
				catch (Exception e) { Debug.LogException(e); }
			}
			if (DateTime.UtcNow < nextPing) return;
			nextPing = DateTime.UtcNow.AddSeconds(1);
			var ping = new Message { kind = Kind.Ping, time = DateTime.UtcNow.Ticks };
			foreach (Connection c in clients) c.Send(ping);
			if (isClient) server.Send(ping);
		}

		static void Handle(Connection from, Message m)
		{
			if (isServer)
			{
				if (m.kind == Kind.Hello) { Welcome(from, m.name); return; }
				if (!clients.Contains(from)) return;
				m.sender = from.player;
				if (m.kind == Kind.Rpc) Route(m, from);
				else if (m.kind == Kind.Instantiate) { Spawn(m); Forward(m, from); buffered.Add(m); }
			}
			else if (from == server)
			{
				if (m.kind == Kind.Welcome)
				{
					isClient = true; player = new NetworkPlayer(m.target);
					Engine.Broadcast("OnConnectedToServer");
				}
				else if (!isClient) return;
				else if (m.kind == Kind.Rpc) Invoke(m);
				else if (m.kind == Kind.Instantiate) Spawn(m);
				else if (m.kind == Kind.DestroyPlayer) DestroyOwned(m.target);
			}
		}

		static void Welcome(Connection c, string password)
		{
			NetworkConnectionError error = NetworkConnectionError.NoError;
			if (!string.IsNullOrEmpty(incomingPassword) && password != incomingPassword) error = NetworkConnectionError.InvalidPassword;
			else if (clients.Count >= maxConnections) error = NetworkConnectionError.TooManyConnectedPlayers;
			if (error != NetworkConnectionError.NoError)
			{
				c.Send(new Message { kind = Kind.Refuse, target = (int)error });
				c.Close();
				return;
			}
			c.player = nextPlayer++;
			clients.Add(c);
			c.Send(new Message { kind = Kind.Welcome, target = c.player });
			foreach (Message m in buffered) c.Send(m);
			Engine.Broadcast("OnPlayerConnected", new NetworkPlayer(c.player));
			MasterServer.Refresh();
		}

		/// <summary>The connection ended without our asking: a failed attempt, a dropped client, or a lost server.</summary>
		static void Ended(Connection c)
		{
			if (isServer && clients.Remove(c))
			{
				Engine.Broadcast("OnPlayerDisconnected", new NetworkPlayer(c.player));
				MasterServer.Refresh();
			}
			else if (c == server)
			{
				bool connected = isClient;
				server = null; isClient = false; player = new NetworkPlayer(-1);
				if (connected)
					Engine.Broadcast("OnDisconnectedFromServer", c.bye ? NetworkDisconnection.DisconnectedFromServer : NetworkDisconnection.LostConnection);
				else
					Engine.Broadcast("OnFailedToConnect", c.refusal != NetworkConnectionError.NoError ? c.refusal : NetworkConnectionError.ConnectionFailed);
			}
		}

		// ---- RPCs ----
		internal static void Rpc(NetworkView view, string name, RPCMode mode, int target, object[] args)
		{
			var m = new Message { kind = Kind.Rpc, sender = player.index, time = time, view = view.viewID, name = name, mode = mode, target = target, args = args ?? new object[0] };
			if (!isServer && !isClient) { Debug.LogError("Can't send RPC function since no connection was started"); return; }
			bool runHere = mode == RPCMode.All || mode == RPCMode.AllBuffered || (mode == RPCMode.Server && isServer) || (mode == ToPlayer && target == player.index);
			if (runHere) Invoke(m);
			if (isServer) Route(m, null);
			else if (!runHere || mode != ToPlayer) server.Send(m);
		}

		/// <summary>On the server: runs a client's RPC here when it is meant for the server, forwards it and keeps it when buffered.</summary>
		static void Route(Message m, Connection from)
		{
			if (m.mode == ToPlayer)
			{
				if (m.target == 0) { if (from != null) Invoke(m); }
				else clients.FirstOrDefault(c => c.player == m.target)?.Send(m);
				return;
			}
			if (from != null) Invoke(m);
			if (m.mode == RPCMode.Server) return;
			Forward(m, from);
			if (m.mode == RPCMode.OthersBuffered || m.mode == RPCMode.AllBuffered) buffered.Add(m);
		}

		static void Forward(Message m, Connection from)
		{
			byte[] frame = Encode(m);
			foreach (Connection c in clients) if (c != from) c.Send(frame);
		}

		static void Invoke(Message m)
		{
			NetworkView view = Object.FindObjectsOfType(typeof(NetworkView)).Cast<NetworkView>().FirstOrDefault(v => v.viewID == m.view);
			if (view == null)
			{
				Debug.LogWarning("Could't invoke RPC function '" + m.name + "' because the networkView '" + m.view + "' doesn't exist");
				return;
			}
			var info = new NetworkMessageInfo { sender = new NetworkPlayer(m.sender), timestamp = m.time, networkView = view };
			bool found = false;
			foreach (Component c in view.gameObject.components.ToArray())
			{
				if (!(c is MonoBehaviour) || c.destroyed) continue;
				foreach (MethodInfo method in RpcMethods(c.GetType(), m.name))
				{
					found = true;
					ParameterInfo[] ps = method.GetParameters();
					object[] args = ps.Length == m.args.Length + 1 && ps[ps.Length - 1].ParameterType == typeof(NetworkMessageInfo)
						? m.args.Concat(new object[] { info }).ToArray() : (object[])m.args.Clone();
					try { method.Invoke(c, args); }
					catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
					catch (Exception e) { Debug.LogError("RPC call '" + m.name + "' failed: " + e.Message); }
				}
			}
			if (!found) Debug.LogError("RPC call failed because the function '" + m.name + "' does not exist in any script attached to'" + view.gameObject.name + "'");
		}

		static MethodInfo[] RpcMethods(Type type, string name)
		{
			if (rpcMethods.TryGetValue((type, name), out MethodInfo[] found)) return found;
			var list = new List<MethodInfo>();
			for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				list.AddRange(t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.Where(mi => mi.Name == name && mi.IsDefined(typeof(RPC), false)));
			return rpcMethods[(type, name)] = list.ToArray();
		}

		// ---- view IDs, instantiate, clean-up ----
		/// <summary>The server numbers from 1; client n numbers from n * 100000, so the owner can be read from the ID.</summary>
		public static NetworkViewID AllocateViewID() { return new NetworkViewID(Math.Max(player.index, 0) * IdsPerPlayer + ++nextViewID, false); }

		/// <summary>
		/// The group argument is ignored here, unlike Unity, which tags the instantiation and its
		/// buffered message with that network group.
		/// </summary>
		public static Object Instantiate(Object prefab, Vector3 position, Quaternion rotation, int group)
		{
			GameObject source = prefab as GameObject ?? ((Component)prefab).gameObject;
			Object made = Object.Instantiate(prefab, position, rotation);
			GameObject root = made as GameObject ?? ((Component)made).gameObject;
			NetworkView[] views = root.GetComponentsInChildren<NetworkView>(true);
			foreach (NetworkView v in views) v.viewID = AllocateViewID();
			var m = new Message
			{
				kind = Kind.Instantiate, sender = player.index, time = time, name = source.name,
				args = new object[] { position, rotation, views.Select(v => v.viewID).ToArray() }
			};
			if (isServer) { Forward(m, null); buffered.Add(m); }
			else if (isClient) server.Send(m);
			return made;
		}

		static void Spawn(Message m)
		{
			GameObject prefab = Engine.FindPrefab(m.name);
			if (prefab == null) { Debug.LogWarning("Network.Instantiate: no prefab named '" + m.name + "'"); return; }
			var root = (GameObject)Object.Instantiate(prefab, (Vector3)m.args[0], (Quaternion)m.args[1]);
			var ids = (NetworkViewID[])m.args[2];
			NetworkView[] views = root.GetComponentsInChildren<NetworkView>(true);
			for (int i = 0; i < views.Length && i < ids.Length; i++) views[i].viewID = ids[i];
		}

		public static void RemoveRPCs(NetworkPlayer playerToClear) { buffered.RemoveAll(m => m.sender == playerToClear.index); }
		public static void RemoveRPCs(NetworkViewID viewID) { buffered.RemoveAll(m => m.kind == Kind.Rpc && m.view == viewID); }

		public static void DestroyPlayerObjects(NetworkPlayer playerID)
		{
			buffered.RemoveAll(m => m.kind == Kind.Instantiate && m.sender == playerID.index);
			DestroyOwned(playerID.index);
			if (isServer) Forward(new Message { kind = Kind.DestroyPlayer, target = playerID.index }, null);
		}

		static void DestroyOwned(int owner)
		{
			foreach (NetworkView v in Object.FindObjectsOfType(typeof(NetworkView)).Cast<NetworkView>())
				if (v.viewID != NetworkViewID.unassigned && v.viewID.owner == owner) Object.Destroy(v.gameObject);
		}

		// ---- pings and addresses ----
		static Connection PeerOf(int index) { return isServer ? clients.FirstOrDefault(c => c.player == index) : index == 0 && isClient ? server : null; }
		public static int GetAveragePing(NetworkPlayer player) { Connection c = PeerOf(player.index); return c == null ? -1 : (int)Math.Round(c.averagePing); }
		public static int GetLastPing(NetworkPlayer player) { Connection c = PeerOf(player.index); return c == null ? -1 : c.lastPing; }
		internal static int PortOf(int index)
		{
			if (isServer && index == 0) return serverPort;
			Connection c = PeerOf(index);
			if (c?.tcp?.Client == null) return 0;
			try { return ((IPEndPoint)c.tcp.Client.RemoteEndPoint).Port; }
			catch (ObjectDisposedException) { return 0; }
		}

		// ---- wire format: [int length][kind][sender][time][view][name][mode][target][args with type tags] ----
		static byte[] Encode(Message m)
		{
			var ms = new MemoryStream();
			var w = new BinaryWriter(ms);
			w.Write((byte)m.kind); w.Write(m.sender); w.Write(m.time); WriteArg(w, m.view, false);
			w.Write(m.name ?? ""); w.Write((int)m.mode); w.Write(m.target);
			w.Write(m.args.Length);
			foreach (object a in m.args) WriteArg(w, a, true);
			return ms.ToArray();
		}
		static Message Decode(byte[] frame)
		{
			var r = new BinaryReader(new MemoryStream(frame));
			var m = new Message { kind = (Kind)r.ReadByte(), sender = r.ReadInt32(), time = r.ReadDouble(), view = ReadViewID(r), name = r.ReadString(), mode = (RPCMode)r.ReadInt32(), target = r.ReadInt32() };
			m.args = new object[r.ReadInt32()];
			for (int i = 0; i < m.args.Length; i++) m.args[i] = ReadArg(r);
			return m;
		}

		static void WriteArg(BinaryWriter w, object a, bool tagged)
		{
			void Tag(byte t) { if (tagged) w.Write(t); }
			switch (a)
			{
				case null: Tag(0); break;
				case int i: Tag(1); w.Write(i); break;
				case float f: Tag(2); w.Write(f); break;
				case bool b: Tag(3); w.Write(b); break;
				case string s: Tag(4); w.Write(s); break;
				case byte[] bytes: Tag(5); w.Write(bytes.Length); w.Write(bytes); break;
				case Vector3 v: Tag(6); w.Write(v.x); w.Write(v.y); w.Write(v.z); break;
				case Quaternion q: Tag(7); w.Write(q.x); w.Write(q.y); w.Write(q.z); w.Write(q.w); break;
				case NetworkViewID id: Tag(8); w.Write(id.id); w.Write(id.scene); break;
				case NetworkViewID[] ids: Tag(9); w.Write(ids.Length); foreach (NetworkViewID id in ids) WriteArg(w, id, false); break;
				case NetworkPlayer p: Tag(10); w.Write(p.index); break;
				default: throw new ArgumentException("RPC argument of type " + a.GetType().Name + " can't be sent");
			}
		}
		static NetworkViewID ReadViewID(BinaryReader r) { return new NetworkViewID(r.ReadInt32(), r.ReadBoolean()); }
		static object ReadArg(BinaryReader r)
		{
			switch (r.ReadByte())
			{
				case 1: return r.ReadInt32();
				case 2: return r.ReadSingle();
				case 3: return r.ReadBoolean();
				case 4: return r.ReadString();
				case 5: return r.ReadBytes(r.ReadInt32());
				case 6: return new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
				case 7: return new Quaternion(r.ReadSingle(), r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
				case 8: return ReadViewID(r);
				case 9: return Enumerable.Range(0, r.ReadInt32()).Select(_ => ReadViewID(r)).ToArray();
				case 10: return new NetworkPlayer(r.ReadInt32());
				default: return null;
			}
		}
	}
}
