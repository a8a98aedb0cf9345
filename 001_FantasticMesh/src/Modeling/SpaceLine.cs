using Geometry;
using Geometry.CoordinateSystem;
using OpenTK.Graphics.OpenGL;
using SymbolicAlgebra;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;


namespace FantasticMesh.Modeling
{
    /// <summary>
    /// A spaceline is a straight segment model between two space points.
    /// </summary>
    [Serializable]
    public class SpaceLine : Model, ICurve
    {
        // start/end points
        protected SpacePoint _FirstPoint;
        /// <summary>
        /// Endpoints are held as SpacePoint models so they can act as edit handles; the
        /// GeneralVector views below read their centres.
        /// </summary>
        protected SpacePoint _LastPoint;

        // Points found on intersections with other models
        private List<SpacePoint> IntersectedPoints = new List<SpacePoint>();

        /// <summary>
        /// Create a spaceline using 2 points
        /// </summary>
        public SpaceLine(GeneralVector firstPoint, GeneralVector secondPoint)
        {
            // This constructor leaves Owner unset on both points, unlike the SpacePoint overloads.
            _FirstPoint = new SpacePoint(firstPoint);
            _LastPoint = new SpacePoint(secondPoint);
            EdgesMaterial = Materials.Ruby;
        }

        /// <summary>
        /// Create a spaceline using 2 points
        /// </summary>
        public SpaceLine(SpacePoint firstPoint, SpacePoint secondPoint)
        {
            // The given points are taken over and their Owner is reassigned to this line.
            this._FirstPoint = firstPoint;
            this._LastPoint = secondPoint;
            this._FirstPoint.Owner = this;
            this._LastPoint.Owner = this;
            EdgesMaterial = Materials.Ruby;
        }

        /// <summary>
        /// Create a spaceline using 2 points
        /// </summary>
        public SpaceLine(Guid id, SpacePoint firstPoint, SpacePoint secondPoint)
            : base(id)
        {
            this._FirstPoint = firstPoint;
            this._LastPoint = secondPoint;
            this._FirstPoint.Owner = this;
            this._LastPoint.Owner = this;
            EdgesMaterial = Materials.Ruby;
        }

        /// <summary>
        /// Create a spaceline using 2 points
        /// </summary>
        public SpaceLine(double x1, double y1, double z1, double x2, double y2, double z2)
        {
            // This overload sets no EdgesMaterial, so the line keeps whatever default the base
            // gives.
            this._FirstPoint = new SpacePoint(GeneralVector.Cartesian(x1, y1, z1)) { Owner = this };
            this._LastPoint = new SpacePoint(GeneralVector.Cartesian(x2, y2, z2)) { Owner = this };
        }

        /// <summary>
        /// The first point of the spaceline
        /// </summary>
        public SpacePoint FirstSpacePoint
        {
            get
            {
                return _FirstPoint;
            }
            set
            {
                // Owner is reassigned on every set so that edits through the handle reach this
                // line.
                _FirstPoint = value;
                _FirstPoint.Owner = this;
            }
        }

        /// <summary>
        /// The last point of the spaceline
        /// </summary>
        public SpacePoint LastSpacePoint
        {
            get
            {
                return _LastPoint;
            }
            set
            {
                _LastPoint = value;
                _LastPoint.Owner = this;
            }
        }

        /// <summary>
        /// The first point in the form of GeneralVector
        /// </summary>
        public GeneralVector FirstPoint
        {
            get
            {
                return _FirstPoint.Center;
            }
        }

        /// <summary>
        /// The last point in the form of GeneralVector
        /// </summary>
        public GeneralVector LastPoint
        {
            get
            {
                return _LastPoint.Center;
            }
        }


        /// <summary>
        /// Draw a simple line
        /// </summary>
        public override void OpenGLRender()
        {
            // start/end points
            GeneralVector point1 = FirstPoint;
            GeneralVector point2 = LastPoint;

            // Draw the segment
            if (this.UnderMouse)
                GL.LineWidth(MouseLineWidth);

            // Width is raised to 2 only while hovered and reset to 1 right after, so other models
            // drawn later keep width 1.
            GL.Begin(BeginMode.Lines);
            GL.Vertex3(point1.X1, point1.X2, point1.X3);
            GL.Vertex3(point2.X1, point2.X2, point2.X3);
            GL.End();

            if (this.UnderMouse)
                GL.LineWidth(1);

            // Endpoint markers are drawn only in modelling mode.
            if (Modeling)
            {
                _FirstPoint.OpenGLRender();
                _LastPoint.OpenGLRender();
            }

            if (SnappedPoint != null)
            {
                SnappedPoint.SnapRender();
            }
        }


