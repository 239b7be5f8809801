/// <summary>
/// Two speaker modes, Local and Remote, numbered 0 and 1 by default.
/// </summary>
public enum SpeakerMode
{
	Local, Remote
}
