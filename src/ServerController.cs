using UnityEngine;
using System.Collections;
using System.Collections.Generic;


/// <summary>
/// Server-side handling of master server registration, player connect and disconnect, joining,
/// melee and ping requests.
/// </summary>
public class ServerController : MonoBehaviourSingleton<ServerController> {
	
	private string gameName = string.Empty;
	
	private string gameComment = string.Empty;
	
	private float keepAlivesPerSecond = 1;
	
	private bool useNAT = false;
	
	private GameController gameController;
	private LevelController levelController;
	private float timeSinceLastKeepAliveSent = 0;
	
	/// <summary>
	/// Gets or sets the name of the masterserver game.
	/// </summary>
	/// <value>
	/// The name of the game.
	/// </value>
	public string GameName
	{
		get
		{
			return gameName;
		}
		set
		{
			gameName = value;
		}
	}
	/// <summary>
	/// Gets or sets the game comment.
	/// </summary>
	/// <value>
	/// The game comment.
	/// </value>
	public string GameComment
	{
		get
		{
			return gameComment;
		}
		set
		{
			gameComment = value;
		}
	}
	
	/// <summary>
	/// Gets or sets a value indicating whether this instance uses NAT.
	/// </summary>
	/// <value>
	/// <c>true</c> if this instance use nat; otherwise, <c>false</c>.
	/// </value>
	public bool UseNAT
	{
		get
		{
			return useNAT;
		}
		set
		{
			useNAT = value;
		}
	}
	
	// Use this for initialization
	private void Start () {
		//Gaining Access...
		gameController = MonoBehaviourSingleton<GameController>.Instance;
		levelController = MonoBehaviourSingleton<GameController>.Instance.LevelController;
	}
	
	// Update is called once per frame
	private void FixedUpdate () {
		
		if(Network.isServer)
		{
			timeSinceLastKeepAliveSent+=Time.deltaTime;
			// The interval is 1 / keepAlivesPerSecond, so a rate of 1 sends a KeepAlive to all
			// about once a second. Resetting to 0 drops any overshoot.
			if(timeSinceLastKeepAliveSent > (1f/keepAlivesPerSecond))
			{
				MonoBehaviourSingleton<ClientController>.Instance.networkView.RPC("KeepAlive",RPCMode.All);
				timeSinceLastKeepAliveSent = 0;
			}
		}		
	}
	
	//////////////////////////////////////////////////
	
	private void OnFailedToConnectToMasterServer(NetworkConnectionError info)
	{
		Debug.LogWarning("Could not connect to master server: " + info);
		GA.API.Error.NewEvent(GA_Error.SeverityType.error, "Could not connect to master server: " + info);
	}
	
	private void OnServerInitialized()
	{
		// netVersionString is used as the game type. An empty type or game name comes back as a
		// failure event in OnMasterServerEvent.
		MasterServer.RegisterHost(gameController.netVersionString, gameName, gameComment);
		
		levelController.InitGame();
	}
	
	
	/// <summary>
	/// Raises the master server event event.
	/// </summary>
	/// <param name='msEvent'>
	/// Ms event.
	/// </param>
	private void OnMasterServerEvent(MasterServerEvent msEvent)
	{
		
		if (msEvent == MasterServerEvent.RegistrationSucceeded)
		{
			
		}
		else if (msEvent == MasterServerEvent.RegistrationFailedGameName)
		{
			Debug.LogWarning("Server registration failed because an empty game name was provided");
			GA.API.Error.NewEvent(GA_Error.SeverityType.warning, "Server registration (to MS) failed because an empty game name was provided");
		}
		else if (msEvent == MasterServerEvent.RegistrationFailedGameType)
		{
			Debug.LogWarning("Server registration failed because an empty game type was provided");
			GA.API.Error.NewEvent(GA_Error.SeverityType.warning, "Server registration (to MS) failed because an empty game type was provided");
		}
		else if (msEvent == MasterServerEvent.RegistrationFailedNoServer)
		{
			Debug.LogWarning("Server registration failed because no server was running at " + gameController.MasterServerIP + ":" + gameController.MasterServerPort);
			GA.API.Error.NewEvent(GA_Error.SeverityType.warning, "Server registration failed because no master server was running at " + gameController.MasterServerIP + ":" + gameController.MasterServerPort);
		}
	}
	
