// Stand-in for the asset-store package Easy Grid Builder Pro: the asset that describes a building that takes one cell of a grid:
// its name (saved grids name it) and the prefab that is placed.
using UnityEngine;

namespace SoulGames.EasyGridBuilderPro
{
    public class BuildableGridObjectTypeSO : ScriptableObject
    {
        public string objectName;
        public GameObject prefab;
    }
}
