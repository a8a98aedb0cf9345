/*
 * Draws a sphere of unit-bearing radius at Center as latitude bands of OpenGL quad strips. While
 * under mouse control, it moves the sphere to the mouse's base grid point.
 */
using System;
using Geometry;
using OpenTK.Graphics.OpenGL;
using QuantitySystem.Quantities.BaseQuantities;
using QuantitySystem.Units;

namespace FantasticMesh.Modeling
{
    public class Sphere : Model
    {
        private static AnyQuantity<double> ZeroRadiusMilliMeter = Unit.ParseQuantity("0<mm!>");

        public Sphere() { SurfaceMaterial = Materials.Bronze; }

        public PolarLength<double> Radius { get; set; }
        public int Lats { get; set; }
        public int Longs { get; set; }
        /// <summary>
        /// Unlike the parameterless constructor, this one sets no SurfaceMaterial, and the radius
        /// starts at zero millimetres.
        /// </summary>
        public Sphere(GeneralVector location , int lats,int longs)
        {
            Center = location;
            Radius = (PolarLength<double>)ZeroRadiusMilliMeter;
            Lats = lats;
            Longs = longs;
        }

        /// <summary>
        /// Radius is added to the zero millimetre quantity, and the numeric Value of the sum is
        /// used as the drawing radius.
        /// </summary>
        public Double DoubleRadius => (ZeroRadiusMilliMeter + Radius).Value;

        /// <summary>
        /// Draw a sphere in OpenGL
        /// </summary>
        private void DrawSphere()
        {
            double R = DoubleRadius;

            // Band i spans latitudes -π/2 + π(i-1)/Lats to -π/2 + πi/Lats. With Lats = 2 the bands
            // are -π/2..0 and 0..π/2. z is R·sin(lat) and the ring radius is R·cos(lat).
            for (int i = 1; i <= Lats; i++)
            {
                double lat0 = Math.PI * (-0.5f + (float)(i - 1) / Lats);
                double z0 = R * Math.Sin(lat0);
                double zr0 = R * Math.Cos(lat0);

                double lat1 = Math.PI * (-0.5f + (float)i / Lats);
                double z1 = R * Math.Sin(lat1);
                double zr1 = R * Math.Cos(lat1);

                GL.Begin(PrimitiveType.QuadStrip);

                for (int j = 0; j <= Longs; j++)
                {
                    // j runs from 0 to Longs, giving Longs+1 longitudes that span exactly 2π. The
                    // first and last vertex pairs therefore coincide and close the strip. Each
                    // normal equals its vertex position, of length R.
                    double lng = 2 * Math.PI * (float)(j - 1) / Longs;
                    double x = Math.Cos(lng);
                    double y = Math.Sin(lng);

                    GL.Normal3(x * zr1, y * zr1, z1);
                    GL.Vertex3(x * zr1, y * zr1, z1);
                    GL.Normal3(x * zr0, y * zr0, z0);
                    GL.Vertex3(x * zr0, y * zr0, z0);
                }

                GL.End();
            }
        }

        public override void OpenGLRender()
        {
            // Switching Center to Cartesian makes X1..X3 the x, y, z used for the translation.
            // PushMatrix and PopMatrix keep that translation from affecting later drawing.
            Center.CoordinateSystem = CoordinateSystems.CartesianCoordinates;
            GL.PushMatrix();
        
            GL.Translate(Center.X1, Center.X2, Center.X3);
            DrawSphere();

            GL.PopMatrix();
        }

        /// <summary>
        /// Returns true only when the sphere has been moved.
        /// </summary>
        public override bool OnMouseMove(Mouse3DArgs e)
        {
            if (UnderMouseControl)
            {
                Center = e.BaseGrid_Point;
                return true;
            }
            return false;
        }
    }
}
