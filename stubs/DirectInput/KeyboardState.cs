// Stand-in for Managed DirectX: which keys were down when the state was read.

namespace Microsoft.DirectX.DirectInput
{
	public class KeyboardState
	{
		private readonly bool[] pressed;

		internal KeyboardState(bool[] pressed)
		{
			this.pressed = pressed;
		}

		public bool this[Key key]
		{
			get { return pressed[(int)key]; }
		}
	}
}
