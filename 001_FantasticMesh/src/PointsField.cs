/*
 * Holds SpacePoints in insertion order and finds the one whose Center is nearest to a vector, by
 * Cartesian distance, with a linear scan.
 */
using System.Collections.Generic;
using Geometry;
using FantasticMesh.Modeling;

namespace FantasticMesh {
    public class PointsField {
        private List<SpacePoint> Points = new List<SpacePoint>();

        public void Add(SpacePoint point) {
            Points.Add(point);
        }

        /// <summary>
        /// Returns null when the field is empty. On a tie the earliest added point wins, because
        /// only a strictly smaller distance replaces it.
        /// </summary>
        public SpacePoint NearestTo(GeneralVector v) {
            if (Points.Count == 0) return null;
            double maxdist = (v - Points[0].Center).CartesianLength;
            SpacePoint p = Points[0];
            foreach (SpacePoint pp in Points) {
                double dist = (v - pp.Center).CartesianLength;
                if (dist < maxdist) {
                    p = pp;
                    maxdist = dist;
                }
            }

            return p;
        }
    }
}
