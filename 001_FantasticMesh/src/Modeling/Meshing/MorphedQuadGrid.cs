using Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using OpenTK.Graphics.OpenGL;
using System.Drawing;
using SymbolicAlgebra;
using FantasticMesh.Modeling.Meshing.Elements;
using Edge = System.Tuple<short, short>;
using System.Xml.Linq;

namespace FantasticMesh.Modeling.Meshing
{
    /// <summary>
    /// This class is representing <see cref="GeneralVector"/> array that are sorted in 
    /// 2D grid , where the outer most vectors are giving the shape of the object..
    /// It is similar to the matrix that is used to give a shape of given 2D surface,
    /// but in this case, each cell is represented by 4 points, and you can neglect the interior points and 
    /// work with the outer points only, by using the <see cref="QuadrilateralCellElement"/>.
    /// </summary>
    public sealed class MorphedQuadGrid : Model , IEnumerable<Quadrilateral>, IEnumerable<GeneralVector>, IGrid2D, IGrid
    {
        /// <summary>
        /// This is the cell that represent the boundary of the grid.
        /// The <see cref="MorphedQuadGrid"/> class is used to represent the area of quadrilateral function, said cell.
        /// The <see cref="MorphedQuadGrid"/> sometimes called the inner grid to the cell, it is used to carry all the inner grid points.
        /// </summary>
        private readonly MorphedQuad GridQuadCell;

        /// <summary>
        /// This is the <see cref="_Cells_M_Count"/> of the grid, it is the number of cells on M direction.
        /// </summary>
        int _Cells_M_Count;

        /// <summary>
        /// This is the <see cref="_Cells_N_Count"/> of the grid, it is the number of cells on N direction.
        /// </summary>
        int _Cells_N_Count;

        /// <summary>
        /// Rows follow the M count: each column strip holds M+1 points, so there are M+1 row strips
        /// but M rows of cells.
        /// </summary>
        public int RowsCount { get { return _Cells_M_Count; } }

        /// <summary>
        /// Columns follow the N count: there are N+1 column strips and N columns of cells.
        /// </summary>
        public int ColumnsCount { get { return _Cells_N_Count; } }

        /// <summary>
        /// This is the count of cells on M direction .. The other side will be defined accordingly.
        /// </summary>
        public int Cells_M_Count { get { return _Cells_M_Count; }
            // A new M count is taken only when neither side 1 nor side 3 has a fixed side line,
            // because such a line already sets M as its point count minus one; otherwise the
            // assignment is dropped without notice. An accepted value runs a top-level
            // M_Mesh_Changed, which rebuilds this grid and passes the change to neighbours across
            // sides 1 and 3.
            set
            {
                if (GridQuadCell.SideLines[1]== null && GridQuadCell.SideLines[3] == null)
                {
                    _Cells_M_Count = value;
                    M_Mesh_Changed(false, false);
                }
            }
        }

        /// <summary>
        /// This is the count of cells on N direction .. The other side will be defined accordingly.
        /// </summary>
        public int Cells_N_Count { get { return _Cells_N_Count; }
            // Mirror of the M setter: N is set by side lines on sides 0 and 2, so the value is
            // taken only when both are absent, and it then runs a top-level N_Mesh_Changed.
            set
            {
                if (GridQuadCell.SideLines[0] == null && GridQuadCell.SideLines[2] == null)
                {
                    _Cells_N_Count = value;
                    N_Mesh_Changed(false, false);
                }
            } }

        /// <summary>
        /// Sometimes the curves are altered, in some cases,, these curves are the one to used when rendering
        /// </summary>
        List<Curve> OriginalCurves;
        /// <summary>
        /// This list and the next hold, per row index 0 to M, the extra curves returned through the
        /// out parameters of AdjustedCurveBetweenFirstAndThirdCurves; OpenGLRender wraps them, with
        /// OriginalCurves, into the green and blue debug curves.
        /// </summary>
        List<Curve> ModifiedTerminalCurves;
        List<Curve> EnhancedCurves;
        /// <summary>
        /// These are the selected curves, that are represented the morphed curves 
        /// </summary>
        List<Curve> SelectedCurves;

        /// <summary>
        /// These are the lines that are going along the columns (M)
        /// </summary>
        List<SpaceLineStrips> _Column_Lines;

        /// <summary>
        /// These are the rows (P) lines .. they make a mesh together with the columns lines
        /// </summary>
        List<SpaceLineStrips> P_Lines;

        /// <summary>
        /// Optional side definitions, each a curve plus its division points, set only by the side
        /// constructor. Their point arrays decide N or M in GridWithEdgesAwareness and replace this
        /// grid's edge nodes in CalculcateMesh, where they take priority over the cell's own side
        /// lines.
        /// </summary>
        private readonly Tuple<SpaceBezierCurve, SpacePoint[]> _Side0;
        private readonly Tuple<SpaceBezierCurve, SpacePoint[]> _Side1;
        private readonly Tuple<SpaceBezierCurve, SpacePoint[]> _Side2;
        private readonly Tuple<SpaceBezierCurve, SpacePoint[]> _Side3;

        /// <summary>
        /// Per-step area cache for N_Stretch, filled on its first call and reused until
        /// CalculateMeshCurves or ReCalculateMeshCurves sets it back to null; M_Step_Areas plays
        /// the same role for M_Stretch.
        /// </summary>
        List<double> N_Step_Areas;

        List<double> M_Step_Areas;


        /// <summary>
        /// Set for the length of a top-level M_Mesh_Changed on this grid; a nested call that
        /// reaches this same grid with an exclude flag while it is set raises Break_Running_M_Calcs
        /// and returns at once, and the outer call then skips its side 1 propagation. The N pair
        /// below works the same way for N_Mesh_Changed.
        /// </summary>
        bool Running_M_Calcs;
        bool Break_Running_M_Calcs;

        bool Running_N_Calcs;
        bool Break_Running_N_Calcs;

        /// <summary>
        /// These are the Cell that describe the grid.
        /// </summary>
        List<Quadrilateral> _Cells;

        /// <summary>
        /// Getting the grid column lines.
        /// </summary>
        public IList<SpaceLineStrips> ColumnLineStrips { get { return _Column_Lines; } }

        /// <summary>
        /// Preparing the grid as m X n grid ... where the stretching relations are taken account.
        /// </summary>
        /// <param name="quadCell"><see cref="MorphedQuad"/> cell that has the boundary </param>
        /// <param name="cells_m_n_count">The number of cells on both M and N</param>
        public MorphedQuadGrid(MorphedQuad quadCell, int cells_m_n_count)
        {
            // Both directions get the same count, and the mesh is computed immediately from the
            // cell's sides.
            GridQuadCell = quadCell;
            _Cells_M_Count = cells_m_n_count;
            _Cells_N_Count = cells_m_n_count;
            SurfaceMaterial = Materials.Jade;
            CalculcateMesh();
        }

        /// <summary>
        /// This Cell is not Calculated grid .. it is just the cell to be set if it is a free gridding cell
        /// </summary>
        /// <param name="quadCell"></param>
        public MorphedQuadGrid(MorphedQuad quadCell)
        {
            // No points are built here: the counts stay at zero and the strip lists stay null, so
            // grid queries, rendering and Translate need a later mesh build first.
            GridQuadCell = quadCell;
            SurfaceMaterial = Materials.Jade;
        }

        /// <summary>
        /// Restores a grid from stored column strips under a given Id; positions are not
        /// recomputed, only the row strips are rebuilt from the supplied point objects, so every
        /// strip in columnStrips must hold at least m+1 points.
        /// </summary>
        public MorphedQuadGrid(Guid id, MorphedQuad quadCell, List<SpaceLineStrips> columnStrips, int m , int n) : base(id)
        {
            GridQuadCell = quadCell;
            _Cells_M_Count = m;
            _Cells_N_Count = n;
            SurfaceMaterial = Materials.Jade;
            _Column_Lines = columnStrips;
            MakeP_Lines();
        }

        /// <summary>
        /// This constructor is used when no lines are defined in the grid object. This mean that the sides are entered as a part
        /// of the grid , so , when such sides are null, it means that the whole grid is to be internally gridded.
        /// </summary>
        public MorphedQuadGrid(MorphedQuad quadCell, Tuple<SpaceBezierCurve, SpacePoint[]> side0,
            Tuple<SpaceBezierCurve, SpacePoint[]> side1,
            Tuple<SpaceBezierCurve, SpacePoint[]> side2,
            Tuple<SpaceBezierCurve, SpacePoint[]> side3)
        {
            GridQuadCell = quadCell;
            // At least one side must be given, and opposite sides that are both given must have
            // the same number of points, since each point on one is paired with a point on the
            // other.
            if (side0 == null && side1 == null && side2 == null && side3 == null) throw new ModelingException("You must feed one side at least .. or use the other constructors");
            if (side0 != null && side2 != null)
            {
                if (!(side0.Item2.Length == side2.Item2.Length))
                    throw new ModelingException("["+GridQuadCell.Name+"] Sides 0 and 2 should be equal in divisions .. it means that your whole gridding is not continous");
            }
            if (side1 != null && side3 != null)
            {
                if (!(side1.Item2.Length == side3.Item2.Length))
                    throw new ModelingException("[" + GridQuadCell.Name + "] Sides 1 and 3 should be equal in divisions .. it means that your whole gridding is not continous");
            }
            // Counts stay zero here and are derived later by GridWithEdgesAwareness.
            _Cells_M_Count = 0;
            _Cells_N_Count = 0;

            SurfaceMaterial = Materials.Jade;
            _Side0 = side0;
            _Side1 = side1;
            _Side2 = side2;
            _Side3 = side3;
            
        }

