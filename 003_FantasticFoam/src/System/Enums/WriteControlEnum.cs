using System.ComponentModel;

namespace FantasticFoam.System.Enums
{
    /// <summary>
    /// Sets the unit of writeInterval: steps for timeStep, simulated seconds for runTime and
    /// adjustableRunTime, CPU or wall-clock seconds for the last two.
    /// </summary>
    public enum WriteControlEnum
    {
        /// <summary>
        /// Writes data every writeInterval time steps. 
        /// </summary>
        [Description("Writes data every writeInterval time steps. ")]
        timeStep = 0,
        /// <summary>
        /// Writes data every writeInterval seconds of simulated time.
        /// </summary>
        [Description("Writes data every writeInterval seconds of simulated time.")]
        runTime = 1,
        /// <summary>
        /// Writes data every writeInterval seconds of simulated time, adjusting the time steps to coincide with the writeInterval if necessary — used in cases with automatic time step adjustment. 
        /// </summary>
        [Description(" Writes data every writeInterval seconds of simulated time, adjusting the time steps to coincide with the writeInterval if necessary — used in cases with automatic time step adjustment. ")]
        adjustableRunTime = 2,
        /// <summary>
        /// Writes data every writeInterval seconds of CPU time. 
        /// </summary>
        [Description("Writes data every writeInterval seconds of CPU time. ")]
        cpuTime = 3,
        /// <summary>
        /// Writes data out every writeInterval seconds of real time.
        /// </summary>
        [Description("Writes data out every writeInterval seconds of real time.")]
        clockTime = 4,
    }
}
