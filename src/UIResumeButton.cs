/*
 * Resumes the game through MenuController when this object is clicked.
 */
using UnityEngine;

public class UIResumeButton : MonoBehaviour 
{
	private void OnClick()
	{
		MenuController.Instance.ResumeGame();
	}
}
