/*
 * Describes a four-cornered patch with corners LL, LR, TR and TL, but points come only from the
 * lower edge LL→LR and the left edge LL→TL, so Point(u, v) = LL + u·(LR − LL) + v·(TL − LL). The
 * delta slopes compare the actual TR with the parallelogram's corner.
 */
namespace Geometry
{
    public class LinearSurface
    {
        private GeneralVector LL, LR, TL, TR;

        /// <summary>
        /// The argument order goes round the corners: lower-left, lower-right, top-right, top-left.
        /// </summary>
        public LinearSurface(GeneralVector ll, GeneralVector lr, GeneralVector tr, GeneralVector tl)
        {
            LL = ll;
            LR = lr;
            TL = tl;
            TR = tr;
        }

        /// <summary>
        /// Each edge getter builds a new Line on every access, so line caches are not shared
        /// between reads.
        /// </summary>
        public Line LowerLine
        {
            get
            {
                return new Line(LL, LR);

            }
        }

        public Line TopLine
        {
            get
            {
                return new Line(TL, TR);
            }
        }

        public Line RightLine
        {
            get
            {
                return new Line(LR, TR);
            }
        }

        public Line LeftLine
        {
            get
            {

                return new Line(LL, TL);
            }
        }

        public GeneralVector NaturalTR
        {
            get
            {
                // The opposite corner of the parallelogram spanned by the lower and left edges.
                return LowerLine.Execute(1) + LeftLine.Execute(1) - LL;
            }
        }

        public Line NaturalSlopeLine
        {
            get
            {
                return new Line(LL, NaturalTR);
            }
        }

        public Line OriginalSlopeLine
        {
            get
            {
                return new Line(LL, TR);
            }
        }

        /// <summary>
        /// Both slope lines start at LL, so each delta reduces to that component of TR minus
        /// NaturalTR; all three are 0 when the corners form a parallelogram.
        /// </summary>
        public double X_DeltaSlope
        {
            get
            {
                return OriginalSlopeLine.XSlope - NaturalSlopeLine.XSlope;
            }
        }

        public double Y_DeltaSlope
        {
            get
            {
                return OriginalSlopeLine.YSlope - NaturalSlopeLine.YSlope;
            }
        }

        public double Z_DeltaSlope
        {
            get
            {
                return OriginalSlopeLine.ZSlope - NaturalSlopeLine.ZSlope;
            }
        }

        /// <summary>
        /// Combines the lower and left edge points relative to LL; TR never
        /// affects the result.
        /// </summary>
        public GeneralVector Point(double u, double v)
        {
            // For example, with LL (0, 0, 0), LR (2, 0, 0) and TL (0, 1, 0), Point(0.5, 0.5) = (1,
            // 0, 0) + (0, 0.5, 0) − LL = (1, 0.5, 0).
            GeneralVector lowerPoint = LowerLine.Execute(u);
            GeneralVector leftPoint = LeftLine.Execute(v);

            GeneralVector returnValue = lowerPoint + leftPoint - LL;

            return returnValue;
        }

        public Line Line(double u1, double v1, double u2, double v2)
        {
            return new Line(Point(u1, v1), Point(u2, v2));
        }
    }
}