	/// <summary>
	/// Raises the player connected event.
	/// </summary>
	/// <param name='netPlayer'>
	/// Net player.
	/// </param>
	private void OnPlayerConnected(NetworkPlayer netPlayer)
	{
		//We've recieved another player, chuck 'em a ViewNet ID and spawn 'em.
		Debug.Log("Player connected from " + netPlayer.ipAddress + ":" + netPlayer.port);
		
		MonoBehaviourSingleton<NetworkController>.Instance.playerCount++;
		// The server allocates the view ID and spawns the Player only locally. Clients learn of it
		// through later RPCs.
		NetworkViewID newPlayerID = Network.AllocateViewID();
		GameObject go = Instantiate(gameController.playerPrefab) as GameObject;
		
		Player p = go.GetComponent(typeof(Player)) as Player;
		p.PlayerID = newPlayerID;
		p.netPlayer = netPlayer;
		p.playerState = PlayerState.Inactive;
		
		//On the spawning client we don't want to render the player yet so we need to deactivate it here
		p.isControllingPlayer = false;
		
		// The player is registered under both its view ID and its NetworkPlayer, since later
		// lookups use either.
		gameController.RegisterPlayer(p, newPlayerID, netPlayer);
	}
	
	/// <summary>
	/// Raises the player disconnected event.
	/// </summary>
	/// <param name='netPlayer'>
	/// Net player.
	/// </param>
	private void OnPlayerDisconnected(NetworkPlayer netPlayer)
	{
		Debug.Log("Clean up after player " + netPlayer);
		
		// The disconnecting player is expected to be registered here. Every step below uses it.
		Player p = gameController.LookUpPlayer(netPlayer);
		
		//First clear out any pending NetMessages from this player else we exceprience a NullReferenceException
		MonoBehaviourSingleton<NetworkController>.Instance.networkView.RPC("CleanMessageQueue",RPCMode.Others,p.PlayerID);
		
		//Respawn virus if needed
		if((p.Avatar != null)&&(p.Avatar.HasVirus == true))
		{
			levelController.RespawnVirus();
		}
		
		//Notify everyone
		networkView.RPC("PlayerDisconnected" ,RPCMode.Others,p.PlayerID);
		
		//Take the players avatar away from him...
		gameController.UnregisterAvatar(p.PlayerID);

		//Destroy our avatar
		if(p.Avatar != null)
		{
			Destroy(p.Avatar.gameObject);
		}
		
		//Destory our voice chat
		SpeechDataController sdc = p.GetComponentInChildren(typeof(SpeechDataController)) as SpeechDataController;
		if(sdc != null)
		{
			//Remove all RPC Calls from this user as they have no gameobjects to talk with
			Network.RemoveRPCs(sdc.gameObject.networkView.viewID);
			Network.RemoveRPCs(netPlayer);
			Network.DestroyPlayerObjects(netPlayer);
			
			//Dont worry, when the player GO is destroyed all the children GO's are to!
		}
		//Destory the player object
		
		MonoBehaviourSingleton<NetworkController>.Instance.playerCount--;
		gameController.UnregisterPlayer(p.PlayerID, netPlayer);
		Destroy(p.gameObject);
		
		
	}
	
	//////////////////////////////////////////////////
	
	/// <summary>
	/// Starts the server.
	/// </summary>
	public void StartServer()
	{
		MonoBehaviourSingleton<NetworkController>.Instance.OpenServerPorts();
		
		// A null or empty password both turn the password off.
		if ( (MonoBehaviourSingleton<MenuController>.Instance.GamePassword == null) || (MonoBehaviourSingleton<MenuController>.Instance.GamePassword == string.Empty))
			{
		    Network.incomingPassword = null;	
		    } else {
			 Network.incomingPassword = MonoBehaviourSingleton<MenuController>.Instance.GamePassword;
			}		
		
		Network.maxConnections = MonoBehaviourSingleton<GameController>.Instance.maxConnections;
		// Network.maxConnections is set first, and the same limit is passed to InitializeServer.
		NetworkConnectionError err = Network.InitializeServer(gameController.maxConnections, gameController.ServerPort, useNAT);
		
		
		
		if (err != NetworkConnectionError.NoError)
		{
			GameObject.Find("PersistentData").GetComponent<PersistentData>().InsertError("A Connection Error Occured: " + err.ToString());
			// On failure, the error is stored for display before the server shuts down, which
			// reloads the level.
			ShutdownServer();
		} else {
			MonoBehaviourSingleton<NetworkController>.Instance.netState = NetState.WaitClient;
		}
	}

	/// <summary>
	/// Shutdowns the server.
	/// </summary>
	public void ShutdownServer()
	{
		//We're no longer connected, so reset the player count
		MonoBehaviourSingleton<NetworkController>.Instance.playerCount = 0;
		MasterServer.UnregisterHost();
		Network.Disconnect();
		MonoBehaviourSingleton<NetworkController>.Instance.netState = NetState.InMenu;
		Application.LoadLevel(Application.loadedLevel);                     // If this line is not here, you're stuck on the lobby after disconnecting
	}
	
