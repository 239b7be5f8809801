/*
 * Draws the local player's in-game overlay with Unity's immediate-mode GUI: team scores, a border
 * tint, a battery bar, the crosshair, voice and chat indicators, scored and victory banners, a
 * fading swap flash, the name of the player under the crosshair, and a respawn countdown. Start
 * lays out the rectangles once from the screen size. Update turns game state into colours, strings
 * and timers held in fields, and OnGUI's draw methods use those fields on repaint. TeamScored,
 * EndRound and StartSwapEffect start timers that Update counts down and the draw methods test.
 */
using UnityEngine;
using System.Text;

public class HUD : MonoBehaviour
{
	public ObjectiveMarker objectiveMarker;
	Player controllingPlayer;
	public Texture hudBorder;
	/// <summary>
	/// The border tint; Update replaces it every frame with the local player's team colour.
	/// </summary>
	Color hudBorderColour = Color.white;

	public Texture swapEffectTex;

	public Texture voiceIconTex;
	public Texture voiceIconMutedTex;
	/// <summary>
	/// UpdateVoiceTex picks this between voiceIconTex and voiceIconMutedTex; Start seeds it with
	/// the unmuted icon.
	/// </summary>
	Texture currVoiceIconTex;
	Color voiceTexColor;

	public Texture batteryTex;
	Color batteryColor = Color.white;

	public Texture scoreBackground;
	public Texture crosshair;
	/// <summary>
	/// Size in pixels, not a screen fraction; Start centres it, so 64 on a 1920x1080 screen gives a
	/// rect at (928, 508).
	/// </summary>
	public int crosshairSize = 64;

	public float teamScoredDisplayTime = 5;		// How long the title will be showing for
	public float endOfRoundDisplayTime = 30;		// How long the end of round screen will be showing for
	public float swapEffectDuration = 1;

	public Texture2D redTeamScoredTex;
	public Texture2D blueTeamScoredTex;
	public Texture2D respawnBackgroundTex;

	/// <summary>
	/// TeamScored and EndRound both set this, so the scored banner and the victory banner read
	/// whichever of the two was called last.
	/// </summary>
	Team teamThatScored = Team.NoTeam;

	Rect respawnBackgroundRect;
	Rect respawnRect;
	public Texture blueTeamWinTex;
	public Texture redTeamWinTex;

	public GUIStyle ScoreGUIStyle;			// Style to use for the teams scores
	public GUIStyle IDFontGUIStyle;		// Style to use for showing the players name when the crosshair is over them
	public GUIStyle chatLogGUIStyle;		// Style to use for showing the chat log
	
	Rect fullScreenRect;
	Rect scoreBackgroundRect;				// The background that shows the scores.
	Rect blueScoreTextRect;				// The text that shows the blue teams score.
	Rect redScoreTextRect;					// The text that shows the red teams score.
	Rect batteryRect;						// The battery icon in the bottom middle of the screen.
	Rect crosshairRect;					// The crosshair icon in the middle of the screen.
	Rect voiceIconRect;					// The voice icon at the top of the screen
	Rect chatLogRect;						// The area of the hud that contains the picture and names of who is talking.
	Rect playerIDRect;					// The player the players crosshair is looking at name and their health
	Rect blueTeamScoredRect;				// The top left of the screen show blue team scored
	Rect redTeamScoredRect;				// the top right of the screen, show red team has scored
	Rect victoryRect;						// The rectangle used to display the end of round victory banner
	
	/// <summary>
	/// These layout values are fractions of the screen; Start multiplies them by Screen.width or
	/// Screen.height.
	/// </summary>
	public float scoreBackgroundWidth = 0.05f;
	public float scoreBackgroundHeight = 0.05f;
	public float teamScoredWidth = 0.15f;
	public float teamScoredHeight = 0.15f;
	public float redTeamScorePos = 0.52f;
	public float blueTeamScorePos = 0.48f;

	public float batteryWidth = 0.2f;
	public float batteryHeight = 0.7f;
	public float batteryPosWidth = 0.5f;
	public float batteryPosHeight = 0.1f;

