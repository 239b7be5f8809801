/*
 * Asks the MenuController to return to the main menu.
 */
using UnityEngine;

public class UIExitTMMButton : MonoBehaviour 
{
	void  OnClick()
	{
		MenuController.Instance.ExitToMainMenu();		
	}
}
