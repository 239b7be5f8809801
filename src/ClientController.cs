/*
 * Runs the client side of a legacy Unity networking session: connecting with a retry, handling
 * connection and disconnection events, and answering server RPCs. Joining goes in order:
 * OnConnectedToServer asks for the game state, ReceiveGameState builds the local player and level
 * and asks to join, and JoinConfirmed spawns the local avatar. NewPlayerJoined mirrors other
 * players as they arrive. Gameplay RPCs from Swap onward do not act directly; they wrap their
 * arguments with the sender's timestamp into NetMessages queued on NetworkController. Connection
 * status is shared through NetworkController's netState, server address, comment and playerCount
 * fields.
 */
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Client Controller Class.
/// 
/// This class implements all RPC methods to allow the server to control the clients state. 
/// This class also handles connecting to servers, and errors that occur during connection and gameplay.
/// 
/// </summary>
public class ClientController : MonoBehaviourSingleton<ClientController>
{

    // The player object that has been spawned in by the network.
    [HideInInspector]
    public Player localPlayer;

    GameController gameController;
    LevelController levelController;

    /// <summary>
    /// Counts Connect calls since the last successful connection or Disconnect. OnFailedToConnect
    /// retries only while this is below 2.
    /// </summary>
    int connectionAttempts;
    /// <summary>
    /// Set only by the HostData overload of Connect and cleared on success or Disconnect.
    /// OnFailedToConnect needs it non-null before it will retry.
    /// </summary>
    HostData connectingTo;

    /// <summary>
    /// Sent as an int in the RequestPlayerJoin call made by ReceiveGameState. It stays NoTeam until
    /// set through TeamPreference.
    /// </summary>
    Team teamPreference = Team.NoTeam;
	
	
    /// <summary>
    ///  Preferred team accessor.
    /// </summary>
    public Team TeamPreference
    {
        get { return teamPreference; }
        set { teamPreference = value; }
    }


	void Start () {
        gameController = MonoBehaviourSingleton<GameController>.Instance;
        levelController = MonoBehaviourSingleton<GameController>.Instance.LevelController;
        // Routing log output here lets the networking layer's logged errors be turned into
        // connection failures.
        Application.RegisterLogCallback(LogCallback);
        connectionAttempts = 0;
        connectingTo = null;
	}

    // We override how we handle an exception in the log to handle an exception caused by NAT
    // not working on the server.
    private void LogCallback(string condition, string stackTrace, LogType type)
    {
        // Only Error-level messages are inspected. Both checks are ordinal prefix matches, so the
        // text must match exactly, including case.
        if (type == LogType.Error)
        {
            if (condition.StartsWith("Receiving NAT punchthrough attempt from target", StringComparison.Ordinal))
            {
                // This error is caused by NAT punchthrough failure,
                // so we pass a FailedToConnect event to be handled (ie, without crashing)
                OnFailedToConnect(NetworkConnectionError.NATPunchthroughFailed);
            }
            else if (condition.StartsWith("Unhandled message 70 from", StringComparison.Ordinal))
            {
                // This second prefix is reported as the same punchthrough failure.
                OnFailedToConnect(NetworkConnectionError.NATPunchthroughFailed);
                
            }
        }
    }
	
    void OnConnectedToServer()
    {
        Debug.Log("Connected to server");
        // The server's reply to the request below arrives as ReceiveGameState.
        MonoBehaviourSingleton<NetworkController>.Instance.netState = NetState.WaitForGameState;
        // Clearing the retry state means a later failed connection starts counting attempts
        // afresh.
        connectingTo = null;
        connectionAttempts = 0;
        networkView.RPC("RequestForGameState", RPCMode.Server, MonoBehaviourSingleton<GameController>.Instance.PlayerName);
    }

