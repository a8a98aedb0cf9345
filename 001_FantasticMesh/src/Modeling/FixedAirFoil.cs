/*
 * Scales a strip of space lines about its center, working from a stored copy of each point's
 * starting position. The constructor records the point centers. The Scale setter rebuilds each
 * point from those records. When the centroid changes, the records are shifted by the same amount,
 * so later scaling follows the moved shape.
 */
using System;
using System.Linq;
using Geometry;
using FantasticMesh.Modeling;
using OpenTK.Graphics.OpenGL;
namespace FantasticMesh.Modeling
{
    public class FixedAirFoil : SpaceLineStrips
    {
        /// <summary>
        /// The Scale setter indexes this array in step with Points, so the two must keep the same
        /// order and count.
        /// </summary>
        readonly GeneralVector[] _OriginalPoints;
        private double _Scale = 1;
        public FixedAirFoil(SpacePoint[] points)
        {
            _OriginalPoints = points.Select(new Func<SpacePoint, GeneralVector>(p => p.Center)).ToArray();
            AddPoints(points);
        }
        public double Scale
        {
            get
            {
                return _Scale;
            }
            set
            {
                _Scale = value;
                // A zero scale is stored but leaves the points where they are, so the shape is not
                // collapsed onto Center.
                if (value == 0) return;
                for (int i = 0; i < Points.Count; i++)
                {
                    // Each point is rebuilt from its recorded position, not its current one, so
                    // repeated sets don't compound. For example, a point recorded at distance 2
                    // from Center with Scale 1.5 passes 3 to Extend on that offset.
                    GeneralVector diff = _OriginalPoints[i] - Center;
                    double l = diff.Length;
                    Points[i].Center = Center + diff.Extend(l * _Scale);
                }
                RefreshCentroid();
            }
        }
        public override void RenderForColorPick()
        {
            GL.Color4(SelectionColorID.ToByteArray());
            foreach (SpaceLine line in SubLines) line.RenderForColorPick();
        }
        public override void OpenGLRender()
        {
            base.OpenGLRender();
            if (SnappedPoint != null)
            {
                SnappedPoint.SnapRender();
            }
        }
        internal override void OnSubModelChanged(Model m)
        {
            if (m.Equals(Centroid)) // Centroid refresh triggers change
            {
                // The records are moved by the centroid's shift, so the next Scale set works
                // around the new position instead of pulling points back to the old one.
                GeneralVector diff = Centroid.Center - Center;
                for (int i = 0; i < _OriginalPoints.Length; i++)
                {
                    _OriginalPoints[i] += diff;
                }
            }
            base.OnSubModelChanged(m);
        }
        internal override void SnapPointOn(Mouse3DArgs m3p, bool tangent, bool start_end, bool mid, bool grid, bool intersection)
        {
            if (!(tangent || start_end || mid)) return;
            GeneralVector mp = m3p.BaseGrid_Point;
            // Points are ordered by distance to the mouse's grid point, and the nearest one is
            // snapped; with only mid requested, nothing is assigned.
            var unorderedVector = Points.OrderBy(p => (mp - p.Center).Length);
            if (tangent || start_end)
                SnappedPoint = unorderedVector.FirstOrDefault();
        }
    }
}
