// Stand-in for the asset-store package Easy Grid Builder Pro: the asset that describes an object placed freely, off the cells:
// its name (saved grids name it) and the prefab that is placed.
using UnityEngine;

namespace SoulGames.EasyGridBuilderPro
{
    public class BuildableFreeObjectTypeSO : ScriptableObject
    {
        public string objectName;
        public GameObject prefab;
    }
}
