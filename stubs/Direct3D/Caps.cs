// Stand-in for Managed DirectX: the fixed capabilities the device reports.

namespace Microsoft.DirectX.Direct3D
{
	public struct Caps
	{
		public int MaxPrimitiveCount;
		public int MaxVertexIndex;
		public DeviceCaps DeviceCaps;
		public DeviceType DeviceType;
	}

	public struct DeviceCaps
	{
		public bool SupportsHardwareTransformAndLight;
	}
}
