// Stand-in for Managed DirectX: the Direct3D enumerations the editor uses. The numbers follow
// Direct3D 9's.
using System;

namespace Microsoft.DirectX.Direct3D
{
	public enum Format
	{
		X8R8G8B8 = 22
	}

	public enum DepthFormat
	{
		D24X8 = 77,
		D16 = 80
	}

	public enum SwapEffect
	{
		Discard = 1
	}

	public enum PresentInterval
	{
		Immediate = unchecked((int)0x80000000)
	}

	[Flags]
	public enum CreateFlags
	{
		SoftwareVertexProcessing = 0x20,
		HardwareVertexProcessing = 0x40
	}

	public enum DeviceType
	{
		Hardware = 1
	}

	[Flags]
	public enum Usage
	{
		WriteOnly = 0x8
	}

	public enum Pool
	{
		Default = 0
	}

	[Flags]
	public enum LockFlags
	{
		None = 0
	}

	public enum FillMode
	{
		WireFrame = 2,
		Solid = 3
	}

	public enum Cull
	{
		None = 1,
		CounterClockwise = 3
	}

	public enum Blend
	{
		SourceColor = 3,
		SourceAlpha = 5,
		InvSourceAlpha = 6,
		DestinationColor = 9
	}

	public enum TextureFilter
	{
		Linear = 2
	}

	public enum TextureOperation
	{
		Disable = 1,
		Modulate = 4,
		AddSigned = 8
	}

	public enum TextureArgument
	{
		Diffuse = 0,
		Current = 1,
		TextureColor = 2
	}

	public enum PrimitiveType
	{
		TriangleList = 4
	}

	[Flags]
	public enum ClearFlags
	{
		Target = 1,
		ZBuffer = 2
	}

	[Flags]
	public enum DrawTextFormat
	{
		None = 0
	}

	/// <summary>
	/// Flexible vertex format flags; the texture coordinate count sits in bits 8 to 11.
	/// </summary>
	[Flags]
	public enum VertexFormats
	{
		Position = 0x002,
		Normal = 0x010,
		Diffuse = 0x040,
		Specular = 0x080,
		Texture1 = 0x100,
		Texture2 = 0x200
	}
}
