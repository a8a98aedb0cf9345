/*
 * Unit tests that check geometry results against values worked by hand: line, plane and circle
 * intersections, a concave quadrilateral's area, a frame reference reached by a relative path,
 * parametric and cubic curves, conversion between coordinate systems, a quaternion rotation and a
 * 3x3 determinant. Tests share no state.
 */
using System;
using Geometry;
using Geometry.CoordinateSystem;
using SymbolicAlgebra;
using Xunit;

namespace FantasticMesh.Tests
{
    public class GeometryTests
    {
        static GeneralVector P(double x, double y, double z) => GeneralVector.Cartesian(x, y, z);

        [Fact]
        public void LinesThroughTwoPointsMeetWhereTheyCross()
        {
            // The two diagonals of the square 0..2 cross at (1, 1).
            var a = new Line(P(0, 0, 0), P(2, 2, 0));
            var b = new Line(P(0, 2, 0), P(2, 0, 0));
            var p = a.Intersect(b);
            Assert.Equal(1, p.X, 9);
            Assert.Equal(1, p.Y, 9);

            Assert.True(a.XyIntersect(b, out GeneralVector q));
            Assert.Equal(1, q.X, 9);
            Assert.Equal(1, q.Y, 9);
            // This line has slope 1, like a, so the two are parallel and XyIntersect returns
            // false.
            Assert.False(a.XyIntersect(new Line(P(0, 1, 0), P(2, 3, 0)), out _));
            Assert.True(a.ContainsPoint(P(1, 1, 0)));
            // (3, 3) lies on a's extension past its end (2, 2), and ContainsPoint reports false
            // for it.
            Assert.False(a.ContainsPoint(P(3, 3, 0)));
            // For direction (2, 0) the normal's Y is 2, so NormalXY keeps the segment's length
            // rather than being unit length.
            Assert.Equal(2, new Line(P(0, 0, 0), P(2, 0, 0)).NormalXY.Y, 9);
        }

        [Fact]
        public void ConcaveQuadrilateralHasItsTrueArea()
        {
            // The TopRight corner dents inward. By the shoelace formula the area is 1, where the
            // triangle without the dent would have area 2.
            var q = new Quadrilateral { TopLeft = P(0, 2, 0), BottomLeft = P(0, 0, 0), BottomRight = P(2, 0, 0), TopRight = P(0.5, 0.5, 0) };
            Assert.Equal(1, q.Area, 9);
        }

        [Fact]
        public void FrameReferenceWalksUpAndDownTheTree()
        {
            var root = new FrameReference("Root");
            var a = new FrameReference("A");
            var b = new FrameReference("B");
            root.CartesianChildReference(a, 10, 0, 0);
            root.CartesianChildReference(b, 0, 20, 0);
            b.CartesianVertex("w", 4, 5, 6);
            // The path goes up from A to the root, then down to B's vertex w. X stays 4, not 4 -
            // 10, so the result is not shifted by A's x offset of 10.
            Assert.Equal(4, a["../B/w"].X, 9);
        }

        [Fact]
        public void PlaneMeetsALineAtTheRightPoint()
        {
            var plane = Plane.FromThreePoints(P(0, 0, 5), P(1, 0, 5), P(1, 1, 5));
            var p = plane.LineIntersectionVector(P(2, 3, 0), P(2, 3, 10));
            Assert.Equal(2, p.X, 9);
            Assert.Equal(3, p.Y, 9);
            Assert.Equal(5, p.Z, 9);
            // The plane z = 5 cuts the segment from z 0 to z 10 halfway along, so the line
            // parameter is 0.5.
            Assert.Equal(0.5, plane.LineIntersection(P(2, 3, 0), P(2, 3, 10)), 9);
            Assert.True(plane.HasPoint(P(7, -4, 5)));
        }

        [Fact]
        public void ParametricCurveFromTypedEquations()
        {
            var curve = new ParametricCurve(SymbolicVariable.Parse("3*t"), SymbolicVariable.Parse("4*t"), SymbolicVariable.Parse("0"));
            var p = curve.Execute(0.5);
            Assert.Equal(1.5, p.X, 9);
            Assert.Equal(2, p.Y, 9);
            // The length of (3t, 4t) over t from 0 to 1 is sqrt(9 + 16) = 5.
            Assert.Equal(5, curve.Length, 6);
        }