        /// <summary>
        /// Enumerator contains the end points of the line for edit control operations
        /// </summary>
        /// <returns></returns>
        public override IEnumerable<Model> GetEditControlsEnumerator()
        {
            yield return _FirstPoint;
            yield return _LastPoint;
        }


        /// <summary>
        /// Draw for end point selection
        /// </summary>
        public override void RenderForColorPick()
        {
            // The 6-pixel width gives the pick buffer a wider hit area than the visible line; it
            // is reset to 1 afterwards.
            GL.LineWidth(6);
            // Draw the segment
            GL.Begin(BeginMode.Lines);
            GL.Vertex3(FirstPoint.X1, FirstPoint.X2, FirstPoint.X3);
            GL.Vertex3(LastPoint.X1, LastPoint.X2, LastPoint.X3);
            GL.End();
            GL.LineWidth(1);
        }


        /// <summary>
        /// Normal of the line in XY Plane
        /// </summary>
        public GeneralVector NormalXY
        {
            get
            {
                // Locals shadow the properties so each Center is read only once.
                GeneralVector FirstPoint = this.FirstPoint;
                GeneralVector LastPoint = this.LastPoint;
                GeneralVector Line = LastPoint - FirstPoint;
                // In spherical form X3 is rotated by a quarter turn, which turns the direction by
                // 90 degrees; the length of the result equals the segment length.
                GeneralVector SphericalLine = Line.ClonePoint(CoordinateSystems.SphericalCoordinates);
                SphericalLine.X3 = SphericalLine.X3 + Math.PI / 2;
                GeneralVector NormalLine = SphericalLine.ClonePoint(CoordinateSystems.CartesianCoordinates);
                return NormalLine;
            }
        }

        /// <summary>
        /// Normal line at the middle
        /// </summary>
        public SpaceLine NormalXYLine
        {
            get
            {
                // The normal
                GeneralVector Normal = this.NormalXY;
                GeneralVector FirstPoint = this.FirstPoint;
                GeneralVector LastPoint = this.LastPoint;
                // X and Y are half the extent, so first point plus them is the midpoint; for (0,0)
                // to (4,2) that is (2,1).
                double X = (LastPoint.X1 - FirstPoint.X1) / 2;
                double Y = (LastPoint.X2 - FirstPoint.X2) / 2;
                // The normal line lies at Z = 0 whatever the segment's Z values are.
                SpaceLine NormalLine = new SpaceLine(FirstPoint.X1 + X, FirstPoint.X2 + Y, 0,
                    FirstPoint.X1 + X + Normal.X1, FirstPoint.X2 + Y + Normal.X2, 0);
                return NormalLine;
            }
        }

        /// <summary>
        /// Normalized normal line at the middle
        /// </summary>
        public SpaceLine NormalizedNormalXYLine
        {
            get
            {
                // The normal
                GeneralVector Normal = this.NormalXY.Normalized();
                GeneralVector FirstPoint = this.FirstPoint;
                GeneralVector LastPoint = this.LastPoint;
                double X = (LastPoint.X1 - FirstPoint.X1) / 2;
                double Y = (LastPoint.X2 - FirstPoint.X2) / 2;
                SpaceLine NormalLine = new SpaceLine(FirstPoint.X1 + X, FirstPoint.X2 + Y, 0,
                    FirstPoint.X1 + X + Normal.X1, FirstPoint.X2 + Y + Normal.X2, 0);
                return NormalLine;
            }
        }

        /// <summary>
        /// Length of the line in cartesian coordinates
        /// </summary>
        public double Length
        {
            get
            {
                return (LastPoint - FirstPoint).CartesianLength;
            }
        }

