#region Notes
//If point used as Centroid(which used to create this circle).
// you can move this circle by moving it's centroid(center).

//Circle can only be moved by center and streched by radius.

//any circle has two point that can be used in calculations. The first one is center, which can be used as itself for revolution and translation
// the second one is point on arc that can be used in stretching the circle
#endregion

using System;
using OpenTK.Graphics;
using System.Collections.Generic;
using SymbolicAlgebra;
using OpenTK.Graphics.OpenGL;
using Geometry;
using System.Linq;
using System.Globalization;
using System.Text;
using FantasticMesh.Modeling.Meshing;
using S = System.Math;
using System.ComponentModel;

namespace FantasticMesh.Modeling
{
    /// <summary>
    /// A circle model defined by two control points: _Centroid is its center and _RadiusPoint lies
    /// on its rim. The rim vertices come from revolving the radius point around NormalAxis, so
    /// moving the centroid translates the whole circle and moving the radius point changes its size
    /// and where the ring starts. Derived data (the vertex ring and four symbolic equations) is
    /// cached, and OnClearCache drops it whenever a control point moves.
    /// </summary>
    public class SpaceCircle : Model, I1DTopology, ICurve, IMovableBody,IGriddable
    {
        /// <summary>
        /// Rim control point. Its offset from _Centroid is RadiusVector, so its distance from the
        /// centroid is Radius, and its position is the starting point of every revolution that
        /// builds the rim.
        /// </summary>
        private SpacePoint _RadiusPoint;

        /// <summary>
        /// Number of vertices generated around the rim by CalculateCirclePoints.
        /// </summary>
        private int _Segments;

        private SpacePoint _Centroid;
        public int Segments
        {
            get
            {
                return _Segments;
            }

            // Changing the count only nulls the vertex ring, so the next CirclePoints read
            // rebuilds it. The symbolic equations are kept because they depend on Radius alone.
            set
            {
                _Segments = value;
                _CirclePoints = null;
            }
        }

        /// <summary>
        /// Cached rim vertices. Null means stale; the CirclePoints getter rebuilds the list on
        /// demand.
        /// </summary>
        private List<GeneralVector> _CirclePoints = null;

        /// <summary>
        /// Radius point position from the previous update. OnSubModelChanged measures the other
        /// owned points' angles against this baseline to place them relative to the new radius
        /// point, then stores the new position here.
        /// </summary>
        private GeneralVector _LastRadius;

        public SpacePoint Centroid
        {
            get
            {

                return _Centroid;
            }
        }

        /// <summary>
        /// Leaves both control points null. Copy assigns them right after construction, and most
        /// members read them, so this instance is not usable until they are set.
        /// </summary>
        public SpaceCircle()
        {
            SurfaceMaterial = Materials.Pewter;
        }

        /// <summary>
        /// The given point becomes the owned, ruby-coloured centroid. The radius point starts as a
        /// clone of it, so Radius is zero until the radius point is moved away.
        /// </summary>
        public SpaceCircle(SpacePoint center, int segments)
        {
            _Centroid = center;

            Center = _Centroid.Center;
            _Centroid.Owner = this;
            _Centroid.SurfaceMaterial = Materials.Ruby;
            _Centroid.PointSize = 4;

            // Cloning the center makes the initial radius vector zero.
            _RadiusPoint = center.Clone();
            _RadiusPoint.Owner = this;
            _Segments = segments;
        }

        /// <summary>
        /// Same setup as the other constructor, but the identity comes from the caller through
        /// base(id). This overload does not set an owner on the cloned radius point.
        /// </summary>
        public SpaceCircle(Guid id, SpacePoint center, int segments) : base(id)
        {
            _Centroid = center;

            Center = _Centroid.Center;
            _Centroid.Owner = this;
            _Centroid.SurfaceMaterial = Materials.Ruby;
            _Centroid.PointSize = 4;

            _RadiusPoint = center.Clone();

            _Segments = segments;
        }
        
        /// <summary>
        /// Clears every cached value that depends on the radius point or Radius: the vertex ring
        /// and the x, y, dx and dy equations. The lazy getters rebuild each of them on next use.
        /// </summary>
        protected override void OnClearCache()
        {
            _CirclePoints = null;
            _dxEquation = null;
            _dyEquation = null;
            _xEquation = null;
            _yEquation = null;
        }

        /// <summary>
        /// When interactive modeling ends, the current radius point becomes the rotation baseline
        /// for the next OnSubModelChanged, and the vertex ring is forced to rebuild.
        /// </summary>
        protected override void AfterModelingEnd()
        {
            _LastRadius = _RadiusPoint.Center;
            _CirclePoints = null;
        }

        /// <summary>
        /// An external center change is written into the centroid and then handled exactly like a
        /// drag of the centroid. The radius point, owned points and grid therefore follow by the
        /// same offset.
        /// </summary>
        public override void OnCenterChange(Geometry.GeneralVector newCenter, Geometry.GeneralVector oldCenter)
        {
            _Centroid.Center = newCenter;
            OnSubModelChanged(_Centroid);
        }

        /// <summary>
        /// Reacts to a change in an owned model and has three cases. A moved radius point rotates
        /// the other owned points to keep their angles. A moved centroid translates everything by
        /// the same offset. Any other model is detached from this circle.
        /// </summary>
        internal override void OnSubModelChanged(Model m)
        {
            if (m.Id.Equals(_RadiusPoint.Id))
            {
                ClearCache();

                // The other owned points, excluding both control points, for example intersection
                // points shared with other curves. The query is deferred, so each foreach below
                // evaluates it again.
                IEnumerable<SpacePoint> spsm = MyModels.Where(sp => sp is SpacePoint && sp != RadiusPoint && sp != _Centroid).Select(sp => (SpacePoint)sp);

                foreach (SpacePoint sp in spsm)
                {

                    Line head = new Line(Center, sp.Center);


                    Line tail = new Line(Center, _LastRadius);


                    // Acos of the cosine gives only an unsigned angle in 0..π between the point's
                    // direction and the old radius direction. The cross-product test below
                    // restores the side.
                    Angle revAngle = (Angle)Math.Acos(head.LineVector.Normalized().CosineAngle(tail.LineVector.Normalized()));

                    GeneralVector crossProduct = head.LineVector.CrossProduct(tail.LineVector);

                    // The cross product points along or against the normal depending on which way
                    // round the point lies from the old radius. A negative cosine means it points
                    // against the normal.
                    double cosOfAngle = crossProduct.CosineAngle(NormalAxis.Vector);

                    // Each point is revolved from the new radius point by the angle it had from
                    // the old one, keeping its angular offset. A point 90° from the old radius
                    // point ends 90° from the new one, on the side chosen by the sign test.
                    if (cosOfAngle < 0)
                        sp.Center = NormalAxis.Revolve(_RadiusPoint.Center, revAngle);
                    else
                        sp.Center = NormalAxis.Revolve(_RadiusPoint.Center, -revAngle);


                }

                // Owners are notified in a second pass, after every owned point already has its
                // new position.
                foreach (SpacePoint p in spsm)
                    p.NotifyChangesToOwners(this);

                // Sets the new baseline, so the next radius move is measured from here rather than
                // from the first position.
                _LastRadius = _RadiusPoint.Center;

                ModelsPool.ClearAssociations(this);
            }

            else if (m.Id.Equals(_Centroid.Id))
            {
                // Offset from the previous center to the new centroid. Applying it to the radius
                // point, the owned points and the grid translates the circle rigidly. Example:
                // centroid moved from (0,0,0) to (2,1,0) gives moveVect (2,1,0); a radius point at
                // (5,0,0) goes to (7,1,0) and Radius stays 5.
                GeneralVector moveVect = _Centroid.Center - OldCenter;
                _RadiusPoint.Center += moveVect;
                Center = _Centroid.Center;
                ClearCache();
                RadiusPoint.NotifyChangesToOwners(this);
                Centroid.NotifyChangesToOwners(this);

                var subModels = MyModels.Where(sp => sp is SpacePoint && sp != RadiusPoint && sp != _Centroid)
                    .Select(sp => (SpacePoint)sp);

                // Owned points are shifted first and notified in a separate loop, so every owner
                // sees the final positions.
                foreach (var subM in subModels)
                    subM.Center += moveVect;

                foreach (var subM in subModels)
                    subM.NotifyChangesToOwners(this);

                // Only a MorphedQuadGroup grid is translated with the circle; a grid of any other
                // type is left where it is.
                if (AttachedGrid is MorphedQuadGroup)
                {
                    MorphedQuadGroup g = (MorphedQuadGroup)AttachedGrid;
                    g.Translate(moveVect);
                }
                AfterCenterChanged();
                ModelsPool.ClearAssociations(this);
            }
            else
            {
                // A change from a model that is neither control point removes this circle from
                // that model's owners.
                m.RemoveOwner(this);
            }

        }

