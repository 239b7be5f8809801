using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using PQueue;
using UnityEngine;
using Xunit;

/// <summary>Hosting, headless servers, browsing, joining, leaving, the network console commands and UPnP port mapping, with the built host and master server as processes on 127.0.0.1.</summary>
public class NetworkJobsTests : IDisposable
{
	const string Version = Scenes.NetVersion;	// the scene's netVersionString: the game type servers register under and clients list
	readonly List<IDisposable> owned = new List<IDisposable>();	// processes and connections, ended in Dispose
	readonly List<string> dirs = new List<string>();
	readonly int masterPort = GameProcess.FreePort();
	readonly GameProcess master;

	public NetworkJobsTests()
	{
		master = Start("master", "MasterServer.dll", Path.GetTempPath(), masterPort.ToString());
		master.Expect("[MasterServer] listening on 127.0.0.1:" + masterPort);
	}

	public void Dispose()
	{
		foreach (IDisposable d in owned) d.Dispose();
		foreach (string d in dirs) try { Directory.Delete(d, true); } catch (IOException) { }
	}

	GameProcess Start(string name, string dll, string dir, params string[] args) { var p = new GameProcess(name, dll, dir, args); owned.Add(p); return p; }

	/// <summary>The game in its own working directory (test level; Settings.xml: this master server, the server port, player name = name).</summary>
	GameProcess Game(string name, int serverPort, params string[] args)
	{
		string dir = GameProcess.Home(masterPort, serverPort, name);
		dirs.Add(dir);
		return Start(name, "host.dll", dir, args);
	}

	/// <summary>A headless server on the test level, registered with the master server.</summary>
	GameProcess Headless(int port, string name, params string[] more)
	{
		GameProcess server = Game("server", port, new[] { "-batchmode", "-name", name, "-desc", name + " description", "-level", "test", "-port", port.ToString() }.Concat(more).ToArray());
		master.Expect("registered '" + name + "' (" + Version + ") at 127.0.0.1:" + port);
		return server;
	}

	/// <summary>Join panel: select the game's row, set password and team, click Join.</summary>
	static void JoinFromPanel(GameProcess client, string row, string password, string team)
	{
		client.Send("click JoinButton", "wait 3", "click " + row, "set JoinPasswordInput " + password, "set TeamPopup " + team, "click JoinGameButton");
	}

	[Fact]
	public void HostFromMenu_ListedJoinedAndShutDown()
	{
		int port = GameProcess.FreePort();
		GameProcess server = Game("host", port).ToMenu();
		server.Send("click HostButton", "click ContinueButton", "click StartServerButton", "wait 0.3", "screen");
		server.Expect("MessageLabel: Please provide a game name.");
		server.Send("click CloseMessageButton", "set GameNameInput Menu Game", "set DescriptionInput Fun; for all", "set PasswordInput secret",
			"set ScoreLimitInput 50", "click StartServerButton");
		// the stand-in router gets both mappings of the server port
		server.ExpectInOrder("[Nat] mapped TCP " + port + " -> " + port, "[Nat] mapped UDP " + port + " -> " + port);
		// registered as "description;level", listening, level loaded, menu closed
		master.Expect("registered 'Menu Game' (" + Version + ") at 127.0.0.1:" + port);
		Assert.False(GameProcess.PortFree(port));
		server.Send("wait 0.5", "where MenuRoot", "where RedSpawnTile(Clone)", "where BlueSpawnTile(Clone)", "where VirusAvatar(Clone)");
		server.Expect("[where] MenuRoot", "inactive");
		server.ExpectInOrder("[where] RedSpawnTile(Clone): position 0 -20 -57.37", "[where] BlueSpawnTile(Clone): position 0 -20 57.37");
		server.Expect("[where] VirusAvatar(Clone)", " active");
		string info = server.Console("GetNetInfo", "Game Comment");
		Assert.Contains("Public IP: 127.0.0.1, Additional Info: stand-in UPnP router", info);
		Assert.Contains("Currently running as dedicated server.", info);

		// the join panel lists it
		GameProcess client = Game("Alice", GameProcess.FreePort()).ToMenu();
		client.Send("click JoinButton", "wait 3", "screen");
		client.ExpectInOrder("GameName: Menu Game", "GameDescription: Fun: for all", "LevelName: test", "Players: 0 of 16", "Password: Y");

		// a client joins, then the server exits to the menu; the client returns to the menu without an error
		client.Send("click GameRow(Clone)", "set JoinPasswordInput secret", "click JoinGameButton");
		server.Expect("1 has joined the game.");
		master.Expect("updated 'Menu Game'", "players 2/17");
		server.Send("key Escape", "click ExitToMenuButton");
		server.ExpectInOrder("[Nat] unmapped TCP " + port, "[Nat] unmapped UDP " + port);
		master.Expect("removed 'Menu Game'");
		client.Expect("Disconnected from server: Disconnected");
		client.Send("wait 1", "where HostButton", "where MessagePrompt");
		client.Expect("[where] HostButton", " active");
		client.Expect("[where] MessagePrompt", "inactive");
		Assert.True(GameProcess.PortFree(port));
	}

