/*
 * Stores a walkable area as a grid of booleans and keeps a running count of passable cells through
 * the indexer. It can turn the grid into a list of passable coordinates, used by Save and exposed
 * as PassablePoints. Save writes type tag 0, the name, the count and the cell coordinates. Load
 * starts at the name and marks each cell through the indexer so the count stays in step. FillGrid
 * copies the grid onto editor cells, and Clear resets every cell.
 */
using System;
using System.Collections.Generic;
using System.IO;

public class FreeSpaceAreaPathing : FreeSpacePathing
{
    bool[,] area;

    public FreeSpaceAreaPathing(int w, int h) : base(null)
    {
        area = new bool[w, h];
    }

    public FreeSpaceAreaPathing(string name, int w, int h) : base(name)
    {
        area = new bool[w, h];
    }


    public int PassableCount { get; private set; }

    public List<Int2DCoords> PassablePoints { get; private set; }

    public bool this[int x, int y]
    {
        get { return area[x, y]; }
        set
        {
            // The count changes only when a cell actually flips, so writing a cell's current value
            // leaves PassableCount unchanged.
            if (area[x, y] != value)
            {
                area[x, y] = value;
                PassableCount += value ? 1 : -1;
            }
        }
    }

    /// <summary>
    /// Copies the overlap of the old and new sizes. For example, 10x10 resized to 5x20 keeps x 0-4
    /// and y 0-9; cells outside the old grid start impassable.
    /// </summary>
    public void ResizeTo(int w, int h)
    {
        bool[,] newArea = new bool[w, h];
        for (int x = 0; x < Math.Min(w, area.GetLength(0)); x++)
        {
            for (int y = 0; y < Math.Min(h, area.GetLength(1)); y++)
            {
                newArea[x, y] = area[x, y];
            }
        }
        area = newArea;
    }


    /// <summary>
    /// PassablePoints is null until this runs, and it is a snapshot: later writes through the
    /// indexer do not update it.
    /// </summary>
    public void CalculatePoints()
    {
        PassablePoints = new List<Int2DCoords>();
        for (int x = 0; x < area.GetLength(0); x++)
        {
            for (int y = 0; y < area.GetLength(1); y++)
            {
                if (area[x, y])
                {
                    PassablePoints.Add(new Int2DCoords(x, y));
                }
            }
        }
    }

    /// <summary>
    /// Returns the live array, not a copy; writes made through it bypass the PassableCount
    /// bookkeeping in the indexer.
    /// </summary>
    public bool[,] GetPassableArray()
    {
        return area;
    }

    public override void Save(BinaryWriter writer)
    {
        writer.Write(0);
        writer.Write(Name);

        CalculatePoints();
        List<Int2DCoords> points = PassablePoints;

        writer.Write(points.Count);

        for (int i = 0; i < points.Count; i++) {
            writer.Write(points[i].X);
            writer.Write(points[i].Y);
        }
    }

    public override void Load(BinaryReader reader)
    {
        Name = reader.ReadString();
        int count = reader.ReadInt32();
        for (int i = 0; i < count; i++) {
            // Arguments are evaluated left to right, so the first integer read is X and the second
            // is Y, matching the order Save writes.
            this[reader.ReadInt32(), reader.ReadInt32()] = true;
        }
    }

    public override void FillGrid(FreeSpaceEditorCell[,] grid)
    {
        for (int x = 0; x < area.GetLength(0); x++) {
            for (int y = 0; y < area.GetLength(1); y++) {
                // The grid must be at least as large as the area in both dimensions.
                grid[x, y].IsEnabled = this[x, y];
            }
        }
    }

    public override void Clear()
    {
        for (int x = 0; x < area.GetLength(0); x++) {
            for (int y = 0; y < area.GetLength(1); y++) {
                this[x, y] = false;
            }
        }
    }
}
