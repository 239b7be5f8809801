/*
 * Lists joinable game hosts from the master server, lets the player pick one, and connects to it.
 * Refresh destroys the entries built last time, polls the host list again, clones the template
 * entry for each host with room, then reselects the previously chosen host by guid. Update
 * re-enables the refresh button once refreshTimeout has passed, runs an automatic Refresh every
 * timeBetweenAutoRefresh seconds, and copies the stored player name into the input field.
 * JoinGamePressed checks the player name and the selection before it connects and switches cameras
 * and menus into play.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIJoinGamePanel : MonoBehaviour 
{
	/// <summary>
	/// Seconds the refresh button stays disabled after each Refresh, measured by
	/// refreshDisabledTimer in Update.
	/// </summary>
	public float refreshTimeout = 3.0f;
	public float timeBetweenAutoRefresh = 30.0f;
	/// <summary>
	/// References
	/// </summary>
	public UIButton refreshButton;
	public GameObject gameListEntryTemplate;
	public UIGrid gameListEntryContainer;
	public UIScrollView hostList;
	public UIInput playerName;
	/// <summary>
	/// Reset to zero by Refresh and advanced by Time.deltaTime in Update.
	/// </summary>
	private float refreshDisabledTimer;
	private float autoRefreshTimer;
	/// <summary>
	/// Entries built by the last Refresh; the next Refresh destroys them and clears the list before
	/// rebuilding.
	/// </summary>
	private List<UIGameListEnteryData> gameEntryList = new List<UIGameListEnteryData>(); 
	/// <summary>
	/// Result of the last PollHostList; Refresh iterates it directly, right after filling it.
	/// </summary>
	private HostData[] hostData;
	/// <summary>
	/// Private members
	/// </summary>
	private HostData selectedHost;
			
	void Start ( ) {
		// add a little bit extra time to the auto-refresh, only for the first time, so we can look more responsive
		autoRefreshTimer = timeBetweenAutoRefresh - 2.0f;
	    // Hides the template so it never shows as an entry itself; Refresh activates it only while
	    // cloning.
	    NGUITools.SetActive(gameListEntryTemplate, false);
		Refresh ( );
	}

	void Update ( ) {
		refreshDisabledTimer += Time.deltaTime;
		if (refreshButton != null) {
			// With the default timeout of 3.0, the button comes back about 3 seconds after a
			// Refresh.
			if (!refreshButton.isEnabled && refreshDisabledTimer > refreshTimeout) {
				refreshButton.isEnabled = true;
			}
		}
		autoRefreshTimer += Time.deltaTime;
		if (autoRefreshTimer > timeBetweenAutoRefresh) {
			autoRefreshTimer = 0;
			Refresh();
		}
		if (playerName) {
			// Overwrites the field every frame from GameController; typed changes reach
			// GameController through UpdatePlayerName.
			playerName.value = GameController.Instance.PlayerName;
		}
	}
	
	public void JoinGamePressed ( ) {
		PersistentData persistentData = FindObjectOfType(typeof(PersistentData)) as PersistentData;
		// The name is checked before the host, so a missing name reports an error to the player
		// even when no host is selected.
		if (GameController.Instance.PlayerName == null || GameController.Instance.PlayerName == string.Empty) {
			persistentData.InsertError("Please provide a player name.");
			GA.API.Error.NewEvent(GA_Error.SeverityType.info,"Message sent to player: Please provide a player name.");
			return;
		}
		if (selectedHost == null) {
			Debug.LogError("Null host provided by UI");
			return;
		}
		// After connecting, the menu is turned off and the game cameras replace the GUI and death
		// cameras.
		ClientController.Instance.Connect(selectedHost);
		MenuController.Instance.MenuState = MenuState.None;
		GameController.Instance.EnableMainCamera();
		GameController.Instance.EnableRenderCameras();
		GameController.Instance.DisableGUICamera();
		GameController.Instance.DisableDeathCamera();
		QualitySettings.vSyncCount = 1;
		MenuController.Instance.TurnOffMainMenu();
		AudioController audioController = FindObjectOfType(typeof(AudioController)) as AudioController;
		if(audioController != null)
		{
    		audioController.SwapMusicTracks();
		}
	}
	
	public void UpdateCachedHostList( ) { 
		// The host list request completes asynchronously, so the poll right after it returns
		// whatever list has already arrived.
		MasterServer.RequestHostList (GameController.Instance.netVersionString);
		hostData = MasterServer.PollHostList();
	}
	
	public void Refresh( ) {
		refreshDisabledTimer = 0.0f;
		if (refreshButton) {
			refreshButton.isEnabled = false;
		}
		// Kept because Refresh destroys the entries and clears selectedHost; SelectHost restores
		// it afterwards.
		HostData previousHost = selectedHost;
		foreach (UIGameListEnteryData entry in gameEntryList)
		{
			NGUITools.DestroyImmediate(entry.gameObject);
		}
		gameEntryList.Clear();
		UpdateCachedHostList ( );
		NGUITools.SetActive(gameListEntryTemplate, true);
		hostList.ResetPosition ( );
		foreach(HostData host in hostData)
		{
			// Lists only hosts with at least two free slots: with a limit of 8, hosts with up to 6
			// players appear and one with 7 does not.
			if (host.connectedPlayers < host.playerLimit - 1)
			{
				GameObject go = NGUITools.AddChild(gameListEntryContainer.gameObject, gameListEntryTemplate);
				if (go) {
					UIGameListEnteryData data = go.GetComponentInChildren<UIGameListEnteryData>();
					data.HostData = host;
					NGUITools.SetActive(go, true);
					gameEntryList.Add(data);
				}
			}
		}
		NGUITools.SetActive(gameListEntryTemplate, false);
		gameListEntryContainer.Reposition();
		// Cleared so a host that vanished from the new list stays unselected; SelectHost sets it
		// again only if a matching entry exists.
		selectedHost = null;
		hostList.ResetPosition ( );
		SelectHost ( previousHost );
	}
	
	public void UpdatePlayerName (string playerName) {
		GameController.Instance.PlayerName = playerName;
	}
	
	public void UpdatePassword (string password) {
		// Null and empty input both end up as string.Empty.
		if (password != null && password != string.Empty) {
			MenuController.Instance.GamePassword = password;
		} else {
			MenuController.Instance.GamePassword = string.Empty;
		}
	}
	
	public void UpdateSelectedGame(bool isSelected, HostData _hostData) {
		// Deselection calls are ignored, so selectedHost keeps the last host that was selected.
		if (isSelected) {
			selectedHost = _hostData;	
		}
	}
	
	public void UpdateTeamPreference(string value) {
		// Any other string maps to Team.NoTeam.
		if (value == "Red") {
			ClientController.Instance.TeamPreference = Team.Red;
		} else if (value == "Blue") {
			ClientController.Instance.TeamPreference = Team.Blue;
		} else {
			ClientController.Instance.TeamPreference = Team.NoTeam;
		}
	}
	
	private void SelectHost ( HostData hostData ) {
		if (hostData == null) {
			return;
		}
		foreach (UIGameListEnteryData entry in gameEntryList) {
			// Hosts are matched by guid rather than by reference; the first matching entry with a
			// toggle wins.
			if (entry.HostData.guid == hostData.guid) {
				UIToggle toggle = entry.gameObject.GetComponent<UIToggle>();
				if (toggle) {
					toggle.value = true;
					selectedHost = entry.HostData;
					return;
				}
			} 
		}
	}
}
