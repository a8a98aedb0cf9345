/*
 * Builds a meshed solid from a starting surface by applying a stack of extrude and revolve steps,
 * each of which yields a solid model and the surface at its far end. Each step reads the latest
 * confirmed surface and its attached quadrilateral grid, builds a hexahedral layer over it and
 * parks the new solid and surface in a pending list. ConfirmLastOperations moves them into the
 * sub-model list, so the next step builds on them only after confirmation. That list keeps the
 * base surface at index 0 followed by solid/surface pairs, and rendering, undo, grid combination
 * and timing all index into it. Center and UpVector track the current normal axis; they advance
 * after each step and are restored on undo, while the combined mesh and its snap points are cached
 * and dropped whenever a step is added or removed.
 */
using FantasticMesh.Modeling.Meshing.Elements;
using FantasticMesh.Modeling.Meshing;
using OpenTK.Graphics.OpenGL;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using SymbolicAlgebra;

namespace FantasticMesh.Modeling
{
    /// <summary>
    /// Sub-model layout for n confirmed steps is [S0, V1, S1, ..., Vn, Sn], where S are surfaces
    /// and V the solids between them; for example two steps give five entries, with solids at 1 and
    /// 3 and the current surface at 4.
    /// </summary>
    public class SolidModel : Model
    {

        #region Fields
        /// <summary>
        /// Confirmed sub-models in the layout above, exposed through SubModels and the indexer;
        /// rendering and undo read only this list.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<Model> _Models;
        /// <summary>
        /// Defaults to true, so the last surface is drawn and pickable unless this is turned off.
        /// </summary>
        private bool _TouchableGrid = true;
        #endregion

        #region Properties
        public override System.Collections.ObjectModel.ObservableCollection<Model> SubModels { get => _Models; }
        #endregion

        #region Functions

        /// <summary>
        /// Sets ownership before adding, so observers of the collection change already see this
        /// solid as the owner.
        /// </summary>
        private void AddModel(Model m)
        {
            m.Owner = this;

            _Models.Add(m);
        }
        #endregion

        #region New Confirmed Add Model
        /// <summary>
        /// Holds a step's solid and then its target surface until ConfirmLastOperations; until then
        /// they are neither rendered nor used as the base of a later step.
        /// </summary>
        private List<Model> UnConfirmedModels = new List<Model>();
        /// <summary>
        /// Number of confirmed sub-models that OpenGLRender walks; starts at 1 for the base surface
        /// and is resynced on confirm and on undo.
        /// </summary>
        private int SubModelsCount = 1;
        /// <summary>
        /// Steps in the order applied, newest on top; undo pops from here and ToXml writes them
        /// oldest first.
        /// </summary>
        public Stack<ModelingOperation> Operations;
        /// <summary>
        /// Appends pending models in the order they were queued, which keeps the solid-then-surface
        /// pairing of the layout; with nothing pending it only resyncs the count.
        /// </summary>
        public void ConfirmLastOperations()
        {
            foreach (var model in UnConfirmedModels)
                AddModel(model);
            UnConfirmedModels.Clear();

            SubModelsCount = _Models.Count;
        }
        #endregion
        #region Batch Operations and Confirmation
        public List<ModelingOperation> LazyOperations = new List<ModelingOperation>();
        #endregion

        #region Operation Time Measurments
        [Category("Performance")]
        public int LastOperationtTimeInMilliSeconds
        {
            get
            {
                // Second from the end is the solid of the most recent step, because the last model
                // is always its target surface; with only the base surface present the index is
                // negative and this throws. A step whose solid keeps no grid reads 0.
                return ((HexahedralGrid)_Models[_Models.Count - 2].AttachedGrid)?.CalculationTimeMilliSecond ?? 0;
            }
        }
        [Category("Performance")]
        public double LastOperationTimeInSeconds
        {
            get
            {
                // Divides by 1000.0 so the result keeps its fraction, e.g. 1500 ms reads 1.5
                // rather than 1.
                return LastOperationtTimeInMilliSeconds / 1000.0;
            }
        }
        #endregion

