/*
 * Models a triangle whose three sides are cubic Bezier curves (SpaceBezierCurve) joining three
 * corner SpacePoints, with factories that build it from coordinates, from existing points, from
 * curves the points already belong to, or as an equilateral shape. Each factory sets corners and
 * sides first and then calls CalcOriginalTriangle_Medians_And_Centroid, which builds straight
 * chords, medians and a draggable centroid. Dragging the centroid reaches OnSubModelChanged and
 * translates the whole shape; moving a corner recomputes the medians and centroid. MakeGrid fills
 * the interior with nested triangles, made by scaling toward the centroid and then blending toward
 * this triangle with Homotopy, plus line strips that run between them.
 */
using System;
using System.Linq;
using OpenTK;
using OpenTK.Input;
using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;
using OpenTK.Graphics.OpenGL4;
using OpenTK.Graphics.ES11;
using OpenTK.Graphics.ES20;
using Geometry;

namespace FantasticMesh.Modeling.Meshing
{
	public class MorphedTri : Model
	{
       /// <summary>
       /// Corner points; index k is where side k starts in the standard orientation that FromPoints
       /// and Homotopy build. Homotopy passes these same objects as side endpoints, which the
       /// ReferenceEquals tests in MakeGrid depend on.
       /// </summary>
       SpacePoint[] _Corners = new SpacePoint[3];
       /// <summary>
       /// Side curves, read through the indexer. On each side, points [0] and [3] are the ends and
       /// [1] and [2] the inner control points. DiscoverMorphedTri and GetBaseTriangle can leave a
       /// side running in either direction.
       /// </summary>
       SpaceBezierCurve[] Sides = new SpaceBezierCurve[3];

       /// <summary>
       /// Straight chords between the corners: corner0-1, corner1-2, corner2-0. They are used to
       /// find midpoints for the medians and are drawn when ShowMedians is set.
       /// </summary>
       SpaceLine[] OrigTriangle = new SpaceLine[3];
       /// <summary>
       /// Median k runs from corner k to the midpoint of the chord opposite it, so Medians[0] ends
       /// on OrigTriangle[1] and Medians[2] on OrigTriangle[0].
       /// </summary>
       SpaceLine[] Medians = new SpaceLine[3];
       SpacePoint Centroid;

       /// <summary>
       /// Returns side i for i in 0..2; any other index throws IndexOutOfRangeException from the
       /// array.
       /// </summary>
       public SpaceBezierCurve this[int i]
        {
            get { return Sides[i]; }
        }

        /// <summary>
        /// The Category attribute groups these switches under "Debug" in a property grid.
        /// </summary>
        [System.ComponentModel.Category("Debug")]
        public bool ShowMedians { get; set; }

        [System.ComponentModel.Category("Debug")]
        public bool HideInnerGridTriangles { get; set; }

        [System.ComponentModel.Category("Debug")]
        public bool HideInnerGridLines { get; set; }

        public bool ShowEdgesOrientations { get; set; }

        /// <summary>
        /// Draws the sides first, then the optional debug construction, then the inner grid. Inner
        /// triangles draw through this same method, using their own switches.
        /// </summary>
        public override void OpenGLRender()
        {
            foreach (SpaceBezierCurve curv in Sides)
            {
                curv.OpenGLRender();
                if(ShowEdgesOrientations)
                    curv.RenderOrientation();
            }
            
            // OrigTriangle, Medians and Centroid exist only after
            // CalcOriginalTriangle_Medians_And_Centroid has run on this instance.
            if (ShowMedians)
            {
                OrigTriangle[0].OpenGLRender();
                OrigTriangle[1].OpenGLRender();
                OrigTriangle[2].OpenGLRender();

                Medians[0].OpenGLRender();
                Medians[1].OpenGLRender();
                Medians[2].OpenGLRender();

                Centroid.OpenGLRender();
            }

            // InnerTriangles and InnerLineStrips stay null until MakeGrid runs, hence the null
            // checks.
            if (!HideInnerGridTriangles)
            {
                if (InnerTriangles != null)
                {
                    foreach (MorphedTri tt in InnerTriangles)
                        tt.OpenGLRender();
                }
            }

            if (!HideInnerGridLines)
            {
                if (InnerLineStrips != null)
                {
                    // Columns 3 to 5 of row 0 are never filled by MakeGrid, so null entries are
                    // skipped here.
                    foreach (SpaceLineStrips line in InnerLineStrips)
                        if (line != null)
                            line.OpenGLRender();
                }
            }
        }

        /// <summary>
        /// Chords are created only on the first call and reused afterwards. Medians are created on
        /// the first call; later calls only move each median's end point to the current chord
        /// midpoint. Worked example with corners (0,0,0), (6,0,0) and (0,6,0): Medians[0] runs
        /// (0,0,0) to (3,3,0), Medians[2] runs (0,6,0) to (3,0,0), and the two meet at (2,2,0), the
        /// corner average.
        /// </summary>
        private void CalcOriginalTriangle_Medians_And_Centroid()
        {
            if (OrigTriangle[0] == null) OrigTriangle[0] = new SpaceLine(_Corners[0], _Corners[1]);
            if (OrigTriangle[1] == null) OrigTriangle[1] = new SpaceLine(_Corners[1], _Corners[2]);
            if (OrigTriangle[2] == null) OrigTriangle[2] = new SpaceLine(_Corners[2], _Corners[0]);

            if (Medians[0] == null)
                Medians[0] = new SpaceLine(_Corners[0], new SpacePoint(OrigTriangle[1].ExecuteGeneralCurveEquation(0.5))); 
            else
                Medians[0].LastSpacePoint.Center = OrigTriangle[1].ExecuteGeneralCurveEquation(0.5);

            if (Medians[1] == null)
                Medians[1] = new SpaceLine(_Corners[1], new SpacePoint(OrigTriangle[2].ExecuteGeneralCurveEquation(0.5))); 
            else
                Medians[1].LastSpacePoint.Center = OrigTriangle[2].ExecuteGeneralCurveEquation(0.5);

            if (Medians[2] == null)
                Medians[2] = new SpaceLine(_Corners[2], new SpacePoint(OrigTriangle[0].ExecuteGeneralCurveEquation(0.5))); 
            else
                Medians[2].LastSpacePoint.Center = OrigTriangle[0].ExecuteGeneralCurveEquation(0.5);


            // Two medians are enough because all three meet at one point. Their intersection
            // becomes Center, and the Centroid marker is placed there.
            SpaceLine a = Medians[0];
            SpaceLine b = Medians[2];
            GeneralVector c1 = a.Line.Intersect(b.Line);
            GeneralVector x = default;
            a.Line.XyIntersect(b.Line, out x);
            Center = c1;

            // The Centroid is created once and then moved, so the same instance stays comparable
            // in OnSubModelChanged. Its Owner is set to this triangle.
            if (Centroid == null)
                Centroid = new SpacePoint(Center) {Owner = this};
            else
                Centroid.Center = Center;

            Centroid.PointSize = 5;
        }

