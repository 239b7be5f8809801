// Stand-in for the GameAnalytics plug-in, a remote analytics service that is not rebuilt here: error events are printed as "[GA] severity: message" and nothing is sent.
using System;
using UnityEngine;

public class GA : MonoBehaviour
{
	public static GA_API API = new GA_API();
	public static GA_Settings SettingsGA = new GA_Settings();
}

public class GA_API
{
	public GA_Error Error = new GA_Error();
}

public class GA_Error
{
	public enum SeverityType { critical, error, warning, info, debug }

	public void NewEvent(SeverityType severity, string message)
	{
		Console.WriteLine("[GA] " + severity + ": " + message);
	}

	public void NewEvent(SeverityType severity, string message, Vector3 trackPosition)
	{
		NewEvent(severity, message);
	}
}

public class GA_Settings : UnityEngine.Object
{
	public string CustomArea;

	public void SetCustomArea(string customArea) { CustomArea = customArea; }
}

public static class GA_Queue
{
	/// <summary>Would send the queued events to the service; there is none here.</summary>
	public static void ForceSubmit() { }
}

public class GA_Tracker : MonoBehaviour { }
