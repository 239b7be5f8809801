/*
 * Tints the spawn effect's three particle systems with GameController's team colour, and only does
 * so when all three are assigned.
 */
using UnityEngine;

public class SpawnEffect : MonoBehaviour
{
    public ParticleSystem ps1;
    public ParticleSystem ps2;
    public ParticleSystem ps3;

    public void SetTeamColour(Team team)
    {
        if (ps1 && ps2 && ps3)
        {
            // Any team other than Blue, including NoTeam, takes the red colour.
            if (team == Team.Blue)
            {
                ps1.startColor = MonoBehaviourSingleton<GameController>.Instance.blueTeamColour;
                ps2.startColor = MonoBehaviourSingleton<GameController>.Instance.blueTeamColour;
                ps3.startColor = MonoBehaviourSingleton<GameController>.Instance.blueTeamColour;
            }
            else
            {
                ps1.startColor = MonoBehaviourSingleton<GameController>.Instance.redTeamColour;
                ps2.startColor = MonoBehaviourSingleton<GameController>.Instance.redTeamColour;
                ps3.startColor = MonoBehaviourSingleton<GameController>.Instance.redTeamColour;
            }
        }
    }
}
