using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Unity.Cinemachine;
using KitchenRivals.UI;
using TMPro;

/// <summary>
/// Drives the city map camera by hand each frame and swaps to a separate restaurant camera;
/// Cinemachine brains are kept off so they never overwrite the transform written here.
/// </summary>
public class CityCameraController : MonoBehaviour
{
    private const float GroundHeight = 0f;

    [Header("Serialized Camera Switching")]
    [SerializeField] Camera restaurantManagementCamera;
    [SerializeField] Canvas cityCanvas;

    [Header("Zoom Out (City Map) Settings")]
    [Tooltip("Where the city view opens, in world units. Author the pose in the Scene view, then " +
        "copy it here: Awake places the camera from this field, so the opening shot survives every load.")]
    public Vector3 mapStartPosition = new Vector3(-174.50656f, 64.59709f, -212.99576f);
    [Tooltip("Opening aim in Euler angles. Z is ignored: the horizon is always level.")]
    public Vector3 mapCameraRotation = new Vector3(6.4012938f, 34.801678f, 0f);
    [Tooltip("Offset from a focused location, used by FocusOn. This is not the opening pose; " +
        "mapStartPosition owns that.")]
    public Vector3 mapCameraOffset = new Vector3(0f, 26f, -18f);
    public float mapPanSpeed = 28f; // Starting speed of flying/panning

    [Header("City Bounds")]
    [Tooltip("Explorable width of the city in world units. The nine road tiles span -180 to 180 on X.")]
    public Vector2 panLimitX = new Vector2(-180f, 180f);
    [Tooltip("Explorable depth of the city in world units. The nine road tiles span -225 to 225 on Z.")]
    public Vector2 panLimitZ = new Vector2(-225f, 225f);
    [Tooltip("Lowest the camera may descend, keeping it above the streets.")]
    public float minAltitude = 15f;
    [Tooltip("Highest the camera may climb.")]
    public float maxAltitude = 65f;

    [Header("Zoom Out Altitude & Orbit")]
    public float fastSpeedMultiplier = 2f; // Speed multiplier when Shift is held
    public Vector3 mapStartPivot = Vector3.zero; // The look-at point (such as the map center)

    [Header("Free Flight")]
    [SerializeField] float mouseLookSensitivity = 0.2f;
    [SerializeField] float dragSensitivity = 0.06f;
    [Tooltip("Degrees of pitch allowed either side of horizontal. Stops the view from passing " +
        "over the top and holding the map upside down.")]
    [SerializeField] float pitchLimit = 80f;

    [Header("Scene View Navigation")]
    [Tooltip("Multiplicative fly-speed change per wheel notch while the right button is held.")]
    [SerializeField] float flySpeedStep = 1.15f;
    [SerializeField] float flySpeedMin = 4f;
    [SerializeField] float flySpeedMax = 400f;
    [Tooltip("Multiplicative zoom change per wheel notch, applied to the distance from the pivot.")]
    [SerializeField] float zoomStep = 1.12f;
    [SerializeField] float orbitSensitivity = 0.25f;
    [SerializeField] float minPivotDistance = 2f;
    [SerializeField] float maxPivotDistance = 400f;
    [Tooltip("Distance the camera settles at when framing the pivot with F.")]
    [SerializeField] float frameDistance = 32f;

    // Pose the free camera is integrating, and the point it inspects and orbits.
    Vector3 flightPosition;
    Quaternion flightRotation;
    Vector3 pivot;
    float pivotDistance;
    float flySpeed;

    private Vector3 currentMapPivot = Vector3.zero;
    private readonly System.Collections.Generic.List<RaycastResult> pointerResults =
        new System.Collections.Generic.List<RaycastResult>();
    bool isPanning, isRotating, isOrbiting, steering;

    [Header("Zoom In (Restaurant Facade) Settings")]
    public Vector3 restaurantCameraOffset = new Vector3(0f, 6f, -15f); // Behind the management panel
    public Vector3 restaurantCameraRotation = new Vector3(18f, 0f, 0f);

    [Header("Transitions")]
    public float transitionSpeed = 5f; // Buttery smooth lerp speed

    private Camera cam;

    public CityCameraPerspective CurrentPerspective { get; private set; }

