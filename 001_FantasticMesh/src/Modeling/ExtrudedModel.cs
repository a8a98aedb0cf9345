/*
 * Builds a swept solid from a one-dimensional outline by copying the outline into stacked layers
 * and stitching neighbouring layers together with quadrilaterals. Each layer is shifted further
 * along the outline's normal and turned further about it. The parameterised constructor derives
 * TargetSurface as a moved and twisted copy of SourceSurface and then calls PrepareModel.
 * PrepareModel fills Surfaces, builds the strips in _LayerStripQuads and has QuadrilateralRenderer
 * compute vertex normals, and OpenGLRender only hands those strips to the renderer. A display-list
 * path that joins SourceSurface straight to TargetSurface sits beside this, and GraphicDispose
 * frees its list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OpenTK.Graphics.OpenGL;
using Geometry;

namespace FantasticMesh.Modeling
{
    public class ExtrudedModel : Model
    {
        private readonly double _ExtrusionLength;
        private readonly int _segments;
        private readonly Angle _TwsitingAngle;
        public readonly I1DTopology SourceSurface;
        public readonly I1DTopology TargetSurface;
        List<GeneralVector> EndSurface;
        List<List<GeneralVector>> Surfaces;


        /// <summary>
        /// One array per gap between neighbouring layers, each holding one quad per pair of
        /// neighbouring outline points.
        /// </summary>
        Quadrilateral[][] _LayerStripQuads = null;

        /// <summary>
        /// Builds no geometry: SourceSurface stays null and _LayerStripQuads is never filled.
        /// </summary>
        public ExtrudedModel()
        {
            SurfaceMaterial = Materials.Polished_Gold;
        }
        public ExtrudedModel(I1DTopology surface, double length, double twistingAngle, int segments)
        {
            this.SourceSurface = surface;
            this._ExtrusionLength = length;
            _segments = segments;
            this._TwsitingAngle = twistingAngle;


            this.TargetSurface = (I1DTopology)this.SourceSurface.Copy();
            TargetSurface.MoveAlongNormal(_ExtrusionLength);
            TargetSurface.Twist(twistingAngle);

            PrepareModel();
        }


        /// <summary>
        /// Extrusion length in millimeter
        /// </summary>
        public double ExtrusionLength
        {
            get
            {
                return _ExtrusionLength;
            }
        }
        /// <summary>
        /// QuantitySystem Version of ExtrusionLength property
        /// </summary>
        public String ExtrusionLengthQuantity
        {
            get
            {
                return _ExtrusionLength + "<mm>";
            }
        }
        public int Segments { get { return _segments; } }

        void PrepareModel()
        {
            if (Surfaces == null)
            {
                Surfaces = new List<List<GeneralVector>>();
                // Layer i sits i·length/segments along the normal and is turned by
                // i·angle/segments. With length 10, 4 segments and an angle of 90, the layers sit
                // at 0, 2.5, 5, 7.5 and 10 with turns of 0, 22.5, 45, 67.5 and 90. segments must
                // be positive, since both steps divide by it.
                double LayerSeparation = this._ExtrusionLength / _segments;
                // The Angle is converted to float before it is divided.
                double LayerTwisting = (float)this._TwsitingAngle / this._segments;

                double CumulativeAngle = 0;
                // Runs segments + 1 times because both the untouched start layer and the final end
                // layer are needed.
                for (int i = 0; i <= _segments; i++)
                {
                    GeneralVector Separation = SourceSurface.NormalAxis.Vector.Extend(i * LayerSeparation);
                    List<GeneralVector> LayerTopology = new List<GeneralVector>(SourceSurface.OneDimensionPoints.Count);
                    foreach (var vertex in SourceSurface.OneDimensionPoints)
                    {
                        GeneralVector point = vertex + Separation;
                        // Each point is shifted first and then revolved about the source normal
                        // axis by the angle reached so far, so layer 0 is the untwisted source
                        // outline.
                        point = SourceSurface.NormalAxis.Revolve(point, CumulativeAngle);
                        LayerTopology.Add(point);
                    }
                    Surfaces.Add(LayerTopology);

                    CumulativeAngle += LayerTwisting;
                }
            }

            // The count comes from TargetSurface, a copy of SourceSurface, and is used to index
            // every layer.
            int onedim = TargetSurface.OneDimensionPoints.Count;

            _LayerStripQuads = new Quadrilateral[Surfaces.Count - 1][];

            for (int i = 0; i < Surfaces.Count - 1; i++)
            {
                var layer1 = Surfaces[i];
                // Inside this loop the condition always holds, so layer2 is always the layer after
                // layer1.
                var layer2 = Surfaces[i < Surfaces.Count ? i + 1 : 0];

                _LayerStripQuads[i] = new Quadrilateral[onedim - 1];

                for (int j = 0; j < onedim - 1; j++)
                {
                    var TopLeft = layer1[j];
                    var BottomLeft = layer2[j];
                    var TopRight = layer1[j + 1];
                    var BottomRight = layer2[j + 1];

                    var quad = new Quadrilateral() { TopLeft = TopLeft, TopRight = TopRight, BottomLeft = BottomLeft, BottomRight = BottomRight };

                    _LayerStripQuads[i][j] = quad;
                }
            }

            QuadrilateralRenderer.CalculateVertexNormals(_LayerStripQuads);
        }



        /// <summary>
        /// Display-list name created on the first legacy draw and reused after that; GraphicDispose
        /// deletes it.
        /// </summary>
        int? ListName = null;
        [Obsolete]
        void LegacyDrawExtrudedModel()
        {
            if (!ListName.HasValue)
            {
                // These quads join each SourceSurface point directly to the matching TargetSurface
                // point, with no intermediate layers.
                List<Quadrilateral> Quadrilaterals = new List<Quadrilateral>(TargetSurface.OneDimensionPoints.Count - 1);
                for (int i = 0; i < TargetSurface.OneDimensionPoints.Count - 1; i++)
                {

                    GeneralVector item1 = SourceSurface.OneDimensionPoints.ElementAt(i);
                    GeneralVector item2 = TargetSurface.OneDimensionPoints.ElementAt(i);

                    GeneralVector item1next = TargetSurface.OneDimensionPoints.ElementAt(i + 1);
                    GeneralVector item2next = SourceSurface.OneDimensionPoints.ElementAt(i + 1);

                    Quadrilateral quad = new Quadrilateral()
                    {
                        TopLeft = item2,
                        BottomLeft = item1,
                        TopRight = item1next,
                        BottomRight = item2next
                    };
                    Quadrilaterals.Add(quad);
                }

                ListName = GL.GenLists(1);
                GL.NewList(ListName.Value, ListMode.Compile);
                // The list is compiled once, and later calls only replay it through CallList.
                GL.Begin(BeginMode.TriangleStrip);
                foreach (var quad in Quadrilaterals)
                {
                    var q = quad;
                    GL.Normal3(q.Normal.X1, q.Normal.X2, q.Normal.X3);
                    GL.Vertex3(q.TopLeft.X1, q.TopLeft.X2, q.TopLeft.X3);
                    GL.Vertex3(q.BottomLeft.X1, q.BottomLeft.X2, q.BottomLeft.X3);
                    GL.Vertex3(q.TopRight.X1, q.TopRight.X2, q.TopRight.X3);
                    GL.Vertex3(q.BottomRight.X1, q.BottomRight.X2, q.BottomRight.X3);
                }
                GL.End();
                GL.EndList();
            }
            GL.CallList(ListName.Value);
        }

        public override void GraphicDispose()
        {
            if (ListName.HasValue)
            {
                GL.DeleteLists(ListName.Value, 1);
            }
            base.GraphicDispose();
        }

        public override void OpenGLRender()
        {
            QuadrilateralRenderer.RenderQuadStrips(_LayerStripQuads);
        }
    }
}
