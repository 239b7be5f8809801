using UnityEngine;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;

public enum LevelEditorState
{
	EditorMode,
	FreeCameraMode,
	Loading,
	Saving,
	Warning
}

public class LevelEditor : MonoBehaviour 
{
	public GameObject hexTilePrefab;
	public GameObject stadium;
	public GameObject editorLight;
	
	// gui - for use/display after everything loaded
	public GameObject[] hexTiles; // These are LevelTileBases
		public GameObject[] trapTiles;
		public GameObject[] objectiveTiles;
		public GameObject[] terrainTiles;
		public GameObject[] miscTiles;
	private List<GameObject> fullHexTileList = new List<GameObject>();
	
	 // All hexTiles
	// these are the loaded blocks that compose the level. Will able to export and import level definitions for playlist levels too.
	private int width = 9;
	private int height = 9;
	private float HexSideLength = 11.04f;
	private List<HexTile> hexList = new List<HexTile>();
	
	private LevelEditorState editorState = LevelEditorState.EditorMode;
	
	private HexTile centreTile;
	
	private LevelContainer levelContainer;
	[HideInInspector]
	public LEGUI gui;
	
	// Metadata
	[HideInInspector]
	public string levelName = string.Empty;
	[HideInInspector]
	public string gameType = string.Empty;
	[HideInInspector]
	public string noOfPlayers = "4 to 6";
	[HideInInspector]
	public string levelDescription = "Describe your level.";
	
	private string fileText = null;
	
	public LevelEditorState EditorState{
		get{
			return editorState;
		}
		set{
			editorState = value;
		}
	}
	// Use this for initialization
	void Start () 
	{	
		List<GameObject> traps = new List<GameObject>();
		List<GameObject> objectives = new List<GameObject>();
		List<GameObject> terrain = new List<GameObject>();
		List<GameObject> misc = new List<GameObject>();
		

		
		PersistentData pData = FindObjectOfType<PersistentData>();
		if(pData != null)
		{
			// level tiles are populated from persistent data, and grouped and sorted in their groups here
			foreach(GameObject go in pData.levelTiles)
			{			
				// Category comes only from the tag; untagged prefabs are logged and left out of
				// all lists, including the lookup used by Import.
				if(go.tag == "TileTrap") // The controller should confirm that these tags exist and are setup correctly.
				{
					traps.Add(go);
				}
				else if(go.tag == "TileObjective")
				{
					objectives.Add(go);
				}
				else if(go.tag == "TileTerrain")
				{
					terrain.Add(go);
				}
				else if(go.tag == "TileMisc")
				{
					misc.Add(go);
				}
				else
				{
					Debug.LogWarning("Could not identify the level tile called: " + go.name + ", taqgged: " + go.tag);
				}
			}
			
			// overwrite the lists with new, sorted versions of the lists
			trapTiles = CleanTileArray(traps.ToArray());
			objectiveTiles = CleanTileArray(objectives.ToArray());
			terrainTiles = CleanTileArray(terrain.ToArray());
			miscTiles = CleanTileArray(misc.ToArray());
			
			// Sorting reads LevelTileBase.displayName, so tagged prefabs without that component
			// are left out of the lists first.
			trapTiles = SortTileArray(trapTiles);
			objectiveTiles = SortTileArray(objectiveTiles);
			terrainTiles = SortTileArray(terrainTiles);
			miscTiles = SortTileArray(miscTiles);
			
			fullHexTileList.AddRange(trapTiles);
			fullHexTileList.AddRange(objectiveTiles);
			fullHexTileList.AddRange(terrainTiles);
			fullHexTileList.AddRange(miscTiles);
		}
		else
		{
			Debug.LogError("Could not retrieve Level tile list.");
		}
		
		// The tile list starts on Objectives; without PersistentData it is null and the GUI draws
		// no entries.
		hexTiles = objectiveTiles;
		
		GenerateGrid();
	}
	
