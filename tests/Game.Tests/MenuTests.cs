/*
 * End-to-end tests that start the game in GameTest's fresh working directory and drive its menus
 * through the same inputs a host sends. Key presses go both to Input and to GUIHost, and clicks
 * are OnClick messages to named objects. Printed output is captured by temporarily swapping
 * Console.Out. Assertions read active objects, widget values, GUIHost screen lines, the saved
 * Settings.xml and printed log or audio lines. Because the engine, Input, Console and the working
 * directory are all process-wide, these tests depend on the assembly's disabled test
 * parallelization.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>The menus, prompts, settings, sound, debug console and version check, driven as the host's commands drive them.</summary>
public class MenuTests : GameTest
{

	/// <summary>
	/// Destroys every scene object and resets the engine, but leaves the working directory and its
	/// files in place. A following StartGame therefore finds the Settings.xml written earlier and
	/// does not overwrite it.
	/// </summary>
	static void Quit()
	{
		foreach (GameObject go in Engine.SceneObjects()) Object.DestroyImmediate(go);
		Engine.Reset();
	}

	/// <summary>Starts the game and skips the splash with Space once the level list is loaded.</summary>
	static void StartMenu()
	{
		StartGame();
		PersistentData pd = Object.FindObjectOfType<PersistentData>();
		// Waits at most 500 × 10 ms of real time while stepping 1 ms frames. The game clock then
		// advances at most 0.5 s, which keeps the splash from switching scenes on its own timer
		// before Space is pressed.
		for (int i = 0; i < 500 && !pd.LevelMetaDataLoaded; i++) { Thread.Sleep(10); Frames(1, 0.001f); }
		Press(KeyCode.Space, ' ');
		Assert.Equal(1, Application.loadedLevel);
	}

	/// <summary>
	/// The test level's name element: the expected display name in the level list and the name of
	/// its entry object in the host panel.
	/// </summary>
	static string LevelName() { return XDocument.Load("Levels/test.lvl").Root.Element("name").Value; }

	/// <summary>`key K`: held for one frame, then released for one frame.</summary>
	static void Press(KeyCode key, char character = '\0')
	{
		// Each press is sent to Input, for code that polls keys, and to GUIHost as a key event
		// with its character, for GUI text fields. The separate release frame lets both GetKeyDown
		// and GetKeyUp transitions be seen.
		Input.Set("key:" + key, true); GUIHost.Key(key, character); Frames(1);
		Input.Set("key:" + key, false); GUIHost.KeyUp(key); Frames(1);
	}

	/// <summary>`type text`.</summary>
	static void Type(string text) { foreach (char c in text) GUIHost.Key(KeyCode.None, c); Frames(1); }

	/// <summary>`click name`: OnClick to every component of the active object (as UICamera sends it), the mouse then rests on it.</summary>
	static void Click(string name)
	{
		// A missing or inactive object fails here with its name, not later with a null reference.
		GameObject go = GameObject.Find(name);
		Assert.True(go != null, "no active object " + name);
		go.SendMessage("OnClick");
		// The tooltip message afterwards imitates the mouse resting on the object, which the
		// website test relies on to read UITooltip.text.
		go.SendMessage("OnTooltip", true);
		Frames(1);
	}

	/// <summary>
	/// GameObject.Find returns null for a missing object, so this throws a NullReferenceException
	/// rather than returning null.
	/// </summary>
	static T Widget<T>(string name) where T : Component { return GameObject.Find(name).GetComponent<T>(); }
	static bool Active(string name) { return GameObject.Find(name) != null; }
	static bool Shows(string text) { return GUIHost.Screen().Any(line => line.Contains(text)); }

	/// <summary>What the game prints while <paramref name="run"/> runs (log, [Audio], [OpenURL]).</summary>
	static string Output(Action run)
	{
		// The stub's log writer and OpenURL both print with Console.WriteLine, so redirecting
		// Console.Out captures them. The finally block restores the console even when an assertion
		// inside run throws.
		TextWriter old = Console.Out;
		var output = new StringWriter();
		Console.SetOut(output);
		try { run(); } finally { Console.SetOut(old); }
		return output.ToString();
	}

	[Fact]
	public void SplashLoadsTheLevelListThenTheMenuAfterFiveSeconds()
	{
		StartGame();
		// 240 frames × 0.02 s = 4.8 s keeps the splash; 20 more reach 5.2 s, past the five-second
		// switch to scene 1.
		Frames(240, 0.02f);
		Assert.Equal(0, Application.loadedLevel);
		Frames(20, 0.02f);
		Assert.Equal(1, Application.loadedLevel);
		Frames(1);
		PersistentData pd = Object.FindObjectOfType<PersistentData>();
		Assert.True(pd.LevelMetaDataLoaded);
		// Single holds because the Levels folder is fresh for each test and StartGame copies only
		// test.lvl into it.
		Assert.Equal(LevelName(), pd.LevelMetaDataList.Single().displayName);
		Assert.True(Active("HostButton") && Active("JoinButton") && Active("SettingsButton"));
		Assert.Contains("[label] S.W.A.P version: 0.9.16.0", GUIHost.Screen());
	}

	[Fact]
	public void SpaceSkipsTheSplashOnceTheLevelListIsLoaded()
	{
		StartMenu();
		Assert.True(Time.time < 1f && Active("MainMenuButtons"));
		Assert.Contains("[label] S.W.A.P version: 0.9.16.0", GUIHost.Screen());
	}

	[Fact]
	public void AppliedSettingsAreSavedReachTheAudioAndComeBackAfterARestart()
	{
		StartMenu();
		Click("SettingsButton");
		// The slider's 1 is expected to be saved as mouseSensitivity 3.5. Setting InvertY to true
		// is expected as invertY -1, while invertX keeps 1.
		Widget<UISlider>("MouseSensitivitySlider").value = 1f;     // 3.5 on the slider's scale, the top of the settings' range
		Widget<UIToggle>("InvertYToggle").value = true;
		Widget<UIToggle>("GibsToggle").value = false;
		Widget<UISlider>("MusicVolumeSlider").value = 0.25f;
		Widget<UISlider>("AnnouncementVolumeSlider").value = 0.75f;
		// A remote gain slider at 1 is expected as vcRemoteGain 2 in the file and as
		// USpeaker.RemoteGain 2.
		Widget<UISlider>("RemoteGainSlider").value = 1f;
		Widget<UIPopupList>("BandModePopup").value = "Wide";
		Click("ApplyButton");

		string saved = File.ReadAllText("Settings.xml");
		foreach (string value in new[] { "<invertX>1</invertX>", "<invertY>-1</invertY>", "<mouseSensitivity>3.5</mouseSensitivity>",
			"<gibsEnabled>false</gibsEnabled>", "<musicVolume>0.25</musicVolume>", "<announcementVolume>0.75</announcementVolume>",
			"<vcRemoteGain>2</vcRemoteGain>", "<vcBandwidth>Wide</vcBandwidth>" })
			Assert.Contains(value, saved);
		Assert.Equal(0.25f, GameObject.Find("AudioController").GetComponent<AudioSource>().volume);
		Assert.Equal(0.75f, GameObject.Find("Announcer").GetComponent<AudioSource>().volume);
		Assert.Equal(2f, USpeaker.RemoteGain);

		// Simulates a restart. StartMenu then reloads the applied values from the Settings.xml
		// saved above.
		Quit();
		StartMenu();
		Assert.Equal(0.25f, GameObject.Find("AudioController").GetComponent<AudioSource>().volume);
		Click("SettingsButton");
		Assert.True(Widget<UIToggle>("InvertYToggle").value);
		Assert.False(Widget<UIToggle>("GibsToggle").value);
		Assert.Equal(1f, Widget<UISlider>("MouseSensitivitySlider").value);
		Assert.Equal("Wide", Widget<UIPopupList>("BandModePopup").value);
	}

	[Fact]
	public void JoiningWithoutANameShowsAPromptThatClosesBackToTheMenu()
	{
		StartMenu();
		Click("JoinButton");
		Click("JoinGameButton");
		Frames(1);
		Assert.True(Active("MessagePrompt") && !Active("MainMenu2D"));
		Assert.Equal("Please provide a player name.", Widget<UILabel>("MessageLabel").text);
		Click("CloseMessageButton");
		Assert.True(!Active("MessagePrompt") && Active("MainMenu2D") && Active("JoinPanel"));
	}

	[Fact]
	public void ANewerVersionShowsANoticeThatLaterClears()
	{
		File.WriteAllText("Version.ver", "0.10.0.0");
		StartMenu();
		// Polls up to 200 times, sleeping 10 ms and running one frame each time, until the prompt
		// appears; the prompt is not active after StartMenu alone.
		for (int i = 0; i < 200 && !Active("NewVersionPrompt"); i++) { Thread.Sleep(10); Frames(1); }
		Assert.Contains("(v0.10.0.0)", Widget<UILabel>("NewVersionLabel").text);
		Assert.False(Active("MainMenu2D"));
		Click("LaterButton");
		Frames(5);
		Assert.True(!Active("NewVersionPrompt") && Active("MainMenuButtons"));
		Assert.Equal("", Object.FindObjectOfType<PersistentData>().NewVersionMessage);
	}

	[Theory]
	[InlineData("0.9.15.9", null)]
	[InlineData("0.8.17.0", null)]	// a lower minor number with a higher patch number is older
	[InlineData("0.9.x.0", "One or more version strings were invalid")]
	[InlineData(null, "Running latest swap version")]
	public void AnOlderInvalidOrMissingVersionFileSetsNoNotice(string version, string logged)
	{
		if (version != null) File.WriteAllText("Version.ver", version);
		// StartMenu runs inside Output so that lines logged by the version check during startup
		// are captured. The sleep and extra frames give the check time to finish before the
		// absence of a notice is asserted.
		string output = Output(() => { StartMenu(); Thread.Sleep(200); Frames(10); });
		if (logged != null) Assert.Contains(logged, output);
		Assert.Equal("", Object.FindObjectOfType<PersistentData>().NewVersionMessage);
		Assert.False(Active("NewVersionPrompt"));
	}

	/// <summary>Host panel: the test level, a name and description, spectating or not, LAN only; started, the menu closes.</summary>
	static void HostFromMenu(bool spectator)
	{
		Click("HostButton");
		Click("ContinueButton");
		Click(LevelName());
		Widget<UIInput>("GameNameInput").value = "Game";
		Widget<UIInput>("DescriptionInput").value = "Fun";
		Widget<UIToggle>("SpectatorToggle").value = spectator;
		Widget<UIToggle>("LanOnlyToggle").value = true;
		Click("StartServerButton");
		// 50 frames × 0.02 s = 1 s of game time for the server to start and the menu to close
		// before the check.
		Frames(50);
		Assert.True(Network.isServer && MenuController.Instance.MenuState == MenuState.None);
	}

	[Fact]
	public void EscapeInAHostedGamePausesAndResumeGoesBackToPlay()
	{
		StartMenu();
		HostFromMenu(true);
		Assert.True(!Screen.showCursor && Screen.lockCursor);
		Assert.StartsWith("game-music-", GameObject.Find("AudioController").GetComponent<AudioSource>().clip.name);

		Press(KeyCode.Escape);
		Frames(1);  // the cursor follows the menu state on the next frame
		Assert.True(Active("PausePanel") && Screen.showCursor && !Screen.lockCursor);
		Click("ResumeButton");
		Frames(1);
		Assert.True(!Active("PausePanel") && !Screen.showCursor && Screen.lockCursor);

		// exit shuts the server down and brings the menu back; hosting again without spectating puts the camera over the field
		Press(KeyCode.Escape);
		Click("ExitToMenuButton");
		Frames(2);
		Assert.True(!Network.isServer && Active("MainMenuButtons"));
		HostFromMenu(false);
		Camera camera = GameController.Instance.MainCamera.camera;
		GameObject[] spawns = GameObject.FindGameObjectsWithTag("SpawnPoint");
		// The checks below need each spawn in front of the camera (z > 0) and within the 1280 ×
		// 720 screen the stub reports.
		Assert.Equal(2, spawns.Length);	// the red and the blue spawn, at the field's two ends
		foreach (GameObject spawn in spawns)
		{
			Vector3 seen = camera.WorldToScreenPoint(spawn.transform.position);
			Assert.True(seen.z > 0 && seen.x >= 0 && seen.x <= Screen.width && seen.y >= 0 && seen.y <= Screen.height, spawn.name + " not seen: " + seen);
		}
	}

	[Fact]
	public void MenuMusicLoopsAndAnnouncementsKeepTheirCooldowns()
	{
		StartMenu();
		AudioSource music = GameObject.Find("AudioController").GetComponent<AudioSource>();
		// Runs 100 s of game time (200 frames × 0.5 s) before checking that the menu clip is still
		// playing and set to loop.
		Frames(200, 0.5f);
		Assert.True(music.clip.name == "menu-music" && music.loop && music.isPlaying);

		AudioSource announcer = GameObject.Find("Announcer").GetComponent<AudioSource>();
		AudioSource redCheering = GameObject.Find("RedCheering").GetComponent<AudioSource>();
		string output = Output(() =>
		{
			AudioController.Instance.PlayAnnouncement(AnnouncementTypes.Score, Team.Red);
			Frames(150, 0.02f);     // 3 s: the announcer is free, the 10 s cooldown is not over
			AudioController.Instance.PlayAnnouncement(AnnouncementTypes.Score, Team.Red);
			AudioController.Instance.PlayAnnouncement(AnnouncementTypes.GameRestart, Team.Red);   // high priority: no cooldown
			// 400 frames × 0.02 s = 8 s, so the last Score call comes 11 s after the first, past
			// the 10 s cooldown.
			Frames(400, 0.02f);
			AudioController.Instance.PlayAnnouncement(AnnouncementTypes.Score, Team.Red);
		});
		// The three one-shots are the first Score, the GameRestart and the last Score; the second
		// Score, inside its cooldown, is dropped. Substring(8) strips the "[Audio] " prefix from
		// each printed line.
		Assert.Equal(3, announcer.oneShots);
		Assert.Equal(new[] { "announce-score-red", "announce-gamerestart-red", "announce-score-red" },
			output.Split('\n').Where(l => l.StartsWith("[Audio] announce")).Select(l => l.Substring(8).Trim()));
		Assert.Equal(3, redCheering.oneShots);   // team cheering starts whether or not the line plays
	}

	[Fact]
	public void InstructionsWrapCreditsScrollTooltipsShowAndTheLinkOpens()
	{
		StartMenu();
		Click("InstructionsButton");
		// Previous from the first page wraps to page 3; the two Next clicks then go from page 3 to
		// page 1 and on to page 2.
		Click("PreviousButton");
		Assert.True(Active("InstructionsPage3") && !Active("InstructionsPage1"));
		Click("NextButton");
		Click("NextButton");
		Assert.True(Active("InstructionsPage2") && !Active("InstructionsPage1") && !Active("InstructionsPage3"));
		Click("InstructionsBackButton");

		Click("CreditsButton");
		Transform credits = GameObject.Find("CreditsScrollView").transform;
		float start = credits.localPosition.y;
		// One second of frames should scroll the credits by 15 to 25 units. After reopening, the
		// position is expected back within 1 unit of the start.
		Frames(50, 0.02f);
		Assert.InRange(credits.localPosition.y - start, 15f, 25f);
		Click("CreditsBackButton");
		Click("CreditsButton");
		Assert.InRange(credits.localPosition.y - start, -0.01f, 1f);
		Click("CreditsBackButton");

		string output = Output(() => Click("WebsiteButton"));
		Assert.Equal("Visit the website", UITooltip.text);
		Assert.Contains("[OpenURL] www.studio.example\\swap", output);
	}

	[Fact]
	public void TheDebugConsoleRunsCommandsCompletesAndKeepsAHistory()
	{
		StartMenu();
		// The backquote character is passed along with the key, as typing it would.
		Press(KeyCode.BackQuote, '`');
		Assert.True(Shows("[box] Debug Console"));
		Type("Help");
		Press(KeyCode.Return);
		Assert.True(Shows("GetNetworkVersion -- Prints out the network version string."));
		Assert.True(Shows("NextTrack -- Plays a different music track."));
		Type("GetNetw");
		Press(KeyCode.Tab);
		Assert.Contains("[field 1] GetNetworkVersion", GUIHost.Screen());
		Press(KeyCode.Return);
		Assert.True(Shows("Network version string: 0.9.16.0"));
		// History goes back from the newest entry. Two Ups pass GetNetworkVersion and reach Help,
		// one Down returns to GetNetworkVersion, and a further Down leaves an empty field.
		// Assert.Contains on the screen lines needs an exact match, so "[field 1] " means the
		// field is empty.
		Press(KeyCode.UpArrow);
		Press(KeyCode.UpArrow);
		Assert.Contains("[field 1] Help", GUIHost.Screen());
		Press(KeyCode.DownArrow);
		Assert.Contains("[field 1] GetNetworkVersion", GUIHost.Screen());
		Press(KeyCode.DownArrow);
		Assert.Contains("[field 1] ", GUIHost.Screen());

		foreach (string[] run in new[] { new[] { "Microphones", "0: Stand-in Microphone" }, new[] { "GetNetMaxMessages", "Maximum number of messages in queue: 0" },
			new[] { "GetNetInfo", "No connection(s) initialised." }, new[] { "PrintPlayerInfo", "No players connected." }, new[] { "NextTrack", "Now playing Track: game-music-" } })
		{
			Type(run[0]);
			Press(KeyCode.Return);
			Assert.True(Shows(run[1]), run[0]);
		}
		Assert.Contains("[Audio] cheer-blue", Output(() => { Type("Cheer blue"); Press(KeyCode.Return); }));

		// End closes the console; after reopening it with the backquote, the Hide command is
		// checked to close it as well.
		Press(KeyCode.End);
		Assert.False(Shows("Debug Console"));
		Press(KeyCode.BackQuote, '`');
		Type("Hide");
		Press(KeyCode.Return);
		Assert.False(Shows("Debug Console"));
	}
}
