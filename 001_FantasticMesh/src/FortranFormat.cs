/*
 * Builds fixed-width text fields: right-aligned integers, runs of spaces, and decimal numbers
 * whose fraction digits are padded or cut to fill a width. The N-prefixed methods put one field
 * per value side by side with no separator, so a whole line is made by joining calls to X, NI and
 * NG.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;

namespace FantasticMesh
{
    public static class FortranFormat
    {
        /// <summary>
        /// Right-aligns the current-culture text of value in a field trailing characters wide, so
        /// I(5, 42) gives "   42"; a longer number is not cut and widens the field.
        /// </summary>
        public static string I(int trailing, int value)
        {
            return value.ToString().PadLeft(trailing, ' ');
        }

        public static string X(int count)
        {
            // Counts 1 to 12 return a literal. Zero gives an empty string, and a negative count
            // throws from the StringBuilder constructor.
            if (count == 1) return " ";
            if (count == 2) return "  ";
            if (count == 3) return "   ";
            if (count == 4) return "    ";
            if (count == 5) return "     ";
            if (count == 6) return "      ";
            if (count == 7) return "       ";
            if (count == 8) return "        ";
            if (count == 9) return "         ";
            if (count == 10) return "          ";
            if (count == 11) return "           ";
            if (count == 12) return "            ";
            StringBuilder sb = new StringBuilder(count);
            for (int i = 0; i < count; i++)
                sb.Append(" ");
            return sb.ToString();
        }

        public static string NI(int trailing, params int[] values)
        {
            StringBuilder sb = new StringBuilder(values.Length * trailing);
            foreach(var value in values)
            {
                sb.Append(I(trailing, value));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Splits the invariant-culture text of value at '.'. A non-negative value gets a leading
        /// space, and the digits after the dot are padded or cut to fill totalLength. For example,
        /// G(8, n, 1.5) gives " 1.50000". An exponent suffix is kept whole, and only the mantissa
        /// digits are shortened.
        /// </summary>
        public static string G(int totalLength, int significant, double value)
        {
            var numberPieces = value.ToString(CultureInfo.InvariantCulture).Split('.');
            string before = numberPieces[0];
            // The space takes the sign's place, so positive and negative values of equal digit
            // count come out equally wide.
            if (!before.StartsWith("-")) before = " " + before;
            // The fraction width is what is left after the integer part and the dot: width 8 with
            // " 1" leaves 5.
            int lengthAfter = totalLength - before.Length-1; ;
            // Text without a dot, such as "3", keeps this all-zero fraction, so G(8, n, 3) gives "
            // 3.00000".
            string after = "0".PadLeft(lengthAfter, '0');
            if (numberPieces.Length != 1)
            {
                var influencer = numberPieces[1];
                if (influencer.IndexOf("E") > -1)
                {
                    var ePart = influencer.Substring(influencer.IndexOf("E"), influencer.Length - influencer.IndexOf("E"));
                    var dPart = influencer.Substring(0, influencer.IndexOf("E"));
                    // The exponent's length comes out of the digit width. For 1.5E-05 at width 12,
                    // lengthAfter 9 minus "E-05" leaves 5 digits, giving " 1.50000E-05".
                    lengthAfter = lengthAfter - ePart.Length;
                    var leftOver = dPart.PadRight(lengthAfter, '0').Substring(0, lengthAfter);
                    after = leftOver + ePart;
                }
                else
                {
                    var dPart = influencer;
                    // Extra digits are cut, not rounded: 1.23456789 at width 8 gives " 1.23456".
                    var leftOver = dPart.PadRight(lengthAfter, '0').Substring(0, lengthAfter);
                    after = leftOver;
                }
            }
            string tot = before + "." + after;
            return tot;
        }

        /// <summary>
        /// Appends one G field per value, and each field is beforeDot characters wide.
        /// </summary>
        public static string NG(int beforeDot, int afterDot, params double[] values)
        {
            StringBuilder sb = new StringBuilder();
            foreach (var value in values)
            {
                sb.Append(G(beforeDot, afterDot, value));
            }
            return sb.ToString();
        }
    }
}
