/*
 * Builds and draws a two-team scoreboard with a column per statistic: name, score, deaths,
 * swapper, swappee, steals and ping. Start lays out fixed rectangles as fractions of the screen
 * size, so they are computed once and not recomputed later. Each Update decides whether the table
 * is needed, which is Tab held with no menu open, the end-of-round flag, or hosting as a
 * non-spectating server. If it is, Update rebuilds every column string from the blue and red
 * player lists. OnGUI only draws those cached strings during repaint events. A server that is not
 * in spectator mode also draws a hosting message whose dots Update advances every half second.
 */
using System;
using UnityEngine;

public class ScoreBoard : MonoBehaviour {

    /// <summary>
    /// Shared by every label and box. Start sets its font size, and OnGUI rewrites its text colour
    /// before each team's block.
    /// </summary>
    public GUIStyle fontGUIStyle;
    public Color redFontColor = Color.red;
    public Color blueFontColor = Color.blue;
    /// <summary>
    /// Multiplied by the smaller screen dimension to get the font size, e.g. min(1920, 1080) * 0.01
    /// = 10.8, cast to 10.
    /// </summary>
    public float fontScale = 0.01f;
    
    /// <summary>
    /// Each column string holds a header line and then one line per player, so rows line up across
    /// columns only by line order.
    /// </summary>
    private string blueNameString = string.Empty;
    private string redNameString = string.Empty;
    private string blueScoreString = string.Empty;
    private string redScoreString = string.Empty;
    private string blueDeathsString = string.Empty;
    private string redDeathsString = string.Empty;
    private string blueSwaperString = string.Empty;
    private string redSwaperString = string.Empty;
    private string blueSwapeeString = string.Empty;
    private string redSwapeeString = string.Empty;
    private string blueStealsString = string.Empty;
    private string redStealsString = string.Empty;
    private string bluePingString = string.Empty;
    private string redPingString = string.Empty;

    /// <summary>
    /// Starts above the five-second threshold, so the first table refresh asks the server for ping
    /// times at once.
    /// </summary>
    private float timeSinceLastPingUpdate = 1000;
    
    /// <summary>
    /// Set by Update every frame; OnGUI reads it, so the table only shows after UpdateScoreTable
    /// has run.
    /// </summary>
    private bool showScoreTable = false;
    private bool showEndRoundScoreTable = false;

    private Rect blueTeamLable = new Rect();
    private Rect redTeamLable = new Rect();
    private Rect blueTeamScore = new Rect();
    private Rect redTeamScore = new Rect();

    private Rect blueTeamPlayerName = new Rect();
    private Rect redTeamPlayerName = new Rect();
    private Rect blueTeamPlayerScore = new Rect();
    private Rect redTeamPlayerScore = new Rect();
    private Rect blueTeamPlayerDeaths = new Rect();
    private Rect redTeamPlayerDeaths = new Rect();
    private Rect blueTeamPlayerSwaper = new Rect();
    private Rect redTeamPlayerSwaper = new Rect();
    private Rect blueTeamPlayerSwapee = new Rect();
    private Rect redTeamPlayerSwapee = new Rect();
    private Rect blueTeamSteals = new Rect();
    private Rect redTeamSteals = new Rect();
    private Rect blueTeamPing = new Rect();
    private Rect redTeamPing = new Rect();

    /// <summary>
    /// These drive the hosting message's dots: the frame advances every timeBetweenFrameUpdates
    /// seconds and wraps over the three frames, giving a 1.5 s cycle.
    /// </summary>
    private float timeSinceLastFrameUpdate = 0;
    private float timeBetweenFrameUpdates = 0.5f;
    private int currentFrame = 0;

    public string dedicatedServerMessage = "Now Hosting ";
    private string[] dedicatedServerMessageframes = { ".", "..", "..." };
    /// <summary>
    /// A strip 250 by 20 pixels, 8 pixels from the left and 24 pixels above the bottom edge.
    /// </summary>
    private Rect dedicateServerAnimation;

