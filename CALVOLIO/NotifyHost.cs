using System;
using System.Windows.Forms;

namespace CALVOLIO
{
	/// <summary>
	/// View of the notify panel: the groups and their nicks as a tree.
	/// </summary>
	internal partial class NotifyHost : UserControl
	{
		internal TreeView NotifyTree;
		private IrcControl.ClientContext context;

		// represents the user control
		public TabPageHost HostDock;

		/// <summary>
		/// Builds the tree that fills the control, styles it from the "Notify" font and colours,
		/// and hosts it as a tab through HostDock, whose Tag is the client context.
		/// </summary>
		public NotifyHost(IrcControl.ClientContext ctx)
		{
			this.context = ctx;
			this.NotifyTree = new TreeView();
			this.NotifyTree.Dock = DockStyle.Fill;
			this.NotifyTree.HideSelection = false;
			this.NotifyTree.ImageList = ctx.Irc.ToolImages;
			this.Controls.Add(this.NotifyTree);
			ctx.Irc.Config.ApplyFont(this.NotifyTree, "Notify");
			ctx.Irc.Config.ApplyColor(this.NotifyTree, "NotifyFill");
			ctx.Irc.Config.ApplyColor(this.NotifyTree, "NotifyText");
			this.HostDock = new TabPageHost(new TabPageHost.ImageIndexSelector(IrcControl.ClientContext.GetNodeKey), 8, 21, 22, "Notify", "Notify", this);
			this.HostDock.Tag = ctx;
			this.HostDock.CloseRequested += new EventHandler(this.CloseWindow);
			this.HostDock.Deactivated += new EventHandler(this.SelectTreeNode);
		}

		protected override void Dispose(bool disposing)
		{
			// HostDock is cleared after disposal so a repeated Dispose doesn't dispose it again.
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
			// Only an attached panel sends "/close"; otherwise the close request is ignored.
			if (this.context.IsPanel && this.context.IsAttached())
				this.context.Irc.SendCommand(this.context, "/close");
		}

		private void SelectTreeNode(object sender, EventArgs e)
		{
			// With no tree window there is nothing to select.
			if (this.context.IsPanel && this.context.IsAttached() && this.context.Irc.treeWindow != null)
				this.context.Irc.treeWindow.SelectNode(this.context.Panel.Node);
		}
	}
}
