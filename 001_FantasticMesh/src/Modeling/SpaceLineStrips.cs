/*
 * Keeps an ordered list of control points together with a collection of sub-lines, where each
 * sub-line runs from one point to the next; making the strip a polygon adds one more sub-line that
 * joins the last point back to the first. Points should be added through AddPoint or AddPoints so
 * the sub-lines stay in step with them. The centroid is worked out lazily by projecting the points
 * onto the drawing plane. Moves of the centroid or of single points come back through
 * OnSubModelChanged, which translates or revolves the whole strip. The class also renders through
 * OpenGL, acts as a curve parameterised by arc length, builds grids for triangles and
 * quadrilaterals, and traces point paths across hexahedral cells.
 */
namespace FantasticMesh.Modeling
{
    using Geometry;
    using OpenTK;
    using OpenTK.Graphics.OpenGL;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using System.Text;
    using FantasticMesh.Modeling.Meshing;
    using FantasticMesh.Modeling.Meshing.Elements;
    using System.Diagnostics;
    using System.Xml.Linq;

    /// <summary>
    /// Sequence Of SpacePoint
    /// </summary>
    [Serializable]
    public class SpaceLineStrips : Model, I1DTopology, ICurve, IMovableBody, IEnumerable<GeneralVector>, IGriddable
    {
        #region Fields

        /// <summary>
        /// hide setter
        /// </summary>
        public readonly SpacePoint _Centroid;
        /// <summary>
        /// Backs IsViewportSelected; it is not serialized, so a deserialized strip starts
        /// unselected.
        /// </summary>
        [NonSerialized]
        private bool _Selected;
        /// <summary>
        /// OpenGL buffer name filled by PrepareVBO and bound again by VBORender.
        /// </summary>
        [NonSerialized]
        private uint VBO_Handle;
        /// <summary>
        /// Snapshot of the point positions taken by PrepareVBO. It stays null until then, which is
        /// what IsVBO_Prepared tests. Later point moves are not reflected in it until PrepareVBO
        /// runs again.
        /// </summary>
        [NonSerialized]
        private Vector3d[] PointsVectors;

        /// <summary>
        /// Contains the calculated lengths of the edges in their respective order.
        /// </summary>
        [NonSerialized]
        private double[] _lsf;
        /// <summary>
        /// List of the lines that make up the shape between points.
        /// </summary>
        protected IList<SpaceLine> SubLines
        {
            // Builds a new list on every call. The cast does not copy the SpaceLine objects, so
            // editing an element edits the strip's own sub-line, but adding to or removing from
            // the returned list has no effect on _SubLines.
            get
            {
                // Every element of _SubLines is a SpaceLine here, because AddPoint, AddPoints and
                // MakePolygon are the only places in this class that add to it.
                var x = _SubLines.Select((sl) => (SpaceLine)sl);
                return x.ToList();
            }
        }

        /// <summary>
        /// Controlling Points
        /// </summary>
        public List<SpacePoint> Points = new List<SpacePoint>();
        /// <summary>
        /// Sub-line i runs from Points[i] to Points[i + 1], so an open strip holds Points.Count - 1
        /// of them. MakePolygon appends one more at the end, from the last point to the first.
        /// </summary>
        ObservableCollection<Model> _SubLines = new ObservableCollection<Model>();
  
        /// <summary>
        /// if <c>true</c>, then the centroid was calculated before 
        /// </summary>
        bool CenterCalculated = false;
        /// <summary>
        /// Not serialized, so binary deserialization leaves the strip open; ToXml writes the flag
        /// out separately.
        /// </summary>
        [NonSerialized]
        bool _IsPolygon = false;
        #endregion

        #region Object Lifetime
        /// <summary>
        /// Default
        /// </summary>
        public SpaceLineStrips()
        {
            SurfaceMaterial = Materials.Polished_Gold;
            // The centroid marker is owned by this strip, so moving it reaches OnSubModelChanged,
            // which then shifts every point.
            _Centroid = new SpacePoint(GeneralVector.Cartesian(0, 0, 0)) { Owner = this };
        }

        /// <summary>
        /// Recreating from xml
        /// </summary>
        public SpaceLineStrips(Guid id):base(id)
        {
            SurfaceMaterial = Materials.Polished_Gold;
            _Centroid = new SpacePoint(GeneralVector.Cartesian(0, 0, 0)) { Owner = this };
        }

        /// <summary>
        /// With an Array of Points
        /// </summary>
        public SpaceLineStrips(params GeneralVector[] points)
        {
            // The centroid must exist before AddPoint runs, because AddPoint only marks it stale.
            _Centroid = new SpacePoint(GeneralVector.Cartesian(0, 0, 0)) { Owner = this };
            SurfaceMaterial = Materials.Polished_Gold;
            foreach (var p in points)
                AddPoint(new SpacePoint(p));
        }

        #endregion

        #region Properties and Methods

        /// <summary>
        /// Two points have no enclosed area, so their midpoint is used. Three or more points go
        /// through the plane-projected area centroid, which needs DrawingPlane and throws when it
        /// is null. The result is copied into both Center and the _Centroid marker.
        /// </summary>
        public void RefreshCentroid()
        {
            if (Points.Count == 2)
            {
                Line l = new Line(Points[0].Center, Points[1].Center);
                Center = l.MiddlePoint;
            }
            else
            {
                // With zero or one point and no DrawingPlane this throws as well, since the
                // two-point branch is the only one that needs no plane.
                Center = CalculateCentroid(Points.ToArray());
            }

            _Centroid.Center = Center;

             CenterCalculated = true;
           
        }

