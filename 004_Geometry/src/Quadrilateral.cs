/*
 * Describes a four-cornered face by its corner positions and derives from them its normal, corner
 * angles, area, shape-quality measures and edge midpoints. The corners are walked in the order
 * TopLeft, BottomLeft, BottomRight, TopRight, and the edge vectors, triangles and normal all
 * follow that order. The per-corner vertex normal fields are stored but not read by any member
 * here. Every value is recomputed on each read except IsPlanar, which keeps its first answer.
 */
using Geometry;
using System.Collections.Generic;

namespace Geometry
{
    public struct Quadrilateral
    {

        public GeneralVector TopLeft;
        public GeneralVector BottomLeft;
        public GeneralVector TopRight;
        public GeneralVector BottomRight;
        public GeneralVector TopLeft_VertexNormal;
        public GeneralVector BottomLeft_VertextNormal;
        public GeneralVector TopRight_VertexNormal;
        public GeneralVector BottomRight_VertexNormal;



        private bool? _IsPlanar;

        /// <summary>
        /// Averages the normals of the two halves of the walk. Example: TL=(0,1,0), BL=(0,0,0),
        /// BR=(1,0,0) and TR=(1,1,0) give (0,-1,0)×(1,0,0)=(0,0,1) and (0,1,0)×(-1,0,0)=(0,0,1), so
        /// the normal is (0,0,1). Dividing by 2 leaves the direction unchanged before normalizing.
        /// </summary>
        public GeneralVector Normal
        {
            get
            {
                var vl = BottomLeft - TopLeft;
                var vtop = BottomRight - BottomLeft;
                var vbtm = TopRight - BottomRight;
                var vr = TopLeft - TopRight;
                var normal1 = vl.CrossProduct(vtop);
                var normal2 = vbtm.CrossProduct(vr);
                var normal3 = ((normal1 + normal2) / 2).Normalized();
                return normal3;
            }
        }
        /// <summary>
        /// Unit direction of the left edge, running from TopLeft down to BottomLeft.
        /// </summary>
        public GeneralVector Tangent
        {
            get
            {
                var vl = BottomLeft - TopLeft;             
                return vl.Normalized();
            }
        }

        /// <summary>
        /// Yields the corners in walk order, so consecutive items share an edge and the last one
        /// joins the first.
        /// </summary>
        public IEnumerable<GeneralVector> Points
        {
            get
            {
                yield return this.TopLeft;
                yield return this.BottomLeft;
                yield return this.BottomRight;
                yield return this.TopRight;
            }
        }

        /// <summary>
        /// Each edge has one vector per direction; at each corner, the angle getters below pick the
        /// two vectors that start at that corner.
        /// </summary>
        public GeneralVector ClockWiseLeftVector
        {
            get
            {
                return TopLeft - BottomLeft;
            }
        }
        public GeneralVector CounterClockWiseLeftVector
        {
            get
            {
                return BottomLeft - TopLeft;
            }
        }

        public GeneralVector ClockWiseBottomVector
        {
            get
            {
                return BottomLeft - BottomRight;
            }
        }
        public GeneralVector CounterClockWiseBottomVector
        {
            get
            {
                return BottomRight - BottomLeft;
            }
        }

        public GeneralVector ClockWiseRightVector
        {
            get
            {
                return BottomRight - TopRight;
            }
        }
        public GeneralVector CounterClockWiseRightVector
        {
            get
            {
                return TopRight - BottomRight;
            }
        }

        public GeneralVector ClockWiseTopVector
        {
            get
            {
                return TopRight - TopLeft;
            }
        }
        public GeneralVector CounterClockWiseTopVector
        {
            get
            {
                return TopLeft - TopRight;
            }
        }