        #region Modeling Operations
        /// <summary>
        /// Builds the solid for one extrude step from the current last surface. The geometric model
        /// is built in every case; a mesh is added only when the surface carries a MorphedQuad,
        /// QuadrilateralGrid or MorphedQuadGroup grid, and any other grid type leaves the solid
        /// without one. It reads this.Center and NormalAxis as they stand before AddOperation
        /// advances them.
        /// </summary>
        private void ExtrudeOperation(ExtrudeOperation eo)
        {
            Model previous_model = _Models.Last();
            // The solid of the previous step; with only the base surface present the count is 1
            // and there is none.
            Model before_previous_model = null;
            if (_Models.Count > 2)
                before_previous_model = _Models[_Models.Count - 2];

            // The last sub-model must implement I1DTopology, otherwise this cast throws.
            I1DTopology top = (I1DTopology)previous_model;
            ExtrudedModel extrude_model = new ExtrudedModel(top, eo.Length, eo.TwistingAngle, eo.Segments);

            if (previous_model.AttachedGrid != null)
            {
                QuadrilateralGrid last_grid = null;
                if (previous_model.AttachedGrid is MorphedQuad)
                {
                    // Copies the inner grid's cells into a plain quadrilateral grid, which becomes
                    // the bottom face of the extrusion.
                    List<QuadrilateralCellElement> mq_grid = new List<QuadrilateralCellElement>(((MorphedQuad)previous_model.AttachedGrid).InnerGrid.GetQuadrilateralCells());
                    last_grid = new QuadrilateralGrid(mq_grid.ToArray());
                    ExtrudedMorphedQuadGoup emqg = new ExtrudedMorphedQuadGoup(last_grid, this.NormalAxis);
                    emqg.ProgressMaximumChanged += InnerModel_ProgressMaximumChanged;
                    emqg.ProgressValueChanged += InnerModel_ProgressValueChanged;
                    emqg.ProgressMessageChanged += InnerModel_ProgressMessageChanged;
                    // After the build, AboveCells holds the top layer, which becomes the new
                    // surface's grid so a later step can extrude from it; progress events are
                    // forwarded to this model through the handlers wired above.
                    emqg.Calculate(eo.Length, eo.Segments, eo.TwistingAngle, eo.ScalingFactor);
                    extrude_model.AttachedGrid = emqg;
                    ((Model)extrude_model.TargetSurface).AttachedGrid = emqg.AboveCells;
                }
                else if (previous_model.AttachedGrid is QuadrilateralGrid)
                {
                    // Same extrusion as the previous case, but the existing grid is used directly
                    // without copying its cells.
                    last_grid = (QuadrilateralGrid)previous_model.AttachedGrid;
                    ExtrudedMorphedQuadGoup emqg = new ExtrudedMorphedQuadGoup(last_grid, this.NormalAxis);
                    emqg.ProgressMaximumChanged += InnerModel_ProgressMaximumChanged;
                    emqg.ProgressValueChanged += InnerModel_ProgressValueChanged;
                    emqg.ProgressMessageChanged += InnerModel_ProgressMessageChanged;
                    emqg.Calculate(eo.Length, eo.Segments, eo.TwistingAngle, eo.ScalingFactor);
                    extrude_model.AttachedGrid = emqg;
                    ((Model)extrude_model.TargetSurface).AttachedGrid = emqg.AboveCells;
                }
                else if (previous_model.AttachedGrid is MorphedQuadGroup)
                {
                    // A morphed group may extrude only some of its cells: the listed indices when
                    // given, otherwise every cell not yet marked touched.
                    MorphedQuadGroup mqg = (MorphedQuadGroup)previous_model.AttachedGrid;
                    if (eo.MorphedShapesIndices != null)
                    {
                        last_grid = new QuadrilateralGrid(mqg.GetCellsFromIndices(eo.MorphedShapesIndices));
                    }
                    else
                    {
                        last_grid = new QuadrilateralGrid(mqg.GetUnTouchedGridCells());
                    }

                    // Works on a copy so the previous surface keeps its own grid and touched
                    // flags; the copy is placed at the solid's current center and axis, then
                    // moved, twisted and scaled to become the far surface.
                    var mqg_copy = (MorphedQuadGroup)mqg.Copy();
                    mqg_copy.Center = this.Center;
                    mqg_copy.UpVector = this.UpVector;
                    mqg_copy.MoveAlongNormal(eo.Length);
                    // A zero twist and a zero scaling factor skip their transforms, leaving the
                    // copy only translated.
                    if (!eo.TwistingAngle.IsZero)
                        mqg_copy.Twist(eo.TwistingAngle);
                    if (eo.ScalingFactor != 0)
                        mqg_copy.ScaledExtend(eo.ScalingFactor);

                    // Rebuilds the copy's cells after the transforms, before cells are read from
                    // it below.
                    mqg_copy.MakeGrid();

                    QuadrilateralGrid touching_grid;
                    ExtrudedMorphedQuadGoup extrudedGroup;

                    //Clear the cached cells in the previous layers
                    if (before_previous_model != null)
                    {
                        // The previous step's solid shares the cells this step now builds on, so
                        // its cached last layer is dropped.
                        var hg = before_previous_model.AttachedGrid as HexahedralGrid;
                        hg.ClearLastLayerCache();
                    }

                    ((Model)extrude_model.TargetSurface).AttachedGrid = mqg_copy;
                    // With given indices, those cells of the new surface are marked untouched and
                    // form the top face the solid joins to; without them, the untouched cell
                    // indices are written back into the operation, so it records which cells it
                    // covered.
                    if (eo.MorphedShapesIndices != null)
                    {
                        mqg_copy.UnTouchCellsFromIndices(eo.MorphedShapesIndices);
                        touching_grid = new QuadrilateralGrid(mqg_copy.GetCellsFromIndices(eo.MorphedShapesIndices));
                    }
                    else
                    {
                        eo.MorphedShapesIndices = mqg_copy.GetUnTouchedGridCellsIndices();
                        touching_grid = new QuadrilateralGrid(mqg_copy.GetUnTouchedGridCells());
                    }

                    // The touching grid is passed only when neither a profile nor an equation
                    // drives the shape; those two modes build without it.
                    if (eo.Profile != null || eo.Equation != null)
                    {
                        extrudedGroup = new ExtrudedMorphedQuadGoup(last_grid, this.NormalAxis);
                    }
                    else
                    {
                        extrudedGroup = new ExtrudedMorphedQuadGoup(last_grid, this.NormalAxis, touching_grid);
                    }
                    extrudedGroup.ProgressMaximumChanged += InnerModel_ProgressMaximumChanged;
                    extrudedGroup.ProgressValueChanged += InnerModel_ProgressValueChanged;
                    extrudedGroup.ProgressMessageChanged += InnerModel_ProgressMessageChanged;

                    // A profile takes precedence over an equation when both are set; only the
                    // length-based path uses twist, scaling and stretching.
                    if (eo.Profile != null)
                    {
                        extrudedGroup.ProfileCalculate(eo.Profile, eo.Segments, eo.TreatAsRadial);
                    }
                    else if (eo.Equation != null)
                    {
                        extrudedGroup.EquationCalculate(eo.Equation, eo.Segments);
                    }
                    else
                        extrudedGroup.Calculate(eo.Length, eo.Segments, eo.TwistingAngle, eo.ScalingFactor, eo.StretchingValue, eo.IsDoubleStretching);

                    extrude_model.AttachedGrid = extrudedGroup;
                }
            }
            // Queues the solid first, then the surface, so they land at odd and even indices once
            // confirmed.
            UnConfirmedModels.Add(extrude_model);
            UnConfirmedModels.Add((Model)extrude_model.TargetSurface);
        }
        /// <summary>
        /// Revolve counterpart of ExtrudeOperation: the geometry is revolved immediately, and
        /// meshes follow the same grid cases. For a MorphedQuad grid only the bottom cells are
        /// gathered and no mesh is attached; for a QuadrilateralGrid the top cells come from
        /// AboveCells.
        /// </summary>
        private void RevolveOperation(RevolveOperation ro)
        {
            Model previous_model = _Models.Last();
            Model before_previous_model = null;
            if (_Models.Count > 2)
                before_previous_model = _Models[_Models.Count - 2];

            I1DTopology top = (I1DTopology)previous_model;
            RevolvedModel revolve_model = new RevolvedModel(top, ro.RevolveAxis, ro.RadianAngle, ro.TwistingAngle, ro.Segments);
            revolve_model.ApplyRevolve();
            if (previous_model.AttachedGrid != null)
            {
                QuadrilateralGrid last_grid = null;
                if (previous_model.AttachedGrid is MorphedQuad)
                {
                    List<QuadrilateralCellElement> mq_grid = new List<QuadrilateralCellElement>(((MorphedQuad)previous_model.AttachedGrid).InnerGrid.GetQuadrilateralCells());
                    last_grid = new QuadrilateralGrid(mq_grid.ToArray());
                }
                else if (previous_model.AttachedGrid is QuadrilateralGrid)
                {
                    last_grid = (QuadrilateralGrid)previous_model.AttachedGrid;
                    RevolvedMorphedQuadGoup emqg = new RevolvedMorphedQuadGoup(last_grid, ro.RevolveAxis, this.NormalAxis);
                    emqg.ProgressMaximumChanged += InnerModel_ProgressMaximumChanged;
                    emqg.ProgressValueChanged += InnerModel_ProgressValueChanged;
                    emqg.ProgressMessageChanged += InnerModel_ProgressMessageChanged;
                    emqg.Calculate(ro.RadianAngle, ro.Segments);
                    revolve_model.AttachedGrid = emqg;
                    ((Model)revolve_model.TargetSurface).AttachedGrid = emqg.AboveCells;
                }
                else if (previous_model.AttachedGrid is MorphedQuadGroup)
                {
                    MorphedQuadGroup mqg = (MorphedQuadGroup)previous_model.AttachedGrid;
                    if (ro.MorphedShapesIndices != null)
                    {
                        last_grid = new QuadrilateralGrid(((MorphedQuadGroup)previous_model.AttachedGrid).GetCellsFromIndices(ro.MorphedShapesIndices));
                    }
                    else
                    {
                        last_grid = new QuadrilateralGrid(((MorphedQuadGroup)previous_model.AttachedGrid).GetUnTouchedGridCells());
                    }

                    var mqg_copy = (MorphedQuadGroup)mqg.Copy();
                    mqg_copy.Center = this.Center;
                    mqg_copy.UpVector = this.UpVector;
                    // The copy is rotated about the revolve axis by the full sweep to become the
                    // end surface, then twisted when the twist is nonzero.
                    mqg_copy.RotateAround(ro.RevolveAxis, ro.RadianAngle);
                    if (!ro.TwistingAngle.IsZero)
                        mqg_copy.Twist(ro.TwistingAngle);
                    // Scaling runs here for every factor, including zero.
                    mqg_copy.ScaledExtend(ro.ScalingFactor);
                    mqg_copy.MakeGrid();

                    QuadrilateralGrid touching_grid;
                    RevolvedMorphedQuadGoup revolvedGroup;

                    //Clear the cached cells in the previous layers
                    if (before_previous_model != null)
                    {
                        var hg = before_previous_model.AttachedGrid as HexahedralGrid;
                        hg.ClearLastLayerCache();
                    }

                    ((Model)revolve_model.TargetSurface).AttachedGrid = mqg_copy;
                    if (ro.MorphedShapesIndices != null)
                    {
                        mqg_copy.UnTouchCellsFromIndices(ro.MorphedShapesIndices);
                        touching_grid = new QuadrilateralGrid(mqg_copy.GetCellsFromIndices(ro.MorphedShapesIndices));
                    }
                    else
                    {
                        ro.MorphedShapesIndices = mqg_copy.GetUnTouchedGridCellsIndices();
                        touching_grid = new QuadrilateralGrid(mqg_copy.GetUnTouchedGridCells());
                    }

                    // The touching grid is passed in every revolve, since this path has no profile
                    // or equation mode.
                    revolvedGroup = new RevolvedMorphedQuadGoup(last_grid, ro.RevolveAxis, this.NormalAxis, touching_grid);
                    revolvedGroup.ProgressMaximumChanged += InnerModel_ProgressMaximumChanged;
                    revolvedGroup.ProgressValueChanged += InnerModel_ProgressValueChanged;
                    revolvedGroup.ProgressMessageChanged += InnerModel_ProgressMessageChanged;
                    revolvedGroup.Calculate(ro.RadianAngle, ro.Segments, ro.TwistingAngle, ro.ScalingFactor, ro.StretchingValue, ro.IsDoubleStretching);
                    // A sweep that rounds to a full turn is closed onto its start: 359.6 degrees
                    // rounds to 360 and loops, while 359.4 rounds to 359 and stays open.
                    if (Math.Round(ro.RadianAngle.Degrees) == 360)
                        revolvedGroup.MakeLoop();
                    revolve_model.AttachedGrid = revolvedGroup;
                }
            }
            UnConfirmedModels.Add(revolve_model);
            UnConfirmedModels.Add((Model)revolve_model.TargetSurface);
        }

