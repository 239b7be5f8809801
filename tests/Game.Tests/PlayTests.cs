using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>Moving, swapping, melee, the virus round, traps and respawn, the scoreboard and HUD and the in-game console commands, played through the host's commands: a headless server (score limit 5),
/// Alice (red: spawns at z -57.37 facing +z) and Bob (blue: z 57.37 facing -z) on the test level. Positions come from `where MainCamera`
/// (the camera rides the player's own avatar, 1.5 above its feet); the first "Avatar(Clone)" on the server and on Bob's side is Alice's.</summary>
public class PlayTests : IClassFixture<PlayTests.Session>
{
	const float RedSpawn = -57.37f, BlueSpawn = 57.37f, EyeY = -18.5f, WalkSpeed = 8f, SprintSpeed = 14f;
	const float MouseGain = 0.5f;	// degrees of turn per unit of `axis Mouse X` in one frame (sensitivity 0.5, smoothing 1: the validated defaults)
	readonly GameProcess server, alice, bob;

	/// <summary>One match for every test: the master server, the headless server, Alice and Bob joined from the join panel.</summary>
	public sealed class Session : IDisposable
	{
		public readonly GameProcess Server, Alice, Bob;
		readonly List<GameProcess> all = new List<GameProcess>();
		readonly List<string> dirs = new List<string>();
		readonly int masterPort = GameProcess.FreePort();

		public Session()
		{
			GameProcess master = Add(new GameProcess("master", "MasterServer.dll", Path.GetTempPath(), masterPort.ToString()));
			master.Expect("listening on 127.0.0.1:" + masterPort);
			int port = GameProcess.FreePort();
			Server = Start("server", port, "-batchmode", "-name", "Play", "-desc", "Play tests", "-level", "test", "-port", port.ToString(), "-points", "5");
			Alice = Start("Alice", GameProcess.FreePort());
			Bob = Start("Bob", GameProcess.FreePort());
			master.Expect("registered 'Play'");
			Join(Alice.ToMenu(), "Red");
			Server.Expect("1 has joined the game.");
			Join(Bob.ToMenu(), "Blue");
			Server.Expect("2 has joined the game.");
		}

		GameProcess Add(GameProcess p) { all.Add(p); return p; }
		GameProcess Start(string name, int port, params string[] args) { dirs.Add(GameProcess.Home(masterPort, port, name)); return Add(new GameProcess(name, "host.dll", dirs[^1], args)); }

		/// <summary>Join panel: wait for the game's row, pick the team, join.</summary>
		static void Join(GameProcess p, string team)
		{
			p.Send("click JoinButton", "wait 2");
			for (int i = 0; i < 10 && !Line(p, "GameRow(Clone)").Contains(" active"); i++) p.Send("click RefreshButton", "wait 1");
			p.Send("click GameRow(Clone)", "set TeamPopup " + team, "click JoinGameButton");
		}

		public void Dispose()
		{
			foreach (GameProcess p in all) p.Dispose();
			foreach (string d in dirs) try { Directory.Delete(d, true); } catch (IOException) { }
		}
	}

	/// <summary>Each test starts with Alice and Bob alive at their spawns, facing the other end.</summary>
	public PlayTests(Session session)
	{
		server = session.Server; alice = session.Alice; bob = session.Bob;
		Home(alice, RedSpawn, 0); Home(bob, BlueSpawn, 180);
	}

