/*
 * XML root "Level": metadata strings and a tile list as HexTiles/HexTile, which LevelEditor's
 * Import and Export read and write.
 */
using UnityEngine;
using System.Xml.Serialization;
using System.Collections.Generic;

[XmlRoot("Level")]
public class LevelContainer 
{
	// What is in the level
	public string name;
	public string gameType;
	public string noOfPlayers;
	public string description;
	[XmlArray("HexTiles")]
	[XmlArrayItem("HexTile")]
	public List<TileData> tiles = new List<TileData>();
}
