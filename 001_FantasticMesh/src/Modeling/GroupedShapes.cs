using Geometry;
using OpenTK.Graphics.OpenGL;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;

namespace FantasticMesh.Modeling
{
    /// <summary>
    /// A group of liínes, curves, programmed shapes, used for visual sensing and easy movement between shapes. This model does no have its own edit control points, expcept its centroidal main control point.
    /// Group can consist of <see cref="SpaceBezierCurve"/>, <see cref="SpaceLineStrips"/>, <see cref="SpaceArc"/>.
    /// </summary>
    public class GroupedShapes : Model,FantasticMesh.Modeling.IMovableBody
    {
        /// <summary>
        /// Central point of the group in 3D space, the only control point of <see cref="GroupedShapes"/> object.
        /// </summary>
        SpacePoint _Centroid;
        /// <summary>
        /// Set of joined shapes.
        /// </summary>
        System.Collections.ObjectModel.ObservableCollection<Model> _SubModels = new ObservableCollection<Model>();

        /// <summary>
        /// Default constructor
        /// </summary>
        public GroupedShapes()
        {
            _Centroid = new SpacePoint(GeneralVector.Zero)
            {
                Owner = this
            };
        }

        /// <summary>
        /// Default constructor with given Id
        /// </summary>
        /// <param name="id">Given Id</param>
        public GroupedShapes(Guid id)
            : base(id)
        {
            _Centroid = new SpacePoint(GeneralVector.Zero)
            {
                Owner = this
            };
        }

        /// <summary>
        /// Set of joined shapes, curves
        /// </summary>
        public override ObservableCollection<Model> SubModels
        {
            get
            {
                return _SubModels;
            }
        }

        /// <summary>
        /// Model renders itself on <see cref="Viewer3D"/> by OpenGL drawing in this method.
        /// </summary>
        public override void OpenGLRender()
        {
            // The wider line is not reset here, so it stays in effect for whatever is drawn after
            // the group.
            if (UnderMouse) GL.LineWidth(MouseLineWidth);
            foreach (Model model in SubModels) { if (!model.Hidden) model.OpenGLRender(); }

            // The snap marker is drawn after the sub models so it is not covered by them.
            if (SnappedPoint != null) SnappedPoint.SnapRender();
        }

        /// <summary>
        /// Renders edit controls to visualization display.
        /// </summary>
        /// <param name="selection">When true, the centroid and its normal line are not drawn.</param>
        public override void DrawEditControls(bool selection = false)
        {
            if (!selection)
            {
                Material.Red_Rubber.ApplyMaterial(MaterialFace.FrontAndBack);

                _Centroid.OpenGLRender();
                // The normal is drawn as a line 10000 units long from the centre, so it stays
                // visible at usual zoom levels.
                GeneralVector em = this.Center + (NormalAxis.Vector).Extend(10000d);

                GL.Begin(PrimitiveType.Lines);
                GL.Vertex3(Center.X, Center.Y, Center.Z);
                GL.Vertex3(em.X, em.Y, em.Z);
                GL.End();
            }
        }

        /// <summary>
        /// Gets <see cref="IEnumerator{SpacePoint}"/> of all edit controls that existing in this model.
        /// </summary>
        /// <returns>Returns <see cref="IEnumerator"/> of this model.</returns>
        public override IEnumerable<Model> GetEditControlsEnumerator()
        {
            List<Model> editControls = new List<Model>();

            // Edit controls of every sub model come first and the group centroid is added last.
            foreach (Model m in this.SubModels)
            {
                editControls.AddRange(m.GetEditControlsEnumerator());
            }

            editControls.Add(this._Centroid);
            return editControls.AsEnumerable<Model>();
        }


