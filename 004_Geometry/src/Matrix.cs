/*
 * Holds a dense double matrix and offers a determinant, matrix-by-matrix products and a 3x3
 * product with a GeneralVector.
 */
using System;

namespace Geometry
{
    /// <summary>
    /// A dense rows x columns matrix of doubles; indexes are zero-based [row, column].
    /// </summary>
    public class Matrix
    {
        private readonly double[,] _Items;

        public Matrix(int rows, int cols)
        {
            _Items = new double[rows, cols];
        }

        public double this[int row, int col]
        {
            get { return _Items[row, col]; }
            set { _Items[row, col] = value; }
        }

        private int Rows { get { return _Items.GetLength(0); } }

        private int Cols { get { return _Items.GetLength(1); } }

        /// <summary>
        /// Determinant of a square matrix by Gaussian elimination with partial pivoting, on a copy.
        /// </summary>
        public double Det()
        {
            // Uses the row count as the size, so the matrix is taken to be square.
            int n = Rows;
            double[,] a = (double[,])_Items.Clone();
            double det = 1;
            for (int k = 0; k < n; k++)
            {
                int p = k;
                // Chooses the row with the largest |a[i, k]| as the pivot row.
                for (int i = k + 1; i < n; i++)
                    if (Math.Abs(a[i, k]) > Math.Abs(a[p, k])) p = i;
                // An exactly zero pivot column means the matrix is singular.
                if (a[p, k] == 0) return 0;
                if (p != k)
                {
                    for (int j = 0; j < n; j++)
                    {
                        double t = a[k, j];
                        a[k, j] = a[p, j];
                        a[p, j] = t;
                    }
                    // Each row swap flips the determinant's sign. Example [[0, 2], [3, 4]]: rows
                    // swap so det = -1, then det becomes -3, the factor f is 0, and det becomes
                    // -6, which matches 0·4 - 2·3.
                    det = -det;
                }
                det *= a[k, k];
                for (int i = k + 1; i < n; i++)
                {
                    double f = a[i, k] / a[k, k];
                    for (int j = k; j < n; j++) a[i, j] -= f * a[k, j];
                }
            }
            return det;
        }

        /// <summary>
        /// Multiplies the upper-left 3x3 block with the vector's Cartesian components and gives a
        /// Cartesian vector.
        /// </summary>
        public static GeneralVector operator *(Matrix m, GeneralVector v)
        {
            // The matrix needs at least three rows and three columns.
            GeneralVector c = v.ClonePoint(CoordinateSystems.CartesianCoordinates);
            double[] r = new double[3];
            for (int i = 0; i < 3; i++)
                r[i] = m[i, 0] * c.X1 + m[i, 1] * c.X2 + m[i, 2] * c.X3;
            return GeneralVector.Cartesian(r[0], r[1], r[2]);
        }

        public static Matrix operator *(Matrix a, Matrix b)
        {
            // The result starts at zero and collects sums. b must have at least a.Cols rows, or
            // b[k, j] throws.
            Matrix m = new Matrix(a.Rows, b.Cols);
            for (int i = 0; i < a.Rows; i++)
                for (int j = 0; j < b.Cols; j++)
                    for (int k = 0; k < a.Cols; k++)
                        m[i, j] += a[i, k] * b[k, j];
            return m;
        }
    }
}