        /// <summary>
        /// Realigns Center and UpVector to the last surface's normal axis and moves the center
        /// handle with them, discarding any manual moves of the handle.
        /// </summary>
        public void ResetNormalAxis()
        {
            Center = LastSurface.NormalAxis.FirstPoint;
            UpVector = LastSurface.NormalAxis.SecondPoint - Center;
            CenterPoint.Center = Center;
        }
        /// <summary>
        /// Applies one step and records it. An operation without an axis is given the current one,
        /// so undo can restore it; one with an axis first moves Center and UpVector onto it. The
        /// step's models stay pending until ConfirmLastOperations.
        /// </summary>
        public void AddOperation(ModelingOperation operation)
        {
            if (operation.NormalAxis == null)
            {
                operation.NormalAxis = this.NormalAxis;
            }
            else
            {
                this.Center = operation.NormalAxis.FirstPoint;
                this.UpVector = operation.NormalAxis.SecondPoint - Center;
            }

            // Pushed before the models are built, so Operations counts the step while its models
            // are still pending.
            Operations.Push(operation);

            IsInProgress = true;
            if (operation is ExtrudeOperation _)
            {
                ExtrudeOperation operation1 = (ExtrudeOperation)operation;
                ExtrudeOperation(operation1);
                // Moves the center to the far end of the extrusion along the current normal, where
                // the next step starts.
                Center += NormalAxis.Vector.Extend(operation1.Length);
                CenterPoint.Center = this.Center;
            }
            if (operation is RevolveOperation _)
            {
                RevolveOperation operation2 = (RevolveOperation)operation;
                RevolveOperation(operation2);
                // The normal axis is revolved along with the profile, so the next step starts on
                // the rotated end face.
                Axis new_normal = operation2.RevolveAxis.Revolve(NormalAxis, operation2.RadianAngle);
                Center = new_normal.FirstPoint;
                UpVector = new_normal.SecondPoint - Center;
                CenterPoint.Center = this.Center;
            }
            IsInProgress = false;
            // Dropping the combined grid and snap points forces them to be rebuilt from the
            // sub-models on next use.
            ClearCache();
            _EdgesPoints = null;
        }
        /// <summary>
        /// Runs the whole step on a thread-pool thread; the progress handlers then update this
        /// model from that thread.
        /// </summary>
        public async Task AddOperationAsync(ModelingOperation operation)
        {
            await Task.Run(() => AddOperation(operation));
        }
        /// <summary>
        /// Only appends; the steps are neither applied nor recorded in Operations.
        /// </summary>
        public void AddLazyOperations(ModelingOperation[] operations)
        {
            this.LazyOperations.AddRange(operations);
        }
        #region Shortcut Operations
        /// <summary>
        /// Defaults mean no twist, no scaling, a stretching value of 1 and single stretching.
        /// </summary>
        public async Task AddExtrudeOperationAsync(double length, int segments, double twistingAngle = 0, double scalingFactor = 0, double stretchingValue = 1, bool isDoubleStretching = false)
        {
            await Task.Run(() => AddExtrudeOperation(length, segments, twistingAngle, scalingFactor, stretchingValue, isDoubleStretching));
        }
        public async Task AddRevolveOperationAsync(Axis revolveAxis, double radianAngle, int segments, double twistingAngle = 0, double scalingFactor = 0, double stretchingValue = 1, bool isDoubleStretching = false)
        {
            // The argument order differs from this method's own signature, because
            // AddRevolveOperation takes twist and scale before segments.
            await Task.Run(() => AddRevolveOperation(revolveAxis, radianAngle, twistingAngle, scalingFactor, segments, stretchingValue, isDoubleStretching));
        }

