/*
 * Tests the map model mostly without a window: BF1942ConManager's key and value lines, and
 * BF1942Map's brush, falloff, roughen, fractal, save and gradient edits. H turns a 0-based column
 * into the map's 1-based x. Only the gradient test runs on the harness's STA thread, where a timer
 * can answer dialogs.
 */
using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace HeightmapEditor.Tests
{
	/// <summary>
	/// The rules of the map model: the terrain.con settings file and the terrain edits.
	/// </summary>
	public class MapTests
	{
		// The raw height of a cell by its 0-based column, through the map's 1-based x.
		static int H(BF1942Map map, int column, int row)
		{
			return map.terrain_height(column + 1, row);
		}

		[Fact]
		public void ConFileKeepsOtherLinesInPlaceAndMatchesKeysInAnyCase()
		{
			string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			Directory.CreateDirectory(dir);
			string path = Path.Combine(dir, "Terrain.con");
			File.WriteAllLines(path, new string[] { "rem made by hand", "", "GeometryTemplate.worldSize 1024", "Unknown", "GeometryTemplate.yScale 0.6" });

			BF1942ConManager con = new BF1942ConManager(path);
			// Keys match in any letter case; a line with no value, such as Unknown, is kept but
			// not counted as a key.
			Assert.True(con.Contains("geometrytemplate.WORLDSIZE"));
			Assert.Equal("0.6", con.GetValue("GEOMETRYTEMPLATE.YSCALE"));
			Assert.False(con.Contains("Unknown"));
			con.SetValue("geometrytemplate.worldsize", "4096");
			con.SetValue("Console.worldSize", "4096");
			con.WriteFile(path);

			// An existing key keeps its place and spelling with the new value, a new key is
			// appended, and comment and blank lines are untouched.
			Assert.Equal(new string[] { "rem made by hand", "", "GeometryTemplate.worldSize 4096", "Unknown", "GeometryTemplate.yScale 0.6", "Console.worldSize 4096" },
				File.ReadAllLines(path));
		}

		[Fact]
		public void ConCloneAndOriginalKeepTheirOwnEdits()
		{
			BF1942ConManager con = new BF1942ConManager();
			BF1942ConManager copy = (BF1942ConManager)con.Clone();
			copy.SetValue("GeometryTemplate.waterLevel", "80");
			copy.SetValue("GeometryTemplate.seaFloorLevel", "5");
			con.SetValue("GeometryTemplate.yScale", "2");

			// A new manager starts with water and seafloor at 0 and yScale at 1, and after Clone
			// neither object sees the other's edits.
			Assert.Equal("0", con.GetValue("GeometryTemplate.waterLevel"));
			Assert.Equal("0", con.GetValue("GeometryTemplate.seaFloorLevel"));
			Assert.Equal("1", copy.GetValue("GeometryTemplate.yScale"));
			Assert.Equal("80", copy.GetValue("GeometryTemplate.waterLevel"));
		}

		[Fact]
		public void BrushChangesTheCircleAtThePickedCellWithinTheHeightRange()
		{
			BF1942Map map = new BF1942Map(16, 16, "conquest");
			map.falloff_factor = FalloffFactor.None;
			// x 6 is column 5, as set_height and the indexer count it
			map.increase_area(6, 5, 100, 2, false);
			// Radius 2 takes cells with dx² + dy² ≤ 4: (7,5) and (5,3) are 2 away, while (7,6) and
			// (4,7) at 5 and (8,5) at 9 stay 0.
			Assert.Equal(100, H(map, 5, 5));
			Assert.Equal(100, H(map, 7, 5));
			Assert.Equal(100, H(map, 5, 3));
			Assert.Equal(0, H(map, 7, 6));
			Assert.Equal(0, H(map, 8, 5));
			Assert.Equal(0, H(map, 4, 7));

			map.increase_area(6, 5, 65500, 2, false);
			Assert.Equal(65535, H(map, 5, 5));
			map.decrease_area(6, 5, 65535, 0, false);
			map.decrease_area(6, 5, 200, 1, false);
			// 100 + 65500 = 65600 is held at 65535, and decreasing stops at 0 instead of wrapping;
			// (5,6) falls from 65535 to 65335.
			Assert.Equal(0, H(map, 5, 5));
			Assert.Equal(65535 - 200, H(map, 5, 6));

			// smoothing reaches two cells past the brush
			map.increase_area(12, 12, 1000, 1, true);
			Assert.True(H(map, 11, 14) > 0);
		}

		[Theory]
		[InlineData(FalloffFactor.None, 1000, 1000)]
		[InlineData(FalloffFactor.Linear, 1000, 500)]
		[InlineData(FalloffFactor.Quadratic, 1000, 750)]
		public void FalloffScalesTheAmountWithTheDistance(FalloffFactor falloff, int at_centre, int at_half_radius)
		{
			BF1942Map map = new BF1942Map(16, 16, "conquest");
			map.falloff_factor = falloff;
			map.increase_area(9, 8, 1000, 4, false);
			// Two rows from centre column 8 is half of radius 4: Linear gives 1000 × 0.5 = 500 and
			// Quadratic 1000 × (1 − 0.25) = 750; on the rim, only None keeps 1000.
			Assert.Equal(at_centre, H(map, 8, 8));
			Assert.Equal(at_half_radius, H(map, 8, 10));
			Assert.Equal(falloff == FalloffFactor.None ? 1000 : 0, H(map, 12, 8));
		}

		[Fact]
		public void RoughenOffsetsStayWithinTheAmount()
		{
			BF1942Map map = new BF1942Map(32, 32, "conquest");
			map.falloff_factor = FalloffFactor.None;
			map.flatten_all(1000);
			map.roughen_area(17, 16, 100, 3, false);
			int changed = 0;
			for (int x = 0; x < 32; x++)
			{
				for (int y = 0; y < 32; y++)
				{
					// Centre column 16, row 16, radius 3: inside the circle cells may move by up
					// to 100, and outside they stay 1000.
					bool inside = (x - 16) * (x - 16) + (y - 16) * (y - 16) <= 9;
					Assert.InRange(H(map, x, y), inside ? 900 : 1000, inside ? 1100 : 1000);
					if (H(map, x, y) != 1000) changed++;
				}
			}
			Assert.True(changed > 1);

			// near the floor the offsets are clamped, not wrapped round
			map.flatten_all(50);
			map.roughen_all(100, false);
			int low = 65535, high = 0;
			for (int x = 0; x < 32; x++)
			{
				for (int y = 0; y < 32; y++)
				{
					low = Math.Min(low, H(map, x, y));
					high = Math.Max(high, H(map, x, y));
				}
			}
			Assert.Equal(0, low);
			// From 50, offsets up to 100 reach at most 150, while some cell clamps at 0.
			Assert.InRange(high, 100, 150);
		}

		[Theory]
		[InlineData(256, 256)]
		[InlineData(37, 19)]
		public void FractalSpansTheHeightShareAndRoughensWithHilliness(int width, int height)
		{
			// 37 x 19 checks maps that are neither square nor a power of two.
			BF1942Map map = new BF1942Map(width, height, "conquest");
			map.fractal_all(50, 20, false);
			int gentle = neighbour_step(map);
			map.fractal_all(50, 90, false);
			int low = 65535, high = 0;
			for (int x = 0; x < width; x++)
			{
				for (int y = 0; y < height; y++)
				{
					low = Math.Min(low, H(map, x, y));
					high = Math.Max(high, H(map, x, y));
				}
			}
			Assert.Equal(0, low);
			// Half of 65535 is 32767.5, so the top cell may round either way.
			Assert.InRange(high, 32767, 32768);
			Assert.True(neighbour_step(map) > 2 * gentle);

			map.fractal_all(50, 0, false);
			Assert.Equal(0, neighbour_step(map));
		}

		[Fact]
		public void SaveWritesANonSquareMapAsItWasRead()
		{
			string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			Directory.CreateDirectory(dir);
			string path = Path.Combine(dir, "wide.raw");
			// 3 x 2 cells of two bytes, numbered 0 to 11, so any change of order shows.
			byte[] raw = new byte[3 * 2 * 2];
			for (int i = 0; i < raw.Length; i++) raw[i] = (byte)i;
			File.WriteAllBytes(path, raw);

			BF1942Map map = new BF1942Map(1, 1, "conquest");
			map.LoadBF1942Heightmap(path, 3, 2);
			// With no path, the save writes back to the file just loaded.
			Assert.True(map.SaveHeightmap());
			Assert.Equal(raw, File.ReadAllBytes(path));
		}

		/// <summary>
		/// A gradient falls from the higher endpoint to the lower; a straight stroke fills its
		/// rectangle widened by half the radius, inside the map and without a dialog.
		/// </summary>
		[Fact]
		public void GradientFallsAlongTheStrokeInsideTheMap()
		{
			Editor.Run(() =>
			{
				// Windows Forms timers tick only while messages are pumped, which here happens
				// only inside a modal dialog; the tick then counts and closes the dialog instead
				// of letting the test hang.
				int dialogs = 0;
				Timer timer = new Timer();
				timer.Interval = 30;
				timer.Tick += delegate
				{
					foreach (Form open in new ArrayList(Application.OpenForms))
					{
						if (open.Modal) { dialogs++; open.DialogResult = DialogResult.OK; }
					}
				};
				timer.Start();

				BF1942Map map = new BF1942Map(16, 16, "conquest");
				map.set_height(1, 2, 1000, 0, false);
				map.gradient_terrain(0, 2, 0, 10, 4, false);
				// The stroke runs from column 0 row 2 at 1000 to row 10 at 0, so row 6, halfway,
				// gets 500.
				Assert.Equal(500, H(map, 0, 6));
				Assert.Equal(750, H(map, 2, 2));
				Assert.Equal(0, H(map, 3, 2));

				// a stroke without length changes nothing
				map.gradient_terrain(2, 2, 2, 2, 4, false);
				Assert.Equal(750, H(map, 2, 2));
				Assert.Equal(1000, H(map, 0, 2));

				// a diagonal stroke falls along its line
				map.flatten_all(0);
				map.set_height(5, 4, 1000, 0, false);
				map.gradient_terrain(4, 4, 8, 8, 2, false);
				// Column 4 row 4 at 1000 and (8,8) at 0; (6,6) lies halfway along the line.
				Assert.Equal(500, H(map, 6, 6));
				timer.Stop();
				Assert.Equal(0, dialogs);
			});
		}

		// the mean height step between neighbouring columns
		static int neighbour_step(BF1942Map map)
		{
			long sum = 0;
			for (int x = 1; x < map.Width; x++)
			{
				for (int y = 0; y < map.Height; y++)
				{
					sum += Math.Abs(H(map, x, y) - H(map, x - 1, y));
				}
			}
			// The mean is over (Width − 1) × Height pairs, 65280 for 256 x 256, summed in a long.
			return (int)(sum / ((map.Width - 1) * map.Height));
		}
	}
}
