/*
 * Sweeps a chain of morphed triangles along a one-dimensional topology curve. MakeGrid samples the
 * curve at evenly spaced parameters from 0 to 1, places a triangle at each sample and then grids
 * every triangle with the same count.
 */
using System;
using System.Collections.Generic;
using OpenTK.Graphics.OpenGL;
using Geometry;
using FantasticMesh.Modeling.Meshing.Elements;

namespace FantasticMesh.Modeling.Meshing
{
    public class TriCellMesh : Model
    {
        private readonly I1DTopology _topology;

        public TriCellMesh(I1DTopology topology)
        {
            _topology = topology;
        }

        public void MakeGrid(int cells)
        {

            // With cells=4, cellSize is 0.25 and the parameters are 0, 0.25, 0.5, 0.75 and 1,
            // giving cells+1 triangles.
            var cellSize = 1.0 / cells;

            TriCells.Clear();

            var generator = 0.0;

            var step = 0;

            while (step <= cells)
            {

                var pos = _topology.ExecuteGeneralCurveEquation(generator);

                // Only X1 and X2 of the curve point are used, with a fixed angle of π/4.
                var tricell = MorphedTri.XMesh(pos.X1, pos.X2, Math.PI / 4.0);

                TriCells.Add(tricell);

                step++;

                // Multiplying by step instead of adding cellSize repeatedly avoids accumulated
                // rounding drift.
                generator = step * cellSize;

            }

            foreach (var triCell in TriCells)

                triCell.MakeGrid(cells);


        }

        List<MorphedTri> TriCells = new List<MorphedTri>();

        List<SpaceLineStrips> LongitudionalLines = new List<SpaceLineStrips>();

        public void ClearGrid()
        {
            TriCells.Clear();
        }

        public override void OpenGLRender()
        {
            foreach (MorphedTri cell in TriCells)
                cell.OpenGLRender();
        }
    }
}
