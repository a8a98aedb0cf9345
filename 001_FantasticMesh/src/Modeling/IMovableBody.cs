/*
 * A body that can move along its normal, rotate about an axis, twist, flip its normal and copy
 * itself.
 */
using Geometry;

namespace FantasticMesh.Modeling
{
    public interface IMovableBody
    {
        Axis NormalAxis { get; }
        void MoveAlongNormal(double length);
        void RotateAround(Axis axis, double angle);
        void Twist(double twistingAngle);
        void InvertNormal();

        IMovableBody Copy();
    }
}
