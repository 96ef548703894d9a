// Stand-in for UnityEngine.UI.Selectable: the base of the clickable UI controls.
namespace UnityEngine.UI
{
    public class Selectable : MonoBehaviour
    {
        public bool interactable = true;
    }
}
