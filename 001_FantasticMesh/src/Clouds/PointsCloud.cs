/*
 * Thins a sampled 2D or 3D polyline by dropping interior points that lie within 0.005 of the last
 * point kept. The first and last points are always kept.
 */
using System.Collections.Generic;
using System.Linq;
using OpenTK;

namespace FantasticMesh.Clouds
{
    class PointsCloud
    {
        public static Vector2[] ReduceLinePoints(Vector2[] linePoints)
        {
            // Distance is measured from the last kept point, not the previous sample. For x = 0,
            // 0.002, 0.004, 0.006, 0.01 this keeps 0, 0.006 and 0.01. An empty array throws at
            // linePoints[0], and a single point comes back twice.
            float r = 0.005f;
            List<Vector2> points = new List<Vector2>();
            points.Add(linePoints[0]);
            var lastAddedPoint = linePoints[0];
            for (int i = 1; i < linePoints.Length - 1; i++)
            {
                if ((linePoints[i] - lastAddedPoint).Length < r)
                    continue;
                lastAddedPoint = linePoints[i];
                points.Add(lastAddedPoint);
            }
            // The end point is appended even when it lies within r of the last kept point.
            points.Add(linePoints.Last());
            return points.ToArray();
        }

        public static Vector3[] ReduceLinePoints(Vector3[] linePoints)
        {
            float r = 0.005f;
            List<Vector3> points = new List<Vector3>();
            points.Add(linePoints[0]);
            var lastAddedPoint = linePoints[0];
            for (int i = 1; i < linePoints.Length - 1; i++)
            {
                if ((linePoints[i] - lastAddedPoint).Length < r)
                    continue;
                lastAddedPoint = linePoints[i];
                points.Add(lastAddedPoint);
            }
            points.Add(linePoints.Last());
            return points.ToArray();
        }
    }
}
