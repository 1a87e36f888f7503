/*
 * Runs the editor twice to check its start-up state. The first run expects a 256-wide conquest
 * map, editing speed 5, information time 30 and auto smooth off, then toggles auto smooth. The
 * second run, built with true, expects the toggle and its menu check mark to have carried over.
 */
using System.Windows.Forms;
using Xunit;

namespace HeightmapEditor.Tests
{
	public class StartTests
	{
		[Fact]
		public void StartsOnABlankMapAndKeepsAChangedSettingForTheNextStart()
		{
			Editor.Run(delegate()
			{
				using (Editor e = new Editor())
				{
					Assert.Equal(256, e.Map.Width);
					Assert.Equal(5, (int)e.Form.configuration.GetValue("editing_speed"));
					Assert.Equal(30m, (decimal)e.Form.configuration.GetValue("information_time"));
					Assert.Equal("conquest", e.Map.GameType);
					Assert.False((bool)e.Get("auto_smooth"));
					e.Click("options_menu_autosmooth_Click");
				}
			});
			Editor.Run(delegate()
			{
				using (Editor e = new Editor(true))
				{
					Assert.True((bool)e.Get("auto_smooth"));
					Assert.True(((MenuItem)e.Get("options_menu_autosmooth")).Checked);
				}
			});
		}
	}
}