        /// <summary>
        /// Derives the counts in passes that each override the last: the requested m and n, then
        /// the point counts of the constructor sides, then the cell's own side lines, where a side
        /// with k points gives k-1 cells. Sides 0 and 2 set N, sides 1 and 3 set M. With n = 4, m =
        /// 4, _Side0 of 7 points and nothing on sides 1 and 3, N becomes 6 and M stays 4; had m
        /// been 0, M would copy N and become 6.
        /// </summary>
        public void GridWithEdgesAwareness(int m, int n)
        {
            _Cells_M_Count = m;
            _Cells_N_Count = n;

            if (_Side0 != null) _Cells_N_Count = (_Side0.Item2.Length - 1);
            else if (_Side2 != null) _Cells_N_Count = (_Side2.Item2.Length - 1);

            if (_Side1 != null) _Cells_M_Count = (_Side1.Item2.Length - 1);
            else if (_Side3 != null) _Cells_M_Count = (_Side3.Item2.Length - 1);

            // A direction still at zero borrows the other count, so a square grid results when
            // only one direction is known.
            if (_Cells_M_Count == 0) _Cells_M_Count = _Cells_N_Count;
            if (_Cells_N_Count == 0) _Cells_N_Count = _Cells_M_Count;

            // Both counts are zero here only when neither the arguments nor any side supplied a
            // nonzero count, for instance m and n passed as 0 with no sides.
            if (_Cells_M_Count == 0 && _Cells_N_Count == 0) throw new ModelingException("M x N  are 0 x 0 .. there is something wrong here");

            // Opposite fixed side lines must agree in point count because the straight-line path
            // pairs point j of side 0 with a point of side 2 for every column j.
            if (GridQuadCell.SideLines[0] != null && GridQuadCell.SideLines[2] != null)
            {
                if (!(GridQuadCell.SideLines[0].PointsCount == GridQuadCell.SideLines[2].PointsCount))
                {
                    throw new GeometryException("Line strip at edge 0 points count is not the same cout of edge 2 .. grid cannot be created");
                }
            }

            if (GridQuadCell.SideLines[1] != null && GridQuadCell.SideLines[3] != null)
            {
                if (!(GridQuadCell.SideLines[1].PointsCount == GridQuadCell.SideLines[3].PointsCount))
                {
                    throw new GeometryException("Line strip at edge 1 points count is not the same cout of edge 3 .. grid cannot be created");
                }
            }
            // The cell's side lines decide last, so a fixed side line overrides a count taken from
            // a constructor side.
            if (GridQuadCell.SideLines[0] != null) _Cells_N_Count = (GridQuadCell.SideLines[0].PointsCount - 1); 
            else if (GridQuadCell.SideLines[2] != null) _Cells_N_Count = (GridQuadCell.SideLines[2].PointsCount - 1); 

            if (GridQuadCell.SideLines[1] != null) _Cells_M_Count = (GridQuadCell.SideLines[1].PointsCount - 1); 
            else if (GridQuadCell.SideLines[3] != null) _Cells_M_Count = (GridQuadCell.SideLines[3].PointsCount -1); 
            CalculcateMesh();



        }

        /// <summary>
        /// Overwrites the two end points of the first or last column strip with control points 0
        /// and 3 of the cell's side 3 or side 1 curve, choosing which end gets which from the
        /// cell's connection flags. The flags are tested in sequence, so if several hold, the last
        /// one tested decides the result.
        /// </summary>
        private void ReplaceGridPointsWithCellControlPoints()
        {
            // Bottom curve 
            if (GridQuadCell.C3F0F)
            {
                _Column_Lines[0][0] = GridQuadCell[3][0];
                _Column_Lines[0][_Column_Lines[0].PointsCount - 1] = GridQuadCell[3][3]; 
            }
            if (GridQuadCell.C3L0F)
            {
                // The flag variant with F and L swapped assigns the same two control points in the
                // opposite order, so the strip runs the other way between them.
                _Column_Lines[0][0] = GridQuadCell[3][3];
                _Column_Lines[0][_Column_Lines[0].PointsCount - 1] = GridQuadCell[3][0];
            }

            if (GridQuadCell.C3F0L)
            {
                _Column_Lines[_Column_Lines.Count-1][0] = GridQuadCell[3][0];
                _Column_Lines[_Column_Lines.Count-1][_Column_Lines[_Column_Lines.Count-1].PointsCount - 1] = GridQuadCell[3][3];
            }
            if (GridQuadCell.C3L0L)
            {
                _Column_Lines[_Column_Lines.Count - 1][0] = GridQuadCell[3][3];
                _Column_Lines[_Column_Lines.Count - 1][_Column_Lines[_Column_Lines.Count - 1].PointsCount - 1] = GridQuadCell[3][0];
            }

            if (GridQuadCell.C0L1F)
            {
                _Column_Lines[_Column_Lines.Count - 1][0] = GridQuadCell[1][0];
                _Column_Lines[_Column_Lines.Count - 1][_Column_Lines[_Column_Lines.Count - 1].PointsCount - 1] = GridQuadCell[1][3];
            }
            if (GridQuadCell.C0L1L)
            {
                _Column_Lines[_Column_Lines.Count - 1][0] = GridQuadCell[1][3];
                _Column_Lines[_Column_Lines.Count - 1][_Column_Lines[_Column_Lines.Count - 1].PointsCount - 1] = GridQuadCell[1][0];
            }

            if (GridQuadCell.C0F1L)
            {
                _Column_Lines[0][0] = GridQuadCell[1][3];
                _Column_Lines[0][_Column_Lines[0].PointsCount - 1] = GridQuadCell[1][0];
            }
            if (GridQuadCell.C0F1F)
            {
                _Column_Lines[0][0] = GridQuadCell[1][0];
                _Column_Lines[0][_Column_Lines[0].PointsCount - 1] = GridQuadCell[1][3];
            }
        }

        /// <summary>
        /// Maps a step to a fraction from the gap between the cell's stretching N curve and its
        /// side 2 curve. On the first call it samples both at t = dx, 2dx, ... with dx = 1/N,
        /// stores each gap length times dx as a strip area, and returns the share of the total held
        /// by samples whose t does not exceed step*dx. Later calls sum the first step cached areas.
        /// With areas 1, 1, 2 and 4 (N = 4), step 2 gives 2/8 = 0.25 and step 4 gives 1.
        /// </summary>
        public double N_Stretch(int step)
        {
            if (N_Step_Areas != null)
            {
                // Step 0 is the start of the range, so the cached branch returns 0 without
                // summing.
                if (step == 0) return 0;
                double value = 0;
                for (int i = 0; i < step; i++)
                {
                    value += N_Step_Areas[i];
                }
                return value / N_Step_Areas.Sum();
            }
            // The cache reflects the N in force on this first call and is kept until a curve
            // rebuild resets it.
            N_Step_Areas = new List<double>(_Cells_N_Count);

            Curve originalCurve = GridQuadCell[2].GetCurve();

            double dx = (1.0 / _Cells_N_Count);
            double delta = step * dx;
            double v1 = 0; double v2 = 0;
            double t = dx;
            for (int i = 0; i < _Cells_N_Count; i++)
            {
                var g = GridQuadCell.Stretching_N_Curve.Execute(t);
                var o = originalCurve.Execute(t);
                // gi is the straight distance between the two curves at the same parameter t.
                var gi = (g - o).CartesianLength;
                if (t <= delta)
                {
                    v1 += (gi * dx);
                }
                v2 += (gi * dx);
                N_Step_Areas.Add(gi*dx);
                t = t + dx;
            }
            return v1 / v2;
        }

        /// <summary>
        /// Same area-fraction scheme as N_Stretch, measured between the stretching M curve and the
        /// cell's side 1 curve with dx = 1/M, and cached in M_Step_Areas.
        /// </summary>
        public double M_Stretch(int step)
        {
            if (M_Step_Areas != null)
            {
                if (step == 0) return 0;
                double value = 0;
                for (int i = 0; i < step; i++)
                {
                    value += M_Step_Areas[i];
                }
                return value / M_Step_Areas.Sum();
            }
            M_Step_Areas = new List<double>(_Cells_M_Count);

            Curve originalCurve = GridQuadCell[1].GetCurve();

            double dx = (1.0 / _Cells_M_Count);
            double delta = step * dx;
            double v1 = 0; double v2 = 0;
            double t = dx;
            for (int i = 0; i < _Cells_M_Count; i++)
            {
                var g = GridQuadCell.Stretching_M_Curve.Execute(t);
                var o = originalCurve.Execute(t);
                var gi = (g - o).CartesianLength;
                if (t <= delta)
                {
                    v1 += (gi * dx);
                }
                v2 += (gi * dx);
                M_Step_Areas.Add(gi * dx);
                t = t + dx;
            }
            return v1 / v2;
        }


        /// <summary>
        /// Equal spacing: step over M, so with M = 4 step 1 gives 0.25 and step M gives 1. The
        /// geometric stretches fall back to this when their factor is 0 or 1.
        /// </summary>
        private double UniformStretchM(int step)
        {
            return (double)step / (double)_Cells_M_Count;
        }
        /// <summary>
        /// Fixed-strength hyperbolic tangent spacing: 1 + tanh(1.5(s/M - 1))/tanh(1.5) maps s = 0
        /// to 0, s = M to 1 and s = M/2 to about 0.30, so nodes crowd toward the start of the
        /// range.
        /// </summary>
        private double VinokurStepM(double step)
        {
            double t = (Math.Tanh((1.5) * ((step / _Cells_M_Count) - 1)) / Math.Tanh(1.5));
            return 1 + t;
        }
        /// <summary>
        /// Uses the cell's MFactor as strength b = |MFactor| on the uniform fraction u: a positive
        /// factor gives 1 + tanh(b(u-1))/tanh(b), a negative one gives 1 + sinh(b(u-1))/sinh(b),
        /// and zero returns u unchanged. Both forms keep the ends at 0 and 1. With b = 2 and u =
        /// 0.5 the tanh form gives about 0.21, crowding nodes toward the start, while the sinh form
        /// gives about 0.68, crowding them toward the end.
        /// </summary>
        private double EnhancedVinokurStepM(int step)
        {
            double MFactor = GridQuadCell.MFactor;
            double val = UniformStretchM(step);
            if (MFactor == 0) return val;
            double b = Math.Abs(MFactor);
            double c;
            if (MFactor < 0)
            {
                 c = Math.Sinh(b * (val-1)) / Math.Sinh(b);
            }
            else
            {
                 c = Math.Tanh(b * (val-1)) / Math.Tanh(b);
            }
            var d = 1 + c;
            return d;

        }
        /// <summary>
        /// N counterpart of EnhancedVinokurStepM, driven by the cell's NFactor and the uniform N
        /// fraction.
        /// </summary>
        private double EnhancedVinokurStepN(int step)
        {
            double NFactor = GridQuadCell.NFactor;
            double val = UniformStretchN(step);
            if (NFactor == 0) return val;
            double b = Math.Abs(NFactor);
            double c;
            if (NFactor < 0)
            {
                c = Math.Sinh(b * (val - 1)) / Math.Sinh(b);
            }
            else
            {
                c = Math.Tanh(b * (val - 1)) / Math.Tanh(b);
            }
            var d = 1 + c;
            return d;

        }
        /// <summary>
        /// N counterpart of VinokurStepM, with the same fixed strength 1.5 and s divided by N.
        /// </summary>
        private double VinokurStepN(double step)
        {
            double t = (Math.Tanh((1.5) * ((step / _Cells_N_Count) - 1)) / Math.Tanh(1.5));
            return 1 + t;
        }
        /// <summary>
        /// Equal spacing in N: step over N.
        /// </summary>
        private double UniformStretchN(int step)
        {
            return (double)step / (double)_Cells_N_Count;
        }

