// Stand-in for the asset-store package Easy Grid Builder Pro: a grid of cells on the XZ (or XY) plane. A shop button
// chooses a buildable, TriggerBuildablePlacementUI places it in the first free cell and SetGridModeReset drops
// the choice; with enableSaveAndLoad the placed objects are written to and read back from a file named by
// uniqueSaveName.
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace SoulGames.EasyGridBuilderPro
{
    public class EasyGridBuilderPro : MonoBehaviour
    {
        [Header("Grid")]
        public GridEditorMode gridEditorMode = GridEditorMode.GridLite;
        public GridAxis gridAxis = GridAxis.XZ;
        public int gridWidth = 10;
        public int gridLength = 10;
        public float cellSize = 10f;

        [Header("Buildables")]
        public List<BuildableGridObjectTypeSO> buildableGridObjectTypeSOList = new List<BuildableGridObjectTypeSO>();

        [Header("Save and Load")]
        public bool enableSaveAndLoad = true;
        public string uniqueSaveName = "EasyGridBuilderPro_";

        // GridLite keeps its one layer in gridXZ, GridPro its layers in gridXZList (gridXY and gridXYList on
        // the XY axis); this grid has one layer, held by both.
        private GridXZ gridXZ;
        private List<GridXZ> gridXZList = new List<GridXZ>();
        private GridXZ gridXY;
        private List<GridXZ> gridXYList = new List<GridXZ>();
        private GridXZ layer;
        private List<Transform> builtBuildableFreeObjectList = new List<Transform>();

        private BuildableGridObjectTypeSO activeBuildable;

        private string SavePath => Path.Combine(Application.persistentDataPath, uniqueSaveName + ".json");

        private void Awake()
        {
            if (gridEditorMode == GridEditorMode.None)
            {
                return;
            }

            layer = new GridXZ(gridWidth, gridLength);
            if (gridAxis == GridAxis.XZ)
            {
                gridXZ = layer;
                gridXZList.Add(layer);
            }
            else
            {
                gridXY = layer;
                gridXYList.Add(layer);
            }
        }

        /// <summary>
        /// Chooses the buildable that the next TriggerBuildablePlacementUI places (a shop button calls this).
        /// </summary>
        public void SelectBuildable(BuildableGridObjectTypeSO buildable)
        {
            activeBuildable = buildable;
        }

        public void TriggerBuildablePlacementUI()
        {
            if (activeBuildable == null)
            {
                return;
            }

            for (int z = 0; z < layer.GetLength(); z++)
            {
                for (int x = 0; x < layer.GetWidth(); x++)
                {
                    if (layer.GetGridObjectXZ(x, z).GetPlacedObject() == null)
                    {
                        Place(activeBuildable, x, z, 0);
                        return;
                    }
                }
            }
        }

        public void SetGridModeReset()
        {
            activeBuildable = null;
        }

        public void TriggerGridSave()
        {
            if (!enableSaveAndLoad)
            {
                return;
            }

            GridSaveData data = new GridSaveData();
            for (int x = 0; x < layer.GetWidth(); x++)
            {
                for (int z = 0; z < layer.GetLength(); z++)
                {
                    BuildableGridObject placed = layer.GetGridObjectXZ(x, z).GetPlacedObject();
                    if (placed != null)
                    {
                        data.placedObjects.Add(placed.GetSaveObject());
                    }
                }
            }

            File.WriteAllText(SavePath, JsonUtility.ToJson(data, true));
        }

        /// <summary>
        /// Places each saved object again; a cell that already holds an object keeps it.
        /// </summary>
        public void TriggerGridLoad()
        {
            if (!enableSaveAndLoad || !File.Exists(SavePath))
            {
                return;
            }

            GridSaveData data = JsonUtility.FromJson<GridSaveData>(File.ReadAllText(SavePath));
            foreach (BuildableGridObjectSaveObject saved in data.placedObjects)
            {
                BuildableGridObjectTypeSO buildable = buildableGridObjectTypeSOList.Find(b => b.objectName == saved.objectName);
                if (buildable != null && layer.GetGridObjectXZ(saved.x, saved.z).GetPlacedObject() == null)
                {
                    Place(buildable, saved.x, saved.z, saved.rotation);
                }
            }
        }

        private void Place(BuildableGridObjectTypeSO buildable, int x, int z, int rotation)
        {
            // The object stands in the middle of its cell, counted from the grid's position.
            Vector3 position = transform.position + new Vector3((x + 0.5f) * cellSize, 0f, (z + 0.5f) * cellSize);
            GameObject placed = Instantiate(buildable.prefab, position, Quaternion.Euler(0f, rotation, 0f), transform);
            BuildableGridObject gridObject = placed.AddComponent<BuildableGridObject>();
            gridObject.Setup(buildable, x, z);
            layer.GetGridObjectXZ(x, z).SetPlacedObject(gridObject);
        }
    }
}
