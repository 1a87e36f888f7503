// Stand-in for Managed DirectX: textures are only remembered, never sampled.
using System;
using System.IO;

namespace Microsoft.DirectX.Direct3D
{
	public class Texture : IDisposable
	{
		internal Texture()
		{
		}

		public void Dispose()
		{
		}
	}

	public static class TextureLoader
	{
		/// <summary>
		/// Gives a texture for an existing file; throws FileNotFoundException otherwise.
		/// </summary>
		public static Texture FromFile(Device device, string path)
		{
			if(!File.Exists(path))
			{
				throw new FileNotFoundException("Texture file not found.", path);
			}
			return new Texture();
		}
	}
}
