/*
 * Flies a spectator view from keyboard and mouse input, and parents the main camera to an avatar
 * on request. Update acts only when this instance is the network server, no menu is open and
 * GameController has spectator mode on. Flying moves this object's own transform, while
 * AttachCamera moves the main camera that Start fetches from GameController. Start must therefore
 * run before AttachCamera is called.
 */
using UnityEngine;

public class CameraController : MonoBehaviour
{
    public SkinnedMeshRenderer armsMesh;
    public SkinnedMeshRenderer handMesh;
    public GameObject virusHoldingHand;
    public GameObject[] Cambots;

    private MenuController menuController;
    private GameObject mainCamera;
    /// <summary>
    /// Running total of raw mouse deltas since start. The x total becomes yaw and the y total
    /// becomes pitch.
    /// </summary>
    Vector2 mousexy = new Vector2();
    public Vector3 offsetFromAvatar = new Vector3(0,1.5f,0);
    // Use this for initialization
    void Start()
    {
        menuController = MonoBehaviourSingleton<MenuController>.Instance;
        mainCamera = MonoBehaviourSingleton<GameController>.Instance.MainCamera;
    }

    // Update is called once per frame
    void Update()
    {
        if (Network.isServer && menuController.MenuState == MenuState.None && MonoBehaviourSingleton<GameController>.Instance.SpectatorMode)
        {
            Vector2 mouseMovement = new Vector2(Input.GetAxisRaw("Mouse X"), Input.GetAxisRaw("Mouse Y"));
            if (Input.GetButton("ForwardMove"))
            {
                // Every direction moves at 18 units per second, scaled by frame time. For example,
                // at 60 fps each held key moves about 0.3 units per frame.
                transform.position += transform.forward * Time.deltaTime * 18;
            }
            if (Input.GetButton("BackwardMove"))
            {
                transform.position -= transform.forward * Time.deltaTime * 18;
            }

            if (Input.GetButton("RightStrafe"))
            {
                transform.position += transform.right * Time.deltaTime * 18;
            }
            if (Input.GetButton("LeftStrafe"))
            {
                transform.position -= transform.right * Time.deltaTime * 18;
            }

            if (Input.GetKey(KeyCode.E))
            {
                transform.position += transform.up * Time.deltaTime * 18;
            }
            if (Input.GetKey(KeyCode.Q))
            {
                transform.position -= transform.up * Time.deltaTime * 18;
            }

            mousexy += mouseMovement;
            transform.rotation = new Quaternion();
            // The rotation is rebuilt from the running totals each frame rather than adjusted by
            // this frame's delta, and roll stays at zero.
            transform.Rotate(mousexy.y, mousexy.x, 0);
        }
    }


    public void AttachCamera(GameObject avatar)
    {
        mainCamera.transform.parent = avatar.transform;
        // The offset is added in world space, so the default (0, 1.5, 0) puts the camera 1.5 units
        // above the avatar's origin whatever way the avatar faces. Identity local rotation then
        // points the camera along the avatar's forward.
        mainCamera.transform.position = avatar.transform.position + offsetFromAvatar;
        mainCamera.transform.localRotation = Quaternion.identity;
    }

    /// <summary>
    /// Unlike AttachCamera, this matches the avatar's world position and rotation exactly, with no
    /// offset.
    /// </summary>
    private void AttacheCameraNoOffset(GameObject avatar)
    {
        mainCamera.transform.parent = avatar.transform;
        mainCamera.transform.position = avatar.transform.position;
        mainCamera.transform.rotation = avatar.transform.rotation;
    }

    


}
