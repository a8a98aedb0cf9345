namespace Geometry.CoordinateSystem.Base
{
    /// <summary>
    /// A three-component coordinate system: x, y, z convert its components (x1, x2, x3) to
    /// Cartesian, x1, x2, x3 convert Cartesian back, and h1..h3 are its scale factors.
    /// </summary>
    public interface ICoordinateSystem
    {
        double x(double x1, double x2, double x3);
        double y(double x1, double x2, double x3);
        double z(double x1, double x2, double x3);

        double x1(double x, double y, double z);
        double x2(double x, double y, double z);
        double x3(double x, double y, double z);

        double h1(double x1, double x2, double x3);
        double h2(double x1, double x2, double x3);
        double h3(double x1, double x2, double x3);

        bool IsOrthogonal { get; }
    }
}
