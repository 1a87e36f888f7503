// Stand-in for Managed DirectX: the single display adapter and its current mode.

namespace Microsoft.DirectX.Direct3D
{
	public static class Manager
	{
		private static readonly AdapterListCollection adapters = new AdapterListCollection();

		public static AdapterListCollection Adapters
		{
			get { return adapters; }
		}
	}

	public class AdapterListCollection
	{
		private readonly AdapterInformation adapter = new AdapterInformation();

		internal AdapterListCollection()
		{
		}

		/// <summary>
		/// There is one adapter, number 0.
		/// </summary>
		public AdapterInformation this[int index]
		{
			get
			{
				if(index != 0)
				{
					throw new System.ArgumentOutOfRangeException("index");
				}
				return adapter;
			}
		}
	}

	public class AdapterInformation
	{
		internal AdapterInformation()
		{
		}

		public DisplayMode CurrentDisplayMode
		{
			get
			{
				DisplayMode mode = new DisplayMode();
				mode.Format = Format.X8R8G8B8;
				return mode;
			}
		}
	}

	public struct DisplayMode
	{
		public Format Format;
	}
}
