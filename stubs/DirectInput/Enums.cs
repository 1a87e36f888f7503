// Stand-in for Managed DirectX: DirectInput's keyboard guid, cooperative levels and key codes.
// The key numbers are DirectInput's scan codes.
using System;

namespace Microsoft.DirectX.DirectInput
{
	public static class SystemGuid
	{
		public static readonly Guid Keyboard = new Guid("6f1d2b61-d5a0-11cf-bfc7-444553540000");
	}

	[Flags]
	public enum CooperativeLevelFlags
	{
		NonExclusive = 0x2,
		Foreground = 0x4
	}

	public enum Key
	{
		D1 = 0x02,
		D2 = 0x03,
		D3 = 0x04,
		D4 = 0x05,
		D5 = 0x06,
		D6 = 0x07,
		D7 = 0x08,
		Tab = 0x0F,
		Q = 0x10,
		W = 0x11,
		LeftControl = 0x1D,
		A = 0x1E,
		S = 0x1F,
		D = 0x20,
		LeftShift = 0x2A,
		Z = 0x2C,
		RightShift = 0x36,
		LeftAlt = 0x38,
		Space = 0x39,
		NumPad8 = 0x48,
		NumPad4 = 0x4B,
		NumPad6 = 0x4D,
		NumPad2 = 0x50,
		RightControl = 0x9D,
		RightAlt = 0xB8,
		UpArrow = 0xC8,
		LeftArrow = 0xCB,
		RightArrow = 0xCD,
		DownArrow = 0xD0
	}
}