        /// <summary>
        /// Colour-pick pass. The ring is drawn as a line loop 6 pixels wide so it is easier to hit,
        /// then the width is reset to 1. A MorphedQuadGroup grid is drawn into the pick buffer too.
        /// </summary>
        public override void RenderForColorPick()
        {
            GL.LineWidth(6);
            GL.Begin(PrimitiveType.LineLoop);
            foreach (var p in CirclePoints)
            {
                GL.Vertex3(p.X1,p.X2,p.X3);
            }
            GL.End();
            GL.LineWidth(1);

            if(AttachedGrid is MorphedQuadGroup)
            {
                AttachedGrid.RenderForColorPick();
            }
        }

        public override void DrawEditControls(bool selection = false)
        {
            
			// In selection mode, each control point is drawn in its own SelectionColorID so a
			// picked colour maps back to that point. Otherwise the points are rendered normally,
			// plus a long line from Center along the normal to show the axis direction.
			if (selection)
			{
                GL.Color4(_Centroid.SelectionColorID.ToByteArray());
                _Centroid.RenderForColorPick();
                GL.Color4(RadiusPoint.SelectionColorID.ToByteArray());
                RadiusPoint.RenderForColorPick();
            }
			else
			{
                Material.Red_Rubber.ApplyMaterial(MaterialFace.FrontAndBack);
                _Centroid.OpenGLRender();
				RadiusPoint.OpenGLRender();
                GeneralVector p2 = Center + NormalAxis.Vector.Extend(10000);
                GL.Begin(PrimitiveType.Lines);
                GL.Vertex3(Center.X, Center.Y, Center.Z);
                GL.Vertex3(p2.X, p2.Y, p2.Z);
                GL.End();
            }            
		}


        double LastRadius;

        /// <summary>
        /// Recomputed on every read from the length of RadiusVector. Example: centroid (1,1,0) and
        /// radius point (4,5,0) give vector (3,4,0) and radius 5.
        /// </summary>
        public double Radius
        {
            get
            {
                LastRadius = RadiusVector.CartesianLength;

                return LastRadius;
            }
        }

        public double Diamater
        {
            get
            {
                return Radius * 2;
            }
        }
        
        /// <summary>
        /// Vector from the centroid to the radius point. Its direction is the zero angle for
        /// ExecuteGeneralCurveEquation and for the snap angle in SnapPointOn.
        /// </summary>
        [Browsable(false)]
        public GeneralVector RadiusVector
        {
            get
            {
                return RadiusPoint.Center - _Centroid.Center;
            }
        }

        /// <summary>
        /// Fills the cache by asking NormalAxis to revolve the radius point through a full turn in
        /// Segments steps. The ring therefore starts at the radius point and lies in the plane
        /// normal to the axis.
        /// </summary>
        private void CalculateCirclePoints()
        {
            _CirclePoints = new List<GeneralVector>(Segments);

            double da = Math.PI * 2 / Segments;

            Axis ax = NormalAxis;

            GeneralVector[] cp = ax.Revolve(RadiusPoint.Center, Math.PI * 2, Segments);

            _CirclePoints.AddRange(cp);
        }

        /// <summary>
        /// Built lazily. It is null again after any ClearCache, a Segments change,
        /// AfterModelingEnd, or each render while modeling.
        /// </summary>
        [Browsable(false)]
        public List<GeneralVector> CirclePoints
        {
            get
            {
                if (_CirclePoints == null)
                    CalculateCirclePoints();

                return _CirclePoints;

            }
        }

        /// <summary>
        /// While modeling, the cache is dropped every frame so the ring follows control points as
        /// they are dragged, and both handles are drawn. Then the rim is drawn as points or a line
        /// loop, widened while under the mouse, followed by any snapped point.
        /// </summary>
        public override void OpenGLRender()
        {
            if (Modeling)
            {
                _CirclePoints = null;
                _Centroid.OpenGLRender();
                RadiusPoint.OpenGLRender();
                
            }

            if (UnderMouse)
                GL.LineWidth(MouseLineWidth);

            if (Representation == Representation.Points)
                GL.Begin(PrimitiveType.Points);
            else
                GL.Begin(PrimitiveType.LineLoop);

            foreach (GeneralVector p in CirclePoints)
            {
                GL.Vertex3(p.X1, p.X2, p.X3);
            }

            GL.End();

            if (UnderMouse)
                GL.LineWidth(1.0f);

            if (SnappedPoint != null)
            {
                SnappedPoint.SnapRender();
            }
        }
        
        /// <summary>
        /// The two editable handles, yielded in a fixed order: centroid first, then the radius
        /// point.
        /// </summary>
        public override IEnumerable<Model> GetEditControlsEnumerator()
        {
            yield return _Centroid;
            yield return RadiusPoint;
        }
       
        /// <summary>
        /// Replaces whichever control point equals sourcePoint with targetPoint and moves ownership
        /// to this circle. Replacing the centroid also resets Center. Replacing the radius point
        /// goes through the RadiusPoint setter, which restyles it and resets the rotation baseline.
        /// Neither branch clears the vertex cache.
        /// </summary>
        internal override void ReplaceControlPoint(SpacePoint sourcePoint, SpacePoint targetPoint)
		{
            if (sourcePoint.Equals(_Centroid))
            {
                _Centroid.RemoveOwner(this);
                targetPoint.Owner = this;
                _Centroid = targetPoint;
                Center = _Centroid.Center;
            }
            if (sourcePoint.Equals(RadiusPoint))
            {
                RadiusPoint.RemoveOwner(this);
                targetPoint.Owner = this;
                RadiusPoint = targetPoint;
            }
        }

        /// <summary>
        /// Exposes the same cached vertex list used for rendering as the one-dimensional point set.
        /// </summary>
        [Browsable(false)]
        public ICollection<GeneralVector> OneDimensionPoints
        {
            get
            {
                return CirclePoints;
            }
        }
       
        /// <summary>
        /// The closed-form equation is not offered. Callers evaluate the curve through
        /// ExecuteGeneralCurveEquation instead.
        /// </summary>
        public Func<double, GeneralVector> GetCurveEquation()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Maps u in [0,1] to a rim point by revolving the radius point by u·2π around the normal
        /// axis. u=0 returns the radius point's position and u=0.25 a quarter turn from it.
        /// SnapPointOn passes negative u to turn the other way.
        /// </summary>
        public GeneralVector ExecuteGeneralCurveEquation(double u)
        {
            double totalDegree = Math.PI * 2;

            double gdegree = u * totalDegree;

            Axis ax = NormalAxis;

            return ax.Revolve(RadiusPoint.Center,gdegree);
        }

        /// <summary>
        /// x(u) = Radius·Cos(u), about the origin and in a fixed XY frame. Radius is captured when
        /// the equation is first built, so a radius change only shows after ClearCache, which the
        /// radius-point branch of OnSubModelChanged calls.
        /// </summary>
        SymbolicVariable _xEquation = null;

        private SymbolicVariable xEquation
        {
            get
            {
                if (_xEquation == null)
                    _xEquation = Radius * SymbolicVariable.Parse("Cos(u)");


                return _xEquation;
            }
        }

        /// <summary>
        /// y(u) = Radius·Sin(u), captured and invalidated the same way as xEquation.
        /// </summary>
        SymbolicVariable _yEquation = null;

        private SymbolicVariable yEquation
        {
            get
            {
                if (_yEquation == null)
                    _yEquation = Radius * SymbolicVariable.Parse("Sin(u)");

                return _yEquation;
            }
        }

        SymbolicVariable _dxEquation = null;

