/*
 * Pairs a point with a curve-control flag, and defines a movable curve drawn in a plane that
 * exposes its points.
 */
using System.Collections.Generic;
using Geometry;

namespace FantasticMesh.Modeling
{

    internal struct HybridPoint
    {
        public SpacePoint Point;
        public bool IsCurveControlPoint;
    }

    public interface I1DTopology : ICurve, IMovableBody
    {
        Plane DrawingPlane { get; }
        ICollection<GeneralVector> OneDimensionPoints { get; }
    }
}