        /// <summary>
        /// Yields ten controls in a fixed order: the centroid, then for each side k its start
        /// corner k followed by that side's two inner control points. Side endpoints are not
        /// yielded separately.
        /// </summary>
        public override System.Collections.Generic.IEnumerable<Model> GetEditControlsEnumerator()
        {
            yield return Centroid;
            yield return _Corners[0];
            yield return Sides[0][1];
            yield return Sides[0][2];

            yield return _Corners[1];
            yield return Sides[1][1];
            yield return Sides[1][2];

            yield return _Corners[2];
            yield return Sides[2][1];
            yield return Sides[2][2];
        }

        /// <summary>
        /// In selection mode each control is drawn in the color given by its SelectionColorID
        /// bytes. Otherwise the controls are drawn normally.
        /// </summary>
        public override void DrawEditControls(bool selection = false)
        {
            if (selection)
            {
                var enumerator = GetEditControlsEnumerator();
                foreach (var v in enumerator)
                {
                    OpenTK.Graphics.OpenGL.GL.Color4(v.SelectionColorID.ToByteArray());
                    v.OpenGLRender();
                }
            }
            else
            {
                var enumerator = GetEditControlsEnumerator();
                foreach (var v in enumerator)
                    v.OpenGLRender();
            }
        }

        /// <summary>
        /// Translates the three corners and each side's two inner control points by dCenter, then
        /// clears each side's cache so the curve is evaluated from the moved points. Centroid,
        /// chords and medians are left for the caller to handle.
        /// </summary>
        void ChangeCenter(GeneralVector dCenter)
        {
            _Corners[0].Center += dCenter;
            _Corners[1].Center += dCenter;
            _Corners[2].Center += dCenter;

            Sides[0][1].Center += dCenter;
            Sides[0][2].Center += dCenter;
            Sides[0].ClearCache();

            Sides[1][1].Center += dCenter;
            Sides[1][2].Center += dCenter;
            Sides[1].ClearCache();

            Sides[2][1].Center += dCenter;
            Sides[2][2].Center += dCenter;
            Sides[2].ClearCache();
        }

        /// <summary>
        /// Responds to a moved centroid or a moved corner. Other sub-models cause no change here.
        /// </summary>
        internal override void OnSubModelChanged(Model m)
        {
            if (m.Equals((Model)Centroid))
            {
                GeneralVector dCenter = m.Center - Center;
                ChangeCenter(dCenter);

                if (InnerTriangles != null)
                {
                    // Inner triangles move by the same delta so the grid follows the shape, and
                    // each takes the new centroid as its Center.
                    foreach (MorphedTri m1 in InnerTriangles)
                    {
                        m1.ChangeCenter(dCenter);
                        m1.Center = m.Center;
                    }
                }
                
                Center = m.Center; 
            }
            // A corner moved, so the medians' end points, Center and the Centroid are rebuilt from
            // the new corner positions.
            if (m.Equals((Model)_Corners[0]) || m.Equals((Model)_Corners[1]) || m.Equals((Model)_Corners[2]))
            {
                CalcOriginalTriangle_Medians_And_Centroid();
            }
        }