        public void AddExtrudeOperation(double length, int segments, double twistingAngle = 0, double scalingFactor = 0, double stretchingValue = 1, bool isDoubleStretching = false)
        {
            ExtrudeOperation operation = new ExtrudeOperation(
                length,
                twistingAngle,
                scalingFactor,
                segments,
                stretchingValue,
                isDoubleStretching);
            this.AddOperation(operation);
        }

        /// <summary>
        /// Extrusion shaped by a profile; the radial flag is passed through to ProfileCalculate.
        /// </summary>
        public void AddProfileExtrudeOperation(I1DTopology profile, int segments, bool treatAsRadial)
        {
            ExtrudeOperation operation = new ExtrudeOperation(
                profile,
                segments,
                treatAsRadial);
            this.AddOperation(operation);
        }
        /// <summary>
        /// Extrusion shaped by a symbolic equation, handed to EquationCalculate with the given
        /// segment count.
        /// </summary>
        public void AddEquationExtrudeOperation(SymbolicVariable equ, int segments)
        {
            ExtrudeOperation operation = new ExtrudeOperation(
                equ,
                segments);
            this.AddOperation(operation);
        }
        public void AddRevolveOperation(Axis revolveAxis, double radianAngle, double twistingAngle, double scalingFactor, int segments, double stretchingValue = 1, bool isDoubleStretching = false)
        {
            RevolveOperation operation = new RevolveOperation(revolveAxis, radianAngle, twistingAngle, scalingFactor, segments, stretchingValue, isDoubleStretching);
            this.AddOperation(operation);
        }
        #endregion