    void Awake()
    {
        cam = GetComponent<Camera>();
        if (cam == null) cam = Camera.main;
        DisableBrain(cam);
        DisableBrain(restaurantManagementCamera);

        // Guarding clamps the way every other write here does, so no Inspector value can
        // strand the opening shot outside the bounds the movement code enforces.
        currentMapPivot = ClampToCityRect(mapStartPivot);
        pivot = currentMapPivot;
        // pivotDistance is derived from flightPosition and pivot, so both must be set before
        // DistanceToPivot runs.
        flightPosition = ClampCameraToBounds(mapStartPosition);
        flightRotation = ClampPitch(Quaternion.Euler(mapCameraRotation));
        pivotDistance = DistanceToPivot();
        // The starting speed is clamped too, since wheel changes later multiply it and a zero
        // would stay zero.
        flySpeed = Mathf.Clamp(mapPanSpeed, flySpeedMin, flySpeedMax);
        transform.SetPositionAndRotation(flightPosition, flightRotation);
    }

    /// <summary>
    /// Switches between the city map camera and the restaurant management camera by enabling one
    /// and disabling the other. Cinemachine brains on both cameras stay disabled.
    /// </summary>
    public void SetPerspective(CityCameraPerspective perspective, Vector3 restaurantWorldPos,
        Vector3? customOffset = null, Vector3? customRot = null)
    {
        // Refuses the switch before touching any state, so a missing restaurant camera leaves the
        // map view fully live.
        if (perspective == CityCameraPerspective.ZoomInRestaurant && restaurantManagementCamera == null)
        {
            Debug.LogError("Assign the restaurant management camera in CityScene.", this);
            return;
        }

        DisableBrain(cam);
        DisableBrain(restaurantManagementCamera);
        CurrentPerspective = perspective;

        // Clears drag flags so a drag held during the switch does not carry over and block
        // location picking afterwards.
        isPanning = false;
        isRotating = false;
        isOrbiting = false;

        // Only the camera for the chosen perspective renders, listens and takes pointer raycasts,
        // and the city canvas follows it.
        bool toMap = perspective == CityCameraPerspective.ZoomOutMap;
        SetCameraActive(cam, toMap);
        SetCameraActive(restaurantManagementCamera, !toMap);
        if (cityCanvas != null) cityCanvas.worldCamera = toMap ? cam : restaurantManagementCamera;
        CitySceneContext.Set(toMap ? CitySceneMode.City : CitySceneMode.Restaurant);
    }

    static void DisableBrain(Camera camera)
    {
        if (camera == null) return;
        var brain = camera.GetComponent<CinemachineBrain>();
        if (brain != null) brain.enabled = false;
    }

    static void SetCameraActive(Camera camera, bool active)
    {
        if (camera == null) return;
        // The object is activated but never deactivated here, so a hidden camera keeps its
        // GameObject and only its components go dark.
        if (active) camera.gameObject.SetActive(true);
        camera.enabled = active;
        // Retagging moves Camera.main to the camera now showing.
        camera.tag = active ? "MainCamera" : "Untagged";
        var listener = camera.GetComponent<AudioListener>();
        if (listener != null) listener.enabled = active;

        // PhysicsRaycaster is a camera's 3D pointer. Left enabled on an inactive camera, it would
        // keep delivering clicks to scene objects through a view that is no longer shown.
        var pointer = camera.GetComponent<PhysicsRaycaster>();
        if (pointer != null) pointer.enabled = active;
    }

    public void FocusOn(Vector3 worldPos)
    {
        currentMapPivot = ClampToCityRect(worldPos);
        pivot = currentMapPivot;
        // The offset pose is clamped first and the aim taken from the clamped spot, so the camera
        // still looks at the pivot when the offset would leave the bounds.
        flightPosition = ClampCameraToBounds(currentMapPivot + mapCameraOffset);
        flightRotation = Quaternion.LookRotation(pivot - flightPosition, Vector3.up);
        pivotDistance = DistanceToPivot();
        // Eases to the focus even after a manual flight left the steering latch set.
        steering = false;
    }

    /// <summary>Brings the city map camera to the current pivot and aims it there.</summary>
    public void FramePivot()
    {
        // The fly speed drives every keyboard thrust, so the writes clamp it back into range rather
        // than trusting whatever the Inspector last held.
        flySpeed = Mathf.Clamp(flySpeed, flySpeedMin, flySpeedMax);
        pivot = ClampToCityRect(currentMapPivot);
        pivotDistance = Mathf.Clamp(frameDistance, minPivotDistance, maxPivotDistance);
        // Backs off along the current heading by pivotDistance; the bounds clamp may shorten that,
        // hence the re-aim and recomputed distance below.
        flightPosition = ClampCameraToBounds(pivot - flightRotation * Vector3.forward * pivotDistance);
        var toward = pivot - flightPosition;
        // Skips the re-aim when the clamp put the camera on the pivot, where LookRotation has no
        // direction.
        if (toward.sqrMagnitude > 1e-6f)
            flightRotation = ClampPitch(Quaternion.LookRotation(toward.normalized, Vector3.up));
        pivotDistance = DistanceToPivot();
        // Snaps rather than eases to the framed pose.
        steering = true;
    }

