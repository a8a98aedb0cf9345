/*
 * Draws a ring of points around an arbitrary axis, and the class is marked Obsolete. RadiusVector
 * derives a spoke from Altitude and Radius. PrepareCircle revolves that spoke a full turn in
 * _Segments steps about an axis along Altitude and shifts each result by Center. OpenGLRender then
 * draws the points as one line strip. Setting Segments clears the cached point array, so it is
 * rebuilt on the next read or render.
 */
using System;
using OpenTK.Graphics.OpenGL;
using Geometry;
using Geometry.CoordinateSystem.Base;


namespace FantasticMesh.Modeling
{
    [Obsolete]
    public class Circle3D : Model
    {
        GeneralVector? _RadiusVector;
        GeneralVector _Altitude;
        GeneralVector[] _CirclePoints;
        int _Segments;

        public Circle3D(int segments)
        {
            SurfaceMaterial = Materials.Pewter;
            _Segments = segments;
        }
        public double Radius { get; set; }
        public GeneralVector RadiusVector
        {
            get
            {
                // Computed on the first read and reused after that, because nothing in this class
                // clears _RadiusVector.
                if (!_RadiusVector.HasValue)
                {
                    var spherical = _Altitude.ClonePoint(CoordinateSystems.SphericalCoordinates);
                    // The altitude direction is turned by π/2 in its second spherical coordinate
                    // and given length Radius before it is read back as Cartesian, and
                    // PrepareCircle revolves the result.
                    spherical.X2 += (Math.PI / 2); 
                    spherical.X1 = this.Radius;
                    spherical.CoordinateSystem = CoordinateSystems.CartesianCoordinates;
                    _RadiusVector = spherical;
                }
                return _RadiusVector.Value;
            }
        }
        public GeneralVector Altitude 
        {
            get
            {
                return _Altitude;
            }
            set
            {
                _Altitude = value;
            }
        }
        public GeneralVector[] CirclePoints
        {
            get
            {
                PrepareCircle();
                return _CirclePoints;
            }
        }
        public int Segments 
        { 
            get
            {
                return _Segments;
            }
            set
            {
                _Segments = value;
                _CirclePoints = null;
            }
        }

        private void PrepareCircle()
        {
            if (_CirclePoints == null)
            {
                Axis axis = Axis.CustomAxis(this.Altitude);
                _CirclePoints = axis.Revolve(this.RadiusVector, 2 * Math.PI, _Segments);
                // Each revolved point is offset by Center to place the ring at the model's
                // position.
                for (int i = 0; i < _CirclePoints.Length; i++)
                    _CirclePoints[i] += this.Center;
            }
        }
        public override void OpenGLRender()
        {
            PrepareCircle();
            // LineStrip joins consecutive vertices only and draws no edge from the last vertex
            // back to the first.
            GL.Begin(BeginMode.LineStrip);
            foreach (var vertex in _CirclePoints)
            {
                GL.Vertex3(vertex.X1, vertex.X2, vertex.X3);
            }
            GL.End();
        }
    }
}