        [Fact]
        public void CoordinateSystemsConvert()
        {
            // For (1, 2, 3): r = sqrt(14), the polar angle from z is acos(3 / sqrt(14)), and the
            // azimuth is atan2(2, 1).
            var s = P(1, 2, 3).ClonePoint(CoordinateSystems.SphericalCoordinates);
            Assert.Equal(Math.Sqrt(14), s.X1, 9);
            Assert.Equal(Math.Acos(3 / Math.Sqrt(14)), s.X2, 9);
            Assert.Equal(Math.Atan2(2, 1), s.X3, 9);
            // Round-tripping through ToString and Parse keeps the cylindrical system. For (0, 3,
            // 5) the radius is 3 and the angle is pi / 2.
            var c = GeneralVector.Parse(P(0, 3, 5).ClonePoint(CoordinateSystems.CylindricalCoordinates).ToString());
            Assert.IsType<CylindricalSystem>(c.CoordinateSystem);
            Assert.Equal(3, c.X1, 9);
            Assert.Equal(Math.PI / 2, c.X2, 9);
            var back = c.ClonePoint(CoordinateSystems.CartesianCoordinates);
            Assert.Equal(0, back.X, 9);
            Assert.Equal(3, back.Y, 9);
            Assert.Equal(5, back.Z, 9);
        }

        [Fact]
        public void QuaternionRotatesThroughItsMatrix()
        {
            var q = Geometry.Quaternion.FromAxisAngle(GeneralVector.Z_Axis, Angle.Half_Pi);
            var y = q.To_3x3_RotationMatrix() * GeneralVector.X_Axis;
            Assert.Equal(0, y.X, 9);
            Assert.Equal(1, y.Y, 9);
            var m = new Matrix(3, 3);
            m[0, 0] = 2; m[0, 1] = -3; m[0, 2] = 1;
            m[1, 0] = 2; m[1, 2] = -1;
            m[2, 0] = 1; m[2, 1] = 4; m[2, 2] = 5;
            // m[1, 1] is left at zero. Expanding along the first row: 2*4 + 3*11 + 1*8 = 49.
            Assert.Equal(49, m.Det(), 9);
        }

        [Fact]
        public void BezierCurveEvaluatesBlendsAndMeasures()
        {
            // Evenly spaced control points give x = 3t, so the length is 3 and the tangent's x is
            // 3 at any t.
            var straight = new Curve(P(0, 0, 0), P(1, 0, 0), P(2, 0, 0), P(3, 0, 0));
            var arch = new Curve(P(0, 0, 0), P(0, 4, 0), P(3, 4, 0), P(3, 0, 0));
            Assert.Equal(3, straight.Execute(1).X, 9);
            Assert.Equal(1.5, straight.Execute(0.5).X, 9);
            Assert.Equal(3, straight.Length, 6);
            Assert.Equal(3, straight.Tangent().Execute(0.3).X, 9);
            // At t = 0.5 the arch's y is 0.375*4 + 0.375*4 = 3.
            Assert.Equal(3, arch.Execute(0.5).Y, 9);

            var half = straight.HomotopyCurve(arch, 0.5);
            // Blending with weight 0.5 averages the two curves: y = (0 + 3) / 2 at t = 0.5, and
            // control point 1 matches the averaged curve's.
            Assert.Equal(1.5, half.Execute(0.5).Y, 9);
            Assert.Equal(half[1].Y, ((straight + arch) / 2.0)[1].Y, 9);
        }

        [Fact]
        public void CircleMeetsLinesAndCircles()
        {
            var circle = new Circle(0, 0, 5);
            GeneralVector[] points = null;
            Assert.Equal(2, circle.XyIntersect(new Line(P(-10, 3, 0), P(10, 3, 0)), ref points));
            // The line y = 3 meets the radius-5 circle at x = ±4. The line y = 6 misses it and
            // leaves points empty.
            Assert.Contains(points, p => Math.Abs(p.X - 4) < 1e-9 && Math.Abs(p.Y - 3) < 1e-9);
            Assert.Equal(0, circle.XyIntersect(new Line(P(-10, 6, 0), P(10, 6, 0)), ref points));
            Assert.Empty(points);
            // Equal circles centred 8 apart meet on x = 4, at (4, ±3).
            Assert.Equal(2, circle.XyIntersect(new Circle(8, 0, 5), ref points));
            Assert.All(points, p => Assert.Equal(4, p.X, 9));
        }
    }
}
