using System.ComponentModel;

namespace FantasticFoam.System.Enums
{
    /// <summary>
    /// Where a run starts. Only startTime uses the startTime entry; the other two pick from the
    /// existing time directories.
    /// </summary>
    public enum StartFromEnum
    {
        /// <summary>
        /// Earliest time step from the set of time directories.
        /// </summary>
        [Description("Earliest time step from the set of time directories.")]
        firstTime = 0,
        /// <summary>
        /// Time specified by the startTime keyword entry.
        /// </summary>
        [Description("Time specified by the startTime keyword entry.")]
        startTime = 1,
        /// <summary>
        /// Most recent time step from the set of time directories.
        /// </summary>
        [Description("Most recent time step from the set of time directories.")]
        latestTime = 2,
    }
}
