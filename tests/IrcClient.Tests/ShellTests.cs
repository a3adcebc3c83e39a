using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using CALVOLIO;
using Xunit;

namespace IrcClient.Tests
{
	/// <summary>The main window (issue 3): started as Main starts it, behind the licence check.</summary>
	public class ShellTests
	{
		/// <summary>A data folder whose configuration file holds the given text.</summary>
		static string FolderWith(string config)
		{
			string folder = Harness.NewFolder();
			File.WriteAllText(Path.Combine(folder, IrcControl.NamesText), config);
			return folder;
		}

		[Fact]
		public void StartShowsTheStatusTabWithTheStartupLines()
		{
			// Behind the licence check LoadConf writes no notice (only when !IsVisible); the
			// startup lines are those of the OnStart group.
			IrcControl irc = Harness.Start(FolderWith("[OnStart]\n /echo started up\n"));
			try
			{
				ChatControl status = ((IrcControl.IrcConnection)irc.Sessions[0]).View;
				Assert.True(irc.LeftDock.ContainsPage(status.tree));
				Assert.Contains("started up", status.output.Text);
				// The docks show multi-line tabs with tooltips, as PanelMultiLine and PanelBalloon say.
				Assert.True(irc.LeftDock.GetMultiline() && irc.LeftDock.GetShowToolTips());
			}
			finally { Harness.Stop(irc); }
		}

		[Fact]
		public void LongOutputGrowsTheTextAndKeepsTheNewestLineInView()
		{
			IrcControl irc = Harness.Start();
			try
			{
				ScrollableRichTextBox output = ((IrcControl.IrcConnection)irc.Sessions[0]).View.output;
				for (int i = 0; i < 100; i++)
					irc.SendCommand("/echo line " + i);
				Assert.True(output.GetScrollMaximum() > 0);
				Assert.Equal(output.GetScrollMaximum(), output.GetScrollValue());

				// Past the line limit the oldest lines go; a line printed then, while the user has a
				// selection, ends the text in its own colour and leaves the kept text's colour.
				while (output.GetLineCount() <= output.GetMaxLength())
					irc.SendCommand("/echo more");
				output.SelectRange(0, 4);
				((IrcControl.IrcConnection)irc.Sessions[0]).WriteLine(17, "error line");
				output.SelectRange(output.GetTextEnd() - 1, 1);
				Assert.Equal(IrcControl.ColorPalette.GetColor(17).ToArgb(), output.GetSelectionColor().ToArgb());
				output.SelectRange(0, 1);
				Assert.Equal(IrcControl.ColorPalette.GetColor(12).ToArgb(), output.GetSelectionColor().ToArgb());
			}
			finally { Harness.Stop(irc); }
		}

		[Fact]
		public void TrayIconShowsWhenTheConfigurationAsksAndHidesOnClose()
		{
			IrcControl irc = Harness.Start();
			Assert.True(irc.TrayIcon.Visible);
			Harness.Stop(irc);
			Assert.False(irc.TrayIcon.Visible);

			irc = Harness.Start(FolderWith("[Options]\n WindowTrayIcon Off\n"));
			try { Assert.False(irc.TrayIcon.Visible); }
			finally { Harness.Stop(irc); }
		}

		[Fact]
		public void TrayMenuListsTheWindowsAndATrayClickBringsBackTheMinimizedWindow()
		{
			IrcControl irc = Harness.Start();
			try
			{
				typeof(ContextMenu).GetMethod("OnPopup", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(irc.trayContextMenu, new object[] { EventArgs.Empty });
				Assert.Equal("Tree", irc.trayContextMenu.MenuItems[0].Text);
				Assert.Equal("Exit", irc.trayContextMenu.MenuItems[irc.trayContextMenu.MenuItems.Count - 1].Text);

				Form form = irc.FindForm();
				form.WindowState = FormWindowState.Minimized;
				form.Visible = false;
				typeof(NotifyIcon).GetMethod("OnMouseClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(irc.TrayIcon, new object[] { new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0) });
				Assert.True(form.Visible);
				Assert.Equal(FormWindowState.Normal, form.WindowState);
			}
			finally { Harness.Stop(irc); }
		}

		[Fact]
		public void ToolBarAndStatusBarGoOffAndOnAgain()
		{
			IrcControl irc = Harness.Start();
			try
			{
				irc.SendCommand("/setconf WindowToolBar Off");
				irc.SendCommand("/setconf WindowStatusBar Off");
				Assert.False(irc.ToolBar.Visible);
				Assert.Empty(irc.ToolBar.Buttons);
				Assert.False(irc.StatusBar.Visible);
				irc.SendCommand("/setconf WindowToolBar On");
				irc.SendCommand("/setconf WindowStatusBar On");
				Assert.True(irc.ToolBar.Buttons.Count > 0);
				Assert.Equal(4, irc.StatusBar.Panels.Count);
			}
			finally { Harness.Stop(irc); }
		}

		[Fact]
		public void LoadedSettingsPlaceTheSidePanelAndOpenOnlyTheShownPanels()
		{
			IrcControl irc = Harness.Start(FolderWith("[Options]\n VerticalPanelDocking Right\n ShowRaw Off\n"));
			try
			{
				Assert.Equal(DockStyle.Right, irc.BottomDock.Dock);
				Assert.Equal(DockStyle.Right, irc.Splitter.Dock);
				Assert.NotNull(irc.treeWindow);
				Assert.Null(irc.rawWindow);
			}
			finally { Harness.Stop(irc); }
		}

		[Fact]
		public void AltDigitSelectsThatPageOfTheDock()
		{
			IrcControl irc = Harness.Start();
			try
			{
				irc.AddSession();
				DockableTabControl dock = irc.LeftDock;
				TabPageHost second = ((IrcControl.IrcConnection)irc.Sessions[1]).View.tree;
				int n = dock.pages.IndexOf(second) + 1;
				Assert.True(dock.ProcessKey(Keys.Alt | (Keys.D0 + n)));
				Assert.Same(second, dock.GetSelectedPage());
				// A digit past the last page is left to the normal key handling.
				Assert.False(dock.ProcessKey(Keys.Alt | (Keys.D0 + dock.pages.Count + 1)));
			}
			finally { Harness.Stop(irc); }
		}

		[Fact]
		public void ClosingTheWindowClosesTheConnections()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			IrcControl irc = Harness.Start();
			irc.SendCommand("/setconf QuitMessage leaving now");
			irc.SendCommand("/server " + Harness.Host + " " + ((IPEndPoint)listener.LocalEndpoint).Port);
			Assert.True(Harness.Pump(() => listener.Pending()));
			using (TcpClient peer = listener.AcceptTcpClient())
			{
				Assert.True(Harness.Pump(() => ((IrcControl.IrcConnection)irc.Sessions[0]).IsConnected()));
				Harness.Stop(irc);
				// The registration lines and the QUIT, then the end of the stream; a live
				// connection times out.
				peer.ReceiveTimeout = 10000;
				MemoryStream read = new MemoryStream();
				peer.GetStream().CopyTo(read);
				string text = Encoding.Default.GetString(read.ToArray());
				Assert.Contains("\nQUIT :", text);
				Assert.Contains("leaving now", text);
			}
			listener.Stop();
		}
	}
}