	[Fact]
	public void HeadlessServer_FlagsSettingsFileAndMissingName()
	{
		int port = GameProcess.FreePort();
		GameProcess flags = Headless(port, "Head Less", "-pass", "pw", "-points", "7", "-lan");
		flags.Expect("Password is set.");
		Assert.False(GameProcess.PortFree(port));

		int filePort = GameProcess.FreePort();
		string dir = GameProcess.Home(masterPort, GameProcess.FreePort(), "fromfile");
		dirs.Add(dir);
		File.WriteAllText(Path.Combine(dir, "server.xml"), "<?xml version=\"1.0\"?>\n<ServerSettings><name>File Server</name><description>From a file</description>"
			+ "<level>test</level><password></password><points>10</points><port>" + filePort + "</port><lanOnly>true</lanOnly></ServerSettings>");
		Start("fromfile", "host.dll", dir, "-batchmode", "-settingsFile", "server.xml");
		master.Expect("registered 'File Server' (" + Version + ") at 127.0.0.1:" + filePort);

		// a missing name or description: the error, then the program quits
		GameProcess nameless = Game("nameless", GameProcess.FreePort(), "-batchmode", "-desc", "D", "-level", "test");
		GameProcess nodesc = Game("nodesc", GameProcess.FreePort(), "-batchmode", "-name", "N", "-level", "test");
		nameless.Expect("[Error] Invlaid game name provided.");
		nodesc.Expect("[Error] Invlaid game description provided.");
		Assert.True(nameless.WaitExit() && nodesc.WaitExit());
		// (a missing or unknown -level keeps the game's default level ./Levels/test.lvl, so "Invlaid level provided." can't happen)
	}

