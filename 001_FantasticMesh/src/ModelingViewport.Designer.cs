namespace FantasticMesh
{
    partial class ModelingViewport
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.MainGLControl = new OpenTK.GLControl();
            this.ModelContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.invertNormalToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.copyToNativeSolidModelToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem3 = new System.Windows.Forms.ToolStripSeparator();
            this.makeGridToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.quadraticCellsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.groupQuadraticCellsToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.deGroupQuadraticCellsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
            this.specifyXYMorphedQuadsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exportToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.paraViewvtkExportToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.proStardatExportToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exportStructuredGridToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem6 = new System.Windows.Forms.ToolStripSeparator();
            this.ModelDeleteToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem9 = new System.Windows.Forms.ToolStripSeparator();
            this.groupShapesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.unGroupToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem11 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripMenuItem7 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem8 = new System.Windows.Forms.ToolStripMenuItem();
            this.ViewportContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.orbitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.panToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem2 = new System.Windows.Forms.ToolStripSeparator();
            this.ResetCameraToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem5 = new System.Windows.Forms.ToolStripSeparator();
            this.testingMenuToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.mouseRayToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.ExportFileDialog = new System.Windows.Forms.SaveFileDialog();
            this.ViewportMouseToolTip = new System.Windows.Forms.ToolTip(this.components);
            this.ModelsToolTip = new System.Windows.Forms.ToolTip(this.components);
            this.ModelContextMenuStrip.SuspendLayout();
            this.ViewportContextMenuStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // MainGLControl
            // 
            this.MainGLControl.BackColor = System.Drawing.Color.DimGray;
            this.MainGLControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.MainGLControl.Location = new System.Drawing.Point(0, 0);
            this.MainGLControl.Margin = new System.Windows.Forms.Padding(4);
            this.MainGLControl.Name = "MainGLControl";
            this.MainGLControl.Size = new System.Drawing.Size(509, 357);
            this.MainGLControl.TabIndex = 2;
            this.MainGLControl.VSync = false;
            this.MainGLControl.Paint += new System.Windows.Forms.PaintEventHandler(this.MainGLControl_Paint);
            this.MainGLControl.KeyDown += new System.Windows.Forms.KeyEventHandler(this.MainGLControl_KeyDown);
            this.MainGLControl.KeyUp += new System.Windows.Forms.KeyEventHandler(this.MainGLControl_KeyUp);
            this.MainGLControl.MouseClick += new System.Windows.Forms.MouseEventHandler(this.MainGLControl_MouseClick);
            this.MainGLControl.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.MainGLControl_MouseDoubleClick);
            this.MainGLControl.MouseDown += new System.Windows.Forms.MouseEventHandler(this.MainGLControl_MouseDown);
            this.MainGLControl.MouseMove += new System.Windows.Forms.MouseEventHandler(this.MainGLControl_MouseMove);
            this.MainGLControl.MouseUp += new System.Windows.Forms.MouseEventHandler(this.MainGLControl_MouseUp);
            this.MainGLControl.Resize += new System.EventHandler(this.MainGLControl_Resize);
            // 
            // ModelContextMenuStrip
            // 
            this.ModelContextMenuStrip.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.ModelContextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.invertNormalToolStripMenuItem,
            this.copyToNativeSolidModelToolStripMenuItem,
            this.toolStripMenuItem3,
            this.makeGridToolStripMenuItem,
            this.quadraticCellsToolStripMenuItem,
            this.exportToolStripMenuItem,
            this.exportStructuredGridToolStripMenuItem,
            this.toolStripMenuItem6,
            this.ModelDeleteToolStripMenuItem,
            this.toolStripMenuItem9,
            this.groupShapesToolStripMenuItem,
            this.unGroupToolStripMenuItem,
            this.toolStripMenuItem11,
            this.toolStripMenuItem7});
            this.ModelContextMenuStrip.Name = "ModelContextMenuStrip";
            this.ModelContextMenuStrip.Size = new System.Drawing.Size(221, 248);
            // 
            // invertNormalToolStripMenuItem
            // 
            this.invertNormalToolStripMenuItem.Name = "invertNormalToolStripMenuItem";
            this.invertNormalToolStripMenuItem.Size = new System.Drawing.Size(220, 22);
            this.invertNormalToolStripMenuItem.Text = "Invert Normal";
            this.invertNormalToolStripMenuItem.Click += new System.EventHandler(this.invertNormalToolStripMenuItem_Click);
            // 
            // copyToNativeSolidModelToolStripMenuItem
            // 
            this.copyToNativeSolidModelToolStripMenuItem.Name = "copyToNativeSolidModelToolStripMenuItem";
            this.copyToNativeSolidModelToolStripMenuItem.Size = new System.Drawing.Size(220, 22);
            this.copyToNativeSolidModelToolStripMenuItem.Text = "Copy To Native Solid Model";
            this.copyToNativeSolidModelToolStripMenuItem.Click += new System.EventHandler(this.copyToNativeSolidModelToolStripMenuItem_Click);
            // 
            // toolStripMenuItem3
            // 
            this.toolStripMenuItem3.Name = "toolStripMenuItem3";
            this.toolStripMenuItem3.Size = new System.Drawing.Size(217, 6);
            // 
            // makeGridToolStripMenuItem
            // 
            this.makeGridToolStripMenuItem.Name = "makeGridToolStripMenuItem";
            this.makeGridToolStripMenuItem.Size = new System.Drawing.Size(220, 22);
            this.makeGridToolStripMenuItem.Text = "Make Grid ...";
            this.makeGridToolStripMenuItem.Click += new System.EventHandler(this.makeGridToolStripMenuItem_Click);
            // 
            // quadraticCellsToolStripMenuItem
            // 
            this.quadraticCellsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.groupQuadraticCellsToolStripMenuItem1,
            this.deGroupQuadraticCellsToolStripMenuItem,
            this.toolStripMenuItem1,
            this.specifyXYMorphedQuadsToolStripMenuItem});
            this.quadraticCellsToolStripMenuItem.Name = "quadraticCellsToolStripMenuItem";
            this.quadraticCellsToolStripMenuItem.Size = new System.Drawing.Size(220, 22);
            this.quadraticCellsToolStripMenuItem.Text = "Quadratic Regions";
            // 
            // groupQuadraticCellsToolStripMenuItem1
            // 
            this.groupQuadraticCellsToolStripMenuItem1.Name = "groupQuadraticCellsToolStripMenuItem1";
            this.groupQuadraticCellsToolStripMenuItem1.Size = new System.Drawing.Size(247, 22);
            this.groupQuadraticCellsToolStripMenuItem1.Text = "Group All Quadrilateral Shapes ...";
            this.groupQuadraticCellsToolStripMenuItem1.Click += new System.EventHandler(this.groupQuadraticCellsToolStripMenuItem1_Click);
            // 
            // deGroupQuadraticCellsToolStripMenuItem
            // 
            this.deGroupQuadraticCellsToolStripMenuItem.Name = "deGroupQuadraticCellsToolStripMenuItem";
            this.deGroupQuadraticCellsToolStripMenuItem.Size = new System.Drawing.Size(247, 22);
            this.deGroupQuadraticCellsToolStripMenuItem.Text = "Ungroup Quadrilateral Shapes";
            this.deGroupQuadraticCellsToolStripMenuItem.Click += new System.EventHandler(this.deGroupQuadraticCellsToolStripMenuItem_Click);
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            this.toolStripMenuItem1.Size = new System.Drawing.Size(244, 6);
            // 
            // specifyXYMorphedQuadsToolStripMenuItem
            // 
            this.specifyXYMorphedQuadsToolStripMenuItem.Name = "specifyXYMorphedQuadsToolStripMenuItem";
            this.specifyXYMorphedQuadsToolStripMenuItem.Size = new System.Drawing.Size(247, 22);
            this.specifyXYMorphedQuadsToolStripMenuItem.Text = "Specify XY Morphed Quads ...";
            this.specifyXYMorphedQuadsToolStripMenuItem.Click += new System.EventHandler(this.specifyXYMorphedQuadsToolStripMenuItem_Click);
            // 
            // exportToolStripMenuItem
            // 
            this.exportToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.paraViewvtkExportToolStripMenuItem,
            this.proStardatExportToolStripMenuItem});
            this.exportToolStripMenuItem.Name = "exportToolStripMenuItem";
            this.exportToolStripMenuItem.Size = new System.Drawing.Size(220, 22);
            this.exportToolStripMenuItem.Text = "Export Inner Grid";
            // 
            // paraViewvtkExportToolStripMenuItem
            // 
            this.paraViewvtkExportToolStripMenuItem.Name = "paraViewvtkExportToolStripMenuItem";
            this.paraViewvtkExportToolStripMenuItem.Size = new System.Drawing.Size(197, 22);
            this.paraViewvtkExportToolStripMenuItem.Text = "Paraview (vtk) Export ...";
            this.paraViewvtkExportToolStripMenuItem.Click += new System.EventHandler(this.paraViewvtkExportToolStripMenuItem_Click);
            // 
            // proStardatExportToolStripMenuItem
            // 
            this.proStardatExportToolStripMenuItem.Name = "proStardatExportToolStripMenuItem";
            this.proStardatExportToolStripMenuItem.Size = new System.Drawing.Size(197, 22);
            this.proStardatExportToolStripMenuItem.Text = "Prostar (dat) Export ...";
            this.proStardatExportToolStripMenuItem.Click += new System.EventHandler(this.proStardatExportToolStripMenuItem_Click);
            // 
            // exportStructuredGridToolStripMenuItem
            // 
            this.exportStructuredGridToolStripMenuItem.Name = "exportStructuredGridToolStripMenuItem";
            this.exportStructuredGridToolStripMenuItem.Size = new System.Drawing.Size(220, 22);
            this.exportStructuredGridToolStripMenuItem.Text = "Export Structured Grid ...";
            this.exportStructuredGridToolStripMenuItem.Click += new System.EventHandler(this.exportStructuredGridToolStripMenuItem_Click);
            // 
            // toolStripMenuItem6
            // 
            this.toolStripMenuItem6.Name = "toolStripMenuItem6";
            this.toolStripMenuItem6.Size = new System.Drawing.Size(217, 6);
            // 
            // ModelDeleteToolStripMenuItem
            // 
            this.ModelDeleteToolStripMenuItem.Name = "ModelDeleteToolStripMenuItem";
            this.ModelDeleteToolStripMenuItem.Size = new System.Drawing.Size(220, 22);
            this.ModelDeleteToolStripMenuItem.Text = "Undo or Delete";
            this.ModelDeleteToolStripMenuItem.Click += new System.EventHandler(this.ModelDeleteToolStripMenuItem_Click);
            // 
            // toolStripMenuItem9
            // 
            this.toolStripMenuItem9.Name = "toolStripMenuItem9";
            this.toolStripMenuItem9.Size = new System.Drawing.Size(217, 6);
            // 
            // groupShapesToolStripMenuItem
            // 
            this.groupShapesToolStripMenuItem.Name = "groupShapesToolStripMenuItem";
            this.groupShapesToolStripMenuItem.Size = new System.Drawing.Size(220, 22);
            this.groupShapesToolStripMenuItem.Text = "Group Shapes";
            this.groupShapesToolStripMenuItem.Click += new System.EventHandler(this.groupShapesToolStripMenuItem_Click);
            // 
            // unGroupToolStripMenuItem
            // 
            this.unGroupToolStripMenuItem.Name = "unGroupToolStripMenuItem";
            this.unGroupToolStripMenuItem.Size = new System.Drawing.Size(220, 22);
            this.unGroupToolStripMenuItem.Text = "UnGroup";
            this.unGroupToolStripMenuItem.Click += new System.EventHandler(this.unGroupToolStripMenuItem_Click);
            // 
            // toolStripMenuItem11
            // 
            this.toolStripMenuItem11.Name = "toolStripMenuItem11";
            this.toolStripMenuItem11.Size = new System.Drawing.Size(217, 6);
            // 
            // toolStripMenuItem7
            // 
            this.toolStripMenuItem7.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItem8});
            this.toolStripMenuItem7.Name = "toolStripMenuItem7";
            this.toolStripMenuItem7.Size = new System.Drawing.Size(220, 22);
            this.toolStripMenuItem7.Text = "Testing Menu";
            // 
            // toolStripMenuItem8
            // 
            this.toolStripMenuItem8.Name = "toolStripMenuItem8";
            this.toolStripMenuItem8.Size = new System.Drawing.Size(132, 22);
            this.toolStripMenuItem8.Text = "Mouse Ray";
            this.toolStripMenuItem8.Click += new System.EventHandler(this.mouseRayToolStripMenuItem_Click);
            // 
            // ViewportContextMenuStrip
            // 
            this.ViewportContextMenuStrip.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.ViewportContextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.orbitToolStripMenuItem,
            this.panToolStripMenuItem,
            this.toolStripMenuItem2,
            this.ResetCameraToolStripMenuItem,
            this.toolStripMenuItem5,
            this.testingMenuToolStripMenuItem});
            this.ViewportContextMenuStrip.Name = "ViewportContextMenuStrip";
            this.ViewportContextMenuStrip.Size = new System.Drawing.Size(147, 104);
            // 
            // orbitToolStripMenuItem
            // 
            this.orbitToolStripMenuItem.Checked = true;
            this.orbitToolStripMenuItem.CheckOnClick = true;
            this.orbitToolStripMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
            this.orbitToolStripMenuItem.Name = "orbitToolStripMenuItem";
            this.orbitToolStripMenuItem.Size = new System.Drawing.Size(146, 22);
            this.orbitToolStripMenuItem.Text = "Orbit";
            this.orbitToolStripMenuItem.Click += new System.EventHandler(this.orbitToolStripMenuItem_Click);
            // 
            // panToolStripMenuItem
            // 
            this.panToolStripMenuItem.CheckOnClick = true;
            this.panToolStripMenuItem.Name = "panToolStripMenuItem";
            this.panToolStripMenuItem.Size = new System.Drawing.Size(146, 22);
            this.panToolStripMenuItem.Text = "Pan";
            this.panToolStripMenuItem.Click += new System.EventHandler(this.panToolStripMenuItem_Click);
            // 
            // toolStripMenuItem2
            // 
            this.toolStripMenuItem2.Name = "toolStripMenuItem2";
            this.toolStripMenuItem2.Size = new System.Drawing.Size(143, 6);
            // 
            // ResetCameraToolStripMenuItem
            // 
            this.ResetCameraToolStripMenuItem.Name = "ResetCameraToolStripMenuItem";
            this.ResetCameraToolStripMenuItem.Size = new System.Drawing.Size(146, 22);
            this.ResetCameraToolStripMenuItem.Text = "Reset Camera";
            this.ResetCameraToolStripMenuItem.Click += new System.EventHandler(this.ResetCameraToolStripMenuItem_Click);
            // 
            // toolStripMenuItem5
            // 
            this.toolStripMenuItem5.Name = "toolStripMenuItem5";
            this.toolStripMenuItem5.Size = new System.Drawing.Size(143, 6);
            // 
            // testingMenuToolStripMenuItem
            // 
            this.testingMenuToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mouseRayToolStripMenuItem});
            this.testingMenuToolStripMenuItem.Name = "testingMenuToolStripMenuItem";
            this.testingMenuToolStripMenuItem.Size = new System.Drawing.Size(146, 22);
            this.testingMenuToolStripMenuItem.Text = "Testing Menu";
            // 
            // mouseRayToolStripMenuItem
            // 
            this.mouseRayToolStripMenuItem.Name = "mouseRayToolStripMenuItem";
            this.mouseRayToolStripMenuItem.Size = new System.Drawing.Size(132, 22);
            this.mouseRayToolStripMenuItem.Text = "Mouse Ray";
            this.mouseRayToolStripMenuItem.Click += new System.EventHandler(this.mouseRayToolStripMenuItem_Click);
            // 
            // ViewportMouseToolTip
            // 
            this.ViewportMouseToolTip.AutomaticDelay = 0;
            this.ViewportMouseToolTip.UseAnimation = false;
            this.ViewportMouseToolTip.UseFading = false;
            // 
            // ModelingViewport
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.MainGLControl);
            this.Name = "ModelingViewport";
            this.Size = new System.Drawing.Size(509, 357);
            this.Load += new System.EventHandler(this.ModelingViewport_Load);
            this.ModelContextMenuStrip.ResumeLayout(false);
            this.ViewportContextMenuStrip.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private OpenTK.GLControl MainGLControl;
        private System.Windows.Forms.ContextMenuStrip ModelContextMenuStrip;
        private System.Windows.Forms.ToolStripMenuItem ModelDeleteToolStripMenuItem;
        private System.Windows.Forms.ContextMenuStrip ViewportContextMenuStrip;
        private System.Windows.Forms.ToolStripMenuItem panToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem orbitToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem2;
        private System.Windows.Forms.ToolStripMenuItem ResetCameraToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem invertNormalToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem makeGridToolStripMenuItem;
        private System.Windows.Forms.SaveFileDialog ExportFileDialog;
        private System.Windows.Forms.ToolStripMenuItem quadraticCellsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem groupQuadraticCellsToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem deGroupQuadraticCellsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem exportToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem paraViewvtkExportToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem proStardatExportToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem6;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem3;
        private System.Windows.Forms.ToolTip ViewportMouseToolTip;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem5;
        private System.Windows.Forms.ToolStripMenuItem testingMenuToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem mouseRayToolStripMenuItem;
        private System.Windows.Forms.ToolTip ModelsToolTip;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem9;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem7;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem8;
        private System.Windows.Forms.ToolStripMenuItem groupShapesToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem unGroupToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem copyToNativeSolidModelToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem11;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem specifyXYMorphedQuadsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem exportStructuredGridToolStripMenuItem;
    }
}
