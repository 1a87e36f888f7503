namespace HeightmapEditor {
	using System;
	using System.Timers;
	using System.Drawing;
	using System.IO;
	using System.Windows.Forms;

	using Microsoft.DirectX;
	using Microsoft.DirectX.Direct3D;
	using Microsoft.DirectX.DirectInput;

	public partial class HeightmapEditor : System.Windows.Forms.Form {
	
		/// <summary>
		/// Builds every menu, toolbar and context menu; the object toolbar starts hidden, the
		/// terrain toolbar starts shown.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(HeightmapEditor));
			this.status_bar = new System.Windows.Forms.StatusBar();
			this.status_bar_status = new System.Windows.Forms.StatusBarPanel();
			this.main_menu = new System.Windows.Forms.MainMenu();
			this.file_menu = new System.Windows.Forms.MenuItem();
			this.file_menu_new = new System.Windows.Forms.MenuItem();
			this.file_menu_open = new System.Windows.Forms.MenuItem();
			this.file_menu_seperator0 = new System.Windows.Forms.MenuItem();
			this.file_menu_save = new System.Windows.Forms.MenuItem();
			this.file_menu_saveas = new System.Windows.Forms.MenuItem();
			this.file_menu_seperator1 = new System.Windows.Forms.MenuItem();
			this.file_menu_import = new System.Windows.Forms.MenuItem();
			this.file_menu_import_8bitraw = new System.Windows.Forms.MenuItem();
			this.file_menu_import_bitmap = new System.Windows.Forms.MenuItem();
			this.file_menu_seperator_2 = new System.Windows.Forms.MenuItem();
			this.file_menu_exit = new System.Windows.Forms.MenuItem();
			this.edit_menu = new System.Windows.Forms.MenuItem();
			this.edit_menu_undo = new System.Windows.Forms.MenuItem();
			this.edit_menu_redo = new System.Windows.Forms.MenuItem();
			this.editor_menu_seperator0 = new System.Windows.Forms.MenuItem();
			this.edit_menu_goto = new System.Windows.Forms.MenuItem();
			this.edit_menu_refresh_resources = new System.Windows.Forms.MenuItem();
			this.options_menu = new System.Windows.Forms.MenuItem();
			this.options_program = new System.Windows.Forms.MenuItem();
			this.options_menu_osd = new System.Windows.Forms.MenuItem();
			this.options_menu_osd_position = new System.Windows.Forms.MenuItem();
			this.options_menu_osd_framerate = new System.Windows.Forms.MenuItem();
			this.options_menu_osd_tool = new System.Windows.Forms.MenuItem();
			this.options_menu_osd_mode = new System.Windows.Forms.MenuItem();
			this.editor_menu_seperator1 = new System.Windows.Forms.MenuItem();
			this.options_menu_autosmooth = new System.Windows.Forms.MenuItem();
			this.options_menu_rendering_water = new System.Windows.Forms.MenuItem();
			this.options_menu_objects = new System.Windows.Forms.MenuItem();
			this.options_menu_objects_gametype = new System.Windows.Forms.MenuItem();
			this.options_menu_objects_gametype_conquest = new System.Windows.Forms.MenuItem();
			this.options_menu_objects_gametype_ctf = new System.Windows.Forms.MenuItem();
			this.options_menu_objects_gametype_tdm = new System.Windows.Forms.MenuItem();
			this.options_menu_objects_seperator0 = new System.Windows.Forms.MenuItem();
			this.options_menu_objects_static = new System.Windows.Forms.MenuItem();
			this.options_menu_objects_soldiers = new System.Windows.Forms.MenuItem();
			this.options_menu_objects_controlpoints = new System.Windows.Forms.MenuItem();
			this.options_menu_objects_spawns = new System.Windows.Forms.MenuItem();
			this.map_menu = new System.Windows.Forms.MenuItem();
			this.map_menu_terrain = new System.Windows.Forms.MenuItem();
			this.help_menu = new System.Windows.Forms.MenuItem();
			this.help_menu_about = new System.Windows.Forms.MenuItem();
			this.help_menu_seperator0 = new System.Windows.Forms.MenuItem();
			this.help_menu_adapterinfo = new System.Windows.Forms.MenuItem();
			this.toolbar_image_list = new System.Windows.Forms.ImageList(this.components);
			this.toolbar = new System.Windows.Forms.ToolBar();
			this.toolbar_new = new System.Windows.Forms.ToolBarButton();
			this.toolbar_open = new System.Windows.Forms.ToolBarButton();
			this.toolbar_save = new System.Windows.Forms.ToolBarButton();
			this.toolbar_seperator0 = new System.Windows.Forms.ToolBarButton();
			this.toolbar_undo = new System.Windows.Forms.ToolBarButton();
			this.toolbar_redo = new System.Windows.Forms.ToolBarButton();
			this.toolbar_seperator1 = new System.Windows.Forms.ToolBarButton();
			this.toolbar_terrain_mode = new System.Windows.Forms.ToolBarButton();
			this.toolbar_object_mode = new System.Windows.Forms.ToolBarButton();
			this.toolbar_seperator3 = new System.Windows.Forms.ToolBarButton();
			this.toolbar_render_mode = new System.Windows.Forms.ToolBarButton();
			this.render_mode_context_menu = new System.Windows.Forms.ContextMenu();
			this.mode_context_textured = new System.Windows.Forms.MenuItem();
			this.mode_context_wireframe = new System.Windows.Forms.MenuItem();
			this.size_context_menu = new System.Windows.Forms.ContextMenu();
			this.size_context_1 = new System.Windows.Forms.MenuItem();
			this.size_context_2 = new System.Windows.Forms.MenuItem();
			this.size_context_3 = new System.Windows.Forms.MenuItem();
			this.size_context_4 = new System.Windows.Forms.MenuItem();
			this.size_context_5 = new System.Windows.Forms.MenuItem();
			this.size_context_6 = new System.Windows.Forms.MenuItem();
			this.size_context_7 = new System.Windows.Forms.MenuItem();
			this.size_context_8 = new System.Windows.Forms.MenuItem();
			this.size_context_9 = new System.Windows.Forms.MenuItem();
			this.size_context_10 = new System.Windows.Forms.MenuItem();
			this.size_context_15 = new System.Windows.Forms.MenuItem();
			this.size_context_20 = new System.Windows.Forms.MenuItem();
			this.size_context_25 = new System.Windows.Forms.MenuItem();
			this.size_context_50 = new System.Windows.Forms.MenuItem();
			this.terrain_context_menu = new System.Windows.Forms.ContextMenu();
			this.terrain_context_raise = new System.Windows.Forms.MenuItem();
			this.terrain_context_lower = new System.Windows.Forms.MenuItem();
			this.terrain_context_smooth = new System.Windows.Forms.MenuItem();
			this.terrain_context_sharpen = new System.Windows.Forms.MenuItem();
			this.terrain_context_flatten = new System.Windows.Forms.MenuItem();
			this.terrain_context_roughen = new System.Windows.Forms.MenuItem();
			this.terrain_context_fractal = new System.Windows.Forms.MenuItem();
			this.terrain_toolbar = new System.Windows.Forms.ToolBar();
			this.terrain_toolbar_increase = new System.Windows.Forms.ToolBarButton();
			this.terrain_toolbar_decrease = new System.Windows.Forms.ToolBarButton();
			this.terrain_toolbar_vertex = new System.Windows.Forms.ToolBarButton();
			this.terrain_toolbar_smooth = new System.Windows.Forms.ToolBarButton();
			this.terrain_toolbar_sharpen = new System.Windows.Forms.ToolBarButton();
			this.terrain_toolbar_flatten = new System.Windows.Forms.ToolBarButton();
			this.terrain_toolbar_setheight = new System.Windows.Forms.ToolBarButton();
			this.terrain_toolbar_roughen = new System.Windows.Forms.ToolBarButton();
			this.terrain_toolbar_seperator1 = new System.Windows.Forms.ToolBarButton();
			this.terrain_toolbar_info = new System.Windows.Forms.ToolBarButton();
			this.terrain_toolbar_seperator2 = new System.Windows.Forms.ToolBarButton();
			this.terrain_toolbar_allterrain = new System.Windows.Forms.ToolBarButton();
			this.terrain_toolbar_seperator3 = new System.Windows.Forms.ToolBarButton();
			this.terrain_toolbar_size = new System.Windows.Forms.ToolBarButton();
			this.objects_toolbar = new System.Windows.Forms.ToolBar();
			this.objects_toolbar_mode = new System.Windows.Forms.ToolBarButton();
			this.objects_toolbar_seperator0 = new System.Windows.Forms.ToolBarButton();
			this.objects_toolbar_selector = new System.Windows.Forms.ToolBarButton();
			this.objects_toolbar_seperator1 = new System.Windows.Forms.ToolBarButton();
			this.objects_toolbar_add = new System.Windows.Forms.ToolBarButton();
			this.objects_toolbar_remove = new System.Windows.Forms.ToolBarButton();
			this.objects_toolbar_clone = new System.Windows.Forms.ToolBarButton();
			this.objects_toolbar_seperator2 = new System.Windows.Forms.ToolBarButton();
			this.objects_toolbar_position = new System.Windows.Forms.ToolBarButton();
			this.objects_toolbar_rotation = new System.Windows.Forms.ToolBarButton();
			this.objects_toolbar_scale = new System.Windows.Forms.ToolBarButton();
			this.objects_toolbar_seperator3 = new System.Windows.Forms.ToolBarButton();
			this.objects_toolbar_manual = new System.Windows.Forms.ToolBarButton();
			this.objects_toolbar_seperator4 = new System.Windows.Forms.ToolBarButton();
			this.objects_toolbar_info = new System.Windows.Forms.ToolBarButton();
			this.object_mode_context = new System.Windows.Forms.ContextMenu();
			this.object_mode_context_static = new System.Windows.Forms.MenuItem();
			this.object_mode_context_spawn = new System.Windows.Forms.MenuItem();
			this.object_mode_context_soldier = new System.Windows.Forms.MenuItem();
			this.object_mode_context_control = new System.Windows.Forms.MenuItem();
			((System.ComponentModel.ISupportInitialize)(this.status_bar_status)).BeginInit();
			this.SuspendLayout();
			// 
			// status_bar
			// 
			this.status_bar.Location = new System.Drawing.Point(0, 244);
			this.status_bar.Name = "status_bar";
			this.status_bar.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] {
																						  this.status_bar_status});
			this.status_bar.ShowPanels = true;
			this.status_bar.Size = new System.Drawing.Size(292, 22);
			this.status_bar.TabIndex = 0;
			// 
			// status_bar_status
			// 
			this.status_bar_status.Alignment = System.Windows.Forms.HorizontalAlignment.Right;
			this.status_bar_status.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Spring;
			this.status_bar_status.BorderStyle = System.Windows.Forms.StatusBarPanelBorderStyle.None;
			this.status_bar_status.Text = "Ready";
			this.status_bar_status.Width = 276;
			// 
			// main_menu
			// 
			this.main_menu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						this.file_menu,
																						this.edit_menu,
																						this.options_menu,
																						this.map_menu,
																						this.help_menu});
			// 
			// file_menu
			// 
			this.file_menu.Index = 0;
			this.file_menu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					   this.file_menu_new,
																					   this.file_menu_open,
																					   this.file_menu_seperator0,
																					   this.file_menu_save,
																					   this.file_menu_saveas,
																					   this.file_menu_seperator1,
																					   this.file_menu_import,
																					   this.file_menu_seperator_2,
																					   this.file_menu_exit});
			this.file_menu.Text = "File";
			// 
			// file_menu_new
			// 
			this.file_menu_new.Index = 0;
			this.file_menu_new.Shortcut = System.Windows.Forms.Shortcut.CtrlN;
			this.file_menu_new.Text = "New";
			this.file_menu_new.Click += new System.EventHandler(this.file_menu_new_Click);
			// 
			// file_menu_open
			// 
			this.file_menu_open.Index = 1;
			this.file_menu_open.Shortcut = System.Windows.Forms.Shortcut.CtrlO;
			this.file_menu_open.Text = "Open";
			this.file_menu_open.Click += new System.EventHandler(this.file_menu_open_Click);
			// 
			// file_menu_seperator0
			// 
			this.file_menu_seperator0.Index = 2;
			this.file_menu_seperator0.Text = "-";
			// 
			// file_menu_save
			// 
			this.file_menu_save.Index = 3;
			this.file_menu_save.Text = "Save";
			this.file_menu_save.Click += new System.EventHandler(this.file_menu_save_Click);
			// 
			// file_menu_saveas
			// 
			this.file_menu_saveas.Index = 4;
			this.file_menu_saveas.Text = "Save As";
			this.file_menu_saveas.Click += new System.EventHandler(this.file_menu_saveas_Click);
			// 
			// file_menu_seperator1
			// 
			this.file_menu_seperator1.Index = 5;
			this.file_menu_seperator1.Text = "-";
			// 
			// file_menu_import
			// 
			this.file_menu_import.Index = 6;
			this.file_menu_import.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																							  this.file_menu_import_8bitraw,
																							  this.file_menu_import_bitmap});
			this.file_menu_import.Text = "Import";
			// 
			// file_menu_import_8bitraw
			// 
			this.file_menu_import_8bitraw.Index = 0;
			this.file_menu_import_8bitraw.Text = "8-Bit Raw Image";
			this.file_menu_import_8bitraw.Click += new System.EventHandler(this.file_menu_import_8bitraw_Click);
			// 
			// file_menu_import_bitmap
			// 
			this.file_menu_import_bitmap.Index = 1;
			this.file_menu_import_bitmap.Text = "Bitmap";
			this.file_menu_import_bitmap.Click += new System.EventHandler(this.file_menu_import_bitmap_Click);
			// 
			// file_menu_seperator_2
			// 
			this.file_menu_seperator_2.Index = 7;
			this.file_menu_seperator_2.Text = "-";
			// 
			// file_menu_exit
			// 
			this.file_menu_exit.Index = 8;
			this.file_menu_exit.Text = "Exit";
			this.file_menu_exit.Click += new System.EventHandler(this.file_menu_exit_Click);
			// 
			// edit_menu
			// 
			this.edit_menu.Index = 1;
			this.edit_menu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					   this.edit_menu_undo,
																					   this.edit_menu_redo,
																					   this.editor_menu_seperator0,
																					   this.edit_menu_goto,
																					   this.edit_menu_refresh_resources});
			this.edit_menu.Text = "Edit";
			// 
			// edit_menu_undo
			// 
			this.edit_menu_undo.Enabled = false;
			this.edit_menu_undo.Index = 0;
			this.edit_menu_undo.Shortcut = System.Windows.Forms.Shortcut.CtrlZ;
			this.edit_menu_undo.Text = "Undo";
			this.edit_menu_undo.Click += new System.EventHandler(this.edit_menu_undo_Click);
			// 
			// edit_menu_redo
			// 
			this.edit_menu_redo.Enabled = false;
			this.edit_menu_redo.Index = 1;
			this.edit_menu_redo.Shortcut = System.Windows.Forms.Shortcut.CtrlY;
			this.edit_menu_redo.Text = "Redo";
			this.edit_menu_redo.Click += new System.EventHandler(this.edit_menu_redo_Click);
			// 
			// editor_menu_seperator0
			// 
			this.editor_menu_seperator0.Index = 2;
			this.editor_menu_seperator0.Text = "-";
			// 
			// edit_menu_goto
			// 
			this.edit_menu_goto.Index = 3;
			this.edit_menu_goto.Shortcut = System.Windows.Forms.Shortcut.CtrlG;
			this.edit_menu_goto.Text = "Go To Coordinates...";
			this.edit_menu_goto.Click += new System.EventHandler(this.edit_menu_goto_Click);
			// 
			// edit_menu_refresh_resources
			// 
			this.edit_menu_refresh_resources.Index = 4;
			this.edit_menu_refresh_resources.Shortcut = System.Windows.Forms.Shortcut.F5;
			this.edit_menu_refresh_resources.Text = "Refresh Resources";
			this.edit_menu_refresh_resources.Click += new System.EventHandler(this.edit_menu_refresh_resources_Click);
			// 
			// options_menu
			// 
			this.options_menu.Index = 2;
			this.options_menu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						 this.options_program,
																						 this.options_menu_osd,
																						 this.editor_menu_seperator1,
																						 this.options_menu_autosmooth,
																						 this.options_menu_rendering_water,
																						 this.options_menu_objects});
			this.options_menu.Text = "Options";
			// 
			// options_program
			// 
			this.options_program.Index = 0;
			this.options_program.Text = "Program Options";
			this.options_program.Click += new System.EventHandler(this.options_program_Click);
			// 
			// options_menu_osd
			// 
			this.options_menu_osd.Index = 1;
			this.options_menu_osd.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																							  this.options_menu_osd_position,
																							  this.options_menu_osd_framerate,
																							  this.options_menu_osd_tool,
																							  this.options_menu_osd_mode});
			this.options_menu_osd.Text = "On-Screen Display";
			// 
			// options_menu_osd_position
			// 
			this.options_menu_osd_position.Checked = true;
			this.options_menu_osd_position.Index = 0;
			this.options_menu_osd_position.Text = "Position";
			this.options_menu_osd_position.Click += new System.EventHandler(this.options_menu_osd_position_Click);
			// 
			// options_menu_osd_framerate
			// 
			this.options_menu_osd_framerate.Checked = true;
			this.options_menu_osd_framerate.Index = 1;
			this.options_menu_osd_framerate.Text = "Framerate";
			this.options_menu_osd_framerate.Click += new System.EventHandler(this.options_menu_osd_framerate_Click);
			// 
			// options_menu_osd_tool
			// 
			this.options_menu_osd_tool.Checked = true;
			this.options_menu_osd_tool.Index = 2;
			this.options_menu_osd_tool.Text = "Tool";
			this.options_menu_osd_tool.Click += new System.EventHandler(this.options_menu_osd_tool_Click);
			// 
			// options_menu_osd_mode
			// 
			this.options_menu_osd_mode.Checked = true;
			this.options_menu_osd_mode.Index = 3;
			this.options_menu_osd_mode.Text = "Editor Mode";
			this.options_menu_osd_mode.Click += new System.EventHandler(this.options_menu_osd_mode_Click);
			// 
			// editor_menu_seperator1
			// 
			this.editor_menu_seperator1.Index = 2;
			this.editor_menu_seperator1.Text = "-";
			// 
			// options_menu_autosmooth
			// 
			this.options_menu_autosmooth.Index = 3;
			this.options_menu_autosmooth.Text = "Auto Smooth";
			this.options_menu_autosmooth.Click += new System.EventHandler(this.options_menu_autosmooth_Click);
			// 
			// options_menu_rendering_water
			// 
			this.options_menu_rendering_water.Index = 4;
			this.options_menu_rendering_water.Text = "Display Water";
			this.options_menu_rendering_water.Click += new System.EventHandler(this.options_menu_rendering_water_Click);
			// 
			// options_menu_objects
			// 
			this.options_menu_objects.Index = 5;
			this.options_menu_objects.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																								  this.options_menu_objects_gametype,
																								  this.options_menu_objects_seperator0,
																								  this.options_menu_objects_static,
																								  this.options_menu_objects_soldiers,
																								  this.options_menu_objects_controlpoints,
																								  this.options_menu_objects_spawns});
			this.options_menu_objects.Text = "Objects";
			// 
			// options_menu_objects_gametype
			// 
			this.options_menu_objects_gametype.Index = 0;
			this.options_menu_objects_gametype.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																										   this.options_menu_objects_gametype_conquest,
																										   this.options_menu_objects_gametype_ctf,
																										   this.options_menu_objects_gametype_tdm});
			this.options_menu_objects_gametype.Text = "GameType";
			// 
			// options_menu_objects_gametype_conquest
			// 
			this.options_menu_objects_gametype_conquest.Checked = true;
			this.options_menu_objects_gametype_conquest.Index = 0;
			this.options_menu_objects_gametype_conquest.Text = "Conquest";
			this.options_menu_objects_gametype_conquest.Click += new System.EventHandler(this.options_menu_objects_gametype_conquest_Click);
			// 
			// options_menu_objects_gametype_ctf
			// 
			this.options_menu_objects_gametype_ctf.Index = 1;
			this.options_menu_objects_gametype_ctf.Text = "CTF";
			this.options_menu_objects_gametype_ctf.Click += new System.EventHandler(this.options_menu_objects_gametype_ctf_Click);
			// 
			// options_menu_objects_gametype_tdm
			// 
			this.options_menu_objects_gametype_tdm.Index = 2;
			this.options_menu_objects_gametype_tdm.Text = "TDM";
			this.options_menu_objects_gametype_tdm.Click += new System.EventHandler(this.options_menu_objects_gametype_tdm_Click);
			// 
			// options_menu_objects_seperator0
			// 
			this.options_menu_objects_seperator0.Index = 1;
			this.options_menu_objects_seperator0.Text = "-";
			// 
			// options_menu_objects_static
			// 
			this.options_menu_objects_static.Index = 2;
			this.options_menu_objects_static.Text = "Static Objects";
			this.options_menu_objects_static.Click += new System.EventHandler(this.options_menu_objects_static_Click);
			// 
			// options_menu_objects_soldiers
			// 
			this.options_menu_objects_soldiers.Index = 3;
			this.options_menu_objects_soldiers.Text = "Soldier Spawns";
			this.options_menu_objects_soldiers.Click += new System.EventHandler(this.options_menu_objects_soldiers_Click);
			// 
			// options_menu_objects_controlpoints
			// 
			this.options_menu_objects_controlpoints.Index = 4;
			this.options_menu_objects_controlpoints.Text = "Control Points";
			this.options_menu_objects_controlpoints.Click += new System.EventHandler(this.options_menu_objects_controlpoints_Click);
			// 
			// options_menu_objects_spawns
			// 
			this.options_menu_objects_spawns.Index = 5;
			this.options_menu_objects_spawns.Text = "Object Spawns";
			this.options_menu_objects_spawns.Click += new System.EventHandler(this.options_menu_objects_spawns_Click);
			// 
			// map_menu
			// 
			this.map_menu.Index = 3;
			this.map_menu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.map_menu_terrain});
			this.map_menu.Text = "Map Properties";
			// 
			// map_menu_terrain
			// 
			this.map_menu_terrain.Index = 0;
			this.map_menu_terrain.Text = "Terrain.con";
			this.map_menu_terrain.Click += new System.EventHandler(this.map_menu_terrain_Click);
			// 
			// help_menu
			// 
			this.help_menu.Index = 4;
			this.help_menu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					   this.help_menu_about,
																					   this.help_menu_seperator0,
																					   this.help_menu_adapterinfo});
			this.help_menu.Text = "Help";
			// 
			// help_menu_about
			// 
			this.help_menu_about.Index = 0;
			this.help_menu_about.Text = "About";
			this.help_menu_about.Click += new System.EventHandler(this.help_menu_about_Click);
			// 
			// help_menu_seperator0
			// 
			this.help_menu_seperator0.Index = 1;
			this.help_menu_seperator0.Text = "-";
			// 
			// help_menu_adapterinfo
			// 
			this.help_menu_adapterinfo.Index = 2;
			this.help_menu_adapterinfo.Text = "Adapter Information";
			this.help_menu_adapterinfo.Click += new System.EventHandler(this.help_menu_adapterinfo_Click);
			// 
			// toolbar_image_list
			// 
			this.toolbar_image_list.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
			this.toolbar_image_list.ImageSize = new System.Drawing.Size(16, 16);
			this.toolbar_image_list.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("toolbar_image_list.ImageStream")));
			this.toolbar_image_list.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// toolbar
			// 
			this.toolbar.Appearance = System.Windows.Forms.ToolBarAppearance.Flat;
			this.toolbar.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
																					   this.toolbar_new,
																					   this.toolbar_open,
																					   this.toolbar_save,
																					   this.toolbar_seperator0,
																					   this.toolbar_undo,
																					   this.toolbar_redo,
																					   this.toolbar_seperator1,
																					   this.toolbar_terrain_mode,
																					   this.toolbar_object_mode,
																					   this.toolbar_seperator3,
																					   this.toolbar_render_mode});
			this.toolbar.DropDownArrows = true;
			this.toolbar.ImageList = this.toolbar_image_list;
			this.toolbar.Name = "toolbar";
			this.toolbar.ShowToolTips = true;
			this.toolbar.Size = new System.Drawing.Size(292, 25);
			this.toolbar.TabIndex = 0;
			this.toolbar.Wrappable = false;
			this.toolbar.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.toolbar_ButtonClick);
			// 
			// toolbar_new
			// 
			this.toolbar_new.ImageIndex = 0;
			this.toolbar_new.ToolTipText = "New Heightmap";
			// 
			// toolbar_open
			// 
			this.toolbar_open.ImageIndex = 1;
			this.toolbar_open.ToolTipText = "Open Heightmap";
			// 
			// toolbar_save
			// 
			this.toolbar_save.ImageIndex = 2;
			this.toolbar_save.ToolTipText = "Save Heightmap";
			// 
			// toolbar_seperator0
			// 
			this.toolbar_seperator0.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			// 
			// toolbar_undo
			// 
			this.toolbar_undo.Enabled = false;
			this.toolbar_undo.ImageIndex = 3;
			this.toolbar_undo.ToolTipText = "Undo";
			// 
			// toolbar_redo
			// 
			this.toolbar_redo.Enabled = false;
			this.toolbar_redo.ImageIndex = 4;
			this.toolbar_redo.ToolTipText = "Redo";
			// 
			// toolbar_seperator1
			// 
			this.toolbar_seperator1.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			// 
			// toolbar_terrain_mode
			// 
			this.toolbar_terrain_mode.ImageIndex = 14;
			this.toolbar_terrain_mode.Style = System.Windows.Forms.ToolBarButtonStyle.ToggleButton;
			// 
			// toolbar_object_mode
			// 
			this.toolbar_object_mode.ImageIndex = 15;
			this.toolbar_object_mode.Style = System.Windows.Forms.ToolBarButtonStyle.ToggleButton;
			// 
			// toolbar_seperator3
			// 
			this.toolbar_seperator3.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			// 
			// toolbar_render_mode
			// 
			this.toolbar_render_mode.DropDownMenu = this.render_mode_context_menu;
			this.toolbar_render_mode.ImageIndex = 11;
			this.toolbar_render_mode.ToolTipText = "Rendering Mode";
			// 
			// render_mode_context_menu
			// 
			this.render_mode_context_menu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																									  this.mode_context_textured,
																									  this.mode_context_wireframe});
			// 
			// mode_context_textured
			// 
			this.mode_context_textured.Checked = true;
			this.mode_context_textured.Index = 0;
			this.mode_context_textured.RadioCheck = true;
			this.mode_context_textured.Text = "Textured";
			this.mode_context_textured.Click += new System.EventHandler(this.mode_context_textured_Click);
			// 
			// mode_context_wireframe
			// 
			this.mode_context_wireframe.Index = 1;
			this.mode_context_wireframe.RadioCheck = true;
			this.mode_context_wireframe.Text = "Wireframe";
			this.mode_context_wireframe.Click += new System.EventHandler(this.mode_context_wireframe_Click);
			// 
			// size_context_menu
			// 
			this.size_context_menu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																							   this.size_context_1,
																							   this.size_context_2,
																							   this.size_context_3,
																							   this.size_context_4,
																							   this.size_context_5,
																							   this.size_context_6,
																							   this.size_context_7,
																							   this.size_context_8,
																							   this.size_context_9,
																							   this.size_context_10,
																							   this.size_context_15,
																							   this.size_context_20,
																							   this.size_context_25,
																							   this.size_context_50});
			// 
			// size_context_1
			// 
			this.size_context_1.Checked = true;
			this.size_context_1.Index = 0;
			this.size_context_1.RadioCheck = true;
			this.size_context_1.Text = "Size 1";
			this.size_context_1.Click += new System.EventHandler(this.size_context_1_Click);
			// 
			// size_context_2
			// 
			this.size_context_2.Index = 1;
			this.size_context_2.RadioCheck = true;
			this.size_context_2.Text = "Size 2";
			this.size_context_2.Click += new System.EventHandler(this.size_context_2_Click);
			// 
			// size_context_3
			// 
			this.size_context_3.Index = 2;
			this.size_context_3.RadioCheck = true;
			this.size_context_3.Text = "Size 3";
			this.size_context_3.Click += new System.EventHandler(this.size_context_3_Click);
			// 
			// size_context_4
			// 
			this.size_context_4.Index = 3;
			this.size_context_4.RadioCheck = true;
			this.size_context_4.Text = "Size 4";
			this.size_context_4.Click += new System.EventHandler(this.size_context_4_Click);
			// 
			// size_context_5
			// 
			this.size_context_5.Index = 4;
			this.size_context_5.RadioCheck = true;
			this.size_context_5.Text = "Size 5";
			this.size_context_5.Click += new System.EventHandler(this.size_context_5_Click);
			// 
			// size_context_6
			// 
			this.size_context_6.Index = 5;
			this.size_context_6.RadioCheck = true;
			this.size_context_6.Text = "Size 6";
			this.size_context_6.Click += new System.EventHandler(this.size_context_6_Click);
			// 
			// size_context_7
			// 
			this.size_context_7.Index = 6;
			this.size_context_7.RadioCheck = true;
			this.size_context_7.Text = "Size 7";
			this.size_context_7.Click += new System.EventHandler(this.size_context_7_Click);
			// 
			// size_context_8
			// 
			this.size_context_8.Index = 7;
			this.size_context_8.RadioCheck = true;
			this.size_context_8.Text = "Size 8";
			this.size_context_8.Click += new System.EventHandler(this.size_context_8_Click);
			// 
			// size_context_9
			// 
			this.size_context_9.Index = 8;
			this.size_context_9.RadioCheck = true;
			this.size_context_9.Text = "Size 9";
			this.size_context_9.Click += new System.EventHandler(this.size_context_9_Click);
			// 
			// size_context_10
			// 
			this.size_context_10.Index = 9;
			this.size_context_10.RadioCheck = true;
			this.size_context_10.Text = "Size 10";
			this.size_context_10.Click += new System.EventHandler(this.size_context_10_Click);
			// 
			// size_context_15
			// 
			this.size_context_15.Index = 10;
			this.size_context_15.RadioCheck = true;
			this.size_context_15.Text = "Size 15";
			this.size_context_15.Click += new System.EventHandler(this.size_context_15_Click);
			// 
			// size_context_20
			// 
			this.size_context_20.Index = 11;
			this.size_context_20.RadioCheck = true;
			this.size_context_20.Text = "Size 20";
			this.size_context_20.Click += new System.EventHandler(this.size_context_20_Click);
			// 
			// size_context_25
			// 
			this.size_context_25.Index = 12;
			this.size_context_25.RadioCheck = true;
			this.size_context_25.Text = "Size 25";
			this.size_context_25.Click += new System.EventHandler(this.size_context_25_Click);
			// 
			// size_context_50
			// 
			this.size_context_50.Index = 13;
			this.size_context_50.RadioCheck = true;
			this.size_context_50.Text = "Size 50";
			this.size_context_50.Click += new System.EventHandler(this.size_context_50_Click);
			// 
			// terrain_context_menu
			// 
			this.terrain_context_menu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																								  this.terrain_context_raise,
																								  this.terrain_context_lower,
																								  this.terrain_context_smooth,
																								  this.terrain_context_sharpen,
																								  this.terrain_context_flatten,
																								  this.terrain_context_roughen,
																								  this.terrain_context_fractal});
			// 
			// terrain_context_raise
			// 
			this.terrain_context_raise.Index = 0;
			this.terrain_context_raise.Text = "Raise All Terrain";
			this.terrain_context_raise.Click += new System.EventHandler(this.terrain_context_raise_Click);
			// 
			// terrain_context_lower
			// 
			this.terrain_context_lower.Index = 1;
			this.terrain_context_lower.Text = "Lower All Terrain";
			this.terrain_context_lower.Click += new System.EventHandler(this.terrain_context_lower_Click);
			// 
			// terrain_context_smooth
			// 
			this.terrain_context_smooth.Index = 2;
			this.terrain_context_smooth.Text = "Smooth All Terrain";
			this.terrain_context_smooth.Click += new System.EventHandler(this.terrain_context_smooth_Click);
			// 
			// terrain_context_sharpen
			// 
			this.terrain_context_sharpen.Index = 3;
			this.terrain_context_sharpen.Text = "Sharpen All Terrain";
			this.terrain_context_sharpen.Click += new System.EventHandler(this.terrain_context_sharpen_Click);
			// 
			// terrain_context_flatten
			// 
			this.terrain_context_flatten.Index = 4;
			this.terrain_context_flatten.Text = "Flatten All Terrain";
			this.terrain_context_flatten.Click += new System.EventHandler(this.terrain_context_flatten_Click);
			// 
			// terrain_context_roughen
			// 
			this.terrain_context_roughen.Index = 5;
			this.terrain_context_roughen.Text = "Roughen All Terrain";
			this.terrain_context_roughen.Click += new System.EventHandler(this.terrain_context_roughen_Click);
			// 
			// terrain_context_fractal
			// 
			this.terrain_context_fractal.Index = 6;
			this.terrain_context_fractal.Text = "Fractal All Terrain";
			this.terrain_context_fractal.Click += new System.EventHandler(this.terrain_context_fractal_Click);
			// 
			// terrain_toolbar
			// 
			this.terrain_toolbar.Appearance = System.Windows.Forms.ToolBarAppearance.Flat;
			this.terrain_toolbar.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
																							   this.terrain_toolbar_increase,
																							   this.terrain_toolbar_decrease,
																							   this.terrain_toolbar_vertex,
																							   this.terrain_toolbar_smooth,
																							   this.terrain_toolbar_sharpen,
																							   this.terrain_toolbar_flatten,
																							   this.terrain_toolbar_setheight,
																							   this.terrain_toolbar_roughen,
																							   this.terrain_toolbar_seperator1,
																							   this.terrain_toolbar_info,
																							   this.terrain_toolbar_seperator2,
																							   this.terrain_toolbar_allterrain,
																							   this.terrain_toolbar_seperator3,
																							   this.terrain_toolbar_size});
			this.terrain_toolbar.Dock = System.Windows.Forms.DockStyle.Right;
			this.terrain_toolbar.DropDownArrows = true;
			this.terrain_toolbar.ImageList = this.toolbar_image_list;
			this.terrain_toolbar.Location = new System.Drawing.Point(268, 25);
			this.terrain_toolbar.Name = "terrain_toolbar";
			this.terrain_toolbar.ShowToolTips = true;
			this.terrain_toolbar.Size = new System.Drawing.Size(24, 219);
			this.terrain_toolbar.TabIndex = 1;
			this.terrain_toolbar.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.terrain_toolbar_ButtonClick);
			// 
			// terrain_toolbar_increase
			// 
			this.terrain_toolbar_increase.ImageIndex = 5;
			this.terrain_toolbar_increase.Pushed = true;
			this.terrain_toolbar_increase.Style = System.Windows.Forms.ToolBarButtonStyle.ToggleButton;
			this.terrain_toolbar_increase.ToolTipText = "Increase Terrain";
			// 
			// terrain_toolbar_decrease
			// 
			this.terrain_toolbar_decrease.ImageIndex = 6;
			this.terrain_toolbar_decrease.Style = System.Windows.Forms.ToolBarButtonStyle.ToggleButton;
			this.terrain_toolbar_decrease.ToolTipText = "Decrease Terrain";
			// 
			// terrain_toolbar_vertex
			// 
			this.terrain_toolbar_vertex.ImageIndex = 26;
			this.terrain_toolbar_vertex.Style = System.Windows.Forms.ToolBarButtonStyle.ToggleButton;
			this.terrain_toolbar_vertex.ToolTipText = "Edit Terrain Vertex";
			// 
			// terrain_toolbar_smooth
			// 
			this.terrain_toolbar_smooth.ImageIndex = 7;
			this.terrain_toolbar_smooth.Style = System.Windows.Forms.ToolBarButtonStyle.ToggleButton;
			this.terrain_toolbar_smooth.ToolTipText = "Smooth Terrain";
			// 
			// terrain_toolbar_sharpen
			// 
			this.terrain_toolbar_sharpen.ImageIndex = 13;
			this.terrain_toolbar_sharpen.Style = System.Windows.Forms.ToolBarButtonStyle.ToggleButton;
			this.terrain_toolbar_sharpen.ToolTipText = "Sharpen Terrain";
			// 
			// terrain_toolbar_flatten
			// 
			this.terrain_toolbar_flatten.ImageIndex = 8;
			this.terrain_toolbar_flatten.Style = System.Windows.Forms.ToolBarButtonStyle.ToggleButton;
			this.terrain_toolbar_flatten.ToolTipText = "Flatten Terrain";
			// 
			// terrain_toolbar_setheight
			// 
			this.terrain_toolbar_setheight.ImageIndex = 27;
			this.terrain_toolbar_setheight.Style = System.Windows.Forms.ToolBarButtonStyle.ToggleButton;
			this.terrain_toolbar_setheight.ToolTipText = "Set Terrain Height";
			// 
			// terrain_toolbar_roughen
			// 
			this.terrain_toolbar_roughen.ImageIndex = 9;
			this.terrain_toolbar_roughen.Style = System.Windows.Forms.ToolBarButtonStyle.ToggleButton;
			this.terrain_toolbar_roughen.ToolTipText = "Roughen Terrain";
			// 
			// terrain_toolbar_seperator1
			// 
			this.terrain_toolbar_seperator1.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			// 
			// terrain_toolbar_info
			// 
			this.terrain_toolbar_info.ImageIndex = 24;
			this.terrain_toolbar_info.Style = System.Windows.Forms.ToolBarButtonStyle.ToggleButton;
			this.terrain_toolbar_info.ToolTipText = "Terrain Information";
			// 
			// terrain_toolbar_seperator2
			// 
			this.terrain_toolbar_seperator2.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			// 
			// terrain_toolbar_allterrain
			// 
			this.terrain_toolbar_allterrain.ImageIndex = 12;
			this.terrain_toolbar_allterrain.ToolTipText = "Modify All Terrain";
			// 
			// terrain_toolbar_seperator3
			// 
			this.terrain_toolbar_seperator3.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			// 
			// terrain_toolbar_size
			// 
			this.terrain_toolbar_size.ImageIndex = 10;
			this.terrain_toolbar_size.ToolTipText = "Size Factor";
			// 
			// objects_toolbar
			// 
			this.objects_toolbar.Appearance = System.Windows.Forms.ToolBarAppearance.Flat;
			this.objects_toolbar.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
																								this.objects_toolbar_mode,
																								this.objects_toolbar_seperator0,
																								this.objects_toolbar_add,
																								this.objects_toolbar_remove,
																								this.objects_toolbar_clone,
																								this.objects_toolbar_seperator1,
																								this.objects_toolbar_selector,
																								this.objects_toolbar_seperator2,
																								this.objects_toolbar_position,
																								this.objects_toolbar_rotation,
																								this.objects_toolbar_scale,
																								this.objects_toolbar_seperator3,
																								this.objects_toolbar_manual,
																								this.objects_toolbar_seperator4,
																								this.objects_toolbar_info});
			this.objects_toolbar.Dock = System.Windows.Forms.DockStyle.Right;
			this.objects_toolbar.DropDownArrows = true;
			this.objects_toolbar.ImageList = this.toolbar_image_list;
			this.objects_toolbar.Location = new System.Drawing.Point(244, 25);
			this.objects_toolbar.Name = "objects_toolbar";
			this.objects_toolbar.ShowToolTips = true;
			this.objects_toolbar.Size = new System.Drawing.Size(24, 219);
			this.objects_toolbar.TabIndex = 2;
			this.objects_toolbar.Visible = false;
			this.objects_toolbar.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.objects_toolbar_ButtonClick);
			// 
			// objects_toolbar_mode
			// 
			this.objects_toolbar_mode.ImageIndex = 15;
			this.objects_toolbar_mode.ToolTipText = "Select Object Type";
			// 
			// objects_toolbar_seperator0
			// 
			this.objects_toolbar_seperator0.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			// 
			// objects_toolbar_selector
			// 
			this.objects_toolbar_selector.ImageIndex = 29;
			this.objects_toolbar_selector.Style = System.Windows.Forms.ToolBarButtonStyle.ToggleButton;
			this.objects_toolbar_selector.ToolTipText = "Select Objects";
			// 
			// objects_toolbar_seperator1
			// 
			this.objects_toolbar_seperator1.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			// 
			// objects_toolbar_add
			// 
			this.objects_toolbar_add.ImageIndex = 22;
			this.objects_toolbar_add.Style = System.Windows.Forms.ToolBarButtonStyle.ToggleButton;
			this.objects_toolbar_add.ToolTipText = "Insert New Object";
			// 
			// objects_toolbar_remove
			// 
			this.objects_toolbar_remove.ImageIndex = 23;
			this.objects_toolbar_remove.ToolTipText = "Remove Object";
			// 
			// objects_toolbar_clone
			// 
			this.objects_toolbar_clone.ImageIndex = 28;
			this.objects_toolbar_clone.Style = System.Windows.Forms.ToolBarButtonStyle.ToggleButton;
			this.objects_toolbar_clone.ToolTipText = "Clone Object";
			// 
			// objects_toolbar_seperator2
			// 
			this.objects_toolbar_seperator2.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			// 
			// objects_toolbar_position
			// 
			this.objects_toolbar_position.ImageIndex = 19;
			this.objects_toolbar_position.Style = System.Windows.Forms.ToolBarButtonStyle.ToggleButton;
			this.objects_toolbar_position.ToolTipText = "Object Position";
			// 
			// objects_toolbar_rotation
			// 
			this.objects_toolbar_rotation.ImageIndex = 20;
			this.objects_toolbar_rotation.Style = System.Windows.Forms.ToolBarButtonStyle.ToggleButton;
			this.objects_toolbar_rotation.ToolTipText = "Object Rotation";
			// 
			// objects_toolbar_scale
			// 
			this.objects_toolbar_scale.ImageIndex = 21;
			this.objects_toolbar_scale.Style = System.Windows.Forms.ToolBarButtonStyle.ToggleButton;
			this.objects_toolbar_scale.ToolTipText = "Object Scale";
			// 
			// objects_toolbar_seperator3
			// 
			this.objects_toolbar_seperator3.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			// 
			// objects_toolbar_manual
			// 
			this.objects_toolbar_manual.ImageIndex = 25;
			this.objects_toolbar_manual.Style = System.Windows.Forms.ToolBarButtonStyle.ToggleButton;
			this.objects_toolbar_manual.ToolTipText = "Manually Edit Object";
			// 
			// objects_toolbar_seperator4
			// 
			this.objects_toolbar_seperator4.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			// 
			// objects_toolbar_info
			// 
			this.objects_toolbar_info.ImageIndex = 24;
			this.objects_toolbar_info.ToolTipText = "Object Information";
			// 
			// object_mode_context
			// 
			this.object_mode_context.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																								 this.object_mode_context_static,
																								 this.object_mode_context_spawn,
																								 this.object_mode_context_soldier,
																								 this.object_mode_context_control});
			// 
			// object_mode_context_static
			// 
			this.object_mode_context_static.Checked = true;
			this.object_mode_context_static.Index = 0;
			this.object_mode_context_static.RadioCheck = true;
			this.object_mode_context_static.Text = "Static Objects";
			this.object_mode_context_static.Click += new System.EventHandler(this.object_mode_context_static_Click);
			// 
			// object_mode_context_spawn
			// 
			this.object_mode_context_spawn.Index = 1;
			this.object_mode_context_spawn.RadioCheck = true;
			this.object_mode_context_spawn.Text = "Spawn Objects";
			this.object_mode_context_spawn.Click += new System.EventHandler(this.object_mode_context_spawn_Click);
			// 
			// object_mode_context_soldier
			// 
			this.object_mode_context_soldier.Index = 2;
			this.object_mode_context_soldier.RadioCheck = true;
			this.object_mode_context_soldier.Text = "Soldier Spawns";
			this.object_mode_context_soldier.Click += new System.EventHandler(this.object_mode_context_soldier_Click);
			// 
			// object_mode_context_control
			// 
			this.object_mode_context_control.Index = 3;
			this.object_mode_context_control.RadioCheck = true;
			this.object_mode_context_control.Text = "Control Points";
			this.object_mode_context_control.Click += new System.EventHandler(this.object_mode_context_control_Click);
			// 
			// HeightmapEditor
			// 
			this.AutoScale = false;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.objects_toolbar,
																		  this.terrain_toolbar,
																		  this.status_bar,
																		  this.toolbar});
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Menu = this.main_menu;
			this.Name = "HeightmapEditor";
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "Battlefield 1942 Map Editor";
			this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.mouse_down_handler);
			this.Closing += new System.ComponentModel.CancelEventHandler(this.form_closing);
			this.SizeChanged += new System.EventHandler(this.form_resize);
			this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.mouse_up_handler);
			this.Move += new System.EventHandler(this.form_moved);
			this.Activated += new System.EventHandler(this.form_activated);
			this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.mouse_move_handler);
			((System.ComponentModel.ISupportInitialize)(this.status_bar_status)).EndInit();
			this.ResumeLayout(false);

		}
	}
}
