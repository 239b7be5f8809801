/*
 * Callbacks that take serialized audio bytes and an integer settings value.
 */
namespace MoPhoGames.USpeak.Interface
{
	public interface ISpeechDataHandler
	{
		void USpeakOnSerializeAudio(byte[] data);
		void USpeakInitializeSettings(int data);
	}
}
