/*
 * Holds three symbolic coordinate functions of one parameter t, evaluates them into Cartesian
 * points, and estimates the curve's length over t from 0 to 1.
 */
using SymbolicAlgebra;

namespace Geometry
{
    public class ParametricCurve
    {
        private readonly SymbolicVariable fx;
        private readonly SymbolicVariable fy;
        private readonly SymbolicVariable fz;

        public ParametricCurve(SymbolicVariable xFunction, SymbolicVariable yFunction, SymbolicVariable zFunction)
        {
            this.fx = xFunction;
            this.fy = yFunction;
            this.fz = zFunction;
        }

        public GeneralVector Execute(double t)
        {
            return GeneralVector.Cartesian(fx.Execute(t), fy.Execute(t), fz.Execute(t));
        }

        public SymbolicVariable Function_X
        {
            get
            {
                return fx;
            }
        }

        public SymbolicVariable Function_Y
        {
            get
            {
                return fy;
            }
        }

        public SymbolicVariable Function_Z
        {
            get
            {
                return fz;
            }
        }

        /// <summary>
        /// Cached estimate that sums 100 straight chords between the points at t = 0, 0.01, …, 1.
        /// It is exact for a straight line and slightly short for a curved one. The local variable
        /// shadows this field, so the result is stored through this.length.
        /// </summary>
        private double? length;
        public double Length
        {
            get
            {
                if(!length.HasValue)
                {
                    double length = 0;
                    GeneralVector p1 = this.Execute(0);

                    for (int step = 1; step <= 100; step++)
                    {
                        GeneralVector p2 = this.Execute(step / 100.0);

                        length += (p2 - p1).CartesianLength;

                        p1 = p2;
                    }

                    this.length = length;
                }

                return length.Value;
            }
        }
    }
}
