/*
 * Holds six integer player stats and converts them to and from a fixed 24-byte array, with four
 * bytes per stat in field order.
 */
using UnityEngine;
using System;

public class GameStats {

	private int timesScored;
	private int deaths;
	private int swapper;
	private int swappee;
	private int stolenVirus;
	private int intercepts;

	#region Getters and Setters
	public int TimesScored {
		get { return timesScored; }
		set { timesScored = value; }
	}
	public int Deaths {
		get { return deaths; }
		set { deaths = value; }
	}
	public int Swapper {
		get { return swapper; }
		set { swapper = value; }
	}
	public int Swappee {
		get { return swappee; }
		set { swappee = value; }
	}
	public int StolenVirus {
		get { return stolenVirus; }
		set { stolenVirus = value; }
	}
	public int Intercepts {
		get { return intercepts; }
		set { intercepts = value; }
	}
	#endregion

	public static byte[] PackToBytes(GameStats data)
	{
		// BitConverter uses the machine's byte order, so packing and unpacking must run on
		// machines with the same endianness. For example, on a little-endian machine a score of 3
		// becomes 03 00 00 00.
		byte[] timesScoredBytes = BitConverter.GetBytes(data.timesScored);				//tightly pack the stat ints into a byte array
		byte[] deathsBytes = BitConverter.GetBytes(data.deaths);
		byte[] swapperBytes = BitConverter.GetBytes(data.swapper);
		byte[] swappeeBytes = BitConverter.GetBytes(data.swappee);
		byte[] stolenVirusBytes = BitConverter.GetBytes(data.stolenVirus);
		byte[] interceptsBytes = BitConverter.GetBytes(data.intercepts);

		// Six ints of four bytes each: timesScored at offset 0, deaths at 4, swapper at 8, swappee
		// at 12, stolenVirus at 16 and intercepts at 20.
		byte[] sData = new byte[24];
		Array.Copy(timesScoredBytes, 0, sData, 0, timesScoredBytes.Length);
		Array.Copy(deathsBytes, 0, sData, 4, deathsBytes.Length);
		Array.Copy(swapperBytes, 0, sData, 8, swapperBytes.Length);
		Array.Copy(swappeeBytes, 0, sData, 12, swappeeBytes.Length);
		Array.Copy(stolenVirusBytes, 0, sData, 16, stolenVirusBytes.Length);
		Array.Copy(interceptsBytes, 0, sData, 20, interceptsBytes.Length);

		return sData;
	}

	public static GameStats UnpackFromBytes(byte[] data)
	{
		// The input needs at least 24 bytes, or ToInt32 throws. Any bytes after 24 are ignored.
		return new GameStats()
		{
			timesScored = BitConverter.ToInt32(data, 0),
			deaths = BitConverter.ToInt32(data, 4),
			swapper = BitConverter.ToInt32(data, 8),
			swappee = BitConverter.ToInt32(data, 12),
			stolenVirus = BitConverter.ToInt32(data, 16),
			intercepts = BitConverter.ToInt32(data, 20),
		};
	}
}
