/*
 * Draws a SpaceLine as rings of points on a cylinder of the given radius. The points are built
 * once around the model z axis from the line length. The matrix is then moved and turned so that
 * axis lies along the segment. OpenGLRender runs these steps in order inside a pushed matrix and
 * attribute state.
 */
using Geometry;
using Geometry.CoordinateSystem;
using OpenTK.Graphics.OpenGL;
using System;
using System.Collections.Generic;


namespace FantasticMesh.Modeling
{
    public class LineString : Model
    {
        private readonly SpaceLine Line;
        private readonly double Radius;
        // Model points
        private List<GeneralVector>[] Layers = null;
        /// <summary>
        /// The model has 5 rings along the line, each split into 30 angle steps.
        /// </summary>
        private int LineSegments = 5;
        private int RadialSegments = 30;

        public LineString(SpaceLine line, double radius)
        {
            this.Line = line;
            this.Radius = radius;
        }

        private void PrepareModel()
        {
            // The rings are built only on the first call, so later endpoint moves keep the length
            // used then.
            if (Layers == null)
            {
                // Creating the line string model
                GeneralVector axis = Line.LastPoint - Line.FirstPoint;

                double angle_delta = (2 * Math.PI / RadialSegments);

                Layers = new List<GeneralVector>[LineSegments];

                // String height
                SpaceLine curve = Line;
                double d_length = curve.Length;

                for (int ls = 0; ls < LineSegments; ls++)
                {
                    List<GeneralVector> currentLayer = new List<GeneralVector>(RadialSegments);
                    // Rings sit at ls * length / 5, so a length of 10 puts them at 0, 2, 4, 6 and
                    // 8.
                    double radial_h = ls * d_length / LineSegments; // Bar height

                    // The <= adds a 31st point at angle 2π, which falls on the angle 0 point.
                    for (int rs = 0; rs <= RadialSegments; rs++)
                    {
                        double angle = rs * angle_delta;
                        GeneralVector spVector = GeneralVector.Cylindrical(Radius, angle, radial_h).ClonePoint(CoordinateSystems.CartesianCoordinates);
                        currentLayer.Add(spVector);
                    }

                    Layers[ls] = currentLayer;
                }

            }
        }

        private void DrawString()
        {
            // Drawing string
            // Draw each layer
            foreach (List<GeneralVector> layer in Layers)
            {
                GL.Begin(BeginMode.Lines);
                foreach (GeneralVector sp in layer)
                {
                    GL.Vertex3(sp.X1, sp.X2, sp.X3);
                }
                GL.End();
            }
        }

        private void ApplyLineTransform()
        {
            // Moves the model origin to the first point and turns the z axis onto the line axis
            GeneralVector first = Line.FirstPoint.ClonePoint(CoordinateSystems.CartesianCoordinates);
            GeneralVector last = Line.LastPoint.ClonePoint(CoordinateSystems.CartesianCoordinates);
            double ax = last.X1 - first.X1;
            double ay = last.X2 - first.X2;
            double az = last.X3 - first.X3;
            double len = Math.Sqrt(ax * ax + ay * ay + az * az);
            GL.Translate(first.X1, first.X2, first.X3);
            // A zero-length line keeps only the translation.
            if (len == 0)
                return;
            // This is the angle from model z to the line, in degrees for GL.Rotate, and the clamp
            // keeps rounding inside acos's range. The axis (-ay, ax, 0) is z crossed with the
            // line, so (1, 0, 0) turns 90° about y and moves z onto x.
            double angle = Math.Acos(Math.Max(-1.0, Math.Min(1.0, az / len))) * 180.0 / Math.PI;
            // Along ±z that cross product is zero, so x serves as the axis for 0° or 180°.
            if (ax == 0 && ay == 0)
                GL.Rotate(angle, 1.0, 0.0, 0.0);
            else
                GL.Rotate(angle, -ay, ax, 0.0);
        }

        public override void OpenGLRender()
        {
            // The pushes keep the transform and turquoise material from reaching models drawn
            // afterwards.
            GL.PushAttrib(AttribMask.AllAttribBits);
            GL.PushMatrix();
            ApplyLineTransform();
            Material.Turquoise.ApplyMaterial(MaterialFace.Front);
            PrepareModel();
            DrawString();
            GL.PopMatrix();
            GL.PopAttrib();
        }
    }
}
