/*
 * Sweeps a base quadrilateral grid around an axis into layers of hexahedral cells. Calculate
 * stores the sweep settings, then builds HexahedronBlockLayers with one layer per segment. Each
 * layer's top points come from rotating the layer below by that segment's share of the total
 * angle, where the shares follow a uniform, geometric or two-sided geometric spacing, with an
 * optional twist about a normal axis that turns with the sweep. ExtrudedPoints links each point to
 * the point made from it, so corners shared by neighbouring cells are extruded once and stay
 * shared. The top points of each layer are then moved by a growing scale amount, and when a
 * ceiling grid is set, the last layer's top corners are replaced by ceiling points matched by
 * base-point index.
 */
using Geometry;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using FantasticMesh.Modeling.Meshing.Elements;

namespace FantasticMesh.Modeling.Meshing
{
    public class RevolvedMorphedQuadGoup : HexahedralGrid
    {
        readonly Axis _RevolveAxis;
        readonly Axis _OriginalNormalAxis;
        double _RevolveAngle;
        int _Segments;
        double _twistingAngle;
        double _scalingFactor;

        /// <summary>
        /// Maps each point to the point extruded from it in the next layer. Later layers add to it,
        /// so a base point leads through a chain to its copy in every layer.
        /// </summary>
        ViceVersaDictionary<SpacePoint> ExtrudedPoints = new ViceVersaDictionary<SpacePoint>();

        public RevolvedMorphedQuadGoup(QuadrilateralGrid baseGrid, 
            Axis revolveAxis, Axis originalNormalAxis) : base(baseGrid)
        {
            _RevolveAxis = revolveAxis;
            _OriginalNormalAxis = originalNormalAxis;
        }

        public RevolvedMorphedQuadGoup(QuadrilateralGrid baseGrid, 
            Axis revolveAxis, 
            Axis originalNormalAxis, QuadrilateralGrid ceilingGrid) : base(baseGrid, ceilingGrid)
        {
            _RevolveAxis = revolveAxis;
            _OriginalNormalAxis = originalNormalAxis;
        }
        public double RotationAngle => _RevolveAngle;
        public int Divisions => _Segments;

        public Angle TwistingAngle => _twistingAngle;

        public Axis Axis => _RevolveAxis;

        public double ScalingFactor => _scalingFactor;

        /// <summary>
        /// Rotates a point by the full angle stored by the last Calculate call; before any call
        /// that angle is 0.
        /// </summary>
        public override GeneralVector TransformPoint(GeneralVector point)
        =>_RevolveAxis.Revolve(point, _RevolveAngle);

        /// <summary>
        /// Fraction of the sweep done after step of segments equal parts, e.g. step 3 of 4 gives
        /// 0.75.
        /// </summary>
        private double UniformStretch(int step, int segments)
        {
            return (double)step / (double)segments;
        }
        /// <summary>
        /// Cumulative fraction after step segments whose sizes grow by the ratio q; the first term
        /// a1 = (1 - q) / (1 - q^n) makes all n terms add up to 1. Example: n = 3, q = 2 gives a1 =
        /// 1/7, so steps 1, 2, 3 give 1/7, 3/7 and 1, and the segment sizes are 1/7, 2/7, 4/7. q =
        /// 1 would divide by zero, so q of 1 or 0 falls back to uniform spacing.
        /// </summary>
        private double GeometricStretch(int step, int segments, double stretchValue)
        {
            int n = segments;
            double q = stretchValue;
            if (q == 1 || q == 0) 
                return UniformStretch(step, segments);
            double a1 = 1 / ((1 - Math.Pow(q, n)) / (1 - q));
            double sum = 0;
            for (int k = 0; k < step; k++)
            {
                sum += a1 * Math.Pow(q, k);
            }
            double geometricStretchValue = sum;
            return geometricStretchValue / 1;
        }

