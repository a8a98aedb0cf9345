/*
 * Models a straight segment between two stored endpoints, and the infinite line through them,
 * parametrized so that u = 0 gives FirstPoint and u = 1 gives LastPoint. The endpoints never
 * change after construction, which lets the direction vector, the XY normal and the curve delegate
 * be computed once and cached. Symbolic coordinate functions of u are built as text and parsed
 * with SymbolicAlgebra, and Intersect combines them into a small system solved for the two line
 * parameters. The remaining members evaluate points along the line, slopes, and XY-plane geometry
 * such as the perpendicular bisector and a numeric intersection test.
 */
using SymbolicAlgebra;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Geometry
{
    public class Line
    {
        /// <summary>
        /// The points are stored as given, in whatever systems they carry; the second overload
        /// always builds Cartesian endpoints.
        /// </summary>
        public Line(GeneralVector firstPoint, GeneralVector secondPoint)
        {
            _FirstPoint = firstPoint;
            _LastPoint = secondPoint;
        }

        public Line(double x1, double y1, double z1, double x2, double y2, double z2)
        {
            _FirstPoint = GeneralVector.Cartesian(x1, y1, z1);
            _LastPoint = GeneralVector.Cartesian(x2, y2, z2);
        }

        private readonly GeneralVector _FirstPoint;
        public GeneralVector FirstPoint
        {
            get
            {
                return _FirstPoint;
            }
        }

        private readonly GeneralVector _LastPoint;
        public GeneralVector LastPoint
        {
            get
            {
                return _LastPoint;
            }
        }

   
        /// <summary>
        /// Nullable cache filled on first read; it stays valid because both endpoints are readonly.
        /// </summary>
        private GeneralVector? _NormalXY;
        public GeneralVector NormalXY
        {
            get
            {
                if(!_NormalXY.HasValue)
                {
                    GeneralVector p1 = FirstPoint;
                    GeneralVector p2 = LastPoint;

                    GeneralVector delta = p2 - p1;

                    // The XY difference is turned a quarter turn in the XY plane; Z is 0.
                    _NormalXY = GeneralVector.Cartesian(-delta.Y, delta.X, 0);
                }

                return _NormalXY.Value;
            }
        }

        /// <summary>
        /// Perpendicular bisector in the XY plane: it starts at the XY midpoint and runs along
        /// NormalXY, with both z values set to 0. For example, (0, 0)–(2, 0) has midpoint (1, 0)
        /// and normal (0, 2), giving the line (1, 0, 0)–(1, 2, 0).
        /// </summary>
        public Line NormalMiddleXYLine
        {
            get
            {
                GeneralVector normal = NormalXY;
                GeneralVector p1 = FirstPoint;
                GeneralVector p2 = LastPoint;

                double deltax = (p2.X1 - p1.X1) / 2;
                double deltay = (p2.X2 - p1.X2) / 2;

                Line line = new Line(p1.X1 + deltax, p1.X2 + deltay, 0,
                                     p1.X1 + deltax + normal.X1, p1.X2 + deltay + normal.X2, 0);

                return line;
            }
        }

        private GeneralVector? _LineVector;
        public GeneralVector LineVector
        {
            get
            {
                if (!_LineVector.HasValue)
                    _LineVector = LastPoint - FirstPoint;

                return _LineVector.Value;
            }
        }

        public GeneralVector NormalizedLineVector
        {
            get
            {
                return LineVector.Normalized();
            }
        }
        
        public double Length
        {
            get
            {
                return LineVector.CartesianLength;
            }
        }

        /// <summary>
        /// The parsed text uses invariant number formatting.
        /// </summary>
        public SymbolicVariable Function_X
        {
            get
            {
                // For example, a first x of 1 and a last x of 4 give the text "1 + 3 * u", so u =
                // 0 and u = 1 return the two endpoints' x values.
                GeneralVector line = _LastPoint - _FirstPoint;
                var function = _FirstPoint.X1.ToString(CultureInfo.InvariantCulture) + " + " + line.X1.ToString(CultureInfo.InvariantCulture) + " * u";

                return SymbolicVariable.Parse(function);
            }
        }

        public SymbolicVariable Function_Y
        {
            get
            {
                GeneralVector line = _LastPoint - _FirstPoint;
                var function = _FirstPoint.X2.ToString(CultureInfo.InvariantCulture) + " + " + line.X2.ToString(CultureInfo.InvariantCulture) + " * u";

                return SymbolicVariable.Parse(function);
            }
        }

        public SymbolicVariable Function_Z
        {
            get
            {
                GeneralVector line = _LastPoint - _FirstPoint;
                var function = _FirstPoint.X3.ToString(CultureInfo.InvariantCulture) + " + " + line.X3.ToString(CultureInfo.InvariantCulture) + " * u";

                return SymbolicVariable.Parse(function);
            }
        }

        public SymbolicVariable GetXyLineEquation()
        {
            // Builds y = slope·(x − x1) + y1 for the XY plane; for example, (1, 2)–(3, 6) gives
            // "2*(x-1)+2". Equal x values make deltaX zero and the slope infinite or NaN.
            double deltaY = _LastPoint.X2 - _FirstPoint.X2;
            double deltaX = _LastPoint.X1 - _FirstPoint.X1;
            double fraction = deltaY / deltaX;

            string yEquation = string.Format(CultureInfo.InvariantCulture, "{0}*(x-{1})+{2}", fraction, _FirstPoint.X1, _FirstPoint.X2);

            return SymbolicVariable.Parse(yEquation);
        }

        public GeneralVector GetPoint_ByLength(double length)
        {
            // The direction cosines of the line vector times the distance, added to the first
            // point. For example, from (0, 0, 0) toward (3, 4, 0), a length of 5 gives (3, 4, 0).
            // A zero-length line gives NaN.
            double x = length * LineVector.CosineAngle(GeneralVector.X_Axis) + _FirstPoint.X1;
            double y = length * LineVector.CosineAngle(GeneralVector.Y_Axis) + _FirstPoint.X2;
            double z = length * LineVector.CosineAngle(GeneralVector.Z_Axis) + _FirstPoint.X3;

            return GeneralVector.Cartesian(x, y, z);
        }

        public double GetX_ByLength_WRONG(double length)
        {
            SymbolicVariable yFunc = GetXyLineEquation();
            SymbolicVariable r = new SymbolicVariable("x");
            SymbolicVariable l = r.Power(2) + yFunc.Power(2);

            SymbolicVariable ml = l - new SymbolicVariable((length * length).ToString(CultureInfo.InvariantCulture));

            double? a = ml.CoefficientOf("x", 2);
            double? b = ml.CoefficientOf("x", 1);
            double? c = ml.CoefficientOf("");

            double cefA = a.HasValue ? a.Value : 0;
            double cefB = b.HasValue ? b.Value : 0;
            double cefC = c.HasValue ? c.Value : 0;

            double ddd = Math.Sqrt(cefB * cefB - 4 * cefA * cefC);

            double ifPositive = (-cefB + ddd) / (2 * cefA);
            double ifNegative = (-cefB - ddd) / (2 * cefA);

            double returnV = 0;

            if (ifPositive > FirstPoint.X1)
                returnV = ifPositive;

            if (ifNegative > FirstPoint.X1)
                returnV = ifNegative;

            return returnV;
        }

        private Func<double, GeneralVector> _CurveEquation;
        public Func<double, GeneralVector> GetCurveEquation()
        {
            if (_CurveEquation == null)
            {
                // The difference is taken once and captured by the delegate, which later calls
                // reuse.
                GeneralVector line = _LastPoint - _FirstPoint;
                _CurveEquation = delegate (double u)
                {
                    return GeneralVector.Cartesian(
                            _FirstPoint.X1 + line.X1 * u,
                            _FirstPoint.X2 + line.X2 * u,
                            _FirstPoint.X3 + line.X3 * u);
                };
            }

            return _CurveEquation;
        }

        public double XySlope
        {
            get
            {
                GeneralVector line = _LastPoint - _FirstPoint;
                // Rise over run in XY; equal x values give infinity or NaN.
                return line.Y / line.X;
            }
        }

        /// <summary>
        /// The per-unit-u change of each coordinate, that is, the line vector's components, not
        /// ratios between coordinates.
        /// </summary>
        public double XSlope
        {
            get
            {
                return LineVector.X1;
            }
        }

        public double YSlope
        {
            get
            {
                return LineVector.X2;
            }
        }

        public double ZSlope
        {
            get
            {
                return LineVector.X3;
            }
        }

        /// <summary>
        /// Same formula as GetCurveEquation, but it reads the cached LineVector; u outside [0, 1]
        /// gives points beyond the endpoints.
        /// </summary>
        public GeneralVector Execute(double u)
        {
            return GeneralVector.Cartesian(
                            _FirstPoint.X1 + LineVector.X1 * u,
                            _FirstPoint.X2 + LineVector.X2 * u,
                            _FirstPoint.X3 + LineVector.X3 * u);
        }

        public GeneralVector MiddlePoint
        {
            get
            {
                return Execute(0.5);
            }
        }
        
        /// <summary>
        /// Actually works really well in X and Y plane,
        /// could be n-Dimensional, but this only works in X/Y plane
        /// Acquired from a forum
        /// </summary>
        /// <param name="line"></param>
        public bool XyIntersect(Line line, out GeneralVector intersection)
        {
            // The returned intersection keeps z = 0 from Zero, and no check limits the point to
            // either segment, so the lines act as infinite. For example, A(0, 0)–B(2, 0) and C(1,
            // −1)–D(1, 1) become Cy = −1 and Dy = 1 after the translation and rotation, so ABpos =
            // 1 and the intersection is (1, 0).
            double Ax = this.FirstPoint.X1;
            double Bx = this.LastPoint.X1;
            double Ay = this.FirstPoint.X2;
            double By = this.LastPoint.X2;
            double Cx = line.FirstPoint.X1;
            double Dx = line.LastPoint.X1;
            double Cy = line.FirstPoint.X2;
            double Dy = line.LastPoint.X2;

            // Set first so that the out parameter holds Zero whenever the method returns false.
            intersection = GeneralVector.Zero;

            if ((Ax == Bx && Ay == By) || (Cx == Dx && Cy == Dy)) return false; //Fail if either line is undefined.           
            //(2) Translate the system so that point A is on the origin. 
            Bx -= Ax; By -= Ay;
            Cx -= Ax; Cy -= Ay;
            Dx -= Ax; Dy -= Ay;
            //(3) Discover the length of segment A-B. 
            double distAB = Math.Sqrt(Bx * Bx + By * By);
            //(4) Rotate the system so that point B is on the positive X axis. 
            double theCos = Bx / distAB;
            double theSin = By / distAB;
            double newX = Cx * theCos + Cy * theSin;
            Cy = Cy * theCos - Cx * theSin; Cx = newX;
            newX = Dx * theCos + Dy * theSin;
            Dy = Dy * theCos - Dx * theSin; Dx = newX;

            //(5) Fail if the lines are parallel. 
            if (Cy == Dy) return false;

            //(6) Discover the position of the intersection point along line A-B. 
            double ABpos = Dx + (Cx - Dx) * Dy / (Dy - Cy);

            // ABpos is the distance from A along A–B, so the rotation's cosine and sine map it
            // back into the original XY frame.
            intersection.X1 = Ax + ABpos * theCos;
            intersection.X2 = Ay + ABpos * theSin;
            
            return true;
        }

        /// <summary>
        /// Orders by the coefficient of u1, then by that of u2; an expression lacking the variable
        /// (null coefficient) sorts before any expression that has it.
        /// </summary>
        static int SymbolicComparer(SymbolicVariable s1, SymbolicVariable s2)
        {
            var s1_u1 = s1.CoefficientOf("u1");
            var s1_u2 = s1.CoefficientOf("u2");
            var s2_u1 = s2.CoefficientOf("u1");
            var s2_u2 = s2.CoefficientOf("u2");

            if(s1_u1 == s2_u1)
            {
                if (s1_u2 == s2_u2)
                    return 0;
                else if (!s1_u2.HasValue)
                    return -1;
                else if (!s2_u2.HasValue)
                    return 1;
                else if (s1_u2 > s2_u2)
                    return 1;
                else
                    return -1;
            }
            else if (!s1_u1.HasValue)
                return -1;
            else if (!s2_u1.HasValue)
                return 1;
            else if (s1_u1 > s2_u1)
                return 1;
            else
                return -1;

        }

        /// <summary>
        /// Ascending order, so the expressions with the largest u1 coefficients end up last.
        /// </summary>
        SymbolicVariable[] SortBiggerCoefficients(params SymbolicVariable[] expressions)
        {
            List<SymbolicVariable> toSort = new List<SymbolicVariable>();
            toSort.AddRange(expressions);

            toSort.Sort(SymbolicComparer);

            return toSort.ToArray();
        }

        public GeneralVector Intersect(Line line)
        {
            // Each string is this line's coordinate function in u1 minus the other line's in u2,
            // so all three being zero means both lines reach the same point. The text replacement
            // renames every 'u' character in the printed function.
            string fx = this.Function_X.ToString().Replace("u", "u1") + "- (" + line.Function_X.ToString().Replace("u", "u2") + ")";
            string fy = this.Function_Y.ToString().Replace("u", "u1") + "- (" + line.Function_Y.ToString().Replace("u", "u2") + ")";

          
            string fz = this.Function_Z.ToString().Replace("u", "u1") + "- (" + line.Function_Z.ToString().Replace("u", "u2") + ")";

            SymbolicVariable svfx = SymbolicVariable.Parse(fx);
            SymbolicVariable svfy = SymbolicVariable.Parse(fy);
            SymbolicVariable svfz = SymbolicVariable.Parse(fz);

            // Only the two last equations after sorting are used. The middle one is solved for u2
            // and substituted into the last to find u1, then u1 goes back into the middle one to
            // give u2.
            SymbolicVariable[] sorted = SortBiggerCoefficients(svfy, svfz, svfx);

            SymbolicVariable mostNumberOfCoefficientYZ = sorted[2];

            SymbolicVariable andXZ = sorted[1];

            SymbolicVariable sortedX_Z = andXZ.Solve("u2");

            SymbolicVariable xyz = mostNumberOfCoefficientYZ.Substitute("u2", sortedX_Z);

            double resUx = xyz.Solve();

            SymbolicVariable temp = andXZ.Substitute("u1", resUx);

            double resU2 = temp.Solve();

            // x and z come from this line at u1, and y from the other line at u2.
            return GeneralVector.Cartesian(Function_X.Execute(resUx), line.Function_Y.Execute(resU2), Function_Z.Execute(resUx));
        }

        public bool ContainsPoint(GeneralVector v)
        {
            // A point on the segment has d1 + d2 equal to the segment length, and points off it
            // make the sum larger. For example, segment (0, 0, 0)–(2, 0, 0) and point (1, 0.1, 0)
            // give about 2.00998, within 2 + 0.01, so true; (3, 0, 0) gives 4, so false.
            double d1 = (v - FirstPoint).Length;
            double d2 = (v - LastPoint).Length;

            if ((d2 + d1) > this.Length + 0.01)
                return false;
            else
                return true;
        }
    }
}