        /// <summary>
        /// Symbolic equation of the line on X direction
        /// </summary>
        public SymbolicVariable XLineEquation
        {
            get
            {
                GeneralVector FirstPoint = this.FirstPoint;
                GeneralVector LastPoint = this.LastPoint;
                GeneralVector u = LastPoint - FirstPoint;
                // The number text comes from double.ToString with the invariant culture in plain
                // notation and is then parsed by SymbolicVariable.Parse; u = 0 gives the first
                // point and u = 1 the last.
                string Str = FirstPoint.X1.ToString("0.###################", CultureInfo.InvariantCulture) + " + " + u.X1.ToString("0.###################", CultureInfo.InvariantCulture) + " * u";
                return SymbolicVariable.Parse(Str);
            }
        }

        /// <summary>
        /// Symbolic equation of the line on Y direction
        /// </summary>
        public SymbolicVariable YLineEquation
        {
            get
            {
                GeneralVector FirstPoint = this.FirstPoint;
                GeneralVector LastPoint = this.LastPoint;
                GeneralVector u = LastPoint - FirstPoint;
                string Str = FirstPoint.X2.ToString("0.###################", CultureInfo.InvariantCulture) + " + " + u.X2.ToString("0.###################", CultureInfo.InvariantCulture) + " * u";
                return SymbolicVariable.Parse(Str);
            }
        }

        /// <summary>
        /// Symbolic equation of the line on Z direction
        /// </summary>
        public SymbolicVariable ZLineEquation
        {
            get
            {
                GeneralVector FirstPoint = this.FirstPoint;
                GeneralVector LastPoint = this.LastPoint;
                GeneralVector u = LastPoint - FirstPoint;
                string Str = FirstPoint.X3.ToString("0.###################", CultureInfo.InvariantCulture) + " + " + u.X3.ToString("0.###################", CultureInfo.InvariantCulture) + " * u";
                return SymbolicVariable.Parse(Str);
            }
        }

        // Line Equation
        private Func<double, GeneralVector> _CurveEquation = null;
        /// <summary>
        /// The lambda is built once and cached; line and _FirstPoint.Center are read on each
        /// call, so moving either endpoint later is picked up.
        /// </summary>
        public Func<double, GeneralVector> GetCurveEquation()
        {
            if (_CurveEquation == null)
            {
                _CurveEquation = (u) =>
                {
                    GeneralVector line = _LastPoint.Center - _FirstPoint.Center;
                    return GeneralVector.Cartesian(
                        _FirstPoint.Center.X1 + line.X1 * u,
                        _FirstPoint.Center.X2 + line.X2 * u,
                        _FirstPoint.Center.X3 + line.X3 * u
                        );
                };
            }
            return _CurveEquation;
        }




        /// <summary>
        /// The line that goes through the spaceline
        /// </summary>
        public Line Line
        {
            get
            {
                return new Line(FirstPoint, LastPoint);
            }
        }

        /// <summary>
        /// Cartesian vector of the line
        /// </summary>
        public GeneralVector LineVector
        {
            get
            {
                return LastPoint - FirstPoint;
            }
        }

        /// <summary>
        /// u = 0 gives the first point and u = 1 the last; u is not clamped, so values outside [0,
        /// 1] run along the infinite line.
        /// </summary>
        public virtual GeneralVector ExecuteGeneralCurveEquation(double u)
        {
            // LineVector is recomputed three times per call.
            return GeneralVector.Cartesian(
                        _FirstPoint.Center.X1 + LineVector.X1 * u,
                        _FirstPoint.Center.X2 + LineVector.X2 * u,
                        _FirstPoint.Center.X3 + LineVector.X3 * u
                        );
        }

        /// <summary>
        /// Return the value of the tangent at point u
        /// </summary>
        public GeneralVector Tangent(double u)
        {
            // The tangent is the same for every u and is not normalised.
            return LineVector;
        }

        /// <summary>
        /// Return the value of the normal at point u
        /// </summary>
        public GeneralVector Normal(double u)
        {
            return NormalXY;
        }

        /// <summary>
        /// Return the enclosed ICurve object
        /// </summary>
        public ICurve[] GetEnclosedCurves()
        {
            // A straight segment encloses no curves, so this returns null rather than an empty
            // array.
            return null;
        }

        /// <summary>
        /// Obtain if the ICurve is a strip
        /// </summary>
        public bool IsStrip => false;


