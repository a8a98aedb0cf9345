/*
 * Defines model types for a mesh-viewing program. RevolvedMesh takes the 2D grid of a profile and
 * sweeps its lines around the X axis to draw a wireframe of the revolved shape. RevolvedModel
 * rotates a 1D profile around an axis in equal steps, with an optional twist, into Segments+1
 * point layers, joins neighbouring layers into quads, and renders either those quads or an
 * attached grid. SpacePseudoCurve wraps either a Bézier curve or a line strip and forwards the
 * curve and movement calls to whichever it holds. Spiral draws a growing spiral into the stencil
 * buffer, and STereoLithographyModel reads ASCII or binary STL triangles and draws them from an
 * OpenGL vertex buffer.
 */
using Geometry;
using OpenTK;
using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using Vector = OpenTK.Vector3;

namespace FantasticMesh.Modeling
{
    /// <summary>
    /// Revolved mesh around a certain axis by certain angle.
    /// </summary>
    public class RevolvedMesh : TwoDGrid
    {
        /// <summary>
        /// Values of 2 or less are silently ignored. Any accepted value, even the current one,
        /// drops all three cached line lists and clears the cache, so the next render rebuilds them
        /// with the new count.
        /// </summary>
        public int RadialSegments
        {
            get
            {
                return _RadialSegments;
            }
            set
            {
                if (value > 2)
                {
                    _RadialSegments = value;
                    RadialLines = null; AllLatitudinalLines = null; AllLongitudnalLines = null;
                    ClearCache();
                }
            }
        }
        /// <summary>
        /// Default number of rotated copies per revolved line.
        /// </summary>
        private int _RadialSegments = 10;

        /// <summary>
        /// Cached line lists built by Prepare3DGrid. A null list means that family must be rebuilt
        /// before rendering.
        /// </summary>
        List<List<SpaceLineStrips>> RadialLines;
        List<SpaceLineStrips[]> AllLatitudinalLines;
        List<SpaceLine[]> AllLongitudnalLines;
        /// <summary>
        /// Supplies the angle through RadianAngle. Its SourceSurface is also the profile passed to
        /// the base grid.
        /// </summary>
        public readonly RevolvedModel RevolvedModel;

        /// <summary>
        /// All three line families start visible.
        /// </summary>
        public RevolvedMesh(RevolvedModel revolvedModel) : base(revolvedModel.SourceSurface) 
        {
            RevolvedModel = revolvedModel;
            ShowLatitudinalLines = true;
            ShowLongitudnalLines = true;
            ShowRadialLines = true;
        }

        /// <summary>
        /// Read on every use. The cached lists keep the angle that was current when they were
        /// built, until RadialSegments is set again.
        /// </summary>
        double RadianAngle
        {
            get
            {
                return RevolvedModel.Angle;
            }
        }

        public bool ShowLongitudnalLines { get; set; }
        public bool ShowLatitudinalLines { get; set; }

        public bool ShowRadialLines { get; set; }

        /// <summary>
        /// Rebuilds only what is missing. b stays true only when both the longitudinal and
        /// latitudinal lists were already cached. If either is rebuilt, the radial lines are
        /// rebuilt too, because they are taken from the latitudinal points.
        /// </summary>
        void Prepare3DGrid()
        {
            bool b = true;
            if (AllLongitudnalLines == null || LongitudinalLines == null)
            {
                // Fills the base LongitudinalLines first, because the loop below sweeps each of
                // them around X by RadianAngle in RadialSegments steps.
                PrepareLongitudinalLines();
                AllLongitudnalLines = new List<SpaceLine[]>();
                foreach (var ln in LongitudinalLines)
                {
                    var lns = Axis.RevolveAround_X_Axis(ln, RadianAngle, RadialSegments);
                    AllLongitudnalLines.Add(lns);
                }
                b = false;
            }
            if (AllLatitudinalLines == null || LatitudinalLines == null)
            {
                PrepareLatitudinalLines();
                AllLatitudinalLines = new List<SpaceLineStrips[]>();
                foreach (var lt in LatitudinalLines)
                {
                    SpaceLineStrips[] lts = Axis.RevolveAround_X_Axis(lt, RadianAngle, RadialSegments);
                    AllLatitudinalLines.Add(lts);
                }
                b = false;
            }
            // A radial line is the path one grid node traces during the sweep. For column i, point
            // i of every latitudinal line is revolved on its own, and its revolved positions
            // become one strip. Every latitudinal line must therefore hold at least
            // LongitudinalLines.Count points.
            if (b == false || RadialLines == null)
            {
                RadialLines = new List<List<SpaceLineStrips>>();
                for (int i = 0; i < LongitudinalLines.Count; i++)
                {
                    List<SpaceLineStrips> lss = new List<SpaceLineStrips>();
                    foreach (var lt in LatitudinalLines)
                    {
                        var d = Axis.RevolveAround_X_Axis(lt[i].Center, RadianAngle, RadialSegments);
                        lss.Add(new SpaceLineStrips(d));
                    }
                    RadialLines.Add(lss);
                }
            }
        }

