/*
 * Manages one hexagonal cell on a grid: it stores a chosen tile prefab, keeps one spawned copy of
 * it as a child, tints a sprite icon to match, and can draw its outline as gizmos. InitHexTile
 * sets the size, the six corner offsets, the collider radius and the icon scale, and GizmoDraw
 * depends on those corners. Assigning TileType swaps the spawned copy and recolours the icon.
 * ResetIconColor and ClearType bring the icon back to the prefab colour or black.
 */
using UnityEngine;

public class HexTile : MonoBehaviour {

    public float sideLength;
    /// <summary>
    /// Distance from the centre to the middle of a flat edge; InitHexTile uses it as the z extent
    /// of the corners.
    /// </summary>
    public float inradius;

    /// <summary>
    /// Offsets from the tile's position, listed in order around the rim so that consecutive entries
    /// share an edge; they stay zero until InitHexTile runs.
    /// </summary>
    public Vector3[] corners = new Vector3[] { Vector3.zero, Vector3.zero, Vector3.zero, Vector3.zero, Vector3.zero, Vector3.zero };

    public SpriteRenderer iconSpriteRenderer;

    private GameObject tileType;
    private GameObject tileInstance;

    public GameObject TileType
    {
        get { return tileType; }
        set 
        {
            // The previous copy is removed at once, so each assignment leaves at most one spawned
            // child on this tile.
            if (tileInstance != null)
            {
                DestroyImmediate(tileInstance);
                tileInstance = null;
            }

            tileType = value;
            // The GUI is looked up on every assignment; its selected colour marks a highlighted
            // tile.
            LEGUI leGUI = FindObjectOfType<LEGUI>();

            if (tileType != null)
            {
                tileInstance = Instantiate(tileType) as GameObject;
                tileInstance.transform.parent = gameObject.transform;
                tileInstance.transform.position = gameObject.transform.position;
                tileInstance.transform.rotation = gameObject.transform.rotation;

                // An icon already showing the selected colour keeps its highlight; otherwise it
                // takes the prefab's LevelTileBase.editorColor, which requires that component on
                // the prefab.
                if(IconColor != leGUI.selectedLevelTileColor)
                    IconColor = tileInstance.GetComponent<LevelTileBase>().editorColor;
            }
            else
            {
                // A null type turns the icon black, again unless it is highlighted.
                if(IconColor != leGUI.selectedLevelTileColor)
                    IconColor = Color.black;
            }
        }
    }

    public GameObject TileInstance
    {
        get
        {
            return tileInstance;
        }
    }

    public Color IconColor
    {
        get
        {
            // Without a renderer the getter reports black, so the setter's highlight comparisons
            // then see black.
            if (iconSpriteRenderer != null)
            {
                return iconSpriteRenderer.color;
            }
            return Color.black;
        }
        set
        {
            if (iconSpriteRenderer != null)
            {
                // Whatever alpha the caller passes, the icon is always drawn fully opaque.
                Color col = value;
                col.a = 1.0f; // Set alpha to 1.0
                iconSpriteRenderer.color = col;
            }
        }
    }
    
    /// <summary>
    /// Sets the tile icon active.
    /// </summary>
    /// <param name="active">If set to <c>true</c> active.</param>
    public void SetIconActive(bool active)
    {
        if (iconSpriteRenderer != null)
        {
            iconSpriteRenderer.gameObject.SetActive(active);
        }
    }

    /// <summary>
    /// Resets the color of the icon to its default color when in editor mode.
    /// </summary>
    public void ResetIconColor()
    {
        // Unlike the TileType setter, this overrides a highlight colour.
        if(tileInstance != null)
        {
            IconColor = tileInstance.GetComponent<LevelTileBase>().editorColor;
        }
        else
        {
            IconColor = Color.black;
        }
    }

