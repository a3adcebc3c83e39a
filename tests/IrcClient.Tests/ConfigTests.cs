using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using CALVOLIO;
using Xunit;

namespace IrcClient.Tests
{
	/// <summary>
	/// The configuration (issue 9): settings by command, the configuration file written and read
	/// at the next start, colours and fonts, the groups, the menu file and the lock prompt.
	/// </summary>
	public class ConfigTests
	{
		/// <summary>The text of the status window, where /getconf prints.</summary>
		static string Status(IrcControl irc)
		{
			// Sessions holds the status session first; the cast reaches its View, where /getconf
			// prints.
			return ((IrcControl.IrcConnection)irc.Sessions[0]).View.output.Text;
		}

		[Fact]
		public void SetconfSaveconfAndANewStartReadTheSameBack()
		{
			// A fresh folder, so the second start reads only the file this first run writes.
			string folder = Harness.NewFolder();
			IrcControl irc = Harness.Start(folder);
			try
			{
				irc.SendCommand("/setconf Nick cfgnick");
				irc.SendCommand("/setconf ConnectionRetry 37");
				irc.SendCommand("/setconf AutoAwayTimeout 4321");
				irc.SendCommand("/setconf FileSoundThree three.wav");
				irc.SendCommand("/setconf VerticalPanelDocking Right");
				irc.SendCommand("/setconf AutoLog On");
				irc.SendCommand("/setconf AlarmHighlight SoundSix Blink");
				irc.SendCommand("/saveconf");
			}
			finally
			{
				// Stop runs even if a command throws, so the second start never meets a control
				// left running.
				Harness.Stop(irc);
			}

			// The same folder, so this start reads what /saveconf wrote.
			irc = Harness.Start(folder);
			try
			{
				foreach (string name in new string[] { "Nick", "ConnectionRetry", "AutoAwayTimeout", "FileSoundThree" })
					irc.SendCommand("/getconf " + name);
				string text = Status(irc);
				Assert.Contains("cfgnick", text);
				Assert.Contains("37", text);
				Assert.Contains("4321", text);
				Assert.Contains("three.wav", text);
				// The named flags are stored as one number; "SoundSix Blink" loads back as 14.
				Assert.Equal(14, irc.Config.AlarmHighlight);
				// The loaded dock side is on the window, not only in the store.
				Assert.Equal(DockStyle.Right, irc.BottomDock.Dock);
				Assert.Equal(DockStyle.Right, irc.Splitter.Dock);
				// The status window, opened before the file was read, opens its log.
				Assert.NotNull(((IrcControl.IrcConnection)irc.Sessions[0]).LogWriter);
			}
			finally
			{
				Harness.Stop(irc);
			}
		}

		[Fact]
		public void ClosingTheWindowSavesTheSettings()
		{
			string folder = Harness.NewFolder();
			IrcControl irc = Harness.Start(folder);
			try
			{
				irc.SendCommand("/setconf Nick exitnick");
				// Closing the form is what writes the file here; no /saveconf is sent.
				irc.FindForm().Close();
				// The leading space keeps a line such as "AltNick exitnick" from matching.
				Assert.Contains(" Nick exitnick", File.ReadAllText(Path.Combine(folder, IrcControl.NamesText)));
			}
			finally
			{
				Harness.Stop(irc);
			}
		}

		[Fact]
		public void SetconfTakesEffectAtOnceAndTheToolbarFollows()
		{
			IrcControl irc = Harness.Start();
			try
			{
				Assert.NotNull(irc.treeWindow);
				// Off removes the tree panel at once, so no message pump is needed before the
				// check.
				irc.SendCommand("/setconf ShowTree Off");
				Assert.Null(irc.treeWindow);
				Assert.False(irc.ToolBarHelperInstance.TreeButton.Pushed);
				// Toggle flips the current state, which Off just set.
				irc.SendCommand("/setconf ShowTree Toggle");
				Assert.NotNull(irc.treeWindow);
				Assert.True(irc.ToolBarHelperInstance.TreeButton.Pushed);

				irc.SendCommand("/setconf HorizontalPanelDocking Top");
				Assert.Equal(DockStyle.Top, irc.RightDock.Dock);
				Assert.Equal(DockStyle.Top, irc.rightSplitter.Dock);
				Assert.True(irc.ToolBarHelperInstance.HorizontalTopButton.Pushed);
				// Only one of the dock-side toolbar buttons is pushed at a time.
				Assert.False(irc.ToolBarHelperInstance.BottomDockButton.Pushed);
			}
			finally
			{
				Harness.Stop(irc);
			}
		}