        /// <summary>
        /// Obtain if the ICurve has end/start point or it is a infinity closed strip
        /// </summary>
        public bool IsClosed => false;


        /// <summary>
        /// Calculate the snap point if the mouse is over the model
        /// </summary>
        internal override void SnapPointOn(Mouse3DArgs m3p, bool tangent, bool start_end, bool mid, bool grid, bool intersection)
        {
            // get out if there is nothing to calculate.
            if (!(tangent || start_end || mid || intersection))
                return;

            // Things to clean
            IntersectedPoints.Clear();


            // Begin Points solving: Line x Line intersections
            if (intersection)
            {
                // intPoint is reused across models and is overwritten by each XyIntersect call.
                GeneralVector intPoint = default;
                foreach (Model model in ViewportModels)
                {
                    // Cast a view model that is a line
                    if (model is SpaceLine line && !line.Equals(this))
                    {
                        if (this.Line.XyIntersect(line.Line, out intPoint))
                        {
                            if (this.Line.ContainsPoint(intPoint) && line.Line.ContainsPoint(intPoint))
                            {
                                // A shared point is looked up for this pair so that both models
                                // snap to the same SpacePoint object instead of a new one each
                                // time the mouse moves.
                                ModelsPool pool = new ModelsPool(this, line);
                                SpacePoint sp = pool.ScalarSharedModel<SpacePoint>();
                                if (sp == null)
                                {
                                    // Owner is set twice, so the point ends up owned by the other
                                    // line.
                                    sp = new SpacePoint(intPoint) { Owner = this };
                                    sp.Owner = line;
                                    pool.AddSharedModel(sp);
                                }
                                sp.Center = intPoint;
                                IntersectedPoints.Add(sp);
                            }
                        }
                    }

                    // cast a shared model that are Lines of SpaceLinesStrip
                    if (model is SpaceLineStrips stripe && !stripe.Lines.Contains(this))
                    {
                        foreach (SpaceLine sl in stripe.Lines)
                        {
                            if (this.Line.XyIntersect(sl.Line, out intPoint))
                            {
                                if (this.Line.ContainsPoint(intPoint) && sl.Line.ContainsPoint(intPoint))
                                {
                                    ModelsPool pool = new ModelsPool(this, sl);
                                    SpacePoint sp = pool.ScalarSharedModel<SpacePoint>();
                                    if (sp == null)
                                    {
                                        sp = new SpacePoint(intPoint) { Owner = this };
                                        sp.Owner = sl;
                                        pool.AddSharedModel(sp);
                                    }
                                    sp.Center = intPoint;
                                    IntersectedPoints.Add(sp);
                                }
                            }
                        }
                    }

                    // Line x Circle intersection
                    if (model is SpaceCircle circle)
                    {
                        // The circle is tested on its centre X/Y only, so its Z is ignored.
                        Circle cr = new Circle(circle.Center.X, circle.Center.Y, circle.Radius);
                        GeneralVector[] ints = null;
                        int fondInt = cr.XyIntersect(this.Line, ref ints);
                        if (fondInt > 0)
                        {
                            List<GeneralVector> intersections = new List<GeneralVector>();
                            for (int i = 0; i < ints.Length; i++)
                            {
                                if (this.Line.ContainsPoint(ints[i]))
                                {
                                    intersections.Add(ints[i]);
                                }
                            }

                            ModelsPool pool = new ModelsPool(this, circle);

                            SpacePoint[] spp = pool.VectorSharedModels<SpacePoint>();
                            // The shared points are rebuilt only when the number of hits changes;
                            // otherwise the existing ones are moved in place.
                            if (spp.Length == 0 || spp.Length != intersections.Count) // If the array doesn't exists or the count is wrong, recreate
                            {
                                if (spp.Length != 0)
                                    pool.ClearSharedModels();

                                foreach (GeneralVector i in intersections)
                                {
                                    SpacePoint sp = new SpacePoint(i) { Owner = this };
                                    sp.Owner = circle;
                                    IntersectedPoints.Add(sp);
                                    pool.AddSharedModel(sp);
                                }
                            }

                            // After a rebuild spp still holds the old array, so this branch runs
                            // only when the counts already matched. This avoids adding the points
                            // a second time.
                            if (intersections.Count == spp.Length)
                            {
                                for (int i = 0; i < intersections.Count; i++)
                                {
                                    spp[i].Center = intersections[i];
                                    IntersectedPoints.Add(spp[i]);
                                }
                            }
                        }
                    }
                }
            }

            // Search the points on the grid
            PointsField pointsField = new PointsField();
            GeneralVector mouseGridPoint = m3p.BaseGrid_Point;


            // Add intersected points to Points field
            foreach (SpacePoint ipoint in IntersectedPoints)
            {
                ipoint.PointColor = Color.Blue;
                pointsField.Add(ipoint);
            }


            // General point is calculated in order to snap the point
            double Dis = (mouseGridPoint - FirstPoint).CartesianLength;
            double uFact = Dis / this.Length;
            GeneralVector SnapTangentPoint = this.ExecuteGeneralCurveEquation(uFact);
            // The previous snap is cleared before any choice is made, so with no candidates the
            // result is null.
            SnappedPoint = null;

            // Points on ends
            if (start_end)
            {
                pointsField.Add(_FirstPoint);
                pointsField.Add(_LastPoint);
            }

            // Points on midle
            if (mid)
            {
                GeneralVector midPoint = this.ExecuteGeneralCurveEquation(0.5);
                SpacePoint mid_sp = new SpacePoint(midPoint) { Owner = this };
                pointsField.Add(mid_sp);
            }

            // Place points on field
            SpacePoint nearestSpacePoint = pointsField.NearestTo(mouseGridPoint);
            // In tangent mode a candidate point wins only when it lies within 10% of the segment
            // length from the point on the line. For a length of 50 that is a distance under 5.
            // With no candidate the tolerance stays at 100 and the point on the line is used.
            if (tangent)
            {
                double tolerance = 100;
                if (nearestSpacePoint != null)
                {
                    double dist = (SnapTangentPoint - nearestSpacePoint.Center).Length;
                    tolerance = (dist / this.Length) * 100;
                }
                if (tolerance < 10)
                {
                    SnappedPoint = nearestSpacePoint;
                }
                else
                {
                    // This fallback point has no Owner set.
                    SnappedPoint = new SpacePoint(SnapTangentPoint);
                }
            }
            else
            {
                SnappedPoint = nearestSpacePoint;
            }
        }


