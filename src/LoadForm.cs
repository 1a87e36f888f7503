/*
 * Dialog for picking a square map size of 256, 512 or 1024, returned through the public x_size and
 * y_size fields. The constructor can preselect a size from a guessed dimension. Each radio handler
 * sets both fields and the three check marks together. OK clamps the fields to 128–1024, then
 * closes with DialogResult.OK so the caller can read them.
 */
namespace HeightmapEditor
{
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;

	/// <summary>
	/// Summary description for LoadForm.
	/// </summary>
	public class LoadForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.GroupBox size_gbox;
		private System.Windows.Forms.RadioButton size_256;
		private System.Windows.Forms.RadioButton size_512;
		private System.Windows.Forms.RadioButton size_1024;
		private System.Windows.Forms.Button ok_button;
		private System.Windows.Forms.Button cancel_button;

		/// <summary>
		/// Starts at 256 to match size_256, which the designer code checks by default; public so
		/// the caller can read the result after the dialog closes.
		/// </summary>
		public int x_size = 256;
		public int y_size = 256;
		
		// Required designer variable.
		private System.ComponentModel.Container components = null;

		public LoadForm(int guess_dimension)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// Only an exact 256, 512 or 1024 preselects a button; any other guess, such as the 0
			// from the parameterless constructor, keeps the 256 default. The handlers ignore their
			// arguments, so null is passed.
			if(guess_dimension == 256)
			{
				size_256_clicked(null, null);
			}
			else if(guess_dimension == 512)
			{
				size_512_clicked(null, null);
			}
			else if(guess_dimension == 1024)
			{
				size_1024_clicked(null, null);
			}
		}

		public LoadForm() : this(0)
		{
			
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
			this.size_gbox = new System.Windows.Forms.GroupBox();
			this.size_1024 = new System.Windows.Forms.RadioButton();
			this.size_512 = new System.Windows.Forms.RadioButton();
			this.size_256 = new System.Windows.Forms.RadioButton();
			this.ok_button = new System.Windows.Forms.Button();
			this.cancel_button = new System.Windows.Forms.Button();
			this.size_gbox.SuspendLayout();
			this.SuspendLayout();
			// 
			// size_gbox
			// 
			this.size_gbox.Controls.AddRange(new System.Windows.Forms.Control[] {
																					this.size_1024,
																					this.size_512,
																					this.size_256});
			this.size_gbox.Location = new System.Drawing.Point(8, 8);
			this.size_gbox.Name = "size_gbox";
			this.size_gbox.Size = new System.Drawing.Size(144, 96);
			this.size_gbox.TabIndex = 0;
			this.size_gbox.TabStop = false;
			this.size_gbox.Text = "Map Size";
			// 
			// size_1024
			// 
			this.size_1024.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.size_1024.Location = new System.Drawing.Point(8, 64);
			this.size_1024.Name = "size_1024";
			this.size_1024.Size = new System.Drawing.Size(80, 24);
			this.size_1024.TabIndex = 2;
			this.size_1024.Text = "1024x1024";
			this.size_1024.Click += new System.EventHandler(this.size_1024_clicked);
			// 
			// size_512
			// 
			this.size_512.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.size_512.Location = new System.Drawing.Point(8, 40);
			this.size_512.Name = "size_512";
			this.size_512.Size = new System.Drawing.Size(80, 24);
			this.size_512.TabIndex = 1;
			this.size_512.Text = "512x512";
			this.size_512.Click += new System.EventHandler(this.size_512_clicked);
			// 
			// size_256
			// 
			this.size_256.Checked = true;
			this.size_256.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.size_256.Location = new System.Drawing.Point(8, 16);
			this.size_256.Name = "size_256";
			this.size_256.Size = new System.Drawing.Size(80, 24);
			this.size_256.TabIndex = 0;
			this.size_256.TabStop = true;
			this.size_256.Text = "256x256";
			this.size_256.Click += new System.EventHandler(this.size_256_clicked);
			// 
			// ok_button
			// 
			this.ok_button.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.ok_button.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.ok_button.Location = new System.Drawing.Point(24, 112);
			this.ok_button.Name = "ok_button";
			this.ok_button.Size = new System.Drawing.Size(60, 20);
			this.ok_button.TabIndex = 1;
			this.ok_button.Text = "OK";
			this.ok_button.Click += new System.EventHandler(this.ok_button_Click);
			// 
			// cancel_button
			// 
			this.cancel_button.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancel_button.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.cancel_button.Location = new System.Drawing.Point(88, 112);
			this.cancel_button.Name = "cancel_button";
			this.cancel_button.Size = new System.Drawing.Size(60, 20);
			this.cancel_button.TabIndex = 2;
			this.cancel_button.Text = "Cancel";
			// 
			// LoadForm
			// 
			this.AcceptButton = this.ok_button;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.cancel_button;
			this.ClientSize = new System.Drawing.Size(162, 136);
			this.ControlBox = false;
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.cancel_button,
																		  this.ok_button,
																		  this.size_gbox});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "LoadForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Select Map Size";
			this.size_gbox.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		private void size_256_clicked(object sender, System.EventArgs e)
		{
			x_size = 256;
			y_size = 256;

			size_256.Checked = true;
			size_512.Checked = false;
			size_1024.Checked = false;
		}

		private void size_512_clicked(object sender, System.EventArgs e)
		{
			x_size = 512;
			y_size = 512;

			size_256.Checked = false;
			size_512.Checked = true;
			size_1024.Checked = false;
		}

		private void size_1024_clicked(object sender, System.EventArgs e)
		{
			x_size = 1024;
			y_size = 1024;

			size_256.Checked = false;
			size_512.Checked = false;
			size_1024.Checked = true;
		}

		private void ok_button_Click(object sender, System.EventArgs e)
		{
			// The radio handlers only produce 256, 512 or 1024, so these clamps act only when a
			// caller writes the public fields directly; e.g. 2048 becomes 1024 and 64 becomes 128.
			if(x_size < 128)
			{
				x_size = 128;
			}
			if(y_size < 128)
			{
				y_size = 128;
			}
			if(x_size > 1024)
			{
				x_size = 1024;
			}
			if(y_size > 1024)
			{
				y_size = 1024;
			}
			this.Close();
		}
	}
}
