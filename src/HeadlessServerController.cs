/*
 * Turns a build with no graphics device into a dedicated server. After a short delay it reads
 * command-line flags or an XML settings file into the server, game and menu singletons. It then
 * checks that a name, description and level were given and starts the server. Awake disables the
 * component on machines with a graphics device, so Update never runs there.
 */
using UnityEngine;
using System;

public class HeadlessServerController : MonoBehaviour
{
    private const string serverNameArg = "-name";
    private const string serverDescArg = "-desc";
    private const string levelArg = "-level";
    private const string passwordArg = "-pass";
    private const string pointsArg = "-points";
    private const string LanOnlyArg = "-lan";
    private const string portArg = "-port";
    private const string serverSettingsFileArg = "-settingsFile";

    /// <summary>
    /// Seconds to wait before reading arguments; Update counts this up.
    /// </summary>
    public float loadDelay = 3;
	private float delayedFor = 0;

	public void Awake()
	{
		// We are a server if the standard renderer is used.
		if (SystemInfo.graphicsDeviceID == 0)
		{
			Debug.Log("Runnging in headless mode!!");
			MonoBehaviourSingleton<GameController>.Instance.HeadlessServer = true;
		}
		else
		{
			// All together now, die, die, die!
			enabled = false;
		}
    }

    private void Update()
    {
		delayedFor += Time.fixedDeltaTime;
		if (delayedFor > loadDelay)
		{
			// We are a server if the standard renderer is used.
			if (SystemInfo.graphicsDeviceID == 0)
			{
				string[] myArgs = System.Environment.GetCommandLineArgs();
				// Starts at index 2, so the first two entries are never read as flags. Flags
				// compare case-insensitively, which is why the settings-file constant is lowered
				// too.
				for (int i = 2; i < myArgs.Length; i++)
				{
					Debug.Log("Processing Arg: " + myArgs[i]);

					if (myArgs[i].ToLower() == serverNameArg)     // -name 'server name'
        {
            // Reads the following argument as the value; a flag given last has none.
            ProcessServerNameArg(++i < myArgs.Length ? myArgs[i] : null);
					}
					else if (myArgs[i].ToLower() == serverDescArg)//-desc 'server description'
					{
						ProcessServerDescriptionArg(++i < myArgs.Length ? myArgs[i] : null);
					}
					else if (myArgs[i].ToLower() == levelArg)     // -level
					{
						ProcessLevelArg(++i < myArgs.Length ? myArgs[i] : null);
					}
					else if (myArgs[i].ToLower() == passwordArg)  // -pass
					{
						ProcessPasswordArg(++i < myArgs.Length ? myArgs[i] : null);
					}
					else if (myArgs[i].ToLower() == pointsArg)     // -points
					{
						ProcessPointsArg(++i < myArgs.Length ? myArgs[i] : null);
					}
					else if (myArgs[i].ToLower() == LanOnlyArg)
					{
						// disable the nat facility ie. -lan
						MonoBehaviourSingleton<ServerController>.Instance.UseNAT = false;
					}
					else if (myArgs[i].ToLower() == portArg)
					{
						ProcessPortArg(++i < myArgs.Length ? myArgs[i] : null);
					}
					else if (myArgs[i].ToLower() == serverSettingsFileArg.ToLower())
					{
						// A settings file starts the server at once, so any flags after it are
						// applied after StartServer has run.
						ProcessSettingsFileArg(++i < myArgs.Length ? myArgs[i] : null);
						StartServer();
					}
				}
				// A successful StartServer disables the component, so this second start is then
				// skipped.
				if (enabled)
					StartServer();
			}
		}
    }

    private void ProcessServerNameArg(string serverName)
    {     
		MonoBehaviourSingleton<ServerController>.Instance.GameName = serverName;
	}
	
	private void ProcessServerDescriptionArg(string serverDesc)
	{     
		MonoBehaviourSingleton<ServerController>.Instance.GameComment = serverDesc;
    }

    private void ProcessLevelArg(string levelName)
    {
		PersistentData persistentData = FindObjectOfType(typeof(PersistentData)) as PersistentData;
		if (persistentData)
		{
			foreach (LevelMetaData level in persistentData.LevelMetaDataList)
			{
				// The match is exact and case-sensitive. If several levels share the name the last
				// one wins, and with no match the selected level is left as it was.
				if (level.displayName == levelName)
				{
					MonoBehaviourSingleton<GameController>.Instance.SelectedLevel = level.fullPath;
				}
			}
		}
    }

    private void ProcessPasswordArg(string password)
    {
		// A missing or empty password leaves any earlier one in place.
		if (password == null || password == string.Empty)
			return;
		
		MonoBehaviourSingleton<MenuController>.Instance.GamePassword = password;
        Debug.Log("Password is set.");
    }
	
