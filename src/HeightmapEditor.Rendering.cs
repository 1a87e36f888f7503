/*
 * Draws one frame of the heightmap editor and holds the camera, map-loading and settings helpers
 * that feed that frame. Render first handles pause, resize and a lost device. It then draws the
 * terrain segments at a level of detail set by their distance from the camera's segment, followed
 * by object boxes, detailed models, water and the on-screen text, and finally presents the frame.
 * Render reads state that other methods set: display_selector sets the selector fade timing,
 * update_options sets the LOD distances and clipping range, and CreateHeightmap replaces the map
 * and resets editor state before calling ResetGraphics. The flag device_lost is set when Present
 * fails and is acted on at the start of the next Render call. MoveCamera keeps the camera inside
 * the map and above the terrain, and the SetCamera overloads route through it.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX.DirectInput;
using System.Drawing.Printing;
using System.Threading;

namespace HeightmapEditor
{
	public partial class HeightmapEditor : System.Windows.Forms.Form
	{
		#region Rendering

		/// <summary>
		/// Runs once per loop iteration. Each early return sleeps first, so a paused,
		/// non-renderable or resizing window does not spin the CPU.
		/// </summary>
		private void Render()
		{
			if (pause)
			{
				Thread.Sleep(50);
				return;
			}

            // A pending resize resets the device with fresh presentation parameters and then
            // recreates resources through OnCreateDevice. do_resize is cleared only after both
            // finish, so if either throws the flag stays set.
            if (do_resize)
            {
                status_bar_status.Text = "Refreshing Resources... Please Wait";

                UpdatePresentationParameters();
                rendering_device.Reset(present_parameters);

                OnCreateDevice(null, null);

                status_bar_status.Text = "Ready";                
                do_resize = false;
            }			

			// When CanRender is false, the frame is skipped and the loop waits 100 ms.
			if (!CanRender())
			{
				Thread.Sleep(100);
				return;
			}

			// device_lost is set by the catch around Present below. TestCooperativeLevel throws
			// while the device is still unusable; the graphics are rebuilt only if this form is
			// active, otherwise the loop waits. The flag is cleared in every case, and a later
			// Present failure sets it again.
			if (device_lost)
			{
				try
				{
					rendering_device.TestCooperativeLevel();
				}
				catch
				{
					if (ActiveForm == this)
					{						
						ResetGraphics();
					}
					else
					{
						Thread.Sleep(500);
					}
				}
				
				device_lost = false;				
			}
			
			// Converts the camera position to a 64-cell terrain segment index. With scale_factor 2
			// and X = 1000, that is 500 cells, and 500 / 64 = 7.8, so the segment is 7. MoveCamera
			// keeps X and Y non-negative.
			int current_x = (int)Math.Floor(this.position.X / scale_factor / 64.0);
			int current_y = (int)Math.Floor(this.position.Y / scale_factor / 64.0);

			// The index buffers are rebuilt only when the camera crosses into another segment,
			// because each segment's detail depends on its distance from the camera's segment.
			if ((current_x != last_x_square) || (current_y != last_y_square))
			{
				last_x_square = current_x;
				last_y_square = current_y;

				UpdateTerrainIndexBuffer();
			}
			
			rendering_device.Clear(ClearFlags.Target | ClearFlags.ZBuffer, bg_color, 1.0f, 0);

			rendering_device.BeginScene();

			SetupMatrices();

			rendering_device.RenderState.CullMode = Cull.CounterClockwise;

			// render terrain
			for (int j = 0; j < this.map.NumTextureSegments; j++)
			{
				// j is the segment column and k the segment row. Every segment is visited, and
				// those that fail every LOD test below are skipped.
				for (int k = 0; k < this.map.NumTextureSegments; k++)
				{
					// distance
					int distance_x = last_x_square - j;
					if (distance_x < 0) distance_x *= -1;
					// Each distance is the absolute segment difference on one axis. Each LOD test
					// requires both distances within the limit, so the tiers form square rings
					// around the camera's segment.
					int distance_y = last_y_square - k;
					if (distance_y < 0) distance_y *= -1;

					// size
					int size_x = 65;
					// A segment has 65 vertices per side because it shares an edge row with its
					// neighbour. The last row or column has none beyond it, so it has 64. The
					// vertex count passed to the draw call is size_x * size_y.
					int size_y = 65;

					if (j == this.map.NumTextureSegments - 1) size_x = 64;
					if (k == this.map.NumTextureSegments - 1) size_y = 64;
					
					// render
					int render_x = 0;
					int render_y = 0;
	
					// render_x and render_y are the quads per side at this tier, and the triangle
					// count is render_x * render_y * 2; for example, a full-detail inner segment
					// gives 64 * 64 * 2 = 8192. The last row or column takes the smaller counts.
					// The tiers are tested in order, so with lod_setting 1 (limits 0, 1, 2, 0, 0)
					// segments more than 2 away get no tier and are not drawn.
					if ((distance_x <= lod_distance_1) && (distance_y <= lod_distance_1))
					{
						render_x = 64;
						render_y = 64;

						if (j == this.map.NumTextureSegments - 1) render_x = 63;
						if (k == this.map.NumTextureSegments - 1) render_y = 63;
					}
					else if ((distance_x <= lod_distance_2) && (distance_y <= lod_distance_2))
					{
						render_x = 32;
						render_y = 32;

						if (j == this.map.NumTextureSegments - 1) render_x = 21;
						if (k == this.map.NumTextureSegments - 1) render_y = 21;
					}
					else if ((distance_x <= lod_distance_3) && (distance_y <= lod_distance_3))
					{
						render_x = 16;
						render_y = 16;

						if (j == this.map.NumTextureSegments - 1) render_x = 9;
						if (k == this.map.NumTextureSegments - 1) render_y = 9;
					}
					else if ((distance_x <= lod_distance_4) && (distance_y <= lod_distance_4))
					{
						render_x = 8;
						render_y = 8;

						if (j == this.map.NumTextureSegments - 1) render_x = 7;
						if (k == this.map.NumTextureSegments - 1) render_y = 7;
					}
					else if ((distance_x <= lod_distance_5) && (distance_y <= lod_distance_5))
					{
						render_x = 4;
						render_y = 4;

						if (j == this.map.NumTextureSegments - 1) render_x = 3;
						if (k == this.map.NumTextureSegments - 1) render_y = 3;
					}
				
					// Both counts stay zero when no tier matched, so the segment is skipped.
					if ((render_x > 0) && (render_y > 0))
					{
						rendering_device.SetStreamSource(0, terrain_vertex_buffer[j, k], 0, VertexInformation.GetFormatSize(terrain_vertex_data.Format));
						rendering_device.VertexFormat = terrain_vertex_data.Format;
						rendering_device.Indices = terrain_index_buffer[j, k];

						// Only full-detail segments use the user's terrain fill mode. Farther
						// segments are always drawn solid.
						if ((distance_x <= lod_distance_1) && (distance_y <= lod_distance_1))
						{
							rendering_device.RenderState.FillMode = terrain_fill_mode;
						}
						else
						{
							rendering_device.RenderState.FillMode = FillMode.Solid;
						}

						// texture terrain
						if (this.solid_render_mode == 1)
						{
							rendering_device.SamplerState[0].MinFilter = TextureFilter.Linear;
							rendering_device.SamplerState[0].MagFilter = TextureFilter.Linear;
							rendering_device.SamplerState[0].MipFilter = TextureFilter.Linear;

							rendering_device.TextureState[0].TextureCoordinateIndex = 0;
							rendering_device.TextureState[0].ColorOperation = TextureOperation.Modulate;
							rendering_device.TextureState[0].ColorArgument1 = TextureArgument.TextureColor;
							rendering_device.TextureState[0].ColorArgument2 = TextureArgument.Diffuse;

							// The texture array is indexed with X mirrored: with 16 segments,
							// column j = 0 uses texture column 15. A segment without its own
							// texture falls back to the detail texture (on texture coordinate set
							// 1), then the default texture, then no texture.
							if (this.terrain_textures[this.map.NumTextureSegments - 1 - j, k] != null)
							{
								rendering_device.SetTexture(0, this.terrain_textures[this.map.NumTextureSegments - 1 - j, k]);
							}
							else
							{
								if (detail_texture != null)
								{
									rendering_device.TextureState[0].TextureCoordinateIndex = 1;
									rendering_device.SetTexture(0, detail_texture);
								}
								else if (default_texture != null)
								{
									rendering_device.SetTexture(0, default_texture);
								}
								else
								{
									rendering_device.SetTexture(0, null);
								}
							}

							// texture detail
							rendering_device.SamplerState[1].MinFilter = TextureFilter.Linear;
							rendering_device.SamplerState[1].MagFilter = TextureFilter.Linear;
							rendering_device.SamplerState[1].MipFilter = TextureFilter.Linear;

							rendering_device.TextureState[1].TextureCoordinateIndex = 1;
							rendering_device.TextureState[1].ColorArgument1 = TextureArgument.TextureColor;
							rendering_device.TextureState[1].ColorArgument2 = TextureArgument.Current;

							// Stage 1 adds the detail texture with AddSigned only when the segment
							// has its own texture. Without one, stage 0 may already hold the
							// detail texture, so stage 1 is disabled.
							if ((detail_texture != null) && (terrain_textures[this.map.NumTextureSegments - 1 - j, k] != null))
							{
								rendering_device.TextureState[1].ColorOperation = TextureOperation.AddSigned;
								rendering_device.SetTexture(1, detail_texture);
							}
							else
							{
								rendering_device.TextureState[1].ColorOperation = TextureOperation.Disable;
								rendering_device.SetTexture(1, null);
							}

							rendering_device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, size_x * size_y, 0, render_x * render_y * 2);
						}
						else
						{
							// Any other render mode clears both stages, so the shared draw below
							// renders the segment untextured.
							rendering_device.SetTexture(0, null);
							rendering_device.SetTexture(1, null);
						}

						// wireframe terrain
						rendering_device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, size_x * size_y, 0, render_x * render_y * 2);
					}
				}
			}
			
			// render object selector
			rendering_device.SetTexture(0, null);
			// Resets the stage state the terrain loop left behind, so the untextured draws that
			// follow are not affected by it.
			rendering_device.TextureState[0].TextureCoordinateIndex = 0;
			
			rendering_device.SetTexture(1, null);
			rendering_device.TextureState[1].ColorOperation = TextureOperation.Disable;

			if (this.object_selector.Count > 0)
			{
				rendering_device.SetStreamSource(0, object_selector_vertex_buffer, 0, VertexInformation.GetFormatSize(VertexFormats.Diffuse | VertexFormats.Position));
				rendering_device.VertexFormat = VertexFormats.Diffuse | VertexFormats.Position;

				// With no culling and wireframe fill, every edge of each selector box shows from
				// any side.
				rendering_device.RenderState.CullMode = Cull.None;
				rendering_device.RenderState.FillMode = FillMode.WireFrame;

				rendering_device.Indices = object_selector_index_buffer;
				// Each selector box uses 8 vertices and 12 triangles.
				rendering_device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, this.num_object_selector_boxes * 8, 0, this.num_object_selector_boxes * 12);
			}

			// render bf1942 objects
			rendering_device.RenderState.FillMode = terrain_fill_mode;

			// Static boxes are split across num_buffers vertex buffers, each holding 8 vertices
			// per box. Each buffer is drawn twice. The textured index buffer gives 2 triangles per
			// box and the plain one gives 10, which make up the box's 12. For example, 5 boxes
			// give 40 vertices, 10 textured triangles and 50 untextured ones.
			if ((num_buffers > 0) && (this.map.num_static_objects() > 0) && this.display_static)
			{
				rendering_device.VertexFormat = VertexFormats.Position | VertexFormats.Diffuse | VertexFormats.Texture1;
				rendering_device.RenderState.CullMode = Cull.CounterClockwise;

				for (int i = 0; i < num_buffers; i++)
				{
					if (num_static_boxes[i] > 0)
					{
						// render textured
						rendering_device.SetStreamSource(0, object_static_vertex_buffer[i], 0, VertexInformation.GetFormatSize(VertexFormats.Position | VertexFormats.Diffuse | VertexFormats.Texture1));
						rendering_device.Indices = object_static_texture_index_buffer[i];
						rendering_device.SetTexture(0, object_texture);
						rendering_device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, num_static_boxes[i] * 8, 0, num_static_boxes[i] * 2);

						// render wireframe
						rendering_device.Indices = object_static_index_buffer[i];
						rendering_device.SetTexture(0, null);
						rendering_device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, num_static_boxes[i] * 8, 0, num_static_boxes[i] * 10);
					}	
				}
			}

			// Control boxes are one untextured pass of 12 triangles per box from a single buffer.
			if ((num_control_boxes > 0) && (this.map.num_control_objects() > 0) && this.display_control)
			{
				rendering_device.SetStreamSource(0, object_control_vertex_buffer, 0, VertexInformation.GetFormatSize(VertexFormats.Diffuse | VertexFormats.Position));
				rendering_device.VertexFormat = VertexFormats.Diffuse | VertexFormats.Position;

				rendering_device.RenderState.CullMode = Cull.CounterClockwise;

				rendering_device.Indices = object_control_index_buffer;
				rendering_device.SetTexture(0, null);
				rendering_device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, num_control_boxes * 8, 0, num_control_boxes * 12);
			}

			// Soldier boxes are shown when display_spawns is set, and they use the same
			// textured-plus-plain split of 2 and 10 triangles per box as the static boxes.
			if ((num_soldier_boxes > 0) && (this.map.num_soldier_objects() > 0) && this.display_spawns)
			{
				rendering_device.SetStreamSource(0, object_soldier_vertex_buffer, 0, VertexInformation.GetFormatSize(VertexFormats.Position | VertexFormats.Diffuse | VertexFormats.Texture1));
				rendering_device.VertexFormat = VertexFormats.Position | VertexFormats.Diffuse | VertexFormats.Texture1;

				rendering_device.RenderState.CullMode = Cull.CounterClockwise;

				// render textured
				rendering_device.Indices = object_soldier_texture_index_buffer;
				rendering_device.SetTexture(0, object_texture);
				rendering_device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, num_soldier_boxes * 8, 0, num_soldier_boxes * 2);

				// render wireframe
				rendering_device.Indices = object_soldier_index_buffer;
				rendering_device.SetTexture(0, null);
				rendering_device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, num_soldier_boxes * 8, 0, num_soldier_boxes * 10);
			}

			// Spawn boxes are shown when display_objects is set, with the same two passes.
			if ((num_spawn_boxes > 0) && (this.map.num_spawn_objects() > 0) && this.display_objects)
			{
				rendering_device.SetStreamSource(0, object_spawn_vertex_buffer, 0, VertexInformation.GetFormatSize(VertexFormats.Position | VertexFormats.Diffuse | VertexFormats.Texture1));
				rendering_device.VertexFormat = VertexFormats.Position | VertexFormats.Diffuse | VertexFormats.Texture1;

				rendering_device.RenderState.CullMode = Cull.CounterClockwise;

				// render textured
				rendering_device.Indices = object_spawn_texture_index_buffer;
				rendering_device.SetTexture(0, object_texture);
				rendering_device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, num_spawn_boxes * 8, 0, num_spawn_boxes * 2);

				// render wireframe
				rendering_device.Indices = object_spawn_index_buffer;
				rendering_device.SetTexture(0, null);
				rendering_device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, num_spawn_boxes * 8, 0, num_spawn_boxes * 10);
			}

			// Detailed models are drawn by model_manager within clipping_range of the camera.
			// Modes 2 and 3 differ only in the last argument, and other modes draw nothing here.
			if ((num_static_detailed > 0) && (model_manager != null) && this.display_static)
			{
				if (this.object_render_mode == 1)
				{
					this.model_manager.RenderSolid(this.position, this.viewport_horizontal, this.clipping_range);
				}
				else if (this.object_render_mode == 2)
				{
					this.model_manager.Render(this.position, this.viewport_horizontal, this.clipping_range, false, true);
				}
				else if (this.object_render_mode == 3)
				{
					this.model_manager.Render(this.position, this.viewport_horizontal, this.clipping_range, false, false);
				}
			}

			rendering_device.RenderState.CullMode = Cull.CounterClockwise;

			// The water is drawn only when the map has a positive water level. Its vertex buffer
			// is refreshed every frame, and the two triangles form one quad.
			if (((render_water) && (this.map.WaterLevel > 0)))
			{
				UpdateWaterVertexBuffer();

				rendering_device.SetStreamSource(0, water_vertex_buffer, 0, VertexInformation.GetFormatSize(VertexFormats.Position | VertexFormats.Diffuse | VertexFormats.Texture1));
				rendering_device.VertexFormat = VertexFormats.Position | VertexFormats.Diffuse | VertexFormats.Texture1;

				rendering_device.RenderState.FillMode = FillMode.Solid;

				rendering_device.RenderState.AlphaBlendEnable = true;
				// With DestinationColor and SourceColor as the blend factors, the result is
				// src*dst + dst*src = 2*src*dst, so the water tints what lies beneath it
				// multiplicatively.
				rendering_device.RenderState.SourceBlend = Blend.DestinationColor;
				rendering_device.RenderState.DestinationBlend = Blend.SourceColor;

				if (water_texture != null)
				{
					rendering_device.SamplerState[0].MinFilter = TextureFilter.Linear;
					rendering_device.SamplerState[0].MagFilter = TextureFilter.Linear;
					rendering_device.SamplerState[0].MipFilter = TextureFilter.Linear;

					rendering_device.TextureState[0].ColorOperation = TextureOperation.Modulate;
					rendering_device.TextureState[0].ColorArgument1 = TextureArgument.TextureColor;
					rendering_device.TextureState[0].ColorArgument2 = TextureArgument.Diffuse;
					rendering_device.TextureState[0].AlphaOperation = TextureOperation.Disable;

					rendering_device.SetTexture(0, water_texture);
				}

				rendering_device.DrawPrimitives(PrimitiveType.TriangleList, 0, 2);
				rendering_device.RenderState.AlphaBlendEnable = false;
			}

			// In solid mode, transparent model parts are drawn after the water so that they blend
			// over it.
			if ((num_static_detailed > 0) && (model_manager != null) && (this.display_static) && (this.object_render_mode == 1))
			{
				rendering_device.RenderState.FillMode = terrain_fill_mode;
				this.model_manager.RenderTransparent(this.position, this.viewport_horizontal, this.clipping_range);
			}

			DateTime current_time;

			// render selector
			current_time = DateTime.Now;

			// The selector stays visible for selector_visible_time seconds after display_selector
			// is called. A time of 0, as set by CreateHeightmap, hides it at once.
			if (current_time.Ticks - selector_update_time.Ticks < selector_visible_time * TimeSpan.TicksPerSecond)
			{
				UpdateSelectorVertexBuffer();

				rendering_device.RenderState.AlphaBlendEnable = true;
				rendering_device.RenderState.SourceBlend = Blend.SourceAlpha;
				rendering_device.RenderState.DestinationBlend = Blend.InvSourceAlpha;

				rendering_device.SetStreamSource(0, selector_vertex_buffer, 0, VertexInformation.GetFormatSize(VertexFormats.Diffuse | VertexFormats.Position));
				rendering_device.VertexFormat = VertexFormats.Diffuse | VertexFormats.Position;

				rendering_device.RenderState.FillMode = FillMode.Solid;

				rendering_device.TextureState[0].ColorOperation = TextureOperation.Disable;
				rendering_device.DrawPrimitives(PrimitiveType.TriangleList, 0, 2);
				
				rendering_device.RenderState.AlphaBlendEnable = false;

				current_time = DateTime.Now;
				// Dividing by 10,000,000 ticks per second gives the fraction of the visible window
				// that has passed. The text is opaque for the first half.
				float percent_time_complete = (current_time.Ticks - selector_update_time.Ticks) / (selector_visible_time * 10000000f);
			
				int alpha_value = 0;

				if (percent_time_complete < 0.5f)
				{
					alpha_value = 255;
				}
				else
				{
					current_time = DateTime.Now;

					// blink the selector
					float percent_of_blink_done = (current_time.Ticks - selector_update_time.Ticks) / (selector_visible_time * 5000000f);
					// Dividing by 5,000,000 makes the blink value run from 1 to 2 over the second
					// half, and taking modulo 1 maps that to 0 to 1. Alpha therefore falls
					// linearly from 255 to 0 once. With a 4 s window at 3 s elapsed: 30,000,000 /
					// 20,000,000 = 1.5, then 0.5, giving alpha 127.
					percent_of_blink_done = percent_of_blink_done % 1f;

					alpha_value = (int)(255f - (percent_of_blink_done * 255f));
				}

				// Gives the texture tile of the selected cell, mirrored on X like terrain_textures
				// and shifted by the map's texture offsets. With 16 segments, zero offsets and
				// selector_x 130, texture_x is 16 - 1 - 2 = 13.
				int texture_x = this.map.NumTextureSegments - 1 - this.map.TextureXOffset - selector_x / 64;
				int texture_y = selector_y / 64 - this.map.TextureYOffset;
				bool within_texture = false;

				// The "(tx..)" suffix is added to the selector text only when both tile indices
				// are non-negative. The z value shown is the height wrapped at 255; for example,
				// 600 shows as 90.
				if ((texture_x >= 0) && (texture_y >= 0))
				{
					within_texture = true;
				}

				// write map name and coordinate(s)
				large_font_manager.DrawText(20, rendering_device.PresentationParameters.BackBufferHeight - 80, Color.FromArgb(alpha_value, Color.White.R, Color.White.G, Color.White.B), 
					"Selected: " + parser.WriteValue(selector_x).PadLeft(4, '0') + "x, " + parser.WriteValue(selector_y).PadLeft(4, '0') + "y, " + parser.WriteValue(this.map[selector_x, selector_y] / 255f % 1f * 255f).PadLeft(4, '0') + "z" +
					(within_texture ? " (tx" + parser.WriteValue(texture_x).PadLeft(2, '0') + "x" + parser.WriteValue(texture_y).PadLeft(2, '0') + ")" : ""));
			}

			Color font_color = Color.White;

			// camera position
			if (osd_display_position)
			{
				// Divides by the scale factors so the camera position is shown in heightmap units
				// rather than world units.
				large_font_manager.DrawText(20, rendering_device.PresentationParameters.BackBufferHeight - 50, font_color,
					"Camera:  " + parser.WriteValue((int)(this.position.X / scale_factor)).PadLeft(4, '0') + "x, " + parser.WriteValue((int)(this.position.Y / scale_factor)).PadLeft(4, '0') + "y, " + parser.WriteValue((int)(this.position.Z / zdelta_factor)).PadLeft(4, '0') + "z");
			}

			// fps
			if (osd_display_framerate)
			{
				// frames_last_second is updated by UpdateFrameStats, so this count lags by up to
				// one second.
				large_font_manager.DrawText(rendering_device.PresentationParameters.BackBufferWidth - 125, rendering_device.PresentationParameters.BackBufferHeight - 50, font_color,
					parser.WriteValue(frames_last_second).PadLeft(3, '0') + " FPS");
			}

			// tool
			if (osd_display_tool && current_mode == EditorMode.Terrain)
			{
				// Shows the current increment_factor, only in terrain mode.
				large_font_manager.DrawText(rendering_device.PresentationParameters.BackBufferWidth - 65, 30, font_color,
					parser.WriteValue((int)increment_factor).PadLeft(2, '0'));
			}

			// mode
			if (osd_display_mode)
			{
				// Any mode other than Terrain or Objects shows an empty label.
				string mode_text = "";

				if (current_mode == EditorMode.Terrain)
				{
					mode_text = "Terrain";
				}
				else if (current_mode == EditorMode.Objects)
				{
					mode_text = "Map Objects";
				}

				large_font_manager.DrawText(20, 30, font_color, mode_text);
			}

			// fading osd messages
			current_time = DateTime.Now;

			// OSD messages use the same timing as the selector text, driven by
			// osd_object_update_time and osd_object_visible_time.
			if (current_time.Ticks - osd_object_update_time.Ticks < osd_object_visible_time * TimeSpan.TicksPerSecond)
			{
				current_time = DateTime.Now;
				float percent_time_complete = (current_time.Ticks - osd_object_update_time.Ticks) / (osd_object_visible_time * 10000000f);

				int alpha_value = 0;

				if (percent_time_complete < 0.5f)
				{
					alpha_value = 255;
				}
				else
				{
					current_time = DateTime.Now;

					// blink the message
					float percent_of_blink_done = (current_time.Ticks - osd_object_update_time.Ticks) / (osd_object_visible_time * 5000000f);
					percent_of_blink_done = percent_of_blink_done % 1f;

					alpha_value = (int)(255f - (percent_of_blink_done * 255f));
				}
				
				small_font_manager.DrawText(20, 60, Color.FromArgb(alpha_value, Color.White.R, Color.White.G, Color.White.B), osd_object_info);
			}

			rendering_device.EndScene();

			try
			{
				// Only DeviceLostException is caught here. It sets device_lost, which the start of
				// the next frame handles. Other exceptions propagate to the caller.
				rendering_device.Present();
			}
			catch (DeviceLostException)
			{
				device_lost = true;
			}

			UpdateFrameStats();

			// While another form is active, each frame is followed by a 100 ms wait, which limits
			// the frame rate.
			if (ActiveForm != this)
			{
				Thread.Sleep(100);
			}
		}

		/// <summary>
		/// Counts frames and publishes the count once more than a second has passed since
		/// last_ticks. The window restarts from the current time, so each published count covers
		/// slightly over one second.
		/// </summary>
		private void UpdateFrameStats()
		{
			this.frames_this_second++;
			TimeSpan time_difference = new TimeSpan(DateTime.Now.Ticks - last_ticks);			

			if (time_difference.TotalSeconds > 1)
			{
				frames_last_second = frames_this_second;
				last_ticks = DateTime.Now.Ticks;
				frames_this_second = 0;
			}
		}

		/// <summary>
		/// Applies the deltas one axis at a time. X and Y are clamped to the range 0 to (size - 1)
		/// * scale_factor. Z is raised to at least one height unit above the terrain near the
		/// camera's cell (height 100 with zdelta_factor 0.5 gives 50.5) and capped at 1024 *
		/// zdelta_factor * yScale.
		/// </summary>
		private void MoveCamera(float delta_x, float delta_y, float delta_z)
		{
			// move camera respecting bounding box
			position.X += delta_x;
			if (position.X < 0 ) position.X = 0;
			else if (position.X > (this.map.Width-1) * this.scale_factor) position.X = (this.map.Width-1) * this.scale_factor;
			
			position.Y += delta_y;
			if (position.Y < 0 ) position.Y = 0;
			else if (position.Y > (this.map.Height-1) * this.scale_factor) position.Y = (this.map.Height-1) * this.scale_factor;

			position.Z += delta_z;
			if (position.Z < (this.map[(int)Math.Floor(position.X / scale_factor) + 1, (int)Math.Floor(position.Y / scale_factor)] + 1) * zdelta_factor) 
				position.Z = (this.map[(int)Math.Floor(position.X / scale_factor) + 1, (int)Math.Floor(position.Y / scale_factor)] + 1) * zdelta_factor;
			else if (position.Z > 1024 * zdelta_factor * this.map.yScale) position.Z = (float)(1024 * zdelta_factor * this.map.yScale);			
		}

		/// <summary>
		/// Converts an absolute target into deltas, so the target goes through MoveCamera's
		/// clamping.
		/// </summary>
		private void SetCamera(float x, float y, float z)
		{
			MoveCamera(x - position.X, y - position.Y, z - position.Z);
		}

		/// <summary>
		/// Passes a zero Z delta. The Z floor is still applied, so moving over higher ground lifts
		/// the camera.
		/// </summary>
		private void SetCamera(float x, float y)
		{
			MoveCamera(x - position.X, y - position.Y, 0);
		}

		#endregion

		#region Heightmap Utilities
		
		/// <summary>
		/// Builds a blank map of the given size and, if a filename is given, loads it according to
		/// type. On failure, it restores the previous map (or makes a new blank one), shows a
		/// type-specific message and returns before any editor state is reset. Only the 16-bit
		/// message includes the exception text.
		/// </summary>
		private void CreateHeightmap(string filename, int width, int height, FileType type)
		{
			BF1942Map backup = this.map;

			try
			{
				this.map = new BF1942Map(width, height, this.game_type);
				
				if (filename != null)
				{
					if (type == FileType.Raw16Bit)
					{
						this.map.LoadBF1942Heightmap(filename, width, height);
					}
					else if (type == FileType.Raw8Bit)
					{
						this.map.Import8bitRaw(filename, width, height);
					}
					else if (type == FileType.Bitmap)
					{
						this.map.ImportBitmap(filename);
					}
				}
			}
			catch (Exception ex)
			{
				if (backup != null)
					this.map = backup;
				else
					this.map = new BF1942Map(width, height, game_type);

				if (type == FileType.Raw16Bit)
				{
					System.Windows.Forms.MessageBox.Show("The file specified is an either an invalid heightmap or incorrect dimensions specified!" + ex.ToString(), "Could not open Heightmap File");
				}
				else if (type == FileType.Raw8Bit)
				{
					System.Windows.Forms.MessageBox.Show("The 8-BIT Raw file specified is an invalid heightmap or incorrect dimensions specified!", "Could not import 8-Bit RAW");
				}
				else if (type == FileType.Bitmap)
				{
					System.Windows.Forms.MessageBox.Show("The Bitmap file specified is an invalid heightmap or incorrect dimensions specified", "Could not import Bitmap");
				}

				return;
			}

			// The new map object does not carry the editor's falloff setting, so it is mapped
			// here: 1 is None, 2 is Linear and any other value is Quadratic, the same mapping
			// update_options uses.
			if (this.falloff_factor == 1)
				this.map.falloff_factor = FalloffFactor.None;
			else if (this.falloff_factor == 2)
				this.map.falloff_factor = FalloffFactor.Linear;
			else
				this.map.falloff_factor = FalloffFactor.Quadratic;

			// Nothing is drawn until ResetGraphics has rebuilt the buffers for the new map.
			pause = true;

			// The undo and redo history are cleared because their entries refer to the replaced
			// map.
			undo_remove_all();
			redo_remove_all();
			
			// The texture array is sized to the new segment count. Every slot starts null, so
			// terrain uses the fallback textures until tiles are loaded.
			this.terrain_textures = new Texture[this.map.NumTextureSegments, this.map.NumTextureSegments];

			selector_x = 0;
			selector_y = 0;
			// Zero visible times hide the selector and OSD message straight away.
			selector_visible_time = 0;
			selector_update_time = DateTime.Now;
			osd_object_info = "";
			osd_object_visible_time = 0;
			osd_object_update_time = DateTime.Now;

			// The bounding-box data is reloaded from paths under the current working directory.
			object_bbdata = new ObjectBoundingBox(Environment.CurrentDirectory + "\\resources\\datafiles\\object_boundingboxes.xml", Environment.CurrentDirectory + "\\resources\\standardmesh");

            // The camera starts over cell (0, 0), no lower than the water level, with 32 height
            // units added. SetCamera then still clamps the result above the terrain.
            float starting_height = this.map[0, 0];

			if(starting_height < this.map.WaterLevel * this.zdelta_factor)
				starting_height = this.map.WaterLevel * this.zdelta_factor;
				
			SetCamera(0, 0, starting_height + 32 * this.zdelta_factor);
            this.viewport_horizontal = 45;
            this.viewport_vertical = -10;

            // Each mode is set before its update call, so the toolbars reflect the reset state.
            current_mode = EditorMode.Terrain;
            update_toolbar();
            
            current_terrain_tool = TerrainTool.Increase;
            update_terrain_toolbar();
            
            current_object_tool = ObjectTool.Selector;
            update_objects_toolbar();
            
            current_object_mode = ObjectMode.Static;
            update_object_mode_context();
            
            // Called last, so the buffers are built only after the map and the editor state are in
            // place.
            ResetGraphics();
		}

		#endregion

		#region Editor Utilities

		/// <summary>
		/// time_delta is in seconds, as Render compares it against TimeSpan.TicksPerSecond. Setting
		/// the update time restarts the fade.
		/// </summary>
		private void display_selector(int x, int y, int time_delta)
		{
			this.selector_x = x;
			this.selector_y = y;
			this.selector_visible_time = time_delta;
			this.selector_update_time = DateTime.Now;
		}

		/// <summary>
		/// Each value is unboxed with a cast. A missing key or a value of another type throws,
		/// leaving the settings before it already applied.
		/// </summary>
		private void update_options()
		{
			// update settings
			this.editing_speed = (int)configuration.GetValue("editing_speed");
			this.bg_color = (Color)configuration.GetValue("background_color");
			this.wireframe_color = (Color)configuration.GetValue("wireframe_color");
			this.lod_setting = (int)configuration.GetValue("level_of_detail");
			this.solid_render_mode = (int)configuration.GetValue("solid_render_mode");
			this.information_time = (decimal)configuration.GetValue("information_time");
			this.falloff_factor = (int)configuration.GetValue("falloff_factor");
			this.object_render_mode = (int)configuration.GetValue("object_render_mode");
            
			if (this.map != null)
			{
				if (this.falloff_factor == 1)
					this.map.falloff_factor = FalloffFactor.None;
				else if (this.falloff_factor == 2)
					this.map.falloff_factor = FalloffFactor.Linear;
				else
					this.map.falloff_factor = FalloffFactor.Quadratic;
			}

			// Sets how many segments away each detail tier reaches, and the clipping range given
			// to the model manager. With setting 1, only the camera's segment is at full detail,
			// its neighbours use 32 quads and segments 2 away use 16. Setting 5 puts every segment
			// within 16 at full detail. Any other value leaves the previous distances unchanged.
			if (lod_setting == 1)
			{
				lod_distance_1 = 0;
				lod_distance_2 = 1;
				lod_distance_3 = 2;
				lod_distance_4 = 0;
				lod_distance_5 = 0;
				clipping_range = 110 * scale_factor;
			}
			else if (lod_setting == 2)
			{
				lod_distance_1 = 1;
				lod_distance_2 = 2;
				lod_distance_3 = 3;
				lod_distance_4 = 4;
				lod_distance_5 = 5;
				clipping_range = 300 * scale_factor;
			}
			else if (lod_setting == 3)
			{
				lod_distance_1 = 1;
				lod_distance_2 = 3;
				lod_distance_3 = 5;
				lod_distance_4 = 6;
				lod_distance_5 = 7;
				clipping_range = 350 * scale_factor;
			}
			else if (lod_setting == 4)
			{
				lod_distance_1 = 2;
				lod_distance_2 = 4;
				lod_distance_3 = 5;
				lod_distance_4 = 6;
				lod_distance_5 = 8;
				clipping_range = 450 * scale_factor;
			}
			else if (lod_setting == 5)
			{
				lod_distance_1 = 16;
				lod_distance_2 = 16;
				lod_distance_3 = 16;
				lod_distance_4 = 16;
				lod_distance_5 = 16;
				clipping_range = 1024 * scale_factor;
			}

			// Graphics are rebuilt so the new settings take effect. Before a device exists, this
			// step is skipped.
			if (rendering_device != null)
			{
				this.ResetGraphics();
			}
		}

		/// <summary>
		/// Returns the cosine of an angle given in degrees; for example, 60 gives 0.5.
		/// </summary>
		private float VectorXLength(float degrees)
		{
			return (float)Math.Cos(degrees * (Math.PI / 180));
		}

		/// <summary>
		/// Returns the sine of an angle given in degrees; for example, 30 gives 0.5.
		/// </summary>
		private float VectorYLength(float degrees)
		{
			return (float)Math.Sin(degrees * (Math.PI / 180));
		}

		/// <summary>
		/// The constant is pi / 180, converting degrees to radians. The Z angle becomes pitch, the
		/// Y angle becomes yaw and X + 90 becomes roll. Because quaternion products do not commute,
		/// changing the order z * y * x changes the resulting matrix.
		/// </summary>
		private Matrix GenerateRotationalMatrix(Vector3 rotation)
		{
			// generate seperate quaternions
			Quaternion z = Quaternion.RotationYawPitchRoll(0, (float)(rotation.Z * 0.0174532925199433), 0);
			Quaternion y = Quaternion.RotationYawPitchRoll((float)(rotation.Y * 0.0174532925199433), 0, 0);
			Quaternion x = Quaternion.RotationYawPitchRoll(0, 0, (float)((rotation.X + 90) * 0.0174532925199433));

			// combine all the quaternions
			Quaternion rotation_quaternion = z * y * x ;

			// create new rotational matrix
			return Matrix.RotationQuaternion(rotation_quaternion);
		}
		
		#endregion
	}
}
