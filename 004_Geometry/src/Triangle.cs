namespace Geometry
{
    public class Triangle
    {
        private readonly GeneralVector _A;
        private readonly GeneralVector _B;
        private readonly GeneralVector _C;

        /// <summary>
        /// Corners are kept as Cartesian copies, so the edge sums below are true vector sums.
        /// </summary>
        public Triangle(GeneralVector a, GeneralVector b, GeneralVector c)
        {
            _A = a.ClonePoint(CoordinateSystems.CartesianCoordinates);
            _B = b.ClonePoint(CoordinateSystems.CartesianCoordinates);
            _C = c.ClonePoint(CoordinateSystems.CartesianCoordinates);
        }

        /// <summary>
        /// Half the length of the cross product of two edges.
        /// </summary>
        public double Area
        {
            get
            {
                return (_B - _A).CrossProduct(_C - _A).CartesianLength / 2;
            }
        }

        /// <summary>
        /// The centroid, the mean of the three corners.
        /// </summary>
        public GeneralVector Center
        {
            get
            {
                return (_A + _B + _C) / 3;
            }
        }
    }
}
