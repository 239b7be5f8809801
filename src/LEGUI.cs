/*
 * Runs the level editor's on-screen interface with Unity's immediate-mode GUI. It draws a top
 * menu, metadata fields, tile controls and a tile palette, and each of these edits the LevelEditor
 * found in Start. Update turns mouse clicks into a shared list of selected hex tiles, and the tile
 * buttons then rotate, clear or retype that list. Import and export open the file browsers, which
 * call back into this class. Each callback restores EditorMode and turns tile picking off for one
 * second. The path last loaded or saved is kept, so Save and the preview key can reuse it.
 */
using UnityEngine;

/// <summary>
/// Main Level Editor GUI.
/// </summary>

public class LEGUI : MonoBehaviour {
	public FileBrowser importDialog;
	public FileBrowser exportDialog;
	
	/// <summary>
	/// Set in Start, which also gives the editor a reference back to this GUI. OnGUI draws nothing
	/// while this or either dialog is null.
	/// </summary>
	private LevelEditor levelEditor;
	/// <summary>
	/// Path of the level last imported or exported. It stays null until then, and while it is unset
	/// the Save button, the P key and its hint are all inactive.
	/// </summary>
	private string filePath;
	private string errorMessage = string.Empty;
	private bool drawErrorMassage = false;
	/// <summary>
	/// Counts up in every Update. At timeToDrawErrorMassage (5 s) the label is hidden and the count
	/// restarts. Each new error resets it to 0, so the message gets the full five seconds.
	/// </summary>
	private float errorDisplayedFor = 0.0f;
	private float timeToDrawErrorMassage = 5.0f;
	/// <summary>
	/// The file callbacks set this to 1. While it is above zero, Update keeps inEditor false, so
	/// tile picking is off for about a second after a dialog closes. Starting at -10 lets picking
	/// work from the first frame.
	/// </summary>
	private float timeTilResettoEditorMode = -10.0f;
	/// <summary>
	/// Only gates mouse tile picking in Update. Panel drawing depends on EditorState instead.
	/// </summary>
	private bool inEditor = true;
	/// <summary>
	/// Rebuilt every Update 12 px right of the cursor. Its y is flipped because Input.mousePosition
	/// counts from the bottom of the screen and GUI counts from the top.
	/// </summary>
	private Rect tooltopRect;
	// Rects for GUIAreas
	private PersistentData persistentData;
	private Rect errorMessageRect;
	private Rect levelMetaDataRect;
	private Rect tileControlsRect;
	private Rect tileListRect;
	private Vector2 tileListScrollViewPos;
	private Vector2 tileListScrollViewSize;
	private Rect tileListButtonsRect;
	private Rect freeCameraMessageRect;
	private Rect privewMessageRect;
	public Color selectedLevelTileColor = Color.green;
	/// <summary>
	/// Public so LevelEditor can draw gizmos for it. Every tile in this list has its icon tinted
	/// selectedLevelTileColor until ClearSelection resets it.
	/// </summary>
	public System.Collections.Generic.List<HexTile> selectedHexTiles = new System.Collections.Generic.List<HexTile>();
	