	[Fact]
	public void MoveSprintJetpackAndLook_TheOthersSeeIt()
	{
		// look: the mouse turns the avatar a quarter turn; Bob sees it turned
		Face(alice, 90);
		Assert.InRange(Delta(Where(alice).Yaw, 90), -1, 1);
		WaitFor(bob, "Avatar(Clone)", a => Math.Abs(Delta(a.Yaw, 90)) < 2, 5);
		Face(alice, 0);

		// walk 1.5 s, then sprint 1.5 s: sprinting covers more ground; the server and Bob get the position from the state updates
		At start = Where(alice);
		alice.Send("button ForwardMove 1.5", "wait 1.8");
		At walked = Where(alice);
		alice.Send("button Sprint 1.5", "button ForwardMove 1.5", "wait 1.8");
		At sprinted = Where(alice);
		float walk = walked.Z - start.Z, sprint = sprinted.Z - walked.Z;
		Assert.InRange(walk, 7, 17);
		Assert.True(sprint > walk + 4, "walked " + walk + ", sprinted " + sprint);
		Assert.InRange(sprinted.X, -0.5f, 0.5f);
		WaitFor(server, "Avatar(Clone)", a => Near(a, sprinted.X, sprinted.Z, 0.3f), 5);
		WaitFor(bob, "Avatar(Clone)", a => Near(a, sprinted.X, sprinted.Z, 0.3f), 5);

		// the jetpack lifts and drains the battery (empty after about 3.4 s, kept low while held): a melee (Fire2, at nobody)
		// swings with a full battery, once in its 0.5 s cooldown, not after 4.5 s of jetpack
		string melees = Run(alice, "button Fire2", "button Fire2");
		Assert.Single(melees.Split('\n'), l => l.Contains("[Audio] avatar-melee"));
		alice.Send("button Jump 5", "wait 1");
		Assert.True(Where(alice).Y > sprinted.Y + 1, "the jetpack did not lift");
		Assert.DoesNotContain("avatar-melee", Run(alice, "wait 3.5", "button Fire2"));
		alice.Send("wait 1");	// Jump is let go before the next test
	}

	[Fact]
	public void SwapMissile_BothSidesSwapAvatars_AndCountIt()
	{
		// 60 apart, facing each other: in reach of the missile (40 a second for 2 s)
		Walk(alice, 0, -30, true); Walk(bob, 0, 30, true);
		Settle(alice, 0, -30); Settle(bob, 0, 30);
		Face(alice, 0); Face(bob, 180);

		// Alice fires at Bob: each now plays the other's avatar (the camera moves to the far side), on both sides, and both count it
		alice.Send("button Fire1");
		WaitFor(alice, "MainCamera", a => a.Z > 20, 6);
		WaitFor(bob, "MainCamera", a => a.Z < -20, 6);
		Assert.True(alice.Count("[Audio] avatar-swapped") > 0 && bob.Count("[Audio] avatar-swapped") > 0);
		foreach (GameProcess p in new[] { alice, bob })
		{
			string board = Scoreboard(p);
			Assert.Contains("Swapper:\n1\n", Side(board, "Red"));
			Assert.Contains("Swappee:\n1\n", Side(board, "Blue"));
		}

		// Bob, now in Alice's old avatar (still facing her), swaps back once the 1 s cooldown is over
		bob.Send("wait 1", "button Fire1");
		WaitFor(alice, "MainCamera", a => a.Z < -20, 6);
		WaitFor(bob, "MainCamera", a => a.Z > 20, 6);
		string after = Scoreboard(alice);
		foreach (string column in new[] { "Swapper:\n1\n", "Swappee:\n1\n" })
			Assert.True(Side(after, "Red").Contains(column) && Side(after, "Blue").Contains(column), column + after);
	}

	[Fact]
	public void Melee_PushesTheVictimAway()
	{
		// Bob comes up to Alice off the middle line (away from the virus)
		Walk(alice, 5, -22, true); Walk(bob, 5, -20.8f, true);
		At a = Settle(alice, 5, -22, 0.25f), b = Settle(bob, 5, -20.8f, 0.25f);
		Assert.True(Math.Abs(a.Z - b.Z) < 1.8f && Math.Abs(a.X - b.X) < 0.6f, a.Line + " / " + b.Line);
		int effects = alice.Count("[Audio] avatar-melee");

		// the server checks the range and pushes Alice away from Bob (towards -z); the others see the attack
		bob.Send("button Fire2");
		At pushed = WaitFor(alice, "MainCamera", v => v.Z < a.Z - 1, 5);
		Assert.InRange(pushed.X - a.X, -0.5f, 0.5f);
		WaitFor(server, "Avatar(Clone)", v => v.Z < a.Z - 1, 5);
		Assert.True(alice.Count("[Audio] avatar-melee") > effects, "no melee effect on Alice's side");
	}

