/*
 * Checks that OK on the options dialog saves every setting and installs a matching
 * WebRequest.DefaultWebProxy, that Cancel changes neither, and that a port that is not a number
 * warns and leaves requests direct.
 */
using System.Net;
using System.Windows.Forms;
using IPlayerDownloader.Properties;
using Xunit;

namespace IPlayerDownloader.Tests
{
	public class OptionsTests
	{
		public OptionsTests()
		{
			// Each test starts from the default settings, which use no proxy.
			Settings.Default.Reset();
		}

		static void ChangeOptions(MainForm form, string port, string button)
		{
			Ui.ChangeOptions(form, options => {
				Ui.Type(options, "txtDownloadFolder", "/tmp/programmes");
				Ui.Find<CheckBox>(options, "chkUseProxy").Checked = true;
				Ui.Type(options, "txtAddress", "127.0.0.1");
				Ui.Type(options, "txtPort", port);
				Ui.Type(options, "txtDomain", "home");
				Ui.Find<CheckBox>(options, "chkPassword").Checked = true;
				Ui.Type(options, "txtUsername", "jane");
				Ui.Type(options, "txtPassword", "secret");
			}, button);
		}

		[Fact]
		public void OkSavesTheOptionsAndSetsTheProxyCancelLeavesThem()
		{
			using (MainForm form = Ui.Open()) {
				Assert.Null(WebRequest.DefaultWebProxy);

				ChangeOptions(form, "3128", "btnOK");
				// Reload rereads the saved values, so these asserts show that Save ran.
				Settings.Default.Reload();
				Assert.Equal("/tmp/programmes", Settings.Default.DownloadFolder);
				Assert.True(Settings.Default.UseProxy);
				Assert.Equal("3128", Settings.Default.ProxyPort);
				Assert.Equal("jane", Settings.Default.ProxyUsername);
				WebProxy proxy = Assert.IsType<WebProxy>(WebRequest.DefaultWebProxy);
				Assert.Equal("http://127.0.0.1:3128/", proxy.Address.ToString());
				NetworkCredential credential = Assert.IsType<NetworkCredential>(proxy.Credentials);
				Assert.Equal("jane|secret|home", credential.UserName + "|" + credential.Password + "|" + credential.Domain);

				ChangeOptions(form, "8080", "btnCancel");
				Assert.Equal("3128", Settings.Default.ProxyPort);
				// Cancel keeps the very same proxy object, not just an equal one.
				Assert.Same(proxy, WebRequest.DefaultWebProxy);
			}
		}

		[Fact]
		public void AWrongPortWarnsAndRequestsGoDirect()
		{
			using (MainForm form = Ui.Open()) {
				int warnings = 0;
				Ui.AnswerNextDialog("Web Proxy", message => { warnings++; message.Close(); });
				// An empty port fails int.Parse in ApplyProxySettings, and the timer answers the
				// warning dialog.
				ChangeOptions(form, "", "btnOK");
				Assert.Equal(1, warnings);
				Assert.Null(WebRequest.DefaultWebProxy);
				// The settings are saved before the proxy is applied, so the empty port stays
				// saved.
				Assert.Equal("", Settings.Default.ProxyPort);
			}
		}
	}
}
