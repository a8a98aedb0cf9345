using System;

namespace Geometry
{
    /// <summary>
    /// A circle in the XY plane given by its centre and radius.
    /// </summary>
    public class Circle
    {
        private readonly double _Cx;
        private readonly double _Cy;
        private readonly double _R;

        public Circle(double cx, double cy, double r)
        {
            _Cx = cx;
            _Cy = cy;
            _R = r;
        }

        /// <summary>
        /// Meets the line, taken as infinite, with the circle using X and Y only; each point is
        /// the line's own point there, so it keeps the line's Z. Returns 0, 1 (tangent) or 2 and
        /// sets pts to an array of that size.
        /// </summary>
        public int XyIntersect(Line line, ref GeneralVector[] pts)
        {
            double dx = line.LastPoint.X - line.FirstPoint.X;
            double dy = line.LastPoint.Y - line.FirstPoint.Y;
            double fx = line.FirstPoint.X - _Cx;
            double fy = line.FirstPoint.Y - _Cy;
            double a = dx * dx + dy * dy;
            double b = 2 * (fx * dx + fy * dy);
            double c = fx * fx + fy * fy - _R * _R;
            double disc = b * b - 4 * a * c;

            if (a == 0 || disc < 0)
                pts = new GeneralVector[0];
            else if (disc == 0)
                pts = new GeneralVector[] { line.Execute(-b / (2 * a)) };
            else
                pts = new GeneralVector[] { line.Execute((-b - Math.Sqrt(disc)) / (2 * a)), line.Execute((-b + Math.Sqrt(disc)) / (2 * a)) };

            return pts.Length;
        }

        /// <summary>
        /// Points shared by the two circles, at Z = 0. Returns 0 (apart, nested or concentric),
        /// 1 (touching) or 2 and sets pts to an array of that size.
        /// </summary>
        public int XyIntersect(Circle circle, ref GeneralVector[] pts)
        {
            double dx = circle._Cx - _Cx;
            double dy = circle._Cy - _Cy;
            double d = Math.Sqrt(dx * dx + dy * dy);

            if (d == 0 || d > _R + circle._R || d < Math.Abs(_R - circle._R))
            {
                pts = new GeneralVector[0];
                return 0;
            }

            // a is the distance from this centre to the chord's midpoint, h half the chord.
            double a = (_R * _R - circle._R * circle._R + d * d) / (2 * d);
            double h2 = _R * _R - a * a;
            double px = _Cx + a * dx / d;
            double py = _Cy + a * dy / d;

            if (h2 <= 0)
            {
                pts = new GeneralVector[] { GeneralVector.Cartesian(px, py, 0) };
            }
            else
            {
                double h = Math.Sqrt(h2);
                pts = new GeneralVector[] { GeneralVector.Cartesian(px - h * dy / d, py + h * dx / d, 0),
                                            GeneralVector.Cartesian(px + h * dy / d, py - h * dx / d, 0) };
            }
            return pts.Length;
        }
    }
}
