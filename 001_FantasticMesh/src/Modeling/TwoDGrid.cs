/*
 * Builds a ruled grid between two curves and draws it as lines. PrepareLongitudinalLines joins
 * points of equal parameter on both curves with straight lines; PrepareLatitudinalLines then walks
 * across those lines at equal parameters, so it must run second. Both lists are cached and dropped
 * by OnClearCache when a segment count changes.
 */
using Geometry;
using OpenTK.Graphics.OpenGL;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FantasticMesh.Modeling
{
	public class TwoDGrid : Model
	{
		public readonly ICurve FirstCurve;

		public readonly ICurve SecondCurve;

		int _LongitudinalSegments = 10;

		public int LongitudinalSegments
		{
			get { return _LongitudinalSegments; }
			// Zero or negative counts are ignored and leave the cache intact.
			set {
				if (value > 0)
				{
					_LongitudinalSegments = value; 
					ClearCache();
				}
			}
		}

		int _LatitudinalSegments = 10;

		public int LatitudinalSegments
		{
			get { return _LatitudinalSegments; }
			set
			{
				if (value > 0)
				{
					_LatitudinalSegments = value; 
					ClearCache();
				}
			}
		}

		protected override void OnClearCache()
		{
			LongitudinalLines = null;
			LatitudinalLines = null;
		}

		public TwoDGrid(I1DTopology targetCurve)
		{
			// The first curve becomes a straight line on the X1 axis, spanning the X1 of the
			// curve's first and last points with X2 and X3 at zero. The grid then fills the area
			// between the curve and that axis. An empty point list makes First throw.
			GeneralVector firstPoint = GeneralVector.Cartesian(targetCurve.OneDimensionPoints.First().ClonePoint().X1, 0, 0);
			GeneralVector secondPoint = GeneralVector.Cartesian(targetCurve.OneDimensionPoints.Last().ClonePoint().X1, 0, 0);
			SpaceLine firstLine = new SpaceLine(firstPoint, secondPoint);

			FirstCurve = firstLine;
			SecondCurve = targetCurve;
		}

		public TwoDGrid(I1DTopology firstLine, I1DTopology secondLine)
		{
			FirstCurve = firstLine;
			SecondCurve = secondLine;
		}

		protected List<SpaceLine> LongitudinalLines;
		protected List<SpaceLineStrips> LatitudinalLines;

		protected void PrepareLongitudinalLines()
		{
			if (LongitudinalLines == null)
			{
				var firstFunctional = FirstCurve.GetCurveEquation();
				var secoundFunctional = SecondCurve.GetCurveEquation();

				double dt = 1.0 / LongitudinalSegments;

				LongitudinalLines = new List<SpaceLine>();

				// With 4 segments dt is 0.25, so lines are made at 0, 0.25, 0.5 and 0.75, and the
				// step below adds the line at 1, five in all.
				double dp = 0;
				for (; dp < 1.0; dp += dt)
				{
					if (dp > 1)
						dp = 1;

					GeneralVector firstPoint = firstFunctional(dp);
					GeneralVector secondPoint = secoundFunctional(dp);
					SpaceLine line = new SpaceLine(firstPoint, secondPoint);
					LongitudinalLines.Add(line);
				}

				// This test holds for any dp the loop can leave, so the closing line at parameter
				// 1 is always added.
				if (dp < 1 || dp > 1 || dp == 1)
				{
					dp = 1;
					LongitudinalLines.Add(new SpaceLine(firstFunctional(dp), secoundFunctional(dp)));
				}
			}
		}

		protected void PrepareLatitudinalLines()
		{
			if (LatitudinalLines == null)
			{
				LatitudinalLines = new List<SpaceLineStrips>();
				double dt = 1.0 / LatitudinalSegments;

				double dp = 0;
				for (; dp < 1.0; dp += dt)
				{
					SpaceLineStrips spaceLineStrip = new SpaceLineStrips();
					// Each strip takes the point at dp on every longitudinal line, so it has as
					// many points as there are longitudinal lines.
					foreach (SpaceLine item in LongitudinalLines)
					{
						Func<double, GeneralVector> longitudinalPoint = item.GetCurveEquation();
						spaceLineStrip.AddPoint(new SpacePoint(longitudinalPoint(dp)));
					}

					LatitudinalLines.Add(spaceLineStrip);
				}

				if (dp < 1 || dp > 1 || dp == 1)
				{
					dp = 1;

					SpaceLineStrips spaceLineStrip = new SpaceLineStrips();
					foreach (SpaceLine item in LongitudinalLines)
					{
						Func<double, GeneralVector> longitudinalPoint = item.GetCurveEquation();
						spaceLineStrip.AddPoint(new SpacePoint(longitudinalPoint(dp)));
					}

					LatitudinalLines.Add(spaceLineStrip);
				}
			}
		}

		protected void PrepareGrid()
		{
			PrepareLongitudinalLines();
			PrepareLatitudinalLines();
		}

		public override void OpenGLRender()
		{
			PrepareGrid();

			//Render Longitudional Lines
			GL.Begin(PrimitiveType.Lines);
			// Each longitudinal line is sent as one end-point pair inside a single Lines batch.
			foreach (SpaceLine item in LongitudinalLines)
			{
				GL.Vertex3(item.FirstPoint.X1, item.FirstPoint.X2, item.FirstPoint.X3);
				GL.Vertex3(item.LastPoint.X1, item.LastPoint.X2, item.LastPoint.X3);
			}
			GL.End();

			//Render Latitudional Lines
			foreach (SpaceLineStrips item in LatitudinalLines)
			{
				item.OpenGLRender();
			}
		}
	}
}