        /// <summary>
        /// The polygon centroid; moving it translates the whole strip
        /// </summary>
        [Browsable(false)]
        public SpacePoint Centroid
        {
            get
            {
                // The centroid is recomputed only after AddPoint has cleared the flag. Other
                // changes to the points either refresh it themselves or leave the cached value in
                // place.
                if (!CenterCalculated)
                {
                    // With exactly three or more points and no plane yet, the plane is taken
                    // through the first three points so the centroid calculation has something to
                    // project onto.
                    if (DrawingPlane == null && Points.Count > 2)
                    {
                        DrawingPlane = Plane.FromThreePoints(Points[0].Center, Points[1].Center, Points[2].Center);
                    }
                    RefreshCentroid();
                }

                return _Centroid;
            }

        }

        /// <summary>
        /// Links the new point to the current last point with a fresh sub-line before appending it,
        /// which keeps the sub-line i to point i pairing. The first point gets no sub-line.
        /// </summary>
        public void AddPoint(SpacePoint point)
        {

            // The point is owned by this strip, so its later moves are reported back through
            // OnSubModelChanged.
            point.Owner = this;
            if (Points.Count > 0)
            {
                SpaceLine l = new SpaceLine(Points.Last(), point);
                l.Owner = this;
                _SubLines.Add(l);
            }
            Points.Add(point);
            // Marks the centroid stale; the next read of Centroid recomputes it.
            CenterCalculated = false;
        }

        /// <summary>
        /// Replace this poitn with existing one
        /// </summary>
        public void ReplacePoint(int pointIndex, SpacePoint point)
        {
            // owner switch
            point.Owner = this;

            // pointer switch
            Points[pointIndex] = point;
            // Sub-line pointIndex starts at the replaced point, and sub-line pointIndex - 1 ends
            // at it. For index 2 in a four-point strip, SubLines[2] gets a new first point and
            // SubLines[1] gets a new last point.
            if (pointIndex < SubLines.Count)
            {
                var l1 = SubLines[pointIndex];
                l1.FirstSpacePoint = point;
            }
            if (pointIndex > 0)
            {
                var l2 = SubLines[pointIndex-1];
                l2.LastSpacePoint = point;
            }

            // recalculate drawing plane and centroid
            if (Points.Count > 2)
            {
                // The plane is always rebuilt from the first three points, whichever point was
                // replaced.
                DrawingPlane = Plane.FromThreePoints(Points[0].Center, Points[1].Center, Points[2].Center);
                RefreshCentroid();
            }

        }

        internal override void ReplaceControlPoint(SpacePoint sourcePoint, SpacePoint targetPoint)
        {
            // If sourcePoint is not in Points, IndexOf gives -1 and the assignment to Points[-1]
            // throws.
            var index = Points.IndexOf(sourcePoint);
            ReplacePoint(index, targetPoint);
        }

        /// <summary>
        /// Performs the same linking as AddPoint for each point, but does not clear
        /// CenterCalculated.
        /// </summary>
        public void AddPoints(SpacePoint[] points)
        {
            foreach (SpacePoint point in points)
            {
                point.Owner = this;
                if (Points.Count > 0)
                {
                    SpaceLine l = new SpaceLine(Points.Last(), point);
                    l.Owner = this;
                    _SubLines.Add(l);
                }
                Points.Add(point);
            }

            // The plane and centroid are refreshed only when this call passes more than two
            // points. The plane is taken from the first three points of the array passed in, not
            // the first three of the whole strip.
            if (points.Length > 2)
            {
                DrawingPlane = Plane.FromThreePoints(points[0].Center, points[1].Center, points[2].Center);
                RefreshCentroid();
            }
        }

        /// <summary>
        /// Mainly for inner building process
        /// </summary>
        public void RemoveLastPoint()
        {
            // The sub-line that ended at this point is removed along with it.
            if (Points.Count > 1)
                _SubLines.RemoveAt(_SubLines.Count - 1);
            // Removing from an empty strip throws. With one point, no sub-line exists, so only the
            // point is removed.
            Points.RemoveAt(Points.Count - 1);
        }

        /// <summary>
        /// From lookup, the first item
        /// </summary>
        public SpacePoint FirstPoint
        {
            get
            {
                // First() throws InvalidOperationException on an empty strip; LastPoint behaves
                // the same way.
                return Points.First();
            }
        }

        /// <summary>
        /// From lookup, the last item
        /// </summary>
        public SpacePoint LastPoint
        {
            get
            {
                return Points.Last();
            }
        }

        /// <summary>
        /// the future point in anticipation
        /// </summary>
        public SpacePoint FuturePoint { get; set; }

        /// <summary>
        /// the future point become real point
        /// </summary>
        public void ConfirmFuturePoint()
        {
            // A null FuturePoint fails at the first line of AddPoint, where its Owner is set.
            var newPoint = this.FuturePoint;
            AddPoint(newPoint);
            FuturePoint = null;
        }

        /// <summary>
        /// Whether the strip has been closed into a polygon
        /// </summary>
        public bool IsPolygon
        {
            get { return _IsPolygon; }

        }

        /// <summary>
        /// Counts a pending FuturePoint toward the minimum even though it is not yet in Points. The
        /// closing sub-line goes at the end of _SubLines, after all the point-to-point sub-lines.
        /// </summary>
        public void MakePolygon()
        {
            var c = Points.Count;
            if (FuturePoint != null)
                c++;

            if (c < 2)
                throw new ModelingException("3 Points needed for constructing a polygon");

            //start connection to first point to create tanglement between lastPoint and firstPoint
            _IsPolygon = true;
            _SubLines.Add(new SpaceLine(Points.Last(), Points.First()) { Owner = this, });
        }
        #endregion

