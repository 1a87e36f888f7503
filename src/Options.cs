/*
 * Shows the editor settings held in the parent form's configuration and lets the user change them.
 * The constructor copies each stored value into its control, and the two colour buttons edit the
 * preview boxes' back colours in place. The OK handler writes every control back under the same
 * keys. Combo boxes are zero-based while the stored values start at 1, so reads subtract one and
 * writes add one. Only the OK handler writes, so closing the dialog any other way leaves the
 * configuration as it was.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace HeightmapEditor {
	/// <summary>
	/// Summary description for Options.
	/// </summary>
	public class Options : System.Windows.Forms.Form {
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.ComboBox lod_combo;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.Button ok_button;
		private System.Windows.Forms.Button cancel_button;
		private System.Windows.Forms.ComboBox object_mode_combo;
		private System.Windows.Forms.Button wire_button;
		private System.Windows.Forms.PictureBox wire_preview;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.PictureBox bg_preview;
		private System.Windows.Forms.Button bg_button;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.ComboBox mode_combo;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.GroupBox groupBox3;
		private System.Windows.Forms.Label label9;
		private System.Windows.Forms.TrackBar editor_slider;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.NumericUpDown information_time;
		private System.Windows.Forms.ComboBox falloff_combo;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Holds the configuration store that is both read and written. It is assigned before any
		/// control is filled.
		/// </summary>
		public HeightmapEditor main_form;

		public Options(HeightmapEditor parent){
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			main_form = parent;
			// Each cast unboxes, so the stored object must already be of that type. The slider
			// keeps the TrackBar defaults of 0 to 10, and a value outside that range throws.
			editor_slider.Value = (int)main_form.configuration.GetValue("editing_speed");
			int lod = (int)main_form.configuration.GetValue("level_of_detail"); //1-5 : very low - unlimited
			// Stored 1–5 maps to index 0–4; for example, 3 selects index 2, "Medium". A stored
			// value outside 1–5 makes the SelectedIndex setter throw.
			lod_combo.SelectedIndex = (lod - 1);
			int mode = (int)main_form.configuration.GetValue("solid_render_mode"); //1-3
			mode_combo.SelectedIndex = (mode - 1);
			int falloff = (int)main_form.configuration.GetValue("falloff_factor"); //1-3
			falloff_combo.SelectedIndex = (falloff - 1);
			int obj_mode = (int)main_form.configuration.GetValue("object_render_mode"); //1-4
			object_mode_combo.SelectedIndex = (obj_mode - 1);
			bg_preview.BackColor = (Color)main_form.configuration.GetValue("background_color");
			wire_preview.BackColor = (Color)main_form.configuration.GetValue("wireframe_color");
			// This must be a boxed decimal, the same type the OK handler writes back. The control
			// only accepts 1 to 60, and a value outside that range throws.
			information_time.Value = (decimal)main_form.configuration.GetValue("information_time");
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ){
			if( disposing ){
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
		private void InitializeComponent(){
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.lod_combo = new System.Windows.Forms.ComboBox();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.object_mode_combo = new System.Windows.Forms.ComboBox();
			this.wire_button = new System.Windows.Forms.Button();
			this.wire_preview = new System.Windows.Forms.PictureBox();
			this.label3 = new System.Windows.Forms.Label();
			this.bg_preview = new System.Windows.Forms.PictureBox();
			this.bg_button = new System.Windows.Forms.Button();
			this.label2 = new System.Windows.Forms.Label();
			this.mode_combo = new System.Windows.Forms.ComboBox();
			this.label1 = new System.Windows.Forms.Label();
			this.label9 = new System.Windows.Forms.Label();
			this.ok_button = new System.Windows.Forms.Button();
			this.cancel_button = new System.Windows.Forms.Button();
			this.groupBox3 = new System.Windows.Forms.GroupBox();
			this.falloff_combo = new System.Windows.Forms.ComboBox();
			this.label8 = new System.Windows.Forms.Label();
			this.label7 = new System.Windows.Forms.Label();
			this.label6 = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this.editor_slider = new System.Windows.Forms.TrackBar();
			this.label4 = new System.Windows.Forms.Label();
			this.information_time = new System.Windows.Forms.NumericUpDown();
			this.groupBox1.SuspendLayout();
			this.groupBox2.SuspendLayout();
			this.groupBox3.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.editor_slider)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.information_time)).BeginInit();
			this.SuspendLayout();
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.AddRange(new System.Windows.Forms.Control[] {
																					this.lod_combo});
			this.groupBox1.Location = new System.Drawing.Point(8, 8);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(144, 48);
			this.groupBox1.TabIndex = 0;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Level of Detail";
			// 
			// lod_combo
			// 
			this.lod_combo.Items.AddRange(new object[] {
														   "Very Low",
														   "Low",
														   "Medium",
														   "High",
														   "Unlimited"});
			this.lod_combo.Location = new System.Drawing.Point(8, 16);
			this.lod_combo.Name = "lod_combo";
			this.lod_combo.Size = new System.Drawing.Size(128, 21);
			this.lod_combo.TabIndex = 0;
			this.lod_combo.Text = "High";
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.AddRange(new System.Windows.Forms.Control[] {
																					this.object_mode_combo,
																					this.wire_button,
																					this.wire_preview,
																					this.label3,
																					this.bg_preview,
																					this.bg_button,
																					this.label2,
																					this.mode_combo,
																					this.label1,
																					this.label9});
			this.groupBox2.Location = new System.Drawing.Point(8, 64);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(144, 184);
			this.groupBox2.TabIndex = 1;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "Rendering Options";
			// 
			// object_mode_combo
			// 
			this.object_mode_combo.Items.AddRange(new object[] {
																   "Textured",
																   "Solid with Wireframe",
																   "Solid",
																   "Box"});
			this.object_mode_combo.Location = new System.Drawing.Point(8, 72);
			this.object_mode_combo.Name = "object_mode_combo";
			this.object_mode_combo.Size = new System.Drawing.Size(128, 21);
			this.object_mode_combo.TabIndex = 2;
			this.object_mode_combo.Text = "Textured";
			// 
			// wire_button
			// 
			this.wire_button.FlatStyle = FlatStyle.Flat;
			this.wire_button.Location = new System.Drawing.Point(56, 152);
			this.wire_button.Name = "wire_button";
			this.wire_button.Size = new System.Drawing.Size(56, 20);
			this.wire_button.TabIndex = 4;
			this.wire_button.Text = "Change";
			this.wire_button.Click += new System.EventHandler(this.wire_button_Click);
			// 
			// wire_preview
			// 
			this.wire_preview.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.wire_preview.Location = new System.Drawing.Point(16, 152);
			this.wire_preview.Name = "wire_preview";
			this.wire_preview.Size = new System.Drawing.Size(32, 20);
			this.wire_preview.TabIndex = 6;
			this.wire_preview.TabStop = false;
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(8, 136);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(100, 16);
			this.label3.TabIndex = 5;
			this.label3.Text = "Wireframe Color:";
			// 
			// bg_preview
			// 
			this.bg_preview.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.bg_preview.Location = new System.Drawing.Point(16, 112);
			this.bg_preview.Name = "bg_preview";
			this.bg_preview.Size = new System.Drawing.Size(32, 20);
			this.bg_preview.TabIndex = 4;
			this.bg_preview.TabStop = false;
			// 
			// bg_button
			// 
			this.bg_button.FlatStyle = FlatStyle.Flat;
			this.bg_button.Location = new System.Drawing.Point(56, 112);
			this.bg_button.Name = "bg_button";
			this.bg_button.Size = new System.Drawing.Size(56, 20);
			this.bg_button.TabIndex = 3;
			this.bg_button.Text = "Change";
			this.bg_button.Click += new System.EventHandler(this.bg_button_Click);
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(8, 96);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(100, 16);
			this.label2.TabIndex = 2;
			this.label2.Text = "Background Color:";
			// 
			// mode_combo
			// 
			this.mode_combo.Items.AddRange(new object[] {
															"Textured",
															"Colored"});
			this.mode_combo.Location = new System.Drawing.Point(8, 32);
			this.mode_combo.Name = "mode_combo";
			this.mode_combo.Size = new System.Drawing.Size(128, 21);
			this.mode_combo.TabIndex = 1;
			this.mode_combo.Text = "Textured";
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 16);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(100, 16);
			this.label1.TabIndex = 0;
			this.label1.Text = "Texturing Mode:";
			// 
			// label9
			// 
			this.label9.Location = new System.Drawing.Point(8, 56);
			this.label9.Name = "label9";
			this.label9.Size = new System.Drawing.Size(120, 16);
			this.label9.TabIndex = 6;
			this.label9.Text = "Object Render Mode:";
			// 
			// ok_button
			// 
			this.ok_button.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.ok_button.FlatStyle = FlatStyle.Flat;
			this.ok_button.Location = new System.Drawing.Point(176, 224);
			this.ok_button.Name = "ok_button";
			this.ok_button.Size = new System.Drawing.Size(56, 20);
			this.ok_button.TabIndex = 2;
			this.ok_button.Text = "OK";
			this.ok_button.Click += new System.EventHandler(this.ok_button_Click);
			// 
			// cancel_button
			// 
			this.cancel_button.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancel_button.FlatStyle = FlatStyle.Flat;
			this.cancel_button.Location = new System.Drawing.Point(240, 224);
			this.cancel_button.Name = "cancel_button";
			this.cancel_button.Size = new System.Drawing.Size(56, 20);
			this.cancel_button.TabIndex = 3;
			this.cancel_button.Text = "Cancel";
			// 
			// groupBox3
			// 
			this.groupBox3.Controls.AddRange(new System.Windows.Forms.Control[] {
																					this.falloff_combo,
																					this.label8,
																					this.label7,
																					this.label6,
																					this.label5,
																					this.editor_slider,
																					this.label4,
																					this.information_time});
			this.groupBox3.Location = new System.Drawing.Point(160, 8);
			this.groupBox3.Name = "groupBox3";
			this.groupBox3.Size = new System.Drawing.Size(144, 176);
			this.groupBox3.TabIndex = 4;
			this.groupBox3.TabStop = false;
			this.groupBox3.Text = "Editing Options";
			// 
			// falloff_combo
			// 
			this.falloff_combo.Items.AddRange(new object[] {
															   "None",
															   "Linear",
															   "Quadratic"});
			this.falloff_combo.Location = new System.Drawing.Point(8, 144);
			this.falloff_combo.Name = "falloff_combo";
			this.falloff_combo.Size = new System.Drawing.Size(128, 21);
			this.falloff_combo.TabIndex = 7;
			this.falloff_combo.Text = "Quadratic";
			// 
			// label8
			// 
			this.label8.Location = new System.Drawing.Point(8, 128);
			this.label8.Name = "label8";
			this.label8.Size = new System.Drawing.Size(100, 16);
			this.label8.TabIndex = 5;
			this.label8.Text = "Editing Falloff:";
			// 
			// label7
			// 
			this.label7.AutoSize = true;
			this.label7.Location = new System.Drawing.Point(8, 80);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(133, 13);
			this.label7.TabIndex = 4;
			this.label7.Text = "Information Display Time:";
			// 
			// label6
			// 
			this.label6.Location = new System.Drawing.Point(112, 64);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(30, 14);
			this.label6.TabIndex = 3;
			this.label6.Text = "Fast";
			// 
			// label5
			// 
			this.label5.Location = new System.Drawing.Point(8, 64);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(32, 14);
			this.label5.TabIndex = 2;
			this.label5.Text = "Slow";
			// 
			// editor_slider
			// 
			this.editor_slider.LargeChange = 1;
			this.editor_slider.Location = new System.Drawing.Point(8, 32);
			this.editor_slider.Name = "editor_slider";
			this.editor_slider.Size = new System.Drawing.Size(128, 45);
			this.editor_slider.TabIndex = 1;
			this.editor_slider.Value = 5;
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(8, 16);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(100, 16);
			this.label4.TabIndex = 0;
			this.label4.Text = "Mouse Edit Speed:";
			// 
			// information_time
			// 
			this.information_time.Location = new System.Drawing.Point(8, 96);
			this.information_time.Maximum = new System.Decimal(new int[] {
																			 60,
																			 0,
																			 0,
																			 0});
			this.information_time.Minimum = new System.Decimal(new int[] {
																			 1,
																			 0,
																			 0,
																			 0});
			this.information_time.Name = "information_time";
			this.information_time.Size = new System.Drawing.Size(128, 20);
			this.information_time.TabIndex = 6;
			this.information_time.Value = new System.Decimal(new int[] {
																		   30,
																		   0,
																		   0,
																		   0});
			// 
			// Options
			// 
			this.AcceptButton = this.ok_button;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.cancel_button;
			this.ClientSize = new System.Drawing.Size(314, 256);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		   this.groupBox3,
																		   this.cancel_button,
																		   this.ok_button,
																		   this.groupBox2,
																		   this.groupBox1});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.Name = "Options";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Options";
			this.groupBox1.ResumeLayout(false);
			this.groupBox2.ResumeLayout(false);
			this.groupBox3.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.editor_slider)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.information_time)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		// Select Background Color
		private void bg_button_Click(object sender, System.EventArgs e) {
			// Seeds the dialog with the current preview colour. The preview's BackColor acts as
			// the pending value until OK saves it. Cancelling the colour dialog leaves the preview
			// unchanged.
			ColorDialog color_dialog = new ColorDialog();
			color_dialog.Color = bg_preview.BackColor;
			color_dialog.AnyColor = true;
			color_dialog.ShowHelp = false;
			color_dialog.AllowFullOpen = true;
			color_dialog.FullOpen = true;
			if(color_dialog.ShowDialog() == DialogResult.OK){
				bg_preview.BackColor = color_dialog.Color;
			}
		}
		// Select Wireframe Color
		private void wire_button_Click(object sender, System.EventArgs e) {
			// Works the same way as the background picker, but for the wireframe preview box.
			ColorDialog color_dialog = new ColorDialog();
			color_dialog.Color = wire_preview.BackColor;
			color_dialog.AnyColor = true;
			color_dialog.ShowHelp = false;
			color_dialog.AllowFullOpen = true;
			color_dialog.FullOpen = true;
			if(color_dialog.ShowDialog() == DialogResult.OK){
				wire_preview.BackColor = color_dialog.Color;
			}
		}

		/// <summary>
		/// Converts each combo index back to the one-based stored value; for example, index 4,
		/// "Unlimited", is saved as 5. An index of -1 would be saved as 0. The button's
		/// DialogResult is OK, so ShowDialog returns OK after Close.
		/// </summary>
		private void ok_button_Click(object sender, System.EventArgs e) {
			main_form.configuration.SetValue("background_color",bg_preview.BackColor);
			main_form.configuration.SetValue("wireframe_color",wire_preview.BackColor);
			main_form.configuration.SetValue("editing_speed",editor_slider.Value);
			main_form.configuration.SetValue("level_of_detail",lod_combo.SelectedIndex + 1);
			main_form.configuration.SetValue("solid_render_mode",mode_combo.SelectedIndex + 1);
			main_form.configuration.SetValue("information_time",information_time.Value);
			main_form.configuration.SetValue("falloff_factor",falloff_combo.SelectedIndex + 1);
			main_form.configuration.SetValue("object_render_mode",object_mode_combo.SelectedIndex + 1);
			this.Close();
		}
	}
}