    /// <summary>
    /// Clears the tile type
    /// </summary>
    public void ClearType()
    {   
        // Remove old instance 
        Destroy(tileInstance);
        // Destroy defers removal to the end of the frame, unlike the immediate destroy in the
        // TileType setter; the fields are cleared now so the tile reads as empty at once.
        tileInstance = null;
        tileType = null;
        IconColor = Color.black;
    }


    /// <summary>
    /// Turns the spawned copy one hex side (60°) about world up; rebuilding from the yaw alone
    /// drops any x or z tilt. For example, yaw 0 becomes -60, which Unity later reports as 300.
    /// </summary>
    public void RotateLeft()
    {
        if (tileInstance)
        {
            float newRotation = tileInstance.transform.rotation.eulerAngles.y;
            newRotation -= 60;
            tileInstance.transform.rotation = Quaternion.AngleAxis(newRotation, new Vector3(0, 1, 0));
        }
    }

    /// <summary>
    /// Mirror of RotateLeft: adds 60° to the current yaw, for example 300 becomes 360, the same as
    /// 0.
    /// </summary>
    public void RotateRight()
    {
        if (tileInstance)
        {
            float newRotation = tileInstance.transform.rotation.eulerAngles.y;
            newRotation += 60;
            tileInstance.transform.rotation = Quaternion.AngleAxis(newRotation, new Vector3(0, 1, 0));
        }
    }

    public void InitHexTile(Vector3 a_centre, float a_sideLength, float a_inradius)
    {
        sideLength = a_sideLength;
        inradius = a_inradius;

        // Corners lie in the XZ plane, with points at ±sideLength on x and flat edges at ±inradius
        // on z. With side 2 and inradius 1.732, corner 0 is (1, 0, 1.732) and corner 1 is (2, 0,
        // 0).
        float offsetLength = sideLength / 2;

        transform.position = a_centre;

        // Set corners    

        corners[0] = new Vector3(offsetLength, 0, inradius);
        corners[1] = new Vector3(sideLength, 0, 0);
        corners[2] = new Vector3(offsetLength, 0, -inradius);
        corners[3] = new Vector3(-offsetLength, 0, -inradius);
        corners[4] = new Vector3(-sideLength, 0, 0);
        corners[5] = new Vector3(-offsetLength, 0, inradius);

        SphereCollider sphere = gameObject.GetComponent<SphereCollider>();

        if (sphere != null)
        {
            // The radius is 0.83 × side, for example 1.66 for side 2. Two such spheres on
            // flat-edge neighbours (2 × inradius apart, about 3.46) do not touch.
            sphere.radius = sideLength - sideLength * 0.17f;
        }

        if (iconSpriteRenderer == null)
        {
            // When no renderer is assigned, the first SpriteRenderer on this object or its
            // children is used.
            iconSpriteRenderer = gameObject.GetComponentInChildren<SpriteRenderer>();
        }

        if (iconSpriteRenderer != null)
        {
            // The icon spans 2.2 × side, for example 4.4 for side 2, slightly wider than the 2 ×
            // side corner-to-corner width; z scale stays 1.
            float iconSize = sideLength * 2.2f;
            iconSpriteRenderer.gameObject.transform.localScale = new Vector3(iconSize, iconSize, 1.0f);
        }
    }

    public void GizmoDraw(Color color)
    {
        // Unity's equality reports a destroyed object as null, so a destroyed tile draws nothing.
        if (this == null)
            return;

        Gizmos.color = color;

        // Corner offsets are added to the world position without applying the tile's rotation.
        Gizmos.DrawLine(transform.position + corners[0], transform.position + corners[1]);
        Gizmos.DrawLine(transform.position + corners[1], transform.position + corners[2]);
        Gizmos.DrawLine(transform.position + corners[2], transform.position + corners[3]);
        Gizmos.DrawLine(transform.position + corners[3], transform.position + corners[4]);
        Gizmos.DrawLine(transform.position + corners[4], transform.position + corners[5]);
        Gizmos.DrawLine(transform.position + corners[5], transform.position + corners[0]);
    }
}