    // Client needed to cleanup here, however, because the server is infact a client.
    // if the server runs both server and client code here the disconnect will execute twice.
    // hence the need for the check to ensure that it is not the server.
    void OnDisconnectedFromServer(NetworkDisconnection info)
    {
        Debug.Log("Disconnected from server: " + info);
        MonoBehaviourSingleton<NetworkController>.Instance.playerCount = 0;
        MonoBehaviourSingleton<GameController>.Instance.ResetState();
        MonoBehaviourSingleton<NetworkController>.Instance.netState = NetState.InLobby;

        PersistentData persistent_data = FindObjectOfType(typeof(PersistentData)) as PersistentData;

        // The host also receives this event, so it records nothing. A normal
        // DisconnectedFromServer is not treated as an error, and nothing is recorded if no
        // PersistentData object exists.
        if (!Network.isServer && info != NetworkDisconnection.DisconnectedFromServer && persistent_data != null)
        {
            persistent_data.InsertError("Disconnected from server: " + info.ToString());
            Debug.LogError("Disconnected from server: " + info.ToString());
        }
        
        // Reloading the current scene rebuilds it after the shared state was reset above.
        Application.LoadLevel(Application.loadedLevel);
        
    }

    void OnFailedToConnect(NetworkConnectionError error)
    {
        // Failures seen on a server instance, and NoError reports, are ignored.
        if (!Network.isServer && error != NetworkConnectionError.NoError)
        {
            Debug.Log("Failed to connect to server: " + error);
            GA.API.Error.NewEvent(global::GA_Error.SeverityType.error, "Failed to connect to server: " + error.ToString());
            // Trace: Connect(host) sets the count to 1, so the first failure retries and the retry
            // raises the count to 2. The second failure is then 2 < 2 = false, so the error is
            // recorded and the client disconnects: two attempts in all.
            if (connectionAttempts < 2 && connectingTo != null)
            {
                // The number logged is the count of attempts already made, before the retry below
                // increments it.
                Debug.LogWarning("Retrying connection to: " + connectingTo + ", for the " + connectionAttempts + "Time.");
                GA.API.Error.NewEvent(global::GA_Error.SeverityType.error, "Retrying connection to: " + connectingTo + ", for the " + connectionAttempts + "Time.");
                // The retry uses the address-and-port overload, which keeps connectingTo and sets
                // the server comment to Unknown.
                Connect(connectingTo.ip, connectingTo.port);
            }
            else
            {
                // This branch finds PersistentData by GameObject name, not by type as the other
                // handlers here do.
                GameObject.Find("PersistentData").GetComponent<PersistentData>().InsertError("A Connection Error Occured: " + error.ToString());
                Disconnect();
            }
        }

    }

    void OnFailedToConnectToMasterServer(NetworkConnectionError info)
    {
        Debug.LogError("Could not connect to master server: " + info);
        GA.API.Error.NewEvent(global::GA_Error.SeverityType.error, "Could not connect to master server: " + info);
    }

    void OnMasterServerEvent(MasterServerEvent msEvent)
    {
        if (msEvent == MasterServerEvent.HostListReceived)
        {
            
        }
    }

    public void Connect(HostData host)
    {
        if (!Network.isServer)
        {
            Network.Connect(host, MonoBehaviourSingleton<MenuController>.Instance.GamePassword);
            connectionAttempts++;
            connectingTo = host;
            // Only the first address is kept for NetworkController, though Network.Connect
            // receives the whole host.
            MonoBehaviourSingleton<NetworkController>.Instance.serverIP = host.ip[0];
            MonoBehaviourSingleton<NetworkController>.Instance.serverPort = host.port;
            MonoBehaviourSingleton<NetworkController>.Instance.playerCount = 0;
            MonoBehaviourSingleton<NetworkController>.Instance.serverComment = host.comment;
            
            Debug.Log("Connecting to server...");
            MonoBehaviourSingleton<NetworkController>.Instance.netState = NetState.WaitServer;
        }
    }

