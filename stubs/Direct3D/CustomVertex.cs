// Stand-in for Managed DirectX: the predefined vertex layouts the editor fills.
using System.Runtime.InteropServices;

namespace Microsoft.DirectX.Direct3D
{
	public static class CustomVertex
	{
		[StructLayout(LayoutKind.Sequential)]
		public struct PositionColored
		{
			public float X;
			public float Y;
			public float Z;
			public int Color;

			public const VertexFormats Format = VertexFormats.Position | VertexFormats.Diffuse;

			public void SetPosition(Vector3 position)
			{
				X = position.X;
				Y = position.Y;
				Z = position.Z;
			}
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct PositionColoredTextured
		{
			public float X;
			public float Y;
			public float Z;
			public int Color;
			public float Tu;
			public float Tv;

			public const VertexFormats Format = VertexFormats.Position | VertexFormats.Diffuse | VertexFormats.Texture1;

			public void SetPosition(Vector3 position)
			{
				X = position.X;
				Y = position.Y;
				Z = position.Z;
			}
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct PositionNormalTextured
		{
			public float X;
			public float Y;
			public float Z;
			public float Nx;
			public float Ny;
			public float Nz;
			public float Tu;
			public float Tv;

			public const VertexFormats Format = VertexFormats.Position | VertexFormats.Normal | VertexFormats.Texture1;

			public void SetPosition(Vector3 position)
			{
				X = position.X;
				Y = position.Y;
				Z = position.Z;
			}

			public void SetNormal(Vector3 normal)
			{
				Nx = normal.X;
				Ny = normal.Y;
				Nz = normal.Z;
			}
		}
	}
}