	/////////////////////////////////////////////
	
	[RPC]
	private void RequestForGameState(string playerName, NetworkMessageInfo messageInfo)
	{
		Debug.Log(messageInfo.sender + " requested game state.");
		
		Player p = gameController.LookUpPlayer(messageInfo.sender);
		
		//While we are here assiged the user the spectator status
		p.playerState = PlayerState.Spectator;
		p.PlayerName = playerName;

		//Send PlayerID, BlueScore, RedScore score limit
		byte[] xmlByteData = System.Text.Encoding.ASCII.GetBytes(levelController.Level.LevelXMLData);
		// The argument order must match the client's ReceiveGameState parameters.
		networkView.RPC("ReceiveGameState", messageInfo.sender, p.PlayerID, levelController.BlueScore, levelController.RedScore, levelController.ScoreLimit, levelController.VictoryTimer ,xmlByteData);	
		//We only request the other players...
		foreach(Player otherPlayers in gameController.GetPlayers())
		{
			// Players without an avatar yet are sent when they join.
			if(otherPlayers.PlayerID == p.PlayerID || otherPlayers.Avatar == null)
			{
				continue;
			}

			byte[] statsbytes = GameStats.PackToBytes(otherPlayers.statistics);
			networkView.RPC("NewPlayerJoined", messageInfo.sender,otherPlayers.PlayerID ,otherPlayers.netPlayer, (int)otherPlayers.team, otherPlayers.Avatar.networkView.viewID, otherPlayers.PlayerName, statsbytes);

		}
	}
	
	[RPC]
	private void RequestPlayerJoin(NetworkViewID requesterID , int perferedTeam, NetworkMessageInfo messageInfo)
	{	//This message is for after the game state has been updated
		//This clients wants to spawn
		
		if(Network.isServer){
		
			Debug.Log(messageInfo.sender + " has joined the game.");
			
			// ChooseTeam decides the final team, which may differ from the one the client
			// preferred.
			Team tm = gameController.ChooseTeam((Team)perferedTeam);
			
			Player p = gameController.LookUpPlayer(messageInfo.sender);
			if(p == null)
			{
				return;
			}
			NetworkViewID playerID = p.PlayerID;
		
			//Flip to active state
			p.playerState = PlayerState.Player;
			
			//Choose what team the player should be on
			p.team = tm;
			
			//Insantiate an avatar
			NetworkViewID avatarNetID = Network.AllocateViewID();
			GameObject go = Instantiate(gameController.avatarPrefab)as GameObject;
			// The avatar is instantiated locally with a server-allocated view ID, and clients are
			// told that ID.
			go.networkView.viewID = avatarNetID;
			Avatar av = go.GetComponent<Avatar>();
			
			//Register the avatar to the player
			gameController.RegisterAvatar(av, playerID);
			p.Avatar = av;
			
			//Let the caller know what he is
			//Team, VirusState (idle,held), VirusOwner (playerNetID), AvatarID (the character's id so we can control it later)
			//For the virus we can optain it's state using the virus avatar script, the virus avatar is contained in the levelcontroller so this makes this GREAT! :)
			
			int virusState = (int)levelController.VirusAvatar.State;
			NetworkViewID virusHolderID = levelController.VirusAvatar.GetHolderID();
			
			// The requester gets its team, the virus state, the holder and its avatar ID before
			// anyone else is told of the join.
			networkView.RPC("JoinConfirmed", messageInfo.sender, (int)tm, virusState, virusHolderID, avatarNetID);	
			
			
			//We need to spawn the player on other client pcs.
			//We also need to pass the new avatar object to the spawned player
			
			byte[] statsbytes = GameStats.PackToBytes(p.statistics);
			
			VirusAvatar virusAvatar = FindObjectOfType(typeof(VirusAvatar)) as VirusAvatar;
			if((virusAvatar != null)&&(virusAvatar.Holder != null))
			{
				networkView.RPC("ReciveInitialVirusState", messageInfo.sender, virusAvatar.Holder.networkView.viewID);
			}
			
			networkView.RPC("NewPlayerJoined", RPCMode.Others, playerID, messageInfo.sender, (int)tm, avatarNetID, p.PlayerName, statsbytes);	
			
		}
	}
	
