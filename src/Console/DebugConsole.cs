using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// The in-game debug console that DebugManager holds. It keeps the last lines logged to it, and
/// runs typed lines as ConsoleCommands: the line is split on spaces, Params[0] names the command.
/// Return runs, Tab completes the command name, Up/Down walk the history, ~ or End close it.
/// </summary>
public class DebugConsole
{
	private const int MaxLines = 100;
	// FindCommands adds every command again on each call, so it is called once per run.
	private static bool commandsFound;

	private List<string> lines = new List<string>();
	private List<string> history = new List<string>();
	private int historyIndex;
	private string input = string.Empty;
	private Vector2 scroll;
	// Whether the console was shown at the last Repaint. DebugManager opens it on the key up of
	// BackQuote, before the GUI passes of that frame, so only a console that was already shown
	// closes on that key up.
	private bool shownAtRepaint;

	public bool DisplayConsole { get; set; }

	public DebugConsole()
	{
		if (!commandsFound)
		{
			commandsFound = true;
			ConsoleCommands.FindCommands();		// scans the calling assembly, which is this one
		}
	}

	public void Log(object message) { AddLine(message == null ? "Null" : message.ToString()); }
	public void LogWarning(object message) { AddLine("Warning: " + message); }
	public void LogError(object message) { AddLine("Error: " + message); }

	private void AddLine(string line)
	{
		lines.Add(line);
		if (lines.Count > MaxLines)
			lines.RemoveAt(0);
		scroll.y = float.MaxValue;		// keep the newest line in view
	}

	public void OnGUI()
	{
		Event e = Event.current;
		if (e.type == EventType.Repaint)
			shownAtRepaint = DisplayConsole;
		if (!DisplayConsole)
			return;

		if (e.type == EventType.KeyUp && e.keyCode == KeyCode.BackQuote && shownAtRepaint)
			DisplayConsole = false;
		else if (e.type == EventType.KeyDown)
			OnKeyDown(e.keyCode);
		if (!DisplayConsole)
			return;

		GUI.Box(new Rect(0, 0, Screen.width, Screen.height / 2), "Debug Console");
		GUILayout.BeginArea(new Rect(5, 20, Screen.width - 10, Screen.height / 2 - 25));
		scroll = GUILayout.BeginScrollView(scroll);
		foreach (string line in lines)
			GUILayout.Label(line);
		GUILayout.EndScrollView();
		GUI.SetNextControlName("DebugConsoleInput");
		input = GUILayout.TextField(input, 256);
		GUI.FocusControl("DebugConsoleInput");
		GUILayout.EndArea();

		// The keys handled here (and the one that opened the console) are not part of a command.
		foreach (char c in "`~\t\r\n")
			input = input.Replace(c.ToString(), string.Empty);
	}

	private void OnKeyDown(KeyCode key)
	{
		switch (key)
		{
		case KeyCode.Return:
			string line = input.Trim();
			input = string.Empty;
			if (line.Length > 0)
			{
				history.Add(line);
				historyIndex = history.Count;
				RunCommand(line);
			}
			break;
		case KeyCode.Tab:
			string start = input.Trim();
			foreach (ConsoleCommands.ConsoleCommand cmd in ConsoleCommands.Commands)
			{
				if (start.Length > 0 && cmd.CommandText.StartsWith(start, StringComparison.OrdinalIgnoreCase))
				{
					input = cmd.CommandText;
					break;
				}
			}
			break;
		case KeyCode.UpArrow:
			if (history.Count > 0)
			{
				historyIndex = Math.Max(historyIndex - 1, 0);
				input = history[historyIndex];
			}
			break;
		case KeyCode.DownArrow:
			historyIndex = Math.Min(historyIndex + 1, history.Count);
			input = historyIndex < history.Count ? history[historyIndex] : string.Empty;
			break;
		case KeyCode.End:
			DisplayConsole = false;
			break;
		}
	}

	private void RunCommand(string line)
	{
		Log("> " + line);
		string[] Params = line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
		// Names are matched ignoring case: Help prints them capitalised, players type them as they like.
		foreach (ConsoleCommands.ConsoleCommand cmd in ConsoleCommands.Commands)
		{
			if (string.Equals(cmd.CommandText, Params[0], StringComparison.OrdinalIgnoreCase))
			{
				cmd.Callback(Params);
				return;
			}
		}
		Log("Unknown command: " + Params[0] + ". Type Help for the list of commands.");
	}
}
