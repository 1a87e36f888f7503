// Stand-in for Managed DirectX: a DirectInput keyboard that reads which keys the X server has
// down, through libX11.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Microsoft.DirectX.DirectInput
{
	public class Device : IDisposable
	{
		/// <summary>
		/// X keysyms for each key. Number pad keys list both the digit and the navigation keysym,
		/// so they count whatever Num Lock is set to; the right Alt key may be AltGr.
		/// </summary>
		private static readonly Dictionary<Key, uint[]> key_symbols = new Dictionary<Key, uint[]>
		{
			{ Key.D1, new uint[] { 0x31 } },
			{ Key.D2, new uint[] { 0x32 } },
			{ Key.D3, new uint[] { 0x33 } },
			{ Key.D4, new uint[] { 0x34 } },
			{ Key.D5, new uint[] { 0x35 } },
			{ Key.D6, new uint[] { 0x36 } },
			{ Key.D7, new uint[] { 0x37 } },
			{ Key.Tab, new uint[] { 0xFF09 } },
			{ Key.Q, new uint[] { 0x71 } },
			{ Key.W, new uint[] { 0x77 } },
			{ Key.A, new uint[] { 0x61 } },
			{ Key.S, new uint[] { 0x73 } },
			{ Key.D, new uint[] { 0x64 } },
			{ Key.Z, new uint[] { 0x7A } },
			{ Key.Space, new uint[] { 0x20 } },
			{ Key.LeftShift, new uint[] { 0xFFE1 } },
			{ Key.RightShift, new uint[] { 0xFFE2 } },
			{ Key.LeftControl, new uint[] { 0xFFE3 } },
			{ Key.RightControl, new uint[] { 0xFFE4 } },
			{ Key.LeftAlt, new uint[] { 0xFFE9 } },
			{ Key.RightAlt, new uint[] { 0xFFEA, 0xFE03 } },
			{ Key.UpArrow, new uint[] { 0xFF52 } },
			{ Key.DownArrow, new uint[] { 0xFF54 } },
			{ Key.LeftArrow, new uint[] { 0xFF51 } },
			{ Key.RightArrow, new uint[] { 0xFF53 } },
			{ Key.NumPad8, new uint[] { 0xFFB8, 0xFF97 } },
			{ Key.NumPad2, new uint[] { 0xFFB2, 0xFF99 } },
			{ Key.NumPad4, new uint[] { 0xFFB4, 0xFF96 } },
			{ Key.NumPad6, new uint[] { 0xFFB6, 0xFF98 } }
		};

		private static readonly object display_lock = new object();
		private static IntPtr display = IntPtr.Zero;

		[DllImport("libX11.so.6")]
		private static extern IntPtr XOpenDisplay(IntPtr display_name);

		[DllImport("libX11.so.6")]
		private static extern int XQueryKeymap(IntPtr display, byte[] keys_return);

		[DllImport("libX11.so.6")]
		private static extern byte XKeysymToKeycode(IntPtr display, UIntPtr keysym);

		/// <summary>
		/// Only the keyboard is supported. Throws InputException when the X display (named by
		/// DISPLAY) can't be opened.
		/// </summary>
		public Device(Guid device_guid)
		{
			if(device_guid != SystemGuid.Keyboard)
			{
				throw new InputException("Only the system keyboard is available.");
			}
			lock(display_lock)
			{
				if(display == IntPtr.Zero)
				{
					try
					{
						display = XOpenDisplay(IntPtr.Zero);
					}
					catch(Exception e)
					{
						throw new InputException("The X keyboard can't be read: " + e.Message, e);
					}
					if(display == IntPtr.Zero)
					{
						throw new InputException("The X display can't be opened.");
					}
				}
			}
		}

		private Control foreground_window;

		/// <summary>
		/// With Foreground, the keys are read only while no other form of the program is active
		/// over the window, such as a dialog it shows.
		/// </summary>
		public void SetCooperativeLevel(Control window, CooperativeLevelFlags flags)
		{
			if((flags & CooperativeLevelFlags.Foreground) != 0)
			{
				foreground_window = window;
			}
		}

		public void Acquire()
		{
		}

		public void Unacquire()
		{
		}

		/// <summary>
		/// The keys held on the X server's keyboard right now.
		/// </summary>
		public KeyboardState GetCurrentKeyboardState()
		{
			if(foreground_window != null && Form.ActiveForm != null && Form.ActiveForm != foreground_window.FindForm())
			{
				throw new InputException("The keyboard's window is in the background.");
			}
			bool[] pressed = new bool[256];
			lock(display_lock)
			{
				byte[] keymap = new byte[32];
				XQueryKeymap(display, keymap);
				foreach(KeyValuePair<Key, uint[]> entry in key_symbols)
				{
					foreach(uint keysym in entry.Value)
					{
						int keycode = XKeysymToKeycode(display, new UIntPtr(keysym));
						if(keycode != 0 && (keymap[keycode / 8] & (1 << (keycode % 8))) != 0)
						{
							pressed[(int)entry.Key] = true;
						}
					}
				}
			}
			return new KeyboardState(pressed);
		}

		/// <summary>
		/// The X connection is shared by all keyboards and stays open.
		/// </summary>
		public void Dispose()
		{
		}
	}
}
