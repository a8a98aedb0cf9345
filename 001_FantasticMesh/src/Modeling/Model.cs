/*
 * Serves as the abstract base for scene models and ties several concerns together through shared
 * static state. Each constructor registers the instance in a global heap keyed by its Guid and
 * gives it the next selection color, which GetModel(Byte4) later maps back to a model when the
 * viewport picks by color. Models link to one another through a two-way ownership relation, with
 * UsedBy on the owned side and _MyModels on the owner. An attached grid is linked the same way and
 * kept in step with its host's representation and materials. Mouse sensing follows a chain of
 * SensedSubModel links built by SenseSubModel, and FromXElement rebuilds models by element name,
 * resolving references through the heap, so referenced models must load first and
 * ProcessOwnedModels restores ownership afterwards.
 */
namespace FantasticMesh.Modeling
{
    using FantasticMesh.Modeling;
    using FantasticMesh.Modeling.Meshing;
    using Geometry;
    using SymbolicAlgebra;
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Globalization;
    using System.Linq;
    using System.Reflection;
    using System.Text;
    using System.Xml.Linq;

    /// <summary>
    /// The base class for 3D representation in FantasticMesh
    /// </summary>
    [Serializable]
    public abstract class Model : IBody , IEquatable<Model>, IDisposable, INotifyPropertyChanged , IProgressiveObject
    {
        /// <summary>
        /// A unique identifier for the model instance. It can be used for storing and recalling from a database
        /// </summary>
        public readonly Guid Id;

        /// <summary>
        /// A unique identifier for the model instance in the viewport. It can be used for retrieving the model from the viewport color buffer
        /// </summary>
        [NonSerialized]
        internal readonly Byte4 _SelectionColorID;


        /// <summary>
        /// Static counter shared by both constructors. Each new model advances it with IncrementOne
        /// and takes the result as its selection color, and RemoveAllOfHeapModels resets it to zero
        /// so numbering starts over.
        /// </summary>
        private static Byte4 _LastColorID = new Byte4(0, 0, 0, 0);
        /// <summary>
        /// Global registry of every constructed model, keyed by Id. Constructors add to it,
        /// RemoveHeapModel and RemoveAllOfHeapModels take from it, and the XML loaders resolve
        /// references through it. A model therefore stays reachable from here until it is
        /// explicitly removed.
        /// </summary>
        private static ConcurrentDictionary<Guid, Model> _AllModels = new ConcurrentDictionary<Guid, Model>();

        public const float MouseLineWidth = 2f;

        /// <summary>
        /// The central point of the model. palces the model wherever it should be.
        /// </summary>
        public GeneralVector Center = GeneralVector.Zero;

        /// <summary>
        /// Used for storing the old center if it was changed, to free the memory from unused geometries that were bound to the previous position
        /// </summary>
        public GeneralVector OldCenter = GeneralVector.Zero;

        private GeneralVector _UpVector = GeneralVector.Z_Axis;
        internal virtual GeneralVector UpVector
        {
            get
            {
                return this._UpVector;
            }
            set
            {
                this._UpVector = value;
            }
        }

        /// <summary>
        /// Axis running from Center through Center + UpVector. For example, Center (1,2,0) with
        /// UpVector (0,0,1) gives the line through (1,2,0) and (1,2,1). The CIRCLE loader builds
        /// its drawing plane from this axis's vector.
        /// </summary>
        public Axis NormalAxis
        {
            get
            {
                return Axis.LineAxis(this.Center, this.Center + this.UpVector);
            }
        }

        private Plane _DrawingPlane;

        /// <summary>
        /// A plane that other models can register to. When this plane moves, the drawing also moves.
        /// When the destructor is called, that plane will be removed and this model should not be drawn anymore
        /// </summary>
        [Browsable(false)]
        public Plane DrawingPlane
        {
            get
            {
                return this._DrawingPlane;
            }
            set
            {
                this._DrawingPlane = value;
            }
        }

        /// <summary>
        /// Owner side of the ownership relation, keyed by owner Id, so adding the same owner twice
        /// is ignored. The owner's _MyModels holds the reverse link, and Owner, RemoveOwner and
        /// RemoveMyOwnership update both sides together.
        /// </summary>
        [NonSerialized]
        private Dictionary<Guid, Model> UsedBy = new Dictionary<Guid, Model>();

        /// <summary>
        /// Models that list this one in their UsedBy. The list is filled by the owned model's Owner
        /// setter, not by callers adding to it directly.
        /// </summary>
        [NonSerialized]
        protected List<Model> _MyModels = new List<Model>();
        [Category("Location")]
        public string CenterLocation
        {
            get
            {
                return this.Center.ToShortString();
            }
        }

        [Browsable(false)]
        public ICollection<Model> MyModels { get {  return _MyModels; } }
        
        #region Events
        /// <summary>
        /// Raised when one of the model's sub items receives a mouse double click or the model itself receives it
        /// </summary>
        public event EventHandler<Mouse3DArgs> ModelMouseDoubleClicked;

        /// <summary>
        /// Raised when one of the model's sub items receives a mouse click or the model itself receives it
        /// </summary>
        public event EventHandler<Mouse3DArgs> ModelMouseClicked;

        /// <summary>
        /// Raised when one of the model's sub items receives a mouse down or the model itself receives it
        /// </summary>
        public event EventHandler<Mouse3DArgs> ModelMouseDown;
        
        /// <summary>
        /// Raised when one of the model's sub items receives a mouse up or the model itself receives it
        /// </summary>
        public event EventHandler<Mouse3DArgs> ModelMouseUp;
        #endregion

        /// <summary>
        /// Removes the model from the heap and all subsequent models in the tree
        /// </summary>
        /// <param name="model"></param>
        public static void RemoveHeapModel(Model model)
        {
            if (model == null)
                return;
            
            // TryRemove lets only the caller that actually removes the entry cut the links and
            // dispose, so a second call for the same model does nothing. A null argument is
            // ignored before this point.
            if (_AllModels.TryRemove(model.Id, out var removed))
            {
                removed.RemoveMyOwnership();
                removed.Dispose();

            }
        }
        public static void RemoveAllOfHeapModels()
        {
            // Disposes every registered model and empties the registry. It then forces a
            // generation-2 garbage collection and restarts the selection color counter. Ownership
            // links between models are not cut here.
            foreach (var item in _AllModels)
            {
                item.Value.Dispose();
            }
            _AllModels.Clear();
            System.GC.Collect(2);
            _LastColorID = new Byte4(0, 0, 0, 0);
        }
        /// <summary>
        /// A collection of all the models in the heap
        /// </summary>
        public static ICollection<Model> HeapModels { get { return _AllModels.Values; } }
        /// <summary>
        /// A collection of all the models on the viewport
        /// </summary>
        public static ICollection<Model> ViewportModels { get { return CurrentViewport.ViewportModels; } }
        /// <summary>
        /// A unique identifier for the model instance in the viewport. It can be used for retrieving the model from the viewport color buffer
        /// </summary>
        public Byte4 SelectionColorID { get { return _SelectionColorID; } }


