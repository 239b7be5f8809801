/// <summary>
/// Modes of the level editor.
/// </summary>
public enum LevelEditorState
{
    Loading,
    Saving,
    FreeCameraMode,
    EditorMode
};
