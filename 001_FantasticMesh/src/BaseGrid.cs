using Geometry;
using OpenTK;
using OpenTK.Graphics.OpenGL;
using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace FantasticMesh
{
    /// <summary>
    /// The ground grid of the viewport: a square of PlatesCount by PlatesCount plates, GridPlaneWidth
    /// wide, centred on Origin in the plane normal to NormalVector and lifted Shift along it. Mouse
    /// points are projected on its Plane, and a plan image can be laid on it.
    /// </summary>
    public class BaseGrid
    {
        private GeneralVector _NormalVector = GeneralVector.Z_Axis;
        private GeneralVector _Origin = GeneralVector.Zero;
        private Bitmap _PlaneImage;
        private int? _ImageTexture;

        public double Shift { get; set; }
        public double GridPlaneWidth { get; set; } = 200;
        public int PlatesCount { get; set; } = 20;

        public GeneralVector NormalVector
        {
            get { return _NormalVector; }
            set { _NormalVector = value.Normalized(); }
        }

        public GeneralVector Origin
        {
            get { return _Origin; }
            set { _Origin = value; }
        }

        public Bitmap PlaneImage
        {
            get { return _PlaneImage; }
            set
            {
                _PlaneImage = value;
                if (_ImageTexture.HasValue) GL.DeleteTexture(_ImageTexture.Value);
                _ImageTexture = null;
            }
        }

        public Plane Plane => Plane.FromNormalAndPoint(_NormalVector, _Origin + _NormalVector.Extend(Shift));

        public void Reset()
        {
            _NormalVector = GeneralVector.Z_Axis;
            _Origin = GeneralVector.Zero;
        }

        /// <summary>
        /// Rotates the XY plane onto the grid plane.
        /// </summary>
        public Matrix4d RotationMatrix
        {
            get
            {
                var axis = GeneralVector.Z_Axis.CrossProduct(_NormalVector);
                if (axis.CartesianLength < 1e-12)
                    return _NormalVector.Z < 0 ? Matrix4d.CreateRotationX(Math.PI) : Matrix4d.Identity;
                double angle = Math.Acos(Math.Max(-1, Math.Min(1, _NormalVector.Z)));
                return Matrix4d.CreateFromAxisAngle(new Vector3d(axis.X, axis.Y, axis.Z), angle);
            }
        }

        public GeneralVector LineIntersectionVector(GeneralVector p1, GeneralVector p2)
        {
            return Plane.LineIntersectionVector(p1, p2);
        }

        /// <summary>
        /// Moves the drawing to the grid's centre and turns it into the grid plane.
        /// </summary>
        private void PushGridMatrix()
        {
            var centre = Plane.OriginPoint;
            var rotation = RotationMatrix;
            GL.PushMatrix();
            GL.Translate(centre.X, centre.Y, centre.Z);
            GL.MultMatrix(ref rotation);
        }

        public void Draw()
        {
            double half = GridPlaneWidth / 2;
            double step = GridPlaneWidth / PlatesCount;
            PushGridMatrix();
            GL.PushAttrib(AttribMask.EnableBit | AttribMask.CurrentBit);
            GL.Disable(EnableCap.Lighting);
            GL.Color3(Color.Gray);
            GL.Begin(PrimitiveType.Lines);
            for (int i = 0; i <= PlatesCount; i++)
            {
                double d = -half + i * step;
                GL.Vertex3(d, -half, 0); GL.Vertex3(d, half, 0);
                GL.Vertex3(-half, d, 0); GL.Vertex3(half, d, 0);
            }
            GL.End();
            GL.PopAttrib();
            GL.PopMatrix();
        }

        /// <summary>
        /// Lays the plan image over the whole grid square; nothing is drawn without an image.
        /// </summary>
        public void DrawPlanImage()
        {
            if (_PlaneImage == null) return;
            if (!_ImageTexture.HasValue)
            {
                _ImageTexture = GL.GenTexture();
                GL.BindTexture(TextureTarget.Texture2D, _ImageTexture.Value);
                var data = _PlaneImage.LockBits(new Rectangle(0, 0, _PlaneImage.Width, _PlaneImage.Height), ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                GL.TexImage2D(TextureTarget.Texture2D, 0, PixelInternalFormat.Rgba, data.Width, data.Height, 0, OpenTK.Graphics.OpenGL.PixelFormat.Bgra, PixelType.UnsignedByte, data.Scan0);
                _PlaneImage.UnlockBits(data);
                GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMinFilter, (int)TextureMinFilter.Linear);
                GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMagFilter, (int)TextureMagFilter.Linear);
            }
            double half = GridPlaneWidth / 2;
            PushGridMatrix();
            GL.PushAttrib(AttribMask.EnableBit | AttribMask.CurrentBit);
            GL.Disable(EnableCap.Lighting);
            GL.Enable(EnableCap.Texture2D);
            GL.BindTexture(TextureTarget.Texture2D, _ImageTexture.Value);
            GL.Color3(Color.White);
            GL.Begin(PrimitiveType.Quads);
            // Bitmap rows run top-down, so the first row goes to the far edge.
            GL.TexCoord2(0, 1); GL.Vertex3(-half, -half, 0);
            GL.TexCoord2(1, 1); GL.Vertex3(half, -half, 0);
            GL.TexCoord2(1, 0); GL.Vertex3(half, half, 0);
            GL.TexCoord2(0, 0); GL.Vertex3(-half, half, 0);
            GL.End();
            GL.PopAttrib();
            GL.PopMatrix();
        }

        /// <summary>
        /// The cross hair of the mouse point along the X and Y axes of the current matrix, which the
        /// caller has already moved to the point and turned into the grid plane.
        /// </summary>
        public void DrawHairXYHair(double length)
        {
            GL.Begin(PrimitiveType.Lines);
            GL.Vertex3(-length, 0, 0); GL.Vertex3(length, 0, 0);
            GL.Vertex3(0, -length, 0); GL.Vertex3(0, length, 0);
            GL.End();
        }
    }
}