        /// <summary>
        /// Symbolic derivative of xEquation with respect to u, that is −Radius·Sin(u), built on
        /// first use.
        /// </summary>
        private SymbolicVariable dxEquation
        {
            get
            {
                if (_dxEquation == null)
                    _dxEquation = xEquation.Differentiate("u");


                return _dxEquation;
            }
        }

        SymbolicVariable _dyEquation = null;

        /// <summary>
        /// Symbolic derivative of yEquation with respect to u, that is Radius·Cos(u).
        /// </summary>
        private SymbolicVariable dyEquation
        {
            get
            {
                if (_dyEquation == null)
                    _dyEquation = yEquation.Differentiate("u");

                return _dyEquation;
            }
        }

        /// <summary>
        /// Scales u in [0,1] to an angle in radians and evaluates both derivatives there. The
        /// result stays in the fixed XY frame and is not rotated by NormalAxis. Example: u=0 gives
        /// angle 0 and tangent (0, Radius, 0).
        /// </summary>
        public GeneralVector Tangent(double u)
        {
            double totalDegree = Math.PI * 2;

            double gdegree = u * totalDegree;


            return GeneralVector.Cartesian(dxEquation.Execute(gdegree), dyEquation.Execute(gdegree), 0);
        }

        /// <summary>
        /// Builds the tangent line y = mt·x + cn at rim angle `angle` in the XY plane. The radius
        /// slope m is inverted and negated to get the tangent slope, and cn makes the line pass
        /// through the rim point. Example: center at origin, radius 1, angle π/4 gives p
        /// (0.707,0.707), m 1, mt −1, cn 1.414. Numbers use the invariant culture so the parser
        /// always sees a dot.
        /// </summary>
        public SymbolicVariable LineTangent(double angle)
        {
            GeneralVector p = CircumPoint(angle);
            GeneralVector dv = p - _Centroid.Center;
            // At angle 0 or π the radius is horizontal, so m is zero and mt infinite.
            // FindBezierBetween treats those two angles separately.
            double m = dv.X2 / dv.X1;
            double mt = -1 * (1 / m);
            double cn = p.X2 - mt * p.X1;
            string equ = string.Format("{0}*x+{1} ", mt.ToString(CultureInfo.InvariantCulture), cn.ToString(CultureInfo.InvariantCulture));
            SymbolicVariable sv = SymbolicVariable.Parse(equ);
            
            return sv;
        }

        /// <summary>
        /// Evaluates the tangent line at the given x and returns a new point with z = 0.
        /// </summary>
        public SpacePoint LineTangentPoint(double angle, double x)
        {
            SymbolicVariable stan = LineTangent(angle);
            return new SpacePoint(GeneralVector.Cartesian(x, stan.Execute(x), 0));
        }

        public GeneralVector Normal(double u)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Shows the circle's normal as a line from Center along UpVector.
        /// </summary>
        public override void NormalsRender()
        {
            SpaceLine l = new SpaceLine(Center, UpVector);
            l.OpenGLRender();
        }

        public ICurve[] GetEnclosedCurves()
        {
            return null;
        }

        public bool IsStrip
        {
            get
            {
                return false;
            }
        }

        public bool IsClosed
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Builds one rectangular MorphedQuad inscribed in the circle, with corners at ±45° and
        /// ±135° in the drawing plane's local XY. The inner edge points are then pushed outward by
        /// beta = 4/3·(√2−1) ≈ 0.5523 so each side follows a quarter arc. Example: radius 10 gives
        /// dx = dy ≈ 7.071 and a push of 0.5523·10·0.7071 ≈ 3.905 per axis.
        /// </summary>
        public override MorphedQuad GetQuadCell()
        {
            double radius = Radius;
            // The center is taken into the drawing plane's local XY, so a circle on a tilted plane
            // is laid out flat here and mapped back at the end.
            GeneralVector inplaneCenter = DrawingPlane.SourceXyPlanePoint(_Centroid.Center);
            double beta = (4.0 / 3) * (Math.Sqrt(2) - 1);
            GeneralVector[] xc = new GeneralVector[4];
            double dx = radius * Math.Cos(Math.PI / 4);
            double dy = radius * Math.Sin(Math.PI / 4);
            xc[0] = GeneralVector.Cartesian(inplaneCenter.X1 - dx, inplaneCenter.X2 + dy, inplaneCenter.X3);
            xc[1] = GeneralVector.Cartesian(inplaneCenter.X1 + dx, inplaneCenter.X2 + dy, inplaneCenter.X3);
            xc[2] = GeneralVector.Cartesian(inplaneCenter.X1 + dx, inplaneCenter.X2 - dy, inplaneCenter.X3);
            xc[3] = GeneralVector.Cartesian(inplaneCenter.X1 - dx, inplaneCenter.X2 - dy, inplaneCenter.X3);

            MorphedQuad circleCell = MorphedQuad.MakeRectangularCell(xc[0], xc[2]);
            double angle = Math.PI / 4;

            // Each [i][1] and [i][2] point starts beside a corner and is moved along the cell side
            // and outward by beta·r·sin45 and beta·r·cos45. The sign pairs differ per side so
            // every side bulges away from the center.
            circleCell[0][1].Center.X1 = xc[0].X1 + beta * radius * Math.Sin(angle);
            circleCell[0][1].Center.X2 = xc[0].X2 + beta * radius * Math.Cos(angle);

            circleCell[0][2].Center.X1 = xc[1].X1 - beta * radius * Math.Sin(angle);
            circleCell[0][2].Center.X2 = xc[1].X2 + beta * radius * Math.Cos(angle);

            circleCell[1][1].Center.X1 = xc[1].X1 + beta * radius * Math.Sin(angle);
            circleCell[1][1].Center.X2 = xc[1].X2 - beta * radius * Math.Cos(angle);

            circleCell[1][2].Center.X1 = xc[2].X1 + beta * radius * Math.Sin(angle);
            circleCell[1][2].Center.X2 = xc[2].X2 + beta * radius * Math.Cos(angle);

            circleCell[2][2].Center.X1 = xc[2].X1 - beta * radius * Math.Sin(angle);
            circleCell[2][2].Center.X2 = xc[2].X2 - beta * radius * Math.Cos(angle);

            circleCell[2][1].Center.X1 = xc[3].X1 + beta * radius * Math.Sin(angle);
            circleCell[2][1].Center.X2 = xc[3].X2 - beta * radius * Math.Cos(angle);

            circleCell[3][2].Center.X1 = xc[3].X1 - beta * radius * Math.Sin(angle);
            circleCell[3][2].Center.X2 = xc[3].X2 + beta * radius * Math.Cos(angle);

            circleCell[3][1].Center.X1 = xc[0].X1 - beta * radius * Math.Sin(angle);
            circleCell[3][1].Center.X2 = xc[0].X2 - beta * radius * Math.Cos(angle);

            // Corners and inner points are mapped from local XY back onto the plane. Only X and Y
            // are passed, so the local Z of the center is not carried over.
            circleCell.Corners[0].Center = DrawingPlane.TargetPlanePoint(circleCell.Corners[0].Center.X, circleCell.Corners[0].Center.Y);
            circleCell.Corners[1].Center = DrawingPlane.TargetPlanePoint(circleCell.Corners[1].Center.X, circleCell.Corners[1].Center.Y);
            circleCell.Corners[2].Center = DrawingPlane.TargetPlanePoint(circleCell.Corners[2].Center.X, circleCell.Corners[2].Center.Y);
            circleCell.Corners[3].Center = DrawingPlane.TargetPlanePoint(circleCell.Corners[3].Center.X, circleCell.Corners[3].Center.Y);


          for (int i = 0; i < 4; i++)
            {
                circleCell[i][1].Center = DrawingPlane.TargetPlanePoint(circleCell[i][1].Center.X, circleCell[i][1].Center.Y);
               circleCell[i][2].Center = DrawingPlane.TargetPlanePoint(circleCell[i][2].Center.X, circleCell[i][2].Center.Y);
                
            }


            // The four elements indexed 0 to 3 get the cell as their owner before the cell is
            // returned.
            circleCell[0].Owner = circleCell;
            circleCell[1].Owner = circleCell;
            circleCell[2].Owner = circleCell;
            circleCell[3].Owner = circleCell;

            return circleCell;
        }

