/*
 * Holds a named width-by-height grid of flags. ResizeTo replaces it with a new array of the
 * requested size that keeps the values of overlapping cells and leaves new cells false.
 */
using System;

public class FreeSpaceEditorArea
{
    public FreeSpaceEditorArea(string name, int w, int h)
    {
        Name = name;
        Area = new bool[w, h];
    }

    public string Name { get; set; } 

    public bool[,] Area { get; set; }

    public void ResizeTo(int w, int h)
    {
        bool[,] newArea = new bool[w, h];
        for (int i = 0; i < Math.Min(w, Area.GetLength(0)); i++)
        {
            for (int j = 0; j < Math.Min(h, Area.GetLength(1)); j++)
            {
                newArea[i, j] = Area[i, j];
            }
        }
        Area = newArea;
    }
}
