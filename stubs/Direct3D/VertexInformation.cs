// Stand-in for Managed DirectX: vertex sizes computed from flexible vertex format flags.

namespace Microsoft.DirectX.Direct3D
{
	public static class VertexInformation
	{
		/// <summary>
		/// Bytes per vertex: 12 for the position, 12 for a normal, 4 each for the diffuse and
		/// specular colours and 8 for each pair of texture coordinates.
		/// </summary>
		public static int GetFormatSize(VertexFormats format)
		{
			int size = 0;
			if((format & VertexFormats.Position) != 0)
			{
				size += 12;
			}
			if((format & VertexFormats.Normal) != 0)
			{
				size += 12;
			}
			if((format & VertexFormats.Diffuse) != 0)
			{
				size += 4;
			}
			if((format & VertexFormats.Specular) != 0)
			{
				size += 4;
			}
			int texture_sets = ((int)format >> 8) & 0xF;
			size += texture_sets * 8;
			return size;
		}
	}
}
