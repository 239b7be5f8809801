/*
 * Holds the values an avatar's animator is driven by: a movement state kept within 0 to 5, and a
 * strafe amount whose allowed range depends on that state. It also carries the state numbers and
 * animator parameter names that callers use.
 */
using UnityEngine;

[System.Serializable]
public class AvatarAnimationValues 
{
	public const float rightBlend = -0.5f;
	public const float leftBlend = 0.5f;
	
	public const float rightStrafe = -1.0f;
	public const float leftStrafe = 1.0f;
	
	public int idleState = 0;
	public int strafeOnlyState = 1;
	public int walkState = 2;
	public int runState = 3;
	public int backwardsState = 4;
	public int jumpState = 5;
	
	private int movementState = 0;
	private float strafe = 0.0f;

	public string strafeParamName = "Strafe Float";
	public string MovementStateParamName = "Movement State Int";
	public string scoreParamName = "ScoreTrigger";
	public string pickUpParamName = "Pick up Trigger";

	public int MovementState
	{
		get
		{
			return movementState;
		}
		set
		{
			if(value == 1 && movementState <= 1)
			{
				movementState = value;
				return;
			}

			movementState = Mathf.Clamp(value, 0, 5);
		}
	}

	public float Strafe
	{
		get
		{
			return strafe;
		}
		set
		{
			// Set MovementState before Strafe, because the range is taken from the current state.
			// For example, at state 2 a value of 0.8 becomes 0.5, while at state 1 it stays 0.8.
			if(movementState > strafeOnlyState)
				strafe = Mathf.Clamp(value, rightBlend, leftBlend);
			else
				strafe = Mathf.Clamp(value, rightStrafe, leftStrafe);
		}
	}

	public void Idle()
	{
		// Writes the fields directly, bypassing both setters.
		strafe = 0.0f;
		movementState = 0;
	}
}