        #endregion

        /// <summary>
        /// Cells of the current surface when its grid is a MorphedQuadGroup, the case in which
        /// later steps can pick cells by index; null for every other grid type.
        /// </summary>
        public ICollection<MorphedQuad> LastQuadrilateralMorphedShapesLayer
        {
            get
            {
                if (((Model)LastSurface).AttachedGrid is MorphedQuadGroup)
                    return ((MorphedQuadGroup)((Model)LastSurface).AttachedGrid).InnerCells;
                else
                    return null;
            }
        }
        /// <summary>
        /// Draws models in their selection colors so a picked pixel identifies a model. Surfaces
        /// met in the loop only set a color and draw nothing; solids are drawn, through their grid
        /// when they have one. The last surface is drawn afterwards only while TouchableGrid is on.
        /// </summary>
        public override void RenderForColorPick()
        {
            Model temp;
            foreach (Model model in SubModels)
            {
                if (!model.Hidden)
                {
                    GL.Color4(model.SelectionColorID.ToByteArray());
                    if (model is RevolvedModel || model is ExtrudedModel)
                    {
                        if (model.AttachedGrid != null)
                        {
                            model.AttachedGrid.RenderForColorPick();
                        }
                        else model.RenderForColorPick();
                    }
                }
            }
            temp = (Model)LastSurface;
            GL.Color4(temp.SelectionColorID.ToByteArray());
            if (this.TouchableGrid)
            {
                if (temp.AttachedGrid != null)
                {
                    temp.AttachedGrid.RenderForColorPick();
                }
                else temp.RenderForColorPick();
            }
        }