	[RPC]
	public void ProcessMeleeMessage(NetworkViewID attacker, NetworkViewID[] victims, NetworkMessageInfo info)
	{
		List<object> objs = new List<object>();
		objs.Add(attacker);
		foreach(NetworkViewID ids in victims)
		{
			objs.Add(ids);
		}
		// Melee is queued with the sender's timestamp instead of being handled at once. The
		// payload is laid out as attacker, victim, victim, and so on.
		NetMessage netMessage = new NetMessage( NetMessageID.Melee, info.timestamp, NetworkViewID.unassigned, info.sender, objs.ToArray());
		MonoBehaviourSingleton<NetworkController>.Instance.EnqueueMessage( netMessage );
	}
	
	public void ProcessMelee(object[] objs)
	{
		//First item is the attacker, rest are the victems
		NetworkViewID attackerNetID = (NetworkViewID) objs[0];
		
		List<Avatar> victems = new List<Avatar>();
		Avatar attacker = null;
		
		//Get avatars
		ArrayList avatars = gameController.GetAvatars();
		foreach(Avatar a in avatars)
		{
			if(attackerNetID == a.networkView.viewID)
			{
				attacker = a;
				continue;
			}
			// Index 0 is the attacker, so victims are read from index 1. The attacker's own avatar
			// is never counted as a victim.
			for(int i = 1 ; i < objs.Length ; i++)
			{	//Look for matches
				NetworkViewID netID = (NetworkViewID) objs[i];
				if(a.networkView.viewID == netID)
				{
					victems.Add(a);
					break;
				}
			}
		}
		
		//Now we have our avatar instances
		if(victems.Count < 1 || attacker == null)
		{	//there are no victems or attackers( for some reason) so return
			return;
		}
		//Are the victims actualy in range? Check again! :)
		float meleeRangeSquared = gameController.meleeRange*gameController.meleeRange*2;
		meleeRangeSquared = meleeRangeSquared + (meleeRangeSquared*0.10f); //Give it a 10% latency buffer
		float sqrMag;
		
		// The loop runs over a copy because victims are removed from the list inside it.
		Avatar[] victemsArray = victems.ToArray();
		foreach(Avatar a in victemsArray)
		{
			sqrMag = (attacker.transform.position-a.transform.position).sqrMagnitude;
			if(sqrMag > meleeRangeSquared)
			{	//Remove
				victems.Remove(a);
			}
			
			// The distance is stored even for removed victims. Only the kept ones use it below.
			a.DistanceFromMeleeAttacker = sqrMag;
		}
		
		if(victems.Count < 1)
		{	//There are no victems or attackers( for some reason) so return
			return;
		}

		//Tell our clients to play the audio and animation for the attacker
		MonoBehaviourSingleton<ClientController>.Instance.networkView.RPC("MeleeEffect",RPCMode.Others,attacker.networkView.viewID);	
		
		//Issue a force to each victim
		foreach(Avatar a in victems)
		{	//First calcualte the forcefactor
			// The fraction is distance / meleeRange, and Mathf.Lerp clamps it to 0..1. Distance 0
			// gives the maximum force. With range 2, a distance of 1 gives the midpoint, and 2 or
			// more (up to the buffered limit) gives the minimum.
			float f = Mathf.Lerp(gameController.meleeForceMax,gameController.meleeForceMin,Mathf.Sqrt(a.DistanceFromMeleeAttacker)/gameController.meleeRange); //Linearly interpolate betwixt the min and the max based on distance away from the attacker
			// The push points from the attacker to the victim. If they share a position, the
			// normalised vector is zero and no force is applied.
			Vector3 forceV = (a.transform.position - attacker.transform.position).normalized*f; //Just to make it a bit more pracitcle we normalise the vector...not exactly real world physics but hey!
			MonoBehaviourSingleton<ClientController>.Instance.networkView.RPC("MeleeForce",RPCMode.Others,a.networkView.viewID,forceV);	
		}
		
	}
	
	[RPC]
	private void RequestPingTimes(NetworkMessageInfo messageInfo)
	{
		//This just returns all player's ping times, no args necessary :)
		string pingString = string.Empty;
		ArrayList players = gameController.GetPlayers();
		foreach(Player p in players)
		{	//Pack up the string like so: 1;20,2;54, This means the player with netID '1' has a ping of 20ms, the player with netID '2' has a ping of 54ms
			// With no players the string stays empty. Otherwise every entry, including the last,
			// ends with a comma.
			pingString = pingString + p.PlayerID.ToString() + ";";
			pingString = pingString + Network.GetAveragePing(p.netPlayer) + ",";
		}
		MonoBehaviourSingleton<ClientController>.Instance.networkView.RPC("RecivePingTimes",messageInfo.sender,pingString);
	}
}
