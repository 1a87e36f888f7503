/*
 * Small dialog for entering one terrain height, prefilled with the current height and read back
 * through TerrainHeight. A one-shot timer focuses the text box and selects its text shortly after
 * construction. Leaving the box clamps the typed value to 0–256.
 */
namespace HeightmapEditor
{
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;

	/// <summary>
	/// Summary description for ManualHeight.
	/// </summary>
	public class ManualHeight : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button button_ok;
		private System.Windows.Forms.TextBox height_textbox;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Timer select_timer;
		private StringValueParser parser = new StringValueParser();
		/// <summary>
		/// Passed with the box text to ParseDouble both in TerrainHeight and in the Leave handler.
		/// </summary>
		private float default_height = 0;
		

		// Required designer variable.
		private System.ComponentModel.Container components = null;

		public float TerrainHeight
		{
			// The text is parsed again on each read; the 0–256 clamp happens only in the Leave
			// handler, so this value is clamped only if focus has left the box since the text last
			// changed.
			get { return (float)parser.ParseDouble(height_textbox.Text, default_height); }
		}
		
		public ManualHeight(float current_height)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			default_height = current_height;
			height_textbox.Text = parser.WriteValue(current_height);

			select_timer = new Timer();
			select_timer.Tick += new EventHandler(this.OnTick);
			select_timer.Interval = 5;
			select_timer.Enabled = true;

		}

		/// <summary>
		/// Disabling the timer on its first tick makes the focus and select-all run once, about 5
		/// ms after the timer was started in the constructor.
		/// </summary>
		public void OnTick(object sender, EventArgs e)
		{
			height_textbox.Focus();
			height_textbox.SelectAll();
			select_timer.Enabled = false;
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
			this.button_ok = new System.Windows.Forms.Button();
			this.height_textbox = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// button_ok
			// 
			this.button_ok.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.button_ok.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.button_ok.Location = new System.Drawing.Point(104, 8);
			this.button_ok.Name = "button_ok";
			this.button_ok.Size = new System.Drawing.Size(48, 20);
			this.button_ok.TabIndex = 1;
			this.button_ok.Text = "OK";
			this.button_ok.Click += new System.EventHandler(this.button_ok_Click);
			// 
			// height_textbox
			// 
			this.height_textbox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.height_textbox.Location = new System.Drawing.Point(40, 8);
			this.height_textbox.Name = "height_textbox";
			this.height_textbox.Size = new System.Drawing.Size(56, 20);
			this.height_textbox.TabIndex = 0;
			this.height_textbox.Text = "256";
			this.height_textbox.Leave += new System.EventHandler(this.height_textbox_Leave);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(0, 8);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(40, 20);
			this.label1.TabIndex = 2;
			this.label1.Text = "Height:";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// ManualHeight
			// 
			this.AcceptButton = this.button_ok;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(162, 40);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.label1,
																		  this.button_ok,
																		  this.height_textbox});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "ManualHeight";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Enter Terrain Height";
			this.ResumeLayout(false);

		}
		#endregion

		private void button_ok_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}

		private void height_textbox_Leave(object sender, System.EventArgs e)
		{
			double height = parser.ParseDouble(height_textbox.Text, default_height);
			// E.g. -3 is rewritten as 0.0 and 300 as 256.0; values in range are rewritten in the
			// parser's own format.
			if(height < 0)
			{
				height_textbox.Text = "0.0";
			}
			else if(height > 256)
			{
				height_textbox.Text = "256.0";
			}
			else
			{
				height_textbox.Text = parser.WriteValue(height);
			}
		}
	}
}
