using Geometry;
using OpenTK;
using Quaternion = OpenTK.Quaternion;
using System.Linq;

namespace FantasticMesh
{
    /// <summary>
    /// Camera state for a virtual trackball. Eye, Target and LookUp are committed values; the temp_
    /// fields hold the in-progress camera while a drag is active and are zeroed when no drag is
    /// pending.
    /// </summary>
    public class VirtualTrackBall
    {

        Vector3 _Eye;
        Vector3 _Target;  // The Target which the Camera look at (x=0 y=0 z=0) as default
        Vector3 _LookUp; // Actually this is the camera UpVector

        /// <summary>
        /// A zero temp_Eye is the signal that no drag result is pending; Eye and FinishDragging
        /// both test its length for that.
        /// </summary>
        Vector3 temp_Eye; //this vector holds the eye vector while performing rotation on Target around eye.
        Vector3 temp_LookUp; // this vector holds the LookUp Vector while rotating around target.
        Vector3 temp_Target;

        public float ViewportWidth { get; set; } // the width of the viewport
        public float ViewportHeight { get; set; } // the height of the viewport

        /// <summary>
        /// Panning and rotating are one flag seen from two sides, so setting either one always
        /// clears the other.
        /// </summary>
        public bool IsPanning { get { return !IsRotating; } set { this.IsRotating = !value; } }


        /// <summary>
        /// Moves the eye toward WorldPoint by the given fraction of its distance and pulls the
        /// target in by the same ratio. For example, factor 0.25 moves the eye to 75% of the way
        /// from WorldPoint, and the target follows proportionally.
        /// </summary>
        public void ZoomIn(float factor)
        {
            var EyeLine = new Line(this.WorldPoint.ToGeneralVector(), this._Eye.ToGeneralVector());
            var TargetLine = new Line(this.WorldPoint.ToGeneralVector(), this._Target.ToGeneralVector());
            // Execute(1 - factor) is read here as a parameter along the WorldPoint-to-eye line. A
            // factor of 0 gives a zero eye step, so EyeRatio divides by zero.
            var newPoint = EyeLine.Execute(1-factor).ToVector3();
            var EyeRatio = EyeLine.Length / (this._Eye - newPoint).Length;
            var newTargetLineLength = TargetLine.Length / EyeRatio;
            var TargetRatio = newTargetLineLength / TargetLine.Length;
            var NewTarget = TargetLine.Execute(1 - TargetRatio).ToVector3();

            _Eye = newPoint;
            _Target = NewTarget;
        }

        /// <summary>
        /// Mirror of ZoomIn: the eye moves past its current position away from WorldPoint, and the
        /// target is pushed out along its own line by the matching ratio.
        /// </summary>
        public void ZoomOut(float factor)
        {
            var EyeLine = new Line(this.WorldPoint.ToGeneralVector(), this._Eye.ToGeneralVector());
            var TargetLine = new Line(this.WorldPoint.ToGeneralVector(), this._Target.ToGeneralVector());
            var newPoint = EyeLine.Execute(1 + factor).ToVector3();
            var EyeRatio = EyeLine.Length / (this._Eye - newPoint).Length;
            var newTargetLineLength = TargetLine.Length / EyeRatio;
            var TargetRatio = newTargetLineLength / TargetLine.Length;
            var NewTarget = TargetLine.Execute(1 + TargetRatio).ToVector3();

            _Eye = newPoint;
            _Target = NewTarget;
        }

        #region For Drag() operation

        public bool IsRotating { get; set; } = true;

        Vector3 FirstSphereVector = Vector3.Zero; // this variable holds the Hemisphere point on mouse-down
        Vector3 LastSphereVector = Vector3.Zero; // this variable holds the Hemisphere point on mouse-Up

        Vector3 FirstPanPoint = Vector3.Zero; // this variable holds the point on the target plane on mouse-down
        Vector3 LastPanPoint = Vector3.Zero; // this variable holds the point on the target plane while dragging

