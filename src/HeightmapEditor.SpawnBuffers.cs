/*
 * Builds and refreshes the Direct3D buffers that draw map objects as small boxes over the
 * heightmap. Each of the two update methods locks a vertex buffer and turns each object's world
 * position into heightmap render space. It then rotates eight local box corners by the object's
 * rotation, moves them to that point, and fills one index array for the bottom and sides and
 * another for the textured top. Both arrays are uploaded before the vertex buffer is unlocked. The
 * selector methods free any old selector buffers and allocate new ones sized by the selector count
 * before filling them.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX.DirectInput;


namespace HeightmapEditor
{
    public partial class HeightmapEditor : System.Windows.Forms.Form
    {
        /// <summary>
        /// Rebuilds the yellow soldier boxes from map.spawn_objects, taking
        /// map.num_soldier_objects() as the count. The locked vertex buffer must hold 8 vertices
        /// per object, object_soldier_indices 30 entries and object_soldier_texture_indices 6, or
        /// the writes run past the end. Indices are cast to short, so box 4095 is the last whose
        /// indices fit: 4095*8+7 = 32767, while box 4096 would start at 32768 and wrap.
        /// </summary>
        private void UpdateSoldierObjectsVertexBuffer()
        {
            // Each pass multiplies the counter by 8 to get the box's first vertex, so it must
            // start at zero before the loop.
            num_soldier_boxes = 0;
            // Locking at offset 0 locks the whole buffer. It stays locked until the
            // Unlock at the end of the method.
            CustomVertex.PositionColoredTextured[] verts = (CustomVertex.PositionColoredTextured[])
                object_soldier_vertex_buffer.Lock(0, LockFlags.None);
            // current_vertex walks vertices (8 per box), current_index walks side and bottom
            // indices (30 per box), and current_texture_index walks top-face indices (6 per box).
            int current_vertex=0, current_index=0, current_texture_index=0;
            // The object count is read once, before the loop, so the loop bound stays fixed while
            // the buffers are filled.
            for (int z=0, num_objects=map.num_soldier_objects(); z<num_objects; ++z)
            {
                // Each entry is a Hashtable whose "absolutePosition" and "rotation" values are
                // cast straight to Vector3, so a missing key or a value of another type throws
                // while the vertex buffer is still locked.
                Hashtable soldier_object = map.spawn_objects[z];

                Vector3 position = (Vector3)soldier_object["absolutePosition"];

                Vector3 rotation = (Vector3)soldier_object["rotation"];

                // The same matrix turns all eight corners, so the box spins about its own anchor
                // point before it is moved into place.
                Matrix mat = GenerateRotationalMatrix(rotation);

                // Maps world coordinates to render space: X is mirrored and scaled to the map
                // width, world Z becomes render Y scaled to the height, and world Y (height)
                // becomes render Z. For example, with WorldSize 2048, Width 256 and X 512,
                // (2048-512)/2048*256 = 192, which is then multiplied by scale_factor.
                Vector3 objpos = new Vector3(
                    (float)((map.WorldSize - position.X) / map.WorldSize * map.Width) * scale_factor,
                    (float)(position.Z / map.WorldSize * map.Height) * scale_factor,
                    position.Y * zdelta_factor
                    );

                // Corners 0 to 3 form the base at local z = 0, in the order (-x,-y), (+x,-y),
                // (-x,+y), (+x,+y). The index tables below rely on this order, so reordering
                // corners breaks every face.
                Vector3 vec = new Vector3(-0.1f*scale_factor, -0.1f*scale_factor, 0.0f);
                // The corner is rotated while still centred on the origin and only then offset by
                // objpos. Doing it the other way round would swing the box around the render-space
                // origin.
                vec.TransformCoordinate(mat);
                vec += objpos;
                verts[current_vertex].SetPosition(vec);
                verts[current_vertex++].Color = Color.Yellow.ToArgb();

                vec = new Vector3(0.1f*scale_factor, -0.1f*scale_factor, 0.0f);
                vec.TransformCoordinate(mat);
                vec += objpos;
                verts[current_vertex].SetPosition(vec);
                verts[current_vertex++].Color = Color.Yellow.ToArgb();

                vec = new Vector3(-0.1f*scale_factor, 0.1f*scale_factor, 0.0f);
                vec.TransformCoordinate(mat);
                vec += objpos;
                verts[current_vertex].SetPosition(vec);
                verts[current_vertex++].Color = Color.Yellow.ToArgb();

                vec = new Vector3(0.1f*scale_factor, 0.1f*scale_factor, 0.0f);
                vec.TransformCoordinate(mat);
                vec += objpos;
                verts[current_vertex].SetPosition(vec);
                verts[current_vertex++].Color = Color.Yellow.ToArgb();

                // Corners 4 to 7 repeat the base layout at height 1.5*zdelta_factor, so each top
                // corner sits 4 slots after the base corner below it. The soldier box is
                // 0.2*scale_factor wide on each side and stands on its position.
                vec = new Vector3(-0.1f*scale_factor, -0.1f*scale_factor, 1.5f*zdelta_factor);
                vec.TransformCoordinate(mat);
                vec += objpos;
                verts[current_vertex].SetPosition(vec);
                // Only the top corners get texture coordinates. They map the texture's (0,0) to
                // (1,1) across the top face, which is the only face drawn from the texture index
                // array.
                verts[current_vertex].Tu = 0.0f;
                verts[current_vertex].Tv = 0.0f;
                verts[current_vertex++].Color = Color.Yellow.ToArgb();

                vec = new Vector3(0.1f*scale_factor, -0.1f*scale_factor, 1.5f*zdelta_factor);
                vec.TransformCoordinate(mat);
                vec += objpos;
                verts[current_vertex].SetPosition(vec);
                verts[current_vertex].Tu = 1.0f;
                verts[current_vertex].Tv = 0.0f;
                verts[current_vertex++].Color = Color.Yellow.ToArgb();

                vec = new Vector3(-0.1f*scale_factor, 0.1f*scale_factor, 1.5f*zdelta_factor);
                vec.TransformCoordinate(mat);
                vec += objpos;
                verts[current_vertex].SetPosition(vec);
                verts[current_vertex].Tu = 0.0f;
                verts[current_vertex].Tv = 1.0f;
                verts[current_vertex++].Color = Color.Yellow.ToArgb();

                vec = new Vector3(0.1f*scale_factor, 0.1f*scale_factor, 1.5f*zdelta_factor);
                vec.TransformCoordinate(mat);
                vec += objpos;
                verts[current_vertex].SetPosition(vec);
                verts[current_vertex].Tu = 1.0f;
                verts[current_vertex].Tv = 1.0f;
                verts[current_vertex++].Color = Color.Yellow.ToArgb();

                
                // Texture only the top of the box
                object_soldier_texture_indices[current_texture_index++] = (short)(num_soldier_boxes*8+4);
                // The top is split into triangles (4,5,6) and (6,5,7) along the diagonal from
                // corner 5 to corner 6.
                object_soldier_texture_indices[current_texture_index++] = (short)(num_soldier_boxes*8+5);
                object_soldier_texture_indices[current_texture_index++] = (short)(num_soldier_boxes*8+6);
                object_soldier_texture_indices[current_texture_index++] = (short)(num_soldier_boxes*8+6);
                object_soldier_texture_indices[current_texture_index++] = (short)(num_soldier_boxes*8+5);
                object_soldier_texture_indices[current_texture_index++] = (short)(num_soldier_boxes*8+7);

                // Bottom face. It is listed in the opposite order from the top so that, in
                // box-local axes, every face winds the same way when seen from outside.
                object_soldier_indices[current_index++] = (short)(num_soldier_boxes*8+0);
                object_soldier_indices[current_index++] = (short)(num_soldier_boxes*8+2);
                object_soldier_indices[current_index++] = (short)(num_soldier_boxes*8+1);
                object_soldier_indices[current_index++] = (short)(num_soldier_boxes*8+2);
                object_soldier_indices[current_index++] = (short)(num_soldier_boxes*8+3);
                object_soldier_indices[current_index++] = (short)(num_soldier_boxes*8+1);

                // The +x side uses corners 1, 3, 5 and 7.
                object_soldier_indices[current_index++] = (short)(num_soldier_boxes*8+5);
                object_soldier_indices[current_index++] = (short)(num_soldier_boxes*8+1);
                object_soldier_indices[current_index++] = (short)(num_soldier_boxes*8+7);
                object_soldier_indices[current_index++] = (short)(num_soldier_boxes*8+1);
                object_soldier_indices[current_index++] = (short)(num_soldier_boxes*8+3);
                object_soldier_indices[current_index++] = (short)(num_soldier_boxes*8+7);

                // The -x side uses corners 0, 2, 4 and 6.
                object_soldier_indices[current_index++] = (short)(num_soldier_boxes*8+4);
                object_soldier_indices[current_index++] = (short)(num_soldier_boxes*8+6);
                object_soldier_indices[current_index++] = (short)(num_soldier_boxes*8+0);
                object_soldier_indices[current_index++] = (short)(num_soldier_boxes*8+0);
                object_soldier_indices[current_index++] = (short)(num_soldier_boxes*8+6);
                object_soldier_indices[current_index++] = (short)(num_soldier_boxes*8+2);

                // The -y side uses corners 0, 1, 4 and 5.
                object_soldier_indices[current_index++] = (short)(num_soldier_boxes*8+0);
                object_soldier_indices[current_index++] = (short)(num_soldier_boxes*8+1);
                object_soldier_indices[current_index++] = (short)(num_soldier_boxes*8+4);
                object_soldier_indices[current_index++] = (short)(num_soldier_boxes*8+4);
                object_soldier_indices[current_index++] = (short)(num_soldier_boxes*8+1);
                object_soldier_indices[current_index++] = (short)(num_soldier_boxes*8+5);

                // The +y side uses corners 2, 3, 6 and 7. With the bottom this makes 30 indices,
                // five faces, and the top is left to the texture array.
                object_soldier_indices[current_index++] = (short)(num_soldier_boxes*8+2);
                object_soldier_indices[current_index++] = (short)(num_soldier_boxes*8+6);
                object_soldier_indices[current_index++] = (short)(num_soldier_boxes*8+3);
                object_soldier_indices[current_index++] = (short)(num_soldier_boxes*8+6);
                object_soldier_indices[current_index++] = (short)(num_soldier_boxes*8+7);
                object_soldier_indices[current_index++] = (short)(num_soldier_boxes*8+3);

                // The counter goes up only after all of a box's indices are written, because each
                // entry above uses it as the base vertex of the current box.
                ++num_soldier_boxes;
            }
            // An offset of 0 and no flags upload the whole array, including entries left over
            // from an earlier, larger fill.
            object_soldier_index_buffer.SetData(object_soldier_indices, 0, LockFlags.None);
            // The texture indices are uploaded the same way as the side indices, so stale top-face
            // entries past the current box count also stay in the buffer.
            object_soldier_texture_index_buffer.SetData(object_soldier_texture_indices, 0, LockFlags.None);
            // Unlock is reached only if nothing above throws. A bad cast or an out-of-range write
            // leaves the vertex buffer locked.
            object_soldier_vertex_buffer.Unlock();
        }

        /// <summary>
        /// Does the same work as the soldier update, but for green boxes read from
        /// map.object_objects, with the count taken from map.num_spawn_objects(). It fills the
        /// object_spawn_* buffers and arrays, which must hold the same 8, 30 and 6 entries per
        /// object.
        /// </summary>
        private void UpdateSpawnObjectsVertexBuffer()
        {
            // Must be zero before the loop because each index is computed as num_spawn_boxes*8
            // plus a corner number.
            num_spawn_boxes = 0;
            CustomVertex.PositionColoredTextured[] verts = (CustomVertex.PositionColoredTextured[])
                object_spawn_vertex_buffer.Lock(0, LockFlags.None);
            int current_vertex=0, current_index=0, current_texture_index=0;
            // Every entry z below num_spawn_objects() must exist in map.object_objects, or the
            // indexer fails with the vertex buffer still locked.
            for (int z=0, num_objects=map.num_spawn_objects(); z<num_objects; ++z)
            {
                Hashtable spawn_object = map.object_objects[z];
                
                Vector3 position = (Vector3)spawn_object["absolutePosition"];

                Vector3 rotation = (Vector3)spawn_object["rotation"];

                Matrix mat = GenerateRotationalMatrix(rotation);

                // Uses the same world-to-render mapping as the soldier boxes, so both kinds of box
                // line up on the heightmap.
                Vector3 objpos = new Vector3(
                    (float)((map.WorldSize - position.X) / map.WorldSize * map.Width) * scale_factor,
                    (float)(position.Z / map.WorldSize * map.Height) * scale_factor,
                    position.Y * zdelta_factor
                    );

                // The spawn box is a flat slab, 0.5*scale_factor on each side and 0.2*scale_factor
                // thick. It is centred on its position, with the base at -0.1 and the top at +0.1,
                // unlike the soldier box, which stands on its point.
                Vector3 vec = new Vector3(-0.25f*scale_factor, -0.25f*scale_factor, -0.1f*scale_factor);
                vec.TransformCoordinate(mat);
                vec += objpos;
                verts[current_vertex].SetPosition(vec);
                verts[current_vertex++].Color = Color.Green.ToArgb();

                vec = new Vector3(0.25f*scale_factor, -0.25f*scale_factor, -0.1f*scale_factor);
                vec.TransformCoordinate(mat);
                vec += objpos;
                verts[current_vertex].SetPosition(vec);
                verts[current_vertex++].Color = Color.Green.ToArgb();

                vec = new Vector3(-0.25f*scale_factor, 0.25f*scale_factor, -0.1f*scale_factor);
                vec.TransformCoordinate(mat);
                vec += objpos;
                verts[current_vertex].SetPosition(vec);
                verts[current_vertex++].Color = Color.Green.ToArgb();

                vec = new Vector3(0.25f*scale_factor, 0.25f*scale_factor, -0.1f*scale_factor);
                vec.TransformCoordinate(mat);
                vec += objpos;
                verts[current_vertex].SetPosition(vec);
                verts[current_vertex++].Color = Color.Green.ToArgb();

                // The top corners get UVs (0,0), (1,0), (0,1) and (1,1) in corner order, matching
                // the soldier box so the same texture index pattern applies.
                vec = new Vector3(-0.25f*scale_factor, -0.25f*scale_factor, 0.1f*scale_factor);
                vec.TransformCoordinate(mat);
                vec += objpos;
                verts[current_vertex].SetPosition(vec);
                verts[current_vertex].Tu = 0.0f;
                verts[current_vertex].Tv = 0.0f;
                verts[current_vertex++].Color = Color.Green.ToArgb();

                vec = new Vector3(0.25f*scale_factor, -0.25f*scale_factor, 0.1f*scale_factor);
                vec.TransformCoordinate(mat);
                vec += objpos;
                verts[current_vertex].SetPosition(vec);
                verts[current_vertex].Tu = 1.0f;
                verts[current_vertex].Tv = 0.0f;
                verts[current_vertex++].Color = Color.Green.ToArgb();

                vec = new Vector3(-0.25f*scale_factor, 0.25f*scale_factor, 0.1f*scale_factor);
                vec.TransformCoordinate(mat);
                vec += objpos;
                verts[current_vertex].SetPosition(vec);
                verts[current_vertex].Tu = 0.0f;
                verts[current_vertex].Tv = 1.0f;
                verts[current_vertex++].Color = Color.Green.ToArgb();

                vec = new Vector3(0.25f*scale_factor, 0.25f*scale_factor, 0.1f*scale_factor);
                vec.TransformCoordinate(mat);
                vec += objpos;
                verts[current_vertex].SetPosition(vec);
                verts[current_vertex].Tu = 1.0f;
                verts[current_vertex].Tv = 1.0f;
                verts[current_vertex++].Color = Color.Green.ToArgb();


                
                // Texture only the top of the box
                object_spawn_texture_indices[current_texture_index++] = (short)(num_spawn_boxes*8+4);
                // These are the same two top triangles as the soldier box, offset by 8 vertices
                // per spawn box.
                object_spawn_texture_indices[current_texture_index++] = (short)(num_spawn_boxes*8+5);
                object_spawn_texture_indices[current_texture_index++] = (short)(num_spawn_boxes*8+6);
                object_spawn_texture_indices[current_texture_index++] = (short)(num_spawn_boxes*8+6);
                object_spawn_texture_indices[current_texture_index++] = (short)(num_spawn_boxes*8+5);
                object_spawn_texture_indices[current_texture_index++] = (short)(num_spawn_boxes*8+7);

                // The bottom and four sides use the same 30-index pattern as the soldier box, and
                // they rely on the same corner order written above.
                object_spawn_indices[current_index++] = (short)(num_spawn_boxes*8+0);
                object_spawn_indices[current_index++] = (short)(num_spawn_boxes*8+2);
                object_spawn_indices[current_index++] = (short)(num_spawn_boxes*8+1);
                object_spawn_indices[current_index++] = (short)(num_spawn_boxes*8+2);
                object_spawn_indices[current_index++] = (short)(num_spawn_boxes*8+3);
                object_spawn_indices[current_index++] = (short)(num_spawn_boxes*8+1);

                object_spawn_indices[current_index++] = (short)(num_spawn_boxes*8+5);
                object_spawn_indices[current_index++] = (short)(num_spawn_boxes*8+1);
                object_spawn_indices[current_index++] = (short)(num_spawn_boxes*8+7);
                object_spawn_indices[current_index++] = (short)(num_spawn_boxes*8+1);
                object_spawn_indices[current_index++] = (short)(num_spawn_boxes*8+3);
                object_spawn_indices[current_index++] = (short)(num_spawn_boxes*8+7);

                object_spawn_indices[current_index++] = (short)(num_spawn_boxes*8+4);
                object_spawn_indices[current_index++] = (short)(num_spawn_boxes*8+6);
                object_spawn_indices[current_index++] = (short)(num_spawn_boxes*8+0);
                object_spawn_indices[current_index++] = (short)(num_spawn_boxes*8+0);
                object_spawn_indices[current_index++] = (short)(num_spawn_boxes*8+6);
                object_spawn_indices[current_index++] = (short)(num_spawn_boxes*8+2);

                object_spawn_indices[current_index++] = (short)(num_spawn_boxes*8+0);
                object_spawn_indices[current_index++] = (short)(num_spawn_boxes*8+1);
                object_spawn_indices[current_index++] = (short)(num_spawn_boxes*8+4);
                object_spawn_indices[current_index++] = (short)(num_spawn_boxes*8+4);
                object_spawn_indices[current_index++] = (short)(num_spawn_boxes*8+1);
                object_spawn_indices[current_index++] = (short)(num_spawn_boxes*8+5);

                object_spawn_indices[current_index++] = (short)(num_spawn_boxes*8+2);
                object_spawn_indices[current_index++] = (short)(num_spawn_boxes*8+6);
                object_spawn_indices[current_index++] = (short)(num_spawn_boxes*8+3);
                object_spawn_indices[current_index++] = (short)(num_spawn_boxes*8+6);
                object_spawn_indices[current_index++] = (short)(num_spawn_boxes*8+7);
                object_spawn_indices[current_index++] = (short)(num_spawn_boxes*8+3);

                // The counter advances after the box's indices are written, so box 2 uses vertices
                // 16 to 23.
                ++num_spawn_boxes;
            }
            // The whole index arrays are uploaded, so any entries past num_spawn_boxes*30 are
            // whatever an earlier fill left.
            object_spawn_index_buffer.SetData(object_spawn_indices, 0, LockFlags.None);
            object_spawn_texture_index_buffer.SetData(object_spawn_texture_indices, 0, LockFlags.None);
            // Releases the lock taken at the start. It must come after every vertex write, because
            // the verts array is valid only while the buffer is locked.
            object_spawn_vertex_buffer.Unlock();
        }

        // Creates the geometry for the object selector.
        private void CreateObjectSelectorVertexBuffer()
        {
            // With an empty selector nothing happens, and any existing selector buffers are kept
            // as they are.
            if (object_selector.Count > 0)
            {
                // Old buffers are freed before new ones replace them, because Pool.Default
                // resources are device memory that assigning new objects would not release.
                DestroyObjectSelectorVertexBuffer();

                // For rendering
                {
                    // Eight vertices per selected object, one box each. For example, 3 objects
                    // need 24 vertices.
                    object_selector_vertex_buffer = new VertexBuffer(
                        typeof(CustomVertex.PositionColored),
                        object_selector.Count*8,
                        rendering_device,
                        Usage.WriteOnly,
                        CustomVertex.PositionColored.Format,
                        Pool.Default);

                    // Thirty-six indices per object, six faces of two triangles each, so 3 objects
                    // need 108 indices. Unlike the spawn and soldier buffers, this layout has room
                    // for all six faces in one buffer.
                    object_selector_index_buffer = new IndexBuffer(
                        typeof(short),
                        36*object_selector.Count,
                        rendering_device,
                        Usage.WriteOnly,
                        Pool.Default);

                    // The array is sized to match the index buffer so the later fill can upload it
                    // whole.
                    object_selector_indices = new short[36*object_selector.Count];
                    // Called last, once both buffers and the index array exist for the current
                    // selector count.
                    UpdateObjectSelectorVertexBuffer();
                }
            }
        }

        /// <summary>
        /// Frees both selector buffers. Each one is checked separately, so this works when only one
        /// was created or when it is called again after an earlier call.
        /// </summary>
        private void DestroyObjectSelectorVertexBuffer()
        {
            // For rendering
            if (object_selector_vertex_buffer != null)
            {
                object_selector_vertex_buffer.Dispose();
                // Setting the field to null after Dispose lets a later call skip the buffer and
                // avoid disposing it twice.
                object_selector_vertex_buffer = null;
            }
            // The index buffer is freed on its own null check, independent of the vertex buffer.
            // object_selector_indices is not cleared here.
            if (object_selector_index_buffer != null)
            {
                object_selector_index_buffer.Dispose();
                object_selector_index_buffer = null;
            }
        }
    }
}