	public float voiceIconSizeX = 0.05f;
	public float voiceIconSizeY = 0.05f;
	public float voiceIconPosX = 0.5f;
	public float voiceIconPosY = 0.1f;

	public float chatLogPosX = 0.01f;
	public float chatLogPosY = 0.75f;
	public int noOfChatLogLines = 4;
	
	public float playerIDSizeX = 0.2f;
	public float playerIDPosX = 0.5f;
	public float playerIDPosY = 0.33f;
	public float playerIDDisplayTimeMax = 1.5f;

	public Color redFontColor = Color.red;
	public Color blueFontColor = Color.blue;
	public float fontScale = 0.05f;
	
	/// <summary>
	/// Countdown in seconds. TeamScored sets it and Update lowers it every frame, so it goes
	/// negative; DrawTeamScored shows the banner only while it is above zero.
	/// </summary>
	private float displayTeamScoredCounter;
	/// <summary>
	/// EndRound sets this to endOfRoundDisplayTime and Update lowers it. It also decides when the
	/// end-of-round table appears.
	/// </summary>
	private float displayVictoryCounter;
	/// <summary>
	/// Seconds left of the swap flash, set by StartSwapEffect.
	/// </summary>
	private float displaySwapEffect;
	Color swapEffectColour = Color.white;
	float swapEffectAlpha = 1;

	/// <summary>
	/// Update rewrites the score text in place each frame instead of building a new string.
	/// </summary>
	StringBuilder redTeamScore = new StringBuilder("0", 4);
	StringBuilder blueTeamScore = new StringBuilder("0", 4);
	
	/// <summary>
	/// Scratch buffer for one coloured name line before it is appended to chatLog.
	/// </summary>
	StringBuilder chatLogBuilder = new StringBuilder(string.Empty, 64);
	/// <summary>
	/// Start creates this with room for noOfChatLogLines lines. It is null until then, and Update
	/// and DrawChatLog check for that.
	/// </summary>
	StringBuilder chatLog;
	string endColourTag = "</color>";
	public string redColourTag = "<color=#ff2000ff>";
	public string blueColourTag = "<color=#00B3ffff>";
	
	Color playerIDColor;
	/// <summary>
	/// Seconds since the crosshair last rested on an avatar; this drives the fade of the name
	/// label.
	/// </summary>
	float playerIDDisplayedTime;
	StringBuilder playerIDSTR = new StringBuilder(string.Empty, 32);
	
