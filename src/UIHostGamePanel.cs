/*
 * Drives the host game menu. Start fills the level list from PersistentData, and UI callbacks
 * store the name, description, password, spectator, LAN and score-limit settings on the
 * controllers. Choosing a level shows its metadata and preview and records its full path on
 * GameController. HostGamePressed validates the name and description, sets up the camera and
 * starts the server. Before that, the chosen level name is appended to the game comment after a
 * semicolon, which is why semicolons in the description and the name become colons:
 * UIGameListEnteryData splits the comment on that separator.
 */
using UnityEngine;



public class UIHostGamePanel : MonoBehaviour {
    /// <summary>
    /// Shown when a level still has no preview image after trying to load one.
    /// </summary>
    public Sprite missingLevelImage;

    public UIGrid levelsContainer;
    /// <summary>
    /// This is the template row, cloned once per level and then destroyed in Start.
    /// </summary>
    public GameObject levelLabel;

    public UIScrollView levelList;

    public UILabel levelInfoLabel;
    public UI2DSprite levelPreviewImage;

    public UIToggle spectatorMode;
    /// <summary>
    /// These bounds clamp any typed score limit, e.g. 3 becomes 5 and 50 becomes 20.
    /// </summary>
    public int minScoreLimit = 5;
    public int maxScoreLimit = 20;

    /// <summary>
    /// The display name of the chosen level, with semicolons turned into colons; it stays empty
    /// until a level is selected.
    /// </summary>
    private string selectedLevelName = string.Empty;

    
	void Start () 
    {
        PersistentData pData = FindObjectOfType(typeof(PersistentData)) as PersistentData;
        // The list is reset before and after filling, so it starts at its top once the grid has
        // laid out the new rows.
        levelList.ResetPosition();
        if (pData && levelsContainer && levelLabel)
        {
            // Only the first row's toggle is switched on.
            bool value = true;
            foreach (LevelMetaData lmd in pData.LevelMetaDataList)
            {
                GameObject lb = NGUITools.AddChild(levelsContainer.gameObject, levelLabel);
                if (lb)
                {
                    UILabel label = lb.GetComponentInChildren<UILabel>();
                    if (label)
                    {
                        label.text = lmd.displayName;
                        // Rows are named by display name, and GetSelectedLevel matches on display
                        // name, so duplicate names resolve to the first entry.
                        lb.name = lmd.displayName;
                        if (value)
                        {
                            value = false;
                            UIToggle toggle = lb.GetComponent<UIToggle>();
                            if (toggle)
                            {
                                toggle.value = true;
                            }
                        }
                    }
                }
            }

            NGUITools.DestroyImmediate(levelLabel);
            levelsContainer.Reposition();
            levelList.ResetPosition();

            // This enables the vertical scrollbar's collider after the rows are added; levelList
            // must have a vertical scroll bar assigned.
            BoxCollider scrollbar = levelList.verticalScrollBar.gameObject.GetComponent<BoxCollider>();
            if (scrollbar != null)
            {
                scrollbar.enabled = true;
            }
        }

        if( spectatorMode)
        {
            // The toggle mirrors the stored spectator setting, so reopening the panel shows the
            // current choice.
            spectatorMode.value = GameController.Instance.SpectatorMode;
        }
    }
	
    public void UpdateLevelSelection(string levelName)
    {
        PersistentData pData = FindObjectOfType(typeof(PersistentData)) as PersistentData;
        if (pData)
        {
            // An unknown name leaves the info text, preview and selected level unchanged.
            LevelMetaData lmd = GetSelectedLevel(pData, levelName);

            if (lmd == null)
                return;

            levelInfoLabel.text = "Level: " + lmd.displayName + "\n";
            levelInfoLabel.text += "Game Type: " + lmd.gameType + "\n";
            levelInfoLabel.text += "Players: " + lmd.recomendedPlayers + "\n";
            levelInfoLabel.text += "Description: " + lmd.description;

            selectedLevelName = lmd.displayName.Replace(";",":");

            // GameController keeps the full path, not the display name, as SelectedLevel.
            GameController.Instance.SelectedLevel = lmd.fullPath;

            //use image that's there first
            if (lmd.image != null)
            {
                levelPreviewImage.sprite2D = lmd.image;
            }
            else
            {
                //load first then use it.
                pData.LoadLevelPreviewImage(lmd);

                // If loading left lmd.image null, the placeholder sprite is shown instead.
                if (lmd.image != null)
                {
                    levelPreviewImage.sprite2D = lmd.image;
                }
                else
                {
                    levelPreviewImage.sprite2D = missingLevelImage;
                }
            }
        }
    }

