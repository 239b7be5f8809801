using System;
using System.Threading;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;

using UnityEngine;


public class PersistentData : MonoBehaviour 
{
	private string settingsFile;

	public string SettingsFile
	{
		get { return settingsFile; }
	}

	public List<GameObject> levelTiles = new List<GameObject>();

	public string userLevelsFolder = "S.W.A.P/Levels/";			// These are the folders that the LEVELS ARE LOADED FROM!!
	public string officialLevelsFolder = @"./Levels/";

	public string defaultSettingsPath = "S.W.A.P/Settings.xml";	// These are the folders that the SETTINGS ARE LOADED FROM IF THE 'altSettingsPath'
	public string altSettingsPath = "./Settings.xml";						// IS UNAVAILABLE!

	private bool levelMetaDataLoaded = false;		// Bool if the meta data is loaded

	public bool LevelMetaDataLoaded
	{
		get { return levelMetaDataLoaded; }			// returns if the meta data is loaded.
	}					

	private List<LevelMetaData> levelMetaDataList = new List<LevelMetaData>();			// A LIST OF THE LEVELS META DATA.

	public List<LevelMetaData> LevelMetaDataList		// RETURNS A LIST OF THE LEVELS META DATA.
	{
		get { return levelMetaDataList;}
	}

	private bool levelsDirty = false;			// IF LEVELS ARE DIRTY, ONCE THE LEVELS HAVE BEEN REFRESHED THIs IS SET TOO FALSE.
	public bool LevelsDirty
	{
		get { return levelsDirty; }		//RETURNS TRUE IF A RELOAD OF ALL THE LEVELS IS NEEDED.
		set { levelsDirty = value; }	// SETS A BOOLEAN THAT TELLS EACH MENU, THAT A RELOAD OF ALL THE LEVELS IS NEEDED.
	}

	private Thread loadThread = null;			// A THREAD THAT HANDLES THE METADATA LOADING TO AVIIOD A FREEZING MENU.

	private string newVersionMessage = string.Empty;		// A STIRNG THAT CONTAINS THE NEW VERSION MESSAGE TOO DISPLAY TO THE CLIENT
	public string NewVersionMessage														// GETTER AND SETTER STUFF
	{get { return newVersionMessage; } set { newVersionMessage = value;}}				// GETTER SETTER STUFF

	// MEMBERS
	private Stack<string> ErrorStack = new Stack<string>();		// STORES ALL ERROR MESSAGES.

	/// <summary>
	/// Only one instance should survive. DestroyImmediate removes this component, not its
	/// GameObject.
	/// </summary>
	void Awake()
	{
		// look for a previous instance of this class
		PersistentData otherPDataInstance = Array.Find(FindObjectsOfType<PersistentData>(), p => p != this);
		// if we've found another instance hanging around
		if (otherPDataInstance != null && otherPDataInstance != this)
		{	
			// destroy ourselves
			Debug.LogWarning("Destorying second instance of PersistentData");
			DestroyImmediate(this);
		}		
	}

	void OnDestroy()
	{
		// if we've started loading levels
		if(loadThread != null && loadThread.IsAlive)
		{
			// urgently stop any stuff thats happeing
			Debug.Log("Had to abort level meta data loading thread due to pd destruction!!");
			// Abort and Join stop the worker before it writes more into the lists of a destroyed
			// object.
			loadThread.Abort();
			loadThread.Join();
		}
	}
	// Use this for initialization
	void Start () 
	{
		// dont destory this gameobject over level changes
		DontDestroyOnLoad(this);
		// get the settings file path WITHOUT FILE EXISTANCE CHECK
		WorkOutSettingsPaths();
		// Metadata loads on a worker thread, and LevelMetaDataList is filled without a lock.
		// Readers should wait for LevelMetaDataLoaded before using the list.
		loadThread = new Thread(this.LoadLevelMetaData);
		loadThread.Start();
	}

	void OnLevelWasLoaded(int level)
	{
		// this is what restores the level list when the game goes back too the menu
		if(level == 0 && levelsDirty)
		{
			// A reload happens only on scene 0 with LevelsDirty set. The old worker is stopped
			// first so that two threads never fill the same list.
			if(loadThread != null && loadThread.IsAlive)
			{
				Debug.Log("Had to abort level meta data loading thread due to scene re-load!!!");
				loadThread.Abort();
				loadThread.Join();
			}
			// Cleared before the new worker starts, so readers see not-loaded for the whole
			// reload.
			levelMetaDataLoaded = false;	// reset the var cos its reset again
			levelsDirty = false;
			LevelMetaDataList.Clear();
			loadThread = new Thread(this.LoadLevelMetaData);
			loadThread.Start();
		}
	}

	/// <summary>
	/// Null or empty messages are ignored. GetError returns the newest message first, and null when
	/// the stack is empty.
	/// </summary>
	public void InsertError(string s) { if (s != null && s != string.Empty) { ErrorStack.Push(s); } }	// STORE AN ERROR MASSAGE IN THE ERROR STACK.
	public string GetError() { if (ErrorStack.Count > 0) { return ErrorStack.Pop(); } return null; }		// GETS AN ERROR MASSAGE FROM THE ERROR STACK.
	public void ClearErrorStack() { ErrorStack.Clear(); }													// CLEARS THE ERRORSTACK.

	#region Settings Functions

	/// <summary>
	/// The alternate path is relative to the working directory and wins when it exists. The roaming
	/// fallback is used without an existence check.
	/// </summary>
	void WorkOutSettingsPaths()
	{
		// alternate file check//
		if(System.IO.File.Exists(altSettingsPath))
		{
			settingsFile = altSettingsPath;
		}
		else
		{
			// settings file path// "C:\Users\YourProfile\AppData\Roaming"
			string roamingPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
			settingsFile = Path.Combine(roamingPath, defaultSettingsPath);
		}
		Debug.Log("Using " + settingsFile + " For the settings file");

	}
	#endregion
	#region Level Functions

