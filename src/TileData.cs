/*
 * A named tile's position and three rotation floats; XML serialization writes the name as an
 * attribute.
 */
using System.Xml.Serialization;

public struct TileData
{
    [XmlAttribute("name")]
    public string name;
    public float posX;
    public float posY;
    public float posZ;
    public float rotX;
    public float rotY;
    public float rotZ;
};