        /// <summary>
        /// Prepare3DGrid must run first: it builds the caches, and all three loops below read them.
        /// </summary>
        public override void OpenGLRender()
        {
            Prepare3DGrid();
            if (ShowLatitudinalLines)
            {
                foreach (var lst in AllLatitudinalLines)
                {
                    foreach (var ls in lst)
                        ls.OpenGLRender();
                }
            }
            if (ShowLongitudnalLines)
            {
                foreach (var ln in AllLongitudnalLines)
                {
                    // Each longitudinal line gets one Begin/End block. Every SpaceLine adds two
                    // vertices, so the Lines primitive draws each one as a separate segment from
                    // its first point to its last.
                    OpenTK.Graphics.OpenGL.GL.Begin(OpenTK.Graphics.OpenGL.PrimitiveType.Lines);
                    foreach (var l in ln)
                    {
                        OpenTK.Graphics.OpenGL.GL.Vertex3(l.FirstPoint.X1, l.FirstPoint.X2, l.FirstPoint.X3);
                        OpenTK.Graphics.OpenGL.GL.Vertex3(l.LastPoint.X1, l.LastPoint.X2, l.LastPoint.X3);
                    }
                    OpenTK.Graphics.OpenGL.GL.End();
                }
            }
            if (ShowRadialLines)
            {
                foreach (var rad in RadialLines)
                {
                    foreach (var r in rad)
                        r.OpenGLRender();
                }
            }
        }
    }

    /// <summary>
    /// Models revolution of a 1d topology (line or curve) around an axis by certain angle.
    /// Modeled as a stack of layers of points. Each layer is a rotated copy of the source surface.
    /// </summary>
    public class RevolvedModel : Model
    {
        /// <summary>
        /// The profile being revolved. ApplyRevolve and ApplyAxisymmetricRevolve cast it to Model,
        /// so a non-Model topology throws InvalidCastException there.
        /// </summary>
        public readonly I1DTopology SourceSurface;

        /// <summary>
        /// Copy of the profile rotated by the full Angle when the model is built. It marks the end
        /// position of the sweep without moving SourceSurface.
        /// </summary>
        public readonly I1DTopology TargetSurface;

        public int Segments { get { return _Segments; } }
        private readonly int _Segments;
        /// <summary>
        /// Segments+1 layers: layer 0 sits at angle 0 and the last sits at Angle. It is filled once
        /// by whichever revolve method runs first, and later calls leave it unchanged.
        /// </summary>
        private SpaceLineStrips[] PointsSegmentLayer;
        public readonly Axis RevolveAxis;
        /// <summary>
        /// Public and writable. It is only read when the layers are first built.
        /// </summary>
        public double Angle;

        /// <summary>
        /// Total twist, spread evenly over the segments by RevolveAroundAxis.
        /// </summary>
        private readonly double _TwistingAngle;
        /// <summary>
        /// Passed to the axisymmetric grid calculation in ApplyAxisymmetricRevolve.
        /// </summary>
        public double AxisymmetricLowerPercentage { get; set; } = 0.6;

        /// <summary>
        /// segments is stored as given. A count of 0 makes the revolve methods divide Angle by
        /// zero, which for doubles gives an infinite or NaN step, not an exception.
        /// </summary>
        public RevolvedModel(I1DTopology surface, Axis revolveAxis, double angle, double twistingAngle, int segments)
        {
            _Segments = segments;
            SourceSurface = surface;
            RevolveAxis = revolveAxis;
            Angle = angle;
            _TwistingAngle = twistingAngle;
            TargetSurface = (I1DTopology)SourceSurface.Copy();
            TargetSurface.RotateAround(revolveAxis, angle);
        }

        /// <summary>
        /// Rotates each point about the X axis using cylindrical coordinates. A point (x, y, z) is
        /// reordered to (y, z, x), so x becomes the cylinder's axial value. X2 is then treated as
        /// the azimuth and advanced by the layer angle. The result is converted back and reordered
        /// (X3, X1, X2) to give (x, y', z'), so x never changes.
        /// </summary>
        private void ModelRevolveAround_X_Axis()
        {
            double angleIncrement = Angle / Segments;
            if (PointsSegmentLayer == null)
            {
                PointsSegmentLayer = new SpaceLineStrips[Segments+1];
                var points = SourceSurface.OneDimensionPoints;
                for (int i = 0; i <=Segments; i++)
                {
                    double angle = i * angleIncrement;
                    PointsSegmentLayer[i] = new SpaceLineStrips();
                    foreach (var point in points)
                    {
                        //Convert to cylindrical
                        var cart = point.ClonePoint(CoordinateSystems.CartesianCoordinates);
                        var cyl = GeneralVector.Cartesian(cart.X2, cart.X3, cart.X1)
                            .ClonePoint(CoordinateSystems.CylindricalCoordinates);
                        cyl.X2 += angle;
                        //Convert to cart
                        var newCart = cyl.ClonePoint(CoordinateSystems.CartesianCoordinates);
                        //Convert to xyz
                        var final = GeneralVector.Cartesian(newCart.X3, newCart.X1, newCart.X2);
                        PointsSegmentLayer[i].AddPoint(new SpacePoint(final));
                    }
                }
            }
        }

