namespace FantasticMesh.UI
{
    partial class GroupingCellsOptions
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.OKButton = new System.Windows.Forms.Button();
            this.La2Button = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.ModelsDropDownList = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.MPQCheckedListBox = new System.Windows.Forms.CheckedListBox();
            this.QuadrilateralGridCheckBox = new System.Windows.Forms.CheckBox();
            this.button1 = new System.Windows.Forms.Button();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // OKButton
            // 
            this.OKButton.Location = new System.Drawing.Point(433, 159);
            this.OKButton.Name = "OKButton";
            this.OKButton.Size = new System.Drawing.Size(94, 24);
            this.OKButton.TabIndex = 0;
            this.OKButton.Text = "OK";
            this.OKButton.UseVisualStyleBackColor = true;
            this.OKButton.Click += new System.EventHandler(this.OKButton_Click);
            // 
            // La2Button
            // 
            this.La2Button.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.La2Button.Location = new System.Drawing.Point(433, 187);
            this.La2Button.Name = "La2Button";
            this.La2Button.Size = new System.Drawing.Size(94, 24);
            this.La2Button.TabIndex = 1;
            this.La2Button.Text = "Cancel";
            this.La2Button.UseVisualStyleBackColor = true;
            this.La2Button.Click += new System.EventHandler(this.La2Button_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(268, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(212, 13);
            this.label1.TabIndex = 2;
            this.label1.Text = "Available Topologies with no attached grids";
            // 
            // ModelsDropDownList
            // 
            this.ModelsDropDownList.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.ModelsDropDownList.FormattingEnabled = true;
            this.ModelsDropDownList.Location = new System.Drawing.Point(271, 30);
            this.ModelsDropDownList.Name = "ModelsDropDownList";
            this.ModelsDropDownList.Size = new System.Drawing.Size(256, 21);
            this.ModelsDropDownList.TabIndex = 3;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(13, 9);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(140, 13);
            this.label2.TabIndex = 4;
            this.label2.Text = "Discovered Morphed Quads";
            // 
            // MPQCheckedListBox
            // 
            this.MPQCheckedListBox.CheckOnClick = true;
            this.MPQCheckedListBox.FormattingEnabled = true;
            this.MPQCheckedListBox.Location = new System.Drawing.Point(13, 30);
            this.MPQCheckedListBox.Name = "MPQCheckedListBox";
            this.MPQCheckedListBox.Size = new System.Drawing.Size(234, 169);
            this.MPQCheckedListBox.TabIndex = 5;
            this.MPQCheckedListBox.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.MPQCheckedListBox_ItemCheck);
            // 
            // QuadrilateralGridCheckBox
            // 
            this.QuadrilateralGridCheckBox.AutoSize = true;
            this.QuadrilateralGridCheckBox.Location = new System.Drawing.Point(271, 56);
            this.QuadrilateralGridCheckBox.Name = "QuadrilateralGridCheckBox";
            this.QuadrilateralGridCheckBox.Size = new System.Drawing.Size(178, 17);
            this.QuadrilateralGridCheckBox.TabIndex = 6;
            this.QuadrilateralGridCheckBox.Text = "Group As Quadrilateral Elements";
            this.QuadrilateralGridCheckBox.UseVisualStyleBackColor = true;
            // 
            // button1
            // 
            this.button1.Image = global::FantasticMesh.Properties.Resources.cursor;
            this.button1.Location = new System.Drawing.Point(274, 78);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(253, 38);
            this.button1.TabIndex = 7;
            this.button1.Text = "Select Extra Cells";
            this.button1.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(271, 124);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(120, 13);
            this.label3.TabIndex = 8;
            this.label3.Text = "Selected Cells Number: ";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(406, 124);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(35, 13);
            this.label4.TabIndex = 9;
            this.label4.Text = "label4";
            // 
            // GroupingCellsOptions
            // 
            this.AcceptButton = this.OKButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.La2Button;
            this.ClientSize = new System.Drawing.Size(544, 221);
            this.ControlBox = false;
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.QuadrilateralGridCheckBox);
            this.Controls.Add(this.MPQCheckedListBox);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.ModelsDropDownList);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.La2Button);
            this.Controls.Add(this.OKButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "GroupingCellsOptions";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Grouping Cells";
            this.TopMost = true;
            this.Load += new System.EventHandler(this.GroupingCellsOptions_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button OKButton;
        private System.Windows.Forms.Button La2Button;
        private System.Windows.Forms.Label label1;
        public System.Windows.Forms.ComboBox ModelsDropDownList;
        private System.Windows.Forms.Label label2;
        public System.Windows.Forms.CheckedListBox MPQCheckedListBox;
        public System.Windows.Forms.CheckBox QuadrilateralGridCheckBox;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label4;
    }
}
