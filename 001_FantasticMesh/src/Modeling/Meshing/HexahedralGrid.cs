/*
 * Holds a volume mesh of hexahedral cells stored as a list of layers, where each layer is a list
 * of cells and the cell at index i in one layer lines up with index i in the others. From those
 * layers it derives and caches the surface: cells with fewer than six neighbours, their visible
 * faces and points, and an OpenGL display list built from them; ClearCellsCache and
 * ClearRenderCache drop these so they are rebuilt. CalculateExportInformation numbers every cell,
 * face and node in OpenFOAM order and fills index maps and statistics, which the count properties,
 * GetIndexed* methods and *Information arrays read until ResetExportInformation clears them.
 * Static helpers walk across neighbouring cells to select strips or whole regions of surface
 * faces, or a line of cells.
 */
using Geometry;
using OpenTK.Graphics.OpenGL;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
namespace FantasticMesh.Modeling.Meshing
{
    public class HexahedralGrid : Model, IExportableMesh, IGrid3D, IGrid2D, IGrid
    {
        /// <summary>
        /// Set only by the constructors; the ceiling constructor compares its cell count with
        /// CeilingGrid's, and the default and id constructors leave both grids null.
        /// </summary>
        protected readonly QuadrilateralGrid BaseGrid;
        protected readonly QuadrilateralGrid CeilingGrid;
        /// <summary>
        /// Layers of cells, bottom to top. MakeLoop and FindCorrespondingCeilingPoint pair cells by
        /// the same list index in the first and last layer, so every layer must keep the same cell
        /// order.
        /// </summary>
        protected List<List<Elements.HexahedronCellElement>> HexahedronBlockLayers;
        /// <summary>
        /// OpenGL display list id compiled by OpenGLRender; null means no list exists yet or it was
        /// deleted and must be compiled again.
        /// </summary>
        private int? ListName;
        private Elements.HexahedronCellElement[] _VisibleCells;
        private Elements.QuadrilateralCellElement[] _VisibleFaces;
        private SpacePoint[] _VisiblePoints;

        /// <summary>
        /// Maps from export index to element, filled by CalculateExportInformation and set to null
        /// by ResetExportInformation; the GetIndexed* methods read them.
        /// </summary>
        private Dictionary<int, SpacePoint> _NodesByIndices;
        private Dictionary<int, Elements.QuadrilateralCellElement> _FacesByIndices;
        private Dictionary<int, Elements.HexahedronCellElement> _CellsByIndices;

        private NodeInformation[] _NodesInformation;
        private FaceInformation[] _FacesInformation;
        private CellInformation[] _CellsInformation;

        /// <summary>
        /// Statistics stay null until CalculateExportInformation sets them, so the properties that
        /// call .Value on them throw InvalidOperationException before that.
        /// </summary>
        private long? _NodesCount;
        private long? _FacesCount;
        private long? _VisibleFacesCount;
        private long? _VisibleCellsCount;
        private long? _CellsCount;
        private double? _AverageAspectRatio;
        private double? _TotalVolume;
        private double? _AverageSkewness;

        /// <summary>
        /// Writing this public field directly skips the cache clearing done by the
        /// RenderVisibleCubes setter, so an already compiled display list keeps the old mode.
        /// </summary>
        public bool _RenderVisibleCubes = false;

        /// <summary>
        /// A new Guid is made for each instance when it is constructed; MeshID only reads it.
        /// </summary>
        private Guid _MeshID = Guid.NewGuid();
        public bool _ExportInformationCalculated = false;
        /// <summary>
        /// Set while numbering runs. Monitor locks are reentrant, so a second call on the same
        /// thread, made while the first still runs, gets past the lock, and this flag makes that
        /// call return at once.
        /// </summary>
        private bool CalculatingInformation = false;
        public HexahedralGrid()
        {
        }
        protected HexahedralGrid(Guid id) : base(id)
        {
        }
        public HexahedralGrid(QuadrilateralGrid baseGrid)
        {
            BaseGrid = baseGrid;
        }
        /// <summary>
        /// The chained constructor stores baseGrid first, and the check then rejects a ceiling
        /// whose cell count differs from the base, e.g. 120 base cells against 118 ceiling cells
        /// throws.
        /// </summary>
        public HexahedralGrid(QuadrilateralGrid baseGrid, QuadrilateralGrid ceilingGrid) : this(baseGrid)
        {
            CeilingGrid = ceilingGrid;
            if (!(baseGrid.Cells.Length == CeilingGrid.Cells.Length))
                throw new GeometryException("The Ceiling Grid doesn't resemble the Base Grid .. which will cause an error in calculations");
        }
        public int CalculationTimeMilliSecond { get; set; }
        /// <summary>
        /// Closes the stack into a ring: for each index i, the four top corners of cell i in the
        /// last layer are replaced by the four bottom corners of cell i in the first layer. Blocks
        /// is indexed with the first layer's count, so the last layer must hold at least as many
        /// cells.
        /// </summary>
        public void MakeLoop()
        {

            var Blocks = HexahedronBlockLayers.Last();
            // the number of falt cells returned should be equal to cells in any layer.
            var ConnectedblockCells = HexahedronBlockLayers.First();
            for (int i = 0; i < ConnectedblockCells.Count; i++)
            {
                //connect the points of the top hexa cell with the bottom hexacell
                //bottom left            

                Blocks[i].AboveBottomLeft.CopyInInformation(ConnectedblockCells[i].UnderBottomLeft);
                // CopyInInformation runs first on the old point, and the reference is then
                // swapped, so the top and bottom cells share one SpacePoint object from here on.
                Blocks[i].AboveBottomLeft = ConnectedblockCells[i].UnderBottomLeft;
                //Bottom Right
                Blocks[i].AboveBottomRight.CopyInInformation(ConnectedblockCells[i].UnderBottomRight);
                Blocks[i].AboveBottomRight = ConnectedblockCells[i].UnderBottomRight;
                //TopLeft
                Blocks[i].AboveTopLeft.CopyInInformation(ConnectedblockCells[i].UnderTopLeft);
                Blocks[i].AboveTopLeft = ConnectedblockCells[i].UnderTopLeft;
                //Top Right
                Blocks[i].AboveTopRight.CopyInInformation(ConnectedblockCells[i].UnderTopRight);
                Blocks[i].AboveTopRight = ConnectedblockCells[i].UnderTopRight;
            }
        }
        /// <summary>
        /// Only derived grids give a real transform; calling it on this class always throws.
        /// </summary>
        public virtual GeneralVector TransformPoint(GeneralVector point)
        {
            throw new Exception("This method should be overrided");
        }
        public ICollection<List<Elements.HexahedronCellElement>> Layers
        {
            get
            {
                return HexahedronBlockLayers;
            }
        }
        /// <summary>
        /// A hexahedron has six faces, so a cell with fewer than six neighbour cells has at least
        /// one face on the outside and counts as visible. The loop holds a lock on the layer list
        /// so that RemoveCell, which locks the same list, cannot change it during the scan.
        /// </summary>
        public Elements.HexahedronCellElement[] GetVisibleHexahedraElements()
        {
            List<Elements.HexahedronCellElement> visibles = new List<Elements.HexahedronCellElement>();
            lock (HexahedronBlockLayers)
            {
                foreach (var item in HexahedronBlockLayers)
                {
                    foreach (var cell in item)
                    {
                        if (cell.NeighborCellsCount < 6)
                        {
                            visibles.Add(cell);
                        }
                    }
                }
                return visibles.ToArray();
            }
        }
        /// <summary>
        /// Concatenates the visible faces of each visible cell, in layer order, then cell order.
        /// </summary>
        private Elements.QuadrilateralCellElement[] GetVisibleQuadrilateralFaces()
        {
            var hexazons = VisibleCells;
            List<Elements.QuadrilateralCellElement> Faces = new List<Elements.QuadrilateralCellElement>();
            foreach (var hexazon in hexazons)
            {
                Faces.AddRange(hexazon.VisibleFaces);
            }

            return Faces.ToArray();
        }

