/*
 * Runs a match round: it keeps team scores, caches spawn points found by tag, owns the virus
 * avatar, and drives announcements, the HUD and the end-of-round flow. Start caches spawns, the
 * Level and the HUD. On the server, InitGame first loads the selected level, then rescans spawns,
 * creates and respawns the virus, and initialises the HUD. Each goal goes through
 * UpdateScoreTrigger; when a team reaches the limit, the server sends DisplayEndGame to the others
 * and sets Victory. Update then times the end-of-round display and restarts the game remotely and
 * locally.
 */
using System;
using System.Collections;
using UnityEngine;

public class LevelController : MonoBehaviour 
{
	public GameObject scoreEffect;

	[HideInInspector]
	public int RedScore = 0;
	[HideInInspector]
	public int BlueScore = 0;

	/// <summary>
	/// Points needed to win; one less is match point, so with 10 the ninth goal announces
	/// MatchPoint.
	/// </summary>
	private int scoreLimit = 10;
		
	//Contains all SpawnPoints
	private GameObject[] SpawnPointsList;
	/// <summary>
	/// Set when a team reaches the limit; cleared when Update restarts the round.
	/// </summary>
	private bool victory;
	/// <summary>
	/// Seconds since victory, counted only on the server.
	/// </summary>
	private float victoryTimer;
    private Level level;
    private VirusAvatar virusAvatar;
	private HUD hud;

	public int ScoreLimit
	{
		get {return scoreLimit;}
		set {scoreLimit = value;}
	}

	public bool Victory
	{
		get {return victory;}
		set {victory = value;}
	}

	public float VictoryTimer
	{
		get {return victoryTimer;}
		set {victoryTimer = value;}
	}

    public Level Level
    {
        get { return level; }
        set { level = value; }
    }

    public VirusAvatar VirusAvatar
    {
        get { return virusAvatar; }
    }

	/// <summary>
	/// Returns the next AVAILABLE spawn point.
	/// </summary>
	public GameObject NextAvaliableSpawn (Team team)
	{
		// Walks spawns in the order the tag search returned them and returns the first available
		// one of the team, or null.
		foreach(GameObject go in SpawnPointsList)
		{
			SpawnPoint s = go.GetComponent<SpawnPoint>();
			if(s.IsAvailable() && s.spawnTeam == team)
				return go;
		}
        return null;
	}
	
	/// <summary>
	/// Returns a random AVAILABLE spawn point.
	/// </summary>
	public GameObject GetRandomSpawn (Team team)
	{
		if(SpawnPointsList.Length > 0)
		{
			SpawnPoint s = null;
			int shuffle = 0;
			// Draws random indices up to 100 times, stopping at the first spawn that belongs to
			// the team and reports itself available.
			do {
				int random = UnityEngine.Random.Range(0,SpawnPointsList.Length);
				s = SpawnPointsList[random].GetComponent<SpawnPoint>();
				shuffle++;
				if(s != null && s.spawnTeam == team)
					if(s.IsAvailable())
						break;
			} while (shuffle < 100);

			return s.gameObject;
		}

		return null;
	}

	/// <summary>
	/// Restart game;
	/// Set all player scores to 0
	/// Respawn the virus
	/// </summary>
	public void RestartGame()
	{
		// Scores and victory state are reset before players and the virus are restarted.
		RedScore = 0;
		BlueScore = 0;
		Victory = false;
		VictoryTimer = 0;
		
		ArrayList players = GameController.Instance.GetPlayers();
		foreach(object o in players)
		{
			Player p = o as Player;
			p.RestartGame();
		}

        // RespawnVirus returns null only when no virus avatar exists, for example before InitGame.
        if (RespawnVirus() == null)
        {
            Debug.LogError("Could not respawn Virus on round restart.");
            GA.API.Error.NewEvent(GA_Error.SeverityType.error, "Could not respawn Virus on round restart.");
        }

        // The restart announcement is voiced for the local player's team.
        AudioController ac = FindObjectOfType<AudioController>();
        if(ac)
            ac.PlayAnnouncement(AnnouncementTypes.GameRestart, ClientController.Instance.localPlayer.team);
    }
	
	/// <summary>
	/// Finds the spawn point given its network ID
	/// </summary>
	/// <returns>Spawn point</returns>
	/// <param name="NetworkID">Network Id for the spawn point</param>
	public GameObject LookUpSpawnByID (NetworkViewID NetworkID)
	{
		// Linear search on SpawnID; returns null when no spawn carries that ID.
		foreach(GameObject go in SpawnPointsList)
		{
			if(go.GetComponent<SpawnPoint>().SpawnID == NetworkID)
            {
                return go;
			}
		}
		
		return null;
	}