        /// <summary>
        /// Renders control items of this model to color pick buffer of <see cref="Viewer3D"/>.
        /// When an item clicked on, it's an item picked.
        /// </summary>
        public override void RenderForColorPick()
        {
            // Lines are drawn wider in the pick pass to make thin curves easier to hit, then reset
            // to 1.
            GL.LineWidth(6f);

            foreach (Model model in SubModels)
            {
                if (model.Hidden == false)
                {
                    // Each visible sub model is drawn in its own selection colour so a pick
                    // identifies the sub model under the mouse.
                    GL.Color4(model.SelectionColorID.ToByteArray());
                    model.RenderForColorPick();
                }
            }

            GL.LineWidth(1f);
        }

        /// <summary>
        /// Do something when a member model has changed.
        /// </summary>
        /// <param name="m">The model that is changed.</param>
        internal override void OnSubModelChanged(Model m)
        {
            base.OnSubModelChanged(m);
        }

        /// <summary>
        /// Recalculates geometrical centroid of this model.
        /// </summary>
        public void RefreshCenter()
        {
            GeneralVector c = GeneralVector.Zero;
            foreach (Model model in _SubModels) c = c + model.Center;
            // With no sub models Count is zero and the division gives NaN for every coordinate.
            // Example: centres (0,0,0) and (2,4,0) give (1,2,0).
            Center = c / (double)(_SubModels.Count);
            // The centroid edit point is kept in step with Center so it is drawn and picked at the
            // group centre.
            _Centroid.Center = Center;
        }

        /// <summary>
        /// Adds a new core Model to this model.
        /// </summary>
        /// <param name="m">Model to be added.</param>
        public void AddModel(Model m)
        {
            _SubModels.Add(m);
            // Owner is set after the add and the centre is refreshed last, so the centroid always
            // includes the new model.
            m.Owner = this;
            RefreshCenter();
        }

        /// <summary>
        /// Moves all items of Model along NormalAxis and points of this model belonging to other models.
        /// </summary>
        /// <param name="length">Length along normalAxis.</param>
        public void MoveAlongNormal(double length)
        {
            Dictionary<Guid, SpacePoint> movedEditPoints = new Dictionary<Guid, SpacePoint>();

            foreach (Model model in _SubModels)
            {
                if (model is SpaceBezierCurve)
                {
                    SpaceBezierCurve sbc = (SpaceBezierCurve)(model);

                    // Each shape moves along its own normal, not along the group
                    // normal, so shapes facing different ways move in different directions.
                    GeneralVector move_v = (sbc.NormalAxis.Vector).Extend(length);
                    sbc.UpVector += move_v;

                    foreach (SpacePoint p in sbc.ControlPoints)
                    {
                        // A control point shared by several sub models is moved once only; the Id
                        // set stops a shared point from being shifted twice.
                        if (movedEditPoints.ContainsKey(p.Id) == false)
                        {
                            p.Center += move_v;
                            movedEditPoints.Add(p.Id, p);
                        }
                    }
                    sbc.Center += move_v;
                    // As with the other shape kinds, the curve's centroid is set to its own
                    // centre.
                    sbc._Centroid.Center = sbc.Center;
                    // The curve cache is cleared after its points move so it is rebuilt from the
                    // new positions.
                    sbc.ClearCache();
                }

                if (model is SpaceLineStrips)
                {
                    SpaceLineStrips sbc = (SpaceLineStrips)(model);

                    GeneralVector move_v = (sbc.NormalAxis.Vector).Extend(length);

                    sbc.Center += move_v;
                    sbc._Centroid.Center = sbc.Center;
                    sbc.UpVector += move_v;

                    foreach (SpacePoint p in sbc.Points)
                    {
                        if (movedEditPoints.ContainsKey(p.Id) == false)
                        {
                            p.Center += move_v;
                            movedEditPoints.Add(p.Id, p);
                        }
                    }

                }


                if (model is SpaceArc)
                {
                    SpaceArc sbc = (SpaceArc)(model);

                    GeneralVector move_v = (sbc.NormalAxis.Vector).Extend(length);

                    sbc.Center += move_v;
                    sbc._Centroid.Center = sbc.Center;
                    sbc.UpVector += move_v;

                    foreach (SpacePoint p in sbc.ControlPoints)
                    {
                        if (movedEditPoints.ContainsKey(p.Id) == false)
                        {
                            p.Center += move_v;
                            movedEditPoints.Add(p.Id, p);
                        }
                    }

                }
            }

        }