        /// <summary>
        /// Ring number used by MakeGrid: this triangle gets n, and inner triangle i gets i + 1.
        /// Twice the depth is the step count passed with each side evaluation.
        /// </summary>
        int Depth = 0;
        /// <summary>
        /// Nested triangles from the innermost outward; index i holds ring i + 1.
        /// </summary>
        MorphedTri[] InnerTriangles;
        /// <summary>
        /// Row 0 holds three strips from the centroid out to each side's midpoint. Row o (1 or
        /// more) holds six strips starting at the corners of ring o, two per corner.
        /// </summary>
        SpaceLineStrips[,] InnerLineStrips;
        /// <summary>
        /// Uses n = divisions / 2 (integer division, so 9 acts like 8). divisions must be at least
        /// 4: with n = 1 the first store into a zero-length array throws, and with n = 0 the array
        /// length is negative. Centroid must already exist. Example with divisions 8: n = 4; ring 1
        /// is the base triangle at scale 1/4; rings 2 and 3 are Homotopy blends at fractions 1/3
        /// and 2/3 from the base toward this triangle; this triangle is ring 4.
        /// </summary>
        public void MakeGrid(int divisions)
        {
            int n = divisions / 2;
            Depth = n;
            double DtS = 1d / n;
            double DT = DtS;
            int NumOfHTris = n - 1;
            InnerTriangles = new MorphedTri[NumOfHTris];

            // The base triangle is this triangle shrunk toward the centroid: each corner is taken
            // at parameter 1/n along the line from the centroid to the matching corner.
            InnerTriangles[0] = GetBaseTriangle(1d / n);
            InnerTriangles[0].Depth = 1;
            MorphedTri Base = InnerTriangles[0];
            
            double ScaleStep = 1d / NumOfHTris;
            double ScaleCur = 0;

            // Fractions go up by 1/(n-1) and stop below 1, because fraction 1 would give this
            // triangle itself, which acts as the outermost ring.
            for (int i = 1; i < n - 1; i++)
            {
                ScaleCur += ScaleStep;
                InnerTriangles[i] = Base.Homotopy(this, ScaleCur);
                InnerTriangles[i].Depth = i + 1;
            }

            int NumOfSegments = 3;
            NumOfSegments += 6 * (n - 1);

            InnerLineStrips = new SpaceLineStrips[n, 6];

            // Each spoke starts at the centroid and passes through the midpoint of side k of every
            // ring in order, ending at the midpoint of this triangle's side k.
            InnerLineStrips[0, 0] = new SpaceLineStrips();
            InnerLineStrips[0, 1] = new SpaceLineStrips();
            InnerLineStrips[0, 2] = new SpaceLineStrips();

            InnerLineStrips[0, 0].AddPoint(Centroid);
            InnerLineStrips[0, 1].AddPoint(Centroid);
            InnerLineStrips[0, 2].AddPoint(Centroid);

            foreach(MorphedTri t in InnerTriangles)
            {
                InnerLineStrips[0, 0].AddPoint(new SpacePoint(t[0].ExecuteGeneralCurveEquation(.5)));
                InnerLineStrips[0, 1].AddPoint(new SpacePoint(t[1].ExecuteGeneralCurveEquation(.5)));
                InnerLineStrips[0, 2].AddPoint(new SpacePoint(t[2].ExecuteGeneralCurveEquation(.5))); ;
            }

            InnerLineStrips[0, 0].AddPoint(new SpacePoint(this[0].ExecuteGeneralCurveEquation(.5)));
            InnerLineStrips[0, 1].AddPoint(new SpacePoint(this[1].ExecuteGeneralCurveEquation(.5)));
            InnerLineStrips[0, 2].AddPoint(new SpacePoint(this[2].ExecuteGeneralCurveEquation(.5)));


            // For each ring o, two strips leave each corner of that ring and pass outward through
            // every larger ring d. Each steps i = d - o positions away from the shared corner
            // along the two sides that meet there. The first argument is either i or Depth*2 - i,
            // counting from opposite ends of a side measured in Depth*2 steps.
            for (int o = 1; o < n; o++)
            {
                for (int d = o; d <= n; d++)
                {
                    // Seeds the six strips of row o at the corners of ring o: strips 0 and 1 at
                    // corner 0, strips 2 and 3 at corner 1, strips 4 and 5 at corner 2.
                    if (d == o)
                    {
                        for (int k = 0; k < 6; k++)
                            InnerLineStrips[o, k] = new SpaceLineStrips();

                        InnerLineStrips[o, 0].AddPoint(InnerTriangles[o - 1]._Corners[0]);
                        InnerLineStrips[o, 1].AddPoint(InnerTriangles[o - 1]._Corners[0]);

                        InnerLineStrips[o, 2].AddPoint(InnerTriangles[o - 1]._Corners[1]);
                        InnerLineStrips[o, 3].AddPoint(InnerTriangles[o - 1]._Corners[1]);

                        InnerLineStrips[o, 4].AddPoint(InnerTriangles[o - 1]._Corners[2]);
                        InnerLineStrips[o, 5].AddPoint(InnerTriangles[o - 1]._Corners[2]);
                    }
                    else if (d == n)
                    {
                        // This triangle's sides may run in either direction, so each pair of sides
                        // is checked for which ends it shares by reference. Whichever way they
                        // run, the count of i then starts at the shared corner.
                        MorphedTri mt = this;
                        int i = d - o;

                        // Sides 2 and 0 join end-to-start (standard orientation): side 2 is
                        // counted back from its end, and side 0 forward from its start.
                        if (ReferenceEquals(mt[2].LastPoint, mt[0].FirstPoint))
                        {
                            InnerLineStrips[o, 0].AddPoint(new SpacePoint(mt[2].ExecuteGeneralCurveEquation(mt.Depth * 2 - i, mt.Depth * 2)));
                            InnerLineStrips[o, 1].AddPoint(new SpacePoint(mt[0].ExecuteGeneralCurveEquation(i, mt.Depth * 2)));
                        }
                        else if (ReferenceEquals(mt[2].LastPoint, mt[0].LastPoint))
                        {
                            InnerLineStrips[o, 0].AddPoint(new SpacePoint(mt[2].ExecuteGeneralCurveEquation(mt.Depth * 2 - i, mt.Depth * 2)));
                            InnerLineStrips[o, 1].AddPoint(new SpacePoint(mt[0].ExecuteGeneralCurveEquation(mt.Depth * 2 - i, mt.Depth * 2)));
                        }
                        else if (ReferenceEquals(mt[2].FirstPoint, mt[0].FirstPoint))
                        {
                            InnerLineStrips[o, 0].AddPoint(new SpacePoint(mt[2].ExecuteGeneralCurveEquation(i, mt.Depth * 2)));
                            InnerLineStrips[o, 1].AddPoint(new SpacePoint(mt[0].ExecuteGeneralCurveEquation(i, mt.Depth * 2)));
                        }
                        else
                        {
                            InnerLineStrips[o, 0].AddPoint(new SpacePoint(mt[2].ExecuteGeneralCurveEquation(i, mt.Depth * 2)));
                            InnerLineStrips[o, 1].AddPoint(new SpacePoint(mt[0].ExecuteGeneralCurveEquation(mt.Depth * 2 - i, mt.Depth * 2)));
                        }

                        // The same four cases for the corner where side 0 meets side 1, feeding
                        // strips 2 and 3.
                        if (ReferenceEquals(mt[0].LastPoint, mt[1].FirstPoint))
                        {
                            InnerLineStrips[o, 2].AddPoint(new SpacePoint(mt[0].ExecuteGeneralCurveEquation(mt.Depth * 2 - i, mt.Depth * 2)));
                            InnerLineStrips[o, 3].AddPoint(new SpacePoint(mt[1].ExecuteGeneralCurveEquation(i, mt.Depth * 2)));
                        }
                        else if (ReferenceEquals(mt[0].LastPoint, mt[1].LastPoint))
                        {
                            InnerLineStrips[o, 2].AddPoint(new SpacePoint(mt[0].ExecuteGeneralCurveEquation(mt.Depth * 2 - i, mt.Depth * 2)));
                            InnerLineStrips[o, 3].AddPoint(new SpacePoint(mt[1].ExecuteGeneralCurveEquation(mt.Depth * 2 - i, mt.Depth * 2)));
                        }
                        else if (ReferenceEquals(mt[0].FirstPoint, mt[1].FirstPoint))
                        {
                            InnerLineStrips[o, 2].AddPoint(new SpacePoint(mt[0].ExecuteGeneralCurveEquation(i, mt.Depth * 2)));
                            InnerLineStrips[o, 3].AddPoint(new SpacePoint(mt[1].ExecuteGeneralCurveEquation(i, mt.Depth * 2)));
                        }
                        else
                        {
                            InnerLineStrips[o, 2].AddPoint(new SpacePoint(mt[0].ExecuteGeneralCurveEquation(i, mt.Depth * 2)));
                            InnerLineStrips[o, 3].AddPoint(new SpacePoint(mt[1].ExecuteGeneralCurveEquation(mt.Depth * 2 - i, mt.Depth * 2)));
                        }

                        // The same four cases for the corner where side 1 meets side 2, feeding
                        // strips 4 and 5.
                        if (ReferenceEquals(mt[1].LastPoint, mt[2].FirstPoint))
                        {
                            InnerLineStrips[o, 4].AddPoint(new SpacePoint(mt[1].ExecuteGeneralCurveEquation(mt.Depth * 2 - i, mt.Depth * 2)));
                            InnerLineStrips[o, 5].AddPoint(new SpacePoint(mt[2].ExecuteGeneralCurveEquation(i, mt.Depth * 2)));
                        }
                        else if (ReferenceEquals(mt[1].LastPoint, mt[2].LastPoint))
                        {
                            InnerLineStrips[o, 4].AddPoint(new SpacePoint(mt[1].ExecuteGeneralCurveEquation(mt.Depth * 2 - i, mt.Depth * 2)));
                            InnerLineStrips[o, 5].AddPoint(new SpacePoint(mt[2].ExecuteGeneralCurveEquation(mt.Depth * 2 - i, mt.Depth * 2)));
                        }
                        else if (ReferenceEquals(mt[1].FirstPoint, mt[2].FirstPoint))
                        {
                            InnerLineStrips[o, 4].AddPoint(new SpacePoint(mt[1].ExecuteGeneralCurveEquation(i, mt.Depth * 2)));
                            InnerLineStrips[o, 5].AddPoint(new SpacePoint(mt[2].ExecuteGeneralCurveEquation(i, mt.Depth * 2)));
                        }
                        else
                        {
                            InnerLineStrips[o, 4].AddPoint(new SpacePoint(mt[1].ExecuteGeneralCurveEquation(i, mt.Depth * 2)));
                            InnerLineStrips[o, 5].AddPoint(new SpacePoint(mt[2].ExecuteGeneralCurveEquation(mt.Depth * 2 - i, mt.Depth * 2)));
                        }
                    }
                    else
                    {
                        // Here o < d < n, so d - 1 is at least 1 and mt is always a Homotopy
                        // result, whose sides run corner k to corner k+1. The fixed
                        // standard-orientation formulas therefore apply without reference checks.
                        MorphedTri mt = InnerTriangles[d - 1];
                        int i = d - o;
                        InnerLineStrips[o, 0].AddPoint(new SpacePoint(mt[2].ExecuteGeneralCurveEquation(mt.Depth * 2 - i, mt.Depth * 2)));
                        InnerLineStrips[o, 1].AddPoint(new SpacePoint(mt[0].ExecuteGeneralCurveEquation(i, mt.Depth * 2)));

                        InnerLineStrips[o, 2].AddPoint(new SpacePoint(mt[0].ExecuteGeneralCurveEquation(mt.Depth * 2 - i, mt.Depth * 2)));
                        InnerLineStrips[o, 3].AddPoint(new SpacePoint(mt[1].ExecuteGeneralCurveEquation(i, mt.Depth * 2)));

                        InnerLineStrips[o, 4].AddPoint(new SpacePoint(mt[1].ExecuteGeneralCurveEquation(mt.Depth * 2 - i, mt.Depth * 2)));
                        InnerLineStrips[o, 5].AddPoint(new SpacePoint(mt[2].ExecuteGeneralCurveEquation(i, mt.Depth * 2)));
                    }

                }
            }
        }

