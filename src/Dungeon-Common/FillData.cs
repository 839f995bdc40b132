/*
 * Describes tile-fill rules. Each FillMap pairs a 3x3 neighbour pattern of empty, something or
 * dontcare cells with a list of weighted objects. Its clone methods derive rotated and mirrored
 * copies of a pattern.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class FillData : MonoBehaviour {
    [Serializable]
    public class ObjectListElement
    {
        public GameObject obj;
        public float probability = 1.0f;
    }
    public enum DataType
    {
        empty,
        something,
        dontcare,
    }
    [Serializable]
    public class FillMap
    {
        public byte rotation;
        public bool flippedHoriz;
        public bool flippedVert;
        public List<ObjectListElement> objects = new List<ObjectListElement>();

        /// <summary>
        /// Row-major 3x3 grid indexed by x + y * fillDataSize, so (1,1), index 4, is the centre.
        /// Its length must equal fillDataSize squared.
        /// </summary>
        public DataType[] neighbors = new DataType[9];
        public bool[] rotates = new bool[3];
        public bool[] flipHoriz = new bool[4];
        public bool[] flipVert = new bool[4];

        public DataType GetNeighbor(int x, int y)
        {
            return neighbors[x + y * fillDataSize];
        }
        public void SetNeighbor(int x, int y, DataType t)
        {
            neighbors[x + y * fillDataSize] = t;
        }
        /// <summary>
        /// Cell (x, y) moves to (y, 2 - x), e.g. (0,0) to (0,2) and (2,0) to (0,0). The objects
        /// list is shared with the source, not copied. The rotation and flip fields and the arrays
        /// keep their defaults.
        /// </summary>
        public FillMap CloneRotate90()
        {
            var clone = new FillData.FillMap();
            clone.objects = objects;
            for (int y = 0; y < fillDataSize; y++)
            {
                for (int x = 0; x < fillDataSize; x++)
                {
                    clone.SetNeighbor(y, (2 - x), GetNeighbor(x, y));
                }
            }
            return clone;
        }
        /// <summary>
        /// Reverses the rows: the source's y = 0 row becomes the clone's y = 2 row.
        /// </summary>
        public FillMap CloneFlipHoriz()
        {
            var clone = new FillData.FillMap();
            clone.objects = objects;
            for (int y = 0; y < fillDataSize; y++)
            {
                for (int x = 0; x < fillDataSize; x++)
                {
                    clone.SetNeighbor(x, y, GetNeighbor(x, fillDataSize - y - 1));
                }
            }
            return clone;
        }
        /// <summary>
        /// Reverses the columns: source x = 0 becomes clone x = 2.
        /// </summary>
        public FillMap CloneFlipVert()
        {
            var clone = new FillData.FillMap();
            clone.objects = objects;
            for (int y = 0; y < fillDataSize; y++)
            {
                for (int x = 0; x < fillDataSize; x++)
                {
                    clone.SetNeighbor(x, y, GetNeighbor(fillDataSize - x - 1, y));
                }
            }
            return clone;
        }
    }
    public GameObject defaultObject;
    public List<FillMap> fillMaps = new List<FillMap>();
    public const int fillDataSize = 3;
}
