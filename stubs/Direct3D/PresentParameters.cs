// Stand-in for Managed DirectX: how the device presents its back buffer.
using System.Windows.Forms;

namespace Microsoft.DirectX.Direct3D
{
	/// <summary>
	/// A struct, so a field of this type can be filled in without being created first.
	/// </summary>
	public struct PresentParameters
	{
		public bool Windowed;
		public Control DeviceWindow;
		public int BackBufferCount;
		public int BackBufferWidth;
		public int BackBufferHeight;
		public Format BackBufferFormat;
		public int FullScreenRefreshRateInHz;
		public PresentInterval PresentationInterval;
		public SwapEffect SwapEffect;
		public bool EnableAutoDepthStencil;
		public DepthFormat AutoDepthStencilFormat;
	}
}