        /// <summary>
        /// Draw the edit controls associated with the spaceline viewport model
        /// </summary>
        /// <param name="selection"></param>
        public override void DrawEditControls(bool selection = false)
        {
            if (selection)
            {
                // In selection mode each handle is drawn in its own ID colour so a colour pick can
                // tell which endpoint was hit.
                GL.Color4(_FirstPoint.SelectionColorID.ToByteArray());
                _FirstPoint.OpenGLRender();
                GL.Color4(_LastPoint.SelectionColorID.ToByteArray());
                _LastPoint.OpenGLRender();
            }
            else
            {
                Material.Red_Rubber.ApplyMaterial(MaterialFace.FrontAndBack);
                _FirstPoint.OpenGLRender();
                _LastPoint.OpenGLRender();
            }
        }

        /// <summary>
        /// Represent the object as Xml string.
        /// All children viewport models should be represented too
        /// </summary>
        public override string ToXml(short tabs = 0)
        {
            // Only the Ids are written; the point coordinates must be serialised separately for
            // these references to resolve.
            string strSpaceLine = string.Format("<SpaceLine Guid=\"{0}\" FirstSpacePoint=\"{1}\" LastSpacePoint=\"{2}\" />",
                this.Id.ToString(), FirstSpacePoint.Id.ToString(), LastSpacePoint.Id.ToString());

            return Model.GetTabs(tabs) + strSpaceLine;
        }

        public SpaceBezierCurve ToBezierCurve()
        {
            // Inner control points at 1/4 and 3/4 along a straight line give a straight Bezier,
            // though the parameter spacing is not exactly that of the line.
            return new SpaceBezierCurve(
                new SpacePoint(this.ExecuteGeneralCurveEquation(0)),
                new SpacePoint(this.ExecuteGeneralCurveEquation(0.25)),
                new SpacePoint(this.ExecuteGeneralCurveEquation(0.75)),
                new SpacePoint(this.ExecuteGeneralCurveEquation(1)));
        }
    }
}
