// Stand-in for the FileBrowser plug-in (an IMGUI file dialog, not available here): a title, a path field, the folder's entries as buttons, Select and Cancel.
using System.IO;
using System.Linq;
using UnityEngine;

public class FileBrowser : MonoBehaviour
{
	public delegate void FinishedCallback(string path);

	public string defaultDir;
	[SerializeField] bool open;
	string title;
	string folder;
	string path;
	FinishedCallback callback;

	/// <summary>Opens the dialog at defaultDir; the callback gets the chosen path, or null on Cancel.</summary>
	public void ShowBrowser(string title, FinishedCallback callback)
	{
		this.title = title;
		this.callback = callback;
		folder = string.IsNullOrEmpty(defaultDir) ? Directory.GetCurrentDirectory() : Path.GetFullPath(defaultDir);
		path = folder;
		open = true;
	}

	void OnGUI()
	{
		if (!open) return;
		GUILayout.BeginArea(new Rect(Screen.width * 0.5f - 300f, Screen.height * 0.5f - 250f, 600f, 500f));
		GUILayout.Label(title);
		path = GUILayout.TextField(path ?? "", 4096);
		string[] folders = Directory.Exists(folder) ? Directory.GetDirectories(folder).OrderBy(f => f).ToArray() : new string[0];
		string[] files = Directory.Exists(folder) ? Directory.GetFiles(folder).OrderBy(f => f).ToArray() : new string[0];
		if (GUILayout.Button(".."))
		{
			DirectoryInfo up = Directory.GetParent(folder);
			if (up != null) path = folder = up.FullName;
		}
		foreach (string f in folders)
			if (GUILayout.Button(Path.GetFileName(f) + "/")) path = folder = f;
		foreach (string f in files)
			if (GUILayout.Button(Path.GetFileName(f))) path = f;
		bool select = GUILayout.Button("Select");
		bool cancel = GUILayout.Button("Cancel");
		GUILayout.EndArea();
		if (select) Finish(path);
		else if (cancel) Finish(null);
	}

	void Finish(string chosen)
	{
		open = false;
		FinishedCallback done = callback;
		callback = null;
		if (done != null) done(chosen);
	}
}