        /// <summary>
        /// Built on first read and kept until OnClearCache or ClearLastLayerCache sets the field
        /// back to null.
        /// </summary>
        public Elements.HexahedronCellElement[] VisibleCells
        {
            get
            {
                if (_VisibleCells == null)
                {
                    lock (MyLockObject)
                    {
                        _VisibleCells = GetVisibleHexahedraElements();
                    }
                }
                return _VisibleCells;
            }
        }

        /// <summary>
        /// Cached the same way as VisibleCells and built from it, so clearing the cell cache must
        /// clear this one too.
        /// </summary>
        public Elements.QuadrilateralCellElement[] VisibleFaces
        {
            get
            {
                if (_VisibleFaces == null)
                {
                    lock (MyLockObject)
                    {
                        _VisibleFaces = GetVisibleQuadrilateralFaces();
                    }
                }
                return _VisibleFaces;
            }
        }

        public Elements.QuadrilateralCellElement[] GetQuadrilateralCells() => VisibleFaces;

        public SpacePoint[] GetOuterPoints()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Cached in _VisiblePoints without a lock; the cache is dropped along with the visible
        /// cells.
        /// </summary>
        public SpacePoint[] GetVisiblePoints()
        {
            if (_VisiblePoints == null)
            {
                var viscells = VisibleCells;
                List<SpacePoint> Points = new List<SpacePoint>();
                foreach (var cell in viscells)
                {
                    foreach (var point in cell.SpacePoints)
                    {
                        // Only points that belong to 1, 2 or 4 hexahedra are kept; points shared
                        // by any other number of cells, such as 3 or 8, are left out. A point is
                        // added once per visible cell that holds it, so the array can hold the
                        // same point more than once.
                        if (point.InHexaCellsCount == 2 || point.InHexaCellsCount == 1)
                            Points.Add(point);
                        else if (point.InHexaCellsCount == 4)
                        {
                            Points.Add(point);
                        }
                    }
                }
                _VisiblePoints = Points.ToArray();
            }
            return _VisiblePoints;
        }

        [System.ComponentModel.Description("Renders the visible cubes instead of only their faces")]
        public bool RenderVisibleCubes
        {
            get { return _RenderVisibleCubes; }
            // Caches are cleared before the flag changes, so the next OpenGLRender compiles a new
            // display list in the new mode; this calls ClearCellsCache, which needs the layers to
            // be filled.
            set
            {
                ClearCellsCache();
                _RenderVisibleCubes = value;
            }
        }
        /// <summary>
        /// Compiles all surface quads into one display list on the first call and replays it with
        /// GL.CallList on every call after that, so changes to the cells show up only after
        /// ClearRenderCache or ClearCellsCache deletes the list.
        /// </summary>
        public override void OpenGLRender()
        {
            if (HexahedronBlockLayers == null)
                throw new ModelingException("HexahedronBlockLayers data hasn't been filled yet");
            // The null check is made outside the lock and not repeated inside it.
            if (ListName == null)
                lock (MyLockObject)
                {
                    int list = GL.GenLists(1);
                    ListName = list;
                    GL.NewList(list, ListMode.Compile);
                    GL.Begin(PrimitiveType.Quads);
                    foreach (var Cells in HexahedronBlockLayers)
                        foreach (var HexaVolume in Cells)
                        {
                            if (HexaVolume.NeighborCellsCount < 6)
                            {
                                // In cube mode, all six faces of each surface cell are drawn,
                                // numbered 1 to 6, including faces shared with neighbours;
                                // otherwise only the faces without a neighbour are drawn.
                                if (_RenderVisibleCubes)
                                    for (int F = 1; F <= 6; F++)
                                    {
                                        var normal = HexaVolume.GetFaceNormal(F);
                                        GL.Normal3(normal.X, normal.Y, normal.Z);
                                        foreach (var point in HexaVolume.GetQuadrilateralFace(F).Points)
                                        {
                                            GL.Vertex3(point.X1, point.X2, point.X3);
                                        }
                                    }
                                else
                                    foreach (var VisibleFaces in HexaVolume.VisibleFaces)
                                    {
                                        var o = HexaVolume.GetFaceOrientation(VisibleFaces);
                                        var Rnormal = HexaVolume.GetFaceNormal(o);
                                        GL.Normal3(Rnormal.X, Rnormal.Y, Rnormal.Z);
                                        // Points are taken in the outward right-handed order for
                                        // the face's orientation, so the quad's winding agrees
                                        // with the normal set just before it.
                                        var points = HexaVolume.GetFacePointsOutward_RightHanded(o);
                                        foreach (var point in points)
                                        {
                                            GL.Vertex3(point.Center.X1, point.Center.X2, point.Center.X3);
                                        }
                                    }
                            }
                        }
                    GL.End();
                    GL.EndList();
                }
            GL.CallList(ListName.Value);
        }
        /// <summary>
        /// Builds a new QuadrilateralGrid from the top faces of the last layer on each read;
        /// nothing is cached.
        /// </summary>
        public QuadrilateralGrid AboveCells
        {
            get
            {
                var Above = HexahedronBlockLayers.Last();
                return new QuadrilateralGrid(Above.Select((a) => a.AboveQuadrilateralElement).ToArray());
            }
        }

