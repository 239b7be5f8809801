/*
 * Builds a level from XML. Load deserialises a LevelContainer from LevelXMLData or from the file
 * at LevelFile, then spawns the matching prefab for each tile record, shifted down by
 * heightAdjustment. Spawned objects are kept in a list so Clear can destroy them. Load relies on
 * Start having taken the prefab list from PersistentData; before that the list is empty and
 * nothing spawns. LoadMetaDataFromLevelFile reads only the header fields and, if a same-named PNG
 * exists, fills in the preview sprite later through a coroutine.
 */
using UnityEngine;
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Collections;
using System.Collections.Generic;

public class Level : MonoBehaviour
{
    /// <summary>
    /// Added to each spawned tile's Y and to its stored tileData.posY; a tile saved at posY 5
    /// spawns at -15.
    /// </summary>
    public float heightAdjustment = -20.0f;

    private string levelXMLData = string.Empty;
    private string levelFile = "./Levels/test.lvl";
    private string levelName = "NA";

    /// <summary>
    /// Prefab templates, matched to tile records by LevelTileBase.tileName; Start replaces this
    /// with PersistentData's list.
    /// </summary>
    private List<GameObject> hexTiles = new List<GameObject>();

    public string LevelXMLData
    {
        get { return levelXMLData; }
        set { levelXMLData = value; }
    }

    public string LevelFile
    {
        get { return levelFile; }
        set { levelFile = value; }
    }

    public string LevelName
    {
        get { return levelName; }
        set { levelName = value; }
    }

    /// <summary>
    /// Instances created by Load; only these are destroyed by Clear.
    /// </summary>
    private List<GameObject> levelTiles = new List<GameObject>();

	private void Start ()
    {
        PersistentData pd = FindObjectOfType<PersistentData>();
        // Without PersistentData the prefab list stays empty, so Load later spawns nothing.
        if(pd != null)
            hexTiles = pd.levelTiles;
        else
            Debug.LogError("Could not retrieve Level tile list.");
	}

    public void Load() 
    {
        // Data under 250 characters is treated as absent and the file is read instead. If the file
        // is also missing, Load logs the error, reports it to GA and returns without touching
        // tiles already spawned.
        if (levelXMLData == null || levelXMLData.Length < 250)
        {
            if (File.Exists(LevelFile))
            {
                levelXMLData = File.ReadAllText(LevelFile);
            }
            else
            {
                Debug.LogError("Error, Level data corrupt or Level file does not exist");
                GA.API.Error.NewEvent(GA_Error.SeverityType.error, "Level data corrupt or Level file does not exist");
                return;
            }
        }
        using (Stream stream = GenerateStreamFromString(levelXMLData))
        {
            XmlSerializer serialzer = new XmlSerializer(typeof(LevelContainer));
            XmlReaderSettings readerSettings = new XmlReaderSettings();
            // With no resolver, the reader fetches no external entities or DTDs the XML refers to.
            readerSettings.XmlResolver = null;
            LevelContainer levelContainer = serialzer.Deserialize(XmlReader.Create(stream, readerSettings)) as LevelContainer;

            levelName = levelContainer.name;

            // Prefabs are scanned in list order and the first whose tileName equals the record's
            // name is spawned, so later duplicates are never used. A record with no match spawns
            // nothing and logs nothing.
            foreach (TileData td in levelContainer.tiles)
            {
                foreach (GameObject hexTile in hexTiles)
                {
                    try
                    {
                        if (hexTile.GetComponent<LevelTileBase>().tileName == td.name)
                        {                           
                            GameObject go = Instantiate(hexTile, new Vector3(td.posX, td.posY + heightAdjustment, td.posZ), Quaternion.Euler(td.rotX, td.rotY, td.rotZ)) as GameObject;
                            levelTiles.Add(go);

                            LevelTileBase obj = go.GetComponent<LevelTileBase>();
                            if (obj != null)
                            {
                                // The record is stored first and posY shifted afterwards, so the
                                // data LoadFromData reads matches the spawned height.
                                obj.tileData = td;
                                obj.tileData.posY += heightAdjustment;
                                obj.LoadFromData();
                            }

                            break;
                        }
                    }
                    catch(Exception e)
                    {
                        // A failing prefab, for example one without LevelTileBase, is logged, and
                        // the scan moves on to the next prefab for the same record.
                        Debug.LogError("Error loading level tile (incorectly tage object?): " + hexTile.ToString() + "\nExpected tile: " + td.name.ToString() + "\nError: " + e.ToString());
                    }
                }               
            }

            stream.Close();

            // Notify GA we are starting a game on a NEW level
            GA.SettingsGA.SetCustomArea(levelContainer.name);
        }
    }

    /// <summary>
    /// Always returns an object. If the file is missing its fields stay at their defaults, but the
    /// preview image is still looked for.
    /// </summary>
    public LevelMetaData LoadMetaDataFromLevelFile(string file)        
    {
        LevelMetaData metaData = new LevelMetaData();

        if (File.Exists(file))
        {
            string xml = File.ReadAllText(file);

            using (Stream stream = GenerateStreamFromString(xml))
            {
                XmlSerializer serialzer = new XmlSerializer(typeof(LevelContainer));
                XmlReaderSettings readerSettings = new XmlReaderSettings();
                readerSettings.XmlResolver = null;
                LevelContainer levelContainer = serialzer.Deserialize(XmlReader.Create(stream, readerSettings)) as LevelContainer;
                
                metaData.fullPath = file;
                metaData.displayName = levelContainer.name;
                metaData.gameType = levelContainer.gameType;
                metaData.recomendedPlayers = levelContainer.noOfPlayers;
                metaData.description = levelContainer.description;

                stream.Close();
            }
        }

        string levelPreviewPath = file;
        // For example, "./Levels/a.lvl" becomes "./Levels/a.png".
        levelPreviewPath = levelPreviewPath.Remove(levelPreviewPath.Length - 4); // Remove ".lvl"
        levelPreviewPath += ".png";

        if (File.Exists(levelPreviewPath))
        {
            metaData.imagePath = levelPreviewPath;

            // The returned object's image is still unset here; the coroutine assigns it on the
            // same object once the load finishes.
            StartCoroutine("LoadLevelPreviewImage", metaData);
        }

        return metaData;
    }

    private IEnumerator LoadLevelPreviewImage(object metaObj)
    {
        LevelMetaData metaData = metaObj as LevelMetaData;

        if (metaData == null)
            yield break;

        string path = "file://" + Path.GetFullPath(metaData.imagePath);

        WWW www = new WWW(path);
        yield return www;

        // Takes a 256×256 region from the texture's bottom-left, with the pivot at that corner and
        // 100 pixels per unit.
        metaData.image = Sprite.Create(www.texture, new Rect(0, 0, 256, 256), new Vector2(0, 0), 100.0f);
    }

    public void Clear()
    {
        foreach (GameObject go in levelTiles)
        {
            Destroy(go);
        }

        levelTiles.Clear();
    }

    /// <summary>
    /// The string is written with StreamWriter's default UTF-8 encoding and the position rewound so
    /// readers start at byte 0. The writer is left undisposed because disposing it would also close
    /// the returned stream, which the caller owns.
    /// </summary>
    public static Stream GenerateStreamFromString(string s)
    {
        MemoryStream stream = new MemoryStream();
        StreamWriter writer = new StreamWriter(stream);
        writer.Write(s);
        writer.Flush();
        stream.Position = 0;
        return stream;
    }
}
