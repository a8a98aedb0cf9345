/*
 * Builds an outline point by point that mixes straight line strips with four-point Bézier curves,
 * then serves it as one parametric curve. During modelling FuturePoint holds a preview.
 * ConfirmFuturePoint commits it to _Points and to whichever submodel is open in LastStrip or
 * LastCurve, as CurvesMode decides, and opens a new submodel when the mode changes or a curve
 * reaches four control points. MakePolygon or AfterModelingEnd settles the open submodel and
 * clears both references. Segments and SegmentsFraction then split a global parameter u between
 * the pieces, and the move, rotate and copy methods act on Center, UpVector and the points
 * together.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using Geometry;
using System.ComponentModel;
using OpenTK.Graphics.OpenGL;
using FantasticMesh.Modeling.Meshing;

namespace FantasticMesh.Modeling
{
    /// <summary>
    /// HybridLineCurveStrip is a 1D Topology that consists of points in SpaceLineStrip and SpaceBezierCurve.
    /// </summary>
    public class HybridLineCurveStrip : Model, I1DTopology, ICurve, IMovableBody, IEnumerable<GeneralVector>, ISubModels
    {
        /// <summary>
        /// Follows Center: RefreshCentroid, MoveAlongNormal and RotateAround each copy Center into
        /// it.
        /// </summary>
        public readonly SpacePoint Centroid;

        bool _Selected;

        ICurve[] _Segments;
        /// <summary>
        /// Every committed point in order, flagged when it was confirmed in curve mode; AddPoint
        /// always stores the flag as false.
        /// </summary>
        List<HybridPoint> _Points = new List<HybridPoint>();

        /// <summary>
        /// Submodels in drawing order, where each one after the first starts at the point the
        /// previous one ended on.
        /// </summary>
        ObservableCollection<Model> _InnerLinesAndCurves = new ObservableCollection<Model>();

        public HybridLineCurveStrip()
        {
            this.SurfaceMaterial = Materials.Pewter;
            this.Centroid = new SpacePoint(GeneralVector.Cartesian(0, 0, 0)) { Owner = this };
        }

        public HybridLineCurveStrip(Guid id) : base(id)
        {
            this.SurfaceMaterial = Materials.Pewter;
            this.Centroid = new SpacePoint(GeneralVector.Cartesian(0, 0, 0)) { Owner = this };
        }

        /// <summary>
        /// The open submodel that receives confirmed points. LastStrip starts as an empty strip so
        /// the first points have a target. Each ConfirmFuturePoint leaves one of the pair set and
        /// the other null, and MakePolygon and AfterModelingEnd set both to null.
        /// </summary>
        SpaceLineStrips LastStrip = new SpaceLineStrips();
        SpaceBezierCurve LastCurve = null;

        /// <summary>
        /// Appends to LastStrip whatever CurvesMode says, so it needs LastStrip to be set, as it is
        /// from construction until a point is confirmed in curve mode. The strip is registered as a
        /// submodel only while the submodel list is still empty.
        /// </summary>
        public void AddPoint(SpacePoint point)
        {
            _Points.Add(new HybridPoint { Point = point });
            LastStrip.AddPoint(point);
            point.Owner = LastStrip;
            LastStrip.Owner = this;
            LastStrip.DrawingPlane = this.DrawingPlane;
            if (_InnerLinesAndCurves.Count == 0)
                _InnerLinesAndCurves.Add(LastStrip);
            RefreshCentroid();
        }

        /// <summary>
        /// Preview of the next point: rendering passes it to the open submodel, and
        /// ConfirmFuturePoint commits it and then clears it.
        /// </summary>
        public SpacePoint FuturePoint { get; set; }

        public void ConfirmFuturePoint()
        {
            SpacePoint fp = this.FuturePoint;
            _Points.Add(new HybridPoint { Point = fp, IsCurveControlPoint = CurvesMode });
            FuturePoint = null;
            if (CurvesMode)
            {
                // When switching from lines to a curve, the strip's last point becomes the curve's
                // first control point. A strip holding only that one point is dropped, so strip
                // [A] followed by confirming B leaves just the curve [A, B].
                if (LastStrip != null)
                {
                    var lp = LastStrip.LastPoint;
                    LastStrip.FuturePoint = null;
                    if (LastStrip.PointsCount == 1)
                    {
                        _InnerLinesAndCurves.RemoveAt(_InnerLinesAndCurves.Count - 1);
                    }
                    LastStrip = null;

                    LastCurve = new SpaceBezierCurve();
                    LastCurve.AddSpacePoint(lp);
                    LastCurve.AddSpacePoint(fp);
                    _InnerLinesAndCurves.Add(LastCurve);
                }
                else
                {
                    // A curve holding three control points takes fp as its fourth, and a new curve
                    // starts at fp: curve [A, B, C] plus D gives [A, B, C, D] and a new curve [D].
                    if (LastCurve.ControlPoints.Count == 3)
                    {
                        LastCurve.AddSpacePoint(fp);
                        LastCurve.FuturePoint = null;
                        LastCurve = new SpaceBezierCurve();
                        LastCurve.AddSpacePoint(fp);
                        _InnerLinesAndCurves.Add(LastCurve);
                    }
                    else
                    {
                        LastCurve.AddSpacePoint(fp);
                    }
                }
                fp.Owner = LastCurve;
                LastCurve.Owner = this;
                LastCurve.DrawingPlane = this.DrawingPlane;
            }
            else
            {
                // When switching from a curve to lines, the new strip starts at the curve's last
                // control point, so curve [A, B, C] plus E gives curve [A, B, C, C] and strip [C,
                // E]. A curve holding only its start point is dropped from the submodels, while a
                // curve with two control points stays as it is.
                if (LastCurve != null)
                {
                    var lp = LastCurve.ControlPoints.Last();
                    LastStrip = new SpaceLineStrips();
                    LastStrip.DrawingPlane = this.DrawingPlane;
                    LastStrip.AddPoint(lp);
                    LastStrip.AddPoint(fp);
                    lp.Owner = this;
                    fp.Owner = this;

                    if (LastCurve.ControlPoints.Count == 3)
                    {
                        LastCurve.AddSpacePoint(lp);
                    }

                    if (LastCurve.ControlPoints.Count == 1)
                    {
                        _InnerLinesAndCurves.RemoveAt(_InnerLinesAndCurves.Count - 1);
                    }

                    LastCurve.FuturePoint = null;
                    LastCurve = null;
                    _InnerLinesAndCurves.Add(LastStrip);
                }
                else
                {
                    LastStrip.AddPoint(fp);
                }
                fp.Owner = LastStrip;
                LastStrip.Owner = this;
                LastStrip.DrawingPlane = this.DrawingPlane;
            }
            RefreshCentroid();

        }

        bool _IsPolygon = false;
        public bool IsPolygon 
        {
            get
            {
                return _IsPolygon;
            }
        }
        public void MakePolygon()
        {
            int total_points = _Points.Count;
            // A pending FuturePoint counts toward the minimum but is cleared below instead of
            // being added; fewer than two points in total throws ModelingException.
            if (FuturePoint != null)
                total_points++;

            if (total_points < 2)
                throw new ModelingException("3 Points needed for constructing a polygon");


            _IsPolygon = true;

            // An open strip is closed by appending the first point.
            if (LastStrip != null)
            {
                LastStrip.FuturePoint = null;
                LastStrip.AddPoint(_Points.First().Point);
            }
            else if (LastCurve != null)
            {
                // A curve holding only its start point, which is the last committed point, is
                // replaced by a straight strip from that point back to the first.
                if (LastCurve.ControlPoints.Count == 1)
                {
                    LastStrip = new SpaceLineStrips();
                    var last = _Points.Last().Point;
                    var first = _Points.First().Point;
                    LastStrip.AddPoint(last);
                    LastStrip.AddPoint(first);

                    last.Owner = this;
                    first.Owner = this;

                    _InnerLinesAndCurves.RemoveAt(_InnerLinesAndCurves.Count - 1);
                    _InnerLinesAndCurves.Add(LastStrip);
                }
                else if (LastCurve.ControlPoints.Count == 2)
                {
                    _InnerLinesAndCurves.RemoveAt(_InnerLinesAndCurves.Count - 1);

                    LastStrip = new SpaceLineStrips();
                    var first = LastCurve.ControlPoints[0];
                    var second = LastCurve.ControlPoints[1];
                    var last = _Points.First().Point;

                    LastStrip.AddPoint(first);
                    LastStrip.AddPoint(second);
                    LastStrip.AddPoint(last);

                    _InnerLinesAndCurves.Add(LastStrip);

                    first.Owner = this;
                    second.Owner = this;
                    last.Owner = this;
                }
                else if (LastCurve.ControlPoints.Count < 4)
                {
                    LastCurve.AddSpacePoint(_Points.First().Point);
                }

                LastCurve.FuturePoint = null;
            }

            FuturePoint = null;

            if(LastStrip != null) LastStrip.Owner = this;
            if (LastCurve != null) LastCurve.Owner = this;

            LastStrip = null;
            LastCurve = null;
        }

        public SpaceBezierCurve GetCurve(int index)
        {

            SpacePoint[] curvepoints = this._Points.Where(o => o.IsCurveControlPoint).Select(o => o.Point).ToArray();

            int starting1 = (index * 4) - 1;
            int starting2 = (index * 4) - 2;
            int starting3 = (index * 4) - 3;
            int starting4 = (index * 4) - 4;

            int change_dueto_linestrip = index - 1;

            starting1 -= change_dueto_linestrip;
            starting2 -= change_dueto_linestrip;
            starting3 -= change_dueto_linestrip;
            starting4 -= change_dueto_linestrip;

            return null;
        }

        /// <summary>
        /// The preview point is handed to the open submodel first so its pending segment is drawn.
        /// Line width is widened while the model is under the mouse and set back to 1 afterwards.
        /// </summary>
        public override void OpenGLRender()
        {
            if (FuturePoint != null)
            {
                if (LastStrip != null)
                    LastStrip.FuturePoint = FuturePoint;
                if (LastCurve != null)
                    LastCurve.FuturePoint = FuturePoint;
            }


            if (UnderMouse) GL.LineWidth(MouseLineWidth);
            foreach (Model model in _InnerLinesAndCurves)
            {
                if (!model.Hidden)
                    model.OpenGLRender();
            }

            // The open strip is drawn a second time through its ModelingRender.
            if (LastStrip != null)
            {
                LastStrip.ModelingRender();
            }

            if (UnderMouse) GL.LineWidth(1);

            // Points are drawn only while modelling.
            if (this.Modeling)
            {
                foreach (var point in _Points)
                {
                    point.Point.OpenGLRender();


                }
            }
        }
        /// <summary>
        /// Each line of a strip is drawn in its own SelectionColorID, so a colour pick resolves to
        /// a single line, while a Bézier curve is picked as a whole.
        /// </summary>
        public override void RenderForColorPick()
        {
            if (FuturePoint != null)
            {
                if (LastStrip != null)
                    LastStrip.FuturePoint = FuturePoint;
                if (LastCurve != null)
                    LastCurve.FuturePoint = FuturePoint;
            }


            foreach (var model in this._InnerLinesAndCurves)
            {
                if (model is SpaceLineStrips)
                {
                    var strip = (SpaceLineStrips)model;
                    foreach (var line in strip.Lines)
                    {
                        GL.Color4(line.SelectionColorID.ToByteArray());
                        line.RenderForColorPick();
                    }
                }
                else if(model is SpaceBezierCurve)
                {
                    GL.Color4(model.SelectionColorID.ToByteArray());
                    model.RenderForColorPick();
                }
            }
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
        /// The edit controls are the committed points themselves.
        /// </summary>
        public override IEnumerable<Model> GetEditControlsEnumerator()
        {
            return from o in this._Points select (Model)o.Point;
        }

        public override void DrawEditControls(bool selection = false)
        {
            foreach (var point in _Points)
            {
                // In selection mode each point is drawn in its pick colour; otherwise it uses its
                // normal rendering.
                if (selection)
                {
                    GL.Color4(point.Point.SelectionColorID.ToByteArray());
                    point.Point.OpenGLRender();
                }
                else
                {
                    point.Point.OpenGLRender();
                }
                
            }
            
        }

        /// <summary>
        /// Settles an unfinished curve. One with only its start point is removed, one with two
        /// points becomes a straight strip, and one with three is padded by repeating its last
        /// point, so [A, B, C] becomes [A, B, C, C]. The previews are then cleared and both open
        /// references released.
        /// </summary>
        protected override void AfterModelingEnd()
        {
            if(LastCurve != null)
            {
                if (LastCurve.ControlPoints.Count == 1)
                {
                    _InnerLinesAndCurves.RemoveAt(_InnerLinesAndCurves.Count - 1);
                }
                else if (LastCurve.ControlPoints.Count == 2)
                {
                    _InnerLinesAndCurves.RemoveAt(_InnerLinesAndCurves.Count - 1);

                    var stri = new SpaceLineStrips();
                    var first = LastCurve.ControlPoints[0];
                    var second = LastCurve.ControlPoints[1];

                    stri.AddPoint(first);
                    stri.AddPoint(second);

                    _InnerLinesAndCurves.Add(stri);

                    first.Owner = this;
                    second.Owner = this;
                }
                else if (LastCurve.ControlPoints.Count < 4)
                {
                    var amount = 4 - LastCurve.ControlPoints.Count;
                    var last = LastCurve.ControlPoints.Last();

                    for (int i = 0; i < amount; i++)
                        LastCurve.AddSpacePoint(last);
                }
                LastCurve.FuturePoint = null;
            }
            FuturePoint = null;

            if (LastStrip != null) LastStrip.FuturePoint = null;

            if (LastStrip != null) LastStrip.Owner = this;
            if (LastCurve != null) LastCurve.Owner = this;

            LastStrip = null;
            LastCurve = null;
        }

        #region IO1DTopology
        [Browsable(false)]
        public ICollection<GeneralVector> OneDimensionPoints
        {
            // Rebuilt on each read. Each submodel's last point is skipped except on the final
            // submodel, because it is also the next submodel's first point: sets [A, B, C] and [C,
            // D, E] give A, B, C, D, E. Every submodel must implement I1DTopology for the cast to
            // succeed.
            get
            {
                List<GeneralVector> points = new List<GeneralVector>();
                for (int i = 0; i < _InnerLinesAndCurves.Count; i++)
                {
                    ICollection<GeneralVector> set = ((I1DTopology)_InnerLinesAndCurves[i]).OneDimensionPoints;
                    for (int j = 0; j < set.Count - 1; j++)
                        points.Add(set.ElementAt(j));
                    
                    if (i == _InnerLinesAndCurves.Count - 1)
                    {
                        points.Add(set.Last());
                    }
                }
                return points;
            }
        }

        [Browsable(false)]
        public ICurve[] Segments
        {
            get
            {
                // Built on the first read and kept until ReverseOrder. Each strip contributes its
                // lines one by one, and each curve contributes one entry.
                if (_Segments == null)
                {
                    List<ICurve> curves = new List<ICurve>();
                    foreach (var model in this._InnerLinesAndCurves)
                    {
                        if (model is SpaceLineStrips)
                        {
                            var strip = (SpaceLineStrips)model;
                            foreach (var line in strip.Lines)
                                curves.Add(line);
                        }
                        else if (model is SpaceBezierCurve)
                        {
                            var curve = (SpaceBezierCurve)model;
                            curves.Add(curve);
                        }
                    }

                    _Segments = curves.ToArray();
                }
                return _Segments;
            }
        }
        public bool IsQuadrilateral
        {
            get 
            {
                // Counts committed points, not segments, so any closed outline with four points
                // qualifies whatever its pieces are.
                if (this.IsPolygon && this._Points.Count == 4)
                    return true;
                else return false;
            }
        }

        public bool IsTriangle
        {
            get 
            {
                if (this.IsPolygon && this._Points.Count == 3)
                    return true;
                else return false;
            }
        }

        public void ReverseOrder()
        {
            // The point list, the submodel order and each submodel's direction are reversed; the
            // cached segments are rebuilt on next use.
            this._Points.Reverse();
            // Each pass moves the current last submodel to position i and reverses it. For [S0,
            // S1, S2], pass i = 0 gives [S2, S0, S1], pass i = 1 gives [S2, S1, S0], and at i = 2
            // the last item stays put. Any submodel that isn't a SpaceLineStrips is cast to
            // SpaceBezierCurve.
            for (int i = 0; i < _InnerLinesAndCurves.Count; i++)
            {
                _InnerLinesAndCurves.Move(_InnerLinesAndCurves.Count - 1, i);
                if (_InnerLinesAndCurves[i] is SpaceLineStrips)
                    ((SpaceLineStrips)_InnerLinesAndCurves[i]).ReveresePointsOrder();
                else
                    ((SpaceBezierCurve)_InnerLinesAndCurves[i]).ReversePointsOrder();
            }
            _Segments = null;
            _lsf = null;
        }
        #endregion

        #region IEnumerable
        public System.Collections.Generic.IEnumerator<GeneralVector> GetEnumerator()
        {
            // Yields the centres of the committed points in order, not points sampled along the
            // curves.
            var result = from m in this._Points
                         select m.Point.Center;
            return result.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
        #endregion

        #region Line emulation
        [DisplayName("Points Count"), Description("How many points in line strip")]
        public int PointsCount
        {
            get
            {
                return _Points.Count;
            }
        }
        /// <summary>
        /// Indexes the committed points; an out-of-range index throws from the list.
        /// </summary>
        public SpacePoint this[int index]
        {
            get { return this._Points[index].Point; }
        }

        public Func<double, GeneralVector> GetCurveEquation()
        {
            // The returned equation covers the whole outline, segment by segment.
            return u => ExecuteGeneralCurveEquation(u);
        }

        public double Length
        {
            get 
            {
                // Sum of the segment lengths, recomputed on every read.
                return this.Segments.Sum(x => x.Length);
            }
        }

        /// <summary>
        /// Meaning, if the length of a has 0.33 length of the whole, then the value 0.33 index 0 will be contained
        /// in the first curve in this array. [0] = 0.33 [1] = 0.65 [2] = 1 The values range from [0, 1]
        /// </summary>
        double[] _lsf;
        /// <summary>
        /// Entry 0 stays 0, and entry i is the share of the total length up to the end of segment i
        /// − 1: lengths 2, 3 and 5 give [0, 0.2, 0.5, 1]. Computed once and kept until
        /// ReverseOrder.
        /// </summary>
        double[] SegmentsFraction
        {
            get
            {
                if (this._lsf == null)
                {
                    this._lsf = new double[Segments.Length + 1];
                    var totallength = this.Length;

                    double cumulative = 0;
                    for (int i = 1; i < Segments.Length + 1; i++)
                    {
                        cumulative += Segments[i - 1].Length / this.Length;
                        _lsf[i] = cumulative;
                    }
                }
                return _lsf;
            }
        }

        /// <summary>
        /// Finds the first boundary above u and maps u linearly into that segment. With [0, 0.2,
        /// 0.5, 1], u = 0.35 stops at 0.5, so curveIndex is 1 and the local value is 1 − 0.15/0.3 =
        /// 0.5. u = 0.2 lands in segment 1 at 0, and u = 1 runs past the end, steps back and gives
        /// segment 2 at 1. A negative u leaves curveIndex at −1, and the Segments access throws.
        /// </summary>
        public double Actual_U(double u, out ICurve curve, out int curveIndex)
        {
            int i = 0;
            while (i < SegmentsFraction.Length && u >= SegmentsFraction[i])
                i++;
            if (i == SegmentsFraction.Length) i--;
            curveIndex = i - 1;
            curve = Segments[curveIndex];

            var ret = 1 - ((SegmentsFraction[curveIndex + 1] - u) / (SegmentsFraction[curveIndex + 1] - SegmentsFraction[curveIndex]));
            return ret;
        }

        /// <summary>
        /// Position, tangent and normal all convert u the same way and then evaluate the chosen
        /// segment at its local parameter.
        /// </summary>
        public GeneralVector ExecuteGeneralCurveEquation(double u)
        {
            ICurve curve;
            int index;
            var localu = Actual_U(u, out curve, out index);
            return curve.ExecuteGeneralCurveEquation(localu);
        }
        public GeneralVector Tangent(double u)
        {
            ICurve curve;
            int index;
            var localu = Actual_U(u, out curve, out index);
            return curve.Tangent(localu);
        }
        public GeneralVector Normal(double u)
        {
            ICurve curve;
            int index;
            var localu = Actual_U(u, out curve, out index);
            return curve.Normal(localu);
        }

        public ICurve[] GetEnclosedCurves()
        {
            return this.Segments;
        }

        /// <summary>
        /// Always true, while IsClosed follows IsPolygon.
        /// </summary>
        public bool IsStrip
        {
            get { return true; }
        }

        public bool IsClosed 
        {
            get
            {
                return this.IsPolygon;
            }
        }
        #endregion

        /// <summary>
        /// CurvesMode is responsible for switching between curves and straight lines when a new point is added during modelling
        /// </summary>
        [Browsable(false)]
        public bool CurvesMode { get; set; }
        public override ObservableCollection<Model> SubModels
        {
            get { return _InnerLinesAndCurves; }
        }

        /// <summary>
        /// Center becomes the centroid of the point centres, and UpVector is reset to one unit
        /// above it in z, replacing any earlier rotation or inversion.
        /// </summary>
        public void RefreshCentroid()
        {
            var enu = from p in this._Points
                      select p.Point.Center;
            this.Center =  SpaceLineStrips.CalculateCentroid(enu.ToArray());
            this.Centroid.Center = this.Center;
            this.UpVector = this.Center + GeneralVector.Cartesian(0, 0, 1);
        }

        public void MoveAlongNormal(double length)
        {
            // The offset is taken from NormalAxis once, before anything moves, and is then applied
            // to Center, Centroid, UpVector and every point.
            GeneralVector VectorMove = this.NormalAxis.Vector;
            VectorMove = VectorMove.Extend(length);
            Center += VectorMove;
            Centroid.Center = this.Center;
            this.UpVector = this.UpVector + VectorMove;
            foreach (var point in this._Points)
                point.Point.Center += VectorMove;
        }

        public void RotateAround(Axis axis, double angle)
        {
            // Center, UpVector and every point are revolved about the same axis by the same angle,
            // so their layout relative to one another is kept.
            this.Center = axis.Revolve(this.Center, angle);
            this.Centroid.Center = this.Center;
            this.UpVector = axis.Revolve(this.UpVector, angle);
            foreach (var point in this._Points)
                point.Point.Center = axis.Revolve(point.Point.Center, angle);
        }

        public void Twist(double twistingAngle)
        {
            this.RotateAround(this.NormalAxis, twistingAngle);
        }

        public void InvertNormal()
        {
            // Reflects UpVector through Center: with Center at the origin, (0, 0, 1) becomes (0,
            // 0, −1). An attached MorphedQuadGroup grid is inverted as well.
            this.UpVector = Center - (UpVector - Center);

            if (this.AttachedGrid is MorphedQuadGroup)
                ((MorphedQuadGroup)AttachedGrid).InvertNormal();
        }

        public IMovableBody Copy()
        {
            var that = new HybridLineCurveStrip();
            // Submodels are copied one by one, and the point list is rebuilt from the copies. The
            // set holds the original points, so a joint shared by two submodels enters only once:
            // strip [A, B] then curve [B, C, D, E] yields A, B, C, D, E. B is flagged as a line
            // point because the strip came first. Curves are read at indexes 0 to 3, so each needs
            // four control points.
            var seen = new HashSet<SpacePoint>();

            foreach (var model in this._InnerLinesAndCurves)
            {

                IMovableBody copiedmodel = ((IMovableBody)model).Copy();
                that._InnerLinesAndCurves.Add((Model)copiedmodel);

                if(copiedmodel is SpaceBezierCurve )
                {
                    var curve = (SpaceBezierCurve)copiedmodel;
                    var originalCurve = (SpaceBezierCurve)model;
                    // A control point already listed for an earlier part is not added again.
                    for (int j = 0; j < 4; j++)
                        if (seen.Add(originalCurve[j]))
                            that._Points.Add(new HybridPoint() { Point = curve[j], IsCurveControlPoint = true });
                }
                if(copiedmodel is SpaceLineStrips)
                {
                    var strip = (SpaceLineStrips)copiedmodel;
                    var originalPoints = ((SpaceLineStrips)model).Points.ToList();
                    int k = 0;
                    foreach (var point in strip.Points)
                        if (seen.Add(originalPoints[k++]))
                            that._Points.Add(new HybridPoint() { Point = point, IsCurveControlPoint = false });
                }
            }

            that.Center = this.Center;
            that.UpVector = this.UpVector;

            // The copy's name is the source name prefixed with "c.".
            that.Name = "c." + this.Name;

            if (this.IsPolygon)
                that.MakePolygon();
            return that;
        }


        /// <summary>
        /// Splits submodels the same way as Segments but returns models, and is rebuilt on each
        /// read.
        /// </summary>
        public Model[] InnerModels 
        {
            get
            {
                List<Model> models = new List<Model>();
                foreach (var model in this._InnerLinesAndCurves)
                {
                    if (model is SpaceBezierCurve)
                        models.Add(model);
                    if (model is SpaceLineStrips)
                        models.AddRange(((SpaceLineStrips)model).Lines);
                }
                return models.ToArray();
            }
        }

        /// <summary>
        /// Writes only references: the element carries the Guid and IsPolygon, and each point is
        /// listed by its Guid alone. An OwnedModels block of model Guids is added only when
        /// _MyModels is non-empty. The closing tag ends without a line break.
        /// </summary>
        public override string ToXml(short tabs = 0)
        {
            StringBuilder builder = new StringBuilder();

            builder.AppendLine(GetTabs(tabs) +
                String.Format("<HybridLine Guid=\"{0}\" IsPolygon=\"{1}\" >",
                this.Id.ToString(),
                IsPolygon.ToString()
            ));
            foreach (var item in _Points)
            {
                builder.AppendLine(GetTabs(tabs + 1) + String.Format("<Point Guid=\"{0}\" />", item.Point.Id.ToString()));
            }

            if (this._MyModels.Count > 0)
            {
                builder.AppendLine(GetTabs(tabs + 1) + "<OwnedModels>");

                foreach(var m in this._MyModels)
                {
                    string str = String.Format(@"<Model Guid=""{0}"" />", m.Id);
                    builder.AppendLine(GetTabs(tabs + 2) + str);
                }

                builder.AppendLine(GetTabs(tabs + 1) + "</OwnedModels>");
            }

            builder.Append(GetTabs(tabs) + "</HybridLine>");
            return builder.ToString();
        }

    }
}
