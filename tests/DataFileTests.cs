/*
 * Tests for the editor's data file readers. Each test builds its input in a fresh temporary
 * folder, either as text lines through Write or as bytes from Mesh, then constructs the reader on
 * that input and checks what it returns. xUnit creates a new instance for every test, so the
 * folder made by the constructor belongs to one test only, and Dispose deletes it with all its
 * files afterwards. Some checks read a private field through reflection, so renaming that field
 * breaks them.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using Microsoft.DirectX;
using Xunit;

namespace HeightmapEditor.Tests
{
	public class DataFileTests : IDisposable
	{
		string folder;

		public DataFileTests()
		{
			// GetRandomFileName gives each test instance its own folder, so tests running side by
			// side don't see each other's files.
			folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			Directory.CreateDirectory(folder);
		}

		public void Dispose()
		{
			Directory.Delete(folder, true);
		}

		/// <summary>
		/// Writes each string as one line and returns the full path for the reader under test to
		/// open.
		/// </summary>
		string Write(string name, params string[] lines)
		{
			string path = Path.Combine(folder, name);
			File.WriteAllLines(path, lines);
			return path;
		}

		/// <summary>
		/// A mesh of two segments of three vertices each: the first padded to 40 bytes with
		/// indices 0 1 2, the second of 32 bytes with indices 2 1 0. Vertex i holds Y = 2(i+1),
		/// Z = 32(i+1), X = i+100, in the file's Y, Z, X order.
		/// </summary>
		static byte[] Mesh(uint header)
		{
			MemoryStream stream = new MemoryStream();
			BinaryWriter writer = new BinaryWriter(stream);
			writer.Write(header);
			writer.Write(0u);
			// The header value picks the layout. Values up to 10 carry 24 more bytes here, and
			// exactly 10 carries one byte more, so the theory's three headers give three layouts
			// of the same mesh.
			if (header <= 10) writer.Write(new byte[24]);
			if (header == 10) writer.Write((byte)0);
			writer.Write(1u);
			writer.Write(4u);
			writer.Write(new byte[] { (byte)'p', (byte)'a', (byte)'t', (byte)'h' });
			writer.Write(0u);
			writer.Write(2u);
			foreach (uint byte_size in new uint[] { 40, 32 })
			{
				writer.Write(1u);
				writer.Write((byte)'s');
				writer.Write(new byte[16]);
				writer.Write(0u);
				writer.Write(byte_size);
				writer.Write(3u);
				writer.Write(3u);
				writer.Write(0u);
			}
			for (int i = 0; i < 6; i++)
			{
				writer.Write(2f * (i + 1));
				writer.Write(32f * (i + 1));
				writer.Write(i + 100f);
				// The padding after the three floats makes each vertex 12 + 28 = 40 bytes in the
				// first segment and 12 + 20 = 32 in the second, matching each segment's byte_size.
				writer.Write(new byte[i < 3 ? 28 : 20]);
				// The three indices follow the last vertex of each segment, at i = 2 and i = 5.
				if (i % 3 == 2)
				{
					foreach (ushort index in new ushort[] { 0, 1, 2 })
					{
						writer.Write(i < 3 ? index : (ushort)(2 - index));
					}
				}
			}
			writer.Flush();
			return stream.ToArray();
		}

		[Theory]
		[InlineData(11u)]
		[InlineData(10u)]
		[InlineData(9u)]
		public void ObjectModelsReadsAMeshScaledIntoEditorSpace(uint header)
		{
			File.WriteAllBytes(Path.Combine(folder, "Tank.sm"), Mesh(header));
			// worldsize 2048 over 256x128 cells at scale 8 keeps X, halves Y; zdelta 0.5 divides Z by 16.
			ObjectModels models = new ObjectModels(folder, 8f, 0.5f, 2048, 256, 128);

			Assert.True(models.Contains("Tank"));
			Vector3[] vertices = models.GetVertices("Tank");
			Assert.Equal(6, vertices.Length);
			for (int i = 0; i < 6; i++)
			{
				// Trace for i = 0: the file holds Y = 2, Z = 32, X = 100, and the reader is
				// expected to give X 100, Y 2 / 2 = 1 and Z 32 / 16 = 2.
				Assert.Equal(new float[] { i + 100, i + 1, 2 * (i + 1) }, new float[] { vertices[i].X, vertices[i].Y, vertices[i].Z });
			}
			// The second segment's indices 2 1 0 are local to it; adding the first segment's 3
			// vertices gives 5 4 3.
			Assert.Equal(new short[] { 0, 1, 2, 5, 4, 3 }, models.GetIndicies("Tank"));
		}

		[Fact]
		public void ObjectModelsStoresNothingForAMissingOrTruncatedMesh()
		{
			byte[] mesh = Mesh(11);
			// Dropping two bytes removes the last index, so the file ends partway through the
			// second segment.
			Array.Resize(ref mesh, mesh.Length - 2);
			File.WriteAllBytes(Path.Combine(folder, "Cut.sm"), mesh);
			ObjectModels models = new ObjectModels(folder, 8f, 0.5f, 2048, 256, 256);

			// A name with no file and a name whose file is truncated must both be reported as
			// absent.
			foreach (string name in new string[] { "None", "Cut" })
			{
				Assert.False(models.Contains(name));
				Assert.Null(models.GetVertices(name));
				Assert.Null(models.GetIndicies(name));
			}
		}

		[Fact]
		public void ControlPointManagerReadsTemplatesWithDefaultsAndKeepsPlacements()
		{
			string template = Write("cp_templates.con",
				"ObjectTemplate.create ControlPoint CP_A",
				"ObjectTemplate.radius 30",
				"ObjectTemplate.radius 80",
				"ObjectTemplate.setControlPointName Alpha",
				"ObjectTemplate.create ControlPoint CP_B");
			string main = Write("controlpoints.con",
				"Object.create CP_A",
				"Object.absolutePosition 1/2/3",
				"Object.create CP_B");

			ControlPointManager manager = new ControlPointManager(main, template);

			Assert.Equal(2, manager.num_objects());
			// CP_A sets radius twice, and the first value, 30, is expected to be kept.
			Assert.Equal(30, manager[0]["radius"]);
			Assert.Equal("Alpha", manager[0]["setControlPointName"]);
			// CP_B sets neither property, so radius takes the default 50 and the control point
			// name takes the template's own name.
			Assert.Equal(50, manager[1]["radius"]);
			Assert.Equal("CP_B", manager[1]["setControlPointName"]);

			// The field is private and is read by reflection. The same list object is checked
			// again after the additions below.
			ArrayList placement = (ArrayList)typeof(ControlPointManager).GetField("placement", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(manager);
			Assert.Equal(2, placement.Count);
			Assert.Equal("CP_A", ((Hashtable)placement[0])["ObjectType"]);
			Assert.Equal(new Vector3(1, 2, 3), ((Hashtable)placement[0])["absolutePosition"]);

			// a copy holds the same templates and placements
			ControlPointManager copy = (ControlPointManager)manager.Clone();
			Assert.Equal(2, copy.num_objects());
			Assert.Equal("Alpha", copy[0]["setControlPointName"]);
			Assert.Equal(2, ((ArrayList)typeof(ControlPointManager).GetField("placement", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(copy)).Count);

			// A null placement is refused and an empty Hashtable is accepted. The copy's count was
			// checked before this, so growth here doesn't touch it.
			Assert.False(manager.AddControlPointPlacement(null));
			Assert.True(manager.AddControlPointPlacement(new Hashtable()));
			Assert.Equal(3, placement.Count);
		}

		[Fact]
		public void RcmReaderKeepsOnlyKeyEqualsValueLinesWithCaseFreeKeysAndTheLastValue()
		{
			// Expected: "Height=128", which has no spaces around the equals sign, gives no value;
			// " = lead" has an empty key and is dropped; the later "WIDTH = 512" replaces the
			// first width, with keys matched regardless of case.
			RcmReader reader = new RcmReader(Write("map.rcm", "Width = 256", "Height=128", " = lead", "", "WIDTH = 512"));

			Assert.Equal("512", reader.GetValue("width"));
			Assert.Null(reader.GetValue("height"));
			Assert.Null(reader.GetValue(""));
		}

		[Fact]
		public void ObjectTemplateFileDropsANamelessCreateWithItsPropertiesAndKeepsTheFirstValue()
		{
			ObjectTemplateFile templates = new ObjectTemplateFile(Write("objects.con",
				"ObjectTemplate.create Bundle Tank",
				"ObjectTemplate.geometry TankMesh",
				"ObjectTemplate.geometry Other",
				"ObjectTemplate.create Bundle",
				"ObjectTemplate.geometry Lost",
				"ObjectTemplate.create PlayerControlObject Jeep"));

			Assert.Equal(2, templates.num_objects());
			Assert.Equal("Bundle", templates[0]["TemplateType"]);
			Assert.Equal("Tank", templates[0]["TemplateName"]);
			Assert.Equal("TankMesh", templates[0]["geometry"]);
			Assert.Equal("Jeep", templates[1]["TemplateName"]);
			Assert.Equal(6, templates[1]["LineNumber"]);
			Assert.False(templates[1].Contains("geometry"));
		}
	}
}
