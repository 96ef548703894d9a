// Stand-in for the asset-store package Easy Grid Builder Pro: remembers the placed object that was chosen last.
using UnityEngine;

namespace SoulGames.EasyGridBuilderPro
{
    public class GridObjectSelector : MonoBehaviour
    {
        public GameObject selectedObject { get; private set; }

        /// <summary>
        /// Chooses a placed object (what a tap on it does).
        /// </summary>
        public void Select(GameObject placedObject)
        {
            selectedObject = placedObject;
        }

        public void SetGridModeReset()
        {
            selectedObject = null;
        }
    }
}
