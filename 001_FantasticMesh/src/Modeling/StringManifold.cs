/*
 * Builds a tube mesh around one curve, or around each enclosed curve of a strip, and draws it as
 * quad strips. PrepareString samples circles along the curve, links matching points of
 * neighbouring circles into quads and caches both. Changing Segments, Radius or RadialSegments
 * drops the circles, so the next OpenGLRender rebuilds everything.
 */
using OpenTK.Graphics.OpenGL;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FantasticMesh.Modeling
{
	public class StringManifold : Model
	{
		I1DTopology _model;

		int _Segments;
		public int Segments
		{
			get
			{
				return _Segments;
			}
			set
			{
				_Segments = value;
				Circles = null;
			}
		}

		double _radius;
		public double Radius
		{
			get
			{
				return _radius;
			}
			set
			{
				_radius = value;
				Circles = null;
			}
		}

		int _radialSegments;
		public int RadialSegments
		{
			get
			{
				return _radialSegments;
			}
			set
			{
				_radialSegments = value;
				Circles = null;
			}
		}

		public StringManifold(I1DTopology model, double radius)
		{
			_model = model;
			_Segments = 20;
			_radius = radius;
			_radialSegments = 8;
		}

		private List<Circle3D> Circles;

		private Geometry.Quadrilateral[][] QuadStrips;

		private void PrepareString()
		{
			if (Circles == null)
			{
				Circles = new List<Circle3D>();

				Action<ICurve> current_Circle_Collector = (curve) =>
				{
					List<Circle3D> new_Circles = new List<Circle3D>();

					#region Creating & Collecting Circles
					// With Segments = 20, dt is 0.05 and the loop runs 21 times, placing circles
					// from t = 0 to about t = 1, each centred on the curve and given the tangent
					// there.
					double dt = 1.0 / Segments;
					double t = 0.0;
					for (int i = 0; i <= Segments; i++)
					{
						Circle3D circle = new Circle3D(RadialSegments);
						circle.Center = curve.ExecuteGeneralCurveEquation(t);

						circle.Radius = _radius;

						circle.Altitude = curve.Tangent(t);

						new_Circles.Add(circle);
						t += dt;
					}

					Circles.AddRange(new_Circles);
					#endregion
				};

				if (_model.IsStrip)
				{
					foreach (var c in _model.GetEnclosedCurves())
					{
						current_Circle_Collector(c);
					}
				}
				else
				{
					current_Circle_Collector(_model);
				}

				// One strip per radial point index. Point j pairs with j + 1 and the last index
				// wraps to 0, so with 8 radial segments index 7 pairs with 0 and the tube closes.
				// A strip holds Circles.Count - 1 quads, none when fewer than two circles exist.
				QuadStrips = new Geometry.Quadrilateral[RadialSegments][];

				for (int j = 0; j < RadialSegments; j++)
				{
					List<Geometry.Quadrilateral> current_Quad_Strip = new List<Geometry.Quadrilateral>();
					for (int i = 0; i < Circles.Count - 1; i++)
					{
						Geometry.Quadrilateral quad = new Geometry.Quadrilateral();
						int other_Vertice_Index = j < RadialSegments - 1 ? j + 1 : 0;

						quad.TopLeft = Circles[i].CirclePoints[j];
						quad.TopRight = Circles[i + 1].CirclePoints[j];
						quad.BottomLeft = Circles[i].CirclePoints[other_Vertice_Index];
						quad.BottomRight = Circles[i + 1].CirclePoints[other_Vertice_Index];

						current_Quad_Strip.Add(quad);
					}

					QuadStrips[j] = current_Quad_Strip.ToArray();
				}
				// Normals are computed over the finished strips inside the cache branch, so they
				// are redone only on a rebuild.
				QuadrilateralRenderer.CalculateVertexNormals(QuadStrips); 
			}
		}

		public override void OpenGLRender()
		{
			PrepareString();
			QuadrilateralRenderer.RenderQuadStrips(QuadStrips);
		}
	}
}
