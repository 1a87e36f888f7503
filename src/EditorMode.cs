/*
 * Declares the enumerations that name the editor's modes, object and terrain tools, falloff curves
 * and file formats, each member given an explicit integer value counting up from zero.
 */
namespace HeightmapEditor
{
	public enum EditorMode {
		Terrain = 0,
		Objects = 1,
	}

	public enum FalloffFactor {
		None = 0,
		Linear = 1,
		Quadratic = 2,
	}

	public enum FileType {
		Raw16Bit = 0,
		Raw8Bit = 1,
		Bitmap = 2,
	}

	public enum ObjectMode {
		Static = 0,
		Spawn = 1,
		Soldier = 2,
		Control = 3,
		FileEditor = 4,
	}

	public enum ObjectTool
	{
		Selector = 0,
		Add = 1,
		Remove = 2,
		Clone = 3,
		Position = 4,
		Rotation = 5,
		Scale = 6,
		Manual = 7,
		Info = 8,
	}

	public enum TerrainTool
	{
		Increase = 0,
		Decrease = 1,
		Smooth = 2,
		Sharpen = 3,
		Flatten = 4,
		Roughen = 5,
		Gradient = 6,
		Fractal = 7,
		SetHeight = 8,
		Vertex = 9,
		Info = 10,
	}
}