	ScoreBoard scoreBoard;
	
	
	/// <summary>
	/// Computes every layout rectangle in pixels from the screen size at the moment it runs. They
	/// are not recomputed later, so a later resolution change leaves them where they were.
	/// </summary>
	void Start()
	{
		float x = Screen.width / 2f;
		float y = Screen.height / 2f;

		float teamScoredRectX = Screen.width * 0.1f;
		float teamScoredRectY = Screen.height * 0.1f;

		float teamScoredRectWidth = Screen.width * 0.05f;
		float teamScoredRectHeight = Screen.height * 0.01f;

		scoreBoard = FindObjectOfType(typeof(ScoreBoard)) as ScoreBoard;
		
		fullScreenRect = new Rect(0.0f, 0.0f, Screen.width, Screen.height);
		
		float halfWidth = scoreBackgroundWidth / 2;
		// Centred horizontally and 2 pixels from the top. On 1920x1080 with the defaults,
		// halfWidth 0.025 gives x = 960 - 48 = 912, width 96 and height 54.
		scoreBackgroundRect = new Rect(x - (Screen.width * halfWidth), 2, Screen.width * scoreBackgroundWidth, Screen.height * scoreBackgroundHeight);
		// Each score label is half the background width. With the defaults on a 1920-wide screen,
		// blue starts at 921.6 and red at 998.4, each 48 pixels wide.
		blueScoreTextRect = new Rect(Screen.width * blueTeamScorePos, 0, Screen.width * halfWidth, Screen.height * (scoreBackgroundHeight * 0.85f));
		redScoreTextRect = new Rect(Screen.width * redTeamScorePos, 0, Screen.width * halfWidth, Screen.height * (scoreBackgroundHeight * 0.85f));
		
		batteryRect = new Rect(Screen.width * batteryPosWidth, Screen.height - Screen.height * batteryPosHeight, Screen.width * batteryWidth, Screen.height * batteryHeight);
		// crosshairSize / 2 is integer division, so an odd size lands half a pixel off centre.
		crosshairRect = new Rect(x - crosshairSize / 2, y - crosshairSize / 2, crosshairSize, crosshairSize);
		
		// The left offset is teamScoredRectWidth (5% of the screen width) and the top offset is
		// teamScoredRectHeight (1% of the height). The red banner mirrors this from the right
		// edge.
		blueTeamScoredRect = new Rect(teamScoredRectWidth, teamScoredRectHeight,
			Screen.width * teamScoredWidth, Screen.height * teamScoredHeight);
		redTeamScoredRect = new Rect(Screen.width - teamScoredRectWidth - Screen.width * teamScoredWidth, teamScoredRectHeight,
			 Screen.width * teamScoredWidth, Screen.height * teamScoredHeight);
		
		// Inset by 10% on every side, so 1920x1080 gives (192, 108, 1536, 864).
		victoryRect = new Rect(teamScoredRectX, teamScoredRectY, Screen.width - teamScoredRectX * 2, Screen.height - teamScoredRectY * 2);
		
		// The respawn background and the countdown text share one rect, the same rect as the blue
		// scored banner.
		respawnBackgroundRect = new Rect(teamScoredRectWidth, teamScoredRectHeight,
			Screen.width * teamScoredWidth, Screen.height * teamScoredHeight);
		respawnRect = new Rect(teamScoredRectWidth, teamScoredRectHeight,
			Screen.width * teamScoredWidth, Screen.height * teamScoredHeight);
		
		voiceIconRect = new Rect(Screen.width * voiceIconPosX, Screen.height * voiceIconPosY, Screen.width * voiceIconSizeX, Screen.height * voiceIconSizeY);
		currVoiceIconTex = voiceIconTex;
		voiceTexColor = Color.white;
		
		// A fixed 150 pixels wide, with 18 pixels of height per chat line, so 4 lines give 72.
		chatLogRect = new Rect(Screen.width * chatLogPosX, Screen.height * chatLogPosY, 150, 18 * noOfChatLogLines);
		chatLog = new StringBuilder(string.Empty, 64 * noOfChatLogLines);
		
		playerIDRect = new Rect(Screen.width * playerIDPosX, Screen.height * playerIDPosY, Screen.width * playerIDSizeX, 20);
		playerIDColor = Color.white;

		if (objectiveMarker == null)
			objectiveMarker = GetComponent<ObjectiveMarker>();
	}
	
	/// <summary>
	/// Must run after objectiveMarker is set, either in the inspector or by Start's GetComponent
	/// fallback. A style left with font size 0 is replaced by a centred label style. The size is
	/// then always rescaled to the smaller screen side, for example 1080 * 0.05 = 54.
	/// </summary>
	public void Init()
	{
		objectiveMarker.Init();

		if (ScoreGUIStyle.fontSize == 0)
		{
			ScoreGUIStyle 			= new GUIStyle("label");
			ScoreGUIStyle.name 		= "ScoreStyle";
			ScoreGUIStyle.fontSize 	= 55;
			ScoreGUIStyle.alignment = TextAnchor.MiddleCenter;
		}
		ScoreGUIStyle.fontSize = (int)(Mathf.Min(Screen.width, Screen.height) * fontScale);
	}
	
