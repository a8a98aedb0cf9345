using SymbolicAlgebra;

namespace Geometry
{
    public class ParametricCurve
    {
        private readonly SymbolicVariable fx;
        private readonly SymbolicVariable fy;
        private readonly SymbolicVariable fz;

        /// <summary>
        /// Each function is evaluated with a single parameter, normally over 0..1.
        /// </summary>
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

        private double? length;
        /// <summary>
        /// Approximates arc length over t from 0 to 1 with chords of 0.01 and caches the result.
        /// </summary>
        public double Length
        {
            get
            {
                if(!length.HasValue)
                {
                    // This local hides the cached field; the field is set only once the sum is
                    // finished.
                    double length = 0;
                    double t = 0;
                    GeneralVector p1 = this.Execute(t);

                    t = 0.01;
                    GeneralVector p2 = this.Execute(t);

                    // p2 lags t by one step, and floating-point steps may stop the loop before t
                    // reaches exactly 1, so the last part of the curve can be skipped.
                    for(; t <= 1; t += 0.01)
                    {
                        GeneralVector delta = p2 - p1;

                        length += delta.CartesianLength;

                        p1 = p2;

                        p2 = this.Execute(t);
                    }

                    this.length = length;
                }

                return length.Value;
            }
        }
    }
}
