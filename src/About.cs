namespace HeightmapEditor
{
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;

	/// <summary>
	/// Shows the program's title as the main window shows it.
	/// </summary>
	public class About : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label_title;
		private System.Windows.Forms.Button button_ok;

		// Required designer variable.
		private System.ComponentModel.Container components = null;

		public About()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// The title is taken from the open main window rather than written twice.
			foreach(Form form in Application.OpenForms)
			{
				if(form is HeightmapEditor)
				{
					label_title.Text = form.Text;
				}
			}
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
			this.label_title = new System.Windows.Forms.Label();
			this.button_ok = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label_title
			// 
			this.label_title.Location = new System.Drawing.Point(8, 8);
			this.label_title.Name = "label_title";
			this.label_title.Size = new System.Drawing.Size(224, 32);
			this.label_title.TabIndex = 1;
			this.label_title.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// button_ok
			// 
			this.button_ok.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.button_ok.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.button_ok.Location = new System.Drawing.Point(90, 48);
			this.button_ok.Name = "button_ok";
			this.button_ok.Size = new System.Drawing.Size(60, 20);
			this.button_ok.TabIndex = 0;
			this.button_ok.Text = "OK";
			this.button_ok.Click += new System.EventHandler(this.button_ok_Click);
			// 
			// About
			// 
			this.AcceptButton = this.button_ok;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.button_ok;
			this.ClientSize = new System.Drawing.Size(240, 76);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.button_ok,
																		  this.label_title});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "About";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "About";
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// The window is shown modeless, where DialogResult does not close it.
		/// </summary>
		private void button_ok_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}
	}
}