        /// <summary>
        /// Two-sided spacing: the first floor(n/2) segments grow by q and the rest by 1/q, each
        /// half summing to 1, so the total of 2 is halved to end at 1. Example: n = 4, q = 2 gives
        /// terms 1/3, 2/3 then 2/3, 1/3, so steps 1 to 4 give 1/6, 1/2, 5/6, 1 and segment sizes
        /// 1/6, 1/3, 1/3, 1/6. With fewer than 2 segments the first half is empty and uniform
        /// spacing is used.
        /// </summary>
        private double GeometricDoubleStretch(int step, int segments, double stretchValue)
        {
            int firstHalfSegments = segments / 2;
            int secondHalfSegments = segments - firstHalfSegments;
            double q = stretchValue;
            if (q == 1 || q == 0 || firstHalfSegments == 0)
                return UniformStretch(step, segments);
            double firstHalfQ = q;
            double secondHalfQ = 1 / q;
            double a1FirstHalf = 1 / ((1 - Math.Pow(firstHalfQ, firstHalfSegments)) / (1 - firstHalfQ));
            double a1SecondHalf = 1 / ((1 - Math.Pow(secondHalfQ, secondHalfSegments)) / (1 - secondHalfQ));
            double sumFirstHalf = 0;
            double sumSecondHalf = 0;
            // Counts second-half terms from 0, since that series starts again at its own first
            // term.
            int secondHalfStep = 0;
            for (int k = 0; k < step; k++)
            {
                if (k < firstHalfSegments)
                {
                    sumFirstHalf += a1FirstHalf * Math.Pow(firstHalfQ, k);
                }
                else
                {
                    sumSecondHalf += a1SecondHalf * Math.Pow(secondHalfQ, secondHalfStep);
                    secondHalfStep++;
                }
            }
            double geometricStretchValue = sumFirstHalf + sumSecondHalf;
            return geometricStretchValue / 2;
        }

