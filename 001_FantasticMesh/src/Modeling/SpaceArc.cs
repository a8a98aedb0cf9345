/*
 * Models a circular arc fixed by two end points and a middle point it passes through. ArcCalculate
 * projects the three points into DrawingPlane's local xy frame and finds the circle with
 * CalcCenter. It then works out the signed swept angle, revolves the first point into sample
 * points, maps them back to world space and restores the control points. The samples feed drawing,
 * colour picking and the 1D topology, while radius, swept angle and ReferencePointAngle feed the
 * curve equation and a cubic Bezier fit. Without a middle point, or with collinear points, the
 * straight segment between the ends is drawn instead.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Diagnostics;
using System.ComponentModel;
using System.Globalization;

using OpenTK;
using OpenTK.Graphics.OpenGL;

using Geometry;
using FantasticMesh.Modeling.Meshing;
using SymbolicAlgebra;

namespace FantasticMesh.Modeling
{
	////	کلاس برای ترسیم قوس با تعیین انتهاها و شعاع
	public partial class SpaceArc : Model, I1DTopology, ICurve, IMovableBody, IGriddable
	{
		#region Variables
		//	متغیرهای ترسیمی	داخلی
		internal SpacePoint _FirstPoint, _SecondPoint, _ThirdPoint;

		//	متغیرهای داخلی
		SpaceLine _ArcWatar;
		/// <summary>
		/// World-space samples filled by ArcCalculate; they stay null until a middle point is set
		/// and a circle is found, which is why RenderForColorPick falls back to the end points.
		/// </summary>
		List<GeneralVector> _ArcPoints;		//	نقاط رسم منحنی ، محاسبه به صورت داینامیکی در حین انتخاب جسم بدست می آید

		/// <summary>
		/// Handle at the circle centre; after a successful ArcCalculate it holds the centre mapped
		/// back to world space, and dragging it translates the whole arc in OnSubModelChanged.
		/// </summary>
		internal SpacePoint _Centroid;

		//	زاویه قوس
		Angle _ArcAngle;
		//	شعاع
		public double _Radius;

		/// <summary>
		/// Sample count passed to Axis.Revolve when the arc is rebuilt; a larger value gives a
		/// smoother drawn arc at the cost of more vertices.
		/// </summary>
		int _segments = 40;
		/// <summary>
		/// Set when the three points are collinear and no circle exists; OpenGLRender then draws
		/// _ArcWatar in place of the samples.
		/// </summary>
		bool NoIntersection = false;
		#endregion

		#region Public Methods

		//	سازنده	کلاس
		public SpaceArc(SpacePoint firstPoint, SpacePoint thirdPoint)
		{
			///  تنها نقاط پایانی تعیین می شوند . جهت در جهت عکس عقر به های ساعت است. زاویه کوچکتر 
			_FirstPoint = firstPoint;
			_ThirdPoint = thirdPoint;
			_FirstPoint.Owner = this;
			_ThirdPoint.Owner = this;
			// _ArcWatar joins the two end points so the arc has something to draw before a middle
			// point exists or when no circle can be formed.
			_ArcWatar = new SpaceLine(firstPoint, thirdPoint);

			// The centre handle starts at the origin and gets a real position only once
			// ArcCalculate succeeds.
			_Centroid = new SpacePoint(GeneralVector.Zero) { Owner = this };
		}


		/// <summary>
		/// The end points are stored before SetMiddlePoint because it derives DrawingPlane from all
		/// three points and runs ArcCalculate at once.
		/// </summary>
		public SpaceArc(Guid id, SpacePoint firstPoint, SpacePoint secondPoint, SpacePoint thirdPoint) : base(id)
		{
			_FirstPoint = firstPoint;
			_ThirdPoint = thirdPoint;
			_FirstPoint.Owner = this;
			_ThirdPoint.Owner = this;
			_ArcWatar = new SpaceLine(firstPoint, thirdPoint);

			_Centroid = new SpacePoint(GeneralVector.Zero) { Owner = this };
			SetMiddlePoint(secondPoint);
		}

		/// <summary>
		/// Unlike MiddlePointCenter, this setter does not call ArcCalculate itself.
		/// </summary>
		public GeneralVector ThirdPointCenter
		{
			get { return _ThirdPoint.Center; }
			set { _ThirdPoint.Center = value; }
		}

		/// <summary>
		/// Browsable(false) keeps this flag out of the PropertyGrid.
		/// </summary>
		[Browsable(false)]
		public bool IsMiddlePointDefined
		{
			get
			{
				return (_SecondPoint != null);
			}
		}

		/// <summary>
		/// Replaces the end point and takes ownership of it; the samples are left as they are until
		/// the next ArcCalculate.
		/// </summary>
		public void SetEndPoint(SpacePoint point)
		{
			_ThirdPoint = point;
			_ThirdPoint.Owner = this;
		}

		/// <summary>
		/// DrawingPlane is derived from the three points only when none is set yet, so later edits
		/// keep the original plane and are projected onto it; the arc is then recomputed.
		/// </summary>
		public void SetMiddlePoint(SpacePoint point)
		{
			_SecondPoint = point;
			_SecondPoint.Owner = this;

			if (DrawingPlane == null)
				DrawingPlane = Plane.FromThreePoints(_FirstPoint.Center, _SecondPoint.Center, _ThirdPoint.Center);
			ArcCalculate();
		}

		public GeneralVector MiddlePointCenter
		{
			get { return _SecondPoint.Center; }
			set { _SecondPoint.Center = value; ArcCalculate(); }
		}

		public Angle ArcAngle { get { return _ArcAngle; } }

		public Angle ReferencePointAngle { get; private set; }

		public double Radius { get { return _Radius; } }

		/// <summary>
		/// مشخص می کند که زاویه بین خط ایجاد شد توسط نقاط اول و دوم با خط تعیین شده توسط نقاط دوم و سوم در آن منفرجه است یا خیر، علاوه بر مؤلفه مثبت و منفی، مؤلفه محور عمود بر نقاط تعیین شده نیز در محاسبه لحاظ می گردند 
		/// </summary>
		public bool IsFirstMiddlePointAngle_Obtuse { get; private set; }
		/// <summary>
		/// مشخص می کند که زاویه بین خط ایجاد شد توسط نقاط دوم و سوم با خط تعیین شده توسط نقاط اول و دوم در آن منفرجه است یا خیر، علاوه بر مؤلفه مثبت و منفی، مؤلفه محور عمود بر نقاط تعیین شده نیز در محاسبه لحاظ می گردند 
		/// </summary>
		public bool IsLastMiddlePointAngle_Obtuse { get; private set; }

		/// <summary>
		/// Yields the three control points in arc order; the middle entry is null until a middle
		/// point has been set.
		/// </summary>
		public IEnumerable<SpacePoint> ControlPoints
		{
			get
			{
				yield return _FirstPoint;
				yield return _SecondPoint;
				yield return _ThirdPoint;
			}
		}

		/// <summary>
		/// بر اساس نقاط اولیه تعریف شده مشخصات قوس را محاسبه می کند
		/// </summary>
		public void ArcCalculate()
		{
			// Without a middle point there is no circle, so samples and angles keep their previous
			// values.
			if (_SecondPoint == null)
				return;

			// The centres are overwritten with plane-local coordinates for the 2D circle maths
			// below and restored at the end, so callers see the control points in world space
			// again.
			GeneralVector backUp_FirstPt = _FirstPoint.Center;
			GeneralVector backUp_SecondPt = _SecondPoint.Center;
			GeneralVector backUp_ThirdPt = _ThirdPoint.Center;
			_FirstPoint.Center = DrawingPlane.SourceXyPlanePoint(_FirstPoint.Center);
			_SecondPoint.Center = DrawingPlane.SourceXyPlanePoint(_SecondPoint.Center);
			_ThirdPoint.Center = DrawingPlane.SourceXyPlanePoint(_ThirdPoint.Center);

			// CalcCenter writes the local centre into Center and returns -1 for collinear points,
			// which sends control to the else branch.
			_Radius = CalcCenter(out Center);
			if (_Radius > -1)
			{
				_Centroid.Center = Center;


				UpVector = _Centroid.Center + GeneralVector.Cartesian(0, 0, 1.0);

				GeneralVector N1 = GeneralVector.Zero, N2 = GeneralVector.Zero;
				Angle Ang1 = 0.0f, Ang2 = 0.0f;
				//	محاسبه نقاط رسم منحنی
				_ArcPoints = new List<GeneralVector>(_segments);

				Line Line1 = new Line(Center, _FirstPoint.Center);
				Line Line2 = new Line(Center, _SecondPoint.Center);
				Line Line3 = new Line(Center, _ThirdPoint.Center);

				Line Line_12 = new Line(_FirstPoint.Center, _SecondPoint.Center);
				Line Line_23 = new Line(_SecondPoint.Center, _ThirdPoint.Center);
				Line Line_13 = new Line(_FirstPoint.Center, _ThirdPoint.Center);

				// Normal of the triangle through the three local points; the sign of its z part
				// tells whether the points run counter-clockwise or clockwise as seen from +Z.
				GeneralVector planeNormal = Line_12.LineVector.CrossProduct(Line_23.LineVector);
				var v1 = GeneralVector.X_Axis;


				// Polar angle of the first point about the centre: Acos gives 0..π and the sign is
				// flipped below the x axis, giving a value in -π..π that
				// ExecuteGeneralCurveEquation uses as its start angle.
				ReferencePointAngle = (Angle)Math.Acos(Line1.LineVector.Normalized().CosineAngle(v1));
				if (Line1.LineVector.Y < 0)
					ReferencePointAngle = (Angle)(-1.0f * ReferencePointAngle);

				Debug.WriteLine("Reference Angle: " + ReferencePointAngle.ToString());

				// Unsigned angles from point 1 to 2 and from 2 to 3, each within 0..π, plus cross
				// products whose directions record which way each turn goes.
				Ang1 = (Angle)Math.Acos(Line1.LineVector.Normalized().CosineAngle(Line2.LineVector.Normalized()));
				Ang2 = (Angle)Math.Acos(Line2.LineVector.Normalized().CosineAngle(Line3.LineVector.Normalized()));
				N1 = Line1.LineVector.Normalized().CrossProduct(Line2.LineVector.Normalized());
				N2 = Line2.LineVector.Normalized().CrossProduct(Line3.LineVector.Normalized());
				double N1xN2 = N1.CosineAngle(N2);

				Angle Ang1Obtuse = Ang1, Ang2Obtuse = Ang2;
				// Opposite normals mean the two turns go opposite ways, so the larger one is taken
				// the long way round as 360° minus itself. Example: points at 0°, 200° and 300°
				// give Ang1 = 160° and Ang2 = 100° with opposite normals; Ang1 becomes 200° and
				// the total is 300°.
				if (N1xN2 < 0)
				{
					if (Ang1 > Ang2)
					{
						IsFirstMiddlePointAngle_Obtuse = true;
						IsLastMiddlePointAngle_Obtuse = false;
						Ang1Obtuse = Angle.FromDegrees(360) - Ang1;
					}
					else
					{
						IsLastMiddlePointAngle_Obtuse = true;
						IsFirstMiddlePointAngle_Obtuse = false;
						Ang2Obtuse = Angle.FromDegrees(360) - Ang2;
					}
				}

				_ArcAngle = Ang1Obtuse + Ang2Obtuse;

				Axis ccwAxis = Axis.LineAxis(Center, Center + GeneralVector.Z_Axis);
				// compare the orientation of the 123 plane to z direction
				double norm1directionZ = planeNormal.CosineAngle(GeneralVector.Z_Axis);
				// A plane normal against +Z means the points run clockwise, so the swept angle is
				// negated before revolving; Length and the snap rate take its absolute value.
				if (norm1directionZ <= 0)
				{
					_ArcAngle *= -1;
				}


				// Revolves the first point about the vertical axis through the local centre; each
				// sample is then mapped from local plane coordinates back to world space.
				GeneralVector[] values = ccwAxis.Revolve(_FirstPoint.Center, _ArcAngle, _segments);
				foreach (GeneralVector gv in values)
				{
					_ArcPoints.Add(DrawingPlane.TargetPlanePoint(gv.X, gv.Y));
				}

				// Center stays in local coordinates while the handle gets the world position;
				// OnSubModelChanged relies on this difference when the handle is dragged.
				_Centroid.Center = DrawingPlane.TargetPlanePoint(Center.X, Center.Y);
				NoIntersection = false;
			}
			else
			{
				NoIntersection = true;
			}

			// World coordinates are restored whether or not a circle was found.
			_FirstPoint.Center = backUp_FirstPt;
			_SecondPoint.Center = backUp_SecondPt;
			_ThirdPoint.Center = backUp_ThirdPt;
		}

		#region About Center Point

		/// <summary>
		/// Classifies three points by their coordinate deltas. It returns false when chord 1-2 is
		/// vertical and chord 2-3 is horizontal at once, true when any single delta is near zero,
		/// and false otherwise. Y deltas use a 1E-7 tolerance and X deltas use 1E-9.
		/// </summary>
		static bool IsPerpendicular(GeneralVector pt1, GeneralVector pt2, GeneralVector pt3)
		{

			double pd1 = pt2.Y - pt1.Y;
			double pd2 = pt2.X - pt1.X;
			double pm1 = pt3.Y - pt2.Y;
			double pm2 = pt3.X - pt2.X;

			Func<double, double> Abs = d => Math.Abs(d);
			if (Abs(pd2) <= 1E-09 && Abs(pm1) <= 1E-09)
			{
				// error, than no values are valid!				
				return false;
			}

			// Check for twin root
			// a portion must be Zero not both of them, Zero denotes straight line
			if (Abs(pd1) <= 1E-7)
			{
				// m is perpendicular.
				return true;
			}


			if (Abs(pm1) <= 1E-07)
			{
				return true;
			}


			if (Abs(pd2) <= 1E-09)
			{
				return true;
			}

			if (Abs(pm2) <= 1E-09)
			{
				return true;
			}
			return false;

		}
		/// <summary>
		/// Calculates Circumferential Center and Radius
		/// </summary>
		/// <param name="c_center">با فرض تعیین نقاط طوری که قوس بین نقاط در جهت عقربه های ساعت باشد و همچنین تعریف شعاع بزرگتر در صورت عدم اتصال خط به مرکز دایره را میسر سازد</param>
		/// <returns>مختصات مدار</returns>
		private double MyCenterCalc(out GeneralVector c_center)
		{

			// Alternative centre finder: it intersects the NormalMiddleXYLine of the chords from
			// the middle point to each end, returning the distance to the first point, or -1 when
			// XyIntersect finds no intersection.
			Line FirstMidPerpendiculr = new Line(_SecondPoint.Center, _FirstPoint.Center);
			Line ThirdMidPerpendiculr = new Line(_SecondPoint.Center, _ThirdPoint.Center);

			if (FirstMidPerpendiculr.NormalMiddleXYLine.XyIntersect(ThirdMidPerpendiculr.NormalMiddleXYLine, out c_center))
			{
				return (_FirstPoint.Center - c_center).Length;
			}

			return -1f;
		}

		/// <summary>
		/// Calculates Circumferential Center and Radius
		/// </summary>
		/// <param name="c_center">مختصات مدار</param>
		/// <returns></returns>
		private double CalcCenter(out GeneralVector c_center)
		{
			// Works in the plane-local xy frame set up by ArcCalculate; z is copied from the first
			// point.
			GeneralVector p1 = _FirstPoint.Center;
			GeneralVector p2 = _SecondPoint.Center;
			GeneralVector p3 = _ThirdPoint.Center;

			double p21 = p2.Y - p1.Y;
			double p12 = p2.X - p1.X;
			double p32 = p3.Y - p2.Y;
			double p23 = p3.X - p2.X;
			double m12, m23, x, y, z;
			// the first and the second points collapsed
			if (Math.Abs(p12) <= 1E-09 && Math.Abs(p32) <= 1E-09)
			{
				// error, than no values are valid!				
				Debug.WriteLine("Calc cirlce \n");
				// A vertical chord 1-2 and a horizontal chord 2-3 meet at a right angle at point
				// 2, so by Thales the centre is the midpoint of chord 1-3. Example: (0,2), (0,0),
				// (2,0) give centre (1,1) and radius √2.
				c_center = GeneralVector.Cartesian(0.5 * (p2.X + p3.X), 0.5 * (p1.Y + p2.Y), p1.Z);
				return (p1 - c_center).Length;
			}


			m12 = p21 / p12;
			m23 = p32 / p23;

			// Cross product of the chords 1-2 and 2-3; zero means collinear points.
			double cross = p12 * p32 - p21 * p23;
			// The -1 return is the signal ArcCalculate tests; it also sets NoIntersection so
			// rendering switches to the straight segment.
			if (Math.Abs(cross) <= 1E-9)
			{
				NoIntersection = true;
				c_center = GeneralVector.Zero;
				return -1f;
			}

			// Intersection of the perpendicular bisectors of the two chords, taken relative to the
			// first point. Example: (0,0), (1,1), (2,0) gives cross = -2, so x = (0·2 - 1·4) /
			// (2·(-2)) = 1, y = (1·4 - 2·2) / (2·(-2)) = 0, for centre (1,0) and radius 1.
			double b2 = p12 * p12 + p21 * p21;
			double cx = p3.X - p1.X, cy = p3.Y - p1.Y;
			double c2 = cx * cx + cy * cy;
			x = p1.X + (cy * b2 - p21 * c2) / (2 * cross);
			y = p1.Y + (p12 * c2 - cx * b2) / (2 * cross);
			z = p1.Z;
			c_center = GeneralVector.Cartesian(x, y, z);
			return (p1 - c_center).Length;
		}
		#endregion

		/// <summary>
		/// Draws the arc as a 6-pixel strip in the caller's current colour for colour picking,
		/// using the chord between the end points when no samples exist; the width is reset to 1 so
		/// later drawing is unaffected.
		/// </summary>
		public override void RenderForColorPick()
		{
			GL.LineWidth(6.0f);
			GL.Begin(PrimitiveType.LineStrip);

			foreach (var pt in _ArcPoints ?? new List<GeneralVector> { _FirstPoint.Center, _ThirdPoint.Center })
			{
				GL.Vertex3(pt.X1, pt.X2, pt.X3);
			}
			GL.End();
			GL.LineWidth(1.0f);
		}

		public override void OpenGLRender()
		{
			//	رسم عناصر کنترل ترسیمی در صورت ترسیمی بودن منحنی
			if (this.Modeling)
			{
				_FirstPoint.OpenGLRender();
				_ThirdPoint.OpenGLRender();
			}

			// Without a middle point, or with collinear points, only the straight segment is
			// drawn.
			if (_SecondPoint == null || NoIntersection)
			{
				_ArcWatar.OpenGLRender();
			}
			else
			{
				if (this.Modeling)
				{
					_SecondPoint.OpenGLRender();
					_Centroid.OpenGLRender();
				}

				// The arc is thickened while under the mouse, and the width is reset after the
				// strip is drawn.
				if (UnderMouse)
					GL.LineWidth(MouseLineWidth);

				if (Representation == Representation.Points)
					GL.Begin(PrimitiveType.Points);
				else
					GL.Begin(PrimitiveType.LineStrip);

				foreach (var pt in _ArcPoints)
				{
					GL.Vertex3(pt.X1, pt.X2, pt.X3);
				}
				GL.End();

				if (UnderMouse)
					GL.LineWidth(1.0f);

				// Marks the point chosen by SnapPointOn.
				if (SnappedPoint != null)
				{
					SnappedPoint.SnapRender();
				}
			}
		}


		/// <summary>
		/// With selection set, each handle is drawn in its own selection colour so a colour pick
		/// can tell them apart. Otherwise the handles are drawn with a red material, along with a
		/// line from Center running 10000 units along the normal axis. Both branches need the
		/// middle point to be set.
		/// </summary>
		public override void DrawEditControls(bool selection = false)
		{
			//	در صورت آنکه مشغول انتخاب کلیک راست باشیم
			if (selection)
			{
				GL.Color4(_SecondPoint.SelectionColorID.ToByteArray());
				_SecondPoint.RenderForColorPick();

				GL.Color4(_FirstPoint.SelectionColorID.ToByteArray());
				_FirstPoint.RenderForColorPick();

				GL.Color4(_ThirdPoint.SelectionColorID.ToByteArray());
				_ThirdPoint.RenderForColorPick();

				GL.Color4(_Centroid.SelectionColorID.ToByteArray());
				_Centroid.RenderForColorPick();
			}
			else
			{
				Material.Red_Rubber.ApplyMaterial(MaterialFace.FrontAndBack);

				_SecondPoint.OpenGLRender();

				_FirstPoint.OpenGLRender();

				_ThirdPoint.OpenGLRender();

				_Centroid.OpenGLRender();

				GeneralVector GetSomeFarPoint = Center + NormalAxis.Vector.Extend(10000.0);
				GL.Begin(PrimitiveType.Lines);
				GL.Vertex3(Center.X, Center.Y, Center.Z);
				GL.Vertex3(GetSomeFarPoint.X, GetSomeFarPoint.Y, GetSomeFarPoint.Z);
				GL.End();
			}
		}
		/// <summary>
		/// Four handles in fixed order; the middle entry is null before SetMiddlePoint.
		/// </summary>
		public override IEnumerable<Model> GetEditControlsEnumerator()
		{
			yield return _FirstPoint;
			yield return _SecondPoint;
			yield return _ThirdPoint;
			yield return _Centroid;
		}

		/// <summary>
		/// Any control point change recomputes the arc; the middle point is compared by id and only
		/// when set, the other points by Equals.
		/// </summary>
		internal override void OnSubModelChanged(Model m)
		{
			if (_SecondPoint != null && m.Id.Equals(_SecondPoint.Id))
			{
				ArcCalculate();
			}
			else if (m.Equals(_FirstPoint))
			{
				ArcCalculate();
			}
			else if (m.Equals(_ThirdPoint))
			{
				ArcCalculate();
			}
			else if (m.Equals(_Centroid))
			{
				//	ترجمه مراکز نقاط
				GeneralVector moveDelta = _Centroid.Center - DrawingPlane.TargetPlanePoint(this.Center.X, this.Center.Y);
				// The shift is the handle's new world position minus the old centre mapped to
				// world space, since Center still holds the local centre from the last
				// ArcCalculate. Example: an old centre at (1,1,0) with the handle dropped at
				// (3,1,0) moves every point by (2,0,0).
				_FirstPoint.Center += moveDelta;
				_SecondPoint.Center += moveDelta;
				_ThirdPoint.Center += moveDelta;
				ArcCalculate();
			}
		}


		/// <summary>
		/// جهت جفت کردن قوس به نقطه
		/// </summary>
		/// <param name="m3p">موقعیت</param>
		/// <param name="tangent">شل</param>
		internal override void SnapPointOn(Mouse3DArgs m3p, bool tangent, bool start_end, bool mid, bool grid, bool intersection)
		{
			// Only end-point snapping acts; tangent or mid requests alone just return or clear
			// SnappedPoint.
			if (!(tangent || start_end || mid))
				return;
			// Intersects the mouse ray with the drawing plane and measures the unsigned angle at
			// the centre between the first point and that hit.
			GeneralVector interSect = DrawingPlane.LineIntersectionVector(m3p.NearPoint, m3p.FarPoint);
			Line lineWithO1 = new Line(_Centroid.Center, _FirstPoint.Center);
			Line lineWithO2 = new Line(_Centroid.Center, interSect);

			double cosTeta = lineWithO2.NormalizedLineVector.CosineAngle(lineWithO1.NormalizedLineVector);
			Angle tetaAngle = (Angle)Math.Acos(cosTeta);

			SnappedPoint = null;
			// Fraction of the swept angle the cursor has reached. Example: on a 90° arc, a cursor
			// 60° from the first point gives 0.67 and snaps to the third point; at 30° it gives
			// 0.33 and snaps to the first point.
			double rate = System.Math.Abs((double)tetaAngle / _ArcAngle);
			if (start_end)
			{
				Debug.WriteLine(rate);
				if (rate > 0.5f)
					SnappedPoint = _ThirdPoint;
				else
					SnappedPoint = _FirstPoint;
			}
		}

		#region Implementation of ICurve.

		public GeneralVector ExecuteGeneralCurveEquation(double u)
		{
			// For u from 0 to 1, the angle runs from ReferencePointAngle through the signed swept
			// angle, and the point is the world centre offset by the radius in x and y. Example:
			// reference 0 with a sweep of π/2 at u = 0.5 gives the angle π/4.
			Angle ca = _ArcAngle;

			//  t : θ[ 0 - 1 ]
			double teta = u * (double)ca + (double)ReferencePointAngle;
			// Newlocation
			double nx = Math.Cos(teta) * _Radius;
			double ny = Math.Sin(teta) * _Radius;
			GeneralVector vt1 = _Centroid.Center + GeneralVector.Cartesian(nx, ny, 0);

			return vt1;
		}

		/// <summary>
		/// Point on the full circle at polar angle theta in radians, offset from the centre handle
		/// in x and y only.
		/// </summary>
		public GeneralVector CircumPoint(double theta)
		{
			double nx = Math.Cos(theta) * _Radius;
			double ny = Math.Sin(theta) * _Radius;
			GeneralVector vt1 = _Centroid.Center + GeneralVector.Cartesian(nx, ny, 0);

			return vt1;
		}

		/// <summary>
		/// Builds the tangent at a circle point as text "m*x+b": the slope is the negative
		/// reciprocal of the radius slope, and b follows from the point. Example: centre (0,0) and
		/// point (1,1) give "-1*x+2". Invariant culture keeps a dot as the decimal separator for
		/// SymbolicVariable.Parse.
		/// </summary>
		public SymbolicVariable LineTangent(double angle)
		{
			GeneralVector cp = CircumPoint(angle);
			GeneralVector diff = (cp - this._Centroid.Center);
			double m = diff.X2 / diff.X1;
			double m_ = -1 * (1 / m);

			double P_ = cp.X2 - m_ * (cp.X1);
			string str = String.Format("{0}*x+{1} ", m_.ToString(CultureInfo.InvariantCulture), P_.ToString(CultureInfo.InvariantCulture));

			SymbolicVariable tg = SymbolicVariable.Parse(str);

			return tg;
		}

		/// <summary>
		/// Approximates the arc by a cubic Bezier. It takes the end points' polar angles, the
		/// circle point at the middle angle and the tangent lines at both ends. It then slides the
		/// two inner control points along lines from the ends toward the tangents' meeting point
		/// until the curve at t = 0.5 lands near that middle circle point.
		/// </summary>
		public SpaceBezierCurve GetBezierCurve()
		{
			Line l1 = new Line(_Centroid.Center, _FirstPoint.Center);
			Line l3 = new Line(_Centroid.Center, _ThirdPoint.Center);
			Angle Qa = _ArcAngle;

			Angle l3Angle = (Angle)l3.LineVector.Normalized().CosineAngle(
									GeneralVector.X_Axis);
			Angle l1Angle = (Angle)l1.LineVector.Normalized().CosineAngle(
									GeneralVector.X_Axis);
			// Acos turns the cosines back into angles in 0..π; the sign is taken from the y
			// component, so each angle lies in -π..π.
			double rl3 = Math.Acos(l3Angle);
			double rl1 = Math.Acos(l1Angle);

			if (l3.LineVector.X2 < 0)
				rl3 = -rl3;

			if (l1.LineVector.X2 < 0)
				rl1 = -rl1;

			Angle Qa_p, Qa_f;
			SpacePoint startPoint, endPoint;
			// The end with the larger absolute angle becomes the Bezier start.
			if (Math.Abs(rl1) > Math.Abs(rl3))
			{
				Qa_p = rl1;
				Qa_f = rl3;
				startPoint = _FirstPoint;
				endPoint = _ThirdPoint;
			}
			else
			{
				Qa_p = rl3;
				Qa_f = rl1;
				startPoint = _ThirdPoint;
				endPoint = _FirstPoint;
			}
			Angle mid_ang = (Angle)((Qa_p + Qa_f) / 2.0f);
			Angle mid_ang_t = (Angle)((Qa_p.AbsoluteAngle + Qa_f.AbsoluteAngle) / 2.0f);
			Angle distAngle = (Angle)(Qa_p - Qa_f);
			Angle distAngle_t = (Angle)(Qa_p.AbsoluteAngle - Qa_f.AbsoluteAngle);

			Angle aFirst;
			GeneralVector PM;
			GeneralVector cp4, cp5;
			Line tg3;
			// Uses the signed angles or the AbsoluteAngle values, whichever pair differs less, for
			// the middle angle PM.
			if ((Math.Abs(distAngle) <= Math.Abs(distAngle_t)))
			{
				aFirst = mid_ang;
				PM = CircumPoint(mid_ang);
				// Max Error on NR_1
				cp4 = CircumPoint(Qa_p - Angle.FromDegrees(10));
				// Max Error on NR_2
				cp5 = CircumPoint(Qa_f + Angle.FromDegrees(10));
			}
			else
			{
				aFirst = mid_ang_t;
				PM = CircumPoint((double)(mid_ang_t));
				cp4 = CircumPoint((Qa_p + Angle.FromDegrees(10)));
				cp5 = CircumPoint(Qa_f - Angle.FromDegrees(10));
			}

			tg3 = new Line(_Centroid.Center, PM);


			// s exceeds the radius by a quarter of the arc length, or a fifth for arcs of 35° to
			// 85°. This places tgCK1 beyond PM on the radius through it; its y is used below when
			// an end tangent is vertical.
			double d = Qa * _Radius;
			double s = _Radius + d / 4;
			if (Qa.Degrees >= 35 && Qa.Degrees <= 85)
				s = _Radius + d / 5;

			// Create Control Point 1
			GeneralVector tgCK1 = tg3.GetPoint_ByLength(s);

			// Initial search step is the circumference divided by 300; a radius of 10 gives about
			// 0.209.
			double step_max = 2 * Math.PI * _Radius / (double)300;

			SymbolicVariable lt_1 = LineTangent(Qa_p);
			SymbolicVariable lt_2 = LineTangent(Qa_f);
			SymbolicVariable rootPoint = lt_1 - lt_2;
			// Px is where the two end tangents meet; when Solve gives NaN and one end sits at 0°
			// or 180°, where its tangent is vertical, that end's x is used.
			double Px = rootPoint.Solve();
			if (Double.IsNaN(Px))
			{
				if (((Qa_f == (Angle)0.0) || Qa_f.Degrees == 180) && Qa_p != (Angle)0)
				{
					Px = CircumPoint((double)Qa_f).X1;
				}
				if (((Qa_p == (Angle)0) || Qa_p.Degrees == 180) && Qa_f != (Angle)0)
				{
					Px = CircumPoint((double)Qa_p).X1;
				}
			}
			// Analytical Solution		
			GeneralVector NL_P = CircumPoint(Qa_p);
			GeneralVector NR_P = CircumPoint((double)Qa_f);
			GeneralVector DL_P, DR_P;
			// Takes a point on each tangent at Px; for an end at 0° or 180°, the point lies
			// straight above or below that end at tgCK1's height.
			if (Qa_p.Degrees == 180 || Qa_p.Degrees == 0)
				DL_P = GeneralVector.Cartesian(NL_P.X1, tgCK1.X2, 0);
			else
				DL_P = GeneralVector.Cartesian(Px, lt_1.Execute(Px), 0);

			if (Qa_f.Degrees == 180 || Qa_f.Degrees == 0)
				DR_P = GeneralVector.Cartesian(NR_P.X1, tgCK1.X2, 0);
			else
				DR_P = GeneralVector.Cartesian(Px, lt_2.Execute(Px), 0);


			// The inner control points are searched along these lines, with v the distance from
			// each end; v starts at 0, so the first trial curve has its inner points on the ends.
			Line lDL = new Line(NL_P, DL_P);
			Line lDR = new Line(NR_P, DR_P);
			double v = 0;

			GeneralVector ECP_L = lDL.GetPoint_ByLength(v);
			GeneralVector ECP_R = lDR.GetPoint_ByLength(v);

			Curve CivMp = new Curve(startPoint.Center, ECP_L, ECP_R, endPoint.Center);

			// The error is the distance from the curve at t = 0.5 to PM, also taken relative to
			// the radius.
			GeneralVector rv = PM - CivMp.Execute(0.5);

			double Error1 = rv.CartesianLength;
			int cc = 0;
			double eChange_Target = Error1;
			double Error_Ratio = Error1 / _Radius;
			double v_shift = step_max;
			bool ExitCon = false;
			int lt = 0;

			// Runs while the relative error is at least 0.001. When the error grew, the last step
			// is undone and retried at three quarters of its size; otherwise v advances and the
			// error becomes the new target. The loop also stops once the step drops below 0.001,
			// which takes 19 shrinks from 0.209.
			while ((1 - Error_Ratio) <= 0.999)
			{
				if (Error1 > eChange_Target)
				{
					v -= v_shift;
					v_shift *= 0.75;
					v += v_shift;

					lt += 1;
				}
				else
				{
					v += v_shift;
					eChange_Target = Error1;
				}
				ECP_L = lDL.GetPoint_ByLength(v);
				ECP_R = lDR.GetPoint_ByLength(v);
				CivMp = new Curve(startPoint.Center, ECP_L, ECP_R, endPoint.Center);

				// Update
				rv = (PM - CivMp.Execute(0.5));
				Error1 = rv.CartesianLength;
				Error_Ratio = Error1 / _Radius;
				Debug.WriteLine("dv=" + v_shift.ToString() + " dLR= " + Error_Ratio.ToString());

				if (v_shift < 0.001)
				{
					break;
				}
				if (ExitCon)
				{
					break;
				}

				cc++;
			}
			Debug.WriteLine(cc);
			GraphicalLogger.Log("Bezier", "Bezier Find O(n): " + cc.ToString() + " Dv= " + (1.0 / v_shift).ToString() + " alab =" + lt.ToString());

			// CivMp[1] and CivMp[2] are the fitted inner control points between the chosen start
			// and end.
			SpaceBezierCurve tx = new SpaceBezierCurve();

			tx.AddSpacePoint(startPoint);
			tx.AddPoint(CivMp[1]);
			tx.AddPoint(CivMp[2]);
			tx.AddSpacePoint(endPoint);
			// When the third point was the start, reversing makes the curve run from the first
			// point to the third.
			if (_FirstPoint.Equals(endPoint))
				tx.ReversePointsOrder();
			return tx;
		}
		#endregion

		/// <summary>
		/// Serialises the arc by the ids of its three points plus an OwnedModels list of owned
		/// model ids, each level indented one tab deeper; the middle point must be set.
		/// </summary>
		public override string ToXml(short tabs = 0)
		{
			var sr = String.Format("<Arc Guid=\"{0}\" FirstPoint=\"{1}\" SecondPoint=\"{2}\" ThirdPoint=\"{3}\">", Id.ToString(), _FirstPoint.Id.ToString(), _SecondPoint.Id.ToString(), _ThirdPoint.Id.ToString());
			var res = new StringBuilder();
			res.AppendLine(Model.GetTabs(tabs) + sr);
			if (_MyModels.Count > 0)
			{
				res.AppendLine(Model.GetTabs(tabs + 1) + "<OwnedModels>");
				foreach (Model m in _MyModels)
				{
					string tim = String.Format("<Model Guid=\"{0}\" />", m.Id.ToString());
					res.AppendLine(Model.GetTabs(tabs + 2) + tim);
				}
				res.AppendLine(Model.GetTabs(tabs + 1) + "</OwnedModels>");
			}
			res.AppendLine((Model.GetTabs(tabs) + "</Arc>"));
			return res.ToString();
		}
		#endregion

		#region Implementation of I1DTopology

		/// <summary>
		/// The world-space samples from ArcCalculate; null before the arc has been computed.
		/// </summary>
		public ICollection<GeneralVector> OneDimensionPoints { get { return _ArcPoints; } }

		/// <summary>
		/// Hands out ExecuteGeneralCurveEquation as the function from u to a point.
		/// </summary>
		public Func<double, GeneralVector> GetCurveEquation()
		{
			return ExecuteGeneralCurveEquation;
		}

		/// <summary>
		/// An arc is one open curve, so both IsStrip and IsClosed return false.
		/// </summary>
		public bool IsStrip
		{
			get { return false; }
		}

		public bool IsClosed
		{
			get { return false; }
		}

		public ICurve[] GetEnclosedCurves()
		{
			throw new NotImplementedException();
		}

		public GeneralVector Tangent(double u)
		{
			throw new NotImplementedException();
		}

		public GeneralVector Normal(double u)
		{
			throw new NotImplementedException();
		}
		#endregion

		public void MoveAlongNormal(double length)
		{
			// Center, the handle, UpVector, the control points and the samples all move by the
			// same offset.
			GeneralVector normalOut = this.NormalAxis.Vector.Extend(length);
			Center += normalOut;
			_Centroid.Center = Center;
			UpVector += normalOut;
			// The control points and their drawing plane move with the drawn points, so a later
			// ArcCalculate or a save keeps the arc where it was moved to.
			_FirstPoint.Center += normalOut;
			_SecondPoint.Center += normalOut;
			_ThirdPoint.Center += normalOut;
			DrawingPlane = Plane.FromThreePoints(_FirstPoint.Center, _SecondPoint.Center, _ThirdPoint.Center);
			// Shifting the samples directly keeps the drawn arc in step without a new
			// ArcCalculate.
			for (int i = 0; i < _ArcPoints.Count; i++)
			{
				_ArcPoints[i] += normalOut;
			}
		}

		/// <summary>
		/// Rotates the centre, up vector, control points and samples by one angle about axis, and
		/// rebuilds the drawing plane from the rotated points so later ArcCalculate calls work in
		/// the rotated plane.
		/// </summary>
		public void RotateAround(Axis axis, double angle)
		{
			Center = axis.Revolve(Center, angle);
			_Centroid.Center = Center;
			UpVector = axis.Revolve(UpVector, angle);
			_FirstPoint.Center = axis.Revolve(_FirstPoint.Center, angle);
			_SecondPoint.Center = axis.Revolve(_SecondPoint.Center, angle);
			_ThirdPoint.Center = axis.Revolve(_ThirdPoint.Center, angle);
			DrawingPlane = Plane.FromThreePoints(_FirstPoint.Center, _SecondPoint.Center, _ThirdPoint.Center);
			for (int i = 0; i < _ArcPoints.Count; i++)
			{
				_ArcPoints[i] = axis.Revolve(_ArcPoints[i], angle);
			}
		}

		/// <summary>
		/// Spins the arc about its own NormalAxis.
		/// </summary>
		public void Twist(double twistingAngle)
		{
			RotateAround(NormalAxis, twistingAngle);
		}

		public void InvertNormal()
		{
			// Reflects UpVector through Center as 2C − U; example: centre (0,0,0) and up (0,0,1)
			// give (0,0,−1). An attached MorphedQuadGroup is flipped with it.
			UpVector = Center - (UpVector - Center);

			MorphedQuadGroup reference = AttachedGrid as MorphedQuadGroup;
			if (reference != null) reference.InvertNormal();
		}

		#region Copyable Implementation
		public IMovableBody Copy()
		{
			// Builds a new arc from clones of the control points; SetMiddlePoint computes its
			// samples, and the centre is then copied over.
			SpaceArc A = new SpaceArc(_FirstPoint.Clone(), _ThirdPoint.Clone());
			A.SetMiddlePoint(_SecondPoint.Clone());
			A.Center = this.Center;
			A._Centroid.Center = this.Center;
			return A;
		}

		#endregion

		public void MakeGrid(int m, int n)
		{
			throw new NotImplementedException();
		}

		public void MakeGrid(int mn)
		{
			throw new NotImplementedException();
		}

		public void MakeGrid()
		{
			throw new NotImplementedException();
		}

		public void ClearGrid()
		{
			throw new NotImplementedException();
		}

		public double Length
		{
			get
			{
				// Arc length is the absolute swept angle in radians times the radius; a 90° arc of
				// radius 2 gives π, about 3.14.
				return System.Math.Abs ((double)ArcAngle * Radius);
			}
		}
	}
}
