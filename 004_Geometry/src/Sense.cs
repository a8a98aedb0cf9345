namespace Geometry.Interoperability
{
    /// <summary>
    /// Direction of travel between two points of a curve.
    /// </summary>
    public enum Sense
    {
        CLOCKWISE,
        COUNTERCLOCKWISE
    }
}
