using System;
using System.Diagnostics;
using System.Windows.Forms;
using System.Drawing;
using Geometry;
namespace FantasticMesh {
    /// <summary>
    /// A classical Trackball
    /// </summary>
    public class TrackBall {

        /// <summary>
        /// Track how many times the drag_to method was called. If it hits the renormalization threshold, we renormalize the quaternion and reset the counter.
        /// </summary>
		private const int _RENORMCOUNT = 97;

        /// <summary>
        /// Trackball radius
        /// </summary>
		private const float _TRACKBALLSIZE = 1.1f;

        public Matrix _matrix4;


        private Quaternion _rotation = Quaternion.Identity;
		private float zoom = 1f;
		public float distance = 3f;


        private int _count = 0;
		public float _x=0.0f, _y=0.0f;

		private float _theta;
		private float _phi;


		public int width;
		public int height;

        public PointF DeltaPan;

        /// <summary>
        /// Angles are in degrees; the field initializer distance of 3 is always overwritten, with
        /// 200 by default.
        /// </summary>
        public TrackBall(float theta=0f, float phi=0f,float zoom=1f, float distance=200f) {
            this.zoom = zoom;
            this.distance = distance;
            _set_orientation(theta, phi);
		}


        private void  _set_orientation(float theta, float phi) {
			_theta = theta;
			_phi = phi;

			// Converts degrees to radians, then builds half-angle quaternions about X for theta
			// and Z for phi.
			double constant1 = _theta * 0.017453292519943295;
			float constant2 = (float)Math.Sin(0.5 * constant1);

			Quaternion q1 = new Quaternion((float)Math.Cos(0.5 * constant1), (1) * constant2, 0, 0);
				
			constant1 = _phi * 0.017453292519943295;
			constant2 = (float)Math.Sin(0.5 * constant1);
			Quaternion q2 = new Quaternion((float)Math.Cos(0.5 * constant1), 0, 0, constant2);
			// The two rotations are composed by multiplication, so the result stays unit length.
			_rotation = q1 * q2;

			_matrix4 = _rotation.To_4x4_RotationMatrix();
		}


        /// <summary>
        /// Maps pixel coordinates to [-1,1]: x=0 gives -1 and x=width gives 1. Width and height
        /// must be nonzero.
        /// </summary>
        public void drag_to(float x, float y, float dx, float dy) {
            x = (x * 2f - width)  / width;
            dx = 2f * dx / width;

            y = (y * 2f - height) / height;
            dy = 2f * dy / height;

            //Normalized cursor coordinates
            Quaternion q = _rotate(x, y, dx, dy);   // incremental quaternion
            // Each increment is premultiplied, and float error accumulates, so the product is
            // renormalized every 98 drags.
            _rotation = q * _rotation;               // incremented quaternion
            Debug.Print(_rotation.ToString());
            _count++;

			// Renormalization
			if (_count > _RENORMCOUNT) {
				_rotation = _rotation.Normalize();
				_count = 0;
			}
            _matrix4 = _rotation.To_4x4_RotationMatrix();
        }

        /// <summary>
        /// Uses raw unnormalized point coordinates and composes directly into _matrix4, bypassing
        /// _rotation.
        /// </summary>
        public void drag_to(PointF cp, PointF pp) {
            PointF delta = new PointF( 
                cp.X - pp.X,
                cp.Y - pp.Y) ;
            var q = _rotate(cp.X, cp.Y, delta.X, delta.Y);
            _matrix4 *= q.To_4x4_RotationMatrix();
        }


        public void zoom_to(float x, float y, float dx, float dy) {
            // Dragging the full viewport height changes zoom by 5.
            zoom -= 5f * dy / height;
        }
        public void pan_to(PointF cp, PointF pp) {
            DeltaPan = new PointF(
                    cp.X - pp.X,
                    cp.Y - pp.Y);
            // The pan step scales with half the camera distance, so panning feels constant on
            // screen.
            _x += distance/2 * DeltaPan.X ;
            _y += distance/2 * DeltaPan.Y ;
        }

		/// <summary>
        /// 		
        /// Given the x and y coordinates of the cursor, this method tracks the x values that correspond to mousediffs-x,mousediffs-y and computes the difference in the projections based on the sphere. 
        /// The z-axis is considered to be coming out of the screen and is perpendicular to the xy plane, so 'getting a quaternion' allows it to be rotated about that z-axis.
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="dx"></param>
        /// <param name="dy"></param>
        /// <returns></returns>
        private Quaternion _rotate(float x, float y, float dx = 0f, float dy = 0) {
			// Zero motion returns identity, which avoids a zero cross product axis.
			if (dx == 0 && dy == 0)
				return Quaternion.Identity;
			GeneralVector p1 = GeneralVector.Cartesian(x, y, _project(_TRACKBALLSIZE, x, y));
			GeneralVector p2 = GeneralVector.Cartesian(x + dx, y + dy, _project(_TRACKBALLSIZE, x + dx, y + dy));
			GeneralVector Axis = GeneralVector.Cartesian( this._x, this._y , 0).Normalized();

			GeneralVector u = p2.CrossProduct(p1);
			GeneralVector p221 = p1 - p2;
			// The chord length over twice the radius is the sine of half the angle; it is clamped
			// so Asin stays defined.
			double quat_val = p221.CartesianLength / (2f * _TRACKBALLSIZE);

			if (quat_val > 1)
				quat_val = 1f;

            if (quat_val < -1f)
                quat_val = -1f;

            double phi = 2 * Math.Asin(quat_val);
			return Quaternion.FromAxisAngle(u , phi);

		}

		private float _project(float r, float x, float y) {
			float d = (float)Math.Sqrt(x * x + y * y);
			float t, z;
			// Inside r/√2 the point lies on the sphere, outside it on the hyperbola z = r²/(2d);
			// the two meet at d = r/√2 with z = r/√2, so the surface is continuous.
			if (d < r * 0.70710678118654752440f) {
				z = (float)Math.Sqrt(r*r-d * d);
			} else {
                // Project onto hyperbola
				t= (r / 1.4142135623730951f);
				z = t * t / d;
			}
			return z;
		}


    }
}
