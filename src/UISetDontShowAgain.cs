/*
 * On click, stores dontShowAgain into GameController's DontShowHostMessage flag.
 */
using UnityEngine;

public class UISetDontShowAgain : MonoBehaviour 
{
	public bool dontShowAgain = true;
	
	void OnClick ()
	{
		GameController.Instance.DontShowHostMessage = dontShowAgain;
	}
}
