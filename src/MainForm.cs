/*
 * Runs the download window. Episode URLs become rows keyed by programme id. Start hands the
 * selected Download objects to a background thread, which runs the iplayer-dl Ruby script for each
 * one in turn through a RubyWrapper. The wrapper's events set each download's status and progress,
 * and status changes reach the row through ShowDownload, which moves the update onto the window's
 * thread. _runLock lets only one download run at a time and keeps _wrapper pointing at the running
 * one, which Pause and closing act on. The proxy settings feed both the script's -p argument and
 * WebRequest.DefaultWebProxy, which the image requests use.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using IPlayerDownloader.Properties;

namespace IPlayerDownloader
{
	/// <summary>
	/// Main window: the list of downloads, the episode URL to add and the commands on them.
	/// </summary>
	public class MainForm : Form
	{
		/// <summary>
		/// Held for the whole of each RunDownload, so downloads from several Start clicks still run
		/// one at a time.
		/// </summary>
		private readonly object _runLock = new object();
		/// <summary>
		/// The wrapper of the running download; it is set on the worker thread and read by Pause
		/// and closing on the window's thread.
		/// </summary>
		private volatile RubyWrapper _wrapper;
		/// <summary>
		/// Once set, queued downloads are skipped, a not-available report starts no retry, and
		/// ShowDownload stops posting to the window.
		/// </summary>
		private volatile bool _closing;
		private Downloads _downloads = new Downloads();
		public Downloads Downloads {
			get { return _downloads; }
		}

		public MainForm()
		{
			InitializeComponent();
			ApplyProxySettings();
		}

		/// <summary>
		/// Hands the proxy settings on to every web request of the program; without Use Proxy, or
		/// with an address or port that makes no proxy, requests go direct.
		/// </summary>
		private void ApplyProxySettings()
		{
			Settings settings = Settings.Default;
			WebProxy proxy = null;
			if (settings.UseProxy) {
				try {
					// An empty port throws FormatException and a port past int's range throws
					// OverflowException. A malformed address throws UriFormatException, which is a
					// FormatException. All of them land in the catch with proxy still null.
					proxy = new WebProxy(settings.ProxyAddress, int.Parse(settings.ProxyPort));
					if (settings.ProxyRequiresPassword)
						proxy.Credentials = new NetworkCredential(settings.ProxyUsername, settings.ProxyPassword, settings.ProxyDomain);
				} catch (Exception ex) when (ex is FormatException || ex is OverflowException) {
					MessageBox.Show(this, "The proxy address or port is not valid, so web requests go direct.", "Web Proxy", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				}
			}
			// Null makes requests go direct.
			WebRequest.DefaultWebProxy = proxy;
		}

		/// <summary>
		/// Adds the programme of the episode URL once; its row follows the download's status.
		/// </summary>
		private void btnAdd_Click(object sender, EventArgs e)
		{
			// An empty result marks a URL that gives no id; for example
			// .../iplayer/episode/b0000001/x gives b0000001.
			string programId = Download.CalculateProgramIdFromUrl(txtUrl.Text);
			if (programId == string.Empty) {
				MessageBox.Show(this, "Please enter an episode URL such as http://www.bbc.co.uk/iplayer/episode/<id>/<name>.", "Add", MessageBoxButtons.OK, MessageBoxIcon.Information);
				return;
			}
			// A programme already in the list is ignored without a message.
			if (_downloads.Contains(programId))
				return;

			Download download = new Download(programId);
			// Each status change, from whatever thread raises it, redraws this row.
			download.StatusChanged += new EventHandler<DownloadEventArgs>(DownloadStatusChanged);
			_downloads.Add(download);
			// Four empty cells, one per column, so ShowDownload can set SubItems 0 to 3. Name is
			// the key that ShowDownload and Remove look the row up by, and Tag carries the
			// Download that the buttons act on.
			ListViewItem item = new ListViewItem(new string[4]);
			item.Name = programId;
			item.Tag = download;
			lvwDownloads.Items.Add(item);
			ShowDownload(download);
		}

		private void btnRemove_Click(object sender, EventArgs e)
		{
			// Removing an item takes it out of SelectedItems, so the loop keeps taking the first
			// one until none is left.
			while (lvwDownloads.SelectedItems.Count > 0) {
				ListViewItem item = lvwDownloads.SelectedItems[0];
				_downloads.Remove(item.Name);
				lvwDownloads.Items.Remove(item);
			}
		}

		/// <summary>
		/// Downloads the selected programmes that are new, failed or paused, one after another, on
		/// a background thread.
		/// </summary>
		private void btnStart_Click(object sender, EventArgs e)
		{
			_downloads.ResetRetryCount();
			List<Download> selected = new List<Download>();
			// Copied on the window's thread, because the worker must not touch the list view.
			foreach (ListViewItem item in lvwDownloads.SelectedItems)
				selected.Add((Download)item.Tag);
			Settings settings = Settings.Default;
			string arguments = "-S iplayer-dl -d \"" + settings.DownloadFolder + "\" ";
			if (settings.UseProxy)
				arguments += "-p " + settings.ProxyAddress + ":" + settings.ProxyPort + " ";

			Thread worker = new Thread(delegate() {
				foreach (Download download in selected) {
					lock (_runLock) {
						// Checked under the lock when the download's turn comes, so a download
						// that an earlier batch has finished meanwhile is not run again.
						if (!_closing && (download.Status == DownloadStatus.None || download.Status == DownloadStatus.Failed || download.Status == DownloadStatus.Paused))
							RunDownload(download, arguments);
					}
				}
			});
			// Background, so a running worker does not keep the process alive after the window
			// closes.
			worker.IsBackground = true;
			worker.Start();
		}

		/// <summary>
		/// Runs iplayer-dl for the download, again while it is not available and has had fewer
		/// than three tries. A paused download resumes from its partial file.
		/// </summary>
		private void RunDownload(Download download, string arguments)
		{
			// Resuming instead of Starting marks a run that continues a paused download.
			download.Status = download.Status == DownloadStatus.Paused ? DownloadStatus.Resuming : DownloadStatus.Starting;
			bool again;
			// Each pass uses a fresh wrapper; only the DownloadNotAvailable handler sets again to
			// true.
			do {
				again = false;
				using (RubyWrapper wrapper = new RubyWrapper()) {
					wrapper.ProgramId = download.ProgramId;
					wrapper.DownloadStart += delegate { download.Status = DownloadStatus.Dowloading; };
					wrapper.Progress += delegate(object sender, ProgressChangedEventArgs e) {
						// The percentage arrives in tenths, so 1000 is shown as 100.0 %.
						download.Progress = e.ProgressPercentage / 10.0;
						ShowDownload(download);
					};
					wrapper.DownloadComplete += delegate { download.Status = DownloadStatus.Complete; };
					wrapper.DownloadNotAvailable += delegate {
						// Pause and closing end the program, which then looks not available.
						if (download.Status == DownloadStatus.Paused || _closing)
							return;
						// Tries count up to three. After the third failure RetryCount is 3, again
						// is false and the status becomes NotAvailable.
						download.RetryCount++;
						again = download.RetryCount < 3;
						if (!again)
							download.Status = DownloadStatus.NotAvailable;
					};
					// Published before Run so that Pause and closing can reach this run.
					_wrapper = wrapper;
					try {
						wrapper.Run("ruby", arguments + download.ProgramId, 0);
					} catch (Exception) {
						// A program that cannot be started throws here, as an Exception around a
						// Win32Exception, which marks the download Failed with no retry.
						again = false;
						download.Status = DownloadStatus.Failed;
					}
				}
			} while (again);
		}

		/// <summary>
		/// Pauses the selected download that is downloading; it keeps its progress and partial file.
		/// </summary>
		private void btnPause_Click(object sender, EventArgs e)
		{
			foreach (ListViewItem item in lvwDownloads.SelectedItems) {
				Download download = (Download)item.Tag;
				// Only a download in the Dowloading state is paused, and the call goes to
				// _wrapper, the wrapper of the one running download.
				if (download.Status == DownloadStatus.Dowloading) {
					// Paused first, so that the ended program's output is not taken for a failure.
					download.Pause();
					_wrapper.Pause();
				}
			}
		}

		private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			// Set before disposing, so the ended program's not-available report is not retried and
			// the worker skips the rest of its list.
			_closing = true;
			if (_wrapper != null)
				_wrapper.Dispose();
		}

		/// <summary>
		/// Shows the selected download's summary and loads its image, through the proxy, in the
		/// background.
		/// </summary>
		private void lvwDownloads_SelectedIndexChanged(object sender, EventArgs e)
		{
			Download download = lvwDownloads.SelectedItems.Count > 0 ? (Download)lvwDownloads.SelectedItems[0].Tag : null;
			txtSummary.Text = download != null ? download.Summary : string.Empty;
			// Cleared first, so the previous selection's image never stays beside another summary.
			picImage.Image = null;
			if (download == null || download.ImageUrl == null)
				return;

			WebClient client = new WebClient();
			client.DownloadDataCompleted += delegate(object s, DownloadDataCompletedEventArgs args) {
				// The image arrives later and is shown only if the same download is still the
				// first selected one, so a slow reply for an earlier selection is dropped.
				if (args.Error == null && lvwDownloads.SelectedItems.Count > 0 && lvwDownloads.SelectedItems[0].Tag == download)
					picImage.Image = Image.FromStream(new MemoryStream(args.Result));
			};
			client.DownloadDataAsync(new Uri(download.ImageUrl));
		}

		private void DownloadStatusChanged(object sender, DownloadEventArgs e)
		{
			ShowDownload(e.Download);
		}

		/// <summary>
		/// Shows the download in its row; from another thread, on the window's thread.
		/// </summary>
		private void ShowDownload(Download download)
		{
			// Status and progress events come from the worker thread. BeginInvoke queues the call
			// without blocking the worker, and nothing is queued once closing has begun.
			if (InvokeRequired) {
				if (!_closing)
					BeginInvoke(new Action<Download>(ShowDownload), download);
				return;
			}
			ListViewItem item = lvwDownloads.Items[download.ProgramId];
			// A row that was removed while its download still reports is skipped.
			if (item == null)
				return;

			// A programme with no title shows its id instead.
			item.SubItems[0].Text = string.IsNullOrEmpty(download.Title) ? download.ProgramId : download.Title;
			item.SubItems[1].Text = download.Duration.ToString("HH:mm:ss");
			item.SubItems[2].Text = download.Status.ToString();
			// For example, 12.34 shows as 12.3 %.
			item.SubItems[3].Text = download.Progress.ToString("0.0") + " %";
		}

		/// <summary>
		/// Cancel leaves the settings as they were; OK saves them and applies the proxy at once.
		/// </summary>
		private void btnOptions_Click(object sender, EventArgs e)
		{
			Settings settings = Settings.Default;
			using (OptionsForm options = new OptionsForm()) {
				options.DownloadFolder = settings.DownloadFolder;
				options.UseProxy = settings.UseProxy;
				options.ProxyAddress = settings.ProxyAddress;
				options.ProxyPort = settings.ProxyPort;
				options.ProxyDomain = settings.ProxyDomain;
				options.ProxyRequiresPassword = settings.ProxyRequiresPassword;
				options.ProxyUserName = settings.ProxyUsername;
				options.ProxyPassword = settings.ProxyPassword;
				// Cancel returns before anything is copied back, so the settings and the current
				// proxy stay as they were.
				if (options.ShowDialog(this) != DialogResult.OK)
					return;

				settings.DownloadFolder = options.DownloadFolder;
				settings.UseProxy = options.UseProxy;
				settings.ProxyAddress = options.ProxyAddress;
				settings.ProxyPort = options.ProxyPort;
				settings.ProxyDomain = options.ProxyDomain;
				settings.ProxyRequiresPassword = options.ProxyRequiresPassword;
				settings.ProxyUsername = options.ProxyUserName;
				settings.ProxyPassword = options.ProxyPassword;
				settings.Save();
			}
			// Reached only after OK.
			ApplyProxySettings();
		}

		#region Windows Forms Designer generated code
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
				components.Dispose();

			base.Dispose(disposing);
		}

		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.Label lblUrl;
		private System.Windows.Forms.TextBox txtUrl;
		private System.Windows.Forms.Button btnAdd;
		private System.Windows.Forms.ListView lvwDownloads;
		private System.Windows.Forms.ColumnHeader colTitle;
		private System.Windows.Forms.ColumnHeader colDuration;
		private System.Windows.Forms.ColumnHeader colStatus;
		private System.Windows.Forms.ColumnHeader colProgress;
		private System.Windows.Forms.PictureBox picImage;
		private System.Windows.Forms.TextBox txtSummary;
		private System.Windows.Forms.Button btnRemove;
		private System.Windows.Forms.Button btnStart;
		private System.Windows.Forms.Button btnPause;
		private System.Windows.Forms.Button btnOptions;

		private void InitializeComponent()
		{
			lblUrl = new System.Windows.Forms.Label();
			txtUrl = new System.Windows.Forms.TextBox();
			btnAdd = new System.Windows.Forms.Button();
			lvwDownloads = new System.Windows.Forms.ListView();
			colTitle = new System.Windows.Forms.ColumnHeader();
			colDuration = new System.Windows.Forms.ColumnHeader();
			colStatus = new System.Windows.Forms.ColumnHeader();
			colProgress = new System.Windows.Forms.ColumnHeader();
			picImage = new System.Windows.Forms.PictureBox();
			txtSummary = new System.Windows.Forms.TextBox();
			btnRemove = new System.Windows.Forms.Button();
			btnStart = new System.Windows.Forms.Button();
			btnPause = new System.Windows.Forms.Button();
			btnOptions = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(picImage)).BeginInit();
			SuspendLayout();
			// 
			// lblUrl
			// 
			lblUrl.AutoSize = true;
			lblUrl.Location = new System.Drawing.Point(10, 14);
			lblUrl.Name = "lblUrl";
			lblUrl.Size = new System.Drawing.Size(72, 13);
			lblUrl.TabIndex = 0;
			lblUrl.Text = "Episode URL:";
			// 
			// txtUrl
			// 
			txtUrl.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left) 
			            | AnchorStyles.Right)));
			txtUrl.Location = new System.Drawing.Point(88, 11);
			txtUrl.Name = "txtUrl";
			txtUrl.Size = new System.Drawing.Size(426, 20);
			txtUrl.TabIndex = 1;
			// 
			// btnAdd
			// 
			btnAdd.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
			btnAdd.Location = new System.Drawing.Point(520, 9);
			btnAdd.Name = "btnAdd";
			btnAdd.Size = new System.Drawing.Size(75, 23);
			btnAdd.TabIndex = 2;
			btnAdd.Text = "Add";
			btnAdd.UseVisualStyleBackColor = true;
			btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
			// 
			// lvwDownloads
			// 
			lvwDownloads.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom) 
			            | AnchorStyles.Left) 
			            | AnchorStyles.Right)));
			lvwDownloads.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
			            colTitle,
			            colDuration,
			            colStatus,
			            colProgress});
			lvwDownloads.FullRowSelect = true;
			lvwDownloads.HideSelection = false;
			lvwDownloads.Location = new System.Drawing.Point(10, 40);
			lvwDownloads.Name = "lvwDownloads";
			lvwDownloads.Size = new System.Drawing.Size(585, 220);
			lvwDownloads.TabIndex = 3;
			lvwDownloads.UseCompatibleStateImageBehavior = false;
			lvwDownloads.View = System.Windows.Forms.View.Details;
			lvwDownloads.SelectedIndexChanged += new System.EventHandler(this.lvwDownloads_SelectedIndexChanged);
			// 
			// colTitle
			// 
			colTitle.Text = "Title";
			colTitle.Width = 290;
			// 
			// colDuration
			// 
			colDuration.Text = "Duration";
			colDuration.Width = 80;
			// 
			// colStatus
			// 
			colStatus.Text = "Status";
			colStatus.Width = 110;
			// 
			// colProgress
			// 
			colProgress.Text = "Progress";
			colProgress.Width = 80;
			// 
			// picImage
			// 
			picImage.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
			picImage.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			picImage.Location = new System.Drawing.Point(10, 268);
			picImage.Name = "picImage";
			picImage.Size = new System.Drawing.Size(160, 90);
			picImage.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
			picImage.TabIndex = 4;
			picImage.TabStop = false;
			// 
			// txtSummary
			// 
			txtSummary.Anchor = ((AnchorStyles)(((AnchorStyles.Bottom | AnchorStyles.Left) 
			            | AnchorStyles.Right)));
			txtSummary.Location = new System.Drawing.Point(178, 268);
			txtSummary.Multiline = true;
			txtSummary.Name = "txtSummary";
			txtSummary.ReadOnly = true;
			txtSummary.Size = new System.Drawing.Size(417, 90);
			txtSummary.TabIndex = 5;
			// 
			// btnRemove
			// 
			btnRemove.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
			btnRemove.Location = new System.Drawing.Point(10, 366);
			btnRemove.Name = "btnRemove";
			btnRemove.Size = new System.Drawing.Size(75, 23);
			btnRemove.TabIndex = 6;
			btnRemove.Text = "Remove";
			btnRemove.UseVisualStyleBackColor = true;
			btnRemove.Click += new System.EventHandler(this.btnRemove_Click);
			// 
			// btnStart
			// 
			btnStart.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
			btnStart.Location = new System.Drawing.Point(91, 366);
			btnStart.Name = "btnStart";
			btnStart.Size = new System.Drawing.Size(75, 23);
			btnStart.TabIndex = 7;
			btnStart.Text = "Start";
			btnStart.UseVisualStyleBackColor = true;
			btnStart.Click += new System.EventHandler(this.btnStart_Click);
			// 
			// btnPause
			// 
			btnPause.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
			btnPause.Location = new System.Drawing.Point(172, 366);
			btnPause.Name = "btnPause";
			btnPause.Size = new System.Drawing.Size(75, 23);
			btnPause.TabIndex = 8;
			btnPause.Text = "Pause";
			btnPause.UseVisualStyleBackColor = true;
			btnPause.Click += new System.EventHandler(this.btnPause_Click);
			// 
			// btnOptions
			// 
			btnOptions.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
			btnOptions.Location = new System.Drawing.Point(520, 366);
			btnOptions.Name = "btnOptions";
			btnOptions.Size = new System.Drawing.Size(75, 23);
			btnOptions.TabIndex = 9;
			btnOptions.Text = "Options...";
			btnOptions.UseVisualStyleBackColor = true;
			btnOptions.Click += new System.EventHandler(this.btnOptions_Click);
			// 
			// MainForm
			// 
			AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			ClientSize = new System.Drawing.Size(605, 398);
			Controls.Add(lblUrl);
			Controls.Add(txtUrl);
			Controls.Add(btnAdd);
			Controls.Add(lvwDownloads);
			Controls.Add(picImage);
			Controls.Add(txtSummary);
			Controls.Add(btnRemove);
			Controls.Add(btnStart);
			Controls.Add(btnPause);
			Controls.Add(btnOptions);
			Name = "MainForm";
			Text = "iPlayer Downloader";
			FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
			((System.ComponentModel.ISupportInitialize)(picImage)).EndInit();
			ResumeLayout(false);
			PerformLayout();
		}
		#endregion
	}
}