        /// <summary>
        /// Builds a straight-sided triangle whose corners lie at parameter scale along the lines
        /// from the centroid to each corner. The new sides copy the direction pattern of this
        /// triangle's sides, detected through the C flags, so side k of the result pairs with side
        /// k of this triangle in Homotopy. When no listed pattern matches, the standard order 0 to
        /// 1, 1 to 2, 2 to 0 is used. The result has its own medians and centroid.
        /// </summary>
        public MorphedTri GetBaseTriangle(double scale)
        {
            Line InCenter2CornerOfTri0 = new Line(Centroid.Center, _Corners[0].Center);
            Line InCenter2CornerOfTri1 = new Line(Centroid.Center, _Corners[1].Center);
            Line InCenter2CornerOfTri2 = new Line(Centroid.Center, _Corners[2].Center);

            GeneralVector h0 = InCenter2CornerOfTri0.Execute(scale / 1d);
            GeneralVector h1 = InCenter2CornerOfTri1.Execute(scale / 1d);
            GeneralVector h2 = InCenter2CornerOfTri2.Execute(scale / 1d);

            MorphedTri Htri0 = new MorphedTri();
            Htri0._Corners[0] = new SpacePoint(h0) { Owner = Htri0 };
            Htri0._Corners[1] = new SpacePoint(h1) { Owner = Htri0 };
            Htri0._Corners[2] = new SpacePoint(h2) { Owner = Htri0 };
            // Sides 0 and 1 end at the same point, so side 0 runs corner 0 to 1 and side 1 runs
            // corner 2 to 1. Side 2's direction then depends on whether it ends where side 0
            // starts.
            if (C0L1L)
            {
                Htri0.Sides[0] = SpaceBezierCurve.MakeLineCurveFrom(Htri0._Corners[0], Htri0._Corners[1]);
                Htri0.Sides[1] = SpaceBezierCurve.MakeLineCurveFrom(Htri0._Corners[2], Htri0._Corners[1]);
                if (C2L0F)
                    Htri0.Sides[2] = SpaceBezierCurve.MakeLineCurveFrom(Htri0._Corners[2], Htri0._Corners[0]);
                else
                    Htri0.Sides[2] = SpaceBezierCurve.MakeLineCurveFrom(Htri0._Corners[0], Htri0._Corners[2]);
            }
            else if (C2L0L)
            {
                Htri0.Sides[0] = SpaceBezierCurve.MakeLineCurveFrom(Htri0._Corners[1], Htri0._Corners[0]);
                Htri0.Sides[2] = SpaceBezierCurve.MakeLineCurveFrom(Htri0._Corners[2], Htri0._Corners[0]);
                if (C1L0F)
                    Htri0.Sides[1] = SpaceBezierCurve.MakeLineCurveFrom(Htri0._Corners[2], Htri0._Corners[1]);
                else
                    Htri0.Sides[1] = SpaceBezierCurve.MakeLineCurveFrom(Htri0._Corners[1], Htri0._Corners[2]);
            }
            else if (C1L2L)
            {
                Htri0.Sides[1] = SpaceBezierCurve.MakeLineCurveFrom(Htri0._Corners[1], Htri0._Corners[2]);
                Htri0.Sides[2] = SpaceBezierCurve.MakeLineCurveFrom(Htri0._Corners[0], Htri0._Corners[2]);
                if (C0L2F)
                    Htri0.Sides[0] = SpaceBezierCurve.MakeLineCurveFrom(Htri0._Corners[1], Htri0._Corners[0]);
                else
                    Htri0.Sides[0] = SpaceBezierCurve.MakeLineCurveFrom(Htri0._Corners[0], Htri0._Corners[1]);
            }
            else
            {
                Htri0.Sides[0] = SpaceBezierCurve.MakeLineCurveFrom(Htri0._Corners[0], Htri0._Corners[1]);
                Htri0.Sides[1] = SpaceBezierCurve.MakeLineCurveFrom(Htri0._Corners[1], Htri0._Corners[2]);
                Htri0.Sides[2] = SpaceBezierCurve.MakeLineCurveFrom(Htri0._Corners[2], Htri0._Corners[0]);
            }

            Htri0.CalcOriginalTriangle_Medians_And_Centroid();
            return Htri0;
        }

