/*
 * Axis is a directed line in space, stored as two points and a unit direction, and it rotates
 * points, other axes and point sequences around itself. Axes come only from the static factories;
 * the direction-only ones put the first point at the origin. The instance Revolve methods shift a
 * point so the first point becomes the origin, rotate it with a quaternion about the unit
 * direction, then shift it back. The static RevolveAround_X_Axis overloads instead permute
 * coordinates, add the angle to a cylindrical component, and permute back, returning one result
 * per step including the unrotated start.
 */
using Geometry;
using Geometry.CoordinateSystem;
using System;
using static System.Math;
using static Geometry.GeneralVector;
using static Geometry.CoordinateSystems;

namespace FantasticMesh.Modeling
{
    public class Axis
    {
        private readonly GeneralVector _FirstPoint;
        private readonly GeneralVector _SecondPoint;
        private readonly GeneralVector _Vector;

        public GeneralVector FirstPoint
        {
            get { return _FirstPoint; }
        }
        public GeneralVector SecondPoint
        {
            get { return _SecondPoint; }
        }
        public GeneralVector Vector
        {
            get { return _Vector; }
        }

        /// <summary>
        /// SecondPoint keeps the raw vector, including its length, while Vector holds only its
        /// direction.
        /// </summary>
        private Axis(GeneralVector axisVector)
        {
            _FirstPoint = Cartesian(0, 0, 0);
            _SecondPoint = axisVector;
            _Vector = axisVector.Normalized();
        }

        private Axis(GeneralVector p1, GeneralVector p2)
        {
            _FirstPoint = p1;
            _SecondPoint = p2;
            // Direction runs from p1 towards p2, so swapping the points reverses the axis and the
            // sense of every rotation about it.
            _Vector = (_SecondPoint - _FirstPoint).Normalized();
        }

        public static Axis X_Axis
        {
            get { return new Axis(Cartesian(1, 0, 0)); }
        }
        public static Axis Y_Axis
        {
            get { return new Axis(Cartesian(0, 1, 0)); }
        }
        public static Axis Z_Axis
        {
            get { return new Axis(Cartesian(0, 0, 1)); }
        }

        public static Axis CustomAxis(GeneralVector vector)
        {
            return new Axis(vector);
        }
        public static Axis LineAxis(GeneralVector firstPoint, GeneralVector lastPoint)
        {
            return new Axis(firstPoint,lastPoint);
        }
        public static Axis LineAxis(Line line)
        {
            return new Axis(line.FirstPoint, line.LastPoint);
        }

        public override bool Equals(object obj)
        {
            // A GeneralVector argument is compared with the direction only, whereas another Axis
            // must match both stored points, so two parallel axes through different points are
            // unequal.
            if (obj is GeneralVector)
                return Vector.Equals(obj);
            else
            {
                Axis a = obj as Axis;
                if (a == null) return false;
                if (a._FirstPoint.Equals(_FirstPoint) &&
                    a._SecondPoint.Equals(_SecondPoint))
                    return true;
                else
                    return false;
            }
        }
        /// <summary>
        /// Axes that are equal share both points and therefore the same direction, so hashing only
        /// the direction keeps equal axes on equal hash codes.
        /// </summary>
        public override int GetHashCode()
        {
            return _Vector.GetHashCode();
        }

        public Axis Revolve(Axis axis, double radianAngle)
        {
            // Both points of the given axis are rotated about this axis, and the result is built
            // from them, so its direction is the rotated direction.
            GeneralVector firstPoint = Revolve(axis._FirstPoint, radianAngle);
            GeneralVector secondPoint = Revolve(axis._SecondPoint, radianAngle);
            Axis axis_ = new Axis(firstPoint, secondPoint);
            return axis_;
        }
        public GeneralVector Revolve(GeneralVector point, double radianAngle)
        {
            double rotationAngle = radianAngle;
            Quaternion startQuat = Quaternion.FromAxisAngle(_Vector, 0);
            Quaternion endQuat = Quaternion.FromAxisAngle(_Vector, rotationAngle);
            // startQuat is a rotation by zero, so the product rotates by the full radianAngle.
            Quaternion quat = startQuat * endQuat;
            // Subtracting and adding back the first point makes the rotation pivot on this axis
            // rather than on the origin.
            GeneralVector r1 = point - _FirstPoint;
            GeneralVector r2 = quat.To_3x3_RotationMatrix() * r1; // rotational circle
            GeneralVector r3 = r2 + _FirstPoint; // axial circle
            return r3;
        }
        public GeneralVector[] Revolve(GeneralVector point, double radianAngle, int radialSegments)
        {
            double rotationAngle = radianAngle;
            int radialSegements = radialSegments;
            // For radianAngle π and 4 segments the step is π/4 and the array holds 5 points at 0,
            // π/4, π/2, 3π/4 and π, so the first entry is the unrotated point.
            double rotationalAngleStep = rotationAngle / radialSegements;
            GeneralVector[] gvs = new GeneralVector[radialSegements + 1];
            Quaternion startQuat = Quaternion.FromAxisAngle(_Vector, 0);
            Quaternion endQuat = Quaternion.FromAxisAngle(_Vector, rotationalAngleStep);
            Quaternion quat = startQuat;
            GeneralVector r1 = point - _FirstPoint;
            for (int i = 0; i<= radialSegements; i++)
            {
                GeneralVector r2 = quat.To_3x3_RotationMatrix() * r1; // rotational circle
                gvs[i] = r2 + _FirstPoint; // axial circle
                // quat grows by one step each pass, so entry i is rotated by i steps; it is
                // updated after use so entry 0 gets the zero rotation.
                quat *= endQuat;
            }
            return gvs;
        }

