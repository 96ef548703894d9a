// Stand-in for the asset-store package Easy Grid Builder Pro: what TriggerGridSave writes for a grid,
// one entry per placed object (which buildable, which cell, which rotation).
using System;
using System.Collections.Generic;

namespace SoulGames.EasyGridBuilderPro
{
    [Serializable]
    public class GridSaveData
    {
        public List<BuildableGridObjectSaveObject> placedObjects = new List<BuildableGridObjectSaveObject>();
    }

    [Serializable]
    public class BuildableGridObjectSaveObject
    {
        public string objectName;
        public int x;
        public int z;
        public int rotation;
    }
}
