// Stand-in for Managed DirectX: the transforms and render, sampler and texture stage states a
// device keeps. They are stored and read back; nothing is drawn with them.

namespace Microsoft.DirectX.Direct3D
{
	public class Transforms
	{
		private Matrix view = Matrix.Identity;
		private Matrix projection = Matrix.Identity;

		internal Transforms()
		{
		}

		public Matrix View
		{
			get { return view; }
			set { view = value; }
		}

		public Matrix Projection
		{
			get { return projection; }
			set { projection = value; }
		}
	}

	public class RenderStates
	{
		internal RenderStates()
		{
		}

		public FillMode FillMode { get; set; } = FillMode.Solid;
		public Cull CullMode { get; set; } = Cull.CounterClockwise;
		public bool Lighting { get; set; } = true;
		public bool ZBufferEnable { get; set; }
		public bool DitherEnable { get; set; }
		public bool AlphaBlendEnable { get; set; }
		public Blend SourceBlend { get; set; }
		public Blend DestinationBlend { get; set; }
	}

	public class Sampler
	{
		internal Sampler()
		{
		}

		public TextureFilter MinFilter { get; set; }
		public TextureFilter MagFilter { get; set; }
		public TextureFilter MipFilter { get; set; }
	}

	public class SamplerStateManagerCollection
	{
		private readonly Sampler[] samplers = new Sampler[16];

		internal SamplerStateManagerCollection()
		{
			for(int i = 0; i < samplers.Length; i++)
			{
				samplers[i] = new Sampler();
			}
		}

		public Sampler this[int index]
		{
			get { return samplers[index]; }
		}
	}

	public class TextureState
	{
		/// <summary>
		/// Starts as Direct3D does: stage n reads texture coordinate set n and modulates the
		/// texture with the current colour on stage 0 only.
		/// </summary>
		internal TextureState(int stage)
		{
			TextureCoordinateIndex = stage;
			ColorOperation = stage == 0 ? TextureOperation.Modulate : TextureOperation.Disable;
			ColorArgument1 = TextureArgument.TextureColor;
			ColorArgument2 = TextureArgument.Current;
			if(stage > 0)
			{
				AlphaOperation = TextureOperation.Disable;
			}
		}

		public int TextureCoordinateIndex { get; set; }
		public TextureOperation ColorOperation { get; set; }
		public TextureArgument ColorArgument1 { get; set; }
		public TextureArgument ColorArgument2 { get; set; }
		public TextureOperation AlphaOperation { get; set; }
	}

	public class TextureStateManagerCollection
	{
		private readonly TextureState[] stages = new TextureState[8];

		internal TextureStateManagerCollection()
		{
			for(int i = 0; i < stages.Length; i++)
			{
				stages[i] = new TextureState(i);
			}
		}

		public TextureState this[int index]
		{
			get { return stages[index]; }
		}
	}
}
