// Stand-in for the asset-store package Easy Grid Builder Pro: the component of an object placed on a cell's edge.
using UnityEngine;

namespace SoulGames.EasyGridBuilderPro
{
    public class BuildableEdgeObject : MonoBehaviour
    {
        public BuildableEdgeObjectTypeSO buildableEdgeObjectTypeSO;

        public BuildableEdgeObjectTypeSO GetBuildableEdgeObjectTypeSO()
        {
            return buildableEdgeObjectTypeSO;
        }
    }
}