    /// <summary>Confines a map target to the explorable city area, keeping its own altitude.</summary>
    Vector3 ClampToCityRect(Vector3 position)
    {
        position.x = Mathf.Clamp(position.x, panLimitX.x, panLimitX.y);
        position.z = Mathf.Clamp(position.z, panLimitZ.x, panLimitZ.y);
        return position;
    }

    /// <summary>Confines the camera to the explorable city volume.</summary>
    Vector3 ClampCameraToBounds(Vector3 position)
    {
        position = ClampToCityRect(position);
        position.y = Mathf.Clamp(position.y, minAltitude, maxAltitude);
        return position;
    }

    /// <summary>
    /// Clamped, so orbit and zoom steps never work from a zero or runaway distance.
    /// </summary>
    float DistanceToPivot() =>
        Mathf.Clamp((flightPosition - pivot).magnitude, minPivotDistance, maxPivotDistance);

    void Update()
    {
        var keyboard = Keyboard.current;
        var mouse = Mouse.current;
        // Only left Shift counts as the fast modifier.
        bool shift = keyboard != null && keyboard.leftShiftKey.isPressed;
        bool isMap = CurrentPerspective == CityCameraPerspective.ZoomOutMap;
        // An open modal, or a focused text field, blocks camera input and location picking.
        bool blocker = GameplayModalPause.IsModalOpen;

        // Scene View parity: mouse drags over UI elements shouldn't move the camera unless an active drag is running
        if (IsPointerOverUI() && !isPanning && !isRotating)
        {
            // Nulling the mouse hides clicks, drags and the wheel from both flight and picking for
            // this frame.
            mouse = null;
        }

        // A focused TMP input field counts as a blocker even when no modal is open.
        if (EventSystem.current != null
            && EventSystem.current.currentSelectedGameObject != null
            && EventSystem.current.currentSelectedGameObject
                .GetComponent<TMP_InputField>() != null)
            blocker = true;

        if (isMap && !blocker)
        {
            HandleFreeFlight(keyboard, mouse, shift);
        }
        else
        {
            isPanning = false;
            isRotating = false;
            isOrbiting = false;
            steering = false;
        }

        // Picking runs after flight so the drag flags it checks already reflect this frame.
        if (!blocker) HandleLocationPicking(mouse, isMap, keyboard);
        if (isMap) UpdateCameraTransform();
    }

    /// <summary>
    /// Scene View style navigation. Right drag free-looks, mouse wheel dollies, middle drag
    /// tracks, Alt+left drag orbits, WASD flies when right-dragging, E or Space rises and Q sinks.
    /// F frames the pivot.
    /// </summary>
    void HandleFreeFlight(Keyboard keyboard, Mouse mouse, bool fast)
    {
        if (keyboard != null && keyboard.fKey.wasPressedThisFrame)
        {
            FramePivot();
        }

        bool turn = mouse != null && mouse.rightButton.isPressed;
        bool track = mouse != null && mouse.middleButton.isPressed;
        bool orbit = mouse != null && mouse.leftButton.isPressed
            && keyboard != null && keyboard.altKey.isPressed;
        isRotating = turn;
        // Alt+left orbit also sets isPanning, which keeps the UI check from dropping the mouse
        // mid-orbit.
        isPanning = track || orbit;
        isOrbiting = orbit;

        var look = Vector2.zero;
        var drag = Vector2.zero;
        var orbitDelta = Vector2.zero;
        float scroll = 0f;
        if (mouse != null)
        {
            // The press frame carries a delta accumulated over an arbitrary earlier span: it would
            // turn the view toward a click and yank the orbit around on the way into one.
            if (turn && !mouse.rightButton.wasPressedThisFrame) look = mouse.delta.ReadValue();
            if (track && !mouse.middleButton.wasPressedThisFrame) drag = mouse.delta.ReadValue();
            if (orbit && !mouse.leftButton.wasPressedThisFrame) orbitDelta = mouse.delta.ReadValue();
            scroll = mouse.scroll.ReadValue().y;
        }

        // Wheel while fly-looking sets the fly speed exponentially. Such a notch is consumed here
        // so it does not also dolly the camera.
        if (turn && Mathf.Abs(scroll) > 0.01f)
        {
            // Each notch scales speed by flySpeedStep regardless of scroll magnitude: with 1.15,
            // 28 becomes 32.2 up or about 24.3 down.
            flySpeed = Mathf.Clamp(flySpeed * Mathf.Pow(flySpeedStep, Mathf.Sign(scroll)),
                flySpeedMin, flySpeedMax);
            scroll = 0f;
        }

        // Keyboard thrust is consumed only while the right button is held: tapping a letter key to
        // type into search must never translate the map camera.
        Vector3 thrust = Vector3.zero;
        if (turn && keyboard != null)
        {
            if (keyboard.wKey.isPressed || keyboard.upArrowKey.isPressed) thrust.z += 1f;
            if (keyboard.sKey.isPressed || keyboard.downArrowKey.isPressed) thrust.z -= 1f;
            if (keyboard.dKey.isPressed || keyboard.rightArrowKey.isPressed) thrust.x += 1f;
            if (keyboard.aKey.isPressed || keyboard.leftArrowKey.isPressed) thrust.x -= 1f;
            if (keyboard.eKey.isPressed || keyboard.spaceKey.isPressed) thrust.y += 1f;
            if (keyboard.qKey.isPressed) thrust.y -= 1f;
        }

        // Speed is read after the wheel change, so the new fly speed applies in the same frame.
        float speed = flySpeed * (fast ? fastSpeedMultiplier : 1f);
        // Unscaled time keeps the camera moving while the game is paused.
        ApplyFlightInput(thrust, look, drag, speed, Time.unscaledDeltaTime);
        if (Mathf.Abs(scroll) > 0.01f) ApplyZoom(scroll);
        if (orbitDelta != Vector2.zero) ApplyOrbit(orbitDelta);
        // Runs every frame, so bounds and the ground pivot hold no matter which input moved the
        // camera.
        ConstrainToCityBounds();
    }

