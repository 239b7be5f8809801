/// <summary>
/// Marks a player as Inactive, a Spectator or a Player.
/// </summary>
public enum PlayerState
{
    Inactive,
    Spectator,
    Player
};