        /// <summary>
        /// Points shared by neighbouring cells appear in several cells, so they are collected in a
        /// dictionary keyed by point Id to keep one of each; the output order is the dictionary's
        /// enumeration order, not export order.
        /// </summary>
        public SpacePoint[] GetGridPoints()
        {
            Dictionary<Guid, SpacePoint> gridPoints = new Dictionary<Guid, SpacePoint>();
            foreach (var cells in HexahedronBlockLayers)
            {
                foreach (var cell in cells)
                {
                    foreach (var point in cell.SpacePoints)
                    {
                        if (!gridPoints.ContainsKey(point.Id))
                        {
                            gridPoints.Add(point.Id, point);
                        }
                    }
                }
            }
            return gridPoints.Values.ToArray();
        }

        /// <summary>
        /// Merges the layers with Union, which drops repeated cells by Equals; with an empty layer
        /// list the method returns null instead of an empty array.
        /// </summary>
        public Elements.HexahedronCellElement[] GetHexahedronCells()
        {
            Elements.HexahedronCellElement[] hexaCells = null;
            foreach (var cells in HexahedronBlockLayers)
            {
                if (hexaCells == null)
                    hexaCells = cells.ToArray();
                else
                {
                    hexaCells = hexaCells.Union(cells).ToArray();
                }
            }

            return hexaCells;
        }


        /// <summary>
        /// Each cell is detached from its neighbouring cells, faces and points before the layer
        /// list is emptied, and the display list is then deleted while ListName is still set.
        /// </summary>
        public override void GraphicDispose()
        {
            if (HexahedronBlockLayers != null)
            {
                foreach (var cells in HexahedronBlockLayers)
                {
                    foreach (var cell in cells)
                    {
                        cell.RemoveFootageFromMyAroundCellsAndFacesAndPoints();
                    }
                }
                HexahedronBlockLayers.Clear();
            }
            if (ListName != null)
            {
                GL.DeleteLists(ListName.Value, 1);
                ListName = null;
            }

            base.GraphicDispose();
        }
        /// <summary>
        /// The combined grid gets no base or ceiling grid. AddRange copies references to the same
        /// inner layer lists, so removing cells from the combined grid also changes the source
        /// grids' layers.
        /// </summary>
        public static HexahedralGrid CombineGrids(params HexahedralGrid[] grids)
        {
            var grd = new HexahedralGrid();
            grd.HexahedronBlockLayers = new List<List<Elements.HexahedronCellElement>>();
            foreach (var g in grids)
            {
                // Layers keep the order of the grids passed in, so the last grid's top layer
                // becomes the combined grid's last layer.
                grd.HexahedronBlockLayers.AddRange(g.HexahedronBlockLayers);
            }
            grd.ClearCellsCache();
            return grd;
        }
        /// <summary>
        /// Looks for groundPoint among the bottom corners of the first layer's cells and returns
        /// the same corner on top of the cell with the same index in the last layer. Example: if it
        /// is UnderBottomLeft of cell 3 in layer 0, the result is AboveBottomLeft of cell 3 in the
        /// top layer. Corners are tested as top right, top left, bottom left, bottom right, and the
        /// first match wins; with no layers, or no match, it returns null.
        /// </summary>
        public SpacePoint FindCorrespondingCeilingPoint(SpacePoint groundPoint)
        {
            if (HexahedronBlockLayers != null)
            {
                var GrondCells = HexahedronBlockLayers.ElementAt(0);
                var layercounts = GrondCells.Count;
                for (int i = 0; i < layercounts; i++)
                {
                    var HCell = GrondCells[i];
                    if (HCell.UnderTopRight.Equals(groundPoint))
                    {
                        return HexahedronBlockLayers.Last()[i].AboveTopRight;
                    }
                    else if (HCell.UnderTopLeft.Equals(groundPoint))
                    {
                        return HexahedronBlockLayers.Last()[i].AboveTopLeft;
                    }
                    else if (HCell.UnderBottomLeft.Equals(groundPoint))
                    {
                        return HexahedronBlockLayers.Last()[i].AboveBottomLeft;
                    }
                    else if (HCell.UnderBottomRight.Equals(groundPoint))
                    {
                        return HexahedronBlockLayers.Last()[i].AboveBottomRight;
                    }
                }
                return null;
            }
            else
                return null;
        }

        /// <summary>
        /// Drops the three lazily built visible arrays so their next read rebuilds them from the
        /// cells.
        /// </summary>
        protected override void OnClearCache()
        {
            _VisiblePoints = null;
            _VisibleFaces = null;
            _VisibleCells = null;
        }
        /// <summary>
        /// Clears in three steps: each cell's neighbour and face cache, then the model caches
        /// through ClearCache, then the display list. It enumerates HexahedronBlockLayers, so it
        /// throws if the layers were never set.
        /// </summary>
        public void ClearCellsCache()
        {
            foreach (var cells in HexahedronBlockLayers)
            {
                foreach (var cell in cells)
                {
                    cell.ClearMySideCells_and_Faces_Cache();
                }
            }

            ClearCache();
            ClearRenderCache();
        }

        /// <summary>
        /// Deleting the list and nulling ListName makes the next OpenGLRender compile a new one.
        /// </summary>
        public void ClearRenderCache()
        {
            if (ListName != null)
            {
                GL.DeleteLists(ListName.Value, 1);
                ListName = null;
            }
        }

        /// <summary>
        /// Clears only the visible arrays and the side caches of the last layer's cells; other
        /// layers' caches and the display list are left as they are.
        /// </summary>
        public void ClearLastLayerCache()
        {
            this._VisiblePoints = null;
            this._VisibleFaces = null;
            this._VisibleCells = null;
            var lastLayer = HexahedronBlockLayers.LastOrDefault();
            if (lastLayer != null)
            {
                foreach (var hexa in lastLayer)
                    hexa.ClearMySideCells_and_Faces_Cache();
            }
        }

