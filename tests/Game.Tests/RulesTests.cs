/*
 * Unit tests that run the game's components in-process: each test builds objects inside Scene
 * callbacks from the GameTest base, sometimes lets a frame pass, then calls the component directly
 * and checks its state, reaching private fields by name through the base's Get and Set. They cover
 * the stats byte packing round trip, how loaded settings are clamped or reset and written back,
 * team choice by player counts and scores, the order of queued network messages, and building
 * tiles from a level file. Settings.xml and Levels/two.lvl are written by relative path, so they
 * land in the current working directory.
 */
using System.IO;
using PQueue;
using UnityEngine;
using Xunit;

public class RulesTests : GameTest
{
	[Fact]
	public void GameStatsSurvivePackingIntoBytes()
	{
		var stats = new GameStats { TimesScored = 3, Deaths = 4, Swapper = 5, Swappee = 6, StolenVirus = 7, Intercepts = 8 };
		byte[] bytes = GameStats.PackToBytes(stats);
		GameStats back = GameStats.UnpackFromBytes(bytes);
		// Six counters packed into 24 bytes means four bytes for each one.
		Assert.Equal(24, bytes.Length);
		Assert.Equal(new[] { 3, 4, 5, 6, 7, 8 }, new[] { back.TimesScored, back.Deaths, back.Swapper, back.Swappee, back.StolenVirus, back.Intercepts });
	}

	/// <summary>
	/// PersistentData gets its own scene and one frame before the GameController is added, whose
	/// defaultSettings are replaced here; the missing-file test reads its musicVolume of 0.5 back
	/// from these defaults.
	/// </summary>
	GameController SettingsScene()
	{
		GameController gc = null;
		Scene(() => new GameObject("PersistentData").AddComponent<PersistentData>());
		Frames(1);
		Scene(() =>
		{
			gc = new GameObject("GameController").AddComponent<GameController>();
			Set(gc, "defaultSettings", new GameController.Settings { mouseSensitivity = 1, mouseSmoothing = 2, musicVolume = 0.5f });
		});
		return gc;
	}

	[Fact]
	public void LoadedSettingsAreValidatedAndSavedBack()
	{
		// Every value is out of range: invertX 0.3 must become 1, invertY -5 must become -1,
		// sensitivity 10 and smoothing 0 must clamp to their limits, volume 2 to 1, port 70000 to
		// 7777, server port 0 to 8888 and gain 3 to its maximum.
		File.WriteAllText("Settings.xml", "<?xml version=\"1.0\"?><Settings><invertX>0.3</invertX><invertY>-5</invertY>"
			+ "<mouseSensitivity>10</mouseSensitivity><mouseSmoothing>0</mouseSmoothing><musicVolume>2</musicVolume>"
			+ "<masterServerAddress>127.0.0.1</masterServerAddress><masterServerPort>70000</masterServerPort><serverPort>0</serverPort>"
			+ "<vcRemoteGain>3</vcRemoteGain></Settings>");
		GameController gc = SettingsScene();
		var s = Get<GameController.Settings>(gc, "settings");
		Assert.Equal(1f, s.invertX);
		Assert.Equal(-1f, s.invertY);
		Assert.Equal(GameController.Settings.mouseSensitivityMax, s.mouseSensitivity);
		Assert.Equal(GameController.Settings.mouseSmoothingMin, s.mouseSmoothing);
		Assert.Equal(1f, s.musicVolume);
		Assert.Equal("127.0.0.1", s.masterServerAddress);
		Assert.Equal(7777, s.masterServerPort);
		Assert.Equal(8888, s.serverPort);
		Assert.Equal(GameController.Settings.vcGainMax, s.vcRemoteGain);

		// After the save, a fresh scene reloads the file: invertY 0.5 comes back as 1, volume 0.25
		// is kept, and the XML text holds the new volume.
		gc.InvertY = 0.5f;
		gc.MusicVolume = 0.25f;
		gc.SaveSettings();
		GameController again = SettingsScene();
		var t = Get<GameController.Settings>(again, "settings");
		Assert.Equal(1f, t.invertY);
		Assert.Equal(0.25f, t.musicVolume);
		Assert.Contains("<musicVolume>0.25</musicVolume>", File.ReadAllText("Settings.xml"));
	}

	[Fact]
	public void MissingSettingsFileFallsBackToTheDefaults()
	{
		GameController gc = SettingsScene();
		var s = Get<GameController.Settings>(gc, "settings");
		Assert.Equal(0.5f, s.musicVolume);
		Assert.Equal(8888, s.serverPort);
	}

