/*
 * Represents one four-cornered face of a hexahedral mesh and keeps a face shared by neighbouring
 * cells as a single instance. GetOrCreate is the only way to obtain one: it searches the face
 * lists stored on the four corner points, and if no face sits on all of them it creates one. The
 * new face's corner setters register it with each point, and it is added to a static registry.
 * Each new face takes the next value of a static id counter, which RemoveAllSurfaces resets along
 * with the registry. Around this sit picking geometry, hexahedron assignment, boundary patch data
 * and export indices.
 */
using Geometry;
using System.Windows.Forms;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Linq;
using OpenTK;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.Xml.Serialization;

namespace FantasticMesh.Modeling.Meshing.Elements
{
    /// <summary>
    /// This class usually contains 4 SpacePoints in it.
    /// </summary>
    public class QuadrilateralCellElement : IEquatable<QuadrilateralCellElement>
    {
        /// <summary>
        /// Static counter shared by all faces. Each constructor call advances it with IncrementOne
        /// and takes the new value as its id, and only RemoveAllSurfaces sets it back to zero.
        /// </summary>
        private static Byte4 LastCellId = new Byte4(0, 0, 0, 0);
        private SpacePoint _TopLeft;
        private SpacePoint _BottomLeft;
        private SpacePoint _BottomRight;
        private SpacePoint _TopRight;
        /// <summary>
        /// The last geometric quadrilateral built by the Quadrilateral property. It stays null
        /// until that property is first read.
        /// </summary>
        private Quadrilateral? _Quad = null;
        /// <summary>
        /// Hexahedra attached to this face, keyed by their Name. A cell whose name is already
        /// present is not added again.
        /// </summary>
        private Dictionary<Byte4, HexahedronCellElement> _AssignedCells = new Dictionary<Byte4, HexahedronCellElement>();
        private BoundaryPatch _BoundaryPatch = null;
        /// <summary>
        /// The corner setters are private and do two things: store the point and register this face
        /// in that point's face list. GetOrCreate searches those lists to find the face again.
        /// </summary>
        [Browsable(false)]
        public SpacePoint TopLeft
        {
            get
            {
                return _TopLeft;
            }
            private set
            {
                _TopLeft = value;
                _TopLeft.InQuadCell(this);
            }
        }
        
        [Browsable(false)]
        public SpacePoint BottomLeft
        {
            get
            {
                return _BottomLeft;
            }
            private set
            {
                _BottomLeft = value;
                _BottomLeft.InQuadCell(this);
            }
        }
        
        [Browsable(false)]
        public SpacePoint BottomRight
        {
            get
            {
                return _BottomRight;
            }
            private set
            {
                _BottomRight = value;
                _BottomRight.InQuadCell(this);
            }
        }
        [Browsable(false)]
        public SpacePoint TopRight
        {
            get
            {
                return _TopRight;
            }
            private set
            {
                _TopRight = value;
                _TopRight.InQuadCell(this);
            }
        }
        /// <summary>
        /// Text of each corner's centre, shown read-only in the property grid under Vertices.
        /// </summary>
        [Category("Vertices")]
        public string TLVertex
        {
            get
            {
                return TopLeft.Center.ToShortString();
            }
        }

        [Category("Vertices")]
        public string BLVertex
        {
            get
            {
                return BottomLeft.Center.ToShortString();
            }
        }
        [Category("Vertices")]
        public string BRVertex
        {
            get
            {
                return BottomRight.Center.ToShortString();
            }
        }
        [Category("Vertices")]
        public string TRVertex
        {
            get
            {
                return TopRight.Center.ToShortString();
            }
        }
        
