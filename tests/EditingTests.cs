using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace HeightmapEditor.Tests
{
	/// <summary>
	/// Terrain editing with the mouse and the keyboard, on a map opened from a temp folder.
	/// </summary>
	public class EditingTests
	{
		/// <summary>
		/// Writes a flat 256x256 map at raw height 12800 (50 units) with the given files beside it
		/// (pairs of relative path and text), and opens it as File > Open does after its dialogs.
		/// </summary>
		internal static string OpenMap(Editor e, params string[] files)
		{
			string dir = Path.Combine(Path.GetTempPath(), "editing_" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			byte[] raw = new byte[256 * 256 * 2];
			for (int i = 1; i < raw.Length; i += 2) raw[i] = 50;
			File.WriteAllBytes(Path.Combine(dir, "test.raw"), raw);
			for (int i = 0; i < files.Length; i += 2)
			{
				string path = Path.Combine(dir, files[i]);
				Directory.CreateDirectory(Path.GetDirectoryName(path));
				File.WriteAllText(path, files[i + 1]);
			}
			e.Call("CreateHeightmap", Path.Combine(dir, "test.raw"), 256, 256, FileType.Raw16Bit);
			return dir;
		}

		/// <summary>
		/// Puts the camera over the cell looking nearly straight down, so that the ray through the
		/// window's centre meets the ground at the cell's centre, draws a frame (which sets the
		/// view) and returns that centre.
		/// </summary>
		internal static Point Aim(Editor e, int x, int y)
		{
			float scale = (float)e.Get("scale_factor");
			float zdelta = (float)e.Get("zdelta_factor");
			float above = 30;
			e.Set("viewport_horizontal", 0f);
			e.Set("viewport_vertical", -89f);
			e.Call("SetCamera", x * scale - above * (float)Math.Tan(Math.PI / 180), y * scale, e.Map[x, y] * zdelta + above);
			e.Call("Render");
			return new Point(e.Form.ClientSize.Width / 2, e.Form.ClientSize.Height / 2);
		}

		internal static Point Cell(Editor e, Point at)
		{
			object[] args = { at.X, at.Y, Point.Empty };
			Assert.True((bool)e.Call("pick_closest_triangle", args));
			return (Point)args[2];
		}

		/// <summary>
		/// Presses the left button, moves it moves times on the same spot (each past the painting
		/// rate limit) and lets go.
		/// </summary>
		internal static void Stroke(Editor e, Point at, int moves)
		{
			e.Mouse("mouse_down_handler", MouseButtons.Left, at.X, at.Y);
			for (int i = 0; i < moves; i++)
			{
				e.Set("last_edit_ticks", 0L);
				e.Mouse("mouse_move_handler", MouseButtons.Left, at.X, at.Y);
			}
			e.Mouse("mouse_up_handler", MouseButtons.Left, at.X, at.Y);
		}

		internal static void Toolbar(Editor e, string handler, string button)
		{
			e.Call(handler, null, new ToolBarButtonClickEventArgs((ToolBarButton)e.Get(button)));
		}

		static ushort Height(Editor e, Point cell, int dx)
		{
			return e.Map.terrain_height(cell.X + dx, cell.Y);
		}

		[Fact]
		public void BrushToolsChangeTheCellUnderTheCursorAndSaveWritesIt()
		{
			Editor.Run(() =>
			{
				using (Editor e = new Editor())
				{
					string dir = OpenMap(e);
					Point at = Aim(e, 128, 128);
					Point cell = Cell(e, at);

					Toolbar(e, "terrain_toolbar_ButtonClick", "terrain_toolbar_increase");
					Stroke(e, at, 1);
					Assert.Equal(12800 + 128, Height(e, cell, 0));

					Toolbar(e, "terrain_toolbar_ButtonClick", "terrain_toolbar_decrease");
					Stroke(e, at, 1);
					Assert.Equal(12800, Height(e, cell, 0));

					// Sharpen stretches the raised cell away from the lowest one around it; at brush
					// size 1 it reaches that cell from the next one only when centred on the cursor.
					Toolbar(e, "terrain_toolbar_ButtonClick", "terrain_toolbar_increase");
					Stroke(e, at, 1);
					Toolbar(e, "terrain_toolbar_ButtonClick", "terrain_toolbar_sharpen");
					Stroke(e, Aim(e, 129, 128), 1);
					Assert.Equal(12800 + 256, Height(e, cell, 0));

					// Smooth centred on the cell spreads its height to the cell before it too.
					Toolbar(e, "terrain_toolbar_ButtonClick", "terrain_toolbar_smooth");
					Stroke(e, Aim(e, 128, 128), 1);
					ushort smoothed = Height(e, cell, 0);
					Assert.InRange(smoothed, 12801, 12800 + 255);
					Assert.True(Height(e, cell, -1) > 12800);

					// Flatten gives the brush area the height where the stroke started.
					Assert.NotEqual(smoothed, Height(e, cell, 1));
					Toolbar(e, "terrain_toolbar_ButtonClick", "terrain_toolbar_flatten");
					Stroke(e, at, 1);
					Assert.Equal(smoothed, Height(e, cell, 1));
					Assert.Equal(smoothed, Height(e, cell, -1));
					// Each stroke locks onto its own start.
					Toolbar(e, "terrain_toolbar_ButtonClick", "terrain_toolbar_increase");
					Stroke(e, at, 1);
					Toolbar(e, "terrain_toolbar_ButtonClick", "terrain_toolbar_flatten");
					Stroke(e, at, 1);
					Assert.Equal(smoothed + 128, Height(e, cell, 1));

					e.Click("size_context_10_Click");
					Toolbar(e, "terrain_toolbar_ButtonClick", "terrain_toolbar_roughen");
					ushort[] before = new ushort[21];
					for (int dx = -10; dx <= 10; dx++) before[dx + 10] = Height(e, cell, dx);
					Stroke(e, at, 1);
					int changed = 0;
					for (int dx = -10; dx <= 10; dx++)
					{
						int change = Height(e, cell, dx) - before[dx + 10];
						Assert.InRange(change, -1280, 1280);
						if (change != 0) changed++;
					}
					Assert.True(changed > 0);

					e.Click("file_menu_save_Click");
					byte[] raw = File.ReadAllBytes(Path.Combine(dir, "test.raw"));
					// Rows are stored mirrored in x; a cell's column is its x less one.
					int offset = (cell.Y * 256 + (255 - (cell.X - 1))) * 2;
					Assert.Equal(Height(e, cell, 0), raw[offset] | (raw[offset + 1] << 8));
				}
			});
		}

		[Fact]
		public void VertexSetHeightAndInfoActOnTheClickedCell()
		{
			Editor.Run(() =>
			{
				using (Editor e = new Editor())
				{
					OpenMap(e);
					Point at = Aim(e, 128, 128);
					Point cell = Cell(e, at);

					// Vertex: the drag raises the pressed cell 32 raw units a pixel upward.
					Toolbar(e, "terrain_toolbar_ButtonClick", "terrain_toolbar_vertex");
					e.Mouse("mouse_down_handler", MouseButtons.Left, at.X, at.Y);
					Assert.Equal(cell, (Point)e.Get("selected_point"));
					Assert.Equal(cell.X, (int)e.Get("selector_x"));
					e.Mouse("mouse_move_handler", MouseButtons.Left, at.X, at.Y - 5);
					e.Mouse("mouse_up_handler", MouseButtons.Left, at.X, at.Y - 5);
					Assert.Equal(12800 + 160, Height(e, cell, 0));
					// A level ray above flat ground picks no cell, so that press starts no edit.
					e.Set("viewport_vertical", 0f);
					e.Call("Render");
					e.Mouse("mouse_down_handler", MouseButtons.Left, at.X, at.Y);
					e.Mouse("mouse_move_handler", MouseButtons.Left, at.X, at.Y - 5);
					e.Mouse("mouse_up_handler", MouseButtons.Left, at.X, at.Y - 5);
					Assert.Equal(12800 + 160, Height(e, cell, 0));

					// Set Height: one undo step, even when the mouse moves before it is let go.
					at = Aim(e, 128, 128);
					Toolbar(e, "terrain_toolbar_ButtonClick", "terrain_toolbar_setheight");
					Editor.Answer(Editor.Type("height_textbox", "100"));
					e.Mouse("mouse_down_handler", MouseButtons.Left, at.X, at.Y);
					e.Set("last_edit_ticks", 0L);
					e.Mouse("mouse_move_handler", MouseButtons.Left, at.X, at.Y);
					e.Mouse("mouse_up_handler", MouseButtons.Left, at.X, at.Y);
					Assert.Equal(25600, Height(e, cell, 0));
					Assert.Equal(25600, Height(e, cell, 1));
					e.Click("edit_menu_undo_Click");
					Assert.Equal(12800 + 160, Height(e, cell, 0));

					Toolbar(e, "terrain_toolbar_ButtonClick", "terrain_toolbar_info");
					e.Set("selector_x", 0);
					e.Mouse("mouse_down_handler", MouseButtons.Left, at.X, at.Y);
					e.Mouse("mouse_up_handler", MouseButtons.Left, at.X, at.Y);
					Assert.Equal(cell.X, (int)e.Get("selector_x"));
					Assert.Equal(cell.Y, (int)e.Get("selector_y"));
					Assert.Equal(30, (int)e.Get("selector_visible_time"));
					Assert.Equal(12800 + 160, Height(e, cell, 0));
				}
			});
		}

		[Fact]
		public void BrushSizeSetsTheArea()
		{
			Editor.Run(() =>
			{
				using (Editor e = new Editor())
				{
					OpenMap(e);
					Point at = Aim(e, 128, 128);
					Point cell = Cell(e, at);

					e.Click("size_context_5_Click");
					Stroke(e, at, 1);
					Assert.Equal(12800 + 640, Height(e, cell, 0));
					Assert.True(Height(e, cell, 4) > 12800);
					Assert.Equal(12800, Height(e, cell, 6));
				}
			});
		}

		[Fact]
		public void EditingFalloffSetsTheBrushShape()
		{
			Editor.Run(() =>
			{
				using (Editor e = new Editor())
				{
					OpenMap(e);
					// None: every cell of the brush gets the full amount.
					Editor.Answer(Editor.Combo("falloff_combo", 0));
					e.Click("options_program_Click");
					Point at = Aim(e, 128, 128);
					Point cell = Cell(e, at);

					e.Click("size_context_5_Click");
					Stroke(e, at, 1);
					Assert.Equal(12800 + 640, Height(e, cell, 0));
					Assert.Equal(12800 + 640, Height(e, cell, 4));
				}
			});
		}

		[Fact]
		public void AutoSmoothSmoothsAroundAnEdit()
		{
			Editor.Run(() =>
			{
				using (Editor e = new Editor())
				{
					OpenMap(e);
					Point at = Aim(e, 128, 128);
					Point cell = Cell(e, at);

					e.Click("options_menu_autosmooth_Click");
					e.Click("size_context_5_Click");
					Stroke(e, at, 1);
					// Without smoothing the brush leaves the cells at its rim as they were.
					Assert.True(Height(e, cell, 0) < 12800 + 640);
					Assert.True(Height(e, cell, 5) > 12800);
				}
			});
		}

		[Fact]
		public void OneUndoTakesBackAWholeStrokeAndRedoBringsItBack()
		{
			Editor.Run(() =>
			{
				using (Editor e = new Editor())
				{
					OpenMap(e);
					Point at = Aim(e, 128, 128);
					Point cell = Cell(e, at);

					Stroke(e, at, 3);
					Assert.Equal(12800 + 3 * 128, Height(e, cell, 0));
					e.Click("edit_menu_undo_Click");
					Assert.Equal(12800, Height(e, cell, 0));
					e.Click("edit_menu_redo_Click");
					Assert.Equal(12800 + 3 * 128, Height(e, cell, 0));
				}
			});
		}

		[Fact]
		public void RightDragTurnsTheView()
		{
			Editor.Run(() =>
			{
				using (Editor e = new Editor())
				{
					e.Set("viewport_horizontal", 0f);
					e.Set("viewport_vertical", 0f);
					e.Mouse("mouse_down_handler", MouseButtons.Right, 100, 100);
					e.Mouse("mouse_move_handler", MouseButtons.Right, 120, 90);
					Assert.Equal(10f, (float)e.Get("viewport_horizontal"));
					Assert.Equal(5f, (float)e.Get("viewport_vertical"));
					e.Mouse("mouse_up_handler", MouseButtons.Right, 120, 90);
					e.Mouse("mouse_move_handler", MouseButtons.None, 200, 200);
					Assert.Equal(10f, (float)e.Get("viewport_horizontal"));
				}
			});
		}

		/// <summary>
		/// Holds the keys on the X server's keyboard for one poll of the keyboard.
		/// </summary>
		static void Hold(Editor e, params string[] keys)
		{
			e.Set("last_misc_ticks", 0L);
			Editor.Xdotool("keydown " + string.Join(" ", keys));
			try
			{
				e.Call("keyboard_tick", null, EventArgs.Empty);
			}
			finally
			{
				Editor.Xdotool("keyup " + string.Join(" ", keys));
			}
		}

		[Fact]
		public void KeysMoveTheCameraAndChooseToolSizeAndWireframe()
		{
			Editor.Run(() =>
			{
				using (Editor e = new Editor())
				{
					Assert.True(e.Form.InitializeInput());
					// Only the polls below read the keyboard.
					((System.Windows.Forms.Timer)e.Get("keyboard_timer")).Enabled = false;
					e.Set("viewport_horizontal", 0f);

					// A step is 8 along the heading, tilted by the view's pitch (here 60 degrees down)
					// unless Space is held, or 8 across it; Shift moves a tenth.
					string[] keys = { "w", "Up", "KP_8", "s", "Down", "KP_2", "d", "Right", "KP_6", "a", "Left", "KP_4", "shift w", "space w" };
					float ahead = 4, down = 8 * (float)Math.Sin(Math.PI / 3);
					float[,] steps =
					{
						{ ahead, 0, -down }, { ahead, 0, -down }, { ahead, 0, -down },
						{ -ahead, 0, down }, { -ahead, 0, down }, { -ahead, 0, down },
						{ 0, 8, 0 }, { 0, 8, 0 }, { 0, 8, 0 },
						{ 0, -8, 0 }, { 0, -8, 0 }, { 0, -8, 0 },
						{ ahead / 10, 0, -down / 10 }, { 8, 0, 0 }
					};
					for (int i = 0; i < keys.Length; i++)
					{
						e.Set("viewport_vertical", -60f);
						e.Call("SetCamera", 1024f, 1024f, 600f);
						Hold(e, keys[i].Split(' '));
						Microsoft.DirectX.Vector3 moved = (Microsoft.DirectX.Vector3)e.Get("position");
						Assert.Equal(1024f + steps[i, 0], moved.X, 2);
						Assert.Equal(1024f + steps[i, 1], moved.Y, 2);
						Assert.Equal(600f + steps[i, 2], moved.Z, 2);
					}

					Hold(e, "3");
					Assert.Equal(TerrainTool.Smooth, (TerrainTool)e.Get("current_terrain_tool"));
					Hold(e, "6");
					Assert.Equal(TerrainTool.Roughen, (TerrainTool)e.Get("current_terrain_tool"));

					Hold(e, "q");
					Assert.Equal(2, (int)e.Get("radius_factor"));
					Hold(e, "z");
					Assert.Equal(1, (int)e.Get("radius_factor"));

					e.Click("mode_context_wireframe_Click");
					Assert.Equal(Microsoft.DirectX.Direct3D.FillMode.WireFrame, e.Get("terrain_fill_mode"));
					Hold(e, "Tab");
					Assert.Equal(Microsoft.DirectX.Direct3D.FillMode.Solid, e.Get("terrain_fill_mode"));
					Hold(e, "Tab");
					Assert.Equal(Microsoft.DirectX.Direct3D.FillMode.WireFrame, e.Get("terrain_fill_mode"));
					e.Click("mode_context_textured_Click");
					Assert.Equal(Microsoft.DirectX.Direct3D.FillMode.Solid, e.Get("terrain_fill_mode"));
				}
			});
		}
	}
}
