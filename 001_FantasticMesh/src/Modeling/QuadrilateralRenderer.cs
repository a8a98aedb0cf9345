/*
 * Smooths and draws layered rings of quadrilaterals with OpenGL immediate mode. The input is an
 * array of strips, each an ordered run of quads, and the strips form a closed loop, so the first
 * and last strips are neighbours. CalculateVertexNormals stores, for each quad corner, a normal
 * averaged from the four quads meeting there. RenderQuadStrips must run after it because it only
 * reads those stored normals. HeavyRenderQuadStrips averages and draws in one pass without storing
 * anything.
 */
using Geometry;
using OpenTK.Graphics.OpenGL;
using System;
using System.Collections.Generic;

namespace FantasticMesh.Modeling
{
    public static class QuadrilateralRenderer
    {
        public static void CalculateVertexNormals(Quadrilateral[][] LayerStripQuads)
        {

            for (int id = 0; id < LayerStripQuads.Length; id++)
            {
                Quadrilateral[] currentStrip = LayerStripQuads[id];
                // Strips wrap around: with 3 strips, strip 0 has previous 2 and next 1, and strip
                // 2 has next 0. Every quad index read below must also exist in both neighbouring
                // strips.
                int previousId = id > 0 ? id - 1 : LayerStripQuads.Length - 1;
                int nextId = id < LayerStripQuads.Length - 1 ? id + 1 : 0;

                for (int i = 0; i < currentStrip.Length; i++)
                {
                    // End quads of a strip first get the flat face normal on all four corners. The
                    // blocks below then overwrite the inner corners, so only the strip's open ends
                    // keep the flat normal. A strip of one quad keeps it on every corner.
                    if (i == 0 || i == currentStrip.Length - 1)
                    {
                        LayerStripQuads[id][i].TopLeft_VertexNormal = LayerStripQuads[id][i].Normal;
                        LayerStripQuads[id][i].BottomLeft_VertextNormal = LayerStripQuads[id][i].Normal;
                        LayerStripQuads[id][i].TopRight_VertexNormal = LayerStripQuads[id][i].Normal;
                        LayerStripQuads[id][i].BottomRight_VertexNormal = LayerStripQuads[id][i].Normal;
                    }

                    if (i > 0)
                    {
                        // The top-left corner is shared by this quad, the quad before it, and the
                        // same two quads in the previous strip. Their face normals are summed and
                        // normalized.
                        GeneralVector v0 = LayerStripQuads[previousId][i - 1].Normal;
                        GeneralVector v1 = LayerStripQuads[previousId][i].Normal;
                        GeneralVector v2 = LayerStripQuads[id][i - 1].Normal;
                        GeneralVector v3 = LayerStripQuads[id][i].Normal;
                        LayerStripQuads[id][i].TopLeft_VertexNormal = ((v0 + v1 + v2 + v3) / 4).Normalized();
                    }

                    if (i > 0)
                    {
                        // The bottom-left corner uses the next strip in place of the previous one.
                        GeneralVector v0 = LayerStripQuads[id][i - 1].Normal;
                        GeneralVector v1 = LayerStripQuads[id][i].Normal;
                        GeneralVector v2 = LayerStripQuads[nextId][i - 1].Normal;
                        GeneralVector v3 = LayerStripQuads[nextId][i].Normal;
                        LayerStripQuads[id][i].BottomLeft_VertextNormal = ((v0 + v1 + v2 + v3) / 4).Normalized();
                    }

                    // The right corners use quad i+1 instead of i-1, so they run for every quad
                    // except the last. Example: in a 3-quad strip, quad 0 keeps flat left corners,
                    // and its right corners average quads 0 and 1 of this strip and of the
                    // neighbouring strip.
                    if (i < currentStrip.Length - 1)
                    {
                        GeneralVector v0 = LayerStripQuads[previousId][i + 1].Normal;
                        GeneralVector v1 = LayerStripQuads[previousId][i].Normal;
                        GeneralVector v2 = LayerStripQuads[id][i + 1].Normal;
                        GeneralVector v3 = LayerStripQuads[id][i].Normal;
                        LayerStripQuads[id][i].TopRight_VertexNormal = ((v0 + v1 + v2 + v3) / 4).Normalized();
                    }

                    if (i < currentStrip.Length - 1)
                    {
                        GeneralVector v0 = LayerStripQuads[id][i + 1].Normal;
                        GeneralVector v1 = LayerStripQuads[id][i].Normal;
                        GeneralVector v2 = LayerStripQuads[nextId][i + 1].Normal;
                        GeneralVector v3 = LayerStripQuads[nextId][i].Normal;
                        LayerStripQuads[id][i].BottomRight_VertexNormal = ((v0 + v1 + v2 + v3) / 4).Normalized();
                    }
                }
            }
        }

