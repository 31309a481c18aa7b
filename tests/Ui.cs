using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IPlayerDownloader.Tests
{
	/// <summary>
	/// Drives the program's windows as a user does: by control names, button clicks and dialogs.
	/// </summary>
	static class Ui
	{
		public static MainForm Open()
		{
			MainForm form = new MainForm();
			form.Show();
			Application.DoEvents();
			return form;
		}

		public static T Find<T>(Control parent, string name) where T : Control
		{
			return (T)parent.Controls.Find(name, true)[0];
		}

		public static void Click(Control parent, string button)
		{
			Find<Button>(parent, button).PerformClick();
		}

		public static void Type(Control parent, string textBox, string text)
		{
			Find<TextBox>(parent, textBox).Text = text;
		}

		/// <summary>Runs answer on the next modal dialog with this title once it is shown, until the timer is disposed.</summary>
		public static System.Windows.Forms.Timer AnswerNextDialog(string title, Action<Form> answer)
		{
			System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
			timer.Interval = 50;
			timer.Tick += delegate {
				foreach (Form form in Application.OpenForms) {
					if (form.Modal && form.Visible && form.Text == title) {
						timer.Dispose();
						answer(form);
						return;
					}
				}
			};
			timer.Start();
			return timer;
		}

		/// <summary>Opens Options, lets change fill it in, then presses button (btnOK or btnCancel).</summary>
		public static void ChangeOptions(MainForm form, Action<Form> change, string button)
		{
			AnswerNextDialog("Options", options => {
				change(options);
				Click(options, button);
			});
			Click(form, "btnOptions");
		}

		/// <summary>Keeps the window responsive until condition holds; fails after the timeout.</summary>
		public static void WaitFor(Func<bool> condition, int seconds = 30)
		{
			Stopwatch watch = Stopwatch.StartNew();
			while (!condition()) {
				Assert.True(watch.Elapsed.TotalSeconds < seconds, "timed out");
				Application.DoEvents();
				Thread.Sleep(20);
			}
		}
	}
}