    /// <summary>
    /// Unlike the HostData overload, this one has no server check and leaves connectingTo
    /// unchanged.
    /// </summary>
    public void Connect(string[] IPs, int port)
    {
        Network.Connect(IPs, port, MonoBehaviourSingleton<MenuController>.Instance.GamePassword);
        connectionAttempts++;
        MonoBehaviourSingleton<NetworkController>.Instance.serverIP = IPs[0];
        MonoBehaviourSingleton<NetworkController>.Instance.serverPort = port;
        MonoBehaviourSingleton<NetworkController>.Instance.playerCount = 0;
        MonoBehaviourSingleton<NetworkController>.Instance.serverComment = "Unknown";
        Debug.Log("Connecting to server...");
        MonoBehaviourSingleton<NetworkController>.Instance.netState = NetState.WaitServer;
    }

    /// <summary>
    /// Does nothing on a server. Otherwise it clears retry state, resets NetworkController to empty
    /// IP, port 8888, zero players, empty comment and InMenu, then reloads the scene.
    /// </summary>
    public void Disconnect()
    {
        if (!Network.isServer)
        {
            connectingTo = null;
            connectionAttempts = 0;
            Network.Disconnect();
            MonoBehaviourSingleton<NetworkController>.Instance.serverIP = System.String.Empty;
            MonoBehaviourSingleton<NetworkController>.Instance.serverPort = 8888;
            MonoBehaviourSingleton<NetworkController>.Instance.playerCount = 0;
            MonoBehaviourSingleton<NetworkController>.Instance.serverComment = System.String.Empty;
            MonoBehaviourSingleton<NetworkController>.Instance.netState = NetState.InMenu;
            Application.LoadLevel(Application.loadedLevel);

        }
    }

    /// <summary>
    /// RPC this class listens for  when a player disconnects from the server.
    /// Make client unaware of the player.
    /// </summary>
    /// <param name="disconnectedPlayerID"> The NetworkViewID of the player that has just disconnected.</param>
    [RPC]
    void PlayerDisconnected(NetworkViewID disconnectedPlayerID)
    {
        // The lookup can fail, so the avatar is cleaned up only when both the player and its
        // avatar exist.
        Player p = MonoBehaviourSingleton<GameController>.Instance.LookUpPlayer(disconnectedPlayerID);
        if (p != null && p.Avatar != null)
        {
            // A carried virus is dropped first, while the avatar still exists, and only then is
            // the avatar unregistered and destroyed.
            if (p.Avatar.HasVirus)
            {
                MonoBehaviourSingleton<GameController>.Instance.LevelController.VirusAvatar.Drop();
            }
            MonoBehaviourSingleton<GameController>.Instance.UnregisterAvatar(disconnectedPlayerID);
            Destroy(p.Avatar.gameObject);
        }
        else
        {
            Debug.LogError("Problem during cleanup of mplayer on dissconnect, could not find player or avatar object");
        }
       
        // The count is decremented even when the lookup failed.
        MonoBehaviourSingleton<NetworkController>.Instance.playerCount--;
       
        if (p != null)
        {
            MonoBehaviourSingleton<GameController>.Instance.UnregisterPlayer(p.PlayerID, p.netPlayer);
            Destroy(p.gameObject);
        }
    }
    /// <summary>
    /// Player has been forcefully disconnected by the server.
    /// Likely due to bad ping.
    /// Record the error in persistent data and disconnect.
    /// </summary>
    [RPC]
    void ForcedDisconnect()
    {
        PersistentData persistent_data = FindObjectOfType(typeof(PersistentData)) as PersistentData;
        if (persistent_data != null)
        {
            Debug.LogError("Server has booted us because of bad (>500ms) ping times");
            persistent_data.InsertError("Ping time too high, server dropped the connection.");
            Disconnect();
        }
    }

