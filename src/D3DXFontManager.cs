/*
 * Holds a System.Drawing font and draws text with a Direct3D font built from it. InitializeFont
 * must be called with a device before DrawText draws anything, and Dispose releases both fonts.
 */
using Microsoft.DirectX.Direct3D;
using System.Drawing;

namespace HeightmapEditor
{
	public class D3DXFontManager
	{
		protected System.Drawing.Font		system_font;
		private Microsoft.DirectX.Direct3D.Font			system_rendering_font = null;

		public D3DXFontManager(System.Drawing.Font font)
		{
			this.system_font = font;
		}

		public D3DXFontManager(string font_name, FontStyle style, int size)
		{
			system_font = new System.Drawing.Font(font_name, size, style);
		}

		public void InitializeFont(Microsoft.DirectX.Direct3D.Device device)
		{
			// May be called again, for example with another device; the previous Direct3D font is
			// disposed first.
			if(system_rendering_font != null){
				system_rendering_font.Dispose();
			}
			system_rendering_font = new Microsoft.DirectX.Direct3D.Font(device, system_font);
			return;
		}

		public void DrawText(int x, int y, System.Drawing.Color color, string text)
		{
			// Shadow is off, so the black shadow color is never used.
			DrawText(x, y, color, text, false, System.Drawing.Color.Black);
			return;
		}

		public void DrawText(int x, int y, System.Drawing.Color color, string text, bool shadow, System.Drawing.Color shadow_color)
		{
			// Draws nothing until InitializeFont has run, or after Dispose.
			if(system_rendering_font == null){ return; }

			// One Begin/End pair brackets every pass of this call.
			system_rendering_font.Begin();

			Rectangle fontRect;

			// Four shadow copies at offsets (-1,-1), (+1,+1), (0,+1) and (+1,0) are drawn first,
			// so the main text lands on top of them.
			if(shadow){
				fontRect = new Rectangle(x-1, y-1, 0, 0);
				system_rendering_font.DrawText(text, fontRect, DrawTextFormat.None, shadow_color);
				fontRect = new Rectangle(x+1, y+1, 0, 0);
				system_rendering_font.DrawText(text, fontRect, DrawTextFormat.None, shadow_color);
				fontRect = new Rectangle(x, y+1, 0, 0);
				system_rendering_font.DrawText(text, fontRect, DrawTextFormat.None, shadow_color);
				fontRect = new Rectangle(x+1, y, 0, 0);
				system_rendering_font.DrawText(text, fontRect, DrawTextFormat.None, shadow_color);
			}

			fontRect = new Rectangle(x, y, 0, 0);
			system_rendering_font.DrawText(text, fontRect, DrawTextFormat.None, color);

			system_rendering_font.End();

			return;
		}

		/// <summary>
		/// Disposes the System.Drawing font and the Direct3D font and clears them. Calling this
		/// more than once is harmless.
		/// </summary>
		public void Dispose()
		{
			if(system_font != null){
				system_font.Dispose();
			}
			system_font = null;
			if(system_rendering_font != null){
				system_rendering_font.Dispose();
			}
			system_rendering_font = null;
		}
		
	}
}
