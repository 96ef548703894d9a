// Stand-in for the asset-store package Easy Grid Builder Pro: the component of an object placed freely.
using UnityEngine;

namespace SoulGames.EasyGridBuilderPro
{
    public class BuildableFreeObject : MonoBehaviour
    {
        public BuildableFreeObjectTypeSO buildableFreeObjectTypeSO;

        public BuildableFreeObjectTypeSO GetBuildableFreeObjectTypeSO()
        {
            return buildableFreeObjectTypeSO;
        }
    }
}
