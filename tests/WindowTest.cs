using System;
using System.IO;
using System.Windows.Forms;
using IPlayerDownloader.Properties;

namespace IPlayerDownloader.Tests
{
	/// <summary>
	/// The main window with the BBC stand-in as its proxy, a new download folder and stubs/ on PATH.
	/// </summary>
	public abstract class WindowTest : IDisposable
	{
		protected readonly StandIn _site = new StandIn();
		protected readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
		protected readonly MainForm _form;
		protected readonly ListView _list;

		static WindowTest()
		{
			// Runs once, before any window test, so ruby -S finds the scripts in stubs.
			Environment.SetEnvironmentVariable("PATH", StandIn.Stubs + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
		}

		protected WindowTest()
		{
			Directory.CreateDirectory(_folder);
			Settings.Default.DownloadFolder = _folder;
			_form = Ui.Open();
			_list = Ui.Find<ListView>(_form, "lvwDownloads");
		}

		public virtual void Dispose()
		{
			_form.Dispose();
			_site.Dispose();
			// Deleted with its contents, including any partial downloads.
			Directory.Delete(_folder, true);
		}

		protected void Add(string url)
		{
			Ui.Type(_form, "txtUrl", url);
			Ui.Click(_form, "btnAdd");
		}

		protected string Row(string programId)
		{
			ListViewItem item = _list.Items[programId];
			// Joins the four cells as title|duration|status|progress.
			return item.SubItems[0].Text + "|" + item.SubItems[1].Text + "|" + item.SubItems[2].Text + "|" + item.SubItems[3].Text;
		}

		protected string Status(string programId)
		{
			return _list.Items[programId].SubItems[2].Text;
		}
	}
}
