/*
 * Inlet boundary type: ProStar "Inlet", OpenFOAM "patch", number 3 and a yellow colour. One
 * Default is kept for the type, and AddRegion creates more inlet regions.
 */
using System.Drawing;

namespace FantasticMesh.Modeling.Meshing.Elements
{
    public class InletPatch : BoundaryPatch
    {
        static BoundaryPatch _Default;

        public InletPatch() 
        {
            _ProStarPatchTypeName = "Inlet";
            _OpenFoamPatchTypeName = "patch";

            _PatchNumber = 3;
            _PatchName = "Inlet";
            _PatchTypeColor = Color.Yellow;
        }

        public static BoundaryPatch Default
        {
            get
            {
                // Created lazily; the Default is registered under key 3 so it appears among the
                // inlet SubPatches.
                if (_Default == null)
                {
                    var created = new InletPatch();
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
            // Regions of every type draw from one counter, so an inlet created after a wall region
            // numbered 21 becomes 22.
            LastRegionNumber++;

            var bf = new InletPatch();
            bf._PatchNumber = LastRegionNumber;
            _SubPatches.Add(bf.PatchNumber, bf);

            return bf;
        }
    }
}