    [RPC]
    public void UnknownErrorDisconnect()
    {
        PersistentData persistentData = FindObjectOfType(typeof(PersistentData)) as PersistentData;
        if (persistentData != null)
        {
            Debug.LogError("An Unknown error occured, did not recive any net message in the queue  ");
            persistentData.InsertError("Sorry, an unknown error occured.");
            Disconnect();
        }
    }

    
    /// <summary>
    /// Recives the game state from the server.
    /// </summary>
    /// <param name="newPlayerID"></param> 
    [RPC]
    void ReceiveGameState(NetworkViewID newPlayerID, int blueTeamScore, int redTeamScore, int scoreLimit, float victoryTimeRemaining, byte[] levelXMLData)
    {   
        // The local player is created and registered before the level loads, so later lookups by
        // its ID succeed.
        GameObject go = Instantiate(gameController.playerPrefab) as GameObject;
        localPlayer = go.GetComponent<Player>();
        localPlayer.PlayerID = newPlayerID;
        localPlayer.netPlayer = Network.player;
        localPlayer.isControllingPlayer = true;
        localPlayer.playerState = PlayerState.Spectator;
        localPlayer.PlayerName = MonoBehaviourSingleton<GameController>.Instance.PlayerName;
        
        gameController.RegisterPlayer(localPlayer, localPlayer.PlayerID, localPlayer.netPlayer);

        // The level arrives as bytes decoded as ASCII, so any byte outside ASCII becomes '?'.
        string levelXML = System.Text.Encoding.ASCII.GetString(levelXMLData);
        levelController.ScoreLimit = scoreLimit;
        // Order matters here: the XML must be set before Load, and Load must run before InitGame.
        levelController.Level.LevelXMLData = levelXML;
        levelController.Level.Load();
        levelController.InitGame();

        // A positive value resumes the victory countdown with the remaining time; zero or less
        // leaves the victory state as InitGame set it.
        if (victoryTimeRemaining > 0f)
        {
            levelController.VictoryTimer = victoryTimeRemaining;
            levelController.Victory = true;
        } 

        levelController.BlueScore = blueTeamScore;
        levelController.RedScore = redTeamScore;
        

        // Joins with the ID the server just assigned. The state stays WaitingToJoin until
        // JoinConfirmed arrives.
        networkView.RPC("RequestPlayerJoin", RPCMode.Server, newPlayerID, (int)teamPreference);
        MonoBehaviourSingleton<NetworkController>.Instance.netState = NetState.WaitingToJoin;
    }

    /// <summary>
    /// Receives the server confirmation to attach and control an avatar belonging to the local player.
    /// </summary>
    /// <param name="newPlayerTeam">the team of the player</param>
    [RPC]
    void JoinConfirmed(int newPlayerTeam, int virusState, NetworkViewID virusLocation, NetworkViewID avatarID)
    {
        // Instantiate the player object and animate it with the server.
        localPlayer.playerState = PlayerState.Player; 
        localPlayer.team = (Team)newPlayerTeam;
        
        GameObject avatar = Instantiate(gameController.avatarPrefab) as GameObject;
        // Giving the local copy the server-supplied view ID ties its NetworkView to the same
        // avatar on every peer.
        avatar.networkView.viewID = avatarID; // works as this in invoked at all clients
        Avatar avatarClass = avatar.GetComponent<Avatar>();
       
        gameController.RegisterAvatar(avatarClass, localPlayer.PlayerID);
        MonoBehaviourSingleton<NetworkController>.Instance.playerCount++;

        // virusLocation means the holder's avatar ID when the state is WithAvatar and the pickup
        // point's ID when it is AtPickupLocation. Any other state ignores it.
        levelController.VirusAvatar.State = (VirusAvatar.VirusState) virusState;
        if (levelController.VirusAvatar.State == VirusAvatar.VirusState.WithAvatar) {
            MonoBehaviourSingleton<GameController>.Instance.LevelController.VirusPickup(virusLocation);
        }
        else if (levelController.VirusAvatar.State == VirusAvatar.VirusState.AtPickupLocation) {
            levelController.SetVirusPickupLocation(virusLocation);
        }

        // When no spawn point is free, the avatar stays unspawned but is still assigned, and the
        // state still becomes Playing.
        GameObject spawnPoint = levelController.GetRandomSpawn(localPlayer.team);
        if (spawnPoint != null)
        {
            avatarClass.Respawn(spawnPoint);
        }
        else
        {
            Debug.LogWarning("No Spawn Point free for new player!");
            GA.API.Error.NewEvent(global::GA_Error.SeverityType.warning, "No Spawn Point free for new player!");
        }
		localPlayer.Avatar = avatarClass;
        MonoBehaviourSingleton<NetworkController>.Instance.netState = NetState.Playing;
    }