        public void StlSurfaceExport(string model_name, string stlFile)
        {
            // Only visible faces are written, so the STL holds the surface of the mesh and no
            // internal faces; StreamWriter replaces any existing file at this path.
            var Faces = VisibleFaces;
            using (var sw = new System.IO.StreamWriter(stlFile))
            {
                sw.WriteLine($"solid {model_name}");
                for (int i = 0; i < Faces.Length; i++)
                {
                    var face = Faces[i];
                    // Each quadrilateral is written as two triangles, TL-BR-TR and BR-TL-BL, which
                    // both use the normal of the whole quad. A face that is not planar is
                    // therefore written with one shared normal.
                    var normal = face.Quadrilateral.Normal;
                    var tri1 = face.Quadrilateral.UpperLeftTriangle;
                    var tri2 = face.Quadrilateral.LowerRightTriangle;
                    //FIRST TRIANGLE
                    sw.WriteLine(FormattableString.Invariant($"\tfacet normal {normal.X} {normal.Y} {normal.Z}"));
                    sw.WriteLine($"\t\touter loop");
                    sw.WriteLine(FormattableString.Invariant($"\t\t\tvertex {face.Quadrilateral.TopLeft.X} {face.Quadrilateral.TopLeft.Y} {face.Quadrilateral.TopLeft.Z}"));
                    sw.WriteLine(FormattableString.Invariant($"\t\t\tvertex {face.Quadrilateral.BottomRight.X} {face.Quadrilateral.BottomRight.Y} {face.Quadrilateral.BottomRight.Z}"));
                    sw.WriteLine(FormattableString.Invariant($"\t\t\tvertex {face.Quadrilateral.TopRight.X} {face.Quadrilateral.TopRight.Y} {face.Quadrilateral.TopRight.Z}"));
                    sw.WriteLine($"\t\tendloop");
                    sw.WriteLine($"\tendfacet");

                    sw.WriteLine(FormattableString.Invariant($"\tfacet normal {normal.X} {normal.Y} {normal.Z}"));
                    sw.WriteLine($"\t\touter loop");
                    sw.WriteLine(FormattableString.Invariant($"\t\t\tvertex {face.Quadrilateral.BottomRight.X} {face.Quadrilateral.BottomRight.Y} {face.Quadrilateral.BottomRight.Z}"));
                    sw.WriteLine(FormattableString.Invariant($"\t\t\tvertex {face.Quadrilateral.TopLeft.X} {face.Quadrilateral.TopLeft.Y} {face.Quadrilateral.TopLeft.Z}"));
                    sw.WriteLine(FormattableString.Invariant($"\t\t\tvertex {face.Quadrilateral.BottomLeft.X} {face.Quadrilateral.BottomLeft.Y} {face.Quadrilateral.BottomLeft.Z}"));
                    sw.WriteLine($"\t\tendloop");
                    sw.WriteLine($"\tendfacet");
                }
                sw.WriteLine($"endsolid");
            }
        }

        /// <summary>
        /// Removes a line of up to level cells: it starts at hc, and at each step goes through the
        /// face whose orientation GetCorrespondingOrientation pairs with the face it came in by.
        /// Example: level 3 removes hc and the next two cells, or fewer if a step finds no side
        /// cell.
        /// </summary>
        public void RemoveCell(Elements.HexahedronCellElement hc, Elements.QuadrilateralCellElement sourceFace, int level = 1)
        {
            lock (HexahedronBlockLayers)
            {
                //get the whole limb

                //find the limb
                int lvl = level;
                Elements.QuadrilateralCellElement source = sourceFace;
                Elements.HexahedronCellElement cell = hc;
                var limbCells = new List<Elements.HexahedronCellElement>();
                limbCells.Add(cell);
                // The face shared with the next cell becomes the source for the next step, so each
                // step measures orientation in the cell it has just entered.
                while (lvl > 1)
                {
                    var orientation1 = cell.GetFaceOrientation(source);
                    var orientation = Elements.HexahedronCellElement.GetCorrespondingOrientation(orientation1);
                    source = cell.GetSideFace(orientation);
                    cell = cell.GetSideCell(orientation);
                    if (cell == null)
                    {
                        break;
                    }

                    limbCells.Add(cell);
                    lvl--;
                }



                // Each cell is looked for in every layer and removed from the first layer that has
                // it; its links to neighbours are cut first so the neighbours see the new surface.
                for (int i = 0; i < limbCells.Count; i++)
                {
                    var delcell = limbCells[i];
                    foreach (var layer in HexahedronBlockLayers)
                    {
                        var finded = layer.FirstOrDefault((x) => x.Equals(delcell));
                        if (finded != null)
                        {
                            lock (delcell)
                            {
                                delcell.RemoveFootageFromMyAroundCellsAndFacesAndPoints();
                                layer.Remove(delcell);
                            }
                            break;
                        }
                    }
                }
                // Neighbours of removed cells gain visible faces, so every cached visible set and
                // the display list must be rebuilt.
                ClearCellsCache();
            }
        }

        public Guid MeshID
        {
            get
            {
                return _MeshID;
            }
        }

