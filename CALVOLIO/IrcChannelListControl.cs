using System;
using System.Windows.Forms;

namespace CALVOLIO
{
	/// <summary>
	/// View of a session's channel list (/list): name, users and topic per channel.
	/// </summary>
	internal partial class IrcChannelListControl : UserControl
	{
		internal ListView Channels;
		private ColumnHeader nameColumn;
		private ColumnHeader usersColumn;
		private ColumnHeader topicColumn;
		private ContextMenu listMenu;
		private IrcControl.ClientContext context;

		// represents the user control
		public TabPageHost HostDock;

		/// <summary>
		/// The context menu starts empty and is filled from the menu config each time it pops up.
		/// </summary>
		public IrcChannelListControl(IrcControl.ClientContext ctx)
		{
			this.context = ctx;
			this.Channels = new ListView();
			this.nameColumn = new ColumnHeader();
			this.usersColumn = new ColumnHeader();
			this.topicColumn = new ColumnHeader();
			this.listMenu = new ContextMenu();
			this.listMenu.Popup += new EventHandler(this.listMenu_Popup);
			this.nameColumn.Text = "Channel";
			this.nameColumn.Width = 120;
			this.usersColumn.Text = "Users";
			this.usersColumn.Width = 50;
			this.topicColumn.Text = "Topic";
			this.topicColumn.Width = 350;
			this.Channels.Columns.AddRange(new ColumnHeader[] { this.nameColumn, this.usersColumn, this.topicColumn });
			this.Channels.ContextMenu = this.listMenu;
			this.Channels.Dock = DockStyle.Fill;
			this.Channels.FullRowSelect = true;
			this.Channels.View = View.Details;
			this.Channels.ColumnClick += new ColumnClickEventHandler(this.Channels_ColumnClick);
			this.Controls.Add(this.Channels);
			ctx.Irc.Config.ApplyFont(this.Channels, "ChannelList");
			ctx.Irc.Config.ApplyColor(this.Channels, "ChannelListFill");
			ctx.Irc.Config.ApplyColor(this.Channels, "ChannelListText");
			this.HostDock = new TabPageHost(new TabPageHost.ImageIndexSelector(IrcControl.ClientContext.GetNodeKey), 3, 21, 22, "Channels", "Channels", this);
			this.HostDock.Tag = ctx;
			this.HostDock.CloseRequested += new EventHandler(this.CloseWindow);
			this.HostDock.Deactivated += new EventHandler(this.SelectTreeNode);
		}

		/// <summary>
		/// HostDock is nulled after disposal so a second Dispose call skips it.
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

		/// <summary>
		/// Only an attached query context sends "/close"; otherwise closing the tab sends nothing.
		/// </summary>
		private void CloseWindow(object sender, EventArgs e)
		{
			if (this.context.IsQuery && this.context.IsAttached())
				this.context.Irc.SendCommand(this.context, "/close");
		}

		private void SelectTreeNode(object sender, EventArgs e)
		{
			if (this.context.IsQuery && this.context.IsAttached() && this.context.Irc.treeWindow != null)
				this.context.Irc.treeWindow.SelectNode(this.context.Query.treeNode);
		}

		/// <summary>
		/// SortBy takes a 1-based column, so clicking Users (index 1) passes 2.
		/// </summary>
		private void Channels_ColumnClick(object sender, ColumnClickEventArgs e)
		{
			// Columns 0-2 sort by name, users and topic.
			if (this.context.IsQuery && this.context.IsAttached())
				this.context.Query.SortBy(e.Column + 1);
		}

		/// <summary>
		/// Uses the first section named "ChannelList", compared ignoring case. With no attached
		/// query, or no such section, the menu is not filled.
		/// </summary>
		private void listMenu_Popup(object sender, EventArgs e)
		{
			if (this.context.IsQuery && this.context.IsAttached())
			{
				foreach (IrcControl.MenuSection section in this.context.Irc.MenuServers)
				{
					if (string.Compare(section.SectionName, "ChannelList", true) == 0)
					{
						section.FillMenu(this.context, this.listMenu);
						break;
					}
				}
			}
		}
	}
}
