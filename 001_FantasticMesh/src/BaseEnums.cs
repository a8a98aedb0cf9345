/*
 * Viewport selection, event, mode, projection-grid and transformation options as enums. Most take
 * implicit values in declaration order, so reordering members changes their integer values.
 */
namespace FantasticMesh
{

    public enum ViewportSelectionMode
    {
        Models,
        None,
        BoundaryCellInformation,
        BoundaryCellSelection,
        VerticalBoundaryCellsSelection,
        HorizontalBoundaryCellsSelection,
        WholeBoundaryCellsSelection,
        VisibleCellTangentPlaneSelection,
        VisibleCellNormalPlaneSelection,
        VisibleCellBinormalPlaneSelection,
        RemoveHexahedronCell
    }

    /// <summary>
    /// Explicit values fix each event's integer, so casts stay stable if members are reordered.
    /// </summary>
    internal enum ViewportEvents
    {
        MouseDown = 0,
        MouseUp = 1,
        MouseClick = 2,
        MouseDoubleClick = 3
    }

    public enum ViewportModes
    {
        Normal,
        Drawing
    }

    public enum ProjectionGridLocation
    {
        X_Y,
        X_Z,
        Y_Z,
        Model_Attached
    }

    public enum ModelTransformationType
    {
        Translation,
        Rotation
    }
}
