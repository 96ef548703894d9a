// Stand-in for the asset-store package Easy Grid Builder Pro: one cell of an XZ grid, holding the object
// placed on it and the objects on its four edges.
namespace SoulGames.EasyGridBuilderPro
{
    public class GridObjectXZ
    {
        private BuildableGridObject placedObject;
        private BuildableEdgeObject placedDownEdgeObject;
        private BuildableEdgeObject placedLeftEdgeObject;
        private BuildableEdgeObject placedUpEdgeObject;
        private BuildableEdgeObject placedRightEdgeObject;

        public BuildableGridObject GetPlacedObject()
        {
            return placedObject;
        }

        public void SetPlacedObject(BuildableGridObject buildableGridObject)
        {
            placedObject = buildableGridObject;
        }

        public void ClearPlacedObject()
        {
            placedObject = null;
        }

        public BuildableEdgeObject GetPlacedDownEdgeObject()
        {
            return placedDownEdgeObject;
        }

        public void ClearPlacedDownEdgeObject()
        {
            placedDownEdgeObject = null;
        }

        public BuildableEdgeObject GetPlacedLeftEdgeObject()
        {
            return placedLeftEdgeObject;
        }

        public void ClearPlacedLeftEdgeObject()
        {
            placedLeftEdgeObject = null;
        }

        public BuildableEdgeObject GetPlacedUpEdgeObject()
        {
            return placedUpEdgeObject;
        }

        public void ClearPlacedUpEdgeObject()
        {
            placedUpEdgeObject = null;
        }

        public BuildableEdgeObject GetPlacedRightEdgeObject()
        {
            return placedRightEdgeObject;
        }

        public void ClearPlacedRightEdgeObject()
        {
            placedRightEdgeObject = null;
        }
    }
}
