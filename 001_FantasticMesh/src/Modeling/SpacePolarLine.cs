/*
 * Draws a line whose end points are held in cylindrical coordinates and blended component by
 * component, so in Cartesian space the line generally bends. The render samples that blend and
 * converts each sample to Cartesian for drawing.
 */
using Geometry;
using Geometry.CoordinateSystem.Base;
using OpenTK.Graphics.OpenGL;
using OpenTK;
namespace FantasticMesh.Modeling
{
    public class SpacePolarLine : SpaceLine
    {
        public SpacePolarLine(SpacePoint firstPoint, SpacePoint secondPoint)
            : base(firstPoint, secondPoint)
        {
            // The ends are switched to cylindrical so that ExecuteGeneralCurveEquation reads their
            // X1..X3 as cylindrical components.
            _FirstPoint.Center.CoordinateSystem = CoordinateSystems.CylindricalCoordinates;
            _LastPoint.Center.CoordinateSystem = CoordinateSystems.CylindricalCoordinates;
            EdgesMaterial = Materials.Black_Plastic;
        }
        public override GeneralVector ExecuteGeneralCurveEquation(double u)
        {
            return GeneralVector.Cylindrical(
                _FirstPoint.Center.X1 + LineVector.X1 * u,
                _FirstPoint.Center.X2 + LineVector.X2 * u,
                _FirstPoint.Center.X3 + LineVector.X3 * u);
        }
        public override void OpenGLRender()
        {
            // 40 steps give 41 samples at u = 0, 0.025 … 1, so both end points are drawn.
            int n = 40;
            GL.Begin(PrimitiveType.LineStrip);
            for (int i = 0; i <= n; i++)
            {
                GeneralVector polar = ExecuteGeneralCurveEquation((double)i / n);
                GeneralVector cart = polar.ClonePoint(CoordinateSystems.CartesianCoordinates);
                GL.Vertex3(cart.X1, cart.X2, cart.X3);
            }
            GL.End();
        }
    }
}