	[Fact]
	public void Virus_PickedUpCarriedAndScored_TheRoundEndsAndRestarts()
	{
		for (int score = 1; score <= 5; score++)
		{
			// Alice runs into the virus: in her hand on her side, in her avatar's hand for Bob and the server
			GoTo(alice, 0, 0, true, 1f);
			WaitFor(alice, "VirusAvatar(Clone)", l => l.Contains("under VirusHoldingHand"), 5);
			if (score == 1)
				foreach (GameProcess p in new[] { bob, server })
					WaitFor(p, "VirusAvatar(Clone)", l => l.Contains("under RemoteVirusHoldingHand"), 5);

			// carried into her team's score point (on foot if the battery ran out): red scores, the virus goes back to its pickup
			// point, the HUD shows blue 0, red N
			Walk(alice, 0, -38.24f, true);
			for (int i = 0; !Eventually(alice, "VirusAvatar(Clone)", l => l.Contains("under VirusPickupPoint"), 2); i++)
			{
				Assert.True(i < 3, "no score " + score + ": " + Where(alice).Line);
				Walk(alice, 0, -38.24f);
			}
			if (score < 5) Assert.Contains("[label] 0\n[screen] [label] " + score + "\n", Run(alice, "screen"));
		}
		// the score limit: announced on both sides (as were the first score and the match point); the round ends
		bob.Expect("[Audio] announce-victory-red");
		foreach (string type in new[] { "score", "matchpoint", "victory" })
			Assert.True(alice.Count("[Audio] announce-" + type + "-red") > 0, "no " + type + " announcement");

		// after 5 s the end of round shows the score table by itself; after 30 s the round restarts: scores 0, all at the start
		Assert.Contains("Score:\n5\n", Side(Run(alice, "wait 6", "screen"), "Red"));
		alice.Expect("[Audio] announce-gamerestart-red");
		Assert.Contains("[label] 0\n[screen] [label] 0\n", Run(alice, "wait 0.5", "screen"));
		WaitFor(alice, "MainCamera", v => Near(v, 0, RedSpawn, 0.3f), 5);
		foreach (GameProcess p in new[] { alice, bob, server })
			WaitFor(p, "VirusAvatar(Clone)", l => l.Contains("under VirusPickupPoint"), 5);
	}

	[Fact]
	public void JumpPadLifts_KillBoxKills_RespawnAtTheTeamSpawnAfterFiveSeconds()
	{
		// Alice walks to the trap lane and onto the jump pad, which throws her up; Bob goes round to the middle of the lane
		Walk(alice, -33.12f, -52, true); Walk(bob, 0, 12, true);
		Settle(alice, -33.12f, -52); Settle(bob, 0, 12);
		Walk(alice, -33.12f, -40); Walk(bob, -33.12f, 12, true);
		At lifted = Where(alice);
		Assert.True(lifted.Y > EyeY + 2, "the jump pad did not lift: " + lifted.Line);
		Settle(bob, -33.12f, 12);

		// Bob walks on over the push and laser traps into the kill box's pit: the server kills him; he respawns 5 s later at the blue spawn
		Face(bob, 0);
		bob.Send("button ForwardMove 6");	// (no wait: `where` follows him as he walks)
		WaitFor(bob, "MainCamera", v => v.Y < -9000, 15);
		var clock = Stopwatch.StartNew();
		At back = WaitFor(bob, "MainCamera", v => v.Y > -100, 10);
		Assert.InRange(clock.Elapsed.TotalSeconds, 4, 9);	// 5 s of game time (slow frames stretch it)
		Assert.True(Near(back, 0, BlueSpawn, 0.3f), back.Line);
		// the others were told: Alice's scoreboard counts Bob's death
		Assert.Contains("Deaths:\n1\n", Side(Scoreboard(alice), "Blue"));
	}