    void Start()
    {
        // basicX is one ninth of the width and serves as the column width. Columns start at one to
        // seven ninths, so on a 900-wide screen they sit at 100, 200, …, 700.
        float basicX = Screen.width * 0.11111111f;
        // basicY, three eighths of the height, is both the column height and the offset that
        // pushes the red block below the blue one.
        float basicY = Screen.height * 0.375f;
        blueTeamLable = new Rect(basicX, Screen.height * 0.05f, basicX, Screen.height * 0.05f);

        // The team total sits at width minus two columns, i.e. seven ninths across, the same x as
        // the ping column.
        blueTeamScore = new Rect(Screen.width - (basicX * 2), Screen.height * 0.05f, basicX, Screen.height * 0.05f);

        // Red rows repeat the blue layout shifted down by basicY, e.g. the red label sits at 0.15
        // + 0.375 = 0.525 of the height.
        redTeamLable = new Rect(basicX, Screen.height * 0.15f + basicY, basicX, Screen.height * 0.05f);

        redTeamScore = new Rect(Screen.width - (basicX * 2), Screen.height * 0.15f + basicY, basicX, Screen.height * 0.05f);

        blueTeamPlayerName = new Rect(basicX, Screen.height * 0.1f, basicX, basicY);

        blueTeamPlayerScore = new Rect(basicX * 2, Screen.height * 0.1f, basicX, basicY);

        blueTeamPlayerDeaths = new Rect(basicX * 3, Screen.height * 0.1f, basicX, basicY);

        blueTeamPlayerSwaper = new Rect(basicX * 4, Screen.height * 0.1f, basicX, basicY);

        blueTeamPlayerSwapee = new Rect(basicX * 5, Screen.height * 0.1f, basicX, basicY);

        blueTeamSteals = new Rect(basicX * 6, Screen.height * 0.1f, basicX, basicY);

        blueTeamPing = new Rect(basicX * 7, Screen.height * 0.1f, basicX, basicY);

        redTeamPlayerName = new Rect(basicX, Screen.height * 0.2f + basicY, basicX, basicY);

        redTeamPlayerScore = new Rect(basicX * 2, Screen.height * 0.2f + basicY, basicX, basicY);

        redTeamPlayerDeaths = new Rect(basicX * 3, Screen.height * 0.2f + basicY, basicX, basicY);

        redTeamPlayerSwaper = new Rect(basicX * 4, Screen.height * 0.2f + basicY, basicX, basicY);

        redTeamPlayerSwapee = new Rect(basicX * 5, Screen.height * 0.2f + basicY, basicX, basicY);

        redTeamSteals = new Rect(basicX *6, Screen.height * 0.2f + basicY, basicX, basicY);

        redTeamPing = new Rect(basicX * 7, Screen.height * 0.2f + basicY, basicX, basicY);

        fontGUIStyle.fontSize = (int)(Mathf.Min(Screen.width, Screen.height) * fontScale);

        dedicateServerAnimation = new Rect(8, Screen.height - 24, 250, 20);
    }
	
	// Update is called once per frame
	void Update () {
        bool hostGame = false;

        // Hosting keeps the table visible only while no menu is open; the dot timer also pauses
        // while a menu is up.
        if (Network.isServer && !GameController.Instance.SpectatorMode)
        {
            if (MenuController.Instance.MenuState == MenuState.None)
            {
                hostGame = true;
                timeSinceLastFrameUpdate += Time.deltaTime;
                if (timeSinceLastFrameUpdate >= timeBetweenFrameUpdates)
                {
                    timeSinceLastFrameUpdate = 0.0f;
                    currentFrame++;
                    if (currentFrame >= dedicatedServerMessageframes.Length)
                    {
                        currentFrame = 0;
                    }
                }
            }
        }

        // The ping timer advances even while the table is hidden, so reopening it after a long gap
        // triggers an immediate request.
        timeSinceLastPingUpdate += Time.deltaTime;
	
        // && binds tighter than ||, so the menu check applies only to Tab; the end-of-round flag
        // and hosting request the table even with a menu open, though OnGUI still hides it then.
        if( Input.GetKey( KeyCode.Tab) && MenuController.Instance.MenuState == MenuState.None ||  showEndRoundScoreTable || hostGame)
        {
            UpdateScoreTable();
        }
        else
        {
            // The end-of-round flag is not touched here; it changes only through
            // ShowEndRoundScoreTable.
            showScoreTable = false;
        }
	}

