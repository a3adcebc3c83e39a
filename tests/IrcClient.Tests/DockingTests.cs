using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using CALVOLIO;
using Xunit;

namespace IrcClient.Tests
{
	/// <summary>
	/// Panels and docking: each panel opens through its command in the dock its DefaultPanel
	/// setting names (0 main = LeftDock, 1 vertical = BottomDock, 2 horizontal = RightDock), is
	/// freed into a DockHostForm, docked back and closed.
	/// </summary>
	public class DockingTests
	{
		static IrcControl Start()
		{
			IrcControl irc = Harness.Start();
			irc.FindForm().Show();
			// The condition is never true, so this only runs the message loop for the given time
			// while the shown form lays out its docks.
			Harness.Pump(() => false, 200);
			return irc;
		}

		static DockableTabControl Dock(IrcControl irc, int kind)
		{
			// kind is a DefaultPanel value: 0 main, 1 vertical, 2 horizontal.
			return kind == 0 ? irc.LeftDock : kind == 1 ? irc.BottomDock : irc.RightDock;
		}

		static IrcControl.ClientContext Context(TabPageHost page)
		{
			// The page's Tag is the context that commands typed in it run in.
			return (IrcControl.ClientContext)page.Tag;
		}

		/// <summary>Closes a panel that is already open.</summary>
		static void Close(IrcControl irc, Func<TabPageHost> page)
		{
			if (page() != null)
				irc.SendCommand(Context(page()), "/close");
			Assert.Null(page());
		}

		/// <summary>
		/// Opens a panel by its command (closing it first if the settings opened it at start), checks
		/// its dock, frees it, docks it back and closes it.
		/// </summary>
		static void OpenFreeDockClose(IrcControl irc, string command, int kind, Func<TabPageHost> page)
		{
			// Settings may open a panel at start; closing it first makes the command open a fresh
			// page in its configured dock.
			Close(irc, page);
			irc.SendCommand(command);
			Assert.True(Harness.Pump(() => page() != null), command);
			TabPageHost tab = page();
			DockableTabControl dock = Dock(irc, kind);
			Assert.Same(dock, tab.currentGroup);
			Assert.True(dock.ContainsPage(tab), command);

			irc.SendCommand(Context(tab), "/free");
			// Taken before /dock, which points currentGroup back at the dock.
			DockHostForm window = tab.currentGroup.hostForm;
			Assert.NotNull(window);
			Assert.False(dock.ContainsPage(tab), command);

			irc.SendCommand(Context(tab), "/dock");
			Assert.Same(dock, tab.currentGroup);
			// The emptied floating window closes with its last page.
			Assert.True(window.IsDisposed, command);

			Close(irc, page);
			Assert.False(dock.ContainsPage(tab), command);
			// Closing disposes the page, not only removes it from the dock.
			Assert.True(tab.IsDisposed, command);
		}

		[Fact]
		public void EachPanelOpensInItsDockFreesDocksBackAndCloses()
		{
			IrcControl irc = Start();
			IrcControl.ConfigStore c = irc.Config;
			OpenFreeDockClose(irc, "/show Tree", c.DefaultPanelTree, () => irc.treeWindow == null ? null : irc.treeWindow.View.HostDock);
			OpenFreeDockClose(irc, "/show Notify", c.DefaultPanelNotify, () => irc.notifyWindow == null ? null : irc.notifyWindow.Host.HostDock);
			OpenFreeDockClose(irc, "/show Ignore", c.DefaultPanelIgnore, () => irc.ignoreWindow == null ? null : irc.ignoreWindow.Host.HostDock);
			OpenFreeDockClose(irc, "/show Browser", c.DefaultPanelBrowser, () => irc.logWindow == null ? null : irc.logWindow.Panel.HostDock);
			OpenFreeDockClose(irc, "/show Files", c.DefaultPanelFiles, () => irc.dccWindow == null ? null : irc.dccWindow.Panel.DockPane);
			OpenFreeDockClose(irc, "/show Transfers", c.DefaultPanelTransfers, () => irc.transferWindow == null ? null : irc.transferWindow.ListPanel.tree);
			OpenFreeDockClose(irc, "/show Raw", c.DefaultPanelRaw, () => irc.rawWindow == null ? null : irc.rawWindow.Tab.HostDock);
			OpenFreeDockClose(irc, "/show Events", c.DefaultPanelEvents, () => irc.eventsWindow == null ? null : irc.eventsWindow.ListPanel.DockPane);
			OpenFreeDockClose(irc, "/show URL", c.DefaultPanelUrl, () => irc.urlWindow == null ? null : irc.urlWindow.view.HostDock);
			OpenFreeDockClose(irc, "/uwin docktest hello", c.DefaultPanelUserWindow, () => irc.userWindows.Count == 0 ? null : ((IrcControl.ChannelList)irc.userWindows[0]).View.HostDock);
			Harness.Stop(irc);
		}

		[Fact]
		public void ChannelListAndLinksOpenInTheirDocks()
		{
			IrcControl irc = Start();
			IrcControl.IrcConnection session = Harness.Connect(irc, Harness.Unique("dock"));
			OpenFreeDockClose(irc, "/list", irc.Config.DefaultPanelChannelList, () => session.ListWindow == null ? null : session.ListWindow.view.HostDock);
			OpenFreeDockClose(irc, "/links", irc.Config.DefaultPanelLinkList, () => session.LinksWindow == null ? null : session.LinksWindow.view.HostDock);
			Harness.Stop(irc);
		}

		static void Mouse(DockableTabControl dock, string handler, MouseEventArgs e)
		{
			// The mouse handlers are private; they are called with the dock as sender.
			typeof(DockableTabControl).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(dock, new object[] { dock, e });
		}