	[Fact]
	public void ScoreboardOnTab_HudScoresAndCrosshairName()
	{
		// HUD: both scores; the crosshair (Alice faces Bob down the middle line) names Bob; no table without Tab
		string hud = Run(alice, "wait 0.3", "screen");
		Assert.Contains("[label] Bob\n", hud);
		Assert.Contains("[label] 0\n[screen] [label] 0\n", hud);
		Assert.DoesNotContain("Red Team: ", hud);

		// Tab: a table per team with name, score, deaths, swaps, steals and ping, on both sides
		foreach (GameProcess p in new[] { alice, bob })
		{
			string board = Scoreboard(p), blue = Side(board, "Blue"), red = Side(board, "Red");
			Assert.Contains("Name:\nBob\n", blue);
			Assert.Contains("Name:\nAlice\n", red);
			foreach (string column in new[] { "Score:\n0\n", "Deaths:\n", "Swapper:\n", "Swappee:\n", "Steals:\n0\n", "Ping:\n" })
				Assert.True(blue.Contains(column) && red.Contains(column), column + board);
		}
	}

	[Fact]
	public void ConsoleCommands_ReSpawnRespawnVirusCheerNextTrack()
	{
		// Alice takes the virus; ReSpawn puts her (and it) back at her spawn
		GoTo(alice, 0, 0, true);
		WaitFor(alice, "VirusAvatar(Clone)", l => l.Contains("under VirusHoldingHand"), 5);
		Command(alice, "ReSpawn");
		WaitFor(alice, "MainCamera", v => Near(v, 0, RedSpawn, 0.3f), 5);

		// RespawnVirus on the server: the virus is back at its pickup point on every side
		Command(server, "RespawnVirus");
		foreach (GameProcess p in new[] { server, alice, bob })
			WaitFor(p, "VirusAvatar(Clone)", l => l.Contains("under VirusPickupPoint"), 5);

		// Cheer red: the red crowd only; Cheer: both crowds
		Command(alice, "Cheer red");
		string cheer = Run(alice);
		Assert.True(cheer.Contains("[Audio] cheer-red-") && !cheer.Contains("cheer-blue"), cheer);
		Command(alice, "Cheer");
		cheer = Run(alice);
		Assert.True(cheer.Contains("[Audio] cheer-red-") && cheer.Contains("[Audio] cheer-blue-"), cheer);

		// NextTrack: the console says which game track plays now
		Assert.Contains("Now playing Track: game-music-", Run(alice, "key BackQuote", "type NextTrack", "key Return", "screen", "key End"));
	}

	// ---- playing ----

	public record struct At(float X, float Y, float Z, float Yaw, string Line);

	static string Line(GameProcess p, string name) { p.Send("where " + name); return p.Expect("[where] " + name + ":"); }
	static At Where(GameProcess p, string name = "MainCamera") { return Parse(Line(p, name)); }

	static At Parse(string line)
	{
		Match m = Regex.Match(line, @"position (\S+) (\S+) (\S+), rotation \S+ (\S+) ");
		Assert.True(m.Success, line);
		float N(int i) => float.Parse(m.Groups[i].Value, CultureInfo.InvariantCulture);
		return new At(N(1), N(2), N(3), N(4), line);
	}

	/// <summary>Runs the commands; returns what the program printed up to their end.</summary>
	static string Run(GameProcess p, params string[] commands) { p.Send(commands).Send("where HUD"); return p.Until("[where] HUD"); }
	/// <summary>Asks `where` every quarter second until the line is right.</summary>
	static bool Eventually(GameProcess p, string name, Func<string, bool> ok, double seconds)
	{
		for (var clock = Stopwatch.StartNew(); clock.Elapsed.TotalSeconds < seconds; p.Send("wait 0.25"))
			if (ok(Line(p, name))) return true;
		return false;
	}

	static string WaitFor(GameProcess p, string name, Func<string, bool> ok, double seconds)
	{
		string line = null;
		Assert.True(Eventually(p, name, l => ok(line = l), seconds), p.Name + ": still " + line);
		return line;
	}

