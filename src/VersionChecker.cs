/*
 * Downloads a version string once at startup and compares it, part by part, with currentVersion.
 * When the remote major or minor part is higher, it stores a message on PersistentData that warns
 * of incompatibility. When only the third or fourth part is higher, it stores a milder message. A
 * second instance removes itself in Awake, and the survivor persists across scene loads so the
 * download can finish.
 */
using UnityEngine;
using System.Collections;

public class VersionChecker : MonoBehaviour {
	
	/// <summary>
	/// Must be four dot-separated integers, or SplitVersionString returns null and the check stops
	/// with a log message.
	/// </summary>
	public string currentVersion = "0.9.16.0";
	
	public string versionFileAddress = "http://versions.example/games/swap/SWAPVersion.ver";

	private string newVersion = string.Empty;

	void Awake()
	{
		// FindObjectOfType can return this same component, so another instance is looked for among
		// all of them; only a different instance counts as a duplicate.
		VersionChecker checker = System.Array.Find(FindObjectsOfType<VersionChecker>(), c => c != this);
		if (checker != null && checker != this)
		{
			Debug.LogWarning("Destorying second instance of VersionCheker");
			// DestroyImmediate removes only this component, not its GameObject, so Start never
			// runs for the duplicate.
			DestroyImmediate(this);
			return;
		}
	}
	
	void Start () {
		// Keeps the object across scene loads so the download coroutine is not cut off by a level
		// change.
		DontDestroyOnLoad(this);
		// Started by name, so StopCoroutine with the same string can stop it.
		StartCoroutine("CheckForNewVersion");
	}
	
	IEnumerator CheckForNewVersion()
	{
		WWW versionGetter = new WWW(versionFileAddress);
		// Suspends until the request finishes; only then is text valid to read.
		yield return versionGetter;
		
		newVersion = versionGetter.text;
		if(newVersion != null && newVersion != string.Empty)
		{
			int[] newVersionSplit = SplitVersionString( newVersion );
			int[] currentVersionSplit = SplitVersionString( currentVersion );
			// A string with more than four parts fails inside SplitVersionString and comes back
			// null. A string with fewer parts is padded with zeros, so "1.2" compares as 1.2.0.0.
			if(newVersionSplit == null || currentVersionSplit == null || newVersionSplit.Length != 4 || currentVersionSplit.Length != 4)
			{
				Debug.Log("One or more version strings were invalid... New version string = " + newVersion);
				yield break;
			}
				
			PersistentData pd = FindObjectOfType(typeof(PersistentData)) as PersistentData;
			if(	(newVersionSplit[0]  > currentVersionSplit[0]) || 
				((newVersionSplit[0] >= currentVersionSplit[0]) && (newVersionSplit[1] > currentVersionSplit[1]))
				)
			{
				if(pd)
				{
					pd.NewVersionMessage = "There is a new version of swap available (v" + newVersion + ")." +
								"\n You will not be able to play with people using a different version of S.W.A.P" + 
								"\nWe recomend downloading the new version to get the latest bug fixes.";
				}
			}
			else if(  (newVersionSplit[0] == currentVersionSplit[0]) && (newVersionSplit[1] == currentVersionSplit[1]) &&
					  ((newVersionSplit[2] > currentVersionSplit[2]) || 
					  ((newVersionSplit[2] >=  currentVersionSplit[2]) && (newVersionSplit[3] > currentVersionSplit[3])))
			)
			{
				if(pd)
				{
					pd.NewVersionMessage = "There is a new version of swap available (v" + newVersion + ")." + 
						"\nWe recomend downloading the new version to get the latest bug fixes.";
				}
			}

		}
		else
		{
				// Reached only when the downloaded text is null or empty, not when the versions
				// match.
				Debug.Log("Running latest swap version: " + newVersion);
		}
	}
	
	int[] SplitVersionString(string versionString)
	{
		string[] versionSplit = versionString.Split('.');
		int[] versionValues = new int[4];
		for(int i = 0; i < versionSplit.Length; i++)
		{
			try
			{
				versionValues[i] = System.Convert.ToInt32(versionSplit[i]);
			}
			catch (System.Exception exception)
			{
				Debug.LogException(exception);
				return null;
			}
		}
		
		return versionValues;
	}
}