        /// <summary>
        /// Yields the corners in the order TopLeft, BottomLeft, BottomRight, TopRight, walking
        /// round the face. The sequence is produced afresh on each enumeration.
        /// </summary>
        [Browsable(false)]
        public IEnumerable<SpacePoint> Points
        {
            get
            {
                yield return TopLeft;
                yield return BottomLeft;
                yield return BottomRight;
                yield return TopRight;
            }
        }
        /// <summary>
        /// Do I want to cache the quadrilateral?
        /// </summary>
        public bool UseCachedQuadrilateral { get; set; }
        /// <summary>
        /// Builds the geometric quadrilateral from the corner centres. The stored value is returned
        /// only when one exists and UseCachedQuadrilateral is true; otherwise a new one is built
        /// and stored. With caching on, a value built before a corner centre changed is returned
        /// unchanged.
        /// </summary>
        [Browsable(false)]
        public Quadrilateral Quadrilateral
        {
            get
            {
                if (_Quad.HasValue == true && UseCachedQuadrilateral==true)
                    return _Quad.Value;
                else
                {
                    _Quad = new Quadrilateral()
                    {
                        TopLeft = this.TopLeft.Center,
                        BottomLeft = this.BottomLeft.Center,
                        TopRight = this.TopRight.Center,
                        BottomRight = this.BottomRight.Center
                    };
                    return _Quad.Value;
                }
            }
        }
        private readonly Byte4 _Id;
        public Byte4 Id
        {
            get
            {
                return _Id;
            }
        }
        /// <summary>
        /// Private, so faces come only from GetOrCreate. Each call advances the shared counter and
        /// takes its new value as this face's id.
        /// </summary>
        private QuadrilateralCellElement()
        {
            LastCellId = LastCellId.IncrementOne();
            this._Id = LastCellId;

        }
        /// <summary>
        /// Finalizer that removes this face from each corner's face list, the same steps as
        /// RemoveMyPointsAssociation. It cannot run while _HeapElements still holds the face.
        /// </summary>
        ~QuadrilateralCellElement()
        {
            TopLeft.OutQuadCell(this);
            BottomLeft.OutQuadCell(this);
            BottomRight.OutQuadCell(this);
            TopRight.OutQuadCell(this);
        }
        public override string ToString()
        {
            return "QuadCell: " + _Id.ToString();
        }
        
        /// <summary>
        /// Intersects the line with the plane of this face, not with the bounded face. With normal
        /// n, line point C and unit direction d: t = n·(TopLeft − C) / n·d, and the result is C +
        /// t·d. Example: n = (0,0,1), TopLeft at z = 2, and a line from the origin along z give t =
        /// 2 and the point (0,0,2). A line parallel to the plane makes B zero, so t is infinite or
        /// NaN; double division does not throw.
        /// </summary>
        public GeneralVector Intersection(Line line)
        {
            GeneralVector normal = this.Quadrilateral.Normal;

            GeneralVector ct = line.FirstPoint;
            GeneralVector par = line.NormalizedLineVector;
            double A = normal.DotProduct(this.Quadrilateral.TopLeft - ct);
            double B = normal.DotProduct(par);

            double t = A / B;
            GeneralVector intersectPoint = ct + t * par;
            return intersectPoint;
        }
        /// <summary>
        /// Sums the four triangles fanned from ip to each edge. For a point inside the face and in
        /// its plane the sum equals the face area; points outside give a larger sum.
        /// IsPointEnclosed and HitElement compare against this.
        /// </summary>
        public double PointArea(GeneralVector ip)
        {
            Triangle tr1 = new Triangle(ip, TopLeft.Center, TopRight.Center);
            Triangle tr2 = new Triangle(ip, TopRight.Center, BottomRight.Center);
            Triangle tr3 = new Triangle(ip, BottomRight.Center, BottomLeft.Center);
            Triangle tr4 = new Triangle(ip, BottomLeft.Center, TopLeft.Center);
            double AreaSum = tr1.Area + tr2.Area + tr3.Area + tr4.Area;
            return AreaSum;
        }
        /// <summary>
        /// Compares the fan area with the face area after rounding both to three decimals, which
        /// absorbs small floating error. With a face area of 4.0, a fan area of 4.0004 counts as
        /// enclosed and 4.6 does not. When the point is enclosed, the difference is logged.
        /// </summary>
        public bool IsPointEnclosed(GeneralVector ip)
        {
            double quadArea = Quadrilateral.Area;
            double pArea = PointArea(ip);

            pArea = Math.Round(pArea, 3);
            quadArea = Math.Round(quadArea, 3);
            if (pArea > quadArea)
                return false;
            else
            {
                GraphicalLogger.LogInfo((pArea - quadArea).ToString());
                return true;
            }
        }
        /// <summary>
        /// Compares by id only, so two distinct faces on the same four points are not equal here.
        /// The other face must not be null.
        /// </summary>
        public bool Equals(QuadrilateralCellElement other)
        {
            return this._Id.Equals(other._Id);
        }
        /// <summary>
        /// Requires four pairwise corner matches. For faces with four distinct corners, that means
        /// the same corner set in any labelling.
        /// </summary>
        public bool EqualsPoints(QuadrilateralCellElement other)
        {
            return this.SharedCornersCount(other) == 4;
        }
        /// <summary>
        /// Checks the id first and falls back to comparing corners. GetOrCreate uses this to match
        /// faces taken from different point lists.
        /// </summary>
        public bool EqualsLevel2(QuadrilateralCellElement other)
        {
            if (this.Equals(other) == true)
            {
                return true;
            }
            else
                return EqualsPoints(other);
        }

