/*
 * Codec contract: turns short samples into bytes and back for a band mode, and gives a sample size
 * per recording frequency.
 */
namespace MoPhoGames.USpeak.Codec
{
	public interface ICodec
	{
		byte[] Encode(short[] data, BandMode bandMode);
		short[] Decode(byte[] data, BandMode bandMode);
		int GetSampleSize(int recordingFrequency);
	}
}
