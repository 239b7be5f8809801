/// <summary>
/// Team IDs with fixed values: Spectator 0, three colours 1 to 3, NoTeam 10.
/// </summary>
public enum Team
{
	Spectator = 0,
	Blue = 1,
	Red = 2,
	Green = 3,
	NoTeam = 10
};