	/// <summary>
	/// Each frame, reads scores, voice state, timers and the crosshair target into fields for
	/// OnGUI. Everything after the score update needs a local player and is skipped without one.
	/// </summary>
	void Update ()
	{
		// Returns early when not networked and there is no level controller yet to read the scores
		// from.
		if (!Network.isClient && !Network.isServer && MonoBehaviourSingleton<GameController>.Instance.LevelController == null)
			return;

		blueTeamScore.Remove(0, blueTeamScore.Length);
		blueTeamScore.Append(MonoBehaviourSingleton<GameController>.Instance.LevelController.BlueScore);
		
		redTeamScore.Remove(0, redTeamScore.Length);
		redTeamScore.Append(MonoBehaviourSingleton<GameController>.Instance.LevelController.RedScore);
		
		// This sits before the local-player check, so the scored-banner timer keeps running when
		// there is no player.
		displayTeamScoredCounter -= Time.deltaTime;
		
		controllingPlayer = MonoBehaviourSingleton<ClientController>.Instance.localPlayer;
		if (controllingPlayer == null)
			return;
		
		if (chatLog != null)
		{
			// The chat log is rebuilt from scratch every frame from whoever is talking now.
			chatLog.Remove(0, chatLog.Length);
			
			int numActive = 0;
			foreach (USpeaker talker in USpeaker.USpeakerList)
			{
				if(talker.IsTalking != false)
				{	
					SpeechDataController dataController = talker.gameObject.GetComponent<SpeechDataController>();
					if(dataController != null && dataController.Player != null)
					{
						// A muted local speaker is not listed.
						if (talker.SpeakerMode == SpeakerMode.Local && dataController.Mute)
							continue;
						
						chatLogBuilder.Remove(0, chatLogBuilder.Length);
						
						// Any team other than Red gets the blue tag. The tags are Unity rich-text
						// markup and show as colours only if chatLogGUIStyle has rich text
						// enabled.
						if (dataController.Player.team == Team.Red)
							chatLogBuilder.Append(redColourTag);
						else
							chatLogBuilder.Append(blueColourTag);
						
						// Names pass through Truncate with 14 so each line stays short in the
						// fixed-width log.
						chatLogBuilder.Append(dataController.Player.PlayerName.Truncate(14));
						chatLogBuilder.Append(endColourTag);
						
						chatLog.AppendLine(chatLogBuilder.ToString());
						
						numActive ++;
						
						// At most noOfChatLogLines names are listed.
						if (numActive >= noOfChatLogLines)
							break;
					}
				}
			}
		}
		
		// Fades alpha from 1 to 0 over swapEffectDuration: with 1 second and 0.25 elapsed, 0.75 /
		// 1 gives alpha 0.75. Lerp clamps its factor, so on the frame the timer drops below zero
		// alpha becomes 0 and this branch stops running.
		if (displaySwapEffect >= 0)
		{
			displaySwapEffect -= Time.deltaTime;
			swapEffectAlpha	= Mathf.Lerp(0, 1, displaySwapEffect / swapEffectDuration);
			
			if (controllingPlayer.team == Team.Blue)
			{
				swapEffectColour = MonoBehaviourSingleton<GameController>.Instance.blueTeamColour;
				swapEffectColour.a = swapEffectAlpha;
			}
			else
			{
				swapEffectColour = MonoBehaviourSingleton<GameController>.Instance.redTeamColour;
				swapEffectColour.a = swapEffectAlpha;
			}
		}
		
		// A player on NoTeam gets the red colour here, as with the swap flash.
		if (controllingPlayer.team == Team.Blue)
			hudBorderColour = MonoBehaviourSingleton<GameController>.Instance.blueTeamColour;
		else
			hudBorderColour = MonoBehaviourSingleton<GameController>.Instance.redTeamColour;
		
		UpdateVoiceTex();
		// how long should we wait on the round ending screen before displaying the endofroundscore table
		if (displayVictoryCounter > 0)
		{
			displayVictoryCounter -= Time.deltaTime;
			// With the defaults 30 and 5, the table turns on once the counter falls below 25, that
			// is, after the victory banner has been up for 5 seconds.
			if (displayVictoryCounter < endOfRoundDisplayTime - teamScoredDisplayTime && scoreBoard)
			{
				scoreBoard.ShowEndRoundScoreTable = true;
			}
		}
		else if (scoreBoard)
		{
			// Clears the table flag once the counter has run out. Without a scoreboard, this chain
			// logs the error on every frame in which the counter is not positive.
			scoreBoard.ShowEndRoundScoreTable = false;
		}
		else
		{
			Debug.LogError("Could not find instance of the scoreBoard.");
		}

		// Grows every frame and resets to 0 only when the ray hits an avatar, so the label fades
		// once the crosshair leaves a player.
		playerIDDisplayedTime += Time.deltaTime;
		if (!controllingPlayer.Dead)
		{
			RaycastHit hit = new RaycastHit();
			// The ray starts at the main camera and follows its forward axis, which points at the
			// screen centre where the crosshair is drawn. No distance is given, so the cast has no
			// length limit.
			Ray mouseRay = new Ray(MonoBehaviourSingleton<GameController>.Instance.MainCamera.transform.position, MonoBehaviourSingleton<GameController>.Instance.MainCamera.transform.forward);
			
			if (Physics.Raycast(mouseRay, out hit))
			{
				Avatar avatar = hit.collider.gameObject.GetComponent<Avatar>();
				if (avatar != null)
				{
					Player player = MonoBehaviourSingleton<GameController>.Instance.LookUpAvatarOwner(avatar);						
					playerIDSTR.Remove(0, playerIDSTR.Length);
					playerIDSTR.Append(player.PlayerName.Truncate(63));
					
					if (player.team == Team.Blue)
						playerIDColor = MonoBehaviourSingleton<GameController>.Instance.blueTeamColour;
					else
						playerIDColor = MonoBehaviourSingleton<GameController>.Instance.redTeamColour;
					
					playerIDDisplayedTime = 0;
	
					// The label rect is resized to fit the text and recentred on the configured
					// point, so names of any length stay centred.
					Vector2 size = IDFontGUIStyle.CalcSize(new GUIContent(playerIDSTR.ToString()));
					playerIDRect.width = size.x;
					playerIDRect.height = size.y;

					playerIDRect.center = new Vector2(Screen.width * playerIDPosX, Screen.height * playerIDPosY);
				}
			}	
		}
		// Fades from opaque to clear over playerIDDisplayTimeMax. With 1.5, 0.75 seconds after the
		// last hit gives alpha 0.5, and from 1.5 seconds on it stays 0.
		playerIDColor.a = Mathf.Lerp(1, 0, (playerIDDisplayedTime / playerIDDisplayTimeMax));
		
		if (controllingPlayer.Avatar != null)
		{
			// While the battery is in safety mode the bar is white. A player on NoTeam keeps the
			// previous colour.
			if (controllingPlayer.Avatar.BatteryInSaftyMode)
				batteryColor = Color.white;
			else
			{
				if (controllingPlayer.team == Team.Blue)
					batteryColor = MonoBehaviourSingleton<GameController>.Instance.blueTeamColour;
				else if (controllingPlayer.team == Team.Red)
					batteryColor = MonoBehaviourSingleton<GameController>.Instance.redTeamColour;
			}
		}
	}
	