        /// <summary>
        /// The same method for the Y axis. (x, y, z) is reordered to (x, z, y) so y is axial. After
        /// the azimuth shift it is reordered (X1, X3, X2) back to (x', y, z'), so only x and z
        /// change.
        /// </summary>
        private void ModelRevolveAround_Y_Axis()
        {
            double angleIncrement = Angle / Segments;
            if (PointsSegmentLayer == null)
            {
                PointsSegmentLayer = new SpaceLineStrips[Segments+1];
                for (int i = 0; i <=Segments; i++)
                {
                    double angle = i * angleIncrement;
                    PointsSegmentLayer[i] = new SpaceLineStrips();
                    foreach (var point in SourceSurface.OneDimensionPoints)
                    {
                        //Convert to cylindrical
                        var cart = point.ClonePoint(CoordinateSystems.CartesianCoordinates);
                        var cyl = GeneralVector.Cartesian(cart.X1, cart.X3, cart.X2)
                            .ClonePoint(CoordinateSystems.CylindricalCoordinates);
                        cyl.X2 += angle;
                        //Convert to cart
                        var newCart = cyl.ClonePoint(CoordinateSystems.CartesianCoordinates);
                        //Convert to xyz
                        var final = GeneralVector.Cartesian(newCart.X1, newCart.X3, newCart.X2);
                        PointsSegmentLayer[i].AddPoint(new SpacePoint(final));
                    }
                }
            }
        }

        /// <summary>
        /// Layer i is swept by i*Angle/Segments about RevolveAxis. The profile's normal axis is
        /// swept by the same angle, and that axis becomes the twist axis for the layer. Each point
        /// is revolved about RevolveAxis first and then about the twist axis. For example, with
        /// Segments 4, Angle 2 and twist 1, layer 2 is swept by 1.0 and twisted by 0.5.
        /// </summary>
        private void RevolveAroundAxis()
        {
            double angleIncrement = Angle / Segments;
            double initialNormalTwisting = _TwistingAngle / Segments;
            if (PointsSegmentLayer == null)
            {
                PointsSegmentLayer = new SpaceLineStrips[Segments+1];
                var points = SourceSurface.OneDimensionPoints;
                double twisting =0;
                // Overwritten at the start of every iteration. The twist axis for each layer is
                // always derived again from the source normal, never from the previous layer.
                Axis currentTwistAxis = SourceSurface.NormalAxis;
                for (int i = 0; i <= Segments; i++)
                {
                    double angle = i * angleIncrement;

                    currentTwistAxis = RevolveAxis.Revolve(SourceSurface.NormalAxis, angle);
                    PointsSegmentLayer[i] = new SpaceLineStrips();
                    foreach (var point in points)
                    {
                        var rev = RevolveAxis.Revolve(point, angle);
                        rev = currentTwistAxis.Revolve(rev, twisting);
                        PointsSegmentLayer[i].AddPoint(new SpacePoint(rev));
                    }
                    // The twist grows after the layer is filled, so layer 0 is untwisted and the
                    // last layer has the full _TwistingAngle.
                    twisting += initialNormalTwisting;
                }
            }
        }

        /// <summary>
        /// Indexed [strip][point]. It stays null until CalculateQuadStrips runs, so GetSurfaceQuad
        /// throws NullReferenceException before ApplyRevolve.
        /// </summary>
        private Quadrilateral[][] _LayerStripQuads = null;
        public Quadrilateral GetSurfaceQuad(int i, int j)
        {
            return _LayerStripQuads[i][j];
        }

        /// <summary>
        /// Runs the revolve on a thread-pool thread. Progress properties are therefore set from
        /// that thread.
        /// </summary>
        public async Task ApplyRevolveAsync()
        {
            Task revolveTask = Task.Run(() => ApplyRevolve());
            await revolveTask;
        }
        public async Task ApplyAxisymmetricRevolveAsync()
        {
            Task revolveTask = Task.Run(() => ApplyAxisymmetricRevolve());
            await revolveTask;
        }

        /// <summary>
        /// The axisymmetric grid is built only when the source's attached grid is a
        /// MorphedQuadGroup and the axis equals X. In every case the plain revolve runs afterwards,
        /// so the quad strips exist even when the grid was built.
        /// </summary>
        public void ApplyAxisymmetricRevolve()
        {
            Model model = (Model)SourceSurface;
            if (model.AttachedGrid is Meshing.MorphedQuadGroup)
            {
                if (RevolveAxis.Equals(Axis.X_Axis))
                {
                    Meshing.AxisymmetricMorphedQuadGroup polar
                        = new Meshing.AxisymmetricMorphedQuadGroup(
                            model.AttachedGrid as Meshing.MorphedQuadGroup);

                    // Relays the grid's progress maximum, value and message to this model's own
                    // progress properties while Calculate runs.
                    polar.ProgressMaximumChanged += (sender, e) =>
                    {
                        ProgressMax = polar.ProgressMax;
                    };
                    polar.ProgressValueChanged += (sender, e) =>
                    {
                        ProgressValue = polar.ProgressValue;
                    };
                    polar.ProgressMessageChanged += (sender, e) =>
                    {
                        ProgressMessage = polar.ProgressMessage;
                    };
                    // Calculate must finish before the grid is attached and the representation is
                    // switched, so rendering never sees a half-built grid.
                    polar.Calculate(AxisymmetricLowerPercentage);
                    AttachedGrid = polar;
                    Representation = Representation.SurfaceWithEdges;
                }
            }
            ApplyRevolve();
        }


