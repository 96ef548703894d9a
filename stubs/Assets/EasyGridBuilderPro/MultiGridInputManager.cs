// Stand-in for the asset-store package Easy Grid Builder Pro: the input side of the grids; after building it
// drops the buildable chosen on every grid.
using UnityEngine;

namespace SoulGames.EasyGridBuilderPro
{
    public class MultiGridInputManager : MonoBehaviour
    {
        public static MultiGridInputManager Instance { get; private set; }

        private void Awake()
        {
            Instance = this;
        }

        public void ResetGridsAfterBuilding()
        {
            foreach (EasyGridBuilderPro grid in MultiGridManager.Instance.easyGridBuilderProList)
            {
                grid.SetGridModeReset();
            }
        }
    }
}