    void UpdateScoreTable()
    {
        showScoreTable = true;

        // Every column is rebuilt from its header on each call rather than appended to, so stale
        // rows from departed players disappear.
        blueNameString = "Name:\n";
        redNameString = "Name:\n";
        blueScoreString = "Score:\n";
        redScoreString = "Score:\n";
        blueDeathsString = "Deaths:\n";
        redDeathsString = "Deaths:\n";
        blueSwaperString = "Swapper:\n";
        redSwaperString = "Swapper:\n";
        blueSwapeeString = "Swappee:\n";
        redSwapeeString = "Swappee:\n";
        blueStealsString = "Steals:\n";
        redStealsString = "Steals:\n";
        bluePingString = "Ping:\n";
        redPingString = "Ping:\n";
		
		int pingTime = 0;

		// Ping times are requested from the server at most once every five seconds while the table
		// is up. The call does not wait, so this pass shows whatever values are already held.
		if( timeSinceLastPingUpdate > 5.0f )
		{
			timeSinceLastPingUpdate = 0.0f;
            ServerController.Instance.networkView.RPC("RequestPingTimes", RPCMode.Server);
        }

        //SCORES
        foreach (Player player in GameController.Instance.GetPlayersTeam(Team.Blue))
        {
            // Names are cut to 14 characters so they fit the name column.
            blueNameString += StringExt.Truncate( player.PlayerName, 14 ) + "\n";

            blueScoreString += player.statistics.TimesScored + "\n";
            blueDeathsString += player.statistics.Deaths + "\n";
            blueSwaperString += player.statistics.Swapper + "\n";
            blueSwapeeString += player.statistics.Swappee + "\n";
            blueStealsString += player.statistics.StolenVirus + "\n";
			if( Network.isServer )
			{
				// The server reads each ping directly and clamps it to 0..100000, so a negative
				// reading shows as 0.
				pingTime = Mathf.Clamp( Network.GetAveragePing( player.netPlayer ), 0, 100000);
				bluePingString += pingTime + "\n";
			}
			else
			{
				// Clients show the PingTime stored on each Player instead.
				bluePingString += player.PingTime + "\n";
			}
        }

		// This repeats the blue loop for the red team.
		foreach (Player player in GameController.Instance.GetPlayersTeam(Team.Red))
        {
            redNameString += StringExt.Truncate( player.PlayerName, 14 ) + "\n";

            redScoreString += player.statistics.TimesScored + "\n";
            redDeathsString += player.statistics.Deaths + "\n";
            redSwaperString += player.statistics.Swapper + "\n";
            redSwapeeString += player.statistics.Swappee + "\n";
            redStealsString += player.statistics.StolenVirus + "\n";
			if( Network.isServer )
			{
				pingTime = Mathf.Clamp( Network.GetAveragePing( player.netPlayer ), 0, 100000 );
				redPingString += pingTime + "\n";
			}
			else
			{
				redPingString += player.PingTime + "\n";
			}
        }
    }

    void OnGUI()
    {
        // Lower depth draws in front, so at 5 this table covers GUI drawn at higher depths, such
        // as the objective marker at 10.
        GUI.depth = 5;

        // Labels are drawn only in the Repaint event, so the layout and input passes of OnGUI skip
        // them.
        if (Event.current.type.Equals(EventType.Repaint))
        {
            if (showScoreTable || showEndRoundScoreTable)
            {
				if( MenuController.Instance.MenuState == MenuState.None ) // don't want the scoreboard up if we have other menus...
				{
	                // Because the style is shared, its colour must be set before each team's
	                // block.
	                fontGUIStyle.normal.textColor = blueFontColor;

	                GUI.Label(blueTeamLable, "Blue Team: ", fontGUIStyle);
	                GUI.Label(blueTeamScore, GameController.Instance.LevelController.BlueScore.ToString(), fontGUIStyle);
	                GUI.Box(blueTeamPlayerName, blueNameString, fontGUIStyle);
	                GUI.Box(blueTeamPlayerScore, blueScoreString, fontGUIStyle);
	                GUI.Box(blueTeamPlayerDeaths, blueDeathsString, fontGUIStyle);
	                GUI.Box(blueTeamPlayerSwaper, blueSwaperString, fontGUIStyle);
	                GUI.Box(blueTeamPlayerSwapee, blueSwapeeString, fontGUIStyle);
	                GUI.Box(blueTeamSteals, blueStealsString, fontGUIStyle);
	                GUI.Box(blueTeamPing, bluePingString, fontGUIStyle);

	                fontGUIStyle.normal.textColor = redFontColor;

	                GUI.Label(redTeamLable, "Red Team: ", fontGUIStyle);
	                GUI.Label(redTeamScore, GameController.Instance.LevelController.RedScore.ToString(), fontGUIStyle);
	                GUI.Box(redTeamPlayerName, redNameString, fontGUIStyle);
	                GUI.Box(redTeamPlayerScore, redScoreString, fontGUIStyle);
	                GUI.Box(redTeamPlayerDeaths, redDeathsString, fontGUIStyle);
	                GUI.Box(redTeamPlayerSwaper, redSwaperString, fontGUIStyle);
	                GUI.Box(redTeamPlayerSwapee, redSwapeeString, fontGUIStyle);
	                GUI.Box(redTeamSteals, redStealsString, fontGUIStyle);
	                GUI.Box(redTeamPing, redPingString, fontGUIStyle);
				}
            }

            // The hosting message is drawn regardless of the table or menus. currentFrame stays
            // within the three frames because Update wraps it.
            if (Network.isServer && !GameController.Instance.SpectatorMode)
            {
                GUI.Label(dedicateServerAnimation, dedicatedServerMessage + dedicatedServerMessageframes[currentFrame]);
            }

        }
    }

    /// <summary>
    /// Other code sets this to keep the table up at round end without Tab; Update then rebuilds it
    /// every frame until it is cleared.
    /// </summary>
    public bool ShowEndRoundScoreTable
    {
        get { return showEndRoundScoreTable; }
        set { showEndRoundScoreTable = value; }
    }
}