		static Point Centre(Rectangle r)
		{
			return new Point(r.X + r.Width / 2, r.Y + r.Height / 2);
		}

		[Fact]
		public void TabDraggedToAnotherDockMovesThereAndDocksBackThere()
		{
			IrcControl irc = Start();
			irc.SendCommand("/setconf DefaultPanelTree Vertical");
			irc.SendCommand("/setconf DefaultPanelURL Horizontal");
			Close(irc, () => irc.treeWindow == null ? null : irc.treeWindow.View.HostDock);
			Close(irc, () => irc.urlWindow == null ? null : irc.urlWindow.view.HostDock);
			irc.SendCommand("/show URL");
			irc.SendCommand("/show Tree");
			Harness.Pump(() => false, 200);
			TabPageHost tree = irc.treeWindow.View.HostDock;
			Assert.Same(irc.BottomDock, tree.currentGroup);

			// The dock's inner TabControl is a private field named tc.
			TabControl tc = (TabControl)typeof(DockableTabControl).GetField("tc", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(irc.BottomDock);
			irc.BottomDock.SelectPage(tree);
			Point start = tc.PointToScreen(Centre(tc.GetTabRect(tc.SelectedIndex)));
			// The handlers get zero coordinates, so the drag's start and drop points are set
			// through Cursor.Position.
			Cursor.Position = start;
			Mouse(irc.BottomDock, "tabControl_MouseDown", new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
			Cursor.Position = Centre(irc.RightDock.RectangleToScreen(irc.RightDock.ClientRectangle));
			Mouse(irc.BottomDock, "tabControl_MouseMove", new MouseEventArgs(MouseButtons.Left, 0, 0, 0, 0));
			Mouse(irc.BottomDock, "tabControl_MouseUp", new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
			Assert.Same(irc.RightDock, tree.currentGroup);
			Assert.False(irc.BottomDock.ContainsPage(tree));

			// Freed, the tab menu's Dock returns the page to the dock it was dragged to.
			irc.SendCommand(Context(tree), "/free");
			Assert.NotNull(tree.currentGroup.hostForm);
			// After a drag, the dock a freed page goes back to is the one it was dropped on.
			tree.Activate();
			Assert.Same(irc.RightDock, tree.currentGroup);
			Harness.Stop(irc);
		}

		[Fact]
		public void TabsInOneDockAreOrderedByKindWhateverTheOpeningOrder()
		{
			IrcControl irc = Start();
			irc.SendCommand("/setconf DefaultPanelTree Vertical");
			irc.SendCommand("/setconf DefaultPanelNotify Vertical");
			Close(irc, () => irc.treeWindow == null ? null : irc.treeWindow.View.HostDock);
			Close(irc, () => irc.notifyWindow == null ? null : irc.notifyWindow.Host.HostDock);
			irc.SendCommand("/show Notify");
			irc.SendCommand("/show Tree");
			// Tree comes before Notify although it was opened second.
			Assert.True(irc.BottomDock.pages.IndexOf(irc.treeWindow.View.HostDock) < irc.BottomDock.pages.IndexOf(irc.notifyWindow.Host.HostDock));
			Harness.Stop(irc);
		}

		[Fact]
		public void PanelStyleChangesTheLookAndKeepsTheTabs()
		{
			IrcControl irc = Start();
			irc.SendCommand("/setconf DefaultPanelURL Main");
			Close(irc, () => irc.urlWindow == null ? null : irc.urlWindow.view.HostDock);
			irc.SendCommand("/show URL");
			int count = irc.LeftDock.pages.Count;
			TabPageHost selected = irc.LeftDock.GetSelectedPage();
			irc.SendCommand("/panelstyle Main Button");
			Assert.Equal(TabAppearance.Buttons, irc.LeftDock.GetAppearance());
			Assert.Equal(count, irc.LeftDock.pages.Count);
			// Changing the style keeps both the pages and the selected page.
			Assert.Same(selected, irc.LeftDock.GetSelectedPage());
			irc.SendCommand("/panelstyle Vertical FlatButton");
			Assert.Equal(TabAppearance.FlatButtons, irc.BottomDock.GetAppearance());
			Harness.Stop(irc);
		}

		[Fact]
		public void ALineBehindAnotherTabShowsTheActiveImageUntilTheTabIsSelected()
		{
			IrcControl irc = Start();
			irc.SendCommand("/uwin first one");
			irc.SendCommand("/uwin second two");
			TabPageHost first = ((IrcControl.ChannelList)irc.userWindows[0]).View.HostDock;
			irc.SendCommand("/uwin first three");
			// A new line in a tab that is not selected shows the focused image.
			Assert.Equal(first.GetFocusedImageIndex(), first.GetEffectiveImageIndex());
			first.currentGroup.SelectPage(first);
			Assert.Equal(first.GetImageIndex(), first.GetEffectiveImageIndex());
			Harness.Stop(irc);
		}

		[Fact]
		public void GroupedUserWindowsShareTheFirstOnesWindow()
		{
			IrcControl irc = Start();
			irc.SendCommand("/setconf GroupUserWindow on");
			irc.SendCommand("/uwin first one");
			irc.SendCommand("/uwin second two");
			TabPageHost first = ((IrcControl.ChannelList)irc.userWindows[0]).View.HostDock;
			TabPageHost second = ((IrcControl.ChannelList)irc.userWindows[1]).View.HostDock;
			// With GroupUserWindow on, user windows open floating and share the first one's form.
			Assert.NotNull(first.currentGroup.hostForm);
			Assert.Same(first.currentGroup, second.currentGroup);
			Harness.Stop(irc);
		}
	}
}