        #region Modeling
        /// <summary>
        /// Setting the representation passes it on to every sub-model; the null check skips that
        /// step while no collection exists.
        /// </summary>
        public override Representation Representation
        {
            get
            {
                return base.Representation;
            }
            set
            {
                base.Representation = value;
                if (SubModels != null)
                {
                    for (int i = 0; i < SubModels.Count; i++)
                    {
                        SubModels[i].Representation = value;
                    }
                }
            }
        }
        /// <summary>
        /// Draws an arbitrary set of models, each with its own representation, material and
        /// blending, and restores GL state after each one.
        /// </summary>
        public void RenderModels(IEnumerable<Model> omodels)
        {

            foreach (var model in omodels)
            {
                if (!model.Hidden)
                {
                    // Translucent models turn off depth writes so models behind them still draw;
                    // both settings are undone at the end of that model.
                    if (model.Blending)
                    {
                        GL.Enable(EnableCap.Blend);
                        GL.DepthMask(false);
                        GL.BlendFunc(BlendingFactorSrc.SrcAlpha, BlendingFactorDest.OneMinusSrcAlpha);
                    }
                    GL.PushAttrib(AttribMask.AllAttribBits);
                    if (model.Representation == Representation.Wireframe ||
                        model.Representation == Representation.SurfaceWithEdges)
                    {
                        GL.PolygonMode(MaterialFace.FrontAndBack, PolygonMode.Line);
                        model.ModelEdgesMaterial.ApplyMaterial(MaterialFace.Front);
                    }
                    else if (model.Representation == Representation.Points)
                    {
                        GL.PolygonMode(MaterialFace.FrontAndBack, PolygonMode.Point);
                        GL.PointSize(2);
                        model.ModelSurfaceMaterial.ApplyMaterial(MaterialFace.Front);
                    }
                    else
                    {
                        GL.PolygonMode(MaterialFace.FrontAndBack, PolygonMode.Fill);
                        model.ModelSurfaceMaterial.ApplyMaterial(MaterialFace.Front);
                    }

                    GL.PushMatrix();
                    // Surface-with-edges draws twice: a filled pass pushed back by polygon offset,
                    // then the line pass set above, so edges are not hidden by their own faces;
                    // the inner push and pop restore the state that preceded the fill.
                    if (model.Representation == Representation.SurfaceWithEdges)
                    {
                        GL.PolygonMode(MaterialFace.FrontAndBack, PolygonMode.Fill);
                        GL.PushAttrib(AttribMask.AllAttribBits);
                        GL.Enable(EnableCap.PolygonOffsetFill);
                        GL.PolygonOffset(1.0f, 1.0f);
                        model.ModelSurfaceMaterial.ApplyMaterial(MaterialFace.FrontAndBack);
                        if (model.AttachedGrid != null) model.AttachedGrid.OpenGLRender();
                        model.OpenGLRender();
                        GL.Disable(EnableCap.PolygonOffsetFill);
                        GL.PopAttrib();
                        GL.PolygonMode(MaterialFace.FrontAndBack, PolygonMode.Line);
                    }
                    if (model.AttachedGrid != null)
                    {
                        model.AttachedGrid.OpenGLRender();
                    }
                    if ((model is ExtrudedModel || model is RevolvedModel) && model.Representation == Representation.Surface)
                    {
                        model.OpenGLRender();
                    }
                    else
                    {
                        model.OpenGLRender();
                    }

                    // PopAttrib undoes this model's polygon mode and material state; polygon mode
                    // and point size are then also reset explicitly.
                    GL.PopAttrib();
                    GL.PopMatrix();
                    GL.PolygonMode(MaterialFace.FrontAndBack, PolygonMode.Fill);
                    GL.PointSize(1);
                    if (model.Blending)
                    {
                        GL.DepthMask(true);
                        GL.Disable(EnableCap.Blend);
                    }
                }
            }
        }

        /// <summary>
        /// Draws only the solids at odd indices below SubModelsCount, then the current surface
        /// while TouchableGrid is on; the base and intermediate surfaces are not drawn. With two
        /// steps, [S0, V1, S1, V2, S2] draws V1, V2 and then S2.
        /// </summary>
        public override void OpenGLRender()
        {
            for (int i = 1; i < SubModelsCount; i += 2)
            {
                Model d = SubModels[i];
                if (!d.Hidden)
                {

                    GL.PushAttrib(AttribMask.AllAttribBits);
                    // A solid's mesh is drawn in place of its geometric model when it has one.
                    if (d.AttachedGrid != null)
                    {
                        d.AttachedGrid.OpenGLRender(); ;
                    }
                    else
                    {
                        d.OpenGLRender();
                    }
                    GL.PopAttrib();
                }
            }
            Model temp = (Model)LastSurface;
            if (TouchableGrid)
            {
                if (temp.AttachedGrid != null)
                {
                    temp.AttachedGrid.OpenGLRender();
                }
                else temp.OpenGLRender();
            }

            // Marker for the point chosen by SnapPointOn.
            if (SnappedPoint != null)
            {
                SnappedPoint.SnapRender();
            }
        }
        [Description("Display the last grid in the solid model that can be touched")]
        public bool TouchableGrid { get => _TouchableGrid; set => _TouchableGrid = value; }