	/// <summary>
	/// User levels are listed before official ones, and only top-level files are included. With no
	/// files at all this returns with LevelMetaDataLoaded still false.
	/// </summary>
	private void LoadLevelMetaData()
	{
		LevelMetaDataList.Clear();

		//Grab the users levels folder from their roaming app data folder.
		string roamingPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
		// create the path 
		string levelPath = Path.Combine(roamingPath, userLevelsFolder);
		//Get all the files from this path.

		List<string> allLevelFiles = new List<string>();
		// if this directory exists
		if (Directory.Exists(levelPath))
		{
			// add any level files found here.
			allLevelFiles.AddRange(Directory.GetFiles(levelPath));
		}
		// if this directory exists
		if(Directory.Exists(officialLevelsFolder))
		{
			// add any official level files found here.
			allLevelFiles.AddRange(Directory.GetFiles(officialLevelsFolder));
		}
		// if we dont have any levels
		if (allLevelFiles.Count <= 0)
		{
			// give us a warning
			Debug.LogWarning("No Level files found.");
			// bye!
			return;
		}

		// this string stores the filetype of the level file in a read pos
		string fType = string.Empty;
		foreach (string levelFile in allLevelFiles)			// FOR EACH .lvl FILE FOUND
		{
			try
			{
				if(levelFile != null && levelFile.Length > 0)	// IF the LEVEL FILE STRING IS BIGGER THAN 0
				{
					fType = string.Empty;					// ENSURE THE FILETYPE STRING IS BLANK
					fType = System.IO.Path.GetExtension(levelFile);			// work out the level files extension.
					// Lowercasing lets "Arena.LVL" match as well.
					fType = fType.ToLower();						// ensure the file extension is lowercase
					if (fType == ".lvl")						// if the file is of the correct filetype
					{
						// Load the Level Files meta data, Save it in a list.
						LevelMetaDataList.Add(LoadMetaDataFromLevelFile(levelFile));
					}
				}
			}
			catch
			{
				// A thread abort is still rethrown by the runtime after this catch, so an abort
				// ends the loop.
				continue; // if anything fails skip this level
			}
		}
		// at this point the levels are loaded!
		// false until level list refreshed
		levelMetaDataLoaded = true;
	}

	/// <summary>
	/// A missing file still yields an entry, with only imagePath possibly set. A null
	/// deserialization result throws below, and the caller then skips the file.
	/// </summary>
	private LevelMetaData LoadMetaDataFromLevelFile(string file)
	{
		// This function extracts the LevelMetaData from the Level file.
		LevelMetaData metaData = new LevelMetaData();
		// If the Level file exists.
		if (System.IO.File.Exists(file))
		{
			// Get the xml of the level
			string fileData = System.IO.File.ReadAllText(file);

			// um convert to a stream
			using (Stream xmlStream = Level.GenerateStreamFromString(fileData))
			{
				//Setup the serlizer for the LevelContainer type.
				XmlSerializer serializer = new XmlSerializer(typeof(LevelContainer));
				// never resolve external entities from level files.
				XmlReaderSettings readerSettings = new XmlReaderSettings();
				readerSettings.XmlResolver = null;
				using (XmlReader xmlReader = XmlReader.Create(xmlStream, readerSettings))
				{
					//Read the contents of the xml file and convert them back to a LevelContainer.
					LevelContainer xmlLevelData = serializer.Deserialize(xmlReader) as LevelContainer;
					metaData.fullPath = file;
					metaData.displayName = xmlLevelData.name;
					metaData.gameType = xmlLevelData.gameType;
					metaData.recomendedPlayers = xmlLevelData.noOfPlayers;
					metaData.description = xmlLevelData.description;
				}
				//close the file.
				xmlStream.Close();
			}
		}

		//Load in an image.
		string imagePath = file;						            // Store the file path in another string
		// Assumes a four-character extension, so "Levels/Arena.lvl" becomes "Levels/Arena.png".
		imagePath = imagePath.Remove(imagePath.Length - 4);			// Remove the file type
		imagePath = imagePath + ".png";								// replace it with '.png'
		if (System.IO.File.Exists(imagePath)) { metaData.imagePath = imagePath; }		// If the image path exists, asign this filepath

		return metaData; // return the read meta data.
	}
	public void LoadLevelPreviewImage(LevelMetaData metaData)
	{
		if (metaData == null || metaData.imagePath == null || metaData.imagePath == string.Empty) 
		{ return; } // if the metadata is invalid, OR the image path is invalid/blank, dont do anything.
		try
		{
			// Adding 'file://' to the beginning of the path is the unity way of telling a
			// WWW or file path that were telling it the path is a local computer path not a URL path.
			string path = "file://" + Path.GetFullPath(metaData.imagePath);
			// The sprite takes the 256x256 region from the bottom-left corner, with its pivot
			// there and 100 pixels per unit.
			WWW www = new WWW(path);
			// the caller uses the image at once, so wait until the file is loaded.
			while (!www.isDone) { }
			// Create a sprite from the loaded texture.
			metaData.image = Sprite.Create(www.texture,new Rect(0,0,256,256), new Vector2(0,0),100);
		}
		catch(Exception ex)
		{ 
			Debug.LogException(ex); // If anything fails, dont care.
		}
	}	// LOAD THE IMAGE PREVIEW FOR A PREVIEW OF THE LEVELS BEING LOADED.
	
	#endregion
}
