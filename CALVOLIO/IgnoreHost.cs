using System;
using System.Windows.Forms;

namespace CALVOLIO
{
	/// <summary>
	/// View of the ignore panel: one row per mask with its hit count.
	/// </summary>
	internal partial class IgnoreHost : UserControl
	{
		internal ListView IgnoreList;
		private ColumnHeader hitsColumn;
		private ColumnHeader maskColumn;
		private IrcControl.ClientContext context;

		// represents the user control
		public TabPageHost HostDock;

		/// <summary>
		/// Builds the list view, styles it from the config keys "Ignore", "IgnoreFill" and
		/// "IgnoreText", and wraps the control in a TabPageHost whose Tag is the context.
		/// </summary>
		public IgnoreHost(IrcControl.ClientContext ctx)
		{
			this.context = ctx;
			this.IgnoreList = new ListView();
			this.hitsColumn = new ColumnHeader();
			this.maskColumn = new ColumnHeader();
			this.hitsColumn.Text = "Hits";
			this.hitsColumn.Width = 50;
			this.maskColumn.Text = "Mask";
			this.maskColumn.Width = 250;
			this.IgnoreList.Columns.AddRange(new ColumnHeader[] { this.hitsColumn, this.maskColumn });
			this.IgnoreList.Dock = DockStyle.Fill;
			this.IgnoreList.FullRowSelect = true;
			this.IgnoreList.View = View.Details;
			this.IgnoreList.ColumnClick += new ColumnClickEventHandler(this.IgnoreList_ColumnClick);
			this.Controls.Add(this.IgnoreList);
			ctx.Irc.Config.ApplyFont(this.IgnoreList, "Ignore");
			ctx.Irc.Config.ApplyColor(this.IgnoreList, "IgnoreFill");
			ctx.Irc.Config.ApplyColor(this.IgnoreList, "IgnoreText");
			this.HostDock = new TabPageHost(new TabPageHost.ImageIndexSelector(IrcControl.ClientContext.GetNodeKey), 9, 21, 22, "Ignore", "Ignore", this);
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
		/// Only an attached status context sends "/close"; otherwise closing the tab sends nothing.
		/// </summary>
		private void CloseWindow(object sender, EventArgs e)
		{
			if (this.context.IsStatus && this.context.IsAttached())
				this.context.Irc.SendCommand(this.context, "/close");
		}

		/// <summary>
		/// Needs both an attached status context and a tree window; otherwise deactivation selects
		/// nothing.
		/// </summary>
		private void SelectTreeNode(object sender, EventArgs e)
		{
			if (this.context.IsStatus && this.context.IsAttached() && this.context.Irc.treeWindow != null)
				this.context.Irc.treeWindow.SelectNode(this.context.Status.Node);
		}

		private void IgnoreList_ColumnClick(object sender, ColumnClickEventArgs e)
		{
			// Column 0 sorts by hits, column 1 by mask.
			if (this.context.IsStatus && this.context.IsAttached())
				this.context.Status.Sort(e.Column == 0 ? IrcControl.IgnorePanel.ItemComparer.SortKind.ByCount : IrcControl.IgnorePanel.ItemComparer.SortKind.ByText);
		}
	}
}