        public bool ExportInformationCalculated
        {
            get
            {
                return _ExportInformationCalculated;
            }
            set
            {
                _ExportInformationCalculated = value;
            }
        }
        /// <summary>
        /// Numbers everything for export in one pass under the static lock: first all cells, then
        /// internal faces with their nodes, then boundary faces grouped by patch with their nodes.
        /// It also sums aspect ratio, volume and skewness. It returns at once if the numbers
        /// already exist, so ResetExportInformation must run before numbering a changed mesh.
        /// </summary>
        public void CalculateExportInformation()
        {
            lock (MyLockObject)
            {
                if (ExportInformationCalculated)
                    return;
                if (CalculatingInformation)
                {
                    return;
                }

                CalculatingInformation = true;

                _NodesByIndices = new Dictionary<int, SpacePoint>();
                _FacesByIndices = new Dictionary<int, Elements.QuadrilateralCellElement>();
                _CellsByIndices = new Dictionary<int, Elements.HexahedronCellElement>();

                var NodesCounter = 0;
                var FacesCounter = 0;
                var CellsCounter = 0;
                _VisibleFacesCount = (long)0;
                _VisibleCellsCount = (long)0;

                double AspectRatioSumter = 0d;
                double TotalVolume = 0d;
                double SkewnessSumter = 0d;

                //Progress Max = overall elements.
                int VisibleCells = HexahedronBlockLayers.Sum((x) => x.Count((y) => y.VisibleFaces.Length > 0));
                ProgressMax = HexahedronBlockLayers.Sum((x) => x.Count) + VisibleCells;
                ProgressValue = 0;

                ProgressMessage = "Processing Internal Faces ...";
                // Every cell is numbered before any face, so that each cell takes its internal
                // faces in the order of the cells across them: OpenFOAM wants internal faces
                // sorted by owner, then by neighbour (upper triangular order).
                foreach (var cell in HexahedronBlockLayers.SelectMany((x) => x))
                {
                    if (!cell.ExportIndex.HasValue)
                    {
                        cell.ExportIndex = CellsCounter;
                        _CellsByIndices.Add(cell.ExportIndex.Value, cell);
                        CellsCounter++;
                    }
                }
                // Layers and cells are visited in the same order the numbering loop used, so each
                // cell is reached in rising index order.
                for (int i = 0; i < HexahedronBlockLayers.Count; i++)
                {
                    var layer = HexahedronBlockLayers[i];
                    for (int r = 0; r < layer.Count; r++)
                    {
                        var cell = layer[r];
                        //Only internal faces
                        foreach (var face in cell.InternalFaces.OrderBy((f) => cell.GetSideCell(cell.GetFaceOrientation(f)).ExportIndex))
                        {
                            if (!face.ExportIndex.HasValue)
                            {
                                face.ExportIndex = FacesCounter;
                                _FacesByIndices.Add(face.ExportIndex.Value, face);
                                FacesCounter++;
                                // The first cell to reach a face numbers it and becomes its owner;
                                // the cell across it reaches it later and is recorded as
                                // neighbour. With fresh numbering, this makes the owner the
                                // lower-numbered cell.
                                face.OwnerCell = cell;
                            }
                            else
                            {
                                face.NeighbourCell = cell;
                            }

                            foreach (var point in face.Points)
                            {
                                if (!point.ExportIndex.HasValue)
                                {
                                    point.ExportIndex = NodesCounter;
                                    _NodesByIndices.Add(point.ExportIndex.Value, point);
                                    NodesCounter++;
                                }
                            }
                        }
                        // Cached quadrilaterals are switched on only while the three quality
                        // values are read, and off again afterwards.
                        cell.UseCachedQuadrilaterals = true;
                        AspectRatioSumter += cell.AspectRatio;
                        TotalVolume += cell.Volume;
                        SkewnessSumter += cell.Skewness;
                        cell.UseCachedQuadrilaterals = false;
                        ProgressValue++;
                    }
                }

                ProgressMessage = "Processing Boundary Faces ...";

                List<Elements.BoundaryFace> boundaryFaces = new List<Elements.BoundaryFace>();
                for (int j = 0; j < HexahedronBlockLayers.Count; j++)
                {
                    var layer = HexahedronBlockLayers[j];
                    // Only cells with at least one visible face take part here; their visible
                    // faces become boundary faces.
                    var VisibleCells_Layer = layer.Where((vc) => vc.VisibleFaces.Length > 0).ToArray();

                    _VisibleCellsCount = this._VisibleCellsCount + VisibleCells_Layer.Length;

                    foreach (var cell in VisibleCells_Layer)
                    {
                        if (!cell.ExportIndex.HasValue)
                        {
                            cell.ExportIndex = CellsCounter;
                            _CellsByIndices.Add(cell.ExportIndex.Value, cell);
                            CellsCounter++;
                        }

                        _VisibleFacesCount = this._VisibleFacesCount + cell.VisibleFaces.Length;

                        foreach (var face in cell.VisibleFaces)
                        {
                            var bFace = new Elements.BoundaryFace();
                            bFace.Cell = cell;
                            bFace.Face = face;
                            if (face.BoundaryPatch != null)
                                bFace.PatchNumber = face.PatchNumber;
                            boundaryFaces.Add(bFace);
                        }
                        ProgressValue++;
                    }
                }

                ProgressMessage = "Ordering Boundary Faces by Patch Number ...";
                // OrderBy is a stable sort, so faces with the same patch number keep their layer
                // and cell order while each patch's faces end up next to each other.
                var orderedBoundaries = boundaryFaces.OrderBy((bf) => bf.PatchNumber);

                foreach (var item in orderedBoundaries)
                {
                    if (!item.Face.ExportIndex.HasValue)
                    {
                        item.Face.ExportIndex = FacesCounter;
                        _FacesByIndices.Add(item.Face.ExportIndex.Value, item.Face);
                        FacesCounter++;
                        item.Face.OwnerCell = item.Cell;
                    }
                    else
                    {
                        // A face numbered already in the internal pass keeps its index and owner,
                        // and only its neighbour is cleared.
                        item.Face.NeighbourCell = null;
                    }

                    foreach (var point in item.Face.Points)
                    {
                        if (!point.ExportIndex.HasValue)
                        {
                            point.ExportIndex = NodesCounter;
                            _NodesByIndices.Add(point.ExportIndex.Value, point);
                            NodesCounter++;
                        }
                    }
                }

                _NodesCount = NodesCounter;
                _FacesCount = FacesCounter;
                _CellsCount = CellsCounter;

                // Both averages divide by the cell count; with no cells this is 0/0, which gives
                // NaN for doubles.
                this._AverageAspectRatio = AspectRatioSumter / (double)this._CellsCount;
                _TotalVolume = TotalVolume;
                this._AverageSkewness = SkewnessSumter / (double)this._CellsCount;

                NotifyPropertyChanged(nameof(NodesCount));
                NotifyPropertyChanged(nameof(FacesCount));
                NotifyPropertyChanged(nameof(VisibleFacesCount));
                NotifyPropertyChanged(nameof(VisibleCellsCount));
                NotifyPropertyChanged(nameof(InternalFacesCount));
                NotifyPropertyChanged(nameof(CellsCount));
                NotifyPropertyChanged(nameof(AverageAspectRatio));
                NotifyPropertyChanged(nameof(TotalVolume));
                NotifyPropertyChanged(nameof(AverageSkewness));

                // The flag is set only after the change notifications, so a handler that reads the
                // information during them finds it not yet marked as calculated.
                ExportInformationCalculated = true;
                CalculatingInformation = false;
                ProgressMessage = "Information Calculated.";
            }
        }

        /// <summary>
        /// Runs the calculation on a thread-pool task; the static lock still serialises it with
        /// other callers.
        /// </summary>
        public Task CalculateExportInfomrationAsync()
        {
            return Task.Factory.StartNew(CalculateExportInformation);
        }

