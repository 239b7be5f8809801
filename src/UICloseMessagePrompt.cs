/*
 * Hides the message prompt, restores its placeholder text and re-enables the 2D main menu.
 */
using UnityEngine;

public class UICloseMessagePrompt : MonoBehaviour 
{
	void OnClick()
	{
		MenuController.Instance.messagepromptPanel.SetActive( false );
        MenuController.Instance.messagePromptLabel.text = "No Message.";
		MenuController.Instance.EnableMainMenu2D();
	}
}
