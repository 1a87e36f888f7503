/*
 * Builds and tears down the Direct3D device and the GPU buffers that draw the map: the
 * presentation settings, the terrain textures, the water plane and one box per map object.
 * UninitializeGraphics pauses rendering, disposes every buffer and then the device; ResetGraphics
 * calls it and then InitializeGraphics. OnCreateDevice creates the fonts, the water buffer, the
 * model manager and then the object, selector and terrain buffers. OnResetDevice sets render
 * states and reloads every texture. Static objects are split into chunks of buffer_size. Each
 * chunk gets its own vertex and index buffers. Objects with a known model are handed to the model
 * manager, and the rest are drawn as boxes.
 */
using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using System.Collections;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace HeightmapEditor
{
	public partial class HeightmapEditor : System.Windows.Forms.Form
	{
		// the presentation parameters
		private void UpdatePresentationParameters() {
			present_parameters.Windowed					= true;
			present_parameters.DeviceWindow				= this;
			present_parameters.BackBufferCount			= 1;
			// The back buffer takes the size of the form's client area, so an 800 by 600 client
			// area gives an 800 by 600 back buffer. The size is read each time this runs, so the
			// buffer matches the current size of the form.
			present_parameters.BackBufferWidth			= this.ClientRectangle.Right - this.ClientRectangle.Left;
			present_parameters.BackBufferHeight			= this.ClientRectangle.Bottom - this.ClientRectangle.Top;
			// Direct3D requires a refresh rate of 0 in windowed mode.
			present_parameters.FullScreenRefreshRateInHz = 0;
			// Immediate presents frames without waiting for the vertical retrace.
			present_parameters.PresentationInterval		= PresentInterval.Immediate;
			present_parameters.SwapEffect				= SwapEffect.Discard;
			present_parameters.EnableAutoDepthStencil	= true; 
			// Only the first adapter is checked. A 32-bit X8R8G8B8 desktop gets a 24-bit depth
			// buffer and a matching back buffer. Any other desktop format is used as the back
			// buffer format, paired with a 16-bit depth buffer.
			if(Manager.Adapters[0].CurrentDisplayMode.Format == Format.X8R8G8B8)
			{
				present_parameters.AutoDepthStencilFormat	= DepthFormat.D24X8;
				present_parameters.BackBufferFormat			= Format.X8R8G8B8;
			}
			else
			{
				present_parameters.AutoDepthStencilFormat	= DepthFormat.D16;
				present_parameters.BackBufferFormat			= Manager.Adapters[0].CurrentDisplayMode.Format;
			}
		}
		public void ResetGraphics()
		{      
			// With no device there is nothing to rebuild, so the call does nothing.
			if(rendering_device != null)
			{
				UninitializeGraphics();
				InitializeGraphics();
			}
		}
		public void UninitializeGraphics()
		{
			// The pause flag is set before anything is disposed, so rendering stops before it can
			// use a buffer that is being freed.
			pause = true; //stop rendering

			DestroyTerrainVertexBuffer();
			DestroySelectorVertexBuffer();
			DestroyObjectVertexBuffer();

            if(model_manager != null)
				model_manager.RemoveAll();

			DestroyWaterVertexBuffer();

			// The device is disposed last because every buffer and texture above was created on
			// it.
			if(rendering_device != null)
			{
				rendering_device.Dispose();
				rendering_device = null;
			}
		}
		public void OnCreateDevice(Object sender, EventArgs e) {
			// Both font managers are bound to the new device and must be set up again whenever the
			// device is recreated.
			large_font_manager.InitializeFont(rendering_device);
			small_font_manager.InitializeFont(rendering_device);

			CreateWaterVertexBuffer();

			// create the model manager (if it hasn't been created yet)
			if(!this.do_resize || model_manager == null) {
                model_manager = new BF1942ModelManager(this.rendering_device, 
                    System.Environment.CurrentDirectory + "\\resources\\standardmesh", 
                    System.Environment.CurrentDirectory + "\\resources\\treemesh", 
                    System.Environment.CurrentDirectory + "\\resources", 
                    scale_factor, 
                    zdelta_factor, 
                    map.WorldSize,
                    map.Width,
                    map.Height);
			}

			// The model manager must exist by this point, because CreateObjectVertexBuffer calls
			// its RemoveAll and AddModel.
			CreateObjectVertexBuffer();
			CreateObjectSelectorVertexBuffer();
			CreateSelectorVertexBuffer();
			CreateTerrainVertexBuffer();
		}
		/// <summary>
		/// Runs after every device reset. Render states and Pool.Default resources do not survive a
		/// reset, so the states are set again and every texture is released and reloaded from disk
		/// here.
		/// </summary>
		public void OnResetDevice(Object sender, EventArgs e) {
			// cull counter-clockwise triangles
			rendering_device.RenderState.CullMode = Cull.CounterClockwise;

			// Turn off D3D lighting, since we are providing our own vertex colors
			rendering_device.RenderState.ZBufferEnable = true;
			rendering_device.RenderState.Lighting = false;
			// The render states are lost on a reset, so they are set here rather than once at
			// creation.
			rendering_device.RenderState.DitherEnable = true;

			// root_dir is the folder of the map file, cut at the last slash or backslash. For
			// example, "C:\maps\a\map.x" gives "C:\maps\a". It stays empty when the map has no
			// file name.
			string root_dir = "";
			if(map.FileName != null)
				root_dir = map.FileName.Substring(0, map.FileName.LastIndexOfAny("\\/".ToCharArray()));

			// The terrain textures form a NumTextureSegments by NumTextureSegments grid. Slot [i,
			// j] is loaded from the tile whose number is the index minus the texture offset on
			// each axis.
			for(int i = 0; i < map.NumTextureSegments; i++) {
				for(int j = 0; j < map.NumTextureSegments; j++) {
					string tx_num = "";
					// The offset index is written through parser.WriteValue. A result of 9 or less
					// gets a leading "0", and a larger one is left-padded to at least two
					// characters. If WriteValue writes plain digits, 3 becomes "03" and 12 stays
					// "12".
					if((i - map.TextureXOffset) > 9)
						tx_num = parser.WriteValue(i - map.TextureXOffset).PadLeft(2, '0');
					else
						tx_num = "0" + parser.WriteValue(i - map.TextureXOffset);

					string y_num = "";
					if((j - map.TextureYOffset) > 9)
						y_num = parser.WriteValue(j - map.TextureYOffset).PadLeft(2, '0');
					else
						y_num = "0" + parser.WriteValue(j - map.TextureYOffset);

                    // The texture of the last reset is released before it is replaced.
                    if(terrain_textures[i, j] != null)
                        terrain_textures[i, j].Dispose();
                    // The tile file is Textures\Tx<x>x<y>.dds under the map folder, for example
                    // Textures\Tx03x12.dds.
                    if(File.Exists(root_dir + "\\" + "Textures\\Tx" + tx_num + "x" + y_num + ".dds")) {
                        terrain_textures[i, j] = TextureLoader.FromFile(rendering_device,
                            root_dir + "\\" + "Textures\\Tx" + tx_num + "x" + y_num + ".dds");
                    }
                    else {
                        // A missing tile leaves its slot null, so the texture grid can have gaps.
                        terrain_textures[i, j] = null;
                    }
				}
			}

			// The detail texture comes from the map's own Textures folder. The editor textures
			// below come from resources\editor_textures under the current working directory.
			if(detail_texture != null)
				detail_texture.Dispose();
			if(File.Exists(root_dir + "\\" + "Textures\\detail.dds")) {
				detail_texture = TextureLoader.FromFile(rendering_device,
					root_dir + "\\" + "Textures\\detail.dds");
			}
			else {
				detail_texture = null;
			}

			if(default_texture != null)
				default_texture.Dispose();
			if(File.Exists(System.Environment.CurrentDirectory + "\\resources\\editor_textures\\default.dds")) {
				default_texture = TextureLoader.FromFile(rendering_device,
					System.Environment.CurrentDirectory + "\\resources\\editor_textures\\default.dds");
			}
			else {
				default_texture = null;
			}
			if(water_texture != null)
				water_texture.Dispose();
			if(File.Exists(System.Environment.CurrentDirectory + "\\resources\\editor_textures\\water.dds")) {
				water_texture = TextureLoader.FromFile(rendering_device,
					System.Environment.CurrentDirectory + "\\resources\\editor_textures\\water.dds");
			}
			else {
				water_texture = null;
			}
			if(object_texture != null)
				object_texture.Dispose();
			if(File.Exists(System.Environment.CurrentDirectory + "\\resources\\editor_textures\\arrow.dds")) {
				object_texture = TextureLoader.FromFile(rendering_device,
					System.Environment.CurrentDirectory + "\\resources\\editor_textures\\arrow.dds");
			}
			else {
				object_texture = null;
			}
		}
		private void CreateWaterVertexBuffer() {
			// Any earlier water buffer is disposed before a new one replaces the field.
			DestroyWaterVertexBuffer();

			// The buffer holds six vertices, two triangles covering the map. It is in
			// Pool.Default, so it is rebuilt each time OnCreateDevice runs.
			this.water_vertex_buffer = new VertexBuffer(typeof(CustomVertex.PositionColoredTextured),
				6, this.rendering_device, Usage.WriteOnly, CustomVertex.PositionColoredTextured.Format, Pool.Default);
			UpdateWaterVertexBuffer();
		}
		private void DestroyWaterVertexBuffer() {
			if(this.water_vertex_buffer != null) {
				this.water_vertex_buffer.Dispose();
				this.water_vertex_buffer = null;
			}
		}
		private void UpdateWaterVertexBuffer() {
			// Locking at offset 0 locks the whole six-vertex buffer. Every element is rewritten below, so
			// no old content is left behind.
			CustomVertex.PositionColoredTextured[] vertices = (CustomVertex.PositionColoredTextured[])water_vertex_buffer.Lock(0, LockFlags.None);

			// Each call moves the water texture coordinates by 0.0002, which scrolls the water
			// diagonally. The offset goes back to 0 once it passes 1, which takes about 5000
			// calls.
			water_texture_position += 0.0002f;

			if(water_texture_position > 1f)
				water_texture_position = 0f;

			// upper left corner
            vertices[0].SetPosition(new Vector3(0, 0, map.WaterLevel * zdelta_factor));
			vertices[0].Color = 14540287;
			vertices[0].Tu = water_texture_position;
			vertices[0].Tv = water_texture_position;

			// upper right corner
            vertices[1].SetPosition(new Vector3((map.Width - 1) * scale_factor, 0, map.WaterLevel * zdelta_factor));
			vertices[1].Color = 14540287;
			// The texture coordinates span four units across the plane, so the water texture
			// covers the map four times in each direction.
			vertices[1].Tu = 4.0f + water_texture_position;
			vertices[1].Tv = water_texture_position;

			// lower left corner
            vertices[2].SetPosition(new Vector3(0, (map.Height - 1) * scale_factor, map.WaterLevel * zdelta_factor));
			vertices[2].Color = 14540287;
			vertices[2].Tu = water_texture_position;
			vertices[2].Tv = 4.0f + water_texture_position;

			// lower right corner
            vertices[3].SetPosition(new Vector3((map.Width - 1) * scale_factor, (map.Height - 1) * scale_factor, map.WaterLevel * zdelta_factor));
			vertices[3].Color = 14540287;
			vertices[3].Tu = 4.0f + water_texture_position;
			vertices[3].Tv = 4.0f + water_texture_position;

			// lower left corner
            vertices[4].SetPosition(new Vector3(0, (map.Height - 1) * scale_factor, map.WaterLevel * zdelta_factor));
			vertices[4].Color = 14540287;
			vertices[4].Tu = water_texture_position;
			vertices[4].Tv = 4.0f + water_texture_position;

			// upper right corner
            vertices[5].SetPosition(new Vector3((map.Width - 1) * scale_factor, 0, map.WaterLevel * zdelta_factor));
			vertices[5].Color = 14540287;
			vertices[5].Tu = 4.0f + water_texture_position;
			vertices[5].Tv = water_texture_position;

			water_vertex_buffer.Unlock();
		}
		private void CreateObjectVertexBuffer() {
			// Old models are removed here because UpdateStaticObjectsVertexBuffer adds a fresh
			// model for every static object that has one.
			DestroyObjectVertexBuffer();
            model_manager.RemoveAll();

			// The counters start at zero so that the update methods below count only the objects
			// added in this pass.
			num_static_detailed = 0;
			num_spawn_boxes = 0;
			num_soldier_boxes = 0;
			num_control_boxes = 0;

			// A kind of object gets buffers only when its display flag is on and the map has
			// objects of that kind. Otherwise its fields stay null after
			// DestroyObjectVertexBuffer.
			if(map.total_objects() > 0) { // if the map object contains objects to render, create the data structure
				if(display_static && map.num_static_objects() > 0) { // add static vertices
					// Integer division plus one gives the chunk count. With buffer_size 100, 250
					// objects give 3 chunks. Exactly 200 objects also give 3 chunks, and the last
					// chunk is left empty.
					num_buffers = (map.num_static_objects() / buffer_size) + 1;

					this.object_static_vertex_buffer = new VertexBuffer[num_buffers];
					this.object_static_index_buffer = new IndexBuffer[num_buffers];
					this.object_static_texture_index_buffer = new IndexBuffer[num_buffers];
					this.object_static_indices = new short[num_buffers][];
					this.object_static_texture_indices = new short[num_buffers][];
					this.num_static_boxes = new int[num_buffers];

					// set up the buffers
					for(int i = 0; i < num_buffers; i++) {
						// Each box uses 8 vertices, 30 indices for the bottom and four side faces
						// (ten triangles), and 6 indices for the textured top. Indices are shorts,
						// so buffer_size * 8 vertices must stay within the short range. That
						// limits buffer_size to 4096.
						this.object_static_vertex_buffer[i] = new VertexBuffer(typeof(CustomVertex.PositionColoredTextured),
							buffer_size * 8, this.rendering_device, Usage.WriteOnly, CustomVertex.PositionColoredTextured.Format, Pool.Default);
						this.object_static_index_buffer[i] = new IndexBuffer(typeof(short), buffer_size * 30, this.rendering_device, Usage.WriteOnly, Pool.Default);
						this.object_static_texture_index_buffer[i] = new IndexBuffer(typeof(short), buffer_size * 6, this.rendering_device, Usage.WriteOnly, Pool.Default);
						// The CPU-side arrays are filled first and then copied into the matching
						// index buffers with SetData.
						this.object_static_indices[i] = new short[buffer_size * 30];
						this.object_static_texture_indices[i] = new short[buffer_size * 6];
						this.num_static_boxes[i] = 0;
					}

					UpdateStaticObjectsVertexBuffer();
				}

				if(display_control && map.num_control_objects() > 0) { // add control point vertices
					// Control objects are not split into chunks. All of them share one buffer of 8
					// vertices and 36 indices each, covering six faces with no separate textured
					// face. The short indices therefore limit this buffer to 4096 boxes.
					this.object_control_vertex_buffer = new VertexBuffer(typeof(CustomVertex.PositionColored),
						map.num_control_objects() * 8, this.rendering_device, Usage.WriteOnly, CustomVertex.PositionColored.Format, Pool.Default);
					this.object_control_index_buffer = new IndexBuffer(typeof(short), map.num_control_objects() * 36, this.rendering_device, Usage.WriteOnly, Pool.Default);
					this.object_control_indices = new short[map.num_control_objects() * 36];

					UpdateControlObjectsVertexBuffer();
				}

				if(display_spawns && map.num_soldier_objects() > 0) { // add soldier spawn vertices
					// The soldier buffers use the same layout as the static boxes: 8 textured
					// vertices, 30 side indices and 6 top indices each. They are gated by
					// display_spawns.
					this.object_soldier_vertex_buffer = new VertexBuffer(typeof(CustomVertex.PositionColoredTextured),
						map.num_soldier_objects() * 8, this.rendering_device, Usage.WriteOnly, CustomVertex.PositionColoredTextured.Format, Pool.Default);
					this.object_soldier_index_buffer = new IndexBuffer(typeof(short), map.num_soldier_objects() * 30, this.rendering_device, Usage.WriteOnly, Pool.Default);
					this.object_soldier_texture_index_buffer = new IndexBuffer(typeof(short), map.num_soldier_objects() * 6, this.rendering_device, Usage.WriteOnly, Pool.Default);
					this.object_soldier_indices = new short[map.num_soldier_objects() * 30];
					this.object_soldier_texture_indices = new short[map.num_soldier_objects() * 6];

					UpdateSoldierObjectsVertexBuffer();
				}

				if(display_objects && map.num_spawn_objects() > 0) { // add object spawn vertices
					// Spawn object buffers are gated by display_objects and use the same textured
					// box layout as the soldier buffers.
					this.object_spawn_vertex_buffer = new VertexBuffer(typeof(CustomVertex.PositionColoredTextured),
						map.num_spawn_objects() * 8, this.rendering_device, Usage.WriteOnly, CustomVertex.PositionColoredTextured.Format, Pool.Default);
					this.object_spawn_index_buffer = new IndexBuffer(typeof(short), map.num_spawn_objects() * 30, this.rendering_device, Usage.WriteOnly, Pool.Default);
					this.object_spawn_texture_index_buffer = new IndexBuffer(typeof(short), map.num_spawn_objects() * 6, this.rendering_device, Usage.WriteOnly, Pool.Default);
					this.object_spawn_indices = new short[map.num_spawn_objects() * 30];
					this.object_spawn_texture_indices = new short[map.num_spawn_objects() * 6];

					UpdateSpawnObjectsVertexBuffer();
				}
			}
		}

		/// <summary>
		/// Frees the vertex, index and texture index buffers of every kind.
		/// </summary>
		private void DestroyObjectVertexBuffer() {
			if(this.object_spawn_vertex_buffer != null) {
				this.object_spawn_vertex_buffer.Dispose();
				this.object_spawn_vertex_buffer = null;
			}
			if(this.object_spawn_index_buffer != null) {
				this.object_spawn_index_buffer.Dispose();
				this.object_spawn_index_buffer = null;
			}
			if(this.object_spawn_texture_index_buffer != null) {
				this.object_spawn_texture_index_buffer.Dispose();
				this.object_spawn_texture_index_buffer = null;
			}

			if(this.object_soldier_vertex_buffer != null) {
				this.object_soldier_vertex_buffer.Dispose();
				this.object_soldier_vertex_buffer = null;
			}
			if(this.object_soldier_index_buffer != null) {
				this.object_soldier_index_buffer.Dispose();
				this.object_soldier_index_buffer = null;
			}
			if(this.object_soldier_texture_index_buffer != null) {
				this.object_soldier_texture_index_buffer.Dispose();
				this.object_soldier_texture_index_buffer = null;
			}

			if(this.object_control_vertex_buffer != null) {
				this.object_control_vertex_buffer.Dispose();
				this.object_control_vertex_buffer = null;
			}
			if(this.object_control_index_buffer != null) {
				this.object_control_index_buffer.Dispose();
				this.object_control_index_buffer = null;
			}

			// The loop relies on num_buffers still holding the chunk count from creation. If it
			// changes between create and destroy, chunks are skipped or the loop runs past the
			// arrays.
			if(this.object_static_vertex_buffer != null) {
				for(int i = 0; i < num_buffers; i++) {
					if(this.object_static_vertex_buffer[i] != null) {
						this.object_static_vertex_buffer[i].Dispose();
						this.object_static_vertex_buffer[i] = null;
					}
					if(this.object_static_index_buffer[i] != null) {
						this.object_static_index_buffer[i].Dispose();
						this.object_static_index_buffer[i] = null;
					}
					if(this.object_static_texture_index_buffer[i] != null) {
						this.object_static_texture_index_buffer[i].Dispose();
						this.object_static_texture_index_buffer[i] = null;
					}
				}
				// Setting the arrays to null makes a later call skip this block entirely.
				this.object_static_vertex_buffer = null;
				this.object_static_index_buffer = null;
				this.object_static_texture_index_buffer = null;
			}
		}
		/// <summary>
		/// Moves an existing model to the object's current position, rotation and scale. Only
		/// objects with a "vertex_buffer" entry are affected, which are those given a model by
		/// UpdateStaticObjectsVertexBuffer. Box-drawn objects are left untouched here.
		/// </summary>
		private void UpdateDetailStaticObjectsVertexBuffer(int object_id) {
			if(display_static && map.num_static_objects() > 0) {
				Hashtable h = map.static_objects[object_id];

				if(h.Contains("vertex_buffer")) {
					Vector3 pos = (Vector3)h["absolutePosition"];
					Vector3 rotation = (Vector3)h["rotation"];
					Vector3 scale = (Vector3)h["geometry.scale"];

					int model_id = (int)h["vertex_buffer"];

                    model_manager.UpdateModelVertexData(model_id, pos, rotation, scale);
				}
			}
		}
		/// <summary>
		/// Gives every static object a model through the model manager, or else a box in the
		/// shared buffer of its chunk. Boxes are packed at the front of each chunk, as
		/// UpdateDefaultStaticObjectsVertexBuffer writes their vertices, and use the corner
		/// numbering of the soldier boxes.
		/// </summary>
		private void UpdateStaticObjectsVertexBuffer() {
			// Corner offsets of the bottom and side faces, then of the textured top face.
			short[] box_indices = new short[] { 0, 2, 1, 2, 3, 1, 5, 1, 7, 1, 3, 7, 4, 6, 0, 0, 6, 2, 0, 1, 4, 4, 1, 5, 2, 6, 3, 6, 7, 3 };
			// Corner offsets of the two triangles of the top face, corners 4 to 7, which carry the
			// texture coordinates.
			short[] top_indices = new short[] { 4, 5, 6, 6, 5, 7 };

			// Each chunk is numbered on its own, so box indices restart at 0 in every chunk.
			for(int i = 0; i < num_buffers; i++) {
				num_static_boxes[i] = 0;
				// Chunk i covers objects i * buffer_size up to the smaller of (i + 1) *
				// buffer_size and the object count. With buffer_size 100 and 250 objects, chunk 2
				// covers objects 200 to 249.
				int last_static_object = ((i + 1) * buffer_size);
				if(last_static_object > map.num_static_objects())
					last_static_object = map.num_static_objects();

				for(int j = i * buffer_size; j < last_static_object; j++) {
					Hashtable h = map.static_objects[j];

					// When object_render_mode is 4, every object is drawn as a box even if the
					// manager has a model for it. This test must match the one in
					// UpdateDefaultStaticObjectsVertexBuffer, or the box numbering and the
					// vertices will disagree.
					if(object_render_mode != 4 && model_manager.Contains((string)h["ObjectType"])) {
						// The model's id lets UpdateDetailStaticObjectsVertexBuffer move it later.
						h["vertex_buffer"] = model_manager.AddModel((string)h["ObjectType"], (Vector3)h["absolutePosition"], (Vector3)h["rotation"], (Vector3)h["geometry.scale"]);
						num_static_detailed++;
					}
					else {
						// The entry is removed so that UpdateDetailStaticObjectsVertexBuffer skips
						// objects drawn as boxes.
						h.Remove("vertex_buffer");
						// Box n of a chunk owns vertices n * 8 to n * 8 + 7 and index slots n * 30
						// to n * 30 + 29. For example, the third box (n = 2) writes slots 60 to 89
						// with values 16 + box_indices[k].
						for(int k = 0; k < 30; k++)
							object_static_indices[i][num_static_boxes[i] * 30 + k] = (short)(num_static_boxes[i] * 8 + box_indices[k]);
						for(int k = 0; k < 6; k++)
							object_static_texture_indices[i][num_static_boxes[i] * 6 + k] = (short)(num_static_boxes[i] * 8 + top_indices[k]);
						num_static_boxes[i]++;
					}
				}

				// The whole array is uploaded. Only the first num_static_boxes[i] * 30 entries,
				// and 6 per box in the texture array, describe boxes; the rest keep their earlier
				// values.
				object_static_index_buffer[i].SetData(object_static_indices[i], 0, LockFlags.None);
				object_static_texture_index_buffer[i].SetData(object_static_texture_indices[i], 0, LockFlags.None);
				// Vertices are written after the box count is known. They are written in the same
				// object order, so box n's vertices land where its indices point.
				UpdateDefaultStaticObjectsVertexBuffer(i);
			}
		}
		private void UpdateDefaultStaticObjectsVertexBuffer(int buffer_id) {
			CustomVertex.PositionColoredTextured[] vertices = (CustomVertex.PositionColoredTextured[])object_static_vertex_buffer[buffer_id].Lock(0, LockFlags.None);

			int current_vertex = 0;
			int first_static_object = buffer_id * buffer_size;
			int last_static_object = ((buffer_id + 1) * buffer_size);
			if(last_static_object > map.num_static_objects())
				last_static_object = map.num_static_objects();

			for(int i = first_static_object; i < last_static_object; i++) {
				Hashtable h = map.static_objects[i];

				if(object_render_mode == 4 || !model_manager.Contains((string)h["ObjectType"])) {
                    Vector3 pos = (Vector3)h["absolutePosition"];
                    Vector3 rotation = (Vector3)h["rotation"];
                    Vector3 scale = (Vector3)h["geometry.scale"];

					Matrix rotation_matrix = this.GenerateRotationalMatrix(rotation);

					// World coordinates are mapped onto the grid. X is mirrored, world Z becomes
					// grid y, and world Y becomes height. For example, with WorldSize 1024, Width
					// 256 and X 256, grid x is (768 / 1024) * 256 = 192, times scale_factor.
					Vector3 position = new Vector3(
						(float)((map.WorldSize - pos.X) / map.WorldSize * map.Width) * scale_factor,
						(float)(pos.Z / map.WorldSize * map.Height) * scale_factor,
						pos.Y * zdelta_factor);

					// Each corner is an offset of 0.15 * scale_factor from the centre. It is
					// rotated about the object's centre before being moved to the object's
					// position. The corner index is x + 2y + 4z, with each axis 0 for minus and 1
					// for plus, matching box_indices and top_indices.
					Vector3 temp = new Vector3(-0.15f * scale_factor, -0.15f * scale_factor, -0.15f * scale_factor);
					temp.TransformCoordinate(rotation_matrix);
					temp += position;
					vertices[current_vertex].SetPosition(temp);
					vertices[current_vertex++].Color = System.Drawing.Color.Red.ToArgb();

					temp = new Vector3(0.15f * scale_factor, -0.15f * scale_factor, -0.15f * scale_factor);
					temp.TransformCoordinate(rotation_matrix);
					temp += position;
					vertices[current_vertex].SetPosition(temp);
					vertices[current_vertex++].Color = System.Drawing.Color.Red.ToArgb();

					temp = new Vector3(-0.15f * scale_factor, 0.15f * scale_factor, -0.15f * scale_factor);
					temp.TransformCoordinate(rotation_matrix);
					temp += position;
					vertices[current_vertex].SetPosition(temp);
					vertices[current_vertex++].Color = System.Drawing.Color.Red.ToArgb();

					temp = new Vector3(0.15f * scale_factor, 0.15f * scale_factor, -0.15f * scale_factor);
					temp.TransformCoordinate(rotation_matrix);
					temp += position;
					vertices[current_vertex].SetPosition(temp);
					vertices[current_vertex++].Color = System.Drawing.Color.Red.ToArgb();

					// Only the top corners 4 to 7 get texture coordinates. They map the whole
					// texture once onto the face drawn by top_indices, from (0,0) at corner 4 to
					// (1,1) at corner 7.
					temp = new Vector3(-0.15f * scale_factor, -0.15f * scale_factor, 0.15f * scale_factor);
					temp.TransformCoordinate(rotation_matrix);
					temp += position;
					vertices[current_vertex].SetPosition(temp);
					vertices[current_vertex].Tu = 0f;
					vertices[current_vertex].Tv = 0f;
					vertices[current_vertex++].Color = Color.Red.ToArgb();

					temp = new Vector3(0.15f * scale_factor, -0.15f * scale_factor, 0.15f * scale_factor);
					temp.TransformCoordinate(rotation_matrix);
					temp += position;
					vertices[current_vertex].SetPosition(temp);
					vertices[current_vertex].Tu = 1f;
					vertices[current_vertex].Tv = 0f;
					vertices[current_vertex++].Color = Color.Red.ToArgb();

					temp = new Vector3(-0.15f * scale_factor, 0.15f * scale_factor, 0.15f * scale_factor);
					temp.TransformCoordinate(rotation_matrix);
					temp += position;
					vertices[current_vertex].SetPosition(temp);
					vertices[current_vertex].Tu = 0f;
					vertices[current_vertex].Tv = 1f;
					vertices[current_vertex++].Color = Color.Red.ToArgb();

					temp = new Vector3(0.15f * scale_factor, 0.15f * scale_factor, 0.15f * scale_factor);
					temp.TransformCoordinate(rotation_matrix);
					temp += position;
					vertices[current_vertex].SetPosition(temp);
					vertices[current_vertex].Tu = 1f;
					vertices[current_vertex].Tv = 1f;
					vertices[current_vertex++].Color = Color.Red.ToArgb();
				}
			}

			object_static_vertex_buffer[buffer_id].Unlock();
		}

        private void UpdateControlObjectsVertexBuffer() {
            // The count restarts at zero because the index values below are computed from it.
            num_control_boxes = 0;
            CustomVertex.PositionColored[] vertices = (CustomVertex.PositionColored[])this.object_control_vertex_buffer.Lock(0, LockFlags.None);

            int current_vertex = 0;
            int current_index = 0;
            int num_control_objects = map.num_control_objects();
            for (int i = 0; i < num_control_objects; i++) {
                Hashtable h = map.control_objects[i];

                Vector3 pos = (Vector3)h["absolutePosition"];

                // The position uses the same world-to-grid mapping as the static boxes.
                Vector3 position = new Vector3(
                    (float)((map.WorldSize - pos.X) / map.WorldSize * map.Width) * scale_factor,
                    (float)(pos.Z / map.WorldSize * map.Height) * scale_factor,
                    pos.Y * zdelta_factor);

                // Control points are drawn as unrotated blue posts, 0.03 * scale_factor wide. They
                // rise from the object's height to 6 * zdelta_factor above it.
                Vector3 temp = new Vector3(-0.015f * scale_factor, -0.015f * scale_factor, 0.0f);
                temp += position;
                vertices[current_vertex].SetPosition(temp);
                vertices[current_vertex++].Color = System.Drawing.Color.Blue.ToArgb();

                temp = new Vector3(0.015f * scale_factor, -0.015f * scale_factor, 0.0f);
                temp += position;
                vertices[current_vertex].SetPosition(temp);
                vertices[current_vertex++].Color = System.Drawing.Color.Blue.ToArgb();

                temp = new Vector3(-0.015f * scale_factor, 0.015f * scale_factor, 0.0f);
                temp += position;
                vertices[current_vertex].SetPosition(temp);
                vertices[current_vertex++].Color = System.Drawing.Color.Blue.ToArgb();

                temp = new Vector3(0.015f * scale_factor, 0.015f * scale_factor, 0.0f);
                temp += position;
                vertices[current_vertex].SetPosition(temp);
                vertices[current_vertex++].Color = System.Drawing.Color.Blue.ToArgb();

                temp = new Vector3(-0.015f * scale_factor, -0.015f * scale_factor, 6.0f * zdelta_factor);
                temp += position;
                vertices[current_vertex].SetPosition(temp);
                vertices[current_vertex++].Color = System.Drawing.Color.Blue.ToArgb();

                temp = new Vector3(0.015f * scale_factor, -0.015f * scale_factor, 6.0f * zdelta_factor);
                temp += position;
                vertices[current_vertex].SetPosition(temp);
                vertices[current_vertex++].Color = System.Drawing.Color.Blue.ToArgb();

                temp = new Vector3(-0.015f * scale_factor, 0.015f * scale_factor, 6.0f * zdelta_factor);
                temp += position;
                vertices[current_vertex].SetPosition(temp);
                vertices[current_vertex++].Color = System.Drawing.Color.Blue.ToArgb();

                temp = new Vector3(0.015f * scale_factor, 0.015f * scale_factor, 6.0f * zdelta_factor);
                temp += position;
                vertices[current_vertex].SetPosition(temp);
                vertices[current_vertex++].Color = System.Drawing.Color.Blue.ToArgb();

                // top quad
                object_control_indices[current_index++] = (short)((this.num_control_boxes * 8) + 4);
                object_control_indices[current_index++] = (short)((this.num_control_boxes * 8) + 5);
                object_control_indices[current_index++] = (short)((this.num_control_boxes * 8) + 6);
                object_control_indices[current_index++] = (short)((this.num_control_boxes * 8) + 6);
                object_control_indices[current_index++] = (short)((this.num_control_boxes * 8) + 5);
                object_control_indices[current_index++] = (short)((this.num_control_boxes * 8) + 7);

                // bottom quad
                object_control_indices[current_index++] = (short)(this.num_control_boxes * 8);
                object_control_indices[current_index++] = (short)((this.num_control_boxes * 8) + 2);
                object_control_indices[current_index++] = (short)((this.num_control_boxes * 8) + 1);
                object_control_indices[current_index++] = (short)((this.num_control_boxes * 8) + 2);
                object_control_indices[current_index++] = (short)((this.num_control_boxes * 8) + 3);
                object_control_indices[current_index++] = (short)((this.num_control_boxes * 8) + 1);

                // east quad
                object_control_indices[current_index++] = (short)((this.num_control_boxes * 8) + 5);
                object_control_indices[current_index++] = (short)((this.num_control_boxes * 8) + 1);
                object_control_indices[current_index++] = (short)((this.num_control_boxes * 8) + 7);
                object_control_indices[current_index++] = (short)((this.num_control_boxes * 8) + 1);
                object_control_indices[current_index++] = (short)((this.num_control_boxes * 8) + 3);
                object_control_indices[current_index++] = (short)((this.num_control_boxes * 8) + 7);

                // west quad
                object_control_indices[current_index++] = (short)((this.num_control_boxes * 8) + 4);
                object_control_indices[current_index++] = (short)((this.num_control_boxes * 8) + 6);
                object_control_indices[current_index++] = (short)(this.num_control_boxes * 8);
                object_control_indices[current_index++] = (short)(this.num_control_boxes * 8);
                object_control_indices[current_index++] = (short)((this.num_control_boxes * 8) + 6);
                object_control_indices[current_index++] = (short)((this.num_control_boxes * 8) + 2);

                // north quad
                object_control_indices[current_index++] = (short)(this.num_control_boxes * 8);
                object_control_indices[current_index++] = (short)((this.num_control_boxes * 8) + 1);
                object_control_indices[current_index++] = (short)((this.num_control_boxes * 8) + 4);
                object_control_indices[current_index++] = (short)((this.num_control_boxes * 8) + 4);
                object_control_indices[current_index++] = (short)((this.num_control_boxes * 8) + 1);
                object_control_indices[current_index++] = (short)((this.num_control_boxes * 8) + 5);

                // south quad
                object_control_indices[current_index++] = (short)((this.num_control_boxes * 8) + 2);
                object_control_indices[current_index++] = (short)((this.num_control_boxes * 8) + 6);
                object_control_indices[current_index++] = (short)((this.num_control_boxes * 8) + 3);
                object_control_indices[current_index++] = (short)((this.num_control_boxes * 8) + 6);
                object_control_indices[current_index++] = (short)((this.num_control_boxes * 8) + 7);
                object_control_indices[current_index++] = (short)((this.num_control_boxes * 8) + 3);

                // The count is raised only after all 36 indices of this box are written, since
                // every one of them uses the current value as its base.
                num_control_boxes++;
            }

            // The indices are copied to the index buffer before the vertex buffer is unlocked.
            object_control_index_buffer.SetData(this.object_control_indices, 0, LockFlags.None);

            object_control_vertex_buffer.Unlock();
        }
    }
}