    /// <summary>
    /// A linear search by display name; it returns null for a missing PersistentData or when
    /// nothing matches.
    /// </summary>
    LevelMetaData GetSelectedLevel(PersistentData pd, string levelName)
    {
        if (pd)
        {

            foreach (LevelMetaData lmd in pd.LevelMetaDataList)
            {
                if (lmd.displayName == levelName)
                {
                    return lmd;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Validation stops at the first empty field and reports it through PersistentData.InsertError;
    /// without PersistentData the press silently does nothing.
    /// </summary>
    public void HostGamePressed()
    {
        //we need to be nice and put name and comment(this is what cotains the levelname on start up
		PersistentData pData = FindObjectOfType( typeof( PersistentData ) ) as PersistentData;
		
		if( ServerController.Instance.GameName == null || ServerController.Instance.GameName == string.Empty )
		{
			if( pData != null )	
				pData.InsertError( "Please provide a game name." );
			return;
		}
		
		if( ServerController.Instance.GameComment == null || ServerController.Instance.GameComment == string.Empty )
		{
			if( pData != null )	
				pData.InsertError( "Please provide a game description." );
			return;
		}



        // Switches to the main camera before starting. A spectating host's camera moves to the
        // origin and keeps its current rotation.
        GameController.Instance.EnableMainCamera();
        GameController.Instance.DisableDeathCamera();
        GameController.Instance.DisableGUICamera();
		
		if( GameController.Instance.SpectatorMode )
		{
			GameController.Instance.MainCamera.transform.position = Vector3.zero;
		}
		else
		{
       		// A non-spectating host camera sits 300 units above the origin, looking down the
       		// negative y axis onto the level.
       		GameController.Instance.MainCamera.transform.position = new Vector3(0, 300f, 0);
        	Quaternion setRotationTo = Quaternion.LookRotation(new Vector3(0, -1, 0));
        	GameController.Instance.MainCamera.transform.rotation = setRotationTo;
		}

        // Each call appends another ";level" to the comment, so this must run once per host start.
        InlineLevelName();

		ServerController.Instance.StartServer ();

        // Setting the menu state to None lets ScoreBoard start showing the table and the hosting
        // dots.
        MenuController.Instance.MenuState = MenuState.None;
     

        GA_Tracker ga_tracker = FindObjectOfType<GA_Tracker>();
        if (ga_tracker)
        {
            Destroy(ga_tracker);
        }

        AudioController audio = FindObjectOfType(typeof(AudioController)) as AudioController;

        if (audio != null)
        {
            audio.SwapMusicTracks();
        }
    }

    /// <summary>
    /// For example, description "fun;fast" with level "Arena" becomes "fun:fast;Arena", leaving one
    /// semicolon as the separator.
    /// </summary>
    void InlineLevelName()
    {
        ServerController.Instance.GameComment = ServerController.Instance.GameComment.Replace(";", ":");
        ServerController.Instance.GameComment += ";" + selectedLevelName;
    }

    public void UpdateGameName ( string gameName)
    {
        ServerController.Instance.GameName = gameName;
    }

    public void UpdateDescription(string desc)
    {
        // Semicolons are replaced so the description cannot be mistaken for the level separator.
        desc = desc.Replace(";", ":");
        ServerController.Instance.GameComment = desc;
    }

    public void UpdatePassword( string password)
    {
		// Null or empty input keeps any earlier password, so clearing the field does not remove
		// it.
		if( password != null && password != string.Empty )
		{
        	MenuController.Instance.GamePassword = password;
        	Debug.Log ("Password is set.");
		}
    }

    public void UpdateSpectatorMode( bool mode )
    {
        GameController.Instance.SpectatorMode = mode;
    }

    public void UpdateLanOnly( bool lanOnly)
    {
        // LAN-only turns NAT off, and the setting is saved at once.
        ServerController.Instance.UseNAT = !lanOnly;
        GameController.Instance.SaveSettings();
    }

    /// <summary>
    /// Non-numeric or oversized input is logged and leaves the limit unchanged; valid numbers are
    /// clamped to minScoreLimit..maxScoreLimit.
    /// </summary>
    public void UpdateScoreLimit( string limit)
    {
        try
        {
            GameController.Instance.LevelController.ScoreLimit =
                Mathf.Clamp( System.Convert.ToInt32(limit), minScoreLimit, maxScoreLimit);
            
        }
        catch( System.FormatException e )
        {
            Debug.LogError("Input string is not a sequence of digits.");
            Debug.LogException(e);
        }
        catch( System.OverflowException e )
        {
            Debug.LogError("The number cannot fit in an Int32.");
            Debug.LogException(e);
        }

    }
	
}
