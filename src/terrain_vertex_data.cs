/*
 * Lays out one terrain vertex sequentially as a position, a packed diffuse color and two
 * texture-coordinate pairs, with Format naming the matching Direct3D flexible vertex format.
 */
using System.Runtime.InteropServices;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace HeightmapEditor
{
	/// <summary>
	/// Container class for holding vertex data for terrain
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct terrain_vertex_data
	{
		public float X;
		public float Y;
		public float Z;
		public int   color;
		public float tu1;
		public float tv1;
		public float tu2;
		public float tv2;

		public static readonly VertexFormats Format =
			VertexFormats.Diffuse | VertexFormats.Position | VertexFormats.Texture2;
	}
}
