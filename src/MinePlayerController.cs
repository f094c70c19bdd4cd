/*
 * Turns single-finger touch input into digging, pickups and HUD actions for a player, and ties the
 * main camera to that player. Init must run first: it stores the player, drops it to height zero,
 * caches option values and binds handlers to refresh them, parents the camera, and starts a
 * per-frame input coroutine. The coroutine waits for a press to stay still for maxDiggingDelay
 * seconds before it enters digging mode. In that mode it raycasts every frame onto the Block and
 * PickUp layers and passes hits to the player, and it keeps camera actions disabled through
 * CameraController until a new touch or StopDigging. The zoom and movement helpers keep the camera
 * view inside the Mine's edges.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;

[System.Serializable]
public class MinePlayerController : MonoBehaviour
{
    /// <summary>
    /// Set by Init; the coroutine and the helpers dereference it.
    /// </summary>
    protected Player player;
    /// <summary>
    /// Taken from Camera.main in Init only while unset, so later Init calls keep the existing
    /// camera without reparenting it.
    /// </summary>
    private Camera playerCamera;


    [Tooltip("Player Movement speed")]
    [SerializeField] private float movementSpeed = 2.5f;
    [Tooltip("Maximal and Default value of Camera's Field of View")]
    [SerializeField, Range(0, 180)] private float maxCameraFOV = 65;
    [Tooltip("Minimal value of Camera's Field of View player could update")]
    [SerializeField, Range(0, 180)] private float minCameraFOV = 30;
    /// <summary>
    /// Mirrors the last value sent to AllowCameraActions, so the call is made only when the state
    /// flips.
    /// </summary>
    private bool cameraActionsAllowed = true;

    /// <summary>
    /// Becomes true once a stationary touch outlasts maxDiggingDelay; it is cleared on Began, Ended
    /// and StopDigging.
    /// </summary>
    private bool digging;
    /// <summary>
    /// Seconds a touch must stay stationary. At 60 fps (about 0.0167 s per frame), the default 0.07
    /// is reached on the fifth frame: 4 × 0.0167 = 0.067 falls short, and 5 × 0.0167 = 0.083
    /// passes.
    /// </summary>
    [SerializeField] private float maxDiggingDelay = 0.07f;
    private CameraController cameraControllerScript;

    /// <summary>
    /// Replaced in Init by a new instance of the FX/DigFX resource.
    /// </summary>
    [SerializeField] private ParticleSystem DiggingFX;

    /// <summary>
    /// This field and the two below are read in Init and refreshed by the handlers bound to the
    /// same option keys.
    /// </summary>
    private float moveDeadZone;
    private float minAcceleration;
    private float maxAcceleration;

    private GameManager gameManager;

    public void Init(Player newPlayer)
    {
        player = newPlayer;

        // Subtracting y keeps x and z, so (3, 7, -10) becomes (3, 0, -10).
        player.transform.position -= Vector3.up * player.transform.position.y;

        minAcceleration = OptionsManager.GetFloatKey("MinAcceleration");
        maxAcceleration = OptionsManager.GetFloatKey("MaxAcceleration");
        moveDeadZone = OptionsManager.GetFloatKey("MoveDeadZone");

        DiggingFX = Instantiate(Resources.Load<ParticleSystem>("FX/DigFX"));

        if (!playerCamera)
        {
            playerCamera = Camera.main;
            // worldPositionStays is true, and then position and rotation are snapped, so the
            // camera sits at the player's origin and follows it afterwards.
            playerCamera.transform.SetParent(player.transform, true);
            playerCamera.transform.position = player.transform.position;
            playerCamera.transform.rotation = player.transform.rotation;
            
            if (playerCamera)
            {
                playerCamera.fieldOfView = maxCameraFOV;
            }
               
        }

        // Option changes push into the cached fields through these callbacks, with no polling.
        OptionsManager.BindFunction("MinAcceleration", OnMinAccelerationChanged);
        OptionsManager.BindFunction("MaxAcceleration", OnMaxAcclerationChanged);
        OptionsManager.BindFunction("MoveDeadZone", OnMoveDeadZoneChanged);

        StartCoroutine(HandlePlayerInput_Coroutine());
    }

    void OnMoveDeadZoneChanged()
    {
        moveDeadZone = OptionsManager.GetFloatKey("MoveDeadZone");
    }

    void OnMinAccelerationChanged()
    {
        minAcceleration = OptionsManager.GetFloatKey("MinAcceleration");
        Debug.LogFormat("Min Acceleration changed to {0}", minAcceleration);
    }

    void OnMaxAcclerationChanged()
    {
        maxAcceleration = OptionsManager.GetFloatKey("MaxAcceleration");
        Debug.LogFormat("Max Acceleration changed to {0}", maxAcceleration);
    }

    /// <summary>
    /// gameManager and cameraControllerScript are set only here, so StopDigging and the coroutine's
    /// GameManager and camera calls need Start to have run.
    /// </summary>
    void Start() {
        gameManager = GameManager.Instance;
        cameraControllerScript = Camera.main.GetComponent<CameraController>();
    }


    /// <summary>
    /// Resets digging from outside: it stops the audio and the particle effect, and re-enables
    /// camera actions only if they were disabled.
    /// </summary>
    public void StopDigging() {
        digging = false;
        gameManager.audioManager.stop = true;
        gameManager.Digging = false;

        if(DiggingFX != null) {
            DiggingFX.Stop();
        }

        if(!cameraActionsAllowed) {
            cameraActionsAllowed = true;
            cameraControllerScript.AllowCameraActions(true);
        }
    }


    /// <summary>
    /// Runs once per frame as a small state machine; digging and diggingDelay carry over between
    /// frames.
    /// </summary>
    private IEnumerator HandlePlayerInput_Coroutine()
    {

        digging = false;
        float diggingDelay = 0;

        while (true)
        {
            // When the player can't break blocks, touches close HUD windows instead (see the else
            // branch).
            if (player.CanBreak)
            {
                for (int i = 0; i < Input.touchCount; ++i)
                {

                    Touch touch = Input.touches[i];

                    // A touch is handled only when it is the sole touch and not over UI, so with
                    // two fingers down every touch is skipped.
                    if (!EventSystem.current.IsPointerOverGameObject(Input.touches[i].fingerId) && Input.touchCount == 1)
                    {
                        switch (touch.phase)
                        {
                            case TouchPhase.Began:
                                // A new touch always leaves digging mode and frees the camera, so
                                // a fresh tap can pan or zoom.
                                digging = false;
                                if (!cameraActionsAllowed) {
                                    cameraActionsAllowed = true;
                                    cameraControllerScript.AllowCameraActions(true);
                                }
                                gameManager.Digging = digging;

                                Ray ray = playerCamera.ScreenPointToRay(touch.position);
                                RaycastHit hit;

                                // The mask ORs the two layer bits; if Block were layer 8 and
                                // PickUp layer 9, the mask would be 256 | 512 = 768.
                                if (Physics.Raycast(ray, out hit, Mathf.Infinity, (1 << LayerMask.NameToLayer("Block")) | (1 << LayerMask.NameToLayer("PickUp"))))
                                {
                                    if (hit.transform.tag.Equals("Block"))
                                    {
                                        if(hit.transform.GetComponent<BlockContainer>().Visibility != 0 && hit.transform.GetComponent<BlockContainer>().Block.ObjectID != 18) {
                                            string objectName = hit.collider.GetComponent<BlockContainer>().Block.ObjectName;
                                        }

                                    }
                                    // Any hit on those layers restarts the hold timer for this
                                    // touch.
                                    diggingDelay = 0;
                                }

                                break;

                            case TouchPhase.Moved:
                                // Before digging starts, movement resets the timer, so a drag
                                // never turns into digging.
                                if (!EventSystem.current.IsPointerOverGameObject() && !digging)
                                {
                                    diggingDelay = 0;
                                    Vector3 touchMovePos = touch.position;
                                    Debug.Log("Touch move position" + touchMovePos);
                                    // Screen.width / 8 is integer division; on a 1080-pixel-wide
                                    // screen, the slider triggers for x < 135.
                                    if (touchMovePos.x < Screen.width / 8)
                                    {
                                        player.PlayerHUD.sliderScript.SliderButton();
                                    }
                                }
                                break;

                            case TouchPhase.Stationary:
                                if (!EventSystem.current.IsPointerOverGameObject())
                                {

                                    if (!digging)
                                    {
                                        // Accumulates frame time only while the finger stays
                                        // still; a move or an end resets it.
                                        diggingDelay += Time.deltaTime;
                                        if (diggingDelay >= maxDiggingDelay)
                                        {
                                            digging = true;
                                            gameManager.Digging = digging;
                                            if (cameraActionsAllowed) {
                                                cameraActionsAllowed = false;
                                                cameraControllerScript.AllowCameraActions(false);
                                            }
                                        }
                                    }
                                    else {
                                        // Keeps the camera locked for the whole time digging
                                        // lasts.
                                        if (cameraActionsAllowed) {
                                            cameraActionsAllowed = false;
                                            cameraControllerScript.AllowCameraActions(false);
                                        }

                                        // Casts a ray again each stationary frame, so holding over
                                        // a block calls OnDigging every frame, and a PickUp hit
                                        // goes to OnPickingUp.
                                        Ray movementRay = playerCamera.ScreenPointToRay(touch.position);
                                        RaycastHit movementHit;

                                        if (Physics.Raycast(movementRay, out movementHit, Mathf.Infinity, (1 << LayerMask.NameToLayer("Block")) | (1 << LayerMask.NameToLayer("PickUp"))))
                                        {
                                            if (movementHit.transform.tag.Equals("Block"))
                                            {
                                                player.OnDigging(movementHit);
                                            }
                                            else if (movementHit.transform.tag.Equals("PickUp"))
                                            {
                                                player.OnPickingUp(movementHit);
                                            }
                                        }
                                    }
                                }
                                break;

                            case TouchPhase.Ended:
                                // Treated as a tap only when the finger didn't move in its last
                                // frame, and only the PickUp layer is tested.
                                if (!EventSystem.current.IsPointerOverGameObject() && touch.deltaPosition == Vector2.zero)
                                {
                                    Ray endedRay = playerCamera.ScreenPointToRay(touch.position);
                                    RaycastHit endedHit;

                                    if (Physics.Raycast(endedRay, out endedHit, Mathf.Infinity, (1 << LayerMask.NameToLayer("PickUp"))))
                                    {
                                        player.OnPickingUp(endedHit);
                                    }
                                }

                                // Runs whether or not the touch was over UI; camera actions stay
                                // disabled until the next Began or StopDigging.
                                diggingDelay = 0;
                                gameManager.audioManager.stop = true;
                                digging = false;
                                gameManager.Digging = digging;

                                break;
                        }
                    }

                }
            }
            else
            {
                // Any held or moving single touch off UI closes every HUD window each frame.
                if (player != null)
                {

                    for (int i = 0; i < Input.touchCount; ++i)
                    {
                        Touch touch = Input.touches[i];
                        if (!EventSystem.current.IsPointerOverGameObject(Input.touches[i].fingerId) && Input.touchCount == 1)
                        {
                            if (touch.phase == TouchPhase.Stationary || touch.phase == TouchPhase.Moved)
                            {
                                player.PlayerHUD.DeactivateAllWindows();
                            }
                        }
                    }

                }
            }
            // Resumes on the next frame.
            yield return null;
        }

    }

    /// <summary>
    /// Each axis is added only if the matching camera edge is inside the mine. The viewport depth
    /// is the negated camera z, which places the point on the z = 0 plane for a camera looking
    /// along +z.
    /// </summary>
    private void OnPlayerMove(float horizontalStep, float verticalStep, float moveAcceleration = 1f)
    {

        if (horizontalStep != 0 || verticalStep != 0)
        {
            Vector3 direction = new Vector3();

            Vector3 screenCoordinates = new Vector3(0, 0.5f, -Camera.main.transform.position.z);

            // A zero or positive step tests the right viewport edge (x = 1); a negative step tests
            // the left edge (x = 0).
            screenCoordinates.x = horizontalStep >= 0 ? 1 : 0;
            Vector3 worldPos = Camera.main.ViewportToWorldPoint(screenCoordinates);

            // Abs makes the test symmetric about x = 0 using RightEdge alone; with RightEdge 10,
            // an edge at -10.2 blocks the move.
            if (Mathf.Abs(worldPos.x) <= Mine.Instance.RightEdge)
            {
                // Normalizing gives each axis unit length whatever the step size. With defaults,
                // 2.5 × 1 × 0.02 s = 0.05 units per axis per frame.
                direction += (Vector3.right * horizontalStep).normalized;
            }

            screenCoordinates = new Vector3(0.5f, 0, -Camera.main.transform.position.z);

            // A zero or positive step checks the viewport centre, and a negative step checks the
            // bottom edge, against the band from -BottomHeight to StartHeight.
            screenCoordinates.y = verticalStep >= 0 ? 0.5f : 0;
            worldPos = Camera.main.ViewportToWorldPoint(screenCoordinates);

            if (worldPos.y >= -Mine.Instance.BottomHeight && worldPos.y <= Mine.Instance.StartHeight)
            {
                direction += (Vector3.up * verticalStep).normalized;
            }

            player.transform.position += direction * movementSpeed * moveAcceleration * Time.deltaTime;
        }
    }

    private void OnCameraZooming(float zoomStep, float zoomAcceleration = 1f) {

        if(zoomStep != 0) {

            // A positive step zooms in toward minCameraFOV, and a negative one zooms out toward
            // maxCameraFOV.
            float fovNewValue = zoomStep > 0 ? minCameraFOV : maxCameraFOV;
            if(playerCamera.fieldOfView != fovNewValue) {
                // Lerp clamps t to [0, 1]. From 65 toward 30 with t = 0.1, the result is 65 + (30
                // - 65) × 0.1 = 61.5.
                float endValue = Mathf.Lerp(playerCamera.fieldOfView, fovNewValue, Mathf.Abs(zoomStep) * zoomAcceleration);
                // Snaps the last degree, so 30.8 becomes 30 and the zoom ends exactly on the
                // limit.
                if(Mathf.Abs(fovNewValue - endValue) < 1) {
                    endValue = fovNewValue;
                }

                // Saved so the change can be undone when the view gets wider than the mine.
                float lastFOV = playerCamera.fieldOfView;
                playerCamera.fieldOfView = endValue;

                Vector3 screenCoordinates = Vector3.zero;
                Vector3 worldPos = Vector3.zero;
                Vector3 stepDirection = Vector3.zero;
                

                screenCoordinates = new Vector3(0, 0.5f, -Camera.main.transform.position.z);
                worldPos = Camera.main.ViewportToWorldPoint(screenCoordinates);
                // Both edge tests use the field of view just applied.
                bool leftOut = worldPos.x < Mine.Instance.LeftEdge;

                screenCoordinates = new Vector3(1, 0.5f, -Camera.main.transform.position.z);
                worldPos = Camera.main.ViewportToWorldPoint(screenCoordinates);
                bool rightOut = worldPos.x > Mine.Instance.RightEdge;

                // Both edges out means the view is wider than the mine, so this component's x is
                // centred and the old field of view is restored.
                if(rightOut && leftOut) {
                    Vector3 playerPos = transform.position;
                    playerPos.x = 0;
                    transform.position = playerPos;
                    playerCamera.fieldOfView = lastFOV;
                }
                else {
                    // On the left side, an overshoot pushes right by its size; with LeftEdge -10
                    // and the view edge at -11.5, the push is +1.5.
                    if(transform.position.x < 0) {
                        screenCoordinates = new Vector3(0, 0.5f, -Camera.main.transform.position.z);
                        worldPos = Camera.main.ViewportToWorldPoint(screenCoordinates);
                        if(worldPos.x < Mine.Instance.LeftEdge) {
                            stepDirection += Vector3.right * Mathf.Abs(worldPos.x - Mine.Instance.LeftEdge);
                        }
                    }

                    if(transform.position.x > 0) {
                        screenCoordinates = new Vector3(1, 0.5f, -Camera.main.transform.position.z);
                        worldPos = Camera.main.ViewportToWorldPoint(screenCoordinates);
                        if(worldPos.x > Mine.Instance.RightEdge) {
                            stepDirection += -Vector3.right * Mathf.Abs(worldPos.x - Mine.Instance.RightEdge);
                        }
                    }
                }

                // Below zero, an overshoot at the bottom lifts by its size; with BottomHeight 50
                // and the bottom at -51, the lift is 1.
                if(transform.position.y < 0) {
                    screenCoordinates = new Vector3(0.5f, 0, -Camera.main.transform.position.z);
                    worldPos = Camera.main.ViewportToWorldPoint(screenCoordinates);
                    if(worldPos.y <= -Mine.Instance.BottomHeight) {
                        stepDirection += Vector3.up * Mathf.Abs(worldPos.y - -Mine.Instance.BottomHeight);
                    }
                }

                // Corrections move the player, which carries the parented camera.
                player.transform.position += stepDirection;                
            }
        }        
    }

    private void ApplyDamageTo(Transform pendingDamage)
    {
        // The non-generic GetComponent takes an interface type; TakeDamage then receives null as
        // its argument.
        IDamagable damagable = pendingDamage.transform.GetComponent(typeof(IDamagable)) as IDamagable;
        if (damagable != null)
        {
            damagable.TakeDamage(null);
        }
    }

    /// <summary>
    /// Skips the pickup when there is no player, since PickUp is handed the player.
    /// </summary>
    private void TryToPickUp(Transform pendingPickingUp)
    {
        if (player != null)
        {
            IPickable pickable = pendingPickingUp.GetComponent(typeof(IPickable)) as IPickable;
            if (pickable != null)
            {
                pickable.PickUp(player);
            }
        }
    }

    /// <summary>
    /// StopAllCoroutines ends every coroutine on this component, not just the input loop; the new
    /// loop starts with digging false and the timer at zero.
    /// </summary>
    public void RestartInputCorouteine() {
        StopAllCoroutines();
        StartCoroutine(HandlePlayerInput_Coroutine());
        Debug.Log("Corotune restarted");
    }
}
