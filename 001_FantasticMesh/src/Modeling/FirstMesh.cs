/*
 * Draws a wireframe grid that fills the ring-shaped gap between two hollow cylinders. The
 * constructor puts the inner cylinder first. It takes the gap's radii from the first cylinder's
 * outer radius and the second's inner radius, and takes the smaller and larger of the two heights.
 * Mesh walks the height levels and radial steps and, at each one, draws a ring, radial spokes and
 * vertical lines across the sweep set by Angle. OpenGLRender records the first Mesh call into a
 * display list; later calls either replay that list or redraw, depending on UseCache.
 */
using OpenTK.Graphics.OpenGL;

using Geometry;
using Geometry.CoordinateSystem.Base;

using QuantitySystem;
using QuantitySystem.Quantities.BaseQuantities;
using QuantitySystem.Quantities.DimensionlessQuantities;
using QuantitySystem.Units;

namespace FantasticMesh.Modeling
{
    public class FirstMesh : Model
    {

        #region Properties

        public readonly HollowCylinder FirstHW;
        public readonly HollowCylinder SecondHW;
        public Angle<double> Angle;

        public readonly double InitialRadius;
        public readonly double FinalRadius;

        public readonly double InitialHeight;
        public readonly double FinalHeight;

        public int RadialSegments { get; set; }
        public int HeightSegments { get; set; }
        public int AngleSegments { get; set; }

