/*
 * Models one eight-cornered hexahedral mesh cell and derives everything else about it lazily from
 * its corner SpacePoints. Setting a corner property registers the cell with that point.
 * GetCellBetween intersects those per-point cell lists to find the neighbor across each face,
 * while faces come from QuadrilateralCellElement.GetOrCreate and are told which cells use them.
 * Faces, neighbors, counts and several quality numbers are cached in nullable fields on first
 * read, so after corners move or neighbors change, ClearMySideCells_and_Faces_Cache or
 * RemoveFootageFromMyAroundCellsAndFacesAndPoints has to run before those values are read again.
 * Volume, aspect ratio, face angle differences and skewness are computed from corner centers, face
 * centroids and outward face normals.
 */
using Geometry;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace FantasticMesh.Modeling.Meshing.Elements
{
    /// <summary>
    /// Corners are named by level (Under or Above) and by position in that level's quadrilateral
    /// (TopLeft, BottomLeft, BottomRight, TopRight). Top and Bottom are the above and under levels.
    /// North holds the TopLeft–TopRight edges of both levels, South the BottomLeft–BottomRight
    /// edges, East the right corners and West the left corners. Equality between cells depends on
    /// the Byte4 id alone, never on the corners.
    /// </summary>
    public class HexahedronCellElement: IEquatable<HexahedronCellElement>
    {
        /// <summary>
        /// Each new cell stores IncrementOne's result for the static LastCellId counter both back
        /// into the counter and into its own readonly _Id, so the next cell starts from this one's
        /// id.
        /// </summary>
        public HexahedronCellElement()
        {
            _Id = LastCellId = LastCellId.IncrementOne();
        }
        /// <summary>
        /// The finalizer detaches this cell from its eight corner points, the same way
        /// RemoveFootageFromMyAroundCellsAndFacesAndPoints does. It runs on the finalizer thread,
        /// not on the thread that used the cell, and skips corners that were never set.
        /// </summary>
        ~HexahedronCellElement()
        {
            _UnderTopLeft?.OutHexaCell(this);
            _UnderBottomLeft?.OutHexaCell(this);
            _UnderBottomRight?.OutHexaCell(this);
            _UnderTopRight?.OutHexaCell(this);
            _AboveTopLeft?.OutHexaCell(this);
            _AboveBottomLeft?.OutHexaCell(this);
            _AboveBottomRight?.OutHexaCell(this);
            _AboveTopRight?.OutHexaCell(this);
        }
        /// <summary>
        /// The eight corners stay null until set through the matching public property; every face,
        /// neighbor and measure below reads them.
        /// </summary>
        private SpacePoint _UnderTopLeft, _UnderBottomLeft, _UnderTopRight, _UnderBottomRight;
        private SpacePoint _AboveTopLeft, _AboveBottomLeft, _AboveTopRight, _AboveBottomRight;

        /// <summary>
        /// The identity used by Equals, Name and ToString; it is fixed at construction.
        /// </summary>
        private readonly Byte4 _Id;
        /// <summary>
        /// Face caches, filled on the first read of the matching face property and reset to null by
        /// ClearMySideCells_and_Faces_Cache.
        /// </summary>
        private QuadrilateralCellElement
            _TopFace, _BottomFace, _NorthFace, _SouthFace, _EastFace, _WestFace;

        /// <summary>
        /// Midpoints between opposite face centroids, computed on first read and then reused.
        /// </summary>
        private GeneralVector? _TopBottomCentroid, _NorthSouthCentroid, _WestEastCentroid;
        /// <summary>
        /// Neighbor caches. A null field means the side has not been looked up yet. A tuple whose
        /// Item1 is false means the side was looked up and no other cell shares that face, with
        /// Item2 null. The tuple lets "no neighbor" be cached as well as a found neighbor.
        /// </summary>
        private Tuple<bool, HexahedronCellElement>
            _TopCell, _BottomCell, _NorthCell, _SouthCell, _EastCell, _WestCell;
        /// <summary>
        /// Number of sides with a neighbor, cached after first computation.
        /// </summary>
        private int? _NeighborCellsCount;
        /// <summary>
        /// Cached lists of faces with and without a neighbor; the properties hand out array copies,
        /// never these lists.
        /// </summary>
        private List<QuadrilateralCellElement> _InternalFaces, _VisibleFaces;
        /// <summary>
        /// Cached result of AspectRatio.
        /// </summary>
        private double? _AspectRatio;
        /// <summary>
        /// Per-side cached angles between the outward normal and the center-to-face direction.
        /// </summary>
        private Angle? _TopFaceCellAngleDifference, _BottomFaceCellAngleDifference,
            _WestFaceCellAngleDifference, _EastFaceCellAngleDifference,
            _NorthFaceCellAngleDifference, _SouthFaceCellAngleDifference;
        /// <summary>
        /// Cached result of Skewness.
        /// </summary>
        private double? _Skewness;
        /// <summary>
        /// Shared by every cell; the constructor advances it once per new cell.
        /// </summary>
        private static  Byte4 LastCellId = new Byte4(0, 0, 0, 0);
        /// <summary>
        /// A single lock shared by every cell in the process. The lazy face, neighbor and list
        /// getters all take it. Monitor locks are reentrant, so a getter that calls another getter
        /// while holding it, such as TopFace reading TopCell, does not deadlock.
        /// </summary>
        private static object MyLockObject = new object();
        /// <summary>
        /// Each corner setter stores the point and then calls InHexaCell on it so the point lists
        /// this cell, which GetCellBetween relies on. A null value is stored and then throws
        /// NullReferenceException on that call.
        /// </summary>
        public SpacePoint UnderTopLeft { get { return _UnderTopLeft; } set { _UnderTopLeft = value; value.InHexaCell(this); } }
        public SpacePoint UnderBottomLeft { get { return _UnderBottomLeft; } set { _UnderBottomLeft = value; value.InHexaCell(this); } }
        public SpacePoint UnderTopRight { get { return _UnderTopRight; } set { _UnderTopRight = value; value.InHexaCell(this); } }
        public SpacePoint UnderBottomRight { get { return _UnderBottomRight; } set { _UnderBottomRight = value; value.InHexaCell(this); } }
        public SpacePoint AboveTopLeft { get { return _AboveTopLeft; } set { _AboveTopLeft = value; value.InHexaCell(this); } }
        public SpacePoint AboveBottomLeft { get { return _AboveBottomLeft; } set { _AboveBottomLeft = value; value.InHexaCell(this); } }
        public SpacePoint AboveTopRight { get { return _AboveTopRight; } set { _AboveTopRight = value; value.InHexaCell(this); } }
        public SpacePoint AboveBottomRight { get { return _AboveBottomRight; } set { _AboveBottomRight = value; value.InHexaCell(this); } }
        /// <summary>
        /// Detaches the cell from the mesh in three steps. Neighbors already found clear their
        /// caches, so they look up their sides again. Each corner point drops this cell from its
        /// list. Each face drops its point association and this cell. The cell's own caches are
        /// cleared last. All eight corners must be set, because these OutHexaCell calls are not
        /// null-checked.
        /// </summary>
        public void RemoveFootageFromMyAroundCellsAndFacesAndPoints()
        {
            // Only sides already looked up and holding a neighbor are notified; a side never
            // queried has no tuple and is skipped.
            if (_TopCell != null && _TopCell.Item1)
            {
                _TopCell.Item2.ClearMySideCells_and_Faces_Cache();
            }
            if (_BottomCell != null && _BottomCell.Item1)
            {
                _BottomCell.Item2.ClearMySideCells_and_Faces_Cache();
            }
            if (_EastCell != null && _EastCell.Item1)
            {
                _EastCell.Item2.ClearMySideCells_and_Faces_Cache();
            }
            if (_WestCell != null && _WestCell.Item1)
            {
                _WestCell.Item2.ClearMySideCells_and_Faces_Cache();
            }
            if (_NorthCell != null && _NorthCell.Item1)
            {
                _NorthCell.Item2.ClearMySideCells_and_Faces_Cache();
            }
            if (_SouthCell != null && _SouthCell.Item1)
            {
                _SouthCell.Item2.ClearMySideCells_and_Faces_Cache();
            }

            // Releasing the points means any later neighbor lookup, including the ones the
            // notified neighbors will redo, no longer finds this cell in the points' lists.
            _UnderBottomLeft.OutHexaCell(this); //Remove the cells possessed point in the hexa cell
            _UnderBottomRight.OutHexaCell(this);
            _UnderTopLeft.OutHexaCell(this);
            _UnderTopRight.OutHexaCell(this);
            _AboveBottomLeft.OutHexaCell(this);
            _AboveBottomRight.OutHexaCell(this);
            _AboveTopLeft.OutHexaCell(this);
            _AboveTopRight.OutHexaCell(this);

            // Each test reads the face property rather than the field, so a face never built is
            // built and assigned to this cell here and then detached at once. The same holds for
            // the five checks that follow.
            if (TopFace != null)
            {
                _TopFace.RemoveMyPointsAssociation();
                _TopFace.UnAssignHexahedronCell(this);
            }
            if (BottomFace != null)
            {
                _BottomFace.RemoveMyPointsAssociation();
                _BottomFace.UnAssignHexahedronCell(this);
            }
            if (NorthFace != null)
            {
                _NorthFace.RemoveMyPointsAssociation();
                _NorthFace.UnAssignHexahedronCell(this);
            }
            if (SouthFace != null)
            {
                _SouthFace.RemoveMyPointsAssociation();
                _SouthFace.UnAssignHexahedronCell(this);
            }
            if (EastFace != null)
            {
                _EastFace.RemoveMyPointsAssociation();
                _EastFace.UnAssignHexahedronCell(this);
            }
            if (WestFace != null)
            {
                _WestFace.RemoveMyPointsAssociation();
                _WestFace.UnAssignHexahedronCell(this);
            }
                // Clearing comes last because the steps above still needed the cached face and
                // neighbor references.
                ClearMySideCells_and_Faces_Cache();
        }
        /// <summary>
        /// Sets the cached neighbor links, faces and values derived from them back to null, so the
        /// next read of each property rebuilds it from the current corner points.
        /// RemoveFootageFromMyAroundCellsAndFacesAndPoints calls this on the affected neighbors and
        /// then on the cell itself.
        /// </summary>
        public void ClearMySideCells_and_Faces_Cache()
        {
            _TopCell = null;
            _BottomCell = null;
            _NorthCell = null;
            _SouthCell = null;
            _EastCell = null;
            _WestCell = null;

            _TopFace = null;
            _BottomFace = null;
            _NorthFace = null;
            _SouthFace = null;
            _EastFace = null;
            _WestFace = null;

            _NeighborCellsCount = null;
            _VisibleFaces = null;
            _InternalFaces = null;

            _TopBottomCentroid = null;
            _NorthSouthCentroid = null;
            _AspectRatio = null;
            _Skewness = null;
        }
        /// <summary>
        /// Patch given to a newly built face that has no neighbor on its side and no patch of its
        /// own yet.
        /// </summary>
        private BoundaryPatch DefaultBoundaryPatch = null;
        /// <summary>
        /// The last value passed to the UseCachedQuadrilaterals setter.
        /// </summary>
        private bool _UseCachedQuadrilaterals = false;
        /// <summary>
        /// Exposes the readonly id; it never changes after construction.
        /// </summary>
        public Byte4 Name
        {
            get
            {
                return _Id;
            }
        }
        public override string ToString()
        {
            return "HexaCell: " + _Id.ToString();
        }
        /// <summary>
        /// Above corners in TopLeft, BottomLeft, BottomRight, TopRight order; UnderSpacePoints
        /// yields the under level in the same order.
        /// </summary>
        public IEnumerable<SpacePoint> AboveSpacePoints
        {
            get
            {
                yield return _AboveTopLeft;
                yield return _AboveBottomLeft;
                yield return _AboveBottomRight;
                yield return _AboveTopRight;
            }
        }
        public IEnumerable<SpacePoint> UnderSpacePoints
        {
            get
            {
                yield return _UnderTopLeft;
                yield return _UnderBottomLeft;
                yield return _UnderBottomRight;
                yield return _UnderTopRight;
            }
        }
        /// <summary>
        /// Under level then above level, each in TopLeft, BottomLeft, BottomRight, TopRight order;
        /// Contains searches this sequence.
        /// </summary>
        public IEnumerable<SpacePoint> SpacePoints
        {
            get
            {
                yield return _UnderTopLeft;
                yield return _UnderBottomLeft;
                yield return _UnderBottomRight;
                yield return _UnderTopRight;
                yield return _AboveTopLeft;
                yield return _AboveBottomLeft;
                yield return _AboveBottomRight;
                yield return _AboveTopRight;
            }
        }
        /// <summary>
        /// Same eight corners as SpacePoints, but the above level runs TopLeft, TopRight,
        /// BottomRight, BottomLeft. Seen from one side, the two levels therefore go round in
        /// opposite directions.
        /// </summary>
        public IEnumerable<SpacePoint> Points
        {
            get
            {
                yield return _UnderTopLeft;
                yield return _UnderBottomLeft;
                yield return _UnderBottomRight;
                yield return _UnderTopRight;
                yield return _AboveTopLeft;
                yield return _AboveTopRight;
                yield return _AboveBottomRight;
                yield return _AboveBottomLeft;
            }
        }
        /// <summary>
        /// Short read-only aliases that the edge properties use.
        /// </summary>
        public SpacePoint UTL { get { return _UnderTopLeft; } }
        public SpacePoint UBL { get { return _UnderBottomLeft; } }
        public SpacePoint UBR { get { return _UnderBottomRight; } }
        public SpacePoint UTR { get { return _UnderTopRight; } }

        public SpacePoint ATL { get { return _AboveTopLeft; } }
        public SpacePoint ABL { get { return _AboveBottomLeft; } }
        public SpacePoint ABR { get { return _AboveBottomRight; } }
        public SpacePoint ATR { get { return _AboveTopRight; } }
        /// <summary>
        /// Fixed numbering 1 to 6: 1 Bottom, 2 Top, 3 South, 4 East, 5 North, 6 West.
        /// GetFaceOrientationByNumber, GetQuadrilateralFace and GetFaceNormal(int) share it, and
        /// any other number throws. Going through the properties builds the face if needed.
        /// </summary>
        public QuadrilateralCellElement GetFaceByNumber(int faceNumber)
        {
            switch (faceNumber)
            {
                case 1: return BottomFace;
                case 2: return TopFace;
                case 3: return SouthFace; 
                case 4: return EastFace;
                case 5: return NorthFace;
                case 6: return WestFace;
                default:
                    throw new Exception("No More Surfaces");
            }
        }
        /// <summary>
        /// Same numbering as GetFaceByNumber, so face i and orientation i always name the same
        /// side; GetFaceOrientationByPoints relies on that pairing.
        /// </summary>
        public FaceOrientation GetFaceOrientationByNumber(int faceNumber)
        {
            switch (faceNumber)
            {
                case 1: return FaceOrientation.BottomFace;
                case 2: return FaceOrientation.TopFace;
                case 3: return FaceOrientation.SouthFace;
                case 4: return FaceOrientation.EastFace;
                case 5: return FaceOrientation.NorthFace;
                case 6: return FaceOrientation.WestFace;
                default:
                    throw new Exception("No More Surfaces");
            }
        }
        /// <summary>
        /// Returns the face's geometric quadrilateral in the face's stored point order, building
        /// the face first if needed, with no outward correction.
        /// </summary>
        public Quadrilateral GetQuadrilateralFace(int faceNumber)
        {
            switch (faceNumber)
            {
                case 1: return BottomFace.Quadrilateral;
                case 2: return TopFace.Quadrilateral;
                case 3: return SouthFace.Quadrilateral;
                case 4: return EastFace.Quadrilateral;
                case 5: return NorthFace.Quadrilateral;
                case 6: return WestFace.Quadrilateral;
                default:
                    throw new Exception("No More Surfaces");
            }
        }
        /// <summary>
        /// Converts the number to an orientation and returns the outward normal from
        /// GetFaceOutward_RightHanded. For example, 2 gives the top face normal pointing away from
        /// the bottom face.
        /// </summary>
        public GeneralVector GetFaceNormal(int faceNumber)
        {
            switch (faceNumber)
            {
                case 1: return GetFaceNormal(FaceOrientation.BottomFace);
                case 2: return GetFaceNormal(FaceOrientation.TopFace);
                case 3: return GetFaceNormal(FaceOrientation.SouthFace);
                case 4: return GetFaceNormal(FaceOrientation.EastFace);
                case 5: return GetFaceNormal(FaceOrientation.NorthFace);
                case 6: return GetFaceNormal(FaceOrientation.WestFace);
                default:
                    throw new Exception("No More Surfaces");
            }
        }
        /// <summary>
        /// Fetches or creates a quadrilateral over the above corners in the TopLeft, BottomLeft,
        /// BottomRight, TopRight order that TopFace also uses. Unlike TopFace, it neither caches
        /// the result nor assigns it to this cell.
        /// </summary>
        public QuadrilateralCellElement AboveQuadrilateralElement
        {
            get
            {
                SpacePoint p1 = _AboveBottomLeft, p2 = _AboveBottomRight, p3 = _AboveTopLeft, p4 = _AboveTopRight;
                return QuadrilateralCellElement.GetOrCreate(p3, p1, p2, p4);
            }
        }
        /// <summary>
        /// Counterpart for the under corners. Its TopLeft, BottomLeft, BottomRight, TopRight order
        /// turns the opposite way to BottomFace's TopLeft, TopRight, BottomRight, BottomLeft.
        /// </summary>
        public QuadrilateralCellElement UnderQuadrilateralElement
        {
            get
            {
                SpacePoint p1 = _UnderBottomLeft, p2 = _UnderBottomRight, p3 = _UnderTopLeft, p4 = _UnderTopRight;
                return QuadrilateralCellElement.GetOrCreate(p3, p1, p2, p4);
            }
        }
        /// <summary>
        /// Finds the other cell containing all four given points, the cell across the face they
        /// form. For each cell listed by p1, it looks for the same cell by id in p2's list, then
        /// p3's, then p4's, and each break ends the search for that candidate once a level matched.
        /// Two or more hits throw ModelingException, one is returned and none gives null. Example:
        /// for a face shared with one neighbor, p1 lists this cell and the neighbor. Both appear in
        /// all four lists, and only the neighbor is added.
        /// </summary>
        private HexahedronCellElement GetCellBetween(SpacePoint p1,SpacePoint p2,SpacePoint p3, SpacePoint p4) {
            HexahedronCellElement[] p1_cells = p1.GetInHexaCells();
            HexahedronCellElement[] p2_cells = p2.GetInHexaCells();
            HexahedronCellElement[] p3_cells = p3.GetInHexaCells();
            HexahedronCellElement[] p4_cells = p4.GetInHexaCells();
            List<HexahedronCellElement> AvailableCells = new List<HexahedronCellElement>();
            foreach (HexahedronCellElement i in p1_cells)
            {
                foreach (HexahedronCellElement j in p2_cells)
                {
                    if (!i.Equals(j)) continue;
                    foreach (HexahedronCellElement ii in p3_cells)
                    {

                        if (!j.Equals(ii)) continue;
                        foreach (HexahedronCellElement iii in p4_cells)
                        {

                            if (!ii.Equals(iii)) continue;
                            // This Equals is this cell's id comparison against the candidate, so
                            // the cell never counts as its own neighbor.
                            if (!Equals(iii)) AvailableCells.Add(i);

                            break;
                        }
                        break;
                    }
                    break;
                }
            }
            if (AvailableCells.Count > 1) throw new ModelingException("The Face is shared between more than two cells .. revise your code");
            if (AvailableCells.Count == 1) return AvailableCells[0];

            return null;


        }
        /// <summary>
        /// Built on first read from the above corners in TopLeft, BottomLeft, BottomRight, TopRight
        /// order and registered with AssignHexahedronCell so the face knows this cell uses it. When
        /// no neighbor sits above and the face carries no patch yet, it receives
        /// DefaultBoundaryPatch. That test reads TopCell, which may run GetCellBetween while the
        /// lock is already held.
        /// </summary>
        public QuadrilateralCellElement TopFace
        {
            get
            {
                if (_TopFace == null)
                {
                    lock (MyLockObject)
                    {
                        SpacePoint p1 = _AboveTopLeft, p2 = _AboveBottomLeft, p3 = _AboveBottomRight, p4 = _AboveTopRight;
                        _TopFace = QuadrilateralCellElement.GetOrCreate(p1, p2, p3, p4);
                        _TopFace.AssignHexahedronCell(this);
                        if (TopCell == null && _TopFace.BoundaryPatch == null) _TopFace.BoundaryPatch = DefaultBoundaryPatch;
                    }

                }
                return _TopFace;
            }
        }
        /// <summary>
        /// Order UTL, UTR, UBR, UBL turns the opposite way to TopFace's when both are seen from the
        /// same side. Which way a face's normal really points is tested later by
        /// GetFaceOutward_RightHanded rather than assumed from this order.
        /// </summary>
        public QuadrilateralCellElement BottomFace
        {
            get
            {
                if (_BottomFace == null)
                {
                    lock (MyLockObject)
                    {
                        SpacePoint p1 = _UnderTopLeft, p2 = _UnderTopRight, p3 = _UnderBottomRight, p4 = _UnderBottomLeft;
                        _BottomFace = QuadrilateralCellElement.GetOrCreate(p1, p2, p3, p4);

                        _BottomFace.AssignHexahedronCell(this);
                        if (BottomCell == null && _BottomFace.BoundaryPatch == null) _BottomFace.BoundaryPatch = DefaultBoundaryPatch;
                    }

                }
                return _BottomFace;
            }
        }

        /// <summary>
        /// Spans the TopLeft–TopRight edges of both levels: ATL, ATR, UTR, UTL. The build,
        /// assignment and boundary-patch rule match TopFace, with NorthCell as the neighbor test.
        /// </summary>
        public QuadrilateralCellElement NorthFace
        {
            get
            {
                if (_NorthFace == null)
                {
                    lock (MyLockObject)
                    {
                        SpacePoint p1 = _AboveTopLeft, p2 = _AboveTopRight, p3 = _UnderTopRight, p4 = _UnderTopLeft;
                        _NorthFace = QuadrilateralCellElement.GetOrCreate(p1, p2, p3, p4);

                        _NorthFace.AssignHexahedronCell(this);
                        if (NorthCell == null && _NorthFace.BoundaryPatch == null) _NorthFace.BoundaryPatch = DefaultBoundaryPatch;
                    }
                }
                return _NorthFace;
            }
        }
        /// <summary>
        /// Spans the BottomLeft–BottomRight edges of both levels: ABL, UBL, UBR, ABR, with
        /// SouthCell deciding the boundary patch.
        /// </summary>
        public QuadrilateralCellElement SouthFace
        {
            get
            {
                if (_SouthFace == null)
                {
                    lock (MyLockObject)
                    {
                        SpacePoint p1 = _AboveBottomLeft, p2 = _UnderBottomLeft, p3 = _UnderBottomRight, p4 = _AboveBottomRight;

                        _SouthFace = QuadrilateralCellElement.GetOrCreate(p1, p2, p3, p4);

                        _SouthFace.AssignHexahedronCell(this);
                        if (SouthCell == null && _SouthFace.BoundaryPatch == null) _SouthFace.BoundaryPatch = DefaultBoundaryPatch;
                    }
                }
                return _SouthFace;
            }
        }
        /// <summary>
        /// Made of the right-hand corners of both levels: ABR, UBR, UTR, ATR, with EastCell
        /// deciding the boundary patch.
        /// </summary>
        public QuadrilateralCellElement EastFace
        {
            get
            {
                if (_EastFace == null)
                {
                    lock (MyLockObject)
                    {
                        SpacePoint p1 = _AboveBottomRight, p2 = _UnderBottomRight, p3 = _UnderTopRight, p4 = _AboveTopRight;

                        _EastFace = QuadrilateralCellElement.GetOrCreate(p1, p2, p3, p4);

                        _EastFace.AssignHexahedronCell(this);
                        if (EastCell == null && _EastFace.BoundaryPatch == null) _EastFace.BoundaryPatch = DefaultBoundaryPatch;
                    }
                }
                return _EastFace;
            }
        }
        /// <summary>
        /// Made of the left-hand corners: ATL, UTL, UBL, ABL. The return inside the lock yields the
        /// same field value as the one after it.
        /// </summary>
        public QuadrilateralCellElement WestFace
        {
            get
            {
                if (_WestFace == null)
                {
                    lock (MyLockObject)
                    {
                        SpacePoint p1 = _AboveTopLeft, p2 = _UnderTopLeft, p3 = _UnderBottomLeft, p4 = _AboveBottomLeft;

                        _WestFace = QuadrilateralCellElement.GetOrCreate(p1, p2, p3, p4);


                        _WestFace.AssignHexahedronCell(this);
                        if (WestCell == null && _WestFace.BoundaryPatch == null) _WestFace.BoundaryPatch = DefaultBoundaryPatch;
                        return _WestFace;
                    }
                }
                return _WestFace;
            }
        }
        /// <summary>
        /// Returns the face's quadrilateral oriented so its Normal points out of the cell. A copy
        /// of the face is shifted by the face normal passed through Extend with half the distance
        /// between this face's centroid and the opposite face's centroid. If the copy ends up
        /// farther from the opposite centroid, the normal already points outward and q is kept;
        /// otherwise q.Inverse() is returned. Example: with the opposite centroid at z = 0 and this
        /// one at z = 2, a shift of +1 puts the copy at 3, so q is kept, while a shift of −1 gives
        /// 1 and the inverse is returned.
        /// </summary>
        public Quadrilateral GetFaceOutward_RightHanded(FaceOrientation orientation)
        {
            QuadrilateralCellElement face = GetSideFace(orientation);
            QuadrilateralCellElement other_face = GetSideFace(GetCorrespondingOrientation(orientation));
            Quadrilateral q = face.Quadrilateral;
            GeneralVector c = q.Centroid;
            var diff = c - other_face.Quadrilateral.Centroid;
            var normal = q.Normal.Extend(diff.Length / 2);
            //In order to confirm that the inverted quadrilateral calculat
            var inverted = new Quadrilateral()
            {
                TopLeft = q.TopLeft + normal,
                BottomLeft = q.BottomLeft + normal,
                BottomRight = q.BottomRight + normal,
                TopRight = q.TopRight + normal
            };
            var inverted_diff = inverted.Centroid - other_face.Quadrilateral.Centroid;
            // Only a strictly larger distance keeps q; an equal distance, as with a zero shift,
            // falls through to the inverse.
            if (inverted_diff.Length > diff.Length) return q;
            return q.Inverse();
        }
        /// <summary>
        /// Applies the same outward test as GetFaceOutward_RightHanded but returns the face's own
        /// SpacePoint objects. They come in stored order when the normal already points out and
        /// reversed otherwise.
        /// </summary>
        public SpacePoint[] GetFacePointsOutward_RightHanded(FaceOrientation orientation)
        {
            QuadrilateralCellElement face = GetSideFace(orientation);
            QuadrilateralCellElement other_face = GetSideFace(GetCorrespondingOrientation(orientation));
            Quadrilateral q = face.Quadrilateral;
            GeneralVector c = q.Centroid;
            var diff = c - other_face.Quadrilateral.Centroid;
            var normal = q.Normal.Extend(diff.Length / 2);
            //In order to confirm that the inverted quadrilateral calculat
            var inverted = new Quadrilateral()
            {
                TopLeft = q.TopLeft + normal,
                BottomLeft = q.BottomLeft + normal,
                BottomRight = q.BottomRight + normal,
                TopRight = q.TopRight + normal
            };
            var inverted_diff = inverted.Centroid - other_face.Quadrilateral.Centroid;
            if (inverted_diff.Length > diff.Length) return face.Points.ToArray();
            return face.Points.Reverse().ToArray();
        }
        /// <summary>
        /// Finds which side qce is by face equality and then applies the outward ordering. A face
        /// that is none of this cell's six throws GeometryException.
        /// </summary>
        public SpacePoint[] GetFacePointsOutward_RightHanded(QuadrilateralCellElement qce)
        {
            FaceOrientation orientation = GetFaceOrientation(qce);
            if (orientation == FaceOrientation.NoOrientation) throw new GeometryException("The face doesn't belong to this cell");
            return GetFacePointsOutward_RightHanded(orientation);
        }
        /// <summary>
        /// Normal of the outward-oriented quadrilateral, so it points away from the opposite face
        /// whatever order the face's points were stored in.
        /// </summary>
        public GeneralVector GetFaceNormal(FaceOrientation orientation)
        {
            return GetFaceOutward_RightHanded(orientation).Normal;
        }
        /// <summary>
        /// Line from the top face centroid to the bottom face centroid; the next two link north to
        /// south and west to east. Each read builds the faces if needed and creates a new Line.
        /// </summary>
        public Line TopBottomCentroidLine
        {
            get
            {
                return new Line(TopFace.Quadrilateral.Centroid, BottomFace.Quadrilateral.Centroid);
            }

        }
        public Line NorthSouthCentroidLine
        {
            get
            {

                return new Line(NorthFace.Quadrilateral.Centroid, SouthFace.Quadrilateral.Centroid);

            }
        }
        public Line WestEastCentroidLine
        {
            get
            {
                return new Line(WestFace.Quadrilateral.Centroid, EastFace.Quadrilateral.Centroid);
            }
        }
        /// <summary>
        /// Evaluates TopBottomCentroidLine at 0.5 once and keeps the result until
        /// ClearMySideCells_and_Faces_Cache runs.
        /// </summary>
        public GeneralVector TopBottomCentroid
        {
            get
            {
                if (!_TopBottomCentroid.HasValue) _TopBottomCentroid = TopBottomCentroidLine.Execute(0.5);
                return _TopBottomCentroid.Value;
            }
        }
        /// <summary>
        /// Same midpoint evaluation on the north–south centroid line, cached after the first read.
        /// </summary>
        public GeneralVector NorthSouthCentroid
        {
            get
            {
                if (!_NorthSouthCentroid.HasValue) _NorthSouthCentroid = NorthSouthCentroidLine.Execute(0.5);
                return _NorthSouthCentroid.Value;
            }

        }
        /// <summary>
        /// Same midpoint evaluation on the west–east centroid line, cached on first read.
        /// </summary>
        public GeneralVector WestEastCentroid
        {
            get
            {
                if (!_WestEastCentroid.HasValue) _WestEastCentroid = WestEastCentroidLine.Execute(0.5);
                return _WestEastCentroid.Value;
            }
        }
        /// <summary>
        /// Looks up the neighbor across the top face once, from the four above corners, and stores
        /// the result as a tuple so that an empty answer is cached too. Later reads return Item2
        /// without taking the lock, and null means the top face lies on the mesh boundary.
        /// </summary>
        public HexahedronCellElement TopCell
        {
            get
            {
                if (_TopCell == null)
                {
                    lock (MyLockObject)
                    {
                        HexahedronCellElement top_cell = GetCellBetween(_AboveTopLeft,_AboveBottomLeft,_AboveBottomRight,_AboveTopRight);
                        _TopCell = new Tuple<bool, HexahedronCellElement>(top_cell != null, top_cell);
                    }
                }
                return _TopCell.Item2;
            }
        }
        /// <summary>
        /// Same lookup using the under corners. GetCellBetween only tests membership in all four
        /// lists, so the order the corners are passed in does not change its result.
        /// </summary>
        public HexahedronCellElement BottomCell
        {
            get
            {
                if (_BottomCell == null)
                {
                    lock (MyLockObject)
                    {
                        HexahedronCellElement bottom_cell = GetCellBetween(_UnderTopLeft,_UnderTopRight,_UnderBottomRight,_UnderBottomLeft);
                        _BottomCell = new Tuple<bool, HexahedronCellElement>(bottom_cell != null, bottom_cell);
                    }

                }
                return _BottomCell.Item2;
            }
        }
        /// <summary>
        /// Neighbor across the north face, found once from ATL, ATR, UTR, UTL and cached.
        /// </summary>
        public HexahedronCellElement NorthCell
        {
            get
            {
                if (_NorthCell == null)
                {
                    lock (MyLockObject)
                    {
                        HexahedronCellElement north_cell = GetCellBetween(_AboveTopLeft,_AboveTopRight,_UnderTopRight,_UnderTopLeft);
                        _NorthCell = new Tuple<bool, HexahedronCellElement>(north_cell != null, north_cell);
                    }
                }
                return _NorthCell.Item2;
            }
        }
        /// <summary>
        /// Neighbor across the south face, found once from ABL, UBL, UBR, ABR and cached.
        /// </summary>
        public HexahedronCellElement SouthCell
        {
            get
            {
                if (_SouthCell == null)
                {
                    lock (MyLockObject)
                    {
                        HexahedronCellElement south_cell = GetCellBetween(_AboveBottomLeft,_UnderBottomLeft,_UnderBottomRight,_AboveBottomRight);
                        _SouthCell = new Tuple<bool, HexahedronCellElement>(south_cell != null, south_cell);
                    }
                }
                return _SouthCell.Item2;
            }
        }
        /// <summary>
        /// Neighbor across the east face, found once from the four right-hand corners and cached.
        /// </summary>
        public HexahedronCellElement EastCell
        {
            get
            {
                if (_EastCell == null)
                {
                    lock (MyLockObject)
                    {
                        HexahedronCellElement east_cell = GetCellBetween(_AboveTopRight,_AboveBottomRight,_UnderBottomRight,_UnderTopRight);
                        _EastCell = new Tuple<bool, HexahedronCellElement>(east_cell != null, east_cell);
                    }
                }
                return _EastCell.Item2;
            }
        }
        /// <summary>
        /// Neighbor across the west face, found once from the four left-hand corners and cached.
        /// </summary>
        public HexahedronCellElement WestCell
        {
            get
            {
                if (_WestCell == null)
                {
                    lock (MyLockObject)
                    {
                        HexahedronCellElement west_cell = GetCellBetween(_AboveTopLeft,_AboveBottomLeft,_UnderBottomLeft,_UnderTopLeft);
                        _WestCell = new Tuple<bool, HexahedronCellElement>(west_cell != null, west_cell);
                    }
                }
                return _WestCell.Item2;
            }
        }
        /// <summary>
        /// Number of sides with a neighbor, from 0 to 6. A cell deep inside a block of cells gives
        /// 6, and a corner cell of a box-shaped block gives 3. The first read runs all six neighbor
        /// lookups.
        /// </summary>
        public int NeighborCellsCount
        {
            get
            {
                if (!_NeighborCellsCount.HasValue)
                {
                    lock (MyLockObject)
                    {
                        var count = 0;
                        if (TopCell != null) count++;
                        if (BottomCell !=null ) count++;
                        if (NorthCell != null) count++;
                        if (SouthCell != null) count++;
                        if (EastCell != null) count++;
                        if (WestCell != null) count++;
                        _NeighborCellsCount = count;
                    }
                }
                return _NeighborCellsCount.Value;
            }
        }
        /// <summary>
        /// Two cells are equal exactly when their Byte4 ids are equal, whatever their corners. A
        /// null argument throws NullReferenceException when its _Id is read.
        /// </summary>
        public bool Equals(HexahedronCellElement other)
        {
            return _Id.Equals(other._Id);


        }
        /// <summary>
        /// Reads the fields directly and yields only faces already built, so enumerating it never
        /// triggers a face build or a neighbor lookup.
        /// </summary>
        public IEnumerable<QuadrilateralCellElement> AvailableFacesEnumerator
        {
            get
            {
                if (this._NorthFace != null) yield return this._NorthFace;
                if (this._EastFace != null) yield return this._EastFace;
                if (this._SouthFace != null) yield return this._SouthFace;
                if (this._WestFace != null) yield return this._WestFace;
                if (this._TopFace != null) yield return this._TopFace;
                if (this._BottomFace != null) yield return this._BottomFace;

            }
        }
        /// <summary>
        /// Yields all six faces through the properties in north, east, south, west, top, bottom
        /// order, building any face still missing.
        /// </summary>
        public IEnumerable<QuadrilateralCellElement> FacesEnumerator
        {
            get
            {
                yield return NorthFace;
                yield return EastFace;
                yield return SouthFace;
                yield return WestFace;
                yield return TopFace;
                yield return BottomFace;
            }
        }
        /// <summary>
        /// One FaceInformation per face, in FacesEnumerator order, materialized into a new array on
        /// every read.
        /// </summary>
        public FaceInformation[] FacesInformation { get {
                IEnumerable<FaceInformation> info = FacesEnumerator.Select(fe => new FaceInformation(fe));
                return info.ToArray();
            } }
        /// <summary>
        /// Faces shared with a neighbor, in top, bottom, north, south, east, west order. The list
        /// is built once under the lock, and each read returns a copy so callers cannot change the
        /// cache.
        /// </summary>
        public QuadrilateralCellElement[] InternalFaces
        {
            get
            {
                lock (MyLockObject)
                {
                    if (_InternalFaces == null)
                    {
                        _InternalFaces = new List<QuadrilateralCellElement>(6);
                        if (TopCell != null) _InternalFaces.Add(TopFace);
                        if (BottomCell != null) _InternalFaces.Add(BottomFace);
                        if (NorthCell != null) _InternalFaces.Add(NorthFace);
                        if (SouthCell != null) _InternalFaces.Add(SouthFace);
                        if (EastCell != null) _InternalFaces.Add(EastFace);
                        if (WestCell != null) _InternalFaces.Add(WestFace);
                    }
                    return _InternalFaces.ToArray();
                }

            }
        }
        /// <summary>
        /// Faces with no neighbor, meaning faces on the mesh boundary; it is the complement of
        /// InternalFaces. A cell with no neighbors returns all six and a fully surrounded cell
        /// returns none. Each read hands out a fresh array copy.
        /// </summary>
        public QuadrilateralCellElement[] VisibleFaces
        {
            get
            {
                if (_VisibleFaces == null)
                {
                    lock (MyLockObject)
                    {
                        var visible_faces = new List<QuadrilateralCellElement>(6);
                        if (TopCell == null) visible_faces.Add(TopFace);
                        if (BottomCell == null) visible_faces.Add(BottomFace);
                        if (NorthCell == null) visible_faces.Add(NorthFace);
                        if (SouthCell == null) visible_faces.Add(SouthFace);
                        if (EastCell == null) visible_faces.Add(EastFace);
                        if (WestCell == null) visible_faces.Add(WestFace);
                        _VisibleFaces = visible_faces;
                    }

                }
                return _VisibleFaces.ToArray();
            }
        }
        /// <summary>
        /// Identifies a face by QuadrilateralCellElement equality, trying top, bottom, north,
        /// south, east and west in turn. Faces may be built along the way, and NoOrientation comes
        /// back when none matches.
        /// </summary>
        public FaceOrientation GetFaceOrientation(QuadrilateralCellElement origin)
        {
            if (TopFace.Equals(origin)) return FaceOrientation.TopFace;
            else if (BottomFace.Equals(origin)) return FaceOrientation.BottomFace;
            else if (NorthFace.Equals(origin)) return FaceOrientation.NorthFace;
            else if (SouthFace.Equals(origin)) return FaceOrientation.SouthFace;
            else if (EastFace.Equals(origin)) return FaceOrientation.EastFace;
            else if (WestFace.Equals(origin)) return FaceOrientation.WestFace;
            return FaceOrientation.NoOrientation;

        }
        /// <summary>
        /// Maps an orientation to the matching neighbor property. NoOrientation or any other value
        /// throws ModelingException.
        /// </summary>
        public HexahedronCellElement GetSideCell(FaceOrientation orientation)
        {
            if (orientation == FaceOrientation.TopFace) return TopCell;
            else if (orientation == FaceOrientation.BottomFace) return BottomCell;
            else if (orientation == FaceOrientation.NorthFace) return NorthCell;
            else if (orientation == FaceOrientation.SouthFace) return SouthCell;
            else if (orientation == FaceOrientation.EastFace) return EastCell;
            else if (orientation == FaceOrientation.WestFace) return WestCell;
            else throw new ModelingException("this orientation has no corresponding logical cell");
        }
        /// <summary>
        /// Face counterpart of GetSideCell, with the same exception for an orientation that names
        /// no side.
        /// </summary>
        public QuadrilateralCellElement GetSideFace(FaceOrientation orientation)
        {
            if (orientation == FaceOrientation.TopFace) return TopFace;
            else if (orientation == FaceOrientation.BottomFace) return BottomFace;
            else if (orientation == FaceOrientation.NorthFace) return NorthFace;
            else if (orientation == FaceOrientation.SouthFace) return SouthFace;
            else if (orientation == FaceOrientation.EastFace) return EastFace;
            else if (orientation == FaceOrientation.WestFace) return WestFace;
            else throw new ModelingException("this orientation has no corresponding logical cell");
        }
        /// <summary>
        /// Returns the opposite side: top and bottom, north and south, and east and west swap.
        /// NoOrientation throws ModelingException.
        /// </summary>
        public static FaceOrientation GetCorrespondingOrientation(FaceOrientation orientation)
        {

            if (orientation == FaceOrientation.TopFace) return FaceOrientation.BottomFace;
            else if (orientation == FaceOrientation.BottomFace) return FaceOrientation.TopFace;
            else if (orientation == FaceOrientation.NorthFace) return FaceOrientation.SouthFace;
            else if (orientation == FaceOrientation.SouthFace) return FaceOrientation.NorthFace;
            else if (orientation == FaceOrientation.EastFace) return FaceOrientation.WestFace;
            else if (orientation == FaceOrientation.WestFace) return FaceOrientation.EastFace;
            else throw new ModelingException("no corresponding orientation for " + orientation.ToString());

        }
        /// <summary>
        /// Fixed table giving the side reached by turning up from a given side. For every side,
        /// GetUnderOrientation returns the opposite of this answer; for example Top gives North
        /// here and South there. NoOrientation maps to itself and any other value throws
        /// NotImplementedException.
        /// </summary>
        public static FaceOrientation GetAboveOrientation(FaceOrientation orientation) {

            if (orientation == FaceOrientation.NoOrientation) return FaceOrientation.NoOrientation;
            else if (orientation == FaceOrientation.TopFace) return FaceOrientation.NorthFace;
            else if (orientation == FaceOrientation.BottomFace) return FaceOrientation.SouthFace;
            else if (orientation == FaceOrientation.EastFace) return FaceOrientation.TopFace;
            else if (orientation == FaceOrientation.WestFace) return FaceOrientation.BottomFace;
            else if (orientation == FaceOrientation.NorthFace) return FaceOrientation.BottomFace;
            else if (orientation == FaceOrientation.SouthFace) return FaceOrientation.TopFace;
            else throw new NotImplementedException("nothing implemented after this");
		}
		/// <summary>
		/// Each entry is the opposite, by GetCorrespondingOrientation, of GetAboveOrientation's
		/// entry for the same side.
		/// </summary>
		public static FaceOrientation GetUnderOrientation(FaceOrientation orientation)
		{
			if (orientation == FaceOrientation.NoOrientation) return FaceOrientation.NoOrientation;
			else if (orientation == FaceOrientation.TopFace) return FaceOrientation.SouthFace;
			else if (orientation == FaceOrientation.BottomFace) return FaceOrientation.NorthFace;
			else if (orientation == FaceOrientation.EastFace) return FaceOrientation.BottomFace;
			else if (orientation == FaceOrientation.WestFace) return FaceOrientation.TopFace;
			else if (orientation == FaceOrientation.NorthFace) return FaceOrientation.TopFace;
			else if (orientation == FaceOrientation.SouthFace) return FaceOrientation.BottomFace;
			else throw new NotImplementedException("nothing implemented after this");

		}
		/// <summary>
		/// Another fixed table, and GetLeftOrientation returns the opposite side for every input;
		/// for example Top gives East here and West there. For each side, its above and right
		/// answers are neither the side itself nor its opposite, nor each other.
		/// </summary>
		public static FaceOrientation GetRightOrientation(FaceOrientation orientation)
		{
			if (orientation == FaceOrientation.NoOrientation) return FaceOrientation.NoOrientation;
			else if (orientation == FaceOrientation.TopFace) return FaceOrientation.EastFace;
			else if (orientation == FaceOrientation.BottomFace) return FaceOrientation.WestFace;
			else if (orientation == FaceOrientation.EastFace) return FaceOrientation.NorthFace;
			else if (orientation == FaceOrientation.WestFace) return FaceOrientation.SouthFace;
			else if (orientation == FaceOrientation.NorthFace) return FaceOrientation.WestFace;
			else if (orientation == FaceOrientation.SouthFace) return FaceOrientation.EastFace;
			else throw new NotImplementedException("nothing implemented after this");

		}
		/// <summary>
		/// Opposite of GetRightOrientation for every side; NoOrientation passes through unchanged.
		/// </summary>
		public static FaceOrientation GetLeftOrientation(FaceOrientation orientation)
		{
			if (orientation == FaceOrientation.NoOrientation) return FaceOrientation.NoOrientation;
			else if (orientation == FaceOrientation.TopFace) return FaceOrientation.WestFace;
			else if (orientation == FaceOrientation.BottomFace) return FaceOrientation.EastFace;
			else if (orientation == FaceOrientation.EastFace) return FaceOrientation.SouthFace;
			else if (orientation == FaceOrientation.WestFace) return FaceOrientation.NorthFace;
			else if (orientation == FaceOrientation.NorthFace) return FaceOrientation.EastFace;
			else if (orientation == FaceOrientation.SouthFace) return FaceOrientation.WestFace;
			else throw new NotImplementedException("nothing implemented after this");

		}
		/// <summary>
		/// First boundary face that has the point as a corner, scanned in VisibleFaces order.
		/// Returns null when the point lies only on faces shared with neighbors, or is not a corner
		/// of this cell at all.
		/// </summary>
		public QuadrilateralCellElement PointFace(SpacePoint  point)
        {
            foreach (QuadrilateralCellElement i in VisibleFaces)
            {
                if (i.TopLeft.Equals(point)) return i;
                if (i.TopRight.Equals(point)) return i;
                if (i.BottomLeft.Equals(point)) return i;
                if (i.BottomRight.Equals(point)) return i;
            }
            return null;

        }
        /// <summary>
        /// Membership among the eight corners, using LINQ Contains over SpacePoints and so the
        /// points' own equality.
        /// </summary>
        public bool Contains(SpacePoint point)
        {
            return SpacePoints.Contains(point);

        }
        /// <summary>
        /// Returns the three corners joined to the given corner by a cell edge; for example
        /// AboveBottomLeft gives AboveTopLeft, AboveBottomRight and UnderBottomLeft. A point
        /// outside the cell throws GeometryException before any match is tried.
        /// </summary>
        public SpacePoint[] GetAdjacentPoints(SpacePoint point)
        {
            if (!Contains(point)) throw new GeometryException(
                "This point is not included in this cell");
            if (point.Equals(AboveBottomLeft))
                return new SpacePoint[] { AboveTopLeft, AboveBottomRight, UnderBottomLeft };
            if (point.Equals(AboveBottomRight))
                return new SpacePoint[] { AboveBottomLeft, UnderBottomRight, AboveTopRight };
            if (point.Equals(UnderBottomLeft))
                return new SpacePoint[] { AboveBottomLeft, UnderBottomRight, UnderTopLeft };
            if (point.Equals(UnderBottomRight))
                return new SpacePoint[] { UnderBottomLeft, AboveBottomRight, UnderTopRight };
            if (point.Equals(AboveTopLeft))
                return new SpacePoint[] { AboveBottomLeft, UnderTopLeft, AboveTopRight };
            if (point.Equals(AboveTopRight))
                return new SpacePoint[] { AboveTopLeft, UnderTopRight, AboveBottomRight };
            if (point.Equals(UnderTopLeft))
                return new SpacePoint[] { AboveTopLeft, UnderBottomLeft, UnderTopRight };
            if (point.Equals(UnderTopRight))
                return new SpacePoint[] { AboveTopRight, UnderTopLeft, UnderBottomRight };
            // Reached only if Contains found the point but none of the eight Equals tests above
            // matched it.
            throw new GeometryException("code shouldn't reach this place at all");
        }
        /// <summary>
        /// Finds the side whose face contains all four corners of shared_face. Because it matches
        /// by points, it also works with a face object held by another cell that merely shares the
        /// same corners, which GetFaceOrientation's equality test would not. Faces are tried in
        /// GetFaceByNumber order 1 to 6, and NoOrientation is returned when none matches.
        /// </summary>
        public FaceOrientation GetFaceOrientationByPoints(QuadrilateralCellElement shared_face) {
            for (var i = 1; i <= 6; i++) {
                var face = GetFaceByNumber(i);
                var b1 = face.Contains(shared_face.BottomLeft);
                var b2 = face.Contains(shared_face.BottomRight);
                var b3 = face.Contains(shared_face.TopLeft);
                var b4 = face.Contains(shared_face.TopRight);
                // The non-short-circuit & evaluates all four Contains calls; the true or false
                // result is the same as with &&.
                var isequal = b1 & b2 & b3 & b4;
                if (isequal) return GetFaceOrientationByNumber(i);
            }
            return FaceOrientation.NoOrientation;

        }
        #region High Level References, Which includes Export Descripation
        /// <summary>
        /// Nullable index kept for callers outside this class; it stays null until set.
        /// </summary>
        public int? ExportIndex { get; set; }
        #endregion

        #region Quality Measures

        #region Volume
        /// <summary>
        /// Combines three 3x3 determinants of vectors taken between corner centers, then returns
        /// the absolute value of their sum divided by 6, so a mirrored corner order still yields a
        /// positive volume. Trace for a unit cube with UBL at the origin: a = (1,1,1), b = (1,0,0),
        /// e = (0,1,−1) give 2; a, c = (0,0,1), f = (1,−1,0) give 2; a, d = (0,1,0), g = (−1,0,1)
        /// give 2; so (2 + 2 + 2) / 6 = 1. The value is not cached and is recomputed on every read.
        /// </summary>
        public double Volume
        {
            get
            {
                var up_bl = UnderBottomLeft.Center;
                var up_br = UnderBottomRight.Center;
                var up_tl = UnderTopLeft.Center;
                var up_tr = UnderTopRight.Center;
                var ap_bl = AboveBottomLeft.Center;
                var ap_br = AboveBottomRight.Center;
                var ap_tl = AboveTopLeft.Center;
                var ap_tr = AboveTopRight.Center;
                // Places the three vectors as matrix rows and returns Det of the matrix, their
                // scalar triple product.
                Func<GeneralVector, GeneralVector, GeneralVector, double> GetTetratHedronVolume =
                    (co1, co2, co3) =>
                    {
                        var mat = new Matrix(3, 3);
                        mat[0, 0] = co1.X;
                        mat[0, 1] = co1.Y;
                        mat[0, 2] = co1.Z;
                        mat[1, 0] = co2.X;
                        mat[1, 1] = co2.Y;
                        mat[1, 2] = co2.Z;
                        mat[2, 0] = co3.X;
                        mat[2, 1] = co3.Y;
                        mat[2, 2] = co3.Z;
                        return mat.Det();
                    };
                var a = ap_tr - up_bl;
                var b = up_br - up_bl;
                var c = ap_bl - up_bl;
                var d = up_tl - up_bl;
                var e = up_tr - ap_br;
                var f = ap_br - ap_tl;
                var g = ap_tl - up_tr;
                var tetrahedron1 = GetTetratHedronVolume(a, b, e);
                var tetrahedron2 = GetTetratHedronVolume(a, c, f);
                var tetrahedron3 = GetTetratHedronVolume(a, d, g);
                var total = (Math.Abs(tetrahedron1 + tetrahedron2 + tetrahedron3)) / 6.0;
                return total;

            }
        }
        /// <summary>
        /// Plain mean of the eight corner centers, not a volume-weighted centroid; for the unit
        /// cube it is (0.5, 0.5, 0.5). It is recomputed on every read and is the start of every
        /// cell central line. Browsable(false) hides it from property grids.
        /// </summary>
        [Browsable(false)]
        public GeneralVector BaryCenter
        {
            get
            {
                var up_bl = UnderBottomLeft.Center;
                var up_br = UnderBottomRight.Center;
                var up_tl = UnderTopLeft.Center;
                var up_tr = UnderTopRight.Center;
                var ap_bl = AboveBottomLeft.Center;
                var ap_br = AboveBottomRight.Center;
                var ap_tl = AboveTopLeft.Center;
                var ap_tr = AboveTopRight.Center;
                var sum= up_bl + up_br + up_tl + up_tr + ap_bl + ap_br + ap_tl + ap_tr;
                return sum / 8;
            }
        }
        #endregion 
        #region Edges
        /// <summary>
        /// Edges 1 to 4 run round the under level (UBL to UBR, UBR to UTR, UTR to UTL, UTL to UBL).
        /// Edges 5 to 8 run round the above level the same way, and 9 to 12 join each above corner
        /// to the under corner below it. Each read builds a new Line.
        /// </summary>
        private Line Edge1
        {
            get
            {
                return new Line(UBL.Center, UBR.Center);
            }
        }
        private Line Edge2
        {
            get
            {
                return new Line(UBR.Center, UTR.Center);
            }
        }
        private Line Edge3
        {
            get
            {
                return new Line(UTR.Center, UTL.Center);
            }
        }
        private Line Edge4
        {
            get
            {
                return new Line(UTL.Center, UBL.Center);
            }
        }
        private Line Edge5
        {
            get
            {
                return new Line(ABL.Center, ABR.Center);
            }
        }
        private Line Edge6
        {
            get
            {
                return new Line(ABR.Center, ATR.Center);
            }
        }
        private Line Edge7
        {
            get
            {
                return new Line(ATR.Center,ATL.Center);
            }
        }
        private Line Edge8
        {
            get
            {
                return new Line(ATL.Center, ABL.Center);

            }
        }
        private Line Edge9
        {
            get
            {
                return new Line(ABL.Center, UBL.Center);
            }
        }
        private Line Edge10
        {
            get
            {
                return new Line(ABR.Center, UBR.Center);
            }
        }
        private Line Edge11
        {
            get
            {
                return new Line(ATR.Center, UTR.Center);
            }
        }
        private Line Edge12
        {
            get
            {
                return new Line(ATL.Center, UTL.Center);
            }
        }
        /// <summary>
        /// All twelve edges in numbering order; MaximumEdge, MinimumEdge and through them
        /// AspectRatio scan this sequence.
        /// </summary>
        public IEnumerable<Line> Edges
        {
            get
            {
                yield return Edge1;
                yield return Edge2;
                yield return Edge3;
                yield return Edge4;
                yield return Edge5;
                yield return Edge6;
                yield return Edge7;
                yield return Edge8;
                yield return Edge9;
                yield return Edge10;
                yield return Edge11;
                yield return Edge12;
            }
        }
        /// <summary>
        /// Starts from Edge1 and replaces it only on a strictly longer edge, so on ties the
        /// lowest-numbered edge wins; for a unit cube Edge1 itself is returned.
        /// </summary>
        public Line MaximumEdge
        {
            get
            {
                Line maximum = Edge1;
                foreach (Line l in Edges)
                {
                    if (l.Length > maximum.Length) maximum = l;
                }
                return maximum;
            }
        }
        /// <summary>
        /// Same scan for the shortest edge, keeping the lowest-numbered edge on ties.
        /// </summary>
        public Line MinimumEdge
        {
            get
            {
                Line minimum = Edge1;
                foreach (Line l in Edges)
                {
                    if (l.Length < minimum.Length) minimum = l;
                }
                return minimum;
            }
        }
        #endregion
        #region CellCentral Lines
        /// <summary>
        /// Line from BaryCenter to the top face centroid; the five properties after it differ only
        /// in the face used.
        /// </summary>
        public Line TopFaceCellCentralLine{
            get{
                return new Line(BaryCenter, TopFace.Quadrilateral.Centroid);
            }
        }
        public Line BottomFaceCellCentralLine
        {
            get
            {
                return new Line(BaryCenter, BottomFace.Quadrilateral.Centroid);
            }
        }
        public Line EastFaceCellCentralLine
        {
            get
            {
                return new Line(BaryCenter, EastFace.Quadrilateral.Centroid);
            }
        }
        public Line WestFaceCellCentralLine
        {
            get
            {
                return new Line(BaryCenter, WestFace.Quadrilateral.Centroid);
            }
        }
        public Line NorthFaceCellCentralLine
        {
            get
            {
                return new Line(BaryCenter, NorthFace.Quadrilateral.Centroid);
            }
        }
        public Line SouthFaceCellCentralLine
        {
            get
            {
                return new Line(BaryCenter, SouthFace.Quadrilateral.Centroid);
            }
        }
        /// <summary>
        /// Yields the lines in top, bottom, east, west, north, south order; the minimum and maximum
        /// scans below depend on that order for ties.
        /// </summary>
        public IEnumerable<Line> FacesCellCentralLines
        {
            get
            {
                yield return TopFaceCellCentralLine;
                yield return BottomFaceCellCentralLine;
                yield return EastFaceCellCentralLine;
                yield return WestFaceCellCentralLine;
                yield return NorthFaceCellCentralLine;
                yield return SouthFaceCellCentralLine;
            }
        }
        /// <summary>
        /// Picks the central line for a side. NoOrientation or any other value throws
        /// GeometryException.
        /// </summary>
        public Line GetFaceCentralLine(FaceOrientation orientation) {
            switch (orientation)
            {
                case FaceOrientation.TopFace: return TopFaceCellCentralLine;
                case FaceOrientation.BottomFace: return BottomFaceCellCentralLine;
                case FaceOrientation.EastFace: return EastFaceCellCentralLine;
                case FaceOrientation.WestFace: return WestFaceCellCentralLine;
                case FaceOrientation.NorthFace: return NorthFaceCellCentralLine;
                case FaceOrientation.SouthFace: return SouthFaceCellCentralLine;
                default:
                    throw new GeometryException("No Orientation specified");
            }
        }
        /// <summary>
        /// Longest center-to-face line, keeping the top line on ties; in a unit cube all six have
        /// length 0.5, so the top one is returned.
        /// </summary>
        public Line MaximumFaceCellCentralLine
        {
            get
            {
                Line maximum = TopFaceCellCentralLine;
                foreach (Line l in FacesCellCentralLines)
                {
                    if (l.Length > maximum.Length) maximum = l;
                }
                return maximum;
            }
        }
        /// <summary>
        /// Shortest center-to-face line, with the same tie rule as the maximum.
        /// </summary>
        public Line MinimumFaceCellCentralLine
        {
            get
            {
                Line minimum = TopFaceCellCentralLine;
                foreach (Line l in FacesCellCentralLines)
                {
                    if (l.Length < minimum.Length) minimum = l;
                }
                return minimum;
            }
        }
        #endregion
        #region Aspect Ratio
        /// <summary>
        /// Longest barycenter-to-face-centroid line divided by the shortest edge, computed once and
        /// cached until ClearMySideCells_and_Faces_Cache runs. A unit cube gives 0.5 / 1 = 0.5, and
        /// a 4 by 1 by 1 box gives 2 / 1 = 2.
        /// </summary>
        public double AspectRatio
        {
            get
            {
                if (!_AspectRatio.HasValue)
                {
                    _AspectRatio = MaximumFaceCellCentralLine.Length / MinimumEdge.Length;
                };
                return _AspectRatio.Value;
            }
        }
        #endregion
        #region Face cellangle difference
        /// <summary>
        /// Angle between the face's outward normal and the direction from BaryCenter to that face's
        /// centroid. Math.Acos of their cosine gives radians, and the double is converted to Angle
        /// on return. In a rectangular box both vectors point the same way and the angle is 0.
        /// </summary>
        private Angle GetAngleBetweenFaceNormalAndFaceCentroidVector(FaceOrientation orientation) 
        {
            GeneralVector normal = GetFaceOutward_RightHanded(orientation).Normal;
            GeneralVector cell_centroid_vector = GetFaceCentralLine(orientation).LineVector.Normalized();
            double cosinus_angle = normal.CosineAngle(cell_centroid_vector);
            return Math.Acos(cosinus_angle);
        }
        /// <summary>
        /// Each side's angle is computed on first read and then served from its cached field; the
        /// five sides below work the same way.
        /// </summary>
        public Angle TopFaceCellAngleDifference
        {
            get
            {
                if (!_TopFaceCellAngleDifference.HasValue)
                    _TopFaceCellAngleDifference = GetAngleBetweenFaceNormalAndFaceCentroidVector(FaceOrientation.TopFace);
                return _TopFaceCellAngleDifference.Value;
            }
        }
        public Angle BottomFaceCellAngleDifference
        {
            get
            {
                if (!_BottomFaceCellAngleDifference.HasValue)
                    _BottomFaceCellAngleDifference = GetAngleBetweenFaceNormalAndFaceCentroidVector(FaceOrientation.BottomFace);
                return _BottomFaceCellAngleDifference.Value;
            }
        }
        public Angle WestFaceCellAngleDifference
        {
            get
            {
                if (!_WestFaceCellAngleDifference.HasValue)
                    _WestFaceCellAngleDifference = GetAngleBetweenFaceNormalAndFaceCentroidVector(FaceOrientation.WestFace);
                return _WestFaceCellAngleDifference.Value;
            }
        }
        public Angle EastFaceCellAngleDifference
        {
            get
            {
                if (!_EastFaceCellAngleDifference.HasValue)
                    _EastFaceCellAngleDifference = GetAngleBetweenFaceNormalAndFaceCentroidVector(FaceOrientation.EastFace);
                return _EastFaceCellAngleDifference.Value;
            }
        }
        public Angle NorthFaceCellAngleDifference
        {
            get
            {
                if (!_NorthFaceCellAngleDifference.HasValue)
                    _NorthFaceCellAngleDifference = GetAngleBetweenFaceNormalAndFaceCentroidVector(FaceOrientation.NorthFace);
                return _NorthFaceCellAngleDifference.Value;
            }
        }
        public Angle SouthFaceCellAngleDifference
        {
            get
            {
                if (!_SouthFaceCellAngleDifference.HasValue)
                    _SouthFaceCellAngleDifference = GetAngleBetweenFaceNormalAndFaceCentroidVector(FaceOrientation.SouthFace);
                return _SouthFaceCellAngleDifference.Value;
            }
        }
        /// <summary>
        /// Yields top, bottom, east, west, north, south, and enumerating it fills every side's
        /// cache.
        /// </summary>
        public IEnumerable<Angle> FacesCellAngleDifference
        {
            get
            {
                yield return TopFaceCellAngleDifference;
                yield return BottomFaceCellAngleDifference;
                yield return EastFaceCellAngleDifference;
                yield return WestFaceCellAngleDifference;
                yield return NorthFaceCellAngleDifference;
                yield return SouthFaceCellAngleDifference;
            }
        }
        /// <summary>
        /// Starts from the top angle and replaces it only on a strictly larger one, using Angle's
        /// comparison operator.
        /// </summary>
        public Angle MaximumFaceCellAngleDifference
        {
            get
            {
                Angle maximum = TopFaceCellAngleDifference;
                foreach (Angle a in FacesCellAngleDifference)
                {
                    if (a > maximum)
                        maximum = a;
                }
                return maximum;
            }
        }
        /// <summary>
        /// Mirror scan for the smallest angle with the same tie rule.
        /// </summary>
        public Angle MinimumFaceCellAngleDifference
        {
            get
            {
                Angle minimum = TopFaceCellAngleDifference;
                foreach (Angle a in FacesCellAngleDifference)
                {
                    if (a < minimum)
                        minimum = a;
                }
                return minimum;
            }
        }
        #endregion
        #region Skewness
        /// <summary>
        /// Mean over the six faces of GetNormalDeltaAngle measured against BaryCenter, cached after
        /// the first read. The Angle sum is divided by 6.0f and converted to double when stored;
        /// six angles of 0.1 give 0.1.
        /// </summary>
        public double Skewness
        {
            get
            {
                if (!_Skewness.HasValue)
                {
                    GeneralVector b = BaryCenter;
                    Angle at = TopFace.Quadrilateral.GetNormalDeltaAngle(b);
                    Angle ab = BottomFace.Quadrilateral.GetNormalDeltaAngle(b);
                    Angle aw = WestFace.Quadrilateral.GetNormalDeltaAngle(b);
                    Angle ae = EastFace.Quadrilateral.GetNormalDeltaAngle(b);
                    Angle an = NorthFace.Quadrilateral.GetNormalDeltaAngle(b);
                    Angle ass = SouthFace.Quadrilateral.GetNormalDeltaAngle(b);
                    _Skewness = (at + ab + aw + ae + an + ass) / 6.0f;


                }
                return _Skewness.Value;
            }
        }
        #endregion

        /// <summary>
        /// The setter builds all six faces if needed and passes the value to each one. The getter
        /// reports only the last value set here, not the faces' own flags.
        /// </summary>
        public bool UseCachedQuadrilaterals
        {
            get
            {
                return _UseCachedQuadrilaterals;

            }
            set
            {
                TopFace.UseCachedQuadrilateral = value;
                BottomFace.UseCachedQuadrilateral = value;
                EastFace.UseCachedQuadrilateral = value;
                WestFace.UseCachedQuadrilateral = value;
                NorthFace.UseCachedQuadrilateral = value;
                SouthFace.UseCachedQuadrilateral = value;
                // Recorded only after all six faces have taken the value.
                _UseCachedQuadrilaterals = value;
            }
        }

        #endregion
    }
}
