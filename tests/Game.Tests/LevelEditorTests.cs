using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>The level editor (scene 2) driven as a player does: mouse picks on the grid, GUI buttons, fields and keys.</summary>
public class LevelEditorTests : GameTest
{
	static readonly string[] Objectives = { "Red Spawn", "Blue Spawn", "Red Score Point", "Blue Score Point", "Virus Pickup" };

	LevelEditor editor;
	LEGUI gui;
	PersistentData data;

	/// <summary>Splash (PersistentData with the tile prefabs and any extra one, user levels kept in the test folder), then the editor.</summary>
	void OpenEditor(GameObject extraTile = null)
	{
		Prefabs.Register(); Scenes.Register();
		Engine.LoadScene(0);
		data = Object.FindObjectOfType<PersistentData>();
		data.userLevelsFolder = Path.Combine(dir, "UserLevels");
		if (extraTile != null) data.levelTiles.Add(extraTile);
		Frames(1);
		Engine.LoadScene(2); Frames(2);
		editor = Object.FindObjectOfType<LevelEditor>();
		gui = Object.FindObjectOfType<LEGUI>();
	}

	/// <summary>The grid cells, nearest to the centre first.</summary>
	static List<HexTile> Cells()
	{
		return Object.FindObjectsOfType<HexTile>().OrderBy(c => c.transform.position.sqrMagnitude)
			.ThenBy(c => c.transform.position.x).ThenBy(c => c.transform.position.z).ToList();
	}

	/// <summary>Left mouse click on the cell as the main camera shows it, with Ctrl held when asked.</summary>
	static void Pick(HexTile cell, bool ctrl = false)
	{
		Input.mousePosition = Camera.main.WorldToScreenPoint(cell.transform.position);
		Input.Set("key:LeftControl", ctrl);
		Input.Set("mouse:0", true); Frames(1);
		Input.Set("mouse:0", false); Frames(1);
		Input.Set("key:LeftControl", false);
	}

	static void Click(string text)
	{
		GUIHost.Click(text);
		Frames(1);
		Assert.True(GUIHost.LastClickHit, "no button '" + text + "' on screen");
	}

	static void Key(KeyCode key) { Input.Set("key:" + key, true); Frames(1); Input.Set("key:" + key, false); Frames(1); }

	static string TileName(HexTile cell) { return cell.TileInstance == null ? null : cell.TileInstance.GetComponent<LevelTileBase>().tileName; }

	/// <summary>Floor on the given number of cells (one Ctrl selection), then one cell for each objective.</summary>
	void BuildLevel(int floors, string leaveOut = null)
	{
		List<HexTile> cells = Cells();
		for (int i = 0; i < floors; i++) Pick(cells[i], ctrl: true);
		Click("Terrain"); Click("Floor"); Click("Objectives");
		int next = floors;
		foreach (string objective in Objectives.Where(o => o != leaveOut)) { Pick(cells[next++]); Click(objective); }
	}

	/// <summary>Save As / Import through the file dialog: its path field is the only field while it is open.</summary>
	static void Dialog(string button, string path)
	{
		Click(button);
		GUIHost.Field(1, path);
		Frames(1);
		Click("Select");
		Frames(60); // picking stays off for a second after the dialog closes
	}

	/// <summary>A blank picture as a PNG file whose pixel data is stored, not compressed (as some image tools save it).</summary>
	static byte[] Picture(int width, int height)
	{
		var pixels = new MemoryStream();
		using (var z = new ZLibStream(pixels, CompressionLevel.NoCompression, true)) z.Write(new byte[height * (1 + width * 4)]);
		var png = new MemoryStream();
		png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
		Chunk(png, "IHDR", new byte[] { 0, 0, (byte)(width >> 8), (byte)width, 0, 0, (byte)(height >> 8), (byte)height, 8, 6, 0, 0, 0 });
		Chunk(png, "IDAT", pixels.ToArray());
		Chunk(png, "IEND", new byte[0]);
		return png.ToArray();
	}