    /// <summary>
    /// Confines the free-flight camera to the city volume and keeps its aim point on the ground.
    /// </summary>
    void ConstrainToCityBounds()
    {
        flightPosition = ClampCameraToBounds(flightPosition);
        AnchorPivotToGround();
        pivotDistance = DistanceToPivot();
    }

    void AnchorPivotToGround()
    {
        // Intersects the view ray with the ground plane; only a downward look gives a hit.
        var toward = flightRotation * Vector3.forward;
        if (toward.y < -1e-4f)
        {
            // Example: camera at y 40 looking with forward.y -0.5 meets the ground 80 units along
            // the ray.
            float hit = (GroundHeight - flightPosition.y) / toward.y;
            if (hit > 0f)
            {
                var ground = flightPosition + toward * hit;
                pivot = ClampToCityRect(new Vector3(ground.x, GroundHeight, ground.z));
                return;
            }
        }
        // Looking level or upward keeps the previous pivot, just kept inside the city rectangle.
        pivot = ClampToCityRect(pivot);
    }

    /// <summary>The free-flight core: applies external thrust, look, and drag around the current pose.</summary>
    void ApplyFlightInput(Vector3 thrust, Vector2 look, Vector2 drag, float speed, float deltaTime)
    {
        // Yaw turns about world up and pitch about the local right axis, so looking around never
        // rolls the horizon.
        flightRotation = Quaternion.Euler(0f, look.x * mouseLookSensitivity, 0f) * flightRotation;
        flightRotation = (flightRotation * Quaternion.Euler(-look.y * mouseLookSensitivity, 0f, 0f)).normalized;
        flightRotation = ClampPitch(flightRotation);
        // ClampMagnitude keeps diagonal thrust from being faster than straight thrust.
        flightPosition += flightRotation * Vector3.ClampMagnitude(thrust, 1f) * speed * deltaTime;
        // Drag moves a fixed amount per pixel, not per second, so it tracks the cursor regardless
        // of frame rate.
        flightPosition += flightRotation * new Vector3(-drag.x, -drag.y, 0f) * dragSensitivity;
        steering = steering || look != Vector2.zero || drag != Vector2.zero || thrust != Vector3.zero;
    }

    /// <summary>Scrolling dollies toward or away from the pivot.</summary>
    void ApplyZoom(float notches)
    {
        // Steps scale with distance for even feel, floored at 0.5: at 40 units and zoomStep 1.12 a
        // notch moves 4.8.
        float step = Mathf.Max(pivotDistance * (zoomStep - 1f), 0.5f);
        // Moves along the view direction rather than toward the pivot; the pivot itself is
        // re-found from the ground afterwards.
        flightPosition = ClampCameraToBounds(flightPosition + flightRotation *
            Vector3.forward * Mathf.Sign(notches) * step);
        steering = true;
    }

