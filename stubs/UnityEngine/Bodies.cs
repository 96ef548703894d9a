// Stand-in for UnityEngine.Rigidbody, Collider, CharacterController and UnityEngine.AI.NavMeshAgent: state only, no physics world.
namespace UnityEngine
{
    public class Rigidbody : Component
    {
        public Vector3 linearVelocity { get; set; }
        public Vector3 angularVelocity { get; set; }

        // With no physics step, position and rotation move the transform at once.
        public Vector3 position
        {
            get { return transform.position; }
            set { transform.position = value; }
        }

        public Quaternion rotation
        {
            get { return transform.rotation; }
            set { transform.rotation = value; }
        }
    }

    public class Collider : Component
    {
        [SerializeField] private bool m_Enabled = true;

        public bool enabled
        {
            get { return m_Enabled; }
            set { m_Enabled = value; }
        }

        // A unit box around the object, scaled by its local scale.
        public Bounds bounds => new Bounds(transform.position, transform.localScale);
    }

    public class CharacterController : Collider
    {
    }
}

namespace UnityEngine.AI
{
    public class NavMeshAgent : Behaviour
    {
        public bool Warp(Vector3 newPosition)
        {
            transform.position = newPosition;
            return true;
        }
    }
}
