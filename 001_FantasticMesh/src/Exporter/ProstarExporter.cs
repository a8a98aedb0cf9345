/*
 * Writes a hexahedral mesh as three text files that share one base name: nodes (15.dat), cells
 * (14.dat) and boundary faces (23.dat). Nodes are numbered from 1 in GetGridPoints order. The cell
 * and boundary writers both map a point's Id to that number, so GetGridPoints must return the same
 * order on each call.
 */
using System;
using System.Linq;
using System.IO;
using FantasticMesh.Modeling;
using FantasticMesh.Modeling.Meshing.Elements;
using System.Collections.Generic;
using OpenTK;

namespace FantasticMesh.Exporter
{
    public class ProstarExporter : IExporter
    {
        readonly IExportableMesh _Model;

        public ProstarExporter(IExportableMesh model)
        {
            _Model = model;
        }

        public void ProStarExport(string file)
        {
            // Cuts at the first ".dat", so run.dat becomes run and the nodes go to run15.dat.
            if (file.EndsWith(".dat"))
                file = file.Substring(0, file.IndexOf(".dat"));

            //Create Nodes File..
            string NodesFileExtension = "15.dat";
            string CellsFileExtesnion = "14.dat";

            string nodesFileName = file + NodesFileExtension;
            var nodes = _Model.GetGridPoints();
            // Maps each point's Id to its 1-based node number. Add throws if two points share an
            // Id.
            Dictionary<Guid, int> nodesDict = new Dictionary<Guid, int>(nodes.Length);

            for (int i = 0; i < nodes.Length; i++)
                nodesDict.Add(nodes[i].Id, i + 1);


            var hexCells = _Model.GetHexahedronCells();


            int n = 1;
            using (StreamWriter sw = new StreamWriter(nodesFileName))
            {
                foreach (var p in nodes)
                {
                    sw.WriteLine(FortranFormat.I(6, n) + FortranFormat.X(6) + FortranFormat.NG(16, 9, p.Center.X1.NearZero(), p.Center.X2.NearZero(), p.Center.X3.NearZero()));
                    n++;
                }
            }

            // Create Cells File..
            string hexCellsFileName = file + CellsFileExtesnion;
            int c = 1;

            using (StreamWriter sw = new StreamWriter(hexCellsFileName))
            {
                //write Cells

                foreach (var hexCell in hexCells)
                {
                    // Reversing the bottom face's outward order lists it in the same rotational
                    // sense as the top face's outward order.
                    var bottomFaceVertices = hexCell.GetFacePointsOutward_RightHanded(FaceOrientation.BottomFace).Reverse().ToArray();
                    var upFaceVertices = hexCell.GetFacePointsOutward_RightHanded(FaceOrientation.TopFace);

                    // Among the points adjacent to bottom vertex 0, the one lying on the top face
                    // is its partner across a side edge.
                    var edges_points = hexCell.GetAdjacentPoints(bottomFaceVertices[0]);
                    SpacePoint p = null;
                    for (int i = 0; i < 3; i++)
                    {
                        p = upFaceVertices.FirstOrDefault(x => x.Equals(edges_points[i]));
                        if (p != null) break;
                    }

                    // Rotating the top face until that partner is first pairs top vertex k with
                    // bottom vertex k along an edge.
                    while (!(upFaceVertices[0].Equals(p)))
                        upFaceVertices = upFaceVertices.ShiftArray();

                    // Cell number, then eight node numbers with the bottom face first, then a
                    // constant trailing field.
                    sw.WriteLine(FortranFormat.I(7, c) + FortranFormat.X(6) +
                        FortranFormat.NI(7,
                            nodesDict[bottomFaceVertices[0].Id], nodesDict[bottomFaceVertices[1].Id], nodesDict[bottomFaceVertices[2].Id], nodesDict[bottomFaceVertices[3].Id],
                            nodesDict[upFaceVertices[0].Id], nodesDict[upFaceVertices[1].Id], nodesDict[upFaceVertices[2].Id], nodesDict[upFaceVertices[3].Id]) +
                            FortranFormat.I(7, 1));

                    c++;
                }
            }

            ProStarBoundaryExport(file);
        }

        public void ProStarBoundaryExport(string fileName)
        {
            //Create Boundary File..
            var nodes = _Model.GetGridPoints();
            // Rebuilt from a fresh GetGridPoints call, so it must match the node file's numbering.
            Dictionary<Guid, int> nodesDict = new Dictionary<Guid, int>(nodes.Length);

            for (int i = 0; i < nodes.Length; i++)
                nodesDict.Add(nodes[i].Id, i + 1);

            string boundaryFileName = fileName + "23.dat";

            int c = 1;
            using (StreamWriter sw = new StreamWriter(boundaryFileName))
            {
                var boundaryCells = _Model.VisibleCells;
                foreach (var hexCell in boundaryCells)
                    foreach (var face in hexCell.VisibleFaces)
                    {
                        // Only faces with a positive patch number are written. Their BoundaryPatch
                        // supplies the patch number and type name.
                        if (face.PatchNumber > 0)
                        {
                            FaceOrientation faceOrientation = hexCell.GetFaceOrientation(face);
                            var faceVertices = hexCell.GetFacePointsOutward_RightHanded(faceOrientation);

                            sw.WriteLine(FortranFormat.I(7, c) + FortranFormat.X(6) +
                                FortranFormat.NI(7,
                                    nodesDict[faceVertices[0].Id], nodesDict[faceVertices[1].Id], nodesDict[faceVertices[2].Id], nodesDict[faceVertices[3].Id],
                                    face.BoundaryPatch.PatchNumber) + FortranFormat.X(6) + face.BoundaryPatch.ProStarPatchTypeName
                            );
                        }

                        // Advances for every visible face, so if the second of three faces has no
                        // patch, the lines are numbered 1 and 3.
                        c++;
                    }
            }
        }

        public void Export(string fileName)
        {
            // Strips only a trailing ".dat": mesh.dat gives mesh15.dat, mesh14.dat and mesh23.dat.
            if (fileName.EndsWith(".dat"))
                fileName = fileName.Substring(0, fileName.Length - ".dat".Length);
            ProStarExport(fileName);
        }
    }
}
