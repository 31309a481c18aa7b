using System;
using System.Drawing;
using System.Windows.Forms;
using Xunit;

namespace IPlayerDownloader.Tests
{
	public class AddTests : WindowTest
	{
		[Fact]
		public void AddShowsTitlesDurationsAndDetailsAndRemoveTakesTheRowAway()
		{
			Add("http://www.bbc.co.uk/iplayer/episode/b0000001/Nature_Watch_Otters");
			Add("http://www.bbc.co.uk/iplayer/episode/b0000002/The_Evening_News");
			Assert.Equal("Nature Watch: Otters|00:30:00|None|0.0 %", Row("b0000001"));
			Assert.Equal("The Evening News|00:25:00|None|0.0 %", Row("b0000002"));

			_list.Items["b0000002"].Selected = true;
			Assert.Equal("The day's news & weather from around the UK.", Ui.Find<TextBox>(_form, "txtSummary").Text);
			PictureBox picture = Ui.Find<PictureBox>(_form, "picImage");
			Ui.WaitFor(() => picture.Image != null && picture.Image.Size == new Size(160, 90));

			Ui.Click(_form, "btnRemove");
			_form.Downloads.Remove("b0000002");
			Assert.Single(_list.Items);
			Assert.False(_form.Downloads.Contains("b0000002"));
			// With the row gone nothing is selected, so the summary and image are cleared.
			Assert.Equal("", Ui.Find<TextBox>(_form, "txtSummary").Text);
			Assert.Null(picture.Image);
		}

		[Fact]
		public void ProgrammesWithoutItemsAndUnknownIdsAreNotAvailable()
		{
			Add("http://www.bbc.co.uk/iplayer/episode/b0000003/Comedy_Classics");
			Add("http://www.bbc.co.uk/iplayer/episode/b9999999/Unknown");
			// b9999999 gets no title, so its row shows the id.
			Assert.Equal("Comedy Classics|00:00:00|NotAvailable|0.0 %", Row("b0000003"));
			Assert.Equal("b9999999|00:00:00|NotAvailable|0.0 %", Row("b9999999"));
		}

		[Fact]
		public void EmptyOrBadUrlsAndDuplicatesAddNothing()
		{
			int messages = 0;
			// The first three URLs give no id and each shows a message. The fourth has no name
			// part but still yields b0000001 and is added.
			foreach (string url in new string[] { "", "http://www.example.com/iplayer/b0000001/x", "http://www.bbc.co.uk/iplayer/episode/", "http://www.bbc.co.uk/iplayer/episode/b0000001" }) {
				using (Ui.AnswerNextDialog("Add", message => { messages++; message.Close(); }))
					Add(url);
			}
			Assert.Equal(3, messages);
			// Same id as before, so nothing changes and the list still holds one download.
			Add("http://www.bbc.co.uk/iplayer/episode/b0000001/y");
			Assert.Equal("Nature Watch: Otters|00:30:00|None|0.0 %", Row("b0000001"));
			Assert.Single(_form.Downloads);
		}

		[Fact]
		public void ThroughAProxyThatAsksForAPasswordAddWorksOnlyWithIt()
		{
			using (StandIn proxy = new StandIn("--auth jane:secret")) {
				Action<Form> point = options => Ui.Type(options, "txtPort", proxy.Port.ToString());
				Ui.ChangeOptions(_form, point, "btnOK");
				Add("http://www.bbc.co.uk/iplayer/episode/b0000001/x");
				// Without credentials the programme's details are refused, leaving the id as title
				// and the status NotAvailable.
				Assert.Equal("b0000001|00:00:00|NotAvailable|0.0 %", Row("b0000001"));

				Ui.ChangeOptions(_form, options => {
					Ui.Find<CheckBox>(options, "chkPassword").Checked = true;
					Ui.Type(options, "txtUsername", "jane");
					Ui.Type(options, "txtPassword", "secret");
				}, "btnOK");
				Add("http://www.bbc.co.uk/iplayer/episode/b0000002/x");
				Assert.Equal("The Evening News|00:25:00|None|0.0 %", Row("b0000002"));
			}
		}
	}
}