        /// <summary>
        /// Treats MFactor as the ratio Q of a geometric series of M cell widths whose first term a
        /// = (1-Q)/(1-Q^M) makes the widths add up to 1, and returns the sum of the first step
        /// widths. With M = 3 and Q = 2, a = 1/7 and steps 0 to 3 give 0, 1/7, 3/7 and 1, so each
        /// cell is twice as wide as the one before; Q between 0 and 1 shrinks them instead. Q of 0
        /// or 1 uses equal spacing, which also keeps 1 - Q out of a division by zero.
        /// </summary>
        public double GeometricStretchM(int step)
        {
            int n = _Cells_M_Count;
            double Q = GridQuadCell.MFactor;
            if (Q == 1 || Q == 0) return UniformStretchM(step);

            double a = 1 / ((1.0 - System.Math.Pow(Q, n)) / (1.0 - Q));
            double value = 0.0;
            for (int i = 0; i < step; i++)
            {
                value += a * Math.Pow(Q, i);
            }
            return value / 1.0;
        }

        /// <summary>
        /// Same geometric series as GeometricStretchM, with NFactor as the ratio over N cells.
        /// </summary>
        public double GeometricStretchN(int step)
        {
            int n = _Cells_N_Count;
            double Q = GridQuadCell.NFactor;
            if (Q == 1 || Q == 0) return UniformStretchN(step);

            double a = 1 / ((1.0 - System.Math.Pow(Q, n)) / (1.0 - Q));
            double value = 0.0;
            for (int i = 0; i < step; i++)
            {
                value += a * Math.Pow(Q, i);
            }
            return value / 1.0;
        }

        /// <summary>
        /// Symmetric two-part grading: the first M/2 cells (integer division) follow ratio Q and
        /// the rest follow 1/Q, each part normalised to 1 on its own, and the running sum is halved
        /// so the whole range runs 0 to 1. With M = 4 and Q = 2, a1 = 1/3 and a2 = 2/3, and steps 0
        /// to 4 give 0, 1/6, 1/2, 5/6 and 1, so cells grow toward the middle and shrink again. With
        /// M = 5 the parts have 2 and 3 cells and step 2 still lands on 0.5.
        /// </summary>
        public double GeometricDoubleStretchM(int step)
        {
            int centralStep = _Cells_M_Count / 2;
            int notCentralStep = _Cells_M_Count - centralStep;

            double Q = GridQuadCell.MFactor;

            // With M below 2 the first part would be empty, so this case, like Q of 0 or 1, uses
            // equal spacing.
            if (Q == 1 || Q == 0 || centralStep == 0) return UniformStretchM(step);

            double q1 = Q;
            double q2 = 1 / Q;


            double a1 = 1 / ((1.0 - System.Math.Pow(q1, centralStep)) / (1.0 - q1));
            double a2 = 1 / ((1.0 - System.Math.Pow(q2, notCentralStep)) / (1.0 - q2));

            double value = 0.0;
            double value2 = 0.0;
            // Counts the steps taken inside the second part so its series restarts at exponent 0
            // after the split.
            int vv = 0;
            for (int i = 0; i < step; i++)
            {
                if (i < centralStep)
                {
                    value += a1 * Math.Pow(q1, i);
                }
                else
                {
                    value2 += a2 * Math.Pow(q2, vv);
                    vv++;
                }
            }
            return ((value + value2) / 2.0);
        }
        /// <summary>
        /// N counterpart of GeometricDoubleStretchM, using NFactor and N/2 as the split.
        /// </summary>
        public double GeometricDoubleStretchN(int step)
        {
            int centralStep = _Cells_N_Count / 2;
            int notCentralStep = _Cells_N_Count - centralStep;

            double Q = GridQuadCell.NFactor;

            if (Q == 1 || Q == 0 || centralStep == 0) return UniformStretchN(step);

            double q1 = Q;
            double q2 = 1 / Q;


            double a1 = 1 / ((1.0 - System.Math.Pow(q1, centralStep)) / (1.0 - q1));
            double a2 = 1 / ((1.0 - System.Math.Pow(q2, notCentralStep)) / (1.0 - q2));

            double value = 0.0;
            double value2 = 0.0;
            int vv = 0;
            for (int i = 0; i < step; i++)
            {
                if (i < centralStep)
                {
                    value += a1 * Math.Pow(q1, i);
                }
                else
                {
                    value2 += a2 * Math.Pow(q2, vv);
                    vv++;
                }
            }
            return ((value + value2) / 2.0);
        }

        /// <summary>
        /// Rebuilds the grid with new point objects along the morphed-curve path. For each row
        /// index i from 0 to M it stretches i into a parameter, asks the cell for a curve between
        /// its first and third side curves at that parameter, ties the curve's entries 0 and 3 to
        /// any fixed side lines on sides 3 and 1, and keeps the curve with its three variants. Each
        /// column j then evaluates every row curve at the stretched N parameter for j, so
        /// _Column_Lines[j][i] comes from row curve i. Row strips are not built here.
        /// </summary>
        public void CalculateMeshCurves()
        {
            // Clearing the area caches makes N_Stretch and M_Stretch resample with the current
            // counts.
            N_Step_Areas = null;

            M_Step_Areas = null;

            OriginalCurves = new List<Curve>(_Cells_M_Count + 1);
            ModifiedTerminalCurves = new List<Curve>(_Cells_M_Count + 1);
            EnhancedCurves = new List<Curve>(_Cells_M_Count + 1);
            SelectedCurves = new List<Curve>(_Cells_M_Count + 1);
            // Nulling the debug curve lists makes the next OpenGLRender rebuild them from the new
            // curves.
            OH_Curves = null;
            MT_Curves = null;
            EM_Curves = null;


            for (int i = 0; i <= _Cells_M_Count; i++)
            {
                double step_value = 0;
                // Row i takes its parameter from the double or single geometric stretch, as the
                // cell's M_DoubleStretching switch selects.
                if (GridQuadCell.M_DoubleStretching)
                    step_value = GeometricDoubleStretchM(i);
                else
                    step_value = GeometricStretchM(i);
                Curve OCurve, TCurve, ECurve;
                Curve curve = GridQuadCell.AdjustedCurveBetweenFirstAndThirdCurves(step_value, out OCurve, out TCurve, out ECurve);

                // When side 1 has a fixed line, entry 3 of each row curve is replaced by that
                // line's point i, counted from the far end of the line when any of the listed
                // flags is set.
                if (GridQuadCell.SideLines[1] != null)
                {
                    if (GridQuadCell.C0L1L | GridQuadCell.C0F1L | GridQuadCell.C2F1F | GridQuadCell.C2L1F)
                    {
                        curve[3] = GridQuadCell.SideLines[1][GridQuadCell.SideLines[1].PointsCount - i - 1].Center;
                    }
                    else
                    {
                        curve[3] = GridQuadCell.SideLines[1][i].Center;
                    }
                }

                // The same for side 3, which supplies entry 0 of each row curve.
                if (GridQuadCell.SideLines[3] != null)
                {
                    if (GridQuadCell.C3L0F | GridQuadCell.C3L0L | GridQuadCell.C2F3F | GridQuadCell.C2L3F)
                    {
                        curve[0] = GridQuadCell.SideLines[3][GridQuadCell.SideLines[3].PointsCount - i - 1].Center;
                    }
                    else
                    {
                        curve[0] = GridQuadCell.SideLines[3][i].Center;
                    }
                }

                SelectedCurves.Add(curve);
                OriginalCurves.Add(OCurve);
                ModifiedTerminalCurves.Add(TCurve);
                EnhancedCurves.Add(ECurve);
            }

            // In straight mode the row curves are still computed and kept for the debug drawing,
            // but the points come from CalculateColumnLinesWithoutMorphing.
            if (UseStraightColumnLines)
            {
                CalculateColumnLinesWithoutMorphing();
                return;
            }

            _Column_Lines = new List<SpaceLineStrips>(_Cells_N_Count + 1);
            for (int j = 0; j <= _Cells_N_Count; j++)
            {
                SpaceLineStrips strips = new SpaceLineStrips();
                foreach (var selCurve in SelectedCurves)
                {
                    // The parameter depends only on j, so every point of column j sits at the same
                    // parameter on its own row curve.
                    double step_value = 0;
                    if (GridQuadCell.N_DoubleStretching)
                        step_value = GeometricDoubleStretchN(j);
                    else
                        step_value = GeometricStretchN(j);
                    GeneralVector point = selCurve.Execute(step_value);
                    SpacePoint newPoint = new SpacePoint(point);
                    strips.AddPoint(newPoint);
                    newPoint.Owner = this;
                    newPoint.Owner = GridQuadCell;
                }

                _Column_Lines.Add(strips);
            }
        }

        /// <summary>
        /// This is the attribute that control the straight line generation
        /// </summary>
        private bool UseStraightColumnLines { get { return GridQuadCell.UseStraightColumnLines; } } 

