// Stand-in for Managed DirectX: the exceptions the editor catches.
using System;

namespace Microsoft.DirectX
{
	/// <summary>
	/// Base of every error this library reports.
	/// </summary>
	public class DirectXException : Exception
	{
		public DirectXException()
		{
		}

		public DirectXException(string message) : base(message)
		{
		}

		public DirectXException(string message, Exception inner) : base(message, inner)
		{
		}
	}
}

namespace Microsoft.DirectX.Direct3D
{
	/// <summary>
	/// Never thrown here: this device is never lost.
	/// </summary>
	public class DeviceLostException : DirectXException
	{
	}
}

namespace Microsoft.DirectX.DirectInput
{
	public class InputException : DirectXException
	{
		public InputException(string message) : base(message)
		{
		}

		public InputException(string message, Exception inner) : base(message, inner)
		{
		}
	}
}
