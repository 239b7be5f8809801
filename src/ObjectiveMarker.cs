using System;
using UnityEngine;

/// <summary>
/// Draws a pulsing marker at the current objective, clamped to an inset screen border when the
/// objective is off screen or behind the camera.
/// </summary>
public class ObjectiveMarker : MonoBehaviour {
	public Vector2 objectiveSize = new Vector2();
	public float objectiveAnimationSpeed = 2;
	public float displayEdgeOffset = 0.85f;
	public Texture objectiveTex;
    private float objectiveUVTimer = 0;
    private int objectiveFrame = 0;


    private Rect objectiveUVs = new Rect();
    private Color currentObjectiveColour = Color.green;
    private Vector3 objectivePosition = new Vector3();

    private ScorePoint[] scorePoints;
    private VirusAvatar virusAvatar;


    /// <summary>
    /// Must run before the first Update, since Update reads virusAvatar and scorePoints from here.
    /// </summary>
    public void Init() {
        scorePoints = FindObjectsOfType(typeof(ScorePoint)) as ScorePoint[];
        currentObjectiveColour = Color.green;
        virusAvatar = GameController.Instance.LevelController.VirusAvatar;
    }

	// Update is called once per frame
	void Update () {
		UpdateObjectiveMarker();
	}

	/// <summary>
	/// Update the objective marker position.
	/// Basically if dropped virus : position above dropped virus
	/// else if held virus : position towards nearest scorepoint from player
	/// </summary>
	void UpdateObjectiveMarker()
	{
		// The host never draws the marker, so the position and animation work is skipped entirely.
		if( Network.isServer )
		{
			return;
		}

		// If there is no virus avatar this stays at the world origin and the marker points there.
		Vector3 newObjectivePosition = Vector3.zero;
		
		Player player = ClientController.Instance.localPlayer;

		// Check if we have a virus avatar
		if( virusAvatar != null )
		{
			if( player != null && player.Avatar != null && player.Avatar.HasVirus ) // held virus
			{

				Vector3 viewPosition = GameController.Instance.MainCamera.transform.position;
				// When dead the view comes from the death camera, so distances are measured from
				// there.
				if( player.Dead )
				{
					viewPosition = GameController.Instance.DeathCamera.transform.position;
				}
                // Squared distances are compared, which keeps the same nearest point without a
                // square root.
                float minDist = float.MaxValue;
                float tempDist = 0;
				foreach( ScorePoint scorePoint in scorePoints )
				{
					// Only the local player's own team score points count as targets while
					// carrying the virus.
					if( scorePoint.team == ClientController.Instance.localPlayer.team )
					{
						tempDist = ( scorePoint.gameObject.transform.position - viewPosition ).sqrMagnitude;
						if( minDist > tempDist )
						{
                            minDist = tempDist;
							newObjectivePosition = scorePoint.gameObject.transform.position;
						}
					}
				}
				UpdateObjectiveIndicatorColor( player.team );
			}
			else // dropped virus
			{
				newObjectivePosition = virusAvatar.gameObject.transform.position;
				
				// the virus will be dropped if there is no holder, so that works ok
                if (virusAvatar.Holder != null)
                {
                    Player holder = GameController.Instance.LookUpAvatarOwner(virusAvatar.Holder);
                    if (holder != null)
                    {
                        UpdateObjectiveIndicatorColor(holder.team);
                    }
                }
                else
                {
                    currentObjectiveColour = Color.green;
                }
			}
		}
		
		Camera gameCamera = GameController.Instance.MainCamera.camera;
		if( player != null && player.Dead )
		{
			gameCamera = GameController.Instance.DeathCamera.camera;
		}
		
		objectivePosition = Vector3.zero;
		
		Vector3 screenPosition = gameCamera.WorldToScreenPoint( newObjectivePosition );
		
		// Needs z > 0 as well, because a point behind the camera can still project inside the
		// screen rectangle.
		if( screenPosition.z > 0 && screenPosition.x > 0 && screenPosition.x < Screen.width && screenPosition.y > 0 && screenPosition.y < Screen.height )
		{
			objectivePosition = screenPosition;
		}
		else
		{
			// Behind the camera the projection is flipped, so negating it points the marker the
			// right way.
			if( screenPosition.z < 0 )
			{
				// Just mirror the x and y coordinates of the on-screen position to get the off-screen obj. pos.
				screenPosition *= -1;
			}
			
			// Get the vector from the center of the screen to the on-screen position of the target star
			Vector3 screenCenter = new Vector3( Screen.width, Screen.height, 0 ) / 2;
			
			// Now calc the position of our indicator along this vector, relative to the screen border
			screenPosition -= screenCenter;
			
			// The angle between the screencenter-target vector and the screen center indicator vector determines our indicator position:
			// To use the NormalizeAngle function, this angle should be 0 for the 12-o'clock direction and growing clockwise
			float angle = Mathf.Atan2( screenPosition.y, screenPosition.x );
			// Shifts the angle so 0 means straight up (12 o'clock), which the sine and cosine
			// terms below expect.
			angle -= 90 * Mathf.Deg2Rad;
			
			// to avoid trigonometric calculations, use the relation y/x = tangent(angle) -> 2 equations,
			// first : one of these coordinates compensates for the centered coordinate system,
			// second : the radius of the indicator relative to the screen center
			screenPosition = screenCenter + new Vector3( -Mathf.Sin( angle ) * 150, Mathf.Cos( angle ) * 150, 0 ); // basic offset vector with fixed length of 150 px
			
			// Infinite when sin is 0 (target straight up or down); x then becomes 0 and the border
			// check leaves it alone.
			float cotan = Mathf.Cos( angle ) / -Mathf.Sin( angle );
			
			// clamp to screen bounds :
			Vector3 maxPos = screenCenter * displayEdgeOffset;
			if( Mathf.Cos( angle ) > 0 ) // point is up
			{
				screenPosition = new Vector3( maxPos.y / cotan, maxPos.y, 0 );
			}
			else
			{
				screenPosition = new Vector3( -maxPos.y / cotan, -maxPos.y, 0 );
			}
			
			// Clamping to the top or bottom first can overshoot sideways, so the side borders take
			// priority here.
			if( screenPosition.x > maxPos.x ) // point is on right border
			{
				screenPosition = new Vector3( maxPos.x, maxPos.x * cotan, 0 );
			}
			else if( screenPosition.x < -maxPos.x ) // point is on left border
			{
				screenPosition = new Vector3( -maxPos.x, -maxPos.x * cotan, 0 );
			}
			
			// and finally move to the right corner:
			screenPosition += screenCenter; // re-adjust, since we've calculated with the center as the coordinates origin
			
			// Show indicator ( if off-screen, has to be in this "else" clause, since when the target is behind us we are in this case but not off-screen.
			// Prob' when behind us angle calc is wrong )
			objectivePosition = screenPosition;
		}
		
		// Moves the texture's top left corner so the marker is centred on the computed point.
		objectivePosition.x -= objectiveSize.x / 2;
        objectivePosition.y += objectiveSize.y / 2;
		
		AnimateObjectiveUVs();
	}