        /// <summary>
        /// Static viewport shared by all models. ViewportModels reads through it, so it must be
        /// assigned before that property is used.
        /// </summary>
        internal static ModelingViewport CurrentViewport;
        private Representation _Representation;

        [Category("Viewport")]
        public virtual Representation Representation
        {
            get { return _Representation; }
            set
            {
                // Setting the representation also pushes it to an attached grid, so the grid
                // follows its host's drawing mode.
                _Representation = value;
                if (_AttachedGrid != null)
                    _AttachedGrid.Representation = value;
            }
        }

        public abstract void OpenGLRender();

        public virtual void OpenGLRender(Representation representation)
        {

        }
        public virtual void NormalsRender()
        {
        }

        [Browsable(false)]
        public Model[] Owners
        {
            get
            {
                return this.UsedBy.Values.ToArray();
            }
        }

        [Browsable(false)]
        public virtual ObservableCollection<Model> SubModels
        {
            get
            {
                return null;
            }
        }
        /// <summary>
        /// Next link in the mouse-sensing chain, set by SenseDeepInSubModels. A null value ends the
        /// chain.
        /// </summary>
        private Model _SensedSubModel;
        [Browsable(false)]
        public Model SensedSubModel
        {
            get
            {
                return this._SensedSubModel;
            }
            set
            {
                this._SensedSubModel = value;
            }
        }

        private bool _Hidden = false;
        [Browsable(false)]
        public bool Hidden
        {
            get { return _Hidden; }
            set { _Hidden = value; }
        }

        /// <summary>
        /// Shown is the inverse of Hidden. Only this setter raises PropertyChanged("Shown"), so
        /// setting Hidden directly notifies no one.
        /// </summary>
        [Category("Viewport")]
        [Browsable(true)]
        public virtual bool Shown
        {
            get
            {
                return this.Hidden == false;
            }
            set
            {
                this.Hidden = !value;
                this.NotifyPropertyChanged("Shown");
            }
        }
        protected virtual string GetDefaultName()
        {
            return this.GetType().Name;
        }
        private string _Name;
        [Category("Viewport")]

        public virtual string Name
        {
            get
            {
                return this._Name;
            }
            set
            {
                this._Name = value;
                this.NotifyPropertyChanged("Name");
            }
        }


        /// <summary>
        /// A flag if the model is in creation stage or it is already a complete model
        /// </summary>
        [NonSerialized]
        protected bool Modeling = false;

        /// <summary>
        /// True if the model is currently in editing stage
        /// </summary>
        [NonSerialized]
        public bool Editing = false;
        [NonSerialized]
        private bool _UnderMouseControl = false;
        /// <summary>
        /// True from the SenseMouse call that raised enter until the DoNotSenseMouse call that
        /// raised leave.
        /// </summary>
        [NonSerialized]
        protected bool UnderMouse = false;

        /// <summary>
        /// Gives the model a fresh Guid, a default name from GetDefaultName, the default materials
        /// and representation, and the next selection color, then registers it in the heap. Because
        /// Representation and both material properties are virtual, any derived override of their
        /// setters runs here, before the derived constructor's body.
        /// </summary>
        public Model()
        {
            this.Id = Guid.NewGuid();
            this._Name = this.GetDefaultName();
            this.SurfaceMaterial = Materials.Emerald;
            this.EdgesMaterial = Materials.Black_Plastic;
            _LastColorID = _LastColorID.IncrementOne();
            _SelectionColorID = _LastColorID;
            this.Representation = FantasticMesh.Modeling.Representation.SurfaceWithEdges;
            // TryAdd fails only when the Id is already registered. By that point the selection
            // color has already been taken from the counter.
            if (_AllModels.TryAdd(this.Id, this) == false)
                throw new ModelingException("Couldn't put the newly created model in the global heap");
        }

        /// <summary>
        /// Takes the same steps as the parameterless constructor but with a caller-supplied Id, as
        /// the XML loaders use. Passing an Id that is still registered in the heap throws
        /// ModelingException.
        /// </summary>
        public Model(Guid id)
        {
            this.Id = id;
            this._Name = this.GetDefaultName();
            this.SurfaceMaterial = Materials.Emerald;
            this.EdgesMaterial = Materials.Black_Plastic;
            _LastColorID = _LastColorID.IncrementOne();
            _SelectionColorID = _LastColorID;
            this.Representation = FantasticMesh.Modeling.Representation.SurfaceWithEdges;
            if (_AllModels.TryAdd(this.Id, this) == false)
                throw new ModelingException("Couldn't put the newly created model in the global heap");
        }

        public virtual IEnumerable<Model> GetEditControlsEnumerator()
        {
            return null;
        }
        protected virtual void OnClearCache()
        {

        }

        /// <summary>
        /// Use to clear rendering cache, will not recurse
        /// </summary>
        public void ClearRenderingCache()
        {
            OnClearRenderingCache();
        }

        protected virtual void OnClearRenderingCache()
        {
            
        }

        /// <summary>
        /// Calls the OnClearCache
        /// </summary>
        public void ClearCache()
        {
            OnClearCache();
            ClearRenderingCache();
        }

        /// <summary>
        /// Collects a subclass's edit controls as SpacePoints, in enumeration order. The enumerator
        /// must be non-null and every item must be a SpacePoint, or the loop or the cast throws, so
        /// this works only on types that override GetEditControlsEnumerator.
        /// </summary>
        internal SpacePoint[] GetEditPoints()
        {
            List<SpacePoint> controls = new List<SpacePoint>() ;
            IEnumerable<Model> it = this.GetEditControlsEnumerator();
            foreach(var ctr in it)
            {
                controls.Add((SpacePoint)ctr);
            }
            return controls.ToArray();
        }

        /// <summary>
        /// Returns the position of point among the edit points, comparing with Equals and so by Id,
        /// or -1 when it is absent. For controls [P, Q, R], passing a different instance that has
        /// Q's Id yields 1.
        /// </summary>
        internal int ControlPointIndex(SpacePoint point)
        {
            SpacePoint[] pts = GetEditPoints();
            int indx = 0;
            foreach(var pt in pts)
            {
                if (pt.Equals(point))
                    return indx;
                indx++;
            }

            return -1;
        }
        /// <summary>
        /// The base implementation throws NotImplementedException naming the runtime type. Types
        /// that support replacing a control point override it.
        /// </summary>
        internal virtual void ReplaceControlPoint(SpacePoint sourcePoint, SpacePoint targetPoint)
        {
            throw new NotImplementedException("Replacement of control point is not implemented for type " + this.GetType()?.ToString());
        }

        /// <summary>
        /// Uses the dictionary indexer, so it throws KeyNotFoundException when no model with this
        /// Id is registered. TryGetModel avoids the exception when the model may be absent.
        /// </summary>
        public static Model GetModel(Guid id)
        {
            return _AllModels[id];
        }

        public static bool TryGetModel(Guid id, out Model model)
        {
            return _AllModels.TryGetValue(id ,out model);
        }

        /// <summary>
        /// Maps a picked color back to a model by searching the whole heap linearly and comparing
        /// each model's selection color. NullColor returns null at once, and an unmatched color
        /// also gives null.
        /// </summary>
        public static Model GetModel(Byte4 colorId)
        {
            if (colorId.Equals(Byte4.NullColor))
                return null;
            var modelNormalColor = _AllModels.Values.FirstOrDefault(x => x._SelectionColorID.Equals(colorId));
            return modelNormalColor;
        }

