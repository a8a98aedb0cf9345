/*
 * Abstract base for boundary patches, where each patch is a mutable list of quadrilateral cell
 * elements. Add, Insert, Remove and RemoveAt keep each cell's BoundaryPatch reference in step with
 * the list that holds it. A static table keyed by patch number holds each Default instance and
 * each region made by AddRegion, and SubPatches reads that table back filtered by type. The static
 * constructor collects the Defaults into DefaultBoundaryPatches, which RemoveAllCells walks to
 * empty every region.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;

namespace FantasticMesh.Modeling.Meshing.Elements
{
    /// <summary>
    /// Informacion sobre las caras de los elementos cuadrilateros. Aparece en el boundaryFile de formato de malla OpenFoam. Esta tendria que ser la
    /// interface de dichos datos, la clase se encuentra en la dll OpenFoam.
    /// </summary>
    public abstract class BoundaryPatch : IList<QuadrilateralCellElement>
    {
        /// <summary>
        /// Each subclass constructor sets a fixed type number, which AddRegion replaces with a
        /// counter value; it is the patch's key in _SubPatches.
        /// </summary>
        protected int _PatchNumber;
        protected string _PatchName;
        protected Color _PatchTypeColor;
        protected string _ProStarPatchTypeName;
        protected string _OpenFoamPatchTypeName;

        /// <summary>
        /// Filled once by the static constructor with one Default per type, in the order they are
        /// added there.
        /// </summary>
        public static List<BoundaryPatch> DefaultBoundaryPatches = new List<BoundaryPatch>();
        /// <summary>
        /// Shared by all subclasses and keyed by patch number; Dictionary.Add throws on a repeated
        /// key, so numbers must differ across types.
        /// </summary>
        protected static Dictionary<int, BoundaryPatch> _SubPatches = new Dictionary<int, BoundaryPatch>();
        
        List<QuadrilateralCellElement> Elements = new List<QuadrilateralCellElement>();
        public List<BoundaryPatch> InnerPatches = new List<BoundaryPatch>();

        /// <summary>
        /// One counter for all subclasses; each AddRegion pre-increments it, so regions are
        /// numbered 21, 22, 23 in creation order whatever their type, above the fixed numbers 0 to
        /// 8 of the Generic to Fluid types.
        /// </summary>
        protected static int LastRegionNumber = 20;

        protected BoundaryPatch() { }

        public abstract BoundaryPatch AddRegion();

        public string PatchName
        {
            get { return _PatchName; }
            set { _PatchName = value; }
        }
        public int PatchNumber { get { return _PatchNumber; } }
        public Color PatchColor { get { return _PatchTypeColor; } }
        public string ProStarPatchTypeName { get { return _ProStarPatchTypeName; } }
        public string OpenFoamPatchTypeName { get { return _OpenFoamPatchTypeName; } }

        #region IList<QuadrilateralCell> Members

        public int IndexOf(QuadrilateralCellElement item)
        {
            return Elements.IndexOf(item);
        }

        /// <summary>
        /// Agrega un elemento a la coleccion, estableciendo el elemento en la
        /// posicion indicada de acuerdo a su indice.
        /// </summary>
        /// <param name="index"></param>
        /// <param name="item"></param>
        public void Insert(int index, QuadrilateralCellElement item)
        {
            // Insert does not take the item out of a patch it already belongs to; AddCell does
            // that first.
            item.BoundaryPatch = this;
            Elements.Insert(index, item);
        }

        public void RemoveAt(int index)
        {
            // The cell's reference moves to GenericPatch.Default, but the cell is not added to
            // that patch's list.
            Elements[index].BoundaryPatch = GenericPatch.Default;
            Elements.RemoveAt(index);
        }

        public QuadrilateralCellElement this[int index]
        {
            get
            {
                return Elements[index];
            }
            // Unlike Add and Insert, the setter leaves the BoundaryPatch references of both the
            // old and the new cell unchanged.
            set
            {
                Elements[index] = value;
            }
        }

        #endregion

        #region ICollection<QuadrilateralCell> Members

        public void Add(QuadrilateralCellElement item)
        {
            item.BoundaryPatch = this;
            Elements.Add(item);
        }

        public void Clear()
        {
            // Removed cells keep referring to this patch.
            Elements.Clear();
        }

        public bool Contains(QuadrilateralCellElement item)
        {
            return Elements.Contains(item);
        }

        public void CopyTo(QuadrilateralCellElement[] array, int arrayIndex)
        {
            Elements.CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get
            {
                return Elements.Count;
            }
        }

        public bool IsReadOnly
        {
            get
            {
                return false;
            }
        }

        public bool Remove(QuadrilateralCellElement item)
        {
            // A cell not in this list keeps its current BoundaryPatch, and false is returned.
            if (Elements.Contains(item))
            {
                item.BoundaryPatch = GenericPatch.Default;
                return Elements.Remove(item);
            }
            else
                return false;
        }

        #endregion

        #region IEnumerable<QuadrilateralCell> Members

        public IEnumerator<QuadrilateralCellElement> GetEnumerator()
        {
            return Elements.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return Elements.GetEnumerator();
        }

        #endregion

        #region Added methods

        public void AddRange(QuadrilateralCellElement[] cells)
        {
            // Each cell goes through Add, so each one gets this patch as its reference.
            foreach (QuadrilateralCellElement ce in cells)
                Add(ce);
        }
        
        public override string ToString()
        {
            // The type name minus its last "Patch": a WallPatch region numbered 21 prints "Wall
            // [Wall:21]". A type name without "Patch" gives index -1, which Remove rejects with an
            // exception.
            string v = GetType().Name;            
            v=v.Remove(v.LastIndexOf("Patch"));

            string t = v + " [" + PatchName + ":" + _PatchNumber + "]";

            return t;
        }      

        public static void AddCell(BoundaryPatch rs, QuadrilateralCellElement element)
        {
            // Removal from the old patch first points the cell at GenericPatch.Default; with a
            // null rs the reference stays as that Remove left it, otherwise rs.Add points it at
            // rs.
            if (element.BoundaryPatch != null) element.BoundaryPatch.Remove(element);
            if (rs != null) rs.Add(element); return;
        }

        /// <summary>
        /// For each type, SubPatches yields its Default and all its regions. Cells are removed from
        /// the end so the remaining indices stay valid, and each one is pointed at
        /// GenericPatch.Default.
        /// </summary>
        public static void RemoveAllCells()
        {
            foreach (BoundaryPatch s in DefaultBoundaryPatches)
            {
                foreach (BoundaryPatch sb in s.SubPatches)
                {
                    for (int i = sb.Count - 1; i >= 0; i--)
                    {
                        sb.RemoveAt(i);
                    }
                }
            }
        }

        /// <summary>
        /// Runs once, before the first use of any BoundaryPatch static member or instance. Reading
        /// each Default also registers that instance in _SubPatches.
        /// </summary>
        static BoundaryPatch()
        {
            DefaultBoundaryPatches.Add(GenericPatch.Default);
            DefaultBoundaryPatches.Add(EmptyPatch.Default);
            DefaultBoundaryPatches.Add(WallPatch.Default);
            DefaultBoundaryPatches.Add(InletPatch.Default);
            DefaultBoundaryPatches.Add(OutletPatch.Default);
            DefaultBoundaryPatches.Add(SymmetricPlanePatch.Default);
            DefaultBoundaryPatches.Add(CyclicPatch.Default);
            DefaultBoundaryPatches.Add(BafflePatch.Default);
            DefaultBoundaryPatches.Add(FluidPatch.Default);
            DefaultBoundaryPatches.Add(PressurePatch.Default);
            DefaultBoundaryPatches.Add(AxisSymmetricPatch.Default);
            DefaultBoundaryPatches.Add(PolePatch.Default);
            
        }

        public ICollection<BoundaryPatch> SubPatches
        {
            get
            {
                // The exact type comparison leaves out subclasses of a patch type. The result is a
                // new fixed-size array on each call, so regions added later do not show in it, and
                // Add on it throws NotSupportedException.
                IEnumerable<BoundaryPatch> subs = from m in _SubPatches where m.Value.GetType() == this.GetType() select m.Value;
                return subs.ToArray<BoundaryPatch>();
            }
        }

        #endregion
    }
}
