using System.ComponentModel;

namespace FantasticFoam.System.Enums
{
    /// <summary>
    /// ascii is 0 and so is the default value of this enum.
    /// </summary>
    public enum WriteFormatEnum
    {
        /// <summary>
        /// ASCII format, written to writePrecision significant figures. 
        /// </summary>
        [Description("ASCII format, written to writePrecision significant figures. ")]
        ascii = 0,
        /// <summary>
        /// Binary format. 
        /// </summary>
        [Description("Binary format. ")]
        binary = 1,
    }
}