	[Fact]
	public void JoinFromPanel_OthersSeeIt_LeaveAndKill()
	{
		int port = GameProcess.FreePort();
		GameProcess server = Headless(port, "Join Game", "-pass", "pw");

		GameProcess alice = Game("Alice", GameProcess.FreePort()).ToMenu();
		JoinFromPanel(alice, "GameRow(Clone)", "wrong", "Blue");
		alice.Expect("Failed to connect to server: InvalidPassword");
		alice.Expect("Retrying connection to: ");	// one retry, which runs to its own answer
		alice.Expect("Failed to connect to server: InvalidPassword");
		alice.Send("wait 1", "screen");
		alice.Expect("MessageLabel: A Connection Error Occured: InvalidPassword");
		Assert.Equal(0, server.Count("has joined the game"));

		alice.Send("click CloseMessageButton");
		JoinFromPanel(alice, "GameRow(Clone)", "pw", "Blue");
		server.Expect("1 has joined the game.");
		alice.Send("wait 1", "where Avatar(Clone)");
		alice.Expect("[where] Avatar(Clone): position 0 -20 57.37");	// the blue spawn
		Assert.Contains("Team: Blue, State: Player", server.Console("PrintPlayerInfo", "====="));

		GameProcess bob = Game("Bob", GameProcess.FreePort()).ToMenu();
		JoinFromPanel(bob, "GameRow(Clone)", "pw", "Red");
		server.Expect("2 has joined the game.");
		alice.Send("wait 0.5");
		string seen = alice.Console("PrintPlayerInfo", "=====");
		Assert.Contains("Team: Red, State: Player, Controlling Player: False", seen);
		Assert.Contains("Team: Blue, State: Player, Controlling Player: True", seen);

		// Bob exits to the menu: the server cleans up, Alice is told
		bob.Send("key Escape", "click ExitToMenuButton", "wait 1", "where HostButton");
		bob.Expect("[where] HostButton", " active");
		server.Expect("Clean up after player 2");
		alice.Send("wait 0.5");
		seen = alice.Console("PrintPlayerInfo", "=====");
		Assert.DoesNotContain("Team: Red", seen);
		master.Expect("updated 'Join Game'", "players 2/17");

		// Alice's process dies: the server cleans up
		alice.Dispose();
		server.Expect("Clean up after player 1");
		master.Expect("updated 'Join Game'", "players 1/17");
	}

	[Fact]
	public void ServerSilentOrGone_ClientShowsErrorInMenu()
	{
		int port = GameProcess.FreePort();
		GameProcess server = Headless(port, "Drop Game");
		GameProcess client = Game("Alice", GameProcess.FreePort()).ToMenu();
		JoinFromPanel(client, "GameRow(Clone)", "", "Random");
		server.Expect("1 has joined the game.");

		// nothing heard for 7 s while playing: the client disconnects with an error
		client.Send("wait 1", "where Avatar(Clone)");
		client.Expect("[where] Avatar(Clone)", " active");
		server.Signal("STOP");
		client.Expect("An Unknown error occured, did not recive any net message");
		server.Signal("CONT");
		client.Send("wait 1", "screen");
		client.Expect("MessageLabel: Sorry, an unknown error occured.");
		server.Expect("Clean up after player 1");

		// the server's process dies: lost connection
		client.Send("click CloseMessageButton");
		JoinFromPanel(client, "GameRow(Clone)", "", "Random");
		server.Expect("2 has joined the game.");
		server.Signal("KILL");
		client.Expect("Disconnected from server: LostConnection");
		client.Send("wait 1", "screen", "where MenuRoot");
		client.Expect("MessageLabel: Disconnected from server: LostConnection");
		client.Expect("[where] MenuRoot", " active");	// back in the menu (the prompt hides its buttons)
		master.Expect("removed 'Drop Game'");
	}

	[Fact]
	public void NetworkConsoleCommands_ConnectAndInfo()
	{
		const int port = 8888;	// the Connect command's fixed port
		for (int i = 0; i < 60 && !GameProcess.PortFree(port); i++) Thread.Sleep(1000);
		Assert.True(GameProcess.PortFree(port), "port 8888 (used by the Connect command) stays taken on this machine");
		GameProcess server = Headless(port, "Console Game");
		GameProcess client = Game("Carol", GameProcess.FreePort()).ToMenu();

		Assert.Contains("No connection(s) initialised.", client.Console("GetNetInfo", "No connection"));
		client.Console("Connect 127.0.0.1", "Connecting to server");
		server.Expect("1 has joined the game.");
		client.Expect("Connected to server");
		client.Send("wait 1");
		string info = client.Console("GetNetInfo", "Game Comment");
		Assert.Contains("Currently connected to network server:", info);
		Assert.Contains("Server Address: 127.0.0.1:8888", info);
		Assert.Contains("Team: ", client.Console("PrintPlayerInfo", "====="));
		Assert.Contains("Network version string: " + Version, client.Console("GetNetworkVersion", "Network version"));
		Assert.Contains("Maximum number of messages in queue: 0", client.Console("GetNetMaxMessages", "Maximum number"));
		string players = server.Console("PrintPlayerInfo", "=====");
		Assert.Contains("State: Player, Controlling Player: False", players);
		Assert.Contains("Address: 127.0.0.1:", players);
	}

