/*
 * Cyclic boundary type, exported as "Cyclic" to ProStar and "cyclic" to OpenFOAM, with number 6
 * and a gray colour. Default is created lazily and shared, and AddRegion adds numbered cyclic
 * regions to the same table.
 */
using System.Drawing;

namespace FantasticMesh.Modeling.Meshing.Elements
{
    public class CyclicPatch : BoundaryPatch
    {
        static BoundaryPatch _Default;

        public CyclicPatch() 
        {
            _ProStarPatchTypeName = "Cyclic";
            _OpenFoamPatchTypeName = "cyclic";

            _PatchNumber = 6;
            _PatchName = "Cyclic";
            _PatchTypeColor = Color.Gray;
        }

        public static BoundaryPatch Default
        {
            get
            {
                // The first read builds the instance and adds it to _SubPatches under key 6,
                // unless that key is already taken.
                if (_Default == null)
                {
                    var created = new CyclicPatch();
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

            var bf = new CyclicPatch();
            // Overwrites the constructor's 6 with the fresh counter value, so the new region's key
            // differs from the Default's.
            bf._PatchNumber = LastRegionNumber;
            _SubPatches.Add(bf.PatchNumber, bf);

            return bf;
        }
    }
}
