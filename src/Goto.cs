namespace HeightmapEditor
{
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;

	/// <summary>
	/// Asks for a map cell to move the camera to.
	/// </summary>
	public class Goto : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label_x;
		private System.Windows.Forms.TextBox textbox_x;
		private System.Windows.Forms.Label label_y;
		private System.Windows.Forms.TextBox textbox_y;
		private System.Windows.Forms.Button button_ok;
		private System.Windows.Forms.Button button_cancel;
		private StringValueParser parser = new StringValueParser();
		private int width;
		private int height;

		public int selected_x;
		public int selected_y;

		// Required designer variable.
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// x and y are the camera's cell, which the caller has already divided by scale_factor,
		/// so editor and scale_factor are not needed here.
		/// </summary>
		public Goto(HeightmapEditor editor, float scale_factor, int x, int y, int width, int height)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			this.width = width;
			this.height = height;
			// Kept as the fallback when a field holds unparseable text.
			selected_x = x;
			selected_y = y;
			textbox_x.Text = parser.WriteValue(x);
			textbox_y.Text = parser.WriteValue(y);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}


		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.label_x = new System.Windows.Forms.Label();
			this.textbox_x = new System.Windows.Forms.TextBox();
			this.label_y = new System.Windows.Forms.Label();
			this.textbox_y = new System.Windows.Forms.TextBox();
			this.button_ok = new System.Windows.Forms.Button();
			this.button_cancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label_x
			// 
			this.label_x.Location = new System.Drawing.Point(8, 8);
			this.label_x.Name = "label_x";
			this.label_x.Size = new System.Drawing.Size(24, 20);
			this.label_x.TabIndex = 4;
			this.label_x.Text = "X:";
			this.label_x.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// textbox_x
			// 
			this.textbox_x.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.textbox_x.Location = new System.Drawing.Point(32, 8);
			this.textbox_x.Name = "textbox_x";
			this.textbox_x.Size = new System.Drawing.Size(48, 20);
			this.textbox_x.TabIndex = 0;
			this.textbox_x.Text = "0";
			// 
			// label_y
			// 
			this.label_y.Location = new System.Drawing.Point(88, 8);
			this.label_y.Name = "label_y";
			this.label_y.Size = new System.Drawing.Size(24, 20);
			this.label_y.TabIndex = 5;
			this.label_y.Text = "Y:";
			this.label_y.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// textbox_y
			// 
			this.textbox_y.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.textbox_y.Location = new System.Drawing.Point(112, 8);
			this.textbox_y.Name = "textbox_y";
			this.textbox_y.Size = new System.Drawing.Size(48, 20);
			this.textbox_y.TabIndex = 1;
			this.textbox_y.Text = "0";
			// 
			// button_ok
			// 
			this.button_ok.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.button_ok.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.button_ok.Location = new System.Drawing.Point(28, 40);
			this.button_ok.Name = "button_ok";
			this.button_ok.Size = new System.Drawing.Size(60, 20);
			this.button_ok.TabIndex = 2;
			this.button_ok.Text = "OK";
			this.button_ok.Click += new System.EventHandler(this.button_ok_Click);
			// 
			// button_cancel
			// 
			this.button_cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.button_cancel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.button_cancel.Location = new System.Drawing.Point(92, 40);
			this.button_cancel.Name = "button_cancel";
			this.button_cancel.Size = new System.Drawing.Size(60, 20);
			this.button_cancel.TabIndex = 3;
			this.button_cancel.Text = "Cancel";
			// 
			// Goto
			// 
			this.AcceptButton = this.button_ok;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.button_cancel;
			this.ClientSize = new System.Drawing.Size(170, 68);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.button_cancel,
																		  this.button_ok,
																		  this.textbox_y,
																		  this.label_y,
																		  this.textbox_x,
																		  this.label_x});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "Goto";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Go To Coordinates";
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Reads both fields, keeping the camera's cell for text that won't parse, and clamps them
		/// to the map.
		/// </summary>
		private void button_ok_Click(object sender, System.EventArgs e)
		{
			selected_x = Math.Max(0, Math.Min(width - 1, parser.ParseInt(textbox_x.Text, selected_x)));
			selected_y = Math.Max(0, Math.Min(height - 1, parser.ParseInt(textbox_y.Text, selected_y)));
		}
	}
}
