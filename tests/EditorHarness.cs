using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace HeightmapEditor.Tests
{
	/// <summary>
	/// Drives the editor as the program does: the main window with its Direct3D stand-in, its
	/// private handlers called by name, and each modal dialog answered as a user would.
	/// </summary>
	public class Editor : IDisposable
	{
		public HeightmapEditor Form;

		/// <summary>
		/// Runs a test body on its own STA thread, as the program's Main runs on one.
		/// </summary>
		public static void Run(Action body)
		{
			Exception failure = null;
			Thread thread = new Thread(delegate()
			{
				try { body(); }
				catch (Exception e) { failure = e; }
			});
			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();
			thread.Join();
			if (failure is TargetInvocationException) failure = failure.InnerException;
			if (failure != null) throw new Exception(failure.Message, failure);
		}

		/// <summary>
		/// Starts the editor as Main does, on a fresh configuration file unless keep_settings.
		/// </summary>
		public Editor(bool keep_settings = false)
		{
			string config = Path.Combine(Path.GetDirectoryName(typeof(HeightmapEditor).Assembly.Location), "HeightmapEditor.cfg");
			// An editor closed earlier saves its settings when it is finalized, as at the
			// program's exit; that happens before this one reads them.
			GC.Collect();
			GC.WaitForPendingFinalizers();
			if (!keep_settings && File.Exists(config)) File.Delete(config);
			// An exception in a paint or timer handler fails the test at Dispose, where the
			// program would end, instead of hanging in Mono's error dialog.
			Application.ThreadException += record;
			Form = new HeightmapEditor();
			Assert.True(Form.InitializeGraphics());
			Form.Show();
			Application.DoEvents();
		}

		private Exception thrown;

		private void record(object sender, ThreadExceptionEventArgs e)
		{
			if (thrown == null) thrown = e.Exception;
		}

		public BF1942Map Map { get { return (BF1942Map)Get("map"); } }

		public object Get(string field)
		{
			return typeof(HeightmapEditor).GetField(field, BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).GetValue(Form);
		}

		public void Set(string field, object value)
		{
			typeof(HeightmapEditor).GetField(field, BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).SetValue(Form, value);
		}

		/// <summary>
		/// Calls a method of the main window by name, with the overload that takes this many
		/// arguments.
		/// </summary>
		public object Call(string method, params object[] args)
		{
			foreach (MethodInfo m in typeof(HeightmapEditor).GetMethods(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public))
			{
				if (m.Name == method && m.GetParameters().Length == args.Length)
				{
					return m.Invoke(Form, args);
				}
			}
			throw new MissingMethodException(method);
		}

		/// <summary>
		/// Clicks a menu item or handler of the main window, such as "file_menu_new_Click".
		/// </summary>
		public void Click(string handler)
		{
			Call(handler, null, EventArgs.Empty);
		}

		public void Mouse(string handler, MouseButtons button, int x, int y)
		{
			Call(handler, null, new MouseEventArgs(button, 1, x, y, 0));
		}

		/// <summary>
		/// Answers the modal dialogs that the next action opens, in order: each answer fills the
		/// dialog and sets its DialogResult, as a click on its button would. Returns the titles
		/// seen, for the test to check.
		/// </summary>
		public static ArrayList Answer(params Action<Form>[] answers)
		{
			ArrayList seen = new ArrayList();
			ArrayList done = new ArrayList();
			System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
			timer.Interval = 30;
			timer.Tick += delegate(object sender, EventArgs e)
			{
				foreach (Form open in new ArrayList(Application.OpenForms))
				{
					if (open.Modal && open.Visible && !done.Contains(open) && seen.Count < answers.Length)
					{
						done.Add(open);
						seen.Add(open.Text);
						answers[seen.Count - 1](open);
					}
				}
				if (seen.Count == answers.Length) timer.Stop();
			};
			timer.Start();
			return seen;
		}

		/// <summary>
		/// Clicks the dialog's OK or Cancel button when it has one for this result, so its click
		/// handler runs; otherwise sets the result, as a message box button does.
		/// </summary>
		public static Action<Form> Press(DialogResult result)
		{
			return delegate(Form dialog)
			{
				foreach (IButtonControl button in new IButtonControl[] { dialog.AcceptButton, dialog.CancelButton })
				{
					if (button != null && button.DialogResult == result)
					{
						button.PerformClick();
						return;
					}
				}
				dialog.DialogResult = result;
			};
		}

		/// <summary>
		/// Types into a dialog's control (found by its field name) and leaves it, so that its Leave
		/// handler runs.
		/// </summary>
		public static void Type(Form dialog, string field, string text)
		{
			Control box = (Control)dialog.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(dialog);
			box.Text = text;
			typeof(Control).GetMethod("OnLeave", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(box, new object[] { EventArgs.Empty });
		}

		/// <summary>
		/// Types into one control of a dialog, then presses OK.
		/// </summary>
		public static Action<Form> Type(string field, string text)
		{
			return delegate(Form dialog)
			{
				Type(dialog, field, text);
				Press(DialogResult.OK)(dialog);
			};
		}

		/// <summary>
		/// Chooses an entry of a dialog's combo box (found by its field name), then presses OK.
		/// </summary>
		public static Action<Form> Combo(string field, int index)
		{
			return delegate(Form dialog)
			{
				((ComboBox)dialog.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(dialog)).SelectedIndex = index;
				Press(DialogResult.OK)(dialog);
			};
		}

		/// <summary>
		/// Presses or releases keys on the X display, which the DirectInput stand-in reads.
		/// </summary>
		public static void Xdotool(string arguments)
		{
			ProcessStartInfo start = new ProcessStartInfo("xdotool", arguments);
			start.UseShellExecute = false;
			using (Process process = Process.Start(start))
			{
				process.WaitForExit();
				Assert.Equal(0, process.ExitCode);
			}
		}

		public void Dispose()
		{
			Answer(Press(DialogResult.Yes));
			Form.Close();
			Form.Dispose();
			Application.DoEvents();
			Application.ThreadException -= record;
			if (thrown != null) throw new Exception("Unhandled in the editor's window", thrown);
		}
	}
}
