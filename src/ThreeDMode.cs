/// <summary>
/// Three modes, None, SpeakerPan and Full3D, numbered 0 to 2 by default.
/// </summary>
public enum ThreeDMode
{
	None, SpeakerPan, Full3D
}