        #region Modeling
        /// <summary>
        /// Immediate-mode preview used while the strip is being built. The pending FuturePoint is
        /// drawn as the next vertex, so the line follows the cursor. For a polygon, the closing
        /// vertex comes after that pending point.
        /// </summary>
        public void ModelingRender()
        {
            // lines
            GL.Begin(PrimitiveType.LineStrip);
            foreach (var p in Points)
            {
                GL.Vertex3(p.Center.X1, p.Center.X2, p.Center.X3);
            }

            if (FuturePoint != null)
                GL.Vertex3(FuturePoint.Center.X1, FuturePoint.Center.X2, FuturePoint.Center.X3);

            // connect final adjacent to fist point to form enclosed shaped
            if (_IsPolygon)
                GL.Vertex3(Points[0].Center.X1, Points[0].Center.X2, Points[0].Center.X3);

            GL.End();

            // Points
            foreach (var p in Points)
            {
                p.OpenGLRender();
            }
        }
        public override bool Blending
        {
            get { return base.Blending; }
            set { base.Blending = value; }
        }

        /// <summary>
        /// Treat a lineStrip as if it is a polygon in its drawing
        /// </summary>
        public bool TreatAsSurface { get; set; }        
        #endregion

        #region Rendering

        /// <summary>
        /// Modeling mode draws the raw point sequence. Otherwise each sub-line draws itself unless
        /// it is hidden, and TreatAsSurface adds a filled polygon over the points.
        /// </summary>
        public override void OpenGLRender()
        {
            if (Modeling)
                ModelingRender();
            else
            {
                foreach (SpaceLine l in SubLines)
                {
                    if (l.Hidden == false)
                        l.OpenGLRender();
                }

                if (TreatAsSurface)
                {
                    //surface
                    GL.Begin(PrimitiveType.Polygon);
                    foreach (var p in Points)
                        GL.Vertex3(p.Center.X1, p.Center.X2, p.Center.X3);
                    GL.End();
                }

            }
        }

        /// <summary>
        /// Each sub-line is drawn in its own selection colour, so a colour read back from the pick
        /// buffer can be matched to one sub-line through GetLineWithColor.
        /// </summary>
        public override void RenderForColorPick()
        {
            foreach (SpaceLine sl in SubLines)
            {
                GL.Color4(sl.SelectionColorID.ToByteArray());
                sl.RenderForColorPick();
            }

            if (AttachedGrid is FantasticMesh.Modeling.Meshing.MorphedQuadGroup)
            {
                AttachedGrid.RenderForColorPick();
            }
        }