        public void Calculate(double angle, int segments, double twistingAngle = 0, double scalingFactor = 0,
            double stretchingValue = 1, bool isDoubleStretching =false)
        {
            _RevolveAngle = angle;
            _Segments = segments;
            _twistingAngle = twistingAngle;
            _scalingFactor = scalingFactor;
            // The map is reset so points from an earlier Calculate are never reused.
            ExtrudedPoints = new ViceVersaDictionary<SpacePoint>();
            ProgressMessage = "Calculating the revolve ...";
            // One progress step per layer for extruding and one per layer for scaling, plus one
            // for joining the ceiling grid.
            ProgressMax = segments * 2;
            if (CeilingGrid != null)
                ProgressMax += 1;
            ProgressValue = 0;
            int times = 0;
            double dAngle = 0;
            HexahedronBlockLayers = new List<List<HexahedronCellElement>>(segments);
            // Per-layer twist and scale increments: a twist of 90 over 3 segments turns each layer
            // by 30, and a scaling factor of 0.3 over 3 segments adds 0.1 per layer.
            double delta_twist = _twistingAngle / _Segments;
            double scaleFactor = _scalingFactor / segments;
            // Twist axis; it is turned along with the sweep so that each layer twists about the
            // axis at its own position.
            Axis CurrentNormalAxis = _OriginalNormalAxis;
            // generate the first layer for the calculations
            // here an closure function which will generate extruded points
            Func<GeneralVector, SpacePoint> CreateBasicExtrudingFunction
                = new Func<GeneralVector, SpacePoint>(x =>
            {
                // The closure captures times, dAngle and CurrentNormalAxis, so each call uses the
                // layer being built at that moment. It rotates the given lower point by this
                // segment's angle increment and then twists it. It also leaves the increment in
                // dAngle, which is later used to turn the normal axis.
                double dstrech = 0;
                if(isDoubleStretching)
                {
                    dstrech = GeometricDoubleStretch(times + 1, _Segments, stretchingValue) -
                    GeometricDoubleStretch(times, _Segments, stretchingValue);
                }
                else
                {
                    dstrech = GeometricStretch(times+1, _Segments, stretchingValue) -
                        GeometricStretch(times, _Segments, stretchingValue);
                }
                // Example: 3 segments, q = 2, times = 1 gives 3/7 - 1/7 = 2/7 of the total angle.
                dAngle = dstrech * _RevolveAngle;
                GeneralVector revolve_revoleResult = _RevolveAxis.Revolve(x, dAngle);
                if (delta_twist != 0)
                {
                    revolve_revoleResult = CurrentNormalAxis.Revolve(revolve_revoleResult,
                            delta_twist);
                }
                SpacePoint newPoint = new SpacePoint(revolve_revoleResult);
                return newPoint;
            });

            List<HexahedronCellElement> firstLayer = new List<HexahedronCellElement>();
            // Nothing has been extruded yet, so dAngle is still 0 here and the first layer twists
            // about the original normal axis.
            CurrentNormalAxis = _RevolveAxis.Revolve(CurrentNormalAxis, dAngle);

            foreach (QuadrilateralCellElement cell in this.BaseGrid.Cells)
            {
                // A corner already in the map was extruded for an earlier cell; reusing it keeps
                // neighbouring hexahedra joined at one shared point.
                bool bExtrudeStatus = ExtrudedPoints.TryGetValue(cell.BottomLeft, out SpacePoint bottomLeft);
                bool brExtrudeStatus = ExtrudedPoints.TryGetValue(cell.BottomRight, out SpacePoint bottomRight);
                bool tlExtrudeStatus = ExtrudedPoints.TryGetValue(cell.TopLeft, out SpacePoint topLeft);
                bool trExtrudeStatus = ExtrudedPoints.TryGetValue(cell.TopRight, out SpacePoint topRight);

                var newCell = new HexahedronCellElement()
                {
                    UnderBottomLeft = cell.BottomLeft,
                    UnderBottomRight = cell.BottomRight,
                    UnderTopLeft = cell.TopLeft,
                    UnderTopRight = cell.TopRight,
                    AboveBottomLeft = bExtrudeStatus ? bottomLeft : CreateBasicExtrudingFunction(cell.BottomLeft.Center),
                    AboveBottomRight = brExtrudeStatus ? bottomRight : CreateBasicExtrudingFunction(cell.BottomRight.Center),
                    AboveTopLeft = tlExtrudeStatus ? topLeft : CreateBasicExtrudingFunction(cell.TopLeft.Center),
                    AboveTopRight = trExtrudeStatus ? topRight : CreateBasicExtrudingFunction(cell.TopRight.Center)
                };
                // Only newly made points are recorded, after the cell is built, so the next cell
                // that shares this corner finds them.
                if (!bExtrudeStatus) ExtrudedPoints[newCell.UnderBottomLeft] = newCell.AboveBottomLeft;
                if (!brExtrudeStatus) ExtrudedPoints[newCell.UnderBottomRight] = newCell.AboveBottomRight;
                if (!tlExtrudeStatus) ExtrudedPoints[newCell.UnderTopLeft] = newCell.AboveTopLeft;
                if (!trExtrudeStatus) ExtrudedPoints[newCell.UnderTopRight] = newCell.AboveTopRight;

                firstLayer.Add(newCell);
            }
            ProgressValue += 1;
            HexahedronBlockLayers.Add(firstLayer);

            // Each later layer starts from the top points of the layer before, which become its
            // bottom points.
            times = 1;
            for (; times < segments; times++)
            {
                // dAngle still holds the previous layer's increment from the last extrusion, so
                // the axis reaches the angle of this layer's lower face before its points are
                // extruded.
                CurrentNormalAxis = _RevolveAxis.Revolve(CurrentNormalAxis, dAngle);
                var prevLayer = this.HexahedronBlockLayers[times - 1];
                var newLayer = new List<HexahedronCellElement>();
                foreach (var cell in prevLayer)
                {
                    // Top points of the previous layer are looked up as keys here, which extends
                    // the chain from each base point by one more layer.
                    bool bExtrudeStatus = ExtrudedPoints.TryGetValue(cell.AboveBottomLeft, out SpacePoint bottomLeft);
                    bool brExtrudeStatus = ExtrudedPoints.TryGetValue(cell.AboveBottomRight, out SpacePoint bottomRight);
                    bool tlExtrudeStatus = ExtrudedPoints.TryGetValue(cell.AboveTopLeft, out SpacePoint topLeft);
                    bool trExtrudeStatus = ExtrudedPoints.TryGetValue(cell.AboveTopRight, out SpacePoint topRight);

                    var newCell = new HexahedronCellElement()
                    {
                        UnderBottomLeft = cell.AboveBottomLeft,
                        UnderBottomRight = cell.AboveBottomRight,
                        UnderTopLeft = cell.AboveTopLeft,
                        UnderTopRight = cell.AboveTopRight,
                        AboveBottomLeft = bExtrudeStatus ? bottomLeft : CreateBasicExtrudingFunction(cell.AboveBottomLeft.Center),
                        AboveBottomRight = brExtrudeStatus ? bottomRight : CreateBasicExtrudingFunction(cell.AboveBottomRight.Center),
                        AboveTopLeft = tlExtrudeStatus ? topLeft : CreateBasicExtrudingFunction(cell.AboveTopLeft.Center),
                        AboveTopRight = trExtrudeStatus ? topRight : CreateBasicExtrudingFunction(cell.AboveTopRight.Center)
                    };
                    if (!bExtrudeStatus) ExtrudedPoints[newCell.UnderBottomLeft] = newCell.AboveBottomLeft;
                    if (!brExtrudeStatus) ExtrudedPoints[newCell.UnderBottomRight] = newCell.AboveBottomRight;
                    if (!tlExtrudeStatus) ExtrudedPoints[newCell.UnderTopLeft] = newCell.AboveTopLeft;
                    if (!trExtrudeStatus) ExtrudedPoints[newCell.UnderTopRight] = newCell.AboveTopRight;

                    newLayer.Add(newCell);
                }
                HexahedronBlockLayers.Add(newLayer);
                ProgressValue += 1;
            }
            ProgressMessage = "Apply the scaling";
            // A point on the normal axis, turned by the same per-layer increments as the sweep, so
            // in each pass it sits at the angle of that layer's top face.
            GeneralVector normalAxisPoint = _OriginalNormalAxis.FirstPoint;
            double neededExtrudesScaleValue = 0;
            for (int layerNo = 0; layerNo < HexahedronBlockLayers.Count; layerNo++)
            {
                double stretchingAngle = 0;
                double stretchValue = 0;
                if (isDoubleStretching)
                {
                    stretchValue = GeometricDoubleStretch(layerNo + 1, _Segments, stretchingValue) -
                    GeometricDoubleStretch(layerNo, _Segments, stretchingValue);
                }
                else
                {
                    stretchValue = GeometricStretch(layerNo + 1, _Segments, stretchingValue) -
                    GeometricStretch(layerNo, _Segments, stretchingValue);
                }
                stretchingAngle = stretchValue * _RevolveAngle;
                normalAxisPoint = _RevolveAxis.Revolve(normalAxisPoint, stretchingAngle);

                // The scale amount accumulates, so layer k (counting from 0) uses k + 1 times the
                // per-layer increment, e.g. 0.1, 0.2, 0.3.
                neededExtrudesScaleValue += scaleFactor;
                var currentLayer = HexahedronBlockLayers[layerNo];
                // Top points shared by several cells are gathered once by Id, because moving a
                // shared point twice would scale it twice. Bottom points are not touched here:
                // each is the top of the layer before, and base points are never moved.
                Dictionary<Guid, SpacePoint> scaledPoints = new Dictionary<Guid, SpacePoint>();
                foreach (var cell in currentLayer)
                {
                    foreach (var pt in cell.AboveSpacePoints)
                    {
                        if (!scaledPoints.ContainsKey(pt.Id))
                            scaledPoints.Add(pt.Id, pt);
                    }

                }
                foreach (var pt in scaledPoints.Values)
                {
                    pt.Center = pt.Center + pt.Center.ScaledExtend(normalAxisPoint, neededExtrudesScaleValue);
                }
                ProgressValue += 1;
            }
            ProgressMessage = "Connecting the last layer with selected grids";
            // connect the last layer with the selected grid which maybe an random grid
            if (CeilingGrid != null)
            {
                SpacePoint[] basePoints = this.BaseGrid.GetGridPoints();
                SpacePoint[] ceilingPoints = CeilingGrid.GetGridPoints();
                // Points are paired only by position in the two GetGridPoints arrays, so the
                // ceiling grid must give the same number of points in matching order. This check
                // runs only in debug builds.
                Debug.Assert(basePoints.Length == ceilingPoints.Length,
                    "Source Points doesn't Equal Target points .. can't connect the last layer with the ceiling grid");

                Dictionary<Guid, int> BasePointsIds = new Dictionary<Guid, int>();
                for (int i = 0; i < basePoints.Length; i++)
                    BasePointsIds.Add(basePoints[i].Id, i);
                // Only the last layer changes; its top corners are replaced by ceiling points.
                var lastLayer = this.HexahedronBlockLayers.Last();
                
                foreach (var hex in lastLayer)
                {
                    // With more than one layer the lower corners are not base points, so the chain
                    // in ExtrudedPoints is followed back. The result's Id must be in
                    // BasePointsIds, or the lookup below throws.
                    SpacePoint u_blc = HexahedronBlockLayers.Count > 1 ? ExtrudedPoints.GetLastChainedKey(hex.UnderBottomLeft) : hex.UnderBottomLeft;
                    SpacePoint u_brc = HexahedronBlockLayers.Count > 1 ? ExtrudedPoints.GetLastChainedKey(hex.UnderBottomRight) : hex.UnderBottomRight;
                    SpacePoint u_tlc = HexahedronBlockLayers.Count > 1 ? ExtrudedPoints.GetLastChainedKey(hex.UnderTopLeft) : hex.UnderTopLeft;
                    SpacePoint u_trc = HexahedronBlockLayers.Count > 1 ? ExtrudedPoints.GetLastChainedKey(hex.UnderTopRight) : hex.UnderTopRight;

                    int blc_index = BasePointsIds[u_blc.Id];
                    int brc_index = BasePointsIds[u_brc.Id];
                    int tlc_index = BasePointsIds[u_tlc.Id];
                    int trc_index = BasePointsIds[u_trc.Id];

                    SpacePoint c_blc = ceilingPoints[blc_index];
                    SpacePoint c_brc = ceilingPoints[brc_index];
                    SpacePoint c_tlc = ceilingPoints[tlc_index];
                    SpacePoint c_trc = ceilingPoints[trc_index];

                    // Cells that shared a corner map to the same base index, so they still share
                    // one ceiling point.
                    hex.AboveBottomLeft = c_blc;
                    hex.AboveBottomRight = c_brc;
                    hex.AboveTopLeft = c_tlc;
                    hex.AboveTopRight = c_trc;
                }
            }
            ProgressValue += 1;
            ProgressMessage = "Revolve Operation Done.";
        }
    }
}