        /// <summary>
        /// Order matters: RevolveAroundAxis fills PointsSegmentLayer, and CalculateQuadStrips reads
        /// it. Both skip work when their result already exists, so repeat calls cost little.
        /// </summary>
        public void ApplyRevolve()
        {
            Model model = (Model)SourceSurface;
            ProgressMessage = "Applying Revolve Operation";
            RevolveAroundAxis();
            ProgressMessage = "Calculaing Surface Quad Strips";
            CalculateQuadStrips();
            ProgressMessage = "Revolve Operation Done.";
        }

        /// <summary>
        /// Each pair of neighbouring layers gives one strip, and each pair of neighbouring points
        /// in a layer gives one quad. For example, Segments 10 and a 5-point profile give 11
        /// layers, so 10 strips of 4 quads. Vertex normals are computed once, after every quad
        /// exists.
        /// </summary>
        private void CalculateQuadStrips()
        {
            if (_LayerStripQuads == null)
            {
                _LayerStripQuads = new Quadrilateral[PointsSegmentLayer.Length - 1][];
                for (int i = 0; i < PointsSegmentLayer.Length - 1; i++)
                {
                    var layer = PointsSegmentLayer[i];
                    // Within the loop's range, i+1 is always chosen.
                    int nextLayerIndex = i < PointsSegmentLayer.Length ? i + 1 : 0;
                    var nextLayer = PointsSegmentLayer[nextLayerIndex];
                    _LayerStripQuads[i] = new Quadrilateral[layer.PointsCount - 1];
                    for (int j = 0; j < layer.PointsCount - 1; j++)
                    {
                        SpacePoint p1 = layer[j];
                        SpacePoint p2 = nextLayer[j];
                        SpacePoint p3 = layer[j + 1];
                        SpacePoint p4 = nextLayer[j + 1];
                        // Top corners lie on the current layer and bottom corners on the next.
                        // Left and right are points j and j+1 along the profile.
                        Quadrilateral quad = new Quadrilateral()
                        {
                            TopLeft = p1.Center,
                            TopRight = p3.Center,
                            BottomLeft = p2.Center,
                            BottomRight = p4.Center
                        };
                        _LayerStripQuads[i][j] = quad;
                    }
                }
                QuadrilateralRenderer.CalculateVertexNormals(_LayerStripQuads);
            }
        }

        /// <summary>
        /// The model's own quads are drawn when the attached grid is an extruded or revolved model
        /// shown as Surface. Otherwise an attached grid takes this model's representation and draws
        /// itself. With no attached grid, the quads are drawn if they exist.
        /// </summary>
        public override void OpenGLRender()
        {
            if ((AttachedGrid is ExtrudedModel
                || AttachedGrid is RevolvedModel) && Representation == Representation.Surface)
            {
                QuadrilateralRenderer.RenderQuadStrips(_LayerStripQuads);
            }
            else
            {
                if (AttachedGrid != null)
                {
                    AttachedGrid.Representation = Representation;
                    AttachedGrid.OpenGLRender();
                }
                else
                {
                    if (_LayerStripQuads != null)
                        QuadrilateralRenderer.RenderQuadStrips(_LayerStripQuads);
                }
            }
        }

        /// <summary>
        /// Samples the profile at u = 0, 1/divisions and so on while u &lt; 1, then again at
        /// exactly u = 1 so the curve's end is always included. Each sample adds one circular cell
        /// to the stack. A strip profile is sampled one enclosed curve at a time. Axes other than X
        /// and Y return null.
        /// </summary>
        Model UniformMeshAttempt1(int divisions)
        {
            Meshing.MorphedQuadStack qcs = new Meshing.MorphedQuadStack();
            System.Action<ICurve> xCurveEval = (ICurve tt) =>
            {
                double increment = 1.0 / divisions;
                for (double u = 0.0; u < 1.0; u += increment)
                {
                    var vec = tt.ExecuteGeneralCurveEquation(u);
                    // For the X axis, the cell gets the point (X1, 0, 0) on the axis, the X
                    // direction and the sample's X2.
                    Meshing.MorphedQuad qc = Meshing.MorphedQuad.MakeCircleCell(GeneralVector.Cartesian(vec.X1, 0, 0),
                        GeneralVector.Cartesian(1, 0, 0), vec.X2);
                    qcs.AddCell(qc);
                }
                var last = tt.ExecuteGeneralCurveEquation(1.0);
                qcs.AddCell(Meshing.MorphedQuad.MakeCircleCell(GeneralVector.Cartesian(last.X1, 0, 0),
                    GeneralVector.Cartesian(1, 0, 0), last.X2));
            };
            System.Action<ICurve> yCurveEval = (ICurve tt) =>
            {
                double increment = 1.0 / divisions;
                for (double u = 0.0; u < 1.0; u += increment)
                {
                    var vec = tt.ExecuteGeneralCurveEquation(u);
                    // For the Y axis, the roles swap: the point (0, X2, 0), the Y direction and
                    // the sample's X1.
                    Meshing.MorphedQuad qc = Meshing.MorphedQuad.MakeCircleCell(GeneralVector.Cartesian(0, vec.X2, 0),
                        GeneralVector.Cartesian(0, 1, 0), vec.X1);
                    qcs.AddCell(qc);
                }
                var last = tt.ExecuteGeneralCurveEquation(1.0);
                qcs.AddCell(Meshing.MorphedQuad.MakeCircleCell(GeneralVector.Cartesian(0, last.X2, 0),
                    GeneralVector.Cartesian(0, 1, 0), last.X1));
            };

            if (RevolveAxis.Equals(Axis.X_Axis))
            {
                if (SourceSurface.IsStrip)
                {
                    var curves = SourceSurface.GetEnclosedCurves();
                    foreach (var curve in curves)
                        xCurveEval(curve);
                }
                else xCurveEval(SourceSurface);
                qcs.MakeGrid(divisions);
                return qcs;
            }
            else if (RevolveAxis.Equals(Axis.Y_Axis))
            {
                if (SourceSurface.IsStrip)
                {
                    var curves = SourceSurface.GetEnclosedCurves();
                    foreach (var curve in curves)
                        yCurveEval(curve);
                }
                else yCurveEval(SourceSurface);
                qcs.MakeGrid(divisions);
                return qcs;
            }
            return null;
        }