	private void ProcessPointsArg(string points)
	{
        try
        {
            // The value is clamped to 5..20, so "30" gives 20 and "2" gives 5, and a missing value
            // converts to 0 and becomes 5. On a parse error the limit stays unchanged.
            MonoBehaviourSingleton<GameController>.Instance.LevelController.ScoreLimit = Mathf.Clamp(Convert.ToInt32(points), 5, 20);
        }
        catch (FormatException e)
        {
            Debug.LogError("Input string is not a sequence of digits.");
            Debug.LogException(e);
        }
        catch (OverflowException e)
        {
            Debug.LogError("The number cannot fit in an Int32.");
            Debug.LogException(e);
        }		
	}
	
	private void ProcessPortArg(string port)
	{
		try
		{
			// There is no range check, so any Int32 is stored, and a missing value converts to 0.
			MonoBehaviourSingleton<GameController>.Instance.ServerPort = Convert.ToInt32(port);
		}
		catch( FormatException e )
		{
			Debug.LogError("Input string is not a sequence of digits.");
			Debug.LogException(e);
		}
		catch( OverflowException e )
		{
			Debug.LogError("The number cannot fit in an Int32.");
			Debug.LogException(e);
		}
	}

	/// <summary>
	/// The server's settings as a -settingsFile holds them: the values the other arguments give.
	/// </summary>
	public class ServerSettings
	{
		public string name;
		public string description;
		public string level;
		public string password;
		/// <summary>
		/// Kept as a string so an absent element stays null and is skipped instead of parsed.
		/// </summary>
		public string points;
		public string port;
		/// <summary>
		/// An absent element means false, which leaves NAT as it was.
		/// </summary>
		public bool lanOnly;
	}

	private void ProcessSettingsFileArg(string filePath)
	{
		ServerSettings serverSettings;
		try
		{
			var serializer = new System.Xml.Serialization.XmlSerializer(typeof(ServerSettings));
			System.Xml.XmlReaderSettings readerSettings = new System.Xml.XmlReaderSettings();
			// The reader refuses DTDs and resolves no external resources. Any failure to open or
			// parse the file logs and returns before a setting is applied.
			readerSettings.ProhibitDtd = true;
			readerSettings.XmlResolver = null;
			using (System.Xml.XmlReader reader = System.Xml.XmlReader.Create(filePath, readerSettings))
			{
				serverSettings = serializer.Deserialize(reader) as ServerSettings;
			}
		}
		catch (Exception e)
		{
			Debug.LogError("Could not read the server settings file: " + filePath);
			Debug.LogException(e);
			return;
		}

		ProcessServerNameArg(serverSettings.name);
		ProcessServerDescriptionArg(serverSettings.description);
		ProcessLevelArg(serverSettings.level);
		ProcessPasswordArg(serverSettings.password);
		// Points and port are applied only when present, since null would become 0 when converted.
		if (serverSettings.points != null)
			ProcessPointsArg(serverSettings.points);
		if (serverSettings.port != null)
			ProcessPortArg(serverSettings.port);
		if (serverSettings.lanOnly)
			MonoBehaviourSingleton<ServerController>.Instance.UseNAT = false;
	}

    /// <summary>
    /// Quits the application if the name, description or level is null or empty. Otherwise it
    /// switches to the main camera, starts the server, closes the menu and disables itself so
    /// Update stops.
    /// </summary>
    private void StartServer()
    {
		if (MonoBehaviourSingleton<ServerController>.Instance.GameName == null || MonoBehaviourSingleton<ServerController>.Instance.GameName == string.Empty)
		{
			Debug.LogError("Invlaid game name provided.");
			Application.Quit();
			return;
		}		
		if (MonoBehaviourSingleton<ServerController>.Instance.GameComment == null || MonoBehaviourSingleton<ServerController>.Instance.GameComment == string.Empty)
		{
			Debug.LogError("Invlaid game description provided.");
			Application.Quit();
			return;
		}
		if (MonoBehaviourSingleton<GameController>.Instance.SelectedLevel == null || MonoBehaviourSingleton<GameController>.Instance.SelectedLevel == string.Empty)
		{
			Debug.LogError("Invlaid level provided.");
			Application.Quit();
			return;
		}
		
        MonoBehaviourSingleton<GameController>.Instance.EnableMainCamera();
        MonoBehaviourSingleton<GameController>.Instance.DisableGUICamera();

		MonoBehaviourSingleton<ServerController>.Instance.StartServer();
		MonoBehaviourSingleton<MenuController>.Instance.MenuState = MenuState.None;

        // Goodbye
        enabled = false;
    }
}
