/*
 * Fluid boundary type, with ProStar name "Fluid", OpenFOAM type "patch", number 8 and an
 * orange-red colour. It keeps one shared Default plus any regions created by AddRegion.
 */
using System.Drawing;

namespace FantasticMesh.Modeling.Meshing.Elements
{
    public class FluidPatch : BoundaryPatch
    {
        static BoundaryPatch _Default;

        public FluidPatch() 
        {
            _ProStarPatchTypeName = "Fluid";
            _OpenFoamPatchTypeName = "patch";

            _PatchNumber = 8;
            _PatchName = "Fluid";
            _PatchTypeColor = Color.OrangeRed;
        }

        public static BoundaryPatch Default
        {
            get
            {
                // On first access the Default is created and stored under key 8 in the table
                // shared by all patch types.
                if (_Default == null)
                {
                    var created = new FluidPatch();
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

            var bf = new FluidPatch();
            bf._PatchNumber = LastRegionNumber;
            // Dictionary.Add would throw on a repeated key, but each call draws a new, higher
            // counter value, so region numbers do not repeat.
            _SubPatches.Add(bf.PatchNumber, bf);

            return bf;
        }
    }
}
