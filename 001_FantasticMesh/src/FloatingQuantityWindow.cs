/*
 * Borderless, topmost, slightly transparent form filled by one centered text box; QuantityText
 * reads and writes that box's text.
 */
using System;
using System.Drawing;
using System.Windows.Forms;



namespace FantasticMesh {
	public class FloatingQuantityWindow : Form {
		public Point Offset { get; set; }

		public String QuantityText {
			get { return QuantityTextBox.Text; }
			set { QuantityTextBox.Text = value; }
		}
		public TextBox QuantityTextBox;
		
		internal FloatingQuantityWindow() {
			InitializeComponent();
		}

		private void InitializeComponent() {
			this.QuantityTextBox = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// QuantityTextBox
			// 
			this.QuantityTextBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.QuantityTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.QuantityTextBox.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.QuantityTextBox.HideSelection = false;
			this.QuantityTextBox.Location = new System.Drawing.Point(0, 0);
			this.QuantityTextBox.MaxLength = 256;
			this.QuantityTextBox.Name = "QuantityTextBox";
			this.QuantityTextBox.Size = new System.Drawing.Size(182, 23);
			this.QuantityTextBox.TabIndex = 0;
			this.QuantityTextBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			// 
			// FloatingQuantityWindow
			// 
			this.ClientSize = new System.Drawing.Size(182, 25);
			this.Controls.Add(this.QuantityTextBox);
			this.DoubleBuffered = true;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FloatingQuantityWindow";
			this.Opacity = 0.9;
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.TopMost = true;
			this.ResumeLayout(false);
			this.PerformLayout();

		}
	}
}
