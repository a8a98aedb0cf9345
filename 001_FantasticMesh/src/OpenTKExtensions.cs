/*
 * Converts between OpenTK float vectors and GeneralVector. 2D vectors get z = 0. Conversions back
 * first clone the point into Cartesian coordinates, then narrow each component to float.
 */
using OpenTK;
using Geometry;
namespace FantasticMesh {
    internal static class OpenTKExtensions {

        public static GeneralVector ToGeneralVector(this Vector2 v) {
            return GeneralVector.Cartesian(v.X, v.Y, 0);
        }
        public static GeneralVector ToGeneralVector(this Vector3 v) {
            return GeneralVector.Cartesian(v.X, v.Y, v.Z);
        }

        /// <summary>
        /// Built from Cartesian components, after which only its CoordinateSystem is switched to
        /// spherical.
        /// </summary>
        public static GeneralVector ToSpherical(this Vector3 v) {
            var result = GeneralVector.Cartesian( v.X,v.Y, v.Z );
            result.CoordinateSystem =Geometry.CoordinateSystems.SphericalCoordinates;
            return result;
        }

        public static Vector3 ToVector3(this GeneralVector gv) {
            GeneralVector gv2 = gv.ClonePoint(Geometry.CoordinateSystems.CartesianCoordinates);
            return new Vector3((float)gv2.X, (float)gv2.Y, (float)gv2.Z);
        }

        public static Vector2 ToVector2(this GeneralVector gv) {
            GeneralVector gv2 = gv.ClonePoint(Geometry.CoordinateSystems.CartesianCoordinates);
            // Z is dropped.
            return new Vector2((float)gv2.X, (float)gv2.Y);
        }
    }
}