        /// <summary>
        /// Returns null when no sub-line carries that colour.
        /// </summary>
        public SpaceLine GetLineWithColor(Byte4 mcolor)
        {
            return SubLines.FirstOrDefault(x => x._SelectionColorID.Equals(mcolor));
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
        /// Union drops duplicates, so the centroid marker is listed once even if it were also one
        /// of the points.
        /// </summary>
        public override IEnumerable<Model> GetEditControlsEnumerator()
        {
            var x = Points.Select((o) => o);
            return x.Union(new Model[] { Centroid });
        }

        public override void DrawEditControls(bool selection = false)
        {
            foreach (var s in Points)
            {
                if (selection)
                {
                    GL.Color4(s.SelectionColorID.ToByteArray());
                    s.RenderForColorPick();
                    GL.Color4(Centroid.SelectionColorID.ToByteArray());
                    Centroid.RenderForColorPick();
                }
                else
                {
                    Material.Red_Rubber.ApplyMaterial(MaterialFace.FrontAndBack);
                    s.OpenGLRender();
                    Centroid.OpenGLRender();
                }
            }

            if (!selection)
            {
                // draw normal
                GeneralVector p2 = Center + this.NormalAxis.Vector.Extend(10000);
                GL.Begin(PrimitiveType.Lines);
                GL.Vertex3(Center.X, Center.Y, Center.Z);
                GL.Vertex3(p2.X, p2.Y, p2.Z);
                GL.End();
            }
        }

        /// <summary>
        /// The offset is taken from the model's stored OldCenter, and every point is shifted by it.
        /// The owners of each point are then notified with this strip listed in the array passed to
        /// them.
        /// </summary>
        public override void OnCenterChange(GeneralVector newCenter, GeneralVector oldCenter)
        {
            GeneralVector diff = newCenter - OldCenter;
            foreach (var p in Points)
            {
                p.Center += diff;
            }

            foreach (var p in Points)
            {
                p.NotifyChangesToOwners(new Model[] { this });
            }

            Centroid.Center = newCenter;
        }

        /// <summary>
        /// submodel has changed center
        /// </summary>
        internal override void OnSubModelChanged(Model m)
        {
            // A moved centroid means the whole strip moves. A moved control point either reshapes
            // the strip, when the transformation is a translation, or drives a rotation of all
            // points about the normal axis.
            if (m.Equals(Centroid))
            {
                // then all moved together

                if (TransformationType == ModelTransformationType.Translation)
                {
                    // loop on all submodel, and move it by the same distance and direction
                    GeneralVector diff = Centroid.Center - OldCenter;

                    // loop on points and translate it
                    foreach (var p in Points)
                    {
                        // Every point moves by the centroid's displacement, so the shape is kept
                        // as it is.
                        p.Center += diff;
                    }
                    // OldCenter is saved before Center is overwritten, so the next move measures
                    // its offset from this position.
                    OldCenter = Center;
                    Center = Centroid.Center;

                    // then notify lines with the coming changes
                    foreach (var p in Points)
                    {
                        p.NotifyChangesToOwners(new Model[] { this });
                    }
                }
                else
                {
                    //any other transformation type other than translation will be autimatically handled
                    Center = m.Center;
                }

                AfterCenterChanged();
            }
            else
            {
                // centroid is not changed
                // This means that one of the point is changed 
                if (TransformationType == ModelTransformationType.Translation)
                {
                    // translating a point in modeling/design mode does not have any effect on rotation, but there are on centroid

                    // recalculate centroid
                    RefreshCentroid();

                    AfterCenterChanged();
                }
                else if (m is SpacePoint)
                {
                    // Both lines start at the strip centre: one to where the point was and one to
                    // where it is now. The angle between them is the rotation to apply.
                    Line inherentLine = new Line(Center, m.OldCenter);
                    Line newLine = new Line(Center, m.Center);

                    // Acos returns NaN when rounding pushes the cosine just outside [-1, 1]. That
                    // case, a zero angle and an exact half-turn are all rejected below, and the
                    // point goes back to its old place.
                    var cos = inherentLine.NormalizedLineVector.CosineAngle(newLine.NormalizedLineVector);
                    var angle = Math.Acos(cos);

                    if (!double.IsNaN(angle) && angle > 0
                        && angle < Angle.Pi)
                    {
                        // The sign of the cross product along the normal axis gives the turning
                        // direction. A negative cosine means the point turned clockwise about the
                        // normal, so the angle is negated.
                        GeneralVector inToNew = inherentLine.LineVector.CrossProduct(newLine.LineVector);
                        var orientation = NormalAxis.Vector.CosineAngle(inToNew.Normalized());
                        Debug.WriteLine("orientation:" + orientation + ", Angle:" + new Angle(angle));

                        if (orientation < 0)
                        {
                            // means: sign is negative
                            angle = -angle;
                        }

                        // Other points are revolved from where they are now. The dragged point is
                        // revolved from its old position, because its current position already
                        // holds the move.
                        foreach (SpacePoint p in Points)
                        {
                            if (m.Equals(p) == false)
                            {
                                p.Center = NormalAxis.Revolve(p.Center, angle);
                            }
                            else
                            {
                                p.Center = NormalAxis.Revolve(p.OldCenter, angle);
                            }
                        }
                    }
                    else
                        m.Center = m.OldCenter;// cancel any changes
                }
            }
        }

        /// <summary>
        /// Draws a line from Center to UpVector.
        /// </summary>
        public override void NormalsRender()
        {
            SpaceLine l1 = new SpaceLine(Center, UpVector);
            l1.OpenGLRender();
        }

        /// <summary>
        /// Clears the rubber-band point and uploads the finished points into a vertex buffer.
        /// </summary>
        protected override void AfterModelingEnd()
        {
            this.FuturePoint = null;
            PrepareVBO();
        }

        /// <summary>
        /// Vertex buffer object ready
        /// </summary>
        public bool IsVBO_Prepared
        {
            get { return PointsVectors!=null; }
        }

        /// <summary>
        /// if result is zero, that's mean it is not able to use OpenGL VBO
        /// </summary>
        public long PrepareVBO()
        {

            // Returns the number of vertices uploaded. The byte size is count times three doubles,
            // so 4 points give 4 * 8 * 3 = 96 bytes. A polygon's closing vertex is not included.
            GL.GenBuffers(1, out VBO_Handle);
            GL.BindBuffer(BufferTarget.ArrayBuffer, VBO_Handle);

            PointsVectors = (from p in Points
                               select new Vector3d(p.Center.X1, p.Center.X2, p.Center.X3)).ToArray();

            GL.BufferData<Vector3d>(BufferTarget.ArrayBuffer,
               (IntPtr)(PointsVectors.Length * sizeof(double) * 3),
               PointsVectors, BufferUsageHint.StaticDraw);

            return PointsVectors.Length;
        }
        /// <summary>
        /// When p is false, this call enables and then disables the vertex-array client state
        /// itself; when p is true, the caller is expected to manage that state around a batch of
        /// calls. It needs PrepareVBO to have run, because PointsVectors is read for the count.
        /// </summary>
        public void VBORender(bool p)
        {
            if (!p)
                GL.EnableClientState(ArrayCap.VertexArray);
            GL.BindBuffer(BufferTarget.ArrayBuffer, VBO_Handle);
            GL.VertexPointer(3, VertexPointerType.Double, 0, 0);
            GL.DrawArrays(PrimitiveType.LineStrip, 0, PointsVectors.Length);
            if (!p)
                GL.DisableClientState(ArrayCap.VertexArray);
        }
        #endregion

        #region I1DTopology

        [Browsable(false)]
        public System.Collections.Generic.ICollection<GeneralVector> OneDimensionPoints
        {
            get
            {
                // A polygon repeats its first point at the end, so the sequence describes the
                // closed outline.
                List<GeneralVector> l = Points.Select((p) => p.Center).ToList();
                if (_IsPolygon) l.Add(Points[0].Center);
                return l;
            }
        }

        /// <summary>
        /// Builds a new line from copied coordinates that is not linked to the SpacePoint objects.
        /// index + 1 must be a valid point index.
        /// </summary>
        SpaceLine GetLineFromPoints(int index)
        {
            var p1 = Points[index];
            var p2 = Points[index + 1];
            return new SpaceLine(p1.Center.X1, p1.Center.X2, p1.Center.X3, p2.Center.X1, p2.Center.X2, p2.Center.X3);
        }

        [Browsable(false)]
        public SpaceLine[] Lines
        {
            get
            {
                return SubLines.ToArray();
            }
        }

        /// <summary>
        /// IsPolygon and has four points
        /// </summary>
        public bool IsQuadrilateral
        {
            get
            {
                // Needs both the closed flag and exactly four points; an open four-point strip
                // does not count.
                if (this.IsPolygon && this.Points.Count == 4)
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// IsPolygon and has three points
        /// </summary>
        public bool IsTriangle
        {
            get
            {
                if (this.IsPolygon && this.Points.Count == 3)
                    return true;
                else
                    return false;
            }
        }

        #endregion

        #region IEnumerable<GeneralVector> Members

        /// <summary>
        /// GO thru points
        /// </summary>
        public IEnumerator<GeneralVector> GetEnumerator()
        {
            // Yields the current positions lazily, so changes made to the points before
            // enumeration finishes are seen.
            var x = Points.Select((p) => p.Center);
            return x.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        #endregion

        #region Browsable Shadows
        [DisplayName("Points Count"), Description("How many points in line strip")]
        public int PointsCount
        {
            get { return Points.Count; }
        }

        /// <summary>
        /// to implement the replacing of the point using the syntax of modeling[i]=point
        /// </summary>
        public SpacePoint this[int index]
        {
            get
            {
                return Points[index];
            }
            // Every sub-line that touches the old point is found by Id and repointed, which
            // includes the closing sub-line of a polygon. The new point is then installed and
            // owned, and the old point is detached from this strip.
            set
            {
                // transfer connection links to the new spacecurvepoint
                var oldPoint = Points[index];
                foreach (var s in SubLines)
                {
                    if (s.FirstSpacePoint.Id == oldPoint.Id)
                        s.FirstSpacePoint = value;
                    if (s.LastSpacePoint.Id == oldPoint.Id)
                        s.LastSpacePoint = value;
                }

                Points[index] = value;
                Points[index].Owner = this;

                // delete its presence from the previous owner
                oldPoint.RemoveOwner(this);
            }
        }
        #endregion

        #region ICurve

        /// <summary>
        /// The parameter u runs over [0, 1] along the total length of the sub-lines; see Actual_U.
        /// </summary>
        public Func<double, GeneralVector> GetCurveEquation()
        {
            return u => ExecuteGeneralCurveEquation(u);
        }

        /// <summary>
        /// Cumulative length fractions: entry 0 stays 0 and entry i is the share of total length
        /// covered by the first i sub-lines. For sub-lines of length 3 and 1 this gives [0, 0.75,
        /// 1]. The array is built on first use and, in this class, cleared only by
        /// ReveresePointsOrder.
        /// </summary>
        double[] LineSegmentFraction
        {
            get
            {
                if (_lsf == null)
                {
                    _lsf = new double[this.Lines.Length + 1];
                    double l = Length;
                    double cl = 0;
                    for (int i = 1; i < this.Lines.Length + 1; i++)
                    {
                        cl += (Lines[i - 1].Length / Length);
                        _lsf[i] = cl;
                    }
                }
                return _lsf;
            }
        }

        public double Actual_U(double u, out SpaceLine line)
        {
            int in_range = 0;
            // Stops at the first fraction above u, capped at the sub-line count. Sub-line in_range -
            // 1 therefore holds u.
            while (u >= LineSegmentFraction[in_range] && in_range < Lines.Length)
                in_range++;
            int realIndex = in_range - 1;
            line = Lines[realIndex];
            var d1 = (LineSegmentFraction[realIndex + 1] - u) / (LineSegmentFraction[realIndex + 1] - LineSegmentFraction[realIndex]);
            var real_u = 1 - d1;
            return real_u;
        }

        public GeneralVector ExecuteGeneralCurveEquation(double u)
        {
            SpaceLine line1;
            var real_u = Actual_U(u, out line1);
            return line1.ExecuteGeneralCurveEquation(real_u);
        }

        /// <summary>
        /// Uses the same segment search as Actual_U and returns the LineVector of that sub-line, so
        /// the value is constant along each segment.
        /// </summary>
        public GeneralVector Tangent(double u)
        {
            int in_range = 0;
            while (u >= LineSegmentFraction[in_range] && in_range < Lines.Length)
                in_range++;

            int realIndex = in_range - 1;
            var line = Lines[realIndex];
            return line.LineVector;
        }

        /// <summary>
        /// Uses the same segment search as Actual_U and returns the NormalXY of the sub-line that
        /// holds u.
        /// </summary>
        public GeneralVector Normal(double u)
        {
            int in_range = 0;
            while (u >= LineSegmentFraction[in_range] && in_range < Lines.Length)
                in_range++;

            int realIndex = in_range - 1;
            SpaceLine l = Lines[realIndex];
            return l.NormalXY;
        }

        /// <summary>
        /// Returns the sub-lines, including the closing one of a polygon.
        /// </summary>
        public ICurve[] GetEnclosedCurves()
        {
            return this.Lines;
        }

        public bool IsStrip
        {
            get { return true; }
        }

        public bool IsClosed
        {
            get { return IsPolygon; }
        }

        #endregion

        /// <summary>
        /// return the grid cell of this cell(this line must be a quadrilateral)
        /// </summary>
        public override MorphedQuad GetQuadCell()
        {
            // Returns null for anything other than a closed four-point strip. The points are
            // passed in their stored order.
            if (IsQuadrilateral)
            {
                return MorphedQuad.MakeRectangularCell(Points[0].Center, Points[1].Center, Points[2].Center, Points[3].Center);
            }
            else return null;
        }


        /// <summary>
        /// Returns the live collection, unlike SubLines and Lines, so changes made through it alter
        /// the strip directly.
        /// </summary>
        public override ObservableCollection<Model> SubModels
        {
            get { return _SubLines; }
        }

        /// <summary>
        /// Planar polygon centroid from the signed-area (shoelace) sums, using only X1 and X2; the
        /// third coordinate of the result stays 0. For the square (0,0), (2,0), (2,2), (0,2), the
        /// sums give A = 4, X1 = 24 / 24 and X2 = 24 / 24, so the centroid is (1, 1).
        /// </summary>
        public static Geometry.GeneralVector CalculateCentroid(Geometry.GeneralVector[] points)
        {
            GeneralVector pc = GeneralVector.Cartesian(0, 0, 0);
            if (points == null || points.Length == 0)
                return pc;
            else
            {
                double A = 0;
                double x0 = 0;
                double y0 = 0;
                double x1 = 0;
                double y1 = 0;
                double a = 0;
                int i = 0;
                // After the loop, i equals points.Length - 1, so the closing term below pairs the
                // last point with the first.
                for (i = 0; i < points.Length - 1; i++)
                {
                    x0 = points[i].X1;
                    y0 = points[i].X2;
                    x1 = points[i + 1].X1;
                    y1 = points[i + 1].X2;
                    a = x0 * y1 - x1 * y0;
                    A = A + a;
                    pc.X1 = pc.X1 + (x0 + x1) * a;
                    pc.X2 = pc.X2 + (y0 + y1) * a;
                }
                // complete the circle
                x0 = points[i].X1; y0 = points[i].X2;
                x1 = points[0].X1; y1 = points[0].X2;
                a = x0 * y1 - x1 * y0;
                A = A + a;
                pc.X1 = pc.X1 + (x0 + x1) * a;
                pc.X2 = pc.X2 + (y0 + y1) * a;
                // Collinear points or a single point give A = 0, and the divisions below then
                // produce NaN or infinity.
                A = 0.5 * A;
                pc.X1 = pc.X1 / (6 * A);
                pc.X2 = pc.X2 / (6 * A);

                return pc;
            }
        }
        /// <summary>
        /// Centroid of the points projected onto the drawing plane
        /// </summary>
        public Geometry.GeneralVector CalculateCentroid(SpacePoint[] points)
        {
          
                // impose 2d
                List<GeneralVector> pts = new List<GeneralVector>();
            // Each point is flattened into the plane's own 2D frame, the 2D centroid is taken, and
            // the result is mapped back onto the plane in space. This keeps the formula valid for
            // strips that do not lie in the global XY plane.
            if (this.DrawingPlane == null)
                throw new GeometryException("No Drawing Plan to calculate the centroid");

            foreach (SpacePoint p in points)
            {
                GeneralVector lp = this.DrawingPlane.SourceXyPlanePoint(p.Center);
                pts.Add(lp);
            }
            GeneralVector pCenter = CalculateCentroid(pts.ToArray());
            pCenter = this.DrawingPlane.TargetPlanePoint(pCenter.X, pCenter.Y);
            return pCenter;
        }

        /// <summary>
        /// Only the revolved point positions are carried over. The result is an open strip with new
        /// SpacePoint objects and its own sub-lines.
        /// </summary>
        public SpaceLineStrips CopyRotate(Axis axis, double angle)
        {
            SpaceLineStrips ls = new SpaceLineStrips();
            foreach (SpacePoint s in Points)
            {
                ls.AddPoint(new SpacePoint(axis.Revolve(s.Center, angle)));
            }
            return ls;
        }


        /// <summary>
        /// Center, the centroid marker, UpVector and every point are all shifted by the same
        /// vector, so the normal keeps its direction.
        /// </summary>
        public void MoveAlongNormal(double length)
        {
            var distance = this.NormalAxis.Vector.Extend(length);
            Center += distance;
            _Centroid.Center = Center;
            UpVector += distance;
            foreach (SpacePoint p in Points) p.Center += distance;
        }

        public void RotateAround(Axis axis, double angle)
        {
            // Center, the centroid, UpVector and all points are revolved together, so the normal
            // turns with the shape.
            Center = axis.Revolve(Center, angle);
            Centroid.Center = Center;
            UpVector = axis.Revolve(UpVector, angle);
            foreach (SpacePoint sp in Points) sp.Center = axis.Revolve(sp.Center, angle);
        }

        /// <summary>
        /// Spins the strip in its own plane about its normal axis.
        /// </summary>
        public void Twist(double twistingAngle)
        {
            RotateAround(this.NormalAxis, twistingAngle);
        }

        public void InvertNormal()
        {
            // Negates UpVector and, when a quad-group grid is attached, flips that grid as well.
            this.UpVector = GeneralVector.Zero - this.UpVector;
            var grid = AttachedGrid as MorphedQuadGroup;
            if (grid != null)
                grid.InvertNormal();
        }



        /// <summary>
        /// Makes new points at the same positions. The centroid is marked as already calculated and
        /// set to the copied Center, so it is not recomputed from the new points. The copy gets the
        /// same DrawingPlane value, and a polygon is closed again.
        /// </summary>
        public IMovableBody Copy()
        {
            SpaceLineStrips spl = new SpaceLineStrips();
            foreach (SpacePoint sp in Points)
                spl.AddPoint(new SpacePoint(sp.Center) { Owner = this });

            spl.Center = this.Center;
            spl.UpVector = this.UpVector;
            spl.Name = "c."+this.Name;
            spl.CenterCalculated = true;
            spl.Centroid.Center = spl.Center;
            spl.DrawingPlane = this.DrawingPlane;
            if (IsPolygon) spl.MakePolygon();
            return spl;
        }

        /// <summary>
        /// The copy shares the same SpacePoint objects, and AddPoint makes the copy their Owner.
        /// The centroid is left to be computed on first access.
        /// </summary>
        public SpaceLineStrips ShallowCopy()
        {
            SpaceLineStrips spl = new SpaceLineStrips();
            foreach (SpacePoint sp in Points)
                spl.AddPoint(sp);

            spl.Center = this.Center;
            spl.UpVector = this.UpVector;
            spl.Name = "shallow."+this.Name;

            if (IsPolygon) spl.MakePolygon();
            return spl;
        }

        internal void ReveresePointsOrder()
        {
            // Each pass moves the current last sub-line into slot i. For [L0, L1, L2] this gives
            // [L2, L0, L1], then [L2, L1, L0]. Each line's ends are swapped so it runs in the new
            // point order, and the cached length fractions are cleared because their order
            // changed.
            this.Points.Reverse();
            // The sub-lines are reversed with the points, each one running the other way.
            for (int i = 0; i < _SubLines.Count; i++)
            {
                _SubLines.Move(_SubLines.Count - 1, i);
                var line = (SpaceLine)_SubLines[i];
                var first = line.FirstSpacePoint;
                line.FirstSpacePoint = line.LastSpacePoint;
                line.LastSpacePoint = first;
            }
            _lsf = null;
        }

        #region Xml

        /// <summary>
        /// Writes only the Guid references of the points and owned models, plus the polygon flag;
        /// no coordinates are written in this element.
        /// </summary>
        public override string ToXml(short tabs = 0)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(GetTabs(tabs) + string.Format("<LineStrip Guid=\"{0}\" IsPolygon=\"{1}\" >", Id.ToString(), _IsPolygon.ToString()));
            foreach (SpacePoint pnt in this.Points)
            {

                sb.AppendLine(GetTabs(tabs + 1) + string.Format("<Point Guid=\"{0}\" />",pnt.Id.ToString()));
            }

            if (this._MyModels.Count > 0)
            {
                sb.AppendLine(GetTabs(tabs + 1) + "<OwnedModels>");
                foreach (var m in _MyModels)
                {
                    var m_content = string.Format("<Model Guid=\"{0}\" />", m.Id.ToString());
                    sb.AppendLine(new StringBuilder().Append(GetTabs(tabs + 2)).Append(m_content).ToString());
                }
                sb.AppendLine(GetTabs(tabs + 1) + "</OwnedModels>");
            }



            sb.Append(GetTabs(tabs) + "</LineStrip>");
            return sb.ToString();

        }
        #endregion

        public Model[] InnerModels
        {
            get { return SubLines.ToArray(); }
        }

        /// <summary>
        /// Compares point by point in order, so the same points in reverse order do not match.
        /// </summary>
        public bool EqualsPointsOfLine(SpaceLineStrips target)
        {
            if (PointsCount != target.PointsCount)
                return false;
            else
            {
                for (int i = 0; i < PointsCount; i++)
                {
                    if (this[i].Equals(target[i]) == false)
                        return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Includes the closing sub-line of a polygon, so this is the full perimeter.
        /// </summary>
        public double Length
        {
            get
            {
                var x = _SubLines.Select(s => (SpaceLine)s);
                return x.Sum(x1 => x1.Length);

            }
        }

        /// <summary>
        /// A triangle takes a single division count, the larger of m and n. A quadrilateral is
        /// wrapped in a group with its container cell hidden. Any other shape leaves AttachedGrid
        /// unchanged.
        /// </summary>
        public void MakeGrid(int m, int n)
        {
            if (IsTriangle)
            {
                var tri = MorphedTri.FromPoints(Points[0].Center, Points[1].Center, Points[2].Center);
                tri.MakeGrid(Math.Max(m, n));
                this.AttachedGrid = tri;
            }
            else if (IsQuadrilateral)
            {
                var quad = MorphedQuad.MakeRectangularCell(Points[0].Center, Points[1].Center, Points[2].Center, Points[3].Center);
                quad.HideContainerCell = true;
                quad.MakeGrid(m, n);
                var grp = new MorphedQuadGroup();
                grp.AddCell(quad);
                this.AttachedGrid = grp;
            }
        }

        public void MakeGrid(int mn)
        {
            this.MakeGrid(mn, mn);
        }
        public void MakeGrid()
        {
            // A size must be given; use MakeGrid(m, n) or MakeGrid(mn).
            throw new NotSupportedException("A grid size is required");
        }
        public void ClearGrid()
        {
            this.AttachedGrid = null;
        }
        #region Static

        /// <summary>
        /// search for the track between the start and end points: start and end points must be in hexahedron cell .. in the edge points
        /// </summary>
        public static SpaceLineStrips GetLineStripBetween2EdgePoints(SpacePoint firstPoint, SpacePoint lastPoint)
        {
            // A point in more than four hexahedral cells is rejected as not lying on an edge of
            // the grid.
            if (firstPoint.InHexaCellsCount > 4 || lastPoint.InHexaCellsCount > 4)
                throw new GeometryException("one or two of the space points are not an edge points in the hexahedral grid");

            var firstPointCell = firstPoint.GetInHexaCells();
            var firstCell = firstPointCell[0];
            IList<HexahedronCellElement> track1;
            // One search runs from the first cell toward each of the six faces, and each search
            // stops at a cell that contains lastPoint. Each successful search is a candidate track
            // of cells.
            bool isBuiltNthSth = HexahedralGrid.SelectLimbElements(firstCell, FaceOrientation.TopFace, out track1, (x) => x.Contains(lastPoint));
            IList<HexahedronCellElement> track2;
            bool isBuiltStsth = HexahedralGrid.SelectLimbElements(firstCell, FaceOrientation.BottomFace, out track2, (x) => x.Contains(lastPoint));
            IList<HexahedronCellElement> track3;
            bool isBuiltNSth = HexahedralGrid.SelectLimbElements(firstCell, FaceOrientation.NorthFace, out track3, (x) => x.Contains(lastPoint));
            IList<HexahedronCellElement> track4;
            bool isBuiltSSth = HexahedralGrid.SelectLimbElements(firstCell, FaceOrientation.SouthFace, out track4, (x) => x.Contains(lastPoint));
            IList<HexahedronCellElement> track5;
            bool isBuiltESth = HexahedralGrid.SelectLimbElements(firstCell, FaceOrientation.EastFace, out track5, (x) => x.Contains(lastPoint));
            IList<HexahedronCellElement> track6;
            bool isBuiltWSth = HexahedralGrid.SelectLimbElements(firstCell, FaceOrientation.WestFace, out track6, (x) => x.Contains(lastPoint));

            bool isUndiscovered = (isBuiltNthSth | isBuiltStsth | isBuiltNSth | isBuiltSSth | isBuiltESth | isBuiltWSth) == false;
            if (isUndiscovered)
                throw new GeometryException("There were no discovered tracks at all .. there are no direct connection between first point and last point");

            List<IList<HexahedronCellElement>> tracks = new List<IList<HexahedronCellElement>>();
            if (isBuiltNthSth)
                tracks.Add(track1);
            if (isBuiltStsth)
                tracks.Add(track2);
            if (isBuiltNSth)
                tracks.Add(track3);
            if (isBuiltSSth)
                tracks.Add(track4);
            if (isBuiltESth)
                tracks.Add(track5);
            if (isBuiltWSth)
                tracks.Add(track6);

            // The track with the fewest cells wins. OrderBy is stable, so a tie goes to the
            // earliest direction in the order top, bottom, north, south, east, west.
            var shortestTrack = tracks.OrderBy(x => x.Count).First();
            
            // remove unnecessary
            if (firstPointCell.Length > 1)
            {
                List<int> foundIndecies = new List<int>();
                foreach (HexahedronCellElement e in firstPointCell)
                {
                    int foundIndex = shortestTrack.IndexOf(e);
                    if (foundIndex >= 0)
                        foundIndecies.Add(foundIndex);
                }
                if (foundIndecies.Count > 1 && foundIndecies[1] > foundIndecies[0])
                    shortestTrack.RemoveAt(foundIndecies[0]);
            }

            // Find Line Strips between those cells
            var slp = new SpaceLineStrips();
            // search inside shortest track, find point of firstcell that is common with second element
            var currentPoint = firstPoint;
            slp.AddPoint(currentPoint);
            // For each pair of neighbouring cells, the first of the current point's first three
            // adjacent points that both cells contain becomes the next point. If none matches,
            // that step adds nothing and the current point stays the same.
            for (int i = 1; i < shortestTrack.Count; i++)
            {
                var checkingPoints = shortestTrack[i - 1].GetAdjacentPoints(currentPoint);
                for (int p = 0; p < 3; p++)
                {
                    if (shortestTrack[i - 1].Contains(checkingPoints[p]) && shortestTrack[ i ].Contains(checkingPoints[p]))
                    {
                        currentPoint = checkingPoints[p];
                        slp.AddPoint(currentPoint);
                        break;
                    }
                }
            }
            // lastPoint is appended without a check, so it ends the strip even if the walk did not
            // reach it.
            slp.AddPoint(lastPoint);
            
            return slp;
        }

        /// <summary>
        /// discover a line between two edge points, and return their lines, not those cells
        /// (mainly for inserting wings into fuselage)
        /// </summary>
        public static SpaceLineStrips DiscoverLineStripBetween(SpacePoint fp, SpacePoint lp)
        {
            // Points inside hexahedral cells go through the cell walk. Otherwise the first point
            // must share the second point's first FixedAirFoil owner, or no track is returned.
            if (fp.InHexaCellsCount > 0 && lp.InHexaCellsCount > 0)
            {
                return GetLineStripBetween2EdgePoints(fp, lp);
            }
            else if (!fp.Owners.Contains(lp.Owners.FirstOrDefault(x => x is FixedAirFoil)))
            {
                return null;
            }

            Model[] f;
            // f receives the models owning both points, and only line strips among them are
            // considered. Every path through the loop body returns or breaks, so it runs at most
            // once.
            if (fp.Do_I_HaveOwnersOf(lp, out f) > 0)
            {
                foreach (var p in f)
                {
                    var possibleTracks = from l in f 
                                         where l is SpaceLineStrips
                                         select l as SpaceLineStrips;
                    
                    if (possibleTracks.Count() == 0)
                        break;

                    var possibleShortestTracks = possibleTracks.OrderBy(x => x.PointsCount);
                    var shortestTrack = possibleShortestTracks.First();
                    // The shortest shared strip is chosen by point count; strips with fewer than
                    // four points are rejected.
                    if (shortestTrack.PointsCount<4)
                        return null;

                    if (fp == shortestTrack.Points.First() && lp == shortestTrack.Points.Last()
                        || (fp == shortestTrack.Points.Last() && lp == shortestTrack.Points.First()))
                    {
                        // When the two points are the ends of the strip, the existing strip itself
                        // is returned, not a copy.
                        return shortestTrack;
                    }

                    // note: the searching for the track ignors very close points (the seperation between them is just one point)
                    var fpIndex = shortestTrack.Points.IndexOf(fp);
                    var lpIndex = shortestTrack.Points.IndexOf(lp);
                    // Points fewer than three indices apart give no track.
                    if (Math.Abs(fpIndex - lpIndex) < 3)
                        return null; // insertion will cause a jacked resulting geometry

                    // slicing discovered and unwanted points from shortest track
                    SpaceLineStrips discoveredLine = new SpaceLineStrips();
                    // The slice includes both ends and keeps the order from fp to lp. For fpIndex
                    // 5 and lpIndex 1 it holds points 5, 4, 3, 2 and 1. The same SpacePoint
                    // objects are used, and AddPoint makes the new strip their Owner.
                    if (lpIndex > fpIndex)
                    {
                        for (int ip = fpIndex; ip <= lpIndex; ip++)
                        {
                            discoveredLine.AddPoint(shortestTrack[ip]);
                        }
                    }
                    else
                    {
                        // When lp comes before fp, the loop walks from fpIndex down to lpIndex.
                        for (int ip = fpIndex; ip >= lpIndex; ip--)
                        {
                            discoveredLine.AddPoint(shortestTrack[ip]);
                        }
                    }

                    // return it
                    
                    return discoveredLine;
                }
                return null;
            }
            else return null;
        }
        #endregion
    }
}