        Quaternion _FinalRotation = Quaternion.Identity; // this variable holds the past rotation




        #endregion

        public VirtualTrackBall()
        {
            Reset();
        }

        public VirtualTrackBall(Vector3 eye, Vector3 target, Vector3 lookUp)
        {
            Reset();

            _Eye = eye;
            _Target = target;
            _LookUp = lookUp;
        }



        #region Matrices

        public Matrix4 ProjectionMatrix
        {
            get
            {
                // Uses a 45 degree vertical field of view with near 1 and far 10000. A zero
                // ViewportHeight gives an infinite or NaN aspect ratio, so the viewport size must
                // be set before this is read.
                return Matrix4.CreatePerspectiveFieldOfView((float)Geometry.Angle.Pi / 4, ViewportWidth / ViewportHeight, 1, 10000);
            }
        }

        public Vector3 Eye
        {
            get
            {
                // A nonzero temp_Eye means a drag preview is in effect, so the previewed eye is
                // reported instead of the committed one.
                if (temp_Eye.Length > 0)
                    return temp_Eye; // the camera is rotated
                else
                    return _Eye; // the object is rotated
            }
        }

        public Vector3 Target
        {
            get
            {
                return _Target;
            }
        }

        public Vector3 LookUp
        {
            get
            {
                return _LookUp;
            }
        }

        /// <summary>
        /// This ViewMatrix is calculated from the value of the Eye and Target after mouse-Ipup.
        /// </summary>
        public Matrix4 ViewMatrix
        {
            get
            {
                Matrix4 _viewMatrix;
                // While dragging, the view comes from the temp_ preview fields, which are also
                // written here. Reading this property therefore updates the state that
                // FinishDragging commits.
                if (IsDragging)
                {
                    if (IsRotating)
                    {
                        // in case of dragging we need just to rotate the Target about the Eye.
                        // we don't need to rotate the eyeVector again. 
                        var eyeVector = _Eye - _Target;
                        // The inverse rotation is applied to the camera so that the scene appears
                        // to turn with the mouse.
                        var tempEyeVector = Vector3.Transform(eyeVector, DragRotation.Inverted());
                        temp_Eye = _Target + tempEyeVector;
                        this.temp_LookUp = Vector3.Transform(this._LookUp, DragRotation.Inverted());
                        temp_Target = this._Target;
                        _viewMatrix = Matrix4.LookAt(temp_Eye, temp_Target, temp_LookUp);
                    }
                    else
                    {
                        // in case of panning, we just calculate 
                        // a delta vector betweenthe firstVector and the lastVector and subtract it from eye and Target.

                        temp_Eye = _Eye - DeltaPanDrag;
                        // The same pan delta is subtracted from both eye and target, so the view
                        // direction is unchanged and only the position shifts.
                        temp_Target = _Target - DeltaPanDrag;
                        this.temp_LookUp = this._LookUp;
                        _viewMatrix = Matrix4.LookAt(temp_Eye, temp_Target, temp_LookUp);
                    }
                }
                else
                {
                    _viewMatrix = Matrix4.LookAt(_Eye, _Target, _LookUp);
                }
                return _viewMatrix;
            }
        }

        public Matrix4 FinalViewProjectionMatrix
        {
            get
            {


                // OpenTK uses row vectors, so view times projection applies the view first.
                return ViewMatrix * ProjectionMatrix;
            }
        }

        /// <summary>
        /// Built from the committed camera only, without the drag preview. Unprojecting during a
        /// drag therefore stays relative to where the drag began.
        /// </summary>
        public Matrix4 LastFinalMatrix
        {
            get
            {
                var viewMatrix = Matrix4.LookAt(_Eye, _Target, _LookUp);
                var result = viewMatrix * ProjectionMatrix;

                return result;
            }
        }

        #endregion

