/*
 * Runs a fixed-size dialog that edits terrain settings stored in a BF1942ConManager. The
 * constructor reads six GeometryTemplate keys, parses each one, clamps it to a range and shows it
 * in a control. Each text box's Leave handler re-parses and clamps what the user typed, and text
 * that fails to parse reverts to the value loaded at construction. Clicking OK copies the
 * controls' text back into the manager, writing the world size under two keys, and closes the
 * dialog. Cancel has no handler and leaves the manager untouched.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace HeightmapEditor
{
	/// <summary>
	/// Summary description for TerrainConEditor.
	/// </summary>
	public class TerrainConEditor : System.Windows.Forms.Form
	{
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox textbox_tex_x_offset;
		private System.Windows.Forms.TextBox textbox_tex_y_offset;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.TextBox textbox_water_height;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.TextBox textbox_seafloor;
		private System.Windows.Forms.GroupBox groupBox3;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.TextBox textbox_yscale;
		private System.Windows.Forms.Button button_ok;
		private System.Windows.Forms.Button button_cancel;
		private System.Windows.Forms.ComboBox combo_worldsize;

		private System.ComponentModel.Container components = null;

		private string heightmap_filename;
		/// <summary>
		/// The caller's object, changed in place by button_ok_Click; the dialog returns no values
		/// of its own.
		/// </summary>
		private BF1942ConManager terrain_con = null;

		/// <summary>
		/// The default_ fields keep the clamped values loaded from terrain_con, and the Leave
		/// handlers pass them to the parser as fallbacks.
		/// </summary>
		private double default_yscale = 1.0;
		private int default_worldsize = 2048;
		private double default_water_height = 0.0;
		private double default_seafloor = 0.0;
		private int default_x_offset = 0;
		private int default_y_offset = 0;

		private StringValueParser parser = new StringValueParser();

		public TerrainConEditor(string heightmap_filename, BF1942ConManager terrain_con)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			this.heightmap_filename = heightmap_filename;
			this.terrain_con = terrain_con;

			// When a key is absent, its field takes the same value that is passed to the parser as
			// its second argument, so a missing key and a fallback agree.
			if(terrain_con.Contains("GeometryTemplate.worldSize")) {
				default_worldsize = parser.ParseInt(terrain_con.GetValue("GeometryTemplate.worldSize"), 2048);
				// World size is clamped to 1024–4096 here, then snapped to a combo entry further
				// down.
				if(default_worldsize < 1024) {
					default_worldsize = 1024;
				}
				if(default_worldsize > 4096) {
					default_worldsize = 4096;
				}
			}
			else {
				default_worldsize = 2048;
			}

			if(terrain_con.Contains("GeometryTemplate.yScale")) {
				default_yscale = parser.ParseDouble(terrain_con.GetValue("GeometryTemplate.yScale"), 1.0);
				// Each range here matches the one its Leave handler enforces: yScale 0.01–5.0,
				// water and sea floor 0–256, texture offsets −16 to 16; change both places
				// together.
				if(default_yscale < 0.01) {
					default_yscale = 0.01;
				}
				else if(default_yscale > 5.0) {
					default_yscale = 5.0;
				}
			}
			else {
				default_yscale = 1.0;
			}

			if(terrain_con.Contains("GeometryTemplate.waterLevel")) {
				default_water_height = parser.ParseDouble(terrain_con.GetValue("GeometryTemplate.waterLevel"), 0.0);
				if(default_water_height < 0.0) {
					default_water_height = 0.0;
				}
				else if(default_water_height > 256.0) {
					default_water_height = 256.0;
				}
			}
			else {
				default_water_height = 0.0;
			}

			if(terrain_con.Contains("GeometryTemplate.seaFloorLevel")) {
				default_seafloor = parser.ParseDouble(terrain_con.GetValue("GeometryTemplate.seaFloorLevel"), 0.0);
				if(default_seafloor < 0.0) {
					default_seafloor = 0.0;
				}
				else if(default_seafloor > 256.0) {
					default_seafloor = 256.0;
				}
			}
			else {
				default_seafloor = 0.0;
			}

			if(terrain_con.Contains("GeometryTemplate.texOffsetX")) {
				default_x_offset = parser.ParseInt(terrain_con.GetValue("GeometryTemplate.texOffsetX"), 0);
				if(default_x_offset < -16) {
					default_x_offset = -16;
				}
				else if(default_x_offset > 16) {
					default_x_offset = 16;
				}
			}
			else {
				default_x_offset = 0;
			}

			if(terrain_con.Contains("GeometryTemplate.texOffsetY")) {
				default_y_offset = parser.ParseInt(terrain_con.GetValue("GeometryTemplate.texOffsetY"), 0);
				if(default_y_offset < -16) {
					default_y_offset = -16;
				}
				else if(default_y_offset > 16) {
					default_y_offset = 16;
				}
			}
			else {
				default_y_offset = 0;
			}

			textbox_yscale.Text = parser.WriteValue(default_yscale);
			// Rounds up to the next listed size: 1024 selects index 0, 1500 selects index 1
			// (2048), 3000 selects index 2 (4096). Sorted is on, but the three strings are already
			// in order, so indices 0–2 still hold 1024, 2048 and 4096.
			if(default_worldsize <= 1024) {
				combo_worldsize.SelectedIndex = 0;
			}
			else if(default_worldsize <= 2048) {
				combo_worldsize.SelectedIndex = 1;
			}
			else {
				combo_worldsize.SelectedIndex = 2;
			}
			textbox_water_height.Text = parser.WriteValue(default_water_height);
			textbox_seafloor.Text = parser.WriteValue(default_seafloor);
			textbox_tex_x_offset.Text = parser.WriteValue(default_x_offset);
			textbox_tex_y_offset.Text = parser.WriteValue(default_y_offset);
		}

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

		#region Windows Forms Designer generated code
		private void InitializeComponent()
		{
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.textbox_tex_y_offset = new System.Windows.Forms.TextBox();
			this.textbox_tex_x_offset = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.textbox_seafloor = new System.Windows.Forms.TextBox();
			this.label4 = new System.Windows.Forms.Label();
			this.textbox_water_height = new System.Windows.Forms.TextBox();
			this.label3 = new System.Windows.Forms.Label();
			this.groupBox3 = new System.Windows.Forms.GroupBox();
			this.combo_worldsize = new System.Windows.Forms.ComboBox();
			this.textbox_yscale = new System.Windows.Forms.TextBox();
			this.label6 = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this.button_ok = new System.Windows.Forms.Button();
			this.button_cancel = new System.Windows.Forms.Button();
			this.groupBox1.SuspendLayout();
			this.groupBox2.SuspendLayout();
			this.groupBox3.SuspendLayout();
			this.SuspendLayout();
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.AddRange(new System.Windows.Forms.Control[] {
																					this.textbox_tex_y_offset,
																					this.textbox_tex_x_offset,
																					this.label2,
																					this.label1});
			this.groupBox1.Location = new System.Drawing.Point(8, 168);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(160, 72);
			this.groupBox1.TabIndex = 0;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Texture Settings";
			// 
			// textbox_tex_y_offset
			// 
			this.textbox_tex_y_offset.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.textbox_tex_y_offset.Location = new System.Drawing.Point(104, 40);
			this.textbox_tex_y_offset.Name = "textbox_tex_y_offset";
			this.textbox_tex_y_offset.Size = new System.Drawing.Size(48, 20);
			this.textbox_tex_y_offset.TabIndex = 6;
			this.textbox_tex_y_offset.Text = "0";
			this.textbox_tex_y_offset.Leave += new System.EventHandler(this.textbox_tex_y_offset_Leave);
			// 
			// textbox_tex_x_offset
			// 
			this.textbox_tex_x_offset.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.textbox_tex_x_offset.Location = new System.Drawing.Point(104, 16);
			this.textbox_tex_x_offset.Name = "textbox_tex_x_offset";
			this.textbox_tex_x_offset.Size = new System.Drawing.Size(48, 20);
			this.textbox_tex_x_offset.TabIndex = 5;
			this.textbox_tex_x_offset.Text = "0";
			this.textbox_tex_x_offset.Leave += new System.EventHandler(this.textbox_tex_x_offset_Leave);
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(8, 40);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(100, 20);
			this.label2.TabIndex = 1;
			this.label2.Text = "Texture Y-Offset:";
			this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 16);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(96, 20);
			this.label1.TabIndex = 0;
			this.label1.Text = "Texture X-Offset:";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.AddRange(new System.Windows.Forms.Control[] {
																					this.textbox_seafloor,
																					this.label4,
																					this.textbox_water_height,
																					this.label3});
			this.groupBox2.Location = new System.Drawing.Point(8, 88);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(160, 72);
			this.groupBox2.TabIndex = 0;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "Water Settings";
			// 
			// textbox_seafloor
			// 
			this.textbox_seafloor.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.textbox_seafloor.Location = new System.Drawing.Point(104, 40);
			this.textbox_seafloor.Name = "textbox_seafloor";
			this.textbox_seafloor.Size = new System.Drawing.Size(48, 20);
			this.textbox_seafloor.TabIndex = 4;
			this.textbox_seafloor.Text = "0";
			this.textbox_seafloor.Leave += new System.EventHandler(this.textbox_seafloor_Leave);
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(8, 40);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(80, 20);
			this.label4.TabIndex = 2;
			this.label4.Text = "Sea Floor:";
			this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// textbox_water_height
			// 
			this.textbox_water_height.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.textbox_water_height.Location = new System.Drawing.Point(104, 16);
			this.textbox_water_height.Name = "textbox_water_height";
			this.textbox_water_height.Size = new System.Drawing.Size(48, 20);
			this.textbox_water_height.TabIndex = 3;
			this.textbox_water_height.Text = "0";
			this.textbox_water_height.Leave += new System.EventHandler(this.textbox_water_height_Leave);
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(8, 16);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(80, 20);
			this.label3.TabIndex = 0;
			this.label3.Text = "Water Height:";
			this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// groupBox3
			// 
			this.groupBox3.Controls.AddRange(new System.Windows.Forms.Control[] {
																					this.combo_worldsize,
																					this.textbox_yscale,
																					this.label6,
																					this.label5});
			this.groupBox3.Location = new System.Drawing.Point(8, 8);
			this.groupBox3.Name = "groupBox3";
			this.groupBox3.Size = new System.Drawing.Size(160, 72);
			this.groupBox3.TabIndex = 0;
			this.groupBox3.TabStop = false;
			this.groupBox3.Text = "Terrain Settings";
			// 
			// combo_worldsize
			// 
			this.combo_worldsize.Items.AddRange(new object[] {
																 "1024",
																 "2048",
																 "4096"});
			this.combo_worldsize.Location = new System.Drawing.Point(104, 40);
			this.combo_worldsize.Name = "combo_worldsize";
			this.combo_worldsize.Size = new System.Drawing.Size(48, 21);
			this.combo_worldsize.Sorted = true;
			this.combo_worldsize.TabIndex = 2;
			// 
			// textbox_yscale
			// 
			this.textbox_yscale.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.textbox_yscale.Location = new System.Drawing.Point(104, 16);
			this.textbox_yscale.Name = "textbox_yscale";
			this.textbox_yscale.Size = new System.Drawing.Size(48, 20);
			this.textbox_yscale.TabIndex = 1;
			this.textbox_yscale.Text = "0";
			this.textbox_yscale.Leave += new System.EventHandler(this.textbox_yscale_Leave);
			// 
			// label6
			// 
			this.label6.Location = new System.Drawing.Point(8, 40);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(80, 20);
			this.label6.TabIndex = 1;
			this.label6.Text = "World Size";
			this.label6.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// label5
			// 
			this.label5.Location = new System.Drawing.Point(8, 16);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(80, 20);
			this.label5.TabIndex = 0;
			this.label5.Text = "Height Scale:";
			this.label5.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// button_ok
			// 
			this.button_ok.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.button_ok.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.button_ok.Location = new System.Drawing.Point(56, 248);
			this.button_ok.Name = "button_ok";
			this.button_ok.Size = new System.Drawing.Size(50, 20);
			this.button_ok.TabIndex = 3;
			this.button_ok.Text = "OK";
			this.button_ok.Click += new System.EventHandler(this.button_ok_Click);
			// 
			// button_cancel
			// 
			this.button_cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.button_cancel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.button_cancel.Location = new System.Drawing.Point(112, 248);
			this.button_cancel.Name = "button_cancel";
			this.button_cancel.Size = new System.Drawing.Size(50, 20);
			this.button_cancel.TabIndex = 4;
			this.button_cancel.Text = "Cancel";
			// 
			// TerrainConEditor
			// 
			this.AcceptButton = this.button_ok;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.button_cancel;
			this.ClientSize = new System.Drawing.Size(178, 280);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.button_cancel,
																		  this.button_ok,
																		  this.groupBox3,
																		  this.groupBox2,
																		  this.groupBox1});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.Name = "TerrainConEditor";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Terrain Configuration Editor";
			this.groupBox1.ResumeLayout(false);
			this.groupBox2.ResumeLayout(false);
			this.groupBox3.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Out-of-range input is replaced by the bound's literal, so 7 becomes "5.0" and 0 becomes
		/// "0.01"; in-range input is rewritten through WriteValue, and text that fails to parse is
		/// given default_yscale as the fallback.
		/// </summary>
		private void textbox_yscale_Leave(object sender, System.EventArgs e) {
			double v = parser.ParseDouble(textbox_yscale.Text, default_yscale);
			if(v < 0.01) {
				textbox_yscale.Text = "0.01";
				return;
			}
			if(v > 5.0) {
				textbox_yscale.Text = "5.0";
				return;
			}
			textbox_yscale.Text = parser.WriteValue(v);
		}

		/// <summary>
		/// Same pattern as textbox_yscale_Leave with the 0–256 range; −3 becomes "0.0".
		/// </summary>
		private void textbox_water_height_Leave(object sender, System.EventArgs e) {
			double v = parser.ParseDouble(textbox_water_height.Text, default_water_height);
			if(v < 0.0) {
				textbox_water_height.Text = "0.0";
				return;
			}
			if(v > 256.0) {
				textbox_water_height.Text = "256.0";
				return;
			}
			textbox_water_height.Text = parser.WriteValue(v);
		}

		private void textbox_seafloor_Leave(object sender, System.EventArgs e) {
			double v = parser.ParseDouble(textbox_seafloor.Text, default_seafloor);
			if(v < 0.0) {
				textbox_seafloor.Text = "0.0";
				return;
			}
			if(v > 256.0) {
				textbox_seafloor.Text = "256.0";
				return;
			}
			textbox_seafloor.Text = parser.WriteValue(v);
		}

		/// <summary>
		/// Integer counterpart of the handlers above, limited to −16..16; 20 becomes "16".
		/// </summary>
		private void textbox_tex_x_offset_Leave(object sender, System.EventArgs e) {
			int offset = parser.ParseInt(textbox_tex_x_offset.Text, default_x_offset);
			if(offset < -16) {
				textbox_tex_x_offset.Text = "-16";
				return;
			}
			if(offset > 16) {
				textbox_tex_x_offset.Text = "16";
				return;
			}
			textbox_tex_x_offset.Text = parser.WriteValue(offset);
		}
		
		private void textbox_tex_y_offset_Leave(object sender, System.EventArgs e) {
			int offset = parser.ParseInt(textbox_tex_y_offset.Text, default_y_offset);
			if(offset < -16) {
				textbox_tex_y_offset.Text = "-16";
				return;
			}
			if(offset > 16) {
				textbox_tex_y_offset.Text = "16";
				return;
			}
			textbox_tex_y_offset.Text = parser.WriteValue(offset);
		}

		/// <summary>
		/// Stores the controls' text rather than parsed numbers, so the values written are whatever
		/// the Leave handlers last left; world size goes to both GeometryTemplate.worldSize and
		/// Console.worldSize.
		/// </summary>
		private void button_ok_Click(object sender, System.EventArgs e) {
			terrain_con.SetValue("GeometryTemplate.yScale", textbox_yscale.Text);
			terrain_con.SetValue("GeometryTemplate.worldSize", combo_worldsize.Text);
			terrain_con.SetValue("Console.worldSize", combo_worldsize.Text);
			terrain_con.SetValue("GeometryTemplate.waterLevel", textbox_water_height.Text);
			terrain_con.SetValue("GeometryTemplate.seaFloorLevel", textbox_seafloor.Text);
			terrain_con.SetValue("GeometryTemplate.texOffsetX", textbox_tex_x_offset.Text);
			terrain_con.SetValue("GeometryTemplate.texOffsetY", textbox_tex_y_offset.Text);
			Close();
		}
	}
}
