// Stand-in for the asset-store package Easy Grid Builder Pro: a layer of cells on the XZ (or XY) plane.
namespace SoulGames.EasyGridBuilderPro
{
    public class GridXZ
    {
        private readonly GridObjectXZ[,] gridObjects;

        public GridXZ(int width, int length)
        {
            gridObjects = new GridObjectXZ[width, length];
            for (int x = 0; x < width; x++)
            {
                for (int z = 0; z < length; z++)
                {
                    gridObjects[x, z] = new GridObjectXZ();
                }
            }
        }

        public int GetWidth()
        {
            return gridObjects.GetLength(0);
        }

        public int GetLength()
        {
            return gridObjects.GetLength(1);
        }

        public GridObjectXZ GetGridObjectXZ(int x, int z)
        {
            return gridObjects[x, z];
        }

        public GridObjectXZ GetGridObjectXY(int x, int y)
        {
            return gridObjects[x, y];
        }
    }
}