        #region Implementation of the trackball
        /// <summary>
        /// This method converts the point on the viewport to its OpenTK-View-equivalent
        /// that is from 0,0   Width-Height
        /// TO the =1 --> 1 interval.
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        public Vector2 MousePointToScaledViewportPoint(System.Drawing.Point p)
        {
            // Maps pixels to -1..1 with y flipped. For example, on an 800x600 viewport the point
            // (400,150) gives (0, 0.5).
            var x = 2 * p.X / ViewportWidth - 1;
            var y = 1 - 2 * p.Y / ViewportHeight;

            var result = new Vector2(x, y);
            return result;
        }

        const float TRACKBALLSIZE_RADIUS = 0.8f;
        /// <summary>
        /// take a vector whose components represent
        /// x and y mouse coordinates, and returns a vector whose components represent x,y,z coordinates on a hemisphere.
        /// </summary>
        /// <param name="scaledPoint"></param>
        /// <returns></returns>
        public Vector3 MouseOnHemiSphere(Vector2 scaledPoint)
        {
            var v = scaledPoint;

            float mag = (float)System.Math.Sqrt(v.X * v.X + v.Y * v.Y);

            float adjustedTrackballSize = TRACKBALLSIZE_RADIUS;

            float z;
            // 0.7071 is 1/sqrt(2). Inside radius r/sqrt(2) the point lies on the sphere; outside
            // it lies on the hyperbola z = r^2/(2*mag). The two meet at that radius, so z stays
            // continuous. With r = 0.8 the switch happens at mag of about 0.566, where z is about
            // 0.566.
            if (mag < adjustedTrackballSize * 0.7071067811865476)
            {
                // close to the center
                // projecting the sphere ..
                z = (float)System.Math.Sqrt(adjustedTrackballSize * adjustedTrackballSize - mag * mag);
            }
            else
            {
                // far from the center
                // projecting along the perpdendicular line
                float temp = adjustedTrackballSize / 1.4142135f;
                z = temp * temp / mag;
            }

            return new Vector3(v.X, v.Y, z);

        }


        /// <summary>
        /// This method transfers a point which in on the OpengGL viewport to the Scene.
        /// It takes isToFarPlan which to define the plan to project the point on;
        /// if isToFarPlan is false, then the near plan is used.
        /// </summary>
        /// <param name="scaledPoint"></param>
        /// <param name="z">the z value used as an un-projection destination. 0 = closer to the camera Eye, 1 = far to the camera Eye</param>
        /// <returns></returns>
        public Vector3 UnProject3D(Vector2 scaledPoint, float z = 1)
        {
            // Unprojection needs the inverse of the committed view-projection matrix. It fails if
            // that matrix is singular.
            Matrix4 temp = this.LastFinalMatrix; temp.Invert();
            Vector4 _in;
            _in.X = scaledPoint.X;
            _in.Y = scaledPoint.Y;
            _in.Z = z;
            _in.W = 1f;

            Vector4 _out = Vector4.Transform(_in, temp);
            // A zero W would divide by zero, so the untransformed point is returned instead.
            if (_out.W == 0.0)
                return _out.Xyz;
            _out.X /= _out.W;
            _out.Y /= _out.W;
            _out.Z /= _out.W;
            return _out.Xyz;
        }



        public Vector3 DeltaSphereVectorDrag
        {
            get
            {
                return LastSphereVector - FirstSphereVector;
            }
        }

        public Vector2 DeltaPointDrag
        {
            get
            {
                return LastDragPoint - FirstDragPoint;
            }
        }
        public Vector3 DeltaPanDrag
        {
            get
            {
                return LastPanPoint - FirstPanPoint;
            }
        }

        /// <summary>
        /// Dragging is detected only from screen movement since mouse-down. A press with no motion
        /// counts as not dragging.
        /// </summary>
        public bool IsDragging
        {
            get
            {
                if (DeltaPointDrag.Length > 0) return true;
                return false;
            }
        }


