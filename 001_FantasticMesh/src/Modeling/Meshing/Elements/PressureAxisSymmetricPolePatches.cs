/*
 * Defines three boundary patch kinds: pressure, axis-symmetric and pole. Each constructor sets a
 * ProStar type name, an OpenFOAM type name, a fixed patch number, a display name and a color. Each
 * kind has a lazily created Default instance that is stored in the shared
 * BoundaryPatch._SubPatches table on first access, keyed by its fixed number (9, 10 or 11).
 * AddRegion makes a fresh instance of the same kind, renumbers it from the inherited
 * LastRegionNumber counter and stores it in that same table, so default numbers and region numbers
 * share one key space.
 */
using QuantitySystem;
using QuantitySystem.Quantities.BaseQuantities;
using OpenTK;
using Geometry;


using OpenTK.Graphics;


namespace FantasticMesh.Modeling.Meshing.Elements
{
    public class PressurePatch : BoundaryPatch
    {

        #region construction
        public PressurePatch()
        {
            this._ProStarPatchTypeName = "Pressure";
            this._OpenFoamPatchTypeName = "patch";
            // Number 9 is the key under which Default registers this kind; instances made by
            // AddRegion keep every other setting but get a new number.
            this._PatchNumber = 9;
            this._PatchName = "Pressure";
            this._PatchTypeColor = System.Drawing.Color.Pink;
        }

        private static BoundaryPatch _Default;
       
        

        public static BoundaryPatch Default
        {
            get
            {
                // The instance is created and registered only on the first call. If another patch
                // already holds number 9 in _SubPatches, the ContainsKey check skips the add, and
                // the default is returned without being in the table.
                if(PressurePatch._Default == null)
                {
                    var created = new PressurePatch();
                    if(PressurePatch._Default == null)
                        PressurePatch._Default = created;
                    if(!BoundaryPatch._SubPatches.ContainsKey(PressurePatch._Default.PatchNumber))
                        BoundaryPatch._SubPatches.Add(PressurePatch._Default.PatchNumber, PressurePatch._Default);
                }

                return PressurePatch._Default;
            }
        }        
        #endregion construction

        public override BoundaryPatch  AddRegion()
        {
            // The counter is raised before use, so a counter of 11 gives the new region number 12.
            // The display name stays "Pressure".
            LastRegionNumber++;
            PressurePatch Pat = new PressurePatch();
            Pat._PatchNumber = LastRegionNumber;
            
            // The new number must not already be a key in _SubPatches, because this Add has no
            // ContainsKey check.
            BoundaryPatch._SubPatches.Add(Pat.PatchNumber,  Pat);
            return Pat;
        }



    }



    public class AxisSymmetricPatch : BoundaryPatch
    {

        #region construction
        public AxisSymmetricPatch()
        {
            this._ProStarPatchTypeName = "AxisSym";
            // OpenFOAM uses the "wedge" type for axisymmetric boundaries, whereas the pressure and
            // pole kinds both export as "patch".
            this._OpenFoamPatchTypeName = "wedge";
            this._PatchNumber = 10;
            this._PatchName = "AxisSymmetric";
            this._PatchTypeColor = System.Drawing.Color.Red;
        }

        private static BoundaryPatch _Default;
        

        public static BoundaryPatch Default
        {
            get
            {
                // Uses the same lazy first-access registration as PressurePatch.Default, here
                // under number 10.
                if (AxisSymmetricPatch._Default == null)
                {
                    var created = new AxisSymmetricPatch();
                    if(AxisSymmetricPatch._Default == null)
                        AxisSymmetricPatch._Default = created;
                    if (!BoundaryPatch._SubPatches.ContainsKey(AxisSymmetricPatch._Default.PatchNumber))
                        BoundaryPatch._SubPatches.Add(AxisSymmetricPatch._Default.PatchNumber, AxisSymmetricPatch._Default);
                }

                return AxisSymmetricPatch._Default;
            }
        }        
        #endregion construction

        public override BoundaryPatch  AddRegion()
        {
            // Uses the same counter as the other kinds, so region numbers from all three follow
            // one sequence.
            LastRegionNumber++;
            AxisSymmetricPatch Pat = new AxisSymmetricPatch();
            Pat._PatchNumber = LastRegionNumber;

            BoundaryPatch._SubPatches.Add(Pat.PatchNumber, Pat);
            return Pat;
        }

    }



    public class PolePatch : BoundaryPatch
    {

        #region construction
        public PolePatch()
        {
            this._ProStarPatchTypeName = "Pole";
            this._OpenFoamPatchTypeName = "patch";
            // Pole patches are told apart from pressure patches only by number, names and color,
            // since both export to OpenFOAM as "patch".
            this._PatchNumber = 11;
            this._PatchName = "Pole";
            this._PatchTypeColor = System.Drawing.Color.Black;
        }

        private static BoundaryPatch _Default;
        

        public static BoundaryPatch Default
        {
            get
            {
                if (PolePatch._Default == null)
                {
                    var created = new PolePatch();
                    if(PolePatch._Default == null)
                        PolePatch._Default = created;
                    if (!BoundaryPatch._SubPatches.ContainsKey(PolePatch._Default.PatchNumber))
                        BoundaryPatch._SubPatches.Add(PolePatch._Default.PatchNumber, PolePatch._Default);
                }

                return PolePatch._Default;
            }
        }        
        #endregion construction

        public override BoundaryPatch AddRegion()
        {
            // The new pole region takes the next counter value and is added to _SubPatches without
            // a duplicate check.
            LastRegionNumber++;
            PolePatch Pat = new PolePatch();
            Pat._PatchNumber = LastRegionNumber;

            BoundaryPatch._SubPatches.Add(Pat.PatchNumber, Pat);
            return Pat;
        }

    }

    
}
