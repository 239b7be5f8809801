/*
 * Buffers incoming RPCs as timestamped NetMessage objects in a priority queue keyed on send time,
 * then dispatches them each frame to avatars, players and the level controller. Update first
 * checks whether a playing client has gone idle and then drains the whole queue, dropping messages
 * tied to players on the disconnected list. Start points the master server and NAT facilitator at
 * GameController's settings, and Awake hooks UPnP discovery so found devices can have the server
 * port mapped and later unmapped. LateUpdate advances the outgoing-update deadline that
 * NetworkUpdateDue checks, and static console commands print network details.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Mono.Nat;
using System.Net;
using System.Net.Sockets;
using PQueue;
using System.Linq;

public class NetworkController : MonoBehaviourSingleton<NetworkController>
{
	//Hide these from the inspector
	[HideInInspector]
	public string serverIP;
	[HideInInspector]
	public int serverPort = 8888;
	[HideInInspector]
	public string serverName = "N/A";
	[HideInInspector]
	public string serverComment = "N/A";
	[HideInInspector]
	public int playerCount;
	[HideInInspector]
	public NetState netState = NetState.InMenu;

	/// <summary>
	/// Real-time deadline, in seconds since startup, after which NetworkUpdateDue reports true;
	/// only LateUpdate moves it forward.
	/// </summary>
	private float nextNetworkUpdateTime;
	/// <summary>
	/// Starts with capacity 128 and holds messages from the RPC handlers until the next Update
	/// drains them.
	/// </summary>
	PriorityQueue netMessages = new PriorityQueue(128);
	private int maxMessages = 0;
	/// <summary>
	/// Set once any device accepts a port mapping; quitting or destroying only tries to delete
	/// mappings while it is set.
	/// </summary>
	bool uPnPEnabled = false;
	/// <summary>
	/// Recently disconnected players; CheckMessageValid discards any queued message whose sender or
	/// view ID matches an entry.
	/// </summary>
	List<DisconnectedPlayer> disconnectedPlayers = new List<DisconnectedPlayer>();
	List<INatDevice> natDevices = new List<INatDevice>();
	GameController gameController;
	LevelController levelController;
	/// <summary>
	/// Stays at loopback until Start caches the host's real address.
	/// </summary>
	private string localAddress = "127.0.0.1";
	
	float timeSinceLastMessage = 0;
	/// <summary>
	/// Seconds a playing client may see an empty queue at the start of Update before it disconnects
	/// with an error.
	/// </summary>
	float idleTimeBeforeDisconnect = 7.0f;
	
	public void EnqueueMessage(NetMessage message)
	{
		// The send timestamp becomes the priority, so queue order follows when messages were sent
		// rather than when they arrived.
		netMessages.Enqueue( message, new ReversePriority<double>(message.timeSent) );
	}

	// Use this for initialization
	void Start () 
	{
		this.gameController = MonoBehaviourSingleton<GameController>.Instance;
		this.levelController = MonoBehaviourSingleton<GameController>.Instance.LevelController;

		// Set master server default IP and port
		if (gameController.MasterServerIP == null || gameController.MasterServerIP == string.Empty)
		{
			gameController.MasterServerIP = "ms1.masterserver.example";
			gameController.MasterServerPort = 7777;
		}
		

		// Set master server
		MasterServer.ipAddress = gameController.MasterServerIP;
		MasterServer.port = gameController.MasterServerPort;
		MasterServer.updateRate = 667;

		// Set NAT server
		Network.natFacilitatorIP = gameController.MasterServerIP;
		// The NAT facilitator is expected on the port after the master server's, so master port
		// 7777 gives 7778.
		Network.natFacilitatorPort = gameController.MasterServerPort + 1;
		//Request server list as soon as we can.
		MasterServer.RequestHostList(gameController.netVersionString);
		//Cache the local Ip address
		this.localAddress = GetLocalIPAddress();
		//Lets go do a poll.
		MasterServer.PollHostList();
		MasterServer.RequestHostList(gameController.netVersionString);
	}

	void Awake() 
	{
		
		// Handlers are attached before discovery starts, so devices reported straight away still
		// reach natDevices.
		Mono.Nat.NatUtility.DeviceFound += NatDeviceFound;
		Mono.Nat.NatUtility.DeviceLost += NatDeviceLost;
		
		// Start the UPnP discovery separate from the openPort() function so that multiple clients can uses the same instace of the lib
		Mono.Nat.NatUtility.StartDiscovery ();
	}

	// Update is called once per frame
	void Update () 
	{
		// The idle check must run before draining: the queue is emptied every frame, so a
		// non-empty queue here means something arrived since the last frame, whereas after
		// ProcessNetMessageQueue it would always look empty.
		UpdateNetIdelState();
		ProcessNetMessageQueue();
	}


	void LateUpdate()
	{
		// The deadline moves only after it has passed, so updates are due at most once per
		// maxNetworkUpdateInterval of real time; with an interval of 0.1 and a current time of
		// 5.03, the next deadline is 5.13.
		if(NetworkUpdateDue())
			nextNetworkUpdateTime = Time.realtimeSinceStartup + this.gameController.maxNetworkUpdateInterval;
	}
	
	void OnApplicationQuit () 
	{
		if(this.uPnPEnabled == true )
			CloseServerPorts();
	}
	
	void OnDestroy()
	{
		if(this.uPnPEnabled == true )
			CloseServerPorts();
	}

	void ProcessDisconnectedPlayersList()
	{
		//Try to remove the first item in the disconnected player list buffer after every 2 seconds.
		if (this.disconnectedPlayers.Count > 0)
		{
			// Removes at most the first entry per call, once more than 2 seconds of network time
			// have passed since its disconnect; an entry stamped 10.0 goes once Network.time
			// exceeds 12.0.
			if((Network.time - this.disconnectedPlayers[0].timeOfDissconnect) > 2.0)
			{
				this.disconnectedPlayers.RemoveAt(0);
			}
		}
	}

	private void UpdateNetIdelState()
	{
		//Make the client disconnect if it is not recieving messages
		if(Network.isClient && netState == NetState.Playing)
		{
			if(this.netMessages.Count <= 0)
			{
				// The timer grows only while the queue is empty, so with a 7-second limit at 60
				// fps about 420 empty frames in a row cause the disconnect.
				this.timeSinceLastMessage += Time.deltaTime;
				if(idleTimeBeforeDisconnect < timeSinceLastMessage && Network.isClient)
				{
					MonoBehaviourSingleton<ClientController>.Instance.UnknownErrorDisconnect();
				}
			}
			else
			{
				this.timeSinceLastMessage = 0;
			}
		}
	}

	void ProcessNetMessageQueue()
	{
		// Declared outside the try so the catch can report which message failed.
		NetMessage netMsg = null;
		
		//This is used to help catch any errors.
		try
		{
			Player player = null;
			Avatar avatar = null;
			// An exception ends the loop; the failing message has already been dequeued and is
			// lost, while messages still queued wait for the next frame.
			while( this.netMessages.Count > 0 )
			{
				netMsg = (NetMessage) this.netMessages.Dequeue();
				
				if( !CheckMessageValid( netMsg ) ) 
					continue;
				
				NetMessageID msgType = netMsg.netMessageID;
				NetworkViewID netViewID = netMsg.netViewID;
				object[] data = netMsg.data;
				
				switch( msgType )
				{	
				// A KeepAlive carries no payload and only resets the idle timer.
				case NetMessageID.KeepAlive:
					this.timeSinceLastMessage = 0;
					break;
				// All five avatar-state variants are handled the same way; passing the message ID
				// lets UpdateStateFromNetwork know which fields the data array holds.
				case NetMessageID.AvatarStateUpdate :
					avatar = this.gameController.LookUpAvatarByID( netViewID );
					if( avatar != null )
						avatar.UpdateStateFromNetwork( data, netMsg.timeSent, msgType );
					break;
				case NetMessageID.AvatarStateUpdatePosBatOnly :
					avatar = this.gameController.LookUpAvatarByID( netViewID );
					if( avatar != null )
						avatar.UpdateStateFromNetwork( data, netMsg.timeSent, msgType );
					break;
				case NetMessageID.AvatarStateUpdatePosOnly :
					avatar = this.gameController.LookUpAvatarByID( netViewID );
					if( avatar != null )
						avatar.UpdateStateFromNetwork( data, netMsg.timeSent, msgType );
					break;
				case NetMessageID.AvatarStateUpdatePosRotOnly :
					avatar = this.gameController.LookUpAvatarByID( netViewID );
					if( avatar != null )
						avatar.UpdateStateFromNetwork( data, netMsg.timeSent, msgType );
					break;
				case NetMessageID.AvatarStateUpdateRotOnly :
					avatar = this.gameController.LookUpAvatarByID( netViewID );
					if( avatar != null )
						avatar.UpdateStateFromNetwork( data, netMsg.timeSent, msgType );
					break;
				case NetMessageID.AvatarLaunchSwap :
					// Swaps launched by a dead player are dropped, and the lookup uses the
					// player's view ID rather than an avatar's.
					player = this.gameController.LookUpPlayer( netViewID );
					if( player != null && player.Dead == false )
						player.Avatar.LaunchSwap( netViewID, data );
					break;
				case NetMessageID.AvatarSwap :
					// The swapper and victim view IDs are the first two data items; a failed swap
					// is only logged as a warning.
					NetworkViewID swapperID = (NetworkViewID) data[0];
					NetworkViewID victimID = (NetworkViewID) data[1];
					
					if( !this.gameController.SwapAvatars(swapperID, victimID, netMsg.timeSent) ) 
						Debug.LogWarning("TODO: Have the client get the game state from the server if it could not swap. Get the server to cleanup or something if it could not do thew swap.");
					break;
				case NetMessageID.Melee:
					// Melee hits are resolved only on the server; a client drops the request here.
					if(Network.isClient)
						break;
					MonoBehaviourSingleton<ServerController>.Instance.ProcessMelee(data);
					break;
				case NetMessageID.MeleeAttackEffect:
					// The attacker's view ID comes from data[0], not from the message's own view
					// ID.
					Avatar attacker = this.gameController.LookUpAvatarByID((NetworkViewID)data[0]);
					if(attacker != null)
					{
						attacker.PlayMeleeEffect();
					}
					break;
				case NetMessageID.MeleeForce:
					Avatar victim = this.gameController.LookUpAvatarByID((NetworkViewID)data[0]);
					if(victim != null)
					{
						// data[1] is the melee force vector applied to the victim.
						victim.ApplyMelee((Vector3)data[1]);
					}
					break;
				case NetMessageID.VirusReset :
					NetworkViewID viewID = (NetworkViewID)data[0];
					this.levelController.SetVirusPickupLocation(viewID);
					break;
				case NetMessageID.Score :
					// The team arrives as an int in data[0], and the scoring player is looked up
					// from the message's view ID.
					Team team = (Team)(int)data[0];
	                player = this.gameController.LookUpPlayer(netViewID);

					this.levelController.UpdateScoreTrigger(team, player);

                    break;
				case NetMessageID.Death :
					NetworkViewID id = (NetworkViewID)data[0];

                    this.levelController.OtherPlayerDied(id);
					
					break;
				case NetMessageID.VirusPickedUp :
					this.levelController.VirusPickup( netViewID );
					break;
				case NetMessageID.VirusDrop :
					this.levelController.VirusAvatar.Drop();
					break;
				case NetMessageID.VirusStateUpdate:
					this.levelController.VirusAvatar.NetworkUpdate (data , netMsg.timeSent);
					break;
				case NetMessageID.RestartGame:
					this.levelController.RestartGame();
					break;
				case NetMessageID.DisplayEndGame:
					// data holds the winning team and then two ints, passed to DisplayEndGame in
					// that order.
					team = (Team)(int)data[0];
					this.levelController.DisplayEndGame(team, (int)data[1], (int)data[2]);
					break;
				case NetMessageID.AnimationValues:
					player = this.gameController.LookUpPlayer(netViewID);
					if(player != null && player.Avatar != null)
					{
						player.Avatar.ReciveAnimationValues(data);
					}
					break;
				// Unknown IDs are logged and sent as an error event through GA.API, and the loop
				// carries on with the next message.
				default :
					Debug.LogError("ERROR: Unknown Message ID in NetMessage Queue!");
					GA.API.Error.NewEvent(GA_Error.SeverityType.error, "Unknown Message ID in NetMessage Queue!");
					break;
				}
			}
		}
		catch (Exception ex)
		{
			// Logs the exception even when it was thrown before any message was dequeued; the
			// message ID is added only when one exists.
			Debug.LogException (ex);
			if(netMsg != null)
			{
				Debug.LogError("Error occured when processing message " + netMsg.netMessageID + " from the message queue");
				GA.API.Error.NewEvent(GA_Error.SeverityType.critical, "Error occured when processing message " + netMsg.netMessageID + " from the message queue.\n" + ex.ToString());
			}
		}
		
	}
	
	bool CheckMessageValid(NetMessage message)
	{
		if( message == null )
		{
			Debug.LogError("Recived Null NetMessage!!");
			return false;
		}
		
		
		// Every queued message is checked against each disconnected player in turn.
		foreach(DisconnectedPlayer player in disconnectedPlayers)
		{
			// A match on either the sender's NetworkPlayer or the view ID is enough to drop the
			// message.
			if(player.netPlayer == message.sender || player.playerID == message.netViewID)
			{
				Debug.Log("Recived old NetMessage! Ignoring the message!");
				return false;
			}
		}
		
		
		return true;
	}
	
	[RPC]
	public void CleanMessageQueue (NetworkViewID disconnectedPlayerID, NetworkMessageInfo info )
	{
		// Copies the queue into an array first, so entries can be removed from the live queue
		// while looping.
		NetMessage[] messages = netMessages.Cast<NetMessage>().ToArray();
		
		foreach(NetMessage message in messages)
		{
			// Removes messages tied to the disconnected player's view ID.
			if(message.netViewID == disconnectedPlayerID)
			{
				netMessages.Remove(message);
				Debug.Log("Cleaned up message from dissconnected player, message ID: " + message.netMessageID);
			}
		}
		
	}

	public string GetLocalIPAddress()
	{
		IPHostEntry host;
		string localIP = string.Empty;
		host = Dns.GetHostEntry(Dns.GetHostName());
		foreach (IPAddress ip in host.AddressList)
		{
			// InterNetwork is IPv4, so IPv6 entries are skipped.
			if (ip.AddressFamily == AddressFamily.InterNetwork)
			{
				localIP = ip.ToString();
			}
		}
		return localIP;
	}

	void NatDeviceFound (object sender, DeviceEventArgs args)
	{
		Debug.Log ("Nat device found: " + args.Device);
		// The devices gathered here are later used by the port-mapping methods and GetNetInfo.
		this.natDevices.Add (args.Device);
	}
	
	void NatDeviceLost (object sender, DeviceEventArgs args)
	{
		Debug.Log ("Nat device lost: " + args.Device);
		this.natDevices.Remove (args.Device);
	}

	public bool UPnPDevicesFound()
	{
		if(this.natDevices.Count > 0)
		{
			return true;
		}
		//This device doesnt support uPnP
		return false;
	}
	
	public void OpenServerPorts()
	{
		foreach(INatDevice natDevice in this.natDevices)
		{
			//First check to see
			if( natDevice.GetSpecificMapping(Protocol.Tcp, gameController.ServerPort).PublicPort < 0 &&
			   natDevice.GetSpecificMapping(Protocol.Udp, gameController.ServerPort).PublicPort < 0 )
			{
				try
				{
					// The public port is mapped to the same private port; if TCP succeeds but UDP
					// throws, the exception is logged and uPnPEnabled is not set for that attempt.
					natDevice.CreatePortMap(new Mapping (Protocol.Tcp, gameController.ServerPort, gameController.ServerPort));
					natDevice.CreatePortMap(new Mapping (Protocol.Udp, gameController.ServerPort, gameController.ServerPort));
					Debug.Log("UPnP Port mapping created for port " + gameController.ServerPort + " on device: " + natDevice );
					
					this.uPnPEnabled = true;
				}
				catch(Exception ex)
				{
					// Probably device error
					Debug.LogException(ex);
				}
			}
			else
			{
				Debug.LogWarning("Could not create port mapping with UPnP due to exisiting mapping on device " + natDevice);
			}
		}
	}
	
	public void CloseServerPorts()
	{
		// Tries the deletion on every known device, whether or not a mapping was created there,
		// and logs failures without stopping.
		foreach(INatDevice natDevice in this.natDevices)
		{
			try
			{
				natDevice.DeletePortMap(new Mapping (Protocol.Tcp, gameController.ServerPort, gameController.ServerPort));
				natDevice.DeletePortMap(new Mapping (Protocol.Udp, gameController.ServerPort, gameController.ServerPort));
				Debug.Log("UPnP Port mapping deleted for port " + gameController.ServerPort + " on device: " + natDevice );
			}
			catch(Exception ex)
			{
				// A device without the mapping
				Debug.LogException(ex);
			}
			
			// The flag is cleared inside the loop, so it stays set when no devices are known.
			this.uPnPEnabled = false;
			
		}
	}
	
	public bool NetworkUpdateDue()
	{
		
		// The comparison is strict, so a deadline equal to the current time is not yet due.
		if(Time.realtimeSinceStartup > this.nextNetworkUpdateTime)
		{
			return true;
		}
		return false;
	}

	[RPC]
	public void KeepAlive(NetworkMessageInfo info)
	{
		// Queued with the KeepAlive ID, no view ID and no data.
		NetMessage netMsg = new NetMessage(NetMessageID.KeepAlive, info.timestamp, NetworkViewID.unassigned, info.sender, null);
		// The KeepAlive goes straight into the queue, so it resets the idle timer both by making
		// the queue non-empty and when it is dispatched.
		this.netMessages.Enqueue(netMsg, new ReversePriority<double>(netMsg.timeSent));
	}

	[RPC]
	public void AvatarStateUpdate (NetworkViewID avatarID, Vector3 pos, float rotY, float battery, NetworkMessageInfo info)
	{
		// Each RPC packs its arguments into data in parameter order, which is the order the
		// dispatcher and the avatar read them back, and the NetworkMessageInfo timestamp becomes
		// timeSent.
		NetMessage netMsg = new NetMessage(NetMessageID.AvatarStateUpdate, info.timestamp, avatarID, info.sender, new object[] {pos, rotY, battery});
		this.netMessages.Enqueue(netMsg, new ReversePriority<double>(netMsg.timeSent));
	}

	[RPC]
	public void AvatarStateUpdatePosOnly(NetworkViewID avatarID, Vector3 pos, NetworkMessageInfo info)
	{
		NetMessage netMsg = new NetMessage(NetMessageID.AvatarStateUpdatePosOnly, info.timestamp, avatarID, info.sender, new object[] {pos});
		this.netMessages.Enqueue(netMsg, new ReversePriority<double>(netMsg.timeSent));
	}

	[RPC]
	public void AvatarStateUpdateRotOnly(NetworkViewID avatarID, float rotY, NetworkMessageInfo info)
	{
		NetMessage netMsg = new NetMessage(NetMessageID.AvatarStateUpdateRotOnly, info.timestamp, avatarID, info.sender, new object[] {rotY});
		this.netMessages.Enqueue(netMsg, new ReversePriority<double>(netMsg.timeSent));
	}

	[RPC]
	public void AvatarStateUpdatePosRotOnly(NetworkViewID avatarID, Vector3 pos, float rotY, NetworkMessageInfo info)
	{
		NetMessage netMsg = new NetMessage(NetMessageID.AvatarStateUpdatePosRotOnly, info.timestamp, avatarID, info.sender, new object[] {pos, rotY});
		this.netMessages.Enqueue(netMsg, new ReversePriority<double>(netMsg.timeSent));
	}

	[RPC]
	public void AvatarStateUpdatePosBatOnly(NetworkViewID avatarID, Vector3 pos, float battery, NetworkMessageInfo info)
	{
		NetMessage netMsg = new NetMessage(NetMessageID.AvatarStateUpdatePosBatOnly, info.timestamp, avatarID, info.sender, new object[] {pos, battery});
		this.netMessages.Enqueue(netMsg, new ReversePriority<double>(netMsg.timeSent));
	}
	
	[RPC]
	public void AvatarLaunchSwap (NetworkViewID playerID, Vector3 startPos, Quaternion direction, NetworkMessageInfo info)
	{
		// The player's view ID is stored as the message's view ID, and the dispatcher resolves it
		// with LookUpPlayer rather than LookUpAvatarByID.
		NetMessage netMsg = new NetMessage( NetMessageID.AvatarLaunchSwap, info.timestamp, playerID, info.sender, new object[] {startPos, direction} );
		this.netMessages.Enqueue(netMsg, new ReversePriority<double>(netMsg.timeSent));
	}

	[RPC]
	public void VirusStateUpdate(Vector3 pos, Quaternion rot, NetworkMessageInfo info)
	{
		// Virus updates carry an unassigned view ID, because the dispatcher always sends them to
		// the level controller's single VirusAvatar.
		NetMessage netMsg = new NetMessage(NetMessageID.VirusStateUpdate, info.timestamp, NetworkViewID.unassigned, info.sender, new object[] { pos, rot} );
		this.netMessages.Enqueue(netMsg, new ReversePriority<double>(netMsg.timeSent));
	}

	//Console Commands
	[CysatorCommand("GetNetMaxMessages", HelpText="Prints out the number of messages in the queue.")]
	public static void GetMessageCount( string[] Params )
	{
		// Reports the stored maxMessages value, not how many messages are queued now.
		int msgCount = MonoBehaviourSingleton<NetworkController>.Instance.maxMessages;
		GameController.Log("Maximum number of messages in queue: " + msgCount);
	}
	
	[CysatorCommand("GetNetworkVersion", HelpText="Prints out the network version string.")]
	public static void GetNetworkVersion ( string[] Params )
	{
		GameController.Log("Network version string: " + MonoBehaviourSingleton<GameController>.Instance.netVersionString);
	}
	
	[CysatorCommand("GetNetInfo", HelpText="Prints out the network information.")]
	public static void GetNetInfo ( string[] Params )
	{
		string netInfo = "Network Information: " +
			"\nLocal IP Address: " + MonoBehaviourSingleton<NetworkController>.Instance.localAddress + "\nNat Device(s):\n";
		foreach(INatDevice natDevice in MonoBehaviourSingleton<NetworkController>.Instance.natDevices)
		{
			// GetExternalIP is queried for each device as the text is built.
			netInfo += "Public IP: " + natDevice.GetExternalIP() + ", Additional Info: " + natDevice + "\n";
		}
		
		netInfo += "\n";
		// The report lists the game name and comment for servers and clients, and adds the address
		// and port only for clients.
		if(Network.isServer)
		{
			netInfo += "Currently running as dedicated server.\n";
			netInfo += "Game Name: " + MonoBehaviourSingleton<NetworkController>.Instance.serverName + "\n";
			netInfo += "Game Comment: " + MonoBehaviourSingleton<NetworkController>.Instance.serverComment + "\n";
		}
		else if(Network.isClient)
		{
			netInfo += "Currently connected to network server:\n";
			netInfo += "Server Address: " + MonoBehaviourSingleton<NetworkController>.Instance.serverIP + ":" + MonoBehaviourSingleton<NetworkController>.Instance.serverPort + "\n";
			netInfo += "Game Name: " + MonoBehaviourSingleton<NetworkController>.Instance.serverName + "\n";
			netInfo += "Game Comment: " + MonoBehaviourSingleton<NetworkController>.Instance.serverComment + "\n";
		}
		else
		{
			netInfo += "No connection(s) initialised.";
		}
		
		GameController.Log(netInfo);
	}
}
