// Stand-in for the asset-store package Easy Grid Builder Pro: the component that a grid adds to each object
// it places on a cell; it knows its buildable and its cell and gives what a grid save keeps of it.
using UnityEngine;

namespace SoulGames.EasyGridBuilderPro
{
    public class BuildableGridObject : MonoBehaviour
    {
        private BuildableGridObjectTypeSO buildableGridObjectTypeSO;
        private int cellX;
        private int cellZ;

        internal void Setup(BuildableGridObjectTypeSO typeSO, int x, int z)
        {
            buildableGridObjectTypeSO = typeSO;
            cellX = x;
            cellZ = z;
        }

        public BuildableGridObjectTypeSO GetBuildableGridObjectTypeSO()
        {
            return buildableGridObjectTypeSO;
        }

        public BuildableGridObjectSaveObject GetSaveObject()
        {
            return new BuildableGridObjectSaveObject
            {
                objectName = buildableGridObjectTypeSO.objectName,
                x = cellX,
                z = cellZ,
                rotation = Mathf.RoundToInt(transform.eulerAngles.y)
            };
        }
    }
}
