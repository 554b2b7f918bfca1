/*
 * Holds a level's terrain grid in a ScriptableObject as a flat row-major array, together with
 * player spawn entries, grid size, offset, target time, game mode and level and scene identifiers.
 * DeserializeData and UpdateConfig convert between the flat array and a two-dimensional [row,
 * column] array, copying each cell's terrain into a new TerrainConfigItem. The index accessors
 * read or replace single cells in place.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
public class MapConfigItem : ScriptableObject {
    public List<PlayerConfig> playerConfig;

    public TerrainConfigItem[] mapConfig;
    public int rowCount;
    public int columnCount;
    public Vector3 terrianOffset;

    public float targetTime;
    public GamePlayStateController.GameMode gameMode;

    public string levelName;

    public int levelID;
    public string sceneName;

    [Serializable]
    public class TerrainConfigItem {
        public MapTerrainType layerTerrian;
    }

    [Serializable]
    public class PlayerConfig {
        public int priority;
        public int rowIndex;
        public int columnIndex;
        public Direction preferDirection;
    }

    /// <summary>
    /// Cell [a, b] comes from element a * columnCount + b. For example, with 4 columns, [2, 1] is
    /// element 9. mapConfig must hold at least rowCount * columnCount entries.
    /// </summary>
    public void DeserializeData(
        out TerrainConfigItem[,] data) {
        data = new TerrainConfigItem[rowCount, columnCount];
        for (var a = 0; a < rowCount; a++) {
            for (var b = 0; b < columnCount; b++) {
                var index = a * columnCount + b;
                var tempData = new TerrainConfigItem();
                tempData.layerTerrian = mapConfig[index].layerTerrian;
                data[a, b] = tempData;
            }
        }
    }

    /// <summary>
    /// Replaces the size, the offset and the whole array. data must be at least maxRowCount by
    /// maxColumnCount.
    /// </summary>
    public void UpdateConfig(TerrainConfigItem[,] data,
        int maxRowCount, int maxColumnCount, Vector3 offset) {
        rowCount = maxRowCount;
        columnCount = maxColumnCount;
        terrianOffset = offset;
        mapConfig = new TerrainConfigItem[maxRowCount * maxColumnCount];
        for (var a = 0; a < maxRowCount; a++) {
            for (var b = 0; b < maxColumnCount; b++) {
                var index = a * maxColumnCount + b;
                var tempData = new TerrainConfigItem();
                tempData.layerTerrian = data[a, b].layerTerrian;
                mapConfig[index] = tempData;
            }
        }
    }

    /// <summary>
    /// Throws ArgumentOutOfRangeException when the row or column reaches the grid size, or when the
    /// flat index lies past the array. The given item itself is stored.
    /// </summary>
    public void UpdateConfigDataByIndex(int rowIndex,
        int columnIndex, TerrainConfigItem data) {
        if (rowIndex >= rowCount || columnIndex >= columnCount) {
            throw new ArgumentOutOfRangeException();
        }
        var index = rowIndex * columnCount + columnIndex;
        if (index >= mapConfig.Length) {
            throw new ArgumentOutOfRangeException();
        }
        mapConfig[index] = data;
    }

    /// <summary>
    /// Returns the stored cell object itself, so changing it changes the asset's data.
    /// </summary>
    public TerrainConfigItem GetConfigDataByIndex(int rowIndex,
        int columnIndex) {
        if (rowIndex >= rowCount || columnIndex >= columnCount) {
            throw new ArgumentOutOfRangeException();
        }
        var index = rowIndex * columnCount + columnIndex;
        if (index >= mapConfig.Length) {
            throw new ArgumentOutOfRangeException();
        }
        return mapConfig[index];
    }
}