        /// <summary>
        /// Reads and writes Angle as text. A string that fails to parse, or that parses to any
        /// quantity type other than Angle&lt;double&gt;, is ignored, and Angle keeps its value.
        /// </summary>
        public string MeshAngle
        {
            get=> Angle.ToShortString();
            set
            {
                if (Unit.TryParseQuantity(value, out var quantity))
                {
                    if (quantity.GetType() == typeof(Angle<double>))
                    {
                        Angle = (Angle<double>)quantity;
                    }
                }
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Leaves the radii, heights and segment counts at zero. Mesh divides by each segment
        /// count, so those counts must be set positive before drawing.
        /// </summary>
        public FirstMesh()
        { }

        public FirstMesh(HollowCylinder hw1, HollowCylinder hw2, int density)
        {
            // hw1 is taken as the inner cylinder only when its outer radius lies below hw2's inner
            // radius; any other case, overlapping cylinders included, puts hw2 first.
            if (hw1.OuterRadius < hw2.InnerRadius)
            {
                FirstHW = hw1;
                SecondHW = hw2;
            }
            else
            {
                FirstHW = hw2;
                SecondHW = hw1;
            }

            // Value is read from the sum with a zero quantity parsed as 0<mm!>, so the stored
            // number follows that left operand's unit, not the radius's own.
            InitialRadius = (Unit.ParseQuantity("0<mm!>") + FirstHW.OuterRadius).Value;
            FinalRadius = (Unit.ParseQuantity("0<mm!>") + SecondHW.InnerRadius).Value;

            RadialSegments = density;
            HeightSegments = density;
            AngleSegments = density;

            // Equal heights take the else branch, which gives the same values either way.
            if (hw1.Height < hw2.Height)
            {
                InitialHeight = (Unit.ParseQuantity("0<mm>") + hw1.Height).Value;
                FinalHeight = (Unit.ParseQuantity("0<mm>") + hw2.Height).Value;
            }
            else
            {
                InitialHeight = (Unit.ParseQuantity("0<mm>") + hw2.Height).Value;
                FinalHeight = (Unit.ParseQuantity("0<mm>") + hw1.Height).Value;
            }

            // Defaults to a full turn of 360 deg.
            Angle =(Angle<double>)Unit.ParseQuantity("360<deg>");
        }

        #endregion


        #region Opengl Rendering

        /// <summary>
        /// Adding Angle to a zero radian quantity gives the sum in radians, so the default 360 deg
        /// reads as about 6.283.
        /// </summary>
        private double RadianAngle => (Unit.ParseQuantity("0<rad>") + Angle).Value;

        public void Mesh()
        {
            // Example: radii 10 and 30 with 4 radial segments give dr = 5, and the <= loop draws
            // rings at 10, 15, 20, 25 and 30. Levels run from 0 up to FinalHeight, so FinalHeight
            // 20 with 4 height segments gives dh = 5 and levels at 0, 5, 10, 15 and 20.
            var dr = (FinalRadius - InitialRadius) / RadialSegments;
            var dh = FinalHeight / HeightSegments;
            var startheight = 0d;
            for (var hCounter = 0; hCounter <= HeightSegments; hCounter++)
            {
                var startradius = InitialRadius;
                for (var rCounter = 0; rCounter <= RadialSegments; rCounter++)
                {
                    var da = RadianAngle / AngleSegments;

                    Material.Emerald.ApplyMaterial(MaterialFace.Front);
                    GL.Begin(PrimitiveType.LineStrip);

                    // There are AngleSegments + 1 vertices; with a 360 deg Angle, the last one
                    // lands back on angle 0 and closes the ring.
                    for (var f1 = 0; f1 <= AngleSegments; f1++)
                    {
                        var currentAngle = f1 * da;
                        var angleVector = GeneralVector.Cylindrical(startradius, currentAngle, startheight).ClonePoint(CoordinateSystems.CartesianCoordinates);
                        GL.Vertex3(angleVector.X1, angleVector.X2, angleVector.X3);
                    }

                    GL.End();

                    Material.Gold.ApplyMaterial(MaterialFace.Front);
                    // Spokes join InitialRadius to FinalRadius at the current level, one spoke per
                    // angle step.
                    GL.Begin(PrimitiveType.Lines);

                    for (var f1 = 0; f1 <= AngleSegments; f1++)
                    {
                        var currentAngle = f1 * da;
                        var angleVectorI = GeneralVector.Cylindrical(InitialRadius, currentAngle, startheight).ClonePoint(CoordinateSystems.CartesianCoordinates);
                        var angleVectorF = GeneralVector.Cylindrical(FinalRadius, currentAngle, startheight).ClonePoint(CoordinateSystems.CartesianCoordinates);
                        GL.Vertex3(angleVectorI.X1, angleVectorI.X2, angleVectorI.X3);
                        GL.Vertex3(angleVectorF.X1, angleVectorF.X2, angleVectorF.X3);
                    }

                    GL.End();

                    Material.Turquoise.ApplyMaterial(MaterialFace.Front);
                    GL.Begin(PrimitiveType.Lines);

                    // Vertical lines stand at the current ring radius and run from 0 to
                    // FinalHeight, one per angle step.
                    for (var f1 = 0; f1 <= AngleSegments; f1++)
                    {
                        var currentAngle = f1 * da;
                        var angleVectorI = GeneralVector.Cylindrical(startradius, currentAngle, .0).ClonePoint(CoordinateSystems.CartesianCoordinates);
                        var angleVectorF = GeneralVector.Cylindrical(startradius, currentAngle, FinalHeight).ClonePoint(CoordinateSystems.CartesianCoordinates);
                        GL.Vertex3(angleVectorI.X1, angleVectorI.X2, angleVectorI.X3);
                        GL.Vertex3(angleVectorF.X1, angleVectorF.X2, angleVectorF.X3);
                    }

                    GL.End();

                    startradius += dr;
                }

                startheight += dh;
            }
        }

        private int _GL_ListIndex = 0;
        private bool _IsCached = false;

        public bool UseCache = false;

        /// <summary>
        /// CompileAndExecute makes the first call both record and draw. The list keeps the vertices
        /// of that first call, so later changes to Angle or to the segment counts show only while
        /// UseCache is false.
        /// </summary>
        public override void OpenGLRender()
        {
            if (_IsCached)
            {
                if (UseCache)
                    GL.CallList(_GL_ListIndex);
                else
                    Mesh();
            }
            else
            {
                /* Tell OpenGL that we want to take the next available list number, keep it in _GL_ListIndex. */
                _GL_ListIndex = GL.GenLists(1);
                /* Calculate all the vertices normally (immediate mode) but also record this into the list that we're numbered. */

                GL.NewList(_GL_ListIndex, ListMode.CompileAndExecute);

                Mesh();

                GL.EndList();
                _IsCached = true;
            }

        } 

        #endregion
    }

}
