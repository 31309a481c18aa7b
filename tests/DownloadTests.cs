using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace IPlayerDownloader.Tests
{
	public class DownloadTests : WindowTest
	{
		private void Start(string programId)
		{
			// Clears the selection first, so Start acts on this one programme only.
			_list.SelectedItems.Clear();
			_list.Items[programId].Selected = true;
			Ui.Click(_form, "btnStart");
		}

		[Fact]
		public void StartDownloadsTheProgrammesOneAfterAnotherIntoTheFolder()
		{
			Add("http://www.bbc.co.uk/iplayer/episode/b0000002/x");
			Add("http://www.bbc.co.uk/iplayer/episode/b0000001/x");
			_list.Items[0].Selected = true;
			_list.Items[1].Selected = true;
			Ui.Click(_form, "btnStart");
			Ui.WaitFor(() => Status("b0000002") == "Dowloading");
			// The second programme waits on the run lock while the first downloads.
			Assert.Equal("None", Status("b0000001"));
			Ui.WaitFor(() => Status("b0000001") == "Complete");
			Assert.Equal("The Evening News|00:25:00|Complete|100.0 %", Row("b0000002"));
			Assert.Equal("Nature Watch: Otters|00:30:00|Complete|100.0 %", Row("b0000001"));
			Assert.Equal(250000, new FileInfo(Path.Combine(_folder, "b0000002.mov")).Length);
			Assert.Equal(400000, new FileInfo(Path.Combine(_folder, "b0000001.mov")).Length);
		}

		[Fact]
		public void WithTheProxyOnAClosedPortTheDownloadEndsNotAvailableAfterThreeTries()
		{
			Add("http://www.bbc.co.uk/iplayer/episode/b0000002/x");
			_site.Dispose();
			Start("b0000002");
			Ui.WaitFor(() => Status("b0000002") == "NotAvailable");
			Assert.Equal(3, _form.Downloads["b0000002"].RetryCount);
		}

		[Fact]
		public void PauseKeepsThePartialFileAndStartResumesItToTheWholeProgramme()
		{
			Add("http://www.bbc.co.uk/iplayer/episode/b0000001/x");
			Download download = _form.Downloads["b0000001"];
			ConcurrentQueue<DownloadStatus> statuses = new ConcurrentQueue<DownloadStatus>();
			download.StatusChanged += (sender, e) => statuses.Enqueue(e.Download.Status);
			Start("b0000001");
			Ui.WaitFor(() => download.Progress > 10);
			Ui.Click(_form, "btnPause");
			// Gives the paused program time to end and the status events time to reach the row.
			Thread.Sleep(1000);
			Application.DoEvents();
			Assert.Equal("Paused", Status("b0000001"));
			// The pause is not counted as a failed try.
			Assert.Equal(0, download.RetryCount);
			string file = Path.Combine(_folder, "b0000001.mov");
			// Only part of the 400000 bytes: more than none, less than all.
			Assert.InRange(new FileInfo(file).Length, 1, 399999);

			Ui.Click(_form, "btnStart");
			Ui.WaitFor(() => Status("b0000001") == "Complete");
			Assert.Equal("Starting Dowloading Paused Resuming Dowloading Complete", string.Join(" ", statuses));
			// The whole file is the id repeated: 8 bytes × 50000 = 400000, the size the first test
			// checks for b0000001.
			Assert.Equal(Encoding.ASCII.GetBytes(string.Concat(Enumerable.Repeat("b0000001", 50000))), File.ReadAllBytes(file));
		}

		private string QuickProgram()
		{
			string script = Path.Combine(_folder, "quick.rb");
			// Prints three lines and then 1001 progress updates from 0.0% to 100.0%, each starting
			// with a carriage return.
			File.WriteAllText(script, "$stderr.puts 'a', 'b', 'c'\n(0..1000).each { |i| $stderr.print \"\\r%.1f%%\" % (i / 10.0) }\n$stderr.puts\n");
			return "\"" + script + "\"";
		}

		[Fact]
		public void RubyWrapperWithoutOtherSubscribersCompletesAQuickProgramAndReportsAFailedStart()
		{
			string program = QuickProgram();
			// Ten runs, each of which must raise DownloadComplete exactly once.
			int[] completes = Enumerable.Range(0, 10).Select(run => {
				int complete = 0;
				using (RubyWrapper wrapper = new RubyWrapper()) {
					wrapper.DownloadComplete += delegate { complete++; };
					wrapper.Run("ruby", program, 0);
				}
				return complete;
			}).ToArray();
			Assert.All(completes, complete => Assert.Equal(1, complete));

			// A program that cannot start surfaces as an Exception wrapping the Win32Exception.
			Exception error = Assert.Throws<Exception>(() => new RubyWrapper().Run("no-such-program", "", 0));
			Assert.IsType<Win32Exception>(error.InnerException);
		}

		[Fact]
		public void RubyWrapperReadsPercentLinesAlikeInACultureWithADecimalComma()
		{
			CultureInfo culture = CultureInfo.CurrentCulture;
			// de-DE formats numbers with a decimal comma, while the script prints 100.0% with a
			// point.
			CultureInfo.CurrentCulture = new CultureInfo("de-DE");
			int highest = 0;
			try {
				using (RubyWrapper wrapper = new RubyWrapper()) {
					wrapper.Progress += (sender, e) => highest = Math.Max(highest, e.ProgressPercentage);
					wrapper.Run("ruby", QuickProgram(), 0);
				}
			} finally {
				CultureInfo.CurrentCulture = culture;
			}
			// 100.0% is read as 1000 tenths.
			Assert.Equal(1000, highest);
		}
	}
}
