/*
 * Turns touch input into movement of a camera rig. One finger pans this transform over the XZ
 * plane, or in building mode scrolls it near the screen edges and reports taps. Two fingers pinch
 * to change the camera's field of view and twist to turn the rig around world up. Flags kept
 * between frames store each gesture's last position, distance and angle, so only frame-to-frame
 * changes are applied. They reset when no finger touches, when UIBlockerManager reports a block,
 * or when building mode changes, and every handled frame ends by clamping the rig's X and Z.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class MobileCameraController : MonoBehaviour
{
    [Header("🎥 Camera Reference")]
    public Camera cam;

    [Header("🏗️ Building Mode")]
    public bool isBuildingMode = false;

    [Header("📍 Pan Settings")]
    public float panSpeed = 0.5f;
    /// <summary>
    /// The y component of these limits bounds world Z.
    /// </summary>
    public Vector2 panLimitMin = new Vector2(-50f, -50f);
    public Vector2 panLimitMax = new Vector2(50f, 50f);
    public bool enableBoundaries = true;

    [Header("🔍 Zoom Settings")]
    public float zoomSpeed = 0.1f;
    public float minZoom = 15f;
    public float maxZoom = 80f;

    [Header("🔁 Rotation Settings")]
    public float rotationSpeed = 0.2f;
    public float edgeScrollSpeed = 5f;
    public float edgeSizePercent = 0.05f;

    private Vector2 lastPanPosition;
    private float lastTouchDistance;
    private float lastAngle;
    private bool isPanning = false;
    private bool isZooming = false;
    private bool isRotating = false;
    private bool uiTouched = false;

    void Start()
    {
        if (cam != null)
        {
            // Pitches the camera 45 degrees down with a yaw of -90. Panning and edge scrolling
            // take their directions from this camera's right vector.
            cam.transform.rotation = Quaternion.Euler(45f, -90f, 0f);
        }
    }
    void Update()
    {
        if (UIBlockerManager.Instance != null && UIBlockerManager.Instance.IsBlocked)

        {

            ResetTouchStates();

            return;

        }

        // No touches: reset states and exit
        if (Input.touchCount == 0)
        {
            ResetTouchStates();
            return;
        }

        // 1 finger touch: handle building taps or edge scroll
        if (Input.touchCount == 1)
        {
            Touch touch = Input.GetTouch(0);

            if (touch.phase == TouchPhase.Began)
            {
                uiTouched = IsTouchOnUI(touch.fingerId);
                lastPanPosition = touch.position;
                isPanning = true;
            }

            if (uiTouched)
            {
                // Since Began sets isPanning, a single touch that starts on UI returns here on
                // every frame it lasts.
                if (isPanning || isZooming || isRotating) return;
            }

            if (isBuildingMode)
            {
                HandleEdgeScroll(touch.position);

                // Taps in building mode are handled here. The tap check further down excludes
                // building mode, so each release is reported once.
                if (touch.phase == TouchPhase.Ended && !uiTouched)
                {
                    HandleTap(touch.position);
                }
            }

            // Allow panning outside of building mode
            if (touch.phase == TouchPhase.Moved && isPanning && !isBuildingMode)
            {
                Vector2 delta = touch.position - lastPanPosition;
                PanCamera(delta);
                lastPanPosition = touch.position;
            }

            if (touch.phase == TouchPhase.Ended && !uiTouched && !isBuildingMode)
            {
                HandleTap(touch.position);
            }

            ClampPosition();
        }

        // 2 finger touch: zoom and rotate
        else if (Input.touchCount == 2)
        {
            Touch t0 = Input.GetTouch(0);
            Touch t1 = Input.GetTouch(1);
            // A pinch ends any pan, so a finger left after it does not pan from an old position.
            isPanning = false;

            if (t0.phase == TouchPhase.Began || t1.phase == TouchPhase.Began)
            {
                uiTouched = IsTouchOnUI(t0.fingerId) || IsTouchOnUI(t1.fingerId);
                // A finger put down starts a new pinch, with baselines of its own.
                isZooming = false;
                isRotating = false;
            }

            // A pinch where either finger landed on UI applies no zoom or rotation.
            if (uiTouched) return;

            float currentDistance = Vector2.Distance(t0.position, t1.position);
            float angle = Mathf.Atan2(t1.position.y - t0.position.y, t1.position.x - t0.position.x) * Mathf.Rad2Deg;

            // The first pinch frame only records the baseline distance and angle, so nothing jumps
            // when the second finger lands.
            if (!isZooming)
            {
                lastTouchDistance = currentDistance;
                isZooming = true;
            }
            else
            {
                float distanceDelta = currentDistance - lastTouchDistance;
                // Fingers spreading 20 pixels apart give 20 × 0.1 = 2, which lowers the field of
                // view by 2 and zooms in, staying within minZoom to maxZoom.
                ZoomCamera(distanceDelta * zoomSpeed);
                lastTouchDistance = currentDistance;
            }

            if (!isRotating)
            {
                lastAngle = angle;
                isRotating = true;
            }
            else
            {
                // DeltaAngle takes the short way round, so going from 170 to -170 degrees gives
                // 20, not -340. Then 20 × 0.2 turns the rig 4 degrees.
                float angleDelta = Mathf.DeltaAngle(lastAngle, angle);
                RotateCamera(angleDelta * rotationSpeed);
                lastAngle = angle;
            }

            ClampPosition();
        }
    }

    void PanCamera(Vector2 delta)
    {
        Vector3 right = cam.transform.right;
        // Crossing right with world up gives a flat forward, so the 45-degree pitch does not make
        // panning climb or sink. The delta is negated so the scene follows the finger, and it is
        // scaled by frame time as well as by panSpeed.
        Vector3 forward = Vector3.Cross(right, Vector3.up).normalized;

        Vector3 move = (-delta.x * right + -delta.y * forward) * panSpeed * Time.deltaTime;
        transform.position += move;
    }

    void ZoomCamera(float delta)
    {
        if (cam == null) return;

        cam.fieldOfView = Mathf.Clamp(cam.fieldOfView - delta, minZoom, maxZoom);
    }

    void RotateCamera(float angle)
    {
        transform.Rotate(Vector3.up, angle, Space.World);
    }

    void ClampPosition()
    {
        if (!enableBoundaries) return;

        Vector3 pos = transform.position;
        pos.x = Mathf.Clamp(pos.x, panLimitMin.x, panLimitMax.x);
        pos.z = Mathf.Clamp(pos.z, panLimitMin.y, panLimitMax.y);
        transform.position = pos;
    }

    void HandleEdgeScroll(Vector2 touchPosition)
    {
        if (!isBuildingMode) return;

        // At 5% on a 1080-pixel-wide screen, the band is 54 pixels. A touch at x ≤ 54 moves left,
        // and a touch in a corner moves along both axes at once without normalizing.
        float edgeX = Screen.width * edgeSizePercent;
        float edgeY = Screen.height * edgeSizePercent;

        Vector3 moveDir = Vector3.zero;

        if (touchPosition.x <= edgeX) moveDir.x = -1f;
        else if (touchPosition.x >= Screen.width - edgeX) moveDir.x = 1f;

        if (touchPosition.y <= edgeY) moveDir.z = -1f;
        else if (touchPosition.y >= Screen.height - edgeY) moveDir.z = 1f;

        Vector3 right = cam.transform.right;
        Vector3 forward = Vector3.Cross(right, Vector3.up).normalized;

        Vector3 move = (moveDir.x * right + moveDir.z * forward) * edgeScrollSpeed * Time.deltaTime;
        transform.position += move;
    }

    void HandleTap(Vector2 screenPosition)
    {
        if (cam == null) return;

        Ray ray = cam.ScreenPointToRay(screenPosition);
        if (Physics.Raycast(ray, out RaycastHit hit))
        {
            Vector3 hitPoint = hit.point;
            Debug.Log("Tap detected at: " + hitPoint);
        }
    }

    public void SetBuildingMode(bool state)
    {
        if (ConfirmationBuildingButtons.Instance != null)
        {
            ConfirmationBuildingButtons.Instance.ActivateConfirmationButtons(state);
        }

        isBuildingMode = state;
        // Clearing the gesture state stops a touch in progress from carrying its baselines into
        // the new mode.
        ResetTouchStates();
    }

    void ResetTouchStates()
    {
        isPanning = false;
        isZooming = false;
        isRotating = false;
        uiTouched = false;
    }

    bool IsTouchOnUI(int fingerId)
    {
        // Checks by finger id, and treats a missing EventSystem as not over UI.
        return EventSystem.current != null && EventSystem.current.IsPointerOverGameObject(fingerId);



    }
}