        /// <summary>
        /// Acos of the cosine between the two edges leaving the corner gives the interior angle in
        /// radians, from 0 to π.
        /// </summary>
        public Angle TopLeftAngle
        {
            get
            {
                var cosa = ClockWiseTopVector.Normalized().CosineAngle(CounterClockWiseLeftVector.Normalized());
                return System.Math.Acos(cosa);
            }
        }
        public Angle BottomLeftAngle
        {
            get
            {
                var cosa = ClockWiseLeftVector.Normalized().CosineAngle(CounterClockWiseBottomVector.Normalized());
                return System.Math.Acos(cosa);
            }
        }
        public Angle BottomRightAngle
        {
            get
            {
                var cosa = ClockWiseBottomVector.Normalized().CosineAngle(CounterClockWiseRightVector.Normalized());
                return System.Math.Acos(cosa);
            }
        }
        public Angle TopRightAngle
        {
            get
            {
                var cosa = ClockWiseRightVector.Normalized().CosineAngle(CounterClockWiseTopVector.Normalized());
                return System.Math.Acos(cosa);
            }
        }


        /// <summary>
        /// Tests only one pair of opposite corners, TopRight and BottomLeft, for an exact sum of
        /// 180 degrees after conversion through float.
        /// </summary>
        public bool IsCyclic
        {
            get
            {
                if (((Angle)((float)TopRightAngle + (float)BottomLeftAngle)).Degrees == 180) return true;
                return false;
            }
        }


        /// <summary>
        /// All four angles must equal exactly 90 degrees; no tolerance is applied.
        /// </summary>
        public bool IsRectangle
        {
            get
            {
                var a = TopRightAngle.Degrees == 90;
                var b = TopLeftAngle.Degrees == 90;
                var c = BottomLeftAngle.Degrees == 90;
                var d = BottomRightAngle.Degrees == 90;
                return a && b && c && d;
            }

        }


        /// <summary>
        /// Builds the plane through TopLeft, BottomLeft and BottomRight and checks TopRight against
        /// it with Plane.HasPoint and its 1e-5 tolerance. The answer is stored in _IsPlanar on
        /// first read.
        /// </summary>
        public bool IsPlanar
        {
            get
            {
                if (!_IsPlanar.HasValue)
                {
                    var ctr = Plane.FromThreePoints(TopLeft, BottomLeft, BottomRight);
                    if (ctr.HasPoint(this.TopRight)) _IsPlanar = true;
                    else _IsPlanar = false;
                }
                return _IsPlanar.Value;
            }
        }


        public Line TopLeftBottomRight_DiagonalLine { get { return new Line(TopLeft, BottomRight); } }
        public Line TopRightBottomLeft_DiagonalLine { get { return new Line(TopRight, BottomLeft); } }

        /// <summary>
        /// The plain average of the four corners, which matches the area centroid for a
        /// parallelogram.
        /// </summary>
        public GeneralVector Centroid
        {
            get
            {                
                var a = this.TopLeft + this.BottomLeft + this.BottomRight + this.TopRight;                
                return a / 4;
            }
        }

        public override string ToString()
        {
            return
                string.Format("TL={0} BL={1} BR={2} TR={3}]", TopLeft.ToViewableString(), BottomLeft.ToViewableString(), BottomRight.ToViewableString(), TopRight.ToViewableString());
        }

        /// <summary>
        /// UpperLeft with LowerRight splits the face along the TopRight–BottomLeft diagonal;
        /// LowerLeft with UpperRight splits it along TopLeft–BottomRight.
        /// </summary>
        public Triangle UpperLeftTriangle
        {
            get
            {
                return new Triangle(TopLeft, TopRight, BottomLeft);
            }
        }

        public Triangle LowerRightTriangle
        {
            get
            {
                return new Triangle(TopRight, BottomRight, BottomLeft);
            }
        }

        public Triangle LowerLeftTriangle
        {
            get
            {
                return new Triangle(TopLeft, BottomLeft, BottomRight);
            }
        }
        public Triangle UpperRightTriangle
        {
            get
            {
                return new Triangle(TopRight, BottomRight, TopLeft);
            }
        }


