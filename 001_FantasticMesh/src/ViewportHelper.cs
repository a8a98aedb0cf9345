using System;
using OpenTK;
using OpenTK.Graphics.OpenGL;
using Geometry;
using FantasticMesh.Modeling;

namespace FantasticMesh {
    public static class ViewportHelper {
        public static double TRACKBALLSIZE {
            get {return 1.1;}
        }

        public static double ProjectToTheCameraSphere(double x,double y) {
            double r = TRACKBALLSIZE;
            double d = Math.Sqrt(x * x + y * y);
            double t, z;
            if (d < r * 0.70710678118654752440) {
				z= Math.Sqrt(r*r-d * d);
			} else {
                // Project to the hyperboloid
                // Projecting to the hyperboloid with function y = R²/2/z, to obtain z = R²/2/y
                // the the hyperboloid normal to rotate the trackball in a consitent way
				t= (r / 1.41421356237309504880);
                z = t * t / d;
			}
			return z;
        }

        /// <summary>
        /// 		
        /// Given the x and y coordinates of the cursor, this method tracks the x values that correspond to mousediffs-x,mousediffs-y and computes the difference in the projections based on the sphere. 
        /// The z-axis is considered to be coming out of the screen and is perpendicular to the xy plane, so 'getting a quaternion' allows it to be rotated about that z-axis.
        /// </summary>
        /// <param name="p1"></param>
        /// <param name="p2"></param>
        /// <returns></returns>
        public static Quaterniond TrackBall(System.Drawing.PointF p1, System.Drawing.PointF p2) {
            
            if (p1.Equals(p2))
                return Quaterniond.Identity;
			Vector3d u = new Vector3d(p1.X, p1.Y, ProjectToTheCameraSphere(p1.X, p1.Y));
            Vector3d v = new Vector3d(p2.X, p2.Y, ProjectToTheCameraSphere(p2.X, p2.Y));
            Vector3d Axis = Vector3d.Cross(u, v);

            var diff = Vector3d.Subtract(u,v);
            // This evaluates as (length/2)*1.1, not length/(2*1.1) as in TrackBall._rotate.
            double kp = diff.Length/ 2 * TRACKBALLSIZE;

			
            if(kp > 1)
				kp = 1;
            if (kp < -1)
                kp = -1f;

            double phi = 2 * Math.Asin(kp);
            // Normalization precedes the sin(phi/2) scaling so the quaternion comes out unit
            // length.
            Axis.Normalize();
            double qx = Axis.X * Math.Sin(phi / 2);
            double qy = Axis.Y * Math.Sin(phi / 2);
            double qz = Axis.Z * Math.Sin(phi / 2);
			double qw = Math.Cos(phi /2);

			return new Quaterniond(qx, qy, qz, qw);

		}

        private static void DrawHexahedron(Hexahedron h) {
            GL.PushMatrix();
            GL.LoadIdentity();
            GL.Color3(System.Drawing.Color.Yellow);
            GL.Begin(PrimitiveType.Quads);

            for (int i = 1; i <= 6; i++)  //Generator of hexahedron
            {
                foreach (Geometry.GeneralVector v in h.GetFace(i)) {
                    GL.Vertex3(v.X1, v.X2, v.X3);
                }
            }

            GL.End();
            GL.PopMatrix();
        }

        private static void DrawCone(double width, double height, double offset) 
        { 
            double x, y;


            GL.Begin(PrimitiveType.TriangleFan);
            GL.Vertex3(0, offset + height, 0); 

            // Steps about 0.1 rad and then repeats the angle-0 vertex to close the fan.
            for (double alpha = 0; alpha < 2 * Math.PI; alpha += 0.1f) 
            { 

                x = Math.Cos(alpha) * width; 
                y = Math.Sin(alpha) * width; 

                GL.Vertex3(x, offset, y); 
            } 

            x = Math.Cos(0) * width; 
            y = Math.Sin(0) * width; 

            GL.Vertex3(x, offset, y); 

            GL.End(); 
        }


        /// <summary>
        /// Window coordinates with z in [0,1] are mapped to NDC in [-1,1] and passed through the
        /// inverse of model*proj (OpenTK's row vectors). A zero W returns false with a zero vector.
        /// </summary>
        public static bool UnProject(Vector3d w, Matrix4d modelMatrix, Matrix4d projMatrix, int[] viewport,
out Vector3d result) {
            Matrix4d vp = Matrix4d.Mult(modelMatrix, projMatrix);
            Matrix4d inverse = Matrix4d.Invert(vp);
            Vector4d InVector = new Vector4d(w);
            InVector.X = (InVector.X - viewport[0]) / viewport[2];
            InVector.Y = (InVector.Y - viewport[1]) / viewport[3];
            InVector.X = InVector.X * 2.0 - 1.0;
            InVector.Y = InVector.Y * 2.0 - 1.0;
            InVector.Z = InVector.Z * 2.0 - 1.0;
            InVector.W = 1.0;

            Matrix4d M = new Matrix4d();
            M.M11 = InVector.X;
            M.M21 = InVector.Y;
            M.M31 = InVector.Z;
            M.M41 = InVector.W;

            Matrix4d Ro = Matrix4d.Mult(inverse, M);
            Vector4d Res = Vector4d.Transform(InVector, inverse);
            if (Res.W == 0.0) {
                result = new Vector3d();
                return false;
            }
            result = new Vector3d(Res.X / Res.W, Res.Y / Res.W, Res.Z / Res.W);
            return true;
        }
    }

    public class Mouse3DArgs : EventArgs {
        public System.Windows.Forms.MouseEventArgs MouseArgs;
        public GeneralVector XYZ_Point;
        public GeneralVector BaseGrid_Point;

        public System.Windows.Forms.MouseButtons Button;
        public int SystemX, SystemY;
        public System.Drawing.PointF ViewportScaledPoint;
        private SpacePoint p_point;



        public SpacePoint DiscoveredSnappedPoint;
        public bool IsSnapped { get { return (DiscoveredSnappedPoint != null); } }
        public Model DiscoveredModelUnderMouse;
        /// <summary>
        /// Returns the snapped point when there is one; otherwise it lazily wraps BaseGrid_Point
        /// once and caches it, so later changes to BaseGrid_Point are not reflected.
        /// </summary>
        public SpacePoint BaseGridPoint_Or_Snap_Point {
            get {
                if (DiscoveredSnappedPoint != null)
                    return DiscoveredSnappedPoint;
                else {
                    if (p_point == null)
                        p_point = new SpacePoint(this.BaseGrid_Point);
                    return p_point;
                }
            }
        }

        public GeneralVector FarPoint {
            get; set;
        }

        public GeneralVector NearPoint {
            get; set;
        }
    }
}
