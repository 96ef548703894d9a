/*
 * Moves a chosen transform, or its root, to a stored position and an optional rotation. It can be
 * started from a button or from the Inspector context menu. ResetTargetTransform runs
 * ApplyTeleport, and when enabled runs it again one frame later. ApplyTeleport turns off a
 * CharacterController, NavMeshAgent and CameraMovementBoundsLimiter for the move, zeroes and
 * places any Rigidbody, and sets the transform. It then writes the world position into matching
 * Vector3 fields found by reflection and re-enables what it turned off.
 */
using System.Collections;
using System.Reflection;
using UnityEngine;

public class ResetToInitialPositionButton : MonoBehaviour
{
    [Header("Target")]
    [SerializeField] private Transform target;
    [SerializeField] private bool moveRootTransform;

    [Header("Manual Position")]
    [SerializeField] private Vector3 resetPosition;
    [SerializeField] private bool useLocalPosition;
    [SerializeField] private bool resetRotation;
    [SerializeField] private Vector3 resetEulerAngles;
    [SerializeField] private bool forceApplyNextFrame = true;

    [Header("Controller Sync")]
    [SerializeField] private bool syncKnownPositionFields = true;
    [SerializeField] private bool disableBoundsLimiter = true;

    /// <summary>
    /// Exact field names looked up on the moved object's components; a field with one of these
    /// names is written only when its type is Vector3.
    /// </summary>
    private static readonly string[] KnownPositionFieldNames =
    {
        "newPosition",
        "targetPosition",
        "desiredPosition",
        "m_DesiredPosition",
        "_targetPosition"
    };

    [ContextMenu("Use Target Current Transform")]
    private void UseTargetCurrentTransform()
    {
        Transform moveTarget = ResolveMoveTarget();
        if (moveTarget == null)
        {
            return;
        }

        // A local position is captured only when a parent exists; otherwise the world position is
        // stored, and ApplyTeleport reads it back the same way.
        resetPosition = useLocalPosition && moveTarget.parent != null
            ? moveTarget.localPosition
            : moveTarget.position;
        // These are world Euler angles, matching ApplyTeleport, which applies the rotation in
        // world space.
        resetEulerAngles = moveTarget.eulerAngles;
    }

    [ContextMenu("Capture And Reset Now")]
    private void CaptureAndResetNow()
    {
        UseTargetCurrentTransform();
        ResetTargetTransform();
    }

    public void ResetTargetTransform()
    {
        Transform moveTarget = ResolveMoveTarget();
        if (moveTarget == null)
        {
            return;
        }

        ApplyTeleport();

        // A coroutine cannot start on an inactive object, so the repeat pass is skipped then; when
        // it runs, it reuses the same stored values.
        if (forceApplyNextFrame && gameObject.activeInHierarchy)
        {
            StartCoroutine(ApplyAgainNextFrame());
        }
    }

    private void ApplyTeleport()
    {
        Transform moveTarget = ResolveMoveTarget();
        if (moveTarget == null)
        {
            return;
        }

        Rigidbody moveRigidbody = moveTarget.GetComponent<Rigidbody>();
        CharacterController characterController = moveTarget.GetComponent<CharacterController>();
        UnityEngine.AI.NavMeshAgent navMeshAgent = moveTarget.GetComponent<UnityEngine.AI.NavMeshAgent>();
        CameraMovementBoundsLimiter boundsLimiter = moveTarget.GetComponent<CameraMovementBoundsLimiter>();
        bool limiterWasEnabled = false;
        // Only what this call turns off is turned back on, as with the limiter below.
        bool controllerWasEnabled = characterController != null && characterController.enabled;
        bool agentWasEnabled = navMeshAgent != null && navMeshAgent.enabled;

        if (characterController != null)
        {
            characterController.enabled = false;
        }

        if (navMeshAgent != null)
        {
            navMeshAgent.enabled = false;
        }

        if (disableBoundsLimiter && boundsLimiter != null && boundsLimiter.enabled)
        {
            boundsLimiter.enabled = false;
            limiterWasEnabled = true;
        }

        // Example: with a parent at (10,0,0) that has no rotation or scale, a resetPosition of
        // (1,0,0) gives (11,0,0); in world mode resetPosition is used as it is.
        Vector3 worldPosition = useLocalPosition && moveTarget.parent != null
            ? moveTarget.parent.TransformPoint(resetPosition)
            : resetPosition;

        if (moveRigidbody != null)
        {
            // Velocities are cleared so the body does not keep its old motion after it is placed.
            moveRigidbody.linearVelocity = Vector3.zero;
            moveRigidbody.angularVelocity = Vector3.zero;
            moveRigidbody.position = worldPosition;
        }

        if (useLocalPosition && moveTarget.parent != null)
        {
            moveTarget.localPosition = resetPosition;
        }
        else
        {
            moveTarget.position = worldPosition;
        }

        if (resetRotation)
        {
            // The rotation is always applied in world space, even when the position is local.
            Quaternion worldRotation = Quaternion.Euler(resetEulerAngles);
            if (moveRigidbody != null)
            {
                moveRigidbody.rotation = worldRotation;
            }

            moveTarget.rotation = worldRotation;
        }

        if (syncKnownPositionFields)
        {
            // The fields receive the world position, even when the move used a local position.
            SyncKnownPositionTargets(moveTarget, worldPosition);
        }

        if (controllerWasEnabled)
        {
            characterController.enabled = true;
        }

        if (agentWasEnabled)
        {
            navMeshAgent.enabled = true;
            // Warp places the re-enabled agent at the transform's new position.
            navMeshAgent.Warp(moveTarget.position);
        }

        if (limiterWasEnabled && boundsLimiter != null)
        {
            boundsLimiter.enabled = true;
        }
    }

    private IEnumerator ApplyAgainNextFrame()
    {
        yield return null;
        ApplyTeleport();
    }

    private Transform ResolveMoveTarget()
    {
        // Falls back to this object's own transform; with moveRootTransform set, the top of the
        // hierarchy is moved instead.
        Transform moveTarget = target != null ? target : transform;
        if (moveRootTransform && moveTarget != null)
        {
            moveTarget = moveTarget.root;
        }

        return moveTarget;
    }

    private void SyncKnownPositionTargets(Transform moved, Vector3 worldPosition)
    {
        if (moved == null)
        {
            return;
        }

        // Only components on the moved object itself are searched, not its children; a null entry
        // left by a missing script is skipped.
        MonoBehaviour[] behaviours = moved.GetComponents<MonoBehaviour>();
        foreach (MonoBehaviour behaviour in behaviours)
        {
            if (behaviour == null)
            {
                continue;
            }

            var type = behaviour.GetType();
            for (int i = 0; i < KnownPositionFieldNames.Length; i++)
            {
                // GetField finds public and private instance fields of the runtime type, but not
                // private fields declared on a base class.
                FieldInfo field = type.GetField(
                    KnownPositionFieldNames[i],
                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

                if (field == null || field.FieldType != typeof(Vector3))
                {
                    continue;
                }

                field.SetValue(behaviour, worldPosition);
            }
        }
    }
}