        /// <summary>
        /// Lays out uniform straight columns instead of morphed ones: column 0 samples the cell's
        /// FourthSideCurve, column N its SecondSideCurve, and each column between is a straight
        /// line from FirstSideCurve(v) to ThirdSideCurve(v) with v = i/N. Every column takes M+1
        /// samples at t = 0, 1/M, ... so the stretch factors play no part. With N = 2 and M = 2
        /// there is one interior line, at v = 0.5, sampled at t = 0, 0.5 and 1.
        /// </summary>
        private void CalculateColumnLinesWithoutMorphing()
        {
            _Column_Lines = new List<SpaceLineStrips>(_Cells_N_Count + 1);

            // dx steps the interior lines across the cell and dt steps the samples along each
            // column.
            double dx = 1.0 / (_Cells_N_Count);
            double v = 0;

            double dt = 1.0 / _Cells_M_Count;
            double t = 0;
            SpaceLineStrips strip4 = new SpaceLineStrips();
            
            for (int j = 0; j <= _Cells_M_Count; j++)
            {
                
                GeneralVector point = GridQuadCell.FourthSideCurve.Execute(t);

                t += dt;

                SpacePoint newPoint = new SpacePoint(point);
                strip4.AddPoint(newPoint);
                newPoint.Owner = this;
                newPoint.Owner = GridQuadCell;

            }

            _Column_Lines.Add(strip4);

            v = dx;

            for (int i = 1; i < _Cells_N_Count; i++)
            {
                SpaceLineStrips strip = new SpaceLineStrips();
                var p1 = GridQuadCell.FirstSideCurve.Execute(v);
                var p2 = GridQuadCell.ThirdSideCurve.Execute(v);
                Line line = new Line(p1, p2);

                t = 0;
                for (int j = 0; j <= _Cells_M_Count; j++)
                {


                    GeneralVector point = line.Execute(t);

                    t += dt;

                    SpacePoint newPoint = new SpacePoint(point);
                    strip.AddPoint(newPoint);
                    newPoint.Owner = this;
                    newPoint.Owner = GridQuadCell;
                }
                _Column_Lines.Add(strip);
                v += dx;
            }

            SpaceLineStrips strip2 = new SpaceLineStrips();
            t = 0;
            for (int j = 0; j <= _Cells_M_Count; j++)
            {
                GeneralVector point = GridQuadCell.SecondSideCurve.Execute(t);

                t += dt;

                SpacePoint newPoint = new SpacePoint(point);
                strip2.AddPoint(newPoint);
                newPoint.Owner = this;
                newPoint.Owner = GridQuadCell;

            }
            _Column_Lines.Add(strip2);
        }

        /// <summary>
        /// Straight-line path, used when side 0 or side 2 has a fixed side line. For each column j
        /// it takes a start p1 on side 0 and an end p2 on side 2, from the side line's point when
        /// one exists or from the side curve at the stretched N parameter otherwise, and fills the
        /// column with M+1 points. Column 0 and column N take their points from sides 3 and 1
        /// instead of the straight line, so the outer columns follow those sides. Unlike the curve
        /// path, no owner is assigned to the new points.
        /// </summary>
        private void CalculateMeshLines()
        {
            _Column_Lines = new List<SpaceLineStrips>(_Cells_N_Count + 1);
            for (int j = 0; j <= _Cells_N_Count; j++)
            {
                double step_value = 0;
                if (GridQuadCell.N_DoubleStretching)
                    step_value = GeometricDoubleStretchN(j);
                else
                    step_value = GeometricStretchN(j);
                GeneralVector p1;
                if (GridQuadCell.SideLines[0] != null)
                {
                    // checking the confguration is or similar 
                    // side 0  ###########################
                    // 1 up with F boundary 
                    // 1 up with L boundary
                    // side 0, free, 0 F
                    // side 0, linear, 3 F
                    // this configuration is manipulated by reversing the line ( side line is given as < 0 -- C3 > configuration..and the configuration  
                    // is coped locally > C3 0-C )
                    if (GridQuadCell.C0L1F | GridQuadCell.C0L1L | GridQuadCell.C3F0F | GridQuadCell.C3L0F)
                    {
                        
                        p1 = GridQuadCell.SideLines[0][j].Center;
                    }
                    else
                    {
                        // Otherwise the side line is read from its last point backwards, so with N
                        // = 4 column 1 takes the line's point 3.
                        p1 = GridQuadCell.SideLines[0][GridQuadCell.SideLines[0].PointsCount-j-1].Center;
                    }
                }
                else
                {
                    // checking the confguration is or similar 
                    // side 0  ###########################
                    // 1 up with F boundary 
                    // 1 up with L boundary
                    // side 0, free, 0 F
                    // side 0, linear, 3 F
                    // this configuration is manipulated by reversing the line ( side line is given as < 0 -- C3 > configuration..and the configuration  
                    // is coped locally > C3 0-C )
                    if (GridQuadCell.C0L1F | GridQuadCell.C0L1L | GridQuadCell.C3F0F | GridQuadCell.C3L0F)
                    {
                        // Without a fixed line the point comes from side 0's curve at the
                        // stretched parameter, or at 1 minus it in the reversed case, matching the
                        // reversed index used for side lines.
                        p1 = GridQuadCell[0].ExecuteGeneralCurveEquation(step_value);
                    }
                    else
                    {
                        p1 = GridQuadCell[0].ExecuteGeneralCurveEquation(1 - step_value);
                    }
                }

                GeneralVector p2;
                if (GridQuadCell.SideLines[2] != null)
                {
                    // checking the confguration is or similar 
                    // side 2  ####################################
                    // 1 up with F boundary , F 2 
                    // 1 up with L boundary , L 2
                    // side 2, free, 3 F
                    // side 2, linear, 0 F
                    // this configuration is manipulated by reversing the line ( side line is given as < CN --0 > configuration ..and the configuration  
                    // is coped locally > C2 C-3 )
                    // 1 up with F boundary 
                    // 1 up with L boundary
                    if (GridQuadCell.C2L1L | GridQuadCell.C2L1F | GridQuadCell.C2F3L | GridQuadCell.C2F3F)
                    {
                        p2 = GridQuadCell.SideLines[2][j].Center;
                    }
                 
                    else
                    {
                        // Side 2 follows the same rule with its own set of flags: a listed flag
                        // reads the line forwards, any other case reads it backwards.
                        p2 = GridQuadCell.SideLines[2][GridQuadCell.SideLines[2].PointsCount - j - 1].Center;
                    }

                }
                else
                {
                    if (GridQuadCell.C2L1L | GridQuadCell.C2L1F | GridQuadCell.C2F3L | GridQuadCell.C2F3F)
                    {
                        p2 = GridQuadCell[2].ExecuteGeneralCurveEquation(step_value);
                    }

                    else
                    {
                        p2 = GridQuadCell[2].ExecuteGeneralCurveEquation(1-step_value);
                    }
                }


                // Interior columns are straight between p1 and p2; only the spacing along them is
                // graded.
                Line MLine = new Line(p1, p2);

                SpaceLineStrips strips = new SpaceLineStrips();
                for (int i = 0; i <= _Cells_M_Count; i++)
                {
                    double step_mvalue =0;
                    if (GridQuadCell.M_DoubleStretching)
                        step_mvalue = GeometricDoubleStretchM(i);
                    else
                        step_mvalue = GeometricStretchM(i);
                    GeneralVector point;
                    // Column 0 ignores p1 and p2 and lies on side 3: that side line's point i, or
                    // the side curve at the stretched M parameter, read backwards when a listed
                    // flag is set.
                    if (j == 0)
                    {
                        // checking the confguration is or similar 
                        // side 0  ###########################
                        // 1 up with F boundary 
                        // 1 up with L boundary
                        // side 0, free, 0 F
                        // side 0, linear, 3 F
                        // this configuration is manipulated by reversing the line ( side line is given as < 0 -- C3 > configuration..and the configuration  
                        // is coped locally > C3 0-C )
                        if (GridQuadCell.C3L0F | GridQuadCell.C3L0L | GridQuadCell.C2F3F|GridQuadCell.C2L3F)
                        {
                            if (GridQuadCell.SideLines[3] != null)
                                point = GridQuadCell.SideLines[3][GridQuadCell.SideLines[3].PointsCount - i- 1].Center;
                            else 
                                point = GridQuadCell[3].ExecuteGeneralCurveEquation(1-step_mvalue);

                        }
                        else
                        {
                            if (GridQuadCell.SideLines[3] != null)
                                point = GridQuadCell.SideLines[3][i].Center;
                            else
                                point = GridQuadCell[3].ExecuteGeneralCurveEquation(step_mvalue);
                        }
                    }
                    else if (j == _Cells_N_Count)
                    {
                        // checking the confguration is or similar 
                        // side 2  ####################################
                        // 1 up with F boundary , F 2 
                        // 1 up with L boundary , L 2
                        // side 2, free, 3 F
                        // side 2, linear, 0 F
                        // this configuration is manipulated by reversing the line ( side line is given as < CN --0 > configuration ..and the configuration  
                        // is coped locally > C2 C-3 )
                        // 1 up with F boundary 
                        // 1 up with L boundary
                        if (GridQuadCell.C0L1L | GridQuadCell.C0F1L | GridQuadCell.C2F1F | GridQuadCell.C2L1F)
                        {
                            // Column N lies on side 1 under the same rules, with side 1's own
                            // flags.
                            if (GridQuadCell.SideLines[1] != null)
                                point = GridQuadCell.SideLines[1][GridQuadCell.SideLines[1].PointsCount - i - 1].Center;
                            else
                                point = GridQuadCell[1].ExecuteGeneralCurveEquation(1 - step_mvalue);
                        }
                        else
                        {
                            if (GridQuadCell.SideLines[1] != null)
                                point = GridQuadCell.SideLines[1][i].Center;
                            else
                                point = GridQuadCell[1].ExecuteGeneralCurveEquation(step_mvalue);
                        }
                    }
                    else
                    {
                        // An interior point i sits on the straight line at the stretched M
                        // parameter.
                        point = MLine.Execute(step_mvalue);
                    }
                    strips.AddPoint(new SpacePoint(point));
                }
                _Column_Lines.Add(strips);
            }
        }

        /// <summary>
        /// Calculcate Mesh according to the relations given
        /// </summary>
        public void CalculcateMesh()
        {
            // Side lines on 0 or 2 fix the ends of every column, so their presence selects the
            // straight-line path; otherwise the columns come from morphed row curves.
            if (GridQuadCell.SideLines[0] == null && GridQuadCell.SideLines[2]==null)
            {
                CalculateMeshCurves();
            }
            else
            {
                CalculateMeshLines();
            }

            // Dropping the cached quads makes Cells rebuild them from the new points on its next
            // access.
            _Cells = null;

            // The following lines are very important lines of code .. when the user enter a grid mesh to be expanded and enter the outer line / or lines
            // If that happens, the inner and the outer point will be coincided .. so, we need to make them the same
            if (_Side0 != null)
            {
                // Edges are replaced in the order 0, 1, 2, 3, each from the constructor side if
                // given and from the cell's side line otherwise. Sides 1 and 3 replace whole last
                // or first columns, so corner points already set by sides 0 and 2 in those columns
                // are replaced again.
                SetEdgePoints(0, _Side0.Item2);
            }
            else if (GridQuadCell.SideLines[0] != null) SetEdgePoints(0, GridQuadCell.SideLines[0].Points.ToArray());

            if (_Side1 != null)
            {
                SetEdgePoints(1, _Side1.Item2);
            }
            else if (GridQuadCell.SideLines[1] != null) SetEdgePoints(1, GridQuadCell.SideLines[1].Points.ToArray());

            if (_Side2 != null)
            {
                SetEdgePoints(2, _Side2.Item2);
            }
            else if (GridQuadCell.SideLines[2] != null) SetEdgePoints(2, GridQuadCell.SideLines[2].Points.ToArray());

            if (_Side3 != null)
            {
                SetEdgePoints(3, _Side3.Item2);
            }
            else if (GridQuadCell.SideLines[3] != null) SetEdgePoints(3, GridQuadCell.SideLines[3].Points.ToArray());

            // Rows must be built last: they collect references to the column points, and building
            // them before the edge swaps would leave them holding the discarded points.
            MakeP_Lines();
            
        }

