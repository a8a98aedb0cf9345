/*
 * Models a single point that can be drawn, picked, dragged and written to XML, and that keeps
 * references to the hexahedron and quadrilateral cells it belongs to. A MouseDown from the
 * viewport puts the point under mouse control. OnMouseMove then moves Center to the grid point
 * under the cursor and notifies the owners, and MouseUp ends the drag. The cell lists change only
 * through the In, Out, Transfer and Copy methods: In and Copy skip cells already listed, while
 * Transfer does not. Every draw method sets the GL point size back to 1 when it finishes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;

using Geometry;
using Geometry.CoordinateSystem.Base;

using OpenTK.Graphics.OpenGL;
using FantasticMesh.Modeling.Meshing.Elements;

namespace FantasticMesh.Modeling
{
    [Serializable]
    public class SpacePoint : Model
    {
        public int? ExportIndex;

        public int PointSize
        {
            get => _PointSize;
            set => _PointSize = value;
        }

        private int _PointSize = 4;

        private List<HexahedronCellElement> _InHexahedronCells = new(8);
        private List<QuadrilateralCellElement> _InQuadrilateralCells = new(8);

        private System.Drawing.Color _PointColor = System.Drawing.Color.Red;

        #region Constructors

        public SpacePoint(GeneralVector position)
        {
            Center = position;
            SurfaceMaterial = FantasticMesh.Materials.Ruby;
        }

        public SpacePoint(Guid id, GeneralVector position):
            base(id)
        {
            this.Center = position;

            SurfaceMaterial = FantasticMesh.Materials.Ruby;
        }

        #endregion

        #region Hexahedral Cell

        /// <summary>
        /// Viewport events other than MouseDown and MouseUp leave the drag state unchanged.
        /// </summary>
        internal override void ViewportSelected(ViewportEvents viewportEvent)
        {
            if (viewportEvent == ViewportEvents.MouseDown)
                UnderMouseControl = true;

            if (viewportEvent == ViewportEvents.MouseUp)
                UnderMouseControl = false;
        }

        public HexahedronCellElement[] GetInHexaCells()
        {
            return this._InHexahedronCells.ToArray();
        }

        /// <summary>
        /// Adding a cell that is already listed does nothing.
        /// </summary>
        public void InHexaCell(HexahedronCellElement hc)
        {
            if (!_InHexahedronCells.Contains(hc))
                _InHexahedronCells.Add(hc);
        }

        public void OutHexaCell(HexahedronCellElement hc)
        {
            if (_InHexahedronCells.Contains(hc))
                _InHexahedronCells.Remove(hc);
        }


        /// <summary>
        /// Moves every cell reference to targetPoint and empties this point's list. The cells are
        /// appended without checking what targetPoint already holds, so a cell both points share
        /// ends up listed twice there.
        /// </summary>
        public void TransferInHexaCellsTo(SpacePoint targetPoint)
        {
            targetPoint._InHexahedronCells.AddRange(_InHexahedronCells);
            this._InHexahedronCells.Clear();
        }


        /// <summary>
        /// Leaves this point's list unchanged and adds only the cells that target does not yet
        /// hold.
        /// </summary>
        public void CopyInHexaCells(SpacePoint target)
        {
            foreach (HexahedronCellElement i in _InHexahedronCells)
                if (!target._InHexahedronCells.Contains(i))
                    target._InHexahedronCells.Add(i);
        }

        public int InHexaCellsCount
        {
            get
            {
                return _InHexahedronCells.Count;
            }
        }

        #endregion

        /// <summary>
        /// Copies the quadrilateral memberships and then the hexahedron memberships, leaving this
        /// point's own lists unchanged.
        /// </summary>
        public void CopyInInformation(SpacePoint target)
        {
            this.CopyInQuadCells(target);
            this.CopyInHexaCells(target);
        }

        #region Quadrial Cell

        public QuadrilateralCellElement[] GetInQuadCells()
        {
            return this._InQuadrilateralCells.ToArray();
        }

        public void InQuadCell(QuadrilateralCellElement hc)
        {
            // A null cell and a cell already listed are both ignored.
            if (hc != null)
            {
                if (!_InQuadrilateralCells.Contains(hc))
                    _InQuadrilateralCells.Add(hc);
            }
        }

        public void OutQuadCell(QuadrilateralCellElement hc)
        {
            if (_InQuadrilateralCells.Contains(hc))
                _InQuadrilateralCells.Remove(hc);
        }


        /// <summary>
        /// Appends every quadrilateral cell to targetPoint without a duplicate check, then empties
        /// this point's list.
        /// </summary>
        public void TransferInQuadCellsTo(SpacePoint targetPoint)
        {
            targetPoint._InQuadrilateralCells.AddRange(_InQuadrilateralCells);
            this._InQuadrilateralCells.Clear();
        }


        public void CopyInQuadCells(SpacePoint target)
        {
            foreach (QuadrilateralCellElement i in this._InQuadrilateralCells)
                if (!target._InQuadrilateralCells.Contains(i))
                    target._InQuadrilateralCells.Add(i);

        }

        public int InQuadCellsCount
        {
            get
            {
                return _InQuadrilateralCells.Count;
            }
        }

        #endregion



        /// <summary>
        /// Returns true only while a drag is under way.
        /// </summary>
        public override bool OnMouseMove(Mouse3DArgs e)
        {
            if (this.UnderMouseControl)
            {
                this.Center = e.BaseGrid_Point;

                NotifyChangesToOwners();
                return true;
            }
            return false;
        }

        public static void RenderPoint(GeneralVector v, int pointSize)
        {
            GL.PointSize(pointSize);
            GL.Begin(PrimitiveType.Points);
            GL.Vertex3(v.X1, v.X2, v.X3);
            GL.End();
            GL.PointSize(1);
        }

        /// <summary>
        /// Draws the point at twice its visible size, so with the default size of 4 the pick target
        /// is 8 pixels wide.
        /// </summary>
        public override void RenderForColorPick()
        {
            GL.PointSize(PointSize * (3 - 1));
            GL.Begin(PrimitiveType.Points);
            GL.Vertex3(Center.X1, Center.X2, Center.X3);
            GL.End();
            GL.PointSize(1);
        }

        public override void OpenGLRender()
        {
            GL.PointSize(PointSize);
            GL.Begin(PrimitiveType.Points);
            GL.Vertex3(Center.X1, Center.X2, Center.X3);
            GL.End();
            GL.PointSize(1);
        }

        /// <summary>
        /// Only the position is copied; the cell lists, point size and colour start at their
        /// defaults.
        /// </summary>
        public SpacePoint Clone()
        {
            return new SpacePoint(Center.ClonePoint());
        }

        public override string ToString()
        {
            // Coordinates are shown with two decimals in the invariant culture, so 1.5 shows as
            // 1.50.
            return $"{this.Name}: ({Center.X1.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture)},{Center.X2.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture)},{Center.X3.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture)})";
        }

        [Browsable(false)]
        public Color PointColor
        {
            get => _PointColor;
            set => _PointColor = value;
        }

        internal void SnapRender()
        {
            SnapRender(this.PointColor);
        }
        internal void SnapRender(Color color)
        {
            // Smoothing is switched on and lighting and depth test off, so the snap marker is
            // drawn round, in its plain colour, over any geometry in front of it. Afterwards depth
            // test and lighting are switched on and smoothing off, whatever they were before.
            GL.Enable(EnableCap.PointSmooth);
            GL.Disable(EnableCap.Lighting);
            GL.Disable(EnableCap.DepthTest);

            GL.PointSize(6);
            GL.Color4(color);
            GL.Begin(PrimitiveType.Points);
            GL.Vertex3(Center.X1, Center.X2, Center.X3);
            GL.End();
            GL.PointSize(1);

            GL.Enable(EnableCap.DepthTest);
            GL.Enable(EnableCap.Lighting);
            GL.Disable(EnableCap.PointSmooth);
        }

        public override string ToXml(short tabs = 0)
        {
            // The invariant culture keeps '.' as the decimal separator in every locale. Unlike
            // ToString, the coordinates are written at full precision, and the coordinate system
            // is recorded by its type name.
            var XMLPoint = $"<{nameof(SpacePoint)} Guid=\"{this.Id.ToString()}\" X1=\"{Center.X1.ToString(System.Globalization.CultureInfo.InvariantCulture)}\" X2=\"{Center.X2.ToString(System.Globalization.CultureInfo.InvariantCulture)}\" X3=\"{Center.X3.ToString(System.Globalization.CultureInfo.InvariantCulture)}\" Coordinates=\"{Center.CoordinateSystem.GetType().Name}\"  />";

            return GetTabs(tabs) + XMLPoint;
        }
    }
}
