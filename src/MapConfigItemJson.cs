/*
 * Holds one level's map settings in a form that can be written to and read from JSON: the terrain
 * grid is kept as a flat row-major array sized by rowCount and columnCount, next to player setups,
 * offset, timing, mode and naming data. DeserializeData expands the flat array into a fresh
 * two-dimensional grid. UpdateConfig and UpdateConfigWithOriginalIndex flatten such a grid back
 * and overwrite the counts and offset. The get and set methods reach a single cell through the
 * same row-major index.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
public class MapConfigItemJson
{
    [Serializable]
    public class TerrainConfigItem
    {
        public MapTerrainType layerTerrian;
        public bool containsCollect;
        public bool pathNode;
        public int rotateCount;
        /// <summary>
        /// Only UpdateConfigWithOriginalIndex fills these two fields, and JsonIgnore keeps them out
        /// of Newtonsoft JSON, so cells read back from JSON or copied by DeserializeData hold 0.
        /// </summary>
        [JsonIgnore]
        public int oldRowIndex;
        [JsonIgnore]
        public int oldColumnIndex;
    }

    [Serializable]
    public class PlayerConfig
    {
        public int priority;
        public int rowIndex;
        public int columnIndex;
        public Direction preferDirection;
        public Direction goalDirection;
    }


    public List<PlayerConfig> playerConfig;
    /// <summary>
    /// Cell (r, c) sits at r * columnCount + c; with 3 columns, cell (1, 2) is index 5.
    /// </summary>
    public TerrainConfigItem[] mapConfig;
    public int rowCount;
    public int columnCount;
    public Vector3 terrianOffset;
    public float targetTime;
    public GamePlayStateController.GameMode gameMode;
    public string levelName;
    public int levelID;

    /// <summary>
    /// Copies each cell into a new item, so editing the returned grid leaves mapConfig untouched;
    /// an array shorter than rowCount * columnCount throws while indexing.
    /// </summary>
    public void DeserializeData(out TerrainConfigItem[,] data)
    {
        data = new TerrainConfigItem[rowCount, columnCount];
        for (int i = 0; i < rowCount; i++)
        {
            for (int j = 0; j < columnCount; j++)
            {
                int index = i * columnCount + j;
                TerrainConfigItem item = new TerrainConfigItem();
                item.layerTerrian = mapConfig[index].layerTerrian;
                item.containsCollect = mapConfig[index].containsCollect;
                item.pathNode = mapConfig[index].pathNode;
                item.rotateCount = mapConfig[index].rotateCount;

                data[i, j] = item;
            }
        }
    }

    /// <summary>
    /// The grid must be at least maxRowCount by maxColumnCount; a larger grid keeps only its
    /// top-left block, and each copy records the row and column it came from.
    /// </summary>
    public void UpdateConfigWithOriginalIndex(TerrainConfigItem[,] data, int maxRowCount, int maxColumnCount,
    Vector3 offset)
    {
        rowCount = maxRowCount;
        columnCount = maxColumnCount;
        terrianOffset = offset;
        mapConfig = new TerrainConfigItem[maxRowCount * maxColumnCount];
        for (int i = 0; i < maxRowCount; i++)
        {
            for (int j = 0; j < maxColumnCount; j++)
            {
                int index = i * maxColumnCount + j;
                TerrainConfigItem item = new TerrainConfigItem();
                item.layerTerrian = data[i, j].layerTerrian;
                item.containsCollect = data[i, j].containsCollect;
                item.pathNode = data[i, j].pathNode;
                item.oldColumnIndex = j;
                item.oldRowIndex = i;
                item.rotateCount = data[i, j].rotateCount;
                mapConfig[index] = item;
            }
        }
    }

    /// <summary>
    /// Same flattening as UpdateConfigWithOriginalIndex, but oldRowIndex and oldColumnIndex stay 0.
    /// </summary>
    public void UpdateConfig(TerrainConfigItem[,] data, int maxRowCount, int maxColumnCount,
    Vector3 offset)
    {
        rowCount = maxRowCount;
        columnCount = maxColumnCount;
        terrianOffset = offset;
        mapConfig = new TerrainConfigItem[maxRowCount * maxColumnCount];
        for (int i = 0; i < maxRowCount; i++)
        {
            for (int j = 0; j < maxColumnCount; j++)
            {
                int index = i * maxColumnCount + j;
                TerrainConfigItem item = new TerrainConfigItem();
                item.layerTerrian = data[i, j].layerTerrian;
                item.containsCollect = data[i, j].containsCollect;
                item.pathNode = data[i, j].pathNode;
                item.rotateCount = data[i,j].rotateCount;
                mapConfig[index] = item;
            }
        }
    }

    /// <summary>
    /// Stores the given item itself rather than a copy; the second check catches an array shorter
    /// than the counts claim.
    /// </summary>
    public void UpdateConfigDataByIndex(int rowIndex, int columnIndex, TerrainConfigItem data)
    {
        if (rowIndex >= rowCount || columnIndex >= columnCount)
        {
            throw new ArgumentOutOfRangeException();
        }
        int index = rowIndex * columnCount + columnIndex;
        if (index >= mapConfig.Length)
        {
            throw new ArgumentOutOfRangeException();
        }
        mapConfig[index] = data;
    }

    /// <summary>
    /// Returns the stored instance, so changes made through it alter mapConfig directly.
    /// </summary>
    public TerrainConfigItem GetConfigDataByIndex(int rowIndex, int columnIndex)
    {
        if (rowIndex >= rowCount || columnIndex >= columnCount)
        {
            throw new ArgumentOutOfRangeException();
        }
        int index = rowIndex * columnCount + columnIndex;
        if (index >= mapConfig.Length)
        {
            throw new ArgumentOutOfRangeException();
        }
        return mapConfig[index];
    }

    public string sceneName;
    public StepRecord[] stepRecord; 
    public PathNode[] pathNodes;
}

public class StepRecord
{
    public IntIndexVector2 start;
    public IntIndexVector2 target;
    public bool isRotate;
}