        /// <summary>
        /// Edge vectors taken around the corners in the order 0 to 1, 1 to 2, 2 to 0. Their sum is
        /// zero.
        /// </summary>
        public GeneralVector FirstVector
        {
            get { return _Corners[1].Center - _Corners[0].Center; ; }
        }
        public GeneralVector SecondVector
        {
            get { return _Corners[2].Center - _Corners[1].Center; }
        }
        public GeneralVector ThirdVector
        {
            get { return _Corners[0].Center - _Corners[2].Center; }
        }
        /// <summary>
        /// Cross product of the first two edges. Example with corners (0,0,0), (1,0,0) and (0,1,0):
        /// (1,0,0) x (-1,1,0) = (0,0,1).
        /// </summary>
        public GeneralVector NormalVector
        {
            get { return FirstVector.CrossProduct(SecondVector); }
        }

        /// <summary>
        /// Blends this triangle toward target at fraction: each corner moves that far along the
        /// line to the matching target corner, and each side's control points come from the blend
        /// of side k with target side k. The new corners are passed as the side endpoints, so the
        /// ends are shared by reference. The result gets no medians or centroid.
        /// </summary>
        public MorphedTri Homotopy(MorphedTri target, double fraction)
        {
            Line L0 = new Line(_Corners[0].Center, target._Corners[0].Center);
            Line L1 = new Line(_Corners[1].Center, target._Corners[1].Center);
            Line L2 = new Line(_Corners[2].Center, target._Corners[2].Center);

            Curve c0 = Sides[0].GetCurve().HomotopyCurve(target.Sides[0].GetCurve(), fraction);
            Curve c1 = Sides[1].GetCurve().HomotopyCurve(target.Sides[1].GetCurve(), fraction);
            Curve c2 = Sides[2].GetCurve().HomotopyCurve(target.Sides[2].GetCurve(), fraction);

            MorphedTri out_ = new MorphedTri();
            out_._Corners[0] = new SpacePoint(L0.Execute(fraction)) {Owner = out_};
            out_._Corners[1] = new SpacePoint(L1.Execute(fraction)) { Owner = out_ };
            out_._Corners[2] = new SpacePoint(L2.Execute(fraction)) { Owner = out_ };

            out_.Sides[0] = new SpaceBezierCurve(out_._Corners[0], new SpacePoint(c0[1]) { Owner = out_ }, new SpacePoint(c0[2]) { Owner = out_ }, out_._Corners[1]) { Owner = out_ };
            out_.Sides[1] = new SpaceBezierCurve(out_._Corners[1], new SpacePoint(c1[1]) { Owner = out_ }, new SpacePoint(c1[2]) { Owner = out_ }, out_._Corners[2]) { Owner = out_ };
            out_.Sides[2] = new SpaceBezierCurve(out_._Corners[2], new SpacePoint(c2[1]) { Owner = out_ }, new SpacePoint(c2[2]) { Owner = out_ }, out_._Corners[0]) { Owner = out_ };

            return out_;
        }