        /// <summary>
        /// Recomputes positions along the curve path while keeping every point object, so
        /// references held by rows, neighbouring grids and cell elements stay attached. It needs
        /// column and row strips from an earlier build with the same counts, because it writes into
        /// _Column_Lines[j][t] and P_Lines[i][t] by index.
        /// </summary>
        public void ReCalculateMeshCurves()
        {
            N_Step_Areas = null;

            M_Step_Areas = null;

            OriginalCurves = new List<Curve>(_Cells_M_Count + 1);
            ModifiedTerminalCurves = new List<Curve>(_Cells_M_Count + 1);
            EnhancedCurves = new List<Curve>(_Cells_M_Count + 1);
            SelectedCurves = new List<Curve>(_Cells_M_Count + 1);
            OH_Curves = null;
            MT_Curves = null;

            for (int i = 0; i <= _Cells_M_Count; i++)
            {
                double step_value = 0;
                if (GridQuadCell.M_DoubleStretching)
                    step_value = GeometricDoubleStretchM(i);
                else
                    step_value = GeometricStretchM(i);
                Curve OCurve, TCurve, ECurve;
                Curve curve = GridQuadCell.AdjustedCurveBetweenFirstAndThirdCurves(step_value, out OCurve, out TCurve, out ECurve);
                if (GridQuadCell.SideLines[1] != null)
                {
                    if (GridQuadCell.C0L1L | GridQuadCell.C0F1L | GridQuadCell.C2F1F | GridQuadCell.C2L1F)
                    {
                        curve[3] = GridQuadCell.SideLines[1][GridQuadCell.SideLines[1].PointsCount - i - 1].Center;
                    }
                    else
                    {
                        curve[3] = GridQuadCell.SideLines[1][i].Center;
                    }

                }
                if (GridQuadCell.SideLines[3] != null)
                {
                    if (GridQuadCell.C3L0F | GridQuadCell.C3L0L | GridQuadCell.C2F3F | GridQuadCell.C2L3F)
                    {
                        curve[0] = GridQuadCell.SideLines[3][GridQuadCell.SideLines[3].PointsCount - i - 1].Center;
                    }
                    else
                    {
                        curve[0] = GridQuadCell.SideLines[3][i].Center;
                    }

                }
                SelectedCurves.Add(curve);
                OriginalCurves.Add(OCurve);
                ModifiedTerminalCurves.Add(TCurve);
                EnhancedCurves.Add(ECurve);
            }
            // Moves each existing column point to the value its row curve gives at the column's
            // stretched N parameter.
            for (int j = 0; j <= _Cells_N_Count; j++)
            {
                var Strips = _Column_Lines[j];
                int t = 0;
                foreach (var selCurve in SelectedCurves)
                {
                    double step_value = 0;
                    if (GridQuadCell.N_DoubleStretching)
                        step_value = GeometricDoubleStretchN(j);
                    else
                        step_value = GeometricStretchN(j);

                    GeneralVector point = selCurve.Execute(step_value);
                    Strips[t].Center = point;
                    t++;
                }
            }

            // Copies the new positions into the row points; where rows share objects with the
            // columns this rewrites the same values.
            for (int i = 0; i < _Cells_M_Count + 1; i++)
            {
                SpaceLineStrips strips = P_Lines[i];
                for (int t = 0; t < _Column_Lines.Count; t++)
                {
                    strips[t].Center = _Column_Lines[t][i].Center;
                }
            }

        }

        /// <summary>
        /// Straight-line counterpart of ReCalculateMeshCurves: repeats the CalculateMeshLines
        /// calculation but assigns each result to the Center of the existing point. Row strips are
        /// left alone, so they move only through the point objects they share with the columns.
        /// </summary>
        public void ReCalculateMeshLines()
        {
            for (int j = 0; j <= _Cells_N_Count; j++)
            {
                double step_value = 0;
                if (GridQuadCell.N_DoubleStretching)
                    step_value = GeometricDoubleStretchN(j);
                else
                    step_value = GeometricStretchN(j);
                GeneralVector p1;
                if (GridQuadCell.SideLines[0] != null)
                {
                    if (GridQuadCell.C0L1F | GridQuadCell.C0L1L | GridQuadCell.C3F0F | GridQuadCell.C3L0F)
                    {
                        p1 = GridQuadCell.SideLines[0][j].Center;
                    }
                    else
                    {
                        p1 = GridQuadCell.SideLines[0][GridQuadCell.SideLines[0].PointsCount - j - 1].Center;
                    }
                }
                else
                {
                    if (GridQuadCell.C0L1F | GridQuadCell.C0L1L | GridQuadCell.C3F0F | GridQuadCell.C3L0F)
                    {
                        p1 = GridQuadCell[0].ExecuteGeneralCurveEquation(step_value);
                    }
                    else
                    {
                        p1 = GridQuadCell[0].ExecuteGeneralCurveEquation(1 - step_value);
                    }
                }

                GeneralVector p2;
                if (GridQuadCell.SideLines[2] != null)
                {
                    if (GridQuadCell.C2L1L | GridQuadCell.C2L1F | GridQuadCell.C2F3L | GridQuadCell.C2F3F)
                    {
                        p2 = GridQuadCell.SideLines[2][j].Center;
                    }

                    else
                    {
                        p2 = GridQuadCell.SideLines[2][GridQuadCell.SideLines[2].PointsCount - j -1].Center;
                    }

                }
                else
                {
                    if (GridQuadCell.C2L1L | GridQuadCell.C2L1F | GridQuadCell.C2F3L | GridQuadCell.C2F3F)
                    {
                        p2 = GridQuadCell[2].ExecuteGeneralCurveEquation(step_value);
                    }

                    else
                    {
                        p2 = GridQuadCell[2].ExecuteGeneralCurveEquation(1 - step_value);
                    }
                }
                Line MLine = new Line(p1, p2);

                for (int i = 0; i <= _Cells_M_Count; i++)
                {
                    double step_mvalue = 0;
                    if (GridQuadCell.M_DoubleStretching)
                        step_mvalue = GeometricDoubleStretchM(i);
                    else
                        step_mvalue = GeometricStretchM(i);
                    GeneralVector point;
                    if (j == 0)
                    {
                        if (GridQuadCell.C3L0F | GridQuadCell.C3L0L | GridQuadCell.C2F3F | GridQuadCell.C2L3F)
                        {
                            if (GridQuadCell.SideLines[3] != null)
                                point = GridQuadCell.SideLines[3][GridQuadCell.SideLines[3].PointsCount - i - 1].Center;
                            else
                                point = GridQuadCell[3].ExecuteGeneralCurveEquation(1 - step_mvalue);
                        }
                        else
                        {
                            if (GridQuadCell.SideLines[3] != null)
                                point = GridQuadCell.SideLines[3][i].Center;
                            else
                                point = GridQuadCell[3].ExecuteGeneralCurveEquation(step_mvalue);
                        }
                    }
                    else if (j == _Cells_N_Count)
                    {
                        if (GridQuadCell.C0L1L | GridQuadCell.C0F1L | GridQuadCell.C2F1F | GridQuadCell.C2L1F)
                        {
                            if (GridQuadCell.SideLines[1] != null)
                                point = GridQuadCell.SideLines[1][GridQuadCell.SideLines[1].PointsCount - i - 1].Center;
                            else
                                point = GridQuadCell[1].ExecuteGeneralCurveEquation(1 - step_mvalue);
                        }
                        else
                        {
                            if (GridQuadCell.SideLines[1] != null)
                                point = GridQuadCell.SideLines[1][i].Center;
                            else
                                point = GridQuadCell[1].ExecuteGeneralCurveEquation(step_mvalue);
                        }
                    }
                    else
                    {
                        point = MLine.Execute(step_mvalue);
                    }
                    _Column_Lines[j][i].Center = point;
                }
            }
        }

