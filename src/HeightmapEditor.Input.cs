/*
 * Handles the heightmap editor window's user input: the object toolbar, map file commands, undo
 * and redo, a DirectInput keyboard poll on a timer, mouse editing and Direct3D device setup.
 * Keyboard and mouse handlers share modifier flags, button-down flags and last cursor positions,
 * so a press in mouse_down_handler sets up what mouse_move_handler continues until
 * mouse_up_handler clears it. Every edit first pushes a clone of the whole map with undo_set_mark,
 * and undo or redo swaps the map object and rebuilds each vertex buffer from it. The keyboard and
 * mouse shortcuts reuse the same menu click handlers and tool fields as the toolbars.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;

using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX.DirectInput;

using Direct3D = Microsoft.DirectX.Direct3D;
using DirectX = Microsoft.DirectX;
using DirectInput = Microsoft.DirectX.DirectInput;
namespace HeightmapEditor
{
	public partial class HeightmapEditor : System.Windows.Forms.Form
	{	
		/// <summary>
		/// Each toolbar button either picks the current object tool and refreshes the toolbar, or
		/// acts at once on the selection (remove, info); the mode button only opens its context
		/// menu.
		/// </summary>
		private void objects_toolbar_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e)
		{
			if(e.Button == objects_toolbar_mode)
			{
				// Places the menu half a button width left of the button's right edge measured
				// from the form width, and two button heights below its top.
				Point p = new Point( e.Button.Rectangle.Location.X + Width - e.Button.Rectangle.Width/2, e.Button.Rectangle.Location.Y + e.Button.Rectangle.Height*2);
				object_mode_context.Show(this, p);
			}
			else if(e.Button == objects_toolbar_selector)
			{
				// Select Tool
				current_object_tool = ObjectTool.Selector;
				update_objects_toolbar();
			}
			else if(e.Button == objects_toolbar_add)
			{
				// Add Tool
				UnselectAllObjects(true);
				current_object_tool = ObjectTool.Add;
				update_objects_toolbar();
			}
			else if(e.Button == objects_toolbar_remove)
			{
				// Remove Tool
				if(object_selector.Count > 0)
				{
					if(MessageBox.Show("Are you sure you wish to remove the selected objects?", "Remove selected Objects?", MessageBoxButtons.YesNo) == DialogResult.Yes)
					{
						undo_set_mark();
						// The list in use follows current_object_mode; Spawn reads
						// map.object_objects and Soldier reads map.spawn_objects. If no mode
						// matches, the empty new ObjectsFile stays in place.
						ObjectsFile objects = new ObjectsFile();
						if(current_object_mode == ObjectMode.Static)
						{
							objects = map.static_objects;
						}
						else if(current_object_mode == ObjectMode.Spawn)
						{
							objects = map.object_objects;
						}
						else if(current_object_mode == ObjectMode.Soldier)
						{
							objects = map.spawn_objects;	
						}
						else if(current_object_mode == ObjectMode.Control)
						{
							objects = map.control_objects;
						}
					
						// Entries are collected first and each is looked up again with index_of
						// before removal, because every RemoveObject call can shift the indices
						// that object_selector still holds.
						ArrayList selected = new ArrayList();
						foreach(int i in object_selector)
						{
							selected.Add(objects[i]);
						}

						foreach(Hashtable t in selected)
						{
							map.RemoveObject(current_object_mode, objects.index_of(t));
						}

						// The object buffer is rebuilt once after all removals, and the selection
						// is cleared because its indices no longer point at the same objects.
						CreateObjectVertexBuffer();
						UnselectAllObjects(true);
					}
				}
				else
				{
					MessageBox.Show("No Objects Selected - Could not delete");
				}
			}
			else if(e.Button == objects_toolbar_clone)
			{
				// Clone Tool
				UnselectAllObjects(true);
				current_object_tool = ObjectTool.Clone;
				update_objects_toolbar();
			}
			else if(e.Button == objects_toolbar_position)
			{
				// Position Tool
				current_object_tool = ObjectTool.Position;
				update_objects_toolbar();
			}
			else if(e.Button == objects_toolbar_rotation)
			{
				// Rotation Tool
				current_object_tool = ObjectTool.Rotation;
				update_objects_toolbar();
			}
			else if(e.Button == objects_toolbar_scale)
			{
				// Scale Tool
				current_object_tool = ObjectTool.Scale;
				update_objects_toolbar();
			}
			else if(e.Button == objects_toolbar_manual)
			{
				// Manual Tool
				UnselectAllObjects(true);
				current_object_tool = ObjectTool.Manual;
				update_objects_toolbar();
			}
			else if(e.Button == objects_toolbar_info)
			{
				// Info Tool
				if(object_selector.Count > 0)
				{
					// Same mode-to-list choice as in the remove tool; the selection's indices
					// refer to this list.
					ObjectsFile objects = new ObjectsFile();
					if(current_object_mode == ObjectMode.Static)
					{
						objects = map.static_objects;
					}
					else if(current_object_mode == ObjectMode.Spawn)
					{
						objects = map.object_objects;
					}
					else if(current_object_mode == ObjectMode.Soldier)
					{
						objects = map.spawn_objects;	
					}
					else if(current_object_mode == ObjectMode.Control)
					{
						objects = map.control_objects;
					}
					
					// Builds one text block per selected object: its type, then position, rotation
					// and scale as three components each, then its source line number, followed by
					// a blank line.
					string info = "";
					foreach(int i in object_selector)
					{
						Hashtable selected_object = objects[i];
						Vector3 object_position = (Vector3)(selected_object["absolutePosition"]);
						Vector3 rotation   = (Vector3)(selected_object["rotation"]);
						Vector3 scale	  = (Vector3)(selected_object["geometry.scale"]);

						info += (string)(selected_object["ObjectType"])+"\r\n";
						info += "Position: "+parser.WriteValue(object_position.X)+" / "+parser.WriteValue(object_position.Y)+" / "+parser.WriteValue(object_position.Z)+"\r\n";
						info += "Rotation: "+parser.WriteValue(rotation.X)+" / "+parser.WriteValue(rotation.Y)+" / "+parser.WriteValue(rotation.Z)+"\r\n";
						info += "Scale: "+parser.WriteValue(scale.X)+" / "+parser.WriteValue(scale.Y)+" / "+parser.WriteValue(scale.Z)+"\r\n";
						info += "Line Number: "+parser.WriteValue((int)selected_object["LineNumber"])+"\r\n\r\n";
					}

					// The text is shown as an on-screen overlay for information_time, counted from
					// now, rather than in a dialog.
					osd_object_update_time = DateTime.Now;
					osd_object_visible_time = (int)information_time;
					// Dropping the last two characters removes the final line break pair, so the
					// block ends after a single line break instead of a blank line.
					osd_object_info = info.Substring(0, info.Length-2);
				}
			}
		}
		
		/// <summary>
		/// Only after confirmation and a size dialog does a new map replace the current one; a null
		/// file name makes CreateHeightmap start from no file at the chosen size.
		/// </summary>
		private void io_new_map()
		{
			if(MessageBox.Show("Are you sure you want to create a new map and erase ALL changed since last save?", "Are you sure?", MessageBoxButtons.YesNo) == DialogResult.Yes)
			{
				LoadForm load_form = new LoadForm();
				if(load_form.ShowDialog() == DialogResult.OK)
				{
					CreateHeightmap(null, load_form.x_size, load_form.y_size, FileType.Raw16Bit);
				}
			}
		}

		/// <summary>
		/// Asks for a .raw file, guesses its side length and lets the user confirm or change it
		/// before loading.
		/// </summary>
		private void io_load_map()
		{
			OpenFileDialog openFileDialog = new OpenFileDialog();
			openFileDialog.Title = "Open Heightmap";
			openFileDialog.Filter = "RAW Image (*.raw)|*.raw";
			openFileDialog.Multiselect = false;
			openFileDialog.DereferenceLinks = true;
			openFileDialog.RestoreDirectory = true;
			
			int calculated_size = 0;
			
			if (openFileDialog.ShowDialog() == DialogResult.OK)
			{
				try
				{
					System.IO.FileInfo info = new System.IO.FileInfo(openFileDialog.FileName);
					// The file is read as 16-bit samples on a square grid, so side = sqrt(bytes /
					// 2): a 2,097,152-byte file holds 1,048,576 samples and gives 1024. Any
					// failure leaves the guess at 0.
					calculated_size = (int)(Math.Sqrt(info.Length/2));
				}
				catch
				{
					//ignore
				}
				// The guess only pre-fills the dialog; the sizes actually used come back from it
				// as x_size and y_size.
				LoadForm load_form = new LoadForm(calculated_size);
				if(load_form.ShowDialog() == DialogResult.OK)
				{
					status_bar_status.Text = "Loading...";
					CreateHeightmap(openFileDialog.FileName, load_form.x_size, load_form.y_size, FileType.Raw16Bit);
					status_bar_status.Text = "Ready";
				}
			}
		}

		/// <summary>
		/// A map with no file name, null or empty, goes through Save As instead, so SaveHeightmap
		/// without arguments is only called once a name exists.
		/// </summary>
		private void io_save_map()
		{
			if((map.FileName == "") || (map.FileName == null))
			{
				io_saveas_map();
				return;
			}
			status_bar.Text = "Saving...";
			map.SaveHeightmap();
			status_bar.Text = "Ready";
		}

		/// <summary>
		/// Writes the map under the chosen name; a cancelled dialog saves nothing.
		/// </summary>
		private void io_saveas_map()
		{
			SaveFileDialog saveFileDialog = new SaveFileDialog();
			saveFileDialog.Title = "Save Heightmap";
			saveFileDialog.Filter = "RAW Image (*.raw)|*.raw";
			saveFileDialog.RestoreDirectory = true;
			
			if (saveFileDialog.ShowDialog() == DialogResult.OK)
			{
				status_bar.Text = "Saving...";
				map.SaveHeightmap(saveFileDialog.FileName);
				status_bar.Text = "Ready";
			}
		}

		/// <summary>
		/// A new edit takes an undo step and discards the redo history, since redoing past a new
		/// change would restore a branch that no longer follows from the current map.
		/// </summary>
		private void undo_set_mark()
		{
			undo_set_mark(true);
		}

		/// <summary>
		/// Pushes a full clone of the map onto the undo list, so the stored state cannot be changed
		/// by later edits to the live map.
		/// </summary>
		private void undo_set_mark(bool clear_redo)
		{
			// The list keeps at most Capacity entries: when full, the oldest step at index 0 is
			// dropped before the new one is added.
			if(undo_manager.Count == undo_manager.Capacity)
			{
				undo_manager.RemoveAt(0);
			}
			undo_manager.Add(map.Clone());
			// Redo passes false here so that taking a step back onto the undo list leaves the
			// remaining redo steps intact.
			if(clear_redo)
			{
				redo_remove_all();
			}
			toolbar_undo.Enabled = true;
			edit_menu_undo.Enabled = true;
		}

		/// <summary>
		/// Pops the newest undo state and makes it the live map, after saving the current map for
		/// redo.
		/// </summary>
		private void undo_last_change()
		{
			if(undo_manager.Count > 0)
			{
				status_bar_status.Text = "Performing Undo...";
				// This must come before map is replaced, otherwise the state being left would be
				// lost instead of stored for redo.
				redo_set_mark();
				// The stored clone itself becomes the live map and is removed from the list, so
				// the list never holds the object being edited.
				map = (BF1942Map)undo_manager[undo_manager.Count-1];
				undo_manager.RemoveAt(undo_manager.Count-1);
				if(undo_manager.Count < 1)
				{
					toolbar_undo.Enabled = false;
					edit_menu_undo.Enabled = false;
				}
				// All four buffers are rebuilt because they were built from the map object that
				// was just replaced.
				CreateTerrainVertexBuffer();
				CreateObjectVertexBuffer();
				CreateObjectSelectorVertexBuffer();
				CreateWaterVertexBuffer();
				status_bar_status.Text = "Ready";
			}
		}

		/// <summary>
		/// Empties the undo history and disables both undo controls to match.
		/// </summary>
		private void undo_remove_all()
		{
			undo_manager.Clear();
			toolbar_undo.Enabled = false;
			edit_menu_undo.Enabled = false;
		}

		/// <summary>
		/// Stores a clone of the current map for redo, with the same oldest-first drop as the undo
		/// list when it is full.
		/// </summary>
		private void redo_set_mark()
		{
			if(redo_manager.Count == redo_manager.Capacity)
			{
				redo_manager.RemoveAt(0);
			}
			redo_manager.Add(map.Clone());
			
			toolbar_redo.Enabled = true;
			edit_menu_redo.Enabled = true;
		}

		/// <summary>
		/// Mirror of undo_last_change: the current map goes onto the undo list, then the newest
		/// redo state becomes the live map and every buffer is rebuilt.
		/// </summary>
		private void redo_last_change()
		{
			if(redo_manager.Count > 0)
			{
				status_bar_status.Text = "Performing Redo...";
				undo_set_mark(false);
				map = (BF1942Map)redo_manager[redo_manager.Count-1];
				redo_manager.RemoveAt(redo_manager.Count-1);
				if(redo_manager.Count < 1)
				{
					toolbar_redo.Enabled = false;
					edit_menu_redo.Enabled = false;
				}
				CreateTerrainVertexBuffer();
				CreateObjectVertexBuffer();
				CreateObjectSelectorVertexBuffer();
				CreateWaterVertexBuffer();
				status_bar_status.Text = "Ready";
			}
		}

		/// <summary>
		/// Empties the redo history and disables both redo controls.
		/// </summary>
		private void redo_remove_all()
		{
			redo_manager.Clear();
			toolbar_redo.Enabled = false;
			edit_menu_redo.Enabled = false;
		}

		/// <summary>
		/// Creates the DirectInput keyboard and starts the polling timer; returns false only when
		/// the device cannot be created.
		/// </summary>
		public bool InitializeInput()
		{
			try
			{
				keyboard_device = new DirectInput.Device(SystemGuid.Keyboard);
			}
			catch(InputException)
			{
				FreeDirectInput();
				return false;
			}
			// Foreground and non-exclusive: keys are read only while this window is active, and
			// other programs still get keyboard input.
			keyboard_device.SetCooperativeLevel(this, CooperativeLevelFlags.Foreground | CooperativeLevelFlags.NonExclusive);
			try
			{
				// Acquire can fail, for example while the window is not in front; the failure is
				// ignored because keyboard_tick tries again on each failed read.
				keyboard_device.Acquire();
			}
			catch
			{}
			keyboard_timer.Enabled = true;
			return true;
		}

		/// <summary>
		/// Releases the keyboard device and nulls the field, which makes the next keyboard_tick
		/// stop the timer.
		/// </summary>
		public void FreeDirectInput()
		{
			if(keyboard_device != null)
			{
				keyboard_device.Unacquire();
				keyboard_device.Dispose();
				keyboard_device = null;
			}
		}

		/// <summary>
		/// Runs on each timer tick: reads the whole keyboard state, updates the modifier flags used
		/// by the mouse handlers, then moves the camera or runs key shortcuts.
		/// </summary>
		private void keyboard_tick(object sender, System.EventArgs e)
		{
			KeyboardState key_state = null;

			if(keyboard_device == null)
			{
				keyboard_timer.Enabled = false;
				return;
			}
			try
			{
				// A failed read usually means the device was lost; the tick tries to re-acquire
				// and skips this round, so input resumes on a later tick.
				key_state = keyboard_device.GetCurrentKeyboardState();
			}
			catch(DirectXException)
			{
				try
				{
					keyboard_device.Acquire();
				}
				catch(DirectXException)
				{}
				return;
			}
			// These flags are recomputed from scratch every tick, so a release is seen even if it
			// happened while the window had no focus.
			if(key_state[Key.LeftShift] || key_state[Key.RightShift])
			{
				// Shift Pressed
				shift_pressed = true;
			}
			else
			{
				shift_pressed = false;
			}
			if(key_state[Key.LeftControl] || key_state[Key.RightControl])
			{
				// Control Pressed
				control_pressed = true;
			}
			else
			{
				control_pressed = false;
			}
			if(key_state[Key.LeftAlt] || key_state[Key.RightAlt])
			{
				// Alt Pressed
				alt_pressed = true;
			}
			else
			{
				alt_pressed = false;
			}
			// Camera keys are ignored while Control or Alt is down. The step is
			// mod*2*(scale_factor/2), which is mod*scale_factor: with scale_factor 4 the step is
			// 4, or 0.4 with left Shift.
			if(key_state[Key.W] || key_state[Key.UpArrow] || key_state[Key.NumPad8])
			{
				// Forward
				if(!control_pressed && !alt_pressed)
				{
					float mod = 1.0f;
					// Only the left Shift key slows movement here, even though shift_pressed
					// counts both Shift keys.
					if(key_state[Key.LeftShift])
					{
						mod = 0.1f;
					}
					// With Space held, forward moves level along the heading only; without it, the
					// step is also split by the pitch through viewport_vertical, so part of it
					// goes into the third axis.
					if(key_state[Key.Space])
					{
						MoveCamera(mod*2.0f*(scale_factor/2.0f)*VectorXLength(viewport_horizontal), mod*2.0f*(scale_factor/2.0f)*VectorYLength(viewport_horizontal), 0.0f);
					}
					else
					{
						MoveCamera(mod*2.0f*(scale_factor/2.0f)*VectorXLength(viewport_vertical)*VectorXLength(viewport_horizontal), mod*2.0f*(scale_factor/2.0f)*VectorXLength(viewport_vertical)*VectorYLength(viewport_horizontal), mod*2.0f*(scale_factor/2.0f)*VectorYLength(viewport_vertical));
					}
				}
			}
			if(key_state[Key.S] || key_state[Key.DownArrow] || key_state[Key.NumPad2])
			{
				// Backward
				if(!control_pressed && !alt_pressed)
				{
					float mod = 1.0f;
					if(key_state[Key.LeftShift])
					{
						mod = 0.1f;
					}
					if(key_state[Key.Space])
					{
						MoveCamera((-1.0f)*mod*2.0f*(scale_factor/2.0f)*VectorXLength(viewport_horizontal), (-1.0f)*mod*2.0f*(scale_factor/2.0f)*VectorYLength(viewport_horizontal), 0.0f);
					}
					else
					{
						MoveCamera((-1.0f)*mod*2.0f*(scale_factor/2.0f)*VectorXLength(viewport_vertical)*VectorXLength(viewport_horizontal), (-1.0f)*mod*2.0f*(scale_factor/2.0f)*VectorXLength(viewport_vertical)*VectorYLength(viewport_horizontal), (-1.0f)*mod*2.0f*(scale_factor/2.0f)*VectorYLength(viewport_vertical));
					}
				}
			}
			// Sideways moves use the heading turned by +90 or -90 degrees and never change the
			// third axis; both branches of the Space test do the same.
			if(key_state[Key.D] || key_state[Key.RightArrow] || key_state[Key.NumPad6])
			{
				// Right
				if(!control_pressed && !alt_pressed)
				{
					float mod = 1.0f;
					if(key_state[Key.LeftShift])
					{
						mod = 0.1f;
					}
					if(key_state[Key.Space])
					{
						MoveCamera(mod*2.0f*(scale_factor/2.0f)*VectorXLength(viewport_horizontal+90.0f), mod*2.0f*(scale_factor/2.0f)*VectorYLength(viewport_horizontal+90.0f), 0.0f);
					}
					else
					{
						MoveCamera(mod*2.0f*(scale_factor/2.0f)*VectorXLength(viewport_horizontal+90.0f), mod*2.0f*(scale_factor/2.0f)*VectorYLength(viewport_horizontal+90.0f), 0.0f);
					}
				}
			}
			if(key_state[Key.A] || key_state[Key.LeftArrow] || key_state[Key.NumPad4])
			{
				// Left
				if(!control_pressed && !alt_pressed)
				{
					float mod = 1.0f;
					if(key_state[Key.LeftShift])
					{
						mod = 0.1f;
					}
					if(key_state[Key.Space])
					{
						MoveCamera(mod*2.0f*(scale_factor/2.0f)*VectorXLength(viewport_horizontal-90.0f), mod*2.0f*(scale_factor/2.0f)*VectorYLength(viewport_horizontal-90.0f), 0.0f);
					}
					else
					{
						MoveCamera(mod*2.0f*(scale_factor/2.0f)*VectorXLength(viewport_horizontal-90.0f), mod*2.0f*(scale_factor/2.0f)*VectorYLength(viewport_horizontal-90.0f), 0.0f);
					}
				}
			}
			// Digit keys 1 to 7 pick or apply terrain tools. A shared 0.15-second gap, tracked in
			// last_misc_ticks, stops a held key from acting on every tick.
			if(key_state[Key.D1] || key_state[Key.D2] || key_state[Key.D3] || key_state[Key.D4] || key_state[Key.D5] || key_state[Key.D6] || key_state[Key.D7])
			{
				if(!control_pressed && !alt_pressed)
				{
					TimeSpan misc_edit_span = new TimeSpan(DateTime.Now.Ticks - last_misc_ticks);
					if(misc_edit_span.TotalSeconds > 0.15)
					{
						// With Shift, the tool is applied to the whole map at once instead of
						// being selected.
						if(shift_pressed)
						{
							// One undo step for the whole-map edit, as the menu takes.
							undo_set_mark();
							if(key_state[Key.D1])
							{
								edit_all_terrain(TerrainTool.Increase);
							}
							else if(key_state[Key.D2])
							{
								edit_all_terrain(TerrainTool.Decrease);
							}
							else if(key_state[Key.D3])
							{
								edit_all_terrain(TerrainTool.Smooth);
							}
							else if(key_state[Key.D4])
							{
								edit_all_terrain(TerrainTool.Sharpen);
							}
							else if(key_state[Key.D5])
							{
								edit_all_terrain(TerrainTool.Flatten);
							}
							else if(key_state[Key.D6])
							{
								edit_all_terrain(TerrainTool.Roughen);
							}
							else if(key_state[Key.D7])
							{
								edit_all_terrain(TerrainTool.Fractal);
							}
						}
						else
						{
							// Without Shift, the digit only becomes the current brush tool; 7 has
							// no case here, so it leaves the tool unchanged.
							if(key_state[Key.D1])
							{
								current_terrain_tool = TerrainTool.Increase;
							}
							else if(key_state[Key.D2])
							{
								current_terrain_tool = TerrainTool.Decrease;
							}
							else if(key_state[Key.D3])
							{
								current_terrain_tool = TerrainTool.Smooth;
							}
							else if(key_state[Key.D4])
							{
								current_terrain_tool = TerrainTool.Sharpen;
							}
							else if(key_state[Key.D5])
							{
								current_terrain_tool = TerrainTool.Flatten;
							}
							else if(key_state[Key.D6])
							{
								current_terrain_tool = TerrainTool.Roughen;
							}
							update_terrain_toolbar();
						}
						// Set only when a shortcut ran, so the 0.15-second gap counts from the
						// last accepted press.
						last_misc_ticks = DateTime.Now.Ticks;
					}
					// This runs on every tick that a digit is held, whether or not the gap has
					// passed.
					update_toolbar();
				}
			}
			// Tab, Q and Z act only with no modifier held, and share the same 0.15-second gap and
			// tick counter as the digit keys.
			if(key_state[Key.Tab] || key_state[Key.Q] || key_state[Key.Z])
			{
				if(!control_pressed && !alt_pressed && !shift_pressed)
				{
					TimeSpan misc_toggle_span = new TimeSpan(DateTime.Now.Ticks - last_misc_ticks);
					if(misc_toggle_span.TotalSeconds > 0.15)
					{
						// Tab switches between solid and wireframe by calling the same menu
						// handlers the context menu uses.
						if(key_state[Key.Tab])
						{
							// Wireframe
							if(terrain_fill_mode == FillMode.Solid)
							{
								mode_context_wireframe_Click(null, null);
							}
							else if(terrain_fill_mode == FillMode.WireFrame)
							{
								mode_context_textured_Click(null, null);
							}
						}
						// Q steps the brush size up one rung of 1 to 10, 15, 20, 25, 50; at 50, or
						// at any size not on this ladder, nothing happens.
						if(key_state[Key.Q])
						{
							// Brush Size
							if(increment_factor == 1)
							{
								size_context_2_Click(null, null);
							}
							else if(increment_factor == 2)
							{
								size_context_3_Click(null, null);
							}
							else if(increment_factor == 3)
							{
								size_context_4_Click(null, null);
							}
							else if(increment_factor == 4)
							{
								size_context_5_Click(null, null);
							}
							else if(increment_factor == 5)
							{
								size_context_6_Click(null, null);
							}
							else if(increment_factor == 6)
							{
								size_context_7_Click(null, null);
							}
							else if(increment_factor == 7)
							{
								size_context_8_Click(null, null);
							}
							else if(increment_factor == 8)
							{
								size_context_9_Click(null, null);
							}
							else if(increment_factor == 9)
							{
								size_context_10_Click(null, null);
							}
							else if(increment_factor == 10)
							{
								size_context_15_Click(null, null);
							}
							else if(increment_factor == 15)
							{
								size_context_20_Click(null, null);
							}
							else if(increment_factor == 20)
							{
								size_context_25_Click(null, null);
							}
							else if(increment_factor == 25)
							{
								size_context_50_Click(null, null);
							}

						}
						// Z walks the same ladder down, stopping at 1.
						if(key_state[Key.Z])
						{
							// Brush Size
							if(increment_factor == 50)
							{
								size_context_25_Click(null, null);
							}
							else if(increment_factor == 25)
							{
								size_context_20_Click(null, null);
							}
							else if(increment_factor == 20)
							{
								size_context_15_Click(null, null);
							}
							else if(increment_factor == 15)
							{
								size_context_10_Click(null, null);
							}
							else if(increment_factor == 10)
							{
								size_context_9_Click(null, null);
							}
							else if(increment_factor == 9)
							{
								size_context_8_Click(null, null);
							}
							else if(increment_factor == 8)
							{
								size_context_7_Click(null, null);
							}
							else if(increment_factor == 7)
							{
								size_context_6_Click(null, null);
							}
							else if(increment_factor == 6)
							{
								size_context_5_Click(null, null);
							}
							else if(increment_factor == 5)
							{
								size_context_4_Click(null, null);
							}
							else if(increment_factor == 4)
							{
								size_context_3_Click(null, null);
							}
							else if(increment_factor == 3)
							{
								size_context_2_Click(null, null);
							}
							else if(increment_factor == 2)
							{
								size_context_1_Click(null, null);
							}
						}
						last_misc_ticks = DateTime.Now.Ticks;
					}
				}
			}
		}

		/// <summary>
		/// A press starts what mouse_move_handler continues: the right button turns the view and
		/// the left button edits with the current tool. Tools that act on the press alone take
		/// their own undo step and clear set_undopoint, so a drag after them adds no second one.
		/// </summary>
		private void mouse_down_handler(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// A right press records where the view drag starts; mouse_move_handler turns the view
			// by the distance from here.
			if(e.Button == MouseButtons.Right)
			{
				right_mb_down = true;
				right_mouse_x = e.X;
				right_mouse_y = e.Y;
			}
			else if(e.Button == MouseButtons.Left)
			{
				left_mb_down = true;
				left_mouse_x = e.X;
				left_mouse_y = e.Y;
				// Set on every left press so the first drag event takes one undo step for the
				// whole stroke.
				set_undopoint = true;
				// Cleared so the next Flatten stroke samples its target height afresh from the
				// first cell it touches.
				flatten_height_set = false;

				Point p = new Point(0,0);
				if(current_mode == EditorMode.Terrain)
				{
					// The brush tools paint as the mouse moves; the others act on the press.
					if(pick_closest_triangle(e.X, e.Y, ref p))
					{
						if(current_terrain_tool == TerrainTool.Vertex)
						{
							// The picked cell is kept for the drag, which raises or lowers around
							// this same point however far the mouse moves.
							selected_point = p;
							display_selector(p.X, p.Y, (int)information_time);
						}
						else if(current_terrain_tool == TerrainTool.SetHeight)
						{
							ManualHeight dialog = new ManualHeight(map[p.X, p.Y]);
							if(dialog.ShowDialog() == DialogResult.OK)
							{
								// Converted back to a raw sample as Flatten does in edit_all_terrain.
								int new_height = (int)(dialog.TerrainHeight / (map.yScale / 256.0));
								// The result is clamped to the 16-bit sample range 0 to 65535
								// before the cast, so very high or negative entries cannot wrap
								// around.
								if(new_height >= ushort.MaxValue)
								{
									new_height = ushort.MaxValue;
								}
								else if(new_height < 0)
								{
									new_height = 0;
								}
								// The undo step is taken only after the dialog is accepted, so a
								// cancelled dialog leaves no empty step.
								undo_set_mark();
								set_undopoint = false;
								map.set_height(p.X, p.Y, (ushort)new_height, radius_factor, auto_smooth);
								edit_set_buffer_updates(p.X, p.Y);
							}
						}
						else if(current_terrain_tool == TerrainTool.Info)
						{
							display_selector(p.X, p.Y, (int)information_time);
						}
					}
					else if(current_terrain_tool == TerrainTool.Vertex)
					{
						// A Vertex press that hits no terrain cancels the drag, so
						// mouse_move_handler neither edits nor takes an undo step.
						left_mb_down = false;
					}
				}
				else if(current_mode == EditorMode.Objects)
				{
					// Same choice of object list by mode as the toolbar uses, repeated for each
					// press.
					ObjectsFile objects = new ObjectsFile();
					if(current_object_mode == ObjectMode.Static)
					{
						objects = map.static_objects;
					}
					else if(current_object_mode == ObjectMode.Spawn)
					{
						objects = map.object_objects;
					}
					else if(current_object_mode == ObjectMode.Soldier)
					{
						objects = map.spawn_objects;
					}
					else if(current_object_mode == ObjectMode.Control)
					{
						objects = map.control_objects;
					}

					if(current_object_tool == ObjectTool.Selector)
					{
						// With Control held the pick is added to the selection, else it replaces
						// it; a click on nothing clears it.
						int[] picked = pick_objects(e.X, e.Y, objects, true);
						// A miss always clears the selection; a hit clears it first unless Control
						// is held, then adds every picked index.
						if(picked == null || !control_pressed)
						{
							UnselectAllObjects(false);
						}
						if(picked != null)
						{
							foreach(int id in picked)
							{
								SelectObject(id, false);
							}
						}
						CreateObjectSelectorVertexBuffer();
					}
					else if(current_object_tool == ObjectTool.Clone)
					{
						// The first click takes the object to copy, each later one places a copy
						// on the clicked cell. A position is the inverse of the mapping the
						// object buffers use.
						if(object_clone_id == -1)
						{
							// Stays -1 until a press lands on an object, so misses keep the tool
							// waiting for a source.
							object_clone_id = pick_closest_object(e.X, e.Y, false, objects);
						}
						else if(pick_closest_triangle(e.X, e.Y, ref p))
						{
							undo_set_mark();
							set_undopoint = false;
							Hashtable copy = (Hashtable)objects[object_clone_id].Clone();
							// X runs backwards across the grid and Z forwards: with WorldSize 2048
							// and Width 1024, cell X 100 gives 2048 - 100*2 = 1848. The height is
							// the raw map sample at that cell.
							copy["absolutePosition"] = new Vector3(map.WorldSize - p.X * (float)map.WorldSize / map.Width, map[p.X, p.Y], p.Y * (float)map.WorldSize / map.Height);
							map.AddObject(current_object_mode, copy);
							CreateObjectVertexBuffer();
						}
					}
					else if(current_object_tool == ObjectTool.Add)
					{
						if(objects.num_objects() == 0)
						{
							MessageBox.Show("No Objects Loaded - Could not add");
						}
						else if(pick_closest_triangle(e.X, e.Y, ref p))
						{
							// The dialog lists the first object of each type.
							ArrayList types = new ArrayList();
							ArrayList type_ids = new ArrayList();
							for(int i=0; i<objects.num_objects(); ++i)
							{
								// The first index met for each ObjectType stands for that type, so
								// the dialog shows each type once.
								if(!types.Contains(objects[i]["ObjectType"]))
								{
									types.Add(objects[i]["ObjectType"]);
									type_ids.Add(i);
								}
							}
							SelectObject dialog = new SelectObject((int[])type_ids.ToArray(typeof(int)), objects, false);
							// Only the first chosen entry is used; its type is copied into a new
							// object placed on the clicked cell.
							if(dialog.ShowDialog() == DialogResult.OK && dialog.GetSelectedObjects != null)
							{
								undo_set_mark();
								set_undopoint = false;
								// A new object has no line in a file yet; AddObject gives it
								// no rotation and a scale of 1.
								Hashtable new_object = new Hashtable();
								new_object.Add("ObjectType", objects[dialog.GetSelectedObjects[0]]["ObjectType"]);
								new_object.Add("LineNumber", 0);
								new_object.Add("absolutePosition", new Vector3(map.WorldSize - p.X * (float)map.WorldSize / map.Width, map[p.X, p.Y], p.Y * (float)map.WorldSize / map.Height));
								map.AddObject(current_object_mode, new_object);
								CreateObjectVertexBuffer();
							}
						}
					}
					else if(current_object_tool == ObjectTool.Manual)
					{
						// Manual edits one object's height: the closest object is picked, and -1
						// means none was found.
						int id = pick_closest_object(e.X, e.Y, false, objects);
						if(id != -1)
						{
							Vector3 object_position = (Vector3)objects[id]["absolutePosition"];
							ManualHeight dialog = new ManualHeight(object_position.Y);
							if(dialog.ShowDialog() == DialogResult.OK)
							{
								undo_set_mark();
								set_undopoint = false;
								// The dialog returns an absolute height, so the move is its
								// difference from the current height, applied only on the vertical
								// axis.
								map.MoveObject(current_object_mode, id, 0.0f, dialog.TerrainHeight - object_position.Y, 0.0f);
								CreateObjectVertexBuffer();
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Ends both drags; the next move event then does nothing until a new press.
		/// </summary>
		private void mouse_up_handler(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if(left_mb_down)
            {
                left_mb_down = false;
            }
			if(right_mb_down)
			{
				right_mb_down = false;
			}
		}

		/// <summary>
		/// Continues what mouse_down_handler started: a left drag edits the terrain or the selected
		/// objects, and a right drag turns the view. Both can run in the same event.
		/// </summary>
		private void mouse_move_handler(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if(left_mb_down)
			{
				// The first movement of a left drag takes the stroke's undo step; press-only tools
				// have already cleared this flag.
				if(set_undopoint)
				{
					undo_set_mark();
					set_undopoint = false;
				}
				if(current_mode == EditorMode.Terrain)
				{
					if(current_terrain_tool == TerrainTool.Vertex)
					{
						// Each pixel of vertical movement changes the height by 32 raw units, or 8
						// with Shift; moving up 3 pixels raises the area by 96.
						int height_per_pixel=32;
						if(shift_pressed)
						{
							height_per_pixel/= 4;
						}
						// The difference is taken from the previous event, not from the press,
						// because left_mouse_y is updated after each edit.
						int mouse_diff = e.Y-left_mouse_y;
						if(mouse_diff<0)
						{
							map.increase_area(selected_point.X, selected_point.Y, (ushort)(Math.Abs(mouse_diff)*height_per_pixel), radius_factor, auto_smooth);
						}
						else
						{
							map.decrease_area(selected_point.X, selected_point.Y, (ushort)(mouse_diff*height_per_pixel), radius_factor, auto_smooth);
						}
						edit_set_buffer_updates(selected_point.X, selected_point.Y);
					}
					else
					{
						// Brush strokes are rate-limited: the wait is 0.11 - editing_speed*0.01
						// seconds, so editing_speed 5 gives 0.06 s and 11 or more gives none.
						TimeSpan terrain_edit_span = new TimeSpan(DateTime.Now.Ticks - last_edit_ticks);
						if(terrain_edit_span.TotalSeconds > (0.11-(editing_speed*0.01)))
						{
							Point p = new Point(0,0);
							if(pick_closest_triangle( e.X, e.Y, ref p ))
							{
								if(current_terrain_tool == TerrainTool.Flatten)
								{
									// Flatten takes its target height once, from the first cell a
									// stroke touches, and levels every later cell of the stroke to
									// it.
									if(!flatten_height_set)
									{
										flatten_height_set = true;
										flatten_height = map.terrain_height(p.X, p.Y);
									}
								}
								edit_paint_terrain(p.X, p.Y, current_terrain_tool);
							}
							last_edit_ticks = DateTime.Now.Ticks;
						}
					}
					left_mouse_x = e.X;
					left_mouse_y = e.Y;
				}
				else if(current_mode == EditorMode.Objects)
				{
					if(object_selector.Count > 0)
					{
						if(current_object_tool == ObjectTool.Position)
						{
							// Diffs are taken from the last event and the stored position is
							// updated at once, so each event moves objects only by the new
							// movement.
							float x_diff = (e.X-left_mouse_x);
							float y_diff = (e.Y-left_mouse_y);
										
							left_mouse_x = e.X;
							left_mouse_y = e.Y;

							// With Control the drag moves vertically: 64 pixels per unit, or 160
							// with Shift. The sign is flipped so dragging the mouse up raises the
							// objects.
							if(control_pressed)
							{
								int y_div = 64;
								if(shift_pressed)
								{
									y_div = 160;
								}
								y_diff /= y_div;
								if(y_diff != 0.0f)
								{
									foreach(int i in object_selector)
									{
										map.MoveObject(current_object_mode, i, 0.0f, (-1.0f)*y_diff, 0.0f);
									}
								}
							}
							else
							{
								// Without Control, movement is horizontal relative to the view
								// heading: 8 pixels per unit, or 48 with Shift.
								int xz_div = 8;
								if(shift_pressed)
								{
									xz_div = 48;
								}
								x_diff /= xz_div;
								y_diff /= xz_div;
								if(x_diff != 0.0f)
								{
									foreach(int i in object_selector)
									{
										// Horizontal mouse motion follows the heading, and
										// vertical mouse motion follows the heading turned by 90
										// degrees.
										map.MoveObject(current_object_mode, i, VectorYLength(viewport_horizontal)*x_diff, 0.0f, VectorXLength(viewport_horizontal)*x_diff);
									}
								}
								if(y_diff != 0.0f)
								{
									foreach(int i in object_selector)
									{
										map.MoveObject(current_object_mode, i, VectorYLength(viewport_horizontal+90.0f)*y_diff, 0.0f, VectorXLength(viewport_horizontal+90.0f)*y_diff);
									}
								}
							}

						}
						else if(current_object_tool == ObjectTool.Rotation)
						{
							// Only horizontal mouse motion counts: 4 pixels per unit, or 32 with
							// Shift. Control turns the second component, Alt the third, and
							// neither the first.
							float x_diff = (e.X-left_mouse_x);
										
							left_mouse_x = e.X;
							left_mouse_y = e.Y;

							int div = 4;
							if(shift_pressed)
							{
								div = 32;
							}
							x_diff /= div;
										
							if(control_pressed)
							{
								if(x_diff != 0.0f)
								{
									foreach(int i in object_selector)
									{
										map.RotateObject(current_object_mode, i, 0.0f, x_diff, 0.0f);
									}
								}
							}
							else if(alt_pressed)
							{
								if(x_diff != 0.0f)
								{
									foreach(int i in object_selector)
									{
										map.RotateObject(current_object_mode, i, 0.0f, 0.0f, x_diff);
									}
								}
							}
							else
							{
								if(x_diff != 0.0f)
								{
									foreach(int i in object_selector)
									{
										map.RotateObject(current_object_mode, i, x_diff, 0.0f, 0.0f);
									}
								}
							}
						}
						else if(current_object_tool == ObjectTool.Scale)
						{
							// Same scheme as rotation with a slower rate: 128 pixels per unit, or
							// 256 with Shift, on the component chosen by Control or Alt.
							float x_diff = (e.X-left_mouse_x);
										
							left_mouse_x = e.X;
							left_mouse_y = e.Y;

							int div = 128;
							if(shift_pressed)
							{
								div = 256;
							}
							x_diff /= div;
										
							if(control_pressed)
							{
								if(x_diff != 0.0f)
								{
									foreach(int i in object_selector)
									{
										map.ScaleObject(current_object_mode, i, 0.0f, x_diff, 0.0f);
									}
								}
							}
							else if(alt_pressed)
							{
								if(x_diff != 0.0f)
								{
									foreach(int i in object_selector)
									{
										map.ScaleObject(current_object_mode, i, 0.0f, 0.0f, x_diff);
									}
								}
							}
							else
							{
								if(x_diff != 0.0f)
								{
									foreach(int i in object_selector)
									{
										map.ScaleObject(current_object_mode, i, x_diff, 0.0f, 0.0f);
									}
								}
							}
						}
						// Only the buffer of the current mode is updated, and only while that kind
						// of object is displayed; the selector buffer is updated in every case.
						if(current_object_mode == ObjectMode.Static && display_static)
						{
							bool[] static_mark = new bool[num_buffers];
							for(int i=0; i<num_buffers; ++i)
							{ static_mark[i] = false; }
							foreach(int i in object_selector)
							{
					
								// Static objects that carry their own vertex buffer are updated
								// one at a time; the rest share buffers of buffer_size objects.
								if(map.static_objects[i].Contains("vertex_buffer"))
								{
									UpdateDetailStaticObjectsVertexBuffer(i);
								}
								else
								{
									// Marks the shared buffer that holds this object: with
									// buffer_size 100, objects 5, 42 and 230 mark buffers 0 and 2.
									static_mark[i/buffer_size] = true;
								}
							}
							// Each marked buffer is rebuilt once, however many selected objects it
							// holds.
							for(int i=0; i<num_buffers; ++i)
							{
								if(static_mark[i])
								{
									UpdateDefaultStaticObjectsVertexBuffer(i);
								}
							}
						}
						else if(current_object_mode == ObjectMode.Spawn && display_objects)
						{
							UpdateSpawnObjectsVertexBuffer();
						}
						else if(current_object_mode == ObjectMode.Soldier && display_spawns)
						{
							UpdateSoldierObjectsVertexBuffer();
						}
						else if(current_object_mode == ObjectMode.Control && display_control)
						{
							UpdateControlObjectsVertexBuffer();
						}
						UpdateObjectSelectorVertexBuffer();
					}
				}
			}
			// Every pixel of drag turns the view by half a unit: right increases the heading, and
			// down lowers the pitch.
			if(right_mb_down)
			{
				int x_diff = e.X-right_mouse_x;
				int y_diff = e.Y-right_mouse_y;
				right_mouse_x = e.X;
				right_mouse_y = e.Y;
				viewport_horizontal += (x_diff/2.0f);
				viewport_vertical -= (y_diff/2.0f);

				// Max Vertical Edit Value
				if(viewport_vertical > 89.0f)
				{
					viewport_vertical = 89.0f;
				}

				if(viewport_vertical < -89.0f)
				{
					viewport_vertical = -89.0f;
				}
			}
		}

		/// <summary>
		/// The default start asks for software vertex processing and lets the overload below switch
		/// to hardware when the card supports it.
		/// </summary>
		public bool InitializeGraphics()
		{
			return InitializeGraphics(false, false);
		}

		/// <summary>
		/// Creates the Direct3D device with hardware or software vertex processing, retrying with
		/// the other mode where the checks below allow it.
		/// </summary>
		public bool InitializeGraphics(bool hardware, bool force_software)
		{
			CreateFlags create_flags;
			try
			{
				UpdatePresentationParameters();
				if(hardware)
				{
					create_flags = CreateFlags.HardwareVertexProcessing;
				}
				else
				{
					create_flags = CreateFlags.SoftwareVertexProcessing;
				}
				rendering_device = new Direct3D.Device(0, Direct3D.DeviceType.Hardware, this, create_flags, present_parameters);
				if(!hardware)
				{
					// A software device is only a probe unless software was forced: if the card
					// reports hardware transform and lighting, it is disposed and a hardware
					// device is created instead.
					if(!force_software)
					{
						// Check if Hardware Supported
						if(rendering_device.DeviceCaps.DeviceCaps.SupportsHardwareTransformAndLight)
						{
							rendering_device.Dispose();
							return InitializeGraphics(true, false);
						}
					}
				}
				pause = false;
				device_lost = false;
				// The handlers are attached for later device events and also called once here,
				// because this device has already been created and reset.
				rendering_device.DeviceCreated += new EventHandler(OnCreateDevice);
	            rendering_device.DeviceReset += new EventHandler(OnResetDevice);

				OnCreateDevice(rendering_device, null);
	            OnResetDevice(rendering_device, null);

				return true;
			}
			catch(Microsoft.DirectX.DirectXException e)
			{
				// The exception text is kept in error_message for the caller to show after a false
				// return.
				error_message = e.ToString();
				if(hardware)
				{
					if(force_software)
					{
						return false;
					}
					else
					{
						// A failed hardware attempt releases any partly built device and falls
						// back to software with force_software set, so the hardware probe is not
						// repeated.
						if(rendering_device != null)
						{
							UninitializeGraphics();
						}
						return InitializeGraphics(false, true);
					}
				}
				return false;
			}
		}

	}
}
