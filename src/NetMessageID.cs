/// <summary>
/// Codes for network messages, grouped in numbered ranges by purpose. Values must match between
/// peers, so existing numbers should not be changed.
/// </summary>
public enum NetMessageID
{
    // Base MessageID
    NoID           = 0,

    // Connection Related ids
    KeepAlive      = 1,

    // Score Related ids
    Score          = 20,

    // Game State Updates
    AvatarStateUpdate = 30,
    /// <summary>
    /// 31 to 34 carry only part of the avatar state.
    /// </summary>
    AvatarStateUpdatePosOnly = 31,
    AvatarStateUpdateRotOnly = 32,
    AvatarStateUpdatePosRotOnly = 33,
	AvatarStateUpdatePosBatOnly = 34,
    AvatarLaunchSwap = 40,
    AvatarSwap       = 50,

    // Virus Related
    VirusReset       = 60,
    VirusDrop        = 65,
    VirusStateUpdate = 66,
	VirusPickedUp	 = 70,
	
    // Game Restart
    RestartGame = 80,
    DisplayEndGame = 90,

    // Combat
    Death = 100,
    Melee = 110,
    MeleeAttackEffect = 115,
	MeleeForce = 120,


	// Animation
	AnimationValues = 130
};