        public void ReCalulcateMesh()
        {
            // Same path choice as CalculcateMesh, but points are moved in place, so no edge
            // replacement or row rebuild follows.
            if (GridQuadCell.SideLines[0] == null && GridQuadCell.SideLines[2] == null)
            {
                ReCalculateMeshCurves();
            }
            else
            {
                ReCalculateMeshLines();
            }
        }
        /// <summary>
        /// This method is used when the user change the count of the M cell
        /// </summary>
        /// <param name="exclude_1"></param>
        /// <param name="exclude_3"></param>
        public void M_Mesh_Changed(bool exclude_1, bool exclude_3)
        {
            // A call with both flags false is a top-level change and marks this grid busy. A call
            // with a flag set comes from a neighbour; if it arrives while this grid is busy, the
            // change has looped back, so the break flag is raised and nothing is recomputed.
            if (!exclude_1 && !exclude_3)
                Running_M_Calcs = true;
            if ((exclude_1 || exclude_3) && Running_M_Calcs)
            {
                // Recursive event was fired while last event was still processing 
                Break_Running_M_Calcs = true;
                // we force the event to stop processing and return.
                // the value are set in the original MorphedQuad grid..(m or n)
                return;
            }
            // The rebuild goes through CalculateMeshCurves whichever path CalculcateMesh would
            // take, and the rows are rebuilt right after it.
            CalculateMeshCurves();
            _Cells = null;

            MakeP_Lines();
            MorphedQuad C0 = GridQuadCell.GetSideCell(0);
            MorphedQuad C2 = GridQuadCell.GetSideCell(2);

            // Neighbours across sides 0 and 2 keep their counts, since the M change does not alter
            // those edges' lengths; they only receive this grid's new points on the shared side,
            // found through GetSideIndex, and then ClearCache is called on them.
            if (C0 != null && C0.InnerGrid != null)
            {
                int index0;
                C0.GetSideIndex(GridQuadCell[0], out index0);
                C0.InnerGrid.SetEdgePoints(index0, GridQuadCell.GetEdgePoints(0));
                C0.ClearCache();

            }

            if (C2 != null && C2.InnerGrid != null)
            {
                int index2;
                C2.GetSideIndex(GridQuadCell[2], out index2);
                C2.InnerGrid.SetEdgePoints(index2, GridQuadCell.GetEdgePoints(2));
                C2.ClearCache();

            }

            MorphedQuad C3 = GridQuadCell.GetSideCell(3);
            MorphedQuad C1 = GridQuadCell.GetSideCell(1);
            // The neighbour across side 3 shares an edge of M+1 points, so its count must follow.
            // Its matching count is set directly, M when the shared side is its 1 or 3 and N when
            // its 0 or 2, and its change routine runs with the flag for that shared side so it
            // does not send the change back the same way. The edge points are copied across
            // afterwards.
            if (!exclude_3 && C3 != null && C3.InnerGrid != null)
            {
                int index3;
                C3.GetSideIndex(GridQuadCell[3], out index3);
                C3.ClearCache();
                if (index3 == 1 || index3 == 3)
                {
                    // Writing the field instead of the property skips the setter's side-line check
                    // and its top-level change call.
                    C3.InnerGrid._Cells_M_Count = _Cells_M_Count;
                    if (index3 == 1) C3.InnerGrid.M_Mesh_Changed(true, false);
                    if (index3 == 3) C3.InnerGrid.M_Mesh_Changed(false, true);
                }
                else
                {
                    C3.InnerGrid._Cells_N_Count = _Cells_M_Count;
                    if (index3 == 0) C3.InnerGrid.N_Mesh_Changed(true, false);
                    if (index3 == 2) C3.InnerGrid.N_Mesh_Changed(false, true);

                }
                C3.InnerGrid.SetEdgePoints(index3, GridQuadCell.GetEdgePoints(3));

            }
            // If a nested call came back here, the ring of cells is already handled and side 1 is
            // skipped. Example: A changes M, the neighbour across A's side 3 passes the change on,
            // and it reaches A again from the cell across A's side 1 with a flag set; that inner
            // call only raises the break flag, so A does not start a second pass through side 1.
            if (!Break_Running_M_Calcs)
            {
                if (!exclude_1 && C1 != null && C1.InnerGrid != null)
                {
                    int index1;
                    C1.GetSideIndex(GridQuadCell[1], out index1);
                    C1.ClearCache();
                    if (index1 == 1 || index1 == 3)
                    {
                        C1.InnerGrid._Cells_M_Count = _Cells_M_Count;
                        if (index1 == 1) C1.InnerGrid.M_Mesh_Changed(true, false);
                        if (index1 == 3) C1.InnerGrid.M_Mesh_Changed(false, true);
                    }
                    else
                    {
                        C1.InnerGrid._Cells_N_Count = _Cells_M_Count;
                        if (index1 == 0) C1.InnerGrid.N_Mesh_Changed(true, false);
                        if (index1 == 2) C1.InnerGrid.N_Mesh_Changed(false, true);
                    }
                    C1.InnerGrid.SetEdgePoints(index1, GridQuadCell.GetEdgePoints(1));
                }
            }
            
            // Only the top-level call clears the busy and break flags, so they stay set through
            // every nested call.
            if (!exclude_1 && !exclude_3)
            {
                Running_M_Calcs = false;
                Break_Running_M_Calcs = false;
            }
        }
        /// <summary>
        /// Mirror of M_Mesh_Changed for the N direction: neighbours across sides 1 and 3 only
        /// receive new edge points, while those across sides 2 and 0 get their matching count set
        /// and rerun, with side 0 skipped when a nested call loops back to this grid.
        /// </summary>
        public void N_Mesh_Changed(bool exclude_0, bool exclude_2)
        {
            if (!exclude_0 && !exclude_2)
                Running_N_Calcs = true;
            if ((exclude_0 || exclude_2) && Running_N_Calcs)
            {
                // Recursive event was fired while last event was still processing 
                Break_Running_N_Calcs = true;
                // we force the event to stop processing and return.
                // the value are set in the original MorphedQuad grid..(m or n)
                return;
            }

            CalculateMeshCurves();
            _Cells = null;
            MakeP_Lines();
            MorphedQuad C1 = GridQuadCell.GetSideCell(1);
            MorphedQuad C3 = GridQuadCell.GetSideCell(3);
            if (C1 != null && C1.InnerGrid != null)
            {
                int index1;
                C1.GetSideIndex(GridQuadCell[1], out index1);
                C1.InnerGrid.SetEdgePoints(index1, GridQuadCell.GetEdgePoints(1));
                C1.ClearCache();

            }

            if (C3 != null && C3.InnerGrid != null)
            {
                int index3;
                C3.GetSideIndex(GridQuadCell[3], out index3);
                C3.InnerGrid.SetEdgePoints(index3, GridQuadCell.GetEdgePoints(3));
                C3.ClearCache();

            }

            MorphedQuad C2 = GridQuadCell.GetSideCell(2);
            MorphedQuad C0 = GridQuadCell.GetSideCell(0);
            if (!exclude_2 && C2 != null && C2.InnerGrid != null)
            {
                int index2;
                C2.GetSideIndex(GridQuadCell[2], out index2);
                C2.ClearCache();
                if (index2 == 0 || index2 == 2)
                {
                    // This grid's N count becomes N or M on the neighbour depending on which of
                    // its sides is shared.
                    C2.InnerGrid._Cells_N_Count = _Cells_N_Count;
                    if (index2 == 0) C2.InnerGrid.N_Mesh_Changed(true, false);
                    if (index2 == 2) C2.InnerGrid.N_Mesh_Changed(false, true);
                }
                else
                {
                    C2.InnerGrid._Cells_M_Count = _Cells_N_Count;
                    if (index2 == 1) C2.InnerGrid.M_Mesh_Changed(true, false);
                    if (index2 == 3) C2.InnerGrid.M_Mesh_Changed(false, true);

                }
                C2.InnerGrid.SetEdgePoints(index2, GridQuadCell.GetEdgePoints(2));

            }
            if (!Break_Running_N_Calcs)
            {
                if (!exclude_0 && C0 != null && C0.InnerGrid != null)
                {
                    int index0;
                    C0.GetSideIndex(GridQuadCell[0], out index0);
                    C0.ClearCache();
                    if (index0 == 0 || index0 == 2)
                    {
                        C0.InnerGrid._Cells_N_Count = _Cells_N_Count;
                        if (index0 == 0) C0.InnerGrid.N_Mesh_Changed(true, false);
                        if (index0 == 2) C0.InnerGrid.N_Mesh_Changed(false, true);
                    }
                    else
                    {
                        C0.InnerGrid._Cells_M_Count = _Cells_N_Count;
                        if (index0 == 1) C0.InnerGrid.M_Mesh_Changed(true, false);
                        if (index0 == 3) C0.InnerGrid.M_Mesh_Changed(false, true);
                    }
                    C0.InnerGrid.SetEdgePoints(index0, GridQuadCell.GetEdgePoints(0));
                }
            }
            if (!exclude_0 && !exclude_2)
            {
                Running_N_Calcs = false;
                Break_Running_N_Calcs = false;
            }
        }

        /// <summary>
        /// Calulcate stips along the edges (rows rather than columns)
        /// </summary>
        private void MakeP_Lines()
        {
            // Transposes the columns: row j collects point j of every column, in column order, as
            // the same SpacePoint objects, giving M+1 rows of N+1 points. Every column must
            // therefore hold at least M+1 points.
            P_Lines = new List<SpaceLineStrips>();
            for (int j = 0; j < _Cells_M_Count + 1; j++)
            {
                SpaceLineStrips strips = new SpaceLineStrips();
                for (int i = 0; i < _Column_Lines.Count; i++)
                {
                    strips.AddPoint(_Column_Lines[i][j]);
                }
                P_Lines.Add(strips);
            }
        }