        /// <summary>
        /// Important method to know if a model ¨is sub-some model. This recursive method checks if all fathers of all owners of this
        /// This avoid circular references in the model tree as in the following example 
        /// Model A --> Models B * C
        /// Model B --> Model C
        /// This will be evaluated because Model A is not owned by "owner" B neither C. A path to the root will fail because the claimed owner "B" is not in the path 
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public bool AmISubOwnedBy(Model model)
        {
            Debug.Assert(false, "Not tested yet");
            // A model with no owners is never sub-owned. With exactly one owner, the result is
            // true when that owner is the argument (matched by Id) or, recursively, when that
            // owner is itself sub-owned by the argument, walking up the chain.
            if (this.Owners.Length == 0)
                return false;
            else
            {
                if (this.Owners.Length == 1)
                {
                    return this.Owners.Contains(model) || this.Owners[0].AmISubOwnedBy(model);
                }
                else
                {
                    bool result = false;
                    foreach (var item in Owners)
                    {
                        result &= item.AmISubOwnedBy(model);
                    }
                    return result;
                }
            }

        }

        /// <summary>
        /// Evaluates the the input model haves owners similat to the owners of this model
        /// This means if they shared an owner somewhere in their depth
        /// </summary>
        /// <param name="model"></param>
        /// <returns>Count of the matching owners</returns>
        public int Do_I_HaveOwnersOf(Model model, out Model[] matchedOwners)
        {
            // Compares only the direct owners of both models, matching by Id through Contains.
            // matchedOwners is always a fresh array, empty when nothing matches. If model has
            // owners [A, B] and this model has [B, C], the count is 1 and matchedOwners is [B].
            var listop = new List<Model>();
            matchedOwners = null;
            int counter = 0;
            foreach (var x in model.Owners)
            {
                if (this.Owners.Contains(x))
                {
                    counter++;
                    listop.Add(x);
                }
            }
            matchedOwners = listop.ToArray();
            return counter;
        }

        /// <summary>
        /// Returns the shared direct owners, or an empty array when there are none, so the result
        /// is never null.
        /// </summary>
        public Model[] GetSharedOwnersBetweenMeAnd(Model model)
        {
            Model[] resu = null;
            if (Do_I_HaveOwnersOf(model, out resu) > 0)
            {
                return resu;
            }
            else
                return new Model[0];
        }
        /// <summary>
        /// Returns the first shared owner whose runtime type is T or derives from it, or null when
        /// none qualifies.
        /// </summary>
        public T GetSharedOwnerBetweenMeAnd<T>(Model model) where T : Model
        {
            var so = GetSharedOwnersBetweenMeAnd(model).FirstOrDefault(x => x is T);

            return (T)so;
        }

        [Browsable(false)]
        public virtual Model Owner
        {
            get
            {
                // Returns null when there are no owners. Otherwise it returns the last value in
                // UsedBy's enumeration order.
                if (this.UsedBy.Count == 0)
                    return null;
                else
                    return this.UsedBy.Values.Last();
            }
            set
            {
                // Assigning adds an owner rather than replacing one, so the model keeps all its
                // previous owners. Both sides are linked, this model's UsedBy and the owner's
                // _MyModels, and an owner that is already present is skipped. A null value throws
                // when its Id is read.
                if (this.UsedBy.ContainsKey(value.Id) == false)
                {
                    this.UsedBy.Add(value.Id, value);
                    value._MyModels.Add(this);
                }
            }
        }
        /// <summary>
        /// Cuts the links from this model to every model it owns, removing this model from their
        /// UsedBy and clearing _MyModels. This model's own owners still list it. Always returns
        /// true.
        /// </summary>
        public bool RemoveMyOwnership()
        {
            foreach (var item in _MyModels)
            {
                item.UsedBy.Remove(this.Id);
            }
            this._MyModels.Clear();

            return true;
        }
        /// <summary>
        /// Unlinks one owner on both sides. The result is true only if the owner's _MyModels and
        /// this model's UsedBy both held the link.
        /// </summary>
        public bool RemoveOwner(Model owner)
        {
            bool result = owner._MyModels.Remove(this);
            result &= this.UsedBy.Remove(owner.Id);
            return result;
        }
        [Browsable(false)]
        public Model SelectedOwner
        {
            get
            {
                // Prefers the first owner in UsedBy order that is currently selected in the
                // viewport, and falls back to Owner otherwise.
                Model selected = this.UsedBy.Values.FirstOrDefault(x => x.IsViewportSelected);
                if (selected == null)
                    return this.Owner;

                return selected;
            }
        }
        protected virtual void BeforeModelingStart()
        {
        }
        /// <summary>
        /// The hook runs before the Modeling flag is set, so BeforeModelingStart still sees the
        /// model as not in creation.
        /// </summary>
        public void BeginModeling()
        {
            this.BeforeModelingStart();
            this.Modeling = true;
        }

        /// <summary>
        /// Runs in the reverse order of BeginModeling. The flag is cleared first so
        /// AfterModelingEnd sees a finished model, and then both caches are cleared so anything
        /// built during creation is rebuilt.
        /// </summary>
        public void EndModeling()
        {
            this.Modeling = false;
            this.AfterModelingEnd();
            this.ClearCache();
        }

        /// <summary>
        /// Any model can request to be blended when found in IBody objects like SolidModel.
        /// So that it shouldn't to be rendered on the viewport explicitly, but they can be controlled in case of Editing
        /// </summary>
        [Browsable(false)]
        public virtual bool Blending { get; set; }

        private Materials _SurfaceMaterial;

        /// <summary>
        /// The surface material for the model
        /// </summary>
        [Description("The model material")]
        [DisplayName("Surface Material")]
        [Category("Viewport")]
        public virtual Materials SurfaceMaterial
        {
            get
            {
                return this._SurfaceMaterial;
            }
            set
            {
                this._SurfaceMaterial = value;
                // Clearing the cached Material makes ModelSurfaceMaterial look up the new value on
                // its next read. It also discards any material given through SetSurfaceMaterial.
                this._ModelSurfaceMaterial = null;
                if (_AttachedGrid != null)
                    _AttachedGrid.SurfaceMaterial = value;
            }
        }

        private Materials _EdgesMaterial;

        /// <summary>
        /// The copmlementary material to the model surface. Used for edges , markers etc ....
        /// </summary>
        [DisplayName("Edges Material")]
        [Description("The Material of edges")]
        [Category("Viewport")]
        public virtual Materials EdgesMaterial
        {
            get
            {
                return this._EdgesMaterial;
            }
            set
            {
                this._EdgesMaterial = value;
                // Works like SurfaceMaterial: it drops the cached edge Material and forwards the
                // value to an attached grid.
                this._ModelEdgesMaterial = null;
                if (_AttachedGrid != null)
                    _AttachedGrid.EdgesMaterial = value;
            }
        }

        Material _ModelSurfaceMaterial;
        Material _ModelEdgesMaterial;