	/// <summary>
	/// Shows the scored banner for teamScoredDisplayTime seconds.
	/// </summary>
	public void TeamScored(Team team)
	{
		teamThatScored = team;
		displayTeamScoredCounter = teamScoredDisplayTime;
	}
	
	/// <summary>
	/// Restarts the flash at full opacity; Update fades it and DrawSwapEffect draws it.
	/// </summary>
	public void StartSwapEffect()
	{
		displaySwapEffect = swapEffectDuration;
		swapEffectAlpha = 1;
	}
	
	/// <summary>
	/// Starts the victory-banner countdown; Update uses the same counter to bring up the
	/// end-of-round table.
	/// </summary>
	public void EndRound(Team team)
	{
		teamThatScored = team;
		displayVictoryCounter = endOfRoundDisplayTime;
	}
	
	/// <summary>
	/// Does nothing without a local player or voice chat controller, leaving the icon and colour as
	/// they were. Green marks a receiving team that is neither blue nor red.
	/// </summary>
	public void UpdateVoiceTex()
	{
		if (MonoBehaviourSingleton<ClientController>.Instance.localPlayer != null && MonoBehaviourSingleton<ClientController>.Instance.localPlayer.VoiceChatController != null)
		{
			if (MonoBehaviourSingleton<ClientController>.Instance.localPlayer.VoiceChatController.Mute)
				currVoiceIconTex = voiceIconMutedTex;
			else
				currVoiceIconTex = voiceIconTex;
			
			if (MonoBehaviourSingleton<ClientController>.Instance.localPlayer.VoiceChatController.ReceivingTeam == Team.Blue)
				voiceTexColor = MonoBehaviourSingleton<GameController>.Instance.blueTeamColour;
			else if (MonoBehaviourSingleton<ClientController>.Instance.localPlayer.VoiceChatController.ReceivingTeam == Team.Red)
				voiceTexColor = MonoBehaviourSingleton<GameController>.Instance.redTeamColour;
			else
				voiceTexColor = Color.green;
		}
	}
	
