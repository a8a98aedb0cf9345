using System.ComponentModel;

namespace FantasticFoam.System.Enums
{
    /// <summary>
    /// Plain-text graph output formats. The numeric values 0 to 3 are explicit, so reordering the
    /// members does not change them.
    /// </summary>
    public enum GraphFormatEnum
    {
        /// <summary>
        /// Raw ASCII format in columns. 
        /// </summary>
        [Description("Raw ASCII format in columns. ")]
        raw = 0,
        /// <summary>
        /// Data in gnuplot format.
        /// </summary>
        [Description("Data in gnuplot format.")]
        gnuplot = 1,
        /// <summary>
        /// Data in Grace/xmgr format. 
        /// </summary>
        [Description("Data in Grace/xmgr format. ")]
        xmgr = 2,
        /// <summary>
        /// Data in jPlot format. 
        /// </summary>
        [Description("Data in jPlot format. ")]
        jplot = 3,
    }
}
