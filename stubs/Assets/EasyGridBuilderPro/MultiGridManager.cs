// Stand-in for the asset-store package Easy Grid Builder Pro: the scene's list of grids (the scene fills it)
// and the grid that building goes to (the scene sets it).
using System.Collections.Generic;
using UnityEngine;

namespace SoulGames.EasyGridBuilderPro
{
    public class MultiGridManager : MonoBehaviour
    {
        public static MultiGridManager Instance { get; private set; }

        [Header("Grids")]
        public List<EasyGridBuilderPro> easyGridBuilderProList = new List<EasyGridBuilderPro>();
        public EasyGridBuilderPro activeGridSystem;

        private void Awake()
        {
            Instance = this;
        }
    }
}
