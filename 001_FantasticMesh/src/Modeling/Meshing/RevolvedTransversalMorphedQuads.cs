/*
 * Builds a hexahedral grid by sweeping cross-sections along a one-dimensional model. At each
 * parameter step, a circle centred on the X axis is paired with a smaller inner rectangle, and the
 * pair goes into LongGrids. Once all sections are in, LongGrids is gridded and its hexahedron
 * layers become this grid's layers. Changing Partitions or BasePartitions reruns the whole build
 * and drops any cached OpenGL display list.
 */
using System;

using OpenTK.Graphics.OpenGL;

using Geometry;

namespace FantasticMesh.Modeling.Meshing
{
    /// <summary>
    /// Malla hexaedrica generada por revolucion, alrededor del eje X, en torno a un pielago de cuadrilateros morfologicos en paralelo transversal.
    /// </summary>
    public class RevolvedTransversalMorphedQuads : HexahedralGrid
    {
        /// <summary>
        /// _Partitions sets the steps along the curve and _BasePartitions the divisions inside each
        /// cross-section; the constructor gives both the same value.
        /// </summary>
        private int _Partitions, _BasePartitions;
        private I1DTopology _Model;
        const double CircleToSquarePercentage = 0.6;

        private LongitudinalTransversalMorphedQuads LongGrids;
        /// <summary>
        /// Each set rebuilds the full mesh, so setting both properties builds it twice.
        /// </summary>
        public int BasePartitions
        {
            get
            {
                return _BasePartitions;
            }
            set
            {
                _BasePartitions = value;
                Calculate();
            }
        }
        public int Partitions
        {
            get
            {
                return _Partitions;
            }
            set
            {
                _Partitions = value;
                Calculate();
            }
        }       

        /// <summary>
        /// Display list id; it is only created in the display-list render mode, and Calculate
        /// deletes it so an outdated list is not replayed.
        /// </summary>
        int? ListName;

        public RevolvedTransversalMorphedQuads(I1DTopology model, int partitions)
        {
            _Partitions = partitions;
            _BasePartitions = partitions;
            _Model = model;
            Calculate();
        }

        private void ConstructGridCirclesAlongCurve(ICurve curve)
        {
            // With _Partitions at 4, the loop runs at t = 0, 0.25, 0.5 and 0.75; four sections is
            // not above 4, so the closing section at t = 1 makes five.
            double partitionIncrement = 1.0d / _Partitions;

            // Divisions of the ring between rectangle and circle: 40% of BasePartitions, truncated
            // and at least 1, so 10 gives 4 and 2 gives 1.
            int n_decrements = (int)(0.4 * _BasePartitions);
            if (n_decrements < 1)
                n_decrements = 1;

            // Lets the closing check count only the sections added for this curve when several
            // curves feed the same LongGrids.
            int startCount = LongGrids.Count;
            //Asumimos que la curva siempre es de x >= 0.
            for (double t = 0.0f; t < 1.0f; t += partitionIncrement)
            {
                GeneralVector curvePoint = curve.ExecuteGeneralCurveEquation(t);

                // The section lies in the plane normal to +X at the curve point's X1, with the
                // curve's X2 as radius, so the curve is turned about the X axis.
                MorphedQuad tubePart = MorphedQuad.MakeCircleCell(
                        GeneralVector.Cartesian(curvePoint.X1, 0, 0),
                        GeneralVector.Cartesian(1, 0, 0),
                        curvePoint.X2);
                MorphedQuad barePart = tubePart.GetSmallerRectangularQuadCell(CircleToSquarePercentage);

                TransversalMorphedQuads tMorphQC = new TransversalMorphedQuads(_BasePartitions);
                // The rectangle goes first: TransversalMorphedQuads grids its first cell with
                // BasePartitions, and the ring out to the circle with n_decrements by
                // BasePartitions divisions.
                tMorphQC.AddCell(barePart);
                tMorphQC.AddCell(tubePart, n_decrements);

                LongGrids.Add(tMorphQC);
            }
            // Adds a closing section at t = 1 unless the loop for this curve already produced more
            // than _Partitions sections, the last of which then lies at the curve end.
            if (LongGrids.Count - startCount <= _Partitions)
            {
                GeneralVector curvePoint = curve.ExecuteGeneralCurveEquation(1.0f);

                MorphedQuad tubePart = MorphedQuad.MakeCircleCell(
                        GeneralVector.Cartesian(curvePoint.X1, 0, 0),
                        GeneralVector.Cartesian(1, 0, 0),
                        curvePoint.X2);
                MorphedQuad barePart = tubePart.GetSmallerRectangularQuadCell(CircleToSquarePercentage);

                TransversalMorphedQuads tMorphQC = new TransversalMorphedQuads(_BasePartitions);
                tMorphQC.AddCell(barePart);
                tMorphQC.AddCell(tubePart, n_decrements);

                LongGrids.Add(tMorphQC);
            }
        }

