/*
 * Loads static mesh files and their shader resource files into a cache keyed by model name, then
 * builds per-instance Direct3D vertex and index buffers placed in editor space and draws them with
 * distance and view-angle culling. Loading starts at Contains: AddModel calls it, and on a cache
 * miss LoadModelFile reads the .sm mesh through ReadModelFile and then the .rs file through
 * LoadResourceFile, caching the model only when both succeed. Each instance shares its model's
 * index data but has its own vertex buffer, which UpdateModelVertexData rewrites whenever the
 * instance moves. RenderSolid and RenderTransparent split a model's segments between them, while
 * Render draws both kinds in one pass.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.IO;

using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace HeightmapEditor
{
	public class BF1942ModelManager
	{
		private Device rendering_device = null;

		/// <summary>
		/// Cache of parsed models keyed by model name. LoadModelFile fills it and nothing here
		/// empties it, so RemoveAll leaves loaded meshes in place.
		/// </summary>
		private Hashtable model_data = new Hashtable();
		/// <summary>
		/// Placed instances. An instance's id is its index in this list, which stays valid until
		/// RemoveAll because no single entry is ever removed.
		/// </summary>
		private ArrayList render_models = new ArrayList();

		string model_directory;
		string tree_directory;
		string texture_directory;

		/// <summary>
		/// scale_factor multiplies horizontal editor coordinates and the culling distances;
		/// zdelta_factor scales heights.
		/// </summary>
		float scale_factor;
		float zdelta_factor;

		/// <summary>
		/// Positions are mapped from a 0..worldsize range onto 0..width and 0..height, then
		/// multiplied by scale_factor.
		/// </summary>
		int worldsize;
		int width;
		int height;

		TextureManager texture_manager;

		public BF1942ModelManager(Device rendering_device, string model_directory, string tree_directory, string texture_directory, float scale_factor, float zdelta_factor, int worldsize, int width, int height)
		{
			this.rendering_device = rendering_device;
			this.model_directory = model_directory;
			this.tree_directory = tree_directory;
			this.texture_directory = texture_directory;
			this.scale_factor = scale_factor;
			this.zdelta_factor = zdelta_factor;
			this.worldsize = worldsize;
			this.width = width;
			this.height = height;

			// Textures named in .rs files are loaded through this manager and later looked up by
			// name when drawing.
			texture_manager = new TextureManager(this.rendering_device, texture_directory);
		}

		/// <summary>
		/// Releases each instance's vertex and index buffers and then empties the list. Cached
		/// model data is kept, and ids from later AddModel calls restart at 0.
		/// </summary>
		public void RemoveAll()
		{
			foreach (BF1942ModelRenderData render_data in render_models)
			{
				render_data.vertex_buffer.Dispose();
				render_data.index_buffer.Dispose();
			}
			render_models.RemoveRange(0, render_models.Count);
		}

		/// <summary>
		/// Returns the new instance id, or -1 when the model is neither cached nor loadable.
		/// Rotation is in degrees and scale applies per axis.
		/// </summary>
		public int AddModel(string object_name, Vector3 position, Vector3 rotation, Vector3 scale)
		{
			// Contains loads the model on a miss, so once this check passes, model_data holds the
			// entry.
			if (Contains(object_name))
			{
				BF1942ModelRenderData new_render_model = new BF1942ModelRenderData();
				BF1942ModelData cur_model = (BF1942ModelData)model_data[object_name];

				new_render_model.model_name = object_name;
				
				new_render_model.vertex_buffer = new VertexBuffer(typeof(CustomVertex.PositionNormalTextured), 
					cur_model.total_verts, this.rendering_device, 
					Usage.WriteOnly, 
					CustomVertex.PositionNormalTextured.Format, Pool.Default);

				// The index buffer is written once from the model's combined, already offset
				// indices; only vertices change when an instance moves.
				new_render_model.index_buffer = new IndexBuffer(typeof(ushort), cur_model.total_indices,
					this.rendering_device,
					Usage.WriteOnly, Pool.Default);

				new_render_model.index_buffer.SetData(cur_model.indices, 0, LockFlags.None);

				// ArrayList.Add returns the position of the new entry, and that position becomes
				// the id. The vertex buffer stays unfilled until the following call writes it.
				int object_id = render_models.Add(new_render_model);		
				UpdateModelVertexData(object_id, position, rotation, scale);

				return object_id;
			}

			return -1;
		}

		/// <summary>
		/// Rebuilds an instance's vertex buffer from the cached model: each vertex is scaled per
		/// axis, rotated, then offset by the instance position mapped into editor space. object_id
		/// is used directly as a list index, so it must come from AddModel.
		/// </summary>
		public void UpdateModelVertexData(int object_id, Vector3 position, Vector3 rotation, Vector3 scale)
		{
			BF1942ModelRenderData cur_render_model = (BF1942ModelRenderData)render_models[object_id];
			BF1942ModelData cur_model = (BF1942ModelData)model_data[cur_render_model.model_name];

			CustomVertex.PositionNormalTextured[] buffer_data 
				= (CustomVertex.PositionNormalTextured[])cur_render_model.vertex_buffer.Lock(0, LockFlags.None);
	
			Matrix rotation_matrix = GenerateRotationalMatrix(rotation);

			// Game X runs reversed, game Z becomes editor Y, and game Y becomes the editor height.
			// Example: with worldsize 1024, width 256 and scale_factor 1, X 256 gives
			// ((1024-256)/1024)*256 = 192.
			Vector3 new_position = new Vector3( (((worldsize - position.X) / worldsize) * width)*scale_factor,
				( (position.Z / worldsize) * height)*scale_factor,
				(position.Y*zdelta_factor));

			// Stored for the distance and angle culling in the render methods.
			cur_render_model.position = new_position;

			Vector3 vertex, normal;
			for (int i = 0; i < cur_model.total_verts; i++)
			{
				vertex = cur_model.vertices[i];
				// Scale components are crossed (Z onto X, X onto Z) to match the order in which
				// ReadModelFile stored the mesh components.
				vertex.X = vertex.X*scale.Z;
				vertex.Y = vertex.Y*scale.Y;
				vertex.Z = vertex.Z*scale.X;
				vertex.TransformCoordinate(rotation_matrix);
				vertex = vertex+new_position;
				buffer_data[i].SetPosition(vertex);

				// Normals get the same non-uniform scale and are renormalized before rotation; no
				// translation is added to them.
				normal = cur_model.normals[i];
				normal.X = normal.X*scale.Z;
				normal.Y = normal.Y*scale.Y;
				normal.Z = normal.Z*scale.X;
				normal.Normalize();
				normal.TransformCoordinate(rotation_matrix);
				buffer_data[i].SetNormal(normal);

				// Texture coordinates are stored as two floats per vertex, U then V.
				buffer_data[i].Tu = cur_model.texture_coordinates[i*2];
				buffer_data[i].Tv = cur_model.texture_coordinates[i*2 + 1];
			}

			cur_render_model.vertex_buffer.Unlock();
			cur_render_model.ready_to_render = true;
		}

		/// <summary>
		/// camera_angle is in degrees around the vertical axis. Draws every segment except
		/// texturefade ones, with per-segment culling, texturing and blending, plus a wireframe
		/// overlay when wires_on_top is set and the device is in solid fill.
		/// </summary>
		public void Render(Vector3 camera_position, float camera_angle, float clipping_range, bool textured, bool wires_on_top)
		{
			camera_angle *= (float)(Math.PI/180);
			// Captured once before any drawing so the wireframe overlay can restore it after each
			// segment.
			FillMode fill_mode = rendering_device.RenderState.FillMode;

			Vector3 vector_object;
			// The camera direction lies in the horizontal plane with Z 0, while the object vector
			// keeps its height difference, so an object above or below the camera shows a wider
			// angle.
			Vector3 camera_vector = new Vector3((float)Math.Cos(camera_angle), (float)Math.Sin(camera_angle), 0);
			camera_vector.Normalize();
			double length;
			double angle;

			foreach (BF1942ModelRenderData render_data in render_models)
			{
				vector_object = new Vector3(render_data.position.X - camera_position.X,
					render_data.position.Y - camera_position.Y,
					render_data.position.Z - camera_position.Z);

				length = Math.Abs(vector_object.Length());
				vector_object.Normalize();

				// This is the angle in degrees, 0..180, between the view direction and the object
				// direction. Example: camera_angle 0 gives (1,0,0). An object straight to the side
				// gives 90 and is drawn; one directly behind gives 180 and is drawn only within
				// 40*scale_factor.
				angle = Math.Abs(Math.Acos(Vector3.Dot(camera_vector, vector_object))) * 180/Math.PI;

				// Objects at or beyond clipping_range times scale_factor are skipped. Within that
				// range, an object is drawn if it lies within 95 degrees of the view direction, or
				// if it is closer than 40 times scale_factor in any direction.
				if (length < clipping_range * scale_factor)
				{
					if(angle<95 || length < 40 * scale_factor)
					{
						// Stream, format and indices are bound once per instance; every segment
						// then draws from the same buffers using its own index range.
						rendering_device.SetStreamSource(0, render_data.vertex_buffer, 0, VertexInformation.GetFormatSize(CustomVertex.PositionNormalTextured.Format));
						rendering_device.VertexFormat = CustomVertex.PositionNormalTextured.Format;
						rendering_device.Indices = render_data.index_buffer;

						BF1942ModelData cur_model = (BF1942ModelData)model_data[render_data.model_name];

						foreach(BF1942ModelSegment cur_segment in cur_model.segments)
						{
							if(cur_segment.texturefade==false)
							{
								// XX: Disable backface culling when rendering trees with transparent textures, causes
								//			grass blades to render poorly when occluding another tree
								if(cur_segment.twosided == true)
								{
									rendering_device.RenderState.CullMode = Cull.None;
								}
								else
								{
									rendering_device.RenderState.CullMode = Cull.CounterClockwise;
								}

								if (textured)
								{
									// Texture colour is multiplied by the diffuse colour, and
									// alpha is multiplied too, so the texture's alpha reaches the
									// blend stage.
									rendering_device.SamplerState[0].MinFilter = TextureFilter.Linear;
									rendering_device.SamplerState[0].MagFilter = TextureFilter.Linear;
									rendering_device.SamplerState[0].MipFilter = TextureFilter.Linear;
									rendering_device.TextureState[0].TextureCoordinateIndex = 0;
									rendering_device.TextureState[0].ColorOperation = TextureOperation.Modulate;
									rendering_device.TextureState[0].ColorArgument1 = TextureArgument.TextureColor;
									rendering_device.TextureState[0].ColorArgument2 = TextureArgument.Diffuse;
									rendering_device.TextureState[0].AlphaOperation = TextureOperation.Modulate;
									rendering_device.SetTexture(0, texture_manager[cur_segment.texture_name]);

									if (cur_segment.transparent)
									{
										rendering_device.RenderState.AlphaBlendEnable = true;
										rendering_device.RenderState.SourceBlend = Blend.SourceAlpha;
										rendering_device.RenderState.DestinationBlend = Blend.InvSourceAlpha;
									}
								}

								// Draws face_count triangles starting at the segment's
								// index_offset. The vertex range covers the whole model because
								// the indices address the combined buffer.
								rendering_device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, 
									cur_model.total_verts, cur_segment.index_offset, cur_segment.face_count);

								// Redraws the same triangles as wireframe with lighting on, then
								// turns lighting off and restores the captured fill mode. Skipped
								// when the device is already in wireframe.
								if (wires_on_top && fill_mode == FillMode.Solid)
								{
									rendering_device.RenderState.Lighting = true;
									rendering_device.RenderState.FillMode = FillMode.WireFrame;

									rendering_device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, 
										cur_model.total_verts, cur_segment.index_offset, cur_segment.face_count);

									rendering_device.RenderState.Lighting = false;
									rendering_device.RenderState.FillMode = fill_mode;
								}

								// Blending is switched off under the same condition that switched
								// it on, so it does not carry over to the next opaque segment.
								if (textured && cur_segment.transparent)
									rendering_device.RenderState.AlphaBlendEnable = false;
							}
						}
					}
				}
			}
		}
		/// <summary>
		/// Draws only opaque, one-sided, non-fading segments, with back-face culling and no
		/// blending, using the same distance and angle test as Render. Together with
		/// RenderTransparent it covers exactly the segments Render draws, split by whether they
		/// need blending or no culling.
		/// </summary>
		public void RenderSolid(Vector3 camera_position, float camera_angle, float clipping_range)
		{
			camera_angle *= (float)(Math.PI/180);

			Vector3 vector_object;
			Vector3 camera_vector = new Vector3((float)Math.Cos(camera_angle), (float)Math.Sin(camera_angle), 0);
			camera_vector.Normalize();
			double length;
			double angle;
			foreach (BF1942ModelRenderData render_data in render_models)
			{
				vector_object = new Vector3(render_data.position.X - camera_position.X,
					render_data.position.Y - camera_position.Y,
					render_data.position.Z - camera_position.Z);

				length = Math.Abs(vector_object.Length());
				vector_object.Normalize();

				angle = Math.Abs(Math.Acos(Vector3.Dot(camera_vector, vector_object)))*180/Math.PI;

				if (length < clipping_range * scale_factor)
				{
					if(angle<95 || length < 40 * scale_factor)
					{
						rendering_device.SetStreamSource(0, render_data.vertex_buffer, 0, VertexInformation.GetFormatSize(CustomVertex.PositionNormalTextured.Format));
						rendering_device.VertexFormat = CustomVertex.PositionNormalTextured.Format;
						rendering_device.Indices = render_data.index_buffer;

						BF1942ModelData cur_model = (BF1942ModelData)model_data[render_data.model_name];

						foreach(BF1942ModelSegment cur_segment in cur_model.segments)
						{
							if (cur_segment.texturefade==false && cur_segment.transparent==false && cur_segment.twosided==false)
							{
								rendering_device.RenderState.CullMode = Cull.CounterClockwise;

								rendering_device.SamplerState[0].MinFilter = TextureFilter.Linear;
								rendering_device.SamplerState[0].MagFilter = TextureFilter.Linear;
								rendering_device.SamplerState[0].MipFilter = TextureFilter.Linear;
								rendering_device.TextureState[0].TextureCoordinateIndex = 0;
								rendering_device.TextureState[0].ColorOperation = TextureOperation.Modulate;
								rendering_device.TextureState[0].ColorArgument1 = TextureArgument.TextureColor;
								rendering_device.TextureState[0].ColorArgument2 = TextureArgument.Diffuse;
								rendering_device.SetTexture(0, texture_manager[cur_segment.texture_name]);

								rendering_device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, 
									cur_model.total_verts, cur_segment.index_offset, cur_segment.face_count);
							}
						}
					}
				}
			}
		}
		/// <summary>
		/// Draws segments flagged transparent or twosided, always with alpha blending; culling is
		/// turned off for two-sided ones. Uses the same distance and angle test as Render.
		/// </summary>
		public void RenderTransparent(Vector3 camera_position, float camera_angle, float clipping_range)
		{
			camera_angle *= (float)(Math.PI/180);

			Vector3 vector_object;
			Vector3 camera_vector = new Vector3((float)Math.Cos(camera_angle), (float)Math.Sin(camera_angle), 0);
			camera_vector.Normalize();
			double length;
			double angle;
			foreach (BF1942ModelRenderData render_data in render_models)
			{
				vector_object = new Vector3(render_data.position.X - camera_position.X,
					render_data.position.Y - camera_position.Y,
					render_data.position.Z - camera_position.Z);

				length = Math.Abs(vector_object.Length());
				vector_object.Normalize();

				angle = Math.Abs(Math.Acos(Vector3.Dot(camera_vector, vector_object)))*180/Math.PI;

				if (length < clipping_range * scale_factor)
				{
					if(angle<95 || length < 40 * scale_factor)
					{
						rendering_device.SetStreamSource(0, render_data.vertex_buffer, 0, VertexInformation.GetFormatSize(CustomVertex.PositionNormalTextured.Format));
						rendering_device.VertexFormat = CustomVertex.PositionNormalTextured.Format;
						rendering_device.Indices = render_data.index_buffer;

						BF1942ModelData cur_model = (BF1942ModelData)model_data[render_data.model_name];

						foreach(BF1942ModelSegment cur_segment in cur_model.segments)
						{
							if(cur_segment.texturefade==false)
							{
								if (cur_segment.transparent || cur_segment.twosided)
								{
									if(cur_segment.twosided == true)
									{
										rendering_device.RenderState.CullMode = Cull.None;
									}
									else
									{
										rendering_device.RenderState.CullMode = Cull.CounterClockwise;
									}

									rendering_device.SamplerState[0].MinFilter = TextureFilter.Linear;
									rendering_device.SamplerState[0].MagFilter = TextureFilter.Linear;
									rendering_device.SamplerState[0].MipFilter = TextureFilter.Linear;
									rendering_device.TextureState[0].TextureCoordinateIndex = 0;
									rendering_device.TextureState[0].ColorOperation = TextureOperation.Modulate;
									rendering_device.TextureState[0].ColorArgument1 = TextureArgument.TextureColor;
									rendering_device.TextureState[0].ColorArgument2 = TextureArgument.Diffuse;
									rendering_device.TextureState[0].AlphaOperation = TextureOperation.Modulate;

									rendering_device.SetTexture(0, texture_manager[cur_segment.texture_name]);

									rendering_device.RenderState.AlphaBlendEnable = true;
									rendering_device.RenderState.SourceBlend = Blend.SourceAlpha;
									rendering_device.RenderState.DestinationBlend = Blend.InvSourceAlpha;

									rendering_device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, 
										cur_model.total_verts, cur_segment.index_offset, cur_segment.face_count);

									// Reset after each draw so blending is not left on for later
									// draws.
									rendering_device.RenderState.AlphaBlendEnable = false;
								}
							}
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Returns true if the model is cached or can be loaded now. A failed load is not
		/// remembered, so every call for that name reads the files again.
		/// </summary>
		public bool Contains(string model_name)
		{
			if (model_data.Contains(model_name) || LoadModelFile( model_name))
				return true;
			else
				return false;
		}

		/// <summary>
		/// Caches the model only when both the .sm mesh and the .rs resource file read
		/// successfully. Returns false for a name that is already cached, which Contains avoids by
		/// checking the cache first.
		/// </summary>
		private bool LoadModelFile(string model_name)
		{
			string filename = model_directory + "\\" + model_name + ".sm";

			BF1942ModelData new_model_data = new BF1942ModelData();

			if (!model_data.Contains(model_name) && ReadModelFile(filename, new_model_data, scale_factor, zdelta_factor, worldsize, width, height))
			{
				if (!LoadResourceFile(ref new_model_data, model_name))
				{
					return false;
				}

				model_data.Add(model_name, new_model_data);
			}
			else
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Reads a mesh file into new_model_data, scaled into editor space. Answers false when the
		/// file is missing or malformed; the .rs resource step is left to the caller.
		/// </summary>
		internal static bool ReadModelFile(string filename, BF1942ModelData new_model_data, float scale_factor, float zdelta_factor, int worldsize, int width, int height)
		{
			FileStream filestream;
			BinaryReader reader;

			if (File.Exists(filename))
			{
				filestream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read);
				reader = new BinaryReader(filestream);

				try
				{
					// The header is read as a 4-byte version and 4 skipped bytes. Versions up to
					// 10 skip 24 more bytes, and version 10 exactly skips one byte beyond that.
					ulong version = reader.ReadUInt32();

					reader.BaseStream.Seek(4, SeekOrigin.Current);

					if (version <= 10)
					{
						reader.BaseStream.Seek(24, SeekOrigin.Current);
					}
					if (version == 10)
					{
						reader.BaseStream.Seek(1, SeekOrigin.Current);
					}

					// A list of length-prefixed strings that is skipped. Fits checks each count
					// against the bytes left before seeking past it.
					uint total_paths = reader.ReadUInt32();
					if (!Fits(reader, total_paths, 4))
					{
						return false;
					}
					for (int i = 0; i < total_paths; i++)
					{
						uint path_length = reader.ReadUInt32();
						if (!Fits(reader, path_length, 1))
						{
							return false;
						}
						reader.BaseStream.Seek(path_length, SeekOrigin.Current);
					}

					// One more 4-byte field is read and discarded before the segment table.
					reader.ReadUInt32();

					// The loop body runs once and resets the running totals before reading
					// segments.
					for (int i = 0; i < 1; i++)
					{
						new_model_data.total_verts = 0;
						new_model_data.total_indices = 0;

						uint segment_count = reader.ReadUInt32();
						// 40 bytes is the smallest segment header: a 4-byte name length, 16
						// skipped bytes, four 4-byte fields and 4 trailing skipped bytes.
						if (!Fits(reader, segment_count, 40))
						{
							return false;
						}
						int total_segments = (int)segment_count;

						long vertex_total = 0;
						long index_total = 0;
						long data_size = 0;

						for (int j = 0; j < total_segments; j++)
						{
							BF1942ModelSegment new_model_segment = new BF1942ModelSegment();
						
							uint name_length = reader.ReadUInt32();
							if (!Fits(reader, name_length, 1))
							{
								return false;
							}

							byte[] name_bytes = reader.ReadBytes((int)name_length);

							new_model_segment.name = System.Text.Encoding.ASCII.GetString(name_bytes);

							reader.BaseStream.Seek(16, SeekOrigin.Current);

							new_model_segment.type_id = (int)reader.ReadUInt32();
							new_model_segment.byte_size = (int)reader.ReadUInt32();
							uint vertex_count = reader.ReadUInt32();
							uint index_count = reader.ReadUInt32();
							new_model_segment.vertex_count = (int)vertex_count;
							new_model_segment.index_count = (int)index_count;

							vertex_total += vertex_count;
							index_total += index_count;
							// The vertex stride is 40 when byte_size says so (32 bytes of data
							// plus 8 skipped), otherwise 32: three position floats, three normal
							// floats and two texture floats. Each index takes 2 bytes.
							data_size += (long)vertex_count * (new_model_segment.byte_size == 40 ? 40 : 32) + (long)index_count * 2;
							new_model_segment.face_count = new_model_segment.index_count/3;
							// Segments are laid end to end in the shared arrays. Example: segments
							// with 300 and 120 indices get index_offset 0 and 300, and
							// total_indices ends at 420.
							new_model_segment.index_offset = new_model_data.total_indices;

							new_model_data.total_verts = new_model_data.total_verts + new_model_segment.vertex_count;
							new_model_data.total_indices = new_model_data.total_indices + new_model_segment.index_count;

							reader.BaseStream.Seek(4, SeekOrigin.Current);

							new_model_data.segments.Add(new_model_segment);
						}

						// vertex_total is held below half of int.MaxValue because
						// texture_coordinates needs two entries per vertex, and data_size must fit
						// in the bytes left.
						if (vertex_total > int.MaxValue / 2 || index_total > int.MaxValue || !Fits(reader, data_size, 1))
						{
							return false;
						}

						new_model_data.vertices = new Vector3[new_model_data.total_verts];
						new_model_data.normals = new Vector3[new_model_data.total_verts];
						new_model_data.texture_coordinates = new float[new_model_data.total_verts*2];
						new_model_data.indices = new ushort[new_model_data.total_indices];
						
						Vector3 temp;

						int current_vertex = 0;
						int current_index = 0;

						for (int j = 0; j < total_segments; j++)
						{
							BF1942ModelSegment cur_segment = (BF1942ModelSegment)new_model_data.segments[j];
							// Uses integer division: worldsize 2048 and width 512 give 2048/512/2
							// = 2.
							int half_cell_size = worldsize / width / 2;
							int first_vertex = current_vertex;

							for (int k = 0; k < cur_segment.vertex_count; k++)
							{
								// read vertex values (Y then Z then X?)
								temp.Y = reader.ReadSingle();
								// The first float is scaled by height and the third by width, the
								// same worldsize-to-heightmap mapping used for instance positions.
								// Heights go through zdelta_factor twice and are divided once by
								// half_cell_size.
								temp.Y = temp.Y/worldsize*height*scale_factor;
								temp.Z = reader.ReadSingle();
								temp.Z = (temp.Z*zdelta_factor/half_cell_size)*zdelta_factor;
								temp.X = reader.ReadSingle();
								temp.X = temp.X/worldsize*width*scale_factor;

								new_model_data.vertices[current_vertex] = temp;

								// read normal values
								temp.Y = reader.ReadSingle();
								temp.Z = reader.ReadSingle();
								temp.X = reader.ReadSingle();

								new_model_data.normals[current_vertex] = temp;

								// read texture coordinates
								new_model_data.texture_coordinates[current_vertex*2] = reader.ReadSingle();
								new_model_data.texture_coordinates[current_vertex*2 + 1] = reader.ReadSingle();

								// if padded
								if(cur_segment.byte_size==40)
								{
									// Vertices in byte_size 40 segments carry 8 extra bytes, which
									// are skipped.
									reader.BaseStream.Seek(8, SeekOrigin.Current);
								}

								current_vertex++;
							}

							for (int k = 0; k < cur_segment.index_count; k++)
							{
								// File indices are relative to their segment; adding first_vertex
								// makes them address the combined buffer. Example: a second
								// segment starting at vertex 100 with file index 7 stores 107. A
								// result past total_verts or above 65535 rejects the file, since
								// the index buffer is 16-bit.
								int vertex_index = first_vertex + reader.ReadUInt16();
								if (vertex_index >= new_model_data.total_verts || vertex_index > ushort.MaxValue)
								{
									return false;
								}
								new_model_data.indices[current_index++] = (ushort)vertex_index;
							}
						}
					}
				}
				finally
				{
					// Runs on every exit, including the early false returns and read exceptions;
					// those exceptions still propagate to the caller.
					reader.Close();
					filestream.Close();
				}
			}
			else
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Reports whether count items of item_size bytes fit in the unread part of the stream.
		/// Dividing instead of multiplying avoids overflow. Example: with 100 bytes left and 30
		/// four-byte items, 100/4 = 25, so the result is false.
		/// </summary>
		private static bool Fits(BinaryReader reader, long count, long item_size)
		{
			long remaining = reader.BaseStream.Length - reader.BaseStream.Position;
			return count >= 0 && remaining >= 0 && count <= remaining / item_size;
		}

		/// <summary>
		/// Parses the .rs text: a subshader line selects a segment by its quoted name, and the
		/// texture, transparent, texturefade and twosided lines that follow set that segment's
		/// fields. Returns false only when the file is missing.
		/// </summary>
		private bool LoadResourceFile(ref BF1942ModelData new_model_data, string model_name)
		{
			string filename = model_directory + "/" + model_name + ".rs";

			if (File.Exists(filename))
			{
				StreamReader file = new StreamReader(filename);
				try
				{
					string line;
					string token;
					int current_segment = -1;

					while ((line = file.ReadLine()) != null)
					{
						// Only lines whose first space comes after column 0 are parsed. Lines that
						// start with a space, or contain none, are skipped before trimming.
						if (line.IndexOf(' ') > 0 && line.Length > 0)
						{
							line = line.Trim();
							// Pairs of spaces are collapsed once before the line is split on
							// single spaces.
							line = line.Replace("  ", " ");
							string[] line_parts = line.Split(' ');

							if (line_parts[0].ToLower() == "subshader")
							{
								// Drops the first and last characters, the quotes around the name.
								// Matching is case-insensitive. If no segment matches,
								// current_segment stays -1 and the property lines that follow are
								// ignored.
								token = line_parts[1].Substring(1, line_parts[1].Length-2);
								current_segment = -1;
								for (int i = 0; i < new_model_data.segments.Count; i++)
								{
									BF1942ModelSegment cur_segment = (BF1942ModelSegment)new_model_data.segments[i];
									if (cur_segment.name.ToLower() == token.ToLower())
										current_segment = i;
								}
							}
							else if (line_parts[0].ToLower() == "texture")
							{
								if (current_segment > -1)
								{
									string texture = "";
									for (int i = 1; i < line_parts.Length; i++)
										texture = texture + " " + line_parts[i];
									texture = texture.Substring(2, texture.Length-4) + ".dds";
									texture_manager.LoadTexture(texture);

									BF1942ModelSegment cur_segment = (BF1942ModelSegment)new_model_data.segments[current_segment];
									cur_segment.texture_name = texture;
									new_model_data.segments[current_segment] = cur_segment;
								}
							}
							else if (line_parts[0].ToLower() == "transparent")
							{
								// A flag is set only when its value is exactly true followed by a
								// semicolon, in any letter case; anything else leaves the default
								// false.
								if (line_parts[1].ToLower() == "true;" && current_segment > -1)
								{
									BF1942ModelSegment cur_segment = (BF1942ModelSegment)new_model_data.segments[current_segment];
									cur_segment.transparent = true;
									new_model_data.segments[current_segment] = cur_segment;
								}
							}
							else if (line_parts[0].ToLower() == "texturefade")
							{
								if (line_parts[1].ToLower() == "true;" && current_segment > -1)
								{
									BF1942ModelSegment cur_segment = (BF1942ModelSegment)new_model_data.segments[current_segment];
									cur_segment.texturefade = true;
									new_model_data.segments[current_segment] = cur_segment;
								}
							}
							else if (line_parts[0].ToLower() == "twosided")
							{
								if (line_parts[1].ToLower() == "true;" && current_segment > -1)
								{
									BF1942ModelSegment cur_segment = (BF1942ModelSegment)new_model_data.segments[current_segment];
									cur_segment.twosided = true;
									new_model_data.segments[current_segment] = cur_segment;
								}
							}
						}
					}
				}
				finally
				{
					file.Close();
				}
			}
			else
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Angles are in degrees: rotation.Z becomes the pitch, rotation.Y the yaw, and rotation.X
		/// plus 90 the roll. The three quaternions are multiplied in that order before conversion
		/// to a matrix.
		/// </summary>
		private Matrix GenerateRotationalMatrix(Vector3 rotation)
		{
			Quaternion rot_x = Quaternion.RotationYawPitchRoll(0, (float)(rotation.Z * Math.PI/180), 0);
			Quaternion rot_y = Quaternion.RotationYawPitchRoll((float)(rotation.Y * Math.PI/180), 0, 0);
			Quaternion rot_z = Quaternion.RotationYawPitchRoll(0, 0, (float)((rotation.X+90) * Math.PI/180));
			Quaternion rotation_quaternion = rot_x*rot_y*rot_z;
			return Matrix.RotationQuaternion(rotation_quaternion);
		}
	}

	/// <summary>
	/// One placed instance: the cache key of its model, its editor-space position used for culling,
	/// and its own Direct3D buffers.
	/// </summary>
	public class BF1942ModelRenderData
	{
		public string model_name;
		public Microsoft.DirectX.Vector3 position;
		public VertexBuffer vertex_buffer = null;
		public IndexBuffer index_buffer = null;
		public bool ready_to_render = false;
		public BF1942ModelRenderData()
		{
		}
	}

	/// <summary>
	/// A parsed mesh with every segment's data concatenated. It holds two texture floats per
	/// vertex, and its indices are already offset to address the combined vertex arrays.
	/// </summary>
	public class BF1942ModelData
	{
		public Vector3[] vertices;
		public Vector3[] normals;
		public float[] texture_coordinates;
		public ushort[] indices;

		public int total_verts;
		public int total_indices;

		public ArrayList segments = new ArrayList();
		public BF1942ModelData()
		{
		}
	}

	/// <summary>
	/// One mesh part, with its own index range and the material flags read from the .rs file.
	/// </summary>
	public class BF1942ModelSegment
	{
		public string name;
		public string texture_name;

		/// <summary>
		/// Start of this segment in the combined index buffer.
		/// </summary>
		public int index_offset;

		public int type_id;
		public int byte_size;
		public int vertex_count;
		public int index_count;
		public int face_count;

		public bool transparent = false;
		public bool texturefade = false;
		public bool twosided = false;

		public BF1942ModelSegment()
		{
		}
	}
}