        /// <summary>
        /// Sets the Material used for rendering, which stays in place until SurfaceMaterial is next
        /// assigned and clears it.
        /// </summary>
        public virtual void SetSurfaceMaterial(Material sm)
        {
            this._ModelSurfaceMaterial = sm;
        }
        public virtual void SetEdgesMaterial(Material em)
        {
            this._ModelEdgesMaterial = em;
        }

        /// <summary>
        /// The material object to be used upon rendering
        /// </summary>
        [Browsable(false)]
        public Material ModelSurfaceMaterial
        {
            get
            {
                // Resolves the material lazily by reflection: the enum value's name selects the
                // static property of Material with the same name. For example, Materials.Emerald
                // reads Material.Emerald. If no such property exists, info is null and the read
                // throws.
                if (_ModelSurfaceMaterial == null)
                {
                    PropertyInfo info = typeof(Material).GetProperty(this.SurfaceMaterial.ToString());
                    _ModelSurfaceMaterial = (Material)info.GetValue(null, null);
                }
                return _ModelSurfaceMaterial;
            }
        }

        /// <summary>
        ///The material object to be used upon rendering for lines and edges
        /// </summary>
        [Browsable(false)]
        public Material ModelEdgesMaterial
        {
            get
            {
                // Performs the same name-based lookup for edges, so the default
                // Materials.Black_Plastic reads Material.Black_Plastic.
                if (_ModelEdgesMaterial == null)
                {
                    PropertyInfo info = typeof(Material).GetProperty(this.EdgesMaterial.ToString());
                    _ModelEdgesMaterial = (Material)info.GetValue(null, null);
                }
                return _ModelEdgesMaterial;
            }
        }
        protected virtual void AfterModelingEnd()
        {
        }
        [Browsable(false)]
        protected bool UnderMouseControl
        {
            get
            {
                return this._UnderMouseControl;
            }
            set
            {
                this._UnderMouseControl = value;
            }
        }

        public virtual bool OnMouseMove(Mouse3DArgs e)
        {
            return false;
        }

        public bool MouseMove(Mouse3DArgs e)
        {
            // OldCenter is captured before OnMouseMove runs, so an override that moves Center can
            // compare against where the model was when the move began. Returns the override's
            // result; the base returns false.
            this.OldCenter = this.Center;
            var retu = this.OnMouseMove(e);
            return retu;
        }

        internal void NotifyModelSubscribers(ViewportEvents viewportEvent, Mouse3DArgs e)
        {
            // A viewport event matches at most one of these four branches, and each event is
            // raised only when it has handlers.
            if (viewportEvent == ViewportEvents.MouseDoubleClick)
            {
                if (this.ModelMouseDoubleClicked != null)
                    this.ModelMouseDoubleClicked(this, e);
            }
            if (viewportEvent == ViewportEvents.MouseClick)
            {
                if (this.ModelMouseClicked != null)
                    this.ModelMouseClicked(this, e);
            }
            if (viewportEvent == ViewportEvents.MouseDown)
            {
                if (this.ModelMouseDown != null)
                    this.ModelMouseDown(this, e);
            }
            if (viewportEvent == ViewportEvents.MouseUp)
            {
                if (this.ModelMouseUp != null)
                    this.ModelMouseUp(this, e);
            }
            // Called for every viewport event, whether or not a handler fired, so subclasses can
            // react to selection without any subscriptions.
            this.ViewportSelected(viewportEvent);
        }

