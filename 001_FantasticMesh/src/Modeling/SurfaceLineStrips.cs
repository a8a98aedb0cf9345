/*
 * Draws a wire surface from a set of point strips plus their transpose, so lines run along both
 * directions of the point grid.
 */
using Geometry;
using System.Collections.Generic;
using System.Linq;

namespace FantasticMesh.Modeling
{
	public class SurfaceLineStrips : Model
	{
		public readonly SpaceLineStrips[] SourceLineStrips;

		public readonly SpaceLineStrips[] PerpendicularLineStrips;

		public SurfaceLineStrips(SpaceLineStrips[] source)
		{
			SourceLineStrips = source;
			PerpendicularLineStrips = Transpose(SourceLineStrips);
		}

		public override void OpenGLRender()
		{
			foreach (var item in SourceLineStrips)
			{
				item.OpenGLRender();
			}


			foreach (SpaceLineStrips item in PerpendicularLineStrips)
			{
				item.OpenGLRender();
			}
		}

		/// <summary>
		/// Result strip i gathers point i of every source strip: three strips of four points give
		/// four strips of three. The count comes from the first strip, so an empty array throws.
		/// </summary>
		public static SpaceLineStrips[] Transpose(SpaceLineStrips[] source)
		{
			List<SpaceLineStrips> result = new List<SpaceLineStrips>();
			int pointsCount = source[0].PointsCount;
			for (int i = 0; i < pointsCount; i++)
			{
				SpaceLineStrips current_Line_Strip = new SpaceLineStrips();
				foreach (SpaceLineStrips item in source)
				{
					current_Line_Strip.AddPoint(item[i]);
				}
				result.Add(current_Line_Strip);
			}
			return result.ToArray();
		}
	}
}
