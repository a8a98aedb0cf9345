using System.ComponentModel;

namespace FantasticFoam.System.Enums
{
    /// <summary>
    /// Values are explicit, so uncompressed stays 0 as the default.
    /// </summary>
    public enum WriteCompressionEnum
    {
        /// <summary>
        /// No compression.†
        /// </summary>
        [Description("No compression.†")]
        uncompressed = 0,
        /// <summary>
        /// gzip compression. 
        /// </summary>
        [Description("gzip compression. ")]
        compressed = 1,
    }
}
