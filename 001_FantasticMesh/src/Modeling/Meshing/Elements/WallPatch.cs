/*
 * Wall boundary type: "Wall" for ProStar, "wall" for OpenFOAM, number 2 and a white-smoke colour.
 * Like the other types, it has one lazily built Default and adds regions through AddRegion.
 */
using System.Drawing;

namespace FantasticMesh.Modeling.Meshing.Elements
{
    public class WallPatch : BoundaryPatch
    {
        static BoundaryPatch _Default;

        public WallPatch() 
        {
            _ProStarPatchTypeName = "Wall";
            _OpenFoamPatchTypeName = "wall";

            _PatchNumber = 2;
            _PatchName = "Wall";
            _PatchTypeColor = Color.WhiteSmoke;
        }

        public static BoundaryPatch Default
        {
            get
            {
                // The Default is stored under key 2 in the table all patch types share.
                if (_Default == null)
                {
                    var created = new WallPatch();
                    if (_Default == null)
                        _Default = created;
                    if (!_SubPatches.ContainsKey(_Default.PatchNumber))
                        _SubPatches.Add(_Default.PatchNumber, _Default);
                }
                return _Default;
            }
        }

        public override BoundaryPatch AddRegion()
        {
            LastRegionNumber++;

            // The region number replaces 2 and comes from the shared counter, so from its start
            // value of 20 it is at least 21.
            var bf = new WallPatch();
            bf._PatchNumber = LastRegionNumber;
            _SubPatches.Add(bf.PatchNumber, bf);

            return bf;
        }
    }
}
