// Stand-in for Managed DirectX: a Direct3D device that keeps its states and a back buffer. Draw
// calls draw no geometry; Clear and Font.DrawText paint the back buffer, and Present copies it
// into the device window.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Microsoft.DirectX.Direct3D
{
	public class Device : IDisposable
	{
		private readonly Control render_window;
		private readonly DeviceType device_type;
		private PresentParameters presentation_parameters;
		private Bitmap back_buffer;

		private readonly Transforms transform = new Transforms();
		private readonly RenderStates render_state = new RenderStates();
		private readonly SamplerStateManagerCollection sampler_state = new SamplerStateManagerCollection();
		private readonly TextureStateManagerCollection texture_state = new TextureStateManagerCollection();
		private readonly Texture[] textures = new Texture[8];

		private VertexBuffer stream_source;
		private int stream_offset;
		private int stream_stride;

		// Direct3D raises DeviceCreated while the device is being made, before anyone can
		// subscribe, so here it never fires.
#pragma warning disable 67
		public event EventHandler DeviceCreated;
#pragma warning restore 67
		public event EventHandler DeviceReset;

		public Device(int adapter, DeviceType device_type, Control render_window, CreateFlags behavior_flags, PresentParameters presentation_parameters)
		{
			if(adapter != 0)
			{
				throw new DirectXException("There is only adapter 0.");
			}
			this.render_window = render_window;
			this.device_type = device_type;
			TakeParameters(presentation_parameters);
			render_state.ZBufferEnable = presentation_parameters.EnableAutoDepthStencil;
		}

		/// <summary>
		/// The parameters in use. A back buffer size of 0 has been replaced by the window's
		/// client size, as Direct3D does in windowed mode.
		/// </summary>
		public PresentParameters PresentationParameters
		{
			get { return presentation_parameters; }
		}

		public Transforms Transform
		{
			get { return transform; }
		}

		public RenderStates RenderState
		{
			get { return render_state; }
		}

		public SamplerStateManagerCollection SamplerState
		{
			get { return sampler_state; }
		}

		public TextureStateManagerCollection TextureState
		{
			get { return texture_state; }
		}

		public VertexFormats VertexFormat { get; set; }

		public IndexBuffer Indices { get; set; }

		/// <summary>
		/// Fixed capabilities: no hardware transform and lighting.
		/// </summary>
		public Caps DeviceCaps
		{
			get
			{
				Caps caps = new Caps();
				caps.MaxPrimitiveCount = 0xFFFFF;
				caps.MaxVertexIndex = 0xFFFFF;
				caps.DeviceType = device_type;
				caps.DeviceCaps.SupportsHardwareTransformAndLight = false;
				return caps;
			}
		}

		/// <summary>
		/// A fixed 256 MB.
		/// </summary>
		public int AvailableTextureMemory
		{
			get { return 256 * 1024 * 1024; }
		}

		internal Bitmap BackBuffer
		{
			get { return back_buffer; }
		}

		public void SetStreamSource(int stream_number, VertexBuffer stream_data, int offset_in_bytes, int stride)
		{
			stream_source = stream_data;
			stream_offset = offset_in_bytes;
			stream_stride = stride;
		}

		public void SetTexture(int stage, Texture texture)
		{
			textures[stage] = texture;
		}

		/// <summary>
		/// With ClearFlags.Target, fills the back buffer with the colour, made opaque because
		/// the back buffer formats have no alpha.
		/// </summary>
		public void Clear(ClearFlags flags, Color color, float z_depth, int stencil)
		{
			if((flags & ClearFlags.Target) == 0 || back_buffer == null)
			{
				return;
			}
			using(Graphics graphics = Graphics.FromImage(back_buffer))
			{
				graphics.Clear(Color.FromArgb(255, color));
			}
		}

		public void BeginScene()
		{
		}

		public void EndScene()
		{
		}

		public void DrawPrimitives(PrimitiveType primitive_type, int start_vertex, int primitive_count)
		{
		}

		public void DrawIndexedPrimitives(PrimitiveType primitive_type, int base_vertex, int min_vertex_index, int num_vertices, int start_index, int primitive_count)
		{
		}

		/// <summary>
		/// Draws the back buffer at the top left of the device window's client area. Does nothing
		/// while the window has no handle or has been disposed.
		/// </summary>
		public void Present()
		{
			Control window = PresentWindow();
			if(back_buffer == null || window == null || window.IsDisposed || !window.IsHandleCreated)
			{
				return;
			}
			try
			{
				using(Graphics graphics = window.CreateGraphics())
				{
					graphics.DrawImageUnscaled(back_buffer, 0, 0);
				}
			}
			catch(ObjectDisposedException)
			{
			}
		}

		/// <summary>
		/// The device is never lost, so this always succeeds.
		/// </summary>
		public void TestCooperativeLevel()
		{
		}

		/// <summary>
		/// Takes the new parameters, sizes the back buffer to them and raises DeviceReset.
		/// </summary>
		public void Reset(PresentParameters presentation_parameters)
		{
			TakeParameters(presentation_parameters);
			EventHandler handler = DeviceReset;
			if(handler != null)
			{
				handler(this, EventArgs.Empty);
			}
		}

		public void Dispose()
		{
			if(back_buffer != null)
			{
				back_buffer.Dispose();
				back_buffer = null;
			}
		}

		private Control PresentWindow()
		{
			if(presentation_parameters.DeviceWindow != null)
			{
				return presentation_parameters.DeviceWindow;
			}
			return render_window;
		}

		private void TakeParameters(PresentParameters parameters)
		{
			presentation_parameters = parameters;
			Control window = PresentWindow();
			if(presentation_parameters.BackBufferWidth <= 0)
			{
				presentation_parameters.BackBufferWidth = window != null ? window.ClientSize.Width : 0;
			}
			if(presentation_parameters.BackBufferHeight <= 0)
			{
				presentation_parameters.BackBufferHeight = window != null ? window.ClientSize.Height : 0;
			}
			int width = Math.Max(1, presentation_parameters.BackBufferWidth);
			int height = Math.Max(1, presentation_parameters.BackBufferHeight);
			if(back_buffer == null || back_buffer.Width != width || back_buffer.Height != height)
			{
				if(back_buffer != null)
				{
					back_buffer.Dispose();
				}
				back_buffer = new Bitmap(width, height);
			}
		}
	}
}
