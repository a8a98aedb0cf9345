using Geometry;
using SymbolicAlgebra;
using Xunit;

namespace FantasticMesh.Tests
{
    public class GeometryTests
    {
        [Fact]
        public void LinesThroughTwoPointsMeetWhereTheyCross()
        {
            var a = new Line(GeneralVector.Cartesian(0, 0, 0), GeneralVector.Cartesian(2, 2, 0));
            var b = new Line(GeneralVector.Cartesian(0, 2, 0), GeneralVector.Cartesian(2, 0, 0));
            var p = a.Intersect(b);
            Assert.Equal(1, p.X, 9);
            Assert.Equal(1, p.Y, 9);
        }
    }
}