        /// <summary>
        /// Clears the indices, owner and neighbour of every cell, face and point, and sets the
        /// statistics and index maps back to null, so the next CalculateExportInformation numbers
        /// everything again from zero.
        /// </summary>
        public void ResetExportInformation()
        {
            ProgressMax = HexahedronBlockLayers.Count;
            ProgressValue = ProgressMax;

            ProgressMessage = "Reseting Grid Export Information ...";
            for (int i = 0; i < HexahedronBlockLayers.Count; i++)
            {
                var layer = HexahedronBlockLayers[i];
                for (int r = 0; r < layer.Count; r++)
                {
                    var cell = layer[r];
                    cell.ExportIndex = null;
                    foreach (var face in cell.FacesEnumerator)
                    {
                        face.ExportIndex = null;
                        face.OwnerCell = null;
                        face.NeighbourCell = null;
                    }
                    // Side caches are cleared as well, so later neighbour and face lookups are
                    // recomputed rather than read from state kept from before the reset.
                    cell.ClearMySideCells_and_Faces_Cache();

                    foreach (var point in cell.Points)
                    {
                        point.ExportIndex = null;
                    }
                }
                ProgressValue--;
            }

            ExportInformationCalculated = false;

            _NodesCount = null;
            _FacesCount = null;
            _CellsCount = null;
            this._AverageAspectRatio = null;
            this._VisibleCellsCount = null;
            this._VisibleFacesCount = null;

            this._NodesInformation = null;
            this._FacesInformation = null;
            this._CellsInformation = null;

            if (_NodesByIndices != null)
            {
                _NodesByIndices.Clear();
                _NodesByIndices = null;

            }
            if (_FacesByIndices != null)
            {
                _FacesByIndices.Clear();
                _FacesByIndices = null;

            }
            if (_CellsByIndices != null)
            {
                _CellsByIndices.Clear();
                _CellsByIndices = null;
            }
        }

        public Task ResetExportInformationAsync()
        {
            return Task.Factory.StartNew(ResetExportInformation);
        }

        /// <summary>
        /// Looks up an index given by CalculateExportInformation; it throws KeyNotFoundException
        /// for an unknown index, and fails before the calculation or after a reset because the map
        /// is then null.
        /// </summary>
        public SpacePoint GetIndexedNode(int index)
        {
            return _NodesByIndices[index];
        }
        public Elements.QuadrilateralCellElement GetIndexedFace(int index)
        {
            return _FacesByIndices[index];
        }
        public Elements.HexahedronCellElement GetIndexedCell(int index)
        {
            return _CellsByIndices[index];
        }

        /// <summary>
        /// Calculates the export numbering first if it is missing, then builds one entry per
        /// distinct grid point sorted by export index, so position k holds node k. A point that
        /// ends up with no index makes ExportIndex.Value throw InvalidOperationException.
        /// </summary>
        public NodeInformation[] NodesInformation()
        {
            if (this._NodesInformation == null)
            {
                if (!ExportInformationCalculated)
                    CalculateExportInformation();
                var gridPoints = GetGridPoints();
                List<NodeInformation> nodes = new List<NodeInformation>(gridPoints.Length);
                for (int i = 0; i < gridPoints.Length; i++)
                {
                    nodes.Add(new NodeInformation()
                    {
                        Index = gridPoints[i].ExportIndex.Value,
                        x = gridPoints[i].Center.X,
                        y = gridPoints[i].Center.Y,
                        z = gridPoints[i].Center.Z
                    });
                }
                // Sorting is needed because GetGridPoints returns points in dictionary order, not
                // in export order.
                this._NodesInformation = nodes.OrderBy((x) => x.Index).ToArray();
            }
            return this._NodesInformation;
        }

        public Task<NodeInformation[]> NodesInformationAsync()
        {
            return Task.Factory.StartNew(NodesInformation);
        }

        /// <summary>
        /// Every face of every cell is visited, and a face shared by two cells is seen twice;
        /// keying by export index keeps one FaceInformation per face, and the result is sorted by
        /// Index.
        /// </summary>
        public FaceInformation[] FacesInformation()
        {
            if (this._FacesInformation == null)
            {
                if (!ExportInformationCalculated)
                    CalculateExportInformation();
                Dictionary<int, FaceInformation> orderedFaces = new Dictionary<int, FaceInformation>();
                foreach (var layer in HexahedronBlockLayers)
                {
                    foreach (var cell in layer)
                    {
                        foreach (var face in cell.FacesEnumerator)
                        {
                            if (!orderedFaces.ContainsKey(face.ExportIndex.Value))
                            {
                                var faceinfo = new FaceInformation(face);
                                orderedFaces.Add(face.ExportIndex.Value, faceinfo);
                            }
                        }
                    }
                }
                this._FacesInformation = orderedFaces.Values.OrderBy((p) => p.Index).ToArray();
            }
            return this._FacesInformation;
        }

        public Task<FaceInformation[]> FacesInformationAsync()
        {
            return Task.Factory.StartNew(FacesInformation);
        }

        /// <summary>
        /// The list's capacity comes from the cell count, which exists only after the calculation
        /// above; the result holds the eight corner node indices and six face indices of each cell,
        /// sorted by cell index.
        /// </summary>
        public CellInformation[] CellsInformation()
        {
            if (this._CellsInformation == null)
            {
                if (!ExportInformationCalculated)
                    CalculateExportInformation();

                List<CellInformation> cells = new List<CellInformation>((int)this._CellsCount.Value);
                foreach (var layer in HexahedronBlockLayers)
                {
                    foreach (var cell in layer)
                    {
                        var info = new CellInformation();
                        info.Index = cell.ExportIndex.Value;

                        info.UnderTopLeft = cell.UnderTopLeft.ExportIndex.Value;
                        info.UnderBottomLeft = cell.UnderBottomLeft.ExportIndex.Value;
                        info.UnderBottomRight = cell.UnderBottomRight.ExportIndex.Value;
                        info.UnderTopRight = cell.UnderTopRight.ExportIndex.Value;

                        info.AboveTopLeft = cell.AboveTopLeft.ExportIndex.Value;
                        info.AboveBottomLeft = cell.AboveBottomLeft.ExportIndex.Value;
                        info.AboveBottomRight = cell.AboveBottomRight.ExportIndex.Value;
                        info.AboveTopRight = cell.AboveTopRight.ExportIndex.Value;

                        info.AspectRatio = cell.AspectRatio;
                        info.Skewness = cell.Skewness;
                        info.Volume = cell.Volume;

                        info.TopFace = cell.TopFace.ExportIndex.Value;
                        info.BottomFace = cell.BottomFace.ExportIndex.Value;

                        info.NorthFace = cell.NorthFace.ExportIndex.Value;
                        info.EastFace = cell.EastFace.ExportIndex.Value;
                        info.SouthFace = cell.SouthFace.ExportIndex.Value;
                        info.WestFace = cell.WestFace.ExportIndex.Value;
                        cells.Add(info);
                    }
                }
                this._CellsInformation = cells.OrderBy((x) => x.Index).ToArray();
            }
            return this._CellsInformation;
        }

