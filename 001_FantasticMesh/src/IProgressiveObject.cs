/*
 * Two-level progress reporting: a main and a sub progress, each with maximum, value and message
 * plus a change event for each. IsInProgress flags running work.
 */
using System;

namespace FantasticMesh
{
    public interface IProgressiveObject
    {
        event EventHandler ProgressValueChanged;
        event EventHandler ProgressMaximumChanged;
        event EventHandler ProgressMessageChanged;

        event EventHandler SubProgressValueChanged;
        event EventHandler SubProgressMaximumChanged;
        event EventHandler SubProgressMessageChanged;

        int ProgressMax { get; set; }
        int ProgressValue { get; set; }
        string ProgressMessage { get; set; }

        int SubProgressMax { get; set; }
        int SubProgressValue { get; set; }
        string SubProgressMessage { get; set; }

        bool IsInProgress { get; set; }
    }
}