        /// <summary>
        /// Base surface at index 0; the cast throws if it is not an I1DTopology.
        /// </summary>
        public I1DTopology FirstSurface
        {
            get
            {
                return (I1DTopology)_Models.First();
            }
        }
        /// <summary>
        /// Latest confirmed surface; with no steps it is the base surface.
        /// </summary>
        public I1DTopology LastSurface
        {
            get
            {
                return (I1DTopology)_Models.Last();
            }
        }
        /// <summary>
        /// Returns false when the undone step was the last one left.
        /// </summary>
        public override bool Undo()
        {
            return RemoveLastOperation();
        }
        public override bool CanUndo
        {
            get
            {
                return Operations.Count > 0;
            }
        }
        /// <summary>
        /// Undoes the newest step: restores the axis recorded with it, then removes the last two
        /// sub-models, surface first and then solid. Pop throws InvalidOperationException on an
        /// empty stack, so CanUndo should be checked first. Returns whether any steps remain.
        /// </summary>
        public bool RemoveLastOperation()
        {
            ModelingOperation operation = Operations.Pop();
            this.Center = operation.NormalAxis.FirstPoint;
            this.UpVector = operation.NormalAxis.SecondPoint - Center;
            CenterPoint.Center = this.Center;

            _Models.Last().RemoveOwner(this);
            _Models.Last().GraphicDispose();
            _Models.Remove(_Models.Last());

            // Clears the solid's cell cache before the solid is removed.
            HexahedralGrid hg = (HexahedralGrid)_Models.Last().AttachedGrid;
            if (hg != null) hg.ClearCellsCache();

            _Models.Last().RemoveOwner(this);
            _Models.Last().GraphicDispose();
            _Models.Remove(_Models.Last());
            // Clears the cells cache of the solid that is now newest, whose last layer cache was
            // cleared when the removed step was built; with only the base surface left, the count
            // is 1 and there is no such solid.
            if (_Models.Count > 2)
            {
                ((HexahedralGrid)_Models[_Models.Count - 2].AttachedGrid)?.ClearCellsCache();
            }
            // Resyncs the render count to the confirmed list.
            SubModelsCount = _Models.Count;
            ClearCache();

            _EdgesPoints = null;

            if (Operations.Count == 0)
                return false;
            else
                return true;
        }

        /// <summary>
        /// Releases the graphics of all sub-models; the center handle is not among them.
        /// </summary>
        public override void GraphicDispose()
        {
            foreach (Model subModel in SubModels)
            {
                subModel.GraphicDispose();
            }
        }

        #region Share
        /// <summary>
        /// Index into the layout: 0 is the base surface, odd indices are solids and even indices
        /// surfaces.
        /// </summary>
        public Model this[int i]
        {
            get
            {
                return _Models[i];
            }
        }
        #endregion
        #endregion
        #region Constructors
        /// <summary>
        /// Starts with the given surface at index 0 and takes its center and up vector as the
        /// initial axis; the center handle is owned by this solid and serves as its edit control.
        /// </summary>
        public SolidModel(I1DTopology one_topology_model)
        {
            _Models = new System.Collections.ObjectModel.ObservableCollection<Model>();
            Operations = new Stack<ModelingOperation>();

            AddModel((Model)one_topology_model);
            SurfaceMaterial = Materials.Turquoise;
            Representation = Representation.SurfaceWithEdges;
            this.Center = ((Model)one_topology_model).Center;
            CenterPoint = new SpacePoint(Center);
            CenterPoint.Owner = this;
            CenterPoint.PointSize = 6;
            this.UpVector = ((Model)one_topology_model).UpVector;
        }
        /// <summary>
        /// Same setup, under the given id passed to the base constructor.
        /// </summary>
        public SolidModel(Guid id, I1DTopology one_topology_model)
            : base(id)
        {
            _Models = new System.Collections.ObjectModel.ObservableCollection<Model>();
            Operations = new Stack<ModelingOperation>();

            AddModel((Model)one_topology_model);
            SurfaceMaterial = Materials.Turquoise;
            Representation = Representation.SurfaceWithEdges;
            this.Center = ((Model)one_topology_model).Center;
            CenterPoint = new SpacePoint(Center);
            CenterPoint.Owner = this;
            CenterPoint.PointSize = 6;
            this.UpVector = ((Model)one_topology_model).UpVector;
        }
        #endregion

        /// <summary>
        /// The progress handlers copy the sender's progress into this model, so a grid build drives
        /// this model's progress display; the sender must be a Model or the cast throws.
        /// </summary>
        private void InnerModel_ProgressMessageChanged(object sender, EventArgs e)
        {
            this.ProgressMessage = ((Model)sender).ProgressMessage;
        }

        private void InnerModel_ProgressValueChanged(object sender, EventArgs e)
        {
            this.ProgressValue = ((Model)sender).ProgressValue;
        }

        private void InnerModel_ProgressMaximumChanged(object sender, EventArgs e)
        {
            this.ProgressMax = ((Model)sender).ProgressMax;
        }
        #region Grid
        /// <summary>
        /// Combined hexahedral mesh of all solids, built on demand by GetCompleteGrid and dropped
        /// by OnClearCache.
        /// </summary>
        HexahedralGrid CachedGrid = null;
        /// <summary>
        /// Clears the combined grid's cells cache before releasing it; a null field means nothing
        /// has been built since the last change.
        /// </summary>
        protected override void OnClearCache()
        {
            if (CachedGrid != null)
            {
                CachedGrid.ClearCellsCache();
                CachedGrid = null;
            }
        }
        public HexahedralGrid GetCompleteGrid()
        {
            if (CachedGrid == null)
            {
                List<HexahedralGrid> grids = new List<HexahedralGrid>();
                // Odd indices are the solids produced by each step; their attached grids are cast
                // to HexahedralGrid and combined in operation order. A step whose solid keeps no
                // grid adds no cells.
                for (int i = 1; i < _Models.Count; i += 2)
                {
                    Model d = _Models[i];
                    HexahedralGrid sm = (HexahedralGrid)d.AttachedGrid;
                    if (sm != null) grids.Add(sm);
                }
                CachedGrid = HexahedralGrid.CombineGrids(grids.ToArray());
                // The name is set once per build, so renaming this solid shows in the mesh only
                // after the next cache clear.
                CachedGrid.Name = this.Name + " Mesh";
            }
            return CachedGrid;
        }
        #endregion

