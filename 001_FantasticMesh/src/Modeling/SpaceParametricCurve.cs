/*
 * Wraps a parametric curve as a drawable polyline. Points samples the curve on first use and
 * caches the result; assigning Segments clears that cache, and OpenGLRender draws the cached
 * points as one line strip. The move, rotate and twist operations change UpVector and the cached
 * points in place. The equation, tangent and length members read NativeCurve directly, so they do
 * not reflect those moves.
 */
using Geometry;
using OpenTK.Graphics.OpenGL;
using System.Collections.Generic;
using System.Linq;

namespace FantasticMesh.Modeling
{
    public partial class SpaceParametricCurve : Model, I1DTopology, ICurve, IMovableBody
    {
        /// <summary>
        /// Assigning Segments discards the sampled points, including any that were moved or
        /// rotated; the next read of Points samples the unmoved curve again.
        /// </summary>
        public int Segments
        {
            get => _Segments;
            set
            {
                _Segments = value;
                _Points = null;
            }
        }

        private int _Segments = 40;

        public readonly ParametricCurve NativeCurve;

        private List<GeneralVector> _Points = null;

        /// <summary>
        /// Read only when Points is rebuilt, so setting it after sampling has no effect until
        /// Segments is assigned again.
        /// </summary>
        public bool BeginFromMinusOne = false;

        public SpaceParametricCurve(ParametricCurve curve)
        {
            SurfaceMaterial = FantasticMesh.Materials.Emerald;
            this.NativeCurve = curve;
        }

        private List<GeneralVector> Points
        {
            get
            {
                if (_Points == null)
                {
                    _Points = new List<GeneralVector>(_Segments + 1);

                    // Ratios run from 0 to 1 in steps of 1/Segments, or from -1 to 1 when
                    // BeginFromMinusOne is set. Example: 40 segments give 41 points starting at 0,
                    // or 81 points starting at -1.
                    int begin = 0;
                    if (BeginFromMinusOne)
                        begin = -_Segments;
                    for (int c = begin; c <= _Segments; c++)
                    {
                        var ratio = ((double)c) / _Segments;
                        var x = NativeCurve.Function_X.Execute(ratio);
                        var y = NativeCurve.Function_Y.Execute(ratio);
                        var z = NativeCurve.Function_Z.Execute(ratio);
                        var result = GeneralVector.Cartesian(x, y, z);
                        _Points.Add(result);
                    }
                }

                return _Points;
            }
        }

        public override void OpenGLRender()
        {
            GL.Begin(PrimitiveType.LineStrip);
            foreach (GeneralVector pnt in Points)
                GL.Vertex3(pnt.X, pnt.Y, pnt.Z);
            GL.End();
        }

        public string XEquation => NativeCurve.Function_X.ToString();
        public string YEquation => NativeCurve.Function_Y.ToString();
        public string ZEquation => NativeCurve.Function_Z.ToString();

        public ICollection<GeneralVector> OneDimensionPoints => Points;

        public System.Func<double, GeneralVector> GetCurveEquation() => NativeCurve.Execute;

        public GeneralVector ExecuteGeneralCurveEquation(double u) => NativeCurve.Execute(u);

        public ICurve[] GetEnclosedCurves() => null;

        /// <summary>
        /// The derivative of the native curve, by a central difference.
        /// </summary>
        public GeneralVector Tangent(double u) => (NativeCurve.Execute(u + 1e-6) - NativeCurve.Execute(u - 1e-6)) / 2e-6;

        public GeneralVector Normal(double u) => throw new System.NotSupportedException();

        public bool IsStrip => false;

        public bool IsClosed => false;

        public void MoveAlongNormal(double length)
        {
            // The same shift is added to UpVector and to every cached point.
            var shift = UpVector.Extend(length);
            UpVector = UpVector + shift;
            for (int c = 0; c < Points.Count; c++)
                Points[c] = Points[c] + shift;
        }

        public void RotateAround(Axis axis, double angle)
        {
            UpVector = axis.Revolve(UpVector, angle);
            for (int c = 0; c < Points.Count; c++)
                Points[c] = axis.Revolve(Points[c], angle);
        }

        public void Twist(double twistingAngle)
        {
            RotateAround(NormalAxis, twistingAngle);
        }

        /// <summary>
        /// Only UpVector is reversed; the points stay where they are.
        /// </summary>
        public void InvertNormal()
        {
            UpVector = GeneralVector.Zero - UpVector;
        }

        /// <summary>
        /// The copy gets its own point list, so a later move on either curve replaces entries in
        /// that curve's list only. Segments and BeginFromMinusOne keep their defaults on the copy,
        /// and assigning Segments there samples NativeCurve again.
        /// </summary>
        public IMovableBody Copy()
        {
            var copy = new SpaceParametricCurve(NativeCurve);
            copy.UpVector = UpVector;
            copy._Points = new List<GeneralVector>(Points.Count);
            copy._Points.AddRange(Points);
            return copy;
        }

        public double Length => NativeCurve.Length;
    }
}
