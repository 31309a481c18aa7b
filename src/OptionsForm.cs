/*
 * A modal dialog for editing the download folder and web proxy settings, which hands values to and
 * from its caller through its properties. The caller sets the properties before showing the form,
 * the Load handler copies them into the controls, and only the OK click copies the controls back.
 * Cancel, or closing the window, leaves the properties as the caller set them. The two check boxes
 * switch the proxy panel and the nested password panel on and off.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace IPlayerDownloader
{
	public class OptionsForm : Form
	{
		/// <summary>
		/// Backing fields shared by the properties, the Load handler and the OK handler. The port
		/// is kept as plain text and is not checked as a number here.
		/// </summary>
		private string _downloadFolder;
		private bool _useProxy;
		private string _proxyAddress;
		private string _proxyPort;
		private string _proxyDomain;
		private bool _proxyRequiresPassword;
		private string _proxyUsername;
		private string _proxyPassword;
		#region Properties
		public string DownloadFolder {
			get { return _downloadFolder; }
			set { _downloadFolder = value; }
		}
		
		public bool UseProxy {
			get { return _useProxy; }
			set { _useProxy = value; }
		}
		
		public string ProxyAddress {
			get { return _proxyAddress; }
			set { _proxyAddress = value; }
		}
		
		public string ProxyPort {
			get { return _proxyPort; }
			set { _proxyPort = value; }
		}
		
		public string ProxyDomain {
			get { return _proxyDomain; }
			set { _proxyDomain = value; }
		}
		
		public bool ProxyRequiresPassword {
			get { return _proxyRequiresPassword; }
			set { _proxyRequiresPassword = value; }
		}
		
		public string ProxyUserName {
			get { return _proxyUsername; }
			set { _proxyUsername = value; }
		}
		
		public string ProxyPassword {
			get { return _proxyPassword; }
			set { _proxyPassword = value; }
		}
		#endregion

		public OptionsForm()
		{
			InitializeComponent();
		}
		
		/// <summary>
		/// Only the inner password panel follows this box. It sits inside the proxy panel, so it is
		/// still disabled whenever the proxy panel is.
		/// </summary>
		void ChkPasswordCheckedChanged(object sender, EventArgs e)
		{
			pnlWebProxyPassword.Enabled = chkPassword.Checked;
		}
		
		/// <summary>
		/// Every control is copied, even those in disabled panels, so proxy details typed earlier
		/// are kept while the proxy is switched off. The button's DialogResult is OK, so ShowDialog
		/// returns OK.
		/// </summary>
		private void btnOK_Click(object sender, System.EventArgs e)
		{
			_downloadFolder = txtDownloadFolder.Text;
			_useProxy = chkUseProxy.Checked;
			_proxyAddress = txtAddress.Text;
			_proxyPort = txtPort.Text;
			_proxyDomain = txtDomain.Text;
			_proxyRequiresPassword = chkPassword.Checked;
			_proxyUsername = txtUsername.Text;
			_proxyPassword = txtPassword.Text;
			this.Close();
		}
		
		/// <summary>
		/// The picked path goes only into the text box. The DownloadFolder property changes only if
		/// OK is clicked afterwards.
		/// </summary>
		private void btnDownloadFolder_Click(object sender, System.EventArgs e)
		{
			FolderBrowserDialog fbd = new FolderBrowserDialog();
			DialogResult res = fbd.ShowDialog();
			
			if (res == DialogResult.OK)
				this.txtDownloadFolder.Text = fbd.SelectedPath;
			fbd.Dispose();
		}
		
		/// <summary>
		/// Closes without writing back, so the properties keep their values from before the form
		/// was shown.
		/// </summary>
		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}
		
		/// <summary>
		/// Setting Checked raises CheckedChanged only when the value changes. With _useProxy false,
		/// the box is already unchecked, so no event fires and the proxy panel, enabled by default,
		/// would stay on. That is why the panels are also set directly.
		/// </summary>
		void OptionsFormLoad(object sender, EventArgs e)
		{
			txtDownloadFolder.Text = _downloadFolder;
			chkUseProxy.Checked = _useProxy;
			txtAddress.Text = _proxyAddress;
			txtPort.Text = _proxyPort;
			txtDomain.Text = _proxyDomain;
			chkPassword.Checked = _proxyRequiresPassword;
			txtUsername.Text = _proxyUsername;
			txtPassword.Text = _proxyPassword;
			pnlWebProxy.Enabled = _useProxy;
			pnlWebProxyPassword.Enabled = _proxyRequiresPassword;
		}
		
		void ChkUseProxyCheckedChanged(object sender, EventArgs e)
		{
			pnlWebProxy.Enabled = chkUseProxy.Checked;
		}
		#region Windows Forms Designer generated code
		/// <summary>
		/// Releases the designer's component container before the base form.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
				components.Dispose();
			
			base.Dispose(disposing);
		}

		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.Label lblAddress;
		private System.Windows.Forms.Label lblPort;
		private System.Windows.Forms.TextBox txtAddress;
		private System.Windows.Forms.TextBox txtPort;
		private System.Windows.Forms.CheckBox chkPassword;
		private System.Windows.Forms.Panel pnlWebProxyPassword;
		private System.Windows.Forms.TextBox txtPassword;
		private System.Windows.Forms.Label lblUsername;
		private System.Windows.Forms.Label lblPassword;
		private System.Windows.Forms.TextBox txtUsername;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.TabControl tabControl1;
		private System.Windows.Forms.TabPage tabMain;
		private System.Windows.Forms.TabPage tabWebProxy;
		private System.Windows.Forms.Button btnDownloadFolder;
		private System.Windows.Forms.TextBox txtDownloadFolder;
		private System.Windows.Forms.Label lblDownloadFolder;
		private System.Windows.Forms.TextBox txtDomain;
		private System.Windows.Forms.Label lblDomain;
		private System.Windows.Forms.Panel pnlWebProxy;
		private System.Windows.Forms.CheckBox chkUseProxy;

		private void InitializeComponent()
		{
			lblAddress = new System.Windows.Forms.Label();
			lblPort = new System.Windows.Forms.Label();
			txtAddress = new System.Windows.Forms.TextBox();
			txtPort = new System.Windows.Forms.TextBox();
			chkPassword = new System.Windows.Forms.CheckBox();
			pnlWebProxyPassword = new System.Windows.Forms.Panel();
			txtPassword = new System.Windows.Forms.TextBox();
			lblUsername = new System.Windows.Forms.Label();
			lblPassword = new System.Windows.Forms.Label();
			txtUsername = new System.Windows.Forms.TextBox();
			btnCancel = new System.Windows.Forms.Button();
			btnOK = new System.Windows.Forms.Button();
			tabControl1 = new System.Windows.Forms.TabControl();
			tabMain = new System.Windows.Forms.TabPage();
			btnDownloadFolder = new System.Windows.Forms.Button();
			txtDownloadFolder = new System.Windows.Forms.TextBox();
			lblDownloadFolder = new System.Windows.Forms.Label();
			tabWebProxy = new System.Windows.Forms.TabPage();
			txtDomain = new System.Windows.Forms.TextBox();
			lblDomain = new System.Windows.Forms.Label();
			chkUseProxy = new System.Windows.Forms.CheckBox();
			pnlWebProxy = new System.Windows.Forms.Panel();
			pnlWebProxyPassword.SuspendLayout();
			tabControl1.SuspendLayout();
			tabMain.SuspendLayout();
			tabWebProxy.SuspendLayout();
			pnlWebProxy.SuspendLayout();
			SuspendLayout();
			// 
			// lblAddress
			// 
			lblAddress.AutoSize = true;
			lblAddress.Location = new System.Drawing.Point(10, 17);
			lblAddress.Name = "lblAddress";
			lblAddress.Size = new System.Drawing.Size(48, 13);
			lblAddress.TabIndex = 0;
			lblAddress.Text = "Address:";
			// 
			// lblPort
			// 
			lblPort.AutoSize = true;
			lblPort.Location = new System.Drawing.Point(10, 45);
			lblPort.Name = "lblPort";
			lblPort.Size = new System.Drawing.Size(29, 13);
			lblPort.TabIndex = 1;
			lblPort.Text = "Port:";
			// 
			// txtAddress
			// 
			txtAddress.Location = new System.Drawing.Point(74, 14);
			txtAddress.Name = "txtAddress";
			txtAddress.Size = new System.Drawing.Size(188, 20);
			txtAddress.TabIndex = 1;
			// 
			// txtPort
			// 
			txtPort.Location = new System.Drawing.Point(74, 40);
			txtPort.Name = "txtPort";
			txtPort.Size = new System.Drawing.Size(58, 20);
			txtPort.TabIndex = 2;
			// 
			// chkPassword
			// 
			chkPassword.AutoSize = true;
			chkPassword.Location = new System.Drawing.Point(8, 102);
			chkPassword.Name = "chkPassword";
			chkPassword.Size = new System.Drawing.Size(140, 17);
			chkPassword.TabIndex = 3;
			chkPassword.Text = "Proxy requires password";
			chkPassword.UseVisualStyleBackColor = true;
			chkPassword.CheckedChanged += new System.EventHandler(ChkPasswordCheckedChanged);
			// 
			// pnlWebProxyPassword
			// 
			pnlWebProxyPassword.Controls.Add(txtPassword);
			pnlWebProxyPassword.Controls.Add(lblUsername);
			pnlWebProxyPassword.Controls.Add(lblPassword);
			pnlWebProxyPassword.Controls.Add(txtUsername);
			pnlWebProxyPassword.Enabled = false;
			pnlWebProxyPassword.Location = new System.Drawing.Point(37, 125);
			pnlWebProxyPassword.Name = "pnlWebProxyPassword";
			pnlWebProxyPassword.Size = new System.Drawing.Size(287, 96);
			pnlWebProxyPassword.TabIndex = 9;
			// 
			// txtPassword
			// 
			txtPassword.Location = new System.Drawing.Point(74, 41);
			txtPassword.Name = "txtPassword";
			txtPassword.Size = new System.Drawing.Size(188, 20);
			txtPassword.TabIndex = 5;
			// 
			// lblUsername
			// 
			lblUsername.AutoSize = true;
			lblUsername.Location = new System.Drawing.Point(10, 16);
			lblUsername.Name = "lblUsername";
			lblUsername.Size = new System.Drawing.Size(58, 13);
			lblUsername.TabIndex = 5;
			lblUsername.Text = "Username:";
			// 
			// lblPassword
			// 
			lblPassword.AutoSize = true;
			lblPassword.Location = new System.Drawing.Point(10, 44);
			lblPassword.Name = "lblPassword";
			lblPassword.Size = new System.Drawing.Size(56, 13);
			lblPassword.TabIndex = 6;
			lblPassword.Text = "Password:";
			// 
			// txtUsername
			// 
			txtUsername.Location = new System.Drawing.Point(74, 13);
			txtUsername.Name = "txtUsername";
			txtUsername.Size = new System.Drawing.Size(188, 20);
			txtUsername.TabIndex = 4;
			// 
			// btnCancel
			// 
			btnCancel.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
			btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			btnCancel.Location = new System.Drawing.Point(190, 291);
			btnCancel.Name = "btnCancel";
			btnCancel.Size = new System.Drawing.Size(85, 24);
			btnCancel.TabIndex = 6;
			btnCancel.Text = "Cancel";
			btnCancel.UseVisualStyleBackColor = true;
			btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// btnOK
			// 
			btnOK.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
			btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			btnOK.Location = new System.Drawing.Point(281, 291);
			btnOK.Name = "btnOK";
			btnOK.Size = new System.Drawing.Size(85, 24);
			btnOK.TabIndex = 7;
			btnOK.Text = "OK";
			btnOK.UseVisualStyleBackColor = true;
			btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// tabControl1
			// 
			tabControl1.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom) 
			            | AnchorStyles.Left) 
			            | AnchorStyles.Right)));
			tabControl1.Controls.Add(tabMain);
			tabControl1.Controls.Add(tabWebProxy);
			tabControl1.Location = new System.Drawing.Point(3, 3);
			tabControl1.Name = "tabControl1";
			tabControl1.SelectedIndex = 0;
			tabControl1.Size = new System.Drawing.Size(363, 286);
			tabControl1.TabIndex = 8;
			// 
			// tabMain
			// 
			tabMain.Controls.Add(btnDownloadFolder);
			tabMain.Controls.Add(txtDownloadFolder);
			tabMain.Controls.Add(lblDownloadFolder);
			tabMain.Location = new System.Drawing.Point(4, 22);
			tabMain.Name = "tabMain";
			tabMain.Padding = new Padding(3);
			tabMain.Size = new System.Drawing.Size(355, 238);
			tabMain.TabIndex = 1;
			tabMain.Text = "Main";
			tabMain.UseVisualStyleBackColor = true;
			// 
			// btnDownloadFolder
			// 
			btnDownloadFolder.Location = new System.Drawing.Point(321, 16);
			btnDownloadFolder.Name = "btnDownloadFolder";
			btnDownloadFolder.Size = new System.Drawing.Size(26, 21);
			btnDownloadFolder.TabIndex = 8;
			btnDownloadFolder.Text = "...";
			btnDownloadFolder.UseVisualStyleBackColor = true;
			btnDownloadFolder.Click += new System.EventHandler(this.btnDownloadFolder_Click);
			// 
			// txtDownloadFolder
			// 
			txtDownloadFolder.Location = new System.Drawing.Point(108, 17);
			txtDownloadFolder.Name = "txtDownloadFolder";
			txtDownloadFolder.Size = new System.Drawing.Size(207, 20);
			txtDownloadFolder.TabIndex = 7;
			// 
			// lblDownloadFolder
			// 
			lblDownloadFolder.AutoSize = true;
			lblDownloadFolder.Location = new System.Drawing.Point(11, 20);
			lblDownloadFolder.Name = "lblDownloadFolder";
			lblDownloadFolder.Size = new System.Drawing.Size(90, 13);
			lblDownloadFolder.TabIndex = 6;
			lblDownloadFolder.Text = "Download Folder:";
			// 
			// tabWebProxy
			// 
			tabWebProxy.Controls.Add(pnlWebProxy);
			tabWebProxy.Controls.Add(chkUseProxy);
			tabWebProxy.Location = new System.Drawing.Point(4, 22);
			tabWebProxy.Name = "tabWebProxy";
			tabWebProxy.Padding = new Padding(3);
			tabWebProxy.Size = new System.Drawing.Size(355, 260);
			tabWebProxy.TabIndex = 0;
			tabWebProxy.Text = "Web Proxy";
			tabWebProxy.UseVisualStyleBackColor = true;
			// 
			// txtDomain
			// 
			txtDomain.Location = new System.Drawing.Point(74, 66);
			txtDomain.Name = "txtDomain";
			txtDomain.Size = new System.Drawing.Size(188, 20);
			txtDomain.TabIndex = 11;
			// 
			// lblDomain
			// 
			lblDomain.AutoSize = true;
			lblDomain.Location = new System.Drawing.Point(10, 71);
			lblDomain.Name = "lblDomain";
			lblDomain.Size = new System.Drawing.Size(46, 13);
			lblDomain.TabIndex = 10;
			lblDomain.Text = "Domain:";
			// 
			// chkUseProxy
			// 
			chkUseProxy.AutoSize = true;
			chkUseProxy.Location = new System.Drawing.Point(6, 6);
			chkUseProxy.Name = "chkUseProxy";
			chkUseProxy.Size = new System.Drawing.Size(74, 17);
			chkUseProxy.TabIndex = 12;
			chkUseProxy.Text = "Use Proxy";
			chkUseProxy.UseVisualStyleBackColor = true;
			chkUseProxy.CheckedChanged += new System.EventHandler(ChkUseProxyCheckedChanged);
			// 
			// pnlWebProxy
			// 
			pnlWebProxy.Controls.Add(txtDomain);
			pnlWebProxy.Controls.Add(lblDomain);
			pnlWebProxy.Controls.Add(pnlWebProxyPassword);
			pnlWebProxy.Controls.Add(txtPort);
			pnlWebProxy.Controls.Add(lblAddress);
			pnlWebProxy.Controls.Add(chkPassword);
			pnlWebProxy.Controls.Add(txtAddress);
			pnlWebProxy.Controls.Add(lblPort);
			pnlWebProxy.Location = new System.Drawing.Point(6, 25);
			pnlWebProxy.Name = "pnlWebProxy";
			pnlWebProxy.Size = new System.Drawing.Size(336, 229);
			pnlWebProxy.TabIndex = 13;
			// 
			// OptionsForm
			// 
			AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			ClientSize = new System.Drawing.Size(373, 320);
			Controls.Add(tabControl1);
			Controls.Add(btnOK);
			Controls.Add(btnCancel);
			FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "OptionsForm";
			Text = "Options";
			Load += new System.EventHandler(OptionsFormLoad);
			pnlWebProxyPassword.ResumeLayout(false);
			pnlWebProxyPassword.PerformLayout();
			tabControl1.ResumeLayout(false);
			tabMain.ResumeLayout(false);
			tabMain.PerformLayout();
			tabWebProxy.ResumeLayout(false);
			tabWebProxy.PerformLayout();
			pnlWebProxy.ResumeLayout(false);
			pnlWebProxy.PerformLayout();
			ResumeLayout(false);
		}
		#endregion
	}
}
