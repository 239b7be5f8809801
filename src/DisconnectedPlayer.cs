/*
 * Records a disconnected player's view ID, network player and disconnect time.
 */
using UnityEngine;

public struct DisconnectedPlayer {
    public NetworkViewID playerID;
    public NetworkPlayer netPlayer;
    public double         timeOfDissconnect;
};