        /// <summary>
        /// This methods takes a 2d point, it unprojects it from 3d scene space to the Near and Far planes 
        /// in the nearPoint variable and the farPoint variable
        /// </summary>
        /// <param name="point"></param>
        /// <param name="nearPoint"></param>
        /// <param name="farPoint"></param>
        public void GetPointRay(Vector2 point, out Vector3 nearPoint, out Vector3 farPoint)
        {
            nearPoint = UnProject3D(point, 0);

            farPoint = UnProject3D(point, 1);
        }

        /// <summary>
        /// Casts a ray from the near plane to the far plane and intersects it with the plane
        /// through the target facing the eye. Pan deltas are measured on this plane.
        /// </summary>
        public Vector3 GetPointOnTargetPlan(Vector2 point)
        {
            Vector3 firstOnNear, firstOnFar;
            GetPointRay(point, out firstOnNear, out firstOnFar);

            var intersection = this.TargetPlane.IntersectLine(firstOnNear.ToGeneralVector(), firstOnFar.ToGeneralVector());

            var result = intersection.ToVector3();
            return result;
        }

        Vector2 LastDragPoint;
        Vector2 FirstDragPoint;
        /// <summary>
        /// trackball Start Dragging
        /// </summary>
        /// <param name="p"></param>
        public void StartDragging(System.Drawing.Point p)
        {
            FirstDragPoint = MousePointToScaledViewportPoint(p);
            // The pan anchor is captured on every drag start, even in rotate mode, so switching
            // modes later has a start point.
            FirstPanPoint = this.GetPointOnTargetPlan(FirstDragPoint);
            LastPanPoint = FirstPanPoint;

            if (IsRotating)
            {
                FirstSphereVector = MouseOnHemiSphere(FirstDragPoint);
                // Sphere points are converted into world axes from the committed camera, so the
                // rotation axis is expressed in world space.
                FirstSphereVector = FromMouseHemiSphereToWorld(FirstSphereVector);
            }



        }

        /// <summary>
        /// trackball Dragging
        /// </summary>
        /// <param name="p"></param>
        public void Drag(System.Drawing.Point p)
        {
            LastDragPoint = MousePointToScaledViewportPoint(p);
            LastPanPoint = GetPointOnTargetPlan(LastDragPoint);

            if (IsRotating)
            {
                LastSphereVector = MouseOnHemiSphere(LastDragPoint);
                LastSphereVector = FromMouseHemiSphereToWorld(LastSphereVector);
            }


        }





        /// <summary>
        /// Zero when the two sphere points are parallel. Left unnormalized: FromAxisAngle
        /// normalizes it and gives the identity for a zero axis.
        /// </summary>
        public Vector3 RotationAxis
        {
            get
            {
                return Vector3.Cross(FirstSphereVector, LastSphereVector);
            }
        }

        public Angle RotationAngle
        {
            get
            {
                var delta = this.DeltaSphereVectorDrag;
                // Scales the chord between the sphere points into an angle. A chord of length 1
                // gives 90 degrees.
                var angle = System.Math.PI / 2 * delta.Length;
                return (Angle)angle;
            }
        }

        public Quaternion DragRotation
        {
            get
            {
                return Quaternion.FromAxisAngle(RotationAxis, (float)RotationAngle);
            }
        }

        public Quaternion FinalRotation
        {
            get
            {
                if (IsDragging && IsRotating)
                    return _FinalRotation * DragRotation;
                else return _FinalRotation;
            }
        }

        public Matrix4 FinalRotationMatrix
        {
            get
            {
                return Matrix4.CreateFromQuaternion(this.FinalRotation);
            }
        }


