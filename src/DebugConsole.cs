/*
 * Defines the attribute that names a console command and its help text, with a default text when
 * none is given. It also defines a MonoBehaviour that creates a DebugConsole in Awake, opens it
 * when the backquote key is released, and passes OnGUI and the three log calls on to it.
 */
using UnityEngine;

//commmand attribute
[System.AttributeUsage (System.AttributeTargets.Method)]  
public class CysatorCommandAttribute : System.Attribute 
{
	private string command;
	public string Command
	{
		get { return command; }
		set { command = value; }
	}
	private string helpText = "No help provided, sorry :(";
	public string HelpText
	{
		get { return helpText; }
		set { helpText = value; }
	}
    public CysatorCommandAttribute(string szCommand)
    {
        command = szCommand;
    }
}

public class DebugManager : MonoBehaviour {

	public bool ConsoleEnabled { get { return debugConsole != null ? debugConsole.DisplayConsole : false; } }
	/// <summary>
	/// Unlike ConsoleEnabled, this expects Awake to have already created the console.
	/// </summary>
	public bool ConsoleVisible { get { return debugConsole.DisplayConsole; } set { debugConsole.DisplayConsole = value; } }


	private DebugConsole debugConsole;														// HOLD THE DUBUG CONSOSLE.

	void Awake () { debugConsole = new DebugConsole(); }									// CREATE THE DEBUG CONSOSLE.

	void Update() {
		if (debugConsole == null)
			return;

        // Only ever sets the console to visible; this component never hides it.
        if ((Input.GetKeyUp(KeyCode.BackQuote))) { debugConsole.DisplayConsole = true; }// DEBUG CONSOSLE OPENS WHEN BACKQUOTE IS PRESSED.
    }

	void OnGUI() { if (debugConsole != null) { debugConsole.OnGUI(); } }

	public void Log(object message) { if (debugConsole != null) { debugConsole.Log(message); } }		// LOGGING A USER MESSAGE IN THE DEBUG CONSOSLE.
	public void LogWarning(object message) { if (debugConsole != null) { debugConsole.LogWarning(message); } }
	public void LogError(object message) { if (debugConsole != null) { debugConsole.LogError(message); } }
}