	private GameObject[] CleanTileArray(GameObject[] array)
	{
		// Null and empty arrays are returned unchanged.
		if(array == null || array.Length <= 0)
		{
			return array;
		}
		
		List<GameObject> goList = new List<GameObject>();
		goList.AddRange(array);
		
		foreach(GameObject go in array)
		{
			LevelTileBase ltb = go.GetComponent<LevelTileBase>();
			if(ltb == null)
			{
				goList.Remove(go);
			}
		}		
		return goList.ToArray();
	}
	
	private GameObject[] SortTileArray(GameObject[] array)
	{
		if(array == null || array.Length <= 0)
		{
			return array;
		}
		List<GameObject> goList = new List<GameObject>();
		goList.AddRange(array);
		goList.Sort(delegate(GameObject p1, GameObject p2) {
			return p1.GetComponent<LevelTileBase>().displayName.CompareTo(p2.GetComponent<LevelTileBase>().displayName);});
		return goList.ToArray();
	}
	
	void OnDrawGizmos()
	{
		foreach(HexTile hT in hexList)
		{
			hT.GizmoDraw(Color.white);	
		}
		if(gui!=null && gui.selectedHexTiles.Count>0)
		{
			foreach(HexTile hT in gui.selectedHexTiles)
			{
				hT.GizmoDraw(Color.green);	
			}
		}
	}
	

	// file: file to import, limit to one level at a time, quick enough, and less messy.
	public void Import(string a_File)
	{
		if(a_File == null || a_File == string.Empty)
		{
			Debug.LogError("Error: No Level file selected for Import!");
			GA.API.Error.NewEvent(GA_Error.SeverityType.error, "Level Editor: No Level file selected for Import!");
			return;
		}
		
		FileInfo fInfo = new FileInfo(a_File);
		// Read-only files are rejected even though the file is only being read.
		if(fInfo.IsReadOnly){
			Debug.LogWarning("Cannot import from read only file!!");
			GA.API.Error.NewEvent(GA_Error.SeverityType.warning, "Level Editor: Cannot import from read only file!!");
			return;
		}
		
		// Read levelcontainer class from file
		XmlSerializer serializer = new XmlSerializer(typeof(LevelContainer));
		//create filestream
		FileStream stream = new FileStream(a_File, FileMode.Open);
		XmlReaderSettings readerSettings = new XmlReaderSettings();
		// DTD processing is turned off and no resolver is set, so the file cannot pull in external
		// entities.
		readerSettings.ProhibitDtd = true;
		readerSettings.XmlResolver = null;
		XmlReader reader = XmlReader.Create(stream, readerSettings);
		LevelContainer level;
		try
		{
			level = serializer.Deserialize(reader) as LevelContainer;
		}
		finally
		{
			reader.Close();
			stream.Close();
		}
		
		// Set metadata
		levelName = level.name;
		gameType = level.gameType;
		noOfPlayers = level.noOfPlayers;
		if(level.description != null)
		{
			levelDescription = level.description;
		}
		// Make sure levelgrid exists to instantiate prefabs onto
		if(hexList.Count == 0)
		{
			// The grid is rebuilt only when it is empty; tiles are matched by position, so the
			// grid layout must match the one used at export.
			GenerateGrid();
		}
		
		// Process all tilemarkers
		foreach(TileData tile in level.tiles)
		{
			foreach(HexTile hexTile in hexList)
			{
				if(TilePosMatch(hexTile, tile))
				{
					// Make sure TilePos Match Unique
					foreach(GameObject go in fullHexTileList)
					{
						LevelTileBase ltb = (go.GetComponent<LevelTileBase>());
						string ltbName = string.Empty;
						if(ltb)
						{
							ltbName = ltb.tileName;
						}
						else
						{
							Debug.LogError("Could not find valid level tile base script on loaded level tile. Did you tag part of a tile prefab incorectly?");
						}
						
						// Tiles are matched by tileName, not displayName; a saved name with no
						// matching prefab leaves that cell empty without any message.
						if( ltbName == tile.name)
						{
							Debug.Log("Creating tile type "+ tile.name );
							
							hexTile.TileType = go;
							LevelTileBase ltb2 = hexTile.TileInstance.GetComponent<LevelTileBase>();
							
							if(ltb2!=null) 
							{
								ltb2.tileData = tile;
								ltb2.LoadFromData();
							}
							else
							{
								Debug.LogError("Failed to create tile type "+ tile.name);
								GA.API.Error.NewEvent(GA_Error.SeverityType.error, "Level Editor: Failed to create tile type "+ tile.name);
							}
							// Only the first prefab with a matching name is used; the outer break
							// stops after the first cell within range.
							break; // goes to next tile marker
						}
					}
					break; // goes to next tile marker
				}
			}
		}
	}
	// file: file to export, limit to one level at a time, quick enough, and less messy.
	public void Export(string a_File)
	{
		if(a_File == string.Empty || a_File == null)
		{
			Debug.LogError("Error: No Level file selected for Export!");
			GA.API.Error.NewEvent(GA_Error.SeverityType.error, "Level Editor: No Level file selected for Export!");
			return;
		}
		
		// Create levelcontainer class to write
		levelContainer = new LevelContainer();
		// Process metadata
		levelContainer.name = levelName;
		levelContainer.gameType = gameType;
		levelContainer.noOfPlayers = noOfPlayers;
		levelContainer.description = levelDescription;
		// Process alltiles
		foreach(HexTile hexTile in hexList)
		{
			if(hexTile.TileInstance != null)
			{
				LevelTileBase ltb = hexTile.TileInstance.GetComponent<LevelTileBase>();
				if(ltb!=null) 
				{
					ltb.SaveToData();
					levelContainer.tiles.Add(ltb.tileData);
				}
			}
		}
		// Save levelcontainer class to file
		XmlSerializer serializer = new XmlSerializer(typeof(LevelContainer));
		//create filestream
		FileStream stream = new FileStream(a_File, FileMode.Create);	
		serializer.Serialize(stream, levelContainer);	
		stream.Close();
	}
	
