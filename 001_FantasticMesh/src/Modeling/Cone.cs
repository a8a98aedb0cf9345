/*
 * Draws a cone in immediate-mode OpenGL as one triangle fan: the apex sits on the Y axis at the
 * given height, and the base rim is a circle of radius width in the y = 0 plane, centred on the
 * origin.
 */
using OpenTK.Graphics.OpenGL;
using System;


namespace FantasticMesh.Modeling
{
    public class Cone : Model
    {
        private readonly double _width;
        private readonly double _height;

        public Cone(double width, double height)
        {
            _width = width;
            _height = height;
        }

        public override void OpenGLRender()
        {
            GL.Begin(PrimitiveType.TriangleFan);

            GL.Vertex3(0d,_height,0);

            // The step is 0.1f widened to double, so the last rim vertex lands near 6.2 rad, short
            // of 2π.
            for (double i = 0; i < Math.PI*2; i+=0.1f)
            {
                var x = (Math.Cos(i) * _width);
                var z = (Math.Sin(i) * _width);
                GL.Vertex3(x, 0, z);
            }
            /* close the loop back to 0 degrees */
            var xx = (Math.Cos(0) * _width);
            var zz = (Math.Sin(0) * _width);
            GL.Vertex3(xx, 0, zz);

            GL.End();
        }
    }
}