	static At WaitFor(GameProcess p, string name, Func<At, bool> ok, double seconds) { return Parse(WaitFor(p, name, l => ok(Parse(l)), seconds)); }
	static bool Near(At a, float x, float z, float within) { return Math.Abs(a.X - x) <= within && Math.Abs(a.Z - z) <= within; }
	static float Delta(float from, float to) { return ((to - from) % 360 + 540) % 360 - 180; }
	static string F(float v) { return v.ToString("0.###", CultureInfo.InvariantCulture); }
	/// <summary>Turns the avatar to a heading (degrees from +z towards +x) with one frame of mouse movement.</summary>
	static void Face(GameProcess p, float yaw)
	{
		for (int i = 0; i < 3; i++)
		{
			float delta = Delta(Where(p).Yaw, yaw);
			if (Math.Abs(delta) < 0.5f) return;
			p.Send("axis Mouse X " + F(delta / MouseGain), "axis Mouse X 0");
		}
	}

	/// <summary>Faces the point and holds ForwardMove (and Sprint) for the time the distance takes; the program then waits that long.</summary>
	static void Walk(GameProcess p, float x, float z, bool sprint = false)
	{
		At at = Where(p);
		float dx = x - at.X, dz = z - at.Z;
		Face(p, (float)(Math.Atan2(dx, dz) * 180 / Math.PI));
		float time = (float)Math.Sqrt(dx * dx + dz * dz) / (sprint ? SprintSpeed : WalkSpeed);
		if (sprint) p.Send("button Sprint " + F(time));
		p.Send("button ForwardMove " + F(time), "wait " + F(time + 0.3f));
	}

	/// <summary>Short walks until the avatar stands at the point.</summary>
	static At Settle(GameProcess p, float x, float z, float within = 0.5f)
	{
		At at = Where(p);
		for (int i = 0; i < 4 && !Near(at, x, z, within); i++, at = Where(p)) Walk(p, x, z);
		Assert.True(Near(at, x, z, within), p.Name + " did not get to " + x + ", " + z + ": " + at.Line);
		return at;
	}

	static At GoTo(GameProcess p, float x, float z, bool sprint = false, float within = 0.5f) { Walk(p, x, z, sprint); return Settle(p, x, z, within); }
	/// <summary>Alive at the spawn (ReSpawn when elsewhere; it may pick the other team's spawn when the own one is taken), facing the heading.</summary>
	static void Home(GameProcess p, float spawnZ, float yaw)
	{
		bool AtSpawn(At a) => Near(a, 0, spawnZ, 0.3f) && Math.Abs(a.Y - EyeY) < 0.1f;
		At at = Where(p);
		for (int i = 0; i < 4 && !AtSpawn(at); i++, at = Where(p)) Command(p, "ReSpawn", "wait 0.5");
		Assert.True(AtSpawn(at), p.Name + " is not at the spawn: " + at.Line);
		Face(p, yaw);
	}

	/// <summary>Runs a debug console command: open, type, Return, close.</summary>
	static void Command(GameProcess p, string command, params string[] then) { p.Send("key BackQuote", "type " + command, "key Return", "key End").Send(then); }
	/// <summary>What the screen shows while Tab is held (long enough for a slow frame).</summary>
	static string Scoreboard(GameProcess p) { return Run(p, "key Tab 1.5", "wait 0.3", "screen"); }
	/// <summary>A team's part of the score table (blue is drawn first, then red).</summary>
	static string Side(string board, string team)
	{
		int blue = board.IndexOf("Blue Team: "), red = board.IndexOf("Red Team: ");
		Assert.True(blue >= 0 && red > blue, "no score table:\n" + board);
		return team == "Red" ? board.Substring(red) : board.Substring(blue, red - blue);
	}
}

/// <summary>Rules of play (state updates, the missile, the turbine) in this process, on the test level of the game's own scene 1: this process is a client that has been
/// given the level and two players (its own and another's), as ClientController's ReceiveGameState, JoinConfirmed and NewPlayerJoined set them up.</summary>
public class PlayRulesTests : GameTest
{
	GameController gc;

	void StartLevel()
	{
		MainScene();
		gc = GameController.Instance;
		gc.LevelController.Level.LevelXMLData = File.ReadAllText("Levels/test.lvl");
		gc.LevelController.Level.Load();
		gc.LevelController.InitGame();
		MenuController.Instance.MenuState = MenuState.None;
	}

