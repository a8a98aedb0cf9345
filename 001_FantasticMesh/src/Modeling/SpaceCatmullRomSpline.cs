/*
 * Builds a planar Catmull-Rom spline through an ordered list of fit points, with knot spacing set
 * by Alpha (0 uniform, 0.5 centripetal, 1 chordal). The fit points are padded into FitCalcPoints,
 * and each window of four padded points yields one span. A span is either sampled into CurvePoints
 * for modeling display or converted to a cubic SpaceBezierCurve in InnerBezierCurves. Length,
 * Evaluate, intersections, snapping and normal rendering all work on those Bezier pieces. The
 * sampled points, pieces, padded points and length are cached and dropped through ClearCache,
 * which the methods that add, replace or remove fit points call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using OpenTK.Graphics.OpenGL;
using OpenTK;
using System.ComponentModel;
using Geometry;
namespace FantasticMesh.Modeling
{
    public class SpaceCatmullRomSpline : Model, I1DTopology, ICurve, IMovableBody, IEnumerable<GeneralVector>
    {
        public readonly SpacePoint _Centroid;
        private CatmulType _SplineType = CatmulType.Centripetal;
        /// <summary>
        /// Alpha is set here as well as in GetSplinePoints, and the cache is cleared so that
        /// samples and pieces are rebuilt with the new knot spacing.
        /// </summary>
        public CatmulType SplineType { get { return _SplineType; } set { _SplineType = value; Alpha = value == CatmulType.Uniform ? 0f : value == CatmulType.Chordal ? 1f : .5f; ClearCache(); } }

        /// <summary>
        /// Only derived data is dropped and the fit points stay; each field is rebuilt lazily by
        /// its property on next access.
        /// </summary>
        protected override void OnClearCache()
        {
            _CurvePoints = null;
            _InnerBezierCurves = null;
            _Length = null;
            _FitCalcPoints = null;
        }


        /// <summary>
        /// A point under construction: while modeling, FitCalcPoints extends the curve to it, but
        /// it joins the fit points only through ConfirmFuturePoint.
        /// </summary>
        public SpacePoint FuturePoint { get; set; }

        public void ConfirmFuturePoint()
        {
            SpacePoint fp = FuturePoint;
            AddPoint(fp);
            FuturePoint = null;
        }

        [NonSerialized]
        private bool _IsPolygon = false;

        public bool IsPolygon => _IsPolygon;
        
        public void MakePolygon()
        {
            // A pending future point counts toward the minimum, so one fit point plus a future
            // point passes the check. The first SpacePoint object is then appended again, which
            // makes IsLoop true through matching ends.
            int n = _FitPoints.Count;
            if (FuturePoint != null)
                n++;
            if (n < 2)
                throw new ModelingException("3 Points needed for constructing a polygon");
            AddPoint(_FitPoints[0]);
            _IsPolygon = true;
        }

        /// <summary>
        /// A loop holds the first SpacePoint object at both ends. FitPoints and SegmentPoints
        /// expose the same InternalArray.
        /// </summary>
        CachedList<SpacePoint> _FitPoints = new List<SpacePoint>();
        public SpacePoint[] FitPoints => _FitPoints.InternalArray;
        public int FitPointsCount => _FitPoints.Length;
        public SpacePoint[] SegmentPoints => _FitPoints.InternalArray;
        /// <summary>
        /// New points are placed at z = 0 because the spline math works in the XY plane on Vector2
        /// values.
        /// </summary>
        public SpacePoint AddPoint(Vector2 location) { SpacePoint p = new SpacePoint(Geometry.GeneralVector.Cartesian(location.X, location.Y, 0)); p.Owner = this; _FitPoints.Add(p); ClearCache(); return p; }
        public void AddPoint(SpacePoint point) { point.Owner = this; _FitPoints.Add(point); ClearCache(); }
        public SpacePoint AddExistingPoint(SpacePoint point) { point.Owner = this; _FitPoints.Add(point); ClearCache(); return point; }
        public float Alpha { get; private set; } = 0.5f;
        [Browsable(false)]
        public int Segments { get; set; } = 19;


        /// <summary>
        /// The fit points padded with one extra point at each end, so the first and last fit points
        /// can serve as span ends.
        /// </summary>
        CachedList<Vector2> _FitCalcPoints = null;

        /// <summary>
        /// One Bezier piece per span, with adjacent pieces sharing their junction point objects;
        /// null until InnerBezierCurves or SubModels builds it.
        /// </summary>
        ObservableCollection<Model> _InnerBezierCurves = null;


        /// <summary>
        /// The sampled polyline from GetSplinePoints; null until CurvePoints is read.
        /// </summary>
        CachedList<GeneralVector> _CurvePoints = null;


        double? _Length = null;

        #region Constructors



        public SpaceCatmullRomSpline()
        {
            SurfaceMaterial = Materials.Polished_Gold;
            _Centroid = new SpacePoint(GeneralVector.Cartesian(0, 0, 0)) { Owner = this };
        }
        public SpaceCatmullRomSpline(Vector2 firstPoint, Vector2 secondPoint)
        {
            AddPoint(firstPoint);
            AddPoint(secondPoint);
        }
        public SpaceCatmullRomSpline(Vector2[] points)
        {
            foreach (Vector2 p in points)
                AddPoint(p);
        }

        #endregion Constructors

        #region Properties
        /// <summary>
        /// Replacing an end moves ownership: the old point drops this owner and the new one takes
        /// it.
        /// </summary>
        public SpacePoint LastPoint { get => _FitPoints.Last(); set { int i = _FitPoints.Length - 1; _FitPoints[i].RemoveOwner(this); _FitPoints[i] = value; _FitPoints[i].Owner = this; ClearCache(); } }
        public SpacePoint FirstPoint { get => _FitPoints.First(); set { _FitPoints[0].RemoveOwner(this); _FitPoints[0] = value; _FitPoints[0].Owner = this; ClearCache(); } }
        public Vector2 FirstPointLocation { get => FirstPoint.Center.ToVector2(); set { FirstPoint.Center = value.ToGeneralVector(); ClearCache(); } }
        public Vector2 LastPointLocation { get => LastPoint.Center.ToVector2(); set { LastPoint.Center = value.ToGeneralVector(); ClearCache(); } }

        #endregion Properties

        /// <summary>
        /// Every cached result, including the Bezier pieces, length and extended points, is
        /// cleared here.
        /// </summary>
        public void RemoveLastPoint()
        {
            _FitPoints[_FitPoints.Count - 1].RemoveOwner(this);
            _FitPoints.RemoveAt(_FitPoints.Count - 1);
            ClearCache();
        }

        /// <summary>
        /// Returns the next knot: t plus the chord length between the points raised to Alpha. For
        /// (0,0) to (3,4) with t = 0, Alpha 0.5 gives 5^0.5 ≈ 2.236, Alpha 1 gives 5 and Alpha 0
        /// gives 1. Coincident points give a zero step unless Alpha is 0, because Math.Pow(0, 0) is
        /// 1.
        /// </summary>
        private float GetT(float t, Vector2 p0, Vector2 p1)
        {
            double a = System.Math.Pow(p1.X - p0.X, 2.0d) + System.Math.Pow(p1.Y - p0.Y, 2.0d);
            double b = System.Math.Sqrt(a);
            var c = (float)System.Math.Pow(b, (Alpha));
            return (c + t);
        }


        /// <summary>
        /// Samples the span between p1 and p2 with a pyramid of linear interpolations over knots 0,
        /// k1, k2 and k3; p0 and p3 only shape the curve's direction at the ends.
        /// </summary>
        private Vector2[] Catmul(Vector2 p0, Vector2 p1, Vector2 p2, Vector2 p3)
        {
            const float t0 = 0f;
            float k1 = GetT(t0, p0, p1);
            float k2 = GetT(k1, p1, p2);
            float k3 = GetT(k2, p2, p3);


            var resultPoints = new List<Vector2>();
            List<float> intervals = new List<float>();
            // With k1 = 1, k2 = 2 and 19 segments, the loop yields about 1, 1.053 … 1.947. The
            // last value is then replaced by 2, so the span ends exactly on p2. If p1 and p2 share
            // a position and Alpha is above 0, k2 equals k1 and no samples are made.
            for (float t = k1; t < k2; t += (k2 - k1) / Segments)
                intervals.Add(t);
            if (intervals.Count == 0) return new Vector2[0];
            //Make shure t or k2 is the last interval.
            if (intervals.Last() < k2)
                intervals[intervals.Count - 1] = k2;
            intervals.ForEach(new Action<float>(t =>
            {
                // The a terms interpolate neighboring point pairs on their own knot intervals, the
                // b terms blend those over two intervals, and c blends over the middle interval.
                // At t = k1 this collapses to p1, and at t = k2 to p2.
                Vector2 a1 = ((k1 - t) / (k1 - t0)) * p0 + ((t - t0) / (k1 - t0)) * p1;
                Vector2 a2 = ((k2 - t) / (k2 - k1)) * p1 + ((t - k1) / (k2 - k1)) * p2;
                Vector2 a3 = ((k3 - t) / (k3 - k2)) * p2 + ((t - k2) / (k3 - k2)) * p3;

                Vector2 b1 = ((k2 - t) / (k2 - t0)) * a1 + ((t - t0) / (k2 - t0)) * a2;
                Vector2 b2 = ((k3 - t) / (k3 - k1)) * a2 + ((t - k1) / (k3 - k1)) * a3;

                Vector2 c = ((k2 - t) / (k2 - k1)) * b1 + ((t - k1) / (k2 - k1)) * b2;

                resultPoints.Add(c);
            }));

            return resultPoints.ToArray();
        }
        /// <summary>
        /// Computes only the two inner control points of the cubic Bezier matching span p1→p2, for
        /// updating existing pieces in place; Bezier repeats the same math and builds a whole
        /// curve.
        /// </summary>
        private Tuple<Vector2, Vector2> ReBezier(Vector2 p0, Vector2 p1, Vector2 p2, Vector2 p3)
        {
            const float t0 = 0;
            float t1 = GetT(t0, p0, p1);
            float t2 = GetT(t1, p1, p2);
            float t4 = GetT(t2, p2, p3);
            float k = (t2 - t1) / (t2 - t0);
            float l = (t1 - t0) / (t2 - t0);
            float m = (t4 - t2) / (t4 - t1);
            float n = (t2 - t1) / (t4 - t1);
            // hk is the tangent at p1: a knot-weighted average of the incoming and outgoing chord
            // slopes, scaled by the span's knot width to the span's own 0..1 parameter. With Alpha
            // 0 the knots are 0, 1, 2, 3, k = l = 0.5 and hk = (p2 - p0)/2; hl is built the same
            // way at p2, giving (p3 - p1)/2.
            Vector2 hk = (t2 - t1) * (k * (p1 - p0) / (t1 - t0) + l * (p2 - p1) / (t2 - t1));
            Vector2 hl = (t2 - t1) * (m * (p2 - p1) / (t2 - t1) + n * (p3 - p2) / (t4 - t2));
            Vector2 bz0 = p1;
            // A third of each tangent gives the offsets of the Bezier control points from the span
            // ends.
            Vector2 bz1 = p1 + hk / 3;
            Vector2 bz2 = p2 - hl / 3;
            Vector2 bz3 = p2;
            return new Tuple<Vector2, Vector2>(bz1, bz2);
        }

        public SpaceBezierCurve Bezier(Vector2 p0, Vector2 p1, Vector2 p2, Vector2 p3)
        {
            const float t0 = 0;
            float t1 = GetT(t0, p0, p1);
            float t2 = GetT(t1, p1, p2);
            float t4 = GetT(t2, p2, p3);
            float k = (t2 - t1) / (t2 - t0);
            float l = (t1 - t0) / (t2 - t0);
            float m = (t4 - t2) / (t4 - t1);
            float n = (t2 - t1) / (t4 - t1);
            Vector2 hk = (t2 - t1) * (k * (p1 - p0) / (t1 - t0) + l * (p2 - p1) / (t2 - t1));
            Vector2 hl = (t2 - t1) * (m * (p2 - p1) / (t2 - t1) + n * (p3 - p2) / (t4 - t2));
            Vector2 bz0 = p1;
            Vector2 bz1 = p1 + hk / 3;
            Vector2 bz2 = p2 - hl / 3;
            Vector2 bz3 = p2;
            // Each control point is a new SpacePoint; GetFormingCubicBezierCurves later swaps in
            // shared junction points.
            return new SpaceBezierCurve(new SpacePoint(bz0.ToGeneralVector()), new SpacePoint(bz1.ToGeneralVector()),
                new SpacePoint(bz2.ToGeneralVector()), new SpacePoint(bz3.ToGeneralVector()));
        }


        /// <summary>
        /// Builds the same padded list as FitCalcPoints but leaves out FuturePoint, then writes new
        /// inner control positions into the existing pieces. The piece objects and their shared end
        /// points are kept. InnerBezierCurves must have at least as many pieces as the spans
        /// computed here.
        /// </summary>
        public void ReCalculateInnerBezierCurves()
        {
            List<Vector2> calc_points = new List<Vector2>();
            List<Tuple<Vector2, Vector2>> bz_pair_points;

            if (IsLoop)
            {
                // For a loop A,B,C,A the list becomes C,A,B,C,A,B. The point before the repeated
                // end and the point after the start carry the tangents across the seam, giving
                // spans A-B, B-C and C-A.
                calc_points.Add(_FitPoints[_FitPoints.Count - 2].Center.ToVector2());
                _FitPoints.ForEach(new Action<SpacePoint>(p => calc_points.Add(p.Center.ToVector2())));
                calc_points.Add(_FitPoints[1].Center.ToVector2());
            }
            else
            {
                Vector2 vv1 = _FitPoints[1].Center.ToVector2() - _FitPoints[0].Center.ToVector2();
                // The phantom start mirrors the second fit point through the first: fit points
                // (0,0),(2,0) give (-2,0), so the start tangent follows the first chord.
                Vector2 vv2 = _FitPoints[0].Center.ToVector2() - vv1;

                calc_points.Add(vv2);
                _FitPoints.ForEach(new Action<SpacePoint>(p => calc_points.Add(p.Center.ToVector2())));
                // A nearly duplicated final point is dropped, because with Alpha above 0 a
                // zero-length chord gives a zero knot interval, which the span formulas divide by.
                if (_FitPoints[_FitPoints.Count - 1].Center.NearlyEqual(_FitPoints[_FitPoints.Count - 2].Center))
                    calc_points.RemoveAt(calc_points.Count - 1);
                Vector2 vv3 = calc_points[calc_points.Count - 1] - calc_points[calc_points.Count - 2];
                // The phantom end extends the last chord by its own length.
                Vector2 vv4 = calc_points[calc_points.Count - 1] + vv3;
                calc_points.Add(vv4);
            }
            bz_pair_points = new List<Tuple<Vector2, Vector2>>();
            // Each window takes four points, so n padded points make n - 3 spans.
            for (int i = 0; i < calc_points.Count - 3; i++)
            {
                var np = ReBezier(calc_points[i], calc_points[i + 1], calc_points[i + 2], calc_points[i + 3]);
                bz_pair_points.Add(np);
            }
            for (int i = 0; i < bz_pair_points.Count; i++)
            {
                InnerBezierCurves[i].SecondPointLocation = bz_pair_points[i].Item1;
                InnerBezierCurves[i].ThirdPointLocation = bz_pair_points[i].Item2;
            }
        }
        /// <summary>
        /// The cached padded list. The open case reads index 1, so at least two fit points are
        /// needed.
        /// </summary>
        private Vector2[] FitCalcPoints
        {
            get
            {
                if (_FitCalcPoints == null)
                {
                    _FitCalcPoints = new CachedList<Vector2>();
                    if (IsLoop)
                    {
                        _FitCalcPoints.Add(_FitPoints[_FitPoints.Count - 2].Center.ToVector2());
                        _FitPoints.ForEach(new Action<SpacePoint>(p => _FitCalcPoints.Add(p.Center.ToVector2())));
                        _FitCalcPoints.Add(_FitPoints[1].Center.ToVector2());
                    }
                    else
                    {
                        GeneralVector vv1 = _FitPoints[1].Center - _FitPoints[0].Center;
                        GeneralVector vv2 = _FitPoints[0].Center - vv1;

                        _FitCalcPoints.Add(vv2.ToVector2());
                        _FitPoints.ForEach(new Action<SpacePoint>(p => _FitCalcPoints.Add(p.Center.ToVector2())));
                        if (_FitPoints[_FitPoints.Count - 1].Center.NearlyEqual(_FitPoints[_FitPoints.Count - 2].Center))
                            _FitCalcPoints.RemoveAt(_FitCalcPoints.Count - 1);

                        // While modeling, a future point that does not coincide with the last fit
                        // point becomes an extra end, so the preview includes a span reaching it.
                        if (Modeling && FuturePoint != null)
                        {
                            if (!_FitPoints[_FitPoints.Count - 1].Center.NearlyEqual(FuturePoint.Center))
                                _FitCalcPoints.Add(FuturePoint.Center.ToVector2());
                        }

                        Vector2 vv3 = _FitCalcPoints[_FitCalcPoints.Count - 1] - _FitCalcPoints[_FitCalcPoints.Count - 2];
                        Vector2 vv4 = _FitCalcPoints[_FitCalcPoints.Count - 1] + vv3;
                        _FitCalcPoints.Add(vv4);
                    }
                }
                return _FitCalcPoints.InternalArray;
            }
        }

        /// <summary>
        /// Concatenates the samples of all spans, so neighboring spans both contribute their shared
        /// point, then passes the list to PointsCloud.ReduceLinePoints. Fewer than four padded
        /// points give an empty array.
        /// </summary>
        private Vector2[] AlphaCatmul()
        {
            List<Vector2> focal_points = new List<Vector2>();
            for (int i = 0; i < FitCalcPoints.Length - 3; i++)
            {
                var newPoints = Catmul(FitCalcPoints[i + 0],
                    FitCalcPoints[i + 1],
                    FitCalcPoints[i + 2],
                    FitCalcPoints[i + 3]);
                focal_points.AddRange(newPoints);
            }
            if (focal_points.Count == 0) return new Vector2[0];
            var reduced_points = Clouds.PointsCloud.ReduceLinePoints(focal_points.ToArray());
            return reduced_points;
        }



        /// <summary>
        /// Each piece gets this spline as Owner before it is stored.
        /// </summary>
        private void CalculateInnerBezierCurves()
        {
            _InnerBezierCurves = new ObservableCollection<Model>();
            var BzCurves = GetFormingCubicBezierCurves();
            foreach (var bz_curve in BzCurves)
            {
                bz_curve.Owner = this;
                _InnerBezierCurves.Add(bz_curve);
            }
        }
        public SpaceBezierCurve[] InnerBezierCurves
        {
            get
            {
                if (_InnerBezierCurves == null) CalculateInnerBezierCurves();
                // A new array is built on each read by casting the stored Model collection.
                return _InnerBezierCurves.Select(new Func<Model, SpaceBezierCurve>(bz => (SpaceBezierCurve)bz)).ToArray();
            }
        }
        public SpaceBezierCurve[] GetFormingCubicBezierCurves()
        {
            List<SpaceBezierCurve> curves = new List<SpaceBezierCurve>();

            for (int i = 0; i < FitCalcPoints.Length - 3; i++)
            {
                SpaceBezierCurve bezier = Bezier(FitCalcPoints[i + 0],
                    FitCalcPoints[i + 1],
                    FitCalcPoints[i + 2],
                    FitCalcPoints[i + 3]);
                // Adjacent pieces share one SpacePoint at their junction, so moving it moves the
                // end of one piece and the start of the next together.
                if (i > 0)  //fix begining point                
                    bezier.FirstPoint = curves[i - 1].LastPoint;
                curves.Add(bezier);
            }

            if (IsLoop)
            {
                // For a loop, the first piece also starts on the last piece's end point, which
                // closes the chain.
                curves[0].FirstPoint = curves.Last().LastPoint;
            }
            return curves.ToArray();
        }





        /// <summary>
        /// Alpha is refreshed from SplineType before sampling; an unrecognized type throws
        /// NotSupportedException.
        /// </summary>
        public Vector2[] GetSplinePoints()
        {
            
            if (SplineType == CatmulType.Uniform)
            {
                Alpha = 0;
                return AlphaCatmul();
            }
            else if (SplineType == CatmulType.Centripetal)
            {
                Alpha = .5f;
                return AlphaCatmul();
            }
            else if (SplineType == CatmulType.Chordal)
            {
                Alpha = 1;
                return AlphaCatmul();
            }
            else throw new NotSupportedException();
        }
        public GeneralVector[] CurvePoints
        {
            get
            {
                // With fewer than two fit points there is no span, so the raw centers are returned
                // and nothing is cached.
                if (_FitPoints.Count < 2) return _FitPoints.Select(new Func<SpacePoint, GeneralVector>(x => x.Center)).ToArray();
                if (_CurvePoints == null) _CurvePoints = GetSplinePoints().Select(new Func<Vector2, GeneralVector>(x => x.ToGeneralVector())).ToList();
                return _CurvePoints.InternalArray;
            }
        }
        public bool IsLoop => FirstPoint.Equals(LastPoint);

        /// <summary>
        /// this methods make current line to have start and end in same position.
        /// method uses last segment of line to create the loop. so last point will be removed and first point will be added at the end of the line
        /// </summary>
        public void MakeLoopWithExistingLastSegment()
        {
            // A,B,C,D becomes A,B,C,A. The point is added directly, not through AddPoint, so the
            // cache is cleared again after the add.
            this.RemoveLastPoint();
            _FitPoints.Add(this.FirstPoint);
            ClearCache();
        }
        /// <summary>
        /// this method will add the first point again at the end of this line
        /// </summary>
        public void MakeLoop()
        {
            _FitPoints.Add(this.FirstPoint);
            ClearCache();
        }


        public Vector2[] FindIntersectionsWithRay(Vector2 origin, Vector2 through)
        {
            List<Vector2> allIntersections = new List<Vector2>();
            foreach (var p in InnerBezierCurves)
                allIntersections.AddRange(p.FindIntersectionsWithRay(origin, through));
            return allIntersections.ToArray();
        }


        public double Length
        {
            get
            {
                // The length is the sum over the Bezier pieces, so the first read also builds the
                // pieces.
                if (!_Length.HasValue)
                {
                    _Length = InnerBezierCurves.Sum(bz => bz.Length);
                }
                return _Length.Value;
            }
        }
        public ICollection<GeneralVector> OneDimensionPoints => CurvePoints;

        public bool IsStrip => false;

        /// <summary>
        /// Reports only the MakePolygon flag; a spline closed with MakeLoop has matching ends but
        /// still reports false here.
        /// </summary>
        public bool IsClosed => IsPolygon;


        /// <summary>
        /// Evaluates one span at a single t given in knot units between k1 and k2, not in 0..1; t =
        /// k1 returns p1 and t = k2 returns p2.
        /// </summary>
        public Vector2 CatmulSegmentExecute(float t, Vector2 p0, Vector2 p1, Vector2 p2, Vector2 p3)
        {
            const float t0 = 0f;
            float k1 = GetT(t0, p0, p1);
            float k2 = GetT(k1, p1, p2);
            float k3 = GetT(k2, p2, p3);

            Vector2 a1 = ((k1 - t) / (k1 - t0)) * p0 + ((t - t0) / (k1 - t0)) * p1;
            Vector2 a2 = ((k2 - t) / (k2 - k1)) * p1 + ((t - k1) / (k2 - k1)) * p2;
            Vector2 a3 = ((k3 - t) / (k3 - k2)) * p2 + ((t - k2) / (k3 - k2)) * p3;

            Vector2 b1 = ((k2 - t) / (k2 - t0)) * a1 + ((t - t0) / (k2 - t0)) * a2;
            Vector2 b2 = ((k3 - t) / (k3 - k1)) * a2 + ((t - k1) / (k3 - k1)) * a3;

            Vector2 c = ((k2 - t) / (k2 - k1)) * b1 + ((t - k1) / (k2 - k1)) * b2;

            return c;
        }

        /// <summary>
        /// Maps t in 0..1 onto length along the pieces. With piece lengths 4 and 6 and t = 0.7,
        /// absL is 7, so the first piece is skipped and the remainder 3 gives segmentT 0.5 on the
        /// second. Inside a piece the length fraction is used directly as that piece's parameter.
        /// </summary>
        public GeneralVector Evaluate(float t)
        {
            // Exact 0 and 1 return the end fit points without building the pieces.
            if (t == 0) return FirstPointLocation.ToGeneralVector();
            if (t == 1) return LastPointLocation.ToGeneralVector();
            float absL = t * (float)Length;
            float previousSegmentsLen = 0;
            int segmentIndex = 0;
            // A t above 1, or float rounding at the end, stays on the last piece.
            while (segmentIndex < this.InnerBezierCurves.Length - 1 && absL > previousSegmentsLen + this.InnerBezierCurves[segmentIndex].Length)
            {
                previousSegmentsLen += (float)this.InnerBezierCurves[segmentIndex].Length;
                segmentIndex++;
            }
            SpaceBezierCurve segment = this.InnerBezierCurves[segmentIndex];
            float remainder = absL - previousSegmentsLen;
            float segmentT = remainder / (float)segment.Length;
            return segment.ExecuteGeneralCurveEquation(segmentT);
        }

        /// <summary>
        /// Narrows t to float before evaluating.
        /// </summary>
        public GeneralVector ExecuteGeneralCurveEquation(double t)
        {
            return Evaluate((float)t);
        }

        public float FindPointParameter(Vector2 point)
        {
            throw new NotSupportedException();
        }

        public Func<double, GeneralVector> GetCurveEquation()
        {
            return new Func<double, GeneralVector>(d => Evaluate((float)d));
        }
        public ICurve[] GetEnclosedCurves()
        {
            return InnerBezierCurves;
        }

        /// <summary>
        /// These operations throw NotSupportedException, so curve and body interface callers cannot
        /// use them on a spline.
        /// </summary>
        public GeneralVector Tangent(double u) { throw new NotSupportedException(); }
        public GeneralVector Normal(double u) { throw new NotSupportedException(); }
        public void MoveAlongNormal(double length) { throw new NotSupportedException(); }
        public void RotateAround(Axis axis, double angle) { throw new NotSupportedException(); }
        public void Twist(double twistingAngle) { throw new NotSupportedException(); }
        public void InvertNormal() { throw new NotSupportedException(); }
        public IMovableBody Copy() { throw new NotSupportedException(); }
        /// <summary>
        /// Enumerates fit point centers, not the sampled curve; a loop yields its first point again
        /// at the end.
        /// </summary>
        public IEnumerator<GeneralVector> GetEnumerator()
        {
            var enu = _FitPoints.Select(new Func<SpacePoint, GeneralVector>(p => p.Center));
            return enu.GetEnumerator();
        }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        /// <summary>
        /// A change from any piece clears all caches, and the base handler is not called.
        /// </summary>
        internal override void OnSubModelChanged(Model m)
        {
            ClearCache();
        }


        /// <summary>
        /// In the selection pass each fit point draws with its own pick color. The normal pass
        /// draws the points in red rubber, plus a line from Center to Center plus NormalAxis.Vector
        /// extended by 10000; that line is not drawn in the pick pass.
        /// </summary>
        public override void DrawEditControls(bool selection = false)
        {
            foreach (SpacePoint p in _FitPoints)
            {
                if (selection)
                {
                    GL.Color4(p.SelectionColorID.ToByteArray());
                    p.RenderForColorPick();
                }
                else
                {
                    Material.Red_Rubber.ApplyMaterial(MaterialFace.FrontAndBack);
                    p.OpenGLRender();
                }
            }
            if (!selection)
            {
                GeneralVector e = Center + (NormalAxis.Vector.Extend(10000));
                GL.Begin(PrimitiveType.Lines);
                GL.Vertex3(Center.X, Center.Y, Center.Z);
                GL.Vertex3(e.X, e.Y, e.Z);
                GL.End();
            }
        }
        /// <summary>
        /// The fit points serve as the edit handles.
        /// </summary>
        public override System.Collections.Generic.IEnumerable<Model> GetEditControlsEnumerator()
        {
            return _FitPoints.Select(new Func<SpacePoint, Model>(o => o));
        }


        /// <summary>
        /// Returns the cached collection itself, building it on first read; after a cache clear, a
        /// new collection is built on the next read.
        /// </summary>
        public override ObservableCollection<Model> SubModels
        {
            get
            {
                if (_InnerBezierCurves == null)
                    CalculateInnerBezierCurves();
                return _InnerBezierCurves;
            }
        }




        public override void OpenGLRender()
        {
            // Lines widen while the spline is under the mouse and are reset to width 1 afterwards.
            if (UnderMouse) GL.LineWidth(MouseLineWidth);

            if (Modeling)
            {
                // Modeling draws the sampled polyline, then appends the future point and, for a
                // polygon, the first fit point, so the strip closes.
                GL.Begin(PrimitiveType.LineStrip);
                foreach (GeneralVector p in CurvePoints)
                {
                    GL.Vertex2(p.X, p.Y);
                }
                if (FuturePoint != null) GL.Vertex3(FuturePoint.Center.X1, FuturePoint.Center.X2, FuturePoint.Center.X3);
                if (_IsPolygon) GL.Vertex3(_FitPoints[0].Center.X1, _FitPoints[0].Center.X2, _FitPoints[0].Center.X3);
                GL.End();
                foreach (SpacePoint point in _FitPoints)
                {
                    point.OpenGLRender();
                }
            }
            else
            {
                // Outside modeling, each Bezier piece renders itself.
                foreach (SpaceBezierCurve curve in InnerBezierCurves)
                    curve.OpenGLRender();
            }

            if (UnderMouse) GL.LineWidth(1);

            if (SnappedPoint != null)
                SnappedPoint.SnapRender();
        }

        internal override void SnapPointOn(Mouse3DArgs m3p, bool tangent, bool start_end, bool mid, bool grid, bool intersection)
        {
            if (!(tangent || start_end || mid || intersection)) return;
            GeneralVector mp = m3p.BaseGrid_Point;
            // The set collapses junction points that neighboring pieces share as one SpacePoint.
            var unorderedVector = new HashSet<SpacePoint>();
            foreach (var bz in InnerBezierCurves)
            {
                unorderedVector.Add(bz.FirstPoint);
                unorderedVector.Add(bz.LastPoint);
            }
            // Only start_end picks a point: the junction nearest the mouse's grid point by
            // Cartesian distance.
            if (start_end)
            {
                SnappedPoint = unorderedVector.OrderBy(fp => (mp - fp.Center).CartesianLength).FirstOrDefault();
            }
        }
    }
}
