/*
 * Builds a hexahedral mesh for a morphed quad cell by sweeping each node column of its inner grid
 * a quarter turn about the X axis. The constructor creates one AxisymmetricGridFace per column
 * boundary, which makes ColumnsCount + 1 faces. Each face is a 2D quad grid: a lower patch bounded
 * by the column and two straight mid lines, and an upper band reaching out to a revolved arc. The
 * constructor also records polylines that link matching nodes across the faces. SetGridFace may
 * put another face in the first or last slot, and Calculate then stacks the quads of each pair of
 * neighbouring faces into a layer of hexahedra.
 */
using FantasticMesh.Modeling.Meshing.Elements;
using Geometry;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace FantasticMesh.Modeling.Meshing{
    public class AxisymmetricMorphedQuadGrid : HexahedralGrid{
        private readonly List<AxisymmetricGridFace> Faces;
        private readonly List<SpacePoint[]> FacesPoints;
        private readonly List<SpaceLineStrips> Lines;
        private readonly MorphedQuad SourceCell;
        /// <summary>
        /// The constructor replaces this default. The value is the fraction of each column's rows
        /// that goes to the lower patch of every face.
        /// </summary>
        private readonly double LowerPercentage = 0.6;
        public AxisymmetricMorphedQuadGrid(MorphedQuad cell,double lowerPercentage){
            LowerPercentage = lowerPercentage;
            SourceCell = cell;
            Representation = Representation.SurfaceWithEdges;

            // The loop runs from 0 to ColumnsCount inclusive, so the capacity is only an initial
            // size. For example, 4 columns give 5 faces.
            Faces = new List<AxisymmetricGridFace>(SourceCell.InnerGrid.ColumnsCount);
            for (int i = 0; i <= cell.InnerGrid.ColumnsCount; ++i){
                Faces.Add(new AxisymmetricGridFace(SourceCell,LowerPercentage,i));
            }
            Lines = new List<SpaceLineStrips>(FacePointsCount);
            RenderExtrudedLines = true;
            FacesPoints = new List<SpacePoint[]>();
            foreach (var face in Faces)
                FacesPoints.Add(face.GetGridPoints());
            // One polyline per node index of face 0 chains point i of every face in face order.
            // This relies on GetGridPoints listing nodes in the same order on each face, and every
            // face here is built from the same cell and row split.
            int linesCount = FacePointsCount;
            for (int i = 0; i < linesCount; ++i){
                var line = new SpaceLineStrips();
                foreach (var facesPoint in FacesPoints){
                    line.AddPoint(facesPoint[i]);
                }
                Lines.Add(line);
            }
        }
        /// <summary>
        /// Read from face 0. Every face built here uses the same row split, so this is 2 × lower
        /// rows.
        /// </summary>
        public int CeilingRowsCount => Faces[0].CeilingRowsCount;
        /// <summary>
        /// Maps a side index of the source cell to the first or last face, depending on which side
        /// GetAxysimmetricSide reports as the axis. For axis sides 0 and 2, side 3 is the first
        /// face and side 1 the last. For axis sides 1 and 3, side 0 is the first face and side 2
        /// the last. Any other pairing returns null, and a cell with no axis side throws
        /// ModelingException.
        /// </summary>
        internal AxisymmetricGridFace GetGridFace(int sideIndex){
            if(SourceCell.GetAxysimmetricSide(out var sideAxy)){
                if(sideAxy == 2){
                    if(sideIndex == 3)return Faces.First();
                    if(sideIndex == 1)return Faces.Last();
                }
                if(sideAxy == 1){
                    if(sideIndex == 0)return Faces.First();
                    if(sideIndex == 2)return Faces.Last();
                }
                if(sideAxy == 0){
                    if(sideIndex == 3)return Faces.First();
                    if(sideIndex == 1)return Faces.Last();
                }
                if(sideAxy == 3){
                    if(sideIndex == 0)return Faces.First();
                    if(sideIndex == 2)return Faces.Last();
                }
                return null;
            }else throw new ModelingException("This exception should not occur .. it means there is a grid for a cell which don't have an axis side");
        }
        /// <summary>
        /// Uses the same side mapping as GetGridFace but writes the given face into the first or
        /// last slot, and unmatched pairings change nothing. FacesPoints and Lines were filled in
        /// the constructor and are not rebuilt here. Calculate reads Faces, so it uses the new face
        /// when it runs afterwards.
        /// </summary>
        internal void SetGridFace(int sideIndex, AxisymmetricGridFace SideFace){
            if(SourceCell.GetAxysimmetricSide(out var sideAxy)){
                if(sideAxy == 2){
                    if(sideIndex == 3)Faces[0] = SideFace;
                    if(sideIndex == 1)Faces[Faces.Count - 1] = SideFace;
                }
                if(sideAxy == 1){
                    if(sideIndex == 0)Faces[0] = SideFace;
                    if(sideIndex == 2)Faces[Faces.Count - 1] = SideFace;
                }
                if(sideAxy == 0){
                    if(sideIndex == 3)Faces[0] = SideFace;
                    if(sideIndex == 1)Faces[Faces.Count - 1] = SideFace;
                }
                if(sideAxy == 3){
                    if(sideIndex == 0)Faces[0] = SideFace;
                    if(sideIndex == 2)Faces[Faces.Count - 1] = SideFace;
                }
            }else throw new ModelingException("This exception should not occur .. it means there is a grid for a cell which don't have an axis side");
        }
        /// <summary>
        /// Builds one layer per pair of neighbouring faces, giving Faces.Count - 1 layers. Quad j
        /// of the current face supplies the Above corners and quad j of the previous face the Under
        /// corners, so both faces must return their quads in the same count and order.
        /// </summary>
        public void Calculate(){
            HexahedronBlockLayers = new List<List<HexahedronCellElement>>(SourceCell.InnerGrid.ColumnsCount);

            for (int i = 1; i < Faces.Count; ++i){
                var curFace = Faces[i];
                var preFace = Faces[i-1];
                var quadsCur = curFace.GetQuadrilateralCells();
                var quadsPreCur = preFace.GetQuadrilateralCells();
                var hexes = new List<HexahedronCellElement>();
                for (int j = 0; j < quadsCur.Length; j++){
                    var undercell = quadsCur[j];
                    var abovecell = quadsPreCur[j];
                    hexes.Add(new HexahedronCellElement{
                        AboveTopLeft = undercell.TopLeft,
                        AboveTopRight = undercell.TopRight,
                        AboveBottomRight = undercell.BottomRight,
                        AboveBottomLeft = undercell.BottomLeft,
                        
                        UnderTopLeft = abovecell.TopLeft,
                        UnderTopRight = abovecell.TopRight,
                        UnderBottomRight = abovecell.BottomRight,
                        UnderBottomLeft = abovecell.BottomLeft
                    });
                }
                HexahedronBlockLayers.Add(hexes);
            }
            
        }
        /// <summary>
        /// Each read rebuilds the face's deduplicated point list. That list compares every point
        /// with all points already kept, so the cost grows with the square of the node count.
        /// </summary>
        public int FacePointsCount => Faces[0].PointsCount;
        [Browsable(false)]
        public bool RenderExtrudedLines { get; set; }
        [Browsable(false)]
        public bool RenderHalfFace { get; set; }
        [Browsable(false)]
        public bool RenderLastFace { get; set; }
        [Browsable(false)]
        public bool RenderFirstFace { get; set; }
        [Browsable(false)]
        public bool HideFaces { get; set; }
        
        /// <summary>
        /// Draws only each face's outer arc (UpperLine), one per face, in face order.
        /// </summary>
        public override void OpenGLRender(){
            var lines = GetUpperSurfaceLines();
            foreach (var line in lines) line.OpenGLRender();
        }

        public SpaceLineStrips[] GetUpperSurfaceLines(){
            var list = new List<SpaceLineStrips>(Faces.Count);
            foreach (var face in Faces){
                list.Add(face.UpperLine);
            }
            return list.ToArray();
        }
        /// <summary>
        /// A 2D grid for one column of the cell's inner grid, swept a quarter turn. Rows 0 to
        /// lower_rows_count form a lower × lower patch bounded by four lines: the column nodes, the
        /// same nodes turned 90°, and two mid lines laid along the chords from the row-lower node
        /// to its 45° turn and from there to its 90° turn. The remaining rows form an upper band of
        /// (2 × lower) × upper quads between the mid lines and an arc through the column's top
        /// node.
        /// </summary>
        public class AxisymmetricGridFace : Model, IGrid2D, IGrid{
            private readonly MorphedQuad QuadCell;
            /// <summary>
            /// lower_rows_count is ceil(LowerPercentage × RowsCount), and upper_rows_count takes
            /// the rest. For example, 10 rows at 0.6 give 6 and 4, and 7 rows give ceil(4.2) = 5
            /// and 2.
            /// </summary>
            private int upper_rows_count;
            private int lower_rows_count;
            private readonly Geometry.Line Line_6_a;
            private readonly Geometry.Line Line_6_b;
            private readonly SpaceLineStrips MidLine_a;
            private readonly SpaceLineStrips MidLine_b;
            private SpaceLineStrips ground_line_a;
            private SpaceLineStrips ground_line_b;
            /// <summary>
            /// One interior line per row j from 1 to lower - 1, each running from the column node
            /// of row j to MidLine_b[lower - j].
            /// </summary>
            private SpaceLineStrips[] LowerGridCalculatedLines;
            /// <summary>
            /// Cross lines that take point j of each calculated line, running from ground_line_b[j]
            /// to MidLine_a[j].
            /// </summary>
            private SpaceLineStrips[] LowerGridDeducedLines;
            private readonly SpaceLineStrips _UpperLine;
            /// <summary>
            /// There are 2 × lower + 1 radial lines from the joined mid lines out to _UpperLine.
            /// The deduced lines take one index across all of them.
            /// </summary>
            private SpaceLineStrips[] UpperGridCalculatedLines;
            private SpaceLineStrips[] UpperGridDeducedLines;
            private readonly int _Column;
            private int? SourceCellEdgeIndex;

            public MorphedQuadGrid cell_grid => QuadCell.InnerGrid;
            public SpaceLineStrips UpperLine => _UpperLine;

            #region Axis Point
            /// <summary>
            /// Every Revolve call in this face turns about this axis.
            /// </summary>
            private Axis axis = Axis.X_Axis;
            public readonly double LowerPercentage = 0.6;
            #endregion

            /// <summary>
            /// Builds lines in a fixed order, and each step reads only lines that already exist.
            /// The ground and mid lines come first, then the lower patch, which reads MidLine_b.
            /// The upper arc follows, then the upper band, which reads the mid lines and the arc.
            /// </summary>
            public AxisymmetricGridFace(MorphedQuad cell, double lowerPercentage, int column = 0){
                LowerPercentage = lowerPercentage;
                var f_1 = new Geometry.Line(cell[2][0].Center,cell[2][3].Center);
                _Column = column;
                QuadCell = cell;
                int RowsCount = cell_grid.RowsCount;
                // Needs lower_rows_count ≥ 1 and upper_rows_count ≥ 1. Otherwise the arrays sized
                // lower - 1 or upper - 1 get length -1, and the array creation throws
                // OverflowException.
                lower_rows_count = (int)Math.Ceiling(LowerPercentage * RowsCount);
                upper_rows_count = RowsCount - lower_rows_count;
                var FirstRow_6 = cell_grid.GetRelativeNodeLocation_XAxisLine(_Column, lower_rows_count);
                var the_angle = Math.PI / 2d;
                var first_half_angle = the_angle / 2d;
                // These are the 45° and 90° turns of the row-lower node. The chords between them
                // carry the two mid lines.
                GeneralVector second_point =axis.Revolve(FirstRow_6.Center, first_half_angle);
                GeneralVector third_point = axis.Revolve(FirstRow_6.Center, the_angle);
                Line_6_a = new Geometry.Line(FirstRow_6.Center, second_point);
                Line_6_b = new Geometry.Line(second_point, third_point);
                
                MidLine_a = new SpaceLineStrips();
                MidLine_b = new SpaceLineStrips();

                
                LowerGridCalculatedLines = new SpaceLineStrips[lower_rows_count - 1];
                LowerGridDeducedLines = new SpaceLineStrips[lower_rows_count - 1];
                
                {
                    // Both ground lines start with the same row-0 node instance, which is not
                    // turned, so they share that node.
                    var ground_point_0 = cell_grid.GetRelativeNodeLocation_XAxisLine(_Column, 0);
                    ground_line_a = new SpaceLineStrips();ground_line_a.AddPoint(ground_point_0);
                    ground_line_b = new SpaceLineStrips();ground_line_b.AddPoint(ground_point_0);
                    for (int i = 1; i <= lower_rows_count; ++i){
                        var ground_point_norm = cell_grid.GetRelativeNodeLocation_XAxisLine(_Column, i);
                        ground_line_a.AddPoint(ground_point_norm);
                        // ground_line_b holds rows 1 to lower, each turned 90°.
                        GeneralVector ground_point_rotate = axis.Revolve(ground_point_norm.Center, the_angle);
                        ground_line_b.AddPoint(new SpacePoint(ground_point_rotate));
                    }
                    var topLine_a = new Geometry.Line(FirstRow_6.Center,second_point);
                    var topLine_b = new Geometry.Line(second_point,third_point);
                    MidLine_a.AddPoint(FirstRow_6);
                    // Node i of MidLine_a sits at a fraction of the chord. The fraction is the
                    // straight distance from ground node 0 to ground node i, divided by
                    // ground_line_a.Length, so the mid line copies the ground spacing. For
                    // example, with equal steps on a straight column and lower = 3, the fractions
                    // are 1/3, 2/3 and 1.
                    for (int i = 1; i <= lower_rows_count;i++){
                        GeneralVector ground_key_point = ground_line_a[i].Center - ground_line_a[0].Center;
                        double partition = ground_key_point.Length / ground_line_a.Length;
                        MidLine_a.AddPoint(new SpacePoint(topLine_a.Execute(partition)));
                    }
                    // MidLine_b starts with the very instance that ends MidLine_a, so the two mid
                    // lines share their joint node.
                    MidLine_b.AddPoint(MidLine_a[lower_rows_count]);
                    for (int i = 1; i <= lower_rows_count; ++i){
                        // The spacing is mirrored: distances are measured back from ground node
                        // lower, so node i uses the gap between rows lower - i and lower.
                        GeneralVector ground_key_point = ground_line_a[lower_rows_count].Center - ground_line_a[lower_rows_count - i].Center;
                        double partition = ground_key_point.Length / ground_line_a.Length;
                        MidLine_b.AddPoint(new SpacePoint(topLine_b.Execute(partition)));
                    }
                    // Replaces the last turned ground node with the end instance of MidLine_b, so
                    // the patch corner is one shared object. GetGridPoints removes duplicates by
                    // reference, so this corner is counted once.
                    ground_line_b[lower_rows_count]=MidLine_b[lower_rows_count];
                }
                CalculateLowerPartGrid();
                
                _UpperLine = new SpaceLineStrips();
                var FirstNode_1 = cell_grid.GetRelativeNodeLocation_XAxisLine(_Column, RowsCount);
                _UpperLine.AddPoint(FirstNode_1);
                // The arc gets 2 × lower segments, one per node of the joined mid lines, so radial
                // line j can link mid node j to arc node j. For example, lower = 6 gives 12 steps
                // of π/24 (7.5°).
                int diff_angle_section = 2 * lower_rows_count;
                var quarter_angle = Math.PI / 2d;
                var diffAngle = quarter_angle / diff_angle_section;
                var currentAngle = diffAngle;
                for (int i = 1; i <= diff_angle_section; ++i){
                    GeneralVector high_line_point = axis.Revolve(FirstNode_1.Center,currentAngle);
                    _UpperLine.AddPoint(new SpacePoint(high_line_point));
                    currentAngle += diffAngle;
                }
                CalculateUpperPartGrid();
            }
            private void CalculateUpperPartGrid(){
                int ceiling_length = lower_rows_count * 2;
                UpperGridCalculatedLines = new SpaceLineStrips[ceiling_length+1];
                for (int i = 0; i <= ceiling_length; ++i){
                    var line = CalculateUpperGridLine(i);
                    UpperGridCalculatedLines[i] = line;
                }
                // One line per interior row of the upper band. Rows 0 and upper are the mid lines
                // and _UpperLine themselves.
                UpperGridDeducedLines = new SpaceLineStrips[upper_rows_count-1];
                for (int i = 1; i < upper_rows_count; ++i){
                    var line = DeduceUpperGridLine(i);
                    UpperGridDeducedLines[i - 1] = line;
                }
            }
            private SpaceLineStrips CalculateUpperGridLine(int j){
                SpacePoint TopRowPoint; 
                // Index j walks the joined mid lines: 0 to lower on MidLine_a, then lower + 1 to 2
                // × lower on MidLine_b. MidLine_b starts from its second node because MidLine_b[0]
                // is MidLine_a[lower].
                if(j > lower_rows_count){
                    TopRowPoint = MidLine_b[j - lower_rows_count];
                }else {
                    TopRowPoint = MidLine_a[j];
                    
                }
                SpacePoint CylRowPoint = _UpperLine[j];
                var line = new Geometry.Line(TopRowPoint.Center, CylRowPoint.Center);
                SpaceLineStrips newline = new SpaceLineStrips();
                newline.AddPoint(TopRowPoint);
                // Interior points are evenly spaced at t = i / upper. For example, upper = 4 gives
                // 0.25, 0.5 and 0.75. Both ends are existing instances, so neighbouring lines
                // share nodes.
                for (int i = 1; i < upper_rows_count; ++i){
                    var t = (double)i / upper_rows_count;
                    GeneralVector point = line.Execute(t);
                    newline.AddPoint(new SpacePoint(point));
                }
                newline.AddPoint(CylRowPoint);
                return newline;
            }
            private SpaceLineStrips DeduceUpperGridLine(int j){
                int ceiling_length = lower_rows_count * 2;
                SpaceLineStrips line = new SpaceLineStrips();
                for (int i = 0; i <= ceiling_length; ++i){
                    line.AddPoint(UpperGridCalculatedLines[i][j]);
                }
                return line;
            }
            private void CalculateLowerPartGrid(){
                // All calculated lines must exist before any deduced line reads index j from them.
                for (int i = 1; i < lower_rows_count; ++i){
                    var slines = CalculateLowerGridLine(i);
                    LowerGridCalculatedLines[i - 1] = slines;
                }
                for (int i = 1; i < lower_rows_count; ++i){
                    var slines = DeduceLowerGridLine(i);
                    LowerGridDeducedLines[i - 1] = slines;
                }
            }
            private SpaceLineStrips CalculateLowerGridLine(int j){
                if(j > lower_rows_count) throw new ModelingException("required point exceeds the 60% region");
                // p1 is a fresh lookup of row j's node. The stored ground_line_a[j] instance
                // becomes the first point, so the node stays shared with the ground line.
                GeneralVector p1 = cell_grid.GetRelativeNodeLocation_XAxisLine(_Column, j).Center;
                GeneralVector p2 = MidLine_b[lower_rows_count - j].Center;
                var _Line = new Geometry.Line(p1,p2);
                SpaceLineStrips newline = new SpaceLineStrips();
                newline.AddPoint(ground_line_a[j]);
                // Interior points reuse the ground spacing fractions, so each line has lower + 1
                // points, the same as the ground and mid lines.
                for (int i = 1; i < lower_rows_count; ++i){
                    GeneralVector ground_key_point = ground_line_a[i].Center - ground_line_a[0].Center;
                    double partition = ground_key_point.Length / ground_line_a.Length;
                    newline.AddPoint(new SpacePoint(_Line.Execute(partition)));
                }
                newline.AddPoint(MidLine_b[lower_rows_count - j]);
                return newline;
            }
            private SpaceLineStrips DeduceLowerGridLine(int j){
                if(j > lower_rows_count) throw new ModelingException("required point exceeds the 60% region");
                SpaceLineStrips newline = new SpaceLineStrips();
                newline.AddPoint(ground_line_b[j]);
                // Takes point j from each calculated line in order, crossing the patch between
                // ground_line_b[j] and MidLine_a[j].
                for (int i = 0; i < lower_rows_count - 1; ++i){
                    newline.AddPoint(LowerGridCalculatedLines[i][j]);
                }
                newline.AddPoint(MidLine_a[j]);
                return newline;
            }
            /// <summary>
            /// Counts the distinct nodes returned by GetGridPoints, so nodes shared between lines
            /// are counted once.
            /// </summary>
            public int PointsCount => GetGridPoints().Length; 

            public override void OpenGLRender(){
                MidLine_a.OpenGLRender();
                MidLine_b.OpenGLRender();
                ground_line_a.OpenGLRender();
                foreach (var line in  LowerGridCalculatedLines) line.OpenGLRender();
                ground_line_b.OpenGLRender();
                foreach (var line in  LowerGridDeducedLines) line.OpenGLRender();
                _UpperLine.OpenGLRender();
                foreach (var line in  UpperGridCalculatedLines) line.OpenGLRender();
                foreach (var line in  UpperGridDeducedLines) line.OpenGLRender();
            }

            /// <summary>
            /// For the lower block, the lines are ordered ground_line_b, the calculated lines, then
            /// MidLine_a, each with lower + 1 points, which gives lower × lower quads. Each quad
            /// uses points j - 1 and j of two neighbouring lines. The upper block is built the same
            /// way from neighbouring radial lines and gives 2 × lower × upper quads. For example,
            /// 10 rows at 0.6 give 36 + 48 = 84 quads.
            /// </summary>
            public QuadrilateralCellElement[] GetQuadrilateralCells(){
                var quads  = new List<QuadrilateralCellElement>();
                var newlines = new List<SpaceLineStrips>();
                { //lower
                    newlines.Add(ground_line_b);
                    newlines.AddRange(LowerGridCalculatedLines);
                    newlines.Add(MidLine_a);
                    for (int i = 1; i < newlines.Count; ++i){
                        for (int j = 1; j < newlines[i].PointsCount; ++j){
                            SpacePoint up = newlines[i - 1][j];
                            SpacePoint down = newlines[i][j];
                            SpacePoint left = newlines[i][j - 1];
                            SpacePoint right = newlines[i - 1][j - 1];
                            var cell = QuadrilateralCellElement.GetOrCreate(left, right, up, down);
                            quads.Add(cell);
                        }
                    }
                }
                { //upper
                    for (int i = 1; i < UpperGridCalculatedLines.Length; ++i){
                        for (int j = 1; j < UpperGridCalculatedLines[i].PointsCount; ++j){
                            SpacePoint up = UpperGridCalculatedLines[i - 1][j];
                            SpacePoint down = UpperGridCalculatedLines[i][j];
                            SpacePoint left = UpperGridCalculatedLines[i][j - 1];
                            SpacePoint right = UpperGridCalculatedLines[i - 1][j - 1];
                            var cell =QuadrilateralCellElement.GetOrCreate(up, right, left, down);
                            quads.Add(cell);
                        }
                    }   
                }
                return quads.ToArray();
            }

            public QuadrilateralGrid Grid(){
                return new QuadrilateralGrid( GetQuadrilateralCells() );
            }

            /// <summary>
            /// Each call collects the cells again and builds a new QuadrilateralGrid from them.
            /// </summary>
            public FaceInformation[] FacesInformation() => Grid().FacesInformation();

            /// <summary>
            /// This grid does not provide outer points, so every call throws.
            /// </summary>
            public SpacePoint[] GetOuterPoints()
            {
                throw new NotSupportedException();
            }

            /// <summary>
            /// Collects nodes from ground_line_b, the lower calculated lines, MidLine_a and the
            /// upper radial lines, keeping each instance at its first appearance. Two instances
            /// with equal coordinates are both kept. Node order follows line order, and both
            /// NodesInformation and the outer grid's cross-face polylines depend on it.
            /// </summary>
            public SpacePoint[] GetGridPoints(){
                List<SpacePoint> points = new List<SpacePoint>(LowerGridCalculatedLines.Sum(x => x.PointsCount) + UpperGridCalculatedLines.Sum(x => x.PointsCount));
                var lines = new List<SpaceLineStrips>{ ground_line_b };
                lines.AddRange(LowerGridCalculatedLines);
                lines.Add(MidLine_a);
                lines.AddRange(UpperGridCalculatedLines);
                foreach (var line in lines){
                    foreach (var point in line.Points){
                        if (!points.Any(x => ReferenceEquals(x, point))) points.Add(point);
                    }
                }
                return points.ToArray();
            }

            public int CeilingRowsCount => lower_rows_count * 2;
            /// <summary>
            /// Indices start at 1 and follow GetGridPoints order.
            /// </summary>
            public NodeInformation[] NodesInformation(){
                var points = GetGridPoints();
                List<NodeInformation> nodes = new List<NodeInformation>(points.Length);
                for (int i = 0; i < points.Length; ++i)
                    nodes.Add(new NodeInformation { Index = i + 1, x = points[i].Center.X, y = points[i].Center.Y, z = points[i].Center.Z });
                return nodes.ToArray();
            }
        }
    }
}
