/*
 * Empty boundary type: ProStar "Empty", OpenFOAM "empty", number 1 and a snow colour. It has one
 * lazily built Default, and further regions are added through AddRegion.
 */
using System.Drawing;

namespace FantasticMesh.Modeling.Meshing.Elements
{
    public class EmptyPatch : BoundaryPatch
    {
        static BoundaryPatch _Default;

        public EmptyPatch() 
        {
            _ProStarPatchTypeName = "Empty";
            _OpenFoamPatchTypeName = "empty";

            _PatchNumber = 1;
            _PatchName = "Empty";
            _PatchTypeColor = Color.Snow;
        }  

        public static BoundaryPatch Default
        {
            get
            {
                // Registration under key 1 lets BoundaryPatch.SubPatches find the Default by its
                // exact type.
                if (_Default == null)
                {
                    var created = new EmptyPatch();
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
            // The counter is pre-incremented, so from its start value of 20 the first region gets
            // 21.
            LastRegionNumber++;

            var bf = new EmptyPatch();
            bf._PatchNumber = LastRegionNumber;
            _SubPatches.Add(bf.PatchNumber, bf);

            return bf;
        }
    }
}
