using System.ComponentModel;

namespace FantasticFoam.System.Enums
{
    /// <summary>
    /// When a run stops. Only endTime reads the endTime entry; the others act at the current or
    /// next write step.
    /// </summary>
    public enum StopAtEnum
    {
        /// <summary>
        /// Time specified by the endTime keyword entry.
        /// </summary>
        [Description("Time specified by the endTime keyword entry.")]
        endTime = 0,
        /// <summary>
        /// Stops simulation on completion of current time step and writes data. 
        /// </summary>
        [Description("Stops simulation on completion of current time step and writes data. ")]
        writeNow = 1,
        /// <summary>
        /// Stops simulation on completion of current time step and does not write out data.
        /// </summary>
        [Description("Stops simulation on completion of current time step and does not write out data.")]
        noWriteNow = 2,
        /// <summary>
        /// Stops simulation on completion of next scheduled write time, specified by writeControl.
        /// </summary>
        [Description("Stops simulation on completion of next scheduled write time, specified by writeControl.")]
        nextWrite = 3,
    }
}