        /// <summary>
        /// Revolves this group of shapes around the given axis along the given angle.
        /// </summary>
        /// <param name="axis">Axis to be revolved around.</param>
        /// <param name="angle">Revolution angle.</param>
        public void RotateAround(Axis axis, double angle)
        {
            Dictionary<Guid, SpacePoint> movedEditPoints = new Dictionary<Guid, SpacePoint>();

            foreach (Model model in _SubModels)
            {
                if (model is SpaceBezierCurve)
                {
                    SpaceBezierCurve sbc = (SpaceBezierCurve)(model);

                    // The up vector is revolved as a position with the same axis call as the
                    // points.
                    sbc.UpVector = axis.Revolve(sbc.UpVector, angle);

                    sbc.Center = axis.Revolve(sbc.Center, angle);


                    foreach (SpacePoint p in sbc.ControlPoints)
                    {
                        if (movedEditPoints.ContainsKey(p.Id) == false)
                        {
                            p.Center = axis.Revolve(p.Center, angle);
                            movedEditPoints.Add(p.Id, p);
                        }
                    }

                    // As in MoveAlongNormal, the curve centroid takes the curve's own centre.
                    sbc._Centroid.Center = sbc.Center;
                    sbc.ClearCache();
                }

                if (model is SpaceLineStrips)
                {
                    SpaceLineStrips sls = (SpaceLineStrips)(model);

                    sls.Center = axis.Revolve(sls.Center, angle);
                    sls.Centroid.Center = sls.Center;
                    sls.UpVector = axis.Revolve(sls.UpVector, angle);

                    foreach (SpacePoint p in sls.Points)
                    {
                        if (movedEditPoints.ContainsKey(p.Id) == false)
                        {
                            p.Center = axis.Revolve(p.Center, angle);
                            movedEditPoints.Add(p.Id, p);
                        }
                    }

                }


                if (model is SpaceArc)
                {
                    SpaceArc sa = (SpaceArc)(model);

                    sa.Center = axis.Revolve(sa.Center, angle);
                    sa._Centroid.Center = sa.Center;
                    sa.UpVector = axis.Revolve(sa.UpVector, angle);

                    foreach (SpacePoint p in sa.ControlPoints)
                    {
                        if (movedEditPoints.ContainsKey(p.Id) == false)
                        {
                            p.Center = axis.Revolve(p.Center, angle);
                            movedEditPoints.Add(p.Id, p);
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Rotates this group of shapes around its NormalAxis axis. Therefore, it twists normal axis.
        /// </summary>
        /// <param name="twistingAngle">Angle to be given by user.</param>
        public void Twist(double twistingAngle)
        {
            // Twisting is a rotation about the group's own normal axis; the shared point handling
            // of RotateAround applies.
            RotateAround(NormalAxis, twistingAngle);
        }

        /// <summary>
        /// Has no effect for a group of shapes.
        /// </summary>
        public void InvertNormal()
        {
        }

        /// <summary>
        /// Clones this group, copies each model individually. Then returns this group by using IMovableBody interface.
        /// </summary>
        /// <returns>Returns cloned group.</returns>
        public IMovableBody Copy()
        {
            List<Model> newModels = new List<Model>();

            for (int i = 0; i < _SubModels.Count; i++)
            {
                // Every sub model must implement IMovableBody, otherwise this cast throws; the
                // copies come back in the same order as _SubModels, so index i links an original
                // to its copy.
                newModels.Add((Model)((IMovableBody)_SubModels[i]).Copy());
            }
            /*Recovery of relations between edit points of new models*/
            for (int i = 0; i < _SubModels.Count; i++)
            {
                Model originalModel = _SubModels[i];
                Model newModel = newModels[i];

                SpacePoint[] originalEditPoints = originalModel.GetEditPoints();
                SpacePoint[] newEditPoints = newModel.GetEditPoints();

                for (int j = 0; j < originalEditPoints.Length; j++)
                {
                    SpacePoint originalEditP = originalEditPoints[j];
                    SpacePoint newEditP = newEditPoints[j];
                    foreach (Model originalOwner in originalEditP.Owners)
                    {
                        // Owners outside this group are left alone; the copy links only to shapes
                        // inside the new group.
                        if (((originalOwner != originalModel)) && _SubModels.Contains(originalOwner))
                        {
                            int index_of_owner = _SubModels.IndexOf(originalOwner);
                            Model newOwner = newModels[index_of_owner];
                            // The owner's control point index locates the same point in its copy,
                            // which relies on GetEditPoints returning points in control point
                            // order.
                            int controlIndex = originalOwner.ControlPointIndex(originalEditP);
                            if (controlIndex > -1)
                            {
                                SpacePoint newEditPointOfOwner = newOwner.GetEditPoints()[controlIndex];
                                // Skipped when the copy already holds this very point, so a point
                                // is not replaced by itself on a later pass.
                                if (!newEditPointOfOwner.Equals(newEditP))
                                {
                                    newOwner.ReplaceControlPoint(newEditPointOfOwner, newEditP);
                                }
                            }
                            else
                            {
                                // A point owned by another sub model but not among its control
                                // points only has its owner reattached to the copy.
                                newEditP.Owner = newOwner;
                            }
                        }
                    }

                }
            }

            GroupedShapes gs = new GroupedShapes();

            // AddModel sets the owner and recalculates the centre, so the new group's centroid
            // follows from the copied shapes.
            foreach (Model m in newModels) gs.AddModel(m);

            return gs;
        }

        /// <summary>
        /// Snaps to the start or end point of the last sensed sub model.
        /// </summary>
        /// <param name="m3p">Mouse position in 3D space.</param>
        /// <param name="tangent">Not used.</param>
        /// <param name="start_end">Snap to start or end points.</param>
        /// <param name="mid">Not used.</param>
        /// <param name="grid">Not used.</param>
        /// <param name="intersection">Not used.</param>
        internal override void SnapPointOn(Mouse3DArgs m3p, bool tangent, bool start_end, bool mid, bool grid, bool intersection)
        {
            if (start_end)
            {
                // The last sensed sub model is used; if none has been sensed the list holds only
                // this group and nothing is snapped.
                Model sensedModel = this.SensedSubModels.LastOrDefault<Model>();
                if (sensedModel == this) return;
                sensedModel.SnapPointOn(m3p, false, true, false, false, false);
                // The group shows the same snapped point as the sensed sub model.
                SnappedPoint = sensedModel.SnappedPoint;
            }
        }

        /// <summary>
        /// Returns the general directory tree of its submodels.
        /// </summary>
        /// <param name="tabs">Indentation level.</param>
        /// <returns>General directory tree of its submodels.</returns>
        public override string ToXml(short tabs = 0)
        {
            // Sub models are written only as Guid references; their own data is not included in
            // this element.
            string thisModelStart = string.Format("<GroupedShapes Guid=\"{0}\" >", this.Id.ToString());

            StringBuilder sb = new StringBuilder();

            sb.AppendLine(Model.GetTabs(tabs) + thisModelStart);

            for (int i = 0; i < _SubModels.Count; i++)
            {
                string liner = string.Format("<Model Guid=\"{0}\" />", _SubModels[i].Id.ToString());
                // Each reference is indented one level deeper than the group element.
                sb.AppendLine(Model.GetTabs(tabs +1 ) + liner);
            }

            sb.AppendLine(Model.GetTabs(tabs) + "</GroupedShapes>");

            return sb.ToString();
        }
    }
}