        /// <summary>
        /// Duplicates by Name are ignored, so assigning the same hexahedron twice leaves one entry.
        /// </summary>
        internal void AssignHexahedronCell(HexahedronCellElement hexahedronCellElement)
        {
            if (!_AssignedCells.ContainsKey(hexahedronCellElement.Name))
            {
                _AssignedCells.Add(hexahedronCellElement.Name, hexahedronCellElement);
            }
        }
        /// <summary>
        /// Removing a cell that was never assigned does nothing, because Dictionary.Remove just
        /// returns false.
        /// </summary>
        internal void UnAssignHexahedronCell(HexahedronCellElement hexahedronCellElement)
        {
            _AssignedCells.Remove(hexahedronCellElement.Name);
        }
        /// <summary>
        /// Returns the first entry in the dictionary's enumeration order, or null when no
        /// hexahedron is assigned.
        /// </summary>
        public HexahedronCellElement FirstAssignedCell
        {
            get
            {
                if(_AssignedCells.Count>0)
                    return _AssignedCells.First().Value;
                else
                    return null;
            }
        }
        /// <summary>
        /// Returns an assigned cell other than the given one, as decided by the hexahedron's
        /// Equals, such as the cell across this face. Returns null when the given cell is the only
        /// one or none are assigned.
        /// </summary>
        public HexahedronCellElement FirstAssignedCellWhichIsNot(HexahedronCellElement cell)
        {
            var bindedCells = from ac in _AssignedCells
                              where !ac.Value.Equals(cell)
                              select ac.Value;
            return bindedCells.FirstOrDefault();
        }

        /// <summary>
        /// A candidate face for a pick. Ratio is the hit point's fan area over the face area, and
        /// equals 1 for a point inside. ValidHit allows 2% slack: a face area of 4 with a point
        /// area of 4.05 gives 1.0125 and passes, while 1.05 fails. CompareTo orders by Ratio
        /// ascending, so sorting puts the closest fit first. LengthFromMouse plays no part in the
        /// ordering.
        /// </summary>
        public class HitElement : IComparable<QuadrilateralCellElement.HitElement>
        {
            public QuadrilateralCellElement Face;
            public double FaceArea; 
            public GeneralVector IntersectedPoint;
            public double IntersectedPointArea;
            public double Ratio {
                get
                {
                    return IntersectedPointArea / FaceArea;
                }
            }
            public bool ValidHit {get{return Ratio <= 1.02;}}            
            public double LengthFromMouse;
            public override string ToString()
            {
                return $"Ratio={Ratio}, ValidHit={ValidHit}, PointArea={IntersectedPointArea}, LengthFromMouse={LengthFromMouse}";
            }

            public int CompareTo(QuadrilateralCellElement.HitElement other)
            {
                if (this.Ratio > other.Ratio)
                    return 1;
                else if (this.Ratio == other.Ratio)
                    return 0;
                else
                    return -1;
            }
        }

