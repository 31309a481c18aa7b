using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using IPlayerDownloader.Properties;

namespace IPlayerDownloader.Tests
{
	/// <summary>
	/// Runs stubs/bbc-iplayer.rb on a free port and points the settings' proxy at it.
	/// </summary>
	public sealed class StandIn : IDisposable
	{
		public static readonly string Stubs = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs"));
		private readonly Process _process;
		public readonly int Port;

		public StandIn(string arguments = "")
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			Port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			ProcessStartInfo start = new ProcessStartInfo("ruby", "\"" + Stubs + "/bbc-iplayer.rb\" " + Port + " " + arguments);
			start.UseShellExecute = false;
			start.RedirectStandardOutput = true;
			_process = Process.Start(start);
			_process.StandardOutput.ReadLine();

			Settings.Default.Reset();
			Settings.Default.UseProxy = true;
			Settings.Default.ProxyAddress = "127.0.0.1";
			Settings.Default.ProxyPort = Port.ToString();
			Settings.Default.ProxyRequiresPassword = false;
		}

		public void Dispose()
		{
			// Kills the process only if it is still running; WaitForExit then returns once it is
			// gone.
			if (!_process.HasExited)
				_process.Kill();
			_process.WaitForExit();
		}
	}
}
