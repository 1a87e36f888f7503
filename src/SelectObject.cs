/*
 * Lets the user choose one or several objects from a list of ids. Each row shows the "ObjectType"
 * entry found in the ObjectsFile for that id. After the dialog closes, the caller reads
 * GetSelectedObjects, which maps the chosen rows back to ids through the stored id array.
 */
using System;
using System.Collections;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace HeightmapEditor {
	/// <summary>
	/// Select one of a possible list of objects.
	/// </summary>
	public class SelectObject : System.Windows.Forms.Form {
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.ListBox object_listbox;
		private System.Windows.Forms.Button ok_button;
		private System.Windows.Forms.Button cancel_button;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		private bool multiple_select = false;
		private int[] object_ids;
		private ObjectsFile objects;
		/// <summary>
		/// Set only by the Cancel handler. Esc also routes there, through CancelButton.
		/// </summary>
		private bool cancelled = false;

		public int[] GetSelectedObjects {
			get {
				// Returns null both when the dialog was cancelled and when nothing was selected.
				if(!cancelled && object_listbox.SelectedIndices.Count > 0){
					int[] selected = new int[object_listbox.SelectedIndices.Count];
					int i = 0;
					foreach(int index in object_listbox.SelectedIndices){
						// Row index equals array index because the constructor adds rows in
						// id-array order.
						selected[i++] = object_ids[index];
					}
					return selected;
				}else{
					return null;
				}
			}
		}

		public SelectObject(int[] object_ids, ObjectsFile  objects, bool multiple_select){
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			this.object_ids = object_ids;
			this.objects = objects;
			this.multiple_select = multiple_select;
			if(this.multiple_select)
				object_listbox.SelectionMode = SelectionMode.MultiExtended;
			else
				object_listbox.SelectionMode = SelectionMode.One;
			// A duplicate id, or two objects of the same type, shows as identical rows. A row's
			// position is the only thing that tells them apart.
			for(int i=0;i < object_ids.Length;i++){
				Hashtable entry = objects[object_ids[i]];
				object_listbox.Items.Add(entry["ObjectType"]);
			}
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
			this.object_listbox = new System.Windows.Forms.ListBox();
			this.ok_button = new System.Windows.Forms.Button();
			this.cancel_button = new System.Windows.Forms.Button();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.AddRange(new System.Windows.Forms.Control[] {
																					this.object_listbox});
			this.groupBox1.Location = new System.Drawing.Point(8, 8);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(168, 160);
			this.groupBox1.TabIndex = 0;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Please Pick One...";
			// 
			// object_listbox
			// 
			this.object_listbox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.object_listbox.Location = new System.Drawing.Point(8, 16);
			this.object_listbox.Name = "object_listbox";
			this.object_listbox.ScrollAlwaysVisible = true;
			this.object_listbox.Size = new System.Drawing.Size(152, 132);
			this.object_listbox.TabIndex = 0;
			// 
			// ok_button
			// 
			this.ok_button.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.ok_button.FlatStyle = FlatStyle.Flat;
			this.ok_button.Location = new System.Drawing.Point(32, 176);
			this.ok_button.Name = "ok_button";
			this.ok_button.Size = new System.Drawing.Size(56, 20);
			this.ok_button.TabIndex = 1;
			this.ok_button.Text = "Select";
			this.ok_button.Click += new System.EventHandler(this.ok_button_Click);
			// 
			// cancel_button
			// 
			this.cancel_button.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancel_button.FlatStyle = FlatStyle.Flat;
			this.cancel_button.Location = new System.Drawing.Point(96, 176);
			this.cancel_button.Name = "cancel_button";
			this.cancel_button.Size = new System.Drawing.Size(56, 20);
			this.cancel_button.TabIndex = 2;
			this.cancel_button.Text = "Cancel";
			this.cancel_button.Click += new System.EventHandler(this.cancel_button_Click);
			// 
			// SelectObject
			// 
			this.AcceptButton = this.ok_button;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.cancel_button;
			this.ClientSize = new System.Drawing.Size(186, 208);
			this.ControlBox = false;
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.cancel_button,
																		  this.ok_button,
																		  this.groupBox1});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.Name = "SelectObject";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Select an Object";
			this.groupBox1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Closing a modal form hides it without disposing it, so the listbox selection can still
		/// be read afterwards.
		/// </summary>
		private void ok_button_Click(object sender, System.EventArgs e) {
			this.Close();
		}

		private void cancel_button_Click(object sender, System.EventArgs e) {
			cancelled = true;
			this.Close();
		}
	}
}
