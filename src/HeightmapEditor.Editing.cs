/*
 * Holds the editor form's object selection, terrain editing and mouse picking, plus the program
 * entry point. Selection changes edit the object_selector list and can rebuild its vertex buffer
 * right away or leave that to a later call. Brush edits change the map around one cell and flag
 * the 64-cell chunks they touch, while whole-map edits rebuild the full terrain buffer. Picking
 * turns a screen point into a world ray from the projection and inverse view matrices. It then
 * tests that ray against terrain cell triangles or against per-object boxes built in
 * is_clicked_object, with intersect_triangle doing every triangle test. Main builds the form, sets
 * up graphics before Show and input after it, then renders in a loop until the form is gone.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Collections;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX.DirectInput;

namespace HeightmapEditor
{
	public partial class HeightmapEditor : System.Windows.Forms.Form
	{
		/// <summary>
		/// Horizontal render units per map cell: picking divides the camera position by it to get
		/// cells and multiplies cell indices by it to place vertices, e.g. position.X = 1000 gives
		/// cell 125.
		/// </summary>
		private float scale_factor = 8.0f;
		/// <summary>
		/// Multiplies raw heights and object heights into render-space Z, so terrain triangles and
		/// object boxes in the pick tests share one vertical scale.
		/// </summary>
		private float zdelta_factor = 2.0f;
		/// <summary>
		/// Base step for Increase, Decrease, Sharpen and Roughen, before the shift quartering and
		/// the increment_factor multiply; being static, it is shared by every editor instance.
		/// </summary>
		private static int editing_height_factor = 128;

		/// <summary>
		/// Adds id to object_selector only when it is not already there, so the list never gains a
		/// duplicate through this method. Passing update=false lets several changes share one
		/// CreateObjectSelectorVertexBuffer call.
		/// </summary>
		private void SelectObject(int id, bool update)
        {
			bool exists = false;
			foreach (int selected in object_selector)
            {
				if (selected == id)
                {
					exists = true;
                }
            }
			
			if (!exists)
            {
				object_selector.Add(id);
            }

			if (update)
            {
				CreateObjectSelectorVertexBuffer();
            }
		}

		/// <summary>
		/// Removes the first entry equal to id; an id that is not in the list leaves it unchanged,
		/// but the vertex buffer is still rebuilt when update is true.
		/// </summary>
		private void UnselectObject(int id, bool update)
        {
			int index = 0;
			bool exists = false;
			foreach (int selected in object_selector)
            {
				if (selected == id)
                {
					exists = true;
					// Without this break, index would keep counting past the match and RemoveAt
					// would remove another entry or throw.
					break;
                }
				index++;
            }

			if (exists)
            {
				object_selector.RemoveAt(index);
            }

			if (update)
            {
				CreateObjectSelectorVertexBuffer();
            }
		}

		/// <summary>
		/// Empties the selection; RemoveRange(0, Count) also works when the list is already empty.
		/// </summary>
		private void UnselectAllObjects(bool update)
        {
			//remove all objects from selections
			object_selector.RemoveRange(0, object_selector.Count);

			//update the vertex buffer
			if (update)
            {
				CreateObjectSelectorVertexBuffer();
			}
		}

		#region terrain editing

		/// <summary>
		/// Flags every 64-cell chunk inside a box of radius_factor + 2 cells around the brush,
		/// clamped to the map. Example: x = 70 and radius_factor = 5 give columns 63..77, so chunk
		/// columns 0 and 1 are flagged.
		/// </summary>
		private void edit_set_buffer_updates(int x, int y)
		{
			int left = (x - radius_factor - 2);
			if (left < 0)
			{
				left = 0;
			}

			int right = (x + radius_factor + 2);
			// Clamping to Width - 1 keeps i / 64 from naming a chunk past the map's last one.
			if (right > map.Width - 1)
			{
				right = map.Width - 1;
			}

			int top = (y - radius_factor - 2);
			if (top < 0)
			{
				top = 0;
			}

			int bottom = (y + radius_factor + 2);
			if (bottom > map.Height - 1)
			{
				bottom = map.Height - 1;
			}

			for (int i = left; i <= right; i++)
			{
				for (int j = top; j <= bottom; j++)
				{
					// Cells 0..63 fall in chunk 0 and cells 64..127 in chunk 1.
					terrain_vertex_buffer_updates[i / 64, j / 64] = true;
				}
			}

			//call UpdateTerrainVertexBuffer()
			MoveCamera(0.0f, 0.0f, 0.0f);
			UpdateTerrainVertexBuffer(false);
		}

		/// <summary>
		/// Applies a tool to the whole map and then rebuilds the entire terrain buffer with
		/// CreateTerrainVertexBuffer instead of flagging chunks. An unknown tool returns early with
		/// no rebuild. A cancelled Flatten or Fractal dialog still falls through to the rebuild.
		/// </summary>
		private void edit_all_terrain(TerrainTool tool)
		{
			//scale the editing amount by the editing height factor
			int increment = editing_height_factor;
			// Integer division: the default 128 becomes 32 while shift is held.
			if (shift_pressed)
			{
				increment /= 4;
			}


			//adjust the terrain according to the editing tool
			if (tool == TerrainTool.Increase)
			{
				// The step is increment_factor * increment cast to UInt16, e.g. increment_factor 2
				// with shift gives 64. In an unchecked context a product above 65535 keeps only
				// its low 16 bits.
				map.increase_all((UInt16)(increment_factor * increment));
			}
			else if (tool == TerrainTool.Decrease)
			{
				map.decrease_all((UInt16)(increment_factor * increment));
			}
			else if (tool == TerrainTool.Smooth)
			{
				map.smooth_all();
			}
			else if (tool == TerrainTool.Sharpen)
			{
				map.sharpen_all((UInt16)(increment_factor * increment), auto_smooth);
			}
			else if (tool == TerrainTool.Flatten)
			{
				// Averages every cell as a float; on a map with no cells this is 0/0 and gives
				// NaN.
				float original_height_value = 0;
				int original_height_samples = 0;
				int i, j;
				for (i = 0; i < map.Width; i++)
				{
					for (j = 0; j < map.Height; j++)
					{
						original_height_value += map[i, j];
						original_height_samples++;
					}
				}
				original_height_value /= original_height_samples;

				// The average is in raw map units, while the value read back is converted below by
				// dividing by yScale / 256.
				ManualHeight dialog = new ManualHeight(original_height_value);
				if (dialog.ShowDialog() == DialogResult.OK)
				{
					// Example: yScale 512 and TerrainHeight 100 give 100 / 2 = 50 raw units. The
					// clamp to 0..65535 below keeps the UInt16 cast from wrapping.
					int new_height = (int)(dialog.TerrainHeight / (map.yScale / 256.0));
					if (new_height >= ushort.MaxValue) //max value
					{
						new_height = ushort.MaxValue;
					}
					else if (new_height < 0) //min value
					{
						new_height = 0;
					}

					map.flatten_all((UInt16)new_height);
				}
			}
			else if (tool == TerrainTool.Roughen)
			{
				map.roughen_all((UInt16)(increment_factor * increment), auto_smooth);
			}
			else if (tool == TerrainTool.Fractal)
			{
				//ask how much intermediate hills are allowed to cover (like percentage)
				//hilliness (0 = flat, 100 = extremely pointy hills)
				FractalForm dialog = new FractalForm(this);

				if (dialog.ShowDialog() == DialogResult.OK)
				{
					// Only runs on OK; the two factors are read from the dialog's fields after it
					// closes.
					map.fractal_all(dialog.height_factor, dialog.hilliness_factor, auto_smooth);
				}
			}
			else
			{
				return;
			}

			//update the terrain vertex buffer
			MoveCamera(0.0f, 0.0f, 0.0f);
			CreateTerrainVertexBuffer();
		}

		/// <summary>
		/// Applies one dab of a brush tool at the cell, with the brush size and the same step as
		/// edit_all_terrain; Flatten sets the area to flatten_height. Only the touched chunks are
		/// rebuilt.
		/// </summary>
		private void edit_paint_terrain(int x, int y, TerrainTool tool)
		{
			int increment = editing_height_factor;
			if (shift_pressed)
			{
				increment /= 4;
			}

			if (tool == TerrainTool.Increase)
			{
				map.increase_area(x, y, (UInt16)(increment_factor * increment), radius_factor, auto_smooth);
			}
			else if (tool == TerrainTool.Decrease)
			{
				map.decrease_area(x, y, (UInt16)(increment_factor * increment), radius_factor, auto_smooth);
			}
			else if (tool == TerrainTool.Smooth)
			{
				// Smooth and Sharpen get x - 1 as the column while the chunk flagging below uses
				// x. The two-cell padding in edit_set_buffer_updates still covers the shifted
				// column.
				map.smooth_area(x-1, y, radius_factor);
			}
			else if (tool == TerrainTool.Sharpen)
			{
				map.sharpen_area(x-1, y, (UInt16)(increment_factor * increment), radius_factor, auto_smooth);
			}
			else if (tool == TerrainTool.Flatten)
			{
				map.set_height(x, y, flatten_height, radius_factor, auto_smooth);
			}
			else if (tool == TerrainTool.Roughen)
			{
				map.roughen_area(x, y, (UInt16)(increment_factor * increment), radius_factor, auto_smooth);
			}

			// Runs for every tool, including one that matched no branch, so chunks are flagged
			// even when the map was not changed.
			edit_set_buffer_updates(x, y);
		}

		#endregion

		/// <summary>
		/// Returns null when there is no device, nothing is hit, or the chooser dialog is
		/// cancelled. One hit returns a one-element array. Several hits open the SelectObject
		/// dialog, which gets multiple_select and returns its own choice.
		/// </summary>
		private int[] pick_objects(int screen_x, int screen_y, ObjectsFile objects, bool multiple_select)
		{
			if (rendering_device != null)
			{
				ArrayList picked_objects = new ArrayList();

				//This is another bit I got from the NeHe references (ported to C# and Managed DX)
				Matrix projection = rendering_device.Transform.Projection;
				Vector3 pick_ray;
				// Maps the pixel to -1..1 across the back buffer and divides by the projection
				// scale to get a view-space direction at depth 1. Example: screen_x at half the
				// width gives 0, straight ahead. Y is negated because screen rows grow downward.
				pick_ray.X = (((2.0f * screen_x) / rendering_device.PresentationParameters.BackBufferWidth) - 1) / projection.M11;
				pick_ray.Y = -(((2.0f * screen_y) / rendering_device.PresentationParameters.BackBufferHeight) - 1) / projection.M22;
				pick_ray.Z = 1.0f;

				Matrix view = rendering_device.Transform.View;
				// The inverse view takes view space back to world space. Its upper 3x3 rows rotate
				// the direction (row-vector convention) and its fourth row is the camera position
				// used as the ray origin.
				Matrix inverted_view = Matrix.Invert(view);
				Vector3 direction = new Vector3();
				Vector3 origin = new Vector3();

				// The direction is not normalised. Every comparison in intersect_triangle scales
				// with its length, so length changes only the near-zero det cut-off.
				direction.X = pick_ray.X * inverted_view.M11 + pick_ray.Y * inverted_view.M21 + pick_ray.Z * inverted_view.M31;
				direction.Y = pick_ray.X * inverted_view.M12 + pick_ray.Y * inverted_view.M22 + pick_ray.Z * inverted_view.M32;
				direction.Z = pick_ray.X * inverted_view.M13 + pick_ray.Y * inverted_view.M23 + pick_ray.Z * inverted_view.M33;

				origin.X = inverted_view.M41;
				origin.Y = inverted_view.M42;
				origin.Z = inverted_view.M43;

				//check for intersections with the objects
				for (int i = 0; i < objects.num_objects(); i++)
				{
					// Tests every object in index order against the box for current_object_mode,
					// collecting all hits instead of stopping at the first.
					if (is_clicked_object(current_object_mode, objects, i, origin, direction))
					{
						picked_objects.Add(i);
					}
				}

				if (picked_objects.Count > 1)
				{
					//show a dialog with the possible objects to select
					SelectObject dialog = new SelectObject((int[])picked_objects.ToArray(typeof(int)), objects, multiple_select);
					if (dialog.ShowDialog() == DialogResult.OK)
					{
						// On OK the dialog's selection is returned; on cancel control falls
						// through to return null.
						return dialog.GetSelectedObjects;
					}
				}
				else if (picked_objects.Count > 0)
				{
					return (int[])picked_objects.ToArray(typeof(int));
				}
			}

			return null;
		}

		/// <summary>
		/// Builds the same ray as pick_objects and gathers every hit object. It picks the one whose
		/// horizontal position is nearest the camera, ignoring height. That object's type,
		/// position, rotation, scale and line number go into the on-screen text. Returns its index,
		/// or -1 with the text unchanged.
		/// </summary>
		private int pick_closest_object(int screen_x, int screen_y, bool display_info, ObjectsFile objects)
		{
			if (rendering_device != null)
			{
				ArrayList picked_objects = new ArrayList();

				//This is another bit I got from the NeHe references (ported to C# and Managed DX)
				Matrix projection = rendering_device.Transform.Projection;
				Vector3 pick_ray;
				pick_ray.X = (((2.0f * screen_x) / rendering_device.PresentationParameters.BackBufferWidth) - 1) / projection.M11;
				pick_ray.Y = -(((2.0f * screen_y) / rendering_device.PresentationParameters.BackBufferHeight) - 1) / projection.M22;
				pick_ray.Z = 1.0f;

				Matrix view = rendering_device.Transform.View;
				Matrix inverted_view = Matrix.Invert(view);
				Vector3 direction = new Vector3();
				Vector3 origin = new Vector3();

				direction.X = pick_ray.X * inverted_view.M11 + pick_ray.Y * inverted_view.M21 + pick_ray.Z * inverted_view.M31;
				direction.Y = pick_ray.X * inverted_view.M12 + pick_ray.Y * inverted_view.M22 + pick_ray.Z * inverted_view.M32;
				direction.Z = pick_ray.X * inverted_view.M13 + pick_ray.Y * inverted_view.M23 + pick_ray.Z * inverted_view.M33;

				origin.X = inverted_view.M41;
				origin.Y = inverted_view.M42;
				origin.Z = inverted_view.M43;

				//check for intersections with the objects
				for (int i = 0; i < objects.num_objects(); i++)
				{
					if (is_clicked_object(current_object_mode, objects, i, origin, direction))
					{
						picked_objects.Add(i);
					}
				}

				if (picked_objects.Count > 0)
				{
					//determine which object it is closest to
					Vector2 delta = new Vector2();
					// The camera position, in the scaled units of the object positions below.
					Vector2 camera_position = new Vector2(position.X, position.Y);
					float best_distance = 0;
					int best = -1;

					foreach (int id in picked_objects)
					{
						Hashtable object_data = objects[id];
						Vector3 absolutePosition = (Vector3)object_data["absolutePosition"];

						//Y is swapped for Z (up on normal map is in Y not Z), absolutePosition is relative to the world center, position is the top left corner
						delta = new Vector2((float)((map.WorldSize - absolutePosition.X) / map.WorldSize * map.Width) * scale_factor, (float)(absolutePosition.Z / map.WorldSize * map.Height) * scale_factor);
						delta -= camera_position;
						// A best_distance of 0 marks "no candidate yet", so the first object always
						// becomes best.
						if (best_distance == 0 || Math.Abs(delta.Length()) < best_distance)
						{
							best_distance = Math.Abs(delta.Length());
							best = id;
						}
					}

					//retrieve the information (properties) for the selected object and display them
					string displayed = "";
					// best cannot stay -1 here: the first candidate always becomes best, and the
					// list has at least one entry.
					Hashtable best_object = objects[best];
					Vector3 best_position = (Vector3)best_object["absolutePosition"];
					Vector3 best_rotation = (Vector3)best_object["rotation"];
					Vector3 best_scale = (Vector3)best_object["geometry.scale"];

					displayed += (string)best_object["ObjectType"] + "\r\n";
					displayed += "Position: " + parser.WriteValue(best_position.X) + " / " + parser.WriteValue(best_position.Y) + " / " + parser.WriteValue(best_position.Z) + "\r\n";
					displayed += "Rotation: " + parser.WriteValue(best_rotation.X) + " / " + parser.WriteValue(best_rotation.Y) + " / " + parser.WriteValue(best_rotation.Z) + "\r\n";
					displayed += "Scale: " + parser.WriteValue(best_scale.X) + " / " + parser.WriteValue(best_scale.Y) + " / " + parser.WriteValue(best_scale.Z) + "\r\n";
					displayed += "Line Number: " + parser.WriteValue((int)best_object["LineNumber"]) + "\r\n";

					//update the osd
					osd_object_update_time = DateTime.Now;
					osd_object_visible_time = (int)information_time;
					osd_object_info = displayed;

					return best;
				}
			}

			return -1;
		}

		/// <summary>
		/// Builds the same ray as pick_objects but returns the first hit in index order. It neither
		/// picks the nearest hit nor shows a dialog, and returns -1 when nothing is hit or there is
		/// no device.
		/// </summary>
		private int pick_object(int screen_x, int screen_y, ObjectsFile objects)
		{
			if (rendering_device != null)
			{
				//This is another bit I got from the NeHe references (ported to C# and Managed DX)
				Matrix projection = rendering_device.Transform.Projection;
				Vector3 pick_ray;
				pick_ray.X = (((2.0f * screen_x) / rendering_device.PresentationParameters.BackBufferWidth) - 1) / projection.M11;
				pick_ray.Y = -(((2.0f * screen_y) / rendering_device.PresentationParameters.BackBufferHeight) - 1) / projection.M22;
				pick_ray.Z = 1.0f;

				Matrix view = rendering_device.Transform.View;
				Matrix inverted_view = Matrix.Invert(view);
				Vector3 direction = new Vector3();
				Vector3 origin = new Vector3();

				direction.X = pick_ray.X * inverted_view.M11 + pick_ray.Y * inverted_view.M21 + pick_ray.Z * inverted_view.M31;
				direction.Y = pick_ray.X * inverted_view.M12 + pick_ray.Y * inverted_view.M22 + pick_ray.Z * inverted_view.M32;
				direction.Z = pick_ray.X * inverted_view.M13 + pick_ray.Y * inverted_view.M23 + pick_ray.Z * inverted_view.M33;

				origin.X = inverted_view.M41;
				origin.Y = inverted_view.M42;
				origin.Z = inverted_view.M43;

				//check for intersections with the objects
				for (int i = 0; i < objects.num_objects(); i++)
				{
					if (is_clicked_object(current_object_mode, objects, i, origin, direction))
					{
						//object is clicked
						return i;
					}
				}
			}

			return -1;
		}

		/// <summary>
		/// Builds the same ray as pick_objects and tests the terrain cells in a window of chunks
		/// around the camera. Among the hit cells it returns the one nearest the camera in cell
		/// units through selected. When it returns false, selected is left as it was.
		/// </summary>
		private bool pick_closest_triangle(int screen_x, int screen_y, ref System.Drawing.Point selected)
		{
			if (rendering_device != null)
			{
				ArrayList picked_triangles = new ArrayList();

				//This is another bit I got from the NeHe references (ported to C# and Managed DX)
				Matrix projection = rendering_device.Transform.Projection;
				Vector3 pick_ray;
				pick_ray.X = (((2.0f * screen_x) / rendering_device.PresentationParameters.BackBufferWidth) - 1) / projection.M11;
				pick_ray.Y = -(((2.0f * screen_y) / rendering_device.PresentationParameters.BackBufferHeight) - 1) / projection.M22;
				pick_ray.Z = 1.0f;

				Matrix view = rendering_device.Transform.View;
				Matrix inverted_view = Matrix.Invert(view);
				Vector3 direction = new Vector3();
				Vector3 origin = new Vector3();

				direction.X = pick_ray.X * inverted_view.M11 + pick_ray.Y * inverted_view.M21 + pick_ray.Z * inverted_view.M31;
				direction.Y = pick_ray.X * inverted_view.M12 + pick_ray.Y * inverted_view.M22 + pick_ray.Z * inverted_view.M32;
				direction.Z = pick_ray.X * inverted_view.M13 + pick_ray.Y * inverted_view.M23 + pick_ray.Z * inverted_view.M33;

				origin.X = inverted_view.M41;
				origin.Y = inverted_view.M42;
				origin.Z = inverted_view.M43;

				//check for intersections with the terrain
				int camera_chunk_x = (int)Math.Floor(position.X / scale_factor / 64.0f);
				int camera_chunk_y = (int)Math.Floor(position.Y / scale_factor / 64.0f);
				int c_start_x = (camera_chunk_x - lod_distance_1) * 64;
				if (c_start_x < 0)
				{
					c_start_x = 0;
				}
				int c_end_x = ((camera_chunk_x + lod_distance_1 + 1) * 64);
				if (c_end_x > map.Width - 1)
				{
					c_end_x = map.Width - 1;
				}
				int c_start_y = (camera_chunk_y - lod_distance_1) * 64;
				if (c_start_y < 0)
				{
					c_start_y = 0;
				}
				int c_end_y = ((camera_chunk_y + lod_distance_1 + 1) * 64);
				if (c_end_y > map.Height - 1)
				{
					c_end_y = map.Height - 1;
				}

				for (int x_id = c_start_x; x_id <= c_end_x; x_id++)
				{
					for (int y_id = c_start_y; y_id <= c_end_y; y_id++)
					{
						// Each cell is a quad with corners half a cell out on both axes. Each
						// corner's height is the average of the two neighbouring cells that meet
						// there; the cell's own height is not used. v5 equals v2 and v6 equals v3,
						// so the two triangles split the quad along the v2–v3 diagonal.
						Vector3 v1 = new Vector3((x_id - 0.5f) * scale_factor, (y_id - 0.5f) * scale_factor, ((map[(x_id - 1), (y_id)] + map[(x_id), (y_id - 1)]) / 2.0f) * zdelta_factor);
						Vector3 v2 = new Vector3((x_id + 0.5f) * scale_factor, (y_id - 0.5f) * scale_factor, ((map[(x_id + 1), (y_id)] + map[(x_id), (y_id - 1)]) / 2.0f) * zdelta_factor);
						Vector3 v3 = new Vector3((x_id - 0.5f) * scale_factor, (y_id + 0.5f) * scale_factor, ((map[(x_id - 1), (y_id)] + map[(x_id), (y_id + 1)]) / 2.0f) * zdelta_factor);
						Vector3 v4 = new Vector3((x_id + 0.5f) * scale_factor, (y_id + 0.5f) * scale_factor, ((map[(x_id + 1), (y_id)] + map[(x_id), (y_id + 1)]) / 2.0f) * zdelta_factor);
						Vector3 v5 = new Vector3((x_id + 0.5f) * scale_factor, (y_id - 0.5f) * scale_factor, ((map[(x_id + 1), (y_id)] + map[(x_id), (y_id - 1)]) / 2.0f) * zdelta_factor);
						Vector3 v6 = new Vector3((x_id - 0.5f) * scale_factor, (y_id + 0.5f) * scale_factor, ((map[(x_id - 1), (y_id)] + map[(x_id), (y_id + 1)]) / 2.0f) * zdelta_factor);

						if ((intersect_triangle(origin, direction, v1, v2, v3)) || (intersect_triangle(origin, direction, v4, v5, v6)))
						{
							System.Drawing.Point point = new System.Drawing.Point(x_id, y_id);
							picked_triangles.Add(point);
						}
					}
				}

				//pick the triangle closest to the camera position
				if (picked_triangles.Count > 0)
				{
					Vector2 delta = new Vector2();
					// Camera position in cell units, so it can be compared directly with the cell
					// indices below.
					Vector2 camera_cell = new Vector2(position.X / scale_factor, position.Y / scale_factor);
					float best_distance = 0;

					foreach (System.Drawing.Point picked in picked_triangles)
					{
						delta.X = picked.X;
						delta.Y = picked.Y;
						delta -= camera_cell;
						if (best_distance == 0 || Math.Abs(delta.Length()) < best_distance)
						{
							best_distance = Math.Abs(delta.Length());
							selected.X = picked.X;
							selected.Y = picked.Y;
						}
					}

					// selected now holds the nearest hit cell; true tells the caller it was
					// written.
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Same ray and chunk window as pick_closest_triangle, but it returns the first hit in scan
		/// order, columns outer and rows inner, not the nearest. selected is written only when it
		/// returns true.
		/// </summary>
		private bool pick_triangle(int screen_x, int screen_y, ref System.Drawing.Point selected)
		{
			if (rendering_device != null)
			{
				//This is another bit I got from the NeHe references (ported to C# and Managed DX)
				Matrix projection = rendering_device.Transform.Projection;
				Vector3 pick_ray;
				pick_ray.X = (((2.0f * screen_x) / rendering_device.PresentationParameters.BackBufferWidth) - 1) / projection.M11;
				pick_ray.Y = -(((2.0f * screen_y) / rendering_device.PresentationParameters.BackBufferHeight) - 1) / projection.M22;
				pick_ray.Z = 1.0f;

				Matrix view = rendering_device.Transform.View;
				Matrix inverted_view = Matrix.Invert(view);
				Vector3 direction = new Vector3();
				Vector3 origin = new Vector3();

				direction.X = pick_ray.X * inverted_view.M11 + pick_ray.Y * inverted_view.M21 + pick_ray.Z * inverted_view.M31;
				direction.Y = pick_ray.X * inverted_view.M12 + pick_ray.Y * inverted_view.M22 + pick_ray.Z * inverted_view.M32;
				direction.Z = pick_ray.X * inverted_view.M13 + pick_ray.Y * inverted_view.M23 + pick_ray.Z * inverted_view.M33;

				origin.X = inverted_view.M41;
				origin.Y = inverted_view.M42;
				origin.Z = inverted_view.M43;

				//check for intersections with the terrain
				int camera_chunk_x = (int)Math.Floor(position.X / scale_factor / 64.0f);
				int camera_chunk_y = (int)Math.Floor(position.Y / scale_factor / 64.0f);
				int c_start_x = (camera_chunk_x - lod_distance_1) * 64;
				if (c_start_x < 0)
				{
					c_start_x = 0;
				}
				int c_end_x = ((camera_chunk_x + lod_distance_1 + 1) * 64);
				if (c_end_x > map.Width - 1)
				{
					c_end_x = map.Width - 1;
				}
				int c_start_y = (camera_chunk_y - lod_distance_1) * 64;
				if (c_start_y < 0)
				{
					c_start_y = 0;
				}
				int c_end_y = ((camera_chunk_y + lod_distance_1 + 1) * 64);
				if (c_end_y > map.Height - 1)
				{
					c_end_y = map.Height - 1;
				}

				for (int x_id = c_start_x; x_id <= c_end_x; x_id++)
				{
					for (int y_id = c_start_y; y_id <= c_end_y; y_id++)
					{
						Vector3 v1 = new Vector3((x_id - 0.5f) * scale_factor, (y_id - 0.5f) * scale_factor, ((map[(x_id - 1), (y_id)] + map[(x_id), (y_id - 1)]) / 2.0f) * zdelta_factor);
						Vector3 v2 = new Vector3((x_id + 0.5f) * scale_factor, (y_id - 0.5f) * scale_factor, ((map[(x_id + 1), (y_id)] + map[(x_id), (y_id - 1)]) / 2.0f) * zdelta_factor);
						Vector3 v3 = new Vector3((x_id - 0.5f) * scale_factor, (y_id + 0.5f) * scale_factor, ((map[(x_id - 1), (y_id)] + map[(x_id), (y_id + 1)]) / 2.0f) * zdelta_factor);
						Vector3 v4 = new Vector3((x_id + 0.5f) * scale_factor, (y_id + 0.5f) * scale_factor, ((map[(x_id + 1), (y_id)] + map[(x_id), (y_id + 1)]) / 2.0f) * zdelta_factor);
						Vector3 v5 = new Vector3((x_id + 0.5f) * scale_factor, (y_id - 0.5f) * scale_factor, ((map[(x_id + 1), (y_id)] + map[(x_id), (y_id - 1)]) / 2.0f) * zdelta_factor);
						Vector3 v6 = new Vector3((x_id - 0.5f) * scale_factor, (y_id + 0.5f) * scale_factor, ((map[(x_id - 1), (y_id)] + map[(x_id), (y_id + 1)]) / 2.0f) * zdelta_factor);

						if ((intersect_triangle(origin, direction, v1, v2, v3)) || (intersect_triangle(origin, direction, v4, v5, v6)))
						{
							selected.X = x_id;
							selected.Y = y_id;

							return true;
						}
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Ray–triangle test with no division. det is the triple product of the edges and the
		/// direction. u and v are barycentric coordinates scaled by det, and the point is inside
		/// when u &gt;= 0, v &gt;= 0 and u + v &lt;= det.
		/// </summary>
		private bool intersect_triangle(Vector3 origin, Vector3 direction, Vector3 Vertex0, Vector3 Vertex1, Vector3 Vertex2)
		{
			Vector3 edge1 = Vertex1 - Vertex0;
			Vector3 edge2 = Vertex2 - Vertex0;
			Vector3 pvec = Vector3.Cross(direction, edge2);
			float det = Vector3.Dot(edge1, pvec);
			Vector3 tvec;
			// Flipping tvec and det for a negative determinant makes the test two-sided, so
			// triangles are hit from either face regardless of winding.
			if (det > 0)
			{
				tvec = origin - Vertex0;
			}
			else
			{
				tvec = Vertex0 - origin;
				det = -det;
			}

			// A near-zero det means the ray is parallel to the triangle or the triangle is
			// degenerate, so it counts as a miss.
			if (det < 0.0001f)
			{
				return false;
			}

			float u = Vector3.Dot(tvec, pvec);
			if (u < 0.0f || u > det)
			{
				return false;
			}

			Vector3 qvec = Vector3.Cross(tvec, edge1);
			float v = Vector3.Dot(direction, qvec);
			if (v < 0.0f || u + v > det)
			{
				return false;
			}

			// No ray distance is computed, so a triangle on the line behind the origin also
			// returns true.
			return true;
		}

		/// <summary>
		/// Builds an eight-corner box for one object from its mode, rotates the corners by the
		/// object's rotation, moves them to the object's render-space position, and tests the ray
		/// against the box's twelve face triangles. Corners 1–4 share the low Z and 5–8 the high Z.
		/// </summary>
		private bool is_clicked_object(ObjectMode mode, ObjectsFile objects, int object_id, Vector3 origin, Vector3 direction)
		{
			//first retrieve the x,y,z world coordinates of the selected object
			Hashtable object_data = objects[object_id];
			Vector3 absolute_position = (Vector3)object_data["absolutePosition"];
			Vector3 rotation = (Vector3)object_data["rotation"];
			Vector3 scale = (Vector3)object_data["geometry.scale"];
			// This local position is the object's render-space point and hides the camera field of
			// the same name inside this method. World X is mirrored, world Z becomes render Y, and
			// world Y times zdelta_factor becomes render Z.
			Vector3 position = new Vector3((float)((map.WorldSize - absolute_position.X) / map.WorldSize * map.Width) * scale_factor, (float)((absolute_position.Z) / map.WorldSize * map.Height) * scale_factor, absolute_position.Y * zdelta_factor);

			Matrix rotation_matrix = GenerateRotationalMatrix(rotation);

			Vector3 delta1 = new Vector3();
			Vector3 delta2 = new Vector3();
			Vector3 delta3 = new Vector3();
			Vector3 delta4 = new Vector3();
			Vector3 delta5 = new Vector3();
			Vector3 delta6 = new Vector3();
			Vector3 delta7 = new Vector3();
			Vector3 delta8 = new Vector3();

			// Static objects use their model's box data only when render mode is not 4 and the
			// model manager holds the type; otherwise they fall to the fixed cube below.
			if ((object_render_mode != 4) && (mode == ObjectMode.Static) && (model_manager.Contains((string)object_data["ObjectType"])))
			{
				if (object_bbdata.Contains((string)object_data["ObjectType"]))
				{
					object_bbox data = object_bbdata[(string)object_data["ObjectType"]];

					// The X corners come from point6 and point3, Y from point4 and point1, and Z
					// from point2 for corners 1–4 and point5 for corners 5–8, each scaled into map
					// cells and then render units.
					delta1 = new Vector3(data.point6 * scale.Z / map.WorldSize * map.Width * scale_factor, data.point4 * scale.Y / map.WorldSize * map.Height * scale_factor, data.point2 * scale.X * (zdelta_factor) / ((map.WorldSize / map.Width) / 2) * zdelta_factor);
					delta2 = new Vector3(data.point3 * scale.Z / map.WorldSize * map.Width * scale_factor, data.point4 * scale.Y / map.WorldSize * map.Height * scale_factor, data.point2 * scale.X * (zdelta_factor) / ((map.WorldSize / map.Width) / 2) * zdelta_factor);
					delta3 = new Vector3(data.point6 * scale.Z / map.WorldSize * map.Width * scale_factor, data.point1 * scale.Y / map.WorldSize * map.Height * scale_factor, data.point2 * scale.X * (zdelta_factor) / ((map.WorldSize / map.Width) / 2) * zdelta_factor);
					delta4 = new Vector3(data.point3 * scale.Z / map.WorldSize * map.Width * scale_factor, data.point1 * scale.Y / map.WorldSize * map.Height * scale_factor, data.point2 * scale.X * (zdelta_factor) / ((map.WorldSize / map.Width) / 2) * zdelta_factor);
					delta5 = new Vector3(data.point6 * scale.Z / map.WorldSize * map.Width * scale_factor, data.point4 * scale.Y / map.WorldSize * map.Height * scale_factor, data.point5 * scale.X * (zdelta_factor) / ((map.WorldSize / map.Width) / 2) * zdelta_factor);
					delta6 = new Vector3(data.point3 * scale.Z / map.WorldSize * map.Width * scale_factor, data.point4 * scale.Y / map.WorldSize * map.Height * scale_factor, data.point5 * scale.X * (zdelta_factor) / ((map.WorldSize / map.Width) / 2) * zdelta_factor);
					delta7 = new Vector3(data.point6 * scale.Z / map.WorldSize * map.Width * scale_factor, data.point1 * scale.Y / map.WorldSize * map.Height * scale_factor, data.point5 * scale.X * (zdelta_factor) / ((map.WorldSize / map.Width) / 2) * zdelta_factor);
					delta8 = new Vector3(data.point3 * scale.Z / map.WorldSize * map.Width * scale_factor, data.point1 * scale.Y / map.WorldSize * map.Height * scale_factor, data.point5 * scale.X * (zdelta_factor) / ((map.WorldSize / map.Width) / 2) * zdelta_factor);
				}
				else
				{
					// A loaded model with no box data cannot be clicked at all.
					return false;
				}
			}
			else if (mode == ObjectMode.Static)
			{
				// Fixed cube 0.3 cells wide on each side, centred on the object.
				delta4 = new Vector3(-0.15f * scale_factor, -0.15f * scale_factor, -0.15f * scale_factor);
				delta3 = new Vector3(0.15f * scale_factor, -0.15f * scale_factor, -0.15f * scale_factor);
				delta2 = new Vector3(-0.15f * scale_factor, 0.15f * scale_factor, -0.15f * scale_factor);
				delta1 = new Vector3(0.15f * scale_factor, 0.15f * scale_factor, -0.15f * scale_factor);
				delta8 = new Vector3(-0.15f * scale_factor, -0.15f * scale_factor, 0.15f * scale_factor);
				delta7 = new Vector3(0.15f * scale_factor, -0.15f * scale_factor, 0.15f * scale_factor);
				delta6 = new Vector3(-0.15f * scale_factor, 0.15f * scale_factor, 0.15f * scale_factor);
				delta5 = new Vector3(0.15f * scale_factor, 0.15f * scale_factor, 0.15f * scale_factor);
			}
			else if (mode == ObjectMode.Control)
			{
				// Thin post 0.03 cells across, rising from the object's point to 6 *
				// zdelta_factor.
				delta4 = new Vector3(-0.015f * scale_factor, -0.015f * scale_factor, 0.0f);
				delta3 = new Vector3(0.015f * scale_factor, -0.015f * scale_factor, 0.0f);
				delta2 = new Vector3(-0.015f * scale_factor, 0.015f * scale_factor, 0.0f);
				delta1 = new Vector3(0.015f * scale_factor, 0.015f * scale_factor, 0.0f);
				delta8 = new Vector3(-0.015f * scale_factor, -0.015f * scale_factor, 6 * zdelta_factor);
				delta7 = new Vector3(0.015f * scale_factor, -0.015f * scale_factor, 6 * zdelta_factor);
				delta6 = new Vector3(-0.015f * scale_factor, 0.015f * scale_factor, 6 * zdelta_factor);
				delta5 = new Vector3(0.015f * scale_factor, 0.015f * scale_factor, 6 * zdelta_factor);
			}
			else if (mode == ObjectMode.Soldier)
			{
				// Upright box 0.2 cells across, rising 1.5 * zdelta_factor from the object's
				// point.
				delta4 = new Vector3(-0.1f * scale_factor, -0.1f * scale_factor, 0.0f);
				delta3 = new Vector3(0.1f * scale_factor, -0.1f * scale_factor, 0.0f);
				delta2 = new Vector3(-0.1f * scale_factor, 0.1f * scale_factor, 0.0f);
				delta1 = new Vector3(0.1f * scale_factor, 0.1f * scale_factor, 0.0f);
				delta8 = new Vector3(-0.1f * scale_factor, -0.1f * scale_factor, 1.5f * zdelta_factor);
				delta7 = new Vector3(0.1f * scale_factor, -0.1f * scale_factor, 1.5f * zdelta_factor);
				delta6 = new Vector3(-0.1f * scale_factor, 0.1f * scale_factor, 1.5f * zdelta_factor);
				delta5 = new Vector3(0.1f * scale_factor, 0.1f * scale_factor, 1.5f * zdelta_factor);
			}
			else if (mode == ObjectMode.Spawn)
			{
				// Flat slab 0.5 cells across and 0.2 cells deep, centred on the object.
				delta4 = new Vector3(-0.25f * scale_factor, -0.25f * scale_factor, -0.1f * scale_factor);
				delta3 = new Vector3(0.25f * scale_factor, -0.25f * scale_factor, -0.1f * scale_factor);
				delta2 = new Vector3(-0.25f * scale_factor, 0.25f * scale_factor, -0.1f * scale_factor);
				delta1 = new Vector3(0.25f * scale_factor, 0.25f * scale_factor, -0.1f * scale_factor);
				delta8 = new Vector3(-0.25f * scale_factor, -0.25f * scale_factor, 0.1f * scale_factor);
				delta7 = new Vector3(0.25f * scale_factor, -0.25f * scale_factor, 0.1f * scale_factor);
				delta6 = new Vector3(-0.25f * scale_factor, 0.25f * scale_factor, 0.1f * scale_factor);
				delta5 = new Vector3(0.25f * scale_factor, 0.25f * scale_factor, 0.1f * scale_factor);
			}
			else
			{
				return false;
			}

			// Rotation is applied while the corners are still offsets from the object, so the box
			// turns about the object's own point; translating first would swing it around the
			// world origin.
			delta2.TransformCoordinate(rotation_matrix);
			delta3.TransformCoordinate(rotation_matrix);
			delta4.TransformCoordinate(rotation_matrix);
			delta1.TransformCoordinate(rotation_matrix);
			delta6.TransformCoordinate(rotation_matrix);
			delta5.TransformCoordinate(rotation_matrix);
			delta7.TransformCoordinate(rotation_matrix);
			delta8.TransformCoordinate(rotation_matrix);

			//add the world coordinates onto the delta vertices
			delta1 += position;
			delta2 += position;
			delta3 += position;
			delta4 += position;
			delta5 += position;
			delta6 += position;
			delta7 += position;
			delta8 += position;

			//perform an intersection test
			if ((intersect_triangle(origin, direction, delta4, delta3, delta2)) || (intersect_triangle(origin, direction, delta2, delta3, delta1)))
			{
				return true;
			}
			else if ((intersect_triangle(origin, direction, delta8, delta7, delta6)) || (intersect_triangle(origin, direction, delta6, delta7, delta5)))
			{
				return true;
			}
			else if ((intersect_triangle(origin, direction, delta4, delta3, delta8)) || (intersect_triangle(origin, direction, delta8, delta3, delta7)))
			{
				return true;
			}
			else if ((intersect_triangle(origin, direction, delta2, delta1, delta6)) || (intersect_triangle(origin, direction, delta6, delta1, delta5)))
			{
				return true;
			}
			else if ((intersect_triangle(origin, direction, delta4, delta2, delta6)) || (intersect_triangle(origin, direction, delta4, delta8, delta6)))
			{
				return true;
			}
			else if ((intersect_triangle(origin, direction, delta3, delta1, delta5)) || (intersect_triangle(origin, direction, delta3, delta7, delta5)))
			{
				return true;
			}

			//object test failed
			return false;
		}

		/// <summary>
		/// Windows Forms needs a single-threaded apartment on the UI thread.
		/// </summary>
		[STAThread]
		private static void Main()
		{
			try
			{
				// The message filter is registered before the form is created, so it sees the
				// form's messages from the start.
				Application.AddMessageFilter(new MessageFilter());
				using (HeightmapEditor editor = new HeightmapEditor())
				{
					// Graphics are set up before Show, and input only after Show has made the form
					// visible; either failure shows a message and ends the program.
					if (!editor.InitializeGraphics())
					{
						MessageBox.Show("Could not initialize Direct3D.  Please make sure you have DirectX 9.0 installed and a compatable 3D Accelerator!");
						return;
					}

					editor.Show();

					if (!editor.InitializeInput())
					{
						editor.Close();
						MessageBox.Show("Could not initialize DirectInput.  Please make sure you have a keyboard and mouse installed!");
						return;
					}

					//render until the form is closed
					while (editor.Created)
					{
						editor.Render();
						Application.DoEvents();
					}
				}
			}
			catch (System.Exception e)
			{
				// Any exception from setup or the render loop ends the program after this message
				// box.
				MessageBox.Show("An unhandled exception has occured:\n" + e.ToString());
			}
		}
	}
}
