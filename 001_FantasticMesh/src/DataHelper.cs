using System;

namespace FantasticMesh
{
    /// <summary>
    /// Small helpers for the exporters: rounding of round-off noise and rotation of vertex lists.
    /// </summary>
    public static class DataHelper
    {
        /// <summary>
        /// Values closer to zero than round-off are written as zero.
        /// </summary>
        public static double NearZero(this double value)
        {
            return Math.Abs(value) < 1e-10 ? 0.0 : value;
        }

        /// <summary>
        /// Rotates the array by one to the left: the first item goes to the end.
        /// </summary>
        public static T[] ShiftArray<T>(this T[] array)
        {
            var shifted = new T[array.Length];
            Array.Copy(array, 1, shifted, 0, array.Length - 1);
            shifted[array.Length - 1] = array[0];
            return shifted;
        }
    }
}
