/*
 * Starts an external program with redirected streams. Standard output is read asynchronously and
 * only echoed to the console. Standard error is read line by line on the calling thread. The third
 * error line decides between reporting not available and starting. After that, each numeric line
 * raises Progress until the completion line, the not-available message, or the end of both program
 * and stream. Every event carries ProgramId and is raised on the thread that called Run. Pause and
 * Dispose both end the program through KillIfRunning.
 */
using System;
using System.Diagnostics;
using System.Runtime;
using System.Windows.Forms;
using System.Drawing.Imaging;
using System.ComponentModel;
using System.Globalization;

namespace IPlayerDownloader
{
	/// <summary>
	/// Runs an external program and turns its standard error lines into events. Run blocks the
	/// calling thread until a final status line arrives, the program and its error stream have
	/// ended, or an error is thrown.
	/// </summary>
	public class RubyWrapper : IDisposable
	{
		/// <summary>
		/// The progress value is the percentage times ten, and the user state is ProgramId.
		/// </summary>
		public event EventHandler<ProgressChangedEventArgs> Progress;
		
		protected virtual void OnProgress(ProgressChangedEventArgs e)
		{
			// Copying the delegate first means a handler removed after the null check is not
			// called on null.
			EventHandler<ProgressChangedEventArgs> handler = this.Progress;
			if (handler != null)
				handler(this, e);
		}
		
		public event EventHandler<ProgramEventArgs> DownloadStart;
		
		protected virtual void OnDownloadStart(ProgramEventArgs e)
		{
			EventHandler<ProgramEventArgs> handler = this.DownloadStart;
			if (handler != null)
				handler(this, e);
		}
		
		public event EventHandler<ProgramEventArgs> DownloadComplete;
		
		protected virtual void OnDownloadComplete(ProgramEventArgs e)
		{
			EventHandler<ProgramEventArgs> handler = this.DownloadComplete;
			if (handler != null)
				handler(this, e);
		}
		
		public event EventHandler<ProgramEventArgs> DownloadNotAvailable;
		
		protected virtual void OnDownloadNotAvailable(ProgramEventArgs e)
		{
			EventHandler<ProgramEventArgs> handler = this.DownloadNotAvailable;
			if (handler != null)
				handler(this, e);
		}
		
		private bool _disposed = false;
		/// <summary>
		/// Replaced on each Run. Pause needs Run to have created it first.
		/// </summary>
		private Process _newProcess;
		private string _programId;

		public string ProgramId
		{
			get { return _programId; }
			set { _programId = value; }
		}
		
		internal void Run(string exeName, string argsLine, int timeoutSeconds)
		{
			try {
				_newProcess = new Process();
					
				_newProcess.StartInfo.FileName = exeName;
				_newProcess.StartInfo.Arguments = argsLine;
				_newProcess.StartInfo.UseShellExecute = false;
				_newProcess.StartInfo.CreateNoWindow = true;
				_newProcess.StartInfo.RedirectStandardOutput = true;
				_newProcess.StartInfo.RedirectStandardError = true;
				_newProcess.StartInfo.RedirectStandardInput = true;
				_newProcess.OutputDataReceived += new DataReceivedEventHandler(SortOutputHandler);
				_newProcess.ErrorDataReceived += new DataReceivedEventHandler(SortOutputHandler);
				_newProcess.Start();
				// Standard error is not started asynchronously, because a stream read with
				// ReadLine cannot also be read by events.
				_newProcess.BeginOutputReadLine();
				
				string currentLine;

				currentLine = _newProcess.StandardError.ReadLine();
				Console.Write(currentLine + "\r\n");
				currentLine = _newProcess.StandardError.ReadLine();
				Console.Write(currentLine + "\r\n");
				currentLine = _newProcess.StandardError.ReadLine();
				Console.Write(currentLine + "\r\n");
				// If the stream ends early, ReadLine gives null, which does not match the message,
				// so the start branch is taken.
				if (currentLine == "The programme file is not currently available.") {
					OnDownloadNotAvailable(new ProgramEventArgs(this.ProgramId));
					KillIfRunning();
				} else {
					OnDownloadStart(new ProgramEventArgs(this.ProgramId));
					// Lines may still be unread when the program has exited, so the loop reads on
					// until its error stream has ended too.
					do {
						currentLine = _newProcess.StandardError.ReadLine();
						// Analyze the current line here.
						if (currentLine != null) {
							Console.Write(currentLine + "\r\n");
							double d;
							// The percent sign is removed and the text parsed invariantly. For
							// example, "42.57%" gives 42.57, and the int cast truncates 425.7 to
							// 425. Text that is not a number raises no progress.
							if (double.TryParse(currentLine.Replace("%", string.Empty), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out d)) {
								ProgressChangedEventArgs e = new ProgressChangedEventArgs((int) (d * 10), this.ProgramId);
								OnProgress(e);
							}
							if (currentLine == "The programme file is not currently available.") {
								OnDownloadNotAvailable(new ProgramEventArgs(this.ProgramId));
								break;
							}
							// Only this exact text ends a download. Progress 1000 has already been
							// raised for it above.
							if (currentLine == "100.0%") {
								OnDownloadComplete(new ProgramEventArgs(this.ProgramId));
								break;
							}
						} else {
							// A null line means the error stream has ended. Once the program has
							// also exited, the loop condition fails and the loop stops.
							if (_newProcess.HasExited)
								OnDownloadNotAvailable(new ProgramEventArgs(this.ProgramId));
						}
					} while (!_newProcess.HasExited || !_newProcess.StandardError.EndOfStream);
					
					// Ends the program if the loop left early through a break.
					KillIfRunning();
				}
				
			} catch (Exception ex) {
				// Subscribers hear about the failure before the caller gets the wrapped exception,
				// which keeps the original as its inner exception.
				KillIfRunning();
				OnDownloadNotAvailable(new ProgramEventArgs(this.ProgramId));
				throw new Exception("An error occurred running " + exeName + ".", ex);
			}
		}
		
		internal void Pause()
		{
			KillIfRunning();
		}
		
		/// <summary>
		/// The program may exit between the check and the kill, and killing it then throws.
		/// </summary>
		private void KillIfRunning()
		{
			try {
				if (!_newProcess.HasExited) _newProcess.Kill();
			} catch (InvalidOperationException) {
			} catch (Win32Exception) {
			}
		}
		
		/// <summary>
		/// Static, so it touches no instance state. A null line, which marks the end of the output
		/// stream, prints "Empty Data".
		/// </summary>
		private static void SortOutputHandler(object sendingProcess, DataReceivedEventArgs outLine)
		{
			if (!String.IsNullOrEmpty(outLine.Data))
				Console.Write(outLine.Data + "\r\n");
			else
				Console.Write("Empty Data\r\n");
		}
		
		#region Dispose pattern (as per http://msdn.microsoft.com/en-gb/library/b1yfkh5e.aspx )
		public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);		
		}
		
		~RubyWrapper() {
			Dispose(false);
		}
		
		/// <summary>
		/// _disposed is set first, so later calls do nothing. The finalizer passes false, so the
		/// process object is not touched from the finalizer thread.
		/// </summary>
		protected virtual void Dispose(bool disposing) {
			if (!_disposed) {
				_disposed = true;
				if (disposing && _newProcess != null)
					KillIfRunning();
			}
		}
		#endregion
	}
}