        /// <summary>
        /// Uniform meshing implementation;
        /// </summary>
        public override Model UniformMesh(int divisions)
        {
            if (RevolveAxis.Equals(Axis.X_Axis))
            {
                var polar = new Meshing.RevolvedTransversalMorphedQuads(SourceSurface, divisions);
                polar.Calculate();
                return polar;
            }
            else if (RevolveAxis.Equals(Axis.Y_Axis))
            {

            }
            return null;
        }

        /// <summary>
        /// Returns null when the attached grid is missing or is not a HexahedralGrid.
        /// </summary>
        public Meshing.HexahedralGrid GetCompleteGrid()
        {
            return AttachedGrid as Meshing.HexahedralGrid;
        }
    }

    /// <summary>
    /// Presents either a bezier curve or a line strip as a single 1d topology.
    /// </summary>
    public class SpacePseudoCurve : Model, I1DTopology, ICurve, IMovableBody
    {
        /// <summary>
        /// At most one of these is set, by the implicit conversions or Copy. If both were set,
        /// BCurve would win in EffectiveShape.
        /// </summary>
        private SpaceBezierCurve BCurve;
        private SpaceLineStrips LStrip;

        /// <summary>
        /// Lets a Bézier curve or line strip be used wherever a SpacePseudoCurve is expected. The
        /// wrapper holds the same object, not a copy.
        /// </summary>
        public static implicit operator SpacePseudoCurve(SpaceBezierCurve bcurve)
        {
            SpacePseudoCurve curve = new SpacePseudoCurve();
            curve.BCurve = bcurve;
            return curve;
        }
        public static implicit operator SpacePseudoCurve(SpaceLineStrips lstrip)
        {
            SpacePseudoCurve curve = new SpacePseudoCurve();
            curve.LStrip = lstrip;
            return curve;
        }

        /// <summary>
        /// Every forwarding member goes through here. A wrapper holding neither shape throws
        /// GeometryException on the first call.
        /// </summary>
        public I1DTopology EffectiveShape
        {
            get
            {
                if (BCurve == null && LStrip == null)
                    throw new GeometryException("No topology object selected");
                if (BCurve != null)
                    return BCurve;
                else
                    return LStrip;
            }
        }

        public ICollection<GeneralVector> OneDimensionPoints
        {
            get
            {
                return EffectiveShape.OneDimensionPoints;
            }
        }

        public Func<double, GeneralVector> GetCurveEquation()
        {
            return EffectiveShape.GetCurveEquation();
        }

        public bool IsStrip
        {
            get
            {
                return EffectiveShape.IsStrip;
            }
        }

        public bool IsClosed
        {
            get
            {
                return EffectiveShape.IsClosed;
            }
        }

        public ICurve[] GetEnclosedCurves()
        {
            return EffectiveShape.GetEnclosedCurves();
        }

        public GeneralVector ExecuteGeneralCurveEquation(double u)
        {
            return EffectiveShape.ExecuteGeneralCurveEquation(u);
        }

        public GeneralVector Tangent(double u)
        {
            return EffectiveShape.Tangent(u);
        }

        public GeneralVector Normal(double u)
        {
            return EffectiveShape.Normal(u);
        }

        public Axis NormalAxis
        {
            get
            {
                return EffectiveShape.NormalAxis;
            }
        }

        /// <summary>
        /// Movement calls change the wrapped shape itself, so every holder of that shape sees the
        /// change.
        /// </summary>
        public void MoveAlongNormal(double length)
        {
            EffectiveShape.MoveAlongNormal(length);
        }
        public void RotateAround(Axis axis, double angle)
        {
            EffectiveShape.RotateAround(axis, angle);
        }

        public void Twist(double twistingAngle)
        {
            EffectiveShape.Twist(twistingAngle);
        }

        public void InvertNormal()
        {
            EffectiveShape.InvertNormal();
        }
        public IMovableBody Copy()
        {
            SpacePseudoCurve curve = new SpacePseudoCurve();
            // The copy wraps its own copy of the underlying shape, so rotating the copy, as the
            // RevolvedModel constructor does, leaves the shape the original wraps in place.
            if (EffectiveShape is SpaceBezierCurve)
                curve.BCurve = (SpaceBezierCurve)EffectiveShape.Copy();
            else
                curve.LStrip = (SpaceLineStrips)EffectiveShape.Copy();
            return curve;
        }

