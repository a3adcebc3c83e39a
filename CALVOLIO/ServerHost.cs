using System;
using System.Windows.Forms;

namespace CALVOLIO
{
	/// <summary>
	/// View of the browser panel (LogPanel): the browser pane in a tab.
	/// </summary>
	internal partial class ServerHost : UserControl
	{
		internal BrowserPane Browser;
		private IrcControl.ClientContext context;

		// represents the user control
		public TabPageHost HostDock;

		public ServerHost(IrcControl.ClientContext ctx)
		{
			this.context = ctx;
			this.Browser = new BrowserPane();
			this.Browser.Dock = DockStyle.Fill;
			this.Controls.Add(this.Browser);
			this.Browser.SetShowFavorites(ctx.Irc.Config.GetBrowserShowFavorites());
			this.Browser.SetSortFavoritesByName(ctx.Irc.Config.GetBrowserSortFavoritesByName());
			this.Browser.SetShowStatusBar(ctx.Irc.Config.GetBrowserShowStatusBar());
			// The selector and the three numbers go to TabPageHost unchanged; the two "Browser"
			// strings are the tab's captions.
			this.HostDock = new TabPageHost(new TabPageHost.ImageIndexSelector(IrcControl.ClientContext.GetNodeKey), 10, 21, 22, "Browser", "Browser", this);
			// The tab carries the client context in Tag, alongside this control's own context
			// field.
			this.HostDock.Tag = ctx;
			this.HostDock.CloseRequested += new EventHandler(this.CloseWindow);
			this.HostDock.Deactivated += new EventHandler(this.SelectTreeNode);
		}

		/// <summary>
		/// HostDock is nulled after disposal, so a second Dispose call does not dispose the tab
		/// again.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (this.HostDock != null)
			{
				this.HostDock.Dispose();
				this.HostDock = null;
			}
			this.Tag = null;
			base.Dispose(disposing);
		}

		private void CloseWindow(object sender, EventArgs e)
		{
			// Closing the tab sends "/close" only for an attached main context; otherwise it sends
			// nothing.
			if (this.context.IsMain && this.context.IsAttached())
				this.context.Irc.SendCommand(this.context, "/close");
		}

		private void SelectTreeNode(object sender, EventArgs e)
		{
			if (this.context.IsMain && this.context.IsAttached() && this.context.Irc.treeWindow != null)
				this.context.Irc.treeWindow.SelectNode(this.context.Main.Node);
		}

		/// <summary>
		/// The web browser with the favorites list beside it and a status bar below.
		/// </summary>
		internal class BrowserPane : UserControl
		{
			private ListBox favorites;
			private WebBrowser web;
			private StatusBar statusBar;

			public BrowserPane()
			{
				this.favorites = new ListBox();
				this.web = new WebBrowser();
				this.statusBar = new StatusBar();
				this.favorites.Dock = DockStyle.Left;
				this.web.Dock = DockStyle.Fill;
				this.statusBar.Dock = DockStyle.Bottom;
				// Docking is laid out in reverse z-order. The Fill browser is added first so it is
				// docked last and takes what the status bar and the favorites list leave.
				this.Controls.Add(this.web);
				this.Controls.Add(this.favorites);
				this.Controls.Add(this.statusBar);
			}

			public void SetShowFavorites(bool value)
			{
				this.favorites.Visible = value;
			}

			public void SetSortFavoritesByName(bool value)
			{
				this.favorites.Sorted = value;
			}

			public void SetShowStatusBar(bool value)
			{
				this.statusBar.Visible = value;
			}

			public void Navigate(string url)
			{
				this.web.Navigate(url);
			}

			public void AppendText(string value)
			{
				// Each append reassigns the whole document, so everything written so far is loaded
				// again.
				this.web.DocumentText = this.web.DocumentText + value;
			}
		}
	}
}