        /// <summary>
        /// This method takes a Vector3 representing a point on the surface of the Virtual-hemisphere.
        /// Normally, the hemisphere is defined on the X-Y plane, while the view-space is evolving 
        /// in the mouse by changing the Eye and the Target and the Up-Vectors which are then reflected
        /// by OpenTK in the ViewMatrix.<br></br>
        /// Also if the view is rotating in any way and the hemisphere is needed to be projected on 
        /// the X-Y plane of the new in which the drag has already started, you have to get translate it 
        /// to the transformed coordinates.
        /// </summary>
        /// <param name="mouseOnHemiSphere"></param>
        /// <returns></returns>
        public Vector3 FromMouseHemiSphereToWorld(Vector3 mouseOnHemiSphere)
        {
            Vector3 v = _Eye - _Target;
            Vector3 upVector = this._LookUp.Normalized();

            var upComponent = upVector * mouseOnHemiSphere.Y;

            var right = Vector3.Cross(_LookUp, v).Normalized();
            right = right * mouseOnHemiSphere.X;
            upComponent = upComponent + right;

            var z = v.Normalized();
            upComponent = upComponent + z * mouseOnHemiSphere.Z;

            return upComponent;
        }

        /// <summary>
        /// this Point represents the position of the OBJECT (no transformation is included)
        /// </summary>
        public Vector3 WorldPoint { get; internal set; }

        public Geometry.Plane TargetPlane
        {
            get
            {
                // No need to use Final Rotation since the Camera does already get rotated

                return new Geometry.Plane((_Eye - _Target).Normalized().ToGeneralVector(), _Target.ToGeneralVector());
            }
        }



        /// <summary>
        /// trackball Stop Dragging
        /// </summary>
        public void FinishDragging()
        {
            // Commits the preview only if one was produced. temp_Eye is set inside the ViewMatrix
            // getter, so a drag that is never rendered commits no camera change.
            if (temp_Eye.Length > 0)
            {
                this._Eye = temp_Eye;
                this._Target = temp_Target;
                this._LookUp = temp_LookUp;
            }
            if (DragRotation.Length > 0)
                // this step should be performed only in case that a dragging has happened.
                _FinalRotation *= DragRotation;


            // Clearing the drag points makes IsDragging false and DragRotation stop contributing
            // until the next StartDragging.
            temp_Eye = Vector3.Zero;
            temp_Target = Vector3.Zero;
            temp_LookUp = Vector3.Zero;
            FirstDragPoint = new Vector2(0, 0);
            LastDragPoint = new Vector2(0, 0);
            FirstSphereVector = Vector3.Zero;
            LastSphereVector = Vector3.Zero;
        }


        #endregion

        #region Automatic rotation and movements commands

        public void RotateAroundTarget(Quaternion rotation)
        {
            Vector3 eyeVector = this._Eye - this._Target;
            // Uses the same inverse convention as the drag preview, so programmatic and mouse
            // rotations match.
            var tempEyeVector = Vector3.Transform(eyeVector, rotation.Inverted());
            this._Eye = this._Target + tempEyeVector;
            this._LookUp = Vector3.Transform(this._LookUp, rotation.Inverted());

            _FinalRotation *= rotation;

        }

        public Vector3 EyeVector
        {
            get
            {
                return _Eye - this._Target;
            }
        }

        public void MoveForward(float distance)
        {
            // Eye and target move together, so the view direction is kept. Coincident eye and
            // target give a NaN direction.
            Vector3 forwardVector = (_Target - _Eye).Normalized();
            this._Eye += forwardVector * distance;
            this._Target += forwardVector * distance;
        }

        public void MoveBackward(float distance)
        {
            this.MoveForward(-distance);
        }

        #endregion



        public void Reset()
        {
            _Eye = new Vector3(0, 0, 100);
            _Target = new Vector3(0, 0, 0);
            _LookUp = new Vector3(0, 1, 0);

            temp_Eye = Vector3.Zero;
            temp_Target = Vector3.Zero;
            temp_LookUp = Vector3.Zero;
            FirstDragPoint = new Vector2(0, 0);
            LastDragPoint = new Vector2(0, 0);
            FirstSphereVector = Vector3.Zero;
            LastSphereVector = Vector3.Zero;
        }
    }
}
