/*
 * Tracks the menu state and sets cursor behaviour for menus and play. Each frame Update shows or
 * hides the cursor from the state and server mode. On the main, host and join-lobby menus it shows
 * an error or new-version message from PersistentData, and it toggles the pause menu with Escape.
 * The public methods leave the game, return to the main menu scene or open the level editor scene,
 * and OnGUI draws the version string.
 */
using UnityEngine;

public class MenuController : MonoBehaviourSingleton<MenuController> {
	public GameObject[]		menuRootObjects;
	public GameObject		pausedMenuPanel;
	public GameObject		inGameSettingsPanel;
	public GameObject		messagepromptPanel;
	public UILabel			messagePromptLabel;
	public GameObject		newVersionPrompt;
	public UILabel			newVersionPromtLabel;
	public GameObject		mainMenu2DRoot;

	/// <summary>
	/// Looked up once in Start; either may be null, which Update and OnGUI check.
	/// </summary>
	private PersistentData	pd;
	private VersionChecker	vc;
	private Rect			versionStringRect;

	public MenuState MenuState {
		get {
			return menuState;
		}
		set {
			menuState = value;
		}
	}

	private MenuState		menuState = MenuState.MainMenu;
	private string			gamePassword = string.Empty;

	public string GamePassword {
		get {
			return gamePassword;
		}
		set {
			gamePassword = value;
		}
	}

	
	void Start () {
		pd = FindObjectOfType(typeof(PersistentData)) as PersistentData;
		vc = FindObjectOfType(typeof(VersionChecker)) as VersionChecker;
		// Anchored 18 pixels above the bottom, using the screen height at Start.
		versionStringRect = new Rect(0, Screen.height - 18, 330, 18);
	}

	void Update () {
		// We could tie this to the game controller CHANGED_MENU_STATE message, but an indirect approach works better here.
		if(!MonoBehaviourSingleton<GameController>.Instance.HeadlessServer) {
			// Visible and unlocked whenever a menu is open, or on a server not in spectator mode;
			// otherwise hidden and locked for play.
			if(menuState != MenuState.None 
			|| (Network.isServer && !MonoBehaviourSingleton<GameController>.Instance.SpectatorMode)) {	// servers in spectator mode can play the game.
				Screen.showCursor = true;
				Screen.lockCursor = false;
			}
			else {
				Screen.showCursor = false;
				Screen.lockCursor = true;
			}
		}

		if(menuState == MenuState.MainMenu || menuState == MenuState.HostMenu || menuState == MenuState.JoinLobby) {
			// Checked only while the prompt is closed, so a shown message is not replaced; an
			// error takes priority over the new-version message.
			if(messagepromptPanel != null && !messagepromptPanel.activeSelf && pd != null && messagePromptLabel != null) {
				string err = pd.GetError();

				if(err != null && err != string.Empty) {
					messagePromptLabel.text = err;
					messagepromptPanel.SetActive(true);
					NGUITools.SetActive(mainMenu2DRoot, false);
				}
				else if (pd.NewVersionMessage != null && pd.NewVersionMessage != string.Empty) {
					newVersionPromtLabel.text = pd.NewVersionMessage;
					newVersionPrompt.SetActive(true);
					mainMenu2DRoot.SetActive(false);
				}
			}
		}

		// Escape switches between play (None) and the in-game menu, and does nothing in any other
		// state; closing also hides the settings panel.
		if(Input.GetKeyUp(KeyCode.Escape)) {
			if(menuState == MenuState.None) {
				menuState = MenuState.InGameMenu;
				if(pausedMenuPanel != null) {
					NGUITools.SetActive(pausedMenuPanel, true);
				}
			}
			else if (menuState == MenuState.InGameMenu) {
				menuState = MenuState.None;
				if(pausedMenuPanel != null) {
					pausedMenuPanel.SetActive(false);
				}
				if(inGameSettingsPanel != null) {
					NGUITools.SetActive(inGameSettingsPanel, false);
				}
			}
		}
	}


	public void EnableMainMenu2D() {
		NGUITools.SetActive(mainMenu2DRoot, true);
	}


	/// <summary>
	/// Each root is deactivated and destroyed, then the array is nulled so a second call does
	/// nothing.
	/// </summary>
	public void TurnOffMainMenu() {
		if(menuRootObjects != null) {
			foreach(GameObject go in menuRootObjects) {
				NGUITools.SetActiveChildren(go, false);
				NGUITools.SetActive(go, false);
				NGUITools.Destroy(go);
			}
			menuRootObjects = null;
		}
	}

	public void ExitGame() {
		Application.Quit();
	}

	public void ExitToMainMenu() {
		// The client connection or server is closed before scene index 1 loads.
		if(Network.isClient) {
			MonoBehaviourSingleton<ClientController>.Instance.Disconnect();
		}
		else if(Network.isServer) { 
			MonoBehaviourSingleton<ServerController>.Instance.ShutdownServer();
		}
		
		Application.LoadLevel(1);	// back to the Main Menu.
	}
	
	public void ResumeGame() {
		menuState = MenuState.None;
		if(pausedMenuPanel != null) {
			pausedMenuPanel.SetActive(false);
		}
	}
	
	public void LoadLevelEditor() {
		Application.LoadLevel(2);
	}

	void OnGUI() {
		// Drawn on Repaint events only, since OnGUI runs more than once per frame.
		if(menuState == MenuState.MainMenu && Event.current.type == EventType.Repaint && vc != null) {
			GUI.Label(versionStringRect, "S.W.A.P version: " + vc.currentVersion);
		}
	}
}