        private void MakeGridAroundXAxis()
        {
            if (LongGrids != null)
            {
                // The previous collection is released before a new one replaces it.
                LongGrids.ClearMemory();
                LongGrids = null;
            }
            LongGrids = new LongitudinalTransversalMorphedQuads();

            if (_Model.IsStrip)
            {
                // A strip model is swept curve by curve into one collection; between curves the
                // last layer is dropped, so the next curve's first section takes its place.
                ICurve[] parts = _Model.GetEnclosedCurves();
                for (int i = 0; i < parts.Length; i++)
                {
                    ICurve enclosedCurve = parts[i];
                    ConstructGridCirclesAlongCurve(enclosedCurve);
                    if (i < parts.Length - 1)
                    {
                        LongGrids.RemoveLastLayer();
                    }
                }
            }
            else
            {
                ConstructGridCirclesAlongCurve(_Model);
            }

            // Gridding runs only after every section is added, and HexahedronBlockLayers then
            // takes the resulting layers.
            LongGrids.MakeGrid();
            HexahedronBlockLayers = LongGrids.GetHexahedronLayers();
        }

        public void Calculate()
        {
            if (ListName.HasValue)
            {
                GL.DeleteLists(ListName.Value, 1);
                ListName = null;
            }
            MakeGridAroundXAxis();
        }

        private void LightGLRender()
        {
            LongGrids.FirstFace.OpenGLRender();
            LongGrids.LastFace.OpenGLRender();
        }

        private void HeavyGLRender()
        {
            const int OPENGl_LIST = 0;
            const int IMMEDIATE_MODE = 1;
            const int VBO = 2;
            // MODE is fixed to VBO, so only the vertex-buffer branch runs and the other two are
            // never reached.
            const int MODE = VBO;

            int t1 = System.Environment.TickCount;

            if (MODE == OPENGl_LIST)
            {
                if (ListName.HasValue)
                {
                    GL.CallList(ListName.Value);
                }
                else
                {
                    // The first call compiles the drawing into a list while executing it; later
                    // calls replay that list until Calculate deletes it.
                    ListName = GL.GenLists(1);
                    GL.NewList(ListName.Value, ListMode.CompileAndExecute);

                    LongGrids.OpenGLRender();

                    GL.EndList();
                }
            }

            if (MODE == IMMEDIATE_MODE)
                LongGrids.OpenGLRender();

            if (MODE == VBO)
            {
                // Vertex arrays are enabled just for the VBO draw and disabled after it.
                GL.EnableClientState(ArrayCap.VertexArray);

                LongGrids.VBORender(true);

                GL.DisableClientState(ArrayCap.VertexArray);
            }

            // The elapsed milliseconds of the render go to debug output.
            int resr = System.Environment.TickCount - t1;
            System.Diagnostics.Debug.WriteLine(resr);

        }

        // PROBLEMA: Las listas se borran antes que Open GL este listo para borrarlas. Se debe borrar puntualmente, no en el destructor de la clase.
        ~RevolvedTransversalMorphedQuads()
        {
        }
    }
}
