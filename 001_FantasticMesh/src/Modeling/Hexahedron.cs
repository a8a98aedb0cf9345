/*
 * Describes a box by eight corner fields and serves it as six four-point faces through
 * IMultiSurfaces. Box derives six corners from two opposite ones by cloning a known corner and
 * shifting it along X2 or X3, and GetFace picks four of the eight fields for each face number.
 */
using Geometry;
using System;

namespace FantasticMesh.Modeling
{

	public class Hexahedron : IMultiSurfaces
	{
		public GeneralVector FirstPoint;
		public GeneralVector SecondPoint;
		public GeneralVector ThirdPoint;
		public GeneralVector FourthPoint;
		public GeneralVector FifthPoint;
		public GeneralVector SixPoint;
		public GeneralVector SeventhPoint;
		public GeneralVector LastPoint;

		public static Hexahedron Box(GeneralVector lowerLeftFrontPoint, GeneralVector upperRightBackPoint)
		{
			Hexahedron hexahedron = new Hexahedron();

			// Both corners are marked Cartesian before their X1 to X3 values are differenced
			// below.
			lowerLeftFrontPoint.CoordinateSystem = Geometry.CoordinateSystems.CartesianCoordinates;
			upperRightBackPoint.CoordinateSystem = Geometry.CoordinateSystems.CartesianCoordinates;

			hexahedron.FirstPoint = lowerLeftFrontPoint;
			hexahedron.LastPoint = upperRightBackPoint;

			// A span is negative when the second argument has the smaller coordinate on that axis.
			double threeDiff = upperRightBackPoint.X3 - lowerLeftFrontPoint.X3;
			double twoDiff = upperRightBackPoint.X2 - lowerLeftFrontPoint.X2;
			double oneDiff = upperRightBackPoint.X1 - lowerLeftFrontPoint.X1;

			hexahedron.SecondPoint = hexahedron.FirstPoint.ClonePoint();
			hexahedron.SecondPoint.X3 += threeDiff;

			hexahedron.ThirdPoint = hexahedron.SecondPoint.ClonePoint();
			hexahedron.ThirdPoint.X2 += twoDiff;

			hexahedron.FourthPoint = hexahedron.FirstPoint.ClonePoint();
			hexahedron.FourthPoint.X2 += twoDiff;

			// The far-side corners are shifted back from LastPoint. With corners (0,0,0) and
			// (1,2,3), Second is (0,0,3), Third (0,2,3), Fourth (0,2,0), Seventh (1,0,3), Six
			// (1,0,0) and Fifth (1,2,0), so points one to four share the first corner's X1.
			hexahedron.SeventhPoint = hexahedron.LastPoint.ClonePoint();
			hexahedron.SeventhPoint.X2 -= twoDiff;

			hexahedron.SixPoint = hexahedron.SeventhPoint.ClonePoint();
			hexahedron.SixPoint.X3 -= threeDiff;

			hexahedron.FifthPoint = hexahedron.LastPoint.ClonePoint();
			hexahedron.FifthPoint.X3 -= threeDiff;

			return hexahedron;
		}


		public int FaceCount
		{
			get { return 6; }
		}

		public int PointsPerFace
		{
			get { return 4; }
		}

		/// <summary>
		/// Face numbers run from 1 to FaceCount and each returns PointsPerFace corners; 0 or any
		/// larger number throws. In the example above, face 1 holds the four corners with X1 = 0.
		/// </summary>
		public GeneralVector[] GetFace(int faceNumber)
		{
			switch (faceNumber)
			{
			case 1: //Front
				return new GeneralVector[] { FirstPoint, SecondPoint, ThirdPoint, FourthPoint };
			case 2: //Right
				return new GeneralVector[] { SecondPoint, ThirdPoint, LastPoint, SeventhPoint };
			case 3: //Back
				return new GeneralVector[] { LastPoint, FifthPoint, SixPoint, SeventhPoint };
			case 4: //Left
				return new GeneralVector[] { FirstPoint, FourthPoint, FifthPoint, SixPoint };
			case 5: //Bottom
				return new GeneralVector[] { FourthPoint, ThirdPoint, LastPoint, FifthPoint };
			case 6: //Top
				return new GeneralVector[] { FirstPoint, SecondPoint, SeventhPoint, SixPoint };
			default:
				throw new Exception("No More Surfaces");
			}
		}
	}
}
