// Scene 2 "LevelEditor": built later by the level editor work.
public static partial class Scenes
{
	/// <summary>Builds the level editor scene.</summary>
	public static void LevelEditor()
	{
	}
}