        public SpacePoint RadiusPoint
        {
            get
            {
                return _RadiusPoint;
            }

            // Restyles the new point, makes this circle its owner and resets _LastRadius. The next
            // rotation is therefore measured from this point. The vertex cache is not cleared
            // here.
            set
            {
                _RadiusPoint = value;
                _RadiusPoint.PointSize = 4;
                _RadiusPoint.SurfaceMaterial = Materials.Polished_Bronze;
                _RadiusPoint.Owner = this;

                _LastRadius = _RadiusPoint.Center;
            }
        }

        /// <summary>
        /// Intersection points found by the most recent non-grid snap. The list is cleared at the
        /// start of each one.
        /// </summary>
        List<SpacePoint> IntersectedPoints = new List<SpacePoint>();

        /// <summary>
        /// Grid snapping picks the outer grid point nearest the mouse's base-grid point. Otherwise
        /// it collects XY intersections with the lines, line strips and circles in the viewport,
        /// computes the rim point in the mouse's direction, and snaps according to the flags. The
        /// mid flag wins over the others.
        /// </summary>
        internal override void SnapPointOn(Mouse3DArgs m3p, bool tangent, bool start_end, bool mid, bool grid, bool intersection)
        {
            GeneralVector[] lineIntersections = null;
            GeneralVector[] stripIntersections = null;
            GeneralVector[] circleIntersections = null;

            if (grid && AttachedGrid != null)
            {
                MorphedQuadGroup qag = AttachedGrid as MorphedQuadGroup;
                if (qag != null)
                {
                    List<Tuple<Model, double>> snapedPoints = new List<Tuple<Model, double>>();
                    SpacePoint[] sps = qag.GetOuterPoints();
                    if (sps.Length != 0)
                    {
                        // Pairs every outer grid point with its distance to the mouse. Sorting
                        // ascending puts the nearest first; an empty array leaves SnappedPoint
                        // unchanged.
                        foreach (var sp in sps)
                            snapedPoints.Add(new Tuple<Model, double>(sp, (m3p.BaseGrid_Point - sp.Center).CartesianLength));
                        snapedPoints.Sort((x, y) => x.Item2.CompareTo(y.Item2));
                        SnappedPoint = (SpacePoint)snapedPoints.First().Item1;
                    }
                }
            }
            else
            {

                // With no non-grid flag set there is nothing to snap, and the previous
                // SnappedPoint is kept.
                if (!(tangent || start_end || mid || intersection))
                    return;

                IntersectedPoints.Clear();

                if (intersection)
                {
                    // Intersections are computed on an XY projection built from Center.X, Center.Y
                    // and Radius, so Z and the plane's orientation are ignored.
                    Circle cir1 = new Circle(Center.X, Center.Y, Radius);

                    // Keeps only the intersections the line reports as containing. If the pool
                    // already holds the same number of shared points, those are reused so repeated
                    // snaps do not pile up new points. Otherwise the old shared points are cleared
                    // and new ones, owned by both models, are registered.
                    Action<SpaceLine, GeneralVector[]> furi = (sline, pps) =>
                    {
                        List<GeneralVector> ipoints = new List<GeneralVector>();
                        for (int i = 0; i < pps.Length; i++)
                        {
                            if (sline.Line.ContainsPoint(pps[i]))
                                ipoints.Add(pps[i]);
                        }

                        ModelsPool mp = new ModelsPool(this, sline);

                        var shared = mp.VectorSharedModels<SpacePoint>();

                        // When both counts are zero, both branches run and add nothing. When
                        // counts differ, the points are recreated, and the second test then fails
                        // because shared still holds the old length.
                        if (shared.Length == 0 || shared.Length != ipoints.Count)
                        {
                            if (shared.Length != 0)
                                mp.ClearSharedModels();

                            foreach (GeneralVector gv in ipoints)
                            {
                                SpacePoint sp = new SpacePoint(gv);
                                sp.Owner = this;
                                sp.Owner = sline;
                                IntersectedPoints.Add(sp);

                                mp.AddSharedModel(sp);
                            }
                        }
                        if (ipoints.Count == shared.Length)
                        {
                            for (int i = 0; i < ipoints.Count; i++)
                            {
                                IntersectedPoints.Add(shared[i]);
                            }

                        }

                    };

                    foreach (Model m in ViewportModels)
                    {
                        SpaceLine m_bkup = m as SpaceLine;

                        if (m_bkup != null)
                        {
                            if (cir1.XyIntersect(m_bkup.Line, ref lineIntersections) > 0)
                            {
                                furi(m_bkup, lineIntersections);
                            }
                        }

                        SpaceLineStrips m_bks = m as SpaceLineStrips;
                        if (m_bks != null)
                        {
                            foreach (var sline in m_bks.Lines)
                            {
                                if (cir1.XyIntersect(sline.Line, ref stripIntersections) > 0)
                                {
                                    furi(sline, stripIntersections);
                                }
                            }
                        }

                        SpaceCircle m_bkc = m as SpaceCircle;
                        if (m_bkc != null)
                        {
                            Circle cir2 = new Circle(m_bkc.Center.X, m_bkc.Center.Y, m_bkc.Radius);

                            if(cir2.XyIntersect(cir1, ref circleIntersections) > 0)
                            {
                                ModelsPool mp = new ModelsPool(this, m_bkc);

                                var shared = mp.VectorSharedModels<SpacePoint>();

                                // Circle-circle intersections follow the same reuse rule, except
                                // the pool is cleared unconditionally before new points are made.
                                if (shared.Length == 0 || shared.Length != circleIntersections.Length)
                                {
                                    mp.ClearSharedModels();
                                    foreach (GeneralVector gv in circleIntersections)
                                    {
                                        SpacePoint sp = new SpacePoint(gv);
                                        sp.Owner = this;
                                        sp.Owner = m_bkc;
                                        IntersectedPoints.Add(sp);

                                        mp.AddSharedModel(sp);
                                    }
                                }
                                else
                                {
                                    for (int i = 0; i < circleIntersections.Length; i++)
                                    {
                                        IntersectedPoints.Add(shared[i]);
                                    }
                                }
                                    
                            }
                        }
                    }

                }

                // p is where the mouse ray from NearPoint to FarPoint meets the drawing plane. Its
                // unsigned angle from the radius vector is turned into a fraction of a full turn.
                // Example: a mouse direction 90° from the radius point gives π/2 and gdegree 0.25.
                GeneralVector p = DrawingPlane.LineIntersectionVector(m3p.NearPoint,m3p.FarPoint);
                Line mouseLine = new Line(_Centroid.Center, p);
                GeneralVector _mouseLineVector = mouseLine.NormalizedLineVector;
                double cosOfAngle = _mouseLineVector.CosineAngle(RadiusVector.Normalized());
                // From here cosOfAngle holds the angle in radians, not a cosine.
                cosOfAngle = Math.Acos(cosOfAngle);

                SnappedPoint = null;

                double totalDegree = Math.PI * 2;

                double gdegree = cosOfAngle / totalDegree;
                _mouseLineVector = mouseLine.NormalizedLineVector;
                GeneralVector cros = _mouseLineVector.CrossProduct(RadiusVector.Normalized());
                _mouseLineVector = NormalAxis.Vector;
                // The sign of the dot product of the cross product with the normal tells which way
                // to revolve, so the rim point lands on the mouse's side.
                double rotDirection = _mouseLineVector.DotProduct(cros);
                GeneralVector point;
                if (rotDirection < 0)
                    point = ExecuteGeneralCurveEquation(gdegree);
                else
                    point = ExecuteGeneralCurveEquation(-gdegree);


                // Intersection points are highlighted and gathered so the nearest one to the
                // mouse's plane point can be found; it is null when there are none.
                PointsField foundPoints = new PointsField();

                foreach(SpacePoint sp in IntersectedPoints)
                {
                    sp.PointColor = System.Drawing.Color.YellowGreen;
                    foundPoints.Add(sp);
                }

                SpacePoint nearest = foundPoints.NearestTo(p);

                // In tangent mode an intersection wins only if it lies within 10% of the
                // circumference from the rim point. Example: radius 10 gives Length ≈ 62.83; an
                // intersection 5 away gives ratio ≈ 7.96 and is chosen. With no intersections
                // ratio stays 100 and the rim point is used.
                if (tangent)
                {
                    double ratio = 100;
                    if (nearest != null)
                    {
                        _mouseLineVector = point - nearest.Center;
                        double d = _mouseLineVector.Length;

                        ratio = (d / Length) * 100;
                    }

                    if (ratio < 10)
                    {
                        SnappedPoint = nearest;
                    }
                    else
                    {
                        SnappedPoint = new SpacePoint(point);
                    }
                }
                else
                {
                    // Without tangent mode only an intersection can be snapped to, so SnappedPoint
                    // is null when there are none.
                    SnappedPoint = nearest;
                }

                // Mid overrides every earlier choice and snaps to the centroid.
                if (mid)
                {
                    SnappedPoint = _Centroid;
                }
                
            }
        }

