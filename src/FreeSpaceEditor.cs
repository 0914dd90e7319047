/*
 * Runs an in-scene grid editor for free-space levels: CreateNew or Load sizes a cell grid from
 * Bounds and CellSize, then builds one cell object per slot and a square brush. Update turns mouse
 * input on the ground plane into painted cells or numbered patrol points, stored in the current
 * area. Areas is the shared store keyed by name; selecting an index loads one area into the visual
 * grid, and switching patrol mode replaces that area with an empty one of the other kind. Level
 * points are gathered from parsed game data and placed by clicking. SaveError should pass before
 * Save writes bounds, areas and points to a binary stream, which Load reads back in the same
 * order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using System.IO;
using Newtonsoft.Json.Linq;
using Data;

public class FreeSpaceEditor : MonoBehaviour
{
    /// <summary>
    /// Screen-space spacing that AdjustGridGaps converts to world units and trims from each cell's
    /// scale.
    /// </summary>
    private const float Gap = 2;

    /// <summary>
    /// World height of the brush, above the grid cells at y 0, so the brush draws over them.
    /// </summary>
    private const float BrushY = 1;

    /// <summary>
    /// Instance set in Start and cleared in OnDestroy, so it is null before Start runs and after
    /// the editor is destroyed.
    /// </summary>
    public static FreeSpaceEditor S;

    public bool IsLoaded { get; private set; }

    /// <summary>
    /// World size of one square cell; together with Bounds it fixes the grid's column and row
    /// counts in CreateGrid.
    /// </summary>
    public float CellSize;
    /// <summary>
    /// Position in the name-sorted list of Areas keys, or -1 when no area is selected.
    /// </summary>
    private int selectedAreaIndex = 0;
    private int selectedLevelPointIndex = 0;

    #region Bounds

    /// <summary>
    /// Editable region on the ground plane: its x maps to world x and its y to world z, and the
    /// grid starts at its min corner.
    /// </summary>
    public Rect Bounds;

    #endregion

    #region Grid and Brush

    /// <summary>
    /// Grid column and row counts, set by CreateGrid as the number of whole cells that fit inside
    /// Bounds.
    /// </summary>
    private int width;
    private int height;

    private GameObject gridRoot;
    private GameObject brushRoot;
    /// <summary>
    /// Cell components indexed [column, row], matching the coordinates stored in areas.
    /// </summary>
    private FreeSpaceEditorCell[,] grid;
    /// <summary>
    /// A brushSize by brushSize square of cell objects, rebuilt whenever the size or eraser mode
    /// changes.
    /// </summary>
    private GameObject[,] brush;

    private int brushSize;
    private Int2DCoords currentBrushPosition;
    /// <summary>
    /// Brush cell from the previous frame; painting draws a line from here to the current cell, so
    /// fast drags leave no gaps.
    /// </summary>
    private Int2DCoords? oldBrushPosition;
    private bool isEraser;

    private bool isPatrolling;
    /// <summary>
    /// Number given to the next patrol point; it starts at 1 and continues from the stored point
    /// count when a patrol area is loaded.
    /// </summary>
    private int patrolNumber;

    private List<Int2DCoords> showPath;

    /// <summary>
    /// The brush is rebuilt only on a real change, so assigning the same size again does nothing.
    /// </summary>
    public int BrushSize
    {
        get { return brushSize; }
        set
        {
            if (brushSize != value)
            {
                brushSize = value;
                CreateBrush();
            }
        }
    }

    public bool IsEraser
    {
        get { return isEraser; }
        set
        {
            if (isEraser != value)
            {
                isEraser = value;
                CreateBrush();
            }
        }
    }

    /// <summary>
    /// Switching mode discards the current area's contents: the area is replaced under the same
    /// name by an empty area of the other kind, and the grid is cleared. CurrentArea must be set
    /// before this changes. Patrol mode forces a one-cell, non-erasing brush and restarts numbering
    /// at 1.
    /// </summary>
    public bool IsPatrolling
    {
        get { return isPatrolling; }
        set
        {
            if (isPatrolling != value)
            {
                isPatrolling = value;
                ClearGrid();
                if (isPatrolling)
                {
                    BrushSize = 1;
                    IsEraser = false;
                    patrolNumber = 1;
                    var patroll = new FreeSpacePatrolPathing(CurrentArea.Name);
                    Areas[CurrentArea.Name] = patroll;
                    CurrentArea = patroll;
                }
                else
                {
                    var nonPatroll = new FreeSpaceAreaPathing(CurrentArea.Name, width, height);
                    Areas[CurrentArea.Name] = nonPatroll;
                    CurrentArea = nonPatroll;
                }
            }
        }
    }

    #endregion

    #region Areas

    /// <summary>
    /// All areas keyed by their unique name; Save writes them in enumeration order, while selection
    /// indexes the names sorted.
    /// </summary>
    public Dictionary<string, FreeSpacePathing> Areas = new Dictionary<string, FreeSpacePathing>();

    public FreeSpacePathing CurrentArea { get; private set; }

    public bool UINeedsRepaint { get; set; }

    /// <summary>
    /// Setting a new index loads that area into the grid; LoadArea treats -1 as no selection.
    /// </summary>
    public int SelectedAreaIndex
    {
        get { return selectedAreaIndex; }
        set
        {
            if (selectedAreaIndex != value)
            {
                selectedAreaIndex = value;
                LoadArea();
            }
        }
    }

    #endregion

    #region Level Points

    /// <summary>
    /// While true, Update hides the brush, and the next left click places the selected level point
    /// instead of painting.
    /// </summary>
    public bool IsSettingPoint { get; set; }

    /// <summary>
    /// Picking another point cancels any placement in progress.
    /// </summary>
    public int SelectedLevelPointIndex
    {
        get { return selectedLevelPointIndex; }
        set
        {
            if (selectedLevelPointIndex != value)
            {
                selectedLevelPointIndex = value;
                IsSettingPoint = false;
            }
        }
    }

    /// <summary>
    /// Player spawn sits at index 0, followed by the level's planets, stations and space objects
    /// sorted by name; rebuilt by LoadPointsList.
    /// </summary>
    public FreeSpaceEditorLevelPoint[] LevelPoints { get; private set; }

    private Texture pointTexture;

    private const float LevelPointsSize = 10;

    #endregion

    /// <summary>
    /// Creates the empty parents for grid and brush cells under this object; CreateGrid and
    /// CreateBrush depend on them, so they must run after Start.
    /// </summary>
    void Start()
    {
        S = this;
        gridRoot = new GameObject();
        gridRoot.name = "Grid";
        gridRoot.transform.parent = gameObject.transform;
        brushRoot = new GameObject();
        brushRoot.name = "Brush";
        brushRoot.transform.parent = gameObject.transform;
        pointTexture = (Texture)Resources.Load("Materials/white_circle", typeof(Texture));
    }

    /// <summary>
    /// Each frame projects the mouse onto the y = 0 plane, positions the brush there and applies
    /// clicks or drags to the grid and the current area.
    /// </summary>
    void Update()
    {
        Ray mouseRay = Camera.main.ScreenPointToRay(CustomInput.mousePosition);
        Vector2 mousePlanePos = Useful.ToGamePlane(Useful.RayPlaneIntersection(new Plane(new Vector3(0, 1, 0), new Vector3(0, 0, 0)), mouseRay));
        // Without a grid or an area there is nothing to paint; while a point is being set, the
        // press moves the point and the release ends placement.
        if (grid == null || CurrentArea == null || IsSettingPoint)
        {
            brushRoot.SetActiveRecursively(false);
            if (IsSettingPoint)
            {
                if (CustomInput.GetMouseButtonDown(0)) LevelPoints[selectedLevelPointIndex].Position = mousePlanePos;
                else if (CustomInput.GetMouseButtonUp(0))
                {
                    IsSettingPoint = false;
                    UINeedsRepaint = true;
                }
            }
            return;
        }
        // Reactivates every brush cell, including those hidden last frame; cells outside the grid
        // are hidden again below.
        brushRoot.SetActiveRecursively(true);

        // Shifts the cursor back by half the brush extent and into grid-local coordinates, so the
        // brush is centered on it. With CellSize 100, brush size 3, Bounds.xMin -2000 and cursor x
        // 50: 50 - 100 + 2000 = 1950, and floor(19.5) gives column 19. Its center is -50, so the
        // three brush cells span -100 to 200 and the middle one holds the cursor.
        Vector2 posDelta = mousePlanePos - new Vector2((brushSize - 1) * CellSize, (brushSize - 1) * CellSize)/2 - new Vector2(Bounds.xMin, Bounds.yMin);

        int brushPosGridX = (int)Mathf.Floor(posDelta.x / CellSize);
        int brushPosGridY = (int)Mathf.Floor(posDelta.y / CellSize);
        // The root sits at the center of the brush's first cell, and brush cells are laid out from
        // it in CellSize steps.
        brushRoot.transform.position = new Vector3(Bounds.xMin + brushPosGridX * CellSize + CellSize / 2, BrushY, Bounds.yMin + brushPosGridY * CellSize + CellSize / 2);

        for (int i = 0; i < brushSize; i++)
        {
            for (int j = 0; j < brushSize; j++)
            {
                if (brushPosGridX + i >= width || brushPosGridX + i < 0 || brushPosGridY + j >= height || brushPosGridY + j < 0)
                {
                    brush[i, j].active = false;
                }
            }
        }

        currentBrushPosition = new Int2DCoords(brushPosGridX, brushPosGridY);

        // On press the stroke starts at the current cell, so a single click paints just the brush
        // footprint.
        if (CustomInput.GetMouseButtonDown(0))
        {
            oldBrushPosition = currentBrushPosition;
            // A patrol point is added once per click, only inside the grid and only on a cell not
            // already holding a point. Its number is shown on the cell, and the coordinate is
            // appended to the patrol area.
            if (IsPatrolling)
            {
                if (currentBrushPosition.X >= 0 && currentBrushPosition.X < width &&
                currentBrushPosition.Y >= 0 && currentBrushPosition.Y < height)
                {
                    if (!(bool)grid[currentBrushPosition.X, currentBrushPosition.Y].IsEnabled)
                    {
                        grid[currentBrushPosition.X, currentBrushPosition.Y].IsEnabled = true;
                        grid[currentBrushPosition.X, currentBrushPosition.Y].Number = patrolNumber++;
                        ((FreeSpacePatrolPathing)CurrentArea).AddPoint(new Int2DCoords(currentBrushPosition.X, currentBrushPosition.Y));
                    }
                }
            }
        }

        if (CustomInput.GetMouseButton(0))
        {
            // While the button is held, every cell on the line from last frame's position to this
            // one is stamped with the brush square. The same value goes to the visual cell and the
            // area data: true when painting, false when erasing. Cells of the square outside the
            // grid are skipped.
            if (oldBrushPosition != null && !IsPatrolling)
            {
                var line = GetLine(oldBrushPosition.Value, currentBrushPosition);
                foreach (var item in line)
                {
                    for (int i = 0; i < brushSize; i++)
                    {
                        for (int j = 0; j < brushSize; j++)
                        {
                            if (item.X + i < width && item.X + i >= 0 && item.Y + j < height && item.Y + j >= 0)
                            {
                                grid[item.X + i, item.Y + j].IsEnabled = ((FreeSpaceAreaPathing)CurrentArea)[item.X + i, item.Y + j] = !IsEraser;
                            }
                        }
                    }
                }
            }
        }

        // Q toggles the eraser, and W and E shrink or grow the brush within 1 to 10; these keys
        // stay off in patrol mode, which needs a one-cell brush.
        if (!IsPatrolling)
        {
            if (CustomInput.GetKeyDown(KeyCode.Q))
            {
                IsEraser = !IsEraser;
                UINeedsRepaint = true;
            }

            if (CustomInput.GetKeyDown(KeyCode.W))
            {
                BrushSize = Math.Max(1, BrushSize - 1);
                UINeedsRepaint = true;
            }

            if (CustomInput.GetKeyDown(KeyCode.E))
            {
                BrushSize = Math.Min(10, BrushSize + 1);
                UINeedsRepaint = true;
            }
        }

        // Recorded every frame, pressed or not, so a stroke's line always starts from the previous
        // frame's cell.
        oldBrushPosition = currentBrushPosition;


        // Draws a white debug line through the centers of consecutive path cells on the ground
        // plane.
        if (showPath != null)
        {
            for (int i = 0; i < showPath.Count - 1; i++)
            {
                Debug.DrawLine(new Vector3((showPath[i].X + 0.5f) * CellSize + Bounds.xMin, 0, (showPath[i].Y + 0.5f) * CellSize + Bounds.yMin),
                    new Vector3((showPath[i + 1].X + 0.5f) * CellSize + Bounds.xMin, 0, (showPath[i + 1].Y + 0.5f) * CellSize + Bounds.yMin),
                    Color.white);
            }
        }
    }

    /// <summary>
    /// Draws each placed level point as a colored dot; the selected point is larger and white, and
    /// points without a position are skipped.
    /// </summary>
    void OnGUI()
    {
        if (LevelPoints == null) return;

        foreach (var point in LevelPoints)
        {
            if (point.Position == null)
            {
                continue;
            }
            float size;
            if (selectedLevelPointIndex >= 0 && point == LevelPoints[selectedLevelPointIndex])
            {
                size = 15;
                GUI.color = new Color(1, 1, 1, 1);
            }
            else
            {
                size = LevelPointsSize;
                // Planets and space objects share blue; spawn is green and stations are yellow.
                switch (point.Type)
                {
                    case FreeSpaceEditorLevelPoint.Types.PlayerSpawn: GUI.color = new Color(0, 1, 0, 1); break;
                    case FreeSpaceEditorLevelPoint.Types.Planet: GUI.color = new Color(0, 0, 1, 1); break;
                    case FreeSpaceEditorLevelPoint.Types.Station: GUI.color = new Color(1, 1, 0, 1); break;
                    case FreeSpaceEditorLevelPoint.Types.SpaceObject: GUI.color = new Color(0, 0, 1, 1); break;
                    default: break;
                }
            }
            Vector2 cameraScreenPos = Camera.main.WorldToScreenPoint(new Vector3((float)point.Position.Value.x, 0, (float)point.Position.Value.y));
            // WorldToScreenPoint measures y from the bottom of the screen while GUI rectangles
            // measure from the top, so y is flipped.
            cameraScreenPos.y = Camera.main.pixelHeight - cameraScreenPos.y;
            GUI.DrawTexture(new Rect(cameraScreenPos.x - size / 2, cameraScreenPos.y - size / 2, size, size), pointTexture);
        }
        // Resets the tint so later GUI drawing is not colored.
        GUI.color = Color.white;
    }

    void OnDestroy()
    {
        S = null;
    }

    /// <summary>
    /// Returns false and changes nothing when the name is taken; a new area is always a painted
    /// one, sized to the current grid and not selected.
    /// </summary>
    public bool AddArea(string name)
    {
        if (Areas.ContainsKey(name))
        {
            return false;
        }
        else
        {
            var nonPatroll = new FreeSpaceAreaPathing(name, width, height);
            Areas.Add(name, nonPatroll);
            return true;
        }      
    }

    /// <summary>
    /// After removal, selection falls back to the first name in sorted order; when no areas remain,
    /// nothing is selected and the grid is cleared.
    /// </summary>
    public void DeleteCurrentArea()
    {
        if (CurrentArea == null) return;
        Areas.Remove(CurrentArea.Name);
        if (Areas.Count == 0)
        {
            CurrentArea = null;
            ClearGrid();
            // The field is set directly because the property setter would build a replacement
            // area.
            isPatrolling = false;
            selectedAreaIndex = -1;
        }
        else
        {
            selectedAreaIndex = 0;
            LoadArea();
        }
    }

    /// <summary>
    /// Shows the area at selectedAreaIndex in the grid and syncs the mode to its kind. isPatrolling
    /// is set as a field so the existing area is kept, instead of being replaced as the
    /// IsPatrolling setter would do.
    /// </summary>
    private void LoadArea()
    {
        ClearGrid();
        if (selectedAreaIndex == -1)
        {
            isPatrolling = false;
            CurrentArea = null;
        }
        else
        {
            // The index counts into the area names in sorted order; an index past the end throws.
            CurrentArea = Areas[Areas.Keys.OrderBy(a => a).ToArray()[selectedAreaIndex]];
            CurrentArea.FillGrid(grid);
            if (CurrentArea is FreeSpaceAreaPathing)
            {               
                isPatrolling = false;
            }
            else if (CurrentArea is FreeSpacePatrolPathing)
            {
                isPatrolling = true;
                BrushSize = 1;
                IsEraser = false;
                // Numbering continues after the points already stored.
                patrolNumber = ((FreeSpacePatrolPathing)CurrentArea).Count + 1;
            }
        }
        
    }

    /// <summary>
    /// Resets only the visible cells; area data stays as it is.
    /// </summary>
    private void ClearGrid()
    {
        for (int i = 0; i < width; i++)
        {
            for (int j = 0; j < height; j++)
            {
                grid[i, j].IsEnabled = false;
                grid[i, j].Number = null;
            }
        }
    }

    /// <summary>
    /// Empties the current area's data as well as the grid, and restarts patrol numbering.
    /// </summary>
    public void ClearAll()
    {
        if (CurrentArea == null)
        {
            return;
        }
        CurrentArea.Clear();
        ClearGrid();
        if (IsPatrolling) patrolNumber = 1;
    }

    /// <summary>
    /// Scales every grid and brush cell to CellSize minus a border of Gap screen units, converted
    /// through the camera's orthographic size, so neighboring cells stay visibly apart at any zoom.
    /// For example, orthographicSize 1000, a screen size y of 1000 and CellSize 100 give a border
    /// of 2 and a scale of 96.
    /// </summary>
    public void AdjustGridGaps()
    {
        float cameraGameZ = Camera.main.orthographicSize / Useful.GetScreenSize().y * Gap;
        float cellSize = CellSize - 2 * cameraGameZ;

        if (grid != null)
        {
            foreach (var item in grid)
            {
                item.transform.localScale = new Vector3(cellSize, cellSize, cellSize);
            }
        }

        if (brush != null)
        {
            foreach (var item in brush)
            {
                item.transform.localScale = new Vector3(cellSize, cellSize, cellSize);
            }
        }
    }

    /// <summary>
    /// Rebuilds the cell objects from Bounds and CellSize and adapts stored areas to the new size:
    /// painted areas are resized and keep their overlapping cells, while patrol areas are cleared.
    /// With Bounds 4000 wide and CellSize 100, width is 40; a 4050-wide bound still gives 40, since
    /// partial cells are dropped.
    /// </summary>
    public void CreateGrid()
    {

        foreach (Transform child in gridRoot.transform)
        {
            // Destroy is deferred to the end of the frame, so the old cells remain briefly
            // alongside the new ones.
            UnityEngine.Object.Destroy(child.gameObject);
        }

        width = (int)Math.Floor(Bounds.width / CellSize);
        height = (int)Math.Floor(Bounds.height / CellSize);
        foreach (var area in Areas.Values.OfType<FreeSpaceAreaPathing>())
        {
            area.ResizeTo(width, height);
        }

        foreach (var patroll in Areas.Values.OfType<FreeSpacePatrolPathing>())
        {
            patroll.Clear();
        }

        // The root sits at the center of the first cell, so cell (i, j) lies at the center of its
        // square in Bounds.
        gridRoot.transform.position = new Vector3(Bounds.xMin + CellSize / 2, 0, Bounds.yMin + CellSize / 2);
        grid = new FreeSpaceEditorCell[width, height];
        GameObject cell = (GameObject)Resources.Load("Prefabs/FSEditorCell");
        for (int i = 0; i < width; i++)
        {
            for (int j = 0; j < height; j++)
            {
                GameObject cellObj = (GameObject)UnityEngine.Object.Instantiate(cell);
                cellObj.transform.parent = gridRoot.transform;
                cellObj.transform.localRotation = Quaternion.LookRotation(new Vector3(0, 1, 0));
                cellObj.transform.localPosition = new Vector3(i * CellSize, 0, j * CellSize);
                FreeSpaceEditorCell cellScript = cellObj.AddComponent<FreeSpaceEditorCell>();
                cellScript.X = i;
                cellScript.Y = j;
                cellScript.Size = CellSize;
                cellScript.Init();
                grid[i, j] = cellScript;
            }
        }

        // Reloads the selected area so the new cells show its contents.
        if (CurrentArea != null)
        {
            LoadArea();
        }

        CreateBrush();
    }

    /// <summary>
    /// Builds a fresh brushSize square of cell objects, tinted red in eraser mode and yellow
    /// otherwise, then applies the gap scaling to them.
    /// </summary>
    private void CreateBrush()
    {
        foreach (Transform child in brushRoot.transform)
        {
            UnityEngine.Object.Destroy(child.gameObject);
        }

        brush = new GameObject[brushSize, brushSize];
        GameObject cell = (GameObject)Resources.Load("Prefabs/FSEditorCell");
        for (int i = 0; i < brushSize; i++)
        {
            for (int j = 0; j < brushSize; j++)
            {
                GameObject cellObj = (GameObject)UnityEngine.Object.Instantiate(cell);
                cellObj.transform.parent = brushRoot.transform;
                cellObj.transform.localRotation = Quaternion.LookRotation(new Vector3(0, 1, 0));
                cellObj.transform.localPosition = new Vector3(i * CellSize, 0, j * CellSize);
                if (isEraser)
                {
                    cellObj.GetComponent<MeshRenderer>().material.SetColor("_TintColor", new Color(1, 0, 0, 0.3f));
                }
                else
                {
                    cellObj.GetComponent<MeshRenderer>().material.SetColor("_TintColor", new Color(1, 1, 0, 0.3f));
                }
                brush[i, j] = cellObj;
            }
        }
        AdjustGridGaps();
    }
    
    /// <summary>
    /// Returns null when saving is allowed, otherwise a message. Any painted area with fewer than
    /// two passable cells, or patrol area with fewer than two points, blocks saving and is listed
    /// by name. After that, any level point without a position or outside Bounds blocks it.
    /// </summary>
    public string SaveError()
    {
        string uncompletedAreasFullText = string.Join("\r\n",
            Areas.Values.OfType<FreeSpaceAreaPathing>().Where(a => a.PassableCount < 2).Select(a => a.Name)
            .Concat(Areas.Values.OfType<FreeSpacePatrolPathing>().Where(a => a.Count < 2).Select(a => a.Name))
            .ToArray());

        if (uncompletedAreasFullText.Length > 0)
        {
            return "Сохранение невозможно, в некоторых зонах меньше чем 2 клетки: \r\n\r\n" + uncompletedAreasFullText;
        }

        if (LevelPoints.Any(a => a.Position == null || !Bounds.Contains(a.Position.Value)))
        {
            return "Сохранение невозможно, некоторые точки не заданы или находятся вне границ сетки.";
        }

        return null;
    }


    /// <summary>
    /// Writes bounds as xMin, xMax, yMin, yMax, then cell size, area count and each area, then each
    /// level point as type, ID, x and y; Load reads them in this exact order. Every level point
    /// must have a position, which SaveError checks. The writer is flushed but not disposed, so the
    /// stream stays open for the caller.
    /// </summary>
    public void Save(Stream stream)
    {
        BinaryWriter wr = new BinaryWriter(stream, Encoding.UTF8);

        wr.Write(Bounds.xMin);
        wr.Write(Bounds.xMax);
        wr.Write(Bounds.yMin);
        wr.Write(Bounds.yMax);
        wr.Write(CellSize);

        wr.Write(Areas.Count);            
        foreach (var area in Areas.Values)
        {
            area.Save(wr);
        }

        wr.Write(LevelPoints.Length);
        foreach (var levelPoint in LevelPoints)
        {
            wr.Write((int)levelPoint.Type);
            wr.Write(levelPoint.ID);
            wr.Write(levelPoint.Position.Value.x);
            wr.Write(levelPoint.Position.Value.y);
        }

        wr.Flush();
    }

    /// <summary>
    /// Writes one area name per line in dictionary enumeration order, leaving the stream open.
    /// </summary>
    public void SaveNames(Stream stream)
    {
        StreamWriter wr = new StreamWriter(stream, Encoding.UTF8);
        foreach (var name in Areas.Keys)
        {
            wr.WriteLine(name);
        }
        wr.Flush();
    }

    /// <summary>
    /// Resets areas, selection and the level point list, then reads the layout written by Save. The
    /// grid is rebuilt from the stored bounds and cell size before areas are read, because painted
    /// areas are created with the new width and height. No area is selected afterwards.
    /// </summary>
    public void Load(Stream stream)
    {    
        Areas.Clear();

        CurrentArea = null;
        selectedAreaIndex = -1;
        selectedLevelPointIndex = -1;
        LoadPointsList();

        BinaryReader rd = new BinaryReader(stream, Encoding.UTF8);
        this.Bounds.xMin = rd.ReadSingle();
        this.Bounds.xMax = rd.ReadSingle();
        this.Bounds.yMin = rd.ReadSingle();
        this.Bounds.yMax = rd.ReadSingle();
        this.CellSize = rd.ReadSingle();
        CreateGrid();
        int regionCount = rd.ReadInt32();
        for (int i = 0; i < regionCount; i++)
        {
            // Type 0 is a painted area and type 1 a patrol area.
            int type = rd.ReadInt32();
            FreeSpacePathing area = null;
            if (type == 0)
            {
                area = new FreeSpaceAreaPathing(width, height);
            }
            else if (type == 1)
            {
                area = new FreeSpacePatrolPathing();
            }
            area.Load(rd);
            this.Areas.Add(area.Name, area);
        }

        int levelPointCount = rd.ReadInt32();
        for (int i = 0; i < levelPointCount; i++)
        {
            int type = rd.ReadInt32();
            int id = rd.ReadInt32();
            // A stored point with no matching type and ID is skipped; its two floats are still
            // read, so the following records are read from the right place.
            var position = new Vector2(rd.ReadSingle(), rd.ReadSingle());
            // Matched on both type and ID against the current level's points.
            var levelPoint = LevelPoints.SingleOrDefault(a => (int)a.Type == type && a.ID == id);
            if (levelPoint != null)
            {
                levelPoint.Position = position;
            }
        }

        IsLoaded = true;
        UINeedsRepaint = true;
    }

    /// <summary>
    /// Starts an empty level with 4000 by 4000 bounds centered on the origin and 100-unit cells,
    /// giving a 40 by 40 grid.
    /// </summary>
    public void CreateNew()
    {
        Areas.Clear();
        CurrentArea = null;
        selectedAreaIndex = -1;
        selectedLevelPointIndex = -1;
        LoadPointsList();
        this.Bounds = new Rect(-2000, -2000, 4000, 4000);
        this.CellSize = 100;
        CreateGrid();
        IsLoaded = true;
        UINeedsRepaint = true;
    }

    /// <summary>
    /// Collects the planets, stations and space objects whose area field equals the ID of the level
    /// selected in FreeSpaceEditorsManager, sorts them by name and puts a player spawn point with
    /// ID 0 in front.
    /// </summary>
    private void LoadPointsList()
    {
        var levelPointsList = new List<FreeSpaceEditorLevelPoint>();
        levelPointsList.AddRange(EditorParsedData.S.Planets.Values()
            .Where(a => JsonExtensions.ValueDefaultIfNull<int>(a["area"]) == FreeSpaceEditorsManager.S.Levels[FreeSpaceEditorsManager.S.SelectedLevelIndex].ID)
            .Select(a => new FreeSpaceEditorLevelPoint(FreeSpaceEditorLevelPoint.Types.Planet, a["title"].Value<string>(), a["id"].Value<int>())));
        levelPointsList.AddRange(EditorParsedData.S.Stations.Values()
            .Where(a => JsonExtensions.ValueDefaultIfNull<int>(a["area"]) == FreeSpaceEditorsManager.S.Levels[FreeSpaceEditorsManager.S.SelectedLevelIndex].ID)
            .Select(a => new FreeSpaceEditorLevelPoint(FreeSpaceEditorLevelPoint.Types.Station, a["title"].Value<string>(), a["id"].Value<int>())));
        levelPointsList.AddRange(EditorParsedData.S.SpaceObjects.Values()
            .Where(a => JsonExtensions.ValueDefaultIfNull<int>(a["area"]) == FreeSpaceEditorsManager.S.Levels[FreeSpaceEditorsManager.S.SelectedLevelIndex].ID)
            .Select(a => new FreeSpaceEditorLevelPoint(FreeSpaceEditorLevelPoint.Types.SpaceObject, a["title"].Value<string>(), a["id"].Value<int>())));
        this.LevelPoints = new FreeSpaceEditorLevelPoint[] { new FreeSpaceEditorLevelPoint(FreeSpaceEditorLevelPoint.Types.PlayerSpawn, string.Empty, 0) }
            .Concat(levelPointsList.OrderBy(a => a.Name)).ToArray();
    }

    /// <summary>
    /// Bresenham's line walk from p1 to p2 inclusive, one cell per step with no gaps. For (0,0) to
    /// (3,1): dx is 3, dy is 1, err starts at 2, and the steps give (0,0), (1,0), (2,1), (3,1).
    /// Equal endpoints yield a single cell.
    /// </summary>
    private List<Int2DCoords> GetLine(Int2DCoords p1, Int2DCoords p2)
    {
        int x1 = p1.X;
        int y1 = p1.Y;
        int x2 = p2.X;
        int y2 = p2.Y;

        List<Int2DCoords> result = new List<Int2DCoords>();

        int dx = Math.Abs(x2 - x1);
        int dy = Math.Abs(y2 - y1);

        int sx;
        if (x1 < x2) sx = 1; else sx = -1;

        int sy;
        if (y1 < y2) sy = 1; else sy = -1;

        // err tracks how far the walk has drifted from the true line; each step moves along x, y
        // or both to keep it in range.
        int err = dx - dy;


        while (true)
        {
            result.Add(new Int2DCoords(x1, y1));
            if (x1 == x2 && y1 == y2) break;

            int e2 = 2 * err;
            if (e2 > -dy)
            {
                err -= dy;
                x1 += sx;
            }

            if (e2 < dx)
            {
                err += dx;
                y1 += sy;
            }
        }

        return result;
    }
}