	/// <summary>A PNG chunk: length, type, body and CRC-32.</summary>
	static void Chunk(Stream png, string type, byte[] body)
	{
		byte[] chunk = System.Text.Encoding.ASCII.GetBytes(type).Concat(body).ToArray();
		uint crc = 0xFFFFFFFF;
		foreach (byte b in chunk) for (int k = 0; k < 8; k++) crc = ((crc ^ (uint)(b >> k)) & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
		png.Write(BigEndian((uint)body.Length)); png.Write(chunk); png.Write(BigEndian(~crc));
	}

	static byte[] BigEndian(uint value) { return new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value }; }

	[Fact]
	public void TilesArePlacedRotatedDeletedClearedAndReset()
	{
		// a tagged tile prefab without LevelTileBase is left out of the lists
		GameObject broken = Engine.Prefab("BrokenTile", () => new GameObject("BrokenTile") { tag = "TileObjective" });
		OpenEditor(broken);
		List<HexTile> cells = Cells();
		Assert.True(cells.Count >= 20);
		Assert.DoesNotContain(broken, editor.objectiveTiles);
		Assert.Equal(Vector3.zero, cells[0].transform.position);

		var lists = new Dictionary<string, string> { { "TileTerrain", "Terrain" }, { "TileObjective", "Objectives" }, { "TileTrap", "Traps" }, { "TileMisc", "Misc" } };
		for (int i = 0; i < Prefabs.Tiles.Count; i++)   // every tile type, from its list
		{
			LevelTileBase tile = Prefabs.Tiles[i].GetComponent<LevelTileBase>();
			Pick(cells[i]);
			Assert.Equal(new[] { cells[i] }, gui.selectedHexTiles);
			Assert.Equal(gui.selectedLevelTileColor, cells[i].IconColor);
			Click(lists[tile.tag]);
			Click(tile.displayName);
			Assert.Equal(tile.tileName, TileName(cells[i]));
			Assert.Equal(cells[i].transform.position, cells[i].TileInstance.transform.position);
		}

		Pick(cells[1]);
		Click("Rotate Right");
		Assert.Equal(60f, cells[1].TileInstance.transform.eulerAngles.y, 2);
		Click("Rotate Left"); Click("Rotate Left");
		Assert.Equal(300f, cells[1].TileInstance.transform.eulerAngles.y, 2);

		Pick(cells[2], ctrl: true);
		Assert.Equal(2, gui.selectedHexTiles.Count);
		Click("Delete Selected Tile(s)");
		Assert.Null(TileName(cells[1]));
		Assert.Null(TileName(cells[2]));
		Assert.Empty(gui.selectedHexTiles);
		Assert.Equal(Color.black, cells[1].IconColor);

		Pick(cells[3]);
		Click(" Clear Selection");
		Assert.Empty(gui.selectedHexTiles);
		Assert.Equal(cells[3].TileInstance.GetComponent<LevelTileBase>().editorColor, cells[3].IconColor);

		Click("Reset");
		Assert.Empty(Object.FindObjectsOfType<LevelTileBase>());
		Assert.Equal(cells.Count, Cells().Count);
		Assert.All(Cells(), c => Assert.Null(c.TileInstance));
	}