    /// <summary>
    /// Recieves a new networkViewID, NetworkPlayer id for a player whos just joined the game and instantiates
    /// a player locally with that network information.
    /// </summary>
    /// <param name="newPlayerID"> a new NetworkViewID assigned on the server to this player</param>
    /// <param name="newNetPlayer"> the player's network player</param>
    [RPC]
    void NewPlayerJoined(NetworkViewID newPlayerID, NetworkPlayer newNetPlayer, int newPlayerTeam, NetworkViewID avatarID, string newPlayerName, byte[] statsarray)
    {
        // if I got the packet then I know about me already, dont spawn another one for myself.
        if (localPlayer.PlayerID == newPlayerID)
        {
            return;
        }

        GameObject go = Instantiate(MonoBehaviourSingleton<GameController>.Instance.playerPrefab) as GameObject;
        Player playerScript = go.GetComponent<Player>();
        playerScript.PlayerID = newPlayerID;
        playerScript.netPlayer = newNetPlayer;
        playerScript.isControllingPlayer = false;
        playerScript.playerState = PlayerState.Player;
        playerScript.team = (Team)newPlayerTeam;
        playerScript.PlayerName = newPlayerName;
        // Statistics arrive packed as bytes and are rebuilt by GameStats.
        playerScript.statistics = GameStats.UnpackFromBytes(statsarray);

        MonoBehaviourSingleton<GameController>.Instance.RegisterPlayer(playerScript, newPlayerID, newNetPlayer);
        MonoBehaviourSingleton<NetworkController>.Instance.playerCount++;


        GameObject avatar = Instantiate(MonoBehaviourSingleton<GameController>.Instance.avatarPrefab) as GameObject;
        avatar.networkView.viewID = avatarID; // works as this in invoked at all clients
        Avatar avatarClass = avatar.GetComponent<Avatar>();

        MonoBehaviourSingleton<GameController>.Instance.RegisterAvatar(avatarClass, newPlayerID);
        
        playerScript.Avatar = avatarClass;

        
    }

    [RPC]
    void RecivePingTimes(string pings)
    {
        // GetPlayers returns an untyped ArrayList, and the inner foreach casts each element to
        // Player.
        ArrayList players = gameController.GetPlayers();

        // Format received: <PlayerID>;<ping>,<PlayerID>;<ping>,...
        string[] data = pings.Split(',');
        // For example, "a;40,b;85," splits into "a;40", "b;85" and an empty string; the empty
        // trailing piece is skipped.
        foreach (string datum in data)
        {
            if (datum != null && datum != string.Empty)
            {
                string[] currentPlayer = datum.Split(';');
                // loop through each player.
                foreach (Player player in players)
                {
                    NetworkViewID fromDatum = player.PlayerID;
                    // Matching compares the ID's string form with the first field. A datum "a;40"
                    // sets PingTime to 40 for the player whose PlayerID prints as "a", and IDs
                    // with no match are ignored.
                    if (fromDatum.ToString() == currentPlayer[0])
                    {
                        player.PingTime = Convert.ToInt32(currentPlayer[1]);
                        break;
                    }
                }

            }
        }
    }

    [RPC]
    void ReciveInitialVirusState(NetworkViewID holderID)
    {
        // An unassigned holder means nobody holds the virus, so there is nothing to attach.
        if (holderID == NetworkViewID.unassigned) {
            return;
        }
        MonoBehaviourSingleton<GameController>.Instance.LevelController.VirusPickup(holderID);
    }

    // RPC used for when the remote avatar swaps 
    [RPC]
    public void Swap(NetworkViewID swapperID, NetworkViewID victimID, NetworkMessageInfo info) {
        // Queued with the sender and send time for NetworkController to process later. swapperID
        // fills both the message's player slot and the first payload value.
        NetMessage qMessage = new NetMessage(NetMessageID.AvatarSwap, info.timestamp, swapperID, info.sender, swapperID, victimID);
        MonoBehaviourSingleton<NetworkController>.Instance.EnqueueMessage(qMessage);
    }

