/*
 * Generic boundary type with number 0, a white colour, ProStar name "Wall" and OpenFOAM type
 * "patch". Its Default is the patch that BoundaryPatch.Remove and RemoveAt point a cell at when
 * they take it out of another patch.
 */
using System.Drawing;

namespace FantasticMesh.Modeling.Meshing.Elements
{
    public class GenericPatch : BoundaryPatch
    {
        static BoundaryPatch _Default;

        public GenericPatch() 
        {
            _ProStarPatchTypeName = "Wall";
            _OpenFoamPatchTypeName = "patch";

            _PatchNumber = 0;
            _PatchName = "Generic";
            _PatchTypeColor = Color.White;
        }

        public static BoundaryPatch Default
        {
            get
            {
                // Built once and stored under key 0 in the shared table.
                if (_Default == null)
                {
                    var created = new GenericPatch();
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

            // A generic region is numbered from the shared counter, for example 21 if it is the
            // first region of any type.
            var bf = new GenericPatch();
            bf._PatchNumber = LastRegionNumber;
            _SubPatches.Add(bf.PatchNumber, bf);

            return bf;
        }
    }
}
