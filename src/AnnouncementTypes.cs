/// <summary>
/// Kinds of audio announcement; VirusAvatar passes GoingForTheWin to the audio controller.
/// </summary>
public enum AnnouncementTypes
{
	Victory,
	MatchPoint,
	Score,
	HasTheVirus,
	GoingForTheWin,
	Defend,
	Ad,
	Hattrick,
	OneSidedGame,
	Confusion,
	GameStart,
	EveryoneDied,
	GameRestart
}
