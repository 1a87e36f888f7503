// Stand-in for Managed DirectX: a font that writes text into the device's back buffer with
// GDI+.
using System;
using System.Drawing;
using System.Drawing.Text;

namespace Microsoft.DirectX.Direct3D
{
	public class Font : IDisposable
	{
		private readonly Device device;
		private System.Drawing.Font font;

		/// <summary>
		/// Keeps its own copy of the font, so disposing the given one later does no harm.
		/// </summary>
		public Font(Device device, System.Drawing.Font font)
		{
			this.device = device;
			this.font = (System.Drawing.Font)font.Clone();
		}

		public void Begin()
		{
		}

		public void End()
		{
		}

		/// <summary>
		/// Writes the text with its top left corner at the rectangle's location, in the colour
		/// (alpha blends with what is already there). The rectangle's size does not clip. Returns
		/// the height of the text in pixels.
		/// </summary>
		public int DrawText(string text, Rectangle rectangle, DrawTextFormat format, Color color)
		{
			Bitmap back_buffer = device.BackBuffer;
			if(back_buffer == null || font == null || string.IsNullOrEmpty(text))
			{
				return 0;
			}
			using(Graphics graphics = Graphics.FromImage(back_buffer))
			using(SolidBrush brush = new SolidBrush(color))
			{
				graphics.TextRenderingHint = TextRenderingHint.SingleBitPerPixelGridFit;
				graphics.DrawString(text, font, brush, rectangle.X, rectangle.Y, StringFormat.GenericTypographic);
				return (int)Math.Ceiling(graphics.MeasureString(text, font, new PointF(0, 0), StringFormat.GenericTypographic).Height);
			}
		}

		public void Dispose()
		{
			if(font != null)
			{
				font.Dispose();
				font = null;
			}
		}
	}
}