	/// <summary>
	/// A client hides the scores while a menu other than the in-game menu is open, when there is no
	/// local player, or while zoomed; other instances check only the menu. The background is drawn
	/// only on the server or while the local player is dead. The shared style's text colour is
	/// switched before each label.
	/// </summary>
	void DrawScores()
	{
		MenuState menuState = MonoBehaviourSingleton<MenuController>.Instance.MenuState;
		
		if (Network.isClient)
		{
			if (menuState != MenuState.InGameMenu && menuState != MenuState.None)
				return;
			
			if (MonoBehaviourSingleton<ClientController>.Instance.localPlayer == null || MonoBehaviourSingleton<ClientController>.Instance.localPlayer.Zoomed)
				return;
		}
		else
			if (menuState != MenuState.InGameMenu && menuState != MenuState.None)
				return;
		
		if (Network.isServer || (MonoBehaviourSingleton<ClientController>.Instance.localPlayer != null && MonoBehaviourSingleton<ClientController>.Instance.localPlayer.Dead))
		{
			GUI.DrawTexture(scoreBackgroundRect, scoreBackground);
		}
		
		ScoreGUIStyle.normal.textColor = blueFontColor;
		GUI.Label(blueScoreTextRect, blueTeamScore.ToString(), ScoreGUIStyle);
		
		ScoreGUIStyle.normal.textColor = redFontColor;
		GUI.Label(redScoreTextRect, redTeamScore.ToString(), ScoreGUIStyle);		
		
	}
	
	void DrawTeamScored()
	{
		MenuState menuState = MonoBehaviourSingleton<MenuController>.Instance.MenuState;
		if (menuState != MenuState.InGameMenu && menuState != MenuState.None)
			return;

		if (displayTeamScoredCounter > 0)
		{
			if(teamThatScored == Team.Red)
				GUI.DrawTexture(redTeamScoredRect, redTeamScoredTex);
			else if(teamThatScored == Team.Blue)
				GUI.DrawTexture(blueTeamScoredRect, blueTeamScoredTex);
		}
	}
	
	/// <summary>
	/// OnGUI calls this only when a local player exists, and the Zoomed check depends on that.
	/// </summary>
	void DrawBorders()
	{
		if (Network.isServer || MonoBehaviourSingleton<ClientController>.Instance.localPlayer.Zoomed)
			return;
		
		GUI.color = hudBorderColour;
		GUI.DrawTexture(fullScreenRect, hudBorder);
		// Resetting GUI.color keeps the tint off later draws.
		GUI.color = Color.white;
	}
	
	// Draws the battery in the bottom middle of the screen
	void DrawBattery()
	{
		MenuState menuState = MonoBehaviourSingleton<MenuController>.Instance.MenuState;
		if (Network.isServer || (menuState != MenuState.InGameMenu && menuState != MenuState.None) || MonoBehaviourSingleton<ClientController>.Instance.localPlayer.Zoomed)
			return;
		
		if (MonoBehaviourSingleton<ClientController>.Instance.localPlayer.Avatar != null)
		{
			float currBattery = MonoBehaviourSingleton<ClientController>.Instance.localPlayer.Avatar.CurrentBattery;
		
			// Scales the width by the battery as a percentage: a 1920-wide screen with 0.2 and 50
			// gives 192 pixels. Without an avatar, the last width is kept.
			batteryRect.width = Screen.width * batteryWidth * (currBattery / 100);
		}
		
		GUI.color = batteryColor;
		GUI.DrawTexture(batteryRect, batteryTex);
		GUI.color = Color.white;
	}
	