        /// <summary>
        /// Rim point at theta radians, measured from +X in a fixed XY frame with no Z offset. It
        /// ignores NormalAxis and the radius point direction, unlike ExecuteGeneralCurveEquation.
        /// Example: radius 5 and theta π/2 give centroid + (0,5,0).
        /// </summary>
        public GeneralVector CircumPoint(double theta)
        {
            double x = Math.Cos(theta) * Radius;
            double y = Math.Sin(theta) * Radius;


            GeneralVector v = _Centroid.Center + GeneralVector.Cartesian(x, y, 0);

            return v;
        }

        public SpacePoint CirclePoint(double theta)
        {
            return new SpacePoint(CircumPoint(theta));
        }

        /// <summary>
        /// Unsigned angle in 0..π between the directions from the centroid to the two points, so
        /// clockwise and counter-clockwise are not told apart. Example: points at 0° and 270° give
        /// π/2.
        /// </summary>
        public double AngleBetweenTwoPoints(GeneralVector p1, GeneralVector p2)
        {
            Line l = new Line(_Centroid.Center, p1);
            Line r = new Line(_Centroid.Center, p2);

            double zr;

            zr = l.LineVector.Normalized().CosineAngle(r.LineVector.Normalized());

            zr = Math.Acos(zr);

            return zr;
        }

        /// <summary>
        /// Finds a cubic Bézier approximating the arc between two rim points. All involved points
        /// are moved into the drawing plane's local XY and restored at the end. The inner control
        /// points slide along the endpoint tangents until the curve's midpoint meets the arc
        /// midpoint. A centroid endpoint returns null.
        /// </summary>
        public SpaceBezierCurve FindBezierBetween(SpacePoint firstPoint,SpacePoint lastPoint)
        {
            
            if (firstPoint.Equals(_Centroid) || lastPoint.Equals(_Centroid))
                return null;

            // The passed points and both control points are changed in place below. These backups
            // are what the final lines use to put them back.
            GeneralVector firstBackup = firstPoint.Center;
            GeneralVector lastBackup = lastPoint.Center;
            GeneralVector radiusPBackup = RadiusPoint.Center;

            firstPoint.Center = DrawingPlane.SourceXyPlanePoint(firstBackup);
            lastPoint.Center = DrawingPlane.SourceXyPlanePoint(lastBackup);
            _Centroid.Center = DrawingPlane.SourceXyPlanePoint(Center);
            _RadiusPoint.Center = DrawingPlane.SourceXyPlanePoint(radiusPBackup);

            //#################### Circle is in XY for even a rotated one
            Line xLn1 = new Line(_Centroid.Center, firstPoint.Center);
            Line xLn2 = new Line(_Centroid.Center, lastPoint.Center);

            Angle angle = (Angle)AngleBetweenTwoPoints(firstPoint.Center, lastPoint.Center);

            // Polar angle of each point from +X. Acos gives 0..π and a negative Y flips the sign,
            // giving −π..π. Example: a point straight below the center gives acos(0) = π/2,
            // flipped to −π/2.
            double cosingAngle1 = xLn2.LineVector.Normalized().CosineAngle(GeneralVector.X_Axis);
            double cosingAngle2 = xLn1.LineVector.Normalized().CosineAngle(GeneralVector.X_Axis);

            double angle1 = Math.Acos(cosingAngle2);
            double angle2 = Math.Acos(cosingAngle1);

            if (xLn2.LineVector.X2 < 0)
                angle2 = -angle2;

            if (xLn1.LineVector.X2 < 0)
                angle1 = -angle1;

            Angle fa, la; //first angle and last angle
            SpacePoint fp, lp;

            // fa always holds the angle of larger magnitude, and fp/lp are swapped to match. The
            // curve is reversed at the end if that swap put firstPoint last.
            if (System.Math.Abs(angle1) > System.Math.Abs(angle2))
            {
                fa = (Angle)angle1;
                la = (Angle)angle2;
                fp = firstPoint;
                lp = lastPoint;
            }
            else
            {
                fa = (Angle)angle2;
                la = (Angle)angle1;
                fp = lastPoint;
                lp = firstPoint;
            }

            // Two candidate mid-angles are formed, one from the signed angles and one from their
            // AbsoluteAngle values. The candidate whose pair has the smaller spread gives the arc
            // midpoint the search aims at.
            Angle shiftAngle = (Angle)(((float)fa + (float)la) / 2f);
            Angle absoluteShiftAngle = (Angle)(((float)fa.AbsoluteAngle + (float)la.AbsoluteAngle) / 2f);
            Angle angleDifference = (Angle)((float)fa - (float)la);
            Angle absoluteAngleDifference = (Angle)((float)fa.AbsoluteAngle - (float)la.AbsoluteAngle);

            GeneralVector middlePointLoaded;

            if (System.Math.Abs((float)angleDifference) <= System.Math.Abs((float)absoluteAngleDifference))
                middlePointLoaded = CircumPoint((double)shiftAngle);
            else
                middlePointLoaded = CircumPoint((double)absoluteShiftAngle);

            Line li = new Line(_Centroid.Center, middlePointLoaded);

            // Distance from the center for a helper point on the radial line through the arc
            // midpoint: Radius plus a quarter of the arc, or a fifth between 35° and 85°. Example:
            // radius 10 and 90° give arc 15.71 and length 13.93. Only its Y is used, for vertical
            // tangents.
            double arcLength = (double)angle * Radius;
            double controlLength = Radius + arcLength / 4;
            if (angle.Degrees >= 35 && angle.Degrees <= 85)
                controlLength = Radius + arcLength / 5;

            GeneralVector middleControlPoint = li.GetPoint_ByLength(controlLength);

            double _circleLength = 2 * Math.PI * Radius;

            // Initial search step, 1/300 of the circumference. Example: radius 10 gives about
            // 0.209.
            double dv = _circleLength / 300d;

            SymbolicVariable stan1 = LineTangent((double)fa);
            SymbolicVariable stan2 = LineTangent((double)la);

            // Subtracting the two tangent lines and solving gives the x where they meet. If Solve
            // returns NaN and one endpoint sits at 0° or 180°, where the tangent is vertical, that
            // endpoint's X is used instead.
            SymbolicVariable intPoi = stan1 - stan2;
            double dg = intPoi.Solve();

            if (double.IsNaN(dg))
            {
                if ((la == (Angle)0 || la.Degrees == 180) && fa != (Angle)0)
                {
                    dg = CircumPoint((double)la).X1;
                }
                if ((fa == (Angle)0 || fa.Degrees == 180) && la != (Angle)0)
                {
                    dg = CircumPoint((double)fa).X1;
                }
            }
            GeneralVector T1;
            GeneralVector T2;

            GeneralVector F1 = CircumPoint((double)fa);
            GeneralVector F2 = CircumPoint((double)la);

            // For a vertical tangent the target lies straight above or below the endpoint at the
            // helper point's height. Otherwise it is the tangents' meeting point. tinc1 and tinc2
            // run from each endpoint toward its target.
            if (fa.Degrees == 180 || fa.Degrees == 0)
            {
                T1 = GeneralVector.Cartesian(F1.X1, middleControlPoint.X2, 0);
            }
            else
                T1 = GeneralVector.Cartesian(dg, stan1.Execute(dg), 0);


            if (la.Degrees == 180 || la.Degrees == 0)
            {
                T2 = GeneralVector.Cartesian(F2.X1, middleControlPoint.X2, 0);
            }
            else
                T2 = GeneralVector.Cartesian(dg, stan2.Execute(dg), 0);

            Line tinc1 = new Line(F1, T1);
            Line tinc2 = new Line(F2, T2);

            // Distance moved along both tangents for the inner control points. At 0 the controls
            // sit on the endpoints.
            double dx1 = 0f;

            GeneralVector ppo = tinc1.GetPoint_ByLength(dx1);

            GeneralVector ppo1 = tinc2.GetPoint_ByLength(dx1);

            Curve dsc = new Curve(fp.Center, ppo, ppo1, lp.Center);

            GeneralVector desiredMP = middlePointLoaded - dsc.Execute(0.50);
            double lastD = desiredMP.CartesianLength;

            int loopCount = 0;

            double disFron1 = lastD;

            double disFronRadius = disFron1 / Radius;

            double dv2 = disFronRadius;

            bool ovs = false;

            int abc = 0;

            // Runs while the midpoint gap is at least 0.1% of Radius; for radius 10 it stops below
            // 0.01. A worse gap moves dx1 back by a quarter of the step and shrinks the step by
            // 0.75, for example from 0.2 to 0.15. A better gap advances and records the best. It
            // stops once the step is below 0.001.
            for (; (1 - disFronRadius) <= 0.999; loopCount++)
            {
                if (lastD > disFron1)
                {
                    dx1 -= dv;
                    dv = dv * 0.75;

                    dx1 += dv;

                    abc++;
                }
                else
                {
                    dx1 += dv;
                    disFron1 = lastD;
                }

                ppo = tinc1.GetPoint_ByLength(dx1);

                ppo1 =  tinc2.GetPoint_ByLength(dx1);

                dsc = new Curve(fp.Center, ppo, ppo1, lp.Center);

                desiredMP = middlePointLoaded - dsc.Execute(0.50);
                lastD = desiredMP.CartesianLength;
                disFronRadius = lastD / Radius;

                System.Diagnostics.Debug.WriteLine("dv=" + dv.ToString() +" dLR= " + disFronRadius.ToString());

                if (dv < 0.001)
                {
                    break;
                }
                if (ovs)
                    break;
            }


            System.Diagnostics.Debug.WriteLine(loopCount);
            GraphicalLogger.Log("Bezier", "Bezier Find O(n): " + loopCount.ToString() + " Dv= " + (1/dv).ToString() + " alab =" + abc.ToString());
            // Endpoints are the original point objects, and the inner controls are the last trial
            // curve's points 1 and 2. Reversing restores firstPoint as the start.
            SpaceBezierCurve sb = new SpaceBezierCurve();
            sb.AddSpacePoint(fp);
            sb.AddPoint(dsc[1]);
            sb.AddPoint(dsc[2]);
            sb.AddSpacePoint(lp);

            if (firstPoint.Equals(lp))
                sb.ReversePointsOrder();

            //##################
            //restoring the position of points in local owner space
            firstPoint.Center = firstBackup;
            // Restoring the backups puts the endpoints and control points back in plane space. The
            // two inner control points are new, so they are mapped from local XY onto the plane
            // separately.
            lastPoint.Center = lastBackup;
            _Centroid.Center = Center;
            _RadiusPoint.Center = radiusPBackup;

            GeneralVector backup = sb[1].Center;
            sb[1].Center = DrawingPlane.TargetPlanePoint(backup.X, backup.Y);
            backup = sb[2].Center;
            sb[2].Center = DrawingPlane.TargetPlanePoint(backup.X, backup.Y);

            return sb;
        }