	Avatar Join(Team team, bool controlling)
	{
		Player player = ((GameObject)Object.Instantiate(gc.playerPrefab)).GetComponent<Player>();
		player.PlayerID = Network.AllocateViewID();
		player.isControllingPlayer = controlling;
		player.playerState = PlayerState.Player;
		player.team = team;
		gc.RegisterPlayer(player, player.PlayerID, new NetworkPlayer(gc.GetPlayers().Count + 1));
		Avatar avatar = ((GameObject)Object.Instantiate(gc.avatarPrefab)).GetComponent<Avatar>();
		avatar.networkView.viewID = Network.AllocateViewID();
		gc.RegisterAvatar(avatar, player.PlayerID);
		player.Avatar = avatar;
		Frames(2);
		return avatar;
	}

	/// <summary>Puts the other player's avatar at the point, as its state updates do.</summary>
	static void Place(Avatar avatar, Vector3 at) { avatar.SetRealPos(at, Network.time); avatar.PopToRealTransform(); }
	static NetworkMessageInfo FromServer() { return new NetworkMessageInfo { sender = new NetworkPlayer(0), timestamp = Network.time + 1 }; }

	[Fact]
	public void StateUpdatesMoveTheOthersAvatars_NotTheOneThisPeerControls()
	{
		StartLevel();
		Avatar mine = Join(Team.Red, true), theirs = Join(Team.Blue, false);
		Vector3 mineAt = mine.transform.position, target = theirs.transform.position + new Vector3(3f, 0f, 0f);
		NetworkController.Instance.AvatarStateUpdate(theirs.networkView.viewID, target, 0f, 5f, FromServer());
		NetworkController.Instance.AvatarStateUpdate(mine.networkView.viewID, mineAt + new Vector3(3f, 0f, 0f), 0f, 5f, FromServer());
		Frames(25);
		Assert.True((theirs.transform.position - target).magnitude < 0.1f, theirs.transform.position.ToString());
		Assert.Equal(100f, mine.CurrentBattery);
		Assert.True((mine.transform.position - mineAt).magnitude < 0.5f, mine.transform.position.ToString());
	}

	[Fact]
	public void MissileFliesAtItsSpeedWhateverTheFrameRate_AndWithoutGibsStillEndsWithItsEffect()
	{
		StartLevel();
		Prefabs.Missile.GetComponent<MissileScript>().gibs = null;
		Join(Team.Red, true);
		Avatar theirs = Join(Team.Blue, false);
		Player shooter = gc.LookUpAvatarOwner(theirs);
		Vector3 start = new Vector3(0f, 100f, 0f);	// far above the avatars: nothing to home in on
		NetworkController.Instance.AvatarLaunchSwap(shooter.PlayerID, start, Quaternion.LookRotation(Vector3.right), FromServer());
		Frames(2, 0.01f);
		GameObject missile = theirs.Missile;
		Vector3 from = missile.transform.position;
		Frames(100, 0.01f);	// 1 s at 100 frames a second, 50 physics steps: 40 units at 40 a second
		Assert.Equal(40f, missile.transform.position.x - from.x, 0);
		Assert.Equal(start.y, missile.transform.position.y, 3);

		int sounds = missile.GetComponent<AudioSource>().oneShots;
		Frames(110, 0.01f);	// its 2 s lifetime is over: hidden, its death effect and sound play
		Assert.True(Get<GameObject>(missile.GetComponent<MissileScript>(), "deathEffectInstance").activeSelf);
		Assert.Equal(sounds + 1, missile.GetComponent<AudioSource>().oneShots);
	}

	[Fact]
	public void TurbinePullsByThePhysicsStepWhateverTheFrameRate()
	{
		StartLevel();
		Join(Team.Red, true);
		Avatar theirs = Join(Team.Blue, false);
		Place(theirs, Object.FindObjectOfType<TurbineTrap>().transform.parent.position + new Vector3(0f, 8f, 0f));	// flying over it
		Frames(10, 0.01f);
		float before = theirs.TurbineVel.y;
		Frames(50, 0.01f);	// 0.5 s at 100 frames a second: 25 physics steps pulling 15 a second each
		Assert.Equal(-7.5f, theirs.TurbineVel.y - before, 2);
	}
}