        /// <summary>
        /// Makes new corner points from the three vectors and joins them with straight Bezier sides
        /// in standard orientation.
        /// </summary>
        public static MorphedTri FromPoints(GeneralVector p1, GeneralVector p2, GeneralVector p3)
        {
            MorphedTri out_ = new MorphedTri();
            out_._Corners[0] = new SpacePoint(p1) { Owner = out_ };
            out_._Corners[1] = new SpacePoint(p2) { Owner = out_ };
            out_._Corners[2] = new SpacePoint(p3) { Owner = out_ };


            out_.Sides[0] = SpaceBezierCurve.MakeLineCurveFrom(out_._Corners[0], out_._Corners[1]);
            out_.Sides[0].Owner = out_;

            out_.Sides[1] = SpaceBezierCurve.MakeLineCurveFrom(out_._Corners[1], out_._Corners[2]);
            out_.Sides[1].Owner = out_;

            out_.Sides[2] = SpaceBezierCurve.MakeLineCurveFrom(out_._Corners[2], out_._Corners[0]);
            out_.Sides[2].Owner = out_;

            out_.CalcOriginalTriangle_Medians_And_Centroid();
            return out_;
        }

        /// <summary>
        /// Uses the given points themselves as corners, so their Owner is reassigned to the new
        /// triangle.
        /// </summary>
        public static MorphedTri FromSpacePoints(SpacePoint p1, SpacePoint p2, SpacePoint p3)
        {
            MorphedTri out_ = new MorphedTri();
            p1.Owner = out_;
            p2.Owner = out_;
            p3.Owner = out_;
            out_._Corners[0] = p1;
            out_._Corners[1] = p2;
            out_._Corners[2] = p3;


            out_.Sides[0] = SpaceBezierCurve.MakeLineCurveFrom(out_._Corners[0], out_._Corners[1]);
            out_.Sides[0].Owner = out_;

            out_.Sides[1] = SpaceBezierCurve.MakeLineCurveFrom(out_._Corners[1], out_._Corners[2]);
            out_.Sides[1].Owner = out_;

            out_.Sides[2] = SpaceBezierCurve.MakeLineCurveFrom(out_._Corners[2], out_._Corners[0]);
            out_.Sides[2].Owner = out_;

            out_.CalcOriginalTriangle_Medians_And_Centroid();
            return out_;
        }