    void ApplyOrbit(Vector2 orbitDelta)
    {
        var offset = flightPosition - pivot;
        // Orbiting needs a direction from the pivot; a camera on top of it stays put.
        if (offset.sqrMagnitude < 1e-4f) return;
        offset = Quaternion.AngleAxis(orbitDelta.x * orbitSensitivity, Vector3.up) * offset;
        // Tilting about this horizontal axis changes elevation; at a straight-up offset the axis
        // vanishes and only yaw applies.
        var side = Vector3.Cross(Vector3.up, offset);
        if (side.sqrMagnitude > 1e-6f)
            offset = Quaternion.AngleAxis(-orbitDelta.y * orbitSensitivity, side.normalized) * offset;
        // The orbited position is not clamped here; ConstrainToCityBounds follows in the same
        // frame.
        flightPosition = pivot + offset;
        pivotDistance = offset.magnitude;
        flightRotation = ClampPitch(Quaternion.LookRotation(-offset.normalized, Vector3.up));
        steering = true;
    }

    /// <summary>
    /// Keeps the view direction inside the configured pitch limit while preserving its heading,
    /// and levels the horizon.
    /// </summary>
    Quaternion ClampPitch(Quaternion rotation)
    {
        var toward = rotation * Vector3.forward;
        // The limit is clamped to 1..89 degrees so the view can never be exactly vertical, where
        // LookRotation with world up breaks.
        float limit = Mathf.Sin(Mathf.Clamp(pitchLimit, 1f, 89f) * Mathf.Deg2Rad);
        float sine = Mathf.Clamp(toward.y, -limit, limit);
        var horizontal = new Vector3(toward.x, 0f, toward.z);
        // A pitch step past straight down or up turns the view upside down and its heading
        // backwards; the heading is taken the right way round.
        if ((rotation * Vector3.up).y < 0f) horizontal = -horizontal;
        if (horizontal.sqrMagnitude < 1e-6f)
        {
            var up = rotation * Vector3.up;
            horizontal = new Vector3(up.x, 0f, up.z);
            if (horizontal.sqrMagnitude < 1e-6f) return rotation;
        }
        // Rebuilds a unit vector with the clamped height and the original heading.
        toward = horizontal.normalized * Mathf.Sqrt(Mathf.Max(0f, 1f - sine * sine))
            + Vector3.up * sine;
        return Quaternion.LookRotation(toward, Vector3.up);
    }

    void HandleLocationPicking(Mouse mouse, bool isMap, Keyboard keyboard)
    {
        if (!isMap || mouse == null || cam == null) return;
        // A click that ends or belongs to a drag is not a pick.
        if (isPanning || isRotating || isOrbiting) return;
        // Alt+left is orbit, so it never selects a spot.
        if (keyboard != null && keyboard.altKey.isPressed) return;
        if (!mouse.leftButton.wasPressedThisFrame) return;

        if (IsPointerOverUI()) return;

        Ray ray = cam.ScreenPointToRay(mouse.position.ReadValue());
        // Only colliders within 300 units of the camera can be picked.
        if (Physics.Raycast(ray, out RaycastHit hit, 300f))
        {
            CityLocationSpot spot = hit.collider.GetComponentInParent<CityLocationSpot>();
            if (spot != null)
            {
                // Only spots with data move the pivot that F frames, but every hit spot still gets
                // its click.
                if (spot.LocationData != null) currentMapPivot = spot.transform.position;
                spot.TriggerClick();
            }
        }
    }

    private bool IsPointerOverUI()
    {
        if (EventSystem.current == null || Mouse.current == null) return false;
        var ped = new PointerEventData(EventSystem.current) { position = Mouse.current.position.ReadValue() };
        pointerResults.Clear();
        EventSystem.current.RaycastAll(ped, pointerResults);
        foreach (var result in pointerResults)
        {
            // Only UI graphics count; hits from the PhysicsRaycaster on scene objects do not block
            // the camera.
            if (result.module is GraphicRaycaster) return true;
        }
        return false;
    }

    void UpdateCameraTransform()
    {
        if (steering)
        {
            // Smoothing a live orbit or fly-look against its own input reads as blur, not motion.
            transform.SetPositionAndRotation(flightPosition, flightRotation);
            return;
        }
        // Frame-rate independent easing: at transitionSpeed 5 and 1/60 s, each frame covers about
        // 8% of the remaining gap.
        float blend = 1f - Mathf.Exp(-transitionSpeed * Time.unscaledDeltaTime);
        transform.position = Vector3.Lerp(transform.position, flightPosition, blend);
        transform.rotation = Quaternion.Slerp(transform.rotation, flightRotation, blend);
    }
}