        public static void RenderQuadStrips(Quadrilateral[][] LayerStripQuads)
        {
            for (int id = 0; id < LayerStripQuads.Length; id++)
            {
                Quadrilateral[] currentStrip = LayerStripQuads[id];
                int previousId = id > 0 ? id - 1 : LayerStripQuads.Length - 1;
                int nextId = id < LayerStripQuads.Length - 1 ? id + 1 : 0;

                // Each quad sends four vertices, in the order top-left, bottom-left, top-right,
                // bottom-right, into one quad strip per layer strip. GL.End closes that strip
                // before the next one begins.
                GL.Begin(BeginMode.QuadStrip);
                for (int i = 0; i < currentStrip.Length; i++)
                {
                    var q = currentStrip[i];

                    // TOP LEFT
                    GL.Normal3(q.TopLeft_VertexNormal.X1,q.TopLeft_VertexNormal.X2,q.TopLeft_VertexNormal.X3);
                    GL.Vertex3(q.TopLeft.X1, q.TopLeft.X2, q.TopLeft.X3);


                    
                    // Each normal is issued before its vertex because OpenGL attaches the current
                    // normal to the next vertex sent.
                    GL.Normal3(q.BottomLeft_VertextNormal.X1, q.BottomLeft_VertextNormal.X2, q.BottomLeft_VertextNormal.X3);
                    GL.Vertex3(q.BottomLeft.X1, q.BottomLeft.X2, q.BottomLeft.X3);

                    // Top Right
                    GL.Normal3(q.TopRight_VertexNormal.X1, q.TopRight_VertexNormal.X2, q.TopRight_VertexNormal.X3);
                    GL.Vertex3(q.TopRight.X1, q.TopRight.X2, q.TopRight.X3);

                    //bootom Right
                    GL.Normal3(q.BottomRight_VertexNormal.X1, q.BottomRight_VertexNormal.X2, q.BottomRight_VertexNormal.X3);
                    GL.Vertex3(q.BottomRight.X1, q.BottomRight.X2, q.BottomRight.X3);

                }

                GL.End();
            }
        }

        /// <summary>
        /// Uses the same corner averaging as CalculateVertexNormals, but recomputes it while
        /// drawing, up to four times per quad on every call, and takes a List per strip.
        /// </summary>
        [Obsolete("Don't use it, CalculateVertexNormals(...), then RenderQuadStrips(...)")]
        public static void HeavyRenderQuadStrips(List<Quadrilateral>[] LayerStripQuads)
        {
            
            // Where a corner's condition fails, no normal is sent, so that vertex reuses the last
            // normal issued. At i = 0 the face normal covers top-left and bottom-left. At the last
            // quad, the averaged bottom-left normal carries over to both right corners, whereas
            // the stored version keeps the flat normal there.
            for (int id = 0; id < LayerStripQuads.Length; id++)
            {
                List<Quadrilateral> currentStrip = LayerStripQuads[id];
                int previousId = id > 0 ? id - 1 : LayerStripQuads.Length - 1;
                int nextId = id < LayerStripQuads.Length - 1 ? id + 1 : 0;

                GL.Begin(BeginMode.QuadStrip);
                for (int i = 0; i < currentStrip.Count; i++)
                {
                    Quadrilateral q = currentStrip[i];

                    // TOP LEFT

                    if (i == 0 || i == currentStrip.Count - 1)
                        GL.Normal3(q.Normal.X1, q.Normal.X2, q.Normal.X3);



                    // At the last quad this runs after the face normal was sent, so it replaces
                    // that normal for top-left.
                    if (i > 0)
                    {
                        GeneralVector v0 = LayerStripQuads[previousId][i - 1].Normal;
                        GeneralVector v1 = LayerStripQuads[previousId][i].Normal;
                        GeneralVector v2 = LayerStripQuads[id][i - 1].Normal;
                        GeneralVector v3 = LayerStripQuads[id][i].Normal;
                        GeneralVector avg = ((v0 + v1 + v2 + v3) / 4).Normalized();
                        GL.Normal3(avg.X1, avg.X2, avg.X3);
                    }

                    GL.Vertex3(q.TopLeft.X1, q.TopLeft.X2, q.TopLeft.X3);

                    if (i > 0)
                    {
                        GeneralVector v0 = LayerStripQuads[id][i - 1].Normal;
                        GeneralVector v1 = LayerStripQuads[id][i].Normal;
                        GeneralVector v2 = LayerStripQuads[nextId][i - 1].Normal;
                        GeneralVector v3 = LayerStripQuads[nextId][i].Normal;
                        GeneralVector avg = ((v0 + v1 + v2 + v3) / 4).Normalized();
                        GL.Normal3(avg.X1, avg.X2, avg.X3);
                    }
                    GL.Vertex3(q.BottomLeft.X1, q.BottomLeft.X2, q.BottomLeft.X3);

                    // Top Right

                    if (i < currentStrip.Count - 1)
                    {
                        GeneralVector v0 = LayerStripQuads[previousId][i + 1].Normal;
                        GeneralVector v1 = LayerStripQuads[previousId][i].Normal;
                        GeneralVector v2 = LayerStripQuads[id][i + 1].Normal;
                        GeneralVector v3 = LayerStripQuads[id][i].Normal;
                        GeneralVector avg = ((v0 + v1 + v2 + v3) / 4).Normalized();
                        GL.Normal3(avg.X1, avg.X2, avg.X3);
                    }
                    GL.Vertex3(q.TopRight.X1, q.TopRight.X2, q.TopRight.X3);

                    //bootom Right

                    if (i < currentStrip.Count - 1)
                    {
                        GeneralVector v0 = LayerStripQuads[id][i + 1].Normal;
                        GeneralVector v1 = LayerStripQuads[id][i].Normal;
                        GeneralVector v2 = LayerStripQuads[nextId][i + 1].Normal;
                        GeneralVector v3 = LayerStripQuads[nextId][i].Normal;
                        GeneralVector avg = ((v0 + v1 + v2 + v3) / 4).Normalized();
                        GL.Normal3(avg.X1, avg.X2, avg.X3);
                    }
                    GL.Vertex3(q.BottomRight.X1, q.BottomRight.X2, q.BottomRight.X3);

                }

                GL.End();
            }
        }
    }
}