        /// <summary>
        /// This method, the indexer, ControlPoints and GetCurve all use BCurve directly. On a
        /// wrapper around a line strip they throw NullReferenceException.
        /// </summary>
        internal void AddSpacePoint(SpacePoint spacePoint)
        {
            BCurve.AddSpacePoint(spacePoint);
        }

        internal SpacePoint this[int ix]
        {
            get
            {
                return BCurve[ix];
            }
        }

        /// <summary>
        /// The wrapped shape must also be a Model. Otherwise the as cast yields null and the call
        /// throws.
        /// </summary>
        public override void OpenGLRender()
        {
            (EffectiveShape as Model).OpenGLRender();
        }

        /// <summary>
        /// Only a wrapped Bézier curve has its cache cleared. A line strip is left alone.
        /// </summary>
        protected override void OnClearCache()
        {
            BCurve?.ClearCache();
        }

        public IEnumerable<SpacePoint> ControlPoints => BCurve.ControlPoints;

        internal Curve GetCurve()
        {
            return BCurve.GetCurve();
        }
        /// <summary>
        /// Returns -1 whatever the shape.
        /// </summary>
        public double Length {
            get
            {
                return -1;
            }
        }
    }

    public class Spiral : Model
    {
        /// <summary>
        /// First pass: the stencil is cleared to 0, and StencilFunc Never makes every line fragment
        /// fail the test, so nothing reaches the colour buffer. With Incr as the fail operation,
        /// each covered pixel instead gets its stencil value raised.
        /// </summary>
        private void RenderScene()
        {
            GL.ClearStencil(0x0);
            GL.Enable(EnableCap.StencilTest);
            GL.Clear(ClearBufferMask.StencilBufferBit);
            // normal drawing pass
            GL.StencilFunc(StencilFunction.Never, 0, 0x0);
            GL.StencilOp(OpenTK.Graphics.OpenGL.StencilOp.Incr, OpenTK.Graphics.OpenGL.StencilOp.Incr, OpenTK.Graphics.OpenGL.StencilOp.Incr);

            // The radius starts at 0.1 and grows by 0.2% per 0.1-radian step. Over about 4000
            // vertices it ends near 0.1·1.002^4000 ≈ 296, far beyond a unit view.
            double radius = 0.1;

            GL.Color3(0.5, 0.5, 0.5);
            GL.Begin(PrimitiveType.LineStrip);

            for (double angle = 0; angle < 400; angle += 0.1)
            {
                GL.Vertex2(radius * Math.Cos(angle), radius * Math.Sin(angle));
                radius *= 1.002;
            }

            GL.End();

            // Leaves state for later drawing: fragments pass only where the stencil's low bit is
            // not 1, and the stencil is kept unchanged. The stencil test stays enabled after this
            // method returns.
            GL.StencilFunc(StencilFunction.Notequal, 1, 1);

            GL.StencilOp(OpenTK.Graphics.OpenGL.StencilOp.Keep, OpenTK.Graphics.OpenGL.StencilOp.Keep, OpenTK.Graphics.OpenGL.StencilOp.Keep);

            GL.Color3(0.0f, 1.0f, 0.0f);
        }

        public override void OpenGLRender()
        {
            RenderScene();
        }
    }

    public class STereoLithographyModel : Model
    {
        /// <summary>
        /// With loadImmediately false, the faces stay empty until LoadModel runs, as it does
        /// through the static Load.
        /// </summary>
        public STereoLithographyModel(string stlFile, bool loadImmediately = false)
        {
            STLFile = stlFile;
            EdgesMaterial = Materials.Obsidian;
            SurfaceMaterial = Materials.Jade;
            if (loadImmediately)
                LoadModel();
        }

        readonly string STLFile;
        private int _LoadTime; 

