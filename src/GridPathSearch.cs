/*
 * Finds routes across a grid of passable and blocked cells. GetPath runs a breadth-first search
 * over eight neighbours, storing in visited which step reached each cell, and then walks those
 * steps back from the goal. GetPolyPath reduces that path to waypoints by jumping as far as a
 * clear straight line allows. GetNearestPassable moves a blocked or outside cell to the closest
 * passable one. Each search resets the shared visited array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

internal class GridPathSearch
{
    int width;
    int height;
    bool[,] passable;
    /// <summary>
    /// Zero means not reached; any other value is one plus the dirs row whose step entered the
    /// cell, so direction 0 is not mistaken for unreached.
    /// </summary>
    int[,] visited;
    Queue<Int2DCoords> front;

    public GridPathSearch(bool[,] passable)
    {
        this.passable = passable;
        width = passable.GetLength(0);
        height = passable.GetLength(1);
        visited = new int[width, height];
    }

    static int[,] dirs = {{-1, 0}, {1, 0}, {0, 1}, {0, -1}, {1, 1}, {-1, 1}, {1, -1}, {-1, -1}};

    /// <summary>
    /// Returns the index of the last path cell from offset onward that a straight line from 'from'
    /// can reach. It returns offset - 1 when even path[offset] is blocked.
    /// </summary>
    int FindLongestLine(Int2DCoords from, List<Int2DCoords> path, int offset)
    {
        var i = offset;
        for (; i < path.Count; i++)
        {
            if (!IsInsidePassable(from, path[i]))
                break;
        }
        return i - 1;
    }

    //применяется, когда выходит за борта игрового пространства
    // и надо вернуться внутрь ближайшим проходимым клеточкам
    public Int2DCoords GetNearestPassable(Int2DCoords from)
    {
        if (from.X >= 0 && from.Y >= 0 && from.X < width
            && from.Y < height && passable[from.X, from.Y])
            return from; // and nothing more to do!

        int[,] dirsx2 = {{0, 1}, {1, 0}, {0, -1}, {-1, 0}};
        int x = 0, y = 0;
        for (int r = 1; true; r++)
        {
            // Each ring of radius r starts at its lower-left corner and walks its four sides, 2r
            // cells per side; r = 1 checks the 8 cells around from.
            x = y = -r;
            for (var i = 0; i < 4; ++i)
            {
                var j = 0;
                while (j < 2 * r)
                {
                    var u = from.X + x;
                    var v = from.Y + y;
                    if (u >= 0 && u < width && v >= 0 && v < height
                        && passable[u, v])
                            return new Int2DCoords(u, v);
                    ++j;
                    x += dirsx2[i, 0];
                    y += dirsx2[i, 1];
                }
            }
        }
    }

    public List<Int2DCoords> GetPolyPath(Int2DCoords from, Int2DCoords to)
    {
        var path = new List<Int2DCoords>();
        // An empty list means the goal is reachable in a straight line; null means no route
        // exists.
        if (IsInsidePassable(from, to))
            return path;

        var p = GetPath(from, to);
        if (p == null)
            return null;

        var cur = from;
        var offset = 0;
        // Each round adds the farthest visible path cell as a waypoint. For example, if path
        // indices up to 4 are visible, index 4 is added and the next search starts at 5. The loop
        // stops once the goal is visible, so the goal itself is never added.
        for (;true;)
        {
            var i = FindLongestLine(cur, p, offset);
            if (i == p.Count - 1)
                break;
            cur = p[i];
            path.Add(cur);
            offset = i + 1;
        }
        return path;
    }

    public List<Int2DCoords> GetPath(Int2DCoords from, Int2DCoords to)
    {
        for (int i = 0; i < width; ++i)
            for (int j = 0; j < height; ++j)
                visited[i, j] = 0;
        Int2DCoords cell;

        front = new Queue<Int2DCoords>();
        front.Enqueue(new Int2DCoords(from.X, from.Y));

        do
        {
            cell = front.Dequeue();
            if (cell == to)
                break;
            for (int i = 0; i < dirs.GetLength(0); i++)
            {
                var neigh = new Int2DCoords(cell.X + dirs[i, 0], cell.Y + dirs[i, 1]);
                if (neigh.X < 0 || neigh.X >= width || neigh.Y < 0
                    || neigh.Y >= height || !passable[neigh.X, neigh.Y]
                    || visited[neigh.X, neigh.Y] > 0)
                    continue;

                front.Enqueue(neigh);
                visited[neigh.X, neigh.Y] = i + 1;
            }
        } while (front.Count > 0);

        if (visited[to.X, to.Y] == 0)
            return null;

        var path = new List<Int2DCoords>();
        cell = to;
        do
        {
            path.Add(cell);
            // The stored step is undone; for example, a value of 5 selects dirs row 4, (1, 1), so
            // the previous cell is (x-1, y-1).
            var dir = visited[cell.X, cell.Y] - 1;
            cell = new Int2DCoords(cell.X - dirs[dir, 0], cell.Y - dirs[dir, 1]);
        } while(cell != from);

        path.Reverse();
        return path;
    }

    bool IsInsidePassable(Int2DCoords a, Int2DCoords b)
    {
        var c1 = b.X - a.X;
        var c2 = b.Y - a.Y;
        // Exact diagonals, including a == b, are checked cell by cell.
        if (Math.Abs(c1) == Math.Abs(c2))
        {
            // Bresenham
            var s1 = Math.Sign(c1);
            var s2 = Math.Sign(c2);

            Int2DCoords d = a;
            for (var i = 0; i < Math.Abs(c1) + 1; i++)
            {
                if (!passable[d.X, d.Y])
                    return false;
                d.X += s1;
                d.Y += s2;
            }
            return true;
        }
        else
        {
            Vector2 d1 = new Vector2(a.X + 0.5F, a.Y + 0.5F);
            Vector2 d2 = new Vector2(b.X + 0.5F, b.Y + 0.5F);
            var dx = d2.x - d1.x;
            var dy = d2.y - d1.y;

            var swapped = false;
            // Steep lines are mirrored across x = y so that the loop steps along the longer axis;
            // swapped maps each cell back.
            if (Math.Abs(dx) < Math.Abs(dy)) // смесь линии с прямой под углом, близким к вертикальному
            {
                Useful.Swap(ref d1.x, ref d1.y);
                Useful.Swap(ref d2.x, ref d2.y);
                Useful.Swap(ref dx, ref dy);
                swapped = true;
            }

            if (d2.x < d1.x)
                Useful.Swap(ref d1, ref d2);

            int x1 = (int)d1.x;
            int x2 = (int)d2.x;
            int oldy = (int)d1.y;
            int y2 = (int)d2.y;

            var rasterCoveredCells = new List<Int2DCoords>((x2 - x1 + 1) * 2); // преувеличение =)

            rasterCoveredCells.Add(swapped ? new Int2DCoords(oldy, x1) : new Int2DCoords(x1, oldy));  // первая ячейка (целиком)
            x1 += 1; // first (entire) cell is already handled (possibly)
            int y1 = (int)oldy;

            var m = dy / dx;
            var newy = d1.y + (1 - (d1.x - (int)d1.x)) * m;

            for (var i = x1; i <= x2; i++)
            {
                int oldy2 = (int)newy;
                rasterCoveredCells.Add(swapped ? new Int2DCoords(oldy2, i) : new Int2DCoords(i, oldy2));
                // When the line enters a new row between columns i-1 and i, the cell (i-1, new
                // row) is also covered, so both cells at the crossing are tested.
                if (oldy2 != y1)
                {
                    // если попали в новую строку
                    rasterCoveredCells.Add(swapped ? new Int2DCoords(oldy2, i - 1) : new Int2DCoords(i - 1, oldy2));
                }
                newy += m;
                y1 = oldy2;
            }

            if (y1 != y2)
                rasterCoveredCells.Add(swapped ? new Int2DCoords(y2, x2) : new Int2DCoords(x2, y2));

            return rasterCoveredCells.All(z => passable[z.X, z.Y]);
        }
    }
}