        internal virtual void ViewportSelected(ViewportEvents viewportEvent)
        {
        }
        /// <summary>
        /// Two model instances with same Id will always be considered equal, even if they are different
        /// in memory instances. If they are any in memory variables modification the Id must be changed.
        /// It is used to compare object instances independently from model names as all samely named
        /// models are not the same
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            // Equality is by Id alone. The == and != operators are not overloaded and still
            // compare references, as the != in SenseSubModel does.
            var model = obj as Model;
            if (model == null)
                return false;
            else
            {
                if (model.Id.Equals(this.Id))
                    return true;
                else
                    return false;
            }
        }
        /// <summary>
        /// as the EqualityComparison concept may be lost in the supporting libraries, we should implement the 
        /// GetHashCode() for logically comparable objects
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // Hashing the Id keeps GetHashCode consistent with Equals, so dictionaries and hash
            // sets treat two instances that share an Id as one key.
            return this.Id.GetHashCode();
        }
        /// <summary>
        /// Contains the value whether the model is selected or not and it has been pressed/ clicked recently
        /// This translates into if the object is currently editable and is there editing controls
        /// Indicates if the model is Selected in the viewport or not
        /// </summary>
        public virtual bool IsViewportSelected { get; set; }
        /// <summary>
        /// Returns the appropriate SpacePoint under the Byte4 color id, Defunct
        /// </summary>
        /// <param name="temporaryName"></param>
        /// <returns></returns>
        [Obsolete(message: "No need for this function because of the new color picking algorithm", error: false)]
        public virtual Model GetEditControlModel(int temporaryName)
        {
            return null;
        }
        /// <summary>
        /// Returns that quad under test for meshing
        /// </summary>
        /// <returns></returns>
        public virtual MorphedQuad GetQuadCell()
        {
            return null;
        }

        public virtual Model UniformMesh(int divisions)
        {
            throw new NotImplementedException();
        }

        protected Model _AttachedGrid;
        
        public Model AttachedGrid
        {
            get
            {
                return _AttachedGrid;
            }
            set
            {
                // The previous grid is unlinked from this host before the new one is taken. A new
                // grid receives the host's representation and both materials and then registers
                // this model as its owner, after which the Representation and material setters
                // keep it in step.
                if (_AttachedGrid != null)
                {
                    _AttachedGrid.RemoveOwner(this);
                    _AttachedGrid = null;
                }
                _AttachedGrid = value;
                if (_AttachedGrid != null)
                {
                    _AttachedGrid.Representation = this._Representation;
                    _AttachedGrid.EdgesMaterial = this._EdgesMaterial;
                    _AttachedGrid.SurfaceMaterial = this._SurfaceMaterial;
                    _AttachedGrid.Owner = this;
                }
            }
        }
        bool GraphicDisposed = false;
        bool Disposed = false;
        
        /// <summary>
        /// Disposes the gpu objects if needed and are not disposed before
        /// </summary>
        public virtual void GraphicDispose()
        {
            // Runs at most once per instance. The flag is set even when no graphics context is
            // current, so later calls do nothing.
            if(GraphicDisposed == false)
            {
                if(OpenTK.Graphics.GraphicsContext.CurrentContext != null)
                {
                    if (AttachedGrid != null)
                        AttachedGrid.GraphicDispose();
                }
                GraphicDisposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~Model()
        {
            Dispose(false);
        }

        protected void Dispose(bool disposing)
        {
            // Shared by Dispose and the finalizer, with the Disposed flag making repeated calls do
            // nothing. GPU cleanup happens only when OpenTK reports a current graphics context on
            // the calling thread.
            if(Disposed == false)
            {
                if (disposing)
                {
                }
                if (OpenTK.Graphics.GraphicsContext.CurrentContext != null)
                {
                    GraphicDispose();
                }
                Disposed = true;
            }
        }
        protected static string GetTabs(int number)
        {
            // Builds a string of number tab characters for XML indentation; 3 gives three tabs.
            // Zero returns an empty string at once, and a negative count throws from the
            // StringBuilder capacity argument.
            if (number == 0)
                return string.Empty;

            var builder = new StringBuilder(number);

            for (int i = 0; i < number; i++)
                builder.Append("\t");

            return builder.ToString();
        }
        public virtual string ToXml(short tabs = 0)
        {
            // The base form is a self-closing element named after the runtime type that carries
            // only the Guid. FromXElement matches upper-cased names against its own list, so a
            // type whose name is not on it, such as SpaceLineStrips (read as LINESTRIP), must
            // override this to be read back.
            string typeName = this.GetType().Name;
            return GetTabs(tabs) + "<" + typeName + " " + "Guid=\"" + this.Id.ToString() + "\"" +
                " " + "/>";
        }

        /// <summary>
        /// Second loading pass, meant for after all models exist. For each element with a Guid and
        /// an OwnedModels child, every listed model gets the element's model added as an owner.
        /// Elements without a Guid are skipped, and any listed Guid missing from the heap makes
        /// GetModel throw.
        /// </summary>
        public static void ProcessOwnedModels(IEnumerable<XElement> models)
        {
            foreach (var xeModel in models)
            {
                var thisGuid = xeModel.Attribute("Guid");
                if (thisGuid == null)
                    continue;

                Guid newUuid = new Guid(thisGuid.Value);
                var ownedModels = xeModel.Element("OwnedModels");
                if(ownedModels != null)
                {
                    var thisModel = GetModel(newUuid);
                    var ownedModelsIt = ownedModels.Elements();
                    foreach (XElement omxml in ownedModelsIt)
                    {
                        Guid owGuid = new Guid(omxml.Attribute("Guid").Value);
                        var wo = GetModel(owGuid);
                        wo.Owner = thisModel;
                    }
                }
            }
        }

        public static Model FromXElement(XElement pxml)
        {
            // Dispatches on the element name upper-cased with the invariant culture, so SpacePoint
            // and SPACEPOINT both match. Cases resolve referenced models by Guid from the heap, so
            // those models must be loaded first. Each new model registers itself under the stored
            // Guid, so loading an Id that is already present throws.
            string typeName = pxml.Name.LocalName.ToUpperInvariant();
            Guid id = new Guid(pxml.Attribute("Guid").Value);

            Model result = null;
            switch (typeName)
            {
                case "SPACEPOINT":

                    // Each coordinate is first tried with the invariant culture and
                    // NumberStyles.Any. Only if that fails is the text parsed again with the ar-EG
                    // culture, which throws FormatException if it fails too.
                    if (double.TryParse(pxml.Attribute("X1").Value, NumberStyles.Any, CultureInfo.InvariantCulture, out var x1) == false)
                    {
                        x1 = double.Parse(pxml.Attribute("X1").Value,new CultureInfo("ar-EG"));
                    }

                    if (double.TryParse(pxml.Attribute("X2").Value, NumberStyles.Any, CultureInfo.InvariantCulture, out var x2) == false)
                    {
                        x2 = double.Parse(pxml.Attribute("X2").Value, new CultureInfo("ar-EG"));
                    }

                    if (double.TryParse(pxml.Attribute("X3").Value, NumberStyles.Any, CultureInfo.InvariantCulture, out var x3) == false)
                    {
                        x3 = double.Parse(pxml.Attribute("X3").Value, new CultureInfo("ar-EG"));
                    }
                    result = new SpacePoint(id, GeneralVector.Cartesian(x1, x2, x3));
                    break;
                case "SPACELINE":
                    // Both endpoints must already be registered SpacePoints: a missing Guid throws
                    // from GetModel, and a model of another type fails the cast.
                    var fspguid = new Guid(pxml.Attribute("FirstSpacePoint").Value);
                    var lspguid = new Guid(pxml.Attribute("LastSpacePoint").Value);
                    result = new SpaceLine(id, (SpacePoint)GetModel(fspguid), (SpacePoint)GetModel(lspguid));
                    break;
                case "BEZIERCURVE":
                    // The four control points are read from Point_1 to Point_4 and passed to the
                    // curve constructor in that order.
                    var bezier1 = new Guid(pxml.Attribute("Point_1").Value);
                    var bezier2 = new Guid(pxml.Attribute("Point_2").Value);
                    var bezier3 = new Guid(pxml.Attribute("Point_3").Value);
                    var bezier4 = new Guid(pxml.Attribute("Point_4").Value);
                    result = new SpaceBezierCurve(id, (SpacePoint)GetModel(bezier1), (SpacePoint)GetModel(bezier2),(SpacePoint)GetModel(bezier3), (SpacePoint)GetModel(bezier4));
                    break;

                case "LINESTRIP":
                    var msspguid = new SpaceLineStrips(id);
                    // Points are added in document order, so the order of the Point elements is
                    // the order of the strip. IsPolygon is required, and MakePolygon runs only
                    // after all points are added.
                    var iter = pxml.Elements("Point").Select(p => new Guid(p.Attribute("Guid").Value));
                    foreach (var mp in iter)
                        msspguid.AddPoint((SpacePoint)GetModel(mp));
                    var ispl = bool.Parse(pxml.Attribute("IsPolygon").Value);
                    if (ispl)
                        msspguid.MakePolygon();
                    result = msspguid;
                    break;
                case "HYBRIDLINE":
                    // The file keeps only the points, so they are read back as one line strip.
                    var hybrid = new HybridLineCurveStrip(id);
                    foreach (var hp in pxml.Elements("Point"))
                        hybrid.AddPoint((SpacePoint)GetModel(new Guid(hp.Attribute("Guid").Value)));
                    if (bool.Parse(pxml.Attribute("IsPolygon").Value))
                        hybrid.MakePolygon();
                    result = hybrid;
                    break;
                case "CIRCLE":
                    var centerGuid = (SpacePoint)GetModel(new Guid(pxml.Attribute("Center").Value));
                    var segs = int.Parse(pxml.Attribute("Segments").Value);
                    var circlemodel = new SpaceCircle(id, centerGuid, segs);

                    var radiusGuid = (SpacePoint)GetModel(new Guid(pxml.Attribute("RadiusPoint").Value));
                    // The up vector is stored as "(x,y,z)". It is parsed with the invariant culture
                    // first, and the current culture is tried if that fails.
                    var upVector_str = pxml.Attribute("UpVector").Value.TrimStart('(').TrimEnd(')');
                    var upVector_val = upVector_str.Split(',');
                    if (double.TryParse(upVector_val[0], NumberStyles.Any, CultureInfo.InvariantCulture, out var upX) == false)
                        upX = double.Parse(upVector_val[0]);
                    if (double.TryParse(upVector_val[1], NumberStyles.Any, CultureInfo.InvariantCulture, out var upY) == false)
                        upY = double.Parse(upVector_val[1]);
                    if (double.TryParse(upVector_val[2], NumberStyles.Any, CultureInfo.InvariantCulture, out var upZ) == false)
                        upZ = double.Parse(upVector_val[2]);
                    GeneralVector upVec = GeneralVector.Cartesian(upX, upY, upZ);

                    circlemodel.RadiusPoint = radiusGuid;
                    // Without a ver attribute, the stored vector is a point on the axis and
                    // becomes a direction by subtracting the circle's Center; with ver, it is
                    // already a direction. For example, Center (1,0,0) and a stored (1,0,1)
                    // without ver give an UpVector of (0,0,1).
                    if (pxml.Attribute("ver") == null)
                        circlemodel.UpVector = upVec - circlemodel.Center;
                    else
                        circlemodel.UpVector = upVec;

                    // The plane is built from the NormalAxis, which depends on the UpVector just
                    // assigned, so this line must follow that assignment.
                    circlemodel.DrawingPlane = Geometry.Plane.FromNormalAndPoint(circlemodel.NormalAxis.Vector, circlemodel.Center);
                    result = circlemodel;
                    break;
                case "ARC":
                    var f1guid = (SpacePoint)GetModel(new Guid(pxml.Attribute("FirstPoint").Value));
                    var f2guid = (SpacePoint)GetModel(new Guid(pxml.Attribute("SecondPoint").Value));
                    var f3guid = (SpacePoint)GetModel(new Guid(pxml.Attribute("ThirdPoint").Value));
                    var arc = new SpaceArc(id, f1guid, f2guid, f3guid);
                    result = arc;
                    break;
                case "QUADCELL":
                    // All four boundary curves and all four corner points must already be
                    // registered, with the types these casts expect.
                    var bcguid1 = (SpaceBezierCurve)GetModel(new Guid(pxml.Attribute("BezierCurve_1").Value));
                    var bcguid2 = (SpaceBezierCurve)GetModel(new Guid(pxml.Attribute("BezierCurve_2").Value));
                    var bcguid3 = (SpaceBezierCurve)GetModel(new Guid(pxml.Attribute("BezierCurve_3").Value));
                    var bcguid4 = (SpaceBezierCurve)GetModel(new Guid(pxml.Attribute("BezierCurve_4").Value));

                    var pcguid1 = (SpacePoint)GetModel(new Guid(pxml.Attribute("Corner_1").Value));
                    var pcguid2 = (SpacePoint)GetModel(new Guid(pxml.Attribute("Corner_2").Value));
                    var pcguid3 = (SpacePoint)GetModel(new Guid(pxml.Attribute("Corner_3").Value));
                    var pcguid4 = (SpacePoint)GetModel(new Guid(pxml.Attribute("Corner_4").Value));

                    MorphedQuad mqu;
                        mqu = new FantasticMesh.Modeling.Meshing.MorphedQuad(id,
                        bcguid1, bcguid2, bcguid3, bcguid4,
                        pcguid1, pcguid2, pcguid3, pcguid4);

                        // Load the modifying factors
                        var mFactor = pxml.Attribute("MFactor");
                        var nFactor = pxml.Attribute("NFactor");
                        var mstretch = pxml.Attribute("DoubleStretchM");
                        var nstretch = pxml.Attribute("DoubleStretchN");
                        // Each optional attribute changes the quad's value only when present.
                        // Numbers are read with the invariant culture, so "0.5" reads as 0.5
                        // whatever the machine's culture.
                        if (mFactor != null)
                            mqu.MFactor = double.Parse(mFactor.Value, CultureInfo.InvariantCulture);
                        if (nFactor != null)
                            mqu.NFactor = double.Parse(nFactor.Value, CultureInfo.InvariantCulture);
                        if (mstretch != null)
                            mqu.M_DoubleStretching = bool.Parse(mstretch.Value);
                        if (nstretch != null)
                            mqu.N_DoubleStretching = bool.Parse(nstretch.Value);

                        var name = pxml.Attribute("Name");
                        if (name != null)
                            mqu.Name = name.Value;

                        // For the optional inner grid, its LineStrip children are first built by
                        // recursive FromXElement calls and their ownership links restored with
                        // ProcessOwnedModels. Only then is the grid made from them with the M and
                        // N counts and attached to the quad.
                        var elem = pxml.Element("QuadCell.InnerGrid");
                        if (elem != null)
                        {
                            var retlines = elem.Elements("LineStrip");
                            var spl = new List<SpaceLineStrips>();
                            foreach (var xe in retlines)
                                spl.Add((SpaceLineStrips)FromXElement(xe)); // Lines are read here

                            ProcessOwnedModels(retlines);

                            var elemgrid = new MorphedQuadGrid(new Guid(elem.Attribute("Guid").Value),
                                mqu, spl,
                                int.Parse(elem.Attribute("M").Value),
                                int.Parse(elem.Attribute("N").Value));
                            mqu.SetInternalGrid(elemgrid);

                        }

                        result = mqu;
                    break;
                case "QUADCELLGROUP":
                    var Cells = pxml.Elements("QuadCell");
                    var mqumul = new FantasticMesh.Modeling.Meshing.MorphedQuadGroup(new Guid(pxml.Attribute("Guid").Value));
                    mqumul.Center = GeneralVector.Parse(pxml.Attribute("Center").Value);
                    var upvec = GeneralVector.Parse(pxml.Attribute("UpVector").Value);
                    // Applies the same ver rule as CIRCLE: without ver, the stored up vector is a
                    // point, and the group's Center, parsed just above, is subtracted from it.
                    if (pxml.Attribute("ver") == null)
                        mqumul.UpVector = upvec - mqumul.Center;
                    else
                        mqumul.UpVector = upvec;

                    // Cells must already be registered MorphedQuad models, and they are added in
                    // document order.
                    foreach (var c in Cells)
                    {
                        var cid = new Guid(c.Attribute("Guid").Value);
                        mqumul.AddCell((MorphedQuad)GetModel(cid));
                    }
                    result = mqumul;
                    break;

                case "SOLIDMODEL":
                    // The first surface must implement I1DTopology or the cast throws. Every child
                    // element, whatever its name, is read as a modeling operation and handed to
                    // AddLazyOperations.
                    var surUuid = new Guid(pxml.Attribute("FirstSurface").Value);
                    var sur = GetModel(surUuid);
                    SolidModel sm = new SolidModel(id, (I1DTopology)sur);
                    var operEle = pxml.Elements();
                    var operations = operEle.Select(o => ModelingOperation.FromXml(o));
                    sm.AddLazyOperations(operations.ToArray());
                    result = sm;
                    break;
                case "GROUPEDSHAPES":
                    var groupedShapes = new GroupedShapes(id);
                    var modelsInGroup = pxml.Elements("Model");
                    foreach (var model in modelsInGroup)
                    {
                        // Uses the heap indexer directly, so an unknown Guid throws
                        // KeyNotFoundException.
                        groupedShapes.AddModel(_AllModels[Guid.Parse(model.Attribute("Guid").Value)]);
                    }
                    result = groupedShapes;
                    break;
                case "NATIVESOLIDMODEL":
                    // The element's whole text content is passed on as the binary string.
                    result = NativeSolidModel.FromBinaryString(id, pxml.Value);
                    break;
                default:
                    throw new ModelingException("Uknown model type [[ " + typeName + " ]]");
            }
            return result;
        }
        public static Model FromXml(string xml)
        {
            // Parses a complete document and reads only its root element. Ownership links are not
            // restored here; ProcessOwnedModels does that.
            var xDoc = XDocument.Parse(xml);
            var pRoot = xDoc.Root;
            return FromXElement(pRoot);
        }
        public event PropertyChangedEventHandler PropertyChanged;

        public void NotifyPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        internal void SenseMouse(Mouse3DArgs m3p)
        {


            // Enter handling fires only on the transition into the under-mouse state, so repeated
            // calls while the mouse stays over the model raise nothing new. The call then passes
            // down the SensedSubModel chain, so each model on the chain enters once.
            if (!UnderMouse)
            {
                UnderMouse = true;
                OnMouseEnter(m3p);
                if (MouseEntered != null)
                    this.MouseEntered(this, m3p);
            }

            if (SensedSubModel != null)
                SensedSubModel.SenseMouse(m3p);

        }
        internal void DoNotSenseMouse()
        {

            // Sub-models leave first, depth first, before this model. Then, only if the model was
            // under the mouse, SnappedPoint is cleared and MouseLeaved is raised with null event
            // data.
            if (SubModels != null)
            {
                foreach (var item in SubModels)
                    item.DoNotSenseMouse();
            }

            if (UnderMouse)
            {
                SnappedPoint = null;
                UnderMouse = false;
                OnMouseLeave();
                if (MouseLeaved != null)
                    this.MouseLeaved(this, null);
            }
        }

        public event EventHandler<Mouse3DArgs> MouseEntered;

        public event EventHandler MouseLeaved;

        /// <summary>
        /// The base writes a debug trace line with the type name, Name and Id; overrides replace
        /// it.
        /// </summary>
        public virtual void OnMouseEnter(Mouse3DArgs m3p)
        {
            Debug.Print("Mouse Entered [" + GetType().Name + ":" + this.Name + "] " + this.Id.ToString());
        }
        public virtual void OnMouseLeave()
        {
            Debug.Print("Mouse Leaved [" + GetType().Name + ":" + this.Name + "] " + this.Id.ToString());
        }

        /// <summary>
        /// Set by SnapPointOn from the sensed sub-model and cleared when the mouse leaves.
        /// </summary>
        [NonSerialized()]
        internal SpacePoint SnappedPoint = null;

        public virtual void RenderForColorPick()
        {
            this.OpenGLRender();
        }

        public virtual void DrawEditControls(bool selection = false)
        {
        }

        internal virtual void SnapPointOn(Mouse3DArgs m3p,bool tangent, bool start_end ,bool mid,bool grid, bool intersection)
        {
            // Base snapping delegates to the sensed sub-model and copies its result up. When that
            // sub-model finds nothing, the previous SnappedPoint is kept.
            if (SensedSubModel != null)
            {
                SensedSubModel.SnapPointOn(m3p,tangent,start_end,mid,grid, intersection);
                if(SensedSubModel.SnappedPoint != null)
                {
                    SnappedPoint = SensedSubModel.SnappedPoint;
                }
            }
        }

        internal void NotifyChangesToOwners(params Model[] excludeList)
        {
            // Owners in excludeList are matched by Id through Contains and skipped. Every other
            // direct owner gets OnSubModelChanged once.
            foreach (var owner in this.Owners)
                if (excludeList.Contains(owner) == false)
                    owner.OnSubModelChanged(this);
        }

        internal virtual void OnSubModelChanged(Model m)
        {
        }

        public bool Equals(Model other)
        {
            if (other == null)
                return false;
            else
            {
                if (other.Id.Equals(this.Id))
                    return true;
                else
                    return false;
            }
        }

        public override string ToString()
        {
            return Name;
        }

        #region Events
        public event EventHandler ProgressValueChanged;
        public event EventHandler ProgressMaximumChanged;
        public event EventHandler ProgressMessageChanged;

        public event EventHandler SubProgressValueChanged;
        public event EventHandler SubProgressMaximumChanged;
        public event EventHandler SubProgressMessageChanged;
        #endregion

        private int _ProgressMax = 100;
        private int _ProgressValue = 0;
        private string _ProgressMessage = string.Empty;
        private int _SubProgressMax = 100;
        private int _SubProgressValue = 0;
        private string _SubProgressMessage = string.Empty;

        [Browsable(false)]
        public int ProgressMax
        {
            get
            {
                return _ProgressMax;
            }
            set
            {
                // Each progress setter stores the value and raises its event with null event data
                // on every assignment, even when the value is unchanged. Values are not checked
                // against the maximum.
                _ProgressMax = value;
                if (ProgressMaximumChanged != null)
                    ProgressMaximumChanged(this, null);
            }
        }
        [Browsable(false)]
        public int ProgressValue
        {
            get
            {
                return _ProgressValue;
            }
            set
            {
                _ProgressValue = value;
                if (ProgressValueChanged != null)
                    ProgressValueChanged(this, null);
            }
        }

        [Browsable(false)]
        public string ProgressMessage
        {
            get { return _ProgressMessage; }
            set
            {
                _ProgressMessage = value;
                if (ProgressMessageChanged != null)
                    ProgressMessageChanged(this, null);
            }
        }
        [Browsable(false)]
        public int SubProgressMax
        {
            get
            {
                return _SubProgressMax;
            }
            set
            {
                _SubProgressMax = value;
                if (SubProgressMaximumChanged != null)
                    SubProgressMaximumChanged(this, null);
            }
        }
        [Browsable(false)]
        public int SubProgressValue
        {
            get
            {
                return _SubProgressValue;
            }
            set
            {
                _SubProgressValue = value;
                if (SubProgressValueChanged != null)
                    SubProgressValueChanged(this, null);
            }
        }

        [Browsable(false)]
        public string SubProgressMessage
        {
            get { return _SubProgressMessage; }
            set
            {
                _SubProgressMessage = value;
                if (SubProgressMessageChanged != null)
                    SubProgressMessageChanged(this, null);
            }
        }


        [Browsable(false)]
        public bool IsInProgress { get; set; }

        [Category("Grid Properties")]
        [Browsable(false)]
        public virtual long NodesCount
        {
            get
            {
                // Grid statistics come from an attached MorphedQuadGroup; any other grid, or none,
                // gives 0.
                if (this.AttachedGrid is FantasticMesh.Modeling.Meshing.MorphedQuadGroup)
                {
                    var model = this.AttachedGrid as FantasticMesh.Modeling.Meshing.MorphedQuadGroup;
                    return model.NodesCount;
                }
                else
                    return 0;
            }
        }

        [Category("Grid Properties")]
        [Browsable(false)]
        public virtual long FacesCount
        {
            get
            {
                // Reports the group's CellsCount, the same figure the CellsCount property returns.
                if (this.AttachedGrid is FantasticMesh.Modeling.Meshing.MorphedQuadGroup)
                {
                    var model = this.AttachedGrid as FantasticMesh.Modeling.Meshing.MorphedQuadGroup;
                    return model.CellsCount;
                }
                else
                    return 0;
            }
        }

        [Category("Grid Properties")]
        [Browsable(false)]
        public virtual long CellsCount
        {
            get
            {
                if (this.AttachedGrid is FantasticMesh.Modeling.Meshing.MorphedQuadGroup)
                {
                    var model = this.AttachedGrid as FantasticMesh.Modeling.Meshing.MorphedQuadGroup;
                    return model.CellsCount;
                }
                else
                    return 0;
            }
        }
        [Category("Grid Properties")]
        [Browsable(false)]
        public virtual double AverageAspectRatio
        {
            get
            {
                if (this.AttachedGrid is FantasticMesh.Modeling.Meshing.MorphedQuadGroup)
                {
                    var model = this.AttachedGrid as FantasticMesh.Modeling.Meshing.MorphedQuadGroup;
                    return model.AverageAspectRatio;
                }
                else
                    return 0;
            }
        }
        public virtual double AverageSkewness
        {
            get
            {
                if (this.AttachedGrid is FantasticMesh.Modeling.Meshing.MorphedQuadGroup)
                {
                    var model = this.AttachedGrid as FantasticMesh.Modeling.Meshing.MorphedQuadGroup;
                    return model.AverageSkewness;
                }
                else
                    return 0;
            }
        }


        /// <summary>
        /// Defunct
        /// </summary>
        /// <param name="mcolor"></param>
        /// <returns></returns>
        public Model GetSubModel(Byte4 mcolor)
        {
            // Searches direct sub-models only and returns the first whose selection color matches,
            // or null.
            if (SubModels == null) return null;

            return SubModels.FirstOrDefault(x => x.SelectionColorID.Equals(mcolor));
        }

        /// <summary>
        /// Recursively builds the SensedSubModel chain from CurrentModel down to the sub-model
        /// whose color matches. A direct match is recorded and ends the loop. Otherwise the search
        /// descends into that sub-model; if it comes back with a sensed child, the sub-model joins
        /// the chain, and if not, the link is set to null and the next sibling is tried. For A with
        /// [B, C] and C with [D], picking D's color links C to D, then A to C.
        /// </summary>
        private void SenseDeepInSubModels(Model CurrentModel,Byte4 mcolor)
        {
            if (CurrentModel.SubModels != null && CurrentModel.SubModels.Count > 0)
            {
                foreach (var submodel in CurrentModel.SubModels)
                {
                    if (submodel.SelectionColorID.Equals(mcolor))
                    {
                        CurrentModel.SensedSubModel = submodel;
                        break;
                    }
                    else
                        SenseDeepInSubModels(submodel, mcolor);

                    if (submodel.SensedSubModel != null)
                    {
                        CurrentModel.SensedSubModel = submodel;
                        break;
                    }
                    else
                        CurrentModel.SensedSubModel = null;
                }
            }
        }

        /// <summary>
        /// Rebuilds the chain and tells models that dropped out of it that the mouse has left. The
        /// old and new chains are compared position by position from the deepest end, and positions
        /// past the end of a chain count as null. For old [A, B, E] and new [A, C, D], E and then B
        /// get DoNotSenseMouse, while A stays.
        /// </summary>
        public virtual void SenseSubModel(Byte4 mcolor)
        {
            var old = this.SensedSubModels;
            SenseDeepInSubModels(this, mcolor);
            var refreshed = this.SensedSubModels;

            int max = old.Length;
            if (refreshed.Length > old.Length)
                max = refreshed.Length;

            for (int i = max-1; i >= 0; i--)
            {
                Model asso = i + 1 > old.Length ? null : old[i];
                Model bsso = i + 1 > refreshed.Length ? null : refreshed[i];

                // This is a reference comparison, so a different instance that has the same Id
                // still counts as changed.
                if(asso != bsso)
                    if (asso != null)
                        asso.DoNotSenseMouse();
            }
        }
        [Browsable(false)]
        public Model[] SensedSubModels
        {
            // The result always starts with this model and follows SensedSubModel links to the
            // deepest sensed model, so its length is at least one.
            get
            {
                List<Model> names = new List<Model>();
                names.Add( this );
                for (Model m = this; m.SensedSubModel != null; m = m.SensedSubModel)
                {
                    names.Add( m.SensedSubModel );
                }
                return names.ToArray();
            }
        }
        [Browsable(false)]
        public string SensedSubModelsNames
        {
            // Joins the names along the chain with arrows; for the chain A, C, D this gives
            // "A->C->D".
            get
            {
                string firststr = Name;
                for (Model m = this; m.SensedSubModel != null; m = m.SensedSubModel)
                {
                    firststr += "->" + m.SensedSubModel.Name;
                }
                return firststr;
            }
        }

        [Category("Behaviour")]
        public ModelTransformationType TransformationType
        {
            get { return _TransformationType; }
            set { _TransformationType = value; }
        }

        private ModelTransformationType _TransformationType = ModelTransformationType.Translation;
        /// <summary>
        /// Moves the model to a new location
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="z"></param>
        public void Translate(double x, double y, double z)
        {
            // Sets Center from absolute coordinates, then passes OnCenterChange the new center and
            // OldCenter before updating OldCenter, so overrides see the move as a from-to pair.
            // For example, with Center and OldCenter at (0,0,0), setting Cx = 5 calls
            // Translate(5,0,0) and then OnCenterChange((5,0,0), (0,0,0)). Change notifications for
            // Cx, Cy and Cz follow.
            this.Center = GeneralVector.Cartesian(x, y, z);
            this.OnCenterChange(this.Center, this.OldCenter);
            this.OldCenter = this.Center;
            this.AfterCenterChanged();
        }

        [Category("Location")]
        public double Cx
        {
            get
            {
                return Center.X;
            }
            set
            {
                // Each coordinate setter moves along one axis only and keeps the other two from
                // the current Center.
                Translate(value, Center.Y, Center.Z);
            }
        }
        [Category("Location")]
        public double Cy
        {
            get
            {
                return Center.Y;
            }
            set
            {
                Translate(Center.X, value, Center.Z);
            }
        }
        [Category("Location")]
        public double Cz
        {
            get
            {
                return Center.Z;
            }
            set
            {
                Translate(Center.X, Center.Y, value);
            }
        }



        public virtual void OnCenterChange(GeneralVector newCenter, GeneralVector oldCenter)
        {

        }

        public void AfterCenterChanged()
        {
            this.NotifyPropertyChanged("Cx");
            this.NotifyPropertyChanged("Cy");
            this.NotifyPropertyChanged("Cz");
        }

        public virtual bool CanUndo
        {
            get
            {
                return false;
            }
        }
        public virtual bool Undo()
        {
            return false;
        }

        public virtual bool CanDelete
        {
            get
            {
                // Only a model with no owners may be deleted.
                if (this.Owner == null)
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// Free-form property bag with case-insensitive ordinal keys, so "Color" and "color" name
        /// the same entry.
        /// </summary>
        private Dictionary<string, object> _Properties = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        public IDictionary<string , object> Properties { get { return _Properties; } }

        public T GetProperty<T>(string key)
        {
            // Performs an unboxing cast: a missing key throws KeyNotFoundException, and a stored
            // value of a different type throws InvalidCastException.
            return (T)_Properties[key];
        }

        public string Mark { get; set; }
    }
}
