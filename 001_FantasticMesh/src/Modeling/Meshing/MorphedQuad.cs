/*
 * Models one quadrilateral mesh cell bounded by four cubic (four-point) Bézier sides and four
 * corner points, and builds a structured grid inside it through MorphedQuadGrid. Static builders
 * create cells from corner positions, circles, given curves or points discovered in the model, and
 * the neighbor builders reuse an existing side, so adjacent cells hold the same curve object and
 * GetSideCell can find the cell across a side through that curve's Owners. SmartGrid takes edge
 * nodes from neighbors that already have a grid so shared edges match, and the M and N setters
 * first walk the band of neighbors for sides fixed by line strips. Endpoint tests (C_SxTx and its
 * aliases) compare side end positions to decide when a side is used reversed; the oriented curves
 * are cached and dropped by OnClearCache and RePositionPoints. Rendering compiles the grid into
 * one OpenGL display list and replays it per representation mode, and ToXml writes ids, stretching
 * settings and the grid's column strips.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using Geometry;
using Geometry.CoordinateSystem;
using Geometry.CoordinateSystem.Base;
using FantasticMesh.Modeling.Meshing.Elements;
using OpenTK.Graphics.OpenGL;
using SymbolicAlgebra;
using System.Text;
using System.ComponentModel;

#endregion

namespace FantasticMesh.Modeling.Meshing
{
    /// <summary>
    ///     A dependable morphed quad cell depending on 4 space bezier curve  "SpaceBezierCurve" class
    /// </summary>
    public class MorphedQuad : Model, IGriddable
    {
        /// <summary>
        ///     Shared material among the Quad cells for the 4 corners
        /// </summary>
        private static Materials CornerMaterial = Materials.Ruby;

        /// <summary>
        ///     The corners of the quad cell CCW starting from the location of the first starting point of the first bezier side
        /// </summary>
        private SpacePoint[] _Corners = new SpacePoint[4];

        /// <summary>
        ///     The sides of the quad cell CCW same as the order of the corners starting from first side being related to first
        ///     corner and so on on
        /// </summary>
        private SpaceBezierCurve[] _Sides = new SpaceBezierCurve[4];

        /// <summary>
        ///     The grid construction of the quad cell
        /// </summary>
        private MorphedQuadGrid _InnerQuadGrid = null;

        private Circle3D DebugCircle = new Circle3D(20);

        /// <summary>
        ///     Line strips that replace the bezier sides when discovered between the corner points
        /// </summary>
        internal SpaceLineStrips[] SideLines = new SpaceLineStrips[4];

        /// <summary>
        ///     Corner point dots radius in space
        /// </summary>
        private const int CornerPointSize = 6;

        /// <summary>
        ///     Render place holder
        /// </summary>
        private int? ListName;

        /// <summary>
        ///     Selected for mode will show the light green sphere near it
        /// </summary>
        private bool _Selected;

        /// <summary>
        ///     Default empty constructor
        /// </summary>
        public MorphedQuad()
        {
            // Leaves _Corners and _Sides as four null slots each; the static builders fill them
            // after construction, and SetSide accepts only a slot that is still null.
            SurfaceMaterial = Materials.Pewter;
            Representation = Representation.Wireframe;
        }

        /// <summary>
        /// Takes the four sides and four corners as given, with no check that each corner is an end
        /// of the neighboring sides. Corners are read by the properties in the order top-left,
        /// top-right, bottom-right, bottom-left, and every side and corner gets this cell as Owner.
        /// </summary>
        public MorphedQuad(Guid id, SpaceBezierCurve bc1, SpaceBezierCurve bc2, SpaceBezierCurve bc3, SpaceBezierCurve bc4,
            SpacePoint corner1, SpacePoint corner2, SpacePoint corner3, SpacePoint corner4) : base(id)
        {
            SurfaceMaterial = Materials.Pewter;
            Representation = Representation.Wireframe;
            _Sides[0] = bc1;
            _Sides[1] = bc2;
            _Sides[2] = bc3;
            _Sides[3] = bc4;
            _Sides[0].Owner = this;
            _Sides[1].Owner = this;
            _Sides[2].Owner = this;
            _Sides[3].Owner = this;
            _Corners[0] = corner1;
            _Corners[0].Owner = this;
            // Each corner is restyled with the shared corner material and the fixed marker size,
            // the same treatment the corner property setters apply.
            _Corners[0].SurfaceMaterial = CornerMaterial;
            _Corners[0].PointSize = CornerPointSize;
            _Corners[1] = corner2;
            _Corners[1].Owner = this;
            _Corners[1].SurfaceMaterial = CornerMaterial;
            _Corners[1].PointSize = CornerPointSize;
            _Corners[2] = corner3;
            _Corners[2].Owner = this;
            _Corners[2].SurfaceMaterial = CornerMaterial;
            _Corners[2].PointSize = CornerPointSize;
            _Corners[3] = corner4;
            _Corners[3].Owner = this;
            _Corners[3].SurfaceMaterial = CornerMaterial;
            _Corners[3].PointSize = CornerPointSize;
        }

        /// <summary>
        /// Installs a grid built elsewhere as is; no cache is cleared here, so
        /// DrawInnerGridPrimitives keeps replaying any display list already compiled in ListName
        /// until the rendering cache is cleared.
        /// </summary>
        internal void SetInternalGrid(MorphedQuadGrid qcg)
        {
            _InnerQuadGrid = qcg;
        }

        /// <summary>
        /// The four corner properties map to _Corners slots 0 to 3. Setting one replaces only the
        /// corner slot: the side curves keep whatever end points they already had, which is why
        /// builders such as MakeMorphedQuadCell read the corners from the side ends.
        /// </summary>
        public SpacePoint TopLeftCorner
        {
            get { return _Corners[0]; }
            // The setter also makes this cell the point's Owner and applies the corner material
            // and size, so a point taken from a curve is restyled as a corner marker.
            set
            {
                _Corners[0] = value;
                _Corners[0].Owner = this;
                _Corners[0].SurfaceMaterial = CornerMaterial;
                _Corners[0].PointSize = CornerPointSize;
            }
        }

        public SpacePoint TopRightCorner
        {
            get { return _Corners[1]; }
            set
            {
                _Corners[1] = value;
                _Corners[1].Owner = this;
                _Corners[1].SurfaceMaterial = CornerMaterial;
                _Corners[1].PointSize = CornerPointSize;
            }
        }

        /// <summary>
        /// Slot 2 follows the same pattern; the two-point MakeRectangularCell reads this slot's X3
        /// when it builds the top-right corner.
        /// </summary>
        public SpacePoint BottomRightCorner
        {
            get { return _Corners[2]; }
            set
            {
                _Corners[2] = value;
                _Corners[2].Owner = this;
                _Corners[2].SurfaceMaterial = CornerMaterial;
                _Corners[2].PointSize = CornerPointSize;
            }
        }

        /// <summary>
        /// Slot 3, the last corner; GetControlPoint exposes it as control index 9.
        /// </summary>
        public SpacePoint BottomLeftCorner
        {
            get { return _Corners[3]; }
            set
            {
                _Corners[3] = value;
                _Corners[3].Owner = this;
                _Corners[3].SurfaceMaterial = CornerMaterial;
                _Corners[3].PointSize = CornerPointSize;
            }
        }

        /// <summary>
        ///     Make a rectangular cell between two given points , the curves are doubly cubic lines and straight
        /// </summary>
        /// <param name="leftTopPoint"></param>
        /// <param name="bottomRightPoint"></param>
        /// <returns></returns>
        public static MorphedQuad MakeRectangularCell(GeneralVector leftTopPoint,
            GeneralVector bottomRightPoint)
        {
            // Builds an axis-aligned rectangle from two opposite corners: top-right takes X1 from
            // bottomRightPoint, X2 from the top-left and X3 from the bottom-right, while
            // bottom-left takes X1 from the top-left, X2 from bottomRightPoint and X3 from the
            // top-left. Example: top-left (0, 10, 0) and bottom-right (10, 0, 0) give top-right
            // (10, 10, 0) and bottom-left (0, 0, 0).
            MorphedQuad mq = new MorphedQuad();
            mq.TopLeftCorner = new SpacePoint(leftTopPoint);
            mq.TopLeftCorner.Name = "TopLeftCorner";
            mq.BottomRightCorner = new SpacePoint(bottomRightPoint);
            mq.BottomRightCorner.Name = "BottomRightCorner";
            SpacePoint sp = new SpacePoint(GeneralVector.Cartesian(bottomRightPoint.X1, mq._Corners[0].Center.X2,
                mq._Corners[2].Center.X3));
            sp.Name = "TopRightCorner";
            SpacePoint sp2 = new SpacePoint(GeneralVector.Cartesian(mq._Corners[0].Center.X1, bottomRightPoint.X2,
                mq._Corners[0].Center.X3));
            sp2.Name = "BottomLeftCorner";
            // Slots 1 and 3 are written directly rather than through the property setters, so
            // owner, material and size are set by hand on the lines that follow.
            mq._Corners[1] = sp;
            mq._Corners[3] = sp2;
            mq._Corners[1].Owner = mq;
            mq._Corners[3].Owner = mq;
            mq._Corners[1].SurfaceMaterial = CornerMaterial;
            mq._Corners[3].SurfaceMaterial = CornerMaterial;
            mq._Corners[1].PointSize = CornerPointSize;
            mq._Corners[3].PointSize = CornerPointSize;
            // Each straight side gets its two inner control points at 30% and 70% of its chord;
            // with all four control points on one line the cubic stays a straight segment. The
            // four-corner overload uses 25% and 75% instead.
            double locationFactor = 0.3;
            double factor = 0.7;
            // Side 0 runs from corner 0 to corner 1 along the top edge, with the corner point
            // objects passed as its first and last control points.
            mq._Sides[0] = new SpaceBezierCurve();
            mq._Sides[0].AddSpacePoint(mq._Corners[0]);
            SpaceLine l = new SpaceLine(mq._Corners[0].Center, mq._Corners[1].Center);
            SpacePoint p = new SpacePoint(l.ExecuteGeneralCurveEquation(locationFactor));
            p.Owner = mq;
            mq._Sides[0].AddSpacePoint(p);
            p = new SpacePoint(l.ExecuteGeneralCurveEquation(factor));
            p.Owner = mq;
            mq._Sides[0].AddSpacePoint(p);
            mq._Sides[0].AddSpacePoint(mq._Corners[1]);

            // Side 1 runs from corner 1 to corner 2 down the right edge.
            mq._Sides[1] = new SpaceBezierCurve();
            mq._Sides[1].AddSpacePoint(mq._Corners[1]);
            l = new SpaceLine(mq._Corners[1].Center, mq._Corners[2].Center);
            p = new SpacePoint(l.ExecuteGeneralCurveEquation(locationFactor));
            p.Owner = mq;
            mq._Sides[1].AddSpacePoint(p);
            p = new SpacePoint(l.ExecuteGeneralCurveEquation(factor));
            p.Owner = mq;
            mq._Sides[1].AddSpacePoint(p);
            mq._Sides[1].AddSpacePoint(mq._Corners[2]);

            // Side 2 runs from corner 3 to corner 2, left to right like side 0 rather than
            // continuing around the loop. Its helper line is built from corner 2 to corner 3, so
            // the 0.7 point, nearer corner 3, is added first and the 0.3 point second to keep the
            // control points in order along the side.
            mq._Sides[2] = new SpaceBezierCurve();
            l = new SpaceLine(mq._Corners[2].Center, mq._Corners[3].Center);
            mq._Sides[2].AddSpacePoint(mq._Corners[3]);
            p = new SpacePoint(l.ExecuteGeneralCurveEquation(factor));
            p.Owner = mq;
            mq._Sides[2].AddSpacePoint(p);
            p = new SpacePoint(l.ExecuteGeneralCurveEquation(locationFactor));
            p.Owner = mq;
            mq._Sides[2].AddSpacePoint(p);
            mq._Sides[2].AddSpacePoint(mq._Corners[2]);

            // Side 3 runs from corner 0 to corner 3, top to bottom like side 1; the helper line
            // again runs the other way, so the 0.7 point comes before the 0.3 point. With this
            // layout C0L1F, C3F0F and C2L1L hold, so FirstSideCurve and ThirdSideCurve use sides 0
            // and 2 as stored.
            mq._Sides[3] = new SpaceBezierCurve();
            l = new SpaceLine(mq._Corners[3].Center, mq._Corners[0].Center);
            p = new SpacePoint(l.ExecuteGeneralCurveEquation(factor));
            p.Owner = mq;
            mq._Sides[3].AddSpacePoint(mq._Corners[0]);
            mq._Sides[3].AddSpacePoint(p);
            p = new SpacePoint(l.ExecuteGeneralCurveEquation(locationFactor));
            p.Owner = mq;
            mq._Sides[3].AddSpacePoint(p);
            mq._Sides[3].AddSpacePoint(mq._Corners[3]);
            mq._Sides[0].Owner = mq;
            mq._Sides[1].Owner = mq;
            mq._Sides[2].Owner = mq;
            mq._Sides[3].Owner = mq;
            return mq;
        }

        /// <summary>
        ///     Make a rectangular cell between two given points , the curves are doubly cubic lines and straight
        /// </summary>
        /// <param name="leftTopPoint"></param>
        /// <param name="bottomRightPoint"></param>
        /// <returns></returns>
        public static MorphedQuad MakeRectangularCell(GeneralVector leftTopPoint, GeneralVector rightTopPoint,
            GeneralVector bottomRightPoint, GeneralVector bottomLeftPoint)
        {
            // Takes all four corners explicitly, so the result need not be a rectangle or
            // axis-aligned; Clone and GetSmallerRectangularQuadCell build their cells through it.
            // Corners 0 and 2 go through the property setters and corners 1 and 3 are styled by
            // hand; unlike the two-point overload, no names are assigned.
            MorphedQuad mq = new MorphedQuad();
            mq.TopLeftCorner = new SpacePoint(leftTopPoint);
            mq.BottomRightCorner = new SpacePoint(bottomRightPoint);
            SpacePoint sp = new SpacePoint(rightTopPoint);
            SpacePoint sp2 = new SpacePoint(bottomLeftPoint);
            mq._Corners[1] = sp;
            mq._Corners[3] = sp2;
            mq._Corners[1].Owner = mq;
            mq._Corners[3].Owner = mq;
            mq._Corners[1].SurfaceMaterial = CornerMaterial;
            mq._Corners[3].SurfaceMaterial = CornerMaterial;
            mq._Corners[1].PointSize = CornerPointSize;
            mq._Corners[3].PointSize = CornerPointSize;
            // The sides follow the same slot directions as the two-point overload, with inner
            // control points at 25% and 75% of each chord.
            mq._Sides[0] = new SpaceBezierCurve();
            mq._Sides[0].AddSpacePoint(mq._Corners[0]);
            SpaceLine l = new SpaceLine(mq._Corners[0].Center, mq._Corners[1].Center);
            SpacePoint p = new SpacePoint(l.ExecuteGeneralCurveEquation(0.25));
            p.Owner = mq;
            mq._Sides[0].AddSpacePoint(p);
            p = new SpacePoint(l.ExecuteGeneralCurveEquation(0.75));
            p.Owner = mq;
            mq._Sides[0].AddSpacePoint(p);
            mq._Sides[0].AddSpacePoint(mq._Corners[1]);

            mq._Sides[1] = new SpaceBezierCurve();
            mq._Sides[1].AddSpacePoint(mq._Corners[1]);
            l = new SpaceLine(mq._Corners[1].Center, mq._Corners[2].Center);
            p = new SpacePoint(l.ExecuteGeneralCurveEquation(0.25));
            p.Owner = mq;
            mq._Sides[1].AddSpacePoint(p);
            p = new SpacePoint(l.ExecuteGeneralCurveEquation(0.75));
            p.Owner = mq;
            mq._Sides[1].AddSpacePoint(p);
            mq._Sides[1].AddSpacePoint(mq._Corners[2]);

            mq._Sides[2] = new SpaceBezierCurve();
            l = new SpaceLine(mq._Corners[2].Center, mq._Corners[3].Center);
            mq._Sides[2].AddSpacePoint(mq._Corners[3]);
            p = new SpacePoint(l.ExecuteGeneralCurveEquation(0.75));
            p.Owner = mq;
            mq._Sides[2].AddSpacePoint(p);
            p = new SpacePoint(l.ExecuteGeneralCurveEquation(0.25));
            p.Owner = mq;
            mq._Sides[2].AddSpacePoint(p);
            mq._Sides[2].AddSpacePoint(mq._Corners[2]);

            mq._Sides[3] = new SpaceBezierCurve();
            l = new SpaceLine(mq._Corners[3].Center, mq._Corners[0].Center);
            p = new SpacePoint(l.ExecuteGeneralCurveEquation(0.75));
            p.Owner = mq;
            mq._Sides[3].AddSpacePoint(mq._Corners[0]);
            mq._Sides[3].AddSpacePoint(p);
            p = new SpacePoint(l.ExecuteGeneralCurveEquation(0.25));
            p.Owner = mq;
            mq._Sides[3].AddSpacePoint(p);
            mq._Sides[3].AddSpacePoint(mq._Corners[3]);
            mq._Sides[0].Owner = mq;
            mq._Sides[1].Owner = mq;
            mq._Sides[2].Owner = mq;
            mq._Sides[3].Owner = mq;
            return mq;
        }

        /// <summary>
        ///     Make a morphed quad cell , the curves must be given
        /// </summary>
        /// <param name="b1"></param>
        /// <param name="b2"></param>
        /// <param name="b3"></param>
        /// <param name="b4"></param>
        /// <returns></returns>
        public static MorphedQuad MakeMorphedQuadCell(SpaceBezierCurve b1, SpaceBezierCurve b2, SpaceBezierCurve b3,
            SpaceBezierCurve b4)
        {
            // Corners are read from the given curves: b1's first and last points become top-left
            // and top-right, and b3's first and last points become bottom-left and bottom-right,
            // so b3 is expected to run the same way as b1. b2 and b4 are stored as given; nothing
            // checks that their ends meet these corners.
            MorphedQuad mq = new MorphedQuad();
            mq.TopLeftCorner = b1[0];
            mq.TopRightCorner = b1[3];
            mq.BottomRightCorner = b3[3];
            mq.BottomLeftCorner = b3[0];
            mq._Sides[0] = b1;
            b1.Owner = mq;
            mq._Sides[1] = b2;
            b2.Owner = mq;
            mq._Sides[2] = b3;
            b3.Owner = mq;
            mq._Sides[3] = b4;
            b4.Owner = mq;
            return mq;
        }

        /// <summary>
        ///     Make a circular cell , curves are semi circle S - shaped via modifying the 4 control points
        /// </summary>
        /// <param name="center"></param>
        /// <param name="radius"></param>
        /// <returns></returns>
        public static MorphedQuad MakeCircleCell(GeneralVector center, double radius)
        {
            // k, about 0.5523, is the usual cubic Bézier factor for a quarter circle: putting each
            // inner control point k times the radius away from its corner along the circle's
            // tangent makes each side follow a 90 degree arc closely. The corners sit at 45, 135,
            // 225 and 315 degrees around center, so for radius 1 each corner is about 0.7071 from
            // center along both X1 and X2.
            double k = 4.0 / 3.0 * (Math.Sqrt(2) - 1);
            GeneralVector[] points = new GeneralVector[4];
            double x = radius * Math.Cos(Math.PI / 4);
            double y = radius * Math.Sin(Math.PI / 4);
            points[0] = GeneralVector.Cartesian(center.X1 - x, center.X2 + y, center.X3);
            points[1] = GeneralVector.Cartesian(center.X1 + x, center.X2 + y, center.X3);
            points[2] = GeneralVector.Cartesian(center.X1 + x, center.X2 - y, center.X3);
            points[3] = GeneralVector.Cartesian(center.X1 - x, center.X2 - y, center.X3);
            // Starts from a straight rectangle through the top-left and bottom-right corners, then
            // overwrites only X1 and X2 of the eight inner control points; X3 stays at center.X3
            // from the rectangle build.
            MorphedQuad m = MakeRectangularCell(points[0], points[2]);
            double angle = Math.PI / 4;
            // Each offset is k times radius times (sin 45, cos 45), about 0.3905 times the radius
            // on both axes, with signs chosen so each handle leaves its corner along the tangent
            // toward the middle of its side. Example, radius 1 and center at the origin: side 0's
            // first inner point lands at about (-0.3166, 1.0976), above the chord at X2 = 0.7071.
            m._Sides[0][1].Center.X1 = points[0].X1 + k * radius * Math.Sin(angle);
            m._Sides[0][1].Center.X2 = points[0].X2 + k * radius * Math.Cos(angle);
            m._Sides[0][2].Center.X1 = points[1].X1 - k * radius * Math.Sin(angle);
            m._Sides[0][2].Center.X2 = points[1].X2 + k * radius * Math.Cos(angle);
            m._Sides[1][1].Center.X1 = points[1].X1 + k * radius * Math.Sin(angle);
            m._Sides[1][1].Center.X2 = points[1].X2 - k * radius * Math.Cos(angle);
            m._Sides[1][2].Center.X1 = points[2].X1 + k * radius * Math.Sin(angle);
            m._Sides[1][2].Center.X2 = points[2].X2 + k * radius * Math.Cos(angle);
            // Side 2 is stored from corner 3 to corner 2, so its index 2 is the handle beside
            // corner 2 and index 1 the one beside corner 3; side 3 is handled the same way with
            // its own pair, which is why these lines are written in swapped order.
            m._Sides[2][2].Center.X1 = points[2].X1 - k * radius * Math.Sin(angle);
            m._Sides[2][2].Center.X2 = points[2].X2 - k * radius * Math.Cos(angle);
            m._Sides[2][1].Center.X1 = points[3].X1 + k * radius * Math.Sin(angle);
            m._Sides[2][1].Center.X2 = points[3].X2 - k * radius * Math.Cos(angle);
            m._Sides[3][2].Center.X1 = points[3].X1 - k * radius * Math.Sin(angle);
            m._Sides[3][2].Center.X2 = points[3].X2 + k * radius * Math.Cos(angle);
            m._Sides[3][1].Center.X1 = points[0].X1 - k * radius * Math.Sin(angle);
            m._Sides[3][1].Center.X2 = points[0].X2 - k * radius * Math.Cos(angle);
            m._Sides[0].Owner = m;
            m._Sides[1].Owner = m;
            m._Sides[2].Owner = m;
            m._Sides[3].Owner = m;
            return m;
        }

        /// <summary>
        ///     Make a circular cell center + altitude
        /// </summary>
        /// <param name="center"></param>
        /// <param name="radius"></param>
        /// <returns></returns>
        public static MorphedQuad MakeCircleCell(GeneralVector center, GeneralVector altitude, double radius)
        {
            // Builds the circle flat around the origin first, then re-expresses every point
            // through the frame coord1V, coord2V, coord3V and shifts it by center; coord3V is the
            // normalized altitude.
            MorphedQuad m = MakeCircleCell(GeneralVector.Cartesian(0, 0, 0), radius);

            // The first frame axis is derived by adding a quarter turn to the altitude's second
            // spherical component, and the second by revolving that axis a quarter turn around the
            // altitude.
            GeneralVector coord3V = altitude.ClonePoint().Normalized();
            GeneralVector coord1S = coord3V.ClonePoint(CoordinateSystems.SphericalCoordinates);
            coord1S.X2 += Math.PI / 2;
            GeneralVector coord1V = coord1S.ClonePoint(CoordinateSystems.CartesianCoordinates).Normalized();
            GeneralVector coord2V = Axis.CustomAxis(coord3V).Revolve(coord1V, Math.PI / 2);

            m._Corners[0].Center = m._Corners[0].Center.RectangularInvarianceTransform(coord1V, coord2V, coord3V) + center;
            m._Corners[1].Center = m._Corners[1].Center.RectangularInvarianceTransform(coord1V, coord2V, coord3V) + center;
            m._Corners[2].Center = m._Corners[2].Center.RectangularInvarianceTransform(coord1V, coord2V, coord3V) + center;
            m._Corners[3].Center = m._Corners[3].Center.RectangularInvarianceTransform(coord1V, coord2V, coord3V) + center;
            // The loop moves only control points 1 and 2 of each side; the side ends are the
            // corner points already moved just above.
            for (int i = 0; i < 4; i++)
            {
                m._Sides[i][1].Center = m._Sides[i][1].Center.RectangularInvarianceTransform(coord1V, coord2V, coord3V) + center;
                m._Sides[i][2].Center = m._Sides[i][2].Center.RectangularInvarianceTransform(coord1V, coord2V, coord3V) + center;
            }
            m._Sides[0].Owner = m;
            m._Sides[1].Owner = m;
            m._Sides[2].Owner = m;
            m._Sides[3].Owner = m;
            return m;
        }

        /// <summary>
        ///     Creates a quad cell based on two curves only
        /// </summary>
        /// <param name="myCurve">the left vertical curve</param>
        /// <param name="neighborCurve">The right vertical curve should be the same orientation as the first one</param>
        /// <returns></returns>
        public static MorphedQuad MakeQuadCell(Curve myCurve, Curve neighborCurve)
        {
            // Sides 0 and 2 are new SpaceBezierCurve objects built from the given curves.
            // myCurve's first and last points become top-left and top-right, neighborCurve's first
            // and last become bottom-left and bottom-right.
            MorphedQuad mq = new MorphedQuad();
            mq._Sides[0] = new SpaceBezierCurve(myCurve);
            mq.TopLeftCorner = mq._Sides[0][0];
            mq.TopRightCorner = mq._Sides[0][3];
            mq._Sides[2] = new SpaceBezierCurve(neighborCurve);
            mq.BottomRightCorner = mq._Sides[2][3];
            mq.BottomLeftCorner = mq._Sides[2][0];
            // topCurve joins the last points and bottomCurve the first points of the two given
            // curves; each becomes a straight cubic with inner points at 25% and 75%.
            SpaceLine topCurve = new SpaceLine(mq._Sides[0][3].Center, mq._Sides[2][3].Center);
            SpaceLine bottomCurve = new SpaceLine(mq._Sides[0][0].Center, mq._Sides[2][0].Center);
            SpaceBezierCurve bcs2 = new SpaceBezierCurve(mq._Sides[0][3], new SpacePoint(topCurve.ExecuteGeneralCurveEquation(0.25)),
                new SpacePoint(topCurve.ExecuteGeneralCurveEquation(0.75)), mq._Sides[2][3]);
            // Side 3 receives Clone() results of the two first points rather than the points
            // themselves, while side 1 is built on the last points directly.
            SpaceBezierCurve bcs4 = new SpaceBezierCurve(mq._Sides[0][0].Clone(),
                new SpacePoint(bottomCurve.ExecuteGeneralCurveEquation(0.25)),
                new SpacePoint(bottomCurve.ExecuteGeneralCurveEquation(0.75)), mq._Sides[2][0].Clone());
            mq._Sides[1] = bcs2;
            mq._Sides[3] = bcs4;
            mq._Sides[0].Owner = mq;
            mq._Sides[1].Owner = mq;
            mq._Sides[2].Owner = mq;
            mq._Sides[3].Owner = mq;
            return mq;
        }


        /// <summary>
        ///     Generate a morphed quad inheriting two sides from two curves
        /// </summary>
        /// <param name="bc1"></param>
        /// <param name="bc3"></param>
        /// <returns></returns>
        public static MorphedQuad MakeNeighborQuadCell(SpaceBezierCurve bc1, SpaceBezierCurve bc3)
        {
            // Throws ModelingException when both curves already have an owner and bc1's owner is a
            // MorphedQuad with the same Id as bc3's owner; any other pairing, including unowned
            // curves, is accepted.
            if (bc1.Owner != null && bc3.Owner != null)
                if (bc1.Owner is MorphedQuad && bc1.Owner.Id.Equals(bc3.Owner.Id))
                    throw new ModelingException("the two curves belong to the same quadcell");
            MorphedQuad mq = new MorphedQuad();
            // bc1 and each of its control points get the new cell as Owner; bc3 is treated the
            // same way just below.
            mq._Sides[0] = bc1;
            bc1.Owner = mq;
            foreach (SpacePoint cp in bc1.ControlPoints) cp.Owner = mq;
            mq.TopLeftCorner = mq._Sides[0][0];
            mq.TopRightCorner = mq._Sides[0][3];
            mq._Sides[2] = bc3;
            bc3.Owner = mq;
            foreach (SpacePoint cp2 in bc3.ControlPoints) cp2.Owner = mq;
            mq.BottomRightCorner = mq._Sides[2][3];
            mq.BottomLeftCorner = mq._Sides[2][0];
            // rightC joins the last points of bc1 and bc3, leftC their first points. The new sides
            // 1 and 3 are straight cubics along these lines with inner points at 25% and 75%, each
            // running from bc1's end toward bc3's end.
            SpaceLine rightC = new SpaceLine(mq._Sides[0][3].Center, mq._Sides[2][3].Center);
            SpaceLine leftC = new SpaceLine(mq._Sides[0][0].Center, mq._Sides[2][0].Center);

            SpacePoint right_1 = new SpacePoint(rightC.ExecuteGeneralCurveEquation(0.25));
            SpacePoint right_2 = new SpacePoint(rightC.ExecuteGeneralCurveEquation(0.75));
            right_1.Owner = mq;
            right_2.Owner = mq;

            SpaceBezierCurve bcs2 = new SpaceBezierCurve();
            bcs2.AddSpacePoint(mq._Sides[0][3]);
            bcs2.AddSpacePoint(right_1);
            bcs2.AddSpacePoint(right_2);
            bcs2.AddSpacePoint(mq._Sides[2][3]);


            SpacePoint left_1 = new SpacePoint(leftC.ExecuteGeneralCurveEquation(0.25));
            SpacePoint left_2 = new SpacePoint(leftC.ExecuteGeneralCurveEquation(0.75));
            left_1.Owner = mq;
            left_2.Owner = mq;

            SpaceBezierCurve bcs4 = new SpaceBezierCurve();
            bcs4.AddSpacePoint(mq._Sides[0][0]);
            bcs4.AddSpacePoint(left_1);
            bcs4.AddSpacePoint(left_2);
            bcs4.AddSpacePoint(mq._Sides[2][0]);


            mq._Sides[1] = bcs2;
            mq._Sides[3] = bcs4;
            mq._Sides[1].Owner = mq;
            mq._Sides[3].Owner = mq;
            return mq;
        }

        /// <summary>
        ///     Discover a morphed cell based on 4 input points
        /// </summary>
        /// <param name="name"></param>
        /// <param name="firstPoint"></param>
        /// <param name="secondPoint"></param>
        /// <param name="thirdPoint"></param>
        /// <param name="fourthPoint"></param>
        /// <returns></returns>
        public static MorphedQuad DiscoverMorphedQuad(string name, SpacePoint firstPoint, SpacePoint secondPoint,
             SpacePoint thirdPoint, SpacePoint fourthPoint)
        {
            // Runs the same discovery as the unnamed overload and then sets Name on the result.
            MorphedQuad mq = DiscoverMorphedQuad(firstPoint, secondPoint, thirdPoint, fourthPoint);
            mq.Name = name;
            return mq;
        }

        /// <summary>
        ///     Discover a morphed cell based on 4 input points
        /// </summary>
        /// <param name="firstPoint"></param>
        /// <param name="secondPoint"></param>
        /// <param name="thirdPoint"></param>
        /// <param name="fourthPoint"></param>
        /// <returns></returns>
        public static MorphedQuad DiscoverMorphedQuad(SpacePoint firstPoint, SpacePoint secondPoint, SpacePoint thirdPoint,
            SpacePoint fourthPoint)
        {
            // Treats the points as a closed loop p1, p2, p3, p4 and back to p1, finding one side
            // curve for each consecutive pair. For each pair a SpaceBezierCurve among the models
            // both points share is preferred and cut between the two points (flag true); otherwise
            // a shared circle's part between them, then a shared arc's curve, and finally a new
            // straight cubic is used (flag false).
            SpacePoint p1 = firstPoint;
            SpacePoint p2 = secondPoint;
            SpacePoint p3 = thirdPoint;
            SpacePoint p4 = fourthPoint;

            // Each tuple holds whether the side came from an existing bezier curve and the curve
            // itself; each SpaceLineStrips holds the strip discovered between the same two points.
            Tuple<bool, SpaceBezierCurve> b1;
            SpaceLineStrips ls1;
            Tuple<bool, SpaceBezierCurve> b2;
            SpaceLineStrips ls2;
            Tuple<bool, SpaceBezierCurve> b3;
            SpaceLineStrips ls3;
            Tuple<bool, SpaceBezierCurve> b4;
            SpaceLineStrips ls4;

            // Do_I_HaveOwnersOf returns a count and fills owners with the models shared by both
            // points; a count of zero goes straight to a new straight curve.
            if (p1.Do_I_HaveOwnersOf(p2, out Model[] owners) > 0)
            {
                SpaceBezierCurve foundBezier = owners.FirstOrDefault(bb => bb is SpaceBezierCurve) as SpaceBezierCurve;
                if (foundBezier == null)
                {
                    SpaceCircle c = owners.FirstOrDefault(bb => bb is SpaceCircle || bb is SpaceArc) as SpaceCircle;
                    SpaceArc arc = owners.FirstOrDefault(bb => bb is SpaceArc) as SpaceArc;
                    if (c != null)
                    {
                        b1 = new Tuple<bool, SpaceBezierCurve>(false, c.FindBezierBetween(p1, p2));
                    }
                    else if (arc != null)
                    {
                        // GetBezierCurve is called without p1 and p2, unlike the circle case, so
                        // this side takes the arc's own curve as a whole.
                        b1 = new Tuple<bool, SpaceBezierCurve>(false, arc.GetBezierCurve());
                    }
                    else
                    {
                        b1 = new Tuple<bool, SpaceBezierCurve>(false, SpaceBezierCurve.MakeLineCurveFrom(p1, p2));
                    }
                }
                else
                {
                    b1 = new Tuple<bool, SpaceBezierCurve>(true, foundBezier.FindBezierBetween(p1, p2));
                }
            }
            else
            {
                b1 = new Tuple<bool, SpaceBezierCurve>(false, SpaceBezierCurve.MakeLineCurveFrom(p1, p2));
            }

            // The line strip is discovered independently of the curve choice and stored in
            // SideLines below; a non-null entry marks that side as fixed for FixedM and FixedN and
            // is drawn instead of the bezier.
            ls1 = SpaceLineStrips.DiscoverLineStripBetween(p1, p2);

            // The next three blocks repeat the same choice for the pairs p2 to p3, p3 to p4 and p4
            // to p1.
            if (p2.Do_I_HaveOwnersOf(p3, out owners) > 0)
            {
                SpaceBezierCurve foundBezier = owners.FirstOrDefault(bb => bb is SpaceBezierCurve) as SpaceBezierCurve;
                if (foundBezier == null)
                {
                    SpaceCircle c = owners.FirstOrDefault(bb => bb is SpaceCircle) as SpaceCircle;
                    SpaceArc arc = owners.FirstOrDefault(bb => bb is SpaceArc) as SpaceArc;
                    if (c != null)
                    {
                        b2 = new Tuple<bool, SpaceBezierCurve>(false, c.FindBezierBetween(p2, p3));
                    }
                    else if (arc != null)
                    {
                        b2 = new Tuple<bool, SpaceBezierCurve>(false, arc.GetBezierCurve());
                    }
                    else
                    {
                        b2 = new Tuple<bool, SpaceBezierCurve>(false, SpaceBezierCurve.MakeLineCurveFrom(p2, p3));
                    }
                }
                else
                {
                    b2 = new Tuple<bool, SpaceBezierCurve>(true, foundBezier.FindBezierBetween(p2, p3));
                }
            }
            else
            {
                b2 = new Tuple<bool, SpaceBezierCurve>(false, SpaceBezierCurve.MakeLineCurveFrom(p2, p3));
            }
            ls2 = SpaceLineStrips.DiscoverLineStripBetween(p2, p3);

            if (p3.Do_I_HaveOwnersOf(p4, out owners) > 0)
            {
                SpaceBezierCurve foundBezier = owners.FirstOrDefault(bb => bb is SpaceBezierCurve) as SpaceBezierCurve;
                if (foundBezier == null)
                {
                    SpaceCircle c = owners.FirstOrDefault(bb => bb is SpaceCircle) as SpaceCircle;
                    SpaceArc arc = owners.FirstOrDefault(bb => bb is SpaceArc) as SpaceArc;
                    if (c != null)
                    {
                        b3 = new Tuple<bool, SpaceBezierCurve>(false, c.FindBezierBetween(p3, p4));
                    }
                    else if (arc != null)
                    {
                        b3 = new Tuple<bool, SpaceBezierCurve>(false, arc.GetBezierCurve());
                    }
                    else
                    {
                        b3 = new Tuple<bool, SpaceBezierCurve>(false, SpaceBezierCurve.MakeLineCurveFrom(p3, p4));
                    }
                }
                else
                {
                    b3 = new Tuple<bool, SpaceBezierCurve>(true, foundBezier.FindBezierBetween(p3, p4));
                }
            }
            else
            {
                b3 = new Tuple<bool, SpaceBezierCurve>(false, SpaceBezierCurve.MakeLineCurveFrom(p3, p4));
            }
            ls3 = SpaceLineStrips.DiscoverLineStripBetween(p3, p4);

            if (p4.Do_I_HaveOwnersOf(p1, out owners) > 0)
            {
                SpaceBezierCurve foundBezier = owners.FirstOrDefault(bb => bb is SpaceBezierCurve) as SpaceBezierCurve;
                if (foundBezier == null)
                {
                    SpaceCircle c = owners.FirstOrDefault(bb => bb is SpaceCircle) as SpaceCircle;
                    SpaceArc arc = owners.FirstOrDefault(bb => bb is SpaceArc) as SpaceArc;
                    if (c != null)
                    {
                        b4 = new Tuple<bool, SpaceBezierCurve>(false, c.FindBezierBetween(p4, p1));
                    }
                    else if (arc != null)
                    {
                        b4 = new Tuple<bool, SpaceBezierCurve>(false, arc.GetBezierCurve());
                    }
                    else
                    {
                        b4 = new Tuple<bool, SpaceBezierCurve>(false, SpaceBezierCurve.MakeLineCurveFrom(p4, p1));
                    }
                }
                else
                {
                    b4 = new Tuple<bool, SpaceBezierCurve>(true, foundBezier.FindBezierBetween(p4, p1));
                }
            }
            else
            {
                b4 = new Tuple<bool, SpaceBezierCurve>(false, SpaceBezierCurve.MakeLineCurveFrom(p4, p1));
            }
            ls4 = SpaceLineStrips.DiscoverLineStripBetween(p4, p1);

            MorphedQuad c1 = b1.Item1 ? b1.Item2.Owners.FirstOrDefault(m => m is MorphedQuad) as MorphedQuad : null;
            MorphedQuad c2 = b2.Item1 ? b2.Item2.Owners.FirstOrDefault(m => m is MorphedQuad) as MorphedQuad : null;
            MorphedQuad c3 = b3.Item1 ? b3.Item2.Owners.FirstOrDefault(m => m is MorphedQuad) as MorphedQuad : null;
            MorphedQuad c4 = b4.Item1 ? b4.Item2.Owners.FirstOrDefault(m => m is MorphedQuad) as MorphedQuad : null;

            int numOfFounds = 0;
            if (c1 != null) numOfFounds++;
            if (c2 != null) numOfFounds++;
            if (c3 != null) numOfFounds++;
            if (c4 != null) numOfFounds++;

            // Corners come from the ends of sides 0 and 2 as found: b1's first and last points are
            // top-left and top-right, b3's first and last are bottom-left and bottom-right.
            MorphedQuad mq = new MorphedQuad();
            mq.TopLeftCorner = b1.Item2[0];
            mq.TopRightCorner = b1.Item2[3];
            mq.BottomLeftCorner = b3.Item2[0];
            mq.BottomRightCorner = b3.Item2[3];
            // Every side curve, including one cut out of an existing bezier, gets the new cell as
            // Owner.
            mq._Sides[0] = b1.Item2;
            b1.Item2.Owner = mq;
            mq._Sides[1] = b2.Item2;
            b2.Item2.Owner = mq;
            mq._Sides[2] = b3.Item2;
            b3.Item2.Owner = mq;
            mq._Sides[3] = b4.Item2;
            b4.Item2.Owner = mq;
            mq.SideLines[0] = ls1;
            mq.SideLines[1] = ls2;
            mq.SideLines[2] = ls3;
            mq.SideLines[3] = ls4;
            return mq;
        }

        /// <summary>
        ///     Makes a custom neighbor morphed quad cell based on provided curve for an edge to build the cell upon
        /// </summary>
        /// <param name="side">the side index of the given curve - 0 top , 1 right , 2 bottom , 3 left sides -</param>
        /// <param name="otherSide">the given curve to build a neighbor quad cell from</param>
        /// <param name="bottomCurve">in case you want to specify a specific bottomCurve</param>
        /// <param name="topCurve">in case you want to specify a specific topCurve</param>
        /// <returns>New morphed quad cell</returns>
        public MorphedQuad MakeNeighborMorphedQuadCell(int side, SpaceBezierCurve otherSide, SpaceBezierCurve bottomCurve = null, SpaceBezierCurve topCurve = null)
        {
            // Builds a cell on the far side of this cell's side number side: this cell's curve
            // object is reused as the new cell's opposite side, and otherSide fills the new cell's
            // slot side. Example, side 0: this cell's side 0 becomes the new cell's side 2, and
            // otherSide becomes its side 0.
            SpaceBezierCurve mySide = this[side];
            // Maps each side to the opposite one: 0 to 2, 1 to 3, 2 to 0, 3 to 1.
            int[] neighbourCurveIndex = new int[] {2, 3, 0, 1};
            int index = neighbourCurveIndex[side];
            MorphedQuad mq = new MorphedQuad();
            mq._Sides[index] = mySide;
            mySide.Owner = mq;
            foreach (SpacePoint cp in mySide.ControlPoints) cp.Owner = mq;
            // Corners are assigned from the curve ends whatever side is: mySide's first and last
            // points become top-left and top-right, otherSide's last and first become bottom-right
            // and bottom-left.
            mq.TopLeftCorner = mySide[0];
            mq.TopRightCorner = mySide[3];
            mq._Sides[side] = otherSide;
            otherSide.Owner = mq;
            foreach (SpacePoint cp2 in otherSide.ControlPoints) cp2.Owner = mq;
            mq.BottomRightCorner = otherSide[3];
            mq.BottomLeftCorner = otherSide[0];
            // rightC joins the two last points and leftC the two first points; the inner points
            // sit at 25% and 75% measured from mySide's end.
            SpaceLine rightC = new SpaceLine(mySide[3].Center, otherSide[3].Center);
            SpaceLine leftC = new SpaceLine(mySide[0].Center, otherSide[0].Center);

            SpacePoint right_1 = new SpacePoint(rightC.ExecuteGeneralCurveEquation(0.25));
            SpacePoint right_2 = new SpacePoint(rightC.ExecuteGeneralCurveEquation(0.75));
            right_1.Owner = mq;
            right_2.Owner = mq;
            SpaceBezierCurve newSide1 = new SpaceBezierCurve();
            // For side 0 or 3 the connector runs from otherSide to mySide, with the 75% point
            // second so the control points stay ordered along the line; for sides 1 and 2 it runs
            // from mySide to otherSide.
            if (side == 0 || side == 3)
            {
                newSide1.AddSpacePoint(otherSide[3]);
                newSide1.AddSpacePoint(right_2);
                newSide1.AddSpacePoint(right_1);
                newSide1.AddSpacePoint(mySide[3]);
            }
            else
            {
                newSide1.AddSpacePoint(mySide[3]);
                newSide1.AddSpacePoint(right_1);
                newSide1.AddSpacePoint(right_2);
                newSide1.AddSpacePoint(otherSide[3]);
            }

            SpacePoint left_1 = new SpacePoint(leftC.ExecuteGeneralCurveEquation(0.25));
            SpacePoint left_2 = new SpacePoint(leftC.ExecuteGeneralCurveEquation(0.75));
            left_1.Owner = mq;
            left_2.Owner = mq;

            SpaceBezierCurve newSide2 = new SpaceBezierCurve();
            if (side == 0 || side == 3)
            {
                newSide2.AddSpacePoint(otherSide[0]);
                newSide2.AddSpacePoint(left_2);
                newSide2.AddSpacePoint(left_1);
                newSide2.AddSpacePoint(mySide[0]);
            }
            else
            {
                newSide2.AddSpacePoint(mySide[0]);
                newSide2.AddSpacePoint(left_1);
                newSide2.AddSpacePoint(left_2);
                newSide2.AddSpacePoint(otherSide[0]);
            }

            int[] indices = new int[] {0, 1, 2, 3};
            // Steps to the next side cyclically: 0 to 1, 1 to 2, 2 to 3, and 3 back to 0.
            Func<int, int> nextIndex = i =>
            {
                if (i < 3) return i + 1;
                else if (i == 3) return 0;
                else throw new Exception("only from 0 to 4");
            };

            // A supplied topCurve replaces the connector joining the last points and a supplied
            // bottomCurve the one joining the first points; the generated connector is removed
            // with RemoveHeapModel first so only the supplied curve remains.
            if (topCurve != null)
            {
                Model.RemoveHeapModel(newSide1);
                newSide1 = topCurve;
            }
            
            if (bottomCurve != null)
            {
                Model.RemoveHeapModel(newSide2);
                newSide2 = bottomCurve;
            }

            // Places the connectors by side. Traced: side 0 (opposite 2) puts newSide2 in slot 3
            // and newSide1 in slot 1; side 1 (opposite 3) puts newSide2 in slot 0 and newSide1 in
            // slot 2; side 2 (opposite 0) puts newSide1 in slot 1 and newSide2 in slot 3; side 3
            // (opposite 1) puts newSide1 in slot 2 and newSide2 in slot 0.
            if (side == 0 || side == 1)
            {
                mq._Sides[nextIndex(index)] = newSide2;
                mq._Sides[nextIndex(side)] = newSide1;
            }
            else
            {
                mq._Sides[nextIndex(index)] = newSide1;
                mq._Sides[nextIndex(side)] = newSide2;
            }
            mq._Sides[nextIndex(index)].Owner = mq;
            mq._Sides[nextIndex(side)].Owner = mq;
            return mq;
        }

        /// <summary>
        ///     Find the through grid area quad cell confined between 4 corners
        /// </summary>
        /// <param name="topLeft"></param>
        /// <param name="topRight"></param>
        /// <param name="bottomRight"></param>
        /// <param name="bottomLeft"></param>
        /// <returns></returns>
        public static MorphedQuad FindQuadCellBetweenPoints(SpacePoint topLeft, SpacePoint topRight,
            SpacePoint bottomRight, SpacePoint bottomLeft)
        {
            // Each of the four sequences holds the MorphedQuad models shared by one pair of
            // consecutive corners. The first cell of the top-left/top-right set that also appears
            // in the other three sets is returned; null when there is none.
            var topLeftOwners = topLeft.GetSharedOwnersBetweenMeAnd(topRight).Where(m => m is MorphedQuad);
            var topRightOwners = topRight.GetSharedOwnersBetweenMeAnd(bottomRight).Where(m => m is MorphedQuad);
            var bottomRightOwners = bottomRight.GetSharedOwnersBetweenMeAnd(bottomLeft).Where(m => m is MorphedQuad);
            var bottomLeftOwners = bottomLeft.GetSharedOwnersBetweenMeAnd(topLeft).Where(m => m is MorphedQuad);
            MorphedQuad result = null;
            bool found;
            foreach (Model m in topLeftOwners)
            {
                found = topRightOwners.Contains(m) & bottomRightOwners.Contains(m) & bottomLeftOwners.Contains(m) ? true : false;
                if (found)
                {
                    result = (MorphedQuad) m;
                    break;
                }

            }

            return result;
        }

        /// <summary>
        /// Returns the internal array itself, so writing into it skips the owner, material and size
        /// handling of the corner setters; Sides below behaves the same for the curves.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public SpacePoint[] Corners => _Corners;
        public SpaceBezierCurve[] Sides => _Sides;

        [System.ComponentModel.Browsable(false)]
        public MorphedQuadGrid InnerGrid => _InnerQuadGrid;

        /// <summary>
        /// Square grid: mn cells in both directions.
        /// </summary>
        public void MakeGrid(int mn)
        {
            MakeGrid(mn, mn);
        }

        /// <summary>
        /// Makes the grid again with its current cell counts.
        /// </summary>
        public void MakeGrid()
        {
            // M and N are read before MakeGrid(m, n) calls ClearGrid, so the current counts
            // survive the rebuild; without a grid both read 0.
            MakeGrid(M, N);
        }

        /// <summary>
        ///     Causes high quality meshing based on clamping
        /// </summary>
        /// <param name="m"></param>
        /// <param name="n"></param>
        public void MakeGrid(int m, int n)
        {
            // Drops any existing grid and cached curves first; GridWithEdgesAwareness then builds
            // the mesh with m and n counts without consulting neighbors, which is what SmartGrid
            // adds.
            ClearGrid();
            _InnerQuadGrid = new MorphedQuadGrid(this);
            _InnerQuadGrid.GridWithEdgesAwareness(m, n);
        }

        /// <summary>
        /// True while _InnerQuadGrid is set; SmartGrid uses it to pick only neighbors that already
        /// have a grid.
        /// </summary>
        private bool IsGridCreated => _InnerQuadGrid != null;

        public void SmartGrid(int mn)
        {
            SmartGrid(mn, mn);
        }

        /// <summary>
        ///     Gets the index of side in this cell
        /// </summary>
        /// <param name="side"></param>
        /// <param name="sideIndex"></param>
        /// <returns></returns>
        public bool GetSideIndex(SpaceBezierCurve side, out int sideIndex)
        {
            // Matches by Id rather than by reference, checking all four slots; with no match
            // sideIndex is -1 and the result false.
            Guid pId = side.Id;
            int i = 0;
            for (i = 0; i < 4; i++)
                if (_Sides[i].Id == pId)
                {
                    sideIndex = i;
                    return true;
                }
            sideIndex = -1;
            return false;
        }

        /// <summary>
        ///     Gets the index of corner point in this cell
        /// </summary>
        /// <param name="point"></param>
        /// <param name="pointIndex"></param>
        /// <returns></returns>
        private bool GetPointIndex(SpacePoint point, out int pointIndex)
        {
            // Same Id-based search over the four corners, giving -1 and false when the point is
            // not a corner.
            Guid pId = point.Id;
            int i = 0;
            for (i = 0; i < 4; i++)
                if (_Corners[i].Id == pId)
                {
                    pointIndex = i;
                    return true;
                }
            pointIndex = -1;
            return false;
        }

        /// <summary>
        ///     gets the quad cell wrapping from this specific bezier side
        /// </summary>
        /// <param name="sourceSideIndex"></param>
        /// <param name="targetSideIndex"></param>
        /// <returns></returns>
        public MorphedQuad GetSideCell(int sourceSideIndex, out int targetSideIndex)
        {
            // The neighbor is the first owner of the side curve whose type is exactly MorphedQuad,
            // so subclasses are excluded by the GetType comparison, and whose Id differs from this
            // cell's. targetSideIndex is the slot the shared curve has in that neighbor, or -1
            // when there is no neighbor.
            SpaceBezierCurve sourceSide = _Sides[sourceSideIndex];
            IEnumerable<MorphedQuad> sig =
                sourceSide.Owners.Where(o => o.GetType() == typeof(MorphedQuad) && o.Id != Id)
                    .Select(o => (MorphedQuad)o);
            MorphedQuad target = sig.FirstOrDefault();
            if (target != null) target.GetSideIndex(sourceSide, out targetSideIndex);
            else targetSideIndex = -1;
            return target;
        }

        /// <summary>
        /// Same lookup without reporting the neighbor's slot.
        /// </summary>
        public MorphedQuad GetSideCell(int i)
        {
            SpaceBezierCurve sourceSide = _Sides[i];
            IEnumerable<MorphedQuad> sig =
                sourceSide.Owners.Where(o => o.GetType() == typeof(MorphedQuad) && o.Id != Id)
                    .Select(o => (MorphedQuad)o);
            MorphedQuad target = sig.FirstOrDefault();
            return target;
        }

        /// <summary>
        /// Returns the first of this cell's slots whose neighbor is target, or -1. target must not
        /// be null because Equals is called on it; a side with no neighbor yields null, and
        /// Equals(null) is false.
        /// </summary>
        public int GetSharedSideIndex(MorphedQuad target)
        {
            for (int i = 0; i < 4; i++)
            {
                MorphedQuad cell = GetSideCell(i);
                if (target.Equals(cell)) return i;
            }
            return -1;
        }

        /// <summary>
        ///     Returns the adjacent shared side with the given side , null if none found
        /// </summary>
        /// <param name="target"></param>
        /// <returns></returns>
        public SpaceBezierCurve GetSharedSide(MorphedQuad target)
        {
            int ind = GetSharedSideIndex(target);
            if (ind > -1) return _Sides[ind];
            else return null;
        }

        /// <summary>
        ///     Build quad cell taking in concern the quad grid cells of the neighbor cells (smart initialization)
        /// </summary>
        /// <param name="m"></param>
        /// <param name="n"></param>
        public void SmartGrid(int m, int n)
        {
            // Clears the grid, then for each side looks for a neighbor across it that already has
            // a grid. sharedCells gets one entry per side index 0 to 3, null where no such
            // neighbor exists.
            ClearGrid();
            Dictionary<int, MorphedQuad> sharedCells = new Dictionary<int, MorphedQuad>(4);
            for (int i = 0; i < 4; i++)
            {
                SpaceBezierCurve sourceSide = _Sides[i];
                IEnumerable<MorphedQuad> sig =
                    sourceSide.Owners.Where(o => o.GetType() == typeof(MorphedQuad) && o.Id != Id)
                        .Select(o => (MorphedQuad) o);
                MorphedQuad target = sig.FirstOrDefault(c => c.IsGridCreated);
                sharedCells.Add(i, target);
            }
            List<Tuple<SpaceBezierCurve, SpacePoint[]>> edgePoints = new List<Tuple<SpaceBezierCurve, SpacePoint[]>>();
            bool foundGridedCell = false;
            for (int i2 = 0; i2 < 4; i2++)
            {
                // For a gridded neighbor, its own slot for the shared curve is found and its edge
                // nodes along that slot are paired with the curve, so the new grid receives the
                // neighbor's nodes on the common edge. edgePoints keeps one entry per side in slot
                // order, null where there is nothing to match.
                MorphedQuad gridedCell = sharedCells[i2];
                if (gridedCell != null)
                {
                    int ci = i2;

                    int si = 0;
                    gridedCell.GetSideIndex(this[ci], out si);
                    edgePoints.Add(new Tuple<SpaceBezierCurve, SpacePoint[]>(gridedCell[si], gridedCell.GetEdgePoints(si)));
                    foundGridedCell = true;
                }
                else edgePoints.Add(null);
            }
            // With at least one gridded neighbor all four edge entries go to the grid constructor;
            // otherwise the plain constructor is used, as in MakeGrid.
            if (foundGridedCell)
            {
                _InnerQuadGrid = new MorphedQuadGrid(this, edgePoints[0], edgePoints[1], edgePoints[2], edgePoints[3]);
                _InnerQuadGrid.GridWithEdgesAwareness(m, n);
            }
            else
            {
                _InnerQuadGrid = new MorphedQuadGrid(this);
                _InnerQuadGrid.GridWithEdgesAwareness(m, n);
            }
        }

        /// <summary>
        /// Assigns this cell's grid before visiting neighbors, so IsGridCreated is already true
        /// when a neighbor looks back across the shared side; the recursion reaches each connected
        /// cell that has no grid yet.
        /// </summary>
        [Obsolete("NEVER USE")]
        public void MakeThroughoutGrid(int n)
        {
            _InnerQuadGrid = new MorphedQuadGrid(this, n);
            for (int i = 0; i < 4; i++)
            {
                SpaceBezierCurve sourceSide = _Sides[i];
                IEnumerable<MorphedQuad> sig =
                    sourceSide.Owners.Where(o => o.GetType() == typeof(MorphedQuad) && o.Id != Id)
                        .Select(o => (MorphedQuad)o);
                MorphedQuad target = sig.FirstOrDefault(c => !c.IsGridCreated);
                if (target != null)
                {
                    target.MakeThroughoutGrid(n);
                }
            }
        }

        /// <summary>
        /// True when side 1 or side 3 was replaced by a discovered line strip; the M setter then
        /// refuses changes for this cell and for cells in its band.
        /// </summary>
        [Category("Grid Cells")]
        public bool FixedM
        {
            get
            {
                if (((SideLines[1] != null) || (SideLines[3] != null)))
                    return true;
                return false;

            }
        }

        /// <summary>
        /// Same test for sides 0 and 2, which govern N.
        /// </summary>
        [Category("Grid Cells")]
        public bool FixedN
        {
            get
            {
                if (SideLines[0] != null || SideLines[2] != null)
                    return true;
                return false;
            }
        }

        /// <summary>
        ///  At specific index
        /// </summary>
        /// <param name="sideIndex"></param>
        /// <returns></returns>
        public bool IsFixedFrom(int sideIndex)
        {
            // Sides 1 and 3 report the M test and every other index, including out-of-range ones,
            // reports the N test. Example: IsFixedFrom(3) is true when either SideLines[1] or
            // SideLines[3] is set.
            if (sideIndex == 1 || sideIndex == 3)
                return (SideLines[1] != null || SideLines[3] != null);
            return SideLines[0] != null || SideLines[2] != null;
        }

        /// <summary>
        /// Checks the whole band of cells joined through sides 3 and 1 before M may change, since
        /// those sides carry the M + 1 edge nodes that neighbors share; a fixed cell anywhere along
        /// the band blocks the change.
        /// </summary>
        public bool _M_LimbChangeAvailablity()
        {
            if (FixedM) return false;

            int[] neighbourCurveIndex = new int[] { 2, 3, 0, 1 };
            MorphedQuad originalCell = this;
            int targetIndex = 3;//always the oppostite side
            // Walks across side 3: in each neighbor the shared curve's slot is found, that
            // neighbor is tested for being fixed in the same direction, and the walk continues
            // through the slot opposite the shared one. Example: entering a neighbor through its
            // slot 1 continues through its slot 3. The walk stops at a cell with no neighbor
            // there, or when it returns to this cell in a ring.
            for (MorphedQuad cell = GetSideCell(targetIndex); cell != null && cell != this; cell = originalCell.GetSideCell(targetIndex))
            {
                cell.GetSideIndex(originalCell[targetIndex], out int otherSideIndex);
                if (cell.IsFixedFrom(otherSideIndex)) return false;
                originalCell = cell;
                targetIndex = neighbourCurveIndex[otherSideIndex];
            }
            // The same walk then goes out across side 1; the result is true only if neither
            // direction meets a fixed cell.
            originalCell = this;
            targetIndex = 1;//always the oppostite side
            for (MorphedQuad cell = GetSideCell(targetIndex); cell != null && cell != this; cell = originalCell.GetSideCell(targetIndex))
            {
                cell.GetSideIndex(originalCell[targetIndex], out int otherSideIndex);
                if (cell.IsFixedFrom(otherSideIndex)) return false;
                originalCell = cell;
                targetIndex = neighbourCurveIndex[otherSideIndex];
            }
            return true;
        }

        /// <summary>
        /// Same check for N: FixedN on this cell, then the band walked through sides 2 and 0.
        /// </summary>
        public bool _N_LimbChangeAvailablity()
        {
            if (FixedN) return false;

            int[] neighbourCurveIndex = new int[] { 2, 3, 0, 1 };
            MorphedQuad originalCell = this;
            int targetIndex = 2;//always the oppostite side
            for (MorphedQuad cell = GetSideCell(targetIndex); cell != null && cell != this; cell = originalCell.GetSideCell(targetIndex))
            {
                cell.GetSideIndex(originalCell[targetIndex], out int otherSideIndex);
                if (cell.IsFixedFrom(otherSideIndex)) return false;
                originalCell = cell;
                targetIndex = neighbourCurveIndex[otherSideIndex];
            }
            originalCell = this;
            targetIndex = 0;//always the oppostite side
            for (MorphedQuad cell = GetSideCell(targetIndex); cell != null && cell != this; cell = originalCell.GetSideCell(targetIndex))
            {
                cell.GetSideIndex(originalCell[targetIndex], out int otherSideIndex);
                if (cell.IsFixedFrom(otherSideIndex)) return false;
                originalCell = cell;
                targetIndex = neighbourCurveIndex[otherSideIndex];
            }
            return true;
        }

        /// <summary>
        /// Number of grid divisions along sides 1 and 3, read from the grid; 0 without a grid.
        /// </summary>
        [Category("Grid Cells")]
        public int M
        {
            get
            {
                if (_InnerQuadGrid == null) return 0;
                return _InnerQuadGrid.Cells_M_Count;
            }
            set
            {
                // Without a grid the value is ignored. ClearCache runs before the availability
                // check, so caches are cleared even when the change is then refused.
                if (_InnerQuadGrid != null)
                {
                    ClearCache();
                    if (_M_LimbChangeAvailablity())
                        _InnerQuadGrid.Cells_M_Count = value;
                }
            }
        }

        /// <summary>
        /// Divisions along sides 0 and 2, with the same rules as M but checked by
        /// _N_LimbChangeAvailablity.
        /// </summary>
        [Category("Grid Cells")]
        public int N
        {
            get
            {
                if (_InnerQuadGrid == null) return 0;
                return _InnerQuadGrid.Cells_N_Count;
            }
            set
            {
                if (_InnerQuadGrid != null)
                {
                    ClearCache();
                    if (_N_LimbChangeAvailablity())
                        _InnerQuadGrid.Cells_N_Count = value;
                }
            }
        }

        /// <summary>
        ///     Clear computed fields
        /// </summary>
        protected override void OnClearCache()
        {
            // All four cached side curves are cleared here.
            _Sides[0].ClearCache();
            _Sides[1].ClearCache();
            _Sides[2].ClearCache();
            _Sides[3].ClearCache();
            // The oriented copies used by FirstSideCurve through FourthSideCurve and by the
            // homotopy methods are rebuilt from the sides on next use.
            _FirstSideCurveEquation = null;
            _ThirdSideCurveEquation = null;
            _SecondSideCurveEquation = null;
            _FourthSideCurveEquation = null;
        }

        /// <summary>
        ///     Clear the OpenGL Rendering caches for each time a mesh view is refreshed
        /// </summary>
        protected override void OnClearRenderingCache()
        {
            // Deletes the compiled display list so the next DrawInnerGridPrimitives call
            // recompiles it from the current grid; ListName is reset so the same list is not
            // deleted twice.
            if (ListName.HasValue)
            {
                GL.DeleteLists(ListName.Value, 1);
                ListName = null;
            }
        }

        /// <summary>
        ///     Clears the built Grid for this cell
        /// </summary>
        public void ClearGrid()
        {
            // Clears cached curves and drops the grid; ListName is not touched here, but
            // DrawInnerGridPrimitives returns early while there is no grid.
            ClearCache();
            _InnerQuadGrid = null;
        }

        /// <summary>
        ///     Removes rendering of four edges
        /// </summary>
        public bool HideContainerCell { get; set; }

        /// <summary>
        /// Compiles the grid into an OpenGL display list on the first call and only replays it
        /// afterwards. Polygon mode, material and point size are set by OpenGLRender outside the
        /// list, so one compiled list serves the point, fill and line passes.
        /// </summary>
        public void DrawInnerGridPrimitives()
        {
            if (_InnerQuadGrid == null) return;
            if (ListName.HasValue == false)
            {
                ListName = GL.GenLists(1);
                GL.NewList(ListName.Value, ListMode.Compile);
                // Each quadrilateral is emitted as its normal followed by its points inside a
                // single GL_QUADS block, which takes every four vertices as one quad.
                QuadrilateralCellElement[] quadCells = _InnerQuadGrid.GetQuadrilateralCells();
                GL.Begin(PrimitiveType.Quads);
                foreach (QuadrilateralCellElement quadCell in quadCells)
                {
                    Quadrilateral q = quadCell.Quadrilateral;
                    GL.Normal3(q.Normal.X1, q.Normal.X2, q.Normal.X3);
                    foreach (GeneralVector p in q.Points) GL.Vertex3(p.X1, p.X2, p.X3);
                }
                GL.End();
                GL.EndList();
            }
            GL.CallList(ListName.Value);
        }

        /// <summary>
        ///     this only for testing
        /// </summary>
        public bool Touched { get; set; }

        
        public bool UnTouched => !Touched;

        #region Render Testing Mode

        /// <summary>
        /// When set, OpenGLRender draws through TestRender only and skips its normal passes.
        /// </summary>
        [Category("Render Testing Mode")]
        [System.ComponentModel.Description("Detailed rendering based on options under this category for debugging scenarios")]
        public bool EnableRenderTestingMode { get; set; }

        [Category("Render Testing Mode")]
        public bool HideColumnLines { get; set; }

        [Category("Render Testing Mode")]
        public bool HideRowLines { get; set; }

        [Category("Render Testing Mode")]
        public bool RenderOriginalBezierCurves { get; set; }

        [Category("Render Testing Mode")]
        public bool RenderModifiedBezierCurves { get; set; }

        [Category("Render Testing Mode")]
        public bool RenderEnhancedBezierCurves { get; set; }

        /// <summary>
        /// Debug drawing of each side with orientation marks: sides 0 and 2 are drawn blue with
        /// lighting off, and lighting is switched back on after each of them. Sides replaced by
        /// line strips are drawn as strips without marks.
        /// </summary>
        private void TestRender()
        {
            for (int i = 0; i < 4; i++)
            {
                if (i == 0 || i == 2)
                {
                    GL.Disable(EnableCap.Lighting);
                    GL.Color3(System.Drawing.Color.Blue);
                }
                if (SideLines[i] == null)
                {
                    _Sides[i].OpenGLRender();
                    _Sides[i].RenderOrientation();
                    // Short ticks along the side's NormalAxis, one fifth of the side length long:
                    // at the middle of sides 1 and 3 and at 25% and 75% along sides 2 and 3, so
                    // side 3 gets three ticks, side 2 two, side 1 one and side 0 none.
                    if (i == 1 || i == 3)
                    {
                        GeneralVector p1 = _Sides[i].ExecuteGeneralCurveEquation(0.5);
                        GeneralVector p2 = p1 + (_Sides[i].NormalAxis.Vector * _Sides[i].Length / 5);
                        GL.Begin(PrimitiveType.Lines);
                        GL.Vertex3(p1.X, p1.Y, p1.Z);
                        GL.Vertex3(p2.X, p2.Y, p2.Z);
                        GL.End();
                    }
                    if (i == 2 || i == 3)
                    {
                        GeneralVector p1 = _Sides[i].ExecuteGeneralCurveEquation(0.75);
                        GeneralVector p2 = p1 + (_Sides[i].NormalAxis.Vector * _Sides[i].Length / 5);
                        GL.Begin(PrimitiveType.Lines);
                        GL.Vertex3(p1.X, p1.Y, p1.Z);
                        GL.Vertex3(p2.X, p2.Y, p2.Z);
                        GL.End();
                    }
                    if (i == 2 || i == 3)
                    {
                        GeneralVector p1 = _Sides[i].ExecuteGeneralCurveEquation(0.25);
                        GeneralVector p2 = p1 + (_Sides[i].NormalAxis.Vector * _Sides[i].Length / 5);
                        GL.Begin(PrimitiveType.Lines);
                        GL.Vertex3(p1.X, p1.Y, p1.Z);
                        GL.Vertex3(p2.X, p2.Y, p2.Z);
                        GL.End();
                    }
                }
                else
                {
                    SideLines[i].OpenGLRender();
                }
                if (i == 0 || i == 2)
                {
                    GL.Enable(EnableCap.Lighting);
                }
            }
            // The grid is drawn through its own renderer here rather than the display list; a grid
            // must exist for this call.
            InnerGrid.OpenGLRender();
        }

        #endregion

        /// <summary>
        ///     Render mesh of two sides and inner grid as a quad object
        /// </summary>
        public override void OpenGLRender()
        {
            // Testing mode replaces all of the normal drawing below.
            if (EnableRenderTestingMode)
            {
                TestRender();
                return;
            }
            // Each edge is drawn from its discovered line strip where one exists, otherwise from
            // its bezier side.
            if (!HideContainerCell)
            {
                for (int i = 0; i < 4; i++)
                    if (SideLines[i] == null) _Sides[i].OpenGLRender();
                    else SideLines[i].OpenGLRender();
            }
            // A touched cell shows only the grid's edges, whatever Representation says.
            if (_InnerQuadGrid != null && Touched)
            {
                ModelEdgesMaterial.ApplyMaterial(MaterialFace.Front);
                GL.PolygonMode(MaterialFace.FrontAndBack, PolygonMode.Line);
                DrawInnerGridPrimitives();
            }
            else if (_InnerQuadGrid != null)
            {
                // Points mode draws grid vertices at size 2 and restores size 1 afterwards.
                if (Representation == Representation.Points)
                {
                    ModelEdgesMaterial.ApplyMaterial(MaterialFace.Front);
                    GL.PolygonMode(MaterialFace.FrontAndBack, PolygonMode.Point); 
                    GL.PointSize(2);
                    DrawInnerGridPrimitives();
                    GL.PointSize(1);
                }
                if(Representation == Representation.Surface || Representation == Representation.SurfaceWithEdges)
                {
                    // Polygon offset pushes filled faces slightly back in depth so the line pass
                    // drawn over them in SurfaceWithEdges stays visible; it is disabled again
                    // before the line pass.
                    GL.Enable(EnableCap.PolygonOffsetFill);
                    GL.PolygonOffset(1f, 1f);
                    ModelSurfaceMaterial.ApplyMaterial(MaterialFace.Front);
                    GL.PolygonMode(MaterialFace.FrontAndBack, PolygonMode.Fill);
                    DrawInnerGridPrimitives();
                }
                GL.Disable(EnableCap.PolygonOffsetFill);
                if(Representation == Representation.Wireframe || Representation == Representation.SurfaceWithEdges)
                {
                    ModelEdgesMaterial.ApplyMaterial(MaterialFace.Front);
                    GL.PolygonMode(MaterialFace.FrontAndBack, PolygonMode.Line);
                    DrawInnerGridPrimitives();
                }
            }
            // The stretching curves and the snapped point are drawn after the grid in every mode.
            if (ShowStretching_N_Function)
            {
                Render_N_StretchingFunction();
            }
            if (ShowStretching_M_Function)
            {
                Render_M_StretchingFunction();
            }

            if (SnappedPoint != null)
            {
                SnappedPoint.SnapRender();
            }
        }

        /// <summary>
        ///     Invisible to user rendering
        /// </summary>
        public override void RenderForColorPick()
        {
            // Color-pick pass: the grid's display list when a grid exists, else the four bezier
            // sides; no pick color is set here.
            if (_InnerQuadGrid != null) DrawInnerGridPrimitives();
            else foreach (SpaceBezierCurve bb in _Sides) bb.OpenGLRender();
        }

        /// <summary>
        ///     The intial 12 control points based on index (0 -> 11)
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public SpacePoint GetControlPoint(int index)
        {
            // The twelve indices walk the slots in order, three per side: the corner, then that
            // side's control points 1 and 2. So 0, 3, 6 and 9 are corners 0 to 3, and index 7 is
            // side 2's control point 1. Indices outside 0 to 11 throw.
            if (index == 0) return _Corners[0];
            else if (index == 1) return _Sides[0].ControlPoints[1];
            else if (index == 2) return _Sides[0].ControlPoints[2];
            else if (index == 3) return _Corners[1];
            else if (index == 4) return _Sides[1].ControlPoints[1];
            else if (index == 5) return _Sides[1].ControlPoints[2];
            else if (index == 6) return _Corners[2];
            else if (index == 7) return _Sides[2].ControlPoints[1];
            else if (index == 8) return _Sides[2].ControlPoints[2];
            else if (index == 9) return _Corners[3];
            else if (index == 10) return _Sides[3].ControlPoints[1];
            else if (index == 11) return _Sides[3].ControlPoints[2];
            else throw new Exception("index not available");
        }

        /// <summary>
        /// Switches the edit handles from the twelve bezier control points to the grid points in
        /// ControlPoints, GetEditControlsEnumerator and DrawEditControls.
        /// </summary>
        [System.ComponentModel.Description("Opens the grid points for movement")]
        [System.ComponentModel.Browsable(false)]
        public bool EditGridPoints { get; set; }

        [System.ComponentModel.Browsable(false)]
        public IEnumerable<SpacePoint> ControlPoints
        {
            get
            {
                // In grid-edit mode the grid's points replace the twelve bezier handles, which
                // needs a grid since InnerGrid is used directly. The getter is an iterator, so the
                // mode is read when enumeration starts, not when the property is read.
                if (EditGridPoints)
                {
                    SpacePoint[] activeCorners = InnerGrid.GetGridPoints();
                     foreach(SpacePoint corner in activeCorners) yield return corner;
                }
                else
                {
                    for (int i = 0; i < 12; i++)
                        yield return GetControlPoint(i);
                }
            }
        }

        #region Rendering Stuff

        [System.ComponentModel.Browsable(false)]
        public IEnumerable<SpacePoint> CornerPoints
        {
            get
            {
                // Yields the corners in slot order 0 to 3; SnapPointOn picks the nearest of these.
                yield return _Corners[0];
                yield return _Corners[1];
                yield return _Corners[2];
                yield return _Corners[3];
            }
        }

        public override bool IsViewportSelected
        {
            get { return _Selected; }
            set { _Selected = value; }
        }

        public override IEnumerable<Model> GetEditControlsEnumerator()
        {
            // Outside grid-edit mode the twelve handles come first, followed by each stretching
            // point whose function is currently shown.
            if (EditGridPoints)
            {
                foreach (SpacePoint sp in ControlPoints)
                    yield return sp;
            }
            else
            {
                for (int i = 0; i < 12; i++) yield return GetControlPoint(i);
                if (ShowStretching_N_Function)
                    yield return Stretching_N_Point;
                if (ShowStretching_M_Function)
                    yield return Stretching_M_Point;
            }
        }

        /// <summary>
        ///     Draws the editing elements of both grid points and bezier control points
        /// </summary>
        /// <param name="selection"></param>
        public override void DrawEditControls(bool selection = false)
        {
            // In selection mode each point is drawn with its SelectionColorID bytes as color so a
            // pixel read can tell which point was picked; otherwise it is drawn normally.
            if (EditGridPoints)
            {
                foreach (SpacePoint sp in ControlPoints)
                {
                    if (selection)
                    {
                        GL.Color4(sp.SelectionColorID.ToByteArray());
                        sp.RenderForColorPick();
                    }
                    else
                    {
                        sp.OpenGLRender();
                    }
                }
            }
            else
            {
                Material.Red_Rubber.ApplyMaterial(MaterialFace.FrontAndBack);
                // GL_LINES pairs consecutive vertices, so for each four-point side this draws two
                // segments, corner to first handle and second handle to the other corner: the
                // tangent handles of the cubic.
                GL.Begin(PrimitiveType.Lines);
                foreach (SpaceBezierCurve bc in _Sides)
                {
                    foreach (SpacePoint sp in bc.ControlPoints)
                    {
                        GL.Vertex3(sp.Center.X1, sp.Center.X2, sp.Center.X3);
                    }
                }
                GL.End();
                for (int i = 0; i < 12; i++)
                {
                    SpacePoint sp = GetControlPoint(i);
                    if (selection)
                    {
                        GL.Color4(sp.SelectionColorID.ToByteArray());
                        sp.RenderForColorPick();
                    }
                    else
                    {
                        sp.OpenGLRender();
                    }
                }

                if (ShowStretching_N_Function)
                {
                    if (selection)
                    {
                        GL.Color4(Stretching_N_Point.SelectionColorID.ToByteArray());
                        Stretching_N_Point.RenderForColorPick();
                    }
                    else
                    {
                        // PushAttrib and PopAttrib keep the stretching point's material from
                        // changing the color state for later drawing.
                        GL.PushAttrib(AttribMask.ColorBufferBit);
                        Stretching_N_Point.ModelSurfaceMaterial.ApplyMaterial(MaterialFace.FrontAndBack);
                        Stretching_N_Point.OpenGLRender();
                        GL.PopAttrib();
                    }
                }
                if (ShowStretching_M_Function)
                {
                    if (selection)
                    {
                        GL.Color4(Stretching_M_Point.SelectionColorID.ToByteArray());
                        Stretching_M_Point.RenderForColorPick();
                    }
                    else
                    {
                        GL.PushAttrib(AttribMask.ColorBufferBit);
                        Stretching_M_Point.ModelSurfaceMaterial.ApplyMaterial(MaterialFace.FrontAndBack);
                        Stretching_M_Point.OpenGLRender();
                        GL.PopAttrib();
                    }
                }
            }
        }

        #endregion

        #region Support methods

        /// <summary>
        /// Returns side i directly; an index outside 0 to 3 throws from the array access.
        /// </summary>
        public SpaceBezierCurve this[int i] => _Sides[i];

        /// <summary>
        /// Fills only a null slot, the state left by the default constructor; an occupied slot
        /// throws ModelingException.
        /// </summary>
        public void SetSide(int i, SpaceBezierCurve b)
        {
            if (_Sides[i] != null)
                throw new ModelingException("The cell has already bezier curve in this index " + i);
            _Sides[i] = b;
            b.Owner = this;
        }

        /// <summary>
        /// Adds the curves of sides 0 and 2 and halves the sum, giving the curve midway between
        /// them as stored, with no orientation test.
        /// </summary>
        public Curve FirstSplittedCurve()
        {
            Curve leftCurve = _Sides[0].GetCurve();
            Curve rightCurve = _Sides[2].GetCurve();
            Curve rc = (leftCurve + rightCurve) / 2.0;
            return rc;
        }

        /// <summary>
        /// Midway curve between sides 1 and 3, built the same way.
        /// </summary>
        public Curve SecondSplittedCurve()
        {
            Curve leftCurve = _Sides[1].GetCurve();
            Curve rightCurve = _Sides[3].GetCurve();
            Curve rc = (leftCurve + rightCurve) / 2.0;
            return rc;
        }

        /// <summary>
        /// As FirstSplittedCurve, but its ends are moved to the midpoints, at parameter 0.5, of
        /// sides 3 and 1 so the curve starts and ends on those sides.
        /// </summary>
        public Curve AdjustedFirstSplittedCurve()
        {
            Curve leftCurve = _Sides[0].GetCurve();
            Curve rightCurve = _Sides[2].GetCurve();
            Curve rc = (leftCurve + rightCurve) / 2.0;
            rc[0] = _Sides[3].GetCurve().CartesianPoint(0.5);
            rc[3] = _Sides[1].GetCurve().CartesianPoint(0.5);
            return rc;
        }

        /// <summary>
        /// Cached oriented copies of the four sides; null means not built yet, and OnClearCache
        /// resets all four.
        /// </summary>
        private Curve _FirstSideCurveEquation;
        private Curve _ThirdSideCurveEquation;
        private Curve _SecondSideCurveEquation;
        private Curve _FourthSideCurveEquation;

        public Curve FirstSideCurve
        {
            get
            {
                // Side 0 is kept as stored when its last point touches the first or last point of
                // side 1, or its first point touches side 3, and reversed otherwise, so the result
                // runs from the side 3 end toward the side 1 end. For a MakeRectangularCell cell
                // C0L1F holds and side 0 is used as stored.
                if (_FirstSideCurveEquation == null)
                {
                    if (C0L1F | C0L1L | C3F0F | C3L0F) _FirstSideCurveEquation = _Sides[0].GetCurve();
                    else _FirstSideCurveEquation = _Sides[0].GetReversedCurve();
                }
                return _FirstSideCurveEquation;
            }
        }

        public Curve ThirdSideCurve
        {
            get
            {
                // Side 2 is kept when its last point touches side 1 or its first point touches
                // side 3, reversed otherwise, so it runs the same way as FirstSideCurve; these two
                // are the pair blended between in CurveBetweenFirstAndThirdCurves.
                if (_ThirdSideCurveEquation == null)
                {
                    if (C2L1L | C2L1F | C2F3L | C2F3F) _ThirdSideCurveEquation = _Sides[2].GetCurve();
                    else _ThirdSideCurveEquation = _Sides[2].GetReversedCurve();
                }
                return _ThirdSideCurveEquation;
            }
        }

        public Curve SecondSideCurve
        {
            get
            {
                // Side 1 is reversed when its last point touches side 0 or its first point touches
                // side 2, so the result runs from the side 0 end to the side 2 end. For a
                // MakeRectangularCell cell none of these hold, since side 1 already runs from
                // corner 1 to corner 2, and it is used as stored.
                if (_SecondSideCurveEquation == null)
                {
                    if (C0L1L | C0F1L | C2F1F | C2L1F) _SecondSideCurveEquation = _Sides[1].GetReversedCurve();
                    else _SecondSideCurveEquation = _Sides[1].GetCurve();
                }
                return _SecondSideCurveEquation;
            }
        }

        public Curve FourthSideCurve
        {
            get
            {
                // Chosen by the same endpoint test as FirstSideCurve, taking the reversed curve
                // when that test holds.
                if (_FourthSideCurveEquation == null)
                {
                    if (C0L1F | C0L1L | C3F0F | C3L0F) _FourthSideCurveEquation = _Sides[3].GetReversedCurve();
                    else _FourthSideCurveEquation = _Sides[3].GetCurve();
                }
                return _FourthSideCurveEquation;
            }
        }

        /// <summary>
        /// Shifts corners and sides one slot up with the last moving to slot 0: the old side 3
        /// becomes side 0 and the old side 0 becomes side 1. The cached oriented curves are not
        /// touched here and keep their previous values until ClearCache runs.
        /// </summary>
        public void CCWIndicesRotate()
        {
            SpacePoint p = _Corners[3];
            _Corners[3] = _Corners[2];
            _Corners[2] = _Corners[1];
            _Corners[1] = _Corners[0];
            _Corners[0] = p;
            SpaceBezierCurve bb = _Sides[3];
            _Sides[3] = _Sides[2];
            _Sides[2] = _Sides[1];
            _Sides[1] = _Sides[0];
            _Sides[0] = bb;
        }


      
        /// <summary>
        /// Fills the first and third oriented caches exactly as FirstSideCurve and ThirdSideCurve
        /// do, then blends them with HomotopyCurve at t; the ends of the result are not moved onto
        /// sides 1 and 3.
        /// </summary>
        public Curve CurveBetweenFirstAndThirdCurves(double t)
        {
            if (_FirstSideCurveEquation == null)
            {
                if (C0L1F | C0L1L | C3F0F | C3L0F)
                {
                    _FirstSideCurveEquation = _Sides[0].GetCurve();
                }
                else
                {
                    _FirstSideCurveEquation = _Sides[0].GetReversedCurve();
                }
            }
            if (_ThirdSideCurveEquation == null)
            {
                if (C2L1L | C2L1F | C2F3L | C2F3F) _ThirdSideCurveEquation = _Sides[2].GetCurve();
                else _ThirdSideCurveEquation = _Sides[2].GetReversedCurve();
            }
            Curve middleCurve = _FirstSideCurveEquation.HomotopyCurve(_ThirdSideCurveEquation, t);
            return middleCurve;
        }

        /// <summary>
        /// Testing switches; each public setter below rebuilds the grid with SmartGrid(M, N).
        /// </summary>
        private bool _EnhancedHomotopy = true;
        private bool _UseStraightColumnLines = false;
        private bool _GridWithoutOrientation = false;

        /// <summary>
        ///     Enhance the middle grid lines by simulating the outer terminal curves via morphing the extended first and third
        ///     curves
        /// </summary>
        [Category("Testing")]
        [System.ComponentModel.Description("Enhance the morphed curve between first and third curves")]
        public bool EnhancedHomotopy
        {
            get { return _EnhancedHomotopy; }
            // M and N are read before SmartGrid clears the grid, so the counts carry over; without
            // a grid both are 0.
            set { _EnhancedHomotopy = value; SmartGrid(M, N); }
        }

        /// <summary>
        ///     To simulate the gridding without using homotopy morphing at all
        /// </summary>
        [Category("Testing")]
        [System.ComponentModel.Description("Calculates column lines without morphing at all")]
        public bool UseStraightColumnLines
        {
            get { return _UseStraightColumnLines; }
            set { _UseStraightColumnLines = value; SmartGrid(M, N); }
        }

        /// <summary>
        ///     longitudinal reversal in the vertices
        /// </summary>
        [Category("Testing")]
        [System.ComponentModel.Description("Simulate the gridding behaviour without taking sides orientation into consideration")]
        public bool GridWithoutOrientation
        {
            get { return _GridWithoutOrientation; }
            set { _GridWithoutOrientation = value; SmartGrid(M, N); }
        }

        /// <summary>
        /// Gives the row curve at parameter t between sides 0 and 2 with its ends pinned onto sides
        /// 1 and 3, in three forms: original is the plain blend, modifiedTerminals has only its
        /// ends moved, and enhancedMiddlePoints also rescales the inner handles. EnhancedHomotopy
        /// selects which of the last two is returned.
        /// </summary>
        public Curve AdjustedCurveBetweenFirstAndThirdCurves(double t, out Curve original, out Curve modifiedTerminals, out Curve enhancedMiddlePoints)
        {
            if (GridWithoutOrientation)
            {
                // Blends the sides as stored without any orientation test and hands the same curve
                // out for all three outputs.
                Curve o = _Sides[0].GetCurve().HomotopyCurve(_Sides[2].GetCurve(), t);
                original = o;
                modifiedTerminals = o;
                enhancedMiddlePoints = o;
                return o;
            }

            // Sides 0 and 2 are cached so both face the same way before blending;
            // OnClearCache resets them when the sides change.
            if (_FirstSideCurveEquation == null)
            {
                if (C0L1F | C0L1L | C3F0F | C3L0F) _FirstSideCurveEquation = _Sides[0].GetCurve();
                else _FirstSideCurveEquation = _Sides[0].GetReversedCurve();
            }
            if (_ThirdSideCurveEquation == null)
            {
                if (C2L1L | C2L1F | C2F3L | C2F3F) _ThirdSideCurveEquation = _Sides[2].GetCurve();
                else _ThirdSideCurveEquation = _Sides[2].GetReversedCurve();
            }

            Curve middleCurve = _FirstSideCurveEquation.HomotopyCurve(_ThirdSideCurveEquation, t);

            // cc1 and cc2 are new Curve objects built from the blend; cc1 gets only the end moves,
            // cc2 the end moves plus the handle rescaling.
            Curve cc1 = new Curve(middleCurve);
            Curve cc2 = new Curve(middleCurve);

            // diag is the blend's chord before its ends move; its length is the reference for the
            // first rescale.
            Line diag = new Line(cc2[0], cc2[3]);
            Line l1 = new Line(cc2[0], cc2[1]);
            Line l2 = new Line(cc2[1], cc2[2]);
            Line l3 = new Line(cc2[2], cc2[3]);
            // Moves end 3 onto side 1. When side 1 is stored running from the side 2 end toward
            // the side 0 end, the test SecondSideCurve uses to reverse it, 1 - t is sampled so t
            // still counts from the side 0 end: t = 0.25 then samples the stored side at 0.75.
            if (C0L1L | C0F1L | C2F1F | C2L1F)
            {
                cc2[3] = _Sides[1].ExecuteGeneralCurveEquation(1 - t);
                cc1[3] = _Sides[1].ExecuteGeneralCurveEquation(1 - t);
            }
            else
            {
                cc2[3] = _Sides[1].ExecuteGeneralCurveEquation(t);
                cc1[3] = _Sides[1].ExecuteGeneralCurveEquation(t);
            }
            Line diagNew = new Line(cc2[0], cc2[3]);
            // ratio compares the new chord with the old one; the two inner handles are stretched
            // by it in turn, the second measured from the already moved first. Example: a chord of
            // 10 growing to 12 gives ratio 1.2, so each handle vector grows by 20%.
            double ratio = diagNew.Length / diag.Length;
            Line ll1 = new Line(cc2[0], cc2[1]);
            cc2[1] = cc2[0] + (ll1.LineVector.ScaledExtend(ratio));
            Line ll2 = new Line(cc2[1], cc2[2]);
            cc2[2] = cc2[1] + (ll2.LineVector.ScaledExtend(ratio));

            // l4 joins the moved end 3 to the still unmoved end 0 and is the reference for the
            // second rescale.
            Line l4 = new Line(cc2[3], cc2[0]);
            Line l5 = new Line(cc2[3], cc2[2]);
            Line l6 = new Line(cc2[2], cc2[1]);
            Line l7 = new Line(cc2[1], cc2[0]);

            // Moves end 0 onto side 3, sampling 1 - t when side 3 is stored running from the side
            // 2 end toward the side 0 end, that is when its last point touches side 0 or its first
            // point touches side 2.
            if (C3L0F | C3L0L | C2F3F | C2L3F)
            {
                cc2[0] = _Sides[3].ExecuteGeneralCurveEquation(1 - t);
                cc1[0] = _Sides[3].ExecuteGeneralCurveEquation(1 - t);
            }
            else
            {
                cc2[0] = _Sides[3].ExecuteGeneralCurveEquation(t);
                cc1[0] = _Sides[3].ExecuteGeneralCurveEquation(t);
            }
            Line diagNew2 = new Line(cc2[3], cc2[0]);
            // The second rescale works back from end 3: handle 2 is scaled about end 3, then
            // handle 1 about the moved handle 2.
            double ratio2 = diagNew2.Length / l4.Length;
            Line ll22 = new Line(cc2[3], cc2[2]);
            cc2[2] = cc2[3] + ll22.LineVector.ScaledExtend(ratio2);
            Line ll11 = new Line(cc2[2], cc2[1]);
            cc2[1] = cc2[2] + (ll11.LineVector.ScaledExtend(ratio2));

            original = middleCurve;
            modifiedTerminals = cc1;
            enhancedMiddlePoints = cc2;
            // EnhancedHomotopy defaults to true, so the rescaled curve is returned unless the
            // switch is turned off.
            if (_EnhancedHomotopy) return enhancedMiddlePoints;
            else return modifiedTerminals;
        }

        /// <summary>
        /// F picks a side's first point (index 0), L its last point (index 3, or the last point of
        /// a line strip).
        /// </summary>
        private enum PointLocation
        {
            F = 0,
            L = 1
        }

        /// <summary>
        ///     Whether the given end point of the first side coincides with the given end point of the second side
        /// </summary>
        /// <param name="firstSide"></param>
        /// <param name="fpl"></param>
        /// <param name="secondSide"></param>
        /// <param name="spl"></param>
        /// <returns></returns>
        private bool C_SxTx(int firstSide, PointLocation fpl, int secondSide, PointLocation spl)
        {
            // Compares positions, not point identity: each end comes from the side's line strip
            // when SideLines has one, else from control point 0 or 3 of the bezier, and the two
            // Centers are compared with GeneralVector.Equals. The name spells the test, so C0L1F
            // asks whether side 0's last point equals side 1's first.
            GeneralVector first = default;
            if (fpl == PointLocation.F)
            {
                if (SideLines[firstSide] != null) first = SideLines[firstSide][0].Center;
                else first = _Sides[firstSide][0].Center;
            }
            else
            {
                if (SideLines[firstSide] != null) first = SideLines[firstSide].LastPoint.Center;
                else first = _Sides[firstSide][3].Center;
            }
            GeneralVector second = default;
            if (spl == PointLocation.F)
            {
                if (SideLines[secondSide] != null) second = SideLines[secondSide][0].Center;
                else second = _Sides[secondSide][0].Center;
            }
            else
            {
                if (SideLines[secondSide] != null) second = SideLines[secondSide].LastPoint.Center;
                else second = _Sides[secondSide][3].Center;
            }
            return first.Equals(second);
        }

        /// <summary>
        /// These sixteen direct tests cover every pairing of ends between neighboring sides 0 and
        /// 1, 3 and 0, 2 and 1, and 2 and 3.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public bool C0L1F => C_SxTx(0, PointLocation.L, 1, PointLocation.F);

        [System.ComponentModel.Browsable(false)]
        public bool C0L1L => C_SxTx(0, PointLocation.L, 1, PointLocation.L);

        [System.ComponentModel.Browsable(false)]
        public bool C0F1L => C_SxTx(0, PointLocation.F, 1, PointLocation.L);

        [System.ComponentModel.Browsable(false)]
        public bool C0F1F => C_SxTx(0, PointLocation.F, 1, PointLocation.F);

        [System.ComponentModel.Browsable(false)]
        public bool C3F0F => C_SxTx(3, PointLocation.F, 0, PointLocation.F);

        [System.ComponentModel.Browsable(false)]
        public bool C3L0F => C_SxTx(3, PointLocation.L, 0, PointLocation.F);

        [System.ComponentModel.Browsable(false)]
        public bool C3L0L => C_SxTx(3, PointLocation.L, 0, PointLocation.L);

        [System.ComponentModel.Browsable(false)]
        public bool C3F0L => C_SxTx(3, PointLocation.F, 0, PointLocation.L);

        [System.ComponentModel.Browsable(false)]
        public bool C2L1L => C_SxTx(2, PointLocation.L, 1, PointLocation.L);

        [System.ComponentModel.Browsable(false)]
        public bool C2L1F => C_SxTx(2, PointLocation.L, 1, PointLocation.F);

        [System.ComponentModel.Browsable(false)]
        public bool C2F1F => C_SxTx(2, PointLocation.F, 1, PointLocation.F);

        [System.ComponentModel.Browsable(false)]
        public bool C2F1L => C_SxTx(2, PointLocation.F, 1, PointLocation.L);

        [System.ComponentModel.Browsable(false)]
        public bool C2F3L => C_SxTx(2, PointLocation.F, 3, PointLocation.L);

        [System.ComponentModel.Browsable(false)]
        public bool C2F3F => C_SxTx(2, PointLocation.F, 3, PointLocation.F);

        [System.ComponentModel.Browsable(false)]
        public bool C2L3L => C_SxTx(2, PointLocation.L, 3, PointLocation.L);

        [System.ComponentModel.Browsable(false)]
        public bool C2L3F => C_SxTx(2, PointLocation.L, 3, PointLocation.F);

        /// <summary>
        /// Equality is symmetric, so each alias from here on returns a direct test with its two
        /// sides swapped; C1F0L is C0L1F read from side 1's end.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public bool C1F0L => C0L1F;

        [System.ComponentModel.Browsable(false)]
        public bool C1L0L => C0L1L;

        [System.ComponentModel.Browsable(false)]
        public bool C1L0F => C0F1L;

        [System.ComponentModel.Browsable(false)]
        public bool C1F0F => C0F1F;

        [System.ComponentModel.Browsable(false)]
        public bool C0F3F => C3F0F;

        [System.ComponentModel.Browsable(false)]
        public bool C0F3L => C3L0F;

        [System.ComponentModel.Browsable(false)]
        public bool C0L3L => C3L0L;

        [System.ComponentModel.Browsable(false)]
        public bool C0L3F => C3F0L;

        [System.ComponentModel.Browsable(false)]
        public bool C1L2L => C2L1L;

        [System.ComponentModel.Browsable(false)]
        public bool C1F2L => C2L1F;

        [System.ComponentModel.Browsable(false)]
        public bool C1F2F => C2F1F;

        [System.ComponentModel.Browsable(false)]
        public bool C1L2F => C2F1L;

        [System.ComponentModel.Browsable(false)]
        public bool C3L2F => C2F3L;

        [System.ComponentModel.Browsable(false)]
        public bool C3F2F => C2F3F;

        [System.ComponentModel.Browsable(false)]
        public bool C3L2L => C2L3L;

        [System.ComponentModel.Browsable(false)]
        public bool C3F2L => C2L3F;

        #endregion

        #region HomotopySplitting

        /// <summary>
        /// Halfway blend of sides 1 and 3 through HomotopyCurve at 0.5, with its ends moved onto
        /// the midpoints of sides 0 and 2; no orientation test is applied to any side.
        /// </summary>
        public Curve AdjustedSecondSplittedCurve()
        {
            Curve leftCurve = _Sides[1].GetCurve();
            Curve rightCurve = _Sides[3].GetCurve();
            Curve rc = leftCurve.HomotopyCurve(rightCurve, 0.5);
            rc[0] = _Sides[0].GetCurve().CartesianPoint(0.5);
            rc[3] = _Sides[2].GetCurve().CartesianPoint(0.5);
            return rc;
        }

        #endregion

        #region Homotopy between 2 Cells

        /// <summary>
        ///     Cells Must have the same inner count and the same sequential corners
        /// </summary>
        /// <param name="qc"></param>
        /// <returns></returns>
        public MorphedQuad LocalHomotopy(MorphedQuad qc, double t)
        {
            // Blends each side with the side in the same slot of qc at t, so both cells need
            // matching sides in the same slots and running the same way. The result is a new cell
            // whose corner points get this cell as Owner, while its four side curves get no Owner.
            Curve bc1 = _Sides[0].GetCurve().HomotopyCurve(qc._Sides[0].GetCurve(), t);
            Curve bc2 = _Sides[1].GetCurve().HomotopyCurve(qc._Sides[1].GetCurve(), t);
            Curve bc3 = _Sides[2].GetCurve().HomotopyCurve(qc._Sides[2].GetCurve(), t);
            Curve bc4 = _Sides[3].GetCurve().HomotopyCurve(qc._Sides[3].GetCurve(), t);
            MorphedQuad mq = new MorphedQuad();
            // Copper marks the corners of a blended cell instead of the shared corner material.
            Materials c = Materials.Copper;
            // Corners come from the blended ends: corners 0 and 1 from the first points of sides 0
            // and 1, corners 2 and 3 from the last points of sides 2 and 3, matching the
            // MakeRectangularCell layout where side 2 runs from corner 3 to corner 2 and side 3
            // from corner 0 to corner 3.
            mq._Corners[0] = new SpacePoint(bc1.FirstPoint.ClonePoint());
            mq._Corners[0].Owner = mq;
            mq._Corners[0].SurfaceMaterial = c;
            mq._Corners[0].PointSize = CornerPointSize;
            mq._Corners[1] = new SpacePoint(bc2.FirstPoint.ClonePoint());
            mq._Corners[1].Owner = mq;
            mq._Corners[1].SurfaceMaterial = c;
            mq._Corners[1].PointSize = CornerPointSize;
            mq._Corners[2] = new SpacePoint(bc3.FourthPoint.ClonePoint());
            mq._Corners[2].Owner = mq;
            mq._Corners[2].SurfaceMaterial = c;
            mq._Corners[2].PointSize = CornerPointSize;
            mq._Corners[3] = new SpacePoint(bc4.FourthPoint.ClonePoint());
            mq._Corners[3].Owner = mq;
            mq._Corners[3].SurfaceMaterial = c;
            mq._Corners[3].PointSize = CornerPointSize;
            // Sides are rebuilt with the same slot directions as MakeRectangularCell, with the new
            // corner points at their ends.
            mq._Sides[0] = new SpaceBezierCurve();
            mq._Sides[0].AddSpacePoint(mq._Corners[0]);
            mq._Sides[0].AddSpacePoint(new SpacePoint(bc1.SecondPoint));
            mq._Sides[0].AddSpacePoint(new SpacePoint(bc1.ThirdPoint));
            mq._Sides[0].AddSpacePoint(mq._Corners[1]);
            mq._Sides[1] = new SpaceBezierCurve();
            mq._Sides[1].AddSpacePoint(mq._Corners[1]);
            mq._Sides[1].AddSpacePoint(new SpacePoint(bc2.SecondPoint));
            mq._Sides[1].AddSpacePoint(new SpacePoint(bc2.ThirdPoint));
            mq._Sides[1].AddSpacePoint(mq._Corners[2]);
            mq._Sides[2] = new SpaceBezierCurve();
            mq._Sides[2].AddSpacePoint(mq._Corners[3]);
            mq._Sides[2].AddSpacePoint(new SpacePoint(bc3.SecondPoint));
            mq._Sides[2].AddSpacePoint(new SpacePoint(bc3.ThirdPoint));
            mq._Sides[2].AddSpacePoint(mq._Corners[2]);
            mq._Sides[3] = new SpaceBezierCurve();
            mq._Sides[3].AddSpacePoint(mq._Corners[0]);
            mq._Sides[3].AddSpacePoint(new SpacePoint(bc4.SecondPoint));
            mq._Sides[3].AddSpacePoint(new SpacePoint(bc4.ThirdPoint));
            mq._Sides[3].AddSpacePoint(mq._Corners[3]);
            return mq;
        }

        #endregion

        #region Global Stretching Value

        public MorphedQuad GetSmallerRectangularQuadCell(double percentage)
        {
            // Both SpaceLines are the cell's diagonals. Each is sampled at 0.5 plus and minus
            // percentage/2, so percentage 0.5 takes the points at 0.25 and 0.75 of each diagonal,
            // halfway between its middle and its ends, and percentage 1 reaches the corners
            // themselves.
            SpaceLine horz = new SpaceLine(BottomRightCorner.Center, TopLeftCorner.Center);
            double newPer = percentage / 2.0;
            GeneralVector hp1 = horz.ExecuteGeneralCurveEquation(0.5 + newPer);
            GeneralVector hp2 = horz.ExecuteGeneralCurveEquation(0.5 - newPer);

            SpaceLine vert = new SpaceLine(BottomLeftCorner.Center, TopRightCorner.Center);
            GeneralVector vt1 = vert.ExecuteGeneralCurveEquation(0.5 + newPer);
            GeneralVector vt2 = vert.ExecuteGeneralCurveEquation(0.5 - newPer);
            // The samples are passed as top-left, top-right, bottom-right and bottom-left in the
            // order vt2, hp2, vt1, hp1, so the new cell's corner 0 lies on the bottom-left to
            // top-right diagonal.
            MorphedQuad m = MakeRectangularCell(vt2, hp2, vt1, hp1);
            return m;
        }

        public SpaceLineStrips GetSmallerRectangularLineStrip(double percentage)
        {
            // Same four diagonal samples as GetSmallerRectangularQuadCell, returned as a polygon
            // strip in the order hp1, vt1, hp2, vt2 instead of a cell.
            SpaceLine horz = new SpaceLine(BottomRightCorner.Center, TopLeftCorner.Center);
            double newPer = percentage / 2.0;
            GeneralVector hp1 = horz.ExecuteGeneralCurveEquation(0.5 + newPer);
            GeneralVector hp2 = horz.ExecuteGeneralCurveEquation(0.5 - newPer);

            SpaceLine vert = new SpaceLine(BottomLeftCorner.Center, TopRightCorner.Center);
            GeneralVector vt1 = vert.ExecuteGeneralCurveEquation(0.5 + newPer);
            GeneralVector vt2 = vert.ExecuteGeneralCurveEquation(0.5 - newPer);
            SpaceLineStrips l = new SpaceLineStrips(hp1, vt1, hp2, vt2);
            l.MakePolygon();
            return l;
        }

        #endregion


        /// <summary>
        ///     Copy stretching values of Source CellMapping to target cell mapping
        /// </summary>
        /// <param name="source"></param>
        /// <param name="target"></param>
        public static void CopyStretchingFunctions(MorphedQuad source, MorphedQuad target)
        {
            // Locations and factors are copied through their fields, which skips repositioning.
            // The stretching point references are assigned, so both cells then hold the same point
            // objects. The two double-stretching flags go through their setters, so target runs
            // RePositionPoints twice.
            target._Stretch_M_BottomPointLocation = source._Stretch_M_BottomPointLocation;
            target._Stretch_M_TopPointLocation = source._Stretch_M_TopPointLocation;
            target._Stretch_N_LeftPointLocation = source._Stretch_N_LeftPointLocation;
            target._Stretch_N_RightPointLocation = source._Stretch_N_RightPointLocation;

            target._Stretching_M_Point = source._Stretching_M_Point;
            target._Stretching_N_Point = source._Stretching_N_Point;
            target._MFactor = source._MFactor;
            target._NFactor = source._NFactor;
            target.M_DoubleStretching = source.M_DoubleStretching;
            target.N_DoubleStretching = source.N_DoubleStretching;
        }

        public MorphedQuad Clone()
        {
            // Builds a new four-corner straight cell from cloned corner positions, then copies
            // each inner control point coordinate by coordinate so the side shapes match.
            // Stretching settings are copied by CopyStretchingFunctions; the grid, name and render
            // flags are not.
            MorphedQuad m = MakeRectangularCell(_Corners[0].Center.ClonePoint(), _Corners[1].Center.ClonePoint(),
                _Corners[2].Center.ClonePoint(), _Corners[3].Center.ClonePoint());

            m._Sides[0][1].Center.X1 = _Sides[0][1].Center.X1;
            m._Sides[0][1].Center.X2 = _Sides[0][1].Center.X2;
            m._Sides[0][1].Center.X3 = _Sides[0][1].Center.X3;
            m._Sides[0][2].Center.X1 = _Sides[0][2].Center.X1;
            m._Sides[0][2].Center.X2 = _Sides[0][2].Center.X2;
            m._Sides[0][2].Center.X3 = _Sides[0][2].Center.X3;

            m._Sides[1][1].Center.X1 = _Sides[1][1].Center.X1;
            m._Sides[1][1].Center.X2 = _Sides[1][1].Center.X2;
            m._Sides[1][1].Center.X3 = _Sides[1][1].Center.X3;
            m._Sides[1][2].Center.X1 = _Sides[1][2].Center.X1;
            m._Sides[1][2].Center.X2 = _Sides[1][2].Center.X2;
            m._Sides[1][2].Center.X3 = _Sides[1][2].Center.X3;

            m._Sides[2][2].Center.X1 = _Sides[2][2].Center.X1;
            m._Sides[2][2].Center.X2 = _Sides[2][2].Center.X2;
            m._Sides[2][2].Center.X3 = _Sides[2][2].Center.X3;
            m._Sides[2][1].Center.X1 = _Sides[2][1].Center.X1;
            m._Sides[2][1].Center.X2 = _Sides[2][1].Center.X2;
            m._Sides[2][1].Center.X3 = _Sides[2][1].Center.X3;

            m._Sides[3][2].Center.X1 = _Sides[3][2].Center.X1;
            m._Sides[3][2].Center.X2 = _Sides[3][2].Center.X2;
            m._Sides[3][2].Center.X3 = _Sides[3][2].Center.X3;
            m._Sides[3][1].Center.X1 = _Sides[3][1].Center.X1;
            m._Sides[3][1].Center.X2 = _Sides[3][1].Center.X2;
            m._Sides[3][1].Center.X3 = _Sides[3][1].Center.X3;
            CopyStretchingFunctions(this, m);
            return m;
        }

        public void IncreaseX3(double increment = 1.0)
        {
            // Shifts all twelve control points by the same increment along X3, so increment 2
            // moves a cell lying at X3 = 0 to X3 = 2. No cache is cleared here.
            _Corners[0].Center.X3 += increment;
            _Corners[1].Center.X3 += increment;
            _Corners[2].Center.X3 += increment;
            _Corners[3].Center.X3 += increment;

            _Sides[0][1].Center.X3 += increment;
            _Sides[0][2].Center.X3 += increment;

            _Sides[1][1].Center.X3 += increment;
            _Sides[1][2].Center.X3 += increment;

            _Sides[2][2].Center.X3 += increment;
            _Sides[2][1].Center.X3 += increment;

            _Sides[3][2].Center.X3 += increment;
            _Sides[3][1].Center.X3 += increment;
        }

        public void ChangeX3(double value)
        {
            // Sets X3 on all twelve control points, putting the whole cell in the plane X3 = value
            // whatever its earlier shape along X3.
            _Corners[0].Center.X3 = value;
            _Corners[1].Center.X3 = value;
            _Corners[2].Center.X3 = value;
            _Corners[3].Center.X3 = value;

            _Sides[0][1].Center.X3 = value;
            _Sides[0][2].Center.X3 = value;

            _Sides[1][1].Center.X3 = value;
            _Sides[1][2].Center.X3 = value;

            _Sides[2][2].Center.X3 = value;
            _Sides[2][1].Center.X3 = value;

            _Sides[3][2].Center.X3 = value;
            _Sides[3][1].Center.X3 = value;
        }

        /// <summary>
        /// Null without a grid; GetEnumerator below calls Cells.GetEnumerator directly, so it needs
        /// a grid.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public ICollection<Quadrilateral> Cells => _InnerQuadGrid != null ? _InnerQuadGrid.Cells : null;


        public IEnumerator<Quadrilateral> GetEnumerator()
        {
            return Cells.GetEnumerator();
        }

        [System.ComponentModel.Browsable(false)]
        public GeneralVector[] GridPoints => _InnerQuadGrid != null ? _InnerQuadGrid.GridPoints : null;



        /// <summary>
        ///     Get Edge points (line strip points for this grid edge)
        /// </summary>
        /// <param name="edgeIndex"></param>
        /// <returns></returns>
        public SpacePoint[] GetEdgePoints(int edgeIndex)
        {
            // Returns the grid nodes along one side, taken from the grid's column strips: edges 0
            // and 2 take the first or last point of each of the N + 1 columns, edges 1 and 3 take
            // all M + 1 points of the last or first column. Throws without a grid or for an edge
            // outside 0 to 3.
            if (!IsGridCreated) throw new ModelingException("This quad cell has no grid created");
            if (edgeIndex == 0)
            {
                SpacePoint[] ls = new SpacePoint[N + 1];
                // Column order is used as is when side 0 passes FirstSideCurve's endpoint test and
                // reversed otherwise. Example, N = 4 reversed: ls[0] comes from column 4 and ls[4]
                // from column 0.
                if (C0L1F | C0L1L | C3F0F | C3L0F)
                {
                    for (int i = 0; i <= N; i++) ls[i] = _InnerQuadGrid.ColumnLineStrips[i].FirstPoint;
                }
                else
                {
                    for (int i = 0; i <= N; i++) ls[i] = _InnerQuadGrid.ColumnLineStrips[N - i].FirstPoint;
                }
                return ls;
            }
            else if (edgeIndex == 2)
            {
                SpacePoint[] ls = new SpacePoint[N + 1];
                // Edge 2 follows ThirdSideCurve's endpoint test in the same way.
                if (C2F3L | C2F3F | C2L1L | C2L1F)
                {
                    for (int i = 0; i <= N; i++) ls[i] = _InnerQuadGrid.ColumnLineStrips[i].LastPoint;
                }
                else
                {
                    for (int i = 0; i <= N; i++) ls[i] = _InnerQuadGrid.ColumnLineStrips[N - i].LastPoint;
                }
                return ls;
            }
            else if (edgeIndex == 1)
            {
                SpacePoint[] ls = new SpacePoint[M + 1];
                SpaceLineStrips last = _InnerQuadGrid.ColumnLineStrips.Last();
                // Edge 1 is kept in strip order when side 1 starts at side 0 or ends at side 2,
                // and reversed otherwise.
                if (C0L1F | C0F1F | C2L1L | C2F1L)
                {
                    for (int i = 0; i <= M; i++) ls[i] = last[i];
                }
                else
                {
                    for (int i = 0; i <= M; i++) ls[i] = last[M - i];
                }
                return ls;
            }
            else if (edgeIndex == 3)
            {
                SpacePoint[] ls = new SpacePoint[M + 1];
                SpaceLineStrips first = _InnerQuadGrid.ColumnLineStrips.First();
                // Edge 3 is kept in strip order when side 3 starts at side 0 or ends at side 2,
                // and reversed otherwise.
                if (C3F0F | C3F0L | C2F3L | C2L3L)
                {
                    for (int i = 0; i <= M; i++) ls[i] = first[i];
                }
                else
                {
                    for (int i = 0; i <= M; i++) ls[i] = first[M - i];
                }
                return ls;
            }
            else throw new ModelingException($"Edge ({edgeIndex}) number is not allowed .. only from 0 to 3, .. thanks !!!");
        }

        /// <summary>
        /// Draws the edges always as the bezier sides, without SideLines, then passes p to the
        /// grid's own VBO renderer.
        /// </summary>
        internal void VBORender(bool p)
        {
            if (!HideContainerCell)
            {
                foreach (SpaceBezierCurve b in _Sides) b.OpenGLRender();
            }
            if (_InnerQuadGrid != null) _InnerQuadGrid.VBORender(p);
        }

        /// <summary>
        /// Chord of side 0 from its first to its last control point; the other three properties
        /// apply the same rule to their slots.
        /// </summary>
        public GeneralVector FirstSideVector => _Sides[0][3].Center - _Sides[0][0].Center;

        public GeneralVector SecondSideVector => _Sides[1][3].Center - _Sides[1][0].Center;

        public GeneralVector ThirdSideVector => _Sides[2][3].Center - _Sides[2][0].Center;

        public GeneralVector FourthSideVector => _Sides[3][3].Center - _Sides[3][0].Center;

        /// <summary>
        /// Recomputes the grid's mesh through CalculcateMesh; does nothing without a grid.
        /// </summary>
        public void Refresh()
        {
            if (_InnerQuadGrid != null)
            {
                _InnerQuadGrid.CalculcateMesh();
            }
        }

        /// <summary>
        ///     If a sub-model is changed , it should report the change to its container
        /// </summary>
        /// <param name="m"></param>
        internal override void OnSubModelChanged(Model m)
        {
            // A change to a model owned by the grid clears this cell's caches; a change to either
            // stretching point rebuilds the mesh through RePositionPoints.
            if (_InnerQuadGrid != null)
            {
                if (m.Owners.Contains(_InnerQuadGrid)) ClearCache();
            }
            if (_Stretching_N_Point != null && _Stretching_N_Point.Equals(m))
            {
                RePositionPoints();

            }
            if (_Stretching_M_Point != null && _Stretching_M_Point.Equals(m))
            {
                RePositionPoints();
            }
        }

        #region Axisymmetric Revolve

        /// <summary>
        ///     Revolve the cell around the axis to create a revolve syrface or solid
        /// </summary>
        /// <param name="axis"></param>
        /// <param name="angle"></param>
        /// <param name="divisions"></param>
        /// <returns></returns>
        public RevolvedMorphedQuadGrid Revolve(Axis axis, double angle, int divisions)
        {
            // The revolved grid is built with this cell, the axis and the angle, then
            // Calculate(divisions) runs before CalculateCells.
            RevolvedMorphedQuadGrid rg = new RevolvedMorphedQuadGrid(this, axis, angle);
            rg.Calculate(divisions);
            rg.CalculateCells();
            return rg;
        }

        /// <summary>
        ///     Revolvement around X - axis
        /// </summary>
        /// <param name="angle"></param>
        /// <param name="divisions"></param>
        /// <returns></returns>
        public RevolvedMorphedQuadGrid RevolveAround_X(double angle, int divisions)
        {
            // Shorthand for Revolve around Axis.X_Axis.
            return Revolve(Axis.X_Axis, angle, divisions);
        }

        #endregion

        #region Axisymmetric Revolve with delta =  0

        /// <summary>
        /// Strict absolute tolerance of 0.1: 0.05 and -0.09 count as zero, 0.1 does not.
        /// </summary>
        private static bool NearZero(double n)
        {
            if (Math.Abs(n) < 0.1) return true;
            return false;
        }

        /// <summary>
        ///     Gets the side index with the vertical points (i.e. X2 points are 0 ...) only one point needed
        /// </summary>
        /// <param name="AxisSideIndex"></param>
        /// <returns></returns>
        public bool GetAxysimmetricSide(out int AxisSideIndex)
        {
            // Returns the first side, in slot order, whose first and last control points both have
            // X2 near zero. When no side qualifies the result is false and the out value is left
            // at 4, not -1.
            AxisSideIndex = 0;
            while (AxisSideIndex < 4)
            {
                if (NearZero(this[AxisSideIndex][0].Center.X2) && NearZero(this[AxisSideIndex][3].Center.X2))
                {
                    return true;
                }
                AxisSideIndex++;
            }
            return false;
        }

        #endregion

        public override string ToXml(short tabs = 0)
        {
            // The name is escaped for XML, ids come from Guid.ToString and numbers use the
            // invariant culture, so the text does not depend on the current locale; sides and
            // corners are written as ids only.
            string ss =
                $"<QuadCell Name=\"" + System.Security.SecurityElement.Escape(Name) + $"\" Guid=\"{Id.ToString()}\" BezierCurve_1=\"{_Sides[0].Id.ToString()}\" BezierCurve_2=\"{_Sides[1].Id.ToString()}\" BezierCurve_3=\"{_Sides[2].Id.ToString()}\" BezierCurve_4=\"{_Sides[3].Id.ToString()}\" " +
                $"Corner_1=\"{_Corners[0].Id.ToString()}\" Corner_2=\"{_Corners[1].Id.ToString()}\" Corner_3=\"{_Corners[2].Id.ToString()}\" Corner_4=\"{_Corners[3].Id.ToString()}\" MFactor=\"{MFactor.ToString(System.Globalization.CultureInfo.InvariantCulture)}\" NFactor=\"{NFactor.ToString(System.Globalization.CultureInfo.InvariantCulture)}\" DoubleStretchM=\"{M_DoubleStretching.ToString(System.Globalization.CultureInfo.InvariantCulture)}\"" +
                $" DoubleStretchN=\"{N_DoubleStretching.ToString(System.Globalization.CultureInfo.InvariantCulture)}\" ";

            // Without a grid the element is self-closing; otherwise it nests one
            // QuadCell.InnerGrid element with the grid id and counts, and each column line strip
            // is serialized two tab levels deeper.
            if (_InnerQuadGrid == null)
            {
                ss += " />";
                return GetTabs(tabs) + ss;
            }
            else
            {
                ss += " >";
                StringBuilder ls = new StringBuilder();
                ls.AppendLine(GetTabs(tabs) + ss);
                ls.AppendLine(GetTabs(tabs + 1) + $"<QuadCell.InnerGrid Guid=\"{_InnerQuadGrid.Id.ToString()}\" M=\"{_InnerQuadGrid.Cells_M_Count.ToString(System.Globalization.CultureInfo.InvariantCulture)}\" N=\"{_InnerQuadGrid.Cells_N_Count.ToString(System.Globalization.CultureInfo.InvariantCulture)}\" >");
                foreach (SpaceLineStrips colLine in _InnerQuadGrid.ColumnLineStrips)
                    ls.AppendLine(colLine.ToXml((short)(tabs + 2)));
                ls.AppendLine(GetTabs(tabs + 1) + "</QuadCell.InnerGrid>");
                ls.AppendLine(GetTabs(tabs) + "</QuadCell>");
                return ls.ToString();
            }
        }


        /// <summary>
        /// Drops both cached stretching curves so they are rebuilt from the current points. When a
        /// grid exists it also clears caches, recalculates the mesh and clears the cache of the
        /// neighbor across each side; without a grid only the curves are dropped.
        /// </summary>
        private void RePositionPoints()
        {
            _Stretching_N_Curve = null;
            _Stretching_M_Curve = null;
            if (_InnerQuadGrid != null)
            {
                ClearCache();
                _InnerQuadGrid.ReCalulcateMesh();
                for (int i = 0; i < 4; i++)
                {
                    MorphedQuad adjCell = GetSideCell(i);
                    if (adjCell != null) adjCell.ClearCache();
                }
            }
        }

        #region Stretching Functions

        /// <summary>
        /// Stored as fractions 0 to 1 of the curve parameter, default 0.5; the public properties
        /// show them as percentages.
        /// </summary>
        private double _Stretch_N_LeftPointLocation = 0.5;
        private double _Stretch_N_RightPointLocation = 0.5;
        private double _Stretch_M_TopPointLocation = 0.5;
        private double _Stretch_M_BottomPointLocation = 0.5;

        [System.ComponentModel.Description("Position of left point on left curve")]
        [System.ComponentModel.Browsable(false)]
        public double Stretch_N_LeftPointLocation
        {
            // The getter multiplies by 100 and the setter divides: setting 30 stores 0.3, which
            // puts the left point at parameter 0.3 on side 3, and the mesh is then repositioned.
            get { return _Stretch_N_LeftPointLocation * 100; }
            set { _Stretch_N_LeftPointLocation = value / 100; RePositionPoints(); }
        }

        [System.ComponentModel.Browsable(false)]
        public double Stretch_N_RightPointLocation
        {
            get { return _Stretch_N_RightPointLocation * 100; }
            set { _Stretch_N_RightPointLocation = value / 100; RePositionPoints(); }
        }

        /// <summary>
        /// The N stretching line runs from a point on side 3 to a point on side 1; the M line below
        /// runs from side 0 to side 2.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public GeneralVector Stretch_N_LeftPoint => _Sides[3].ExecuteGeneralCurveEquation(_Stretch_N_LeftPointLocation);

        [System.ComponentModel.Browsable(false)]
        public GeneralVector Stretch_N_RightPoint => _Sides[1].ExecuteGeneralCurveEquation(_Stretch_N_RightPointLocation);

        [System.ComponentModel.Browsable(false)]
        public Line Stretching_N_Line => new Line(Stretch_N_LeftPoint, Stretch_N_RightPoint);

        [System.ComponentModel.Browsable(false)]
        public bool ShowStretching_N_Function { get; set; }

        private SpacePoint _Stretching_N_Point = null;

        [System.ComponentModel.Browsable(false)]
        public SpacePoint Stretching_N_Point
        {
            // Created lazily at the middle of the N line on first access and then kept;
            // RePositionPoints does not reset it, so later moves of the end points leave it where
            // it is.
            get
            {
                if (_Stretching_N_Point == null)
                {
                    _Stretching_N_Point = new SpacePoint(Stretching_N_Line.Execute(0.5));
                    _Stretching_N_Point.PointSize = CornerPointSize;
                    _Stretching_N_Point.Owner = this;
                    _Stretching_N_Point.SurfaceMaterial = Materials.Bronze;
                }
                return _Stretching_N_Point;
            }
        }

        /// <summary>
        /// Draws the quadratic from the left point through the stretching point, as its middle
        /// control point, to the right point with a one-dimensional OpenGL evaluator: order 3,
        /// stride 3 doubles, evaluated as 20 segments from 0 to 1.
        /// </summary>
        private void Render_N_StretchingFunction()
        {
            int nCur = 3;
            double[] ctrlpointsC_N = new double[nCur * 3];
            ctrlpointsC_N[0] = Stretch_N_LeftPoint.X;
            ctrlpointsC_N[1] = Stretch_N_LeftPoint.Y;
            ctrlpointsC_N[2] = Stretch_N_LeftPoint.Z;
            ctrlpointsC_N[3] = Stretching_N_Point.Center.X;
            ctrlpointsC_N[4] = Stretching_N_Point.Center.Y;
            ctrlpointsC_N[5] = Stretching_N_Point.Center.Z;
            ctrlpointsC_N[6] = Stretch_N_RightPoint.X;
            ctrlpointsC_N[7] = Stretch_N_RightPoint.Y;
            ctrlpointsC_N[8] = Stretch_N_RightPoint.Z;
            GL.Map1(MapTarget.Map1Vertex3, 0, 1, 3, nCur, ctrlpointsC_N);
            GL.Enable(EnableCap.Map1Vertex3);
            GL.MapGrid1(20, 0.0f, 1.0f);
            GL.EvalMesh1(MeshMode1.Line, 0, 20);
            GL.Disable(EnableCap.Map1Vertex3);
        }

        private ParametricCurve _Stretching_N_Curve = null;

        [System.ComponentModel.Browsable(false)]
        public ParametricCurve Stretching_N_Curve
        {
            get
            {
                if (_Stretching_N_Curve == null)
                {
                    // A quadratic bezier through the two end points, with the stretching point as
                    // its middle control point; the numbers are written into the expression with
                    // the invariant culture's format.
                    SymbolicVariable cc1 = SymbolicVariable.Parse(FormattableString.Invariant($"(1-t)^2*{Stretch_N_LeftPoint.X} + 2 * (1-t) * t * {Stretching_N_Point.Center.X} + t^2 * {Stretch_N_RightPoint.X}"));
                    SymbolicVariable cc2 = SymbolicVariable.Parse(FormattableString.Invariant($"(1-t)^2*{Stretch_N_LeftPoint.Y} + 2 * (1-t) * t * {Stretching_N_Point.Center.Y} + t^2 * {Stretch_N_RightPoint.Y}"));
                    SymbolicVariable cc3 = SymbolicVariable.Parse(FormattableString.Invariant($"(1-t)^2*{Stretch_N_LeftPoint.Z} + 2 * (1-t) * t * {Stretching_N_Point.Center.Z} + t^2 * {Stretch_N_RightPoint.Z}"));
                    _Stretching_N_Curve = new ParametricCurve(cc1, cc2, cc3);
                }
                return _Stretching_N_Curve;
            }
        }

        /// <summary>
        /// Percent-based like the N locations; 50 is the middle of side 0 or side 2.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public double Stretch_M_TopPointLocation
        {
            get { return _Stretch_M_TopPointLocation * 100; }
            set { _Stretch_M_TopPointLocation = value / 100; RePositionPoints(); }
        }

        [System.ComponentModel.Browsable(false)]
        public double Stretch_M_BottomPointLocation
        {
            get { return _Stretch_M_BottomPointLocation * 100; }
            set { _Stretch_M_BottomPointLocation = value / 100; RePositionPoints(); }
        }

        [System.ComponentModel.Browsable(false)]
        public GeneralVector Stretch_M_TopPoint => _Sides[0].ExecuteGeneralCurveEquation(_Stretch_M_TopPointLocation);

        [System.ComponentModel.Browsable(false)]
        public GeneralVector Stretch_M_BottomPoint => _Sides[2].ExecuteGeneralCurveEquation(_Stretch_M_BottomPointLocation);

        [System.ComponentModel.Browsable(false)]
        public Line Stretching_M_Line => new Line(Stretch_M_TopPoint, Stretch_M_BottomPoint);

        [System.ComponentModel.Browsable(false)]
        public bool ShowStretching_M_Function { get; set; }

        private SpacePoint _Stretching_M_Point = null;

        [System.ComponentModel.Browsable(false)]
        public SpacePoint Stretching_M_Point
        {
            get
            {
                // Like Stretching_N_Point, created once at the middle of the M line and kept
                // afterwards.
                if (_Stretching_M_Point == null)
                {
                    _Stretching_M_Point = new SpacePoint(Stretching_M_Line.Execute(0.5));
                    _Stretching_M_Point.PointSize = CornerPointSize;
                    _Stretching_M_Point.Owner = this;
                    _Stretching_M_Point.SurfaceMaterial = Materials.Gold;
                }
                return _Stretching_M_Point;
            }
        }

        /// <summary>
        /// Same evaluator drawing as the N curve, from the top point through the M stretching point
        /// to the bottom point.
        /// </summary>
        private void Render_M_StretchingFunction()
        {
            int nCur = 3;
            double[] ctrlpointsC_M = new double[nCur * 3];
            ctrlpointsC_M[0] = Stretch_M_TopPoint.X;
            ctrlpointsC_M[1] = Stretch_M_TopPoint.Y;
            ctrlpointsC_M[2] = Stretch_M_TopPoint.Z;
            ctrlpointsC_M[3] = Stretching_M_Point.Center.X;
            ctrlpointsC_M[4] = Stretching_M_Point.Center.Y;
            ctrlpointsC_M[5] = Stretching_M_Point.Center.Z;
            ctrlpointsC_M[6] = Stretch_M_BottomPoint.X;
            ctrlpointsC_M[7] = Stretch_M_BottomPoint.Y;
            ctrlpointsC_M[8] = Stretch_M_BottomPoint.Z;
            GL.Map1(MapTarget.Map1Vertex3, 0, 1, 3, nCur, ctrlpointsC_M);
            GL.Enable(EnableCap.Map1Vertex3);
            GL.MapGrid1(20, 0.0f, 1.0f);
            GL.EvalMesh1(MeshMode1.Line, 0, 20);
            GL.Disable(EnableCap.Map1Vertex3);
        }

        private ParametricCurve _Stretching_M_Curve = null;

        [System.ComponentModel.Browsable(false)]
        public ParametricCurve Stretching_M_Curve
        {
            get
            {
                // Same quadratic form as the N curve, from the top point at t = 0 to the bottom
                // point at t = 1; at t = 0.5 each coordinate is 0.25 of the top point plus 0.5 of
                // the stretching point plus 0.25 of the bottom point.
                if (_Stretching_M_Curve == null)
                {
                    SymbolicVariable cc1 = SymbolicVariable.Parse(FormattableString.Invariant($"(1-t)^2*{Stretch_M_TopPoint.X} + 2 * (1-t) * t * {Stretching_M_Point.Center.X} + t^2 * {Stretch_M_BottomPoint.X}"));
                    SymbolicVariable cc2 = SymbolicVariable.Parse(FormattableString.Invariant($"(1-t)^2*{Stretch_M_TopPoint.Y} + 2 * (1-t) * t * {Stretching_M_Point.Center.Y} + t^2 * {Stretch_M_BottomPoint.Y}"));
                    SymbolicVariable cc3 = SymbolicVariable.Parse(FormattableString.Invariant($"(1-t)^2*{Stretch_M_TopPoint.Z} + 2 * (1-t) * t * {Stretching_M_Point.Center.Z} + t^2 * {Stretch_M_BottomPoint.Z}"));

                    _Stretching_M_Curve = new ParametricCurve(cc1, cc2, cc3);
                }
                return _Stretching_M_Curve;
            }
        }

        /// <summary>
        /// Both double-stretching flags and both factors, which default to 1, reposition the mesh
        /// whenever their setters run; CopyStretchingFunctions writes the factors through the
        /// fields and so skips that.
        /// </summary>
        private bool _M_DoubleStretching = false;
        private bool _N_DoubleStretching = false;

        [Category("Grid Cells Stretching Function")]
        public bool M_DoubleStretching
        {
            get { return _M_DoubleStretching; }
            set { _M_DoubleStretching = value; RePositionPoints(); }
        }

        [Category("Grid Cells Stretching Function")]
        public bool N_DoubleStretching
        {
            get { return _N_DoubleStretching; }
            set { _N_DoubleStretching = value; RePositionPoints(); }
        }

        private double _MFactor = 1;

        [Category("Grid Cells Stretching Function")]
        public double MFactor
        {
            get { return _MFactor; }
            set { _MFactor = value; RePositionPoints(); }
        }

        private double _NFactor = 1;

        [Category("Grid Cells Stretching Function")]
        public double NFactor
        {
            get { return _NFactor; }
            set { _NFactor = value; RePositionPoints(); }
        }

        #endregion

        /// <summary>
        ///     Dispose graphic cache and opengl lists
        /// </summary>
        public override void GraphicDispose()
        {
            // Disposes the grid and drops it, then calls RemoveOwner with this cell on each corner
            // and side before the base disposal runs.
            if(_InnerQuadGrid != null)
            {
                _InnerQuadGrid.GraphicDispose();
                _InnerQuadGrid = null;
            }
            _Corners[0].RemoveOwner(this);
            _Corners[1].RemoveOwner(this);
            _Corners[2].RemoveOwner(this);
            _Corners[3].RemoveOwner(this);

            _Sides[0].RemoveOwner(this);
            _Sides[1].RemoveOwner(this);
            _Sides[2].RemoveOwner(this);
            _Sides[3].RemoveOwner(this);

            base.GraphicDispose();
        }

        internal override void SnapPointOn(Mouse3DArgs m3p, bool tangent, bool start_end, bool mid, bool grid, bool intersection)
        {
            // Only the start/end option is handled: the corner nearest the mouse's base-grid point
            // by Cartesian distance becomes SnappedPoint, which OpenGLRender then draws; the other
            // options are not used here.
            if (start_end)
            {
                List<Tuple<Model, double>> mod = new List<Tuple<Model, double>>();
                foreach (SpacePoint co in CornerPoints) mod.Add(new Tuple<Model, double>(co, (m3p.BaseGrid_Point - co.Center).CartesianLength));
                mod.Sort((x, y) => x.Item2.CompareTo(y.Item2));
                SnappedPoint = (SpacePoint)mod.First().Item1;
            }
        }

        public override long NodesCount
        {
            get
            {
                // Counted from the grid on every read, so a grid must exist; CellsCount below
                // works the same way.
                return InnerGrid.GetGridPoints().Length;
            }
        }

        public override long CellsCount
        {
            get
            {
                return InnerGrid.GetQuadrilateralCells().Length;
            }
        }

        private double? _AverageAspectRatio;

        public override double AverageAspectRatio
        {
            get
            {
                // Mean aspect ratio over all grid quads, recomputed on every read, with the field
                // keeping only the last value. Example: ratios 1, 2 and 3 average to 2; with no
                // quads the division is 0/0 and gives NaN.
                QuadrilateralCellElement[] quads = InnerGrid.GetQuadrilateralCells();
                double sts = quads.Sum(x => x.AspectRatio);
                double avg = sts / quads.Length;
                _AverageAspectRatio = avg;
                return _AverageAspectRatio.Value;
            }
        }

        private double? _AverageSkewness;     

        public override double AverageSkewness
        {
            get
            {
                // Mean skewness computed the same way as the aspect ratio above.
                QuadrilateralCellElement[] quads = InnerGrid.GetQuadrilateralCells();
                double sts = quads.Sum(x => x.Skewness);
                double avg = sts / quads.Length;
                _AverageSkewness = avg;
                return _AverageSkewness.Value;
            }
        }

        public bool ReplaceGridPoint(SpacePoint originalPoint, SpacePoint newPoint)
        {
            // Returns false without a grid, else whatever the grid reports for the replacement.
            if (_InnerQuadGrid == null)
                return false;
            return _InnerQuadGrid.ReplaceGridPoint(originalPoint, newPoint);
        }
    }
}
