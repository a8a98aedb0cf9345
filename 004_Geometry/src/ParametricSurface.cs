/*
 * Holds three symbolic coordinate functions of two parameters u and v, evaluates them into
 * Cartesian points, and samples a grid of points over u and v from 0 to 1.
 */
using SymbolicAlgebra;
using System.Collections.Generic;

namespace Geometry
{
    /// <summary>
    /// A ParametricSurface is defined by three equations fx, fy, fz where
    /// the differnet functions may use a u and/or a v as variables. This 
    /// class is then a 3D representation of those two variables
    /// </summary>
    public class ParametricSurface
    {
        private readonly SymbolicVariable fx;
        private readonly SymbolicVariable fy;
        private readonly SymbolicVariable fz;

        public ParametricSurface(SymbolicVariable xFunction, SymbolicVariable yFunction, SymbolicVariable zFunction)
        {
            this.fx = xFunction;
            this.fy = yFunction;
            this.fz = zFunction;
        }

        public GeneralVector Execute(double u, double v)
        {
            return GeneralVector.Cartesian(fx.Execute(u, v), fy.Execute(u, v), fz.Execute(u, v));
        }

        /// <summary>
        /// Returns uSteps + 1 rows, one per u value, each with vSteps + 1 points along v; for
        /// example, uSteps = 2 gives rows at u = 0, 0.5 and 1. The steps are added repeatedly, so
        /// the final u and v can miss 1 by rounding.
        /// </summary>
        public List<List<GeneralVector>> GetSurfaceLines(int uSteps, int vSteps)
        {
            double uStepper = 1.0 / uSteps;
            double vStepper = 1.0 / vSteps;

            double u = 0;
            double v = 0;

            List<List<GeneralVector>> surfacePoints = new List<List<GeneralVector>>();

            for (int i = 0; i <= uSteps; i++)
            {
                List<GeneralVector> lines = new List<GeneralVector>();
                for (int j = 0; j <= vSteps; j++)
                {
                    GeneralVector result = this.Execute(u, v);
                    lines.Add(result);
                    v += vStepper;
                }

                surfacePoints.Add(lines);

                u += uStepper;
                // v restarts at 0 for every row, while u keeps accumulating across rows.
                v = 0;
            }

            return surfacePoints;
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

    }
}