        /// <summary>
        /// The boundary patch this face belongs to. Null means none; the patch properties below
        /// then return null, and PatchNumber returns -1.
        /// </summary>
        [Browsable(false)]
        public BoundaryPatch BoundaryPatch
        {
            get
            {
                return _BoundaryPatch;
            }
            set
            {
                _BoundaryPatch = value;
            }
        }
        [Category("Boundary")]
        public string ProStarPatchType
        {
            get
            {
                return _BoundaryPatch?.ProStarPatchTypeName;
            }
        }
        [Category("Boundary")]
        public string OpenFoamPatchType
        {
            get
            {
                return _BoundaryPatch?.OpenFoamPatchTypeName;
            }
        }
        /// <summary>
        /// -1 stands for no patch, because the int return cannot be null.
        /// </summary>
        [Category("Boundary")]
        public int PatchNumber
        {
            get
            {
                if (_BoundaryPatch == null)
                    return -1;
                else
                    return _BoundaryPatch.PatchNumber;
            }
        }
        [Category("Boundary")]
        public string PatchName
        {
            get
            {
                return _BoundaryPatch?.PatchName;
            }
        }
        /// <summary>
        /// Returns how many corner matches are shared with the given cell.
        /// </summary>
        public int SharedCornersCount(QuadrilateralCellElement origin)
        {
            int count = 0;
            #region Comparison for TopLeft
            if (this.TopLeft.Equals(origin.TopLeft))
                count++;

            if (this.TopLeft.Equals(origin.TopRight))
                count++;

            if (this.TopLeft.Equals(origin.BottomLeft))
                count++;

            if (this.TopLeft.Equals(origin.BottomRight))
                count++;

            #endregion

            #region Comparison for TopRight
            if (this.TopRight.Equals(origin.TopLeft))
                count++;

            if (this.TopRight.Equals(origin.TopRight))
                count++;

            if (this.TopRight.Equals(origin.BottomLeft))
                count++;

            if (this.TopRight.Equals(origin.BottomRight))
                count++;

            #endregion

            #region Comparison for BottomLeft
            if (this.BottomLeft.Equals(origin.TopLeft))
                count++;

            if (this.BottomLeft.Equals(origin.TopRight))
                count++;

            if (this.BottomLeft.Equals(origin.BottomLeft))
                count++;

            if (this.BottomLeft.Equals(origin.BottomRight))
                count++;

            #endregion

            #region Comparison for BottomRight
            if (this.BottomRight.Equals(origin.TopLeft))
                count++;

            if (this.BottomRight.Equals(origin.TopRight))
                count++;

            if (this.BottomRight.Equals(origin.BottomLeft))
                count++;

            if (this.BottomRight.Equals(origin.BottomRight))
                count++;

            #endregion


            return count;
        }
        /// <summary>
        /// Gets an array of shared corners.
        /// </summary>
        public SpacePoint[] SharedCorners(QuadrilateralCellElement origin)
        {
            List<SpacePoint> sp = new List<SpacePoint>();
            #region Comparison for TopLeft
            if (this.TopLeft.Equals(origin.TopLeft))
                sp.Add(TopLeft);

            if (this.TopLeft.Equals(origin.TopRight))
                sp.Add(TopLeft);

            if (this.TopLeft.Equals(origin.BottomLeft))
                sp.Add(TopLeft);

            if (this.TopLeft.Equals(origin.BottomRight))
                sp.Add(TopLeft);

            #endregion

            #region Comparison for TopRight
            if (this.TopRight.Equals(origin.TopLeft))
                sp.Add(TopRight);

            if (this.TopRight.Equals(origin.TopRight))
                sp.Add(TopRight);

            if (this.TopRight.Equals(origin.BottomLeft))
                sp.Add(TopRight);

            if (this.TopRight.Equals(origin.BottomRight))
                sp.Add(TopRight);

            #endregion

            #region Comparison for BottomLeft
            if (this.BottomLeft.Equals(origin.TopLeft))
                sp.Add(BottomLeft);

            if (this.BottomLeft.Equals(origin.TopRight))
                sp.Add(BottomLeft);

            if (this.BottomLeft.Equals(origin.BottomLeft))
                sp.Add(BottomLeft);

            if (this.BottomLeft.Equals(origin.BottomRight))
                sp.Add(BottomLeft);

            #endregion

            #region Comparison for BottomRight
            if (this.BottomRight.Equals(origin.TopLeft))
                sp.Add(BottomRight);

            if (this.BottomRight.Equals(origin.TopRight))
                sp.Add(BottomRight);

            if (this.BottomRight.Equals(origin.BottomLeft))
                sp.Add(BottomRight);

            if (this.BottomRight.Equals(origin.BottomRight))
                sp.Add(BottomRight);

            #endregion


            return sp.ToArray();
        }
        /// <summary>
        /// Returns true only when target is an edge neighbour of source: TopLeft–TopRight,
        /// TopLeft–BottomLeft, TopRight–BottomRight or BottomLeft–BottomRight. A diagonal corner or
        /// a target not on this face gives false. A source not on this face throws
        /// GeometryException.
        /// </summary>
        public bool IsAdjacent(SpacePoint source, SpacePoint target)
        {
            if (TopLeft.Equals(source))
            {
                if (TopRight.Equals(target))
                    return true;
                else if (BottomLeft.Equals(target))
                    return true;
                else
                    return false;
            }
            else if (TopRight.Equals(source))
            {
                if (TopLeft.Equals(target))
                    return true;
                else if (BottomRight.Equals(target))
                    return true;
                else
                    return false;
            }
            else if (BottomLeft.Equals(source))
            {
                if (BottomRight.Equals(target))
                    return true;
                else if (TopLeft.Equals(target))
                    return true;
                else
                    return false;
            }
            else if (BottomRight.Equals(source))
            {
                if (BottomLeft.Equals(target))
                    return true;
                else if (TopRight.Equals(target))
                    return true;
                else
                    return false;
            }
            else
                throw new GeometryException("Source point is not listed in this quadrilateral cell");
        }
        /// <summary>
        /// Computed on first read and never recalculated, whatever UseCachedQuadrilateral says.
        /// Skewness below behaves the same way.
        /// </summary>
        private double? _AspectRatio = null;
        [Category("Information")]
        public double AspectRatio {
            get
            {
                if(_AspectRatio.HasValue==false)
                {
                    _AspectRatio = this.Quadrilateral.AspectRatio;
                }
                return _AspectRatio.Value;
            }
        }
        private double? _Skewness = null;
        [Category("Information")]
        public double Skewness {
            get
            {
                if (_Skewness.HasValue == false)
                {
                    _Skewness = this.Quadrilateral.Skewness;
                }
                return _Skewness.Value;
            }
        }
        /// <summary>
        /// If this cell contains the given point.
        /// </summary>
        public bool Contains(SpacePoint point)
        {
            if (TopLeft.Equals(point)) return true;
            else if (TopRight.Equals(point)) return true;
            else if (BottomLeft.Equals(point)) return true;
            else if (BottomRight.Equals(point)) return true;
            else return false;
        }
        /// <summary>
        /// Export indices of the corners. Reading one before its point has an export index throws
        /// InvalidOperationException from Nullable.Value.
        /// </summary>
        [Category("Points Export")]
        public int TopLeftIndex
        {
            get
            {
                return TopLeft.ExportIndex.Value;
            }
        }
        [Category("Points Export")]
        public int BottomLeftIndex
        {
            get
            {
                return BottomLeft.ExportIndex.Value;
            }
        }
        [Category("Points Export")]
        public int BottomRightIndex
        {
            get
            {
                return BottomRight.ExportIndex.Value;
            }
        }
        [Category("Points Export")]
        public int TopRightIndex
        {
            get
            {
                return TopRight.ExportIndex.Value;
            }
        }
        /// <summary>
        /// True when the 16 pairwise comparisons give exactly four matches, so argument order does
        /// not matter. The same corners rotated or mirrored still match, while a different fourth
        /// point gives 3.
        /// </summary>
        public bool ContainsPoints(SpacePoint topLeft, SpacePoint bottomLeft, SpacePoint bottomRight, SpacePoint topRight)
        {
            int count = 0;

            #region Comparison for TopLeft

            if (TopLeft.Equals(topLeft))
                count++;

            if (TopLeft.Equals(topRight))
                count++;

            if (TopLeft.Equals(bottomLeft))
                count++;

            if (TopLeft.Equals(bottomRight))
                count++;

            #endregion
            #region Comparison for TopRight

            if (TopRight.Equals(topLeft))
                count++;

            if (TopRight.Equals(topRight))
                count++;

            if (TopRight.Equals(bottomLeft))
                count++;

            if (TopRight.Equals(bottomRight))
                count++;

            #endregion
            #region Comparison for BottomLeft

            if (BottomLeft.Equals(topLeft))
                count++;

            if (BottomLeft.Equals(topRight))
                count++;

            if (BottomLeft.Equals(bottomLeft))
                count++;

            if (BottomLeft.Equals(bottomRight))
                count++;

            #endregion
            #region Comparison for BottomRight

            if (BottomRight.Equals(topLeft))
                count++;

            if (BottomRight.Equals(topRight))
                count++;

            if (BottomRight.Equals(bottomLeft))
                count++;

            if (BottomRight.Equals(bottomRight))
                count++;

            #endregion


            if (count == 4) return true;
            else return false;

        }

          
        /// <summary>
        /// Returns the face already on these four points, or makes one. It walks the faces stored
        /// on each point, chaining EqualsLevel2 from the top-left list through bottom-left and
        /// bottom-right to top-right. A completed chain means one face lies on all four points. A
        /// face found this way keeps its own corner labelling, not the argument order. Two
        /// hexahedra sharing a side therefore get the same instance.
        /// </summary>
        public static QuadrilateralCellElement GetOrCreate(SpacePoint topLeft, SpacePoint bottomLeft, SpacePoint bottomRight, SpacePoint topRight)
        {
            QuadrilateralCellElement quadCell = null;
#region Collect QuadrilateralFaces from space points
            var topLeftQC = topLeft.GetInQuadCells();
            var bottomLeftQC = bottomLeft.GetInQuadCells();
            var bottomRightQC = bottomRight.GetInQuadCells();
            var topRightQC = topRight.GetInQuadCells();
#endregion
#region find the minimum intersection of those & to make sure intersection is intersection of all these points
            foreach (var tl in topLeftQC)
            {
                foreach (var bl in bottomLeftQC)
                {
                    if (tl.EqualsLevel2(bl))
                    {
                        foreach (var br in bottomRightQC)
                        {
                            if (bl.EqualsLevel2(br))
                            {
                                foreach (var tr in topRightQC)
                                {
                                    if (br.EqualsLevel2(tr))
                                    {
                                        quadCell = tr;
                                        break;
                                    }
                                }
                            }
                            // Once a match is set, each enclosing loop breaks in turn, so the
                            // first complete chain wins.
                            if (quadCell != null) break;
                        }
                    }
                    if (quadCell != null) break;
                }
                if (quadCell != null) break;
            }
#endregion

            // No existing face was found. The initializer's private setters register the new face
            // with all four points, and the registry entry keeps it reachable.
            if (quadCell == null)
            {
                quadCell = new QuadrilateralCellElement()
                {
                    TopLeft = topLeft,
                    BottomLeft = bottomLeft,
                    BottomRight = bottomRight,
                    TopRight = topRight
                };
                _HeapElements.Add(quadCell);
            }
            return quadCell;
        }


