
/*
 * Holds a set of four-sided morphed cells as one mesh body, and passes display settings, gridding,
 * moves and export down to every cell. Cells live in a single ordered list of (source, cell)
 * pairs, and integer indices used by callers refer to that order. Static builders create cell sets
 * from circles or triangles and collect connected cells by walking side neighbours. Grid points
 * and grid elements are gathered from each cell's inner grid and cached, so any step that changes
 * geometry or gridding calls ClearGrid or ClearCache before results are read again. Copy rebuilds
 * cells on new points, and VtkExport writes the grid as a legacy VTK unstructured grid.
 */
using FantasticMesh.Modeling.Meshing.Elements;

using Geometry;

using OpenTK;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace FantasticMesh.Modeling.Meshing
{
    /// <summary>
    /// Group of morphed quads acting as one movable, griddable model; it delegates rendering,
    /// materials and gridding to its cells and combines their grids into one point set and one
    /// element set.
    /// </summary>
    public class MorphedQuadGroup : Model, IMovableBody, IGrid2D, IGrid, IGriddable, IEnumerable<MorphedQuad>, System.Collections.IEnumerable
    {
        /// <summary>
        /// Cells keep insertion order, and every index-based member (the indexer, Copy(indices),
        /// GetCellsFromIndices, GetUnTouchedGridCellsIndices) uses it. Item1 is null for cells
        /// added through the one-argument AddCell.
        /// </summary>
        private List<Tuple<MorphedQuad, MorphedQuad>> _InnerCells = new List<Tuple<MorphedQuad, MorphedQuad>>();//first Is source, second Is inner cell

        /// <summary>
        /// Builds a new array of the cells on each read, so adding to or clearing the returned
        /// collection leaves the group unchanged.
        /// </summary>
        public ICollection<MorphedQuad> InnerCells
        {
            get { return _InnerCells.Select(x => x.Item2).ToArray(); }
        }

        /// <summary>
        /// Merged grid points from all cells; GetGridPoints fills it on first use and OnClearCache
        /// sets it back to null.
        /// </summary>
        private SpacePoint[] _Cached_Points;
        
        public MorphedQuadGroup()
        {

        }

        public MorphedQuadGroup(Guid id) : base(id) { }

        /// <summary>
        /// The setter stores the value on the group and then pushes it to each cell, so all cells
        /// show the same representation.
        /// </summary>
        public override Representation Representation
        {
            get
            {
                return base.Representation;
            }
            set
            {
                base.Representation = value;
                if (_InnerCells != null)
                {
                    foreach (var cell in _InnerCells)
                        cell.Item2.Representation = value;
                }
            }
        }

        /// <summary>
        /// Stores the material on the group and also sets it on each cell. Copy uses this setter to
        /// give the copied cells the source's material.
        /// </summary>
        public override Materials SurfaceMaterial
        {
            get
            {
                return base.SurfaceMaterial;
            }
            set
            {
                base.SurfaceMaterial = value;
                if (_InnerCells != null)
                {
                    foreach (var cell in _InnerCells)
                        cell.Item2.SurfaceMaterial = value;
                }
            }
        }

        /// <summary>
        /// Same as SurfaceMaterial but for edges: the group keeps the value and each cell receives
        /// it.
        /// </summary>
        public override Materials EdgesMaterial
        {
            get
            {
                return base.EdgesMaterial;
            }
            set
            {
                base.EdgesMaterial = value;
                if (_InnerCells != null)
                {
                    foreach (var cell in _InnerCells)
                        cell.Item2.EdgesMaterial = value;
                }
            }
        }

        /// <summary>
        /// Only forwards the material to each cell; nothing is stored on the group itself, unlike
        /// the SurfaceMaterial setter.
        /// </summary>
        public override void SetSurfaceMaterial(Material sm)
        {
            if (_InnerCells != null)
            {
                foreach (var cell in _InnerCells)
                    cell.Item2.SetSurfaceMaterial(sm);
            }
        }

        public override void SetEdgesMaterial(Material em)
        {
            if (_InnerCells != null)
            {
                foreach (var cell in _InnerCells)
                    cell.Item2.SetEdgesMaterial(em);
            }
        }

        /// <summary>
        /// Draws the visible cells one at a time; cells whose Hidden flag is set are skipped, and
        /// the group draws nothing of its own.
        /// </summary>
        public override void OpenGLRender()
        {
            foreach (var qc in _InnerCells)
            {
                if (!qc.Item2.Hidden)
                {
                    qc.Item2.OpenGLRender();
                }
            }
        }

        /// <summary>
        /// Picking pass: each cell is filled with its own selection colour before its grid
        /// primitives are drawn. A colour read back under the cursor then identifies a single cell
        /// rather than the whole group.
        /// </summary>
        public override void RenderForColorPick()
        {
            foreach (var qc in _InnerCells)
            {
                OpenTK.Graphics.OpenGL.GL.Color4(qc.Item2.SelectionColorID.ToByteArray());
                OpenTK.Graphics.OpenGL.GL.PolygonMode(OpenTK.Graphics.OpenGL.MaterialFace.FrontAndBack, OpenTK.Graphics.OpenGL.PolygonMode.Fill);
                qc.Item2.DrawInnerGridPrimitives();
            }
        }


        /// <summary>
        /// Adds a cell that has no source, so MakeGrid() grids it with its own M and N.
        /// </summary>
        public void AddCell(MorphedQuad quadCell)
        {
            AddCell(null, quadCell);
            ClearCache();
        }

        /// <summary>
        /// Records the pair and makes this group the cell's Owner. The double-click handler is
        /// attached only when the cell has no group owner yet, and this check runs before Owner is
        /// assigned.
        /// </summary>
        public void AddCell(MorphedQuad source, MorphedQuad quadCell)
        {
            this._InnerCells.Add(new Tuple<MorphedQuad, MorphedQuad>(source, quadCell));

            if (quadCell.Owners.FirstOrDefault(x => x is MorphedQuadGroup) == null)
            {
                quadCell.ModelMouseDoubleClicked += MorphedQuadCell_ModelMouseDoubleClicked;
            }


            quadCell.Owner = this;
            ClearCache();
        }

        /// <summary>
        /// A left double-click toggles the cell's Touched flag. The untouched-cell queries further
        /// down read that flag to decide which cells' elements to return.
        /// </summary>
        private void MorphedQuadCell_ModelMouseDoubleClicked(object sender, Mouse3DArgs e)
        {
            if (e.MouseArgs.Button == MouseButtons.Left)
            {
                MorphedQuad mq = (MorphedQuad)sender;
                mq.Touched = !mq.Touched;
            }
        }

        /// <summary>
        /// Detaches the double-click handler from each cell before clearing the list, so removed
        /// cells stop toggling Touched.
        /// </summary>
        public void RemoveCells()
        {
            foreach (var cell in this._InnerCells)
                cell.Item2.ModelMouseDoubleClicked -= MorphedQuadCell_ModelMouseDoubleClicked;
            this._InnerCells.Clear();
            ClearCache();
        }

        /// <summary>
        /// Builds a new group from every cell reachable from qc through side neighbours, then sets
        /// the group Center from the outer points.
        /// </summary>
        public static MorphedQuadGroup DiscoverMorphedQuadGroup(MorphedQuad qc)
        {
            MorphedQuadGroup output = new MorphedQuadGroup();

            MorphedQuad[] all = DiscoverAdjacentMorphedQuads(qc);
            foreach (MorphedQuad quad in all)
                output.AddCell(quad);

            output.RefreshCenter();
            return output;
        }

        /// <summary>
        /// The seed cell is added first so the recursive walk never adds it again. The result keeps
        /// discovery order.
        /// </summary>
        public static MorphedQuad[] DiscoverAdjacentMorphedQuads(MorphedQuad qc)
        {
            List<MorphedQuad> adjacentCells = new List<MorphedQuad>();

            adjacentCells.Add(qc);

            Discover_AllCellSide_On(qc, adjacentCells);

            return adjacentCells.ToArray();
        }

        /// <summary>
        /// Depth-first walk over the four side neighbours (indices 0 to 3). The Contains test stops
        /// the recursion from looping on cells that point back at each other. Example on a 2×2
        /// block A B / C D, starting at A with side 1 to the right and side 2 below: A adds B, B
        /// adds D, D adds C, giving A, B, D, C.
        /// </summary>
        private static void Discover_AllCellSide_On(MorphedQuad qc, List<MorphedQuad> targetGroup)
        {
            MorphedQuad top = qc.GetSideCell(0);
            MorphedQuad right = qc.GetSideCell(1);
            MorphedQuad bottom = qc.GetSideCell(2);
            MorphedQuad left = qc.GetSideCell(3);


            if (top != null)
                if (!targetGroup.Contains(top))
                {
                    targetGroup.Add(top);
                    Discover_AllCellSide_On(top, targetGroup);
                }

            if (right != null)
                if (!targetGroup.Contains(right))
                {
                    targetGroup.Add(right);
                    Discover_AllCellSide_On(right, targetGroup);
                }

            if (bottom != null)
                if (!targetGroup.Contains(bottom))
                {
                    targetGroup.Add(bottom);
                    Discover_AllCellSide_On(bottom, targetGroup);
                }

            if (left != null)
                if (!targetGroup.Contains(left))
                {
                    targetGroup.Add(left);
                    Discover_AllCellSide_On(left, targetGroup);
                }
        }

        /// <summary>
        /// Returns the cell at position ix in insertion order, never the source cell.
        /// </summary>
        public MorphedQuad this[int ix]
        {
            get { return _InnerCells[ix].Item2; }
        }

        public int Count
        {
            get
            {
                return _InnerCells.Count;
            }
        }

        /// <summary>
        /// Clears each cell's grid and drops the cached element list so GetQuadrilateralCells
        /// rebuilds it, then clears the cached points.
        /// </summary>
        public void ClearGrid()
        {
            foreach (var item in this._InnerCells)
            {
                item.Item2.ClearGrid();
            }
            if (grid_cells != null)
            {
                grid_cells.Clear();
                grid_cells = null;
            }
            ClearCache();
        }

        /// <summary>
        /// Clears all grids first and then grids every cell with the same m by n size, whatever
        /// size each cell had before.
        /// </summary>
        public void MakeGrid(int m, int n)
        {
            ClearGrid();
            foreach (var item in this._InnerCells)
            {
                item.Item2.SmartGrid(m, n);
            }
        }

        public void MakeGrid(int mn)
        {
            MakeGrid(mn, mn);
        }

        /// <summary>
        /// Prefixes each name with its bracketed old name and adds the index. A cell named "A" at
        /// index 2 becomes "[A] QuadCell 2", and calling this again nests the brackets once more.
        /// </summary>
        public void RenameInnerCellsByIndex()
        {
            for (int i = 0; i < _InnerCells.Count; i++)
                _InnerCells[i].Item2.Name = "[" + _InnerCells[i].Item2.Name + "] QuadCell " + i.ToString();
        }

        #region old gridding code
        /// <summary>
        /// Regrids one cell and then spreads through its neighbours. Ungridded neighbours are
        /// cleared first, and this cell is then gridded with the M and N recorded in CellsInfo and
        /// marked done. The method then recurses into each neighbour still not gridded. Every
        /// neighbour must be a key in both dictionaries, because the indexer lookups throw for
        /// cells outside the group.
        /// </summary>
        private void GridCell(MorphedQuad tcell, ref Dictionary<MorphedQuad, bool> GriddedCells,
            ref Dictionary<MorphedQuad, Tuple<int, int>> CellsInfo)
        {
            Tuple<int, int> info;
            for (int s = 0; s < 4; s++)
            {
                MorphedQuad ncell = tcell.GetSideCell(s);
                if (ncell != null)
                {
                    if (!GriddedCells[ncell])
                    {
                        ncell.ClearGrid();
                    }
                }
            }


            info = CellsInfo[tcell];

            GraphicalLogger.LogInfo("Gridding Cell " + tcell.Name);
            tcell.SmartGrid(info.Item1, info.Item2);
            GriddedCells[tcell] = true;


            for (int s = 0; s < 4; s++)
            {
                MorphedQuad ncell = tcell.GetSideCell(s);

                if (ncell != null)
                {
                    if (!GriddedCells[ncell])
                        GridCell(ncell, ref GriddedCells, ref CellsInfo);
                }
            }
        }

        /// <summary>
        /// Looks up the cell by list position and hands it to the cell-based overload.
        /// </summary>
        public void ModifyCellGrid(int cellIndex, int m, int n)
        {
            ModifyCellGrid(_InnerCells[cellIndex].Item2, m, n);
        }

        [Obsolete]
        public void ModifyCellGrid(MorphedQuad driverCell, int m, int n)
        {
            Dictionary<MorphedQuad, Tuple<int, int>> CellsInfo = new Dictionary<MorphedQuad, Tuple<int, int>>();
            Dictionary<MorphedQuad, bool> GriddedCells = new Dictionary<MorphedQuad, bool>();

            foreach (var item in this._InnerCells)
            {
                CellsInfo.Add(item.Item2, new Tuple<int, int>(item.Item2.M, item.Item2.N));
                GriddedCells.Add(item.Item2, false);
            }

            driverCell.MakeGrid(m, n);

            GraphicalLogger.LogInfo("Gridding Cell " + driverCell.Name);

            // The driver is marked gridded before the walk so that GridCell neither clears nor
            // regrids it.
            GriddedCells[driverCell] = true;

            for (int s = 0; s < 4; s++)
            {
                MorphedQuad ncell = driverCell.GetSideCell(s);
                if (ncell != null)
                    if (!GriddedCells[ncell]) GridCell(ncell, ref GriddedCells, ref CellsInfo);
            }
            
        }
        #endregion

        /// <summary>
        /// Regrids every cell at its current size. The sizes are read into a list before ClearGrid
        /// runs, and list position matches cell position, so counter pairs each cell with its own
        /// earlier M and N.
        /// </summary>
        public void ReGrid()
        {
            List<System.Tuple<int, int>> cells_grid_info = new List<Tuple<int, int>>();

            foreach (var cell in this._InnerCells)
            {
                cells_grid_info.Add(new Tuple<int, int>(cell.Item2.M, cell.Item2.N));
            }

            this.ClearGrid();

            // Progress reporting gives one step per cell, with the message naming the cell being
            // gridded.
            this.ProgressMax = this._InnerCells.Count;
            this.ProgressValue = 1;
            int counter = 0;
            foreach (var cell in this._InnerCells)
            {
                this.ProgressMessage = "Regridding [" + cell.Item2.Name + "]";
                this.ProgressValue++;
                cell.Item2.SmartGrid(cells_grid_info[counter].Item1, cells_grid_info[counter].Item2);
                counter++;
            }
        }

        /// <summary>
        /// Grids each cell with the M and N of its source cell (Item1), as recorded by Copy, or
        /// with its own M and N when it has no source cell.
        /// </summary>
        public void MakeGrid()
        {
            // Sizes are taken from the source cell when one exists, else from the cell itself.
            // They are gathered before ClearGrid so the values read are those from before
            // clearing.
            List<Tuple<int, int>> sizes = this._InnerCells.Select(x => x.Item1 ?? x.Item2).Select(c => new Tuple<int, int>(c.M, c.N)).ToList();
            ClearGrid();
            int counter = 0;
            foreach (var item in this._InnerCells)
            {
                item.Item2.SmartGrid(sizes[counter].Item1, sizes[counter].Item2);
                counter++;
            }
        }

        /// <summary>
        /// Only the merged point cache is reset here; the element list is reset by ClearGrid.
        /// </summary>
        protected override void OnClearCache()
        {
            _Cached_Points = null;
        }

        /// <summary>
        /// Combines every cell's grid points into one array. A point on an edge shared by two cells
        /// is added once, as judged by List.Contains. The linear Contains check makes the first
        /// build quadratic in the point count, and the cached array is returned until the cache is
        /// cleared.
        /// </summary>
        public SpacePoint[] GetGridPoints()
        {
            if (_Cached_Points == null)
            {
                List<SpacePoint> points = new List<SpacePoint>();
                foreach (var qc in InnerCells)
                {
                    var qcp = qc.InnerGrid.GetGridPoints();
                    foreach (var p in qcp)
                        if (!points.Contains(p))
                            points.Add(p);
                }
                _Cached_Points = points.ToArray();
            }
            return _Cached_Points;
        }

        /// <summary>
        /// Returns the list positions of cells whose UnTouched flag is set, in ascending order;
        /// these indices fit GetCellsFromIndices and the indexer.
        /// </summary>
        public int[] GetUnTouchedGridCellsIndices()
        {
            List<int> indices = new List<int>();

            int counter = 0;
            foreach (var cell in this._InnerCells)
            {
                if (cell.Item2.UnTouched)
                {
                    indices.Add(counter);
                }
                counter++;
            }


            return indices.ToArray();
        }

        /// <summary>
        /// Concatenates the grid elements of the cells at the given positions in the order given; a
        /// repeated index adds that cell's elements twice.
        /// </summary>
        public QuadrilateralCellElement[] GetCellsFromIndices(params int[] indices)
        {
            List<QuadrilateralCellElement> cells = new List<QuadrilateralCellElement>();

            foreach (var item in indices)
            {
                var cs = this._InnerCells[item].Item2.InnerGrid.GetQuadrilateralCells();

                foreach (var c in cs)
                    cells.Add(c);

            }

            return cells.ToArray();
        }

        /// <summary>
        /// Leaves the cells at the listed positions with Touched false and sets every other cell to
        /// Touched true. Example with four cells and indices {0, 2}: cells 0 and 2 end false, and
        /// cells 1 and 3 end true.
        /// </summary>
        public void UnTouchCellsFromIndices(params int[] indices)
        {
            List<QuadrilateralCellElement> cells = new List<QuadrilateralCellElement>();
            for (int i = 0; i < this._InnerCells.Count; i++)
            {
                _InnerCells[i].Item2.Touched = false;

                if (!indices.Contains(i))
                {
                    _InnerCells[i].Item2.Touched = true;
                }
            }

        }

        /// <summary>
        /// Writes each cell's name, id and source id to the debug output, then gathers the grid
        /// elements of untouched cells only.
        /// </summary>
        public QuadrilateralCellElement[] GetUnTouchedGridCells()
        {
            List<QuadrilateralCellElement> cells = new List<QuadrilateralCellElement>();

            foreach (var cell in this._InnerCells)
            {
                System.Diagnostics.Debug.WriteLine(cell.Item2.Name + ": " + cell.Item2.Id.ToString() + ((cell.Item1 != null) ? (", Source: " + cell.Item1.Id.ToString()) : ""));
                if (cell.Item2.UnTouched)
                {
                    var cs = cell.Item2.InnerGrid.GetQuadrilateralCells();

                    foreach (var c in cs)
                        cells.Add(c);
                }
            }

            return cells.ToArray();
        }

        /// <summary>
        /// Cached element list for the whole group; null means it must be rebuilt from the cells'
        /// grids.
        /// </summary>
        private List<QuadrilateralCellElement> grid_cells = null;
        /// <summary>
        /// Built from the InnerCells snapshot on first call. Each call returns a new array copy of
        /// the cached list.
        /// </summary>
        public QuadrilateralCellElement[] GetQuadrilateralCells()
        {
            if (grid_cells == null)
            {
                grid_cells = new List<QuadrilateralCellElement>();

                foreach (var cell in this.InnerCells)
                {
                    var cs = cell.InnerGrid.GetQuadrilateralCells();

                    foreach (var c in cs)
                        grid_cells.Add(c);
                }
            }

            return grid_cells.ToArray();
        }

        /// <summary>
        /// Wraps all group elements in a QuadrilateralGrid so face data is worked out across the
        /// whole group, not per cell.
        /// </summary>
        public FaceInformation[] FacesInformation()
        {
            return new QuadrilateralGrid(GetQuadrilateralCells()).FacesInformation();
        }

        #region Model Functions
        /// <summary>
        /// Writes a legacy ASCII VTK unstructured grid. Point indices come from each point's
        /// position in GetGridPoints, looked up by Guid, so every element corner must be one of
        /// those points. When rightHanded is false, the second and third coordinates are swapped.
        /// Invariant culture keeps the decimal point fixed whatever the system locale.
        /// </summary>
        public void VtkExport(String file, bool rightHanded = true)
        {
            SpacePoint[] gridPoints = this.GetGridPoints();

            Dictionary<Guid, int> guidToVtkId = new Dictionary<Guid, int>(gridPoints.Length);

            for (int i = 0; i < gridPoints.Length; i++)
                guidToVtkId.Add(gridPoints[i].Id, i);

            var faces = this.GetQuadrilateralCells();


            using (StreamWriter sw = new StreamWriter(file))
            {
                sw.WriteLine("# vtk DataFile Version 3.0");
                sw.WriteLine("{{ FM (" + this.Name + ") }}");
                sw.WriteLine("ASCII");
                sw.WriteLine("DATASET UNSTRUCTURED_GRID");
                sw.WriteLine(string.Format("POINTS {0} double ", gridPoints.Length));
                foreach (var gp in gridPoints)
                {
                    if (rightHanded)
                        sw.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0} {1} {2}", gp.Center.X1, gp.Center.X2, gp.Center.X3));
                    else
                        sw.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0} {1} {2}", gp.Center.X1, gp.Center.X3, gp.Center.X2));
                }
                // Each cell line holds five integers (the corner count 4 and four point indices),
                // so the size field is faces × 5; ten faces give "CELLS 10 50".
                sw.WriteLine(string.Format("CELLS {0} {1}", faces.Length, faces.Length * 5));
                foreach (var gf in faces)
                {
                    // Corners are written in the order top-left, top-right, bottom-right,
                    // bottom-left, so the four indices go round the quad's edge.
                    string ss = string.Format("{0} {1} {2} {3} {4}", 4, guidToVtkId[gf.TopLeft.Id], guidToVtkId[gf.TopRight.Id], guidToVtkId[gf.BottomRight.Id], guidToVtkId[gf.BottomLeft.Id]);

                    sw.WriteLine(ss);
                }

                sw.WriteLine(string.Format("CELL_TYPES {0}", faces.Length));

                // One type line per cell; 9 is the legacy VTK code for a quad.
                for (int i = 0; i < faces.Length; i++)
                    sw.WriteLine("9");

                sw.Close();
            }
        }

        public override System.Collections.ObjectModel.ObservableCollection<Model> SubModels
        {
            get { return null; }
        }

        /// <summary>
        /// Builds a five-cell circle mesh. The circle's quad gives the outer edges, and a smaller
        /// rectangle made with ratio 0.4 becomes the centre cell. Top and Bottom are made between
        /// opposite inner and outer sides, and Right and Left reuse their side curves to close the
        /// ring. The circle's quad is then removed with RemoveHeapModel, and the group Center is
        /// set from its outer points.
        /// </summary>
        public static MorphedQuadGroup Circle_1_Core_Cells(SpaceCircle circle)
        {
            MorphedQuad aita = circle.GetQuadCell();
            double ratio = 0.4;
            MorphedQuad getSmallerRectangularQuadCell = aita.GetSmallerRectangularQuadCell(ratio);
            getSmallerRectangularQuadCell.Name = "Inner";
            MorphedQuad[] _ycells = new MorphedQuad[4];
            _ycells[0] = MorphedQuad.MakeNeighborQuadCell(getSmallerRectangularQuadCell[2], aita[0]);
            _ycells[0].Name = "Top";
            _ycells[2] = MorphedQuad.MakeNeighborQuadCell(aita[2], getSmallerRectangularQuadCell[0]);
            _ycells[2].Name = "Bottom";
            _ycells[1] = _ycells[0].MakeNeighborMorphedQuadCell(1, _ycells[2][1], getSmallerRectangularQuadCell[1], aita[1]);
            _ycells[1].Name = "Right";
            _ycells[3] = _ycells[2].MakeNeighborMorphedQuadCell(3, _ycells[0][3], aita[3], getSmallerRectangularQuadCell[3]);
            _ycells[3].Name = "Left";
            Model[] owners;
            int index = 3;
            _ycells[index][0][0].Do_I_HaveOwnersOf(_ycells[index][0][3], out owners);
            owners = null;
            _ycells[index][1][0].Do_I_HaveOwnersOf(_ycells[index][1][3], out owners);
            owners = null;
            _ycells[index][2][0].Do_I_HaveOwnersOf(_ycells[index][2][3], out owners);
            owners = null;
            _ycells[index][3][0].Do_I_HaveOwnersOf(_ycells[index][3][3], out owners);
            owners = null;
            MorphedQuadGroup _yres = new MorphedQuadGroup();
            _yres.AddCell(getSmallerRectangularQuadCell);
            foreach (var item in _ycells) _yres.AddCell(item);
            RemoveHeapModel(aita);
            _yres.RefreshCenter();
            return _yres;
        }
        /// <summary>
        /// Builds a twelve-cell circle mesh: four cells around the centre of an inner square, and
        /// eight ring cells between that square and the circle.
        /// </summary>
        public static MorphedQuadGroup Circle_4_Core_Cells(SpaceCircle circle)
        {
            MorphedQuad aita = circle.GetQuadCell();
            // Each of the four outer curves is split at its parameter midpoint into two halves,
            // giving eight ring edges.
            Tuple<SpaceBezierCurve, SpaceBezierCurve> tuple = aita[0].SplitAt(0.5);
            SpaceBezierCurve zurdo_0 = tuple.Item1;
            SpaceBezierCurve derecho_0 = tuple.Item2;
            Tuple<SpaceBezierCurve, SpaceBezierCurve> tuple2 = aita[1].SplitAt(0.5);
            SpaceBezierCurve zurdo_3 = tuple2.Item1;
            SpaceBezierCurve derecho_3 = tuple2.Item2;
            Tuple<SpaceBezierCurve, SpaceBezierCurve> tuple3 = aita[2].SplitAt(0.5);
            SpaceBezierCurve zurdo_6 = tuple3.Item1;
            SpaceBezierCurve derecho_6 = tuple3.Item2;
            Tuple<SpaceBezierCurve, SpaceBezierCurve> tuple4 = aita[3].SplitAt(0.5);
            SpaceBezierCurve zurdo_9 = tuple4.Item1;
            SpaceBezierCurve derecho_9 = tuple4.Item2;
            // The SetPoint calls make adjacent halves share one SpacePoint at their joint. The
            // halves of edges 2 and 3 are reversed first so that all eight run head to tail. The
            // last call ties zurdo_9's end to zurdo_0's start and closes the loop.
            derecho_0.SetPoint(0, zurdo_0[3]);
            zurdo_3.SetPoint(0, derecho_0[3]);
            derecho_3.SetPoint(0, zurdo_3[3]);
            derecho_6.ReversePointsOrder();
            zurdo_6.ReversePointsOrder();
            derecho_9.ReversePointsOrder();
            zurdo_9.ReversePointsOrder();
            derecho_6.SetPoint(0, derecho_3[3]);
            zurdo_6.SetPoint(0, derecho_6[3]);
            derecho_9.SetPoint(0, zurdo_6[3]);
            zurdo_9.SetPoint(0, derecho_9[3]);
            zurdo_9.SetPoint(3, zurdo_0[0]);
            
            // Inner square at ratio 0.6. For each side its start corner and its midpoint at
            // parameter 0.5 are taken, giving eight points around the centroid.
            SpaceLineStrips innerSqr = aita.GetSmallerRectangularLineStrip(0.6);
            SpacePoint center_center = innerSqr.Centroid.Clone();


            SpaceLine [] lines = new SpaceLine[]
            {
                innerSqr.Lines[0],
                innerSqr.Lines[1],
                innerSqr.Lines[2],
                innerSqr.Lines[3]
            };

            SpacePoint center_l0_0 = lines[0].FirstSpacePoint.Clone();
            SpacePoint center_l0_1 = new SpacePoint(lines[0].ExecuteGeneralCurveEquation(0.5));

            SpacePoint center_l1_0 = lines[1].FirstSpacePoint.Clone();
            SpacePoint center_l1_1 = new SpacePoint(lines[1].ExecuteGeneralCurveEquation(0.5));

            
            SpacePoint center_l2_0 = lines[2].FirstSpacePoint.Clone();
            SpacePoint center_l2_1 = new SpacePoint(lines[2].ExecuteGeneralCurveEquation(0.5));

            SpacePoint center_l3_0 = lines[3].FirstSpacePoint.Clone();
            SpacePoint center_l3_1 = new SpacePoint(lines[3].ExecuteGeneralCurveEquation(0.5));


            SpaceLine s0_0 = new SpaceLine(center_l0_0, center_l0_1);
            SpaceLine s0_1 = new SpaceLine(center_l0_1, center_l1_0);
            SpaceLine s1_0 = new SpaceLine(center_l1_0, center_l1_1);
            SpaceLine s1_1 = new SpaceLine(center_l1_1, center_l2_0);

            SpaceLine s2_0 = new SpaceLine(center_l2_0, center_l2_1);
            SpaceLine s2_1 = new SpaceLine(center_l2_1, center_l3_0);
            SpaceLine s3_0 = new SpaceLine(center_l3_0, center_l3_1);
            SpaceLine s3_1 = new SpaceLine(center_l3_1, center_l0_0);


            List<MorphedQuad> qc_bunch = new List<MorphedQuad>();


            // Centre cells: each uses the centroid, one corner and the midpoints of the two sides
            // meeting at that corner.
            qc_bunch.Add(MorphedQuad.DiscoverMorphedQuad(center_l3_1, center_center, center_l0_1, center_l0_0));
            qc_bunch.Add(MorphedQuad.DiscoverMorphedQuad(center_center, center_l1_1, center_l1_0, center_l0_1));
            qc_bunch.Add(MorphedQuad.DiscoverMorphedQuad(center_l2_1, center_l2_0, center_l1_1, center_center));
            qc_bunch.Add(MorphedQuad.DiscoverMorphedQuad(center_l3_0, center_l2_1, center_center, center_l3_1));



            // Ring cells: each pairs half of an inner side (corner to midpoint, or midpoint to the
            // next corner) with the matching outer half curve, giving eight cells.
            qc_bunch.Add(MorphedQuad.DiscoverMorphedQuad(center_l0_0, center_l0_1, zurdo_0[3], zurdo_0[0]));
            qc_bunch.Add(MorphedQuad.DiscoverMorphedQuad(center_l0_1, center_l1_0, derecho_0[3], derecho_0[0]));
            qc_bunch.Add(MorphedQuad.DiscoverMorphedQuad(center_l1_0, center_l1_1, zurdo_3[3], zurdo_3[0]));
            qc_bunch.Add(MorphedQuad.DiscoverMorphedQuad(center_l1_1, center_l2_0, derecho_3[3], derecho_3[0]));
            qc_bunch.Add(MorphedQuad.DiscoverMorphedQuad(center_l2_0, center_l2_1, derecho_6[3], derecho_6[0]));
            qc_bunch.Add(MorphedQuad.DiscoverMorphedQuad(center_l2_1, center_l3_0, zurdo_6[3], zurdo_6[0]));
            qc_bunch.Add(MorphedQuad.DiscoverMorphedQuad(center_l3_0, center_l3_1, derecho_9[3], derecho_9[0]));
            qc_bunch.Add(MorphedQuad.DiscoverMorphedQuad(center_l3_1, center_l0_0, zurdo_9[3], zurdo_9[0]));

            MorphedQuadGroup result = new MorphedQuadGroup();
            foreach (var item in qc_bunch)
                result.AddCell(item);

            RemoveHeapModel(aita);
            result.RefreshCenter();
            return result;
        }

        /// <summary>
        /// Splits a triangle into three quads that meet at its centre. Each edge gets a curve whose
        /// midpoint, from a shared split at 0.5, becomes a corner. Each quad uses the centre, the
        /// midpoints of the two edges at one vertex, and that vertex. All three are gridded m by n,
        /// and they are returned as an array, not as a group.
        /// </summary>
        public static MorphedQuad[] TriangleMesh(SpacePoint firstPoint, SpacePoint secondPoint, SpacePoint thirdPoint, int divisions_m, int divisions_n)
        {
            Geometry.Triangle __triangle = new Triangle(firstPoint.Center, secondPoint.Center, thirdPoint.Center);

            SpacePoint CenterPoint = new SpacePoint(__triangle.Center);

            SpaceBezierCurve a = SpaceBezierCurve.DiscoverCurveBetweenPoints(firstPoint, secondPoint);
            SpaceBezierCurve b = SpaceBezierCurve.DiscoverCurveBetweenPoints(secondPoint, thirdPoint);
            SpaceBezierCurve c = SpaceBezierCurve.DiscoverCurveBetweenPoints(thirdPoint, firstPoint);

            Tuple<SpaceBezierCurve, SpaceBezierCurve> sab = a.SharedSplitAt(0.5);
            Tuple<SpaceBezierCurve, SpaceBezierCurve> sbb = b.SharedSplitAt(0.5);
            Tuple<SpaceBezierCurve, SpaceBezierCurve> scb = c.SharedSplitAt(0.5);

            SpacePoint a_3 = sab.Item1[3];
            SpacePoint b_3 = sbb.Item1[3];
            SpacePoint c_3 = scb.Item1[3];


            MorphedQuad q0 = MorphedQuad.DiscoverMorphedQuad(CenterPoint, c_3, firstPoint, a_3);
            q0.Name = "First";
            MorphedQuad q1 = MorphedQuad.DiscoverMorphedQuad(CenterPoint, a_3, secondPoint, b_3);
            q1.Name = "Second";
            MorphedQuad q2 = MorphedQuad.DiscoverMorphedQuad(CenterPoint, b_3, thirdPoint, c_3);
            q2.Name = "Third";

            q0.SmartGrid(divisions_m, divisions_n);
            q1.SmartGrid(divisions_m, divisions_n);
            q2.SmartGrid(divisions_m, divisions_n);


            return new MorphedQuad[] { q0, q1, q2 };
        }

        /// <summary>
        /// Enumerates the cells (Item2) in insertion order; source cells are not included.
        /// </summary>
        public IEnumerator<MorphedQuad> GetEnumerator()
        {
            return _InnerCells.Select(x => x.Item2).GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return _InnerCells.Select(x => x.Item2).GetEnumerator();
        }


        /// <summary>
        /// Gathers the four side curves of each cell, so a curve shared by two cells appears once.
        /// </summary>
        public SpaceBezierCurve[] GetAllInnerBezierCurves()
        {
            List<SpaceBezierCurve> spaceBezierCurves = new List<SpaceBezierCurve>();
            foreach (var item in _InnerCells)
            {
                for (int s = 0; s < 4; s++)
                {
                    if (!spaceBezierCurves.Contains(item.Item2[s]))
                        spaceBezierCurves.Add(item.Item2[s]);
                }
            }
            return spaceBezierCurves.ToArray();
        }

        /// <summary>
        /// Keeps a corner when fewer than four of its owners are group side curves and fewer than
        /// three are group cells. In a regular grid an interior corner touches four curves, so it
        /// is left out. Corners on the boundary touch fewer curves and cells, so they are kept.
        /// </summary>
        public SpacePoint[] GetOuterPoints()
        {
            List<SpacePoint> spacePoints = new List<SpacePoint>();

            var Inner_Curves = GetAllInnerBezierCurves();

            foreach (var item in _InnerCells)
            {
                foreach (var point in item.Item2.CornerPoints)
                {
                    if (point.Owners.Count(t => t is SpaceBezierCurve && Inner_Curves.Contains(t)) < 4)
                    {

                        if (point.Owners.Count(t => t is MorphedQuad && this.InnerCells.Contains(t)) < 3)
                        {
                            if (!spacePoints.Contains(point))
                                spacePoints.Add(point);
                        }
                    }
                }
            }

            var output = spacePoints.ToArray();
            return output;
        }

        /// <summary>
        /// Every cell's control points without repeats; a new list is built on each read, so the
        /// points can be moved but the list is not stored.
        /// </summary>
        public ICollection<SpacePoint> ShapePoints
        {
            get
            {
                List<SpacePoint> points = new List<SpacePoint>();

                foreach (var item in _InnerCells)
                {
                    foreach (var point in item.Item2.ControlPoints)
                    {
                        if (!points.Contains(point))
                            points.Add(point);
                    }
                }

                return points;
            }
        }

        /// <summary>
        /// Sets Center to the plain average of the outer points, so interior corners do not pull it
        /// toward dense areas.
        /// </summary>
        void RefreshCenter()
        {

            var points = GetOuterPoints();

            Geometry.GeneralVector accumulatedSum = GeneralVector.Zero;

            foreach (var point in points)
            {
                accumulatedSum += point.Center;
            }

            accumulatedSum /= points.Length;

            this.Center = accumulatedSum;
        }
        /// <summary>
        /// Cached list of interior points from all cell side lines; filled on first read of
        /// SideLinesPoints.
        /// </summary>
        private List<SpacePoint> _SideLinesPoints;
        public ICollection<SpacePoint> SideLinesPoints
        {
            get
            {

                if (_SideLinesPoints == null)
                {
                    _SideLinesPoints = new List<SpacePoint>();

                    foreach (var item in _InnerCells)
                        for (int s = 0; s < 4; s++)
                        {
                            // Only positions 1 to PointsCount − 2 are taken, because the two ends
                            // are cell corners moved with ShapePoints. A line of five points adds
                            // its middle three.
                            var line = item.Item2.SideLines[s];
                            if (line != null)
                            {
                                for (int i = 1; i < line.PointsCount - 1; i++)
                                {
                                    if (!_SideLinesPoints.Contains(line[i]))
                                        _SideLinesPoints.Add(line[i]);
                                }
                            }
                        }
                }

                return _SideLinesPoints;
            }
        }


        /// <summary>
        /// Shifts Center, every control point and every side-line point by the normal vector scaled
        /// to the given length. The grid is cleared afterwards because its points are not moved.
        /// </summary>
        public void MoveAlongNormal(double length)
        {
            GeneralVector extended = this.NormalAxis.Vector.Extend(length);
            this.Center += extended;
            foreach (var v in this.ShapePoints)
            {
                v.Center += extended;
            }

            foreach (var v in this.SideLinesPoints)
                v.Center += extended;

            ClearGrid();
        }

        /// <summary>
        /// The group's normal axis is revolved about the given axis, and its two ends give the new
        /// Center and UpVector. Control and side-line points are revolved about the same axis by
        /// the same angle, then the grid is cleared.
        /// </summary>
        public void RotateAround(Axis axis, double angle)
        {
            Axis rev = axis.Revolve(this.NormalAxis, angle);



            this.Center = rev.FirstPoint;
            this.UpVector = rev.SecondPoint - this.Center;

            foreach (var v in this.ShapePoints)
            {
                v.Center = axis.Revolve(v.Center, angle);
            }

            foreach (var v in this.SideLinesPoints)
                v.Center = axis.Revolve(v.Center, angle);

            ClearGrid();
        }

        /// <summary>
        /// Rotates about the group's own normal axis, so the shape turns in its plane.
        /// </summary>
        public void Twist(double twistingAngle)
        {
            RotateAround(NormalAxis, twistingAngle);
        }

        /// <summary>
        /// Moves each control and side-line point by the offset that ScaledExtend gives for the
        /// group Center and the factor. Center itself does not move, and the grid is cleared
        /// afterwards.
        /// </summary>
        public void ScaledExtend(double scalingFactor)
        {
            foreach (var v in ShapePoints)
            {
                GeneralVector newCenter = v.Center + v.Center.ScaledExtend(Center, scalingFactor);
                v.Center = newCenter;

            }

            foreach (var v in this.SideLinesPoints)
                v.Center = v.Center + v.Center.ScaledExtend(Center, scalingFactor);
            ClearGrid();
        }

        /// <summary>
        /// Only reverses UpVector; points and grid are not changed.
        /// </summary>
        public void InvertNormal()
        {
            this.UpVector = GeneralVector.Zero - this.UpVector;
        }

        /// <summary>
        /// Copies only the cells at the given list positions. Point mapping in the collection
        /// overload still covers every cell, so corner lookups succeed for any chosen subset.
        /// </summary>
        public IMovableBody Copy(params int[] indices)
        {
            List<MorphedQuad> cells = new List<MorphedQuad>();

            for (int i = 0; i < indices.Length; i++)
            {
                cells.Add(_InnerCells[indices[i]].Item2);
            }

            return Copy(cells);
        }

        public IMovableBody Copy()
        {
            return Copy(this.InnerCells);
        }

        /// <summary>
        /// Deep-copies the given cells onto new points. Each control point of the group gets one
        /// new point, so cells that share a point still share its copy. Side curves, side lines and
        /// stretching functions are rebuilt on those points. Each copy is stored with its original
        /// as source, which MakeGrid() uses to take grid sizes.
        /// </summary>
        public IMovableBody Copy(ICollection<MorphedQuad> cells)
        {

            Dictionary<SpacePoint, SpacePoint> map_space_points = new Dictionary<SpacePoint, SpacePoint>();
            foreach (var mj in this.InnerCells)
            {
                foreach (SpacePoint pj in mj.ControlPoints)
                {
                    SpacePoint VALUEZ;
                    if (!map_space_points.TryGetValue(pj, out VALUEZ))
                    {
                        VALUEZ = new SpacePoint(pj.Center);
                        map_space_points.Add(pj, VALUEZ);
                    }
                }
            }
            Dictionary<SpaceLineStrips, SpaceLineStrips> map_side_lines = new Dictionary<SpaceLineStrips, SpaceLineStrips>();

            List<Tuple<MorphedQuad, MorphedQuad>> morphed_qc_map = new List<Tuple<MorphedQuad, MorphedQuad>>();
            foreach (var qc in cells)
            {
                var qc0 = qc[0];
                var qc1 = qc[1];
                var qc2 = qc[2];
                var qc3 = qc[3];
                var qc0_0 = qc0[0];
                var qc0_3 = qc0[3];

                var qc1_0 = qc1[0];
                var qc1_3 = qc1[3];

                var qc2_0 = qc2[0];
                var qc2_3 = qc2[3];

                var qc3_0 = qc3[0];
                var qc3_3 = qc3[3];

                var qc0_0_ = map_space_points[qc0_0];
                var qc0_3_ = map_space_points[qc0_3];


                var qc1_0_ = map_space_points[qc1_0];
                var qc1_3_ = map_space_points[qc1_3];


                var qc2_0_ = map_space_points[qc2_0];
                var qc2_3_ = map_space_points[qc2_3];


                var qc3_0_ = map_space_points[qc3_0];
                var qc3_3_ = map_space_points[qc3_3];


                // Before a new curve is built, the mapped end points are asked for a curve that
                // already owns both. An edge shared with a cell copied earlier then reuses that
                // curve instead of getting a second one.
                SpaceBezierCurve qc0_ = qc0_0_.GetSharedOwnerBetweenMeAnd<SpaceBezierCurve>(qc0_3_);
                SpaceBezierCurve qc1_ = qc1_0_.GetSharedOwnerBetweenMeAnd<SpaceBezierCurve>(qc1_3_);
                SpaceBezierCurve qc2_ = qc2_0_.GetSharedOwnerBetweenMeAnd<SpaceBezierCurve>(qc2_3_);
                SpaceBezierCurve qc3_ = qc3_0_.GetSharedOwnerBetweenMeAnd<SpaceBezierCurve>(qc3_3_);


                if (qc0_ == null)
                    qc0_ = new SpaceBezierCurve(map_space_points[qc0[0]],
                                                  map_space_points[qc0[1]],
                                                  map_space_points[qc0[2]],
                                                  map_space_points[qc0[3]]);

                if (qc1_ == null)
                    qc1_ = new SpaceBezierCurve(map_space_points[qc1[0]],
                                                  map_space_points[qc1[1]],
                                                  map_space_points[qc1[2]],
                                                  map_space_points[qc1[3]]);

                if (qc2_ == null)
                    qc2_ = new SpaceBezierCurve(map_space_points[qc2[0]],
                                                  map_space_points[qc2[1]],
                                                  map_space_points[qc2[2]],
                                                  map_space_points[qc2[3]]);

                if (qc3_ == null)
                    qc3_ = new SpaceBezierCurve(map_space_points[qc3[0]],
                                                  map_space_points[qc3[1]],
                                                  map_space_points[qc3[2]],
                                                  map_space_points[qc3[3]]);


                SpaceLineStrips qsl3_0 = null;
                SpaceLineStrips qsl3_1 = null;
                SpaceLineStrips qsl3_2 = null;
                SpaceLineStrips qsl3_3 = null;


                // Each original side line is copied once through map_side_lines, and its two ends
                // are replaced with the mapped corner points. Neighbouring copies therefore share
                // one side line, which ends on the copied corners.
                if (qc.SideLines[0] != null)
                {
                    if (!map_side_lines.ContainsKey(qc.SideLines[0]))
                    {
                        qsl3_0 = (SpaceLineStrips)qc.SideLines[0].Copy();
                        qsl3_0.ReplacePoint(0, map_space_points[qc.SideLines[0][0]]);
                        qsl3_0.ReplacePoint(qsl3_0.PointsCount - 1, map_space_points[qc.SideLines[0][qsl3_0.PointsCount - 1]]);
                        map_side_lines[qc.SideLines[0]] = qsl3_0;
                    }
                    else
                        qsl3_0 = map_side_lines[qc.SideLines[0]];
                }

                if (qc.SideLines[1] != null)
                {
                    if (!map_side_lines.ContainsKey(qc.SideLines[1]))
                    {
                        qsl3_1 = (SpaceLineStrips)qc.SideLines[1].Copy();
                        qsl3_1.ReplacePoint(0, map_space_points[qc.SideLines[1][0]]);
                        qsl3_1.ReplacePoint(qsl3_1.PointsCount - 1, map_space_points[qc.SideLines[1][qsl3_1.PointsCount - 1]]);
                        map_side_lines[qc.SideLines[1]] = qsl3_1;
                    }
                    else
                        qsl3_1 = map_side_lines[qc.SideLines[1]];
                }

                if (qc.SideLines[2] != null)
                {
                    if (!map_side_lines.ContainsKey(qc.SideLines[2]))
                    {
                        qsl3_2 = (SpaceLineStrips)qc.SideLines[2].Copy();
                        qsl3_2.ReplacePoint(0, map_space_points[qc.SideLines[2][0]]);
                        qsl3_2.ReplacePoint(qsl3_2.PointsCount - 1, map_space_points[qc.SideLines[2][qsl3_2.PointsCount - 1]]);
                        map_side_lines[qc.SideLines[2]] = qsl3_2;
                    }
                    else
                        qsl3_2 = map_side_lines[qc.SideLines[2]];
                }

                if (qc.SideLines[3] != null)
                {
                    if (!map_side_lines.ContainsKey(qc.SideLines[3]))
                    {
                        qsl3_3 = (SpaceLineStrips)qc.SideLines[3].Copy();
                        qsl3_3.ReplacePoint(0, map_space_points[qc.SideLines[3][0]]);
                        qsl3_3.ReplacePoint(qsl3_3.PointsCount - 1, map_space_points[qc.SideLines[3][qsl3_3.PointsCount - 1]]);
                        map_side_lines[qc.SideLines[3]] = qsl3_3;
                    }
                    else
                        qsl3_3 = map_side_lines[qc.SideLines[3]];
                }
                // The copy keeps the original's Touched state and gets a "Copied." name prefix;
                // corners come from the point map so they match the side curves.
                MorphedQuad qc_ = new MorphedQuad();
                qc_.Touched = qc.Touched;
                qc_.Name = "Copied." + qc.Name;
                qc_.TopLeftCorner = map_space_points[qc.TopLeftCorner];
                qc_.TopRightCorner = map_space_points[qc.TopRightCorner];
                qc_.BottomRightCorner = map_space_points[qc.BottomRightCorner];
                qc_.BottomLeftCorner = map_space_points[qc.BottomLeftCorner];
                qc_.SetSide(0, qc0_);
                qc_.SetSide(1, qc1_);
                qc_.SetSide(2, qc2_);
                qc_.SetSide(3, qc3_);

                qc_.SideLines[0] = qsl3_0;
                qc_.SideLines[1] = qsl3_1;
                qc_.SideLines[2] = qsl3_2;
                qc_.SideLines[3] = qsl3_3;

                MorphedQuad.CopyStretchingFunctions(qc, qc_);

                morphed_qc_map.Add(new Tuple<MorphedQuad, MorphedQuad>(qc, qc_));
            }

            MorphedQuadGroup result = new MorphedQuadGroup();
            foreach (var item in morphed_qc_map)
            {
                result.AddCell(item.Item1, item.Item2);
            }
            // Group materials are set after all cells are added, so the setters push them onto
            // every new cell.
            result.SurfaceMaterial = this.SurfaceMaterial;
            result.EdgesMaterial = this.EdgesMaterial;

            // Each pair was added through AddCell, so the new group must hold as many cells as
            // were copied; otherwise an exception is thrown.
            if (result.Count != morphed_qc_map.Count)
                throw new ModelingException("New Quad Cell Group wasn't the same number as the source one .. which indicates there is an error");

            // The copy keeps the source's Center and UpVector without recomputing them from its
            // points.
            result.Center = this.Center;
            result.UpVector = this.UpVector;
            return result;
        }

        /// <summary>
        /// Writes only the group's Guid, Center, UpVector and one Guid reference per cell; cell
        /// geometry is not included here.
        /// </summary>
        public override string ToXml(short tabs = 0)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            sb.AppendLine(GetTabs(tabs) + string.Format("<QuadCellGroup ver=\"1\" Guid=\"{0}\" Center=\"{1}\" UpVector=\"{2}\" >", this.Id.ToString(), this.Center.ToString(), this.UpVector.ToString()));
            foreach (var qc in this._InnerCells)
            {
                string z = string.Format("<QuadCell Guid=\"{0}\" />", qc.Item2.Id.ToString());
                sb.AppendLine(GetTabs((short)(tabs + 1)) + z);
            }
            sb.AppendLine(GetTabs(tabs) + "</QuadCellGroup>");
            return sb.ToString();
        }

        /// <summary>
        /// When set, grid points are listed and drawn as editable controls; it is hidden from
        /// property browsers.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.Description("Open the grid points for movement")]
        public bool EditGridPoints { get; set; }
        /// <summary>
        /// Yields each merged grid point only while EditGridPoints is set; otherwise the sequence
        /// is empty.
        /// </summary>
        public override IEnumerable<Model> GetEditControlsEnumerator()
        {
            if (this.EditGridPoints)
            {
                var grid_points = this.GetGridPoints();
                foreach (var p in grid_points)
                    yield return p;
            }
        }
        /// <summary>
        /// In selection mode each grid point is drawn in its own pick colour; otherwise all points
        /// are drawn with one fixed material.
        /// </summary>
        public override void DrawEditControls(bool selection = false)
        {
            if (this.EditGridPoints)
            {
                var grid_points = this.GetGridPoints();
                if (selection)
                {
                    foreach (var p in grid_points)
                    {
                        OpenTK.Graphics.OpenGL.GL.Color4(p.SelectionColorID.ToByteArray());
                        p.RenderForColorPick();
                    }
                }
                else
                {
                    global::FantasticMesh.Material.Red_Rubber.ApplyMaterial(OpenTK.Graphics.OpenGL.MaterialFace.FrontAndBack);
                    foreach (var p in grid_points)
                    {
                        p.OpenGLRender();
                    }
                }
            }
        }

        #region Numerical Grid Stuffs
        #region Nodes
        /// <summary>
        /// Node numbers start at 1 and follow the order of GetGridPoints, so node i is grid point i
        /// − 1 in the VTK export.
        /// </summary>
        public NodeInformation[] NodesInformation()
        {
            var grid_points = GetGridPoints();

            List<NodeInformation> nd = new List<NodeInformation>(grid_points.Length);

            for (int i = 0; i < grid_points.Length; i++)
                nd.Add(new NodeInformation() { Index = i + 1, x = grid_points[i].Center.X, y = grid_points[i].Center.Y, z = grid_points[i].Center.Z });

            return nd.ToArray();
        }

        /// <summary>
        /// Reads the merged point cache, so it counts shared points once.
        /// </summary>
        public override long NodesCount
        {
            get
            {
                return this.GetGridPoints().Length;
            }
        }
        #endregion


        #region Cells
        /// <summary>
        /// Counts elements from the cached list that GetQuadrilateralCells builds.
        /// </summary>
        public override long CellsCount
        {
            get { return this.GetQuadrilateralCells().LongCount(); }
        }

        #region Quality Metrics
        /// <summary>
        /// Average of the element aspect ratios, recomputed on every read. With no elements the
        /// division is 0.0 over 0 and gives NaN.
        /// </summary>
        public override double AverageAspectRatio
        {
            get
            {
                var quad_cells = GetQuadrilateralCells();
                double summation = quad_cells.Sum(x => x.AspectRatio);
                double result = summation / this.CellsCount;
                this._AverageAspectRatio = result;
                return this._AverageAspectRatio.Value;
            }
        }

        private double? _AverageAspectRatio;
        private double? _AverageSkewness;


        /// <summary>
        /// Computed like AverageAspectRatio: the sum of element skewness divided by the element
        /// count, read again each time.
        /// </summary>
        public override double AverageSkewness
        {
            get
            {
                var quad_cells = GetQuadrilateralCells();
                double summation = quad_cells.Sum(x => x.Skewness);
                double result = summation / this.CellsCount;
                this._AverageSkewness = result;
                return this._AverageSkewness.Value;
            }
        }
        #endregion

        #region 
        internal void SetCenter(GeneralVector center)
        {
            this.Center = center;
        }
        #endregion
        #endregion
        #endregion


        #endregion
        #region Old Quad Cell Group Stuffs
        /// <summary>
        /// Moves control points and the existing grid points by delta without clearing the grid.
        /// Grid points come from the cache, so the cache must match the current grid. Each cell's
        /// rendering cache is cleared so the next draw uses the moved points.
        /// </summary>
        public void Translate(GeneralVector delta)
        {
            foreach (var v in this.ShapePoints)
            {
                v.Center += delta;
            }
            SpacePoint[] grid = this.GetGridPoints();
            foreach (SpacePoint g in grid)
                g.Center += delta;

            foreach (var item in this._InnerCells)
                item.Item2.ClearRenderingCache();
        }

        /// <summary>
        /// The new group holds the same cell instances and sources, not copies. AddCell makes the
        /// new group each cell's Owner.
        /// </summary>
        public MorphedQuadGroup Duplicate()
        {
            MorphedQuadGroup result = new MorphedQuadGroup();
            foreach (var item in this._InnerCells)
                result.AddCell(item.Item1, item.Item2);
            return result;
        }
        #endregion

        #region data validation
        /// <summary>
        /// Logs a warning for each cell whose axisymmetric side is 1 or 3 and returns false if any
        /// are found. Cells with no such side pass.
        /// </summary>
        public bool CheckAxisymmetricValidity()
        {
            bool output = true;

            foreach (var item in this.InnerCells)
            {
                int axisymmetrySide;
                if (item.GetAxysimmetricSide(out axisymmetrySide))
                {
                    if ((axisymmetrySide == 1) || (axisymmetrySide == 3))
                    {
                        output = false;
                        GraphicalLogger.LogWarning(item.Name + " axisymmetric side is not 0 or 2 ");
                    }
                }
            }
            return output;
        }
        #endregion
    }
}
