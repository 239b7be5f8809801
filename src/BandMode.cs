/*
 * Band widths Narrow, Wide and UltraWide, which ICodec's Encode and Decode take.
 */
using UnityEngine;

public enum BandMode
{
	Narrow, Wide, UltraWide
}
