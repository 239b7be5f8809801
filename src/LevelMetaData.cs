/*
 * Holds one level's display data; ProcessLevelArg matches its displayName and selects its
 * fullPath.
 */
using UnityEngine;

public class LevelMetaData
{
	public Sprite image;
	
	public string fullPath = string.Empty;
	public string imagePath = string.Empty;
	public string displayName = "??";
	public string gameType = "DTV";
	public string recomendedPlayers = "??";
	public string description = "None.";
}
