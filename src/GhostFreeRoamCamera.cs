/*
 * Drives a top-down free-roam camera every frame. Held movement keys accelerate it across the
 * ground. Its height comes from currHeight, clamped to a range found by raycasting to the ground,
 * and the scroll wheel or E and Q raise and lower it. Update runs one of three modes: the roaming
 * view, an overhead map opened with Tab at a fixed height of 180, or a first-person view entered
 * with F while following the player, in which the camera rides on the walker object. Save and Load
 * store position, rotation and height, and WarpToLocation moves the camera found as "Main Camera".
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

[RequireComponent(typeof(Camera))]

public class GhostFreeRoamCamera : MonoBehaviour
{
    public float groundLevel;
    public float maxRotateX;
    public float minRotateX;
    public float maxX;
    public float minX;
    public float maxZ;
    public float minZ;
    /// <summary>
    /// Grows by increaseSpeed per second while a movement key stays held, restarts at initialSpeed
    /// when movement begins, and drops to zero when it stops.
    /// </summary>
    private float currentSpeed;
    private float initialSpeed = 10f;
    public float increaseSpeed = 1.25f;
    public int maxHeight = 30;
    public int minHeight = 4;
    /// <summary>
    /// Target height of the camera; in the roaming view Update writes it straight into position.y
    /// every frame, so changing position.y alone has no lasting effect.
    /// </summary>
    public float currHeight = 8f;
    public float zoomSpeed = 1.5f;
    private bool moving = false;
    public Transform following;
    public Vector3 followPosition;
    public Vector3 trackingVector;
    public Terrain terrain;
    public bool showingMap = false;
    private Interface gui;
    /// <summary>
    /// Static, so every instance shares it; CheckMove reads it to ignore movement keys while in
    /// first person.
    /// </summary>
    public static bool firstPerson = false;
    public GameObject walker;
    private Transform player;
    public KeyCode forwardButton = KeyCode.W;
    public KeyCode backwardButton = KeyCode.S;
    public KeyCode rightButton = KeyCode.D;
    public KeyCode leftButton = KeyCode.A;
    public KeyCode forwardButton2 = KeyCode.UpArrow;
    public KeyCode backwardButton2 = KeyCode.DownArrow;
    public KeyCode rightButton2 = KeyCode.RightArrow;
    public KeyCode leftButton2 = KeyCode.LeftArrow;
    public float cursorSensitivity = 0.025f;

    /// <summary>
    /// Writes three entries whose keys are the given string followed by "Position", "Rotation" and
    /// "Height"; Load reads the same three suffixes, so both must be given the same prefix.
    /// </summary>
    public void Save(string _toSave)
    {
        ES2.Save(transform.position, _toSave + "Position");
        ES2.Save(transform.rotation, _toSave + "Rotation");
        ES2.Save(currHeight, _toSave + "Height");
    }

    private void Load(string _toLoad)
    {
        transform.position = ES2.Load<Vector3>(_toLoad + "Position");
        transform.rotation = ES2.Load<Quaternion>(_toLoad + "Rotation");
        currHeight = ES2.Load<float>(_toLoad + "Height");
    }

    /// <summary>
    /// HideMap runs first so the map starts closed and speed and height are reset; a loaded save
    /// then overrides position, rotation and height, and GroundLevelCheck recomputes the bounds for
    /// the loaded position.
    /// </summary>
    void Awake()
    {
        HideMap();

        if (Util.loading)
        {
            Load(Util.gameToLoad + "?tag=_Camera_");
        }

        GroundLevelCheck();
    }

    void Start()
    {
        gui = FindObjectOfType<Interface>();
    }

    /// <summary>
    /// Raises the acceleration to 40 for the map view and waits 1.2 seconds before asking every map
    /// marker to build its icons.
    /// </summary>
    IEnumerator ShowMap()
    {
        increaseSpeed = 40f;
        showingMap = true;

        GameObject.Find("Info").transform.Find("Map").gameObject.SetActive(true);
        yield return new WaitForSeconds(1.2f);

        foreach (MapOverviewObject marker in FindObjectsOfType<MapOverviewObject>())
        {
            marker.MapIcons();
        }
    }

    /// <summary>
    /// Besides closing the map, this resets speed and puts currHeight at the current maxHeight
    /// before GroundLevelCheck recomputes the bounds for the present position.
    /// </summary>
    public void HideMap()
    {
        // A map still opening would build its icons after this.
        StopAllCoroutines();
        showingMap = false;

        foreach (MapOverviewObject marker in FindObjectsOfType<MapOverviewObject>())
        {
            marker.DestroyIcons();
        }

        GameObject.Find("Info").transform.Find("Map").gameObject.SetActive(false);
        increaseSpeed = 2f;
        currentSpeed = initialSpeed;
        currHeight = maxHeight;
        GroundLevelCheck();
    }

    /// <summary>
    /// Casts rays of 200 units on layers 10 and 4 and sets the height range from the hit: with
    /// ground at y = 12, minHeight becomes 14 and maxHeight 62. If both rays hit, the upward one
    /// wins because it runs second; if neither hits, the old range stays. Only the lower bound is
    /// enforced here.
    /// </summary>
    void GroundLevelCheck()
    {
        RaycastHit hit;
        int groundMask = 1 << 10 | 1 << 4;

        if (Physics.Raycast(transform.position, -Vector3.up, out hit, 200f, groundMask))
        {
            groundLevel = hit.point.y;
            minHeight = Mathf.RoundToInt(groundLevel + 2f);
            maxHeight = Mathf.RoundToInt(groundLevel + 50f);
        }

        if (Physics.Raycast(transform.position, Vector3.up, out hit, 200f, groundMask))
        {
            groundLevel = hit.point.y;
            minHeight = Mathf.RoundToInt(groundLevel + 2f);
            maxHeight = Mathf.RoundToInt(groundLevel + 50f);
        }

        if (currHeight < minHeight)
        {
            currHeight = minHeight;
        }
    }

    public static void WarpToLocation(Vector3 _location)
    {
        Transform cam = GameObject.Find("Main Camera").transform;
        cam.position = _location;
        cam.GetComponent<GhostFreeRoamCamera>().GroundLevelCheck();
        // Raises minHeight to 10 above the value just recomputed and sets currHeight to the same
        // number, so the camera arrives above the point.
        cam.GetComponent<GhostFreeRoamCamera>().currHeight = cam.GetComponent<GhostFreeRoamCamera>().minHeight = cam.GetComponent<GhostFreeRoamCamera>().minHeight + 10;
        // Steps back 5 on x and forward 10 on z, and the coroutine started next turns the camera
        // toward the point after a 0.01 second wait.
        cam.position = new Vector3(cam.position.x - 5f, cam.position.y, cam.position.z + 10f);
        cam.GetComponent<GhostFreeRoamCamera>().StartCoroutine(cam.GetComponent<GhostFreeRoamCamera>().RotateTo(_location));
    }

    IEnumerator RotateTo(Vector3 _location)
    {
        yield return new WaitForSeconds(0.01f);
        transform.LookAt(_location);
    }

    void Update()
    {
        // Remembers last frame's state so a fresh start of movement can be detected and reset to
        // initialSpeed.
        bool originallyMoving = moving;
        Vector3 deltaPosition = Vector3.zero;

        if (moving)
        {
            // Acceleration is applied before keys are read, so it follows last frame's state; a
            // held key at increaseSpeed 2 goes from 10 to about 12 after one second.
            currentSpeed += (increaseSpeed * Time.deltaTime);
        }

        // Cleared so that CheckMove sets it again only if a key is held this frame.
        moving = false;

        Vector3 forward = transform.forward;
        // Flattening keeps W and S movement level while the camera pitches down.
        forward.y = 0;
        forward.Normalize();

        // Normal Controls
        CheckMove(forwardButton, ref deltaPosition, forward);
        CheckMove(backwardButton, ref deltaPosition, -forward);
        CheckMove(rightButton, ref deltaPosition, transform.right);
        CheckMove(leftButton, ref deltaPosition, -transform.right);

        // Arrow Key Controls
        CheckMove(forwardButton2, ref deltaPosition, forward);
        // Directions are summed without normalising, so W with D moves about 1.41 times as fast
        // and W with Up Arrow twice as fast.
        CheckMove(backwardButton2, ref deltaPosition, -forward);
        CheckMove(rightButton2, ref deltaPosition, transform.right);
        CheckMove(leftButton2, ref deltaPosition, -transform.right);

        if (moving)
        {
            if (moving != originallyMoving)
            {
                // The first frame of a new movement starts at initialSpeed, since speed was zeroed
                // when movement last stopped.
                currentSpeed = initialSpeed;
            }

            transform.position += deltaPosition * currentSpeed * Time.deltaTime;
        }

        else
        {
            currentSpeed = 0f;
        }

        if (!showingMap)
        {
            if (!firstPerson)
            {
                // x and z stay inside the map bounds and y is forced to currHeight, which is why
                // every height change goes through currHeight.
                transform.position = new Vector3(Mathf.Clamp(transform.position.x, minX, maxX), currHeight, Mathf.Clamp(transform.position.z, minZ, maxZ));

                // Zooming is ignored while the game runs slower than normal speed and while the
                // pointer is over a UI element.
                if (Time.timeScale >= 1.0f && !EventSystem.current.IsPointerOverGameObject())
                {
                    // Scrolling down or holding E raises the camera: the wheel adds zoomSpeed per
                    // frame (1.5 by default), E a quarter of it (0.375). Either one ends
                    // following.
                    if (Input.GetAxis("Mouse ScrollWheel") < 0 || Input.GetKey(KeyCode.E))
                    {
                        if (following)
                        {
                            following = null;
                        }

                        if (Input.GetKey(KeyCode.E))
                        {
                            currHeight += zoomSpeed / 4f;
                        }

                        else
                        {

                            currHeight += zoomSpeed;
                        }
                    }

                    else if (Input.GetAxis("Mouse ScrollWheel") > 0 || Input.GetKey(KeyCode.Q))
                    {
                        following = null;

                        if (Input.GetKey(KeyCode.Q))
                        {
                            currHeight -= zoomSpeed / 4f;
                        }

                        else
                        {
                            currHeight -= zoomSpeed;
                        }
                    }
                }

                // The clamp comes after zooming, so a zoom past either end stops at minHeight or
                // maxHeight in the same frame.
                currHeight = Mathf.Clamp(currHeight, minHeight, maxHeight);

                if (Time.timeScale >= 1.0f)
                {
                    // Middle mouse or either Alt turns mouse motion into rotation: each unit of
                    // axis turns 359 times cursorSensitivity, about 9 degrees at 0.025, and pitch
                    // is clamped to 0–80 degrees.
                    if (Input.GetMouseButton(2) || Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt))
                    {
                        Vector3 euler = transform.eulerAngles;
                        euler.x += (-Input.GetAxis("Mouse Y") * 359) * cursorSensitivity;
                        euler.y += (Input.GetAxis("Mouse X") * 359) * cursorSensitivity;
                        euler.x = Mathf.Clamp(euler.x, 0, 80);
                        transform.eulerAngles = euler;
                    }
                }

                // While zooming above minHeight, rays of length 2 on layer 19, one straight down
                // and one straight ahead, each add 1.5 to the height when they hit.
                if (Input.GetAxis("Mouse ScrollWheel") != 0 || Input.GetKey(KeyCode.E) || Input.GetKey(KeyCode.Q))
                {
                    if (currHeight > minHeight)
                    {
                        if (Physics.Raycast(transform.position, -transform.TransformDirection(Vector3.up), 2, 1 << 19))
                        {
                            currHeight += 1.5f;
                        }

                        if (Physics.Raycast(transform.position, transform.TransformDirection(Vector3.forward), 2, 1 << 19))
                        {
                            currHeight += 1.5f;
                        }
                    }
                }

                // Holding Left Shift raises acceleration to 10; releasing it restores 2 and drops
                // speed back to initialSpeed.
                if (Input.GetKey(KeyCode.LeftShift))
                {
                    increaseSpeed = 10f;
                }

                if (Input.GetKeyUp(KeyCode.LeftShift))
                {
                    increaseSpeed = 2f;
                    currentSpeed = initialSpeed;
                }
            }

            // Runs every frame outside the map, also while following or in first person, so the
            // height range tracks the ground under the camera.
            GroundLevelCheck();

            if (Input.GetKeyUp(KeyCode.Space) && gui.viewing)
            {
                // Only objects with these tags can be followed, and the info window is closed
                // before following starts.
                if (gui.viewing.CompareTag("Player") || gui.viewing.CompareTag("Character") || gui.viewing.CompareTag("Guard") || gui.viewing.CompareTag("Cart") || gui.viewing.CompareTag("CartPlayer") || gui.viewing.CompareTag("CompanionPlayer"))
                {
                    gui.CloseWindow(false);
                    following = gui.viewing.transform;
                }
            }

            if (following && !firstPerson)
            {
                // The offset sits behind and to the right of the camera's view, 2.2 units above
                // the target.
                trackingVector = -transform.forward * 1.5f + transform.right / 1.5f;
                trackingVector.y = 2.2f;
                followPosition = following.position;

                // From more than 5 units away the camera eases toward the offset point; within 5
                // it snaps to it. currHeight is copied from the result so the next frame's height
                // write does not undo the move.
                if (Vector3.Distance(followPosition, transform.position) > 5f)
                {
                    transform.LookAt(following.position + trackingVector);
                    transform.position = Vector3.Slerp(transform.position, followPosition + trackingVector, Time.deltaTime * 10);
                    currHeight = transform.position.y;
                }

                else
                {
                    currHeight = followPosition.y;
                    transform.position = followPosition + trackingVector;
                }

                // Following ends at once if the target is on any layer other than 15 or 27.
                if (following && following.gameObject.layer != 15 && following.gameObject.layer != 27)
                {
                    following = null;
                }

                if (Input.GetKeyUp(KeyCode.F) && following && following.CompareTag("Player"))
                {
                    // The walker is placed at the player and the camera becomes its child with a
                    // MouseLook for pitch only. The cursor is locked, and the player's body,
                    // clothing, hair, beard and pack are hidden.
                    walker.SetActive(true);
                    firstPerson = true;
                    player = GameObject.FindGameObjectWithTag("Player").transform;
                    MouseLook mouseLook = gameObject.AddComponent<MouseLook>();
                    mouseLook.axes = MouseLook.RotationAxes.MouseY;
                    mouseLook.maximumY = 80f;
                    mouseLook.minimumY = -40f;
                    mouseLook.sensitivityY = 8f;
                    walker.transform.position = player.position;
                    transform.parent = walker.transform;
                    Cursor.lockState = CursorLockMode.Locked;
                    transform.localEulerAngles = Vector3.zero;
                    gui.CloseSelection(false);
                    player.Find("Body LOD_0").gameObject.SetActive(false);
                    player.Find("Belt LOD_0").gameObject.SetActive(false);
                    player.Find("Coat LOD_0").gameObject.SetActive(false);
                    player.Find("Armour LOD_0").gameObject.SetActive(false);
                    player.Find("Hood LOD_0").gameObject.SetActive(false);
                    player.Find("Hair").gameObject.SetActive(false);

                    if (player.Find("Beard"))
                    {
                        player.Find("Beard").gameObject.SetActive(false);
                    }

                    if (player.GetComponent<CharacterBase>().currentPack)
                    {
                        player.GetComponent<CharacterBase>().currentPack.Find("Pack").GetComponent<MeshRenderer>().enabled = false;
                    }

                    // The player's current activity and navigation path are cleared, and any
                    // location marker is removed.
                    player.GetComponent<CharacterBase>().ResetCharacter("All");

                    if (player.GetComponent<CharacterNav>().nav.enabled)
                    {
                        player.GetComponent<CharacterNav>().nav.ResetPath();
                    }

                    if (GameObject.FindWithTag("LocationMarker"))
                    {
                        Destroy(GameObject.FindWithTag("LocationMarker"));
                    }
                }
            }

            if (firstPerson)
            {
                // Tab also reaches the map check below in the same frame, so leaving first person
                // with Tab opens the map too.
                if (Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.Escape) || Input.GetKeyDown(KeyCode.Tab) || Input.GetKeyDown(KeyCode.F))
                {
                    CancelFirstPerson();
                }

                // The player and camera follow the walker each frame; 1.9 is eye height above its
                // origin. Not in the frame that leaves, so the warp's offset stays.
                else
                {
                    player.transform.position = walker.transform.position;
                    transform.position = walker.transform.position;
                    transform.position += new Vector3(0, 1.9f, 0);
                }
            }

            if (Input.GetKeyDown(KeyCode.Tab))
            {
                StartCoroutine(ShowMap());
            }
        }

        else
        {
            // While the map is open the camera eases toward y = 180 at deltaTime times 5; only
            // when y equals 180 exactly are x and z clamped to the bounds.
            if (transform.position.y != 180f)
            {
                transform.position = Vector3.Slerp(transform.position, new Vector3(transform.position.x, 180f, transform.position.z), Time.deltaTime * 5f);
            }

            else
            {
                transform.position = new Vector3(Mathf.Clamp(transform.position.x, minX, maxX), 180f, Mathf.Clamp(transform.position.z, minZ, maxZ));
            }

            // The view is fixed at 80 degrees pitch and zero yaw while the map is open.
            transform.eulerAngles = new Vector3(80, 0, 0);

            if (Input.GetKeyDown(KeyCode.Tab) || Input.GetKeyDown(KeyCode.Escape) || Input.GetKeyDown(KeyCode.Space))
            {
                HideMap();
            }
        }
    }

    /// <summary>
    /// Reverses the first-person setup: it unparents the camera, unlocks the cursor, removes the
    /// MouseLook and shows the body and belt. Coat, armour and hood reappear only when the
    /// character's matching field is non-empty, and hair only when no hood is worn. It ends by
    /// warping the camera back above the player.
    /// </summary>
    public void CancelFirstPerson()
    {
        firstPerson = false;
        walker.SetActive(false);
        transform.parent = null;
        Cursor.lockState = CursorLockMode.None;
        Destroy(GetComponent<MouseLook>());
        player.Find("Body LOD_0").gameObject.SetActive(true);
        player.Find("Belt LOD_0").gameObject.SetActive(true);

        if (player.GetComponent<CharacterBase>().currentCoat != string.Empty)
        {
            player.Find("Coat LOD_0").gameObject.SetActive(true);
        }

        if (player.GetComponent<CharacterBase>().currentArmour != string.Empty)
        {
            player.Find("Armour LOD_0").gameObject.SetActive(true);
        }

        if (player.GetComponent<CharacterBase>().currentHood != string.Empty)
        {
            player.Find("Hood LOD_0").gameObject.SetActive(true);
        }

        else
        {
            player.Find("Hair").gameObject.SetActive(true);
        }

        if (player.Find("Beard"))
        {
            player.Find("Beard").gameObject.SetActive(true);
        }

        if (player.GetComponent<CharacterBase>().currentPack)
        {
            player.GetComponent<CharacterBase>().currentPack.Find("Pack").GetComponent<MeshRenderer>().enabled = true;
        }

        following = null;
        WarpToLocation(player.position);
    }

    /// <summary>
    /// Called once per movement key per frame and ignored in first person. A held key ends
    /// following, marks the frame as moving and adds its direction to deltaPosition.
    /// </summary>
    void CheckMove(KeyCode keyCode, ref Vector3 deltaPosition, Vector3 directionVector)
    {
        if (Input.GetKey(keyCode) && !firstPerson)
        {
            if (following)
            {
                following = null;
            }

            moving = true;
            deltaPosition += directionVector;
            // The probes use the camera's full forward, pitch included, from three origins 0.5
            // apart along world x; each is a ray of length 2 on layer 19.
            Vector3 forward = transform.TransformDirection(Vector3.forward);
            Vector3 rayOrigin = transform.position;
            Vector3 rayOriginPlusX = new Vector3(transform.position.x + 0.5f, transform.position.y, transform.position.z);
            Vector3 rayOriginMinusX = new Vector3(transform.position.x - 0.5f, transform.position.y, transform.position.z);
            bool collision1 = false;
            bool collision2 = false;
            bool collision3 = false;

            // W, A and D probe forward. If all three hit, the height rises 0.7. If the middle and
            // -x rays hit but +x is clear, the camera shifts one unit right; if the middle and +x
            // hit, one unit left; if the middle alone hits, one unit right. This runs for each
            // held key, so W and A against a wall add 1.4 per frame.
            if (keyCode == forwardButton || keyCode == leftButton || keyCode == rightButton || keyCode == forwardButton2 || keyCode == leftButton2 || keyCode == rightButton2)
            {
                if (Physics.Raycast(rayOrigin, forward, 2, 1 << 19))
                {
                    collision1 = true;
                }

                if (Physics.Raycast(rayOriginPlusX, forward, 2, 1 << 19))
                {
                    collision2 = true;
                }

                if (Physics.Raycast(rayOriginMinusX, forward, 2, 1 << 19))
                {
                    collision3 = true;
                }

                if (collision1 == true && collision2 == true && collision3 == true)
                {
                    currHeight += 0.7f;
                }

                else if (collision1 == true && collision2 == false && collision3 == true)
                {
                    transform.Translate(transform.right, Space.World);
                }

                else if (collision1 == true && collision2 == true && collision3 == false)
                {
                    transform.Translate(-transform.right, Space.World);
                }

                else if (collision1 == true && collision2 == false && collision3 == false)
                {
                    transform.Translate(transform.right, Space.World);
                }
            }

            // The flags are reset before the backward probe, so hits from the forward probe
            // do not carry into this test when A or D is held.
            if (keyCode == backwardButton || keyCode == leftButton || keyCode == rightButton || keyCode == backwardButton2 || keyCode == leftButton2 || keyCode == rightButton2)
            {
                collision1 = false;
                collision2 = false;
                collision3 = false;

                // S, A and D probe backward with the same rules.
                if (Physics.Raycast(rayOrigin, -forward, 2, 1 << 19))
                {
                    collision1 = true;
                }

                if (Physics.Raycast(rayOriginPlusX, -forward, 2, 1 << 19))
                {
                    collision2 = true;
                }

                if (Physics.Raycast(rayOriginMinusX, -forward, 2, 1 << 19))
                {
                    collision3 = true;
                }

                if (collision1 == true && collision2 == true && collision3 == true)
                {
                    currHeight += 0.7f;
                }

                else if (collision1 == true && collision2 == false && collision3 == true)
                {
                    transform.Translate(transform.right, Space.World);
                }

                else if (collision1 == true && collision2 == true && collision3 == false)
                {
                    transform.Translate(-transform.right, Space.World);
                }

                else if (collision1 == true && collision2 == false && collision3 == false)
                {
                    transform.Translate(transform.right, Space.World);
                }
            }
        }
    }
}
