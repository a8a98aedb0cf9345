using System.ComponentModel;

namespace FantasticFoam.System.Enums
{
    /// <summary>
    /// fixed needs the @ prefix because it is a C# keyword; the member name is still "fixed".
    /// </summary>
    public enum TimeFormatEnum
    {
        /// <summary>
        /// + or - m.dddddd where the number of d(s) is set by timePrecision.
        /// </summary>
        [Description("+ or - m.dddddd where the number of d(s) is set by timePrecision.")]
        @fixed = 0,
        /// <summary>
        /// + or - m.dddddd + or - xx where the number of d(s) is set by timePrecision.
        /// </summary>
        [Description("+ or - m.dddddd + or - xx where the number of d(s) is set by timePrecision.")]
        scientific = 1,
        /// <summary>
        /// Specifies scientific format if the exponent is less than -4 or greater than or equal to that specified by timePrecision.
        /// </summary>
        [Description("Specifies scientific format if the exponent is less than -4 or greater than or equal to that specified by timePrecision.")]
        general = 2,
    }
}
