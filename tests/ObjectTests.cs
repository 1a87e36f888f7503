/*
 * Drives the editor through its private handlers to test Objects mode. Each test first opens a
 * temporary map built from the files table and picks an object kind. It then simulates toolbar
 * buttons, menu clicks, mouse presses and dialog answers. Finally it asserts on the map's object
 * lists, the renderer's counters and buffers, or the saved .con files. In the assertions, cell x
 * maps to world x = 2048 - 8x and cell y to world z = 8y, so cell 100x100 lands at 1248/50/800.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Xunit;

namespace HeightmapEditor.Tests
{
	/// <summary>
	/// Map objects edited in Objects mode with the mouse and the objects toolbar. Every object of
	/// the test map stands on cell 128x128 (world 1024/50/1024) except the rock, on cell 134x128.
	/// </summary>
	public class ObjectTests
	{
		/// <summary>
		/// Laid out as path then contents, in pairs, for EditingTests.OpenMap. The conquest and ctf
		/// folders hold the per-game-type files. The jeep and the tank share one position, so a
		/// pick there is ambiguous.
		/// </summary>
		static readonly string[] files =
		{
			"staticobjects.con", "Object.create house\nObject.absolutePosition 1024/50/1024\nObject.rotation 0/90/0\n\nObject.create rock\nObject.absolutePosition 976/50/1024\n",
			"conquest/soldierspawns.con", "Object.create soldierA\nObject.absolutePosition 1024/50/1024\nObject.setTeam 1\n",
			"conquest/objectspawns.con", "Object.create jeep\nObject.absolutePosition 1024/50/1024\n\nObject.create tank\nObject.absolutePosition 1024/50/1024\n",
			"conquest/controlpoints.con", "Object.create cpA\nObject.absolutePosition 1024/50/1024\n",
			"ctf/controlpoints.con", "Object.create cpB\nObject.absolutePosition 1024/50/1024\n",
		};

		/// <summary>
		/// Opens the test map in Objects mode, on the kind whose menu item is given.
		/// </summary>
		static string Open(Editor e, string kind)
		{
			string dir = EditingTests.OpenMap(e, files);
			// Objects mode has to be on before the context menu item chooses which kind the tools
			// act on.
			EditingTests.Toolbar(e, "toolbar_ButtonClick", "toolbar_object_mode");
			e.Click("object_mode_context_" + kind + "_Click");
			return dir;
		}

		/// <summary>
		/// The tool argument is the button name without its objects_toolbar_ prefix, for example
		/// add, clone, position or remove.
		/// </summary>
		static void Tool(Editor e, string tool)
		{
			EditingTests.Toolbar(e, "objects_toolbar_ButtonClick", "objects_toolbar_" + tool);
		}

		static void Click(Editor e, Point at)
		{
			e.Mouse("mouse_down_handler", MouseButtons.Left, at.X, at.Y);
			e.Mouse("mouse_up_handler", MouseButtons.Left, at.X, at.Y);
		}

		/// <summary>
		/// The move and the release both land at the offset point, so the whole dx, dy offset
		/// arrives in a single move event after the press.
		/// </summary>
		static void Drag(Editor e, Point at, int dx, int dy)
		{
			e.Mouse("mouse_down_handler", MouseButtons.Left, at.X, at.Y);
			e.Mouse("mouse_move_handler", MouseButtons.Left, at.X + dx, at.Y + dy);
			e.Mouse("mouse_up_handler", MouseButtons.Left, at.X + dx, at.Y + dy);
		}

		/// <summary>
		/// Answers a SelectObject dialog by choosing the row and pressing Select.
		/// </summary>
		static Action<Form> Choose(int row)
		{
			// The row must exist in the dialog's list, or SetSelected throws. The list field is
			// private, so it is read by reflection.
			return delegate(Form dialog)
			{
				((ListBox)dialog.GetType().GetField("object_listbox", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(dialog)).SetSelected(row, true);
				Editor.Press(DialogResult.OK)(dialog);
			};
		}

		static int[] Selection(Editor e)
		{
			// object_selector holds the selected object indices. ToArray with typeof(int) throws
			// InvalidCastException if any entry is not an int.
			return (int[])((ArrayList)e.Get("object_selector")).ToArray(typeof(int));
		}

		static Vector3 Value(ObjectsFile objects, int id, string key)
		{
			// The cast assumes the stored value is a Vector3, as for absolutePosition or rotation.
			return (Vector3)objects[id][key];
		}

		[Fact]
		public void ShowAndHideEachKind()
		{
			Editor.Run(() =>
			{
				using (Editor e = new Editor())
				{
					Open(e, "static");
					string[] kinds = { "static", "soldiers", "controlpoints", "spawns" };
					string[] buffers = { "object_static_vertex_buffer", "object_soldier_vertex_buffer", "object_control_vertex_buffer", "object_spawn_vertex_buffer" };
					for (int i = 0; i < kinds.Length; i++)
					{
						// The first toggle of the menu item drops the kind's vertex buffer and the
						// second rebuilds it, so each kind ends shown as it started.
						Assert.NotNull(e.Get(buffers[i]));
						e.Click("options_menu_objects_" + kinds[i] + "_Click");
						Assert.Null(e.Get(buffers[i]));
						e.Click("options_menu_objects_" + kinds[i] + "_Click");
						Assert.NotNull(e.Get(buffers[i]));
					}
					// House and rock are both counted as boxes in the first entry.
					Assert.Equal(2, ((int[])e.Get("num_static_boxes"))[0]);
				}
			});
		}

		[Fact]
		public void GameTypeReadsAndSavesThatGameTypesFolder()
		{
			Editor.Run(() =>
			{
				using (Editor e = new Editor())
				{
					string dir = Open(e, "control");
					Assert.Equal("cpA", e.Map.control_objects[0]["ObjectType"]);
					// Switching to ctf reloads the per-game-type files from the ctf folder. The
					// control point becomes cpB, and because ctf has no soldierspawns.con, no
					// soldiers are loaded.
					e.Click("options_menu_objects_gametype_ctf_Click");
					Assert.Equal("cpB", e.Map.control_objects[0]["ObjectType"]);
					Assert.Equal(0, e.Map.num_soldier_objects());
					// Saving writes the ctf files, soldierspawns.con among them even with no
					// soldiers. The test also expects no backup of the conquest controlpoints
					// file.
					e.Click("file_menu_save_Click");
					Assert.True(File.Exists(Path.Combine(dir, "ctf", "soldierspawns.con")));
					Assert.False(File.Exists(Path.Combine(dir, "conquest", "controlpoints.con.bak")));
				}
			});
		}

		[Fact]
		public void SelectorSelectsAddsWithControlAndClearsOnNothing()
		{
			Editor.Run(() =>
			{
				using (Editor e = new Editor())
				{
					Open(e, "static");
					Point house = EditingTests.Aim(e, 128, 128);
					Click(e, house);
					Assert.Equal(new[] { 0 }, Selection(e));
					// With control_pressed set, clicking the rock adds index 1 to the house. Once
					// it is cleared, the next click replaces the selection, and a click on empty
					// cell 60x60 empties it.
					e.Set("control_pressed", true);
					Click(e, EditingTests.Aim(e, 134, 128));
					Assert.Equal(new[] { 0, 1 }, Selection(e));
					e.Set("control_pressed", false);
					Click(e, EditingTests.Aim(e, 134, 128));
					Assert.Equal(new[] { 1 }, Selection(e));
					Click(e, EditingTests.Aim(e, 60, 60));
					Assert.Empty(Selection(e));

					// The other kinds have boxes of their own sizes; the jeep and the tank share a
					// place, so the dialog asks which.
					foreach (string kind in new[] { "soldier", "control" })
					{
						e.Click("object_mode_context_" + kind + "_Click");
						Click(e, EditingTests.Aim(e, 128, 128));
						Assert.Equal(new[] { 0 }, Selection(e));
					}
					e.Click("object_mode_context_spawn_Click");
					// Choose(1) answers the pick dialog with its second row, so the selection
					// becomes index 1. The test expects exactly one entry in seen.
					ArrayList seen = Editor.Answer(Choose(1));
					Click(e, EditingTests.Aim(e, 128, 128));
					Assert.Single(seen);
					Assert.Equal(new[] { 1 }, Selection(e));
				}
			});
		}

		[Fact]
		public void AddPlacesTheChosenTypeOnTheClickedCell()
		{
			Editor.Run(() =>
			{
				using (Editor e = new Editor())
				{
					string dir = Open(e, "soldier");
					// Add asks for a type, and Choose(0) answers with the first row, which yields
					// soldierA.
					Tool(e, "add");
					Editor.Answer(Choose(0));
					Click(e, EditingTests.Aim(e, 100, 100));
					Assert.Equal(2, e.Map.num_soldier_objects());
					Assert.Equal("soldierA", e.Map.spawn_objects[1]["ObjectType"]);
					// Cell 100x100 gives x = 2048 - 800 = 1248 and z = 800, while the height stays
					// 50.
					Assert.Equal(new Vector3(2048 - 100 * 8, 50, 100 * 8), Value(e.Map.spawn_objects, 1, "absolutePosition"));
					Assert.NotNull(e.Get("object_soldier_vertex_buffer"));
					Assert.Equal(2, (int)e.Get("num_soldier_boxes"));

					e.Click("file_menu_save_Click");
					string[] saved = File.ReadAllLines(Path.Combine(dir, "conquest", "soldierspawns.con"));
					Assert.Equal(2, Array.FindAll(saved, line => line == "Object.create soldierA").Length);
					Assert.Contains("Object.absolutePosition 1248/50/800", saved);
					// Undo takes back the added soldier.
					e.Click("edit_menu_undo_Click");
					Assert.Equal(1, e.Map.num_soldier_objects());

					// With no objects of the kind there is no type to choose.
					e.Click("options_menu_objects_gametype_tdm_Click");
					// The map has no tdm files, so no soldier types exist. The dialog is still
					// answered once, and the click must add nothing.
					ArrayList seen = Editor.Answer(Editor.Press(DialogResult.OK));
					Click(e, EditingTests.Aim(e, 100, 100));
					Assert.Single(seen);
					Assert.Equal(0, e.Map.num_soldier_objects());
				}
			});
		}

		[Fact]
		public void CloneCopiesTheFirstPickOntoEachLaterClick()
		{
			Editor.Run(() =>
			{
				using (Editor e = new Editor())
				{
					string dir = Open(e, "static");
					Tool(e, "clone");
					// The first click only picks the house to copy, so the count stays 2 until the
					// later clicks place copies.
					Click(e, EditingTests.Aim(e, 128, 128));
					Assert.Equal(2, e.Map.num_static_objects());
					Click(e, EditingTests.Aim(e, 100, 100));
					Click(e, EditingTests.Aim(e, 110, 100));
					Assert.Equal(4, e.Map.num_static_objects());
					Assert.Equal("house", e.Map.static_objects[2]["ObjectType"]);
					// Copies keep the house's type and its 0/90/0 rotation.
					Assert.Equal(new Vector3(0, 90, 0), Value(e.Map.static_objects, 2, "rotation"));
					// Cell 110x100 gives x = 2048 - 880 = 1168 and z = 800.
					Assert.Equal(new Vector3(2048 - 110 * 8, 50, 800), Value(e.Map.static_objects, 3, "absolutePosition"));
					Assert.Equal(4, ((int[])e.Get("num_static_boxes"))[0]);

					// Undo drops only the last copy, at 1168/50/800, so the saved file keeps the
					// copy at 1248/50/800 and lacks the other.
					e.Click("edit_menu_undo_Click");
					Assert.Equal(3, e.Map.num_static_objects());
					e.Click("file_menu_save_Click");
					string saved = File.ReadAllText(Path.Combine(dir, "staticobjects.con"));
					Assert.Contains("Object.absolutePosition 1248/50/800", saved);
					Assert.DoesNotContain("Object.absolutePosition 1168/50/800", saved);
				}
			});
		}

		[Fact]
		public void RemoveAsksThenRemovesTheSelection()
		{
			Editor.Run(() =>
			{
				using (Editor e = new Editor())
				{
					string dir = Open(e, "static");
					Click(e, EditingTests.Aim(e, 134, 128));
					// Answering No leaves both objects. The second press is answered Yes and
					// removes the selected rock.
					Editor.Answer(Editor.Press(DialogResult.No));
					Tool(e, "remove");
					Assert.Equal(2, e.Map.num_static_objects());
					ArrayList seen = Editor.Answer(Editor.Press(DialogResult.Yes));
					Tool(e, "remove");
					Assert.Single(seen);
					Assert.Equal(1, e.Map.num_static_objects());
					e.Click("file_menu_save_Click");
					Assert.DoesNotContain("rock", File.ReadAllText(Path.Combine(dir, "staticobjects.con")));
				}
			});
		}

		[Fact]
		public void PositionDragMovesTheSelectionOfEachKind()
		{
			Editor.Run(() =>
			{
				using (Editor e = new Editor())
				{
					// Kinds hidden before the map is opened are picked and moved all the same.
					e.Click("options_menu_objects_static_Click");
					e.Click("options_menu_objects_soldiers_Click");
					e.Click("options_menu_objects_spawns_Click");
					e.Click("options_menu_objects_controlpoints_Click");
					string dir = Open(e, "static");
					string[] kinds = { "static", "spawn", "soldier", "control" };
					foreach (string kind in kinds)
					{
						e.Click("object_mode_context_" + kind + "_Click");
						Tool(e, "selector");
						Point at = EditingTests.Aim(e, 128, 128);
						// Only the spawn kind has two objects on cell 128x128, so only there is a
						// dialog answered. Row 0 keeps index 0 selected.
						if (kind == "spawn") Editor.Answer(Choose(0));
						Click(e, at);
						Tool(e, "position");
						// Across the window moves along the heading (world z here), with Control
						// held down the window lowers.
						e.Set("control_pressed", false);
						// The 16 pixels across move z from 1024 to 1026, and the 64 pixels down
						// with Control move y from 50 to 49, giving 1024/49/1026 for every kind.
						Drag(e, at, 16, 0);
						e.Set("control_pressed", true);
						Drag(e, at, 0, 64);
						e.Set("control_pressed", false);
					}
					Assert.Equal(new Vector3(1024, 49, 1026), Value(e.Map.static_objects, 0, "absolutePosition"));
					Assert.Equal(new Vector3(1024, 49, 1026), Value(e.Map.object_objects, 0, "absolutePosition"));
					Assert.Equal(new Vector3(1024, 49, 1026), Value(e.Map.spawn_objects, 0, "absolutePosition"));
					Assert.Equal(new Vector3(1024, 49, 1026), Value(e.Map.control_objects, 0, "absolutePosition"));

					e.Click("file_menu_save_Click");
					// Each kind is saved to its own file, so each file must carry the moved
					// position.
					foreach (string file in new[] { "staticobjects.con", "conquest/objectspawns.con", "conquest/soldierspawns.con", "conquest/controlpoints.con" })
					{
						Assert.Contains("Object.absolutePosition 1024/49/1026", File.ReadAllText(Path.Combine(dir, file)));
					}
				}
			});
		}

		[Fact]
		public void RotationDragTurnsTheSelection()
		{
			Editor.Run(() =>
			{
				using (Editor e = new Editor())
				{
					string dir = Open(e, "static");
					Point at = EditingTests.Aim(e, 128, 128);
					Click(e, at);
					Tool(e, "rotation");
					// A 40 pixel drag across turns the first rotation component from 0 to 10 and
					// leaves 90/0 as they were.
					Drag(e, at, 40, 0);
					e.Click("file_menu_save_Click");
					Assert.Contains("Object.rotation 10/90/0", File.ReadAllText(Path.Combine(dir, "staticobjects.con")));
				}
			});
		}

		[Fact]
		public void ScaleDragScalesTheSelection()
		{
			Editor.Run(() =>
			{
				using (Editor e = new Editor())
				{
					string dir = Open(e, "static");
					Point at = EditingTests.Aim(e, 128, 128);
					Click(e, at);
					Tool(e, "scale");
					// A 128 pixel drag across doubles the first scale component, giving 2/1/1.
					Drag(e, at, 128, 0);
					e.Click("file_menu_save_Click");
					Assert.Contains("Object.geometry.scale 2/1/1", File.ReadAllText(Path.Combine(dir, "staticobjects.con")));
				}
			});
		}

		[Fact]
		public void ManualSetsTheHeightOfTheClickedObject()
		{
			Editor.Run(() =>
			{
				using (Editor e = new Editor())
				{
					string dir = Open(e, "control");
					Tool(e, "manual");
					// The height dialog is answered with 60 before the click that opens it. Only y
					// changes, and x and z stay at 1024.
					Editor.Answer(Editor.Type("height_textbox", "60"));
					Click(e, EditingTests.Aim(e, 128, 128));
					Assert.Equal(new Vector3(1024, 60, 1024), Value(e.Map.control_objects, 0, "absolutePosition"));
					e.Click("file_menu_save_Click");
					Assert.Contains("Object.absolutePosition 1024/60/1024", File.ReadAllText(Path.Combine(dir, "conquest", "controlpoints.con")));
					// Undo puts the height back to 50.
					e.Click("edit_menu_undo_Click");
					Assert.Equal(new Vector3(1024, 50, 1024), Value(e.Map.control_objects, 0, "absolutePosition"));

					// Of two objects on the ray, the one nearer the camera: the rock, seen from the
					// cell past it and just above it, looking back along the row at the house.
					e.Click("object_mode_context_static_Click");
					e.Set("viewport_horizontal", 180f);
					e.Set("viewport_vertical", (float)(-Math.Atan(0.025) * 180 / Math.PI));
					e.Call("SetCamera", 140 * 8f, 128 * 8f, 51 * 2f);
					// The new view is drawn before the pick so the click sees it.
					e.Call("Render");
					Editor.Answer(Editor.Type("height_textbox", "60"));
					// The centre of the client area lies straight ahead of the camera. The rock,
					// index 1, gets height 60 while the house keeps 50.
					Click(e, new Point(e.Form.ClientSize.Width / 2, e.Form.ClientSize.Height / 2));
					Assert.Equal(new Vector3(976, 60, 1024), Value(e.Map.static_objects, 1, "absolutePosition"));
					Assert.Equal(new Vector3(1024, 50, 1024), Value(e.Map.static_objects, 0, "absolutePosition"));
				}
			});
		}

		[Fact]
		public void InfoListsTheSelection()
		{
			Editor.Run(() =>
			{
				using (Editor e = new Editor())
				{
					Open(e, "static");
					Click(e, EditingTests.Aim(e, 128, 128));
					e.Set("control_pressed", true);
					Click(e, EditingTests.Aim(e, 134, 128));
					Tool(e, "info");
					string info = (string)e.Get("osd_object_info");
					// Lines are joined with CR LF. Each selected object lists its type and
					// position, and the house also lists its rotation.
					Assert.Contains("house\r\nPosition: 1024 / 50 / 1024\r\nRotation: 0 / 90 / 0", info);
					Assert.Contains("rock\r\nPosition: 976 / 50 / 1024", info);
				}
			});
		}

		/// <summary>
		/// Writes a one-triangle model for the house into resources\standardmesh of the folder.
		/// </summary>
		static void WriteHouseModel(string dir)
		{
			string meshes = Path.Combine(dir, "resources", "standardmesh");
			Directory.CreateDirectory(meshes);
			using (BinaryWriter w = new BinaryWriter(File.Create(Path.Combine(meshes, "house.sm"))))
			{
				w.Write(11u); w.Write(0u);	// version, skipped word
				w.Write(0u);				// no texture paths
				w.Write(0u);
				w.Write(1u);				// one segment
				w.Write(4u); w.Write(new[] { (byte)'b', (byte)'o', (byte)'d', (byte)'y' });
				w.Write(new byte[16]);
				w.Write(0u); w.Write(32u); w.Write(3u); w.Write(3u); w.Write(0u);
				// Each vertex: position, normal, texture coordinates.
				for (int v = 0; v < 3; v++)
				{
					// Vertex v has 1 only on axis v, giving corners 1/0/0, 0/1/0 and 0/0/1, each
					// with normal 0/0/1 and texture coordinates 0/0.
					w.Write(v == 0 ? 1f : 0f); w.Write(v == 1 ? 1f : 0f); w.Write(v == 2 ? 1f : 0f);
					w.Write(0f); w.Write(0f); w.Write(1f);
					w.Write(0f); w.Write(0f);
				}
				// The three 16-bit indices join those vertices into the single triangle.
				w.Write((ushort)0); w.Write((ushort)1); w.Write((ushort)2);
			}
			// The shader file names the body subshader, the same name as the segment written
			// above.
			File.WriteAllText(Path.Combine(meshes, "house.rs"), "subshader \"body\" {\n}\n");
		}

		[Fact]
		public void RenderModesDrawModelsOrBoxes()
		{
			// The current directory moves into a fresh temporary folder holding the house model.
			// The finally block restores it even when an assertion fails.
			string old_directory = Environment.CurrentDirectory;
			string resources = Path.Combine(Path.GetTempPath(), "models_" + Guid.NewGuid().ToString("N"));
			WriteHouseModel(resources);
			Environment.CurrentDirectory = resources;
			try
			{
				Editor.Run(() =>
				{
					using (Editor e = new Editor())
					{
						Open(e, "static");
						// The house has a model, the rock is drawn as the only box of the buffer.
						Assert.Equal(0, e.Map.static_objects[0]["vertex_buffer"]);
						Assert.False(e.Map.static_objects[1].Contains("vertex_buffer"));
						// One detailed static object for the house and one box for the rock.
						Assert.Equal(1, (int)e.Get("num_static_detailed"));
						Assert.Equal(1, ((int[])e.Get("num_static_boxes"))[0]);
						// the model's normals stay unit directions where it stands
						object manager = e.Get("model_manager");
						ArrayList models = (ArrayList)manager.GetType().GetField("render_models", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(manager);
						// Locks the first model's vertex buffer to read its vertices back.
						CustomVertex.PositionNormalTextured[] vertices = (CustomVertex.PositionNormalTextured[])((BF1942ModelRenderData)models[0]).vertex_buffer.Lock(0, LockFlags.None);
						// The length is compared at a precision of 3 decimal places.
						Assert.Equal(1, new Vector3(vertices[0].Nx, vertices[0].Ny, vertices[0].Nz).Length(), 3);
						e.Call("Render");

						// Mode 4 draws every object as a box.
						Editor.Answer(Editor.Combo("object_mode_combo", 3));
						e.Click("options_program_Click");
						Assert.False(e.Map.static_objects[0].Contains("vertex_buffer"));
						Assert.Equal(0, (int)e.Get("num_static_detailed"));
						Assert.Equal(2, ((int[])e.Get("num_static_boxes"))[0]);
						short[] box = ((short[][])e.Get("object_static_indices"))[0];
						short[] top = ((short[][])e.Get("object_static_texture_indices"))[0];
						// The second box's indices start at its eighth vertex.
						Assert.Equal(new short[] { 8, 10, 9, 10, 11, 9 }, box.Skip(30).Take(6));
						Assert.Equal(new short[] { 12, 13, 14, 14, 13, 15 }, top.Skip(6).Take(6));
						e.Call("Render");

						// Combo index 1 brings the house model back.
						Editor.Answer(Editor.Combo("object_mode_combo", 1));
						e.Click("options_program_Click");
						Assert.Equal(1, (int)e.Get("num_static_detailed"));
						e.Call("Render");
					}
				});
			}
			finally
			{
				Environment.CurrentDirectory = old_directory;
			}
		}
	}
}
