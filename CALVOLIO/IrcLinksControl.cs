using System;
using System.Windows.Forms;

namespace CALVOLIO
{
	/// <summary>
	/// View of a session's links list (/links): the servers as a tree.
	/// </summary>
	internal partial class IrcLinksControl : UserControl
	{
		internal TreeView Tree;
		private ContextMenu linksMenu;
		private IrcControl.ClientContext context;

		// represents the user control
		public TabPageHost HostDock;

		public IrcLinksControl(IrcControl.ClientContext ctx)
		{
			this.context = ctx;
			this.Tree = new TreeView();
			this.linksMenu = new ContextMenu();
			// The menu is filled on each popup, so its entries follow the context at that moment.
			this.linksMenu.Popup += new EventHandler(this.linksMenu_Popup);
			this.Tree.ContextMenu = this.linksMenu;
			this.Tree.Dock = DockStyle.Fill;
			// Keeps the selected server visible while the tree lacks focus.
			this.Tree.HideSelection = false;
			this.Tree.ImageList = ctx.Irc.ToolImages;
			this.Controls.Add(this.Tree);
			ctx.Irc.Config.ApplyFont(this.Tree, "LinkList");
			ctx.Irc.Config.ApplyColor(this.Tree, "LinkListFill");
			ctx.Irc.Config.ApplyColor(this.Tree, "LinkListText");
			this.HostDock = new TabPageHost(new TabPageHost.ImageIndexSelector(IrcControl.ClientContext.GetNodeKey), 4, 21, 22, "Links", "Links", this);
			this.HostDock.Tag = ctx;
			this.HostDock.CloseRequested += new EventHandler(this.CloseWindow);
			this.HostDock.Deactivated += new EventHandler(this.SelectTreeNode);
		}

		protected override void Dispose(bool disposing)
		{
			// The null check and reset let Dispose run more than once.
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
			// A detached or non-item context sends nothing, so the close request is ignored.
			if (this.context.IsItem && this.context.IsAttached())
				this.context.Irc.SendCommand(this.context, "/close");
		}

		private void SelectTreeNode(object sender, EventArgs e)
		{
			// treeWindow is null when no server tree exists.
			if (this.context.IsItem && this.context.IsAttached() && this.context.Irc.treeWindow != null)
				this.context.Irc.treeWindow.SelectNode(this.context.Item.treeNode);
		}

		private void linksMenu_Popup(object sender, EventArgs e)
		{
			if (this.context.IsItem && this.context.IsAttached())
			{
				foreach (IrcControl.MenuSection section in this.context.Irc.MenuServers)
				{
					// Case-insensitive match, and only the first matching section fills the menu.
					if (string.Compare(section.SectionName, "LinkList", true) == 0)
					{
						section.FillMenu(this.context, this.linksMenu);
						break;
					}
				}
			}
		}
	}
}