        /// <summary>
        /// Searches in raw XY without plane mapping. The inner controls are placed on the endpoint
        /// tangents at the X of rim points whose angles move inward and outward by def. The search
        /// reverses direction and halves def when the midpoint gap changes trend, and ends when def
        /// drops below 0.005, nothing improves, or the gap is under 0.01.
        /// </summary>
        [Obsolete("Bad Algorithm")]
        public SpaceBezierCurve FindBezierBetweenObselete(SpacePoint firstPoint, SpacePoint lastPoint)
        {
            Line lineFrom1 = new Line(_Centroid.Center, firstPoint.Center);
            Line lineFrom2 = new Line(_Centroid.Center, lastPoint.Center);

            double angle = AngleBetweenTwoPoints(firstPoint.Center, lastPoint.Center);

            double cosingAngle1 = lineFrom2.LineVector.Normalized().CosineAngle(GeneralVector.X_Axis);
            double cosingAngle2 = lineFrom1.LineVector.Normalized().CosineAngle(GeneralVector.X_Axis);

            double angle1 = Math.Acos(cosingAngle2);
            double angle2 = Math.Acos(cosingAngle1);

            if (lineFrom2.LineVector.X2 < 0)
                angle2 = -angle2;

            if (lineFrom1.LineVector.X2 < 0)
                angle1 = -angle1;


            double fa, la; //first angle and last angle
            SpacePoint fp, lp;

            if (System.Math.Abs(angle1) > System.Math.Abs(angle2))
            {
                fa = angle1;
                la = angle2;
                fp = firstPoint;
                lp = lastPoint;
            }
            else
            {
                fa = angle2;
                la = angle1;
                fp = lastPoint;
                lp = firstPoint;
            }

            double shiftAngle = (fa + la) / 2;
            GeneralVector middlePoint = CircumPoint(shiftAngle);

            double apAngle = angle * 180 / Math.PI;

            SymbolicVariable stan1 = LineTangent(fa);
            SymbolicVariable stan2 = LineTangent(la);

            GeneralVector F1 = CircumPoint(fa);
            GeneralVector F2 = CircumPoint(la);

            Line L1 = new Line(F1, F2);

            double def = (fa - la) / 100.0;

            GeneralVector desiredMP = L1.Execute(0.50);

            GeneralVector dif = desiredMP - middlePoint; 
            double lastD = dif.CartesianLength;

            double tempFa = fa - def;
            double tempLa = la + def;

            Curve dsc = null;

            double disFron1 = lastD;
            while (true)
            {
                for (; disFron1 > 0.01; tempFa -= def, tempLa += def, lastD = disFron1)
                {
                    double fa_Solution1 = CircumPoint(tempFa).X1;
                    double fa_Solution1_stan = stan1.Execute(fa_Solution1);
                    double la_Solution1 = CircumPoint(tempLa).X1;
                    double la_Solution1_stan = stan2.Execute(la_Solution1);

                    dsc = new Curve(fp.Center, GeneralVector.Cartesian(fa_Solution1, fa_Solution1_stan,0), GeneralVector.Cartesian(la_Solution1, la_Solution1_stan,0), lp.Center);

                    desiredMP = dsc.Execute(0.50);

                    dif = desiredMP -  middlePoint;
                    disFron1 = dif.CartesianLength;

                    if (disFron1 > lastD)
                    {
                        def /= 2;
                        tempFa += def;
                        tempLa -= def;
                        lastD = disFron1;
                        break;
                    }
                }

                if (def < 0.005)
                    break;

                bool improved = false;

                for (; disFron1 > 0.01; tempFa += def, tempLa -= def, lastD = disFron1)
                {

                    double fa_Solution2 = CircumPoint(tempFa).X1;
                    double fa_Solution2_stan = stan1.Execute(fa_Solution2);
                    double la_Solution2 = CircumPoint(tempLa).X1;
                    double la_Solution2_stan = stan2.Execute(la_Solution2);

                    dsc = new Curve(fp.Center, GeneralVector.Cartesian(fa_Solution2, fa_Solution2_stan, 0), GeneralVector.Cartesian(la_Solution2, la_Solution2_stan, 0), lp.Center);

                    desiredMP = dsc.Execute(0.50);
                    dif = desiredMP -middlePoint;
                    disFron1 = dif.CartesianLength;

                    if (disFron1 < lastD)
                    {
                        def /= 2;
                        tempFa -= def;
                        tempLa += def;
                        lastD = disFron1;
                        improved = true;
                        break;
                    }
                }

                if (!improved)
                    break;
            }


            SpaceBezierCurve sb = new SpaceBezierCurve();
            sb.AddSpacePoint(fp);
            sb.AddPoint(dsc[1]);
            sb.AddPoint(dsc[2]);
            sb.AddSpacePoint(lp);

            if (firstPoint.Equals(lp))
                sb.ReversePointsOrderIfNotReversed();

            return sb;
        }

