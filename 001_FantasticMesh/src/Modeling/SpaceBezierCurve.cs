/*
 * Represents an editable cubic Bezier curve in 3D space, built from SpacePoint control points that
 * it owns, and provides drawing, evaluation, splitting, snapping and intersection for it. Changes
 * to the points reach the curve through OnSubModelChanged or through setters that call ClearCache.
 * ClearCache drops the cached polynomial, tangent curve and length so they are rebuilt from the
 * current points. Evaluation, splitting and serialization read the first four points as P0 to P3.
 * OpenGL drawing uses every point plus a pending FuturePoint, and intersection works on the X/Y
 * projection of the control points by recursive subdivision.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.ComponentModel;
using System.Text;

using OpenTK;
using OpenTK.Graphics.OpenGL;
using OpenTK.Graphics;

using Geometry;

using Geometry.Interoperability;
using Geometry.Calculus;

#endregion

namespace FantasticMesh.Modeling
{
    /// <summary>
    /// The curve's shape is fully defined by the ordered control points. _Centroid is a separate
    /// handle that moves the whole curve when it is dragged.
    /// </summary>
    public class SpaceBezierCurve : Model, I1DTopology, ICurve, IMovableBody
    {
        /// <summary>
        /// Used only as the initial capacity of the control point list; the add methods do not
        /// check it.
        /// </summary>
        private const int MaxOrder = 4;

        /// <summary>
        /// Order matters: index 0 is the start and index 3 is the end of the cubic. Reversing the
        /// list flips the direction of every evaluation.
        /// </summary>
        private List<SpacePoint> _ControlPoints = new List<SpacePoint>(MaxOrder);

        [Browsable(false)]
        public IList<SpacePoint> ControlPoints { get { return _ControlPoints; } }

        /// <summary>
        /// Read-only access by position. Replacing a point goes through SetPoint, FirstPoint or
        /// LastPoint so that ownership and the caches stay consistent.
        /// </summary>
        public SpacePoint this[int ix]
        {
            get { return _ControlPoints[ix]; }
        }

        public Color LineColor = Color.WhiteSmoke;

        /// <summary>
        /// Drag handle that sits at Center. When it moves, OnSubModelChanged shifts every control
        /// point by the same offset.
        /// </summary>
        internal SpacePoint _Centroid;
        private bool _Selected = false;
       
        /// <summary>
        /// The setter detaches the old end point from this owner before storing the new one. This
        /// keeps a shared SpacePoint from still reporting this curve as its owner, and ClearCache
        /// forces the equation and length to be rebuilt.
        /// </summary>
        public SpacePoint LastPoint
        {
            get{  return _ControlPoints.Last();  }
            set
            {
                var idx = _ControlPoints.Count - 1;

                _ControlPoints[idx].RemoveOwner(this);
                _ControlPoints[idx] = value;
                _ControlPoints[idx].Owner = this;

                ClearCache();
            }
        }
        /// <summary>
        /// Mirrors LastPoint for index 0: the old start point loses this owner, the new one gains
        /// it, and the cached geometry is dropped.
        /// </summary>
        public SpacePoint FirstPoint
        {
            get { return _ControlPoints.First(); }
            set
            {                
                _ControlPoints[0].RemoveOwner(this);
                _ControlPoints[0] = value;
                _ControlPoints[0].Owner = this;

                ClearCache();
            }
        }
        /// <summary>
        /// These location properties convert through ToVector2 into a Vector2, which has only X and
        /// Y, so they expose the projection of the points onto the XY plane.
        /// </summary>
        public Vector2 FirstPointLocation
        {
            get { return _ControlPoints[0].Center.ToVector2(); }
        }
        public Vector2 SecondPointLocation
        {
            get { return _ControlPoints[1].Center.ToVector2(); }
            set { _ControlPoints[1].Center = value.ToGeneralVector(); }
        }
        public Vector2 ThirdPointLocation
        {
            get { return _ControlPoints[2].Center.ToVector2(); }
            set { _ControlPoints[2].Center = value.ToGeneralVector(); }
        }
        /// <summary>
        /// Reads index 3 rather than the last list entry, so it assumes exactly four points in
        /// cubic order.
        /// </summary>
        public Vector2 LastPointLocation
        {
            get { return _ControlPoints[3].Center.ToVector2(); }
        }
        /// <summary>
        /// Point that is drawn and counted in CurveOrder while modeling, but is not yet in the
        /// control list. ConfirmFuturePoint commits it and AfterModelingEnd discards it.
        /// </summary>
        public SpacePoint FuturePoint { get;set; }

        /// <summary>
        /// Starts with no control points. Points are expected through AddPoint, AddSpacePoint or
        /// ConfirmFuturePoint, and Center stays unset until the first one arrives.
        /// </summary>
        public SpaceBezierCurve()
        {
            this.SurfaceMaterial = Materials.Pewter;
            this._Centroid = new SpacePoint(GeneralVector.Zero) { Owner = this };
        }

        /// <summary>
        /// Takes ownership of the four given SpacePoint objects instead of copying them, so moving
        /// them elsewhere moves this curve. Center is then placed halfway between cp1 and cp4.
        /// </summary>
        public SpaceBezierCurve(SpacePoint cp1, SpacePoint cp2, SpacePoint cp3, SpacePoint cp4) 
        {
            this.SurfaceMaterial = Materials.Pewter;
            
            cp1.Owner = this;
            cp2.Owner = this;
            cp3.Owner = this;
            cp4.Owner = this;

            this._ControlPoints.Add(cp1);
            this._ControlPoints.Add(cp2);
            this._ControlPoints.Add(cp3);
            this._ControlPoints.Add(cp4);
            
            this._Centroid = new SpacePoint(GeneralVector.Zero) { Owner = this };

            CalculateCenter();
        }

        /// <summary>
        /// Same as the four-point constructor, but passes an explicit id to the base Model so a
        /// curve read back from storage keeps its identity.
        /// </summary>
        public SpaceBezierCurve(Guid id, SpacePoint cp1, SpacePoint cp2, SpacePoint cp3, SpacePoint cp4)
            : base(id)
        {
            this.SurfaceMaterial = Materials.Pewter;

            cp1.Owner = this;
            cp2.Owner = this;
            cp3.Owner = this;
            cp4.Owner = this;

            this._ControlPoints.Add(cp1);
            this._ControlPoints.Add(cp2);
            this._ControlPoints.Add(cp3);
            this._ControlPoints.Add(cp4);

            this._Centroid = new SpacePoint(GeneralVector.Zero) { Owner = this };

            CalculateCenter();
        }

        /// <summary>
        /// Center is the midpoint of the chord from the first to the last control point, not the
        /// average of all points or a point on the curve. For example, P0=(0,0,0) and P3=(4,2,0)
        /// give Center=(2,1,0). The centroid handle is moved there too, and an empty list throws
        /// from First().
        /// </summary>
        private void CalculateCenter() 
        {             
            Line l = new Line(_ControlPoints.First().Center, _ControlPoints.Last().Center);
            this.Center = l.MiddlePoint;

            this._Centroid.Center = this.Center;
        }

        /// <summary>
        /// Creates fresh SpacePoints from the four points of a Geometry.Curve, so nothing is shared
        /// with the source. Center is not computed here; Copy sets it afterwards.
        /// </summary>
        public SpaceBezierCurve(Geometry.Curve curve)
        {
            this.SurfaceMaterial = Materials.Polished_Gold;

            _ControlPoints.Add(new SpacePoint(curve[0]) { Owner = this });
            _ControlPoints.Add(new SpacePoint(curve[1]) { Owner = this });
            _ControlPoints.Add(new SpacePoint(curve[2]) { Owner = this });
            _ControlPoints.Add(new SpacePoint(curve[3]) { Owner = this });

            this._Centroid = new SpacePoint(GeneralVector.Zero) { Owner = this };
        }
        /// <summary>
        /// Wraps a raw vector in a new owned SpacePoint. After the first point, first and last are
        /// the same, so Center equals that point.
        /// </summary>
        public void AddPoint(GeneralVector p)
        {
            SpacePoint sp = new SpacePoint(p);
            sp.Owner = this;

            _ControlPoints.Add(sp);

            CalculateCenter();
        }
        public void AddSpacePoint(SpacePoint point) 
        {
            point.Owner = this;
            _ControlPoints.Add(point);
            CalculateCenter();
        }
        /// <summary>
        /// Expects FuturePoint to be set. It is appended as the next control point and then
        /// cleared, so CurveOrder stays the same across the call.
        /// </summary>
        public void ConfirmFuturePoint()
        {
            FuturePoint.Owner = this;
            this._ControlPoints.Add(FuturePoint);
            this.FuturePoint = null;
            this.CalculateCenter();
        }

        /// <summary>
        /// Counts the pending FuturePoint as well, so the OpenGL evaluator builds a curve of one
        /// higher order while a point is being placed. For example, 3 committed points plus a
        /// preview gives order 4.
        /// </summary>
        public int CurveOrder
        {
            get
            {
                int order = _ControlPoints.Count;
                if (FuturePoint != null) order++;

                return order;
            }
        }

        /// <summary>
        /// Number of straight pieces used both for the OpenGL evaluation grid and for sampling in
        /// OneDimensionPoints.
        /// </summary>
        private int _Segments = 20;
        public int Segments
        {
            get { return _Segments; }
            set { _Segments = value; }
        }

        /// <summary>
        /// Fills a flat x,y,z array: committed points first, then FuturePoint in the last three
        /// slots, which are left free because the array size comes from CurveOrder.
        /// </summary>
        public override void RenderForColorPick()
        {
            double[] points = new double[CurveOrder * 3];
            int i = 0;
            foreach (var cp in _ControlPoints)
            {
                points[i] = cp.Center.X1; i++;
                points[i] = cp.Center.X2; i++;
                points[i] = cp.Center.X3; i++;
            }

            if (FuturePoint != null)
            {
                points[_ControlPoints.Count * 3] = FuturePoint.Center.X1;
                points[_ControlPoints.Count * 3 + 1] = FuturePoint.Center.X2;
                points[_ControlPoints.Count * 3 + 2] = FuturePoint.Center.X3;
            }

            // The evaluator map must be loaded before Map1Vertex3 is enabled and the mesh is
            // evaluated. Disabling it afterwards stops it from affecting later evaluator calls.
            GL.Map1(MapTarget.Map1Vertex3, 0, 1, 3, CurveOrder, points);//4 control points

            GL.Enable(EnableCap.Map1Vertex3);
            GL.MapGrid1(Segments, 0.0f, 1.0f);//N interpolations

            // A thicker line makes the curve easier to hit in the color-pick buffer. The width is
            // reset to 1 so later drawing is unaffected.
            GL.LineWidth(6f);
            GL.EvalMesh1(MeshMode1.Line, 0, Segments);
            GL.LineWidth(1f);

            GL.Disable(EnableCap.Map1Vertex3);
        }
        public bool ShowOrientation { get; set; }
        public void RenderOrientation()
        {
            // Draws a cone at t=1 whose length is 5% of the parameter range and whose base radius
            // is 2.5% of the arc length.
            double smallArrowPercentage = 0.05;
            GeneralVector arrowHead;

            GeneralVector tip =  ExecuteGeneralCurveEquation(1d);
            double toConsume = Length * smallArrowPercentage;
            double consumedPercentage = toConsume / Length;
            GeneralVector tail;
            // consumedPercentage always works out to smallArrowPercentage, so with the 0.05 above
            // the tail is the curve point at t=0.95. A zero Length makes it NaN.
            tail = ExecuteGeneralCurveEquation(1d - consumedPercentage);
            GeneralVector temp = tip - tail;
            Plane plane = this.DrawingPlane == null ?  Plane.XyPlane : this.DrawingPlane;
            // Offsets the tail along the drawing plane normal, or along the XY plane normal when
            // no drawing plane is set, to get one point on the rim of the cone's base.
            arrowHead = tail + (plane.NormalVector.Extend(Length * smallArrowPercentage * 0.5));

            Axis rotatingAxis = Axis.LineAxis(tail, tip);

            Angle rotAngle = 0;

            // The tip is the fan's hub. The rim point is revolved in 1-degree steps about the
            // tail-to-tip axis, giving 360 rim vertices that form the cone.
            GL.Begin(PrimitiveType.TriangleFan);
            GL.Vertex3(tip.X, tip.Y, tip.Z);
            for (int i = 0; i < 360; i++)
            {
                rotAngle = Angle.FromDegrees(1 * (i));
                GeneralVector nv = rotatingAxis.Revolve(arrowHead, rotAngle);
                GL.Vertex3(nv.X, nv.Y, nv.Z);
            }
            
            GL.End();
        }
        /// <summary>
        /// Uses the same evaluator setup as RenderForColorPick. On top of that, while modeling it
        /// draws the control polygon, including the preview point, and each control point, then
        /// draws any snapped point and the optional direction arrow.
        /// </summary>
        public override void OpenGLRender()
        {
            double[] points = new double[CurveOrder * 3];
            int i = 0;
            foreach (var cp in _ControlPoints) 
            {
                points[i] = cp.Center.X1; i++;
                points[i] = cp.Center.X2; i++;
                points[i] = cp.Center.X3; i++;
            }

            if (FuturePoint != null) 
            {
                points[_ControlPoints.Count * 3] = FuturePoint.Center.X1;
                points[_ControlPoints.Count * 3 + 1] = FuturePoint.Center.X2;
                points[_ControlPoints.Count * 3 + 2] = FuturePoint.Center.X3;
            }
            
            GL.Map1(MapTarget.Map1Vertex3, 0, 1, 3, CurveOrder, points);//4 control points

            GL.Enable(EnableCap.Map1Vertex3);
            GL.MapGrid1(Segments, 0.0f, 1.0f);//N interpolations

            // The line is widened only while hovered and reset to 1 right after, so other models
            // keep the default width.
            if (UnderMouse) GL.LineWidth(MouseLineWidth);
            GL.EvalMesh1(MeshMode1.Line, 0, Segments);
            if (UnderMouse) GL.LineWidth(1f);

            GL.Disable(EnableCap.Map1Vertex3);

            // The control polygon is drawn as a line strip through the points in list order, which
            // is the order the evaluator uses.
            if(this.Modeling)
            {
                GL.Begin(PrimitiveType.LineStrip);
                foreach (var o in _ControlPoints)
                {
                    GL.Vertex3(o.Center.X1, o.Center.X2, o.Center.X3);
                }
                if (FuturePoint != null) GL.Vertex3(FuturePoint.Center.X1, FuturePoint.Center.X2, FuturePoint.Center.X3);
                GL.End();

                foreach (var o in _ControlPoints) o.OpenGLRender();
            }

            if (SnappedPoint != null) SnappedPoint.SnapRender();

            if (this.ShowOrientation)
            {
                RenderOrientation();
            }
        }

        /// <summary>
        /// Leaving modeling mode throws away an unconfirmed preview point so it is no longer drawn
        /// or counted in CurveOrder.
        /// </summary>
        protected override void AfterModelingEnd()
        {
            FuturePoint = null;
        }
        
        /// <summary>
        /// Points are matched by Id rather than by reference. Each search stops at the first match.
        /// </summary>
        public Sense SenseBetween(SpacePoint p1, SpacePoint p2)
        {
            int i1 = -1, i2 = -1;

            for (int i = 0; i < _ControlPoints.Count; i++)
            {
                if (_ControlPoints[i].Id == p1.Id)
                {
                    i1 = i;
                    break;
                }
            }
            if (i1 < 0) throw new GeometryException("Point one couldn't be found");

            for (int i = 0; i < _ControlPoints.Count; i++)
            {
                if (_ControlPoints[i].Id == p2.Id)
                {
                    i2 = i;
                    break;
                }
            }
            if (i2 < 0) throw new GeometryException("Point one couldn't be found");

            if (i1 == i2) throw new GeometryException("The two points indexing are the same .. are you sending me two identical points?!!!");
            // Sense comes only from list order: p2 after p1 gives CLOCKWISE, otherwise
            // COUNTERCLOCKWISE. Reversing the point order flips the answer.
            if (i2 > i1) return Sense.CLOCKWISE;
            else return Sense.COUNTERCLOCKWISE;
        }

        public override bool IsViewportSelected
        {
            get
            {
                return _Selected;
            }
            set
            {
                _Selected = value;
            }
        }

        /// <summary>
        /// The edit handles are the control points plus the centroid. Union drops duplicates by
        /// equality.
        /// </summary>
        public override IEnumerable<Model> GetEditControlsEnumerator()
        {
            var editControls1 = _ControlPoints.Select(o => o as Model); 
            return editControls1.Union(new Model[] { _Centroid });
        }

        /// <summary>
        /// Swaps only the first point equal to sourcePoint. Ownership moves from the old point to
        /// targetPoint, and the search stops there.
        /// </summary>
        internal override void ReplaceControlPoint(SpacePoint sourcePoint, SpacePoint targetPoint)
        {
            for (int i = 0; i < _ControlPoints.Count; i++)
            {
                if (_ControlPoints[i].Equals(sourcePoint))
                {
                    _ControlPoints[i].RemoveOwner(this);
                    targetPoint.Owner = this;
                    _ControlPoints[i] = targetPoint;
                    return;
                }                    
            }
        }
        /// <summary>
        /// In selection mode each handle is drawn in its own SelectionColorID so a color-pick pass
        /// can tell which handle was clicked. The connecting polygon is skipped there because it is
        /// not pickable.
        /// </summary>
        public override void DrawEditControls(bool selection = false)
        {
            Material.Red_Rubber.ApplyMaterial(MaterialFace.FrontAndBack);

            if (!selection)
            {
                GL.Begin(PrimitiveType.LineStrip);
                foreach (var point in _ControlPoints)
                {
                    GL.Vertex3(point.Center.X1, point.Center.X2, point.Center.X3);
                }
                GL.End();
            }

            foreach (var point in _ControlPoints)
            {
                if (selection)
                {
                    GL.Color4(point.SelectionColorID.ToByteArray());
                    point.RenderForColorPick();
                }
                else
                {
                    point.OpenGLRender();
                }
            }

            // The centroid handle is drawn after the control points in both modes, so it can be
            // picked and dragged like any point.
            if (selection)
            {
                GL.Color4(_Centroid.SelectionColorID.ToByteArray());
                _Centroid.RenderForColorPick();
            }
            else
            {
                _Centroid.OpenGLRender(); 
            }
        }

        /// <summary>
        /// Returns the power-basis coefficients of the cubic Bezier X coordinate: a0=P0,
        /// a1=3(P1-P0), a2=3(P0-2P1+P2), a3=-P0+3P1-3P2+P3. For example, X values 0,1,2,3 give
        /// a1=3, a2=0 and a3=0, so x(t)=3t. An index above 3 throws.
        /// </summary>
        public double Ax(int index)
        {
            if (index == 0) return _ControlPoints[0].Center.X1;
            else if (index == 1) { return 3 * (_ControlPoints[1].Center.X1 - _ControlPoints[0].Center.X1); }
            else if (index == 2) { return (3 * (_ControlPoints[2].Center.X1 - _ControlPoints[1].Center.X1)) - Ax(1); }
            else if (index == 3) { return _ControlPoints[3].Center.X1 - _ControlPoints[0].Center.X1 - Ax(2) - Ax(1); }
            else throw new ArgumentException("Only from 0 to 3 to get the coefficient");
        }
        public double Ay(int index)
        {
            if (index == 0) return _ControlPoints[0].Center.X2;
            else if (index == 1) { return 3 * (_ControlPoints[1].Center.X2 - _ControlPoints[0].Center.X2); }
            else if (index == 2) { return (3 * (_ControlPoints[2].Center.X2 - _ControlPoints[1].Center.X2)) - Ay(1); }
            else if (index == 3) { return _ControlPoints[3].Center.X2 - _ControlPoints[0].Center.X2 - Ay(2) - Ay(1); }
            else throw new ArgumentException("Only from 0 to 3 to get the coefficient");
        }
        public double Az(int index)
        {
            if (index == 0) return _ControlPoints[0].Center.X3;
            else if (index == 1) { return 3 * (_ControlPoints[1].Center.X3 - _ControlPoints[0].Center.X3); }
            else if (index == 2) { return (3 * (_ControlPoints[2].Center.X3 - _ControlPoints[1].Center.X3)) - Az(1); }
            else if (index == 3) { return _ControlPoints[3].Center.X3 - _ControlPoints[0].Center.X3 - Az(2) - Az(1); }
            else throw new ArgumentException("Only from 0 to 3 to get the coefficient");

        }

        /// <summary>
        /// The text forms use default number formatting, so a negative coefficient shows as "+-" in
        /// the string.
        /// </summary>
        [Browsable(false)]
        public string XFunctionText
        {
            get { return Ax(3) + "*t^3+" + Ax(2) + "*t^2+" + Ax(1) + "*t+" + Ax(0); }
        }
        [Browsable(false)]
        public string YFunctionText
        {
            get { return Ay(3) + "*t^3+" + Ay(2) + "*t^2+" + Ay(1) + "*t+" + Ay(0); }
        }
        [Browsable(false)]
        public string ZFunctionText
        {
            get { return Az(3) + "*t^3+" + Az(2) + "*t^2+" + Az(1) + "*t+" + Az(0); }
        }
        /// <summary>
        /// Each call builds a new CubicFunction from the current points. Nothing is cached here,
        /// unlike GetCurveEquation.
        /// </summary>
        public CubicFunction XFunction { get { return new CubicFunction(Ax(3), Ax(2), Ax(1), Ax(0)); } }
        public CubicFunction YFunction { get { return new CubicFunction(Ay(3), Ay(2), Ay(1), Ay(0)); } }
        public CubicFunction ZFunction { get { return new CubicFunction(Az(3), Az(2), Az(1), Az(0)); } }

        /// <summary>
        /// Derivative curve built lazily by Tangent and reused until ClearCache.
        /// </summary>
        private Geometry.Curve _TangentCurve = null;

        private Func<double, GeneralVector> _CurveEquation;
        /// <summary>
        /// Every cached result derived from the control points is reset here, so any path that
        /// moves or replaces points must reach ClearCache or later evaluations return the old
        /// shape.
        /// </summary>
        protected override void OnClearCache()
        {
            _CurveEquation = null;
            _TangentCurve = null;
            _Length = null;
        }

        /// <summary>
        /// A moved centroid means a whole-curve drag. Any other child change means one control
        /// point moved, so only the caches and the chord-midpoint center are refreshed.
        /// </summary>
        internal override void OnSubModelChanged(Model m)
        {           
            if (m.Equals(_Centroid))
            {
                // The offset is the centroid's new position minus the old Center. For example,
                // Center (1,1,0) and a centroid dragged to (3,1,0) shift every control point by
                // (2,0,0).
                GeneralVector centroidMove = _Centroid.Center - this.Center;

                foreach (var sp in this.ControlPoints)
                {
                    sp.Center += centroidMove;
                }

                this.ClearCache();
                this.Center = _Centroid.Center;
            }
            else
            {
                this.ClearCache();
                this.CalculateCenter();
            }            
        }

        /// <summary>
        /// Replaces the point at index with ownership handover. Center is not recomputed, but the
        /// cached equation and length are cleared.
        /// </summary>
        public void SetPoint(int index, SpacePoint point) {
            _ControlPoints[index].RemoveOwner(this);
            point.Owner = this;
            _ControlPoints[index] = point;
            ClearCache();
        }

        private bool _Reversed = false;
        public bool IsReversed { get { return _Reversed; } }
        /// <summary>
        /// The flag makes this a one-time reversal. ReversePointsOrder ignores and does not change
        /// it.
        /// </summary>
        public void ReversePointsOrderIfNotReversed()
        {
            if (!_Reversed)
            {
                _ControlPoints.Reverse();
                _Reversed = true;

                this.ClearCache();
            }
        }
        /// <summary>
        /// Reverses the points unconditionally, so evaluating at t now gives the old point at 1-t.
        /// </summary>
        public void ReversePointsOrder() 
        {
            _ControlPoints.Reverse();

            this.ClearCache();
        }

        /// <summary>
        /// Coefficients are read once and captured by the lambda. The returned function keeps
        /// describing the curve as it was when built, until ClearCache resets the field and the
        /// next call rebuilds it.
        /// </summary>
        public Func<double, GeneralVector> GetCurveEquation()
        {
            if (_CurveEquation == null)
            {
                var ax0 = Ax(0);
                var ax1 = Ax(1);
                var ax2 = Ax(2);
                var ax3 = Ax(3);

                var ay0 = Ay(0);
                var ay1 = Ay(1);
                var ay2 = Ay(2);
                var ay3 = Ay(3);

                var az0 = Az(0);
                var az1 = Az(1);
                var az2 = Az(2);
                var az3 = Az(3);

                // Evaluates a0 + a1 t + a2 t^2 + a3 t^3 on each axis, which for t in [0,1] is the
                // same as the Bernstein form of the four control points.
                _CurveEquation = new Func<double, GeneralVector>(t => GeneralVector.Cartesian(
                (ax0)
                + (ax1) * t
                + (ax2) * t * t
                + (ax3) * t * t * t,

                                 (ay0)
                + (ay1) * t
                + (ay2) * t * t
                + (ay3) * t * t * t,

                                 (az0)
                + (az1) * t
                + (az2) * t * t
                + (az3) * t * t * t)
                    );
            }
            return _CurveEquation;
        }

        /// <summary>
        /// Samples the curve at steps of 1/Segments from t=0, then always adds an exact end sample
        /// at t=1.
        /// </summary>
        public ICollection<GeneralVector> OneDimensionPoints
        {
            get
            {
                var ax0 = Ax(0);
                var ax1 = Ax(1);
                var ax2 = Ax(2);
                var ax3 = Ax(3);

                var ay0 = Ay(0);
                var ay1 = Ay(1);
                var ay2 = Ay(2);
                var ay3 = Ay(3);

                var az0 = Az(0);
                var az1 = Az(1);
                var az2 = Az(2);
                var az3 = Az(3);

                Func<double, double> f1 = t => ax0 + ax1 * t + ax2 * t * t + ax3 * t * t * t;
                Func<double, double> f2 = t => ay0 + ay1 * t + ay2 * t * t + ay3 * t * t * t;
                Func<double, double> f3 = t => az0 + az1 * t + az2 * t * t + az3 * t * t * t;

                List<GeneralVector> points = new List<GeneralVector>();

                // The step is added repeatedly, so rounding can leave the last in-loop t just
                // under 1. For example, Segments=4 gives t=0, 0.25, 0.5, 0.75 plus the end sample,
                // 5 points in all. A value like 20 can produce one extra sample close to 1.
                double step = 1d / this.Segments;
                double t = 0d;

                for (; t < 1d; t += step)
                {
                    points.Add(GeneralVector.Cartesian(f1(t), f2(t), f3(t)));
                }

                // The loop only exits once t reaches 1 or more, so this block always runs and pins
                // the final sample to the exact end point.
                if (t >= 1d)
                {
                    t = 1d;
                    points.Add(GeneralVector.Cartesian(f1(t), f2(t), f3(t)));
                }


                return points;
            }
        }

        /// <summary>
        /// Uses the cached polynomial. Values of t outside [0,1] extrapolate beyond the end points
        /// instead of failing.
        /// </summary>
        public GeneralVector ExecuteGeneralCurveEquation(double t)
        {
            var myG = GetCurveEquation();
           
            return myG(t);
        }
        /// <summary>
        /// Convenience overload for rational parameters. For example, (1,4) evaluates at t=0.25. A
        /// zero denominator gives an infinite or NaN parameter.
        /// </summary>
        public GeneralVector ExecuteGeneralCurveEquation(int numerator, int denominator)
        {
            return ExecuteGeneralCurveEquation((double)numerator / (double)denominator);
        }
        /// <summary>
        /// The derivative curve is computed once from the first four points and reused until
        /// ClearCache.
        /// </summary>
        public GeneralVector Tangent(double u)
        {
            if (_TangentCurve == null) _TangentCurve = GetCurve().Tangent();
            return _TangentCurve.Execute(u);
        }
        public GeneralVector Normal(double u)
        {
            throw new NotSupportedException();
        }

        public ICurve[] GetEnclosedCurves() { return null; }

        public bool IsStrip { get { return false; } }

        public bool IsClosed { get { return false; } }

        /// <summary>
        /// Reads indices 0 to 3 only, so it needs at least four points. Any point beyond the fourth
        /// is ignored.
        /// </summary>
        public Geometry.Curve GetCurve()
        {
            return new Geometry.Curve(this.ControlPoints[0].Center, this.ControlPoints[1].Center, this.ControlPoints[2].Center, this.ControlPoints[3].Center);
        }

        /// <summary>
        /// Same four points in reverse order. The control list itself is not changed.
        /// </summary>
        public Geometry.Curve GetReversedCurve()
        {
            return new Geometry.Curve(this.ControlPoints[3].Center, this.ControlPoints[2].Center, this.ControlPoints[1].Center, this.ControlPoints[0].Center);
        }

        /// <summary>
        /// Arc length cached on first read, reset by ClearCache.
        /// </summary>
        private double? _Length = null;
        public double Length
        {
            get
            {
                if(!_Length.HasValue) 
                {
                    _Length =  this.GetCurve().Length;
                }

                return _Length.Value; 
            }
        }

        /// <summary>
        /// Approximates the parameter t of a point near the curve. It starts from a chord-distance
        /// guess, then walks t in steps proportional to the remaining gap. The returned value is
        /// not clamped and can lie outside [0,1], which callers such as FindBezierBetween check.
        /// </summary>
        public double FindParameterFromPoint(GeneralVector mp)
        {
            double x = (mp - this[0].Center).CartesianLength;
            double dist = (this[1].Center - mp).CartesianLength;
            double body = 0;
            // Initial guess: straight-line distance from P0 divided by arc length. For example, a
            // point 3 units from P0 on a curve of length 10 starts at t=0.3.
            body = x / Length;
            Func<double, GeneralVector> myG = GetCurveEquation();
            GeneralVector diff = mp - myG(body);
            double distanceDiff = diff.CartesianLength;
            int maxTrials = 20;
            bool negative = false;
            // The step divisor stays at the full length throughout, so each step moves t by half
            // the current gap as a fraction of the arc length.
            double lastBodyDistance = this.Length;
            // The search stops when within 0.1 world units, once t passes 1, or after 20 steps,
            // whichever comes first.
            while (distanceDiff > 0.1 && body <= 1 && maxTrials > 0)
            {
                if (negative)
                    body = body - (0.5 * distanceDiff / lastBodyDistance);
                else
                    body = body + (0.5 * distanceDiff / lastBodyDistance);

                double currentDistance = (mp - ExecuteGeneralCurveEquation(body)).CartesianLength;

                // A growing distance means the last step overshot, so the direction flips for the
                // next step.
                if (currentDistance > distanceDiff) negative = !negative;

                distanceDiff = currentDistance;

                maxTrials--;
            }
            return body;
        }

        /// <summary>
        /// Sets SnappedPoint to the best candidate under the cursor. Candidates are checked in the
        /// order nearest point, start/end, midpoint, so a later match replaces an earlier one.
        /// </summary>
        internal override void SnapPointOn(Mouse3DArgs m3p, bool tangent, bool start_end, bool mid, bool grid, bool intersection)
        {
            // Returns early when none of the flags used below is set.
            if (!tangent && !start_end && !mid && !intersection) return;

            // Snap tolerance as a percentage of arc length. For example, a curve 20 units long
            // snaps when the cursor is within 3 units of an end point or the midpoint.
            double percentageThreshold = 15;
            GeneralVector p = m3p.BaseGrid_Point;
            double x = FindParameterFromPoint(p);
            GeneralVector t0 = ExecuteGeneralCurveEquation(x);
            if (tangent) this.SnappedPoint = new SpacePoint(t0);

            // Start and end snap to the existing SpacePoint objects rather than copies, so a new
            // model attached there shares the curve's end point.
            if (start_end)
            {
                double startPercentage = ((p - this[0].Center).CartesianLength / Length) * 100;
                double endPercentage = ((p - this[3].Center).CartesianLength / Length) * 100;
                if (startPercentage <= percentageThreshold) this.SnappedPoint = this[0];
                if (endPercentage <= percentageThreshold) this.SnappedPoint = this[3];
            }

            // The midpoint is taken at t=0.5, which is the middle of the parameter range, not
            // necessarily half the arc length.
            if (mid) 
            {
                GeneralVector mid1 = ExecuteGeneralCurveEquation(0.5);
                double percent = ((p - mid1).CartesianLength / Length) * 100;
                if (percent <= percentageThreshold) this.SnappedPoint = new SpacePoint(mid1) { Owner = this };
            }
        }

        /// <summary>
        /// Turns a straight line into a Bezier lying on it. The line's end point objects are
        /// detached from the line and reused, and the inner points sit at 30% and 70% along it.
        /// </summary>
        public static SpaceBezierCurve MakeLineCurveFrom(SpaceLine v)
        {
            const double STEPONE = 0.3, STEPTWO = 0.7;

            SpaceBezierCurve aux = new SpaceBezierCurve();
            // The line gives up ownership before the point joins the curve, so the point no longer
            // lists the line as an owner.
            v.FirstSpacePoint.RemoveOwner(v);
            aux.AddSpacePoint(v.FirstSpacePoint);//0
            SpacePoint interpolated = new SpacePoint(v.ExecuteGeneralCurveEquation(STEPONE));
            aux.AddSpacePoint(interpolated);//1
            interpolated = new SpacePoint(v.ExecuteGeneralCurveEquation(STEPTWO));
            aux.AddSpacePoint(interpolated);//2
            v.LastSpacePoint.RemoveOwner(v);
            aux.AddSpacePoint(v.LastSpacePoint);//3

            return aux;
        }
        /// <summary>
        /// Same construction for two loose points. p1 and p2 are reused as the curve's end points
        /// and become owned by the new curve.
        /// </summary>
        public static SpaceBezierCurve MakeLineCurveFrom(SpacePoint p1, SpacePoint p2)
        {
            const double STEPONE = 0.3, STEPTWO = 0.7;

            SpaceBezierCurve aux = new SpaceBezierCurve();
            Line l = new Line(p1.Center, p2.Center);
            aux.AddSpacePoint(p1);//0
            SpacePoint interpolated = new SpacePoint(l.Execute(STEPONE));
            aux.AddSpacePoint(interpolated);//1
            interpolated = new SpacePoint(l.Execute(STEPTWO));
            aux.AddSpacePoint(interpolated);//2
            aux.AddSpacePoint(p2);//3

            return aux;
        }

        /// <summary>
        /// Splits with de Casteljau's construction at t, giving two curves that together trace the
        /// original. For example, X values 0,1,2,3 at t=0.5 give a1=0.5, a2=1.5, a3=2.5, b1=1, b2=2
        /// and c=1.5. All points are new, so nothing is shared with this curve.
        /// </summary>
        public Tuple<SpaceBezierCurve, SpaceBezierCurve> SplitAt(double t)
        {
            GeneralVector one = _ControlPoints[0].Center;
            GeneralVector two = _ControlPoints[1].Center;
            GeneralVector three = _ControlPoints[2].Center;
            GeneralVector four = _ControlPoints[3].Center;

            //Split and interpolate two
            GeneralVector a1 = (1 - t) * one + t * two;
            GeneralVector a2 = (1 - t) * two + t * three;
            GeneralVector a3 = (1 - t) * three + t * four;

            GeneralVector b1 = (1 - t) * a1 + t * a2;
            GeneralVector b2 = (1 - t) * a2 + t * a3;

            GeneralVector c = (1 - t) * b1 + t * b2;
            //end split and interpolate two

            SpaceBezierCurve f1 = new SpaceBezierCurve();
            f1.AddPoint(one);
            f1.AddPoint(a1);
            f1.AddPoint(b1);
            f1.AddPoint(c);

            // The second half starts at the split point c and ends at the original P3, with b2 and
            // a3 as its inner points.
            SpaceBezierCurve f2 = new SpaceBezierCurve();
            f2.AddPoint(c);
            f2.AddPoint(b2);
            f2.AddPoint(a3);
            f2.AddPoint(four);

            Tuple<SpaceBezierCurve, SpaceBezierCurve> curves = new Tuple<SpaceBezierCurve, SpaceBezierCurve>(f1, f2);

            return curves;
        }
        /// <summary>
        /// Same split as SplitAt(double), but the halves reuse this curve's original end
        /// SpacePoints. Both halves also hold one shared SpacePoint at the split, so moving it
        /// moves both joined ends together.
        /// </summary>
        public Tuple<SpaceBezierCurve, SpaceBezierCurve> SharedSplitAt(double t)
        {
            GeneralVector one = _ControlPoints[0].Center;
            GeneralVector two = _ControlPoints[1].Center;
            GeneralVector three = _ControlPoints[2].Center;
            GeneralVector four = _ControlPoints[3].Center;

            //Split and interpolate two
            GeneralVector a1 = (1 - t) * one + t * two;
            GeneralVector a2 = (1 - t) * two + t * three;
            GeneralVector a3 = (1 - t) * three + t * four;

            GeneralVector b1 = (1 - t) * a1 + t * a2;
            GeneralVector b2 = (1 - t) * a2 + t * a3;

            GeneralVector c = (1 - t) * b1 + t * b2;
            //end split and interpolate two

            SpacePoint mid2 = new SpacePoint(c);

            SpaceBezierCurve f1 = new SpaceBezierCurve();
            f1.AddSpacePoint(_ControlPoints[0]);
            f1.AddPoint(a1);
            f1.AddPoint(b1);
            f1.AddSpacePoint(mid2);

            SpaceBezierCurve f2 = new SpaceBezierCurve();
            f2.AddSpacePoint(mid2);
            f2.AddPoint(b2);
            f2.AddPoint(a3);
            f2.AddSpacePoint(_ControlPoints[3]);

            Tuple<SpaceBezierCurve, SpaceBezierCurve> curves = new Tuple<SpaceBezierCurve, SpaceBezierCurve>(f1, f2);

            return curves;
        }
        /// <summary>
        /// Returns the part of this curve between two points assumed to lie on it. The original is
        /// returned unchanged when they are already its ends. Otherwise it splits at the estimated
        /// parameters and pins the resulting ends to the given SpacePoint objects.
        /// </summary>
        public SpaceBezierCurve FindBezierBetween(SpacePoint spacePoint1, SpacePoint spacePoint2)
        {
            // Either order of the end points matches, so the caller may get this curve back
            // running opposite to how it asked.
            if (this[0].Equals(spacePoint1) && this[3].Equals(spacePoint2)) return this;
            else if (this[3].Equals(spacePoint1) && this[0].Equals(spacePoint2)) { return this; }

            double x1, x2;
            x1 = this.FindParameterFromPoint(spacePoint1.Center);
            x2 = this.FindParameterFromPoint(spacePoint2.Center);

            // spacePoint1 is the start, so the piece from 0 to spacePoint2's parameter is the
            // answer.
            if (this[0].Equals(spacePoint1))
            {
                var cs = this.SplitAt(x2);
                cs.Item1.SetPoint(0, spacePoint1);
                cs.Item1.SetPoint(3, spacePoint2);

                return cs.Item1;
            }
            else if (this[3].Equals(spacePoint1))
            {
                // spacePoint1 is the end, so the answer is the tail piece after spacePoint2. Its
                // start is set to spacePoint2 and its end to spacePoint1.
                var cs = this.SplitAt(x2);
                cs.Item2.SetPoint(3, spacePoint1);
                cs.Item2.SetPoint(0, spacePoint2);

                return cs.Item2;
            }

            // General case: cut at spacePoint1 first. cr1 runs from the start to spacePoint1 and
            // cr2 from spacePoint1 to the end.
            var curves = this.SplitAt(x1);

            SpaceBezierCurve cr1 = curves.Item1;
            SpaceBezierCurve cr2 = curves.Item2;

            cr1.SetPoint(0, this[0]);
            cr1.SetPoint(3, spacePoint1);

            cr2.SetPoint(0, spacePoint1);
            cr2.SetPoint(3, this[3]);

            // If spacePoint2 is this curve's end, the piece after spacePoint1 is already the
            // result.
            if (this[3].Equals(spacePoint2)) {
                return cr2;
            }
            else if (this[0].Equals(spacePoint1)) {
                return cr1;
            }

            // Finds which of the two pieces contains spacePoint2 by checking whether its estimated
            // parameter falls inside [0,1] on that piece.
            var tbz1 = cr1.FindParameterFromPoint(spacePoint2.Center);
            var tbz2 = cr2.FindParameterFromPoint(spacePoint2.Center);

            // spacePoint2 lies on the first piece. Comparing the original parameters picks the
            // segment between the two points: Item2 runs from spacePoint2 to spacePoint1 when x1
            // is greater.
            if (tbz1 >= 0 && tbz1 <= 1)
            {
                Tuple<SpaceBezierCurve, SpaceBezierCurve> cs;

                cs = cr1.SplitAt(tbz1);

                cs.Item1.SetPoint(0, cr1[0]);
                cs.Item1.SetPoint(3, spacePoint2);

                cs.Item2.SetPoint(0, spacePoint2);
                cs.Item2.SetPoint(3, cr1[3]);

                // Same rule as the branch below: x1 > x2 means spacePoint2 comes before
                // spacePoint1 along the curve.
                if (x1 > x2) return cs.Item2;
                else return cs.Item1;
            }
            else if (tbz2 >= 0 && tbz2 <= 1)
            {
                Tuple<SpaceBezierCurve, SpaceBezierCurve> cs;

                cs = cr2.SplitAt(tbz2);

                cs.Item1.SetPoint(0, cr2[0]);
                cs.Item1.SetPoint(3, spacePoint2);

                cs.Item2.SetPoint(0, spacePoint2);
                cs.Item2.SetPoint(3, cr2[3]);

                if (x1 > x2) return cs.Item2;
                else return cs.Item1;
            }
            else {
                // Neither piece contains spacePoint2 within [0,1]. Both estimates are logged
                // before giving up.
                GraphicalLogger.LogWarning(string.Format("tbz1 = {0}, and tbz2= {1}", tbz1, tbz2));
                throw new ModelingException("Can't split the bezier curve");
            }
        }

        /// <summary>
        /// Shifts every control point, Center and the centroid by UpVector extended to the given
        /// length, and adds the same vector to UpVector itself.
        /// </summary>
        public void MoveAlongNormal(double length)
        {
            var normalDirection = this.UpVector.Extend(length);

            // Must be computed before UpVector changes, since the offset applied to the points
            // comes from the old value.
            this.UpVector = this.UpVector + normalDirection;
            foreach (var sp in this.ControlPoints)
            {
                sp.Center = sp.Center + normalDirection;
            }
            this.Center = this.Center + normalDirection;
            this._Centroid.Center = Center;

            this.ClearCache();
        }
        /// <summary>
        /// Like MoveAlongNormal, this clears the cache, so the cached equation and length are
        /// rebuilt after a rotation.
        /// </summary>
        public void RotateAround(Axis axis, double angle)
        {
            // Every position-bearing part is revolved by the same angle, so the curve moves as a
            // rigid body. The centroid follows the new Center.
            this.UpVector = axis.Revolve(this.UpVector, angle);
            this.Center = axis.Revolve(this.Center, angle);
            this._Centroid.Center = Center;
            foreach (var sp in this.ControlPoints)
            {
                sp.Center = axis.Revolve(sp.Center, angle);
            }

            this.ClearCache();
        }
        /// <summary>
        /// A rotation about NormalAxis; all bookkeeping is done in RotateAround.
        /// </summary>
        public void Twist(double twistingAngle)
        {
            this.RotateAround(NormalAxis, twistingAngle);
        }
        /// <summary>
        /// Negates UpVector only. Points and caches are untouched because the shape does not
        /// change.
        /// </summary>
        public void InvertNormal()
        {
            this.UpVector = GeneralVector.Zero - this.UpVector;
        }

        /// <summary>
        /// Makes a geometric copy with new SpacePoints and a new Id, so editing the copy does not
        /// move this curve. UpVector, DrawingPlane and Center are copied, and the material comes
        /// from the Curve constructor.
        /// </summary>
        public IMovableBody Copy()
        {
            var curve = new SpaceBezierCurve(this.GetCurve());
            curve.UpVector = this.UpVector;
            curve.DrawingPlane = this.DrawingPlane;
            curve.Center = this.Center;
            curve._Centroid.Center = this.Center;

            return curve;
        }

        /// <summary>
        /// Writes the curve's Guid and the Ids of its first four control points as attributes. The
        /// points are referenced by Id, so they must be serialized elsewhere for loading to
        /// succeed.
        /// </summary>
        public override string ToXml(short tabs = 0)
        {
            string init = string.Format(@"<BezierCurve Guid=""{0}"" Point_1=""{1}"" Point_2=""{2}"" Point_3=""{3}"" Point_4=""{4}"" >",
                this.Id.ToString(), 
                this.ControlPoints[0].Id.ToString(),
                this.ControlPoints[1].Id.ToString(),
                this.ControlPoints[2].Id.ToString(),
                this.ControlPoints[3].Id.ToString());
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.AppendLine(GetTabs(tabs) + init);
            // The owned-models block is written only when there is at least one, and each model is
            // listed by Guid alone.
            if (_MyModels.Count > 0) 
            {
                sb.AppendLine(GetTabs(tabs + 1) + "<OwnedModels>");
                foreach (var m in _MyModels)
                {
                    string init1 = string.Format(@"<Model Guid=""{0}"" />", m.Id.ToString());
                    sb.AppendLine(GetTabs((short)(tabs + 2)) + init1);
                }
                sb.AppendLine(GetTabs(tabs + 1) + "</OwnedModels>");
            }
            sb.AppendLine(GetTabs(tabs) + "</BezierCurve>");
            return sb.ToString();
        }

        /// <summary>
        /// Finds or makes a Bezier between two points. It tries a Bezier owner both points share
        /// first, then a shared circle or arc. It falls back to a straight-line Bezier when nothing
        /// suitable is shared.
        /// </summary>
        public static SpaceBezierCurve DiscoverCurveBetweenPoints(SpacePoint p1, SpacePoint p2)
        {
            Model[] ownerModels;
            // Do_I_HaveOwnersOf returns how many owners the points share and fills ownerModels
            // with them. Zero means no common model.
            if (p1.Do_I_HaveOwnersOf(p2, out ownerModels) > 0)
            {
                SpaceBezierCurve curve = ownerModels.FirstOrDefault(bb => bb is SpaceBezierCurve) as SpaceBezierCurve;
                if (curve == null)
                {
                    // The circle lookup also accepts SpaceArc instances, but an arc is kept only
                    // if the cast to SpaceCircle succeeds. Otherwise the arc branch below handles
                    // it.
                    SpaceCircle circle = ownerModels.FirstOrDefault(bb => bb is SpaceCircle || bb is SpaceArc) as SpaceCircle;
                    SpaceArc arc = ownerModels.FirstOrDefault(bb => bb is SpaceArc) as SpaceArc;
                    if (circle != null)
                    {
                        SpaceBezierCurve whatwewant = circle.FindBezierBetween(p1, p2);
                        if (whatwewant == null) return SpaceBezierCurve.MakeLineCurveFrom(p1, p2);
                        return whatwewant;
                    }
                    else if (arc != null)
                    {
                        // For an arc the whole arc's Bezier is returned, without trimming it to p1
                        // and p2.
                        return arc.GetBezierCurve();
                    }
                    else
                    {
                        return SpaceBezierCurve.MakeLineCurveFrom(p1, p2);
                    }
                }
                else
                {
                    return curve.FindBezierBetween(p1, p2);
                }
            }
            else
            {
                return SpaceBezierCurve.MakeLineCurveFrom(p1, p2);
            }
        }

        /// <summary>
        /// Float overload used by Split and the intersection code. It works on the XY projections
        /// from p0 to p3, so every resulting point has whatever Z ToGeneralVector assigns, not the
        /// original Z. It splits with the same de Casteljau steps as the double overload.
        /// </summary>
        public Tuple<SpaceBezierCurve, SpaceBezierCurve> SplitAt(float t)
        {
            Vector2 a1 = (1 - t) * this.p0 + t * this.p1;
            Vector2 a2 = (1 - t) * this.p1 + t * this.p2;
            Vector2 a3 = (1 - t) * this.p2 + t * this.p3;

            Vector2 b1 = (1 - t) * a1 + t * a2;
            Vector2 b2 = (1 - t) * a2 + t * a3;

            Vector2 c = (1 - t) * b1 + t * b2;

            SpaceBezierCurve f1 = new SpaceBezierCurve(
                new SpacePoint(this.p0.ToGeneralVector()) { Owner = this },
                new SpacePoint(a1.ToGeneralVector()) { Owner = this },
                new SpacePoint(b1.ToGeneralVector()) { Owner = this },
                new SpacePoint(c.ToGeneralVector()) { Owner = this });

            SpaceBezierCurve f2 = new SpaceBezierCurve(
                new SpacePoint(c.ToGeneralVector()) { Owner = this },
                new SpacePoint(b2.ToGeneralVector()) { Owner = this },
                new SpacePoint(a3.ToGeneralVector()) { Owner = this },
                new SpacePoint(this.p3.ToGeneralVector()) { Owner = this });
            Tuple<SpaceBezierCurve, SpaceBezierCurve> curves = new Tuple<SpaceBezierCurve, SpaceBezierCurve>(f1, f2);

            return curves;
        }

        /// <summary>
        /// Halves the curve at t=0.5. The float literal selects the 2D overload.
        /// </summary>
        public SpaceBezierCurve[] Split()
        {
            var tuple = this.SplitAt(0.5f);
            return new SpaceBezierCurve[] { tuple.Item1, tuple.Item2 };
        }

        /// <summary>
        /// 2D views of the four control points used by the intersection routines. Each read
        /// converts again from the current point.
        /// </summary>
        private Vector2 p0 { get { return _ControlPoints[0].Center.ToVector2(); } }
        private Vector2 p1 { get { return _ControlPoints[1].Center.ToVector2(); } }
        private Vector2 p2 { get { return _ControlPoints[2].Center.ToVector2(); } }
        private Vector2 p3 { get { return _ControlPoints[3].Center.ToVector2(); } }

        /// <summary>
        /// Tests whether the axis-aligned XY boxes around two control polygons overlap. By the
        /// convex hull property each box contains its curve, so false proves the curves cannot
        /// meet. Touching boxes count as overlapping.
        /// </summary>
        public static bool IntersectBB(SpaceBezierCurve a, SpaceBezierCurve b)
        {
            float al, ar, bl, br;
            // Start from the end points, then widen with p2 and p1. Each can extend only one side,
            // since a value cannot be both below the minimum and above the maximum.
            if (a.p0.X > a.p3.X)
            { al = a.p3.X; ar = a.p0.X; }
            else
            { al = a.p0.X; ar = a.p3.X; }
            if (a.p2.X < al) al = a.p2.X;
            else if (a.p2.X > ar) ar = a.p2.X;
            if (a.p1.X < al) al = a.p1.X;
            else if (a.p1.X > ar) ar = a.p1.X;

            float at, ab;
            if (a.p0.Y > a.p3.Y)
            { at = a.p3.Y; ab = a.p0.Y; }
            else
            { at = a.p0.Y; ab = a.p3.Y; }
            if (a.p2.Y < at) at = a.p2.Y;
            else if (a.p2.Y > ab) ab = a.p2.Y;
            if (a.p1.Y < at) at = a.p1.Y;
            else if (a.p1.Y > ab) ab = a.p1.Y;

            if (b.p0.X > b.p3.X)
            { bl = b.p3.X; br = b.p0.X; }
            else
            { bl = b.p0.X; br = b.p3.X; }
            if (b.p2.X < bl) bl = b.p2.X;
            else if (b.p2.X > br) br = b.p2.X;
            if (b.p1.X < bl) bl = b.p1.X;
            else if (b.p1.X > br) br = b.p1.X;

            float bt0, bb0;
            if (b.p0.Y > b.p3.Y)
            { bt0 = b.p3.Y; bb0 = b.p0.Y; }
            else
            { bt0 = b.p0.Y; bb0 = b.p3.Y; }
            if (b.p2.Y < bt0) bt0 = b.p2.Y;
            else if (b.p2.Y > bb0) bb0 = b.p2.Y;
            if (b.p1.Y < bt0) bt0 = b.p1.Y;
            else if (b.p1.Y > bb0) bb0 = b.p1.Y;

            // The boxes are apart when one lies fully left of, right of, above or below the other.
            if (al > br || at > bb0 || bl > ar || bt0 > ab) return false;

            return true;
        }

        /// <summary>
        /// Subdivides both curves in halves while their depths allow, keeping only pairs whose
        /// boxes overlap. t0..t1 and u0..u1 track each piece's range in the original parameters,
        /// and every hit is written at parameters[0 or 1][index] before index is increased.
        /// </summary>
        public static void RecursivelyIntersect(SpaceBezierCurve a, double t0, double t1, double deptha,
             SpaceBezierCurve b, double u0, double u1, double depthb,
             double[][] parameters, ref int index)
        {
            if (deptha > 0)
            {
                // Both curves are split in the same step while both have depth left. Each of the
                // four sub-pairs recurses only if its boxes overlap.
                SpaceBezierCurve[] aSplit = a.Split();
                double tMid = (t0 + t1) * 0.5;
                deptha--;
                if (depthb > 0)
                {
                    SpaceBezierCurve[] bSplit = b.Split();
                    double uMid = (u0 + u1) * 0.5;
                    depthb--;
                    if (IntersectBB(aSplit[0], bSplit[0]))
                        RecursivelyIntersect(aSplit[0], t0, tMid, deptha, bSplit[0], u0, uMid, depthb, parameters, ref index);
                    if (IntersectBB(aSplit[1], bSplit[0]))
                        RecursivelyIntersect(aSplit[1], tMid, t1, deptha, bSplit[0], u0, uMid, depthb, parameters, ref index);
                    if (IntersectBB(aSplit[0], bSplit[1]))
                        RecursivelyIntersect(aSplit[0], t0, tMid, deptha, bSplit[1], uMid, u1, depthb, parameters, ref index);
                    if (IntersectBB(aSplit[1], bSplit[1]))
                        RecursivelyIntersect(aSplit[1], tMid, t1, deptha, bSplit[1], uMid, u1, depthb, parameters, ref index);
                }
                else
                {
                    if (IntersectBB(aSplit[0], b))
                        RecursivelyIntersect(aSplit[0], t0, tMid, deptha, b, u0, u1, depthb, parameters, ref index);
                    if (IntersectBB(aSplit[1], b))
                        RecursivelyIntersect(aSplit[1], tMid, t1, deptha, b, u0, u1, depthb, parameters, ref index);
                }
            }
            else if (depthb > 0)
            {
                SpaceBezierCurve[] bSplit = b.Split();
                double uMid = (u0 + u1) * 0.5;
                depthb--;
                if (IntersectBB(a, bSplit[0]))
                    RecursivelyIntersect(a, t0, t1, deptha, bSplit[0], u0, uMid, depthb, parameters, ref index);
                if (IntersectBB(a, bSplit[1]))
                    RecursivelyIntersect(a, t0, t1, deptha, bSplit[1], uMid, u1, depthb, parameters, ref index);
            }
            else
            {
                // At full depth each piece is flat enough to treat as the chord from p0 to p3. The
                // hit is the intersection of the two chords.
                float adx = a.p3.X - a.p0.X;
                float ady = a.p3.Y - a.p0.Y;
                float bdx = b.p3.X - b.p0.X;
                float bdy = b.p3.Y - b.p0.Y;

                float axb = bdx * ady - bdy * adx;

                // A cross product too small to change 1.0 means the chords are parallel or nearly
                // so, and no hit is recorded.
                if (1.0 + axb == 1.0) return;

                double iaxb = 1 / axb;

                float dx = b.p0.X - a.p0.X;
                float dy = b.p0.Y - a.p0.Y;

                // ta and tb are positions along chord a and chord b. Both must be in [0,1] for the
                // chords themselves, and not only their lines, to cross.
                double ta = (bdx * dy - bdy * dx) * iaxb;
                double tb = (adx * dy - ady * dx) * iaxb;
                if (ta < 0 || ta > 1 || tb < 0 || tb > 1) return;

                // Maps the local chord positions back to the original curves. For example, a piece
                // covering t 0.5 to 0.75 with ta=0.4 gives t=0.6.
                parameters[0][index] = t0 + ta * (t1 - t0);
                parameters[1][index] = u0 + tb * (u1 - u0);
                index++;
            }
        }

        /// <summary>
        /// Depth-formula constants: square root of 2, and a flatness target of 1/16384 expressed as
        /// its inverse.
        /// </summary>
        private const double M_SQRT2 = 1.4142135623730951;
        private const double INV_EPS = 1 << 14;
        private static double log4(double x)
        {
            return Math.Log(x, 4);
        }
        private static Vector2 vabs(Vector2 a)
        {
            return new Vector2(Math.Abs(a.X), Math.Abs(a.Y));
        }
        /// <summary>
        /// Returns two arrays of equal length: curve a parameters in [0] and matching curve b
        /// parameters in [1]. Both are empty when the curves' boxes do not overlap. Up to nine hits
        /// are collected.
        /// </summary>
        public static double[][] FindIntersections(SpaceBezierCurve a, SpaceBezierCurve b)
        {
            double[][] parameters = new double[2][];
            parameters[0] = new double[9];
            parameters[1] = new double[9];
            int index = 0;

            if (IntersectBB(a, b))
            {
                // Each curve's flatness is measured by the largest absolute second difference of
                // its control points per axis. Each halving quarters this value, which is why the
                // depth below uses log base 4.
                Vector2 da = vabs(a.p2 - a.p1 - (a.p1 - a.p0));
                Vector2 db = vabs(a.p3 - a.p2 - (a.p2 - a.p1));

                Vector2 maxda;
                if (da.X > db.X) maxda.X = da.X;
                else maxda.X = db.X;

                if (da.Y > db.Y) maxda.Y = da.Y;
                else maxda.Y = db.Y;

                da = vabs(b.p2 - b.p1 - (b.p1 - b.p0));
                db = vabs(b.p3 - b.p2 - (b.p2 - b.p1));

                Vector2 maxdb;
                if (da.X > db.X) maxdb.X = da.X;
                else maxdb.X = db.X;
                if (da.Y > db.Y) maxdb.Y = da.Y;
                else maxdb.Y = db.Y;


                double max;
                if (maxda.X > maxda.Y) max = maxda.X;
                else max = maxda.Y;

                int deptha;
                // The depth is how many halvings bring the flatness bound under the tolerance. For
                // example, max=1 gives log4(0.75*sqrt2*16384), which is about 7.04, so depth 8. A
                // near-zero max means the curve is already a line and needs no splitting.
                if (max * 0.75 * M_SQRT2 + 1.0 == 1.0) deptha = 0;
                else deptha = (int)Math.Ceiling(log4(M_SQRT2 * 0.75 * INV_EPS * max));

                if (maxdb.X > maxdb.Y) max = maxdb.X;
                else max = maxdb.Y;

                int depthb;
                if (max * 0.75 * M_SQRT2 + 1.0 == 1.0) depthb = 0;
                else depthb = (int)Math.Ceiling(log4(M_SQRT2 * 0.75 * INV_EPS * max));

                RecursivelyIntersect(a, 0, 1, deptha, b, 0, 1, depthb, parameters, ref index);
            }
            // The -1 marks the end of valid entries in the working arrays. Only the first index
            // entries are copied out, so it never appears in the result.
            if (index < 9)
                parameters[0][index] = parameters[1][index] = -1;

            // Trims the fixed-size working arrays to the number of hits actually found.
            List<double> ts1 = new List<double>(index);
            List<double> ts2 = new List<double>(index);
            for (int i = 0; i < index; i++)
            {
                ts1.Add(parameters[0][i]);
                ts2.Add(parameters[1][i]);
            }

            return new double[][] { ts1.ToArray(), ts2.ToArray() };
        }

        /// <summary>
        /// Builds a line between the two points, converts it to a Bezier and intersects it with
        /// this curve. The hits are evaluated on this curve at its parameters and returned as 2D
        /// points, so they lie within the segment's extent.
        /// </summary>
        public Vector2[] FindIntersectionsWithRay(Vector2 firstPoint, Vector2 lastPoint)
        {
            SpaceLine sx = new SpaceLine(firstPoint.ToGeneralVector(), lastPoint.ToGeneralVector());
            double[][] intersections = FindIntersections(this, sx.ToBezierCurve());

            List<Vector2> retPoints = new List<Vector2>();
            for (int i = 0; i < intersections[0].Length; i++)
                retPoints.Add(ExecuteGeneralCurveEquation((float)(intersections[0][i])).ToVector2());

            return retPoints.ToArray();
        }
    }
}