    /// <summary>
    /// Respawns the virus in a random spawn.
    /// </summary>
    /// <returns>The pickup location of the virus</returns>
    public VirusPickupAreaScript RespawnVirus()
    {
        // No virus avatar exists until InitGame creates one.
        if (virusAvatar != null)
        {
            virusAvatar.Respawn();
            return virusAvatar.PickupLocation;
        }
        else
        {
            return null;
        }
    }
	
	/// <summary>
	/// Checks if a team has scored! Called by scoring player.
	/// </summary>
	public void UpdateScoreTrigger(Team team, Player scoringPlayer)
	{
		//Update score and spawn respawn visual effect
		if(team == Team.Red)
        {
            RedScore++;
            // With ScoreLimit 10, Red going from 8 to 9 plays MatchPoint, 9 to 10 plays Victory,
            // and any other goal plays Score.
            if (RedScore == ScoreLimit - 1)
            {
                GameController.Instance.AudioController.PlayAnnouncement(AnnouncementTypes.MatchPoint, Team.Red);
            }
            else if (RedScore == ScoreLimit)
            {
                GameController.Instance.AudioController.PlayAnnouncement(AnnouncementTypes.Victory, Team.Red);
            }
            else
            {
			    GameController.Instance.AudioController.PlayAnnouncement(AnnouncementTypes.Score, Team.Red);
            }
        }
		else if(team == Team.Blue)
        {
            // Same announcement rule as Red, using Blue's score.
            BlueScore++;
            if (BlueScore == ScoreLimit - 1)
            {
                GameController.Instance.AudioController.PlayAnnouncement(AnnouncementTypes.MatchPoint, Team.Blue);
            }
            else if (BlueScore == ScoreLimit)
            {
                GameController.Instance.AudioController.PlayAnnouncement(AnnouncementTypes.Victory, Team.Blue);
            }
            else
            {
                GameController.Instance.AudioController.PlayAnnouncement(AnnouncementTypes.Score, Team.Blue);
            }
        }

		// The effect appears at the scoring avatar's position, using the effect prefab's own
		// rotation.
		Instantiate (scoreEffect, scoringPlayer.Avatar.transform.position, scoreEffect.transform.rotation);
		
		if(hud != null)
			hud.TeamScored(team);
		
		UpdatePlayerScoreStats(scoringPlayer);
		
		// Every avatar loses the virus before it respawns, so no one still holds it after a goal.
		foreach (Avatar a in GameController.Instance.GetAvatars())
		{
			if(a != null)
				a.HasVirus = false;
		}
		RespawnVirus();
		
		// Only the server decides the end, and the Victory check sends DisplayEndGame once per
		// round. RPCMode.Others leaves out the server, which sets Victory itself; arguments follow
		// DisplayEndGame's order: winner, blue, red.
		if(Network.isServer && !Victory)
		{
			if(RedScore == ScoreLimit)
			{
				ClientController.Instance.networkView.RPC("DisplayEndGame",RPCMode.Others,(int)Team.Red, BlueScore, RedScore);
				Victory = true;
			}							
			else if (BlueScore == ScoreLimit)
			{
				ClientController.Instance.networkView.RPC("DisplayEndGame",RPCMode.Others, (int)Team.Blue, BlueScore, RedScore);
				Victory = true;
			}
		}		
	}

	private void UpdatePlayerScoreStats(Player scoringPlayer)
	{
		// A hat-trick resets the scorer's streak, so a fourth straight goal counts as 1.
		scoringPlayer.statistics.TimesScored++;
		scoringPlayer.ConsecutiveScores++;
		// If consecutive score hits 3, play Hattrick announcer
		if(scoringPlayer.ConsecutiveScores >= 3)
		{
			StartCoroutine("PlayHattrickAnnouncementDelayed");
			scoringPlayer.ConsecutiveScores = 0;
		}

		//Reset other players hatrick score back to 0
		ArrayList players = GameController.Instance.GetPlayers();
		// Each ArrayList element is cast to Player by the foreach.
		foreach(Player p in players)
		{
			if(p != scoringPlayer)
				p.ConsecutiveScores = 0;
		}
	}

	private IEnumerator PlayHattrickAnnouncementDelayed()
	{
		// The hat-trick announcement plays 2.5 seconds after the goal that earned it.
		yield return new WaitForSeconds(2.5f);

        AudioController ac = FindObjectOfType<AudioController>();
        if (ac)
            ac.PlayAnnouncement(AnnouncementTypes.Hattrick, Team.NoTeam);
	}
	