        /// <summary>
        /// Computes the same endpoint angles, midpoint and tangent lines as the methods above and
        /// then returns null.
        /// </summary>
        [Obsolete("Wrong Algorithm")]
        public SpaceBezierCurve GetBezierCurveByAlgorithm(SpacePoint firstPoint, SpacePoint lastPoint)
        {
            Line lineFrom1 = new Line(_Centroid.Center, firstPoint.Center);
            Line lineFrom2 = new Line(_Centroid.Center, lastPoint.Center);

            double angle = AngleBetweenTwoPoints(firstPoint.Center, lastPoint.Center);

            double cosingAngle1 = lineFrom2.LineVector.Normalized().CosineAngle(GeneralVector.X_Axis);
            double cosingAngle2 = lineFrom1.LineVector.Normalized().CosineAngle(GeneralVector.X_Axis);

            double angle1 = Math.Acos(cosingAngle2);
            double angle2 = Math.Acos(cosingAngle1);

            if (lineFrom2.LineVector.X2 < 0)
                angle2 = -angle2;

            if (lineFrom1.LineVector.X2 < 0)
                angle1 = -angle1;


            double fa, la; //first angle and last angle
            SpacePoint fp, lp;

            if (System.Math.Abs(angle1) > System.Math.Abs(angle2))
            {
                fa = angle1;
                la = angle2;
                fp = firstPoint;
                lp = lastPoint;
            }
            else
            {
                fa = angle2;
                la = angle1;
                fp = lastPoint;
                lp = firstPoint;
            }

            double shiftAngle = (fa + la) / 2;
            GeneralVector middlePoint = CircumPoint(shiftAngle);

            double apAngle = angle * 180 / Math.PI;

            SymbolicVariable stan1 = LineTangent(fa);
            SymbolicVariable stan2 = LineTangent(la);

            return null;
             
        }

        /// <summary>
        /// Closed form from the two endpoints and the arc midpoint. Each inner control point is
        /// offset from its endpoint perpendicular to that endpoint's chord to the midpoint, scaled
        /// by xf, and then used directly.
        /// </summary>
        [Obsolete("Wrong Algorithm")]
        public SpaceBezierCurve GetBezierCurveAbsoluteOnCircle(SpacePoint firstPoint, SpacePoint lastPoint)
        {

            Line l = new Line(_Centroid.Center, firstPoint.Center);
            Line r = new Line(_Centroid.Center, lastPoint.Center);

            double angle = AngleBetweenTwoPoints(firstPoint.Center, lastPoint.Center);

            double cosingAngle1 = r.LineVector.Normalized().CosineAngle(GeneralVector.X_Axis);
            double cosingAngle2 = l.LineVector.Normalized().CosineAngle(GeneralVector.X_Axis);

            double angle1 = Math.Acos(cosingAngle2);
            double angle2 = Math.Acos(cosingAngle1);

            if (r.LineVector.X2 < 0)
                angle2 = -angle2;

            if (l.LineVector.X2 < 0)
                angle1 = -angle1;


            double fa, la; //first angle and last angle
            SpacePoint fp, lp;

            if (System.Math.Abs(angle1) > System.Math.Abs(angle2))
            {
                fa = angle1;
                la = angle2;
                fp = firstPoint;
                lp = lastPoint;
            }
            else
            {
                fa = angle2;
                la = angle1;
                fp = lastPoint;
                lp = firstPoint;
            }

            double shiftAngle = (fa + la) / 2;
            GeneralVector middlePoint = CircumPoint(shiftAngle);

            double apAngle = angle * 180 / Math.PI;

            double x0 = firstPoint.Center.X1;
            double y0 = firstPoint.Center.X2;
            double x3 = middlePoint.X1;
            double y3 = middlePoint.X2;
            double x5 = lastPoint.Center.X1;
            double y5 = lastPoint.Center.X2;

            double dx10 = x0 - x3;
            double dy10 = y0 - y3;
            double dx30 = x5 - x3;
            double dy30 = y5 - y3;
            double cfa = (dx10 * dx10) + (dy10 * dy10);
            double cfa10 = cfa + dx10 * dx30 + dy10 * dy30;

            double xf = (1 * (Math.Sqrt(2 * cfa * cfa10) - cfa10)) / ((dx10 * dy30) - dy10 * dx30);
            xf /= 2;
            double xx1 = x0 + xf * dy10;
            double yy1 = y0 - xf * dx10;
            double xx2 = x5 - xf * dy30;
            double yy2 = y5 + xf * dx30;

            SpaceBezierCurve bss = new SpaceBezierCurve(firstPoint, new SpacePoint(GeneralVector.Cartesian(xx1, yy1, 0)), new SpacePoint(GeneralVector.Cartesian(xx2, yy2, 0)), lastPoint);

            return bss;
        }

        /// <summary>
        /// Offsets each endpoint by kappa·radius times the sine and cosine of half the unsigned
        /// angle between the points, using fixed signs in raw XY.
        /// </summary>
        [Obsolete("Wrong Algorithm")]
        public SpaceBezierCurve GetBezierCurveOnCircleFrom(SpacePoint firstPoint, SpacePoint lastPoint)
        {
            Line l = new Line(_Centroid.Center, firstPoint.Center);
            Line r = new Line(_Centroid.Center, lastPoint.Center);


            double cosingAngle1 = r.LineVector.Normalized().CosineAngle(GeneralVector.X_Axis);
            double cosingAngle2 = l.LineVector.Normalized().CosineAngle(GeneralVector.X_Axis);

            double angle1 = Math.Acos(cosingAngle2);
            double angle2 = Math.Acos(cosingAngle1);

            if (r.LineVector.X2 < 0)
                angle2 = -angle2;

            if (l.LineVector.X2 < 0)
                angle1 = -angle1;



            double fa, la; //first angle and last angle
            SpacePoint fp, lp;

            if (System.Math.Abs(angle1) > System.Math.Abs(angle2))
            {
                fa = angle1;
                la = angle2;
                fp = firstPoint;
                lp = lastPoint;
            }
            else
            {
                fa = angle2;
                la = angle1;
                fp = lastPoint;
                lp = firstPoint;
            }

            double angle = AngleBetweenTwoPoints(firstPoint.Center, lastPoint.Center);

            double apAngle = angle * 180 / Math.PI;

            double x0 = firstPoint.Center.X1;
            double y0 = firstPoint.Center.X2;
            double x3 = lastPoint.Center.X1;
            double y3 = lastPoint.Center.X2;

            double kappa = (4.0 / 3) * (Math.Sqrt(2) - 1);

            double radius = Radius;
            double xx1 = x0 + kappa * radius * Math.Sin(angle / 2);
            double yy1 = y0 + kappa * radius * Math.Cos(angle / 2);
            double xx2 = x3 - kappa * radius * Math.Sin(angle / 2);
            double yy2 = y3 + kappa * radius * Math.Cos(angle / 2);

            SpaceBezierCurve bs = new SpaceBezierCurve(firstPoint, new SpacePoint(GeneralVector.Cartesian(xx1, yy1, 0)), new SpacePoint(GeneralVector.Cartesian(xx2, yy2, 0)), lastPoint);

            return bs;
        }
        /// <summary>
        /// An explicitly stored guide wins. Otherwise it is the first Bézier curve among the radius
        /// point's owners, or null if there is none.
        /// </summary>
        public Model RadiusGuidedTopology
        {
            get
            {
                if (_RadiusGuidedTopology == null)
                    return RadiusPoint.Owners.FirstOrDefault(x => x is SpaceBezierCurve);
                else
                    return _RadiusGuidedTopology;
            }
        }

        Model _RadiusGuidedTopology = null;

        /// <summary>
        /// Same rule as RadiusGuidedTopology, applied to the centroid's owners.
        /// </summary>
        public Model CenterGuidedTopology
        {
            get
            {
                if (_CenterGuidedTopology == null)
                    return Centroid.Owners.FirstOrDefault(x => x is  SpaceBezierCurve);
                else
                    return _CenterGuidedTopology;
            }
        }

        Model _CenterGuidedTopology=null;

        double CurrentGuidedRatio = 0;

