/*
 * Drives the editor's Go To and About dialogs through the Editor test helper inside Editor.Run.
 * For Go To, a handler is passed to Editor.Answer before the menu click. It fills the two text
 * boxes and presses OK or Cancel, and the camera's cell is then worked out from its position. The
 * About test finds its form among the open forms and closes it with the accept button.
 */
using System;
using System.Windows.Forms;
using Microsoft.DirectX;
using Xunit;

namespace HeightmapEditor.Tests
{
	public class DialogTests
	{
		/// <summary>
		/// The camera's cell as the on-screen camera text shows it.
		/// </summary>
		static int[] CameraCell(Editor e)
		{
			Vector3 position = (Vector3)e.Get("position");
			float scale_factor = (float)e.Get("scale_factor");
			// The cell is the position divided by scale_factor, truncated toward zero; for
			// example, X = 320 at scale 8 gives cell 40.
			return new int[] { (int)(position.X / scale_factor), (int)(position.Y / scale_factor) };
		}

		/// <summary>
		/// Returns a delegate, so the same steps can be passed straight to Answer or called from
		/// inside a larger handler.
		/// </summary>
		static Action<Form> GoTo(string x, string y, DialogResult result)
		{
			return delegate(Form dialog)
			{
				Editor.Type(dialog, "textbox_x", x);
				Editor.Type(dialog, "textbox_y", y);
				Editor.Press(result)(dialog);
			};
		}

		[Fact]
		public void GoToCoordinatesMovesTheCameraAndCancelLeavesIt()
		{
			Editor.Run(delegate()
			{
				using (Editor e = new Editor())
				{
					Editor.Answer(GoTo("40", "60", DialogResult.OK));
					e.Click("edit_menu_goto_Click");
					Assert.Equal(new int[] { 40, 60 }, CameraCell(e));

					Editor.Answer(GoTo("100", "100", DialogResult.Cancel));
					e.Click("edit_menu_goto_Click");
					Assert.Equal(new int[] { 40, 60 }, CameraCell(e));
				}
			});
		}

		[Fact]
		public void GoToCoordinatesKeepsTheCameraCellForBadTextAndClampsToTheMap()
		{
			Editor.Run(delegate()
			{
				using (Editor e = new Editor())
				{
					Editor.Answer(GoTo("40", "60", DialogResult.OK));
					e.Click("edit_menu_goto_Click");

					Goto dialog = null;
					// The dialog is captured so its chosen values can be read after it closes.
					Editor.Answer(delegate(Form d) { dialog = (Goto)d; GoTo("abc", "5000", DialogResult.OK)(d); });
					e.Click("edit_menu_goto_Click");
					// "abc" doesn't parse, so x stays at the current camera cell, 40, while 5000
					// is clamped to the last row.
					Assert.Equal(40, dialog.selected_x);
					Assert.Equal(e.Map.Height - 1, dialog.selected_y);

					Editor.Answer(delegate(Form d) { dialog = (Goto)d; GoTo("-5", "-5", DialogResult.OK)(d); });
					e.Click("edit_menu_goto_Click");
					Assert.Equal(0, dialog.selected_x);
					Assert.Equal(0, dialog.selected_y);
					// Negative entries clamp to 0 on both axes, and the camera follows them.
					Assert.Equal(new int[] { 0, 0 }, CameraCell(e));
				}
			});
		}

		[Fact]
		public void AboutShowsTheMainWindowTitleAndOkClosesIt()
		{
			Editor.Run(delegate()
			{
				using (Editor e = new Editor())
				{
					e.Click("help_menu_about_Click");
					Application.DoEvents();

					About about = null;
					foreach (Form open in Application.OpenForms)
					{
						if (open is About) about = (About)open;
					}
					Assert.NotNull(about);
					// A non-empty title is required here; otherwise any control with empty text
					// would match it.
					Assert.NotEqual("", e.Form.Text);
					bool shown = false;
					foreach (Control control in about.Controls)
					{
						if (control.Text == e.Form.Text) shown = true;
					}
					Assert.True(shown);

					((IButtonControl)about.AcceptButton).PerformClick();
					// DoEvents lets the close be processed before IsDisposed is checked.
					Application.DoEvents();
					Assert.True(about.IsDisposed);
				}
			});
		}
	}
}
