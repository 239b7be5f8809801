/*
 * Labels fields for the level editor through an attribute, and lets a tile copy its transform and
 * name to and from a TileData record for saving and loading.
 */
using UnityEngine;
using System;

/// <summary>
/// Allowed on fields only; it carries just a display label.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class ExposeInLevelEditor : Attribute {
	private string label;

	public ExposeInLevelEditor(string szLabel) {
		label = szLabel;
	}

	public string Label {
		get {
			return label;
		}
		set {
			label = value;
		}
	}
}

public class LevelTileBase : MonoBehaviour {
	public	Color		editorColor;					// We have an editor color for other things. We used to override the normal "material" color.
	[HideInInspector]
	public  TileData	tileData;
	public	string		tileName		= string.Empty;
	public	string		displayName		= string.Empty;
	public	string		tooltip			= string.Empty;

	
	/// <summary>
	/// Rotation is stored as eulerAngles, each from 0 to 360 degrees, which LoadFromData turns back
	/// into a quaternion with Quaternion.Euler.
	/// </summary>
	public void SaveToData() {
		tileData.posX = transform.position.x;
		tileData.posY = transform.position.y;
		tileData.posZ = transform.position.z;
		tileData.rotX = transform.rotation.eulerAngles.x;
		tileData.rotY = transform.rotation.eulerAngles.y;
		tileData.rotZ = transform.rotation.eulerAngles.z;
		tileData.name = tileName;
	}

	public void LoadFromData() {
		transform.position = new Vector3(tileData.posX, tileData.posY, tileData.posZ);
		transform.rotation = Quaternion.Euler(tileData.rotX, tileData.rotY, tileData.rotZ);
		tileName = tileData.name;
	}
}
