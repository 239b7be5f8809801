// Scene 2 "LevelEditor": the level editor with its hex-tile cell, GUI, file dialogs and cameras (blank art).
//
// Names for `where`: LevelEditor, Stadium, EditorLight, LEGUI (ImportDialog, ExportDialog), LevelEditorCamera, PreviewCamera;
// the grid cells are "HexTile(Clone)". The GUI is IMGUI: `click` its buttons by text, `field 1..4` are name, game type,
// players and description (the file dialog's path field is the last field while it is open).
using UnityEngine;

public static partial class Scenes
{
	/// <summary>The layer of the grid cells: the editor's pick ray hits only this layer.</summary>
	public const int HexTileLayer = 9;

	/// <summary>Builds the level editor scene. The tile lists come from PersistentData.levelTiles (kept from scene 0).</summary>
	public static void LevelEditor()
	{
		GameObject editorObject = Obj("LevelEditor", null);
		LevelEditor editor = editorObject.AddComponent<LevelEditor>();
		editor.hexTilePrefab = Engine.FindPrefab("HexTile") ?? Engine.Prefab("HexTile", HexTileCell);
		editor.stadium = Obj("Stadium", null, false);
		editor.stadium.AddComponent<MeshRenderer>();
		editor.editorLight = Obj("EditorLight", null);
		editor.editorLight.transform.rotation = Quaternion.Euler(50f, -30f, 0f);
		editor.editorLight.AddComponent<Light>();

		GameObject guiObject = Obj("LEGUI", null);
		LEGUI gui = guiObject.AddComponent<LEGUI>();
		gui.importDialog = Obj("ImportDialog", guiObject).AddComponent<FileBrowser>();
		gui.exportDialog = Obj("ExportDialog", guiObject).AddComponent<FileBrowser>();

		// the editor's camera is the main camera: LEGUI casts its tile picking ray from Camera.main
		GameObject editorCamera = Obj("LevelEditorCamera", null);
		editorCamera.tag = "MainCamera";
		editorCamera.AddComponent<Camera>();
		editorCamera.AddComponent<AudioListener>();
		editorCamera.AddComponent<LevelEditorCamera>();

		// renders only on request (PreviewCamera turns its camera off): a top view of the level for the preview image
		GameObject previewCamera = Obj("PreviewCamera", null);
		previewCamera.transform.position = new Vector3(0f, 120f, 0f);
		previewCamera.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
		previewCamera.AddComponent<Camera>().enabled = false;
		previewCamera.AddComponent<PreviewCamera>().textureSize = 256;
	}

	/// <summary>One grid cell: HexTile with the sphere its pick ray hits, on layer 9, and a flat icon sprite child.</summary>
	static GameObject HexTileCell()
	{
		GameObject cell = new GameObject("HexTile");
		cell.layer = HexTileLayer;
		HexTile hexTile = cell.AddComponent<HexTile>();
		cell.AddComponent<SphereCollider>();
		GameObject icon = Obj("Icon", cell);
		icon.transform.localRotation = Quaternion.Euler(90f, 0f, 0f);
		SpriteRenderer sprite = icon.AddComponent<SpriteRenderer>();
		sprite.sprite = Sprite.Create(Tex("HexTileIcon"), new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f), 100f);
		sprite.color = Color.black;
		hexTile.iconSpriteRenderer = sprite;
		return cell;
	}
}
