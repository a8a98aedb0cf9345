/*
 * Provides two string extension helpers for building OpenFOAM text: one re-indents multi-line text
 * and drops blank lines, the other removes carriage returns.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;

namespace FantasticFoam
{
    static class InternalTools
    {
        public static string IndentSpaces(this string  l, int spaces)
        {
           
            // Splits on CRLF, CR or LF. Whitespace-only lines are dropped, and each kept line
            // keeps its own leading whitespace after the added spaces; for example, "a" with 2
            // becomes "  a".
            string[] lines = Regex.Split(l, "\r\n|\r|\n");
            StringBuilder sb = new StringBuilder();

            foreach (string item in lines)
            {
                string smallLine = item.Trim();
                if (!string.IsNullOrEmpty(smallLine))
                {
                    sb.AppendLine(new string(' ', spaces) + item);
                }
            }
            return sb.ToString();
        }


        public static string ToUnixString(this string l)
        {
            // Every carriage return is removed, so CRLF becomes LF and a lone CR simply
            // disappears.
            return l.Replace("\r", "");
        }
    }
}
