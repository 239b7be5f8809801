/*
 * Tints both particle systems with GameController's team colour when both are assigned. Blue takes
 * the blue colour, and any other team value, NoTeam included, takes red.
 */
using UnityEngine;

public class MissileDeathEffect : MonoBehaviour
{
    public ParticleSystem ps1;
    public ParticleSystem ps2;

    public void SetTeamColour(Team team)
    {
        // Unity object truth tests fail for unassigned or destroyed components, so a missing
        // system skips all tinting.
        if (ps1 && ps2)
        {
            if (team == Team.Blue)
            {
                ps1.startColor = MonoBehaviourSingleton<GameController>.Instance.blueTeamColour;
                ps2.startColor = MonoBehaviourSingleton<GameController>.Instance.blueTeamColour;
            }
            else
            {
                ps1.startColor = MonoBehaviourSingleton<GameController>.Instance.redTeamColour;
                ps2.startColor = MonoBehaviourSingleton<GameController>.Instance.redTeamColour;
            }
        }
    }

}
