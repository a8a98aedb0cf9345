/*
 * Models a hollow cylinder, a tube with an inner radius, an outer radius and a height, and draws
 * its faces in immediate-mode OpenGL. Model samples the inner and outer circles once at z = 0. It
 * then builds each face as a quad strip from those samples, and the closing-cap helper lifts
 * vertices to the full height. Each face is switched on or off by its Show flag. OpenGLRender
 * wraps the drawing in saved GL attributes and a saved matrix, translated to Center.
 */
using OpenTK.Graphics.OpenGL;
using System.Collections.Generic;

using Geometry;
using Geometry.CoordinateSystem.Base;

using QuantitySystem;
using QuantitySystem.Units;
using QuantitySystem.Units.Metric.SI;
using QuantitySystem.Quantities.BaseQuantities;
using System;

namespace FantasticMesh.Modeling
{
    public class HollowCylinder : Model
    {
        #region Properties

        public PolarLength<double> InnerRadius { get; set; }
        public PolarLength<double> OuterRadius { get; set; }
        public Length<double> Height { get; set; }
        public int Segments { get; set; }

        public bool ShowTopFace { get; set; }
        public bool ShowBottomFace { get; set; }
        public bool ShowInnerCircularFace { get; set; }
        public bool ShowOuterCircularFace { get; set; }
        public bool ShowNormals { get; set; }
        #endregion

        #region Constructors

        /// <summary>
        /// Radii are stored in the mm! unit and the height in millimetres. The cylinder starts with
        /// 40 segments, all four faces shown, normals hidden and Center at the origin.
        /// </summary>
        public HollowCylinder(double innerRadius, double outerRadius, double height)
        {
            var mm = Unit.Parse("mm!");

            InnerRadius = (PolarLength<double>)mm.GetThisUnitQuantity(innerRadius);
            OuterRadius = (PolarLength<double>)mm.GetThisUnitQuantity(outerRadius);
            
            Height = (Length<double>)(MetricUnit.Milli<Metre>(height));

            Segments = 40;

            ShowTopFace = true;
            ShowBottomFace = true;
            ShowInnerCircularFace = true;
            ShowOuterCircularFace = true;
            ShowNormals = false;

            Center = GeneralVector.Cartesian(0, 0, 0);
        }

        #endregion

        
        #region Opengl Rendering

