/*
 * Keeps a transform inside XZ limits, and optionally a Y range, after other scripts have moved it.
 * Each LateUpdate, and each FixedUpdate when the target has a Rigidbody, ApplyClamp takes its
 * limits from the manual fields or from a collider's bounds and clamps the position. It then
 * clamps Vector3 fields with known names on sibling behaviours, and zeroes any rigidbody velocity
 * that points out of the limits. The Rigidbody and the sibling list are cached once in Awake.
 */
using System.Reflection;
using UnityEngine;

/// <summary>
/// Applies fallback movement constraints for camera systems that cannot enforce enough boundaries.
/// Attach this to the same GameObject as your camera movement (or set this object as the source transform)
/// and execute after the movement scripts in the same frame.
/// </summary>
[DefaultExecutionOrder(10000)]
public class CameraMovementBoundsLimiter : MonoBehaviour
{
    [Header("Target")]
    [Tooltip("If empty, this GameObject transform is clamped.")]
    [SerializeField] private Transform target;

    [Header("Manual World Limits (XZ)")]
    [SerializeField] private Vector2 minXZ = new Vector2(-50f, -50f);
    /// <summary>
    /// The Vector2 y component holds the Z limit, so (50, 50) means x up to 50 and z up to 50.
    /// </summary>
    [SerializeField] private Vector2 maxXZ = new Vector2(50f, 50f);

    [Header("Bounds Source")]
    [Tooltip("Use a collider's world-space bounds to define min/max XZ limits.")]
    [SerializeField] private bool useBoundsProvider;
    /// <summary>
    /// Its bounds are read on every clamp, so moving or resizing the collider moves the limits with
    /// it. With no collider assigned, the manual limits apply even when the flag is on.
    /// </summary>
    [SerializeField] private Collider boundsProvider;

    [Header("Axes")]
    [SerializeField] private bool clampX = true;
    [SerializeField] private bool clampZ = true;
    [SerializeField] private bool clampY;
    [SerializeField] private Vector2 yLimits = new Vector2(0f, 100f);

    [SerializeField] private bool stopRigidbodyAtEdges = true;

    [Header("Advanced Sync")]
    [Tooltip("Syncs common internal position targets in movement scripts (for example: newPosition).")]
    [SerializeField] private bool syncKnownPositionTargets = true;

    /// <summary>
    /// Each name is looked up exactly on every sibling behaviour. Only fields typed Vector3 are
    /// changed, so a field with the same name but another type is skipped.
    /// </summary>
    private static readonly string[] KnownPositionFieldNames =
    {
        "newPosition",
        "targetPosition",
        "desiredPosition",
        "m_DesiredPosition",
        "_targetPosition"
    };

    private Rigidbody cachedRigidbody;
    private MonoBehaviour[] siblingBehaviours;

    /// <summary>
    /// Unity calls Reset when the component is added or reset in the Inspector, so the target
    /// starts as this object's own transform.
    /// </summary>
    private void Reset()
    {
        target = transform;
    }

    private void Awake()
    {
        // The caches use whichever target is set at Awake. Assigning another target later changes
        // what is clamped, but not which Rigidbody or behaviours are used.
        var t = target != null ? target : transform;
        cachedRigidbody = t.GetComponent<Rigidbody>();
        siblingBehaviours = t.GetComponents<MonoBehaviour>();
    }

    private void LateUpdate()
    {
        ApplyClamp();
    }

    private void FixedUpdate()
    {
        // Useful for rigidbody camera implementations that may advance a little between frames.
        if (cachedRigidbody != null)
        {
            ApplyClamp();
        }
    }

    private void ApplyClamp()
    {
        var t = target != null ? target : transform;

        float minX = minXZ.x;
        float maxX = maxXZ.x;
        float minZ = minXZ.y;
        float maxZ = maxXZ.y;

        if (useBoundsProvider && boundsProvider != null)
        {
            var b = boundsProvider.bounds;
            minX = b.min.x;
            maxX = b.max.x;
            minZ = b.min.z;
            maxZ = b.max.z;
        }

        var position = t.position;
        // The unclamped position is kept because the edge test below needs where the target was
        // before clamping.
        var clampedPosition = position;

        if (clampX) clampedPosition.x = Mathf.Clamp(clampedPosition.x, minX, maxX);
        if (clampZ) clampedPosition.z = Mathf.Clamp(clampedPosition.z, minZ, maxZ);
        if (clampY) clampedPosition.y = Mathf.Clamp(clampedPosition.y, yLimits.x, yLimits.y);

        t.position = clampedPosition;

        if (syncKnownPositionTargets)
        {
            SyncKnownPositionTargets(minX, maxX, minZ, maxZ);
        }

        if (!stopRigidbodyAtEdges || cachedRigidbody == null)
        {
            return;
        }

        var velocity = cachedRigidbody.linearVelocity;

        const float epsilon = 0.0001f;
        // A position exactly on a limit counts as at the edge: with maxX 50, x = 50 passes because
        // 50 > 49.9999. A target that had moved past the limit, say to x = 52, also counts.
        bool atMinX = clampX && position.x < minX + epsilon;
        bool atMaxX = clampX && position.x > maxX - epsilon;
        bool atMinZ = clampZ && position.z < minZ + epsilon;
        bool atMaxZ = clampZ && position.z > maxZ - epsilon;

        // Only a component pointing further out is zeroed. Velocity back toward the inside is
        // kept, so an x velocity of -3 at the max X edge survives.
        if ((atMinX && velocity.x < 0f) || (atMaxX && velocity.x > 0f)) velocity.x = 0f;
        if ((atMinZ && velocity.z < 0f) || (atMaxZ && velocity.z > 0f)) velocity.z = 0f;

        cachedRigidbody.linearVelocity = velocity;
    }

    private void SyncKnownPositionTargets(float minX, float maxX, float minZ, float maxZ)
    {
        if (siblingBehaviours == null || siblingBehaviours.Length == 0)
        {
            return;
        }

        for (int b = 0; b < siblingBehaviours.Length; b++)
        {
            var behaviour = siblingBehaviours[b];
            if (behaviour == null || behaviour == this)
            {
                continue;
            }

            var type = behaviour.GetType();
            for (int i = 0; i < KnownPositionFieldNames.Length; i++)
            {
                var field = type.GetField(KnownPositionFieldNames[i], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (field == null || field.FieldType != typeof(Vector3))
                {
                    continue;
                }

                var value = (Vector3)field.GetValue(behaviour);
                if (clampX) value.x = Mathf.Clamp(value.x, minX, maxX);
                if (clampZ) value.z = Mathf.Clamp(value.z, minZ, maxZ);
                if (clampY) value.y = Mathf.Clamp(value.y, yLimits.x, yLimits.y);
                // Writing the clamped value back means a script that moves toward this stored
                // value next frame now moves toward a point inside the limits.
                field.SetValue(behaviour, value);
            }
        }
    }
}
