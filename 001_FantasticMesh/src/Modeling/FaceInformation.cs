/*
 * Captures the export data of one quadrilateral mesh face: index, quality measures, owner and
 * neighbour cell indices, boundary patch and four point export indices. The constructor reads all
 * of this from a QuadrilateralCellElement once and picks the point order from the adjacent cells.
 * The object is read-only afterwards. Equality and ordering use Index alone, so faces sort by
 * export position.
 */
using FantasticMesh.Modeling.Meshing.Elements;
using System;
using System.Linq;


namespace FantasticMesh.Modeling
{
    public class FaceInformation : IEquatable<FaceInformation>, IComparable<FaceInformation>
    {
        public int Index { get; private set; }
        public double AspectRatio { get; private set; }
        public double Skewness { get; private set; }

        public int FirstPointIndex { get; private set; }
        public int SecondPointIndex { get; private set; }
        public int ThirdPointIndex { get; private set; }
        public int FourthPointIndex { get; private set; }

        public int OwnerCellIndex { get; private set; }
        public int NeighbourCellIndex { get; private set; }
        public BoundaryPatch PatchRegion { get; private set; }
        public string PatchName => PatchRegion == null ? string.Empty : PatchRegion.PatchName;
        public int PatchNumber => PatchRegion == null ? -1 : PatchRegion.PatchNumber;

        public FaceInformation(QuadrilateralCellElement fc)
        {
            AspectRatio = fc.AspectRatio;
            Skewness = fc.Skewness;

            SpacePoint[] spts;
            FaceOrientation ornt;
            Index = fc.ExportIndex.Value;
            // A missing owner or neighbour index becomes -1, which IsBoundary treats as no cell on
            // that side.
            OwnerCellIndex = fc.OwnerCellIndex == null ? -1 : fc.OwnerCellIndex.Value;
            NeighbourCellIndex = fc.NeighbourCellIndex == null ? -1 : fc.NeighbourCellIndex.Value;
            PatchRegion = fc.BoundaryPatch;
            spts = null;
            ornt = FaceOrientation.NoOrientation;
            if (fc.OwnerCell != null)
            {
                // Interior face: the points come from the higher-indexed cell's list, reversed, so
                // the winding is flipped relative to that cell. Example: owner 7 and neighbour 3
                // uses cell 7, owner 2 and neighbour 5 uses cell 5, and equal indices fall to the
                // neighbour branch.
                if (fc.NeighbourCellIndex != null && fc.NeighbourCellIndex > -1)
                {
                    if (fc.OwnerCellIndex > fc.NeighbourCellIndex)
                    {
                        ornt = fc.OwnerCell.GetFaceOrientation(fc);
                        spts = fc.OwnerCell.GetFacePointsOutward_RightHanded(ornt).Reverse().ToArray();
                    }
                    else
                    {
                        ornt = fc.NeighbourCell.GetFaceOrientation(fc);
                        spts = fc.NeighbourCell.GetFacePointsOutward_RightHanded(ornt).Reverse().ToArray();
                    }
                }
                else
                {
                    // With no neighbour, the owner's list is kept in its own order, not reversed.
                    ornt = fc.OwnerCell.GetFaceOrientation(fc);
                    spts = fc.OwnerCell.GetFacePointsOutward_RightHanded(ornt);
                }
            }
            else
            {
                // Without an owner cell, the face's stored point order is used unchanged.
                spts = fc.Points.ToArray();
            }

            // Only the first four points are read, and each must already carry an export index
            // because .Value throws on null.
            FirstPointIndex = spts[0].ExportIndex.Value;
            SecondPointIndex = spts[1].ExportIndex.Value;
            ThirdPointIndex = spts[2].ExportIndex.Value;
            FourthPointIndex = spts[3].ExportIndex.Value;
        }

        /// <summary>
        /// True both when the neighbour index was null and when it was -1.
        /// </summary>
        public bool IsBoundary => NeighbourCellIndex == -1;

        public bool Equals(FaceInformation other) => Index == other.Index;

        public int CompareTo(FaceInformation other) => Index.CompareTo(other.Index);
    }
}