	// Use this for initialization
	void Start () {
		
		levelEditor = FindObjectOfType(typeof(LevelEditor)) as LevelEditor;
		levelEditor.gui = this;
		
		persistentData = FindObjectOfType<PersistentData>();
		// Without PersistentData, both dialogs keep whatever defaultDir they already had.
		if(persistentData)
		{
			// Try to create and use default Levels/UserLevels folder
			string roamingPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
			// The same roaming folder that PersistentData lists the user levels from; the
			// configured sub-folder name is appended to it.
			string userLevelsFolder = System.IO.Path.Combine(roamingPath, persistentData.userLevelsFolder);
			// If creating or using the roaming folder throws, both dialogs fall back to the
			// official levels folder.
			try
			{ // will create directory if isn't already in place
				if(!System.IO.Directory.Exists(userLevelsFolder)) { System.IO.Directory.CreateDirectory(userLevelsFolder);}
				importDialog.defaultDir = userLevelsFolder;
				exportDialog.defaultDir = userLevelsFolder;
			}
			catch
			{
				Debug.LogError("Error when creating/using user levels folder");
				// or use backup
				importDialog.defaultDir = persistentData.officialLevelsFolder;
				exportDialog.defaultDir = persistentData.officialLevelsFolder;
			}
		}
		// Runs only here, so panel sizes follow the screen size at start and not later resizes.
		RectSetup();
	}
	void Update()
	{
		if(timeTilResettoEditorMode>0.0f)
		{
			timeTilResettoEditorMode-=Time.deltaTime;
			inEditor = false;
		}
		else if(levelEditor.EditorState != LevelEditorState.Loading && levelEditor.EditorState != LevelEditorState.Saving)
		{
			// Picking resumes only after the countdown ends and no dialog is open, since an open
			// dialog leaves the state at Loading or Saving.
			inEditor = true;
		}
		if(errorDisplayedFor < timeToDrawErrorMassage)
		{
			errorDisplayedFor+=Time.deltaTime;
		}
		else
		{
			drawErrorMassage = false;
			errorDisplayedFor = 0.0f;
		}
		// Uses the same condition DrawFreeCameraMessage uses to show the P hint.
		if(filePath!=string.Empty && (filePath!=null && UnityEngine.Screen.showCursor==false))
		{
			// This is to create the 256x256 image used to preview the level in the in-game browser
			if(Input.GetKeyUp(KeyCode.P))
			{
				// The preview camera creates the preview image when the left center of tha camera is clicked
				// So lets temporarily do what clicking the mouse would do
				PreviewCamera previewCamera = FindObjectOfType<PreviewCamera>();
				if(previewCamera)
				{
					previewCamera.SaveTexture(filePath);
				}
			}
		}
		
		// for tooltip
		tooltopRect = new Rect(Input.mousePosition.x+12.0f, 
			UnityEngine.Screen.height-Input.mousePosition.y,
			200.0f, 22.0f);

			  			
		if(inEditor)
		{
			// Handle selection of tiles, add to list of tiles to modify?
			if(Input.GetMouseButtonUp(0))
			{
				RaycastHit info;				
				// 1<<9 = 512, a mask that selects layer 9 alone.
				int tileMask = 1<<9; // only tiles on 9th layer
				if(Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out info, 1000.0f, tileMask))
				{					
					HexTile hitTile = info.transform.gameObject.GetComponent<HexTile>();
					// A hit on a layer-9 collider without a HexTile clears the selection. A click
					// that hits nothing leaves the selection unchanged.
					if(hitTile!=null)
					{
						// With Ctrl held, a click adds or removes a single tile. Without Ctrl, the
						// click replaces the whole selection with that tile.
						if(Input.GetKey(KeyCode.LeftControl) || Input.GetKey (KeyCode.RightControl))
						{
							// toggle tile if control is being held down until up
							if(selectedHexTiles.Contains(hitTile) == true)
							{
								selectedHexTiles.Remove(hitTile);
								hitTile.ResetIconColor();
							}
							else
							{
								selectedHexTiles.Add(hitTile);
								hitTile.IconColor = selectedLevelTileColor;	
							}
						} 
						else
						{
							// Original pick a tile thing
							ClearSelection();
							selectedHexTiles.Add(hitTile);
							hitTile.IconColor = selectedLevelTileColor;	
						}
					}
					else
					{
						ClearSelection();
					}
				}
			}
			else if(Input.GetMouseButtonUp(1))
			{
				ClearSelection();
			}
		}
	}

	/// <summary>
	/// Icon colours are reset before the list is emptied, so no tile keeps the selection tint.
	/// </summary>
	void ClearSelection()
	{
		foreach(HexTile selected in selectedHexTiles)
		{
			selected.ResetIconColor();
		}								
		selectedHexTiles.Clear();
	}
	
	/// <summary>
	/// The editor panels appear only in EditorMode, so they are hidden while Loading, Saving or in
	/// free-camera mode. The camera hint is drawn in every state.
	/// </summary>
	void OnGUI () {
		
		if((levelEditor==null)||
			(importDialog==null)||
			(exportDialog==null))
		{
			return;	
		}
			
		if(levelEditor.EditorState == LevelEditorState.EditorMode)
		{
			OnGUIEditor();
		}
		DrawFreeCameraMessage();
	}
	
	void OnGUIEditor()
	{
		// Main window
		DrawMainMenu();
		DrawErrorMessage();

		DrawLevelMetaData();
		DrawTileControls();
		DrawTileList();
		
		// Drawn after every button, so GUI.tooltip holds the tooltip of whichever button the
		// cursor is over in this pass.
		GUI.Label(tooltopRect, GUI.tooltip); // from gui.button tooltip
	}
	
	void OnGUIFreeCamera()
	{
		DrawFreeCameraMessage();	
	}
	
	void RectSetup()
	{
		// A 250×18 box centred on screen, for example x = 960 − 125 = 835 at 1920 px wide.
		errorMessageRect = new Rect(Screen.width*0.5f-125.0f, Screen.height*0.5f-9.0f, 250.0f, 18.0f);
	 	
		float fixedWidth = Screen.width*0.333f; // screen width at 1/3rd
		
		// Starts at y 30, below the GUILayout menu row. At 1920 px wide, fixedWidth ≈ 639.4.
		levelMetaDataRect = new Rect(0.0f, 30.0f, fixedWidth , 140.0f);
		// Stacks under the metadata panel, 140 + 30 + 10 = 180.
		tileControlsRect = new Rect(0.0f, levelMetaDataRect.yMax+10.0f, fixedWidth , 60.0f);
		
		tileListRect = new Rect(0.0f, tileControlsRect.yMax, fixedWidth , 400.0f);
		tileListScrollViewPos = Vector2.zero;
		tileListScrollViewSize = new Vector2(fixedWidth, 330.0f);
		// Used as a nested area inside tileListRect, so its y of 330 + 10 = 340 is measured from
		// the top of the list panel, just below the scroll view.
		tileListButtonsRect = new Rect(0.0f, tileListScrollViewSize.y + 10.0f, fixedWidth , 60.0f);
		
		// Sits one 18 px row above the free-camera hint at the bottom edge.
		privewMessageRect = new Rect(0.0f, Screen.height-36, 250.0f, 18.0f);
		freeCameraMessageRect = new Rect(0.0f, Screen.height-18, 250.0f, 18.0f);
		
		// for tooltop
		tooltopRect = new Rect(Input.mousePosition.x+12.0f, 
			UnityEngine.Screen.height-Input.mousePosition.y,
			200.0f, 22.0f);
	}
	
	void DrawErrorMessage()
	{
		if(drawErrorMassage)
		{
			GUI.Label(errorMessageRect, errorMessage);
		}
	}

	void DrawMainMenu()
	{
		GUILayout.BeginHorizontal(); 
		{
			if(GUILayout.Button(new GUIContent("Exit","Exit to Main Menu")))
			{
				// Loads the first scene in the build without saving the level.
				Application.LoadLevel(0);
			}
			if(GUILayout.Button(new GUIContent("Reset","Resets all tiles on level back to empty tiles.")))
			{			
				levelEditor.GenerateGrid();
			}
			if(GUILayout.Button(new GUIContent("Import","Load an existing level.")))
			{
				// Import rebuilds the grid, so any selected tiles are released first. Setting
				// Loading hides the panels until ImportFileSelectedCallBack runs.
				ClearSelection();
				inEditor = false;
				levelEditor.EditorState = LevelEditorState.Loading;
				importDialog.ShowBrowser("Import Level", new FileBrowser.FinishedCallback(ImportFileSelectedCallBack));
			}
			if(GUILayout.Button(new GUIContent("Save As","Save the current level as a new file.")))
			{
				// The export dialog opens only for a level that passes isLevelFunctional.
				// Otherwise the error is shown for five seconds, logged, and sent as an info
				// event.
				if(levelEditor.isLevelFunctional())
				{
					inEditor = false;
					levelEditor.EditorState = LevelEditorState.Saving;
					exportDialog.ShowBrowser("Export Level", new FileBrowser.FinishedCallback(ExportFileSelectedCallBack));
				}
				else
				{
					errorDisplayedFor = 0.0f;
					drawErrorMassage = true;
					errorMessage = "Cannot Export non-functional Level!!";
					Debug.LogError(errorMessage);
					GA.API.Error.NewEvent(GA_Error.SeverityType.info, "Message to user: Cannot Export non-functional Level!!");
				}
			}
			// Save appears only after a path is known. It writes straight to that path with no
			// dialog, then marks the persistent level list dirty.
			if(filePath!=string.Empty && filePath!=null)
			{
				if(GUILayout.Button(new GUIContent("Save","Saves the current level.")))
				{
					if(levelEditor.isLevelFunctional())
					{
						levelEditor.Export(filePath);
						if(persistentData)
						{
							persistentData.LevelsDirty = true;
						}
					}
					else
					{
						errorDisplayedFor = 0.0f;
						drawErrorMassage = true;
						errorMessage = "Cannot Save non-functional Level!!";
						Debug.LogError(errorMessage);
						GA.API.Error.NewEvent(GA_Error.SeverityType.info, "Message to user: Cannot Save non-functional Level!!");
					}
				}
			}
		} GUILayout.EndHorizontal();		
	}
	
	void DrawLevelMetaData()
	{
		GUILayout.BeginArea(levelMetaDataRect);
		{
			GUILayout.BeginHorizontal(); 		
			{
				GUILayout.Label(" Level Name: ");
				// TextField caps input: 64 characters for the name, 32 for game type and players,
				// and 250 for the description below.
				levelEditor.levelName = GUILayout.TextField(levelEditor.levelName, 64);	
			} GUILayout.EndHorizontal();	
			GUILayout.BeginHorizontal(); 
			{
				GUILayout.Label(" Game Type: ");	
				levelEditor.gameType = GUILayout.TextField(levelEditor.gameType, 32);	
			} GUILayout.EndHorizontal();	
			GUILayout.BeginHorizontal(); 
			{
				GUILayout.Label(" No of Players: ");	
				levelEditor.noOfPlayers = GUILayout.TextField(levelEditor.noOfPlayers, 32);		
			} GUILayout.EndHorizontal();			
			GUILayout.Label(" Level Description: ");	
			levelEditor.levelDescription = GUILayout.TextArea(levelEditor.levelDescription, 250,
				GUILayout.Width(Screen.width*0.333f), GUILayout.Height(40.0f),
				GUILayout.MaxWidth(Screen.width*0.333f), GUILayout.MaxHeight(40.0f));
		}
		GUILayout.EndArea();
	}
	
	void DrawTileControls()
	{
		GUILayout.BeginArea(tileControlsRect);
		{
			GUILayout.BeginHorizontal();
			{		
				if(GUILayout.Button("Rotate Left"))
				{
					foreach(HexTile hT in selectedHexTiles)
					{
						hT.RotateLeft();
					}
				}
				if(GUILayout.Button("Rotate Right"))
				{
					foreach(HexTile hT in selectedHexTiles)
					{
						hT.RotateRight();
					}
				}
			} GUILayout.EndHorizontal();
			GUILayout.BeginHorizontal();
			{	
				if(GUILayout.Button(" Clear Selection"))
				{
					ClearSelection();
				}
				// Each selected tile loses its type, and then the selection itself is cleared.
				if(GUILayout.Button("Delete Selected Tile(s)"))
				{
					foreach(HexTile hT in selectedHexTiles)
					{
						hT.ClearType();
					}
					ClearSelection();
				}
			} GUILayout.EndHorizontal();
		}
		GUILayout.EndArea();
	}
	void DrawTileList()
	{		
		GUILayout.BeginArea(tileListRect);	
		{			
			// makes list smaller for zoomed display
			tileListScrollViewPos = GUILayout.BeginScrollView(
					tileListScrollViewPos, 
					GUILayout.Width(tileListScrollViewSize.x), 
					GUILayout.Height(tileListScrollViewSize.y));
				// The style is copied from the skin button on every GUI pass and aligned left so
				// tile names line up.
				GUIStyle tileButtonStyle = new GUIStyle(GUI.skin.button);
				tileButtonStyle.alignment = TextAnchor.MiddleLeft;
				if(levelEditor.hexTiles != null)
				{
					// List type buttons
					foreach(GameObject go in levelEditor.hexTiles)
					{
						// Each palette entry is expected to carry a LevelTileBase. Its displayName
						// labels the button and its tooltip feeds GUI.tooltip.
						LevelTileBase ltb = go.GetComponent<LevelTileBase>();
						if(GUILayout.Button(new GUIContent(ltb.displayName, ltb.tooltip), tileButtonStyle))
						{
							foreach(HexTile hT in selectedHexTiles)
							{
								// Clicking a palette entry sets that prefab as the type of every
								// selected tile. With nothing selected, the click does nothing.
								hT.TileType = go;
							}	
						}
					}
				}				
			GUILayout.EndScrollView();	
				
		
			// Now occurs after scroll view is create, as selecting a new grouping will reset scrolling			
			GUILayout.BeginArea(tileListButtonsRect);
			{
				GUILayout.BeginHorizontal();
				{		
					if(GUILayout.Button("Traps"))
					{
						// Each category button swaps the palette array shown above and scrolls it
						// back to the top.
						levelEditor.hexTiles = levelEditor.trapTiles;
						tileListScrollViewPos = Vector2.zero; // works, because doesnt hold scroll view at last pos
					}
					if(GUILayout.Button("Objectives"))
					{
						levelEditor.hexTiles = levelEditor.objectiveTiles;
						tileListScrollViewPos = Vector2.zero; // works, because doesnt hold scroll view at last pos
					}
				} GUILayout.EndHorizontal();
				GUILayout.BeginHorizontal();
				{	
					if(GUILayout.Button("Terrain"))
					{
						levelEditor.hexTiles = levelEditor.terrainTiles;
						tileListScrollViewPos = Vector2.zero; // works, because doesnt hold scroll view at last pos
					}	
					if(GUILayout.Button("Misc"))
					{
						levelEditor.hexTiles = levelEditor.miscTiles;
						tileListScrollViewPos = Vector2.zero; // works, because doesnt hold scroll view at last pos
					}
				} GUILayout.EndHorizontal();
			}
			//End type buttons
			GUILayout.EndArea();		
		}
		GUILayout.EndArea();
	}
	
	void DrawFreeCameraMessage()
	{
		GUI.Label(freeCameraMessageRect, "Press 'F' to switch camera modes!");
		if(filePath!=null && filePath!=string.Empty && UnityEngine.Screen.showCursor==false)
		{
			GUI.Label(privewMessageRect, "Press 'P' to save privew image!");
		}
	}
	// Import and Export Callbacks
	public void ImportFileSelectedCallBack(string path)
	{
		// A null path means the dialog gave no file, so the current grid is kept. Otherwise the
		// grid is deleted, and Import builds a fresh one because its tile list is now empty.
		if(path != null)
		{
			levelEditor.DeleteGrid();
			levelEditor.Import(path);
			filePath = path;
		}
		// Both outcomes return to EditorMode and start the one-second pause before picking.
		timeTilResettoEditorMode = 1.0f;
		levelEditor.EditorState = LevelEditorState.EditorMode;
	}
	public void ExportFileSelectedCallBack(string path)
	{
		if(path != null)
		{
			// Check if it has an extension?
			if(System.IO.Path.HasExtension(path) && System.IO.Path.GetExtension(path).ToLower()==".lvl"){
				levelEditor.Export(path);
				filePath = path;
			}
			else
			{
				levelEditor.Export(path + ".lvl");
				filePath = path + ".lvl";
			}
			if(persistentData)
			{
				persistentData.LevelsDirty = true;
			}
		}
		timeTilResettoEditorMode = 1.0f;
		levelEditor.EditorState = LevelEditorState.EditorMode;
	}
		
}