        private static List<QuadrilateralCellElement> _HeapElements = new List<QuadrilateralCellElement>();
       
        /// <summary>
        /// Removes this face from each corner's face list, the same steps as the finalizer. The
        /// face's entry in _HeapElements is left in place.
        /// </summary>
        public void RemoveMyPointsAssociation()
        {
            TopLeft.OutQuadCell(this);
            BottomLeft.OutQuadCell(this);
            BottomRight.OutQuadCell(this);
            TopRight.OutQuadCell(this);
        }
        /// <summary>
        /// Clears the registry and resets the id counter, so ids start again from the first
        /// increment of zero. Faces already registered with points are not detached here.
        /// </summary>
        public static void RemoveAllSurfaces()
        {
            _HeapElements.Clear();
            LastCellId = new Byte4(0, 0, 0, 0);
        }
#region Export Information
        
        /// <summary>
        /// Null until it is assigned from inside this assembly.
        /// </summary>
        [Category("Export Information")]
        public int? ExportIndex
        {
            get;
            internal set;
        }
        /// <summary>
        /// Null when no owner cell is set, while NeighbourCellIndex below uses -1 for a missing
        /// neighbour. Callers must handle both forms.
        /// </summary>
        [Category("Export Information")]
        public int? OwnerCellIndex
        {
            get
            {
                if (OwnerCell == null)
                    return null;
                else return this.OwnerCell.ExportIndex;
            }
        }
        [Category("Export Information")]
        public int? NeighbourCellIndex
        {
            get
            {
                if (NeighbourCell == null)
                    return -1;
                else return this.NeighbourCell.ExportIndex;
            }
        }
        /// <summary>
        /// The cells on either side of this face, set from outside. The index properties above read
        /// their ExportIndex.
        /// </summary>
        [Category("Object Data")]
        public HexahedronCellElement OwnerCell
        {
            get;
            set;
        }
        [Category("Object Data")]
        public HexahedronCellElement NeighbourCell
        {
            get;
            set;
        }
#endregion
    }
}