        public static GeneralVector[] RevolveAround_X_Axis(GeneralVector point, double radianAngle, int radialSegments)
        {
            double rotationAngle = radianAngle;
            int radialSegements = radialSegments;
            double rotationalAngleStep = rotationAngle / radialSegements;
            GeneralVector[] gvs = new GeneralVector[radialSegements + 1];
            for (int i = 0; i <= radialSegements; i++)
            {
                // The angle is recomputed as i times the step rather than accumulated, giving
                // entries at the same angles as the instance overload.
                double r2 = i * rotationalAngleStep; // rotational angle
                GeneralVector gv0 = point;
                var gv0_ = gv0.ClonePoint(CartesianCoordinates);
                // Cycling (x, y, z) to (y, z, x) puts the original x in the third slot before the
                // cylindrical conversion, and the angle is added to the second component.
                var gv1_ = Cartesian(gv0_.X2, gv0_.X3, gv0_.X1);
                var gv2_ = gv1_.ClonePoint(CylindricalCoordinates);
                GeneralVector gv0_2 = gv2_;
                gv0_2.X2 = gv0_2.X2 + r2;
                var g2_ = gv0_2.ClonePoint(CartesianCoordinates);
                // The reverse cycle (X3, X1, X2) restores the original component order after
                // converting back to Cartesian.
                gvs[i] = Cartesian(g2_.X3, g2_.X1, g2_.X2);
            }
            return gvs;
        }

        public static SpaceLine[] RevolveAround_X_Axis(SpaceLine line, double radianAngle, int radialSegments)
        {
            double rotationAngle = radianAngle;
            int radialSegements = radialSegments;
            double rotationalAngleStep = rotationAngle / radialSegements;
            SpaceLine[] sls = new SpaceLine[radialSegements + 1];
            for (int i = 0; i <= radialSegements; i++)
            {
                double r2 = i * rotationalAngleStep; // rotational angle
                // Both endpoints go through the same transform at angle r2, so each returned line
                // is the input line turned by i steps.
                GeneralVector[] gv0 = new GeneralVector[] { line.FirstPoint, line.LastPoint };
                GeneralVector[] gvs = new GeneralVector[2] ;
                int gvs_index = 0;
                foreach (var gv00 in gv0)
                {
                    var gv0_ = gv00.ClonePoint(CartesianCoordinates);
                    var gv1_ = Cartesian(gv0_.X2, gv0_.X3, gv0_.X1);
                    var gv2_ = gv1_.ClonePoint(CylindricalCoordinates);
                    GeneralVector gv0_2 = gv2_;
                    // The second cylindrical component is shifted by r2; the other two are left as
                    // they are.
                    gv0_2.X2 = gv0_2.X2 + r2;
                    var g2_ = gv0_2.ClonePoint(CartesianCoordinates);
                    gvs[gvs_index] = Cartesian(g2_.X3, g2_.X1, g2_.X2);
                    gvs_index++;
                }
                sls[i] = new SpaceLine(gvs[0], gvs[1]);
            }
            return sls;
        }

        public static SpaceLineStrips[] RevolveAround_X_Axis(I1DTopology one_d_object, double radianAngle, int radialSegments)
        {
            double rotationAngle = radianAngle;
            int radialSegements = radialSegments;
            double rotationalAngleStep = rotationAngle / radialSegements;
            SpaceLineStrips[] sls = new SpaceLineStrips[radialSegements + 1];
            for (int i = 0; i <= radialSegements; i++)
            {
                double r2 = i * rotationalAngleStep; // rotational angle
                // A new strip is made for every angle, and it receives the transformed points in
                // the order OneDimensionPoints yields them.
                sls[i] = new SpaceLineStrips();
                foreach (var gv00 in one_d_object.OneDimensionPoints)
                {
                    var gv0_ = gv00.ClonePoint(CartesianCoordinates);
                    var gv1_ = Cartesian(gv0_.X2, gv0_.X3, gv0_.X1);
                    var gv2_ = gv1_.ClonePoint(CylindricalCoordinates);
                    GeneralVector gv0_2 = gv2_;
                    gv0_2.X2 = gv0_2.X2 + r2;
                    var g2_ = gv0_2.ClonePoint(CartesianCoordinates);
                    var g3_ = Cartesian(g2_.X3, g2_.X1, g2_.X2);
                    sls[i].AddPoint(new SpacePoint(g3_)) ;
                }

            }
            return sls;
        }

        public override string ToString()
        {
            // Only the direction is printed, so axes through different points with the same
            // direction print the same.
            return Vector.ToString();
        }
    }
}