		[Fact]
		public void ResetconfRestoresTheDefaultAndKeepsTheNick()
		{
			IrcControl irc = Harness.Start();
			try
			{
				irc.SendCommand("/setconf Nick keepnick");
				irc.SendCommand("/setconf AltNick othernick");
				irc.SendCommand("/setconf ConnectionRetry 37");
				// Resetting AltNick gives back the default, not an empty value; Nick, never reset,
				// must stay as set.
				irc.SendCommand("/resetconf ConnectionRetry");
				irc.SendCommand("/resetconf AltNick");
				// 100 is the default ConnectionRetry.
				Assert.Equal("100", irc.Config.GetSetting("ConnectionRetry"));
				Assert.Equal(IrcControl.DefaultAltNickname, irc.Config.GetAltNickname());
				Assert.Equal("keepnick", irc.Config.GetNickname());
			}
			finally
			{
				Harness.Stop(irc);
			}
		}

		[Fact]
		public void AColourAndAFontGoThroughSetColorAndParseColorAndBack()
		{
			IrcControl irc = Harness.Start();
			try
			{
				IrcControl.ConfigStore config = irc.Config;
				Color color = Color.FromArgb(255, 10, 20, 30);
				config.SetColor(color, "MessageJoin");
				// Items[0] is the entry only because MessageJoin is the one custom colour so far.
				string entry = (string)config.FindGroup("Colors").Items[0];
				// A colour is stored as its name, then alpha, red, green and blue in decimal.
				Assert.Equal("MessageJoin 255 10 20 30", entry);
				Assert.Equal(color, IrcControl.ConfigStore.ParseColor(entry.Substring("MessageJoin ".Length)));
				// The store's "MessageJoin" is the palette's "Join".
				Assert.Equal(color, IrcControl.ColorPalette.GetColor("Join"));
				config.ResetColor("MessageJoin");
				Assert.Equal(IrcControl.ColorPalette.GetSysColor("Join"), IrcControl.ColorPalette.GetColor("Join"));
				// Resetting the last custom colour removes the whole Colors group, not just its
				// entry.
				Assert.Null(config.FindGroup("Colors"));

				Font font = new Font(FontFamily.GenericSansSerif, 11.5f, FontStyle.Bold | FontStyle.Italic);
				config.SetFont(font, "Channel");
				Font back = config.GetCustomFont("Channel");
				Assert.Equal(font.FontFamily.Name, back.FontFamily.Name);
				// 11.5 is exact in a float, so an exact comparison holds.
				Assert.Equal(11.5f, back.SizeInPoints);
				Assert.Equal(FontStyle.Bold | FontStyle.Italic, back.Style);
				// /setcolor and /setfont reach the open status window at once.
				ChatControl status = ((IrcControl.IrcConnection)irc.Sessions[0]).View;
				irc.SendCommand("/setcolor StatusFill 255 1 2 3");
				Assert.Equal(Color.FromArgb(255, 1, 2, 3), status.output.BackColor);
				// FontToString gives the text form that /setfont reads.
				irc.SendCommand("/setfont Status " + IrcControl.ConfigStore.FontToString(font));
				Assert.Equal(11.5f, status.output.Font.SizeInPoints);
				// The Files colours reach the list and the folder tree, and FilesShowTree hides the tree.
				irc.SendCommand("/show Files");
				FileListView files = irc.dccWindow.Panel.fileList;
				TreeView tree = files.Controls.OfType<TreeView>().Single();
				irc.SendCommand("/setcolor FilesFill 255 4 5 6");
				irc.SendCommand("/setcolor FilesText 255 7 8 9");
				Assert.Equal(Color.FromArgb(255, 4, 5, 6), files.Controls.OfType<ListView>().Single().BackColor);
				Assert.Equal(Color.FromArgb(255, 7, 8, 9), tree.ForeColor);
				Assert.True(tree.Visible);
				irc.SendCommand("/setconf FilesShowTree Off");
				Assert.False(tree.Visible);
				// Malformed input gives null or Color.Empty rather than an exception.
				Assert.Null(IrcControl.ConfigStore.ParseFont("Arial 9 R 0"));
				Assert.Equal(Color.Empty, IrcControl.ConfigStore.ParseColor("1 2 x 4"));
			}
			finally
			{
				Harness.Stop(irc);
			}
		}

		[Fact]
		public void ASchemeIsSavedResetAndLoaded()
		{
			string folder = Harness.NewFolder();
			IrcControl irc = Harness.Start(folder);
			try
			{
				Color highlight = Color.FromArgb(255, 1, 2, 3);
				irc.Config.SetColor(highlight, "Highlight");
				irc.SendCommand("/savescheme scheme.txt");
				irc.SendCommand("/resetscheme");
				// Blue is the highlight colour of the default scheme.
				Assert.Equal(Color.Blue, irc.Config.HighlightColor);
				irc.SendCommand("/loadscheme scheme.txt");
				Assert.Equal(highlight, irc.Config.HighlightColor);
			}
			finally
			{
				Harness.Stop(irc);
			}
		}

