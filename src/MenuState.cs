/// <summary>
/// Menu screens, from main, host and lobby to settings and in-game, plus None.
/// </summary>
public enum MenuState
{
    None,
    MainMenu,
    HostMenu,
    JoinLobby,
    Settings,
    InGameMenu
}