        /// <summary>
        /// Places the circle at parameter ratio on both guide curves. Example: 0.5 puts center and
        /// radius point at each guide's parameter midpoint. Both guides must resolve or an
        /// exception is thrown. The new control points are owned only by this circle, so the guides
        /// are stored explicitly; otherwise the owner lookup would lose them after the first move.
        /// </summary>
        public void GuidedMove(double ratio)
        {
            if (RadiusGuidedTopology == null || CenterGuidedTopology == null)
                throw new ModelingException("Can't guided move without setting radius and center points to lines or curves");
            
            if (RadiusGuidedTopology != null)
            {
                GeneralVector newRadius = ((I1DTopology)RadiusGuidedTopology).ExecuteGeneralCurveEquation(ratio);
                _RadiusGuidedTopology = RadiusGuidedTopology;
                RadiusPoint = new SpacePoint(newRadius);
            }
            if (CenterGuidedTopology != null)
            {
                GeneralVector newcenter = ((I1DTopology)CenterGuidedTopology).ExecuteGeneralCurveEquation(ratio);
                _CenterGuidedTopology = CenterGuidedTopology;
                _Centroid = new SpacePoint(newcenter) { Owner = this };
                Center = newcenter;
            }

            CurrentGuidedRatio = ratio;

            ClearCache();
            CalculateCirclePoints();
        }

        /// <summary>
        /// Moves center, centroid and radius point by the normal vector extended to length, then
        /// rebuilds the ring. Owned points and the grid are not moved here.
        /// </summary>
        public void MoveAlongNormal(double length)
        {

            GeneralVector vect = NormalAxis.Vector.Extend(length);

            Center += vect;
            
            _Centroid.Center = Center;
            RadiusPoint.Center += vect;

            ClearCache();
            CalculateCirclePoints();
        }

        /// <summary>
        /// Revolves the circle's normal axis about the given axis to get the new center and up
        /// vector, and revolves the radius point by the same angle so the rim keeps its shape.
        /// </summary>
        public void RotateAround(Axis axis, double angle)
        {
            Axis rotationAxis = axis.Revolve(NormalAxis, angle);

            Center = rotationAxis.FirstPoint;

            UpVector = rotationAxis.SecondPoint - Center;

            _Centroid.Center = Center;
            _RadiusPoint.Center = axis.Revolve(_RadiusPoint.Center, angle);

            ClearCache();
            CalculateCirclePoints();
        }

        /// <summary>
        /// Rotation about the circle's own normal leaves center and up vector in place and only
        /// turns the radius point, so the ring spins where it is.
        /// </summary>
        public void Twist(double twistingAngle)
        {
            RotateAround(NormalAxis,twistingAngle);
        }

        /// <summary>
        /// Negates UpVector and rebuilds the ring. A grid that is also an IMovableBody has its
        /// normal inverted too.
        /// </summary>
        public void InvertNormal()
        {
            UpVector = Geometry.GeneralVector.Zero - UpVector;

            ClearCache();
            CalculateCirclePoints();

            IMovableBody mb = AttachedGrid as IMovableBody;
            if (mb != null)
                mb.InvertNormal();
        }
        /// <summary>
        /// New circle with fresh control points at the same positions, plus the same guides,
        /// drawing plane, segments and materials. Owned models and the attached grid are not
        /// copied.
        /// </summary>
        public IMovableBody Copy()
        {
            SpaceCircle mb = new SpaceCircle();
            mb.Name = "c." + this.Name;

            mb._Centroid = new SpacePoint(_Centroid.Center) { Owner=mb};
            mb.RadiusPoint = new SpacePoint(RadiusPoint.Center) { Owner = mb };
            mb.Center = Center;
            mb.UpVector = UpVector;
            mb.Segments = Segments;
            mb.EdgesMaterial = EdgesMaterial;
            mb.SurfaceMaterial = SurfaceMaterial;

            mb._RadiusGuidedTopology = RadiusGuidedTopology;
            mb._CenterGuidedTopology = CenterGuidedTopology;


            mb.DrawingPlane= DrawingPlane;

            
            return mb;

        }

        /// <summary>
        /// Only 1 or 4 cores build a grid. Any other count leaves AttachedGrid unchanged.
        /// </summary>
        public void CoreGrid(int cores,int mn)
        {
            if (cores == 1)
            {
                MorphedQuadGroup mqg = MorphedQuadGroup.Circle_1_Core_Cells(this);
                mqg.MakeGrid(mn);
                AttachedGrid = mqg;
            }
            else if (cores == 4)
            {
                MorphedQuadGroup mqg = MorphedQuadGroup.Circle_4_Core_Cells(this);
                mqg.MakeGrid(mn);
                AttachedGrid = mqg;
            }
           
        }

        /// <summary>
        /// Always uses the four-core layout, with m and n passed to the grid.
        /// </summary>
        public void MakeGrid(int m, int n)
        {
           MorphedQuadGroup mqg = MorphedQuadGroup.Circle_4_Core_Cells(this);
            mqg.MakeGrid(m, n);
            AttachedGrid = mqg;
        }

        public void MakeGrid(int mn)
        {
            MakeGrid(mn, mn);
        }

        public void MakeGrid()
        {
            throw new GeometryException("Use Makegrid(with parameters) ");
        }

        public void ClearGrid()
        {
            AttachedGrid = null;
        }
        /// <summary>
        /// Writes the control points only as ids, not coordinates, and writes the up vector with
        /// the invariant culture. Owned models are listed by id only when there are any.
        /// </summary>
        public override string ToXml(short tabs = 0)
        {
            string inform = "<Circle Guid=\"{0}\" Center=\"{1}\" Segments=\"{2}\" RadiusPoint=\"{3}\" UpVector=\"({4},{5},{6})\" ver=\"1\" >";
            string res = string.Format(inform, Id.ToString(), _Centroid.Id.ToString(), Segments.ToString(), RadiusPoint.Id.ToString(), UpVector.X1.ToString(CultureInfo.InvariantCulture), UpVector.X2.ToString(CultureInfo.InvariantCulture), UpVector.X3.ToString(CultureInfo.InvariantCulture));

            StringBuilder sb = new StringBuilder();
            sb.AppendLine(GetTabs(tabs) + res);

            if (_MyModels.Count > 0)
            {
                sb.AppendLine(GetTabs(tabs + 1) + "<OwnedModels>");
                foreach (Model m in _MyModels)
                {
                    string exl = string.Format("<Model Guid=\"{0}\" />", m.Id.ToString());
                    sb.AppendLine(GetTabs(tabs + 2) + exl);
                }
                sb.AppendLine(GetTabs(tabs + 1) + "</OwnedModels>");
            }

            sb.AppendLine(GetTabs(tabs) + "</Circle>");

            return sb.ToString();

        }

        /// <summary>
        /// Circumference 2π·Radius. The tangent snap compares distances against it.
        /// </summary>
        public double Length
        {
            get
            {
                return Math.PI * 2 * Radius;
            }
        }

        /// <summary>
        /// Same rule as the lambda in SnapPointOn: keep contained intersections, then reuse the
        /// pool's shared points when the counts match, or otherwise clear them and register new
        /// points owned by both models.
        /// </summary>
        private void AddLineIntersections(SpaceLine sline, GeneralVector[] pps)
        {
            List<GeneralVector> ipoints = new List<GeneralVector>();
            for (int i = 0; i < pps.Length; i++)
            {
                if (sline.Line.ContainsPoint(pps[i]))
                    ipoints.Add(pps[i]);
            }

            ModelsPool mp = new ModelsPool(this, sline);

            var shared = mp.VectorSharedModels<SpacePoint>();

            if (shared.Length == 0 || shared.Length != ipoints.Count)
            {
                if (shared.Length != 0)
                    mp.ClearSharedModels();

                foreach (GeneralVector gv in ipoints)
                {
                    SpacePoint sp = new SpacePoint(gv);
                    sp.Owner = this;
                    sp.Owner = sline;
                    IntersectedPoints.Add(sp);

                    mp.AddSharedModel(sp);
                }
            }
            if (ipoints.Count == shared.Length)
            {
                for (int i = 0; i < ipoints.Count; i++)
                {
                    IntersectedPoints.Add(shared[i]);
                }

            }
        }
    }
}
