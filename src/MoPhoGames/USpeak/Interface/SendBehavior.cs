/// <summary>
/// Constant or RecordThenSend sending, plus a talk-controller interface that decides each send.
/// </summary>
public enum SendBehavior
{
	Constant, RecordThenSend
}

namespace MoPhoGames.USpeak.Interface
{
    public interface IUSpeakTalkController
    {
        void OnInspectorGUI();
        bool ShouldSend();
    }
}
