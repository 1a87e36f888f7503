/*
 * Event handlers for the editor form's lifecycle, menus, context menus and toolbars, each turning
 * a user action into a change of shared form state and, where needed, a call that rebuilds or
 * resets rendering data. Toggle handlers follow one pattern: flip a field, persist it through
 * configuration under a fixed key, then bring the menu check mark in line. The update_* helpers
 * work out every check mark, pushed button or visible toolbar in a group from a single field, so
 * handlers set the field first and call the helper afterwards. Changes to visible objects or game
 * type rebuild the object vertex buffer, while option, resource and terrain-config changes go
 * through ResetGraphics.
 */
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace HeightmapEditor
{
	public partial class HeightmapEditor : System.Windows.Forms.Form
	{
		/// <summary>
		/// Form is closing, handle unload of our data
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void form_closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Are we sure?
			if(System.Windows.Forms.MessageBox.Show("Are you sure you want to exit?", "Are you sure?", System.Windows.Forms.MessageBoxButtons.YesNo) == System.Windows.Forms.DialogResult.No)
			{
				// Setting Cancel keeps the form open, and the early return also skips
				// FreeDirectInput and UninitializeGraphics, so input and graphics stay alive when
				// the user answers No; on Yes, DirectInput is freed before the graphics library.
				e.Cancel = true;
				return;
			}

			// Free up directinput
			FreeDirectInput();

			// Free up the graphics lib
			UninitializeGraphics();

		}

		/// <summary>
		/// Form activated, reacquire the keyboard
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void form_activated(object sender, System.EventArgs e)
		{
			// Reacquire keyboard
			if(keyboard_device != null)
			{
				// Acquire can throw, and the empty catch swallows that.
				try
				{
					// Because the timer is enabled on the line after Acquire, keyboard_timer is
					// switched on only when acquisition succeeds; on failure it keeps whatever
					// state it had.
					keyboard_device.Acquire();
					keyboard_timer.Enabled = true;
				}
				catch { }
			}
		}

		/// <summary>
		/// Everything repaints itself!
		/// </summary>
		/// <param name="e"></param>
		protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
		{
			// Render is called from here only when some other form is the active one and a
			// rendering device exists; with no device, painting does nothing.
			if(System.Windows.Forms.Form.ActiveForm != this && rendering_device != null)
				Render();
		}

		/// <summary>
		/// If our form is resizing or something, reset things
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void form_resize(object sender, System.EventArgs e)
		{
			// Width and Height are stored only in the Normal state, so the saved size is the
			// restored window size rather than the maximized or minimized bounds.
			if(WindowState == System.Windows.Forms.FormWindowState.Normal)
			{
				configuration.SetValue("form_width", Width);
				configuration.SetValue("form_height", Height);
			}

			// The state is saved for Normal and Maximized but never for Minimized, so a Minimized
			// value is never written to the configuration.
			if(WindowState != System.Windows.Forms.FormWindowState.Minimized)
				configuration.SetValue("form_state", WindowState);

			// Only the do_resize flag is raised here and nothing is rebuilt inside the handler; a
			// hidden or minimized form leaves the flag untouched.
			if(Visible && WindowState != System.Windows.Forms.FormWindowState.Minimized)
			{
				do_resize = true;
			}
		}

		/// <summary>
		/// moved
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void form_moved(object sender, System.EventArgs e)
		{
			// Same rule as form_resize: the position is saved only in the Normal state, so
			// maximizing does not overwrite the restored location.
			if(WindowState == System.Windows.Forms.FormWindowState.Normal)
			{
				configuration.SetValue("form_x_position", Location.X);
				configuration.SetValue("form_y_position", Location.Y);
			}

			// Kept in step with form_resize, so moving and resizing write the same form_state key
			// under the same condition.
			if(WindowState != System.Windows.Forms.FormWindowState.Minimized)
				configuration.SetValue("form_state", WindowState);
		}

		/// <summary>
		/// New Map
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void file_menu_new_Click(object sender, System.EventArgs e)
		{
			// The File menu items delegate to the same io_ methods that the main toolbar buttons
			// call, so both paths share one behavior.
			io_new_map();
		}

		/// <summary>
		/// Open Map
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void file_menu_open_Click(object sender, System.EventArgs e)
		{
			io_load_map();
		}

		/// <summary>
		/// Save Map
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void file_menu_save_Click(object sender, System.EventArgs e)
		{
			// Save goes through io_save_map, the same call the toolbar save button makes.
			io_save_map();
		}

		/// <summary>
		/// Save Map As
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void file_menu_saveas_Click(object sender, System.EventArgs e)
		{
			// Save As has no toolbar counterpart and is reached only from this menu item.
			io_saveas_map();
		}

		/// <summary>
		/// Import 8-Bit Raw
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void file_menu_import_8bitraw_Click(object sender, System.EventArgs e)
		{
			// Display
			System.Windows.Forms.OpenFileDialog of = new System.Windows.Forms.OpenFileDialog();
			// The dialog accepts a single .raw file, resolves shortcuts to their target, and
			// RestoreDirectory puts the working directory back after it closes.
			of.Title = "Import 8-Bit Raw Heightmap";
			of.Filter = "RAW Image (*.raw)|*.raw";
			of.Multiselect = false;
			of.DereferenceLinks = true;
			of.RestoreDirectory = true;

			// Load
			if(of.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				// x_size stays 0 when the file information or its length cannot be read, because
				// the catch below is empty; LoadForm then gets 0 as its suggested size.
				int x_size = 0;
				System.IO.FileInfo fi;
				try
				{
					fi = new System.IO.FileInfo(of.FileName);
					// The suggestion assumes a square map with one byte per sample, so the side is
					// the truncated square root of the byte count: a 65536-byte file gives 256,
					// and a 66000-byte file also gives 256 (256.9 truncated).
					x_size = (int)(System.Math.Sqrt(fi.Length));
				}
				catch { }

				// Get imported size
				LoadForm lf = new LoadForm(x_size);
				// Cancelling the size dialog abandons the import with the current map untouched;
				// the heightmap is built from lf.x_size and lf.y_size, which the user may have
				// changed from the suggestion.
				if(lf.ShowDialog() == System.Windows.Forms.DialogResult.OK)
				{

					// Set our status
					status_bar_status.Text = "Loading...";

					// Load
					try
					{
						CreateHeightmap(of.FileName, lf.x_size, lf.y_size, FileType.Raw8Bit);
						
					}
					catch
					{
						// After this message the return skips ResetGraphics and the reset to
						// "Ready", so the status bar keeps showing "Loading...".
						System.Windows.Forms.MessageBox.Show("This is an invalid 8-Bit heightmap file.\nUnable to import.");
						return;
					}

					// Reset
					ResetGraphics();
					
					// Reached only after CreateHeightmap succeeded and ResetGraphics ran.
					status_bar_status.Text = "Ready";
				}
			}
		}

		/// <summary>
		/// Import Bitmap Image
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void file_menu_import_bitmap_Click(object sender, System.EventArgs e)
		{
			// Display
			System.Windows.Forms.OpenFileDialog of = new System.Windows.Forms.OpenFileDialog();
			of.Title = "Import Bitmap Heightmap";
			// Same dialog setup as the raw import, limited to a single .bmp file.
			of.Filter = "Bitmap Image (*.bmp)|*.bmp";
			of.Multiselect = false;
			of.DereferenceLinks = true;
			of.RestoreDirectory = true;

			// Load
			if(of.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				// Set our status
				status_bar_status.Text = "Loading...";

				// Load
				try
				{
					// Bitmap imports always pass a fixed 128 by 128 size and show no size dialog,
					// unlike the raw import, which asks for dimensions.
					CreateHeightmap(of.FileName, 128, 128, FileType.Bitmap);
						
				}
				catch
				{
					// As with the raw import, the return skips ResetGraphics and leaves the status
					// text at "Loading...".
					System.Windows.Forms.MessageBox.Show("This is an invalid Bitmap heightmap file.\nUnable to import.");
					return;
				}

				// Reset
				ResetGraphics();
					
				status_bar_status.Text = "Ready";
			}
		}

		/// <summary>
		/// Exit Application
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void file_menu_exit_Click(object sender, System.EventArgs e)
		{
			// Close goes through the form's normal closing sequence rather than ending the
			// application directly.
			Close();
		}

		/// <summary>
		/// Undo
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void edit_menu_undo_Click(object sender, System.EventArgs e)
		{
			// Undo and redo share undo_last_change and redo_last_change with the matching main
			// toolbar buttons.
			undo_last_change();
		}

		/// <summary>
		/// Redo
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void edit_menu_redo_Click(object sender, System.EventArgs e)
		{
			redo_last_change();
		}

		/// <summary>
		/// Goto
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void edit_menu_goto_Click(object sender, System.EventArgs e)
		{
			// The camera position is in world units and the Goto dialog works in map cells, so
			// both coordinates are divided by scale_factor and truncated: with scale_factor 10, a
			// camera X of 357 becomes cell 35. map.Width and map.Height are read here, so a map
			// must be loaded.
			Goto g = new Goto(this, scale_factor, (int)(position.X / scale_factor), (int)(position.Y / scale_factor), map.Width, map.Height);
			if(g.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				// The chosen cell is multiplied back into world units (cell 35 becomes 350), so
				// the camera lands on a cell boundary.
				SetCamera(g.selected_x * scale_factor, g.selected_y * scale_factor);
			}
		}

		/// <summary>
		/// Refresh Resources
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void edit_menu_refresh_resources_Click(object sender, System.EventArgs e)
		{
			// Make sure
			if(rendering_device == null)
				return;

			// Reload!
			map.reload_resources();
		
			// Reset
			ResetGraphics();
		}

		/// <summary>
		/// Options
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void options_program_Click(object sender, System.EventArgs e)
		{
			// Display
			Options o = new Options(this);
			// Only OK applies anything; update_options runs before ResetGraphics, and cancelling
			// leaves the display as it was.
			if(o.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				// Show us our new stuf
				update_options();

				// Reset our graphics
				ResetGraphics();
			}
		}

		/// <summary>
		/// OSD Position
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void options_menu_osd_position_Click(object sender, System.EventArgs e)
		{
			// Here the menu item's own Checked state picks the new value, and
			// osd_display_position, the configuration key and the check mark are all set to its
			// opposite together; they must stay in step for the next click to flip correctly.
			if(options_menu_osd_position.Checked)
			{
				osd_display_position = false;
				configuration.SetValue("osd_position_checked", false);
				options_menu_osd_position.Checked = false;
			}
			else
			{
				osd_display_position = true;
				configuration.SetValue("osd_position_checked", true);
				options_menu_osd_position.Checked = true;
			}
		}

		/// <summary>
		/// OSD Framerate
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void options_menu_osd_framerate_Click(object sender, System.EventArgs e)
		{
			// Same pattern as the position toggle, driven by the check mark and persisted under
			// osd_framerate_checked.
			if(options_menu_osd_framerate.Checked)
			{
				osd_display_framerate = false;
				configuration.SetValue("osd_framerate_checked", false);
				options_menu_osd_framerate.Checked = false;
			}
			else
			{
				osd_display_framerate = true;
				configuration.SetValue("osd_framerate_checked", true);
				options_menu_osd_framerate.Checked = true;
			}
		}

		/// <summary>
		/// OSD Tool
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void options_menu_osd_tool_Click(object sender, System.EventArgs e)
		{
			// Same pattern, persisted under osd_tool_checked.
			if(options_menu_osd_tool.Checked)
			{
				osd_display_tool = false;
				configuration.SetValue("osd_tool_checked", false);
				options_menu_osd_tool.Checked = false;
			}
			else
			{
				osd_display_tool = true;
				configuration.SetValue("osd_tool_checked", true);
				options_menu_osd_tool.Checked = true;
			}
		}

		/// <summary>
		/// OSD Mode
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void options_menu_osd_mode_Click(object sender, System.EventArgs e)
		{
			// Same pattern, persisted under osd_mode_checked.
			if(options_menu_osd_mode.Checked)
			{
				osd_display_mode = false;
				configuration.SetValue("osd_mode_checked", false);
				options_menu_osd_mode.Checked = false;
			}
			else
			{
				osd_display_mode = true;
				configuration.SetValue("osd_mode_checked", true);
				options_menu_osd_mode.Checked = true;
			}
		}

		/// <summary>
		/// Auto Smooth
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void options_menu_autosmooth_Click(object sender, System.EventArgs e)
		{
			// Unlike the OSD toggles, this one reads the auto_smooth field rather than the check
			// mark, so the field is the source of truth and the check mark is only written.
			if(auto_smooth)
			{
				auto_smooth = false;
				configuration.SetValue("auto_smooth", false);
				options_menu_autosmooth.Checked = false;
			}
			else
			{
				auto_smooth = true;
				configuration.SetValue("auto_smooth", true);
				options_menu_autosmooth.Checked = true;
			}
		}

		/// <summary>
		/// Rendering Water
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void options_menu_rendering_water_Click(object sender, System.EventArgs e)
		{
			// Like auto smooth, the render_water field decides the flip, and the configuration key
			// is display_water rather than the field's name.
			if(render_water)
			{
				render_water = false;
				configuration.SetValue("display_water", false);
				options_menu_rendering_water.Checked = false;
			}
			else
			{
				render_water = true;
				configuration.SetValue("display_water", true);
				options_menu_rendering_water.Checked = true;
			}
		}

		/// <summary>
		/// Make all off
		/// </summary>
		private void update_objects_menu()
		{
			// All four items are cleared first and then set from their flags, so each check mark
			// ends equal to its flag whatever it was before.
			options_menu_objects_static.Checked = false;
			options_menu_objects_controlpoints.Checked = false;
			options_menu_objects_spawns.Checked = false;
			options_menu_objects_soldiers.Checked = false;

			if(display_static) options_menu_objects_static.Checked = true;
			if(display_control) options_menu_objects_controlpoints.Checked = true;
			// The spawns item shows display_objects and the soldiers item shows display_spawns;
			// the click handlers below use the same pairing.
			if(display_objects) options_menu_objects_spawns.Checked = true;
			if(display_spawns) options_menu_objects_soldiers.Checked = true;
		}

		/// <summary>
		/// Toggle Static
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void options_menu_objects_static_Click(object sender, System.EventArgs e)
		{
			// Each object toggle flips its flag and persists it under a key with the flag's name,
			// then rebuilds the object vertex buffer before the menu is re-synced from all four
			// flags.
			if(display_static)
			{
				display_static = false;
				configuration.SetValue("display_static", false);
			}
			else
			{
				display_static = true;
				configuration.SetValue("display_static", true);
			}
			CreateObjectVertexBuffer();
			update_objects_menu();
		}

		/// <summary>
		/// Toggle Soldiers
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void options_menu_objects_soldiers_Click(object sender, System.EventArgs e)
		{
			// The soldiers item flips display_spawns.
			if(display_spawns)
			{
				display_spawns = false;
				configuration.SetValue("display_spawns", false);
			}
			else
			{
				display_spawns = true;
				configuration.SetValue("display_spawns", true);
			}
			CreateObjectVertexBuffer();
			update_objects_menu();
		}

		/// <summary>
		/// Toggle Control Points
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void options_menu_objects_controlpoints_Click(object sender, System.EventArgs e)
		{
			// The control points item flips display_control.
			if(display_control)
			{
				display_control = false;
				configuration.SetValue("display_control", false);
			}
			else
			{
				display_control = true;
				configuration.SetValue("display_control", true);
			}
			CreateObjectVertexBuffer();
			update_objects_menu();
		}

		/// <summary>
		/// Toggle Spawns
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void options_menu_objects_spawns_Click(object sender, System.EventArgs e)
		{
			// The spawns item flips display_objects.
			if(display_objects)
			{
				display_objects = false;
				configuration.SetValue("display_objects", false);
			}
			else
			{
				display_objects = true;
				configuration.SetValue("display_objects", true);
			}
			CreateObjectVertexBuffer();
			update_objects_menu();
		}

		/// <summary>
		/// Same clear-then-set pattern; game_type is compared as an exact, case-sensitive string,
		/// so any value other than the three listed leaves all three items unchecked.
		/// </summary>
		private void update_gametype_menu()
		{
			options_menu_objects_gametype_conquest.Checked = false;
			options_menu_objects_gametype_ctf.Checked = false;
			options_menu_objects_gametype_tdm.Checked = false;

			if(game_type == "conquest") options_menu_objects_gametype_conquest.Checked = true;
			else if(game_type == "ctf") options_menu_objects_gametype_ctf.Checked = true;
			else if(game_type == "tdm") options_menu_objects_gametype_tdm.Checked = true;
		}

		/// <summary>
		/// Conquest
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void options_menu_objects_gametype_conquest_Click(object sender, System.EventArgs e)
		{
			// Clicking the type that is already selected does nothing, so there is no
			// configuration write and no buffer rebuild.
			if(game_type != "conquest")
			{
				game_type = "conquest";
				// With no map loaded, the choice is still kept in game_type and the configuration,
				// and only the map assignment is skipped.
				if(map != null)
					map.GameType = "conquest";
				configuration.SetValue("game_type", "conquest");
				update_gametype_menu();
				// The vertex buffer is rebuilt last, after map.GameType and the check marks have
				// been updated.
				CreateObjectVertexBuffer();
			}
		}

		/// <summary>
		/// CTF
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void options_menu_objects_gametype_ctf_Click(object sender, System.EventArgs e)
		{
			// Same steps as the conquest handler, for "ctf".
			if(game_type != "ctf")
			{
				game_type = "ctf";
				if(map != null)
					map.GameType = "ctf";
				configuration.SetValue("game_type", "ctf");
				update_gametype_menu();
				CreateObjectVertexBuffer();
			}
		}

		/// <summary>
		/// TDM
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void options_menu_objects_gametype_tdm_Click(object sender, System.EventArgs e)
		{
			// Same steps as the conquest handler, for "tdm".
			if(game_type != "tdm")
			{
				game_type = "tdm";
				if(map != null)
					map.GameType = "tdm";
				configuration.SetValue("game_type", "tdm");
				update_gametype_menu();
				CreateObjectVertexBuffer();
			}
		}

		/// <summary>
		/// Edit Terrain Config
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void map_menu_terrain_Click(object sender, System.EventArgs e)
		{
			// Display
			TerrainConEditor tce = new TerrainConEditor(map.FileName, map.terrain_con);
			// The editor is built from map.FileName and map.terrain_con, so a map must be loaded.
			// Cancel reloads nothing; on OK the local config is reloaded before ResetGraphics, and
			// MoveCamera is then called with zero offsets.
			if(tce.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				// Reload
				map.reload_local_con();

				// Reload
				ResetGraphics();

				// Reset Camera
				MoveCamera(0, 0, 0);
			}
		}

		/// <summary>
		/// About
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void help_menu_about_Click(object sender, System.EventArgs e)
		{
			// Display
			About a = new About();
			// Show is modeless, so each click opens another About window and the editor stays
			// usable meanwhile.
			a.Show();
		}

		/// <summary>
		/// Adapter Information
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void help_menu_adapterinfo_Click(object sender, System.EventArgs e)
		{
			// rendering_device is read directly, so an initialized device is required; the values
			// come from its capability structure and its available texture memory.
			System.Windows.Forms.MessageBox.Show("Rendering Device Capabilities:\nMax Primitives: " + rendering_device.DeviceCaps.MaxPrimitiveCount +
				"\nMax Vertex Indices: " + rendering_device.DeviceCaps.MaxVertexIndex + "\nHW T&L: " + rendering_device.DeviceCaps.DeviceCaps.SupportsHardwareTransformAndLight +
				"\nDevice Type: " + rendering_device.DeviceCaps.DeviceType + "\nAvailable Texture Memory: " + rendering_device.AvailableTextureMemory, "Adapter Information");
		}

		/// <summary>
		/// Update the editor size context menu
		/// </summary>
		private void update_size_context()
		{
			// Set
			if(increment_factor == 1)	size_context_1.Checked = true;
			else size_context_1.Checked = false;	
			// Each item is compared on its own, so exactly one item is checked when
			// increment_factor is 1 to 10, 15, 20, 25 or 50, and none is checked for any other
			// value.
			if(increment_factor == 2)	size_context_2.Checked = true;
			else size_context_2.Checked = false;	
			if(increment_factor == 3)	size_context_3.Checked = true;
			else size_context_3.Checked = false;	
			if(increment_factor == 4)	size_context_4.Checked = true;
			else size_context_4.Checked = false;	
			if(increment_factor == 5)	size_context_5.Checked = true;
			else size_context_5.Checked = false;	
			if(increment_factor == 6)	size_context_6.Checked = true;
			else size_context_6.Checked = false;	
			if(increment_factor == 7)	size_context_7.Checked = true;
			else size_context_7.Checked = false;	
			if(increment_factor == 8)	size_context_8.Checked = true;
			else size_context_8.Checked = false;	
			if(increment_factor == 9)	size_context_9.Checked = true;
			else size_context_9.Checked = false;	
			if(increment_factor == 10)	size_context_10.Checked = true;
			else size_context_10.Checked = false;	
			if(increment_factor == 15)	size_context_15.Checked = true;
			else size_context_15.Checked = false;	
			if(increment_factor == 20)	size_context_20.Checked = true;
			else size_context_20.Checked = false;	
			if(increment_factor == 25)	size_context_25.Checked = true;
			else size_context_25.Checked = false;	
			if(increment_factor == 50)	size_context_50.Checked = true;
			else size_context_50.Checked = false;			
		}

		/// <summary>
		/// 1
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void size_context_1_Click(object sender, System.EventArgs e)
		{
			// Each size handler sets increment_factor and radius_factor to the same value, then
			// re-syncs all thirteen check marks.
			increment_factor = 1;
			radius_factor = 1;
			update_size_context();
		}

		/// <summary>
		/// 2
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void size_context_2_Click(object sender, System.EventArgs e)
		{
			// Same as size 1 with the value 2; the handlers up to 50 differ only in this number.
			increment_factor = 2;
			radius_factor = 2;
			update_size_context();
		}

		/// <summary>
		/// 3
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void size_context_3_Click(object sender, System.EventArgs e)
		{
			increment_factor = 3;
			radius_factor = 3;
			update_size_context();
		}

		/// <summary>
		/// 4
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void size_context_4_Click(object sender, System.EventArgs e)
		{
			increment_factor = 4;
			radius_factor = 4;
			update_size_context();
		}

		/// <summary>
		/// 5
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void size_context_5_Click(object sender, System.EventArgs e)
		{
			increment_factor = 5;
			radius_factor = 5;
			update_size_context();
		}

		/// <summary>
		/// 6
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void size_context_6_Click(object sender, System.EventArgs e)
		{
			increment_factor = 6;
			radius_factor = 6;
			update_size_context();
		}

		/// <summary>
		/// 7
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void size_context_7_Click(object sender, System.EventArgs e)
		{
			increment_factor = 7;
			radius_factor = 7;
			update_size_context();
		}

		/// <summary>
		/// 8
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void size_context_8_Click(object sender, System.EventArgs e)
		{
			increment_factor = 8;
			radius_factor = 8;
			update_size_context();
		}

		/// <summary>
		/// 9
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void size_context_9_Click(object sender, System.EventArgs e)
		{
			increment_factor = 9;
			radius_factor = 9;
			update_size_context();
		}

		/// <summary>
		/// 10
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void size_context_10_Click(object sender, System.EventArgs e)
		{
			increment_factor = 10;
			radius_factor = 10;
			update_size_context();
		}

		/// <summary>
		/// 15
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void size_context_15_Click(object sender, System.EventArgs e)
		{
			increment_factor = 15;
			radius_factor = 15;
			update_size_context();
		}

		/// <summary>
		/// 20
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void size_context_20_Click(object sender, System.EventArgs e)
		{
			increment_factor = 20;
			radius_factor = 20;
			update_size_context();
		}

		/// <summary>
		/// 25
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void size_context_25_Click(object sender, System.EventArgs e)
		{
			increment_factor = 25;
			radius_factor = 25;
			update_size_context();
		}

		/// <summary>
		/// 50
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void size_context_50_Click(object sender, System.EventArgs e)
		{
			increment_factor = 50;
			radius_factor = 50;
			update_size_context();
		}

		/// <summary>
		/// Texture
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void mode_context_textured_Click(object sender, System.EventArgs e)
		{
			// The two render-mode items are mutually exclusive and are set directly, with no
			// helper and no configuration write.
			terrain_fill_mode = FillMode.Solid;
			mode_context_textured.Checked = true;
			mode_context_wireframe.Checked = false;
		}

		/// <summary>
		/// Wireframe
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void mode_context_wireframe_Click(object sender, System.EventArgs e)
		{
			// Wireframe changes only terrain_fill_mode; nothing is reset or rebuilt.
			terrain_fill_mode = FillMode.WireFrame;
			mode_context_textured.Checked = false;
			mode_context_wireframe.Checked = true;
		}

		/// <summary>
		/// Raise All
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void terrain_context_raise_Click(object sender, System.EventArgs e)
		{
			// undo_set_mark is called before edit_all_terrain so that the mark comes ahead of the
			// whole-map change in the undo history; every whole-terrain command below uses the
			// same order.
			undo_set_mark();
			edit_all_terrain(TerrainTool.Increase);
		}

		/// <summary>
		/// Lower All
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void terrain_context_lower_Click(object sender, System.EventArgs e)
		{
			undo_set_mark();
			edit_all_terrain(TerrainTool.Decrease);
		}

		/// <summary>
		/// Smooth All
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void terrain_context_smooth_Click(object sender, System.EventArgs e)
		{
			undo_set_mark();
			edit_all_terrain(TerrainTool.Smooth);
		}

		/// <summary>
		/// Sharpen All
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void terrain_context_sharpen_Click(object sender, System.EventArgs e)
		{
			undo_set_mark();
			edit_all_terrain(TerrainTool.Sharpen);
		}

		/// <summary>
		/// Flatten All
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void terrain_context_flatten_Click(object sender, System.EventArgs e)
		{
			undo_set_mark();
			edit_all_terrain(TerrainTool.Flatten);
		}

		/// <summary>
		/// Roughen All
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void terrain_context_roughen_Click(object sender, System.EventArgs e)
		{
			undo_set_mark();
			edit_all_terrain(TerrainTool.Roughen);
		}

		/// <summary>
		/// Fractal All
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void terrain_context_fractal_Click(object sender, System.EventArgs e)
		{
			undo_set_mark();
			edit_all_terrain(TerrainTool.Fractal);
		}

		/// <summary>
		/// Update object mode context menu
		/// </summary>
		private void update_object_mode_context()
		{
			// Set
			if(current_object_mode == ObjectMode.Static)	object_mode_context_static.Checked = true;
			else object_mode_context_static.Checked = false;	
			// Same one-of-four pattern as update_size_context, keyed on current_object_mode.
			if(current_object_mode == ObjectMode.Spawn)	object_mode_context_spawn.Checked = true;
			else object_mode_context_spawn.Checked = false;	
			if(current_object_mode == ObjectMode.Soldier)	object_mode_context_soldier.Checked = true;
			else object_mode_context_soldier.Checked = false;
			if(current_object_mode == ObjectMode.Control)	object_mode_context_control.Checked = true;
			else object_mode_context_control.Checked = false;

			// Clear up clone array
			object_clone_id = -1;
			// RemoveRange over the whole count empties the selection list, and object_clone_id is
			// reset to -1 just before, so switching object mode drops any selection and clone
			// source.
			object_selector.RemoveRange(0, object_selector.Count);
			// The selector vertex buffer is recreated after the list is emptied.
			CreateObjectSelectorVertexBuffer();

		}

		/// <summary>
		/// Static
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void object_mode_context_static_Click(object sender, System.EventArgs e)
		{
			current_object_mode = ObjectMode.Static;
			// ImageIndex picks the mode button's image from the toolbar's image list; the four
			// object modes use indices 15 to 18.
			objects_toolbar_mode.ImageIndex = 15;
			update_object_mode_context();
		}

		/// <summary>
		/// Spawn
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void object_mode_context_spawn_Click(object sender, System.EventArgs e)
		{
			current_object_mode = ObjectMode.Spawn;
			objects_toolbar_mode.ImageIndex = 16;
			update_object_mode_context();
		}

		/// <summary>
		/// Soldier
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void object_mode_context_soldier_Click(object sender, System.EventArgs e)
		{
			current_object_mode = ObjectMode.Soldier;
			objects_toolbar_mode.ImageIndex = 17;
			update_object_mode_context();
		}

		/// <summary>
		/// Control
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void object_mode_context_control_Click(object sender, System.EventArgs e)
		{
			current_object_mode = ObjectMode.Control;
			objects_toolbar_mode.ImageIndex = 18;
			update_object_mode_context();
		}

		/// <summary>
		/// Update editing mode toolbar
		/// </summary>
		private void update_toolbar()
		{
			// Turn 'em off!
			terrain_toolbar.Visible = false;
			// Both toolbars are hidden first, so at most one is visible afterwards, and a mode
			// other than Terrain or Objects leaves both hidden.
			objects_toolbar.Visible = false;

			// Set
			if(current_mode == EditorMode.Terrain)
			{
				// The pushed mode button and the visible sub-toolbar are set together for the
				// current mode.
				toolbar_terrain_mode.Pushed = true;
				terrain_toolbar.Visible = true;
			}
			else toolbar_terrain_mode.Pushed = false;
			if(current_mode == EditorMode.Objects)
			{
				toolbar_object_mode.Pushed = true;
				objects_toolbar.Visible = true;
			}
			else toolbar_object_mode.Pushed = false;
		}

		/// <summary>
		/// Main Toolbar
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void toolbar_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e)
		{
			// The file and undo buttons form one else-if chain, and the mode and render buttons
			// are tested with separate ifs; since each event carries one button, at most one
			// branch runs.
			if(e.Button == toolbar_new)
				io_new_map();
			else if(e.Button == toolbar_open)
				io_load_map();
			else if(e.Button == toolbar_save)
				io_save_map();
			else if(e.Button == toolbar_undo)
				undo_last_change();
			else if(e.Button == toolbar_redo)
				redo_last_change();
			if(e.Button == toolbar_terrain_mode)
			{
				// The mode is set before update_toolbar, which works out the button and toolbar
				// visibility from current_mode.
				current_mode = EditorMode.Terrain;
				update_toolbar();
			}
			if(e.Button == toolbar_object_mode)
			{
				current_mode = EditorMode.Objects;
				update_toolbar();
			}
			if(e.Button == toolbar_render_mode)
			{
				// The render-mode popup is anchored at the button's bottom-right corner, in form
				// coordinates as passed to Show(this, p).
				System.Drawing.Point p = new System.Drawing.Point(e.Button.Rectangle.Location.X + e.Button.Rectangle.Width, e.Button.Rectangle.Location.Y + e.Button.Rectangle.Height);
				render_mode_context_menu.Show(this, p);
			}
		}

		/// <summary>
		/// Update terrain editing mode toolbar
		/// </summary>
		private void update_terrain_toolbar()
		{
			// Same one-pushed-button pattern for the nine terrain tools.
			if(current_terrain_tool == TerrainTool.Increase)
				terrain_toolbar_increase.Pushed = true;
			else
				terrain_toolbar_increase.Pushed = false;
			if(current_terrain_tool == TerrainTool.Decrease)
				terrain_toolbar_decrease.Pushed = true;
			else
				terrain_toolbar_decrease.Pushed = false;
			if(current_terrain_tool == TerrainTool.Smooth)
				terrain_toolbar_smooth.Pushed = true;
			else
				terrain_toolbar_smooth.Pushed = false;
			if(current_terrain_tool == TerrainTool.Sharpen)
				terrain_toolbar_sharpen.Pushed = true;
			else
				terrain_toolbar_sharpen.Pushed = false;
			if(current_terrain_tool == TerrainTool.Flatten)
				terrain_toolbar_flatten.Pushed = true;
			else
				terrain_toolbar_flatten.Pushed = false;
			if(current_terrain_tool == TerrainTool.Roughen)
				terrain_toolbar_roughen.Pushed = true;
			else
				terrain_toolbar_roughen.Pushed = false;
			if(current_terrain_tool == TerrainTool.SetHeight)
				terrain_toolbar_setheight.Pushed = true;
			else
				terrain_toolbar_setheight.Pushed = false;
			if(current_terrain_tool == TerrainTool.Vertex)
				terrain_toolbar_vertex.Pushed = true;
			else
				terrain_toolbar_vertex.Pushed = false;
			if(current_terrain_tool == TerrainTool.Info)
				terrain_toolbar_info.Pushed = true;
			else
				terrain_toolbar_info.Pushed = false;
		}

		/// <summary>
		/// Terrain Toolbar
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void terrain_toolbar_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e)
		{
			// Tool buttons set current_terrain_tool and then re-sync the pushed states; the last
			// two buttons open popup menus instead of changing the tool.
			if(e.Button == terrain_toolbar_increase)
			{
				current_terrain_tool = TerrainTool.Increase;
				update_terrain_toolbar();
			}
			else if(e.Button == terrain_toolbar_decrease)
			{
				current_terrain_tool = TerrainTool.Decrease;
				update_terrain_toolbar();
			}
			else if(e.Button == terrain_toolbar_smooth)
			{
				current_terrain_tool = TerrainTool.Smooth;
				update_terrain_toolbar();
			}
			else if(e.Button == terrain_toolbar_sharpen)
			{
				current_terrain_tool = TerrainTool.Sharpen;
				update_terrain_toolbar();
			}
			else if(e.Button == terrain_toolbar_flatten)
			{
				current_terrain_tool = TerrainTool.Flatten;
				update_terrain_toolbar();
			}
			else if(e.Button == terrain_toolbar_roughen)
			{
				current_terrain_tool = TerrainTool.Roughen;
				update_terrain_toolbar();
			}
			else if(e.Button == terrain_toolbar_setheight)
			{
				current_terrain_tool = TerrainTool.SetHeight;
				update_terrain_toolbar();
			}
			else if(e.Button == terrain_toolbar_vertex)
			{
				current_terrain_tool = TerrainTool.Vertex;
				update_terrain_toolbar();
			}
			else if(e.Button == terrain_toolbar_info)
			{
				current_terrain_tool = TerrainTool.Info;
				update_terrain_toolbar();
			}
			else if(e.Button == terrain_toolbar_allterrain)
			{
				// The popup point is the button's X plus the form width minus half the button
				// width, and the button's Y plus twice its height: a button at X 40, 24 wide, in
				// an 800-wide form gives X 828, and at Y 0 with height 22 gives Y 44.
				System.Drawing.Point p = new System.Drawing.Point(e.Button.Rectangle.Location.X + this.Width - (e.Button.Rectangle.Width / 2), e.Button.Rectangle.Location.Y + (e.Button.Rectangle.Height * 2));
				terrain_context_menu.Show(this, p);
			}
			else if(e.Button == terrain_toolbar_size)
			{
				System.Drawing.Point p = new System.Drawing.Point(e.Button.Rectangle.Location.X + this.Width - (e.Button.Rectangle.Width / 2), e.Button.Rectangle.Location.Y + (e.Button.Rectangle.Height * 2));
				// The size menu opens at the same computed point as the whole-terrain menu.
				size_context_menu.Show(this, p);
			}
		}

		/// <summary>
		/// Update object editing mode toolbar
		/// </summary>
		private void update_objects_toolbar()
		{
			// Same one-pushed-button pattern for the seven object tools; after the buttons are
			// synced, object_clone_id is reset to -1, so any re-sync of this toolbar also clears
			// the clone source.
			if(current_object_tool == ObjectTool.Selector)
				objects_toolbar_selector.Pushed = true;
			else
				objects_toolbar_selector.Pushed = false;
			if(current_object_tool == ObjectTool.Add)
				objects_toolbar_add.Pushed = true;
			else
				objects_toolbar_add.Pushed = false;
			if(current_object_tool == ObjectTool.Clone)
				objects_toolbar_clone.Pushed = true;
			else
				objects_toolbar_clone.Pushed = false;
			if(current_object_tool == ObjectTool.Position)
				objects_toolbar_position.Pushed = true;
			else
				objects_toolbar_position.Pushed = false;
			if(current_object_tool == ObjectTool.Rotation)
				objects_toolbar_rotation.Pushed = true;
			else
				objects_toolbar_rotation.Pushed = false;
			if(current_object_tool == ObjectTool.Scale)
				objects_toolbar_scale.Pushed = true;
			else
				objects_toolbar_scale.Pushed = false;
			if(current_object_tool == ObjectTool.Manual)
				objects_toolbar_manual.Pushed = true;
			else
				objects_toolbar_manual.Pushed = false;

			// Clear up clone array
			object_clone_id = -1;
		}

	}
}