        /// <summary>
        /// For each pair of consecutive points (1-2, 2-3, 3-1) the side is picked in this order:
        /// the part of a Bezier curve both points belong to, the part of a shared circle between
        /// them, a shared arc's whole Bezier curve, or a straight line. Item1 records whether the
        /// side came from an existing Bezier curve. The sides keep whatever direction their source
        /// gives them.
        /// </summary>
        public static MorphedTri DiscoverMorphedTri(SpacePoint firstPoint, SpacePoint secondPoint, SpacePoint thirdPoint)
        {
            SpacePoint sp1 = firstPoint;
            SpacePoint sp2 = secondPoint;
            SpacePoint sp3 = thirdPoint;

            Tuple<bool, SpaceBezierCurve> side0;
            Tuple<bool, SpaceBezierCurve> side1;
            Tuple<bool, SpaceBezierCurve> side2;

            SpaceLineStrips ls0;
            SpaceLineStrips ls1;
            SpaceLineStrips ls2;

            Model[] sXd;

            if (sp1.Do_I_HaveOwnersOf(sp2, out sXd) > 0)
            {
                SpaceBezierCurve sbc = sXd.FirstOrDefault(bb => bb is SpaceBezierCurve) as SpaceBezierCurve;
                if (sbc == null)
                {
                    // For the first side the circle filter also accepts a SpaceArc, but the
                    // as-cast then keeps it only if it is a SpaceCircle.
                    SpaceCircle sc = sXd.FirstOrDefault(bb => bb is SpaceCircle || bb is SpaceArc) as SpaceCircle;
                    SpaceArc sArc = sXd.FirstOrDefault(bb => bb is SpaceArc) as SpaceArc;
                    if (sc != null)
                    {
                        side0 = new Tuple<bool, SpaceBezierCurve>(false, sc.FindBezierBetween(sp1, sp2));
                    }
                    else if (sArc != null)
                        side0 = new Tuple<bool, SpaceBezierCurve>(false, sArc.GetBezierCurve());
                    else
                        side0 = new Tuple<bool, SpaceBezierCurve>(false, SpaceBezierCurve.MakeLineCurveFrom(sp1, sp2));
                }
                else
                {
                    side0 = new Tuple<bool, SpaceBezierCurve>(true, sbc.FindBezierBetween(sp1, sp2));
                }
            }
            else
                side0 = new Tuple<bool, SpaceBezierCurve>(false, SpaceBezierCurve.MakeLineCurveFrom(sp1, sp2));
            ls0 = SpaceLineStrips.DiscoverLineStripBetween(sp1, sp2);



            if (sp2.Do_I_HaveOwnersOf(sp3, out sXd) > 0)
            {
                SpaceBezierCurve sbc = sXd.FirstOrDefault(bb => bb is SpaceBezierCurve) as SpaceBezierCurve;
                if (sbc == null)
                {
                    SpaceCircle sc = sXd.FirstOrDefault(bb => bb is SpaceCircle) as SpaceCircle;
                    SpaceArc sArc = sXd.FirstOrDefault(bb => bb is SpaceArc) as SpaceArc;
                    if (sc != null)
                    {
                        side1 = new Tuple<bool, SpaceBezierCurve>(false, sc.FindBezierBetween(sp2, sp3));
                    }
                    else if (sArc != null)
                        side1 = new Tuple<bool, SpaceBezierCurve>(false, sArc.GetBezierCurve());
                    else
                        side1 = new Tuple<bool, SpaceBezierCurve>(false, SpaceBezierCurve.MakeLineCurveFrom(sp2, sp3));
                }
                else
                {
                    side1 = new Tuple<bool, SpaceBezierCurve>(true, sbc.FindBezierBetween(sp2, sp3));
                }
            }
            else
                side1 = new Tuple<bool, SpaceBezierCurve>(false, SpaceBezierCurve.MakeLineCurveFrom(sp2, sp3));

            ls1 = SpaceLineStrips.DiscoverLineStripBetween(sp2, sp3);




            if (sp3.Do_I_HaveOwnersOf(sp1, out sXd) > 0)
            {
                SpaceBezierCurve sbc = sXd.FirstOrDefault(bb => bb is SpaceBezierCurve) as SpaceBezierCurve;
                if (sbc == null)
                {
                    SpaceCircle sc = sXd.FirstOrDefault(bb => bb is SpaceCircle) as SpaceCircle;
                    SpaceArc sArc = sXd.FirstOrDefault(bb => bb is SpaceArc) as SpaceArc;
                    if (sc != null)
                    {
                        side2 = new Tuple<bool, SpaceBezierCurve>(false, sc.FindBezierBetween(sp3, sp1));
                    }
                    else if (sArc != null)
                        side2 = new Tuple<bool, SpaceBezierCurve>(false, sArc.GetBezierCurve());
                    else
                        side2 = new Tuple<bool, SpaceBezierCurve>(false, SpaceBezierCurve.MakeLineCurveFrom(sp3, sp1));
                }
                else
                {
                    side2 = new Tuple<bool, SpaceBezierCurve>(true, sbc.FindBezierBetween(sp3, sp1));
                }
            }
            else
                side2 = new Tuple<bool, SpaceBezierCurve>(false, SpaceBezierCurve.MakeLineCurveFrom(sp3, sp1));

            ls2 = SpaceLineStrips.DiscoverLineStripBetween(sp3, sp1);



            // Only sides taken from an existing Bezier curve (Item1 true) are searched for a
            // MorphedQuad among their curve's owners.
            MorphedQuad mq0 = (side0.Item1) ? (MorphedQuad)side0.Item2.Owners.FirstOrDefault(m => m is MorphedQuad) : null;
            MorphedQuad mq1 = (side1.Item1) ? (MorphedQuad)side1.Item2.Owners.FirstOrDefault(m => m is MorphedQuad) : null;
            MorphedQuad mq2 = (side2.Item1) ? (MorphedQuad)side2.Item2.Owners.FirstOrDefault(m => m is MorphedQuad) : null;

            int CountOfQuadOwners = 0;
            if (mq0 != null) CountOfQuadOwners++;
            if (mq1 != null) CountOfQuadOwners++;
            if (mq2 != null) CountOfQuadOwners++;

            MorphedTri out_ = new MorphedTri();
            out_.Sides[0] = side0.Item2;
            out_.Sides[1] = side1.Item2;
            out_.Sides[2] = side2.Item2;
            // The chosen sides and the given points all take the new triangle as Owner.
            out_.Sides[0].Owner = out_;
            out_.Sides[1].Owner = out_;
            out_.Sides[2].Owner = out_;

            out_._Corners[0] = sp1;
            out_._Corners[1] = sp2;
            out_._Corners[2] = sp3;

            sp1.Owner = out_;
            sp2.Owner = out_;
            sp3.Owner = out_;

            out_.CalcOriginalTriangle_Medians_And_Centroid();
            return out_;
        }

        /// <summary>
        /// Corners lie in the XY plane at z = 0, ordered top, right, left, with the centroid at
        /// center. Example with height 3 and center at the origin: d1 = 1, d2 = 1/tan(30°) ≈ 1.732,
        /// so the corners are (0,2,0), (1.732,-1,0) and (-1.732,-1,0). Every side then measures
        /// about 3.464 and the height from top to base is 3.
        /// </summary>
        public static MorphedTri Equilateral(GeneralVector center, double height)
        {
            MorphedTri out_ = new MorphedTri();
            GeneralVector v1 = GeneralVector.Cartesian(0, 2d / 3d * height, 0); // up
            double d1 = 1d / 3d * height;
            double devAngle = Math.PI / 6; // 30
            double d2 = d1 / Math.Tan(devAngle);
            GeneralVector v2 = GeneralVector.Cartesian(d2, -(d1), 0); // right
            GeneralVector v3 = GeneralVector.Cartesian(-(d2), -(d1), 0); // left

            v1 += center;
            v2 += center;
            v3 += center;

            out_._Corners[0] = new SpacePoint(v1) { Owner = out_ };
            out_._Corners[1] = new SpacePoint(v2) { Owner = out_ };
            out_._Corners[2] = new SpacePoint(v3) { Owner = out_ };

            out_.Sides[0] = SpaceBezierCurve.MakeLineCurveFrom(out_._Corners[0], out_._Corners[1]);
            out_.Sides[0].Owner = out_;
            // The inner control points of each side are owned by the triangle as well, not only
            // the side curve.
            out_.Sides[0][1].Owner = out_;
            out_.Sides[0][2].Owner = out_;

            out_.Sides[1] = SpaceBezierCurve.MakeLineCurveFrom(out_._Corners[1], out_._Corners[2]);
            out_.Sides[1].Owner = out_;
            out_.Sides[1][1].Owner = out_;
            out_.Sides[1][2].Owner = out_;

            out_.Sides[2] = SpaceBezierCurve.MakeLineCurveFrom(out_._Corners[2], out_._Corners[0]);
            out_.Sides[2].Owner = out_;
            out_.Sides[2][1].Owner = out_;
            out_.Sides[2][2].Owner = out_;

            out_.CalcOriginalTriangle_Medians_And_Centroid();
            return out_;
        }