	/// <summary>
	/// Each player's NetworkPlayer number is one more than the registered count, so numbers stay
	/// distinct across calls: two blues get 1 and 2, the next blue gets 3.
	/// </summary>
	static void AddPlayers(GameController gc, Team team, int count)
	{
		for (int i = 0; i < count; i++)
		{
			Player player = Engine.Prefab("player" + team + i, () => new GameObject("p")).AddComponent<Player>();
			player.team = team;
			gc.RegisterPlayer(player, Network.AllocateViewID(), new NetworkPlayer(gc.GetPlayers().Count + 1));
		}
	}

	[Fact]
	public void TeamChoiceBalancesTeamsAndScores()
	{
		GameController gc = null;
		Scene(() => { gc = new GameObject("GameController").AddComponent<GameController>(); gc.gameObject.AddComponent<LevelController>(); });
		LevelController level = gc.LevelController;

		AddPlayers(gc, Team.Blue, 2);
		Assert.Equal(Team.Red, gc.ChooseTeam(Team.NoTeam));
		Assert.Equal(Team.Blue, gc.ChooseTeam(Team.Blue));      // warm-up allows a difference of two
		AddPlayers(gc, Team.Blue, 1);
		Assert.Equal(Team.Red, gc.ChooseTeam(Team.Blue));       // ... but not three

		// Counts are now blue 3, red 2.
		AddPlayers(gc, Team.Red, 2);
		level.BlueScore = 1;                                   // a running game allows a difference of one
		Assert.Equal(Team.Blue, gc.ChooseTeam(Team.Blue));
		// Counts become 3 against 3, so only the scores decide: blue leads 6 to 0, then red leads
		// 7 to 6.
		AddPlayers(gc, Team.Red, 1);
		level.BlueScore = 6;                                   // and sends a winning side's newcomer to the loser
		Assert.Equal(Team.Red, gc.ChooseTeam(Team.Blue));
		level.RedScore = 7;
		Assert.Equal(Team.Blue, gc.ChooseTeam(Team.Blue));
		Assert.Equal(Team.Blue, gc.ChooseTeam(Team.NoTeam));      // equal teams: the losing or random side
	}

	[Fact]
	public void QueuedNetMessagesComeOutOldestFirst()
	{
		NetworkController net = null;
		Scene(() => net = new GameObject("Net").AddComponent<NetworkController>());
		// Messages are enqueued with times 5, 1, 3 and must dequeue by ascending timeSent.
		foreach (double sent in new[] { 5.0, 1.0, 3.0 })
			net.EnqueueMessage(new NetMessage(NetMessageID.KeepAlive, sent, NetworkViewID.unassigned, new NetworkPlayer(1)));
		var queue = Get<PriorityQueue>(net, "netMessages");
		Assert.Equal(new[] { 1.0, 3.0, 5.0 }, new[] { ((NetMessage)queue.Dequeue()).timeSent, ((NetMessage)queue.Dequeue()).timeSent, ((NetMessage)queue.Dequeue()).timeSent });
	}
}

public class LevelFileTests : GameTest
{
	[Fact]
	public void LevelFileLoadsItsTilesWithTheirPoses()
	{
		// The Unknown tile has no matching prefab, so only the Floor tile is expected; its posY of
		// 25 must end at y 5 and its rotY of 90 must be kept.
		File.WriteAllText("Levels/two.lvl", "<?xml version=\"1.0\"?>\n<Level><name>Two</name><gameType>CTV</gameType><noOfPlayers>2</noOfPlayers><description>d</description><HexTiles>"
			+ "<HexTile name=\"Floor\"><posX>1</posX><posY>25</posY><posZ>3</posZ><rotX>0</rotX><rotY>90</rotY><rotZ>0</rotZ></HexTile>"
			+ "<HexTile name=\"Unknown\"><posX>0</posX><posY>0</posY><posZ>0</posZ><rotX>0</rotX><rotY>0</rotY><rotZ>0</rotZ></HexTile>"
			+ "</HexTiles></Level>");
		GameObject floor = Engine.Prefab("Floor", () => new GameObject("Floor"));
		floor.AddComponent<LevelTileBase>().tileName = "Floor";
		Level level = null;
		Scene(() =>
		{
			// The floor prefab is the only entry in levelTiles, so it is the only tile name the
			// level can build.
			new GameObject("PersistentData").AddComponent<PersistentData>().levelTiles.Add(floor);
			level = new GameObject("Level").AddComponent<Level>();
		});
		Frames(1);
		level.LevelFile = "Levels/two.lvl";
		level.Load();

		LevelTileBase[] tiles = Object.FindObjectsOfType<LevelTileBase>();
		Assert.Equal("Two", level.LevelName);
		Assert.Single(tiles);
		Assert.Equal(new Vector3(1, 5, 3), tiles[0].transform.position);
		Assert.Equal(90f, tiles[0].transform.eulerAngles.y, 3);
		Assert.Equal("Floor", tiles[0].tileData.name);
	}
}