	void DrawCrosshair()
	{
		MenuState menuState = MonoBehaviourSingleton<MenuController>.Instance.MenuState;
		if (Network.isServer || (menuState != MenuState.InGameMenu && menuState != MenuState.None))
			return;

		GUI.DrawTexture(crosshairRect, crosshair);
	}
	
	void DrawVoiceIcon()
	{
		MenuState menuState = MonoBehaviourSingleton<MenuController>.Instance.MenuState;
		if (Network.isServer || (menuState != MenuState.InGameMenu && menuState != MenuState.None))
			return;
		
		GUI.color = voiceTexColor;
		GUI.DrawTexture(voiceIconRect, currVoiceIconTex);
		GUI.color = Color.white;
	}
	
	void DrawChatLog()
	{
		MenuState menuState = MonoBehaviourSingleton<MenuController>.Instance.MenuState;
		if (Network.isServer || (menuState != MenuState.InGameMenu && menuState != MenuState.None) || chatLog == null || chatLog.Length == 0)
			return;
		
		GUI.Label(chatLogRect, chatLog.ToString(), chatLogGUIStyle);
	}
	
	void DrawSwapEffect()
	{
		if(displaySwapEffect >= 0)
		{
			GUI.color = swapEffectColour;
			GUI.DrawTexture(fullScreenRect, swapEffectTex);
			GUI.color = Color.white;
		}
	}
	
	void DrawVictoryBanner()
	{
		// Unlike the other elements, this banner is also hidden in the in-game menu.
		if (MonoBehaviourSingleton<MenuController>.Instance.MenuState != MenuState.None)
			return;
		
		if(displayVictoryCounter > 0)
		{
			// Any team other than Blue shows the red win texture.
			if (teamThatScored == Team.Blue)
				GUI.DrawTexture(victoryRect, blueTeamWinTex);
			else
				GUI.DrawTexture(victoryRect, redTeamWinTex);
			
		}
	}
	
	void DrawRespawnCounter()
	{
		// Sets the shared score style to white; DrawScores sets its own colours before it draws,
		// later in the same repaint.
		ScoreGUIStyle.normal.textColor = Color.white;
		
		// The cast truncates, so 3.7 seconds left shows as 3.
		int time = (int)MonoBehaviourSingleton<ClientController>.Instance.localPlayer.Avatar.TimeRamainingToRespawn;
		string respawnTimeRemaining = time.ToString();
		
		GUI.DrawTexture(respawnBackgroundRect, respawnBackgroundTex);
		GUI.Label(respawnRect, respawnTimeRemaining, ScoreGUIStyle);		
	}
	
	void DrawPlayerID()
	{
		// Drawn on every repaint, and invisible once alpha reaches 0. The colour is reset
		// afterwards so the style is left white.
		IDFontGUIStyle.normal.textColor = playerIDColor;
		GUI.Label(playerIDRect, playerIDSTR.ToString(), IDFontGUIStyle);
		IDFontGUIStyle.normal.textColor = Color.white;
	}
	
	/// <summary>
	/// Draws only on Repaint events, so layout and input passes do no drawing. Later calls paint
	/// over earlier ones, so the swap flash covers the elements before it and the scores go on top.
	/// </summary>
	void OnGUI()
	{
		GUI.depth = 10;
		if (Event.current.type == EventType.Repaint)
		{
			if (MonoBehaviourSingleton<ClientController>.Instance.localPlayer != null)
			{	
				if( !MonoBehaviourSingleton<ClientController>.Instance.localPlayer.Dead )
				{
					DrawBorders();
					DrawBattery();
					DrawTeamScored();
					DrawCrosshair();
					DrawVoiceIcon();
					DrawVictoryBanner();
					DrawSwapEffect();
					DrawPlayerID();
				}
				else
					DrawRespawnCounter();
				
				// The chat log is shown whether the local player is alive or dead.
				DrawChatLog();
			}
			
			// Anything that could occur in the menu is drawn last.
			DrawScores();
		}
	}
	
}
