/*
 * Outlet boundary type with ProStar name "Outlet", OpenFOAM type "patch", number 4 and a blue
 * colour. It provides a lazily created Default and further outlet regions through AddRegion.
 */
using System.Drawing;

namespace FantasticMesh.Modeling.Meshing.Elements
{
    public class OutletPatch : BoundaryPatch
    {
        static BoundaryPatch _Default;

        public OutletPatch() 
        {
            _ProStarPatchTypeName = "Outlet";
            _OpenFoamPatchTypeName = "patch";

            _PatchNumber = 4;
            _PatchName = "Outlet";
            _PatchTypeColor = Color.Blue;
        }

        public static BoundaryPatch Default
        {
            get
            {
                // The instance is put into _SubPatches under key 4 only if that key is not yet
                // present.
                if (_Default == null)
                {
                    var created = new OutletPatch();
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

            // The new region keeps the name "Outlet" and only its number changes, so ToString
            // gives for example "Outlet [Outlet:21]".
            var bf = new OutletPatch();
            bf._PatchNumber = LastRegionNumber;
            _SubPatches.Add(bf.PatchNumber, bf);

            return bf;
        }
    }
}
