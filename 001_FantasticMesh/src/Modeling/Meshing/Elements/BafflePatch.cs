/*
 * Baffle boundary type: ProStar name "Baffle", OpenFOAM type "patch", number 7 and a green colour.
 * A Default instance is built on first read and registered in the shared patch table, and
 * AddRegion makes further baffle regions.
 */
using System.Drawing;

namespace FantasticMesh.Modeling.Meshing.Elements
{
    public class BafflePatch : BoundaryPatch
    {
        static BoundaryPatch _Default;

        public BafflePatch() 
        {
            _ProStarPatchTypeName = "Baffle";
            _OpenFoamPatchTypeName = "patch";

            _PatchNumber = 7;
            _PatchName = "Baffle";
            _PatchTypeColor = Color.Green;
        }

        public static BoundaryPatch Default
        {
            get
            {
                // The Default is stored under key 7 in _SubPatches, so SubPatches of any baffle
                // patch lists it.
                if (_Default == null)
                {
                    var created = new BafflePatch();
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
            // LastRegionNumber is shared by every patch type, so if two regions of any type came
            // before, this one is numbered 23.
            LastRegionNumber++;

            var bf = new BafflePatch();
            bf._PatchNumber = LastRegionNumber;
            _SubPatches.Add(bf.PatchNumber, bf);

            return bf;
        }
    }
}