		[Fact]
		public void TheGroupsAndTheListsSurviveASaveAndALoad()
		{
			string folder = Harness.NewFolder();
			IrcControl irc = Harness.Start(folder);
			try
			{
				irc.Config.AddAlias("/hi /say hi");
				irc.Config.SetGroup("Highlight", new string[] { "needle" });
				irc.RegexTriggers.Add(new IrcControl.RegexTrigger(irc, true, "*", "ping(ed)?", "/echo pinged"));
				IrcControl.RegexTrigger cleared = new IrcControl.RegexTrigger(irc, true, "*", "pong", "/echo ponged");
				// An empty command clears it; it is saved that way and loads back as null.
				cleared.Update(true, null, null, "");
				irc.RegexTriggers.Add(cleared);
				irc.Triggers.Add(new IrcControl.MaskFilter(irc, "*!*@spam.example"));
				irc.nickLists.Add(new IrcControl.ChannelInfo(irc, "buddy"));
				irc.SendCommand("/saveconf");
			}
			finally
			{
				Harness.Stop(irc);
			}

			irc = Harness.Start(folder);
			try
			{
				Assert.Equal("/say hi", irc.Config.GetAliasTarget("/hi"));
				// HighlightGroup is the loaded group object itself.
				Assert.Same(irc.Config.FindGroup("Highlight"), irc.Config.HighlightGroup);
				// The triggers load back in the order they were added.
				Assert.Equal(2, irc.RegexTriggers.Count);
				Assert.Equal("ping(ed)?", ((IrcControl.RegexTrigger)irc.RegexTriggers[0]).Pattern);
				Assert.Null(((IrcControl.RegexTrigger)irc.RegexTriggers[1]).Command);
				Assert.Equal("*!*@spam.example", ((IrcControl.MaskFilter)Assert.Single(irc.Triggers)).Pattern);
				Assert.Equal("buddy", ((IrcControl.ChannelInfo)Assert.Single(irc.nickLists)).Name);
				// The lists are read into the live lists, not kept as groups as well.
				Assert.Null(irc.Config.FindGroup("Events"));
			}
			finally
			{
				Harness.Stop(irc);
			}
		}

		[Fact]
		public void TheMainMenuShowsTheMenuFilesMainSections()
		{
			string folder = Harness.NewFolder();
			// Without the menu file in the folder, the main menu is not built from its sections.
			File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, IrcControl.MenuFileName), Path.Combine(folder, IrcControl.MenuFileName));
			IrcControl irc = Harness.Start(folder);
			try
			{
				Menu.MenuItemCollection items = irc.FindForm().Menu.MenuItems;
				Assert.Equal(new string[] { "&Server" }, items.Cast<MenuItem>().Select(i => i.Text).ToArray());
				foreach (string name in new string[] { "Status", "Channel", "NickList", "Query", "ChannelList", "LinkList", "Chat", "UserWindow", "Transfers", "Raw", "Events", "URL", "Tree", "Notify", "Ignore", "Files" })
					Assert.Contains(irc.MenuServers.ToArray(), s => string.Compare(((IrcControl.MenuSection)s).SectionName, name, true) == 0);

				// Opening the Server menu fills it with the sessions.
				typeof(MenuItem).GetMethod("OnPopup", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(items[0], new object[] { EventArgs.Empty });
				Assert.Equal("Status", items[0].MenuItems[0].Text);
			}
			finally
			{
				Harness.Stop(irc);
			}
		}

		[Fact]
		public void TheLockPromptTakesOnlyThePasswordThatWasSet()
		{
			IrcControl irc = Harness.Start();
			// Created before the try, so the finally can dispose it.
			ConnectDialog dialog = new ConnectDialog(irc);
			try
			{
				// With no password set, /lock opens the Restrict page instead of locking for good.
				irc.SendCommand("/lock");
				Assert.NotNull(irc.optionsWindow);
				irc.optionsWindow.Dispose();

				// LockCode holds a code computed from the password, not the password text.
				irc.Config.LockCode = IrcControl.LockCode("secret");
				dialog.Show();
				dialog.passwordBox.Text = "wrong";
				dialog.okButton.PerformClick();
				// None leaves the dialog open after a wrong password.
				Assert.Equal(DialogResult.None, dialog.DialogResult);
				dialog.passwordBox.Text = "secret";
				dialog.okButton.PerformClick();
				Assert.Equal(DialogResult.OK, dialog.DialogResult);
			}
			finally
			{
				dialog.Dispose();
				Harness.Stop(irc);
			}
		}
	}
}