        public double TrianglesAreaType1
        {
            get
            {
                var upperLeftTriangleArea = this.UpperLeftTriangle.Area;
                var lowerRightTriangleArea = this.LowerRightTriangle.Area;
                return upperLeftTriangleArea + lowerRightTriangleArea;
            }
        }
        public double TrianglesAreaType2
        {
            get
            {
                var lowerLeftTriangleArea = this.LowerLeftTriangle.Area;
                var upperRightTriangleArea = this.UpperRightTriangle.Area;
                return lowerLeftTriangleArea + upperRightTriangleArea;
            }
        }
        public double Area
        {
            get
            {
                // The two diagonal splits agree on a flat convex shape; otherwise the smaller sum
                // is taken.
                if (TrianglesAreaType1 < TrianglesAreaType2) return TrianglesAreaType1;
                return TrianglesAreaType2;
            }
        }
        /// <summary>
        /// Takes the largest and smallest corner angles and returns the larger of
        /// (max-90°)/(180°-90°) and (90°-min)/90°, worked in radians through float. A rectangle
        /// gives 0, and corners of 120° and 60° give 30/90 = 1/3 from either term. A corner near 0°
        /// or 180° pushes the result toward 1.
        /// </summary>
        public double Skewness
        {
            get
            {
                var max = (Angle)System.Math.Max(System.Math.Max((float)BottomLeftAngle, (float)TopLeftAngle), System.Math.Max((float)TopRightAngle, (float)BottomRightAngle));
                var minn = (Angle)System.Math.Min(System.Math.Min((float)BottomLeftAngle, (float)TopLeftAngle), System.Math.Min((float)TopRightAngle, (float)BottomRightAngle));
                var rr = Angle.Half_Pi;
                var first = (((float)max - (float)rr) / ((float)Angle.Pi - (float)rr));
                var second = (((float)rr - (float)minn) / (float)rr);
                return System.Math.Max(first, second);
            }
        }

        public GeneralVector MiddleLeftPoint
        {
            get
            {
                var vv = new Line(TopLeft, BottomLeft);
                return vv.MiddlePoint;
            }
        }

        public GeneralVector MiddleTopPoint
        {
            get
            {
                var vv = new Line(TopLeft, TopRight);
                return vv.MiddlePoint;
            }
        }

        public GeneralVector MiddleRightPoint
        {
            get
            {
                var vv = new Line(TopRight, BottomRight);
                return vv.MiddlePoint;
            }
        }

        public GeneralVector MiddleBottomPoint
        {
            get
            {
                var vv = new Line(BottomRight, BottomLeft);
                return vv.MiddlePoint;
            }
        }

        /// <summary>
        /// Divides the longer midline by the shorter, so the result is at least 1. Example: a 4 by
        /// 2 rectangle gives 4 / 2 = 2. A midline of zero length gives infinity or NaN.
        /// </summary>
        public double AspectRatio
        {
            get
            {
                var lx = new Line(MiddleLeftPoint, MiddleRightPoint).Length;
                var ly = new Line(MiddleTopPoint, MiddleBottomPoint).Length;
                if (lx > ly) return lx / ly;
                return ly / lx;
            }
        }

        /// <summary>
        /// Swaps BottomLeft and TopRight, so the walk runs TopLeft, TopRight, BottomRight,
        /// BottomLeft. This is the same shape with reversed orientation and an opposite Normal.
        /// Vertex normals are not copied and keep their default values.
        /// </summary>
        public Quadrilateral Inverse()
        {
            return new Quadrilateral()
            {
                TopLeft = this.TopLeft,
                BottomLeft = this.TopRight,
                BottomRight = this.BottomRight,
                TopRight = this.BottomLeft
            };
        }

        /// <summary>
        /// Measures the angle between Normal and the direction from Centroid to hcenter. Equal
        /// directions return 0, and so does a zero cross product, which includes exactly opposite
        /// directions. When any component of the cross product is below -0.1, the normal is flipped
        /// before the angle is taken.
        /// </summary>
        public Angle GetNormalDeltaAngle(GeneralVector hcenter)
        {
            var normalProjectedCenter = (hcenter - Centroid).Normalized();
            var currentNormal = this.Normal;
            if (currentNormal.NearlyEqual(normalProjectedCenter)) return 0.0;
            var cross = currentNormal.CrossProduct(normalProjectedCenter);
            if (cross.NearlyEqual(GeneralVector.Zero)) return 0.0;
            var mincomp = cross.MinimumComponent;
            if (mincomp < -0.1)
            {
                currentNormal = currentNormal.Inverted;
            }
            var ca = currentNormal.CosineAngle(normalProjectedCenter);
            var angl = System.Math.Acos(ca);
            return angl;
        }

    }
}