        /// <summary>
        /// The first line decides the format. Text starting with "solid" in any case is parsed as
        /// ASCII, and anything else is reopened and read as binary. Elapsed milliseconds go to
        /// _LoadTime.
        /// </summary>
        void LoadModel()
        {
            int t1 = Environment.TickCount;
            using (StreamReader sr = new StreamReader(STLFile))
            {
                string l = sr.ReadLine().Trim(); //de-whitespace
                if (l.StartsWith("Solid", StringComparison.OrdinalIgnoreCase))
                {
                    /* ASCII mode */
                    TriFace tri = new TriFace();
                    // Counts down the expected lines of a facet. 4 waits for "facet", 3, 2 and 1
                    // select v1, v2 and v3, and 0 stores the face and resets to 4. Lines such as
                    // outer loop or endfacet match neither keyword and are skipped.
                    int counter = 4;
                    while (sr.EndOfStream == false)
                    {
                        var line = sr.ReadLine().Trim();
                        if (!string.IsNullOrEmpty(line))
                        {
                            ParticleLexer.Token l1 = ParticleLexer.Token.ParseText(line);
                            l1 = l1.MergeAllButSpaces<ParticleLexer.StandardTokens.WordToken>();
                            l1 = l1.RemoveAnySpaceTokens();

                            // After spaces are removed, "facet normal nx ny nz" has its numbers at
                            // tokens 2 to 4, and "vertex x y z" at tokens 1 to 3. The invariant
                            // culture keeps '.' as the decimal separator whatever the machine's
                            // locale.
                            if (l1[0].TokenValue.Equals("facet", StringComparison.OrdinalIgnoreCase))
                            {
                                double x = double.Parse(l1[2].TokenValue, CultureInfo.InvariantCulture);
                                double y = double.Parse(l1[3].TokenValue, CultureInfo.InvariantCulture);
                                double z = double.Parse(l1[4].TokenValue, CultureInfo.InvariantCulture);
                                tri.Normal = GeneralVector.Cartesian(x, y, z);
                                counter--;
                            }
                            if (l1[0].TokenValue.Equals("vertex", StringComparison.OrdinalIgnoreCase))
                            {
                                double x = double.Parse(l1[1].TokenValue, CultureInfo.InvariantCulture);
                                double y = double.Parse(l1[2].TokenValue, CultureInfo.InvariantCulture);
                                double z = double.Parse(l1[3].TokenValue, CultureInfo.InvariantCulture);
                                if (counter == 3)
                                    tri.v1 = GeneralVector.Cartesian(x, y, z);
                                if (counter == 2)
                                    tri.v2 = GeneralVector.Cartesian(x, y, z);
                                if (counter == 1)
                                    tri.v3 = GeneralVector.Cartesian(x, y, z);
                                counter--;
                                if (counter == 0)
                                {
                                    // TriFace is a struct, so Add stores a copy. A fresh value is
                                    // started for the next facet.
                                    Faces.Add(tri);
                                    tri = new TriFace();
                                    counter = 4;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Closes the text reader before LoadBinary opens the same file again from the
                    // start.
                    sr.Close();
                    LoadBinary();
                }
            }
            _LoadTime = Environment.TickCount - t1;
        }

        public bool IsBinary
        { get { return _IsBinary; } }
        bool _IsBinary = false;
        



        /// <summary>
        /// Binary layout: an 80-byte header and a 32-bit triangle count, then 50 bytes per
        /// triangle. Those are twelve 32-bit floats (normal and three vertices) and a 16-bit
        /// attribute count. The header and attribute count are read so the stream stays aligned
        /// with the next record.
        /// </summary>
        void LoadBinary()
        {
            using (BinaryReader br = new BinaryReader(File.Open(STLFile, FileMode.Open, FileAccess.Read)))
            {
                //  UINT8[80] – Header
                byte[] header = br.ReadBytes(80);
                string headerMessage = Encoding.ASCII.GetString(header);
                // UINT32 – Number of triangles
                uint totalRecords = br.ReadUInt32();
                for (uint i = 0; i < totalRecords; i++)
                {
                    //REAL32[3] – Normal vector
                    float nx = br.ReadSingle();
                    float ny = br.ReadSingle();
                    float nz = br.ReadSingle();
                    //REAL32[3] – Vertex 1
                    float x1 = br.ReadSingle();
                    float y1 = br.ReadSingle();
                    float z1 = br.ReadSingle();
                    //REAL32[3] – Vertex 2
                    float x2 = br.ReadSingle();
                    float y2 = br.ReadSingle();
                    float z2 = br.ReadSingle();
                    //REAL32[3] – Vertex 3
                    float x3 = br.ReadSingle();
                    float y3 = br.ReadSingle();
                    float z3 = br.ReadSingle();
                    //UINT16 – Attribute byte count
                    ushort abc = br.ReadUInt16();

                    TriFace tri = new TriFace();
                    tri.Normal = GeneralVector.Cartesian(nx, ny, nz);
                    tri.v1 = GeneralVector.Cartesian(x1, y1, z1);
                    tri.v2 = GeneralVector.Cartesian(x2, y2, z2);
                    tri.v3 = GeneralVector.Cartesian(x3, y3, z3);
                    Faces.Add(tri);
                }
            }
            // Set only after a binary load completes, so it stays false for ASCII files and before
            // loading.
            _IsBinary = true;
        }

        /// <summary>
        /// Two Vector3 values take 24 bytes, with the normal at offset 0 and the position at offset
        /// 12. This matches the N3fV3f layout and the stride and offsets used in VBORender.
        /// </summary>
        private struct StlVertex
        {
            public OpenTK.Vector3 Normal;
            public OpenTK.Vector3 Position;
        }

        private struct TriFace
        {
            public GeneralVector Normal;
            public GeneralVector v1;
            public GeneralVector v2;
            public GeneralVector v3;
        }

        /// <summary>
        /// One entry per triangle, filled by either loader. FacesCount reports its size.
        /// </summary>
        List<TriFace> Faces = new List<TriFace>();

        public int LoadTime
        {
            get { return _LoadTime; }
        }

        /// <summary>
        /// Hides the base Scale. Setting it drops the vertex array so the next render rebuilds the
        /// buffer with the new factor.
        /// </summary>
        public new double Scale
        {
            get
            {
                return _Scale;
            }
            set
            {
                _Scale = value;
                VBOVertices = null;
            }
        }
        private double _Scale = 1;

        /// <summary>
        /// 0 means no buffer name has been generated yet.
        /// </summary>
        int BufferId = 0;
        private int? ListName;
        StlVertex[] VBOVertices = null;

        /// <summary>
        /// Draws the faces without a buffer, skipping them when the model is hidden. Scaling
        /// reassigns fields of a copied struct, so the entries in Faces keep their own references.
        /// </summary>
        void ImmediateRender()
        {
            if (!Hidden)
            {
                GL.Begin(PrimitiveType.Triangles);
                for (int i = 0; i < Faces.Count; i++)
                {
                    var f = Faces[i];
                    f.v1 *=_Scale;
                    f.v2 *= _Scale;
                    f.v3 *= _Scale;
                    GL.Normal3(f.Normal.X, f.Normal.Y, f.Normal.Z);
                    GL.Vertex3(f.v1.X, f.v1.Y, f.v1.Z);
                    GL.Vertex3(f.v2.X, f.v2.Y, f.v2.Z);
                    GL.Vertex3(f.v3.X, f.v3.Y, f.v3.Z);
                }
                GL.End();
            }
        }
        /// <summary>
        /// Expands each face into three vertices that share the face normal, which gives flat
        /// shading. The byte size is vertices × 6 floats × 4 bytes. For example, 100 faces give 300
        /// vertices and 7200 bytes. Any pending GL error is raised as an exception before the
        /// upload.
        /// </summary>
        private void PrepareVBO()
        {
            List<StlVertex> stlInterleavedVertexList = new List<StlVertex>();
            foreach (var f in Faces)
            {
                var fscaled = f;
                fscaled.v1 *= _Scale;
                fscaled.v2 *= _Scale;
                fscaled.v3 *= _Scale;
                StlVertex v1 = new StlVertex()
                {
                    Normal = new Vector((float)(fscaled.Normal.X1), (float)(fscaled.Normal.X2), (float)(fscaled.Normal.X3)),
                    Position = new Vector((float)(fscaled.v1.X1), (float)(fscaled.v1.X2), (float)(fscaled.v1.X3))
                };
                StlVertex v2 = new StlVertex()
                {
                    Normal = new Vector((float)(fscaled.Normal.X1), (float)(fscaled.Normal.X2), (float)(fscaled.Normal.X3)),
                    Position = new Vector((float)(fscaled.v2.X1), (float)(fscaled.v2.X2), (float)(fscaled.v2.X3))
                };
                StlVertex v3 = new StlVertex()
                {
                    Normal = new Vector((float)(fscaled.Normal.X1), (float)(fscaled.Normal.X2), (float)(fscaled.Normal.X3)),
                    Position = new Vector((float)(fscaled.v3.X1), (float)(fscaled.v3.X2), (float)(fscaled.v3.X3))
                };
                stlInterleavedVertexList.Add(v1);
                stlInterleavedVertexList.Add(v2);
                stlInterleavedVertexList.Add(v3);
            }
            VBOVertices = stlInterleavedVertexList.ToArray();
           
            if (BufferId == 0)
            {
                BufferId = GL.GenBuffer();
            }

            ErrorCode err = GL.GetError();
            if (err>0)
                throw new Exception(err.ToString());

            GL.DeleteBuffer(BufferId);
            GL.BindBuffer(BufferTarget.ArrayBuffer, BufferId);
            GL.BufferData(BufferTarget.ArrayBuffer, (System.IntPtr)(stlInterleavedVertexList.Count * 6 * 4),
                stlInterleavedVertexList.ToArray(), BufferUsageHint.StaticDraw);
            
        }
        /// <summary>
        /// Needs a current GL context on the calling thread and a buffer filled by PrepareVBO.
        /// DrawArrays draws VBOVertices.Length vertices as triangles. The buffer is unbound
        /// afterwards so later client-side arrays are not read from it.
        /// </summary>
        private void VBORender()
        {
            // Enable VBO buffer
            GL.BindBuffer(BufferTarget.ArrayBuffer, BufferId);
            // Sets both pointers from the interleaved format. The explicit calls after it set them
            // again with a 24-byte stride, normals at offset 0 and positions at offset 12.
            GL.InterleavedArrays(InterleavedArrayFormat.N3fV3f, 0, IntPtr.Zero);
            GL.NormalPointer(NormalPointerType.Float, 24, (System.IntPtr)(0));
            GL.VertexPointer(3, VertexPointerType.Float, 24, (System.IntPtr)(12));

            GL.EnableClientState(ArrayCap.VertexArray);
            GL.DrawArrays(PrimitiveType.Triangles, 0, VBOVertices.Length);
            GL.DisableClientState(ArrayCap.VertexArray);

            // Disable VBO buffer
            GL.BindBuffer(BufferTarget.ArrayBuffer, 0);

        }
        /// <summary>
        /// The buffer is built lazily on the render thread: on the first render, and again after
        /// Scale is changed.
        /// </summary>
        public override void OpenGLRender()
        {
            if (VBOVertices == null)
                PrepareVBO();

            VBORender();
        }




        public override long FacesCount
        {
            get
            {
                return Faces.Count;
            }
        }

        /// <summary>
        /// Loading runs on a separate task and makes no GL calls, so the buffer is only created at
        /// the first render.
        /// </summary>
        public static async Task<STereoLithographyModel> Load(string stlFile)
        {
            STereoLithographyModel wfm = new STereoLithographyModel(stlFile);
            await Task.Factory.StartNew(() => wfm.LoadModel());
            return wfm;
        }
    }
}
