// The prefabs (templates) the scenes and the game instantiate; filled in later by the prefab work.
using System.Collections.Generic;
using UnityEngine;

public static class Prefabs
{
	/// <summary>The level tile prefabs (PersistentData.levelTiles; the level editor's tile lists).</summary>
	public static readonly List<GameObject> Tiles = new List<GameObject>();

	/// <summary>Builds every prefab with Engine.Prefab(name, build): "Player", "Avatar", "VirusAvatar", "ScoreEffect", the tiles...</summary>
	public static void Register()
	{
	}
}
