/*
 * Sweeps the inner grid of a MorphedQuad around an axis to build a layered hexahedral mesh. The
 * constructor wraps the source grid as the unrotated face. Calculate then adds rotated copies of
 * that face at even angular steps and captures four boundary surfaces from them. CalculateCells
 * joins each pair of neighbouring faces into one layer of hexahedra, so it must run after
 * Calculate. GetSurfaceStrips and SetSurfaceStrips read or replace one face boundary across all
 * faces, and OpenGLRender draws the cells plus any surfaces switched on.
 */
using FantasticMesh.Modeling.Meshing.Elements;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace FantasticMesh.Modeling.Meshing
{
    public class RevolvedMorphedQuadGrid : HexahedralGrid
    {
        /// <summary>
        /// Built at angle 0, so its column strips are the source grid's own strip objects rather
        /// than copies; every other face in Faces is a rotated copy of this one.
        /// </summary>
        readonly RevolvedGridFace RevolvedBaseGrid;
        readonly MorphedQuad SourceCell;
        readonly Axis SelectedAxis;
        readonly Geometry.Angle Angle;

        /// <summary>
        /// Filled only by Calculate, one strip per face; they stay null until then, and
        /// OpenGLRender would fail on them if a ShowSurface flag is set earlier.
        /// </summary>
        SpaceLineStrips[] Surface_0;
        SpaceLineStrips[] Surface_1;
        SpaceLineStrips[] Surface_2;
        SpaceLineStrips[] Surface_3;

        /// <summary>
        /// Filled only by CalculateZ_Lines, which appends without clearing.
        /// </summary>
        List<SpaceLineStrips> Z_Lines = new List<SpaceLineStrips>();
        List<RevolvedGridFace> Faces = new List<RevolvedGridFace>();
        public RevolvedMorphedQuadGrid(MorphedQuad cell, Axis axis, Geometry.Angle angle)
        {
            this.SourceCell = cell;
            this.SelectedAxis = axis;
            this.Angle = angle;

            this.RevolvedBaseGrid = new RevolvedGridFace(this.SourceCell.InnerGrid, this.SelectedAxis, 0);
            this.Representation = Representation.SurfaceWithEdges;
        }

        public void Calculate(int divisions)
        {
            // The sweep is split into equal steps: Angle 90 with 3 divisions gives da 30, so faces
            // sit at 0, 30, 60 and then 90, which is divisions + 1 faces. Faces is appended to,
            // not reset, by each call.
            double da = (double)this.Angle / divisions;
            Faces.Add(this.RevolvedBaseGrid);

            double angle = da;
            int index = 1;
            // For a negative sweep da is also negative; both loops count steps, so each stops
            // one step before the closing face.
            if (this.Angle < 0)
                while (index < divisions)
                {
                    Faces.Add(RevolvedBaseGrid.Rotate(this.SelectedAxis, angle));
                    angle += da;
                    index++;
                }
            else
                while (index < divisions)
                {
                    Faces.Add(RevolvedBaseGrid.Rotate(this.SelectedAxis, angle));
                    angle += da;
                    index++;
                }

            // The closing face is placed at exactly Angle instead of continuing the da sum, so
            // rounding in the repeated additions cannot leave it short of the sweep. With 1
            // division, or 0 (where da becomes infinite but the loop never runs), only the base
            // and closing faces exist.
            angle = this.Angle;
            Faces.Add(RevolvedBaseGrid.Rotate(this.SelectedAxis, angle));


            // Captured after every face exists; later calls to SetSurfaceStrips do not refresh
            // these arrays.
            this.Surface_0 = this.GetSurfaceStrips(0);
            this.Surface_1 = this.GetSurfaceStrips(1);
            this.Surface_2 = this.GetSurfaceStrips(2);
            this.Surface_3 = this.GetSurfaceStrips(3);

        }
        public void CalculateCells()
        {

            // The argument is only an initial capacity; the loop below adds one layer per pair of
            // neighbouring faces, so there are Faces.Count - 1 layers.
            this.HexahedronBlockLayers = new List<List<HexahedronCellElement>>(SourceCell.InnerGrid.ColumnsCount);

            for (int i = 1; i < Faces.Count; i++)
            {
                RevolvedGridFace currentFace = Faces[i];
                RevolvedGridFace previousFace = Faces[i - 1];

                QuadrilateralCellElement[] currentQCEs = currentFace.GetQuadrilateralCells();
                QuadrilateralCellElement[] previousQCEs = previousFace.GetQuadrilateralCells();
                List<HexahedronCellElement> layer = new List<HexahedronCellElement>();
                // Both faces come from the same grid, so GetQuadrilateralCells lists their cells
                // in the same row-major order and index j pairs a cell with its own rotated image.
                for (int j = 0; j < currentQCEs.Length; j++)
                {
                    QuadrilateralCellElement currentQCE = currentQCEs[j];
                    QuadrilateralCellElement previousQCE = previousQCEs[j];
                    // The earlier face supplies the Under corners and the later face the Above
                    // corners, so each hexahedron spans one angular step.
                    layer.Add(new HexahedronCellElement
                    {
                        AboveTopLeft = currentQCE.TopLeft,
                        AboveTopRight = currentQCE.TopRight,
                        AboveBottomRight = currentQCE.BottomRight,
                        AboveBottomLeft = currentQCE.BottomLeft,

                        UnderTopLeft = previousQCE.TopLeft,
                        UnderTopRight = previousQCE.TopRight,
                        UnderBottomRight = previousQCE.BottomRight,
                        UnderBottomLeft = previousQCE.BottomLeft
                    });

                }

                this.HexahedronBlockLayers.Add(layer);


            }
        }
        /// <summary>
        /// Builds one strip per grid node that runs through that node's copy on every face in sweep
        /// order, tracing the arc the node follows during the revolution.
        /// </summary>
        private void CalculateZ_Lines()
        {
            RevolvedGridFace refCase = Faces[0];
            int u_count = refCase.Column_Lines.Count;
            // Point count is read from the first column only, so every column is expected to have
            // at least that many points.
            int l = refCase.Column_Lines[0].PointsCount;
            for (int i = 0; i < u_count; i++)
            {
                for (int j = 0; j < l; j++)
                {
                    SpaceLineStrips z_Line = new SpaceLineStrips();

                    foreach (RevolvedGridFace f in Faces)
                    {
                        z_Line.AddPoint(f.Column_Lines[i][j]);
                    }

                    this.Z_Lines.Add(z_Line);
                }
            }




        }
        /// <summary>
        /// Indices 1 and 3 take the last and first column strip of each face; 0 and 2 take the
        /// first and last row strip. The result holds one strip per face, in the order of Faces.
        /// </summary>
        public SpaceLineStrips[] GetSurfaceStrips(int surfaceIndex)
        {
            List<SpaceLineStrips> strips = new List<SpaceLineStrips>();
            if (surfaceIndex == 1)
            {
                foreach (RevolvedGridFace f in this.Faces)
                {
                    // Column strips are shallow-copied, while the row strips below are returned as
                    // the face's own objects, which ConstructP_Lines replaces whenever it runs.
                    strips.Add(f.Column_Lines.Last().ShallowCopy());
                }
            }
            if (surfaceIndex == 3)
            {
                foreach (RevolvedGridFace f in this.Faces)
                {
                    strips.Add(f.Column_Lines.First().ShallowCopy());
                }
            }
            if (surfaceIndex == 0)
            {
                foreach (RevolvedGridFace f in this.Faces)
                {
                    strips.Add(f.P_Lines.First());
                }
            }
            if (surfaceIndex == 2)
            {


                foreach (RevolvedGridFace f in this.Faces)
                {
                    strips.Add(f.P_Lines.Last());
                }

            }

            // Checked after the branches, so an index outside 0 to 3 throws GeometryException
            // instead of returning an empty array.
            if ((surfaceIndex < 0) || (surfaceIndex > 3))
                throw new Geometry.GeometryException("indices are from 0 to 3 only");

            return strips.ToArray();
        }

        /// <summary>
        /// strips[i] must belong to Faces[i], so strips needs at least Faces.Count entries. For 0
        /// and 2, strips[i][j] supplies the end point of column j, so each strip needs one point
        /// per column.
        /// </summary>
        public void SetSurfaceStrips(int surfaceIndex, SpaceLineStrips[] strips)
        {
            if (surfaceIndex == 1)
            {
                for (int i = 0; i < Faces.Count; i++)
                {
                    RevolvedGridFace f = Faces[i];
                    f.Column_Lines[f.Column_Lines.Count - 1] = strips[i];
                    // Row strips are copies of column points, so each face rebuilds them after its
                    // columns change.
                    f.ConstructP_Lines();
                }
            }
            else if (surfaceIndex == 3)
            {
                for (int i = 0; i < Faces.Count; i++)
                {
                    RevolvedGridFace f = Faces[i];
                    f.Column_Lines[0] = strips[i];
                    f.ConstructP_Lines();
                }
            }
            else if (surfaceIndex == 0)
            {
                for (int i = 0; i < Faces.Count; i++)
                {
                    RevolvedGridFace f = Faces[i];

                    for (int j = 0; j < f.Column_Lines.Count; j++)
                    {
                        // Surface 0 is row 0, so point 0 of every column is overwritten.
                        f.Column_Lines[j][0] = strips[i][j];
                    }

                    f.ConstructP_Lines();
                }
            }
            else if (surfaceIndex == 2)
            {
                for (int i = 0; i < Faces.Count; i++)
                {
                    RevolvedGridFace f = Faces[i];
                    for (int j = 0; j < f.Column_Lines.Count; j++)
                    {
                        int last = f.Column_Lines[j].PointsCount - 1;
                        // Points already equal to the new one are left in place; the row strips
                        // are still rebuilt afterwards.
                        if (f.Column_Lines[j][last].Equals(strips[i][j]))
                            continue;
                        f.Column_Lines[j][last] = strips[i][j];
                    }
                    f.ConstructP_Lines();
                }
            }
            else
                throw new Geometry.GeometryException("indices are from 0 to 3 only");

        }


        /// <summary>
        /// Category groups these switches under "Debug" in a property browser.
        /// </summary>
        [Category("Debug")]
        public bool HideCubes { get; set; } = false;
        [Category("Debug")]
        public bool ShowSurface_0 { get; set; } = false;
        [Category("Debug")]
        public bool ShowSurface_1 { get; set; } = false;
        [Category("Debug")]
        public bool ShowSurface_2 { get; set; } = false;
        [Category("Debug")]
        public bool ShowSurface_3 { get; set; } = false;

        public override void OpenGLRender()
        {
            // The base class draws the hexahedra, which are present only after CalculateCells has
            // run.
            if (!HideCubes)
                base.OpenGLRender();
            if (ShowSurface_0)
            {
                foreach (SpaceLineStrips s in this.Surface_0)
                    s.OpenGLRender();
            }
            if (ShowSurface_1)
            {
                foreach (SpaceLineStrips s in Surface_1)
                    s.OpenGLRender();
            }
            if (ShowSurface_2)
            {
                foreach (SpaceLineStrips s in Surface_2)
                    s.OpenGLRender();
            }
            if (ShowSurface_3)
            {
                foreach (SpaceLineStrips s in Surface_3)
                    s.OpenGLRender();
            }
        }

        /// <summary>
        /// A single angular slice of the grid, stored as a list of column strips; row strips are
        /// derived from those columns. N counts cells across the columns and M counts cells along
        /// each column.
        /// </summary>
        public class RevolvedGridFace : Model, IGrid2D, IGrid
        {
            private readonly int _Cells_M_Count;
            private readonly int _Cells_N_Count;

            public readonly List<SpaceLineStrips> Column_Lines;
            public List<SpaceLineStrips> P_Lines;
            public RevolvedGridFace(MorphedQuadGrid qcg, Axis axis, Geometry.Angle angle)
            {
                List<SpaceLineStrips> temp = new List<SpaceLineStrips>(qcg.ColumnLineStrips.Count);
                this.Column_Lines = new List<SpaceLineStrips>();
                foreach (var i in qcg.ColumnLineStrips)
                {
                    // At angle 0 the source strips are reused as they are, so changes to them are
                    // shared with the source grid; any other angle makes rotated copies.
                    if (angle == 0)
                        temp.Add(i);
                    else
                        temp.Add(i.CopyRotate(axis, angle));
                }
                this.Column_Lines = temp;

                // Cell counts are one less than node counts: 3 columns of 4 points give N = 2 and
                // M = 3. The first column's length stands for all columns.
                this._Cells_N_Count = Column_Lines.Count - 1;
                this._Cells_M_Count = Column_Lines[0].PointsCount - 1;

                ConstructP_Lines();
            }
            /// <summary>
            /// Same as the constructor above, with the rotation fixed to the X axis.
            /// </summary>
            public RevolvedGridFace(MorphedQuadGrid qcg, Geometry.Angle angle)
            {
                List<SpaceLineStrips> temp = new List<SpaceLineStrips>(qcg.ColumnLineStrips.Count);
                foreach (var i in qcg.ColumnLineStrips)
                {
                    if (angle == 0)
                        temp.Add(i);
                    else
                        temp.Add(i.CopyRotate(Axis.X_Axis, angle));
                }
                this.Column_Lines = temp;

                this._Cells_N_Count = Column_Lines.Count - 1;
                this._Cells_M_Count = Column_Lines[0].PointsCount - 1;

                ConstructP_Lines();
            }
            private RevolvedGridFace(List<SpaceLineStrips> lls)
            {
                this.Column_Lines = lls;
                this._Cells_N_Count = Column_Lines.Count - 1;
                this._Cells_M_Count = Column_Lines[0].PointsCount - 1;

                ConstructP_Lines();
            }

            /// <summary>
            /// Transposes the columns: row i gathers point i from each column in column order,
            /// giving M + 1 rows. It replaces the list, so references to the old P_Lines keep the
            /// old rows.
            /// </summary>
            public void ConstructP_Lines()
            {
                this.P_Lines = new List<SpaceLineStrips>();
                for (int i = 0; i < _Cells_M_Count + 1; i++)
                {
                    SpaceLineStrips points = new SpaceLineStrips();
                    for (int j = 0; j < Column_Lines.Count; j++)
                    {
                        points.AddPoint(Column_Lines[j][i]);
                    }
                    P_Lines.Add(points);

                }

            }
            /// <summary>
            /// Returns a new face built from rotated copies and leaves this face unchanged.
            /// Calculate always rotates the base face, so the angle it passes is measured from the
            /// unrotated position.
            /// </summary>
            public RevolvedGridFace Rotate(Axis axis, double angle)
            {
                List<SpaceLineStrips> temp = new List<SpaceLineStrips>(Column_Lines.Count);
                foreach (SpaceLineStrips ssl in this.Column_Lines)
                {
                    temp.Add(ssl.CopyRotate(axis, angle));
                }
                RevolvedGridFace result = new RevolvedGridFace(temp);
                return result;
            }
            public override void OpenGLRender()
            {
                foreach (SpaceLineStrips p in P_Lines)
                    p.OpenGLRender();

                foreach (SpaceLineStrips ssl in this.Column_Lines)
                    ssl.OpenGLRender();
            }

            /// <summary>
            /// i indexes rows (points within a column) and j indexes columns, and both must be at
            /// least 1. The cell spans rows i - 1 to i and columns j - 1 to j: (1, 1) uses points 0
            /// and 1 of columns 0 and 1.
            /// </summary>
            public QuadrilateralCellElement GetCellElement(int i, int j)
            {
                // Current points
                SpacePoint topR = Column_Lines[j][i];
                SpacePoint topL = Column_Lines[j - 1][i];
                SpacePoint botR = Column_Lines[j][i - 1];
                SpacePoint botL = Column_Lines[j - 1][i - 1];



                // New cell
                SpacePoint pl = topL;
                SpacePoint pr = topR;
                SpacePoint br = botR;
                SpacePoint bl = botL;
                // Corners go in the order top-left, bottom-left, bottom-right, top-right.
                return QuadrilateralCellElement.GetOrCreate(pl, bl, br, pr);

            }
            public QuadrilateralCellElement[] GetQuadrilateralCells()
            {
                List<QuadrilateralCellElement> result = new List<QuadrilateralCellElement>();
                // Cells are listed row by row, columns inner, giving M * N cells; the grid in the
                // example above gives 6. CalculateCells relies on this order matching between
                // faces.
                for (int j = 1; j <= _Cells_M_Count; j++)
                {
                    for (int i = 1; i <= _Cells_N_Count; i++)
                    {
                        result.Add(GetCellElement(j, i));

                    }
                }
                return result.ToArray();
            }

            /// <summary>
            /// Flattens column by column, so a node's position is its column index times that
            /// column's length plus its index in the column.
            /// </summary>
            public SpacePoint[] GetGridPoints()
            {

                IEnumerable<SpacePoint> result =
              from l in Column_Lines
              from p in l.Points
              select p;
                return result.ToArray();
            }

            public SpacePoint[] GetOuterPoints()
            {
                throw new NotSupportedException();
            }

            /// <summary>
            /// Node numbers start at 1 and follow the order of GetGridPoints.
            /// </summary>
            public NodeInformation[] NodesInformation()
            {
                SpacePoint[] points = GetGridPoints();
                List<NodeInformation> info = new List<NodeInformation>(points.Length);
                for (int i = 0; i < points.Length; i++)
                    info.Add(new NodeInformation
                    {
                        Index = i + 1,
                        x = points[i].Center.X,
                        y = points[i].Center.Y,
                        z = points[i].Center.Z
                    });
                return info.ToArray();
            }

            public FaceInformation[] FacesInformation()
            {
                throw new NotSupportedException();
            }
        }
    }
}
