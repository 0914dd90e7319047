/*
 * Holds an ordered list of patrol points and exposes it read-only. Save writes type tag 1, then
 * the name, count and coordinates. FillGrid marks each point's editor cell and numbers it from 1
 * in list order.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Collections.ObjectModel;

public class FreeSpacePatrolPathing : FreeSpacePathing
{
    List<Int2DCoords> points = new List<Int2DCoords>();

    public FreeSpacePatrolPathing() : base(null) { }
    public FreeSpacePatrolPathing(string name) : base(name) {}

    public int Count
    {
        get
        {
            return points.Count;
        }
    }

    public ReadOnlyCollection<Int2DCoords> Points
    {
        get
        {
            // AsReadOnly wraps the list rather than copying it, so the view reflects later
            // AddPoint and Clear calls.
            return points.AsReadOnly();
        }
    }

    public void AddPoint(Int2DCoords p)
    {
        points.Add(p);
    }

    public override void Clear()
    {
        points.Clear();
    }

    public override void FillGrid(FreeSpaceEditorCell[,] grid)
    {
        for(int i = 0; i < points.Count; i++) {
            grid[points[i].X, points[i].Y].IsEnabled = true;
            // A point listed twice keeps the higher number, because later entries overwrite
            // earlier ones.
            grid[points[i].X, points[i].Y].Number = i + 1;
        }
    }
    
    public override void Save(BinaryWriter writer)
    {
        writer.Write(1);
        writer.Write(Name);
        writer.Write(points.Count);
        for(int i = 0; i < points.Count; i++) {
            writer.Write(points[i].X);
            writer.Write(points[i].Y);
        }
    }

    public override void Load(BinaryReader reader)
    {
        // Appends to any points already held, so call Clear first when reloading into a used
        // instance.
        Name = reader.ReadString();
        int count = reader.ReadInt32();
        for(int i = 0; i < count; i++) {
            points.Add(new Int2DCoords(reader.ReadInt32(), reader.ReadInt32()));
        }
    }
}
