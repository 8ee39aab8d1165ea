/*
 * Drives the sniffer capture dialog Form2 through its controls, then feeds text through the
 * example program's Log and checks the tx and rx files and the counters. Each test has a temporary
 * folder of its own, deleted in Dispose.
 */
using System;
using System.IO;
using System.Windows.Forms;
using velnotec.mimeRia.Sniffer;
using Xunit;

namespace mimeRia.Tests
{
	[Collection("Controller")] // a message box of the controller tests, modal in the whole process, would disable the dialog
	public class SnifferTests : IDisposable
	{
		readonly string myDir = Path.Combine(Path.GetTempPath(), "sniffer-" + Guid.NewGuid().ToString("N"));
		readonly string myTx, myRx;

		public SnifferTests()
		{
			Directory.CreateDirectory(myDir);
			myTx = Path.Combine(myDir, "tx.log");
			myRx = Path.Combine(myDir, "rx.log");
		}

		public void Dispose()
		{
			Directory.Delete(myDir, true);
		}

		static T Find<T>(Form form, string name) where T : Control
		{
			// Searches nested controls too and takes the first match; a missing name throws at the
			// index.
			return (T)form.Controls.Find(name, true)[0];
		}

		// Shows the dialog as the example does, sets the file boxes, switches both directions on and clicks OK.
		static Form2 Choose(string tx, string rx, Form2 capture = null)
		{
			// ShowDialog blocks until the form closes, so the controls are filled from the Shown
			// handler and the OK click closes it; the handler is removed afterwards so a form
			// passed in again does not run it twice.
			capture = capture ?? new Form2();
			EventHandler onShown = (s, e) =>
			{
				Find<TextBox>(capture, "tbTXData").Text = tx;
				Find<TextBox>(capture, "tbRXData").Text = rx;
				Find<CheckBox>(capture, "cbTXData").Checked = true;
				Find<CheckBox>(capture, "cbRXData").Checked = true;
				Find<Button>(capture, "bOK").PerformClick();
			};
			capture.Shown += onShown;
			capture.ShowDialog();
			capture.Shown -= onShown;
			return capture;
		}

		[Fact]
		public void ChosenFilesReceiveThePayloadsAndCountersCountThem()
		{
			Form2 capture = Choose(myTx, myRx);
			// The newline is not written: "hello\nworld!" has 12 characters, and 11 reach each
			// file and each counter.
			SnifferExample.Program.Log(capture, "hello\nworld!");
			Assert.Equal("helloworld!", File.ReadAllText(myTx));
			Assert.Equal("helloworld!", File.ReadAllText(myRx));
			Assert.Equal(11UL, capture.CounterTX);
			Assert.Equal(11UL, capture.CounterRX);
		}

		[Fact]
		public void OkClearsADirectionWithoutAFile()
		{
			Form2 capture = Choose(myTx, "");
			// OK unchecked the rx direction and cleared its box, as its file name was empty, so no
			// rx file is made.
			Assert.False(Find<CheckBox>(capture, "cbRXData").Checked);
			Assert.Equal("", capture.Controls.Find("tbRXData", true)[0].Text);
			Assert.True(capture.isEnabled);
			SnifferExample.Program.Log(capture, "abc");
			Assert.Equal("abc", File.ReadAllText(myTx));
			Assert.False(File.Exists(myRx));
		}

		[Fact]
		public void SwitchingOffStopsWriting()
		{
			Form2 capture = Choose(myTx, myRx);
			SnifferExample.Program.Log(capture, "one");
			capture.ToggleLogging(false);
			Assert.False(capture.isEnabled);
			SnifferExample.Program.Log(capture, "two");
			Assert.Equal("one", File.ReadAllText(myTx));
			Assert.Equal("one", File.ReadAllText(myRx));
		}
	}
}