        /// <summary>
        /// Builds the flat equilateral triangle at the origin, then moves every corner and inner
        /// control point with RectangularInvarianceTransform using vm, a and u, and finally shifts
        /// them by center. u is the unit altitude direction.
        /// </summary>
        public static MorphedTri Equilateral(GeneralVector center, GeneralVector altitude, double height)
        {
            MorphedTri out_ = Equilateral(GeneralVector.Cartesian(0, 0, 0), height);
            GeneralVector u = altitude.ClonePoint().Normalized();

            GeneralVector vm, a;
            // vm is u with its spherical X2 coordinate raised by π/2, converted back to Cartesian
            // and normalized. a is vm revolved by π/2 about an axis along u.
            vm = u.ClonePoint(CoordinateSystems.SphericalCoordinates);
            vm.X2 += Math.PI / 2;
            vm = vm.ClonePoint(CoordinateSystems.CartesianCoordinates).Normalized();

            a = Axis.CustomAxis(u).Revolve(vm, Math.PI / 2);

            out_._Corners[0].Center = out_._Corners[0].Center.RectangularInvarianceTransform(vm, a, u) + center;
            out_._Corners[1].Center = out_._Corners[1].Center.RectangularInvarianceTransform(vm, a, u) + center;
            out_._Corners[2].Center = out_._Corners[2].Center.RectangularInvarianceTransform(vm, a, u) + center;

            for (int i = 0; i < 3; i++)
            {
                out_.Sides[i][1].Center = out_.Sides[i][1].Center.RectangularInvarianceTransform(vm, a, u) + center;
                out_.Sides[i][2].Center = out_.Sides[i][2].Center.RectangularInvarianceTransform(vm, a, u) + center;
                // Caches are cleared after the control points move so each side is evaluated from
                // the new positions. Medians and the centroid are then recomputed.
                out_.Sides[i].ClearCache();
            }

            out_.CalcOriginalTriangle_Medians_And_Centroid();
            return out_;
        }

        /// <summary>
        /// Corners 0 and 1 share x and differ by y in the y direction. Corner 2 is corner 1
        /// revolved by angle about the X axis.
        /// </summary>
        public static MorphedTri XMesh(double x, double y, double angle)
        {
            GeneralVector DCorner0 = GeneralVector.Cartesian(x, 0, 0);
            GeneralVector DCorner1 = GeneralVector.Cartesian(x, y, 0);
            GeneralVector DCorner2 = Axis.X_Axis.Revolve(DCorner1, angle);
            MorphedTri d2dMorhedTri = MorphedTri.FromPoints(DCorner0, DCorner1, DCorner2);


            return d2dMorhedTri;
        }

        /// <summary>
        /// Junction tests: C{a}{F|L}{b}{F|L} compares the Center of side a's first [0] or last [3]
        /// point with that of side b. Equals compares positions, so separate points at the same
        /// spot also match. For a FromPoints triangle, C0L1F, C1L2F and C2L0F are true.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public bool C0L1L { get { return Sides[0][3].Center.Equals(Sides[1][3].Center); } }
        [System.ComponentModel.Browsable(false)]
        public bool C0L1F { get { return Sides[0][3].Center.Equals(Sides[1][0].Center); } }
        [System.ComponentModel.Browsable(false)]
        public bool C0F1L { get { return Sides[0][0].Center.Equals(Sides[1][3].Center); } }
        [System.ComponentModel.Browsable(false)]
        public bool C0F1F { get { return Sides[0][0].Center.Equals(Sides[1][0].Center); } }

        [System.ComponentModel.Browsable(false)]
        public bool C1L2L { get { return Sides[1][3].Center.Equals(Sides[2][3].Center); } }
        [System.ComponentModel.Browsable(false)]
        public bool C1L2F { get { return Sides[1][3].Center.Equals(Sides[2][0].Center); } }
        [System.ComponentModel.Browsable(false)]
        public bool C1F2L { get { return Sides[1][0].Center.Equals(Sides[2][3].Center); } }
        [System.ComponentModel.Browsable(false)]
        public bool C1F2F { get { return Sides[1][0].Center.Equals(Sides[2][0].Center); } }

        [System.ComponentModel.Browsable(false)]
        public bool C2L0L { get { return Sides[2][3].Center.Equals(Sides[0][3].Center); } }
        [System.ComponentModel.Browsable(false)]
        public bool C2L0F { get { return Sides[2][3].Center.Equals(Sides[0][0].Center); } }
        [System.ComponentModel.Browsable(false)]
        public bool C2F0L { get { return Sides[2][0].Center.Equals(Sides[0][3].Center); } }
        [System.ComponentModel.Browsable(false)]
        public bool C2F0F { get { return Sides[2][0].Center.Equals(Sides[0][0].Center); } }

        /// <summary>
        /// Mirror names for the tests above, with the two sides swapped; each simply returns its
        /// counterpart.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public bool C1L0L { get { return C0L1L; } }
        [System.ComponentModel.Browsable(false)]
        public bool C1F0L { get { return C0L1F; } }
        [System.ComponentModel.Browsable(false)]
        public bool C1L0F { get { return C0F1L; } }
        [System.ComponentModel.Browsable(false)]
        public bool C1F0F { get { return C0F1F; } }

        [System.ComponentModel.Browsable(false)]
        public bool C2L1L { get { return C1L2L; } }
        [System.ComponentModel.Browsable(false)]
        public bool C2F1L { get { return C1L2F; } }
        [System.ComponentModel.Browsable(false)]
        public bool C2L1F { get { return C1F2L; } }
        [System.ComponentModel.Browsable(false)]
        public bool C2F1F { get { return C1F2F; } }

        [System.ComponentModel.Browsable(false)]
        public bool C0L2L { get { return C2L0L; } }
        [System.ComponentModel.Browsable(false)]
        public bool C0F2L { get { return C2L0F; } }
        [System.ComponentModel.Browsable(false)]
        public bool C0L2F { get { return C2F0L; } }
        [System.ComponentModel.Browsable(false)]
        public bool C0F2F { get { return C2F0F; } }
    }
}
