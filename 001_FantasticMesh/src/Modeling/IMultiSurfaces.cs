/*
 * Multiple faces, each read by number as an array of points.
 */
using Geometry;

namespace FantasticMesh.Modeling
{
    public interface IMultiSurfaces
    {
        int FaceCount { get; }
        int PointsPerFace { get; }

        GeneralVector[] GetFace(int faceNumber);
    }
}