	[Fact]
	public void JoinList_OnlySameVersionWithTwoFreeSlots()
	{
		// registrations straight to the master server (one per connection): the join panel filters them
		foreach ((string name, string type, int connected) in new[] { ("Open", Version, 15), ("Almost Full", Version, 16), ("Old Version", "0.9.15.0", 1) })
		{
			var tcp = new TcpClient("127.0.0.1", masterPort);
			owned.Add(tcp);
			byte[] line = Encoding.UTF8.GetBytes("{\"op\":\"register\",\"gameType\":\"" + type + "\",\"gameName\":\"" + name + "\",\"comment\":\"d;test\",\"port\":1,"
				+ "\"playerLimit\":17,\"connectedPlayers\":" + connected + ",\"passwordProtected\":false,\"guid\":\"" + name + "\"}\n");
			tcp.GetStream().Write(line, 0, line.Length);
			master.Expect("registered '" + name + "'");
		}
		GameProcess client = Game("Alice", GameProcess.FreePort()).ToMenu();
		client.Send("click JoinButton", "wait 3", "screen", "where JoinBackButton");
		string list = client.Until("[where] JoinBackButton");
		Assert.Contains("GameName: Open", list);
		Assert.Contains("Players: 14 of 16", list);	// two slots free: listed
		Assert.DoesNotContain("Almost Full", list);	// one slot free: not listed
		Assert.DoesNotContain("Old Version", list);	// another game type
	}
}

/// <summary>The server's and the message queue's rules behind joining and leaving, in this process.</summary>
public class NetworkRulesTests : GameTest
{
	[Fact]
	public void CleanUpAfterALeavingPlayerDropsOnlyThatPlayersMessages()
	{
		NetworkController net = null;
		Scene(() => net = new GameObject("Net").AddComponent<NetworkController>());
		NetworkViewID leaving = Network.AllocateViewID(), staying = Network.AllocateViewID();
		var server = new NetworkPlayer(0);
		net.EnqueueMessage(new NetMessage(NetMessageID.AvatarLaunchSwap, 1.0, leaving, server));
		net.EnqueueMessage(new NetMessage(NetMessageID.AvatarLaunchSwap, 2.0, staying, server));
		net.CleanMessageQueue(leaving, new NetworkMessageInfo { sender = server });
		var queue = Get<PriorityQueue>(net, "netMessages");
		Assert.Equal(1, queue.Count);
		Assert.Equal(staying, ((NetMessage)queue.Dequeue()).netViewID);
	}

	[Fact]
	public void GameStateReachesANewcomerWhileAnotherPlayerHasNoAvatarYet()
	{
		MainScene();
		ServerController server = ServerController.Instance;
		server.GameName = "Game";
		server.GameComment = "Fun";
		server.StartServer();
		Frames(2);

		// two players connect; the first has not asked to join yet (no avatar) when the second asks for the game state
		server.gameObject.SendMessage("OnPlayerConnected", new NetworkPlayer(1));
		server.gameObject.SendMessage("OnPlayerConnected", new NetworkPlayer(2));
		MethodInfo request = typeof(ServerController).GetMethod("RequestForGameState", BindingFlags.Instance | BindingFlags.NonPublic);
		Assert.Null(Record.Exception(() => request.Invoke(server, new object[] { "Bob", new NetworkMessageInfo { sender = new NetworkPlayer(2) } })));
		Assert.Equal(PlayerState.Spectator, GameController.Instance.LookUpPlayer(new NetworkPlayer(2)).playerState);
	}
}
