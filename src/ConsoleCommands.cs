/*
 * Registers debug console commands through reflection. FindCommands scans one assembly for public
 * static methods marked with CysatorCommandAttribute, wraps each one in a ConsoleCommand and
 * appends it to the shared Commands list. The Help command prints whatever that list holds, so
 * FindCommands must run first or Help lists no commands.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public static class ConsoleCommands
{
	//Console command Callback
	public delegate void Command(string[] Params);

	//Console Command
	public class ConsoleCommand
	{
		public string CommandText;
		public string HelpText;
		public Command Callback;
		public ConsoleCommand(string CommandText, string HelpText, Command Callback)
		{
			this.CommandText = CommandText;
			this.HelpText = HelpText;
			this.Callback = Callback;
		}
	}
	//Stores all the console commands
	public static List<ConsoleCommand> Commands = new List<ConsoleCommand>();

	//Builds a list of all commands and adds it to the command list
	public static void FindCommands()
	{
		// This is the assembly of whichever method calls FindCommands, so marked methods in other
		// assemblies are not found.
		System.Reflection.Assembly assem = System.Reflection.Assembly.GetCallingAssembly();
		Type[] types = assem.GetTypes();
		foreach (Type t in types)
		{
			if (t.IsClass)
			{
				System.Reflection.MethodInfo[] methods = t.GetMethods();
				foreach (System.Reflection.MethodInfo m in methods)
				{
					if (m.IsPublic && m.IsStatic)
					{
						CysatorCommandAttribute attrib;
						Attribute[] atts = Attribute.GetCustomAttributes(m, true);
						foreach (Attribute att in atts)
						{
							attrib = att as CysatorCommandAttribute;
							if (attrib != null)
							{
								// CreateDelegate throws if the marked method does not match
								// Command, which is a void method taking one string array. That
								// exception is not caught here, so the scan stops at that point.
								ConsoleCommand cmd = new ConsoleCommand(attrib.Command, attrib.HelpText, Delegate.CreateDelegate(typeof(Command), m) as Command);
								if (cmd != null)
								{
									if (!Commands.Contains(cmd)) 
									{ 
										Commands.Add(cmd); 
									}
								}
							}
						}
					}

				}
			}
		}
	}

	//=====================================================================
	//Commands go here.
	[CysatorCommand("Help", HelpText = "Prints the Debug Console help text")]
	public static void GetHelp(string[] Params)
	{
		string s = "Cysator Debug Console!!\n";
		s += "Press ~ to open and ~ or the 'End' key to close, press enter to enter command text, press tab to autocomplete command, press up/down arror to see command history.\n";
		s += "Commands: \n";
		// Builds one line per command in list order, for example "Hide -- Hides the Debug
		// Console".
		foreach (ConsoleCommand cmd in Commands)
		{
			s += cmd.CommandText + " -- " + cmd.HelpText + "\n";
		}
		s+= "=============================================================================";
		GameController.Log(s);
	}

	[CysatorCommand("Hide", HelpText = "Hides the Debug Console")]
	public static void HideDevConsole(string[] Params)
	{
		GameController.Instance.DebugConsoleVisible(false);
	}
}
