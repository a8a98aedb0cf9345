/*
 * Hosts an OpenTK GL control as a WinForms modeling viewport: it keeps the list of top-level
 * models, draws them on each paint through a trackball camera, and turns mouse and key input into
 * 3D points, hover snapping, selection and camera moves. Picking renders every model in its own
 * color and reads back the pixel under the mouse, while MouseMove caches the ray and grid points
 * that click handlers and event arguments reuse later. Saving walks the models to gather every
 * dependent model and point into one XML file. Loading is split in two: Open fills the model heap,
 * then ContinueOpenMethod adds the saved models to the viewport and replays solid operations.
 * Context menu handlers group, grid and export the selected model, and long work reports through
 * the progress properties and their events.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using Geometry;
using OpenTK;
using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;
using FantasticMesh.Modeling;
using Meshing = FantasticMesh.Modeling.Meshing;


namespace FantasticMesh
{
    public partial class ModelingViewport : UserControl, IProgressiveObject
    {
        /// <summary>
        /// The camera. BeginRendering puts its FinalViewProjectionMatrix on the modelview stack
        /// every frame, mouse handlers start, drag and finish its drags, and wheel events zoom it.
        /// ResetCamera replaces the instance instead of resetting it, so an outside reference to
        /// the old ball no longer affects the view.
        /// </summary>
        public VirtualTrackBall VBall = new VirtualTrackBall();

        /// <summary>
        /// The matrix BeginRendering read back from GL after loading the ball's view-projection.
        /// MouseMove does nothing while its determinant is 0, which is its state before the first
        /// render.
        /// </summary>
        public Matrix4d CameraMatrix => ModelViewCameraMatrix;

        /// <summary>
        /// PreviousMousePoint holds the last position MouseMove saw, or the point a drag started
        /// from. CurrentMousePoint is the latest MouseMove position, and ray casting, the mouse ray
        /// menu and cell picking use it rather than the coordinates of the event being handled.
        /// </summary>
        private Point PreviousMousePoint;
        private Point CurrentMousePoint;

        /// <summary>
        /// Registers this instance in the static Model.CurrentViewport, so the most recently
        /// constructed viewport is the one models refer to. Any change to the model list rebuilds
        /// the axes list, and the quantity window's key handler is wired to the window created
        /// here.
        /// </summary>
        public ModelingViewport()
        {
            InitializeComponent();
            _ViewportModels.CollectionChanged += _Models_CollectionChanged;
            Model.CurrentViewport = this;
            this.FloatingQuantityWindow = new FloatingQuantityWindow();
            this.FloatingQuantityWindow.QuantityTextBox.KeyUp += QuantityTextBox_KeyUp;
        }

        /// <summary>
        /// Enter raises QuantityTextEntered with the text box as sender and null args. Every other
        /// key is passed on as KeySpaceUp with the viewport as sender, so tools still see key
        /// releases while the box has focus.
        /// </summary>
        private void QuantityTextBox_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                if (QuantityTextEntered != null)
                    QuantityTextEntered(this.FloatingQuantityWindow.QuantityTextBox, null);
            }
            else
            {
                if (KeySpaceUp != null) KeySpaceUp(this, e);
            }
        }

        /// <summary>
        /// Maps control pixels to the -1..1 range with y flipped, because window y grows downward
        /// and GL y grows upward. Example on a 500x400 control: (250,100) gives x = 500/500 - 1 = 0
        /// and y = 1 - 200/400 = 0.5; (0,0) gives (-1, 1).
        /// </summary>
        PointF MousePointToScaledViewportPoint(Point p)
        {
            var x = 2.0f * p.X / this.MainGLControl.Width - 1;
            var y = 1 - 2.0f * p.Y / this.MainGLControl.Height;
            var scaled_p = new PointF(x, y);
            return scaled_p;
        }

        /// <summary>
        /// Sets a pixel-unit orthographic projection with the origin at the bottom-left, one unit
        /// per pixel and depth from -1000 to 2000. The matrix mode is left at Projection, so a
        /// caller that draws afterwards must switch back to Modelview itself.
        /// </summary>
        public void SetupOrthogonalViewport()
        {
            var w = MainGLControl.Width;
            var h = MainGLControl.Height;
            var deg = w / (float)h;

            GL.MatrixMode(MatrixMode.Projection);
            GL.LoadIdentity();
            GL.Ortho(0, w, 0, h, -1000.0, 2000);
            GL.Viewport(0, 0, w, h);
        }

        public void ResetCamera()
        {
            // A fresh ball means the default camera; Invalidate schedules the repaint that shows
            // it.
            VBall = new VirtualTrackBall();
            MainGLControl.Invalidate();
        }


        /// <summary>
        /// A 45 degree vertical field of view (PiOver4), aspect width over height, near plane 1 and
        /// far plane 1,000,000. Only the selection branch of EndRendering loads it; normal painting
        /// keeps the projection stack at identity.
        /// </summary>
        public Matrix4d PerspectiveField
        {
            get
            {
                var aspect_p = MainGLControl.Width / (double)MainGLControl.Height;
                return Matrix4d.CreatePerspectiveFieldOfView(MathHelper.PiOver4, aspect_p, 1, 1000000);
            }
        }

        /// <summary>
        /// Starts every frame. The projection stack stays at identity and the ball's whole
        /// view-projection goes onto the modelview stack, and the result is read back into
        /// ModelViewCameraMatrix for MouseRayCastingLine and MouseSpacePoint to unproject with. It
        /// must be paired with EndRendering, which pops the matrix pushed at the end.
        /// </summary>
        public void BeginRendering(bool selection = false, float? mouseX = null, float? mouseY = null)
        {
            GL.Viewport(0, 0, MainGLControl.Width, MainGLControl.Height);

            GL.MatrixMode(MatrixMode.Projection);
            GL.LoadIdentity();

            GL.MatrixMode(MatrixMode.Modelview);
            GL.LoadIdentity();

            // The ball gets the current size before its matrix is read, so a resize changes the
            // aspect on the next frame.
            VBall.ViewportWidth = MainGLControl.Width;
            VBall.ViewportHeight = MainGLControl.Height;
            var model_view = VBall.FinalViewProjectionMatrix;
            GL.MultMatrix(ref model_view);
            GL.GetDouble(GetPName.ModelviewMatrix, out ModelViewCameraMatrix);

            // Light settings are sent each frame. Positions are given after the view matrix is
            // loaded, so GL transforms them by it and they stay fixed in world space: pairs at
            // +/-500 on the z, y and x axes. Load enables only lights 0 to 3.
            GL.Light(LightName.Light3, LightParameter.Ambient, Color4.White);
            GL.Light(LightName.Light3, LightParameter.Specular, Color4.White);

            GL.Light(LightName.Light2, LightParameter.Ambient, Color4.White);
            GL.Light(LightName.Light2, LightParameter.Specular, Color4.White);

            GL.Light(LightName.Light1, LightParameter.Ambient, Color4.White);
            GL.Light(LightName.Light1, LightParameter.Diffuse, Color4.White);

            GL.Light(LightName.Light0, LightParameter.Ambient, Color4.White);
            GL.Light(LightName.Light0, LightParameter.Diffuse, Color4.White);


            GL.Material(MaterialFace.Front, MaterialParameter.Shininess, 100);

            GL.Light(LightName.Light0, LightParameter.Position, new Vector4(0, 0, -500, 1));
            GL.Light(LightName.Light1, LightParameter.Position, new Vector4(0, 0, 500, 1));
            GL.Light(LightName.Light2, LightParameter.Position, new Vector4(0, 500, 0, 1));
            GL.Light(LightName.Light3, LightParameter.Position, new Vector4(0, -500, 0, 1));
            GL.Light(LightName.Light4, LightParameter.Position, new Vector4(500, 0, 0, 1));
            GL.Light(LightName.Light5, LightParameter.Position, new Vector4(-500, 0, 0, 1));



            // In picking mode the clear color becomes white and lighting goes off so each model
            // shows only its flat ID color; EndRendering undoes both.
            if (PickingMode)
            {
                GL.ClearColor(1, 1, 1, 1);
                GL.Disable(EnableCap.Lighting);
            }

            // The clear comes after the clear color is chosen, so picking frames start white. The
            // PushMatrix here is the one EndRendering pops.
            GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);
            GL.PushMatrix();
        }

        /// <summary>
        /// Backing field of FirstClippingLine. Paint turns a non-null line into clip plane 0; the
        /// setter only stores it and repaints.
        /// </summary>
        SpaceLine _FisrtClippingLine = null;

        public SpaceLine FirstClippingLine
        {
            get => _FisrtClippingLine;
            set
            {
                _FisrtClippingLine = value;
                MainGLControl.Invalidate();
            }
        }

        /// <summary>
        /// Same as the first line, but Paint turns it into clip plane 1.
        /// </summary>
        SpaceLine _SecondClippingLine = null;
        public SpaceLine SecondClippingLine
        {
            get => _SecondClippingLine;
            set
            {
                _SecondClippingLine = value;
                MainGLControl.Invalidate();
            }
        }

        /// <summary>
        /// Draws every visible model in its own SelectionColorID with lighting off on a white
        /// background, so the color of one pixel read back names a model. It runs a full
        /// BeginRendering/EndRendering pair itself, restores lighting and the background color, and
        /// never swaps buffers, so the image is not shown unless PickingMode makes Paint call this.
        /// </summary>
        private void RenderModelsForColorPicking()
        {
            GL.ClearColor(1, 1, 1, 1);
            GL.Disable(EnableCap.Lighting);
            this.BeginRendering();
            // Selected models are collected during the pass so their edit controls are drawn after
            // every model, with the pick flag set so the handles also get ID colors.
            var EditableModels = new List<Model>();
            foreach (var model in _ViewportModels)
            {
                if (!model.Hidden)
                {
                    GL.PushMatrix();
                    GL.Color4(model.SelectionColorID.ToByteArray());
                    model.RenderForColorPick();
                    if (model.IsViewportSelected) EditableModels.Add(model);
                    GL.PopMatrix();
                }
            }

            foreach (var model in EditableModels)
                model.DrawEditControls(true);

            this.EndRendering();

            GL.Enable(EnableCap.Lighting);
            GL.ClearColor(ViewportBackGroundColor);
        }

        /// <summary>
        /// Renders the pick image, then reads one RGBA pixel at the mouse. GL rows count from the
        /// bottom, so the row is Height - e.Y: on a 357 pixel tall control, e.Y = 57 reads row 300.
        /// Flush sends the drawing commands before the read. Clicks reach it through
        /// RenderForSelection and hovering through MouseMove.
        /// </summary>
        public Byte4 GetModelByteColorUnderMouse(MouseEventArgs e)
        {
            this.RenderModelsForColorPicking();
            GL.Flush();
            Byte4 pixel = new Byte4();
            GL.ReadPixels(e.X, this.MainGLControl.Height - e.Y, 1, 1, OpenTK.Graphics.OpenGL.PixelFormat.Rgba, PixelType.UnsignedByte, ref pixel);
            return pixel;
        }

        /// <summary>
        /// Backing field of ShowBoundaryRegions; when true, BeforeEndRendering fills every boundary
        /// patch cell in its patch color.
        /// </summary>
        bool _ShowBoundaryRegions = true;
        public bool ShowBoundaryRegions
        {
            get => _ShowBoundaryRegions;
            set
            {
                _ShowBoundaryRegions = value;
                MainGLControl.Invalidate();
            }
        }

        /// <summary>
        /// Draws overlays with lighting off and color material on, so GL.Color3 values are used
        /// directly: a 3 pixel white outline around MouseHighlightedCell and filled quads for every
        /// cell of every sub-patch. Paint calls it just before EndRendering, and it leaves lighting
        /// on and color material off.
        /// </summary>
        public void BeforeEndRendering()
        {
            GL.Disable(EnableCap.Lighting);
            GL.Enable(EnableCap.ColorMaterial);

            if (MouseHighlightedCell != null)
            {
                GL.LineWidth(3);

                GL.Color3(System.Drawing.Color.White);
                // The strip visits TopLeft, TopRight, BottomRight, BottomLeft and repeats TopLeft,
                // which closes the outline.
                GL.Begin(PrimitiveType.LineStrip);
                GL.Vertex3(MouseHighlightedCell.TopLeft.Center.X, MouseHighlightedCell.TopLeft.Center.Y, MouseHighlightedCell.TopLeft.Center.Z);
                GL.Vertex3(MouseHighlightedCell.TopRight.Center.X, MouseHighlightedCell.TopRight.Center.Y, MouseHighlightedCell.TopRight.Center.Z);
                GL.Vertex3(MouseHighlightedCell.BottomRight.Center.X, MouseHighlightedCell.BottomRight.Center.Y, MouseHighlightedCell.BottomRight.Center.Z);
                GL.Vertex3(MouseHighlightedCell.BottomLeft.Center.X, MouseHighlightedCell.BottomLeft.Center.Y, MouseHighlightedCell.BottomLeft.Center.Z);
                GL.Vertex3(MouseHighlightedCell.TopLeft.Center.X, MouseHighlightedCell.TopLeft.Center.Y, MouseHighlightedCell.TopLeft.Center.Z);
                GL.End();
                GL.LineWidth(1);
            }

            if (ShowBoundaryRegions)
            {
                // Patches come from the static BoundaryPatch.DefaultBoundaryPatches, not from this
                // viewport's models, so cells added by the click selection modes appear on the
                // next repaint.
                foreach (var region in Meshing.Elements.BoundaryPatch.DefaultBoundaryPatches)
                {
                    foreach (var bp in region.SubPatches)
                    {
                        GL.Color3(bp.PatchColor);
                        foreach (var qce in bp)
                        {
                            // Each cell is its own Begin/End pair, using the centers of its four
                            // corner points as the quad.
                            GL.Begin(PrimitiveType.Quads);
                            GL.Vertex3(qce.TopLeft.Center.X, qce.TopLeft.Center.Y, qce.TopLeft.Center.Z);
                            GL.Vertex3(qce.TopRight.Center.X, qce.TopRight.Center.Y, qce.TopRight.Center.Z);
                            GL.Vertex3(qce.BottomRight.Center.X, qce.BottomRight.Center.Y, qce.BottomRight.Center.Z);
                            GL.Vertex3(qce.BottomLeft.Center.X, qce.BottomLeft.Center.Y, qce.BottomLeft.Center.Z);
                            GL.End();

                        }
                    }
                }
            }

            GL.Disable(EnableCap.ColorMaterial);
            GL.Enable(EnableCap.Lighting);
        }

        /// <summary>
        /// Shpuld be called after first time begin rendering has called
        /// </summary>
        /// <param name="selection"></param>
        public int EndRendering(bool selection = false)
        {
            // Balances the PushMatrix at the end of BeginRendering. In picking mode it also puts
            // back the background color and lighting that BeginRendering changed.
            GL.PopMatrix();

            if (PickingMode)
            {
                GL.ClearColor(ViewportBackGroundColor);
                GL.Enable(EnableCap.Lighting);
            }

            // -1 means nothing was picked; only the selection branch can change it.
            int picked_id = -1;

            if (selection)
            {
                // Switching back to Render mode returns how many hit records GL wrote into
                // SelectBuffer during select mode. Records with no names are dropped, the smallest
                // DeltaDepth wins, ties go to the larger first name, and that record's first name
                // becomes the result.
                int hits = GL.RenderMode(RenderingMode.Render);
                HitRecord[] recs = HitRecord.ConstructHitRecords(hits, this.SelectBuffer);

                var hr = recs.Where(r => r.Names != null).OrderBy(r => r.DeltaDepth).ThenByDescending(r => r.Names[0]);


                if (hr.Count() > 0)
                    picked_id = (int)hr.First().Names[0];

                // After a selection pass the projection is rebuilt from PerspectiveField and the
                // matrix mode goes back to Modelview.
                GL.MatrixMode(MatrixMode.Projection);
                GL.LoadIdentity();
                var ptojection = PerspectiveField;
                GL.MultMatrix(ref ptojection);
                GL.MatrixMode(MatrixMode.Modelview);
            }
            return picked_id;
        }

        /// <summary>
        /// Written only by BeginRendering. It holds the combined view-projection, so unprojecting
        /// with it and the current GL projection undoes the whole camera transform.
        /// </summary>
        Matrix4d ModelViewCameraMatrix;
        uint[] SelectBuffer;

        /// <summary>
        /// When true and the viewport is in Drawing mode, MouseSpacePoint truncates the grid point
        /// it returns.
        /// </summary>
        bool _SnapToGrid = true;

        public bool SnapToGrid
        {
            get => _SnapToGrid;
            set
            {
                _SnapToGrid = value;
            }
        }


        /// <summary>
        /// Builds a line through a pixel by unprojecting window depths -1 and 1 with the stored
        /// camera matrix and whatever projection GL holds now, which is identity after a normal
        /// paint. y is flipped with the viewport height. The first point is the near end;
        /// SelectQuadrilateralCellElementUnderMouse measures hit distances from it.
        /// </summary>
        public Geometry.Line MouseRayCastingLine(int x, int y)
        {
            Matrix4d projection;
            int[] viewport = new int[4];
            GL.GetDouble(GetPName.ProjectionMatrix, out projection);
            GL.GetInteger(GetPName.Viewport, viewport);

            var winX = (float)x;
            var winY = (float)viewport[3] - (float)y;

            Vector3d nearPoint = new Vector3d()
            {
                X = winX,
                Y = winY,
                Z = -1.0
            };
            Vector3d near_p = default(Vector3d);
            ViewportHelper.UnProject(nearPoint, ModelViewCameraMatrix, projection, viewport, out near_p);

            Vector3d farPoint = new Vector3d()
            {
                X = winX,
                Y = winY,
                Z = 1.0
            };

            Vector3d far_p = default(Vector3d);
            ViewportHelper.UnProject(farPoint, ModelViewCameraMatrix, projection, viewport, out far_p);

            var underMouseLine = new Geometry.Line(Geometry.GeneralVector.Cartesian(near_p.X, near_p.Y, near_p.Z), Geometry.GeneralVector.Cartesian(far_p.X, far_p.Y, far_p.Z));
            return underMouseLine;
        }

        /// <summary>
        /// Returns the surface point under a pixel: it reads the depth value GL holds there and
        /// unprojects it. It also outputs the near and far ends of the pixel's ray (depths 0 and 1)
        /// and where that ray meets the ground grid. MouseMove stores all three outputs for later
        /// event arguments.
        /// </summary>
        public Vector3d MouseSpacePoint(int x, int y, out GeneralVector baseGridPoint, out GeneralVector nearPoint, out GeneralVector farPoint)
        {
            Matrix4d projection;
            int[] viewport = new int[4];
            GL.GetDouble(GetPName.ProjectionMatrix, out projection);
            GL.GetInteger(GetPName.Viewport, viewport);

            var winX = (float)x;
            var winY = (float)viewport[3] - (float)y;
            float winZ = 0;
            GL.ReadPixels(x, (int)winY, 1, 1, OpenTK.Graphics.OpenGL.PixelFormat.DepthComponent, PixelType.Float, ref winZ);

            Vector3d screen_point = new Vector3d()
            {
                X = winX,
                Y = winY,
                Z = winZ
            };

            Vector3d object_point = default(Vector3d);
            ViewportHelper.UnProject(screen_point, ModelViewCameraMatrix, projection, viewport, out object_point);

            Vector3d near_screen_point = new Vector3d()
            {
                X = winX,
                Y = winY,
                Z = 0.0
            };

            Vector3d far_screen_point = new Vector3d()
            {
                X = winX,
                Y = winY,
                Z = 1.0
            };

            Vector3d near_object_point = default(Vector3d);
            Vector3d far_object_point = default(Vector3d);
            ViewportHelper.UnProject(near_screen_point, ModelViewCameraMatrix, projection, viewport, out near_object_point);
            ViewportHelper.UnProject(far_screen_point, ModelViewCameraMatrix, projection, viewport, out far_object_point);

            nearPoint = GeneralVector.Cartesian(near_object_point.X, near_object_point.Y, near_object_point.Z);
            farPoint = GeneralVector.Cartesian(far_object_point.X, far_object_point.Y, far_object_point.Z);

            var p1 = near_object_point;
            var p2 = far_object_point;

            var p3 = GeneralVector.Cartesian(p1.X, p1.Y, p1.Z);
            var p4 = GeneralVector.Cartesian(p2.X, p2.Y, p2.Z);

            var _baseGridPoint = GroundBaseGrid.LineIntersectionVector(p3, p4);
            baseGridPoint = _baseGridPoint;

            // Truncate rounds toward zero, so (3.7, -2.4, 0.9) becomes (3, -2, 0). Only the grid
            // point is snapped and only in Drawing mode; the returned surface point never is.
            if (SnapToGrid)
            {
                if (this.ViewportDrawingMode == ViewportModes.Drawing)
                {
                    baseGridPoint = GeneralVector.Cartesian(
                        Math.Truncate(_baseGridPoint.X1), Math.Truncate(_baseGridPoint.X2), Math.Truncate(_baseGridPoint.X3)
                        );
                }
            }

            return new Vector3d(object_point);
        }

        /// <summary>
        /// Builds a new list on every call of distinct points from top-level strips (all points),
        /// Bezier curves (indexes 0 and 3, not the control points), lines (both ends) and the strip
        /// and Bezier sub-models of hybrid strips. Duplicates are found with List.Contains, so the
        /// cost grows with the square of the point count. Each type test is a separate if, so a
        /// model matching several of them adds points for each.
        /// </summary>
        public ICollection<SpacePoint> Viewport_Points
        {
            get
            {
                List<SpacePoint> viewport_points = null;
                if (viewport_points == null)
                {
                    viewport_points = new List<SpacePoint>();
                    foreach (var m in _ViewportModels)
                    {
                        if (m is SpaceLineStrips)
                        {
                            var poly = (SpaceLineStrips)m;
                            foreach (var sp in poly.Points)
                            {
                                if (!viewport_points.Contains(sp))
                                    viewport_points.Add(sp);
                            }
                        }

                        if (m is SpaceBezierCurve)
                        {
                            var line = (SpaceBezierCurve)m;
                            if (!viewport_points.Contains(line[0]))
                                viewport_points.Add(line[0]);

                            if (!viewport_points.Contains(line[3]))
                                viewport_points.Add(line[3]);
                        }


                        if (m is SpaceLine)
                        {
                            var line = (SpaceLine)m;

                            if (!viewport_points.Contains(line.FirstSpacePoint))
                                viewport_points.Add(line.FirstSpacePoint);

                            if (!viewport_points.Contains(line.LastSpacePoint))
                                viewport_points.Add(line.LastSpacePoint);
                        }

                        if (m is HybridLineCurveStrip)
                        {
                            var hy = (HybridLineCurveStrip)m;

                            foreach (var submodel in hy.SubModels)
                            {
                                if (submodel is SpaceLineStrips)
                                {
                                    var poly = (SpaceLineStrips)submodel;
                                    foreach (var sp in poly.Points)
                                    {
                                        if (!viewport_points.Contains(sp))
                                            viewport_points.Add(sp);
                                    }
                                }

                                if (submodel is SpaceBezierCurve)
                                {
                                    var line = (SpaceBezierCurve)submodel;
                                    if (!viewport_points.Contains(line[0]))
                                        viewport_points.Add(line[0]);

                                    if (!viewport_points.Contains(line[3]))
                                        viewport_points.Add(line[3]);
                                }
                            }
                        }
                    }

                }
                return viewport_points;
            }
        }

        /// <summary>
        /// Ranks every viewport point by Cartesian distance from xy_point and returns the four
        /// nearest, nearest first. OrderBy is stable, so equal distances keep the Viewport_Points
        /// order. With fewer than four points ElementAt throws ArgumentOutOfRangeException.
        /// </summary>
        public SpacePoint[] GetFourPointsAroundLocation(GeneralVector xy_point)
        {            
            var viewport_points = this.Viewport_Points;
            var orderd_view_port_points = new SortedList<double, SpacePoint>(viewport_points.Count);
            var closest_points_eneumerable = from x in viewport_points
                                             orderby (x.Center - xy_point).CartesianLength ascending
                                             select x;
            List<SpacePoint> _FourPointsAroundLocation = new List<SpacePoint>();


            var closest_points = closest_points_eneumerable.ToArray();

            var p1 = closest_points.ElementAt(0);
            var p2 = closest_points.ElementAt(1);
            var p3 = closest_points.ElementAt(2);
            var p4 = closest_points.ElementAt(3);

            var _FourPointsAroundLocation2 = new SpacePoint[] { p1, p2, p3, p4 };
            return _FourPointsAroundLocation2;
        }

        /// <summary>
        /// Copies the current framebuffer into a 24 bit bitmap of the client size, reading BGR
        /// bytes to match the GDI+ 24bpp layout, then flips it vertically because GL's first row is
        /// the bottom one. It throws GraphicsContextMissingException when no GL context is current
        /// on the calling thread.
        /// </summary>
        public Bitmap GrabScreenshot()
        {
            if (GraphicsContext.CurrentContext == null)
                throw new GraphicsContextMissingException();

            Bitmap bmp = new Bitmap(this.ClientSize.Width, this.ClientSize.Height);
            BitmapData data = bmp.LockBits(this.ClientRectangle, ImageLockMode.WriteOnly, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            GL.ReadPixels(0, 0, this.ClientSize.Width, this.ClientSize.Height, OpenTK.Graphics.OpenGL.PixelFormat.Bgr, PixelType.UnsignedByte, data.Scan0);
            bmp.UnlockBits(data);

            bmp.RotateFlip(RotateFlipType.RotateNoneFlipY);
            return bmp;
        }

        /// <summary>
        /// The screenshot is put on the clipboard and its bitmap disposed here.
        /// </summary>
        public void ViewportToClipboard()
        {
            var view_port_snapshot = GrabScreenshot();
            System.Windows.Forms.Clipboard.SetImage(view_port_snapshot);
            view_port_snapshot.Dispose();

        }

        /// <summary>
        /// Adds every SpacePoint a model defines to points, keyed by Id so each appears once: the
        /// model itself, line ends, all four Bezier points including the control points, strip
        /// points, and a circle's center and radius point. Morphed quads recurse into their inner
        /// grid's column strips and quad groups into their cells; other types add nothing. SaveAs
        /// runs it over every heap model so the Points section holds every point they use.
        /// </summary>
        void ExtractModelPoints(Model model, ref Dictionary<Guid, SpacePoint> points)
        {
            if (model is SpacePoint)
            {
                if (!points.ContainsKey(model.Id))
                    points.Add(model.Id, (SpacePoint)model);
            }

            if (model is SpaceLine)
            {
                var s = ((SpaceLine)model);

                if (!points.ContainsKey(s.FirstSpacePoint.Id))
                    points.Add(s.FirstSpacePoint.Id, s.FirstSpacePoint);

                if (!points.ContainsKey(s.LastSpacePoint.Id))
                    points.Add(s.LastSpacePoint.Id, s.LastSpacePoint);
            }

            if (model is SpaceBezierCurve)
            {
                var s = ((SpaceBezierCurve)model);


                if (!points.ContainsKey(s[0].Id))
                    points.Add(s[0].Id, s[0]);

                if (!points.ContainsKey(s[1].Id))
                    points.Add(s[1].Id, s[1]);

                if (!points.ContainsKey(s[2].Id))
                    points.Add(s[2].Id, s[2]);

                if (!points.ContainsKey(s[3].Id))
                    points.Add(s[3].Id, s[3]);
            }

            if (model is SpaceLineStrips)
            {
                var s = ((SpaceLineStrips)model);
                foreach (var p in s.Points)
                {
                    if (!points.ContainsKey(p.Id))
                        points.Add(p.Id, p);
                }
            }

            if (model is SpaceCircle)
            {
                var s = ((SpaceCircle)model);
                if (!points.ContainsKey(s.Centroid.Id))
                    points.Add(s.Centroid.Id, s.Centroid);

                if (!points.ContainsKey(s.RadiusPoint.Id))
                    points.Add(s.RadiusPoint.Id, s.RadiusPoint);
            }

            if (model is Meshing.MorphedQuad)
            {
                var qm = ((Meshing.MorphedQuad)model);

                if (qm.InnerGrid != null)
                {
                    foreach (var model2 in qm.InnerGrid.ColumnLineStrips)
                        ExtractModelPoints(model2, ref points);
                }
            }

            if (model is Meshing.MorphedQuadGroup)
            {
                var qm = ((Meshing.MorphedQuadGroup)model);

                foreach (var m2 in qm.InnerCells)
                    ExtractModelPoints(m2, ref points);
            }
        }


        /// <summary>
        /// Walks the models a model depends on, adding models to HeapModels and points to points. A
        /// model already in HeapModels is not walked again. Owned models and group cells are walked
        /// before they are added, so their own dependencies are inserted first.
        /// </summary>
        void ExtractSlaveModelsIntoHeap(Model model, ref Dictionary<Guid, SpacePoint> points, ref Dictionary<Guid, Model> HeapModels)
        {
            if(model is Meshing.MorphedQuadGroup)
            {                
                foreach(var m2 in ((Meshing.MorphedQuadGroup)model).InnerCells)
                {
                    if (!HeapModels.ContainsKey(m2.Id))
                    {
                        ExtractSlaveModelsIntoHeap(m2, ref points, ref HeapModels);
                        HeapModels.Add(m2.Id, m2);
                    }
                }                
            }

            // The inner grid's column strips are walked for their dependencies but are not added
            // to the heap themselves.
            if (model is Meshing.MorphedQuad)
            {                
                var grid = ((Meshing.MorphedQuad)model).InnerGrid;
                if (grid != null)
                {
                    foreach (var m2 in grid.ColumnLineStrips)
                    {                        
                        ExtractSlaveModelsIntoHeap(m2, ref points, ref HeapModels);
                    }
                }
            }

            // For a solid only its first surface is followed; its owned models and attached grid
            // are not walked here.
            if (model is SolidModel)
            {
                var surf = (Model)((SolidModel)model).FirstSurface;
                if (!HeapModels.ContainsKey(surf.Id))
                {
                    ExtractSlaveModelsIntoHeap(surf, ref points, ref HeapModels);
                    HeapModels.Add(surf.Id, surf);
                }
            }
            else
            {
                // Owned points go to the point dictionary; every other owned model is walked and
                // then added.
                foreach (var m in model.MyModels)
                {
                    if (m is SpacePoint)
                    {
                        if (!points.ContainsKey(m.Id))
                            points.Add(m.Id, (SpacePoint)m);
                    }
                    else
                    {
                        if (!HeapModels.ContainsKey(m.Id))
                        {
                            ExtractSlaveModelsIntoHeap(m, ref points, ref HeapModels);
                            HeapModels.Add(m.Id, m);
                        }
                    }
                }


                // An attached quad group is added before it is walked, the reverse of the order
                // used for owned models above.
                if (model.AttachedGrid is Meshing.MorphedQuadGroup)
                {
                    if (!HeapModels.ContainsKey(model.AttachedGrid.Id))
                        HeapModels.Add(model.AttachedGrid.Id, model.AttachedGrid);

                    ExtractSlaveModelsIntoHeap(model.AttachedGrid, ref points, ref HeapModels);
                }
            }
        }

        /// <summary>
        /// Runs SaveAs on a thread pool thread. The progress setters then raise their events on
        /// that thread, so handlers that touch controls have to marshal to the UI thread.
        /// </summary>
        public async Task SaveAsAsync(string fileName)
        {        
            var t = Task.Run(() => SaveAs(fileName));
            await t;
        }

        /// <summary>
        /// Milliseconds taken by the last SaveAs, from the TickCount difference; 0 before any save.
        /// </summary>
        public int SavingTime { get; set; } = 0;
        public void SaveAs(string fileName)
        {
            // While IsInProgress is set the call returns without writing anything.
            if (this.IsInProgress) return;

            var ticks_start = System.Environment.TickCount;

            // The file name is recorded before writing starts, so it changes even if writing then
            // fails.
            CurrentFileName = fileName;

            Dictionary<Guid, SpacePoint> Points = new Dictionary<Guid, SpacePoint>();
            Dictionary<Guid, Model> HeapModels = new Dictionary<Guid, Model>();

            ProgressValue = 0; ProgressMessage = "Preparing Heap Models ...";

            // Top-level points go straight into Points and every other top-level model into
            // HeapModels; dependencies are then walked for both kinds.
            foreach (var m in this.Models)
            {
                if (m is SpacePoint)
                {
                    if (!Points.ContainsKey(m.Id))
                        Points.Add(m.Id, (SpacePoint)m);
                }
                else
                {
                    if (!HeapModels.ContainsKey(m.Id))
                        HeapModels.Add(m.Id, m);
                }

                ExtractSlaveModelsIntoHeap(m, ref Points, ref HeapModels);
            }


            // Only after every heap model is known are their points gathered, so points of models
            // found deep in the walk are included.
            foreach (var m in HeapModels.Values)
                ExtractModelPoints(m, ref Points);



            // The maximum equals the heap count because only the heap model loop below advances
            // ProgressValue.
            ProgressMax = HeapModels.Count;

            // The file is an XML declaration and a root with fversion 1 holding three sections:
            // Points, HeapModels and Viewport. Open reads the same element names. The false
            // argument overwrites an existing file.
            using (var sw = new System.IO.StreamWriter(fileName, false, System.Text.Encoding.UTF8))
            {
                sw.WriteLine("<?xml version=\"1.0\" encoding=\"utf-8\"?>");

                sw.WriteLine("<FantasticMesh fversion=\"{0}\">", 1);

                ProgressMessage = $"Saving [{Points.Count.ToString()}] Points ...";
                sw.WriteLine("\t<Points Count=\"{0}\">", Points.Count.ToString());
                foreach (var p in Points.Values)
                    sw.WriteLine(p.ToXml(2));
                sw.WriteLine("\t</Points>");

                ProgressMessage = $"Saving [{HeapModels.Count.ToString()}] Heap Models ...";
                sw.WriteLine("\t<HeapModels Count=\"" + HeapModels.Count.ToString() + "\">");
                foreach (var m in HeapModels.Values)
                {
                    // Each model's XML is parsed back into an element so an AttachedGrid attribute
                    // holding the grid's Guid can be added, only for quad group grids. Open reads
                    // that attribute in its attached-grid pass. ToXml must return one well formed
                    // element, or Parse throws and the file is left partly written.
                    var m_xml = m.ToXml(2);
                    var m_element = System.Xml.Linq.XDocument.Parse(m_xml, System.Xml.Linq.LoadOptions.PreserveWhitespace).Root;
                    if (m.AttachedGrid is Meshing.MorphedQuadGroup)
                    {
                        m_element.SetAttributeValue("AttachedGrid", m.AttachedGrid.Id);
                    }
                    sw.WriteLine("\t\t" + m_element.ToString());
                    ProgressValue++;
                }
                sw.WriteLine("\t</HeapModels>");

                ProgressMessage = $"Saving [{Models.Count.ToString()}] Viewport Models ...";

                // This section holds only references, a Guid and a name per viewport model in
                // viewport order; the models are written above. ContinueOpenMethod rebuilds the
                // viewport list from these entries.
                sw.WriteLine("\t<Viewport Count=\"" + Models.Count.ToString() + "\">");
                foreach (var m in Models)
                {
                    // Names are escaped because they go into an XML attribute. A name such as a<b
                    // becomes a&lt;b.
                    var m_entry = string.Format("<Model Guid=\"{0}\" Name=\"{1}\" />", m.Id.ToString(), System.Security.SecurityElement.Escape(m.Name));
                    sw.WriteLine("\t\t" + m_entry);
                }
                sw.WriteLine("\t</Viewport>");

                sw.WriteLine("</FantasticMesh>");
            }

            ProgressMessage = "Saving Complete.";

            this.SavingTime = System.Environment.TickCount - ticks_start;
        }

        /// <summary>
        /// Runs Open on a thread pool thread and completes when it returns.
        /// </summary>
        public async Task OpenAsync(string fileName)
        {
            var t = Task.Run(() => Open(fileName));
            await t;
        }

        public string CurrentFileName { get; set; }
        /// <summary>
        /// Loads the file into the model heap without adding anything to the viewport;
        /// ContinueOpenMethod must be called afterwards to do that. NewFile runs first, so the
        /// loaded models replace the previous ones instead of joining them.
        /// </summary>
        public void Open(string fileName)
        {
            if (this.IsInProgress) return;
            this.NewFile();

            CurrentFileName = fileName;
            var document = System.Xml.Linq.XDocument.Load(fileName);
            var root = document.Root;
            var points = root.Element("Points");
            var SpacePoints = points.Elements("SpacePoint");
            var heapmodels = root.Element("HeapModels").Elements();

            // The maximum counts every point and every heap element. Elements whose names are not
            // in the lists below are never loaded, so progress can stop short of the maximum.
            int point_count_progress = SpacePoints.Count();
            int heamodels_count_progress = heapmodels.Count();

            this.ProgressMax = point_count_progress + heamodels_count_progress;
            this.ProgressValue = 0; ProgressMessage = "Loading Points ...";
            // Points are loaded before any heap model.
            foreach (var point in SpacePoints)
            {
                Model.FromXElement(point);
                this.ProgressValue++;
            }


            // Heap elements load by element name in this order: the basic shapes, then quad cells,
            // quad groups and grouped shapes. Changing the order changes which models already
            // exist when each later element is read.
            string[] HeapModelsTypes = new string[]
            {
                   "NativeSolidModel",
                   "SpaceLine",
                   "BezierCurve",
                   "LineStrip",
                   "HybridLine",
                   "Circle",
                   "Arc"
            };

            string[] HeapModelsTypes2 = new string[]
{
                   "QuadCell",
                   "QuadCellGroup",
                    "GroupedShapes"
};

            foreach (var type in HeapModelsTypes)
            {
                ProgressMessage = "Loading " + type + " ...";
                var models = root.Element("HeapModels").Elements(type);
                foreach (var m in models)
                {
                    Model.FromXElement(m);

                    this.ProgressValue++;
                }
            }

            foreach (var t in HeapModelsTypes2)
            {
                ProgressMessage = "Loading " + t + " ...";
                var models = root.Element("HeapModels").Elements(t);
                foreach (var m in models)
                {
                    Model.FromXElement(m);

                    this.ProgressValue++;
                }
            }

            ProgressMessage = "Processing Attached Grids ...";
            // Attached grids are linked only after every heap model has loaded, because both ends
            // of each link are looked up by Guid through Model.GetModel.
            foreach (var m in heapmodels)
            {
                if (m.Attribute("AttachedGrid") != null)
                {
                    var mguid = new Guid(m.Attribute("Guid").Value);
                    var gguid = new Guid(m.Attribute("AttachedGrid").Value);

                    var im = Model.GetModel(mguid);
                    var ig = Model.GetModel(gguid);

                    im.AttachedGrid = ig;
                }
            }


            ProgressMessage = "Processing Solid Models ...";

            // Solid model elements are read after the attached grids are linked and also advance
            // the progress value.
            var solidModelElements = root.Element("HeapModels").Elements("SolidModel");
            foreach (var element in solidModelElements)
            {
                Model.FromXElement(element);
                this.ProgressValue++;
            }


            ProgressMessage = "Processing Ownerships ...";
            // Ownership is resolved last, over all heap elements.
            Model.ProcessOwnedModels(heapmodels);

            // The Viewport entries are kept for ContinueOpenMethod; nothing is added to the
            // viewport here.
            ViewportLateLoadingElements = root.Element("Viewport").Elements();
        }

        /// <summary>
        /// Null until Open finishes; ContinueOpenMethod throws ModelingException while it is null.
        /// It is not cleared afterwards, so a second ContinueOpenMethod call adds the same models
        /// again.
        /// </summary>
        IEnumerable<System.Xml.Linq.XElement> ViewportLateLoadingElements = null;

        /// <summary>
        /// Replays each solid's queued operations in order and then empties its queue, so replaying
        /// again does nothing.
        /// </summary>
        private async Task ProcessSolidModelsOperations(SolidModel[] solids)
        {
            foreach (var sm in solids)
            {
                this.ProgressMessage = $"Executing operations of " + sm.Name;
                await this.ExecuteSolidModelOperationsAsync(sm);

                sm.LazyOperations.Clear();
            }
            ProgressMessage = "Loading Completed.";
        }

        /// <summary>
        /// The model being drawn. While it is set, Paint draws it with the others and clicks skip
        /// selection; ApproveNewModelCreation adds it to the viewport.
        /// </summary>
        Model _NewModel = null;

        /// <summary>
        /// Each queued operation is awaited, confirmed, followed by a repaint, and advances the
        /// progress value by one, which matches the total ContinueOpenMethod sets as the maximum.
        /// An exception from any operation ends the loop.
        /// </summary>
        private async Task ExecuteSolidModelOperationsAsync(SolidModel sm)
        {
            foreach (var op in sm.LazyOperations)
            {
                await sm.AddOperationAsync(op);
                sm.ConfirmLastOperations();
                this.MainGLControl.Invalidate();
                this.ProgressValue++;
            }
        }

        /// <summary>
        /// The synchronous form wraps each operation in its own try block; a failure is logged as a
        /// warning and the loop goes on with the next operation.
        /// </summary>
        private void ExecuteSolidModelOperations(SolidModel sm)
        {
            foreach (var op in sm.LazyOperations)
            {
                try
                {
                    sm.AddOperation(op);
                    sm.ConfirmLastOperations();
                    this.MainGLControl.Invalidate();
                }
                catch (Exception ex)
                {
                    GraphicalLogger.LogWarning(ex.ToString());
                }
            }
        }

        /// <summary>
        /// Second half of loading. It returns to its caller at the first await, and being async
        /// void it gives the caller no Task to wait on or to catch errors from.
        /// </summary>
        public async void ContinueOpenMethod()
        {
            if (ViewportLateLoadingElements == null) throw new ModelingException("I can't continue because you didn't call Open Method");

            ProgressMessage = "Adding Models into Viewport ...";
            var solids = new List<SolidModel>();
            foreach (var model in ViewportLateLoadingElements)
            {
                // Each Viewport entry is looked up by Guid. A saved name is kept and the model
                // added without renumbering; a missing or empty name gets a new type-numbered
                // name.
                var modelId = new Guid(model.Attribute("Guid").Value);
                var mname = model.Attribute("Name");
                var modelName = mname == null ? string.Empty : mname.Value;
                var m = Model.GetModel(modelId);
                if (m is SolidModel)
                {
                    solids.Add((SolidModel)m);
                }

                if (!string.IsNullOrEmpty(modelName))
                {
                    m.Name = modelName;
                    AddModel(m, false);
                }
                else
                {
                    AddModel(m, true);
                }
            }
                        
            ProgressMessage = "Calculating Solid Models Operations";
            // The maximum is the sum of queued operations over all solids: two solids with 3 and 4
            // operations give 7, and each replayed operation adds 1.
            int total_operations_count = 0;
            foreach (var sm in solids)
                total_operations_count += (sm.LazyOperations.Count);

            ProgressMax = total_operations_count ;
            ProgressValue = 0;

            if (total_operations_count == 0)
                ProgressMessage = "Loading Completed.";
            else
               await ProcessSolidModelsOperations(solids.ToArray());
        }

        /// <summary>
        /// The top-level models shown in the viewport. Every change to it rebuilds the axes list
        /// through the handler hooked in the constructor.
        /// </summary>
        ObservableCollection<Model> _ViewportModels = new ObservableCollection<Model>();

        public ICollection<Model> ViewportModels => _ViewportModels;

        /// <summary>
        /// The drawing plane. Mouse rays are intersected with it, new models take its normal and
        /// plane, and the cell plane click modes and BaseGridPlane move it.
        /// </summary>
        public BaseGrid GroundBaseGrid = new BaseGrid();
        public bool HideBaseGridHair { get; set; }

        bool _ShowBaseGrid = true;

        bool _ShowNormals = false;

        public bool ShowNormals
        {
            get => _ShowNormals;
            set
            {
                _ShowNormals = value;
                MainGLControl.Invalidate();
            }
        }

        /// <summary>
        /// Unselected opaque models come first, then unselected blended ones, then selected ones,
        /// so transparent models are drawn after opaque ones and selected models last. The three
        /// filters do not overlap, so Union keeps each model once.
        /// </summary>
        public IEnumerable<Model> OrderedModels
        {
            get
            {
                var opaque_models = _ViewportModels.Where(m => !m.Blending && !m.IsViewportSelected);
                var blended_models = _ViewportModels.Where(m => m.Blending && !m.IsViewportSelected);
                var selected_models = _ViewportModels.Where(m => m.IsViewportSelected);
                return opaque_models.Union(blended_models).Union(selected_models);
            }
        }

        /// <summary>
        /// A lazy view over the viewport list in its own order; hover picking searches it, so the
        /// first match in list order wins.
        /// </summary>
        IEnumerable<Model> ViewedModels
        {
            get
            {
                return _ViewportModels.Select(m => m);
            }
        }

        /// <summary>
        /// Rebuilt from scratch on every change: a null entry, the fixed X, Y and Z lines, then
        /// every SpaceLine in the viewport in list order.
        /// </summary>
        void RefreshAxes()
        {
            _AvailableAxes.Clear();
            _AvailableAxes.Add(null);
            _AvailableAxes.Add(XAxisLine);
            _AvailableAxes.Add(YAxisLine);
            _AvailableAxes.Add(ZAxisLine);

            var lines = _ViewportModels.Where(m => m is SpaceLine).Select(m => (SpaceLine)m);
            foreach (var line in lines) _AvailableAxes.Add(line);
        }

        public ObservableCollection<SpaceLine> AvailableAxes => _AvailableAxes;

        public ObservableCollection<I1DTopology> AvailableProfiles => _AvailableProfiles;

        private void _Models_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RefreshAxes();
        }

        public ObservableCollection<Model> Models => _ViewportModels;

        /// <summary>
        /// The new model takes the grid's normal and plane, and Drawing mode turns on grid snapping
        /// in MouseSpacePoint. Finish with ApproveNewModelCreation or DisapproveNewModel.
        /// </summary>
        public void BeginNewModelCreation(Model model)
        {
            _NewModel = model;
            _NewModel.UpVector = GroundBaseGrid.NormalVector;
            _NewModel.DrawingPlane = GroundBaseGrid.Plane;
            ViewportDrawingMode = ViewportModes.Drawing;
        }

        /// <summary>
        /// Makes the model the last hover snapped on the owner of the snapped point, and does
        /// nothing unless both are known. A click clears both right after raising
        /// MouseSpaceClicked, so this has to run before that or inside its handlers.
        /// </summary>
        public void EnsureDiscoveredSnapPointOwnerShip()
        {
            if (LatestSnapPoint != null && LatestUnderMouseModel != null)
            {
                LatestSnapPoint.Owner = LatestUnderMouseModel;
            }
        }

        /// <summary>
        /// Adds the pending model with a type-numbered name and returns to Normal mode.
        /// </summary>
        public void ApproveNewModelCreation()
        {
            AddModel(_NewModel);
            _NewModel = null;
            ViewportDrawingMode = ViewportModes.Normal;
        }

        /// <summary>
        /// Drops the pending model only; ViewportDrawingMode is left as it is.
        /// </summary>
        public void DisapproveNewModel()
        {
            _NewModel = null;
        }

        /// <summary>
        /// When true, Paint flips both clip planes so the other side of each line is kept.
        /// </summary>
        bool _InvertedClipPlane = false;

        public bool InvertedClipPlane { get => _InvertedClipPlane;
            set
            {
                _InvertedClipPlane = value;
                MainGLControl.Invalidate();
            }
        }


        #region Events
        public event EventHandler ViewportUpdated;
        public event EventHandler<Mouse3DArgs> MouseSpaceClicked;
        public event EventHandler<Mouse3DArgs> BeforeMouseSpaceClick;
        public event EventHandler<Mouse3DArgs> MouseSpaceDoubleClicked;
        public event EventHandler CameraUpdated;
        public event EventHandler<Mouse3DArgs> MouseSpaceMoved;
        public event EventHandler<KeyEventArgs> KeySpaceDown;
        public event EventHandler<ModelArgs> ModelSelected;
        public event EventHandler QuantityTextEntered;
        public event EventHandler<KeyEventArgs> KeySpaceUp;

        public event EventHandler<MeshCellArgs> MeshCellSelected;
        
        /// <summary>
        /// Maps a point in the -1..1 range back to world space through the inverse of the ball's
        /// view-projection, then divides by W. When W is 0 the divide is skipped and the undivided
        /// xyz is returned. It reads the ball directly rather than GL state, so it works outside a
        /// render pass.
        /// </summary>
        public OpenTK.Vector3 UnProject3D(System.Drawing.PointF scaledPoint, float z = 1.0f)
        {
            var _inverted = this.VBall.FinalViewProjectionMatrix;
            _inverted.Invert();

            Vector4 vec = new Vector4();

            vec.X = scaledPoint.X;
            vec.Y = scaledPoint.Y;
            vec.Z = z;
            vec.W = 1.0f;

            Vector4 unprojected_z = Vector4.Transform(vec, _inverted);
            if (unprojected_z.W == 0) return unprojected_z.Xyz;

            unprojected_z.X /= unprojected_z.W;
            unprojected_z.Y /= unprojected_z.W;
            unprojected_z.Z /= unprojected_z.W;
            return unprojected_z.Xyz;
        }

        /// <summary>
        /// The ray at CurrentMousePoint, taken at z = 0 and z = 1 of the ball's projection.
        /// </summary>
        public void GetMouseRay(out OpenTK.Vector3 nearPoint, out OpenTK.Vector3 farPoint)
        {
            var mouse_point = MousePointToScaledViewportPoint(CurrentMousePoint);
            nearPoint = this.UnProject3D(mouse_point, 0);
            farPoint = this.UnProject3D(mouse_point, 1);
        }

        /// <summary>
        /// Where that ray meets the ball's target plane; the wheel handler makes this point the
        /// ball's world point before zooming.
        /// </summary>
        public GeneralVector CurrentMouseProjectedLocation
        {
            get
            {
                this.GetMouseRay(out OpenTK.Vector3 nearPoint, out OpenTK.Vector3 farPoint);

                var pointProjection = this.VBall.TargetPlane.IntersectLine(nearPoint.ToGeneralVector(), farPoint.ToGeneralVector());
                return pointProjection;
            }
        }

        #endregion

        /// <summary>
        /// Order each frame: begin, grid and plan image, clip planes, models (or the pick image),
        /// clip planes off, cursor hair, overlays, end, swap, ViewportUpdated. Nothing happens
        /// until Load sets GL_Control_Loaded.
        /// </summary>
        private void MainGLControl_Paint(object sender, PaintEventArgs e)
        {
            if (!GL_Control_Loaded) return;
            this.BeginRendering();

            if (!PickingMode)
            {
                if (_ShowBaseGrid)
                {
                    GroundBaseGrid.Draw();
                }

                if (_DisplayPlaneImage)
                {
                    GroundBaseGrid.DrawPlanImage();
                }

                // The clip plane passes through the line's first point with the line's NormalXY as
                // its normal. Planes are set after the grid is drawn, so the grid itself is never
                // clipped.
                if (_FisrtClippingLine != null)
                {
                    var clip_plane = Plane.FromNormalAndPoint(_FisrtClippingLine.NormalXY, _FisrtClippingLine.FirstPoint);
                    if (_InvertedClipPlane) clip_plane = clip_plane.Invert();
                    GL.ClipPlane(ClipPlaneName.ClipPlane0, clip_plane.Coefficients);
                    GL.Enable(EnableCap.ClipPlane0);
                }

                if (_SecondClippingLine != null)
                {
                    var clip_plane = Plane.FromNormalAndPoint(_SecondClippingLine.NormalXY, _SecondClippingLine.FirstPoint);
                    if (_InvertedClipPlane) clip_plane = clip_plane.Invert();
                    GL.ClipPlane(ClipPlaneName.ClipPlane1, clip_plane.Coefficients);
                    GL.Enable(EnableCap.ClipPlane1);
                }
            }

            if (PickingMode)
            {
                RenderModelsForColorPicking();
            }
            else
            {
                RenderSubModels();
            }

            // Clipping is switched off after the models, so the hair and the overlays below are
            // never clipped.
            GL.Disable(EnableCap.ClipPlane0);
            GL.Disable(EnableCap.ClipPlane1);

            // The hair drawn next uses MousePoint's material.
            MousePoint.ModelSurfaceMaterial.ApplyMaterial(MaterialFace.FrontAndBack);

            // The scale is the eye's distance from the origin, the first spherical coordinate, so
            // the hair grows with the camera distance: at distance 1000 it is drawn ten times
            // larger than at distance 100.
            var cameraCenter = (VBall.Eye);
            var cameraRadius = cameraCenter.ToSpherical().X1;

            GL.PushMatrix();

            // The hair sits at the grid point stored by the latest MouseMove and is turned to the
            // grid's orientation.
            GL.Translate(LastMouseBaseGridPoint.X, LastMouseBaseGridPoint.Y, LastMouseBaseGridPoint.Z);
            GL.Scale(cameraRadius, cameraRadius, cameraRadius);

            var _baseGridRotationM = GroundBaseGrid.RotationMatrix;
            GL.MultMatrix(ref _baseGridRotationM);
            if (!HideBaseGridHair)
                GroundBaseGrid.DrawHairXYHair(0.02);

            GL.PopMatrix();

            this.BeforeEndRendering();
            EndRendering();
            GL.Flush();
            MainGLControl.SwapBuffers();

            // Raised after every completed paint, with null args.
            if (ViewportUpdated != null) ViewportUpdated(this, null);
        }

        /// <summary>
        /// Selected models in the order they were added; SelectedModel is the last one.
        /// </summary>
        public ObservableCollection<Model> SelectedModels => _SelectedModels;

        public bool IsModelSelected(Model model)
        {
            if (_SelectedModels.Contains(model)) return true;
            else return false;
        }

        /// <summary>
        /// Hover passes these flags to SnapPointOn to choose which kinds of points it may snap to.
        /// </summary>
        public bool SnappingTangentPoints { get; set; }
        public bool SnappingStartEndPoints { get; set; }
        public bool SnappingMidPoints { get; set; }
        public bool SnappingIntersectionPoints { get; set; }
        public bool SnappingAttachedGridModel { get; set; }

        /// <summary>
        /// Runs on click, mouse down and double click. The model is found from the pick color under
        /// the mouse, and nothing happens before GL is loaded or while the selection mode is None.
        /// </summary>
        private void RenderForSelection(MouseEventArgs e, ViewportEvents viewportEvent)
        {
            if (!GL_Control_Loaded) return;
            if (this.ViewportSelectionMode == ViewportSelectionMode.None) return;

            Model SelectedModel = null;
            var color = GetModelByteColorUnderMouse(e);
            SelectedModel = Model.GetModel(color);

            if (SelectedModel != null)
            {
                // The stack is rebuilt on each hit: the clicked model at the bottom, then each
                // SelectedOwner above it, with the outermost owner on top. Every model in the
                // chain is notified of the event. SelectQuadrilateralCellElementUnderMouse later
                // searches this stack.
                var tSelectedModel = SelectedModel;
                SelectedModelsStack.Clear();
                SelectedModelsStack.Push(tSelectedModel);
                tSelectedModel.NotifyModelSubscribers(viewportEvent, Mouse3DArgsFrom2DArgs(e));

                while (tSelectedModel.SelectedOwner != null)
                {
                    Debug.WriteLine(tSelectedModel.Name);
                    tSelectedModel = tSelectedModel.SelectedOwner;
                    SelectedModelsStack.Push(tSelectedModel);
                    tSelectedModel.NotifyModelSubscribers(viewportEvent, Mouse3DArgsFrom2DArgs(e));
                }

                // Only clicks change the selection; mouse down and double click stop after
                // notifying the chain.
                if (viewportEvent == ViewportEvents.MouseClick)
                {
                    // A left click without Ctrl clears the earlier selection. The compare is
                    // exact, so Ctrl+Shift still clears. A right click never clears, so the
                    // context menu acts on the earlier selection plus the new model.
                    if (System.Windows.Forms.Control.ModifierKeys != Keys.Control)
                    {
                        if (e.Button == System.Windows.Forms.MouseButtons.Left)
                        {
                            foreach (var m in _SelectedModels)
                                m.IsViewportSelected = false;

                            _SelectedModels.Clear();
                        }
                    }


                    // After the owner loop this is the outermost owner, so that model, not the
                    // clicked leaf, becomes selected.
                    if (tSelectedModel != null)
                        SelectedModel = tSelectedModel;

                    if (!_SelectedModels.Contains(SelectedModel))
                    {
                        _SelectedModels.Add(SelectedModel);
                    }
                    SelectedModel.IsViewportSelected = true;

                    if (ModelSelected != null) ModelSelected(this, new ModelArgs() { Model = SelectedModel });

                    if (e.Button == System.Windows.Forms.MouseButtons.Right)
                    {
                        ShowModelContextMenu(e);
                    }
                }
            }
            else
            {
                // With no model under the pixel, any of the three events clears the selection and
                // raises ModelSelected with empty args; a right button opens the viewport menu.
                foreach (var m in Models) m.IsViewportSelected = false;
                _SelectedModels.Clear();

                if (ModelSelected != null) ModelSelected(this, new ModelArgs());

                if (e.Button == MouseButtons.Right)
                {
                    ViewportContextMenuStrip.Show(this.MainGLControl, e.Location);
                }
            }

        }

        /// <summary>
        /// Only repaints; BeginRendering reads the new size on each frame.
        /// </summary>
        private void MainGLControl_Resize(object sender, EventArgs e)
        {
            if (!GL_Control_Loaded) return;

            this.MainGLControl.Invalidate();
        }


        /// <summary>
        /// Hooked in Load. The cursor's point on the target plane becomes the ball's world point
        /// before the zoom. A negative delta zooms out; Ctrl uses MajorZoomFactor (0.1 by default),
        /// otherwise MinorZoomFactor (0.01).
        /// </summary>
        private void MainGLControl_MouseWheel(object sender, MouseEventArgs e)
        {
            VBall.WorldPoint = this.CurrentMouseProjectedLocation.ToVector3();
            if (e.Delta < 0)
            {
                if (Control.ModifierKeys == Keys.Control)
                    VBall.ZoomOut(this.MajorZoomFactor);
                else VBall.ZoomOut(MinorZoomFactor);
            }
            else
            {
                if (Control.ModifierKeys == Keys.Control)
                    VBall.ZoomIn(MajorZoomFactor);
                else VBall.ZoomIn(MinorZoomFactor);
            }
            MainGLControl.Invalidate();
            if (CameraUpdated != null) CameraUpdated(this, null);
        }

        private void MainGLControl_MouseDown(object sender, MouseEventArgs e)
        {
            // A middle button press always starts a camera drag from the press point: rotating
            // with Shift held, panning otherwise.
            if (e.Button == MouseButtons.Middle)
            {
                PreviousMousePoint.X = e.X;
                PreviousMousePoint.Y = e.Y;
                if (Control.ModifierKeys == Keys.Shift)
                    VBall.IsRotating = true;
                else
                    VBall.IsPanning = true;

                VBall.StartDragging(PreviousMousePoint);
            }

            if (e.Button == MouseButtons.Left)
            {
                // Hit-tests on a left press only when something is already selected, so an edit
                // control can be grabbed. If the selection is then empty, the press starts an
                // orbit drag, or a pan drag when Pan is chosen in the viewport menu.
                if (Models.Count(m => m.IsViewportSelected) > 0)
                    RenderForSelection(e, ViewportEvents.MouseDown);

                // SelectedModel is the last selected model, null when the selection is empty. The
                // drag starts from CurrentMousePoint, set by the last MouseMove.
                if (SelectedModel == null)
                {
                    PreviousMousePoint.X = CurrentMousePoint.X;
                    PreviousMousePoint.Y = CurrentMousePoint.Y;
                    VBall.IsRotating = ViewportOrbit;
                    VBall.StartDragging(PreviousMousePoint);
                }
            }
        }

        /// <summary>
        /// One flag backs both modes: ViewportOrbit is its inverse, so setting either one sets
        /// both.
        /// </summary>
        public bool ViewportPan { get; set; }
        public bool ViewportOrbit
        {
            get => !ViewportPan;
            set => ViewportPan = !value;
        }

        /// <summary>
        /// The 3D values come from the latest MouseMove, not from the location of e; only the
        /// button, the 2D coordinates and the scaled point are taken from e.
        /// </summary>
        public Mouse3DArgs Mouse3DArgsFrom2DArgs(MouseEventArgs e)
        {
            var args = new Mouse3DArgs();
            args.MouseArgs = e;

            args.BaseGrid_Point = LastMouseBaseGridPoint;
            args.NearPoint = LastMouseNearPoint;
            args.FarPoint = LastMouseFarPoint;
            args.XYZ_Point = this.LastMouseSpacePoint;
            args.Button = e.Button;
            args.SystemX = e.X;
            args.SystemY = e.Y;
            args.ViewportScaledPoint = MousePointToScaledViewportPoint(new Point(e.X, e.Y));
            args.DiscoveredSnappedPoint = LatestSnapPoint;
            args.DiscoveredModelUnderMouse = LatestUnderMouseModel;

            return args;
        }

        /// <summary>
        /// Set by hover picking in MouseMove. When nothing is under the mouse only the snap point
        /// is cleared; after a click with MouseSpaceClicked subscribers both are cleared.
        /// </summary>
        SpacePoint LatestSnapPoint = null;
        Model LatestUnderMouseModel = null;

        /// <summary>
        /// Written by MouseMove through the out parameters of MouseSpacePoint and copied into every
        /// Mouse3DArgs.
        /// </summary>
        GeneralVector LastMouseSpacePoint;
        private GeneralVector LastMouseBaseGridPoint;
        GeneralVector LastMouseNearPoint;
        GeneralVector LastMouseFarPoint;

        /// <summary>
        /// Handles every mouse move: camera dragging, 3D point updates, passing the move to models,
        /// hover picking and snapping, tooltips, and the MouseSpaceMoved event.
        /// </summary>
        private void MainGLControl_MouseMove(object sender, MouseEventArgs e)
        {
            if (!GL_Control_Loaded) return;
            // Until the first BeginRendering stores a camera matrix its determinant is 0 and
            // unprojecting with it would not work.
            if (this.CameraMatrix.Determinant == 0 ) return;


            CurrentMousePoint.X = e.X;
            CurrentMousePoint.Y = e.Y;
            bool vball_invalidated = false;
            PointF msp = MousePointToScaledViewportPoint(CurrentMousePoint);
            PointF psp = MousePointToScaledViewportPoint(PreviousMousePoint);

            // While the camera is being dragged, each move drags the ball, repaints and raises
            // CameraUpdated.
            if (VBall.IsDragging)
            {
                VBall.Drag(CurrentMousePoint);
                MainGLControl.Invalidate();
                vball_invalidated = true;
                CameraUpdated?.Invoke(this, null);
            }

            // The previous point follows every move, including moves with no drag.
            PreviousMousePoint.X = e.X;
            PreviousMousePoint.Y = e.Y;

            var p4 = MouseSpacePoint(e.X, e.Y,
                out LastMouseBaseGridPoint,
                out LastMouseNearPoint,
                out LastMouseFarPoint);

            LastMouseSpacePoint = GeneralVector.Cartesian(p4.X, p4.Y, p4.Z);

            var modelargs = Mouse3DArgsFrom2DArgs(e);
            bool viewport_invalidated = false;

            // Each model and each of its edit controls gets the move. Any of them returning true
            // marks the viewport for a repaint and skips hover picking for this move.
            foreach (var m in _ViewportModels)
            {
                viewport_invalidated |= m.MouseMove(modelargs);

                var em = m.GetEditControlsEnumerator();

                if (em != null)
                {
                    foreach (var editModel in em)
                        viewport_invalidated |= editModel.MouseMove(modelargs);
                }
            }

            // Hover picking runs only when no model handled the move and the camera is not being
            // dragged, because it renders a full pick image.
            if (!viewport_invalidated && !vball_invalidated)
            {
                var mcolor = GetModelByteColorUnderMouse(e);               
                Model model_uder_mouse = null;
                // Byte4.NullColor means no model drew that pixel. The first viewed model whose
                // sub-model senses the color wins; failing that, a model whose own selection color
                // matches.
                if (!mcolor.Equals(Byte4.NullColor))
                {
                    foreach (var model in this.ViewedModels)
                    {
                        model.SenseSubModel(mcolor);
                        if (model.SensedSubModel != null)
                        {
                            model_uder_mouse = model;
                            break;
                        }
                    }

                    if (model_uder_mouse == null)
                    {
                        model_uder_mouse = this.ViewedModels.FirstOrDefault(x => x._SelectionColorID.Equals(mcolor));
                    }
                }

                if (model_uder_mouse != null)
                {
                    // The snapped point and the model are stored and also put into modelargs, so
                    // MouseSpaceMoved subscribers see what this move found.
                    model_uder_mouse.SnapPointOn(modelargs, this.SnappingTangentPoints, this.SnappingStartEndPoints, this.SnappingMidPoints, this.SnappingAttachedGridModel, SnappingIntersectionPoints);
                    LatestSnapPoint = model_uder_mouse.SnappedPoint;
                    LatestUnderMouseModel = model_uder_mouse;
                    modelargs.DiscoveredSnappedPoint = LatestSnapPoint;
                    modelargs.DiscoveredModelUnderMouse = model_uder_mouse;
                    model_uder_mouse.SenseMouse(modelargs);
                }
                else
                {
                    LatestSnapPoint = null;
                }


                // Every other model is told to stop sensing the mouse, or every model when nothing
                // is under it.
                foreach (var m in this.ViewedModels)
                {
                    if (model_uder_mouse != null)
                    {
                        if (m.Id != model_uder_mouse.Id) m.DoNotSenseMouse();
                    }
                    else
                    {
                        m.DoNotSenseMouse();
                    }
                }
                MainGLControl.Invalidate(true);

                
                // The models tooltip shows the hovered model's name, and the coordinates tooltip
                // is hidden first if it is showing.
                if (model_uder_mouse != null)
                {                
                    if (this.ViewportMouseToolTipShown)
                        this.HideViewportToolTip();
                    this.ModelsToolTip.SetToolTip(this.MainGLControl, model_uder_mouse.Name);
                }
                else
                {
                    this.ModelsToolTip.Hide(this.MainGLControl);
                }

            }

            // MouseSpaceMoved is raised on every move that gets past the early checks, whether or
            // not anything was hovered.
            if (viewport_invalidated) this.MainGLControl.Invalidate();
            if (this.MouseSpaceMoved != null)
                this.MouseSpaceMoved(this, modelargs);
        }

        /// <summary>
        /// The flag lets MouseMove know to hide this tooltip when a model tooltip replaces it.
        /// </summary>
        public void ShowCoordinatesToolTip(GeneralVector point)
        {
            this.ViewportMouseToolTip.SetToolTip(this.MainGLControl, point.ToViewableString());
            this.ViewportMouseToolTipShown = true;
        }

        public void HideViewportToolTip()
        {
            this.ViewportMouseToolTip.Hide(this.MainGLControl);
            this.ViewportMouseToolTipShown = false;
        }

        /// <summary>
        /// Sets the text, shows the window if hidden, and places it 10 pixels right of and below
        /// the cursor in screen coordinates, sized to the text box. Focusing the box and selecting
        /// all means typing replaces the old text. Showing and positioning are skipped once the
        /// window is disposed.
        /// </summary>
        public void ShowQuantityToolText(string text)
        {
            this.FloatingQuantityWindow.QuantityText = text;

            if (!this.FloatingQuantityWindow.Visible && !this.FloatingQuantityWindow.IsDisposed)
            {
                this.FloatingQuantityWindow.Show();
            }
            if (!this.FloatingQuantityWindow.IsDisposed)
            {
                this.FloatingQuantityWindow.Top = System.Windows.Forms.Control.MousePosition.Y + 10;
                this.FloatingQuantityWindow.Left = System.Windows.Forms.Control.MousePosition.X + 10; ;
                this.FloatingQuantityWindow.Width = this.FloatingQuantityWindow.QuantityTextBox.Width;
                this.FloatingQuantityWindow.Height = this.FloatingQuantityWindow.QuantityTextBox.Height;
                this.FloatingQuantityWindow.QuantityTextBox.Focus();
                this.FloatingQuantityWindow.QuantityTextBox.SelectAll();

            }
        }

        public void HideQuantityToolText()
        {
            if (!this.FloatingQuantityWindow.IsDisposed)
            {
                this.FloatingQuantityWindow.Hide();
            }
        }

        public string EnteredQuantityText => this.FloatingQuantityWindow.QuantityText;

        public GeneralVector CameraPoint => this.VBall.Eye.ToGeneralVector();

        /// <summary>
        /// Set by the cell selection click modes and outlined in white by BeforeEndRendering.
        /// </summary>
        FantasticMesh.Modeling.Meshing.Elements.QuadrilateralCellElement MouseHighlightedCell = null;

        /// <summary>
        /// One-shot callbacks: the next click clears each one after use, whether or not it was
        /// called.
        /// </summary>
        public Action<Meshing.Elements.QuadrilateralCellElement[]> SelectCellsUnderMouseDelegate;
        public Action<Meshing.MorphedQuad> SelectMorphedQuadDelegate;

        private void MainGLControl_MouseClick(object sender, MouseEventArgs e)
        {
            Mouse3DArgs m_args = Mouse3DArgsFrom2DArgs(e);
            if (BeforeMouseSpaceClick != null) BeforeMouseSpaceClick(sender, m_args);

            // Selection runs only for left or right clicks and only when no model is being drawn,
            // so clicks while drawing reach only the events.
            if ((e.Button == MouseButtons.Left || e.Button == MouseButtons.Right) && _NewModel == null)
            {
                RenderForSelection(e, ViewportEvents.MouseClick);
            }

            // Information mode only highlights and reports the cell under the mouse, which can be
            // null.
            if (this.ViewportSelectionMode == ViewportSelectionMode.BoundaryCellInformation)
            {
                this.MouseHighlightedCell = this.SelectQuadrilateralCellElementUnderMouse();

                if (MeshCellSelected != null)
                {
                    MeshCellSelected(this, new MeshCellArgs() { CellElement = MouseHighlightedCell });
                }
            }


            // Selection mode adds the hit cell to SelectedBoundaryRegion; MeshCellSelected is
            // raised even when no cell was hit.
            if (this.ViewportSelectionMode == ViewportSelectionMode.BoundaryCellSelection)
            {
                this.MouseHighlightedCell = this.SelectQuadrilateralCellElementUnderMouse();
                                             
                if (MouseHighlightedCell != null)
                {
                    Meshing.Elements.BoundaryPatch.AddCell(SelectedBoundaryRegion, MouseHighlightedCell);
                }
                
                if (MeshCellSelected != null)
                {
                    MeshCellSelected(this, new MeshCellArgs() { CellElement = MouseHighlightedCell });
                }
            }

            // The vertical, horizontal and whole-face modes add every cell returned by the
            // matching HexahedralGrid helper for the hit cell.
            if (this.ViewportSelectionMode == ViewportSelectionMode.VerticalBoundaryCellsSelection)
            {
                this.MouseHighlightedCell = this.SelectQuadrilateralCellElementUnderMouse();
                if (MouseHighlightedCell != null)
                {
                    var to_add_cells = Meshing.HexahedralGrid.SelectVerticalQuadrilateralCells(MouseHighlightedCell);
                    foreach (var cell in to_add_cells)
                    {
                        Meshing.Elements.BoundaryPatch.AddCell(SelectedBoundaryRegion, cell);
                    }
                }

                if (MeshCellSelected != null)
                {
                    MeshCellSelected(this, new MeshCellArgs() { CellElement = MouseHighlightedCell });
                }
            }

            if (this.ViewportSelectionMode == ViewportSelectionMode.HorizontalBoundaryCellsSelection)
            {
                this.MouseHighlightedCell = this.SelectQuadrilateralCellElementUnderMouse();
                if (MouseHighlightedCell != null)
                {
                    var to_add_cells = Meshing.HexahedralGrid.SelectHorizontalQuadrilateralCells(MouseHighlightedCell);
                    foreach (var cell in to_add_cells)
                    {
                        Meshing.Elements.BoundaryPatch.AddCell(SelectedBoundaryRegion, cell);
                    }
                }

                if (MeshCellSelected != null)
                {
                    MeshCellSelected(this, new MeshCellArgs() { CellElement = MouseHighlightedCell });
                }
            }

            if (this.ViewportSelectionMode == ViewportSelectionMode.WholeBoundaryCellsSelection)
            {
                this.MouseHighlightedCell = this.SelectQuadrilateralCellElementUnderMouse();
                if (MouseHighlightedCell != null)
                {
                    var to_add_cells = Meshing.HexahedralGrid.SelectWholeFaceQuadrilateralCells_EA(MouseHighlightedCell);
                    foreach (var cell in to_add_cells)
                    {
                        Meshing.Elements.BoundaryPatch.AddCell(SelectedBoundaryRegion, cell);
                    }
                }

                if (MeshCellSelected != null)
                {
                    MeshCellSelected(this, new MeshCellArgs() { CellElement = MouseHighlightedCell });
                }
            }

            // The three plane modes move the grid to the hit cell's centroid. Tangent mode uses
            // the cell normal as the grid normal, so the grid lies on the cell; the normal plane
            // uses the tangent; the binormal plane uses normal x tangent. With no hit the grid is
            // left alone.
            if (this.ViewportSelectionMode == ViewportSelectionMode.VisibleCellTangentPlaneSelection)
            {
                var qce = this.SelectQuadrilateralCellElementUnderMouse();
                if (qce != null)
                {
                    GroundBaseGrid.NormalVector = qce.Quadrilateral.Normal;
                    GroundBaseGrid.Origin = qce.Quadrilateral.Centroid;
                }
            }

            if (this.ViewportSelectionMode == ViewportSelectionMode.VisibleCellNormalPlaneSelection)
            {
                var qce = this.SelectQuadrilateralCellElementUnderMouse();
                if (qce != null)
                {
                    GroundBaseGrid.NormalVector = qce.Quadrilateral.Tangent;
                    GroundBaseGrid.Origin = qce.Quadrilateral.Centroid;
                }
            }

            if (this.ViewportSelectionMode == ViewportSelectionMode.VisibleCellBinormalPlaneSelection)
            {
                var qce = this.SelectQuadrilateralCellElementUnderMouse();
                if (qce != null)
                {
                    GroundBaseGrid.NormalVector = qce.Quadrilateral.Normal.CrossProduct(qce.Quadrilateral.Tangent);
                    GroundBaseGrid.Origin = qce.Quadrilateral.Centroid;
                }
            }


            // Removes the first hexahedral cell assigned to the hit face. Removal happens only
            // when the selected solid's sensed sub-model carries a HexahedralGrid; the solid's
            // cache is cleared whenever a solid is selected. A face with no cell is logged as a
            // warning with its Id.
            if (this.ViewportSelectionMode == ViewportSelectionMode.RemoveHexahedronCell)
            {
                var qce = this.SelectQuadrilateralCellElementUnderMouse();
                if (qce != null)
                {
                    var hce = qce.FirstAssignedCell;
                    if (hce != null)
                    {                        
                        if(this.SelectedModel is SolidModel)
                        {
                            var sub_model = ((SolidModel)SelectedModel).SensedSubModel;
                            if(sub_model != null)
                            {                                
                                if(sub_model.AttachedGrid is Meshing.HexahedralGrid h_grid)
                                {
                                    h_grid.RemoveCell(hce, qce, CellsRemovalLevel);
                                }
                            }

                             ((SolidModel)SelectedModel).ClearCache();
                        }
                        this.MainGLControl.Invalidate(true);
                    }
                    else
                    {
                        GraphicalLogger.LogWarning("cant find this cell " + qce.Id.ToString());
                    }
                }
            }

            // The quad callback is called only when a morphed quad is selected, but it is cleared
            // on any click.
            if (SelectMorphedQuadDelegate != null)
            {
                if (this.SelectedModel is Meshing.MorphedQuad)
                    SelectMorphedQuadDelegate((Meshing.MorphedQuad)this.SelectedModel);

                SelectMorphedQuadDelegate = null;
            }

            // The cell callback gets every cell of the face under the mouse and is then cleared,
            // hit or not.
            if (SelectCellsUnderMouseDelegate != null)
            {
                var qce = this.SelectQuadrilateralCellElementUnderMouse();
                if (qce != null)
                {
                    var cells = Meshing.HexahedralGrid.SelectWholeFaceQuadrilateralCells_EA(qce);
                    SelectCellsUnderMouseDelegate(cells);
                }

                SelectCellsUnderMouseDelegate = null;
            }

            // Raised last. Snap state is cleared only when the event has subscribers.
            if (MouseSpaceClicked != null)
            {
                MouseSpaceClicked(this, m_args);
                LatestSnapPoint = null;
                LatestUnderMouseModel = null;
            }


        }

        /// <summary>
        /// Ends any camera drag, then tells every top-level model and its edit controls about the
        /// release, whatever the button.
        /// </summary>
        private void MainGLControl_MouseUp(object sender, MouseEventArgs e)
        {
            VBall.FinishDragging();
            foreach (var m in _ViewportModels)
            {
                m.NotifyModelSubscribers(ViewportEvents.MouseUp, Mouse3DArgsFrom2DArgs(e));

                var em = m.GetEditControlsEnumerator();

                if (em != null)
                {
                    foreach (var editModel in em)
                        editModel.NotifyModelSubscribers(ViewportEvents.MouseUp, Mouse3DArgsFrom2DArgs(e));
                }
            }
        }

        private void MainGLControl_KeyDown(object sender, KeyEventArgs e)
        {
            // Key presses are passed on with the GL control as sender.
            if (this.KeySpaceDown != null) KeySpaceDown(sender, e);
        }

        /// <summary>
        /// Releasing any key ends a camera drag, so letting go of Shift during a rotate stops it.
        /// </summary>
        private void MainGLControl_KeyUp(object sender, KeyEventArgs e)
        {
            VBall.FinishDragging();
        }

        ObservableCollection<SpaceLine> _AvailableAxes = new ObservableCollection<SpaceLine>();
        ObservableCollection<I1DTopology> _AvailableProfiles = new ObservableCollection<I1DTopology>();

        bool _SketchingMode = false;

        /// <summary>
        /// Only its material is used, applied by Paint before the hair is drawn.
        /// </summary>
        SpacePoint MousePoint = new SpacePoint(GeneralVector.Zero) { PointSize = 4, SurfaceMaterial = Materials.Black_Plastic };

        /// <summary>
        /// Unit lines from the origin that start AvailableAxes after the null entry; they are never
        /// in the viewport list.
        /// </summary>
        SpaceLine XAxisLine = new SpaceLine(GeneralVector.Zero, GeneralVector.X_Axis) { Name = "X Axis" };
        SpaceLine YAxisLine = new SpaceLine(GeneralVector.Zero, GeneralVector.Y_Axis) { Name = "Y Axis" };

        SpaceLine ZAxisLine = new SpaceLine(GeneralVector.Zero, GeneralVector.Z_Axis) { Name = "Z Axis" };
        /// <summary>
        /// The getter returns the last selected model. The setter replaces the selection with value
        /// alone and leaves every model's IsViewportSelected flag as it is.
        /// </summary>
        public Model SelectedModel { get => _SelectedModels.LastOrDefault(); set { _SelectedModels.Clear(); _SelectedModels.Add(value); } }

        /// <summary>
        /// BeginNewModelCreation sets Drawing and ApproveNewModelCreation restores Normal; grid
        /// snapping in MouseSpacePoint applies only in Drawing.
        /// </summary>
        public ViewportModes ViewportDrawingMode = ViewportModes.Normal;

        /// <summary>
        /// Filled by RenderForSelection with the clicked model and its owners, outermost on top.
        /// </summary>
        Stack<Model> SelectedModelsStack = new Stack<Model>();

        /// <summary>
        /// The wheel handler uses the minor factor normally and the major one with Ctrl held.
        /// </summary>
        public float MinorZoomFactor { get; set; } = 0.01f;
        public float MajorZoomFactor { get; set; } = 0.1f;

        bool ViewportMouseToolTipShown = false;

        /// <summary>
        /// The boundary patch that the cell selection click modes add cells to.
        /// </summary>
        public Meshing.Elements.BoundaryPatch SelectedBoundaryRegion = Meshing.Elements.GenericPatch.Default;

        /// <summary>
        /// A double click runs selection with the double click event, which only notifies models,
        /// then raises MouseSpaceDoubleClicked.
        /// </summary>
        private void MainGLControl_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (_NewModel == null)
            {
                RenderForSelection(e, ViewportEvents.MouseDoubleClick);
            }

            if (MouseSpaceDoubleClicked != null)
            {
                Mouse3DArgs margs = Mouse3DArgsFrom2DArgs(e);
                MouseSpaceDoubleClicked(this, margs);
            }        
        }

        #region Model Management         

        /// <summary>
        /// Counters per runtime type; they only grow until RemoveAllModels clears them.
        /// </summary>
        Dictionary<Type, int> ModelsNamingNumbering = new Dictionary<Type, int>();

        /// <summary>
        /// On a type's first call TryGetValue leaves number at 0, so the 1 stored by Add is
        /// overwritten by 1 and the first result is 1. The first SpaceLine is therefore named
        /// SpaceLine1 and the next SpaceLine2; numbers are not reused after removals.
        /// </summary>
        int GetTypeNumbering(Type t)
        {

            if (!ModelsNamingNumbering.TryGetValue(t, out int number))
            {
                ModelsNamingNumbering.Add(t, 1);
            }

            number++;
            ModelsNamingNumbering[t] = number;

            return number;
        }

        /// <summary>
        /// With keepNamingUnique the model's name is always overwritten. Bezier curves and hybrid
        /// strips drawn on an XZ or YZ plane also become profiles; those with no plane or another
        /// plane do not.
        /// </summary>
        public void AddModel(Model m, bool keepNamingUnique = true)
        {
            if (keepNamingUnique)
            {
                var m_type = m.GetType();
                m.Name = m_type.Name + GetTypeNumbering(m_type).ToString();
            }

            _ViewportModels.Add(m);

            if (m is SpaceBezierCurve || m is HybridLineCurveStrip)
            {
                if (m.DrawingPlane != null && (m.DrawingPlane.IsXZPlane || m.DrawingPlane.IsYZPlane))
                {
                    _AvailableProfiles.Add((I1DTopology)m);
                }
            }
        }

        /// <summary>
        /// The old index is taken before removal, so the new model lands exactly where the old one
        /// was; if the old model was not in the list it goes to the front. The new model is always
        /// renamed.
        /// </summary>
        public void ReplaceModel(Model old_model, Model new_model)
        {
            int pos = _ViewportModels.IndexOf(old_model);

            var m_type = new_model.GetType();
            new_model.Name = m_type.Name + GetTypeNumbering(m_type).ToString();

            this.RemoveModel(old_model);

            if (pos > -1)
                _ViewportModels.Insert(pos, new_model);
            else
                _ViewportModels.Insert(0, new_model);
        }

        /// <summary>
        /// Removes a curve from the profiles too; removing a model that is not in a list has no
        /// effect.
        /// </summary>
        public void RemoveModel(Model model)
        {
            if (model is SpaceBezierCurve || model is HybridLineCurveStrip)
            {
                _AvailableProfiles.Remove((I1DTopology)model);
            }

            _ViewportModels.Remove(model);
        }

        /// <summary>
        /// Walks backwards so each removal leaves the indexes still to be visited in place, then
        /// clears the counters so names start again at 1.
        /// </summary>
        public void RemoveAllModels()
        {
            for (int i = _ViewportModels.Count - 1; i >= 0; i--)
            {
                var m = _ViewportModels[i];
                RemoveModel(m);
            }

            this.ModelsNamingNumbering.Clear();
        }

        #endregion

        /// <summary>
        /// Works only on a selected morphed quad. Adjacent quads and empty models are discovered
        /// before the dialog opens, and the viewport repaints when it returns OK.
        /// </summary>
        public void GroupAllQuadrilateralShapes()
        {
            if (this.SelectedModel is Meshing.MorphedQuad)
            {
                UI.GroupingCellsOptions go = new UI.GroupingCellsOptions(this);

                var mq = this.SelectedModel as Meshing.MorphedQuad;
                if (mq != null)
                {
                    this.ProgressMax = 3;
                    this.ProgressValue = 0;
                    this.ProgressMessage = "Discovering Quad Cell Group ...";
                    go.DiscoverAdjacentMorphedQuads(mq);
                    go.DiscoverEmptyModels();

                    if (go.ShowDialog(this) == DialogResult.OK)
                    {
                        MainGLControl.Invalidate();
                    }
                }
            }
        }

        /// <summary>
        /// Wraps the selected morphed quads in a new quad group attached to a new TransparentModel,
        /// which is added to the viewport. The quads stay in the viewport and in the selection;
        /// with no quads selected nothing is created.
        /// </summary>
        public void GroupSelectedQuadrilateralShapes()
        {
            var mqs = new List<Model>();
            foreach (var qm in SelectedModels)
            {
                if (qm is Meshing.MorphedQuad)
                {
                    mqs.Add(qm);
                }
            }

            if (mqs.Count > 0)
            {
                var tm = new TransparentModel();
                var group = new Meshing.MorphedQuadGroup();
                foreach (var m in mqs) group.AddCell((Meshing.MorphedQuad)m);
                tm.AttachedGrid = group;

                this.AddModel(tm);
            }
        }

        /// <summary>
        /// The cells are recorded and set to wireframe before the group is emptied, because
        /// RemoveCells would lose them. The grid is detached, the group emptied, its graphics freed
        /// and it is removed from the heap; the cells go back into the viewport with their names
        /// kept. The carrier model stays in the viewport.
        /// </summary>
        public void UnGroupQuadCells()
        {
            if (SelectedModel != null)
            {
                var mqs = new List<Model>();
                var group = this.SelectedModel.AttachedGrid as Meshing.MorphedQuadGroup;

                if (group != null)
                {
                    foreach (var qm in group.InnerCells)
                    {
                        mqs.Add(qm);
                        qm.Representation = Representation.Wireframe;
                    }

                    SelectedModel.AttachedGrid = null;
                    group.RemoveCells();
                    group.GraphicDispose();

                    Model.RemoveHeapModel(group);
                }

                foreach (var m in mqs) AddModel(m, false);
            }
        }

        /// <summary>
        /// CheckOnClick has already toggled Checked, so the mode follows it and Pan is checked to
        /// match; unchecking Orbit checks Pan.
        /// </summary>
        private void orbitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ViewportOrbit = orbitToolStripMenuItem.Checked;
            panToolStripMenuItem.Checked = ViewportPan;
        }

        private void panToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ViewportPan = panToolStripMenuItem.Checked;
            orbitToolStripMenuItem.Checked = ViewportOrbit;
        }

        private void ResetCameraToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ResetCamera();
        }

        /// <summary>
        /// All progress events are raised synchronously by the setters on the setting thread, with
        /// null args.
        /// </summary>
        public event EventHandler ProgressValueChanged;
        public event EventHandler ProgressMaximumChanged;
        public event EventHandler ProgressMessageChanged;

        int _ProgressMax = 100;
        int _ProgressValue = 0;
        string _ProgressMessage = string.Empty;

        /// <summary>
        /// The value is not compared with the maximum; callers keep them consistent.
        /// </summary>
        public int ProgressMax
        {
            get => _ProgressMax;
            set
            {
                _ProgressMax = value;
                if (ProgressMaximumChanged != null) ProgressMaximumChanged(this, null);
            }
        }
        public int ProgressValue
        {
            get => _ProgressValue;
            set
            {
                _ProgressValue = value;
                if (ProgressValueChanged != null) ProgressValueChanged(this, null);
            }
        }
        public string ProgressMessage
        {
            get => _ProgressMessage;
            set
            {
                _ProgressMessage = value;
                if (ProgressMessageChanged != null) ProgressMessageChanged(this, null);
            }
        }

        public event EventHandler SubProgressValueChanged;
        public event EventHandler SubProgressMaximumChanged;
        public event EventHandler SubProgressMessageChanged;

        int _SubProgressMax = 100;
        int _SubProgressValue = 0;
        string _SubProgressMessage = string.Empty;

        /// <summary>
        /// The sub-progress properties follow the same pattern as the main ones.
        /// </summary>
        public int SubProgressMax
        {
            get => _SubProgressMax;
            set
            {
                _SubProgressMax = value;
                if (SubProgressMaximumChanged != null) SubProgressMaximumChanged(this, null);
            }
        }
        public int SubProgressValue
        {
            get => _SubProgressValue;
            set
            {
                _SubProgressValue = value;
                if (SubProgressValueChanged != null) SubProgressValueChanged(this, null);
            }
        }
        public string SubProgressMessage
        {
            get => _SubProgressMessage;
            set
            {
                _SubProgressMessage = value;
                if (SubProgressMessageChanged != null) SubProgressMessageChanged(this, null);
            }
        }

        /// <summary>
        /// SaveAs and Open return immediately while this is true; this class only reads it.
        /// </summary>
        public bool IsInProgress { get; set; } = false;

        /// <summary>
        /// A selected solid first loses its last operation. Only when RemoveLastOperation returns
        /// false is the solid replaced by its first sub-model at the same position and removed from
        /// the heap. Other models are removed from the viewport and the heap. Either way the view
        /// repaints and ModelSelected is raised with empty args.
        /// </summary>
        public void RemoveOrUndoSelectedModel()
        {
            if (SelectedModel is SolidModel)
            {
                var sm = (SolidModel)SelectedModel;
                if (!sm.RemoveLastOperation())
                {
                    ReplaceModel(sm, sm.SubModels[0]);
                    RemoveModel(sm);
                    Model.RemoveHeapModel(sm);

                }
            }
            else
            {
                RemoveModel(SelectedModel);
                Model.RemoveHeapModel(SelectedModel);
            }

            this.MainGLControl.Invalidate();

            if (ModelSelected != null) ModelSelected(this, new ModelArgs());
        }

        /// <summary>
        /// Shows or hides items by the selected model's type, then opens the menu at the click.
        /// RenderForSelection calls it right after selecting a model, so SelectedModel is set.
        /// </summary>
        private void ShowModelContextMenu(MouseEventArgs e)
        {
            if (this.SelectedModel is Meshing.StructuredQuadrilateralGrid) exportStructuredGridToolStripMenuItem.Visible = true;
            else exportStructuredGridToolStripMenuItem.Visible = false;

            if (this.SelectedModel is SolidModel || this.SelectedModel is Meshing.HexahedralGrid || this.SelectedModel.AttachedGrid is Meshing.HexahedralGrid) copyToNativeSolidModelToolStripMenuItem.Visible = true;
            else copyToNativeSolidModelToolStripMenuItem.Visible = false;

            if (this.SelectedModel is SolidModel
                || this.SelectedModel is NativeSolidModel
                || this.SelectedModel.AttachedGrid is Meshing.HexahedralGrid
                || this.SelectedModel.AttachedGrid is Meshing.MorphedQuadGroup
                || this.SelectedModel is Meshing.HexahedralGrid) exportToolStripMenuItem.Visible = true;

            else exportToolStripMenuItem.Visible = false;


            // The Quadratic Regions submenu enables grouping for a morphed quad and ungrouping for
            // a model carrying a quad group; a morphed quad that also carries a group takes the
            // first branch.
            if (this.SelectedModel is Meshing.MorphedQuad || this.SelectedModel.AttachedGrid is Meshing.MorphedQuadGroup)
            {
                quadraticCellsToolStripMenuItem.Visible = true;
                if (this.SelectedModel is Meshing.MorphedQuad)
                {
                    groupQuadraticCellsToolStripMenuItem1.Enabled = true;
                    deGroupQuadraticCellsToolStripMenuItem.Enabled = false;
                }
                else if (this.SelectedModel.AttachedGrid is Meshing.MorphedQuadGroup)
                {
                    groupQuadraticCellsToolStripMenuItem1.Enabled = false;
                    deGroupQuadraticCellsToolStripMenuItem.Enabled = true;
                }
            }
            else
            {
                quadraticCellsToolStripMenuItem.Visible = false;
            }

            if (this.SelectedModel is IGriddable) makeGridToolStripMenuItem.Visible = true;
            else makeGridToolStripMenuItem.Visible = false;

            if (this.SelectedModel is Modeling.GroupedShapes)
            {
                groupShapesToolStripMenuItem.Visible = false;
                unGroupToolStripMenuItem.Visible = true;
            }
            else
            {
                // Group Shapes shows when at least two arcs, strips or Bezier curves are selected;
                // a model matching more than one of these types is counted once per type.
                var possible_selected = new List<Model>();
                foreach (var m in SelectedModels)
                {
                    if (m is SpaceArc) possible_selected.Add(m);
                    if (m is SpaceLineStrips) possible_selected.Add(m);
                    if (m is SpaceBezierCurve) possible_selected.Add(m);
                }

                if (possible_selected.Count > 1)
                {
                    groupShapesToolStripMenuItem.Visible = true;
                }

                else
                {
                    groupShapesToolStripMenuItem.Visible = false;
                }
                unGroupToolStripMenuItem.Visible = false;
            }

            ModelContextMenuStrip.Show(this.MainGLControl, e.Location);
        }

        private void ModelDeleteToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.RemoveOrUndoSelectedModel();
        }

        private void invertNormalToolStripMenuItem_Click(object sender, EventArgs e)
        {

            // Only IMovableBody models can invert their normal; no repaint is requested here.
            if (SelectedModel is IMovableBody)
                ((IMovableBody)SelectedModel).InvertNormal();
        }        

        /// <summary>
        /// After the options dialog returns OK, circles get CoreGrid with the core and cell counts
        /// and other griddable models get MakeGrid with the cell count.
        /// </summary>
        private void makeGridToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (SelectedModel is IGriddable)
            {
                var mg = new UI.MeshOptions();
                mg.GriddableModel = (IGriddable)SelectedModel;
                if (mg.ShowDialog(this) == DialogResult.OK)
                {
                    if (SelectedModel is SpaceCircle)
                    {
                        var sc = (SpaceCircle)SelectedModel;
                        sc.CoreGrid(mg.Cores, mg.CellsNumber);
                    }
                    else
                    {
                        ((IGriddable)SelectedModel).MakeGrid(mg.CellsNumber);
                    }

                    MainGLControl.Invalidate();
                }
            }
        }

        private void deleteToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.RemoveOrUndoSelectedModel();
        }

        /// <summary>
        /// Combines the complete grids of every top-level solid into one hexahedral grid and copies
        /// it into a new NativeSolidModel that is not added to the viewport. Returns null when
        /// there is no solid, and the whole-viewport exports then write nothing.
        /// </summary>
        public NativeSolidModel AssemblViewportSolidsIntoNativeSolid()
        {
            var solidModels = new List<SolidModel>();
            foreach (var ViewModel in Models)
            {
                if (ViewModel is SolidModel)
                {
                    solidModels.Add((SolidModel)ViewModel);
                }
            }

            if (solidModels.Count > 0)
            {
                var complete_grids = from r in solidModels select r.GetCompleteGrid();
                var primal_grid = Meshing.HexahedralGrid.CombineGrids(complete_grids.ToArray());
                var nativeSolid = NativeSolidModel.CopyFromHexahedralGrid(primal_grid);
                return nativeSolid;
            }
            else
                return null;
        }

        /// <summary>
        /// Progress sits at 50 while the export runs and goes to 100 in the continuation. The
        /// continuation has no condition, so it runs however the export task ends.
        /// </summary>
        public void WholeViewport_VtkExport()
        {
            ExportFileDialog.DefaultExt = "vtk";
            ExportFileDialog.FileName = "";
            ExportFileDialog.Filter = "Paraview Mesh (*.vtk)|*.vtk";

            var d = this.ExportFileDialog.ShowDialog();

            if (d == DialogResult.OK)
            {

                var NativeViewportGrid = AssemblViewportSolidsIntoNativeSolid();

                if (NativeViewportGrid != null)
                {
                    this.ProgressMessage = "Exporting to Para View vtk Format ...";
                    ProgressMax = 100;
                    ProgressValue = 50;
                    Task.Run(() =>
                    {
                        var exporter = new Exporter.VtkExporter(NativeViewportGrid);
                        exporter.VtkExport(ExportFileDialog.FileName);
                    }).ContinueWith((tsk) =>
                    {
                        ProgressValue = 100;
                        ProgressMessage = "Exporting Done.";
                    });
                }
            }
        }
        /// <summary>
        /// The selected model is exported by the first match: an attached quad group, an attached
        /// hexahedral grid, a hexahedral grid itself, then a solid's complete grid. Other types
        /// write nothing, yet the continuation still reports done.
        /// </summary>
        private void paraViewvtkExportToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ExportFileDialog.DefaultExt = "vtk";
            ExportFileDialog.FileName = "";
            ExportFileDialog.Filter = "Paraview Mesh (*.vtk)|*.vtk";

            var d = this.ExportFileDialog.ShowDialog();

            if (d == DialogResult.OK)
            {
                if (SelectedModel != null)
                {
                    this.ProgressMessage = "Exporting to Para View vtk Format ...";
                    ProgressMax = 100;
                    ProgressValue = 50;
                    Task.Run(() =>
                    {
                        if (this.SelectedModel.AttachedGrid is Meshing.MorphedQuadGroup)
                        {
                            ((Meshing.MorphedQuadGroup)SelectedModel.AttachedGrid).VtkExport(ExportFileDialog.FileName, true);
                        }
                        else if (SelectedModel.AttachedGrid is Meshing.HexahedralGrid)
                        {
                            var globalGrid = SelectedModel.AttachedGrid as Meshing.HexahedralGrid;
                            var exporter = new Exporter.VtkExporter(globalGrid);
                            exporter.Export(ExportFileDialog.FileName);
                        }
                        else if (SelectedModel is Meshing.HexahedralGrid)
                        {
                            var globalGrid = SelectedModel as Meshing.HexahedralGrid;
                            var exporter = new Exporter.VtkExporter(globalGrid);
                            exporter.Export(ExportFileDialog.FileName);
                        }

                        else if (this.SelectedModel is SolidModel)
                        {
                            var bodyModel = SelectedModel as SolidModel;
                            var exporter = new Exporter.VtkExporter(bodyModel.GetCompleteGrid());
                            exporter.Export(ExportFileDialog.FileName);
                        }

                    }).ContinueWith((tsk) =>
                    {
                        ProgressValue = 100;
                        ProgressMessage = "Exporting Done.";
                    });


                }
            }
        }

        /// <summary>
        /// Same flow as the whole-viewport VTK export, writing ProStar data from the assembled
        /// native solid.
        /// </summary>
        public void WholeViewport_ProStarExport()
        {
            ExportFileDialog.DefaultExt = "";
            ExportFileDialog.FileName = "";
            ExportFileDialog.Filter = "ProStar Meshes (*.*)|*.dat";

            var d = this.ExportFileDialog.ShowDialog();

            if (d == DialogResult.OK)
            {
                var NativeViewportGrid = AssemblViewportSolidsIntoNativeSolid();

                if (NativeViewportGrid != null)
                {
                    this.ProgressMessage = "Exporting to Pro Star Format ...";
                    ProgressMax = 100;
                    ProgressValue = 50;

                    Task.Run(() =>
                    {
                        var exporter = new Exporter.ProstarExporter(NativeViewportGrid);
                        // The exporter removes the ".dat" extension itself, so "mesh.dat" writes
                        // mesh14.dat, mesh15.dat and mesh23.dat.
                        exporter.Export(ExportFileDialog.FileName);
                    }).ContinueWith((tsk) =>
                    {
                        ProgressValue = 100;
                        ProgressMessage = "Exporting Done.";
                    });


                }
            }
        }


        /// <summary>
        /// Progress comes from the native solid's own events, copied into this viewport's
        /// properties, instead of fixed values.
        /// </summary>
        public void WholeViewport_FluentExport()
        {
            ExportFileDialog.DefaultExt = "msh";
            ExportFileDialog.FileName = "";
            ExportFileDialog.Filter = "Fluent Meshe (*.msh)|*.msh";

            var d = this.ExportFileDialog.ShowDialog();

            if (d == DialogResult.OK)
            {
                var CompleteGrid = AssemblViewportSolidsIntoNativeSolid();
                if (CompleteGrid == null) return;
                CompleteGrid.ProgressValueChanged += delegate (object sender, EventArgs e)
                {
                    ProgressValue = CompleteGrid.ProgressValue;
                };
                CompleteGrid.ProgressMaximumChanged += delegate (object sender, EventArgs e)
                {
                    ProgressMax = CompleteGrid.ProgressMax;
                };
                CompleteGrid.ProgressMessageChanged += delegate (object sender, EventArgs e)
                {
                    ProgressMessage = CompleteGrid.ProgressMessage;
                };


                if (CompleteGrid != null)
                {
                    Task.Run(() =>
                    {
                        var exporter = new Exporter.FluentExporter(CompleteGrid);
                        exporter.Export(ExportFileDialog.FileName);                        
                    }).ContinueWith((tsk) =>
                    {
                        ProgressMessage = "Exporting Done.";
                    }); ;
                }
            }
        }


        /// <summary>
        /// The assembled solid's name is passed along with the chosen file to its STL surface
        /// export.
        /// </summary>
        public void WholeViewport_StlSurfaceExport()
        {
            ExportFileDialog.DefaultExt = "stl";
            ExportFileDialog.FileName = "";
            ExportFileDialog.Filter = "STereoLithography (*.stl)|*.stl";

            var d = this.ExportFileDialog.ShowDialog();

            if(d == DialogResult.OK)
            {
                var NativeViewportGrid = AssemblViewportSolidsIntoNativeSolid();

                if (NativeViewportGrid != null)
                {
                    this.ProgressMessage = "Exporting to STereoLithography Format ...";
                    ProgressMax = 100;
                    ProgressValue = 50;

                    Task.Run(() =>
                    {
                        NativeViewportGrid.StlSurfaceExport(NativeViewportGrid.Name, ExportFileDialog.FileName);
                    }).ContinueWith((tsk) =>
                    {
                        ProgressValue = 100;
                        ProgressMessage = "Exporting Done.";
                    });
                }
            }
        }

        /// <summary>
        /// The selected model is exported from an attached hexahedral grid first, then from a
        /// solid's complete grid; other types write nothing.
        /// </summary>
        private void proStardatExportToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ExportFileDialog.DefaultExt = "";
            ExportFileDialog.FileName = "";
            ExportFileDialog.Filter = "ProStar Meshes (*.*)|*.dat";


            var d = this.ExportFileDialog.ShowDialog();

            if (d == DialogResult.OK)
            {
                if (SelectedModel != null)
                {
                    this.ProgressMessage = "Exporting to Pro Star Format ...";
                    ProgressMax = 100;
                    ProgressValue = 50;
                    Task.Run(() =>
                    {
                        if (SelectedModel.AttachedGrid is Meshing.HexahedralGrid)
                        {
                            var globalGrid = SelectedModel.AttachedGrid as Meshing.HexahedralGrid;
                            var exporter = new Exporter.ProstarExporter(globalGrid);
                            exporter.Export(ExportFileDialog.FileName);
                        }
                        else if (this.SelectedModel is SolidModel)
                        {
                            var bodyModel = SelectedModel as SolidModel;
                            var exporter = new Exporter.ProstarExporter(bodyModel.GetCompleteGrid());
                            exporter.Export(ExportFileDialog.FileName);
                        }

                    }).ContinueWith((tsk) =>
                    {
                        ProgressValue = 100;
                        ProgressMessage = "Exporting Done.";
                    });
                }
            }
        }

        private void groupQuadraticCellsToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            GroupAllQuadrilateralShapes();
            MainGLControl.Invalidate();
        }

        private void deGroupQuadraticCellsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            UnGroupQuadCells();
        }

        /// <summary>
        /// Adds a visible line along the pick ray through CurrentMousePoint, so the ray used for
        /// picking can be seen.
        /// </summary>
        private void mouseRayToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var ray = this.MouseRayCastingLine(CurrentMousePoint.X, CurrentMousePoint.Y);
            var l = new SpaceLine(ray.FirstPoint, ray.LastPoint);
            AddModel(l);
            MainGLControl.Invalidate();

        }

        /// <summary>
        /// Finds the face under the mouse among the selected model's candidate faces. Each face is
        /// intersected with the pick ray and rated; near hits are preferred and the one closest to
        /// the mouse wins. Returns null with no selection or no acceptable hit.
        /// </summary>
        public Meshing.Elements.QuadrilateralCellElement SelectQuadrilateralCellElementUnderMouse()
        {
            if (SelectedModel != null)
            {
                var ray = MouseRayCastingLine(CurrentMousePoint.X, CurrentMousePoint.Y);

                var ticks2 = System.Environment.TickCount;
                var available_faces = new List<Meshing.Elements.QuadrilateralCellElement>();

                if (this.SelectedModel is SolidModel)
                {
                    // For a solid, faces come from the owner chain of the last click: a quad
                    // group's cells if one is in the stack, else the visible faces of an extruded
                    // or revolved sub-solid, whose attached grid must be a HexahedralGrid for the
                    // cast.
                    var mq_model = (Meshing.MorphedQuadGroup)SelectedModelsStack.FirstOrDefault(x => x is Meshing.MorphedQuadGroup);

                    if (mq_model == null)
                    {
                        var sub_solid = SelectedModelsStack.FirstOrDefault(x =>  x is ExtrudedModel || x is RevolvedModel);

                        if (sub_solid != null)
                        {
                            var available_faces_1 = ((Meshing.HexahedralGrid)sub_solid.AttachedGrid).VisibleFaces;
                            available_faces.AddRange(available_faces_1);
                        }
                    }
                    else
                    {
                        available_faces.AddRange(mq_model.GetQuadrilateralCells());
                    }
                }

                if (this.SelectedModel is RevolvedModel)
                {
                    var sub_solid = this.SelectedModel.AttachedGrid as Meshing.HexahedralGrid;
                    if (sub_solid != null)
                    {
                        var available_faces_1 = sub_solid.VisibleFaces;
                        available_faces.AddRange(available_faces_1);
                    }
                }

                if (this.SelectedModel is NativeSolidModel)
                {
                    var sub_solid = this.SelectedModel as NativeSolidModel;
                    var available_faces_1 = sub_solid.VisibleFaces;
                    available_faces.AddRange(available_faces_1);
                }

                if (this.SelectedModel is Meshing.HexahedralGrid)
                {
                    var sub_solid = this.SelectedModel as Meshing.HexahedralGrid;
                    if (sub_solid != null)
                    {
                        var available_faces_1 = sub_solid.VisibleFaces;
                        available_faces.AddRange(available_faces_1);
                    }
                }


                var ticks3 = System.Environment.TickCount - ticks2;

                var ticks = System.Environment.TickCount;

                var availabe_for_hit_testing = new List<Meshing.Elements.QuadrilateralCellElement.HitElement>();
                var NearZeroErrorList = new List<Meshing.Elements.QuadrilateralCellElement.HitElement>();

                // Each face gets a HitElement with its area, the intersection point, the point's
                // area and its distance from the ray start. A Ratio strictly between 0.8 and 1.2
                // counts as a near hit.
                foreach (var face in available_faces)
                {
                    var intersected_point = face.Intersection(ray);
                    var he = new Meshing.Elements.QuadrilateralCellElement.HitElement()
                    {
                        Face = face,
                        FaceArea = face.Quadrilateral.Area,
                        IntersectedPoint = intersected_point,
                        IntersectedPointArea = face.PointArea(intersected_point),
                        LengthFromMouse = (intersected_point - ray.FirstPoint).Length
                    };


                    availabe_for_hit_testing.Add(he);

                    if (he.Ratio < 1.2 && he.Ratio > 0.8)
                    {
                        NearZeroErrorList.Add(he);
                    }
                }

                Meshing.Elements.QuadrilateralCellElement.HitElement first_hit = null;

                // With no near hits the list is sorted and taken from the start until the first
                // Ratio of 1.6 or more: sorted ratios 1.3, 1.5, 1.7 keep the first two. The
                // closest kept face wins, and if the first already reaches 1.6 the result is null.
                if (NearZeroErrorList.Count == 0)
                {
                    availabe_for_hit_testing.Sort();
                    for (int i = 0; i < availabe_for_hit_testing.Count; i++)
                    {
                        if (availabe_for_hit_testing[i].Ratio >= 1.6) break;

                        NearZeroErrorList.Add(availabe_for_hit_testing[i]);
                    }

                    if (NearZeroErrorList.Count == 0)
                        return null;
                    else first_hit = NearZeroErrorList.OrderBy(x => x.LengthFromMouse).First();
                }
                else
                {

                    if (NearZeroErrorList.Count == 0)
                        return null;

                    // Among near hits, the closest one marked ValidHit wins; if none is valid, the
                    // closest near hit is used.
                    var valid_hits = NearZeroErrorList.Where(x => x.ValidHit);

                    first_hit = valid_hits.OrderBy(x => x.LengthFromMouse).FirstOrDefault();

                    if (first_hit == null)
                        first_hit = NearZeroErrorList.OrderBy(x => x.LengthFromMouse).First();
                }

                var ticks4 = System.Environment.TickCount - ticks;

                // Logs the face count and both timings in milliseconds.
                GraphicalLogger.LogInfo(string.Format(
                    "Visible {0} Faces Query Time = {1}, Intersect Hit Test Time = {2}", available_faces.Count, ticks3, ticks4));




                return first_hit.Face;
            }
            else
                return null;

        }

        /// <summary>
        /// None makes RenderForSelection return at once; the cell modes drive the click handler
        /// branches.
        /// </summary>
        ViewportSelectionMode _ViewportSelectionMode;

        public ViewportSelectionMode ViewportSelectionMode
        {

            get => _ViewportSelectionMode;
            set
            {
                _ViewportSelectionMode = value;
            }
        }

        /// <summary>
        /// Passed to RemoveCell when a hexahedral cell is removed; 1 by default.
        /// </summary>
        int _CellsRemovalLevel = 1;

        public int CellsRemovalLevel
        {
            get => _CellsRemovalLevel;
            set => _CellsRemovalLevel = value;
        }

        private void paraViewvtkLeftHandedExportToolStripMenuItem1_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// XY resets the grid; XZ and YZ put the origin at zero with the Y or X axis as normal.
        /// Model_Attached uses the selected curve, or a solid's last surface, for normal and origin
        /// and leaves the grid alone when neither applies. Any other value throws
        /// GeometryException.
        /// </summary>
        ProjectionGridLocation _BaseGridPlane = ProjectionGridLocation.X_Y;

        public ProjectionGridLocation BaseGridPlane
        {
            get => _BaseGridPlane;
            set
            {
                _BaseGridPlane = value;
                if (_BaseGridPlane == ProjectionGridLocation.X_Y)
                {
                    GroundBaseGrid.Reset();
                }
                else if (_BaseGridPlane == ProjectionGridLocation.X_Z)
                {
                    GroundBaseGrid.Origin = GeneralVector.Zero;
                    GroundBaseGrid.NormalVector = GeneralVector.Y_Axis;
                }
                else if (_BaseGridPlane == ProjectionGridLocation.Y_Z)
                {
                    GroundBaseGrid.Origin = GeneralVector.Zero;
                    GroundBaseGrid.NormalVector = GeneralVector.X_Axis;
                }
                else if (_BaseGridPlane == ProjectionGridLocation.Model_Attached)
                {
                    var topology = SelectedModel as I1DTopology;
                    if (SelectedModel is SolidModel)
                    {
                        topology = ((SolidModel)SelectedModel).LastSurface;
                    }

                    if (topology != null)
                    {
                        GroundBaseGrid.NormalVector = topology.NormalAxis.Vector;
                        GroundBaseGrid.Origin = ((Model)topology).Center;
                    }
                }
                else
                {
                    throw new GeometryException("Selected value for grid plane location don't have a corresponding orientation");
                }
            }
        }

        /// <summary>
        /// Each selected model is deselected, moved into a new group and taken out of the viewport;
        /// the group is then added with a numbered name. The selection list itself is not cleared.
        /// </summary>
        private void groupShapesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var grouped = new Modeling.GroupedShapes();
            foreach (var m in SelectedModels)
            {
                m.IsViewportSelected = false;
                grouped.AddModel(m);
                RemoveModel(m);
            }

            AddModel(grouped);
            this.Invalidate();
        }

        /// <summary>
        /// The dialog gets this viewport and the selected quad; when it raises WhenDone its result
        /// grid is added to the viewport.
        /// </summary>
        private void specifyXYMorphedQuadsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (SelectedModel is Meshing.MorphedQuad)
            {
                var dlg = new UI.XYMorphedQuadSelector();
                dlg.CurrentViewport = this;
                dlg.OriginMQ = (Meshing.MorphedQuad)SelectedModel;
                dlg.WhenDone += (s, args) =>
                {
                    var result_grid = dlg.ResultGrid;
                    AddModel(result_grid);
                };
                dlg.ShowDialog(this);
            }
        }

        /// <summary>
        /// Writes a header of row and column counts (upper bound + 1), then one line per point in
        /// row order: running index, 1-based row and column, then x and y; z is not written. A 2x3
        /// grid gives header 2 3 and six lines with indexes 1 to 6. Fields use FortranFormat widths
        /// 4, 4, 4 and 16 with blank runs of 1, 1, 6 and 1.
        /// </summary>
        private void exportStructuredGridToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var grid = SelectedModel as Meshing.StructuredQuadrilateralGrid;
            if (grid != null)
            {
                ExportFileDialog.DefaultExt = "dat";
                ExportFileDialog.FileName = "";
                ExportFileDialog.Filter = "Structured Mesh (*.dat)|*.dat";

                var d = ExportFileDialog.ShowDialog();

                int last_row = grid.Points.GetUpperBound(0);
                int last_column = grid.Points.GetUpperBound(1);
                int point_index = 1;

                if (d == DialogResult.OK)
                {
                    using (var sw = new System.IO.StreamWriter(ExportFileDialog.FileName))
                    {
                        sw.WriteLine((last_row + 1).ToString() + " " + (last_column + 1).ToString());
                        for (int i = 0; i <= last_row; i++)
                        {
                            for (int j = 0; j <= last_column; j++)
                            {
                                var p = grid.Points[i, j];
                                sw.WriteLine(FortranFormat.I(4, point_index)
                                    + FortranFormat.X(1) + FortranFormat.I(4, i + 1)
                                    + FortranFormat.X(1) + FortranFormat.I(4, j + 1)
                                    + FortranFormat.X(6) + FortranFormat.NG(16, 9, new double[] { DataHelper.NearZero(p.Center.X1) })
                                    + FortranFormat.X(1) + FortranFormat.NG(16, 9, new double[] { DataHelper.NearZero(p.Center.X2) }));
                                point_index++;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clears the viewport, the model heap and the static cell surfaces, and forgets the file
        /// name.
        /// </summary>
        public void NewFile()
        {
            RemoveAllModels();
            Model.RemoveAllOfHeapModels();
            Meshing.Elements.QuadrilateralCellElement.RemoveAllSurfaces();
            CurrentFileName = null;
        }

        /// <summary>
        /// The cast needs a GroupedShapes selection, which is the only case where the menu shows
        /// this item. Members go back into the viewport with names kept and are unlinked from the
        /// group; the group leaves the viewport but not the heap.
        /// </summary>
        private void unGroupToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var grouped = (Modeling.GroupedShapes)SelectedModel;
            foreach (var m in grouped.SubModels)
            {
                AddModel(m, false);
                m.RemoveOwner(grouped);
            }

            RemoveModel(grouped);
        }

        /// <summary>
        /// Copies the first match of a solid's complete grid, an attached hexahedral grid or a
        /// hexahedral grid into a new native solid with a numbered name.
        /// </summary>
        private void copyToNativeSolidModelToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (SelectedModel is SolidModel)
            {
                AddModel(NativeSolidModel.CopyFromHexahedralGrid(((SolidModel)SelectedModel).GetCompleteGrid()));
            }
            else if (SelectedModel.AttachedGrid is Meshing.HexahedralGrid)
            {
                AddModel(NativeSolidModel.CopyFromHexahedralGrid((Meshing.HexahedralGrid)SelectedModel.AttachedGrid));
            }
            else if (SelectedModel is Meshing.HexahedralGrid)
            {
                AddModel(NativeSolidModel.CopyFromHexahedralGrid((Meshing.HexahedralGrid)SelectedModel));
            }
        }

        System.Drawing.Color _BlenderSoftwareColor = Color.FromArgb(57,57,57);

        System.Drawing.Color _ViewportBackGroundColor = Color.FromArgb(234, 249, 245);

        /// <summary>
        /// Applied at once only after GL is loaded; otherwise Load applies it. Picking renders also
        /// restore it after using white.
        /// </summary>
        public System.Drawing.Color ViewportBackGroundColor
        {
            get => _ViewportBackGroundColor;
            set
            {
                _ViewportBackGroundColor = value;
                if(GL_Control_Loaded)
                GL.ClearColor(_ViewportBackGroundColor);
            }
        }

        public bool _SmoothShading;

        public bool SketchingMode { get => _SketchingMode; set => _SketchingMode = value; }

        /// <summary>
        /// Sends the shade model to GL at once, so a current GL context is needed; Load applies the
        /// stored value again.
        /// </summary>
        public bool SmoothShading
        {
            get => _SmoothShading;
            set
            {
                _SmoothShading = value;
                if (_SmoothShading) GL.ShadeModel(ShadingModel.Smooth);
                else GL.ShadeModel(ShadingModel.Flat);
                MainGLControl.Invalidate();
            }
        }

        bool _PickingMode = false;
        /// <summary>
        /// When true, Paint shows the color ID image instead of the shaded models.
        /// </summary>
        public bool PickingMode
        {
            get => _PickingMode;
            set
            {
                _PickingMode = value;
                MainGLControl.Invalidate();
            }
        }

        bool _HideBackLines = false;

        /// <summary>
        /// Culls back faces, with counter-clockwise winding as the front, whenever the flag is set,
        /// and repaints.
        /// </summary>
        public bool HideBackLines
        {
            get => _HideBackLines;
            set
            {
                GL.CullFace(CullFaceMode.Back);
                GL.FrontFace(FrontFaceDirection.Ccw);
                _HideBackLines = value;
                if (value) GL.Enable(EnableCap.CullFace);
                else GL.Disable(EnableCap.CullFace);

                MainGLControl.Invalidate();
            }
        }

        public bool ShowBaseGrid
        {
            get => _ShowBaseGrid;
            set
            {
                _ShowBaseGrid = value;
                MainGLControl.Invalidate();
            }
        }

        QuantitySystem.Quantities.BaseQuantities.AnyQuantity<double> ZeroMilliMeter = QuantitySystem.Units.Unit.ParseQuantity("0<mm>");
        ObservableCollection<Model> _SelectedModels = new ObservableCollection<Model>();

        bool _DisplayPlaneImage = false;
        public bool DisplayPlaneImage
        {
            get => _DisplayPlaneImage;
            set
            {
                _DisplayPlaneImage = value;
                MainGLControl.Invalidate();
            }
        }

        /// <summary>
        /// Grid height is the ground grid's Shift value.
        /// </summary>
        public double GridHeight
        {
            get => GroundBaseGrid.Shift;
            set
            {
                GroundBaseGrid.Shift = value;
                MainGLControl.Invalidate();
            }
        }

        public double GridWidth
        {
            get => GroundBaseGrid.GridPlaneWidth;
            set
            {
                GroundBaseGrid.GridPlaneWidth = value;
                MainGLControl.Invalidate();
            }
        }
        public int GridPlatesCount
        {
            get => GroundBaseGrid.PlatesCount;
            set
            {
                GroundBaseGrid.PlatesCount = value;
                MainGLControl.Invalidate();
            }

        }

        FloatingQuantityWindow FloatingQuantityWindow = new FloatingQuantityWindow();

        #region OpenGL Fields
        /// <summary>
        /// Filled from GL during Load; empty before that.
        /// </summary>
        public string OpenGL_Version => gl_version;
        string gl_version = string.Empty;
        #endregion
        /// <summary>
        /// Sets up GL state once the control loads, except in the designer.
        /// </summary>
        private void ModelingViewport_Load(object sender, EventArgs e)
        {
            if (this.DesignMode) return;

            gl_version = GL.GetString(StringName.Version);
            // Takes characters 0 and 2 of the version string, so 4.6.0 gives 4 and 6. Only a major
            // of 1 or less with a minor below 5, such as 1.4, logs the warning, and loading
            // continues either way.
            var ver_major = int.Parse(gl_version[0].ToString());
            var ver_minor = int.Parse(gl_version[2].ToString());

            GraphicalLogger.Log("OpenGL", $"Version {ver_major}.{ver_minor}");

            if (ver_major <= 1 && ver_minor < 5)
            {
                var message = "This program requires OpenGL 1.5 at least to run properly.\r\n" +
                    "Did you install the display card driver from the vendor properly ?!!!\r\n[[ Notice that windows basic display drivers doesn't include the OpenGL accelerated dirvers that comes with the vendor drivers ]]";

                GraphicalLogger.LogWarning(message);
            }

            if (SmoothShading) GL.ShadeModel(ShadingModel.Smooth);
            else GL.ShadeModel(ShadingModel.Flat);

            // Depth testing with LEqual and a clear depth of 1 lets a fragment at equal depth
            // pass, so drawing the same surface again, as the edge pass of SurfaceWithEdges does,
            // is not rejected.
            GL.Enable(EnableCap.DepthTest);

            GL.ClearDepth(1.0);
            GL.DepthFunc(DepthFunction.Lequal);
            GL.DepthMask(true);

            GL.Hint(HintTarget.PerspectiveCorrectionHint, HintMode.Nicest);
            GL.PolygonMode(MaterialFace.Front, PolygonMode.Fill);

            // Lights 0 to 3 are enabled to match the lights BeginRendering sets up. Normalize
            // makes GL rescale normals after transformation, which keeps lighting right under the
            // scaled matrices Paint uses.
            GL.Enable(EnableCap.Light0);
            GL.Enable(EnableCap.Light1);
            GL.Enable(EnableCap.Light2);
            GL.Enable(EnableCap.Light3);
            GL.Enable(EnableCap.Lighting);
            GL.Enable(EnableCap.Normalize);


            GL.ClearColor(_ViewportBackGroundColor);

            // The wheel is hooked here, the loaded flag is set, and ResetCamera creates the ball
            // and asks for the first paint.
            MainGLControl.MouseWheel += MainGLControl_MouseWheel;
            GL_Control_Loaded = true;
            ResetCamera();
        }

        /// <summary>
        /// Guards paint, resize, mouse moves and selection until Load has set up GL.
        /// </summary>
        bool GL_Control_Loaded = false;

        /// <summary>
        /// Draws every visible model in OrderedModels order, with the pending new model last.
        /// </summary>
        void RenderSubModels()
        {
            IEnumerable<Model> current_models = OrderedModels;

            if (_NewModel != null)
                current_models = current_models.Union(new Model[] { _NewModel });

            foreach (var m in current_models)
            {
                if (!m.Hidden)
                {
                    // With normals shown, each movable body gets a line from its normal axis's
                    // first point to the second point plus the normal vector scaled by a quarter
                    // of the eye's first coordinate.
                    if (_ShowNormals)
                    {
                        if (m is IMovableBody)
                        {
                            var m2 = (IMovableBody)m;
                            var length = this.CameraPoint.X1 / 4;

                            var m2NormalAxis = m2.NormalAxis.Vector.Scale(length) + m2.NormalAxis.SecondPoint;
                            GL.PushMatrix();
                            GL.Begin(PrimitiveType.Lines);
                            GL.Vertex3(m2.NormalAxis.FirstPoint.X, m2.NormalAxis.FirstPoint.Y, m2.NormalAxis.FirstPoint.Z);
                            GL.Vertex3(m2NormalAxis.X, m2NormalAxis.Y, m2NormalAxis.Z);
                            GL.End();
                            GL.PopMatrix();
                        }
                    }


                    // Blended models turn off depth writes so models drawn later are not hidden
                    // behind them, and use standard alpha blending; both are undone after the
                    // model.
                    if (m.Blending)
                    {
                        GL.Enable(EnableCap.Blend);
                        GL.DepthMask(false);
                        GL.BlendFunc(BlendingFactorSrc.SrcAlpha, BlendingFactorDest.OneMinusSrcAlpha);
                    }

                    // Surfaces Configurations.

                    GL.PushAttrib(AttribMask.AllAttribBits);

                    // The attribute push just before saves polygon mode, material and point size,
                    // and PopAttrib at the end undoes every change made for this model. Wireframe
                    // and surface-with-edges draw lines with the edge material, points mode draws
                    // 2 pixel points, everything else fills.
                    if (m.Representation == Representation.Wireframe || m.Representation == Representation.SurfaceWithEdges)
                    {
                        GL.PolygonMode(MaterialFace.FrontAndBack, PolygonMode.Line);
                        m.ModelEdgesMaterial.ApplyMaterial(MaterialFace.Front);
                    }
                    else if (m.Representation == Representation.Points)
                    {
                        GL.PolygonMode(MaterialFace.FrontAndBack, PolygonMode.Point);
                        GL.PointSize(2);
                        m.ModelSurfaceMaterial.ApplyMaterial(MaterialFace.Front);
                    }
                    else
                    {
                        GL.PolygonMode(MaterialFace.FrontAndBack, PolygonMode.Fill);
                        m.ModelSurfaceMaterial.ApplyMaterial(MaterialFace.Front);
                    }


                    GL.PushMatrix();

                    // Surface-with-edges draws twice. The filled pass uses polygon offset (1,1),
                    // which pushes faces slightly back in depth so the edge lines of the second
                    // pass stay visible; its own attribute push and pop return to line mode with
                    // the edge material.
                    if (m.Representation == Representation.SurfaceWithEdges)
                    {
                        GL.PolygonMode(MaterialFace.FrontAndBack, PolygonMode.Fill);
                        GL.PushAttrib(AttribMask.AllAttribBits);
                        GL.Enable(EnableCap.PolygonOffsetFill);
                        GL.PolygonOffset(1, 1);
                        m.ModelSurfaceMaterial.ApplyMaterial(MaterialFace.FrontAndBack);

                        if (m.AttachedGrid != null)
                            m.AttachedGrid.OpenGLRender();

                        m.OpenGLRender();

                        GL.Disable(EnableCap.PolygonOffsetFill);
                        GL.PopAttrib();

                        GL.PolygonMode(MaterialFace.FrontAndBack, PolygonMode.Line);
                    }

                    // The attached grid is drawn before the model itself.
                    if (m.AttachedGrid != null)
                    {
                        m.AttachedGrid.OpenGLRender();
                    }

                    m.OpenGLRender();

                    // Selected models draw their edit controls with the pick flag off.
                    if (m.IsViewportSelected)
                    {
                        m.DrawEditControls(false);
                    }


                    GL.PopAttrib();
                    GL.PopMatrix();

                    // Fill mode and point size 1 are set again after the pops, so the next model
                    // starts from them.
                    GL.PolygonMode(MaterialFace.FrontAndBack, PolygonMode.Fill);
                    GL.PointSize(1);

                    if (m.Blending)
                    {
                        GL.DepthMask(true);
                        GL.Disable(EnableCap.Blend);
                    }
                }
            }
        }
    }
}