        public Task<CellInformation[]> CellsInformationAsync()
        {
            return Task.Factory.StartNew(CellsInformation);
        }

        /// <summary>
        /// Reading any count before CalculateExportInformation, or after ResetExportInformation,
        /// throws InvalidOperationException because the backing value is null.
        /// </summary>
        public override long NodesCount
        {
            get
            {
                return _NodesCount.Value;
            }
        }

        public override long FacesCount
        {
            get { return _FacesCount.Value; }
        }

        public long VisibleFacesCount
        {
            get { return _VisibleFacesCount.Value; }
        }
        public long VisibleCellsCount
        {
            get { return _VisibleCellsCount.Value; }
        }
        /// <summary>
        /// Every face is either internal or visible, so this is the total minus the visible ones.
        /// Example: 100 faces with 40 visible give 60 internal faces.
        /// </summary>
        public long InternalFacesCount
        {
            get { return FacesCount - VisibleFacesCount; }
        }
        public override long CellsCount
        {
            get { return _CellsCount.Value; }
        }


        public override double AverageAspectRatio
        {
            get
            {
                return _AverageAspectRatio.Value;
            }
        }

        public double TotalVolume
        {
            get
            {
                return _TotalVolume.Value;
            }
        }

        public double AverageSkewness
        {
            get
            {
                return _AverageSkewness.Value;
            }
        }

        /// <summary>
        /// Finds the surface face that continues source_face one step "above" it. It maps the
        /// face's orientation through GetAboveOrientation to a side of the cell, crosses to the
        /// neighbour on that side, and picks that neighbour's visible face sharing exactly two
        /// corners, that is one edge, with source_face. AboveCell is set to the neighbour even when
        /// no face matches; the method returns null when there is no neighbour or no match.
        /// </summary>
        public static Elements.QuadrilateralCellElement GetRelativeAboveCellFace(Elements.HexahedronCellElement volume_cell, Elements.QuadrilateralCellElement source_face, out Elements.HexahedronCellElement AboveCell)
        {
            var orientation = volume_cell.GetFaceOrientation(source_face);
            var aboveOrientation = Elements.HexahedronCellElement.GetAboveOrientation(orientation);

            AboveCell = volume_cell.GetSideCell(aboveOrientation);
            if (AboveCell != null)
            {
                foreach (var face in AboveCell.VisibleFaces)
                {
                    // Sharing exactly two corners means the two faces meet along an edge; a face
                    // meeting at one corner only, or the face the two cells share, is not chosen.
                    if (face.SharedCornersCount(source_face) == 2)
                        return face;
                }
                return null;
            }
            else return null;
        }

        /// <summary>
        /// Same method as GetRelativeAboveCellFace, using GetUnderOrientation to choose the side
        /// that is crossed.
        /// </summary>
        public static Elements.QuadrilateralCellElement GetRelativeUnderCellFace(Elements.HexahedronCellElement volume_cell, Elements.QuadrilateralCellElement source_face, out Elements.HexahedronCellElement UnderCell)
        {
            var orientation = volume_cell.GetFaceOrientation(source_face);

            var underOrientation = Elements.HexahedronCellElement.GetUnderOrientation(orientation);

            UnderCell = volume_cell.GetSideCell(underOrientation);
            if (UnderCell != null)
            {
                foreach (var face in UnderCell.VisibleFaces)
                {
                    if (face.SharedCornersCount(source_face) == 2)
                        return face;
                }
                return null;
            }
            else return null;
        }

        /// <summary>
        /// Same method as GetRelativeAboveCellFace, using GetRightOrientation to choose the side
        /// that is crossed.
        /// </summary>
        public static Elements.QuadrilateralCellElement GetRelativeRightCellFace(Elements.HexahedronCellElement volume_cell, Elements.QuadrilateralCellElement source_face, out Elements.HexahedronCellElement RightCell)
        {
            var orientation = volume_cell.GetFaceOrientation(source_face);

            var rightorientation = Elements.HexahedronCellElement.GetRightOrientation(orientation);

            RightCell = volume_cell.GetSideCell(rightorientation);
            if (RightCell != null)
            {
                foreach (var face in RightCell.VisibleFaces)
                {
                    if (face.SharedCornersCount(source_face) == 2)
                        return face;
                }
                return null;
            }
            else return null;
        }

        /// <summary>
        /// Same method as GetRelativeAboveCellFace, using GetLeftOrientation to choose the side
        /// that is crossed.
        /// </summary>
        public static Elements.QuadrilateralCellElement GetRelativeLeftCellFace(Elements.HexahedronCellElement volume_cell, Elements.QuadrilateralCellElement source_face, out Elements.HexahedronCellElement LeftCell)
        {
            var orientation = volume_cell.GetFaceOrientation(source_face);

            var letorientation = Elements.HexahedronCellElement.GetLeftOrientation(orientation);

            LeftCell = volume_cell.GetSideCell(letorientation);
            if (LeftCell != null)
            {
                foreach (var face in LeftCell.VisibleFaces)
                {
                    if (face.SharedCornersCount(source_face) == 2)
                        return face;
                }
                return null;
            }
            else return null;
        }

