/*
 * Symmetry-plane boundary type: ProStar "SymPlane", OpenFOAM "symmetryPlane", number 5 and a light
 * steel blue colour. A shared Default is created on demand, and AddRegion adds further
 * symmetry-plane regions.
 */
using System.Drawing;

namespace FantasticMesh.Modeling.Meshing.Elements
{
    public class SymmetricPlanePatch : BoundaryPatch
    {
        static BoundaryPatch _Default;

        public SymmetricPlanePatch() 
        {
            _ProStarPatchTypeName = "SymPlane";
            _OpenFoamPatchTypeName = "symmetryPlane";

            _PatchNumber = 5;
            _PatchName = "SymmetricPlane";
            _PatchTypeColor = Color.LightSteelBlue;
        }

        public static BoundaryPatch Default
        {
            get
            {
                // Registered under key 5, the Default is found by SubPatches through its exact
                // type.
                if (_Default == null)
                {
                    var created = new SymmetricPlanePatch();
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
            // The counter is shared across types, so the value here depends on how many regions of
            // any type were added before.
            LastRegionNumber++;

            var bf = new SymmetricPlanePatch();
            bf._PatchNumber = LastRegionNumber;
            _SubPatches.Add(bf.PatchNumber, bf);

            return bf;
        }
    }
}