    // RPC used for giving another client information about someones melee attacking
    [RPC]
    public void MeleeForce(NetworkViewID victimID, Vector3 force, NetworkMessageInfo info)
    {
        // The player slot is left unassigned; the victim and force form the payload.
        NetMessage qMessage = new NetMessage(NetMessageID.MeleeForce, info.timestamp, NetworkViewID.unassigned, info.sender, victimID, force);
        MonoBehaviourSingleton<NetworkController>.Instance.EnqueueMessage(qMessage);
    }

    [RPC]
    public void MeleeEffect(NetworkViewID attackerID, NetworkMessageInfo info)
    {
        NetMessage qMessage = new NetMessage(NetMessageID.MeleeAttackEffect, info.timestamp, NetworkViewID.unassigned, info.sender, attackerID);
        MonoBehaviourSingleton<NetworkController>.Instance.EnqueueMessage(qMessage);
    }

    [RPC]
    public void Score (NetworkViewID scoringPlayer, int team, NetworkMessageInfo info) 
    {
        NetMessage qMessage = new NetMessage(NetMessageID.Score, info.timestamp, scoringPlayer, info.sender, team);
        MonoBehaviourSingleton<NetworkController>.Instance.EnqueueMessage(qMessage);
    }

    [RPC]
    public void Death(NetworkViewID dieingPlayer, NetworkMessageInfo info)
    {
        NetMessage qMessage = new NetMessage(NetMessageID.Death, info.timestamp, dieingPlayer, info.sender, dieingPlayer);
        MonoBehaviourSingleton<NetworkController>.Instance.EnqueueMessage(qMessage);
    }

    [RPC]
    public void VirusPickup(NetworkViewID avatarID, NetworkMessageInfo info)
    {
        NetMessage qMessage = new NetMessage(NetMessageID.VirusPickedUp, info.timestamp, avatarID, info.sender, avatarID);
        MonoBehaviourSingleton<NetworkController>.Instance.EnqueueMessage(qMessage);
    }

    [RPC]
    public void VirusDrop(NetworkMessageInfo info)
    {
        // A drop carries no payload, so null is passed.
        NetMessage qMessage = new NetMessage(NetMessageID.VirusDrop, info.timestamp, NetworkViewID.unassigned, info.sender, null);
        MonoBehaviourSingleton<NetworkController>.Instance.EnqueueMessage(qMessage);
    }
    [RPC]
    public void ResetVirus(NetworkViewID SpawnID, NetworkMessageInfo info)
    {
        NetMessage qMessage = new NetMessage(NetMessageID.VirusReset, info.timestamp, NetworkViewID.unassigned, info.sender, SpawnID);
        MonoBehaviourSingleton<NetworkController>.Instance.EnqueueMessage(qMessage);
    }

    [RPC]
    public void RestartGame(NetworkMessageInfo info)
    {
        NetMessage qMessage = new NetMessage(NetMessageID.RestartGame, info.timestamp, NetworkViewID.unassigned, info.sender);
        MonoBehaviourSingleton<NetworkController>.Instance.EnqueueMessage(qMessage);
         
    }

    [RPC]
    public void DisplayEndGame(int team, int blueTeamScore, int redTeamScore, NetworkMessageInfo info)
    {
        // The winning team and both scores travel as the payload.
        NetMessage qMessage = new NetMessage(NetMessageID.DisplayEndGame, info.timestamp, NetworkViewID.unassigned, info.sender, team, blueTeamScore, redTeamScore);
        MonoBehaviourSingleton<NetworkController>.Instance.EnqueueMessage(qMessage);
    }

    [RPC]
    public void AnimationValues(NetworkViewID playerID, float strafe, int movementState, NetworkMessageInfo info)
    {
        // The strafe value and movement state are queued for the given player.
        NetMessage qMessage = new NetMessage(NetMessageID.AnimationValues, info.timestamp, playerID, info.sender, strafe, movementState);
        MonoBehaviourSingleton<NetworkController>.Instance.EnqueueMessage(qMessage);
    }

}
