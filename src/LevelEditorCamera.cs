/*
 * Toggles one camera between a fixed top-down orthographic editor view and a keyboard-and-mouse
 * free-fly perspective view, switching each time F is released. Start finds the LevelEditor and
 * begins in ortho mode. Each switch also tells the LevelEditor which mode is active and locks or
 * frees the cursor. The free-fly pose is saved when leaving perspective and restored on return, so
 * the two views keep separate positions.
 */
using UnityEngine;

public class LevelEditorCamera : MonoBehaviour {
	private LevelEditor			levelEditor;
	/// <summary>
	/// False until the first switch to perspective, which places the camera at the origin looking
	/// along +Z instead of restoring a saved pose.
	/// </summary>
	private bool				freeCamInitilised = false;
	private Camera				cam;
	public  float				orthoSize = 100.0f;
	public  float				FOV = 75.0f;
	public  float				freeCameraSpeed = 18.0f;
	public  float				shiftMultiplyer = 1.7f;
	/// <summary>
	/// Overwritten every free-camera frame before use, e.g. 18 * 1.7 = 30.6 units per second while
	/// LeftShift is held.
	/// </summary>
	private float				actualFreeCameraSpeed = 18.0f;
	/// <summary>
	/// Ortho positions picked by aspect ratio in SwitchToOrtho; the 16:9 one sits further along -X
	/// than the 4:3 one.
	/// </summary>
	private Vector3				pos16by9 = new Vector3(-75.0f, 150.0f, 0.0f);
	private Vector3				pos4by3 = new Vector3(-55.0f, 150.0f, 0.0f);
	private Vector3				cameraRot = new Vector3(90.0f, 0.0f, 0.0f);
	/// <summary>
	/// Running totals of raw mouse deltas; x drives yaw and y drives pitch.
	/// </summary>
	private Vector2				mousexy = new Vector2();
	private Vector3				prevFreeCameraPos = Vector3.zero;
	private Quaternion			prevFreeCameraRotation = Quaternion.identity;

	
	void Start () {
		levelEditor = FindObjectOfType(typeof(LevelEditor)) as LevelEditor;
		// Cached before SwitchToOrtho, which reads cam.
		cam = camera;
		SwitchToOrtho();
	}
	
	void Update () {
		if(Input.GetKeyUp(KeyCode.F)) {
			if(cam.isOrthoGraphic) 
				SwitchToPerspective();
			else
				SwitchToOrtho();
		}

		// Only the perspective view moves; the ortho view stays where SwitchToOrtho put it.
		if(!cam.isOrthoGraphic)
			ProcessFreeCameraInput();
	}

	private void ProcessFreeCameraInput() {
		// switch between speed settings.
		if(Input.GetKey(KeyCode.LeftShift)) {
			actualFreeCameraSpeed = freeCameraSpeed * shiftMultiplyer;
		}
		else {
			actualFreeCameraSpeed = freeCameraSpeed;
		}

		// forward and back
		if(Input.GetButton("ForwardMove")) {
			// Scaling by Time.deltaTime makes the speed units per second, whatever the frame rate.
			transform.position += transform.forward * Time.deltaTime * actualFreeCameraSpeed;
		}
		if(Input.GetButton("BackwardMove")) {
			transform.position -= transform.forward * Time.deltaTime * actualFreeCameraSpeed;
		}
		// right and left
		if(Input.GetButton("RightStrafe")) {
			transform.position += transform.right * Time.deltaTime * actualFreeCameraSpeed;
		}
		if(Input.GetButton("LeftStrafe")) {
			transform.position -= transform.right * Time.deltaTime * actualFreeCameraSpeed;
		}
		// up and down.
		if(Input.GetKey(KeyCode.E)) {
			transform.position += transform.up * Time.deltaTime * actualFreeCameraSpeed;
		}
		if(Input.GetKey(KeyCode.Q)) {
			transform.position -= transform.up * Time.deltaTime * actualFreeCameraSpeed;
		}

		// Mouse rotation
		mousexy += new Vector2(Input.GetAxisRaw ("Mouse X"), Input.GetAxisRaw ("Mouse Y"));
		// Resetting to identity rebuilds the rotation from the totals each frame, e.g. totals (10,
		// -5) give a yaw of 10 and a pitch of -5 degrees.
		transform.rotation = new Quaternion();
		transform.Rotate(mousexy.y, mousexy.x, 0.0f);
	}
	
	private void SwitchToPerspective() {
		// switch orthographic bool.
		cam.orthographic = false;
		cam.fieldOfView = FOV;
		
		// Hiding and locking the cursor lets mouse movement steer the view only.
		Screen.lockCursor = true;
		Screen.showCursor = false;

		if(!freeCamInitilised) {
			camera.transform.position = Vector3.zero;
			camera.transform.rotation = Quaternion.LookRotation(new Vector3(0.0f, 0.0f, 1.0f));
			freeCamInitilised = true;
		}
		else {
			// Pose recorded by the last SwitchToOrtho.
			camera.transform.position = prevFreeCameraPos;
			camera.transform.rotation = prevFreeCameraRotation;
		}

		// The null check lets the camera work in a scene without a LevelEditor.
		if(levelEditor)
			levelEditor.SwitchToFreeCameraMode();
	}
	
	private void SwitchToOrtho() {
		// switch orthographic bools.
		cam.orthographic = true;
		cam.orthographicSize = orthoSize;				// make sure we use the orthoSize value to define the view distance.

		Screen.lockCursor = false;
		Screen.showCursor = true;

		// Saved before being overwritten below; the pose saved during Start is never restored,
		// because the first perspective switch takes the initialisation branch.
		prevFreeCameraPos =  camera.transform.position;
		prevFreeCameraRotation =  camera.transform.rotation;

		// make sure we get into the correct position depending on the aspect.
		camera.transform.rotation = Quaternion.Euler(cameraRot);
		// Only aspects equal to these float values match; e.g. 16:10 (1.6) takes the warning
		// branch and uses the 4:3 position.
		if((cam.aspect == 1.7777778f)) {
			camera.transform.position = pos16by9;
		}
		else if(cam.aspect == 1.3333334f) {
			camera.transform.position = pos4by3;
		}
		else {
			Debug.LogWarning("Could not determine the correct position for the camera. Using the default 4 by 3 position!");
			camera.transform.position = pos4by3;
		}

		if(levelEditor)
			levelEditor.SwitchToEditorCameraMode();
	}
}