	/// <summary>
	/// Receives the final scores from the server, overwriting local ones, flags every missile for
	/// destruction, and shows the end of round on clients only.
	/// </summary>
	public void DisplayEndGame(Team team, int blueTeamScore, int redTeamScore)
	{		
		Victory = true;
		BlueScore = blueTeamScore;
		RedScore = redTeamScore;

        MissileScript[] missiles = FindObjectsOfType<MissileScript>();
        if (missiles != null) {
            foreach (MissileScript missile in missiles) {
                missile.MarkForDestory();
            }
        }
		
		if(hud != null && Network.isClient)
			hud.EndRound(team);
	}
	
    
	
	/// <summary>
	/// Sets the killed player as dead.
	/// </summary>	
	public void OtherPlayerDied (NetworkViewID playerID)
	{
		Player p = GameController.Instance.LookUpPlayer(playerID);
		if(p != null)
		{
			// An unknown ID is ignored.
			p.Dead = true;
		}
	}
	
	/// <summary>
	/// Initialises the game: loads the level, spawns the virus and sets up the HUD
	/// </summary>
	public void InitGame ()
	{
		// Load level if server
		if(Network.isServer && level != null)
		{
		    // The level loads before the spawn search below, so any tagged spawn points among the
		    // newly spawned tiles are found.
		    level.LevelFile = GameController.Instance.SelectedLevel;
		    level.Load();

            ScoreBoard sb = FindObjectOfType<ScoreBoard>();
            if(sb)
                sb.dedicatedServerMessage += level.LevelName;
		}

        // Find spawns points
		SpawnPointsList = GameObject.FindGameObjectsWithTag("SpawnPoint");

		// Each call creates a new virus avatar, and the field then refers to the newest one.
		GameObject go = Instantiate(GameController.Instance.virusAvatar) as GameObject;
        virusAvatar = go.GetComponent<VirusAvatar>();
		virusAvatar.Init();
		virusAvatar.Respawn();

		// This local shadows the hud field cached in Start, which the rest of the class uses.
		HUD hud = FindObjectOfType(typeof(HUD)) as HUD;
		if(hud != null)
		{
			hud.Init();
		}
        else
        {
            Debug.LogError("Failed to Init HUD!");
            GA.API.Error.NewEvent(GA_Error.SeverityType.error, "Failed to Init HUD!");
        }

        AudioController ac = FindObjectOfType<AudioController>();
        if(ac)
            ac.PlayAnnouncement(AnnouncementTypes.GameStart, Team.NoTeam);
	}    
    
	
	/// <summary>
	/// Any team other than Red or Blue scores 0.
	/// </summary>
	public int GetScoreOfTeam(Team team) {
		if (team == Team.Red)
		{
			return RedScore;
		}
		else if (team == Team.Blue)
		{
			return BlueScore;
		}
		
		return 0;
	}
	
	public void VirusPickup(NetworkViewID avatarID)
	{
		// The avatar is found by network ID; the virus avatar from InitGame must already exist.
		Avatar avatar = GameController.Instance.LookUpAvatarByID(avatarID);
		if(avatar != null)
		{
			virusAvatar.Pickup(avatar);
		}
        else
        {
            Debug.LogError("Could not pickup virus as the avatar could not be found!!");
        }
	}


    public void SetVirusPickupLocation(NetworkViewID locationID)
    {
        // Unity's bool test is false for a missing or destroyed avatar, so calls before InitGame
        // do nothing.
        if (virusAvatar)
        {
            virusAvatar.RespawnAt(locationID);
        }
    }

	void Start()
	{
		// InitGame searches spawns again later, after a server level load.
		SpawnPointsList = GameObject.FindGameObjectsWithTag("SpawnPoint");
	
        level = FindObjectOfType(typeof(Level)) as Level;

		hud = FindObjectOfType(typeof(HUD)) as HUD;
	}
	
	void Update()
	{
		// Only the server counts down; clients restart when they receive the RestartGame RPC.
		if(Victory && Network.isServer)
		{
			VictoryTimer += Time.deltaTime;
			// Once the HUD's end-of-round display time passes, Victory is cleared, clients are
			// told to restart, and then the server restarts itself.
			if(VictoryTimer >= hud.endOfRoundDisplayTime)
			{					
				Victory = false;
				VictoryTimer = 0;
				ClientController.Instance.networkView.RPC("RestartGame",RPCMode.Others);
				RestartGame();
			}
		}
	}
}
