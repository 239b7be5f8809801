/*
 * Backs the new-version prompt: DownloadNow opens downloadURL and quits; Later clears the stored
 * message, hides the panel and restores the 2D main menu.
 */
using UnityEngine;

public class UINewVersionPrompt : MonoBehaviour {
	public string downloadURL = "www.studio-downloads.example\\swap";
	
	public void DownloadNow () {
		Application.OpenURL (downloadURL);
		Application.Quit();
	}
	
	public void Later (GameObject panel) {
		PersistentData persistentData = FindObjectOfType<PersistentData>();
		if (persistentData) {
			persistentData.NewVersionMessage = string.Empty;
		}
		panel.SetActive(false);
		MenuController.Instance.EnableMainMenu2D();
	}
}