    void OnGUI()
    {
        GUI.depth = 10;

        if (Event.current.type.Equals(EventType.Repaint) && ClientController.Instance.localPlayer != null)
        {
            DrawObjectiveMarker();
        }
    }

    void DrawObjectiveMarker()
    {
        if (Network.isServer)
        {
            return;
        }

        Avatar avatar = ClientController.Instance.localPlayer.Avatar;
        if (avatar == null)
        {
            return;
        }

        GUI.color = currentObjectiveColour;

        // GUI space has y pointing down, so the screen y is flipped here.
        GUI.DrawTextureWithTexCoords(new Rect(objectivePosition.x, Screen.height - objectivePosition.y, objectiveSize.x, objectiveSize.y), objectiveTex, objectiveUVs);
        GUI.color = Color.white;
    }

    public void UpdateObjectiveIndicatorColor(Team team)
    {
        if (team == Team.Blue)
        {
            currentObjectiveColour = GameController.Instance.blueTeamColour;
        }
        else if (team == Team.Red)
        {
            currentObjectiveColour = GameController.Instance.redTeamColour;
        }
        else
        {
            currentObjectiveColour = Color.green;
        }
    }

    /// <summary>
    /// Steps through a six-frame horizontal strip; at speed 2 each frame lasts 1/12 s.
    /// </summary>
    void AnimateObjectiveUVs()
    {
        objectiveUVTimer -= Time.deltaTime * objectiveAnimationSpeed;

        if (objectiveUVTimer <= 0)
        {
            objectiveUVTimer = 1.0f / 6;
            objectiveFrame++;

            if (objectiveFrame >= 6)
            {
                objectiveFrame = 0;
            }

            // Frame 3 gives u = 0.5, a window from 0.5 to 0.667 of the texture width.
            float u = Mathf.Clamp01(objectiveFrame / 6.0f);

            objectiveUVs = new Rect(u, 0, 1.0f / 6.0f, 1.0f);
        }
    }
}