        /// <summary>
        /// When two cells are connected by a shared side , it happens that
        /// when a side is changed in one cell, the other one is malformed(i.e) 
        /// the points are not coinicide anymore with the terminal ones
        /// Therefore , this method is defined to resolve this issue ... 
        /// It reaplce the original point with point given
        /// </summary>
        /// <param name="originalPoint"></param>
        /// <param name="newPoint"></param>
        internal bool ReplaceGridPoint(SpacePoint originalPoint, SpacePoint newPoint)
        {
            // Swaps one shared point for another in this grid: the first point equal to
            // originalPoint in the columns is replaced and this cell's ownership moves from the
            // old point to the new one; the rows are then searched on their own, because they keep
            // separate lists of references. Only the first match in each set is replaced, and true
            // is returned in every case.
            bool replaced = false;
            for (int i = 0; i < _Column_Lines.Count && !replaced; i++)
            {
                SpaceLineStrips strips = _Column_Lines[i];
                for (int j = 0; j < strips.PointsCount; j++)
                {
                    SpacePoint point = strips[j];
                    if (point.Equals((Model)originalPoint))
                    {
                        newPoint.Owner = GridQuadCell;
                        point.RemoveOwner(GridQuadCell);
                        strips[j] = newPoint;
                        replaced = true;
                        // break leaves the inner loop, and the !replaced test then ends the outer
                        // one.
                        break;
                    }
                }
            }

            // Reset so the row search runs independently of whether a column match was found.
            replaced = false;
            for (int i = 0; i < P_Lines.Count && !replaced; i++)
            {
                SpaceLineStrips strips = P_Lines[i];
                for (int j = 0; j < strips.PointsCount; j++)
                {
                    SpacePoint point = strips[j];
                    if (point.Equals((Model)originalPoint))
                    {
                        strips[j] = newPoint;
                        replaced = true;
                        break;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Lists the other MorphedQuad cells among the point's owners by skipping any owner with
        /// this cell's Id; these are the neighbours whose grids may hold the same point.
        /// </summary>
        private MorphedQuad[] OtherMorphedQuadOwners(SpacePoint point)
        {
            var owners = from ow in point.Owners
                         where ow is MorphedQuad && !ow.Id.Equals(GridQuadCell.Id)
                         select (MorphedQuad)ow;
            return owners.ToArray();
        }
        /// <summary>
        /// Keeps neighbouring grids on the same object when this grid swaps a point, by calling
        /// ReplaceGridPoint on the inner grid of each such cell.
        /// </summary>
        private void ReplacePointInOtherMorphedQuadOwners(SpacePoint originalPoint, SpacePoint newPoint)
        {
            MorphedQuad[] morphedQuads = OtherMorphedQuadOwners(originalPoint);
            foreach (var quad in morphedQuads)
            {
                quad.InnerGrid.ReplaceGridPoint(originalPoint, newPoint);
            }
        }
        /// <summary>
        /// Makes one edge use the given points, which must number N+1 for edges 0 and 2 and M+1 for
        /// edges 1 and 3. Edges 0 and 2 put point i at the first or last position of column i when
        /// the listed flags match, and points[N - i] there otherwise, so with N = 3 column 0 gets
        /// points[3]. Edges 1 and 3 become a new last or first column, reversed when their flags
        /// match. Each old point is first swapped out in the other cells that share it; rows are
        /// not touched here.
        /// </summary>
        private void SetEdgePoints(int edgeIndex, SpacePoint[] points)
        {
            // Every incoming point is given this cell as owner before any swap.
            foreach (var p in points) p.Owner = GridQuadCell;
            
            if (edgeIndex == 0)
            {
                if (GridQuadCell.C0L1F | GridQuadCell.C0L1L | GridQuadCell.C3F0F | GridQuadCell.C3L0F)
                {
                    for (int i = 0; i <= _Cells_N_Count; i++)
                    {
                        ReplacePointInOtherMorphedQuadOwners(_Column_Lines[i][0], points[i]);
                        _Column_Lines[i][0] = points[i];

                    }
                }
                else
                {
                    for (int i = 0; i <= _Cells_N_Count; i++)
                    {
                        ReplacePointInOtherMorphedQuadOwners(_Column_Lines[i][0], points[_Cells_N_Count - i]);
                        _Column_Lines[i][0] = points[_Cells_N_Count - i];

                    }
                }
            }
            if (edgeIndex == 1)
            {
                SpaceLineStrips newCol = new SpaceLineStrips();
                newCol.AddPoints(points);
                if (GridQuadCell.C0L1L | GridQuadCell.C0F1L | GridQuadCell.C2F1F | GridQuadCell.C2L1F)
                {
                    // Reversing first lines newCol up with the column it replaces, so neighbours
                    // swap old point i for new point i.
                    newCol.ReveresePointsOrder();
                    var lastCol = _Column_Lines[_Column_Lines.Count - 1];
                    for (int i = 0; i < lastCol.PointsCount; i++)
                        ReplacePointInOtherMorphedQuadOwners(lastCol[i], newCol[i]);
                    _Column_Lines[_Column_Lines.Count - 1] = newCol;
                }
                else
                {
                    var lastCol = _Column_Lines[_Column_Lines.Count - 1];
                    for (int i = 0; i < lastCol.PointsCount; i++)
                        ReplacePointInOtherMorphedQuadOwners(lastCol[i], newCol[i]);
                    _Column_Lines[_Column_Lines.Count - 1] = newCol;
                }
            }
            if (edgeIndex == 2)
            {
                
                if (GridQuadCell.C2L1L | GridQuadCell.C2L1F | GridQuadCell.C2F3L | GridQuadCell.C2F3F)
                {
                    // pi is the last index of column 0 and is used for every column, so all
                    // columns are taken to have the same length.
                    int pi = _Column_Lines[0].PointsCount-1;
                    for (int i = 0; i <= _Cells_N_Count; i++)
                    {
                        ReplacePointInOtherMorphedQuadOwners(_Column_Lines[i][pi], points[i]);
                        _Column_Lines[i][pi] = points[i];

                    }
                }
                else
                {
                    int pi = _Column_Lines[0].PointsCount - 1;

                    for (int i = 0; i <= _Cells_N_Count; i++)
                    {
                        ReplacePointInOtherMorphedQuadOwners(_Column_Lines[i][pi], points[_Cells_N_Count - i]);
                        _Column_Lines[i][pi] = points[_Cells_N_Count - i];

                    }
                }
            }
            if (edgeIndex == 3)
            {
                SpaceLineStrips newCol = new SpaceLineStrips();
                newCol.AddPoints(points);
                if (GridQuadCell.C3L0F | GridQuadCell.C3L0L | GridQuadCell.C2F3F | GridQuadCell.C2L3F)
                {
                    newCol.ReveresePointsOrder();
                    var firstCol = _Column_Lines[0];
                    for (int i = 0; i < firstCol.PointsCount; i++)
                        ReplacePointInOtherMorphedQuadOwners(firstCol[i], newCol[i]);
                    _Column_Lines[0] = newCol;
                }
                else
                {

                    var firstCol = _Column_Lines[0];
                    for (int i = 0; i < firstCol.PointsCount; i++)
                        ReplacePointInOtherMorphedQuadOwners(firstCol[i], newCol[i]);
                    _Column_Lines[0] = newCol;
                }
            }


        }

        /// <summary>
        /// Moves all the grid points by the given delta.
        /// </summary>
        public void Translate(GeneralVector delta)
        {
            // Moves every point reached through the row strips; since rows share objects with the
            // columns, the columns move as well, and a point shared with a neighbouring grid moves
            // there too. Positions change directly, with no recomputation from the cell.
            foreach (var columns in P_Lines)
            {
                foreach (var p in columns.Points)
                {
                    p.Center += delta;
                }
            }
        }
        /// <summary>
        /// Debug curves for OpenGLRender, built from the row curves: original in red, modified in
        /// green, enhanced in blue. Null means rebuild on the next render.
        /// </summary>
        List<SpaceBezierCurve> OH_Curves = null;
        List<SpaceBezierCurve> MT_Curves = null;
        List<SpaceBezierCurve> EM_Curves = null;
        /// <summary>
        /// Set once the strips' VBOs are prepared; nothing in this class clears it, so preparation
        /// happens once per grid.
        /// </summary>
        bool vboprepared = false;
        /// <summary>
        /// Draws the column and row strips unless the cell hides them, then the optional debug
        /// curves. The first render after a rebuild recomputes the row curves in place and wraps
        /// each as a SpaceBezierCurve. Each debug curve is drawn, then its control polygon as a
        /// line strip and its control points as 4-pixel points, with the point size set back to 1.
        /// </summary>
        public override void OpenGLRender()
        {
            if (!GridQuadCell.HideColumnLines)
            {
                foreach (var c in _Column_Lines) c.OpenGLRender();
            }
            if (!GridQuadCell.HideRowLines)
            {
                foreach (var p in P_Lines) p.OpenGLRender();
            }

            if (OH_Curves == null || MT_Curves == null || EM_Curves == null)
            {
                // ReCalculateMeshCurves writes into existing strips, so the grid must have been
                // built before its first render.
                ReCalculateMeshCurves();
                OH_Curves = new List<SpaceBezierCurve>();
                MT_Curves = new List<SpaceBezierCurve>();
                EM_Curves = new List<SpaceBezierCurve>();
                foreach (var c in OriginalCurves) OH_Curves.Add(new SpaceBezierCurve(c));
                foreach (var c in ModifiedTerminalCurves) MT_Curves.Add(new SpaceBezierCurve(c));
                foreach (var c in EnhancedCurves) EM_Curves.Add(new SpaceBezierCurve(c));
            }
            // Lighting is turned off so the debug colours appear as set, and turned back on at the
            // end.
            GL.Disable(EnableCap.Lighting);
            if (GridQuadCell.RenderOriginalBezierCurves)
            {

                GL.Color3(Color.Red);
                // Indices 1 to Count-2 skip row curves 0 and M, which lie on sides 0 and 2.
                for (int i = 1; i < OH_Curves.Count - 1; i++)
                {
                    var c = OH_Curves[i];
                    c.OpenGLRender();
                    GL.Begin(PrimitiveType.LineStrip);
                    foreach (var p in c.ControlPoints)
                    {
                        GL.Vertex3(p.Center.X1, p.Center.X2, p.Center.X3);
                    }
                    GL.End();
                    GL.PointSize(4);
                    GL.Begin(PrimitiveType.Points);
                    foreach (var p in c.ControlPoints)
                    {
                        GL.Vertex3(p.Center.X1, p.Center.X2, p.Center.X3);
                    }
                    GL.End();
                    GL.PointSize(1);
                }
            }
            if (GridQuadCell.RenderModifiedBezierCurves)
            {
                GL.Color3(Color.Green);
                for (int i = 1; i < MT_Curves.Count - 1; i++)
                {
                    var c = MT_Curves[i];
                    c.OpenGLRender();
                    GL.Begin(PrimitiveType.LineStrip);
                    foreach (var p in c.ControlPoints)
                    {
                        GL.Vertex3(p.Center.X1, p.Center.X2, p.Center.X3);
                    }
                    GL.End();
                    GL.PointSize(4);
                    GL.Begin(PrimitiveType.Points);
                    foreach (var p in c.ControlPoints)
                    {
                        GL.Vertex3(p.Center.X1, p.Center.X2, p.Center.X3);
                    }
                    GL.End();
                    GL.PointSize(1);
                }
            }

            if (GridQuadCell.RenderEnhancedBezierCurves)
            {
                GL.Color3(Color.Blue);
                for (int i = 1; i < EM_Curves.Count - 1; i++)
                {
                    var c = EM_Curves[i];
                    c.OpenGLRender();
                    GL.Begin(PrimitiveType.LineStrip);
                    foreach (var p in c.ControlPoints)
                    {
                        GL.Vertex3(p.Center.X1, p.Center.X2, p.Center.X3);
                    }
                    GL.End();
                    GL.PointSize(4);
                    GL.Begin(PrimitiveType.Points);
                    foreach (var p in c.ControlPoints)
                    {
                        GL.Vertex3(p.Center.X1, p.Center.X2, p.Center.X3);
                    }
                    GL.End();
                    GL.PointSize(1);
                }
            }
            GL.Enable(EnableCap.Lighting);
        }
        /// <summary>
        /// Builds the quad of cell (i, j), with i from 1 to M along the columns and j from 1 to N
        /// across them, from points i-1 and i of columns j-1 and j. For cell (1, 1), written as
        /// column then point, the corners are [0][1] top left, [1][1] top right, [1][0] bottom
        /// right and [0][0] bottom left. An index of 0, or above its count, falls outside the
        /// strips.
        /// </summary>
        public Quadrilateral GetQuad(int i, int j)
        {
            var X1 = _Column_Lines[j][i].Center;

            var X2 = _Column_Lines[j - 1][i].Center;

            var X3 = _Column_Lines[j][i - 1].Center;

            var X4 = _Column_Lines[j - 1][i - 1].Center;
            Quadrilateral quad = new Quadrilateral()
            {
                TopLeft = X2,
                TopRight = X1,
                BottomRight = X3,
                BottomLeft = X4
            };
            return quad;
        }
        /// <summary>
        /// Same corners as GetQuad but as the shared SpacePoint objects, passed to
        /// QuadrilateralCellElement.GetOrCreate in the order top left, bottom left, bottom right,
        /// top right.
        /// </summary>
        public QuadrilateralCellElement GetCellElement(int i, int j)
        {
            SpacePoint X1 = _Column_Lines[j][i];

            SpacePoint X2 = _Column_Lines[j - 1][i];

            SpacePoint X3 = _Column_Lines[j][i - 1];

            SpacePoint X4 = _Column_Lines[j - 1][i - 1];

            var newX1 = X2;
            var newX2 = X1;
            var newX3 = X3;
            var newX4 = X4;

            var CellIndex = QuadrilateralCellElement.GetOrCreate(newX1, newX4, newX3, newX2);
            return CellIndex;
        }

        /// <summary>
        /// i is the column index, 0 to N, and j the point index along it, 0 to M.
        /// </summary>
        public SpacePoint GetNodeLocation(int i , int j)
        {
            return _Column_Lines[i][j];
        }

        /// <summary>
        /// Reads nodes with row 0 on the cell's axisymmetric side: on side 0 the row is the point
        /// index as given, on side 2 it is counted back from M, so with M = 4 row 0 is point 4 of
        /// the column. An axisymmetric side 1 or 3 throws, and having no such side logs a warning
        /// and then throws.
        /// </summary>
        public SpacePoint GetRelativeNodeLocation_XAxisLine(int column, int row)
        {
            int sideIndex;
            if (GridQuadCell.GetAxysimmetricSide(out sideIndex))
            {
                if (sideIndex == 2)
                {
                    return GetNodeLocation(column, _Cells_M_Count - row);
                }else if(sideIndex == 0)
                {
                    return GetNodeLocation(column, row);
                }
                if (sideIndex == 1)
                {
                    throw new ModelingException("Axisymmetric Relation on side 1 is not permitted");
                }
                else
                {
                    throw new ModelingException("Axisymmetric Relation on side 3 is not permitted");
                }
            }
            GraphicalLogger.LogWarning("Found no line lie in the x-axis");
            throw new ModelingException("The code shouldn't come here.. it means there are no side that is on x-axis");
        }
        /// <summary>
        /// Built on first access as M times N quads, i outer and j inner, and kept until a rebuild
        /// or count change sets _Cells to null.
        /// </summary>
        public ICollection<Quadrilateral> Cells
        {
            get
            {


                if (_Cells == null)
                {

                    _Cells = new List<Quadrilateral>();
                    for (int i = 1; i <= _Cells_M_Count; i++)
                    {
                        for (int j = 1; j <= _Cells_N_Count; j++)
                        {
                            _Cells.Add(GetQuad(i, j));
                        }
                    }
                }
                return _Cells;
            }
        }

        /// <summary>
        /// Builds fresh cell elements on each call, in the same i-outer, j-inner order as Cells.
        /// </summary>
        public QuadrilateralCellElement[] GetQuadrilateralCells()
        {
            List<QuadrilateralCellElement> elements = new List<QuadrilateralCellElement>();
            for (int i = 1; i <= _Cells_M_Count; i++)
            {
                for (int j = 1; j <= _Cells_N_Count; j++)
                {
                    elements.Add(GetCellElement(i, j));
                }
            }
            return elements.ToArray();
        }

        /// <summary>
        /// Each call builds a new QuadrilateralGrid from fresh cell elements, and FacesInformation
        /// below does this on every call.
        /// </summary>
        public QuadrilateralGrid GetQuadrilateralGrid()
        {
            var cells = GetQuadrilateralCells();
            return new QuadrilateralGrid(cells);
        }

        public FaceInformation[] FacesInformation()
        {
            return GetQuadrilateralGrid().FacesInformation();
        }

        public SpacePoint[] GetOuterPoints()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Enumerating the grid as quads goes through Cells, so it builds and caches them when
        /// needed.
        /// </summary>
        public IEnumerator<Quadrilateral> GetEnumerator()
        {
            return Cells.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return Cells.GetEnumerator();
        }

        /// <summary>
        /// Flattens the columns in column order, all points of column 0 and then column 1 onward,
        /// rebuilt on every access.
        /// </summary>
        public Geometry.GeneralVector[] GridPoints
        {
            get
            {
                var value = from l in _Column_Lines
                            from p in l
                            select p;
                return value.ToArray();
            }
        }

        /// <summary>
        /// Same column order as GridPoints, produced lazily.
        /// </summary>
        IEnumerator<GeneralVector> IEnumerable<GeneralVector>.GetEnumerator()
        {
            var value = from l in _Column_Lines
                        from p in l
                        select p;
            return value.GetEnumerator();
        }

        /// <summary>
        /// Prepares the VBOs of every row and column strip on the first call only, then draws rows
        /// before columns. The vertex array client state is enabled around the draw for normal
        /// rendering and left alone for selection rendering.
        /// </summary>
        internal void VBORender(bool vboSelectionRender)
        {
            if (!vboprepared)
            {
                foreach (var l in P_Lines)
                    l.PrepareVBO();
                foreach (var c in _Column_Lines)
                    c.PrepareVBO();
                vboprepared = true;
            }
            if (!vboSelectionRender) GL.EnableClientState(ArrayCap.VertexArray);
            foreach (var l in P_Lines)
            {
                l.VBORender(vboSelectionRender);
            }
            foreach (var l in _Column_Lines)
            {
                l.VBORender(vboSelectionRender);
            }
            if (!vboSelectionRender) GL.DisableClientState(ArrayCap.VertexArray);
        }
        /// <summary>
        /// Column-major list of the grid's SpacePoint objects; points on an edge shared with
        /// another grid are the same objects there.
        /// </summary>
        public SpacePoint[] GetGridPoints()
        {
            var elements = from l in _Column_Lines
                           from p in l.Points
                           select p;
            return elements.ToArray();
        }

        /// <summary>
        /// Numbers nodes from 1 in GetGridPoints order, so with M = 2, three points per column,
        /// node 4 is point 0 of column 1.
        /// </summary>
        public NodeInformation[] NodesInformation()
        {
            var gridPoints = GetGridPoints();
            List<NodeInformation> infos = new List<NodeInformation>(gridPoints.Length);
            for (int i = 0; i < gridPoints.Length; i++)
                infos.Add(new NodeInformation()
                {
                    Index = i + 1,
                    x = gridPoints[i].Center.X,
                    y = gridPoints[i].Center.Y,
                    z = gridPoints[i].Center.Z
                });
            return infos.ToArray();
        }

        /// <summary>
        /// Gets the relative (i, j) cell counts for the given side orientation.
        /// </summary>
        /// <param name="rightSide">
        /// The right most column 
        /// </param>
        /// <param name="upSide"></param>
        /// <returns></returns>
        public Tuple<int, int> GetRelative_ij_Count(int rightSide, int upSide)
        {
            
            // 0 then 1
            if (rightSide == 0 && upSide == 1) { return new Tuple<int, int>(_Cells_N_Count, _Cells_M_Count); }
            else if (rightSide == 1 && upSide == 2) { return new Tuple<int, int>(_Cells_N_Count, _Cells_M_Count); }
            else if (rightSide == 2 && upSide == 3) { return new Tuple<int, int>(_Cells_N_Count, _Cells_M_Count); }
            else if (rightSide == 3 && upSide == 0) { return new Tuple<int, int>(_Cells_N_Count, _Cells_M_Count); }
            else if (rightSide == 0 && upSide == 3) { return new Tuple<int, int>(_Cells_N_Count, _Cells_M_Count); }
            else if (rightSide == 3 && upSide == 2) { return new Tuple<int, int>(_Cells_N_Count, _Cells_M_Count); }
            else if (rightSide == 2 && upSide == 1) { return new Tuple<int, int>(_Cells_M_Count, _Cells_N_Count); }
            else if (rightSide == 1 && upSide == 0) { return new Tuple<int, int>(_Cells_N_Count, _Cells_M_Count); }
            
            
            // Only the eight side pairs tested above reach a return; each yields (N, M) except
            // rightSide 2 with upSide 1, which yields (M, N). Any other pair, such as two equal or
            // opposite sides, ends in this exception.
            throw new GeometryException("Side numbers or combination of side numbers will give points outside the grid.");



        }

        /// <summary>
        /// Get relative (i,j) position within
        /// </summary>
        /// <param name="rightSide"></param>
        /// <param name="upSide"></param>
        /// <param name="i"></param>
        /// <param name="j"></param>
        /// <returns></returns>
        /// <exception cref="GeometryException"></exception>
        public SpacePoint GetRelativePoint(int rightSide,int upSide, int i ,int j)
        {
            // 0 then 1
            if (rightSide == 0 && upSide == 1)      { return _Column_Lines[j][_Cells_M_Count - i]; }
            else if (rightSide == 1 && upSide == 2) { return _Column_Lines[i][_Cells_M_Count - j]; }
            else if (rightSide == 2 && upSide == 3) { return _Column_Lines[_Cells_N_Count - j][i]; }
            else if (rightSide == 3 && upSide == 0) { return _Column_Lines[_Cells_N_Count - i][j]; }
            else if (rightSide == 0 && upSide == 3) { return _Column_Lines[_Cells_N_Count - j][_Cells_M_Count - i]; }
            else if (rightSide == 3 && upSide == 2) { return _Column_Lines[_Cells_N_Count - i][j]; }
            else if (rightSide == 2 && upSide == 1) { return _Column_Lines[j][i]; }
            else if (rightSide == 1 && upSide == 0) { return _Column_Lines[i][_Cells_M_Count - j]; }


            // The branches above turn (i, j) in a frame with the named right and up sides into a
            // column index and a point index, each counted from either end. For rightSide 0 and
            // upSide 1 the result is column j, point M - i, so (0, 0) with M = 4 is column 0,
            // point 4. Pairs other than the eight tested end in this exception.
            throw new GeometryException("Side numbers or combination of side numbers will give points outside the grid.");


        }
    }

}