	public void DeleteGrid()
	{	
		centreTile = null;
		
		foreach(HexTile tile in hexList)
		{	
			DeleteTile(tile);
		}
		
		hexList.Clear();
	}
	
	public void DeleteTile(HexTile tile)
	{
		tile.ClearType();
		
		Destroy(tile.gameObject);
	}
	
	public void GenerateGrid()
	{
			
		DeleteGrid();
		
		// Hex inradius: r = 0.5*sqrt(3)*11.04 ≈ 9.56, so columns are 1.5*11.04 = 16.56 apart, rows
		// 19.12 apart, and odd columns are shifted by r.
		float r = (float)((0.5) * Mathf.Sqrt(3) * HexSideLength); // r
		float w = 2*r; // width
		float h = (1.5f * HexSideLength); // height
		
		if(hexTilePrefab != null){
			for(int i = 0; i < width; i++){
				for(int j = 0; j < height; j++){
					
					GameObject instGO = Instantiate(hexTilePrefab) as GameObject;
					if(instGO != null){

						HexTile hexTile = instGO.GetComponent<HexTile>();
						hexTile.InitHexTile(new Vector3(i*h, 0.0f, j*w + ((i&1)*r) ), HexSideLength, r);
						hexList.Add(hexTile);
						
						// Try to set centreTile
						if(i==(width/2) && j == (height/2))
						{
							centreTile = hexTile;
						}
					}
				}
			}
		}
		
		if(centreTile!=null)
		{
			// Squared radius (11.04*7)^2 ≈ 5972, about 77.3 units, which trims the rectangle into
			// a rough circle.
			float limit = (HexSideLength*7.0f)*(HexSideLength*7.0f); // Magic enough for now
			
			// Delete outlier tiles
			List<HexTile> outlierHexTiles = new List<HexTile>();
			foreach(HexTile hexTile in hexList)
			{
				float distance = (hexTile.gameObject.transform.position-centreTile.transform.position).sqrMagnitude; 
				if(distance> limit)
				{
					outlierHexTiles.Add(hexTile);
				}
			}
			foreach(HexTile hexTile in outlierHexTiles)
			{
				hexList.Remove(hexTile);
				// DestroyImmediate removes the outliers in this same frame, before the recentring
				// loop runs.
				DestroyImmediate(hexTile.gameObject);
			}
			
			// Move center tile position to origin
			Vector3 dist = Vector3.zero-centreTile.transform.position;
			foreach(HexTile hexTile in hexList)
			{
				hexTile.transform.position += dist;
			}
		}
	}
	