	[Fact]
	public void SavedLevelIsRefusedUntilPlayableThenImportsBackAndIsListedInTheMenu()
	{
		OpenEditor();
		Click("Save As");
		Assert.Contains("[label] Cannot Export non-functional Level!!", GUIHost.Screen());
		Assert.Equal(LevelEditorState.EditorMode, editor.EditorState);

		BuildLevel(15);
		GUIHost.Field(1, "Arena");
		GUIHost.Field(2, "CTV");
		GUIHost.Field(3, "2 to 8");
		GUIHost.Field(4, "Five objectives and some floor.");
		Frames(1);
		Dictionary<Vector3, string> built = Cells().Where(c => c.TileInstance != null).ToDictionary(c => c.transform.position, TileName);
		Dialog("Save As", Path.Combine(dir, "Levels", "arena"));

		string text = File.ReadAllText("Levels/arena.lvl");
		Assert.Contains("<name>Arena</name>", text);
		Assert.Contains("<noOfPlayers>2 to 8</noOfPlayers>", text);
		Assert.Equal(20, text.Split("<HexTile ").Length - 1);
		Assert.True(data.LevelsDirty);

		Click("Reset");
		GUIHost.Field(1, "Other");
		Frames(1);
		Dialog("Import", Path.Combine(dir, "Levels", "arena.lvl"));
		Assert.Equal("Arena", editor.levelName);
		Assert.Equal("Five objectives and some floor.", editor.levelDescription);
		Assert.Equal(built, Cells().Where(c => c.TileInstance != null).ToDictionary(c => c.transform.position, TileName));

		File.WriteAllBytes(Path.Combine("Levels", "arena.png"), Picture(2048, 2048));   // a big picture (16 MB) as the level's preview: it takes a moment to load
		Click("Exit");
		for (int i = 0; i < 100 && !data.LevelMetaDataLoaded; i++) Thread.Sleep(20);
		Assert.Equal(0, Application.loadedLevel);
		Assert.Contains(data.LevelMetaDataList, m => m.displayName == "Arena" && m.fullPath.EndsWith("arena.lvl"));

		// the host panel lists it, selected, with its preview
		Key(KeyCode.Space);
		GameObject.Find("HostButton").SendMessage("OnClick"); Frames(1);
		GameObject.Find("ContinueButton").SendMessage("OnClick"); Frames(1);
		Assert.True(GameObject.Find("Arena").GetComponent<UIToggle>().value);
		Assert.Equal(2048, GameObject.Find("LevelPreview").GetComponent<UI2DSprite>().sprite2D.texture.width);
	}

	[Fact]
	public void FreeCameraFliesAndWritesThePreviewImageNextToTheLevel()
	{
		OpenEditor();
		Camera camera = Camera.main;
		Assert.True(camera.orthographic);
		Assert.Equal(new Vector3(-75f, 150f, 0f), camera.transform.position);
		BuildLevel(15);
		Dialog("Save As", Path.Combine(dir, "Levels", "arena.lvl"));

		Key(KeyCode.F);
		Assert.False(camera.orthographic);
		Assert.False(Screen.showCursor);
		Assert.Equal(LevelEditorState.FreeCameraMode, editor.EditorState);
		Assert.True(editor.stadium.activeSelf);
		Input.Set("button:ForwardMove", true); Frames(50); Input.Set("button:ForwardMove", false);
		Assert.Equal(18f, camera.transform.position.z, 1);

		Key(KeyCode.P);
		byte[] png = File.ReadAllBytes(Path.Combine(dir, "Levels", "arena.png"));
		Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, png.Take(4));
		Assert.Equal(new byte[] { 0, 0, 1, 0, 0, 0, 1, 0 }, png.Skip(16).Take(8)); // IHDR width and height: 256 x 256

		Key(KeyCode.F);
		Assert.True(camera.orthographic);
		Assert.Equal(new Vector3(-75f, 150f, 0f), camera.transform.position);
		Click("Exit");
		Assert.Equal(0, Application.loadedLevel);
	}

	[Theory]
	[InlineData(null, 14)]   // 19 tiles
	[InlineData("Red Spawn", 15)]
	[InlineData("Blue Spawn", 15)]
	[InlineData("Red Score Point", 15)]
	[InlineData("Blue Score Point", 15)]
	[InlineData("Virus Pickup", 15)]
	public void LevelWithoutEveryObjectiveOrTwentyTilesIsNotSaved(string leaveOut, int floors)
	{
		OpenEditor();
		BuildLevel(floors, leaveOut);
		Click("Save As");
		Assert.Equal(LevelEditorState.EditorMode, editor.EditorState);
		Assert.Contains("[label] Cannot Export non-functional Level!!", GUIHost.Screen());
	}
}
