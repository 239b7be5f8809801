/*
 * Loads scene sceenToLoad when displayTime runs out. It also loads it on a key or mouse press once
 * level metadata has loaded and skipping is allowed, or at once when graphicsDeviceID is 0.
 */
using UnityEngine;

public class SplashScreen : MonoBehaviour
{
	public float displayTime = 5.0f;
	public bool skipable = true;
	public int sceenToLoad = 1;

	private float timeElapsed = 0.0f;
	private PersistentData persistentData;

	void Start()
	{
		persistentData = FindObjectOfType<PersistentData>();
	}

	void Update()
	{
		timeElapsed += Time.deltaTime;
		if(timeElapsed >= displayTime)
			Application.LoadLevel(sceenToLoad);

		// Expects a PersistentData object in the scene, found once in Start.
		if(skipable && persistentData.LevelMetaDataLoaded)
		{
			if(Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.Escape) || Input.GetKeyDown(KeyCode.Return) 
			   || Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1))
			{
				Application.LoadLevel(sceenToLoad);
			}
		}

		if(SystemInfo.graphicsDeviceID == 0)
		{
			Debug.Log("Runnging in headless mode, Skipping Splash Screen.");
			Application.LoadLevel(sceenToLoad);
		}
	}
}