	// Comparison between tiles
	private bool TilePosMatch(HexTile hexTile, TileData tileData)
	{
		// if vector is close to the tile, this has to be better than using physics to get name for no reason
		Vector3 tilePos = new Vector3(tileData.posX, tileData.posY, tileData.posZ);
		float distance = (tilePos-hexTile.transform.position).sqrMagnitude;
		// Squared distance below 1 means the saved position is within 1 unit of the cell centre.
		if(distance<1.0f)
		{
			return true;
		}
		return false;
	}
		
	public bool isLevelFunctional()
	{
		// a rather manual and somewhat slow function, but functional
		// Must have: 2 spawns, 2 home bases, at least one normal objective(outside force field). maybe at least one consumable spawn.
		
		bool redBase = false;
		bool blueBase = false;
		bool redObj = false;
		bool blueObj = false;
		bool objectSpawn = false;
		int tileCount = 0;
		
		foreach(HexTile hexTile in hexList)
		{
			if(hexTile.TileInstance == null)
			{
					continue;
			}
			else
			{
				tileCount++; // the level must have a certain number of tiles
				
				// Each search stops once it has found both teams, which avoids repeated
				// GetComponentInChildren calls.
				if((!redObj)||(!blueObj))
				{
					ScorePoint sP = hexTile.gameObject.GetComponentInChildren<ScorePoint>();
					if(sP != null)
					{
						if(sP.team == Team.Blue)
						{
							blueObj = true;
						}
						else if(sP.team == Team.Red)
						{
							redObj = true;
						}
					}
				}
				if((!redBase)||(!blueBase))
				{
					SpawnPoint sP = hexTile.gameObject.GetComponentInChildren<SpawnPoint>();
					if(sP != null)
					{
						if(sP.spawnTeam == Team.Blue)
						{
							blueBase = true;
						}
						else if(sP.spawnTeam == Team.Red)
						{
							redBase = true;
						}
					}
				}
				if(!objectSpawn)
				{
					VirusPickupAreaScript vP = hexTile.gameObject.GetComponentInChildren<VirusPickupAreaScript>();
					if(vP != null)
					{
						objectSpawn = true;
					}
				}
			}
		}
		
		// result is true unless the things we're looking for arent found.
		return ( (objectSpawn) && (redBase) && (blueBase) && (redObj) && (blueObj) && (tileCount >= 20) );
	}
	
	public void SwitchToFreeCameraMode()
	{
		editorState = LevelEditorState.FreeCameraMode;
		
		if(stadium){ stadium.SetActive(true);}
		if(editorLight){editorLight.SetActive(false);}
		
		foreach(HexTile hexTile in hexList)
		{
			hexTile.SetIconActive(false);
		}
	}
	public void SwitchToEditorCameraMode()
	{
		editorState = LevelEditorState.EditorMode;
		
		if(stadium){ stadium.SetActive(false);}
		if(editorLight){editorLight.SetActive(true);}
		
		foreach(HexTile hexTile in hexList)
		{
			hexTile.SetIconActive(true);
		}
	}
}
