using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

/// <summary>Voice chat between two clients of a headless server on 127.0.0.1, seen in the listener's HUD
/// talker list. (The Microphones console command is covered by MenuTests.)</summary>
public class VoiceTests : IDisposable
{
	const string AliceTalking = "<color=#ff2000ff>Alice</color>";	// the HUD's line for a red talker named Alice
	readonly List<GameProcess> processes = new List<GameProcess>();
	readonly List<string> dirs = new List<string>();
	readonly int masterPort = GameProcess.FreePort();

	GameProcess Start(string name, string dll, string dir, params string[] args)
	{
		var p = new GameProcess(name, dll, dir, args);
		processes.Add(p);
		return p;
	}

	GameProcess Game(string name, int serverPort, params string[] args)
	{
		string dir = GameProcess.Home(masterPort, serverPort, name);
		dirs.Add(dir);
		// the players keep the game's default voice setting: push to talk (talk while the button is held)
		string settings = Path.Combine(dir, "Settings.xml");
		File.WriteAllText(settings, File.ReadAllText(settings).Replace("</Settings>", "<vcPushToTalk>true</vcPushToTalk></Settings>"));
		return Start(name, "host.dll", dir, args);
	}

	/// <summary>A client that joins the listed game on that team and waits until it plays.</summary>
	GameProcess Join(GameProcess server, string name, string team, int number)
	{
		GameProcess client = Game(name, GameProcess.FreePort()).ToMenu();
		client.Send("click JoinButton", "wait 3", "click GameRow(Clone)", "set TeamPopup " + team, "click JoinGameButton");
		server.Expect(number + " has joined the game.");
		client.Send("wait 1", "where Avatar(Clone)");
		client.Expect("[where] Avatar(Clone)", " active");
		return client;
	}

	/// <summary>The talker presses PushToTalk (held for 'hold' seconds, or pressed once); the listener's screens during the
	/// next 1.5 s. Returns once the talker has stopped (released, or pressed again in toggle mode) for 0.5 s.</summary>
	static string Listen(GameProcess talker, GameProcess listener, string hold, bool toggle = false)
	{
		talker.Send("button PushToTalk " + hold);
		for (int i = 0; i < 6; i++) listener.Send("wait 0.25", "screen");
		listener.Send("where Listened");
		string screens = listener.Until("[where] Listened");
		talker.Send(toggle ? "button PushToTalk" : "wait 0.1", "wait 0.5", "where Stopped");
		talker.Expect("[where] Stopped");
		return screens;
	}

	static string Hold(GameProcess talker, GameProcess listener) { return Listen(talker, listener, "1.5"); }

	public void Dispose()
	{
		foreach (GameProcess p in processes) p.Dispose();
		foreach (string d in dirs) try { Directory.Delete(d, true); } catch (IOException) { }
	}

	[Fact]
	public void PushToTalk_ReachesOtherClient_MuteAndTeamChannelFilter()
	{
		GameProcess master = Start("master", "MasterServer.dll", Path.GetTempPath(), masterPort.ToString());
		master.Expect("[MasterServer] listening on 127.0.0.1:" + masterPort);
		int port = GameProcess.FreePort();
		GameProcess server = Game("server", port, "-batchmode", "-name", "Voice Game", "-desc", "d", "-level", "test", "-port", port.ToString());
		master.Expect("registered 'Voice Game'");
		GameProcess alice = Join(server, "Alice", "Red", 1);
		GameProcess bob = Join(server, "Bob", "Blue", 2);

		// Alice holds push-to-talk: her frames reach Bob's copy of her speaker, which talks (Bob's HUD lists her)
		Assert.Contains(AliceTalking, Hold(alice, bob));
		// she has let go, nobody talks: nobody listed
		bob.Send("screen", "where Quiet");
		Assert.DoesNotContain("Alice</color>", bob.Until("[where] Quiet"));

		// Bob mutes voice: Alice's frames are dropped; unmuted, he hears her again
		bob.Send("button MuteVoice");
		Assert.DoesNotContain("Alice</color>", Hold(alice, bob));
		bob.Send("button MuteVoice");
		Assert.Contains(AliceTalking, Hold(alice, bob));

		// Alice switches to her team's channel: Bob (blue) no longer hears her (red); then back to everyone (heard below)
		alice.Send("button VoiceChatChanel");
		Assert.DoesNotContain("Alice</color>", Hold(alice, bob));
		alice.Send("button VoiceChatChanel");

		// turning the push-to-talk setting off (in-game settings, Apply) makes the button toggle: one press talks until the next
		alice.Send("key Escape", "click PauseSettingsButton", "set PushToTalkToggle false", "click ApplyButton", "click SettingsBackButton", "click ResumeButton");
		string toggled = Listen(alice, bob, "", true);
		Assert.Contains(AliceTalking, string.Concat(toggled.Split("> screen").Skip(4)));	// still talking 1 s and more after the press
		bob.Send("screen", "where Quiet");
		Assert.DoesNotContain("Alice</color>", bob.Until("[where] Quiet"));
	}
}
