/*
 * Stores ModelInstance entries keyed by 2D float positions in a serializable sparse grid: a list
 * of rows sorted by x, each holding columns sorted by y. Add, At and RemoveAt find cells with two
 * binary searches. They create or delete rows and columns so the lists stay sorted and no row is
 * left empty, which the enumerator relies on. The cleanup methods prune entries by object or data
 * and re-align coordinates. Enumeration yields KeyValuePair<Vector2, ModelInstance> in x-then-y
 * order.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

[Serializable]
public class ModelMap : IEnumerable
{
    [Serializable]
    private class ModelColumn : IComparable
    {
        public float y;
        public ModelInstance instance;

        public int CompareTo(object obj)
        {
            if (obj == null)
                return 1;

            ModelColumn o = obj as ModelColumn;
            return this.y.CompareTo(o.y);
        }
    }
    [Serializable]
    private class ModelRow : IComparable
    {
        public float x;
        public List<ModelColumn> columns = new List<ModelColumn>();

        public int CompareTo(object obj)
        {
            if (obj == null)
                return 1;

            ModelRow o = obj as ModelRow;
            return this.x.CompareTo(o.x);
        }
    }
    [Serializable]
    public class ModelInstance
    {
        public GameObject obj;
        public string serializedData;
        public byte rotation;
        public bool flipVert = false;
        public bool flipHoriz = false;

        public ModelInstance(GameObject o, string serialized = "")
        {
            obj = o;
            serializedData = serialized;
        }
    }
    /// <summary>
    /// Invariant: rows ascend by x, each row's columns ascend by y, and no row is empty. At, Add
    /// and RemoveAt depend on it.
    /// </summary>
    [SerializeField]
    private List<ModelRow> rows = new List<ModelRow>();

    /// <summary>
    /// Matches exact float values only. After Add(1.5f, 2.5f), At(1.5f, 2.5f) returns the instance,
    /// while At(1.49f, 2.5f) returns null.
    /// </summary>
    public ModelInstance At(float x, float y)
    {
        ModelRow key = new ModelRow() { x = x };
        int foundIndexX = rows.BinarySearch(key);
        if (foundIndexX >= 0)
        {
            ModelColumn colKey = new ModelColumn() { y = y };
            int foundIndexY = rows[foundIndexX].columns.BinarySearch(colKey);
            if (foundIndexY >= 0)
            {
                return rows[foundIndexX].columns[foundIndexY].instance;
            }
        }
        return null;
    }
    public ModelInstance At(Vector2 pos)
    {
        return At(pos.x, pos.y);
    }
    /// <summary>
    /// A negative BinarySearch result is the complement of the insertion point. With rows at x 0.5
    /// and 2.5, adding x 1.5 gives -2, and ~(-2) = 1, so the new row goes between them. An existing
    /// cell's instance is overwritten, so duplicates do not arise here.
    /// </summary>
    public void Add(float x, float y, ModelInstance instance)
    {
        ModelRow key = new ModelRow() { x = x };
        int foundIndex = rows.BinarySearch(key);
        if (foundIndex < 0)
        {
            foundIndex = ~foundIndex;
            rows.Insert(foundIndex, key);
        }
        ModelColumn colKey = new ModelColumn() { y = y };
        int colIndex = rows[foundIndex].columns.BinarySearch(colKey);
        if (colIndex < 0)
        {
            colIndex = ~colIndex;
            rows[foundIndex].columns.Insert(colIndex, colKey);
        }
        rows[foundIndex].columns[colIndex].instance = instance;
    }
    public void Add(Vector2 pos, ModelInstance instance)
    {
        Add(pos.x, pos.y, instance);
    }
    /// <summary>
    /// Removing an absent position does nothing. A row is dropped as soon as its last column goes,
    /// which keeps the no-empty-row invariant.
    /// </summary>
    public void RemoveAt(float x, float y)
    {
        ModelRow key = new ModelRow() { x = x };
        int foundIndex = rows.BinarySearch(key);
        if (foundIndex >= 0)
        {
            ModelColumn colKey = new ModelColumn() { y = y };
            int foundIndexY = rows[foundIndex].columns.BinarySearch(colKey);
            if (foundIndexY >= 0)
            {
                rows[foundIndex].columns.RemoveAt(foundIndexY);
            }

            if (rows[foundIndex].columns.Count == 0)
            {
                rows.RemoveAt(foundIndex);
            }
        }
    }
    public void RemoveAt(Vector2 pos)
    {
        RemoveAt(pos.x, pos.y);
    }
    /// <summary>
    /// Unity's object truth test treats destroyed GameObjects as false, so entries whose object was
    /// deleted are dropped, then any rows left empty.
    /// </summary>
    public void RemoveInvalid()
    {
        foreach (var row in rows)
        {
            row.columns.RemoveAll(column => !column.instance.obj);
        }
        rows.RemoveAll(row => row.columns.Count == 0);
    }
    /// <summary>
    /// Moves each coordinate to the centre of its unit cell, e.g. 2.3 to 2.5 and -0.2 to -0.5.
    /// Floor keeps the sort order, but rows or columns that land on the same value remain separate
    /// entries.
    /// </summary>
    public void ForceSnapToGrid()
    {
        foreach (var row in rows)
        {
            row.x = Mathf.Floor(row.x) + 0.5f;
            foreach (var column in row.columns)
            {
                column.y = Mathf.Floor(column.y) + 0.5f;
            }
        }
    }
    /// <summary>
    /// Drops entries whose serializedData is null or empty, then any rows left empty.
    /// </summary>
    public void RemoveEmpty()
    {
        foreach (var row in rows)
        {
            row.columns.RemoveAll(o => string.IsNullOrEmpty(o.instance.serializedData));
        }
        rows.RemoveAll(o => o.columns.Count == 0);
    }
    public IEnumerator GetEnumerator()
    {
        return new ModelMapEnumerator(this);
    }
    /// <summary>
    /// Walks every row on each read, so the cost grows with the number of rows.
    /// </summary>
    public int Count
    {
        get
        {
            int count = 0;
            foreach (var row in rows)
            {
                count += row.columns.Count;
            }
            return count;
        }
    }
    /// <summary>
    /// posX is the row index and posY the column index, starting one before the first column. Rows
    /// of 2 and 1 columns yield (0,0), (0,1), (1,0); then posX reaches 2 and MoveNext returns
    /// false.
    /// </summary>
    class ModelMapEnumerator : IEnumerator
    {
        private int posX = 0;
        private int posY = -1;
        ModelMap map;

        public ModelMapEnumerator(ModelMap m)
        {
            map = m;
        }
        public bool MoveNext()
        {
            posY++;
            if (posX >= map.rows.Count)
                return false;
            if (posY >= map.rows[posX].columns.Count)
            {
                posX++;
                posY = 0;
            }
            if (posX >= map.rows.Count)
                return false;
            return true;
        }

        public void Reset()
        {
            posX = 0;
            posY = -1;
        }

        public object Current
        {
            // Each read boxes a new KeyValuePair whose key is the row's x and the column's y.
            get 
            {
                return new KeyValuePair<Vector2,ModelInstance>(
                    new Vector2(map.rows[posX].x, map.rows[posX].columns[posY].y),
                    map.rows[posX].columns[posY].instance);
            }
        }
    }
}
