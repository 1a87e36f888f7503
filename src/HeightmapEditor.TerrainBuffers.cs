/*
 * Builds and refreshes the Direct3D buffers the editor draws: a box for each selected map object,
 * a fading marker quad at the selector cell, and the terrain. The terrain is split into a grid of
 * segments, each with its own vertex and index buffer. The Create methods dispose the old buffers
 * first and then fill the new ones through the matching Update methods. Terrain index buffers are
 * rebuilt with a level of detail chosen per segment from its grid distance to (last_x_square,
 * last_y_square). SetupMatrices sets view and projection with Z as the up axis, matching the
 * heights stored in vertex Z, and CanRender reports whether the device, the map and the terrain
 * buffer arrays exist.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.DirectInput;
using Microsoft.DirectX.Direct3D;
using System.Threading;
using System.Drawing.Imaging;
using Microsoft.Win32;

namespace HeightmapEditor
{
	public partial class HeightmapEditor : Form
	{
		//for the vertex buffer
		private void UpdateObjectSelectorVertexBuffer() {
			// Rewrites the object selection boxes. For each id in object_selector it writes 8
			// corner vertices into object_selector_vertex_buffer and 36 entries into
			// object_selector_indices, with no bounds checks, so both must be sized for the whole
			// selection. When the selection is empty nothing is locked and
			// num_object_selector_boxes keeps its previous value.
			if (object_selector.Count > 0) {
				CustomVertex.PositionColored[] d3dv = (CustomVertex.PositionColored[])object_selector_vertex_buffer.Lock(0, LockFlags.None);

				// vertex and index are running write positions. num_object_selector_boxes counts
				// the boxes written so far and gives each box its base slot.
				int vertex = 0, index = 0;
				num_object_selector_boxes = 0;

				ObjectsFile objects_file = new ObjectsFile();
				int box_color = 0;
				// Each mode reads its own collection from map, and only Soldier boxes are black.
				if (current_object_mode == ObjectMode.Static) {
					objects_file = map.static_objects;
					box_color = Color.White.ToArgb();
				} else if (current_object_mode == ObjectMode.Spawn) {
					objects_file = map.object_objects;
					box_color = Color.White.ToArgb();
				} else if (current_object_mode == ObjectMode.Soldier) {
					objects_file = map.spawn_objects;
					box_color = Color.Black.ToArgb();
				} else if (current_object_mode == ObjectMode.Control) {
					objects_file = map.control_objects;
					box_color = Color.White.ToArgb();
				}

				foreach (int object_id in object_selector) {
					Hashtable hash_obj = objects_file[object_id];

					// center point
					Vector3 point = (Vector3)hash_obj["absolutePosition"];
					Vector3 rotation = (Vector3)hash_obj["rotation"];
					
					Vector3 scale = (Vector3)hash_obj["geometry.scale"];

					// Converts the world position to render space. X is mirrored and scaled from
					// world units to map cells, world Z becomes render Y, and world Y (height)
					// becomes render Z. With WorldSize 1024 and Width 256, point.X = 256 gives
					// (1024 - 256) / 1024 * 256 = 192 cells before scale_factor. The terrain
					// texture coordinates below mirror X the same way.
					Vector3 real_point = new Vector3((float)((map.WorldSize - point.X) / map.WorldSize * map.Width) * scale_factor, (float)(point.Z / map.WorldSize * map.Height) * scale_factor, point.Y * zdelta_factor);

					Matrix rotational_matrix = GenerateRotationalMatrix(rotation);
					
					Vector3 point1 = new Vector3();
					Vector3 point2 = new Vector3();
					Vector3 point3 = new Vector3();
					Vector3 point4 = new Vector3();
					Vector3 point5 = new Vector3();
					Vector3 point6 = new Vector3();
					Vector3 point7 = new Vector3();
					Vector3 point8 = new Vector3();

					// Static objects whose type model_manager contains get a box sized from their
					// bounding box data, unless object_render_mode is 4. Every other static object
					// gets the fixed cube below.
					if (object_render_mode != 4 && current_object_mode == ObjectMode.Static && model_manager.Contains((string)hash_obj["ObjectType"])) {
						//if we don't have any bounding box data for this one, just skip it....
						if (!object_bbdata.Contains((string)hash_obj["ObjectType"])) continue;
						object_bbox bbox = object_bbdata[(string)hash_obj["ObjectType"]];

						// Each corner picks one of two bbox values per axis. X comes from point6
						// or point3 with scale.Z, Y from point4 or point1 with scale.Y, and Z from
						// point2 for corners 1 to 4 or from point5 for corners 5 to 8, with
						// scale.X.
						point1 = new Vector3(bbox.point6 * scale.Z / map.WorldSize * map.Width * scale_factor, bbox.point4 * scale.Y / map.WorldSize * map.Height * scale_factor, bbox.point2 * scale.X * zdelta_factor / (map.WorldSize / map.Width / 2) * zdelta_factor);
						point2 = new Vector3(bbox.point3 * scale.Z / map.WorldSize * map.Width * scale_factor, bbox.point4 * scale.Y / map.WorldSize * map.Height * scale_factor, bbox.point2 * scale.X * zdelta_factor / (map.WorldSize / map.Width / 2) * zdelta_factor);
						point3 = new Vector3(bbox.point6 * scale.Z / map.WorldSize * map.Width * scale_factor, bbox.point1 * scale.Y / map.WorldSize * map.Height * scale_factor, bbox.point2 * scale.X * zdelta_factor / (map.WorldSize / map.Width / 2) * zdelta_factor);
						point4 = new Vector3(bbox.point3 * scale.Z / map.WorldSize * map.Width * scale_factor, bbox.point1 * scale.Y / map.WorldSize * map.Height * scale_factor, bbox.point2 * scale.X * zdelta_factor / (map.WorldSize / map.Width / 2) * zdelta_factor);
						point5 = new Vector3(bbox.point6 * scale.Z / map.WorldSize * map.Width * scale_factor, bbox.point4 * scale.Y / map.WorldSize * map.Height * scale_factor, bbox.point5 * scale.X * zdelta_factor / (map.WorldSize / map.Width / 2) * zdelta_factor);
						point6 = new Vector3(bbox.point3 * scale.Z / map.WorldSize * map.Width * scale_factor, bbox.point4 * scale.Y / map.WorldSize * map.Height * scale_factor, bbox.point5 * scale.X * zdelta_factor / (map.WorldSize / map.Width / 2) * zdelta_factor);
						point7 = new Vector3(bbox.point6 * scale.Z / map.WorldSize * map.Width * scale_factor, bbox.point1 * scale.Y / map.WorldSize * map.Height * scale_factor, bbox.point5 * scale.X * zdelta_factor / (map.WorldSize / map.Width / 2) * zdelta_factor);
						point8 = new Vector3(bbox.point3 * scale.Z / map.WorldSize * map.Width * scale_factor, bbox.point1 * scale.Y / map.WorldSize * map.Height * scale_factor, bbox.point5 * scale.X * zdelta_factor / (map.WorldSize / map.Width / 2) * zdelta_factor);
					} else if (current_object_mode == ObjectMode.Static) {
						// A cube 0.3 * scale_factor on each side, centered on the object.
						point4 = new Vector3(-0.15f * scale_factor, -0.15f * scale_factor, -0.15f * scale_factor);
						point3 = new Vector3(0.15f * scale_factor, -0.15f * scale_factor, -0.15f * scale_factor);
						point2 = new Vector3(-0.15f * scale_factor, 0.15f * scale_factor, -0.15f * scale_factor);
						point1 = new Vector3(0.15f * scale_factor, 0.15f * scale_factor, -0.15f * scale_factor);
						
						point8 = new Vector3(-0.15f * scale_factor, -0.15f * scale_factor, 0.15f * scale_factor);
						point7 = new Vector3(0.15f * scale_factor, -0.15f * scale_factor, 0.15f * scale_factor);
						point6 = new Vector3(-0.15f * scale_factor, 0.15f * scale_factor, 0.15f * scale_factor);
						point5 = new Vector3(0.15f * scale_factor, 0.15f * scale_factor, 0.15f * scale_factor);
					} else if (current_object_mode == ObjectMode.Control) {
						// Control markers are thin posts 0.03 * scale_factor wide, rising from the
						// object's position up to 6 * zdelta_factor.
						point4 = new Vector3(-0.015f * scale_factor, -0.015f * scale_factor, 0f);
						point3 = new Vector3(0.015f * scale_factor, -0.015f * scale_factor, 0f);
						point2 = new Vector3(-0.015f * scale_factor, 0.015f * scale_factor, 0f);
						point1 = new Vector3(0.015f * scale_factor, 0.015f * scale_factor, 0f);
						
						point8 = new Vector3(-0.015f * scale_factor, -0.015f * scale_factor, 6f * zdelta_factor);
						point7 = new Vector3(0.015f * scale_factor, -0.015f * scale_factor, 6f * zdelta_factor);
						point6 = new Vector3(-0.015f * scale_factor, 0.015f * scale_factor, 6f * zdelta_factor);
						point5 = new Vector3(0.015f * scale_factor, 0.015f * scale_factor, 6f * zdelta_factor);
					} else if (current_object_mode == ObjectMode.Soldier) {
						// Soldier markers stand on the position, 0.2 * scale_factor wide and
						// reaching 1.5 * zdelta_factor upward.
						point4 = new Vector3(-0.1f * scale_factor, -0.1f * scale_factor, 0.0f * scale_factor);
						point3 = new Vector3(0.1f * scale_factor, -0.1f * scale_factor, 0.0f * scale_factor);
						point2 = new Vector3(-0.1f * scale_factor, 0.1f * scale_factor, 0.0f * scale_factor);
						point1 = new Vector3(0.1f * scale_factor, 0.1f * scale_factor, 0.0f * scale_factor);
						
						point8 = new Vector3(-0.1f * scale_factor, -0.1f * scale_factor, 1.5f * zdelta_factor);
						point7 = new Vector3(0.1f * scale_factor, -0.1f * scale_factor, 1.5f * zdelta_factor);
						point6 = new Vector3(-0.1f * scale_factor, 0.1f * scale_factor, 1.5f * zdelta_factor);
						point5 = new Vector3(0.1f * scale_factor, 0.1f * scale_factor, 1.5f * zdelta_factor);
					} else if (current_object_mode == ObjectMode.Spawn) {
						// Spawn markers are flat boxes 0.5 * scale_factor wide and 0.2 *
						// scale_factor tall, centered on the position.
						point4 = new Vector3(-0.25f * scale_factor, -0.25f * scale_factor, -0.1f * scale_factor);
						point3 = new Vector3(0.25f * scale_factor, -0.25f * scale_factor, -0.1f * scale_factor);
						point2 = new Vector3(-0.25f * scale_factor, 0.25f * scale_factor, -0.1f * scale_factor);
						point1 = new Vector3(0.25f * scale_factor, 0.25f * scale_factor, -0.1f * scale_factor);
						
						point8 = new Vector3(-0.25f * scale_factor, -0.25f * scale_factor, 0.1f * scale_factor);
						point7 = new Vector3(0.25f * scale_factor, -0.25f * scale_factor, 0.1f * scale_factor);
						point6 = new Vector3(-0.25f * scale_factor, 0.25f * scale_factor, 0.1f * scale_factor);
						point5 = new Vector3(0.25f * scale_factor, 0.25f * scale_factor, 0.1f * scale_factor);
					} else {
						// Selection entries in any other mode add no vertices or indices and do
						// not advance num_object_selector_boxes.
						continue;
					}
					
					// The corners are rotated here, before real_point is added below, so each box
					// turns about its own center rather than about the render origin.
					point1.TransformCoordinate(rotational_matrix);
					point2.TransformCoordinate(rotational_matrix);
					point3.TransformCoordinate(rotational_matrix);
					point4.TransformCoordinate(rotational_matrix);
					point5.TransformCoordinate(rotational_matrix);
					point6.TransformCoordinate(rotational_matrix);
					point7.TransformCoordinate(rotational_matrix);
					point8.TransformCoordinate(rotational_matrix);

					point1 += real_point;
					point2 += real_point;
					point3 += real_point;
					point4 += real_point;
					point5 += real_point;
					point6 += real_point;
					point7 += real_point;
					point8 += real_point;

					// Corners go in the order point4, point3, point2, point1, point8, point7,
					// point6, point5, so base slot + 0 holds point4 and base slot + 7 holds
					// point5. The index list below refers to these slots, and all eight share
					// box_color.
					d3dv[vertex].SetPosition(point4);
					d3dv[vertex++].Color = box_color;
					d3dv[vertex].SetPosition(point3);
					d3dv[vertex++].Color = box_color;
					d3dv[vertex].SetPosition(point2);
					d3dv[vertex++].Color = box_color;
					d3dv[vertex].SetPosition(point1);
					d3dv[vertex++].Color = box_color;
					d3dv[vertex].SetPosition(point8);
					d3dv[vertex++].Color = box_color;
					d3dv[vertex].SetPosition(point7);
					d3dv[vertex++].Color = box_color;
					d3dv[vertex].SetPosition(point6);
					d3dv[vertex++].Color = box_color;
					d3dv[vertex].SetPosition(point5);
					d3dv[vertex++].Color = box_color;

					// The first vertex of box n is at slot n * 8. These 36 indices form 12 triangles, two
					// for each face. The offsets are cast to short, so every slot must stay within
					// the short range.
					object_selector_indices[index++] = (short)(num_object_selector_boxes * 8 + 4); //0
					object_selector_indices[index++] = (short)(num_object_selector_boxes * 8 + 5); //1
					object_selector_indices[index++] = (short)(num_object_selector_boxes * 8 + 6); //2
					object_selector_indices[index++] = (short)(num_object_selector_boxes * 8 + 6); //2
					object_selector_indices[index++] = (short)(num_object_selector_boxes * 8 + 5); //1
					object_selector_indices[index++] = (short)(num_object_selector_boxes * 8 + 7); //3
					object_selector_indices[index++] = (short)(num_object_selector_boxes * 8 + 0); //4
					object_selector_indices[index++] = (short)(num_object_selector_boxes * 8 + 2); //6
					object_selector_indices[index++] = (short)(num_object_selector_boxes * 8 + 1); //5
					object_selector_indices[index++] = (short)(num_object_selector_boxes * 8 + 2); //6
					object_selector_indices[index++] = (short)(num_object_selector_boxes * 8 + 3); //7
					object_selector_indices[index++] = (short)(num_object_selector_boxes * 8 + 1); //5
					object_selector_indices[index++] = (short)(num_object_selector_boxes * 8 + 5); //1
					object_selector_indices[index++] = (short)(num_object_selector_boxes * 8 + 1); //5
					object_selector_indices[index++] = (short)(num_object_selector_boxes * 8 + 7); //3
					object_selector_indices[index++] = (short)(num_object_selector_boxes * 8 + 1); //5
					object_selector_indices[index++] = (short)(num_object_selector_boxes * 8 + 3); //7
					object_selector_indices[index++] = (short)(num_object_selector_boxes * 8 + 7); //3
					object_selector_indices[index++] = (short)(num_object_selector_boxes * 8 + 4); //0
					object_selector_indices[index++] = (short)(num_object_selector_boxes * 8 + 6); //2
					object_selector_indices[index++] = (short)(num_object_selector_boxes * 8 + 0); //4
					object_selector_indices[index++] = (short)(num_object_selector_boxes * 8 + 0); //4
					object_selector_indices[index++] = (short)(num_object_selector_boxes * 8 + 6); //2
					object_selector_indices[index++] = (short)(num_object_selector_boxes * 8 + 2); //6
					object_selector_indices[index++] = (short)(num_object_selector_boxes * 8 + 0); //4
					object_selector_indices[index++] = (short)(num_object_selector_boxes * 8 + 1); //5
					object_selector_indices[index++] = (short)(num_object_selector_boxes * 8 + 4); //0
					object_selector_indices[index++] = (short)(num_object_selector_boxes * 8 + 4); //0
					object_selector_indices[index++] = (short)(num_object_selector_boxes * 8 + 1); //5
					object_selector_indices[index++] = (short)(num_object_selector_boxes * 8 + 5); //1
					object_selector_indices[index++] = (short)(num_object_selector_boxes * 8 + 2); //6
					object_selector_indices[index++] = (short)(num_object_selector_boxes * 8 + 6); //2
					object_selector_indices[index++] = (short)(num_object_selector_boxes * 8 + 3); //7
					object_selector_indices[index++] = (short)(num_object_selector_boxes * 8 + 6); //2
					object_selector_indices[index++] = (short)(num_object_selector_boxes * 8 + 7); //3
					object_selector_indices[index++] = (short)(num_object_selector_boxes * 8 + 3); //7
					// Advancing after the indices keeps the base slot num_object_selector_boxes *
					// 8 in step with vertex. For example, box 2 uses vertex slots 16 to 23 and
					// index entries 72 to 107.
					num_object_selector_boxes++;
				}
				// The whole index array is uploaded, including entries left over from a previously
				// larger selection. Only the part covered by num_object_selector_boxes is
				// meant to be drawn.
				object_selector_index_buffer.SetData(object_selector_indices, 0, LockFlags.None);
				// The vertex buffer stays locked until every box has been written.
				object_selector_vertex_buffer.Unlock();
			}
		}

		/// <summary>
		/// Replaces the selector marker buffer, which holds 6 vertices for two triangles in a list,
		/// and fills it straight away. Destroying first means a repeated call does not leave the
		/// previous buffer undisposed.
		/// </summary>
		private void CreateSelectorVertexBuffer() {
			DestroySelectorVertexBuffer();
			selector_vertex_buffer = new VertexBuffer(typeof(CustomVertex.PositionColored), 3 * 2,	this.rendering_device, Usage.WriteOnly, CustomVertex.PositionColored.Format, Pool.Default);
			UpdateSelectorVertexBuffer();
		}

		/// <summary>
		/// Does nothing when no buffer exists. Nulling the field lets later calls see that the
		/// buffer is gone.
		/// </summary>
		private void DestroySelectorVertexBuffer() {
			if (selector_vertex_buffer != null) {
				selector_vertex_buffer.Dispose();
				selector_vertex_buffer = null;
			}
		}

		private void UpdateSelectorVertexBuffer() {
			// Runs only while the marker is within selector_visible_time seconds of
			// selector_update_time. After that the buffer keeps whatever it held last.
			if (((DateTime.Now.Ticks - selector_update_time.Ticks) < selector_visible_time * TimeSpan.TicksPerSecond)) {
				CustomVertex.PositionColored[] d3dv = (CustomVertex.PositionColored[])selector_vertex_buffer.Lock(0, LockFlags.None);

				// percentage is the fraction of the visible window that has passed, from 0 up to
				// just below 1.
				float percentage = ((DateTime.Now.Ticks - selector_update_time.Ticks)) / ((float)selector_visible_time * TimeSpan.TicksPerSecond);
				float alpha = 0;

				if (percentage < 0.5f)
					alpha = 255;
				else {
					// In the second half, alpha fades from 255 toward 0. The divisor is half the
					// window in ticks, because a second has 10,000,000 ticks. With
					// selector_visible_time = 2, an elapsed 10,000,000 ticks gives 1 % 1 = 0 and
					// alpha 255, 15,000,000 gives 0.5 and alpha 127.5 (127 after the int cast),
					// and values near 20,000,000 approach 0.
					alpha = (DateTime.Now.Ticks - selector_update_time.Ticks) / ((float)selector_visible_time * 5000000);
					alpha = alpha % 1;
					alpha = 255 - (alpha * 255);
				}

				int marker_color = Color.FromArgb((int)alpha, Color.White.R, Color.White.G, Color.White.B).ToArgb();

				// The quad is 0.5 cells wide, centered on (selector_x, selector_y), and lifted 0.1
				// above that cell's height so it sits over the terrain. Vertices 3 and 4 repeat
				// vertices 2 and 1, giving two triangles that share a diagonal.
				d3dv[0].SetPosition(new Vector3((selector_x - 0.25f) * scale_factor, (selector_y - 0.25f) * scale_factor, (map[selector_x, selector_y] + 0.1f) * zdelta_factor));
				d3dv[0].Color = marker_color;
				d3dv[1].SetPosition(new Vector3((selector_x + 0.25f) * scale_factor, (selector_y - 0.25f) * scale_factor, (map[selector_x, selector_y] + 0.1f) * zdelta_factor));
				d3dv[1].Color = marker_color;
				d3dv[2].SetPosition(new Vector3((selector_x - 0.25f) * scale_factor, (selector_y + 0.25f) * scale_factor, (map[selector_x, selector_y] + 0.1f) * zdelta_factor));
				d3dv[2].Color = marker_color;
				d3dv[3].SetPosition(new Vector3((selector_x - 0.25f) * scale_factor, (selector_y + 0.25f) * scale_factor, (map[selector_x, selector_y] + 0.1f) * zdelta_factor));
				d3dv[3].Color = marker_color;
				d3dv[4].SetPosition(new Vector3((selector_x + 0.25f) * scale_factor, (selector_y - 0.25f) * scale_factor, (map[selector_x, selector_y] + 0.1f) * zdelta_factor));
				d3dv[4].Color = marker_color;
				d3dv[5].SetPosition(new Vector3((selector_x + 0.25f) * scale_factor, (selector_y + 0.25f) * scale_factor, (map[selector_x, selector_y] + 0.1f) * zdelta_factor));
				d3dv[5].Color = marker_color;

				selector_vertex_buffer.Unlock();
			}
		}

		/// <summary>
		/// Splits the terrain into NumTextureSegments by NumTextureSegments segments of 64 cells
		/// each. Every segment except the last in its row or column has 65 vertices along that
		/// axis, so it shares its edge vertices with the next segment; the last has 64. These sizes
		/// match the vertex loop in UpdateTerrainVertexBuffer only when map.Width and map.Height
		/// equal 64 * NumTextureSegments. For example, Width 256 gives 4 segments with 65, 65, 65
		/// and 64 vertices.
		/// </summary>
		private void CreateTerrainVertexBuffer() {
			DestroyTerrainVertexBuffer();

			terrain_vertex_buffer = new VertexBuffer[map.NumTextureSegments, map.NumTextureSegments];
			terrain_index_buffer = new IndexBuffer[map.NumTextureSegments, map.NumTextureSegments];
			indices = new short[map.NumTextureSegments, map.NumTextureSegments][];
			terrain_vertex_buffer_updates = new bool[map.NumTextureSegments, map.NumTextureSegments];

			for (int i = 0; i < map.NumTextureSegments; i++) {
				for (int j = 0; j < map.NumTextureSegments; j++) {
					int size_x = 65, size_y = 65;
					if (i == map.NumTextureSegments - 1)
						size_x = 64;
					if (j == map.NumTextureSegments - 1)
						size_y = 64;

					terrain_vertex_buffer[i, j] = new VertexBuffer(typeof(terrain_vertex_data), (size_x) * (size_y), this.rendering_device, Usage.WriteOnly, terrain_vertex_data.Format, Pool.Default);
					// At full detail an interior segment needs 64 * 64 * 6 = 24576 indices. Its
					// largest vertex index, 64 * 65 + 64 = 4224, fits in the 16-bit index format.
					terrain_index_buffer[i, j] = new IndexBuffer(typeof(System.Int16), ((size_x) - 1) * ((size_y) - 1) * 6, this.rendering_device, Usage.WriteOnly, Pool.Default);
					// indices keeps one CPU-side list per segment, which UpdateTerrainIndexBuffer
					// rewrites and uploads.
					indices[i, j] = new short[((size_x) - 1) * ((size_y) - 1) * 6];
				}
			}

			// Every segment is filled once whatever its update flag, then indexed for the current
			// level of detail.
			UpdateTerrainVertexBuffer(true);
			UpdateTerrainIndexBuffer();
		}

		/// <summary>
		/// The buffer arrays are square, so the square root of their total length gives the segment
		/// count per axis; for example, 16 entries give 4. The two arrays themselves are left in
		/// place.
		/// </summary>
		private void DestroyTerrainVertexBuffer() {
			if (terrain_vertex_buffer != null) {
				int length = (int)Math.Sqrt(terrain_vertex_buffer.Length);
				for (int i = 0; i < length; i++) {
					for (int j = 0; j < length; j++) {
						if (terrain_vertex_buffer[i, j] != null) {
							terrain_vertex_buffer[i, j].Dispose();
							terrain_vertex_buffer[i, j] = null;
						}

						if (terrain_index_buffer[i, j] != null) {
							terrain_index_buffer[i, j].Dispose();
							terrain_index_buffer[i, j] = null;
						}
					}
				}
			}
		}

		/// <summary>
		/// Refills the vertices of each segment whose flag in terrain_vertex_buffer_updates is set,
		/// or of all segments when update_all is true, and clears the flag of each segment it
		/// refills.
		/// </summary>
		private void UpdateTerrainVertexBuffer(bool update_all) {
			for (int i = 0; i < map.NumTextureSegments; i++) {
				for (int j = 0; j < map.NumTextureSegments; j++) {
					if (update_all || terrain_vertex_buffer_updates[i, j]) {
						terrain_vertex_data[] d3dv = (terrain_vertex_data[])terrain_vertex_buffer[i, j].Lock(0, LockFlags.None);
						int count = 0;
                        // Segment (i, j) covers cells i * 64 to (i + 1) * 64 inclusive, sharing
                        // its last row and column with the next segment. At the map edge the end
                        // is pulled back to Width - 1 or Height - 1, which keeps x and y within
                        // the map.
                        int startX = (i * 64);
                        int endX = (i + 1) * 64;
                        if (endX == map.Width)
                            endX = map.Width - 1;
                        int startY = (j * 64);
                        int endY = (j + 1) * 64;
                        if (endY == map.Height)
                            endY = map.Height - 1;
						// x is the outer loop and y the inner one, so vertex (x, y) lands at slot
						// (x - startX) * size_y + (y - startY). Here size_y is 65, or 64 for the
						// last segment along j, and the index lists rely on this layout.
						for (int x = startX; x <= endX; x++) {
							for (int y = startY; y <= endY; y++) {
								d3dv[count].X = x * scale_factor;
								d3dv[count].Y = y * scale_factor;
								d3dv[count].Z = map[x, y] * zdelta_factor;

								// With solid_render_mode 2, every vertex takes wireframe_color;
								// otherwise every vertex gets the same fixed color.
								if (solid_render_mode == 2)
									d3dv[count].color = wireframe_color.ToArgb();
								else
									d3dv[count].color = 0xFFFFFF;

								// The first texture set spans 0 to NumTextureSegments across the
								// map, one unit per segment, with u mirrored like the object X
								// positions. The second set tiles 16 times as often. With Width
								// 256 and 4 segments, x = 64 gives tu1 = 192 / 256 * 4 = 3 and tu2
								// = 48.
								d3dv[count].tu1 = (float)(map.Width - x) / (float)map.Width * (float)map.NumTextureSegments;
								d3dv[count].tv1 = (float)y / (float)map.Height * (float)map.NumTextureSegments;
								d3dv[count].tu2 = (float)(map.Width - x) / (float)map.Width * (float)map.NumTextureSegments * 16;
								d3dv[count].tv2 = (float)y / (float)map.Height * (float)map.NumTextureSegments * 16;

								count++;
							}
                        }
						terrain_vertex_buffer[i, j].Unlock();
						terrain_vertex_buffer_updates[i, j] = false;
					}
				}
			}
		}

		/// <summary>
		/// Rebuilds each segment's index list for its level of detail and uploads it. The level
		/// comes from the larger of the segment's column and row distances to (last_x_square,
		/// last_y_square), checked against lod_distance_1 to lod_distance_5 in that order; the
		/// first threshold the distance meets wins.
		/// </summary>
		private void UpdateTerrainIndexBuffer() {
			for (int i = 0; i < map.NumTextureSegments; i++) {
				for (int j = 0; j < map.NumTextureSegments; j++) {
					int distance_x = last_x_square - i;
					if (distance_x < 0) distance_x *= -1;
					int distance_y = last_y_square - j;
					if (distance_y < 0) distance_y *= -1;

					// increment_x steps spans of 64 cells and increment_y steps spans of 63 cells.
					// The values 1, 2, 4, 8 and 16 all divide 64, and 1, 3, 7, 9 and 21 all divide
					// 63, so the last quad in each span ends exactly on the edge vertex. Beyond
					// lod_distance_5 both increments stay 0, the segment's list is not rewritten,
					// and its earlier contents are uploaded as they are.
					int increment_x = 0, increment_y = 0;
					if (distance_x <= lod_distance_1 && distance_y <= lod_distance_1) {
						increment_x = 1;
						increment_y = 1;
					} else if (distance_x <= lod_distance_2 && distance_y <= lod_distance_2) {
						increment_x = 2;
						increment_y = 3;
					} else if (distance_x <= lod_distance_3 && distance_y <= lod_distance_3) {
						increment_x = 4;
						increment_y = 7;
					} else if (distance_x <= lod_distance_4 && distance_y <= lod_distance_4) {
						increment_x = 8;
						increment_y = 9;
					} else if (distance_x <= lod_distance_5 && distance_y <= lod_distance_5) {
						increment_x = 16;
						increment_y = 21;
					}

					if (increment_x > 0 && increment_y > 0) {
						int count = 0;
                        // The stride multiplied by the outer loop variable is the segment's
                        // size_y: 64 when j is the last segment, 65 otherwise. So that variable
                        // walks the x direction of the vertex layout. The outer span has 63 cells
                        // when i is last, and the inner span has 63 cells when j is last.
                        if (i == map.NumTextureSegments - 1 && j == map.NumTextureSegments - 1)
                        {
                            for (int y = 0; y < 64 - 1; y += increment_y)
                            {
                                for (int x = 0; x < 64 - 1; x += increment_y)
                                {
                                    indices[i, j][count++] = (short)(y * 64 + x);
                                    indices[i, j][count++] = (short)((y + increment_y) * 64 + x);
                                    indices[i, j][count++] = (short)(y * 64 + x + increment_y);
                                    indices[i, j][count++] = (short)(y * 64 + x + increment_y);
                                    indices[i, j][count++] = (short)((y + increment_y) * 64 + x);
                                    indices[i, j][count++] = (short)((y + increment_y) * 64 + x + increment_y);
                                }
                            }
                        }
                        else if (i == map.NumTextureSegments - 1)
                        {
                            for (int y = 0; y < 64 - 1; y += increment_y)
                            {
                                for (int x = 0; x < 64; x += increment_x)
                                {
                                    indices[i, j][count++] = (short)(y * 65 + x);
                                    indices[i, j][count++] = (short)((y + increment_y) * 65 + x);
                                    indices[i, j][count++] = (short)(y * 65 + x + increment_x);
                                    indices[i, j][count++] = (short)(y * 65 + x + increment_x);
                                    indices[i, j][count++] = (short)((y + increment_y) * 65 + x);
                                    indices[i, j][count++] = (short)((y + increment_y) * 65 + x + increment_x);
                                }
                            }
                        }
                        else if (j == map.NumTextureSegments - 1)
                        {
                            for (int y = 0; y < 64; y += increment_x)
                            {
                                for (int x = 0; x < 64 - 1; x += increment_y)
                                {
                                    indices[i, j][count++] = (short)(y * 64 + x);
                                    indices[i, j][count++] = (short)((y + increment_x) * 64 + x);
                                    indices[i, j][count++] = (short)(y * 64 + x + increment_y);
                                    indices[i, j][count++] = (short)(y * 64 + x + increment_y);
                                    indices[i, j][count++] = (short)((y + increment_x) * 64 + x);
                                    indices[i, j][count++] = (short)((y + increment_x) * 64 + x + increment_y);
                                }
                            }
                        }
                        else
                        {
                            // At full detail an interior segment gets 64 * 64 quads, 24576
                            // indices, which fills its array. At increment_x 2 it gets 32 * 32
                            // quads, 6144 indices, and the last quad still reaches vertex 64 * 65
                            // + 64.
                            for (int y = 0; y < 64; y += increment_x)
                            {
                                for (int x = 0; x < 64; x += increment_x)
                                {
                                    indices[i, j][count++] = (short)(y * 65 + x);
                                    indices[i, j][count++] = (short)((y + increment_x) * 65 + x);
                                    indices[i, j][count++] = (short)(y * 65 + x + increment_x);
                                    indices[i, j][count++] = (short)(y * 65 + x + increment_x);
                                    indices[i, j][count++] = (short)((y + increment_x) * 65 + x);
                                    indices[i, j][count++] = (short)((y + increment_x) * 65 + x + increment_x);
                                }
                            }
                        }
					}

                    // The full array is uploaded for every segment, whatever value count reached.
                    terrain_index_buffer[i, j].SetData(indices[i, j], 0, LockFlags.None);
				}
			}
		}

		/// <summary>
		/// Points the camera from position toward position plus a direction built from
		/// viewport_vertical and viewport_horizontal. Z is the up axis, matching the terrain
		/// heights stored in vertex Z.
		/// </summary>
		private void SetupMatrices() {
			Vector3 look_target = new Vector3(VectorXLength(viewport_vertical) * VectorXLength(viewport_horizontal), VectorXLength(viewport_vertical) * VectorYLength(viewport_horizontal), VectorYLength(viewport_vertical));
			look_target.Add(position);
            
			rendering_device.Transform.View = Matrix.LookAtLH(position, look_target, new Vector3(0, 0, 1));
            
			// Left-handed perspective with a 45 degree field of view, a fixed 4:3 aspect ratio (16
			// / 12), near plane 1 and far plane clipping_range.
			rendering_device.Transform.Projection = Matrix.PerspectiveFovLH((float)Math.PI/4, 16f/12f, 1f, clipping_range);
		}

		/// <summary>
		/// Returns true only when the device, the map and both terrain buffer arrays are set. It
		/// does not check the individual segment buffers inside those arrays.
		/// </summary>
		private bool CanRender() {
			if (rendering_device == null)
				return false;
			if (map == null)
				return false;
			if (terrain_vertex_buffer == null)
				return false;
			if (terrain_index_buffer == null)
				return false;

			return true;
		}
	}
}