        private void Model()
        {
            // Example: 40 segments give dA ≈ 0.157 rad.
            double dA = (2 * System.Math.PI) / Segments;

            List<GeneralVector> bottoms = new(Segments);
            List<GeneralVector> tops = new(Segments);

            // The <= bound gives Segments + 1 samples, the last at 2π, which repeats the first so
            // each strip closes. tops holds the outer-radius points and bottoms the inner-radius
            // points, all at z = 0.
            for (int c = 0; c <= Segments; c++)
            {
                var a = c * dA; // Angle

                var AA = GeneralVector.Cylindrical(OuterRadius.Value, a, 0);

                tops.Add(AA);

                var BB = GeneralVector.Cylindrical(InnerRadius.Value, a, 0);

                bottoms.Add(BB);
            }

            // addvertex sets each point's z to 0 and addvertexclosecap sets it to Height.Value, so
            // the same samples serve both ends of the tube.
            var addvertex = new System.Action<GeneralVector>(rp =>
            {
                var x = rp.ClonePoint(CoordinateSystems.CartesianCoordinates);
                GL.Vertex3(x.X1, x.X2, 0);
            });
            var addvertexclosecap = new System.Action<GeneralVector>(rp =>
            {
                var x = rp.ClonePoint(CoordinateSystems.CartesianCoordinates);
                GL.Vertex3(x.X1, x.X2, Height.Value);
            });

            Material.Silver.ApplyMaterial(MaterialFace.Front);
            if (ShowBottomFace)
            {
                // Alternating inner and outer samples forms the flat ring; this bottom ring faces
                // -Z and the top ring below faces +Z.
                GL.Begin(PrimitiveType.QuadStrip);
                GL.Normal3(0, 0, -1);
                for (int c = 0; c <= Segments; c++)
                {
                    addvertex(bottoms[c]);
                    addvertex(tops[c]);
                }
                GL.End();

            }

            Material.Silver.ApplyMaterial(MaterialFace.Front);
            if (ShowTopFace)
            {
                GL.Begin(PrimitiveType.QuadStrip);
                GL.Normal3(0, 0, 1);
                for (int c = 0; c <= Segments; c++)
                {
                    addvertexclosecap(bottoms[c]);
                    addvertexclosecap(tops[c]);
                }
                GL.End();
            }


            Material.Polished_Gold.ApplyMaterial(MaterialFace.Front);
            if (ShowInnerCircularFace)
            {
                GL.Begin(PrimitiveType.QuadStrip);
                for (int c = 0; c <= Segments; c++)
                {
                    // Each normal comes from the outer point halfway in angle between samples c
                    // and c + 1, found by averaging the second cylindrical coordinate, which is
                    // the angle given to Cylindrical. With 40 segments, the first normal points at
                    // about 0.0785 rad. At c == Segments no normal is set, so the last pair keeps
                    // the previous one.
                    if (c < Segments)
                    {
                        var m = tops[c + 1].ClonePoint();
                        m.X2 = (m.X2 + tops[c].X2) / 2;

                        // Subtracting the point from the origin makes the inner face's normal
                        // point inward, toward the axis.
                        var NV/*normal vector*/ = (GeneralVector.Cartesian(0, 0, 0) - m.ClonePoint(CoordinateSystems.CartesianCoordinates));
                        GL.Normal3(NV[1], NV[2], NV[3]);
                    }

                    addvertex(bottoms[c]);
                    addvertexclosecap(bottoms[c]);
                }
                GL.End();
            }
            
            Material.Polished_Gold.ApplyMaterial(MaterialFace.Front);
            if (ShowOuterCircularFace)
            {
                // Draws lines from the origin to each mid-angle outer point in the z = 0 plane,
                // showing the directions of the outer face's normals.
                if (ShowNormals)
                {
                    GL.Begin(PrimitiveType.Lines);
                    for (int c = 0; c <= Segments; c++)
                    {
                        if (c < Segments)
                        {
                            var m = tops[c + 1].ClonePoint();
                            m.X2 = (m.X2 + tops[c].X2) / 2;
                            var NV/*normal vector*/ = m.ClonePoint(CoordinateSystems.CartesianCoordinates);
                            GL.Vertex3(0, 0, 0);
                            GL.Vertex3(NV[1], NV[2], NV[3]);
                        }

                    }
                    GL.End();
                }


                GL.Begin(PrimitiveType.QuadStrip);
                for (int c = 0; c <= Segments; c++)
                {
                    if (c < Segments)
                    {
                        var m = tops[c + 1].ClonePoint();
                        m.X2 = (m.X2 + tops[c].X2) / 2;
                        // Here the mid-angle point itself is used as the normal, so it points
                        // outward, away from the axis.
                        var NV/*normal vector*/ = m.ClonePoint(CoordinateSystems.CartesianCoordinates);
                        GL.Normal3(NV[1], NV[2], NV[3]);
                    }
                    addvertex(tops[c]);
                    addvertexclosecap(tops[c]);
                }
                GL.End();
            }

        }

        public override void OpenGLRender()
        {
            // Saving all attributes and the matrix stops the materials and translation set here
            // from carrying over to models drawn afterwards.
            GL.PushAttrib(OpenTK.Graphics.OpenGL.AttribMask.AllAttribBits);
            {
                GL.PushMatrix();
                {
                    GL.Translate(this.Center.X1, Center.X2, Center.X3);

                    Model();
                }
                GL.PopMatrix();
            }
            GL.PopAttrib();
        }

        #endregion

        public override string Name => $"Hollow Cylinder (r1={InnerRadius.ToShortString()}, r2={OuterRadius.ToShortString()}, h={Height.ToShortString()})";
        public override string ToString() => Name;
    }

}
