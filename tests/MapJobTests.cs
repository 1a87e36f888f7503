/*
 * Runs each map job through the editor's real main window on the harness's STA thread. Handlers
 * are clicked by name, and the modal dialogs they open are answered by the timers that
 * Editor.Answer starts just before the click. WriteMap puts the map files in a fresh temporary
 * folder, and CreateHeightmap opens them. The result is read back two ways: Heights gives a
 * column-major array of raw heights, and Describe gives one line of settings and objects. These
 * are compared with PatternHeights and the opened string.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.DirectX;
using Xunit;

namespace HeightmapEditor.Tests
{
	/// <summary>
	/// The map jobs as a user does them: new, open, save, import, the terrain settings, the
	/// whole-map edits with their undo, and refreshing the files from disk.
	/// </summary>
	public class MapJobTests
	{
		const string terrain_con = "rem terrain settings\nGeometryTemplate.worldSize 4096\nGeometryTemplate.yScale 0.5\nGeometryTemplate.waterLevel 80\nGeometryTemplate.seaFloorLevel 10\nGeometryTemplate.texOffsetX 2\nGeometryTemplate.texOffsetY 1\nConsole.worldSize 4096\n";
		/// <summary>
		/// The Describe text of WriteMap's map: world size, yScale, water level and both texture
		/// offsets from terrain_con (seaFloorLevel is not part of Describe), then the static,
		/// control point, soldier spawn and object spawn entries, in that order.
		/// </summary>
		const string opened = "4096 0.5 80 2 1 Bunker@100/20/300 CP_Base@200/30/400 SpawnPoint@210/30/410 Jeep@220/30/420";

		static string NewFolder()
		{
			// The "N" format is 32 hex digits without hyphens, so each call gets a new, empty
			// folder and tests never read each other's files.
			string dir = Path.Combine(Path.GetTempPath(), "map_" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			return dir;
		}

		// The height a 256x256 test map has at a cell: distinct for every cell.
		static ushort Pattern(int column, int row)
		{
			// The largest value is 255 * 200 + 255 = 51255, so PatternHeights(128) still fits a
			// ushort without wrapping.
			return (ushort)(column * 200 + row);
		}

		/// <summary>
		/// Writes a 256x256 raw of Pattern (rows stored mirrored in x) with its terrain.con and one
		/// object in each object file, and returns the raw's path.
		/// </summary>
		static string WriteMap()
		{
			string dir = NewFolder();
			string raw = Path.Combine(dir, "test.raw");
			using (BinaryWriter w = new BinaryWriter(File.Create(raw)))
			{
				for (int row = 0; row < 256; row++)
				{
					// Each row is written from column 255 down to 0: a row's first sample is
					// Pattern(255, row), which the map must place in its last column for Heights
					// to match PatternHeights.
					for (int i = 0; i < 256; i++) w.Write(Pattern(255 - i, row));
				}
			}
			// Pairs of relative path and contents; the loop below steps by two and creates the
			// Init and conquest folders before writing.
			string[] files =
			{
				"Init/Terrain.con", terrain_con,
				"staticobjects.con", "Object.create Bunker\nObject.absolutePosition 100/20/300\nObject.rotation 90/0/0\n",
				"conquest/controlpoints.con", "Object.create CP_Base\nObject.absolutePosition 200/30/400\n",
				"conquest/soldierspawns.con", "Object.create SpawnPoint\nObject.absolutePosition 210/30/410\n",
				"conquest/objectspawns.con", "Object.create Jeep\nObject.absolutePosition 220/30/420\n"
			};
			for (int i = 0; i < files.Length; i += 2)
			{
				string path = Path.Combine(dir, files[i]);
				Directory.CreateDirectory(Path.GetDirectoryName(path));
				File.WriteAllText(path, files[i + 1]);
			}
			return raw;
		}

		// Every raw height, column by column, with the map's 1-based x.
		static ushort[] Heights(BF1942Map map)
		{
			ushort[] heights = new ushort[map.Width * map.Height];
			for (int x = 0; x < map.Width; x++)
			{
				// The index x * Height + y is the layout PatternHeights uses, so the two arrays
				// compare cell by cell; x + 1 because terrain_height counts columns from 1.
				for (int y = 0; y < map.Height; y++) heights[x * map.Height + y] = map.terrain_height(x + 1, y);
			}
			return heights;
		}

		static ushort[] PatternHeights(int add)
		{
			ushort[] heights = new ushort[256 * 256];
			for (int x = 0; x < 256; x++)
			{
				for (int y = 0; y < 256; y++) heights[x * 256 + y] = (ushort)(Pattern(x, y) + add);
			}
			return heights;
		}

		// The settings the map uses and its objects, with their types and positions.
		static string Describe(BF1942Map map)
		{
			// Invariant formatting prints 0.5 as "0.5" under any current culture, so the text can
			// match opened.
			string text = FormattableString.Invariant($"{map.WorldSize} {map.yScale} {map.WaterLevel} {map.TextureXOffset} {map.TextureYOffset}");
			foreach (ObjectsFile objects in new ObjectsFile[] { map.static_objects, map.control_objects, map.spawn_objects, map.object_objects })
			{
				for (int i = 0; i < objects.num_objects(); i++)
				{
					Vector3 at = (Vector3)objects[i]["absolutePosition"];
					text += FormattableString.Invariant($" {objects[i]["ObjectType"]}@{at.X}/{at.Y}/{at.Z}");
				}
			}
			return text;
		}

		[Theory]
		[InlineData("size_256", 256)]
		[InlineData("size_512", 512)]
		[InlineData("size_1024", 1024)]
		public void FileNewMakesABlankMapOfTheSizeChosen(string radio, int size)
		{
			Editor.Run(() =>
			{
				using (Editor e = new Editor())
				{
					// The map is made non-blank first, so the all-zero heights asserted below can
					// only come from File New.
					e.Map.flatten_all(1000);
					// The first modal dialog is answered Yes; the second gets this size's radio
					// button and then OK.
					Editor.Answer(Editor.Press(DialogResult.Yes), delegate(Form dialog)
					{
						((RadioButton)typeof(LoadForm).GetField(radio, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(dialog)).PerformClick();
						Editor.Press(DialogResult.OK)(dialog);
					});
					e.Click("file_menu_new_Click");

					Assert.Equal(size, e.Map.Width);
					Assert.Equal(size, e.Map.Height);
					Assert.Equal(new ushort[size * size], Heights(e.Map));
				}
			});
		}

		[Fact]
		public void FileOpenReadsTheRawWithItsSettingsAndObjects()
		{
			Editor.Run(() =>
			{
				using (Editor e = new Editor())
				{
					// as io_load_map does after its file dialog and LoadForm
					e.Call("CreateHeightmap", WriteMap(), 256, 256, FileType.Raw16Bit);
					Assert.Equal(PatternHeights(0), Heights(e.Map));
					Assert.Equal(opened, Describe(e.Map));
				}
			});
		}

		[Fact]
		public void FileOpenOfAWrongLengthFileTellsSoAndKeepsTheMap()
		{
			Editor.Run(() =>
			{
				using (Editor e = new Editor())
				{
					BF1942Map current = e.Map;
					string raw = Path.Combine(NewFolder(), "short.raw");
					// 1000 bytes, while 256 x 256 samples of two bytes need 131072.
					File.WriteAllBytes(raw, new byte[1000]);
					ArrayList seen = Editor.Answer(Editor.Press(DialogResult.OK));
					e.Call("CreateHeightmap", raw, 256, 256, FileType.Raw16Bit);
					Assert.Equal(new object[] { "Could not open Heightmap File" }, seen.ToArray());
					// The same instance, so the failed open neither replaced nor rebuilt the
					// current map.
					Assert.Same(current, e.Map);
				}
			});
		}

		[Fact]
		public void SaveAsAndSaveWriteTheMapThatOpensTheSame()
		{
			Editor.Run(() =>
			{
				using (Editor e = new Editor())
				{
					string raw = WriteMap();
					e.Call("CreateHeightmap", raw, 256, 256, FileType.Raw16Bit);
					// as io_saveas_map does after its file dialog
					string copy = Path.Combine(NewFolder(), "copy.raw");
					// Byte equality shows that saving writes rows back in the same mirrored order
					// they were read in.
					e.Map.SaveHeightmap(copy);
					Assert.Equal(File.ReadAllBytes(raw), File.ReadAllBytes(copy));

					// The asserts expect the whole-map raise to add 128 per cell without a dialog,
					// and File Save to write the map and its con files to copy, the path
					// SaveHeightmap last used.
					e.Click("terrain_context_raise_Click");
					e.Click("file_menu_save_Click");
					e.Call("CreateHeightmap", copy, 256, 256, FileType.Raw16Bit);
					Assert.Equal(PatternHeights(128), Heights(e.Map));
					Assert.Equal(opened, Describe(e.Map));
				}
			});
		}

		[Fact]
		public void ImportReadsAnEightBitRawIntoTheHighByte()
		{
			Editor.Run(() =>
			{
				using (Editor e = new Editor())
				{
					string raw = Path.Combine(NewFolder(), "eight.raw");
					byte[] bytes = new byte[256 * 256];
					// Because 7 is odd, i * 7 cut to a byte takes each of the 256 values once per
					// row, so any misplaced column shows.
					for (int i = 0; i < bytes.Length; i++) bytes[i] = (byte)(i * 7);
					File.WriteAllBytes(raw, bytes);
					// as the import handler does after its file dialog and LoadForm
					e.Call("CreateHeightmap", raw, 256, 256, FileType.Raw8Bit);

					for (int row = 0; row < 256; row++)
					{
						// Sample i lands at 1-based x 256 - i, mirrored like a 16-bit raw, and the
						// byte becomes the high byte: 7 reads as 1792.
						for (int i = 0; i < 256; i++) Assert.Equal(bytes[row * 256 + i] << 8, e.Map.terrain_height(256 - i, row));
					}
					Assert.Null(e.Map.FileName);
				}
			});
		}

		[Fact]
		public void ImportReadsABitmapAtItsOwnSize()
		{
			Editor.Run(() =>
			{
				using (Editor e = new Editor())
				{
					string path = Path.Combine(NewFolder(), "map.bmp");
					using (Bitmap bitmap = new Bitmap(64, 64))
					{
						for (int x = 0; x < 64; x++)
						{
							// Red peaks at 63 + 126 = 189, within a byte; green and blue differ
							// from red, so only reading red gives the heights asserted.
							for (int y = 0; y < 64; y++) bitmap.SetPixel(x, y, Color.FromArgb(x + 2 * y, 255 - y, 7));
						}
						bitmap.Save(path, ImageFormat.Bmp);
					}
					// as the import handler does after its file dialog
					e.Call("CreateHeightmap", path, 128, 128, FileType.Bitmap);

					// The 128 x 128 passed in is not used: the map takes the bitmap's own 64 x 64.
					Assert.Equal(64, e.Map.Width);
					Assert.Equal(64, e.Map.Height);
					// the red channel in the high byte, the columns mirrored like a raw's
					Assert.Equal((63 + 2 * 5) << 8, e.Map.terrain_height(1, 5));
					// x 54 is column 53, which mirrors pixel column 63 - 53 = 10, so row 50 has
					// red 10 + 100 = 110, read as 28160.
					Assert.Equal((10 + 2 * 50) << 8, e.Map.terrain_height(64 - 10, 50));
				}
			});
		}

		[Fact]
		public void TerrainSettingsAreUsedBoundedAndSaved()
		{
			Editor.Run(() =>
			{
				using (Editor e = new Editor())
				{
					Editor.Answer(delegate(Form dialog)
					{
						((ComboBox)dialog.GetType().GetField("combo_worldsize", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(dialog)).SelectedIndex = 2;
						Editor.Type(dialog, "textbox_yscale", "9");
						Editor.Type(dialog, "textbox_water_height", "80");
						Editor.Type(dialog, "textbox_seafloor", "300");
						Editor.Type(dialog, "textbox_tex_x_offset", "20");
						Editor.Type(dialog, "textbox_tex_y_offset", "3");
						Editor.Press(DialogResult.OK)(dialog);
					});
					e.Click("map_menu_terrain_Click");
					// Index 2 of the world size list gives 4096, yScale 9 is held to 5 and texture
					// x offset 20 to 16; seaFloorLevel is checked in the saved file below.
					Assert.Equal("4096 5 80 16 3", Describe(e.Map));

					// a world size typed into the combo box is kept
					Editor.Answer(delegate(Form dialog)
					{
						((ComboBox)dialog.GetType().GetField("combo_worldsize", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(dialog)).Text = "3000";
						Editor.Press(DialogResult.OK)(dialog);
					});
					e.Click("map_menu_terrain_Click");
					Assert.Equal("3000 5 80 16 3", Describe(e.Map));

					string raw = Path.Combine(NewFolder(), "new.raw");
					e.Map.SaveHeightmap(raw);
					// Seafloor 300 is written as 256, and worldSize appears twice, once under
					// GeometryTemplate and once under Console.
					Assert.Equal(new string[] { "GeometryTemplate.worldSize 3000", "GeometryTemplate.yScale 5", "GeometryTemplate.waterLevel 80",
						"GeometryTemplate.seaFloorLevel 256", "GeometryTemplate.texOffsetX 16", "GeometryTemplate.texOffsetY 3", "Console.worldSize 3000" },
						File.ReadAllLines(Path.Combine(Path.GetDirectoryName(raw), "Init", "Terrain.con")));
				}
			});
		}

		/// <summary>
		/// Each whole-map edit, from the terrain menu and from Shift with its number key, changes
		/// the map, and one Undo takes it back.
		/// </summary>
		[Theory]
		[InlineData("terrain_context_raise_Click", "1")]
		[InlineData("terrain_context_lower_Click", "2")]
		[InlineData("terrain_context_smooth_Click", "3")]
		[InlineData("terrain_context_sharpen_Click", "4")]
		[InlineData("terrain_context_flatten_Click", "5")]
		[InlineData("terrain_context_roughen_Click", "6")]
		[InlineData("terrain_context_fractal_Click", "7")]
		public void ModifyAllTerrainChangesTheMapAndUndoesInOneStep(string handler, string key)
		{
			Editor.Run(() =>
			{
				using (Editor e = new Editor())
				{
					// as Main does; only the poll below reads the keyboard
					Assert.True(e.Form.InitializeInput());
					((System.Windows.Forms.Timer)e.Get("keyboard_timer")).Enabled = false;
					// Flattened and then roughened, so smooth, sharpen and flatten have slopes to
					// change; on a flat map, after could equal before.
					e.Map.flatten_all(30000);
					e.Map.roughen_all(2000, false);
					ushort[] before = Heights(e.Map);

					AnswerDialog(key);
					e.Click(handler);
					ushort[] after = Heights(e.Map);
					// One undo must restore every cell, so each whole-map edit is a single undo
					// step; redo then gives back exactly the edited heights.
					Assert.NotEqual(before, after);
					e.Click("edit_menu_undo_Click");
					Assert.Equal(before, Heights(e.Map));
					e.Click("edit_menu_redo_Click");
					Assert.Equal(after, Heights(e.Map));
					e.Click("edit_menu_undo_Click");

					AnswerDialog(key);
					e.Set("last_misc_ticks", 0L);
					Editor.Xdotool("keydown shift " + key);
					// keyup runs in finally, so a failing tick cannot leave Shift and the digit
					// held on the X display for later tests.
					try
					{
						e.Call("keyboard_tick", null, EventArgs.Empty);
					}
					finally
					{
						Editor.Xdotool("keyup shift " + key);
					}
					// The key path is only checked to change the map and to undo in one step, not
					// to equal the menu result.
					Assert.NotEqual(before, Heights(e.Map));
					e.Click("edit_menu_undo_Click");
					Assert.Equal(before, Heights(e.Map));
				}
			});
		}

		// Flatten asks the height, Fractal its height share and hilliness.
		static void AnswerDialog(string key)
		{
			// Answers are set up before the edit starts; other keys get none, so their edits are
			// expected to open no dialog.
			if (key == "5")
			{
				Editor.Answer(Editor.Type("height_textbox", "100"));
			}
			else if (key == "7")
			{
				Editor.Answer(delegate(Form dialog)
				{
					Editor.Type(dialog, "textbox_height", "40");
					Editor.Type(dialog, "textbox_hilliness", "70");
					Editor.Press(DialogResult.OK)(dialog);
				});
			}
		}

		[Fact]
		public void RefreshResourcesReadsTheMapFilesAgain()
		{
			Editor.Run(() =>
			{
				using (Editor e = new Editor())
				{
					string raw = WriteMap();
					e.Call("CreateHeightmap", raw, 256, 256, FileType.Raw16Bit);
					string dir = Path.GetDirectoryName(raw);
					// Only the files on disk change: the map in memory keeps water level 80 and
					// four objects until the refresh.
					File.WriteAllText(Path.Combine(dir, "Init", "Terrain.con"), terrain_con.Replace("waterLevel 80", "waterLevel 40"));
					File.AppendAllText(Path.Combine(dir, "conquest", "objectspawns.con"), "Object.create Tank\nObject.absolutePosition 1/2/3\n");

					e.Click("edit_menu_refresh_resources_Click");
					// " 80 " occurs once in opened, as the water level; Tank comes last because it
					// is appended after the Jeep in the object spawn file.
					Assert.Equal(opened.Replace(" 80 ", " 40 ") + " Tank@1/2/3", Describe(e.Map));
				}
			});
		}
	}
}