        #region Xml
        #region Load And Save

        /// <summary>
        /// Writes only the base surface's id, the step count and each step's own XML, oldest first;
        /// the surface and meshes are not written. For pushes A, B, C the stack enumerates C, B, A,
        /// and Reverse restores A, B, C.
        /// </summary>
        public override string ToXml(short tabs = 0)
        {
            // Create the <SolidModel> element
            string solidModelXml = $"<SolidModel Guid=\"{this.Id.ToString()}\" FirstSurface=\"{this[0].Id.ToString()}\" " +
                                    $" OperationCount=\"{Operations.Count}\" ver=\"1\" " +
                                    $" >";

            StringBuilder xml = new StringBuilder();
            xml.AppendLine(GetTabs(tabs) + solidModelXml);

            foreach (ModelingOperation mo in Operations.Reverse())
            {
                xml.AppendLine(GetTabs(tabs + 1) + mo.Xml);
            }
            
            xml.Append(GetTabs(tabs) + "</SolidModel>");
            return xml.ToString();
        }


        #endregion
        #endregion

        #region Snapping
        /// <summary>
        /// Handle at Center and the only edit control; moving it moves Center.
        /// </summary>
        private SpacePoint CenterPoint;




        /// <summary>
        /// Visible points of the combined grid, built lazily by EdgesPoints and reset to null
        /// whenever a step is added or removed.
        /// </summary>
        private SpacePoint[] _EdgesPoints;
        [Browsable(false)]
        public SpacePoint[] EdgesPoints
        {
            get
            {
                if (_EdgesPoints == null)
                {
                    _EdgesPoints = GetCompleteGrid().GetVisiblePoints();
                }
                return _EdgesPoints;
            }
        }
        /// <summary>
        /// Handles only grid snapping. With the grid flag set and a sensed sub-model carrying a
        /// hexahedral grid, the snapped point becomes the visible grid point nearest the mouse's 3D
        /// point; other flags, or no points, leave SnappedPoint unchanged.
        /// </summary>
        internal override void SnapPointOn(Mouse3DArgs m3p, bool tangent, bool start_end, bool mid, bool grid, bool intersection)
        {
            if (grid)
            {
                if (SensedSubModel != null && SensedSubModel.AttachedGrid is HexahedralGrid)
                {
                    SpacePoint[] spacePoints = ((HexahedralGrid)SensedSubModel.AttachedGrid).GetVisiblePoints();
                    if (spacePoints.Length > 0)
                    {
                        // Distances are straight-line lengths from the mouse point; sorting
                        // ascending and taking the first gives the nearest, and the length check
                        // above keeps the sequence from being empty.
                        IEnumerable<PointDistance<SpacePoint, double>> query = from o in spacePoints
                                                                   select new PointDistance<SpacePoint, double>(o, (m3p.XYZ_Point - o.Center).Length);
                        SnappedPoint = (from x in query
                                        orderby x.length
                                        select x).FirstOrDefault().point;
                    }
                }
            }
        }
        #endregion

        #region Edit Controls
        /// <summary>
        /// The selection pass draws the handle in its pick color only; the normal pass also draws a
        /// line from Center along the normal axis vector extended by 10000, as an axis guide.
        /// </summary>
        public override void DrawEditControls(bool selection = false)
        {
            if (selection)
            {
                GL.Color4(CenterPoint.SelectionColorID.ToByteArray());
                CenterPoint.OpenGLRender();
            }
            else
            {
                Material.Black_Plastic.ApplyMaterial(MaterialFace.FrontAndBack);
                CenterPoint.OpenGLRender();
                Geometry.GeneralVector p = Center + NormalAxis.Vector.Extend(10000);
                GL.Begin(PrimitiveType.Lines);
                GL.Vertex3(Center.X, Center.Y, Center.Z);
                GL.Vertex3(p.X, p.Y, p.Z);
                GL.End();
            }
        }
        public override IEnumerable<Model> GetEditControlsEnumerator()
        {
            yield return CenterPoint;
        }

        /// <summary>
        /// Keeps Center in step with the handle when the handle is the changed sub-model; UpVector
        /// is left unchanged.
        /// </summary>
        internal override void OnSubModelChanged(Model m)
        {
            if (m.Equals((Model)CenterPoint))
            {
                Center = CenterPoint.Center;
            }
        }
        #endregion

        #region Export
        /// <summary>
        /// Exports the combined mesh's surface under this model's name, building the mesh first if
        /// it is not cached.
        /// </summary>
        public void StlSurfaceExport(string filename)
        {
            HexahedralGrid hex = GetCompleteGrid();
            hex.StlSurfaceExport(Name, filename);
        }
        #endregion
    }
}
