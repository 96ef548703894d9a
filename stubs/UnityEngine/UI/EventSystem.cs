// Stand-in for UnityEngine.EventSystems.EventSystem: the current event system and its selection; no pointer is over UI.
namespace UnityEngine.EventSystems
{
    /// <summary>
    /// Tracks the enabled event system and its selection; pointers never count as over UI, unlike
    /// Unity.
    /// </summary>
    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; set; }

        public GameObject currentSelectedGameObject { get; private set; }

        public void SetSelectedGameObject(GameObject selected)
        {
            currentSelectedGameObject = selected;
        }

        public bool IsPointerOverGameObject(int pointerId)
        {
            return false;
        }

        protected virtual void OnEnable()
        {
            current = this;
        }

        protected virtual void OnDisable()
        {
            if (current == this)
            {
                current = null;
            }
        }
    }
}