        /// <summary>
        /// Collects a vertical strip of surface faces: origin, then faces going upward until none
        /// is found, then faces going downward. The walk starts from origin's FirstAssignedCell.
        /// </summary>
        public static Elements.QuadrilateralCellElement[] SelectVerticalQuadrilateralCells(Elements.QuadrilateralCellElement origin)
        {
            var vcell = origin.FirstAssignedCell;

            List<Elements.QuadrilateralCellElement> selected = new List<Elements.QuadrilateralCellElement>();
            selected.Add(origin);
            Elements.HexahedronCellElement aboveCell, underCell;
            var above = GetRelativeAboveCellFace(vcell, origin, out aboveCell);
            var under = GetRelativeUnderCellFace(vcell, origin, out underCell);

            while (above != null)
            {
                // On a closed ring of cells, such as after MakeLoop, the walk comes back to a face
                // it already holds; stopping there keeps the loop from running forever.
                if (selected.Contains(above))
                {
                    break;
                }
                selected.Add(above);
                above = GetRelativeAboveCellFace(aboveCell, above, out aboveCell);
            }

            while (under != null)
            {
                if (selected.Contains(under))
                {
                    break;
                }
                selected.Add(under);
                under = GetRelativeUnderCellFace(underCell, under, out underCell);
            }
            return selected.ToArray();
        }
        /// <summary>
        /// Collects a horizontal strip in the same way as SelectVerticalQuadrilateralCells, walking
        /// right and then left.
        /// </summary>
        public static Elements.QuadrilateralCellElement[] SelectHorizontalQuadrilateralCells(Elements.QuadrilateralCellElement origin)
        {
            var vcell = origin.FirstAssignedCell;

            List<Elements.QuadrilateralCellElement> selected = new List<Elements.QuadrilateralCellElement>();
            selected.Add(origin);
            Elements.HexahedronCellElement rightCell, leftCell;
            var right = GetRelativeRightCellFace(vcell, origin, out rightCell);
            var left = GetRelativeLeftCellFace(vcell, origin, out leftCell);

            while (right != null)
            {
                if (selected.Contains(right))
                {
                    break;
                }
                selected.Add(right);
                right = GetRelativeRightCellFace(rightCell, right, out rightCell);
            }

            while (left != null)
            {
                if (selected.Contains(left))
                {
                    break;
                }
                selected.Add(left);
                left = GetRelativeLeftCellFace(leftCell, left, out leftCell);
            }
            return selected.ToArray();
        }

        /// <summary>
        /// Breadth-first flood fill over surface faces. wave serves as the queue and also as the
        /// record of faces seen, index moves through it, and each face adds its right, left, above
        /// and under neighbours unless wave has them already. It ends when every face connected
        /// through shared edges has been visited. The Contains checks scan the lists, so time grows
        /// with the square of the number of faces.
        /// </summary>
        public static Elements.QuadrilateralCellElement[] SelectWholeFaceQuadrilateralCells_EA(Elements.QuadrilateralCellElement origin)
        {
            List<Elements.QuadrilateralCellElement> selected = new List<Elements.QuadrilateralCellElement>();
            List<Elements.QuadrilateralCellElement> wave = new List<Elements.QuadrilateralCellElement>();
            wave.Add(origin);

            int index = 0;
            // The loop ends once index reaches the end of wave, meaning no new face was added by
            // any face visited.
            while (index < wave.Count)
            {
                var face = wave[index];
                if (!selected.Contains(face)) selected.Add(face);

                var cell = face.FirstAssignedCell;

                Elements.HexahedronCellElement rightCell, leftCell, aboveCell, underCell;

                var right = GetRelativeRightCellFace(cell, face, out rightCell);
                var left = GetRelativeLeftCellFace(cell, face, out leftCell);

                var above = GetRelativeAboveCellFace(cell, face, out aboveCell);
                var under = GetRelativeUnderCellFace(cell, face, out underCell);

                if (right != null)
                {
                    if (!wave.Contains(right))
                        wave.Add(right);
                }
                if (left != null)
                {
                    if (!wave.Contains(left))
                        wave.Add(left);
                }
                if (above != null)
                {
                    if (!wave.Contains(above))
                        wave.Add(above);
                }
                if (under != null)
                {
                    if (!wave.Contains(under))
                        wave.Add(under);
                }
                index++;
            }
            GraphicalLogger.LogInfo($"({selected.Count}) cells discovered");
            return selected.ToArray();
        }


        /// <summary>
        /// Builds the region as the vertical strip through origin plus one horizontal strip through
        /// each of its faces; it reaches only faces lying on those strips.
        /// </summary>
        [Obsolete]
        public static Elements.QuadrilateralCellElement[] SelectWholeFaceQuadrilateralCells(Elements.QuadrilateralCellElement origin)
        {
            List<Elements.QuadrilateralCellElement> selected = new List<Elements.QuadrilateralCellElement>();
            var vQuadrilaterals = SelectVerticalQuadrilateralCells(origin);
            foreach (var vQ in vQuadrilaterals)
            {
                var hQuadrilaterals = SelectHorizontalQuadrilateralCells(vQ);
                selected.AddRange(hQuadrilaterals);
            }
            return selected.ToArray();
        }

        /// <summary>
        /// Walks from sourceElement through successive cells in one direction and stops with true
        /// at the first cell that comparer accepts; the returned path includes that cell. It
        /// returns false when it reaches the mesh edge or comes back to a cell already visited, and
        /// limbCells holds the path walked in every case.
        /// </summary>
        public static bool SelectLimbElements(Elements.HexahedronCellElement sourceElement, Elements.FaceOrientation orientation, out IList<Elements.HexahedronCellElement> limbCells, Func<Elements.HexahedronCellElement, bool> comparer)
        {
            Elements.HexahedronCellElement currentCell = sourceElement;
            Elements.FaceOrientation currentOrientation = orientation;
            var limbs = new List<Elements.HexahedronCellElement>();

            while (!limbs.Contains(currentCell))
            {
                limbs.Add(currentCell);
                // The test is made after the cell is added, so a match on sourceElement itself
                // returns a one-cell path.
                if (comparer.Invoke(currentCell))
                {
                    limbCells = limbs;
                    return true;
                }

                var currentFace = currentCell.GetSideFace(currentOrientation);
                currentCell = currentCell.GetSideCell(currentOrientation);
                if (currentCell != null)
                {
                    // Each cell has its own face numbering, so the face just crossed is located in
                    // the new cell by its points, and the paired orientation then gives the face
                    // to leave by, keeping the walk heading the same way.
                    var plusOrientation = currentCell.GetFaceOrientationByPoints(currentFace);
                    currentOrientation = Elements.HexahedronCellElement.GetCorrespondingOrientation(plusOrientation);
                }
                else
                {
                    break;
                }
            }

            limbCells = limbs;
            return false;
        }

        /// <summary>
        /// Static, so one lock object is shared by every HexahedralGrid instance; calculations and
        /// cache rebuilds on different grids wait for each other.
        /// </summary>
        private static object MyLockObject = new object();
    }
}
