// Stand-in for the asset-store package Easy Grid Builder Pro: the asset that describes an object placed on the edge of a cell:
// its name (saved grids name it) and the prefab that is placed.
using UnityEngine;

namespace SoulGames.EasyGridBuilderPro
{
    public class BuildableEdgeObjectTypeSO : ScriptableObject
    {
        public string objectName;
        public GameObject prefab;
    }
}
