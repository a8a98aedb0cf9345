/*
 * Describes one mesh boundary patch by its name, patch type name, start face and face count, and
 * renders it as an indented dictionary block. Because it is a FlowField, it also carries a
 * numerical kind for each property. All setters are internal, so only code in the same assembly
 * fills these values.
 */
using FantasticFoam.FieldKinds;
using System;
using System.Text;

namespace FantasticFoam.FlowFields
{
    public class BoundaryField : FlowField
    {
        #region Name
        public string Name
        { get; internal set; }
        #endregion

        #region PatchType
        public string PatchTypeName { get; internal set; }

        public BoundaryPatchType PatchType
        {
            get
            {
                BoundaryPatchType obj;
                // The TryParse result is ignored, so a null or unmatched name leaves obj at the
                // enum's default (zero) value.
                Enum.TryParse(PatchTypeName, out obj);
                return obj;
            }
        }

        #endregion

        #region InGroups
        string InGroups
        {
            get
            {
                // For a PatchTypeName of "wall" this yields "1(wall)".
                return "1(" + PatchTypeName + ")";
            }
        }
        #endregion

        #region StartFace
        public int StartFace { get; internal set; }
        #endregion

        #region FacesNumber
        public int FacesNumber { get; internal set; }
        #endregion

        /// <summary>
        /// Builds a string of n spaces. An n of zero or less gives an empty string.
        /// </summary>
        static string Spaces(int n)
        {
            string Result = string.Empty;

            for (int i = 0; i < n; i++)
                Result += " ";
            return Result;
        }
        public string GetBoundaryExportedText(int whitespaceCount)
        {
            StringBuilder sb = new StringBuilder();
            // With whitespaceCount 4, the name and braces start after four spaces. Each entry line
            // adds three more spaces and a key padded to the value column, e.g. "nFaces" followed
            // by the count and a semicolon.
            sb.AppendLine(Spaces(whitespaceCount) + Name);
            sb.AppendLine(Spaces(whitespaceCount) + "{");

            sb.AppendLine(Spaces(whitespaceCount) + "   type            " + PatchTypeName + ";");
            sb.AppendLine(Spaces(whitespaceCount) + "   nFaces          " + FacesNumber.ToString() + ";");
            sb.AppendLine(Spaces(whitespaceCount) + "   startFace       " + StartFace.ToString() + ";");

            sb.AppendLine(Spaces(whitespaceCount) + "}");

            return sb.ToString();
        }
    }
}
