/// <summary>
/// Connection phases, from Invalid and InMenu through the waiting states to Playing.
/// </summary>
public enum NetState
{
    Invalid,
    InMenu,
    WaitMasterServer,
    InLobby,
    WaitServer,
    WaitClient,
    FailConnect,
    Playing,
    WaitForGameState,
    WaitingToJoin
};
