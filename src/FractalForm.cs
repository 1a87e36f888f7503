/*
 * A dialog that asks for two percentages for the fractal hills. Each field starts from its public
 * factor and is clamped to 0..100, then rewritten in the parser's format, whenever focus leaves
 * it. Both fields are read once more on OK, and that is the only place the public factors change,
 * so Cancel leaves them at their earlier values.
 */
namespace HeightmapEditor
{
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;

	/// <summary>
	/// Asks how much of the height range the fractal hills may cover and how hilly they are.
	/// </summary>
	public class FractalForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label_height;
		private System.Windows.Forms.TextBox textbox_height;
		private System.Windows.Forms.Label label_hilliness;
		private System.Windows.Forms.TextBox textbox_hilliness;
		private System.Windows.Forms.Button button_ok;
		private System.Windows.Forms.Button button_cancel;
		private StringValueParser parser = new StringValueParser();

		/// <summary>
		/// Percentage of the height range the hills may cover, 0..100.
		/// </summary>
		public int height_factor = 50;
		/// <summary>
		/// 0 is flat, 100 gives extremely pointy hills.
		/// </summary>
		public int hilliness_factor = 50;

		// Required designer variable.
		private System.ComponentModel.Container components = null;

		public FractalForm(HeightmapEditor editor)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// The designer's fixed "50" is replaced here so that the fields show the factor
			// defaults written by the parser.
			textbox_height.Text = parser.WriteValue(height_factor);
			textbox_hilliness.Text = parser.WriteValue(hilliness_factor);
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
			this.label_height = new System.Windows.Forms.Label();
			this.textbox_height = new System.Windows.Forms.TextBox();
			this.label_hilliness = new System.Windows.Forms.Label();
			this.textbox_hilliness = new System.Windows.Forms.TextBox();
			this.button_ok = new System.Windows.Forms.Button();
			this.button_cancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label_height
			// 
			this.label_height.Location = new System.Drawing.Point(8, 8);
			this.label_height.Name = "label_height";
			this.label_height.Size = new System.Drawing.Size(120, 20);
			this.label_height.TabIndex = 4;
			this.label_height.Text = "Height range (%):";
			this.label_height.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// textbox_height
			// 
			this.textbox_height.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.textbox_height.Location = new System.Drawing.Point(128, 8);
			this.textbox_height.Name = "textbox_height";
			this.textbox_height.Size = new System.Drawing.Size(40, 20);
			this.textbox_height.TabIndex = 0;
			this.textbox_height.Text = "50";
			this.textbox_height.Leave += new System.EventHandler(this.textbox_height_Leave);
			// 
			// label_hilliness
			// 
			this.label_hilliness.Location = new System.Drawing.Point(8, 32);
			this.label_hilliness.Name = "label_hilliness";
			this.label_hilliness.Size = new System.Drawing.Size(120, 20);
			this.label_hilliness.TabIndex = 5;
			this.label_hilliness.Text = "Hilliness (0-100):";
			this.label_hilliness.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// textbox_hilliness
			// 
			this.textbox_hilliness.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.textbox_hilliness.Location = new System.Drawing.Point(128, 32);
			this.textbox_hilliness.Name = "textbox_hilliness";
			this.textbox_hilliness.Size = new System.Drawing.Size(40, 20);
			this.textbox_hilliness.TabIndex = 1;
			this.textbox_hilliness.Text = "50";
			this.textbox_hilliness.Leave += new System.EventHandler(this.textbox_hilliness_Leave);
			// 
			// button_ok
			// 
			this.button_ok.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.button_ok.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.button_ok.Location = new System.Drawing.Point(28, 64);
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
			this.button_cancel.Location = new System.Drawing.Point(92, 64);
			this.button_cancel.Name = "button_cancel";
			this.button_cancel.Size = new System.Drawing.Size(60, 20);
			this.button_cancel.TabIndex = 3;
			this.button_cancel.Text = "Cancel";
			// 
			// FractalForm
			// 
			this.AcceptButton = this.button_ok;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.button_cancel;
			this.ClientSize = new System.Drawing.Size(178, 92);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.button_cancel,
																		  this.button_ok,
																		  this.textbox_hilliness,
																		  this.label_hilliness,
																		  this.textbox_height,
																		  this.label_height});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FractalForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Fractal All Terrain";
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Parses the field with current as the fallback, clamps it to 0..100 and rewrites the
		/// text in the parser's format.
		/// </summary>
		private int read_percent(TextBox textbox, int current)
		{
			// Here current is the factor as last stored, so text that won't parse puts that value
			// back in the field, not what the field showed before.
			int value = parser.ParseInt(textbox.Text, current);
			if(value < 0)
			{
				value = 0;
			}
			else if(value > 100)
			{
				value = 100;
			}
			textbox.Text = parser.WriteValue(value);
			return value;
		}

		/// <summary>
		/// Only normalises the field's text; the clamped value is dropped here and stored by
		/// button_ok_Click.
		/// </summary>
		private void textbox_height_Leave(object sender, System.EventArgs e)
		{
			read_percent(textbox_height, height_factor);
		}

		private void textbox_hilliness_Leave(object sender, System.EventArgs e)
		{
			read_percent(textbox_hilliness, hilliness_factor);
		}

		/// <summary>
		/// Enter presses OK without leaving the field, so both fields are read and clamped here.
		/// </summary>
		private void button_ok_Click(object sender, System.EventArgs e)
		{
			// For example, a height of "-5" becomes 0 and a hilliness of "250" becomes 100 before
			// the dialog closes with OK.
			height_factor = read_percent(textbox_height, height_factor);
			hilliness_factor = read_percent(textbox_hilliness, hilliness_factor);
		}
	}
}
