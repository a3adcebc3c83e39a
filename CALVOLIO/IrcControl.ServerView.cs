using System;
using System.Windows.Forms;

namespace CALVOLIO
{
	public partial class IrcControl : UserControl
	{
		public partial class ServerView
		{
			/// <summary>
			/// Builds the tree in the dock DefaultPanelTree names (3 = bottom dock, then popped
			/// out), then adds a node for every window that is already open, in the order the
			/// AddNode overloads place them after one another.
			/// </summary>
			public ServerView(IrcControl owner)
			{
				Panel = owner;
				// Each view gets its own ClientContext bound to this ServerView, separate from the
				// one on TempNode.
				View = new IrcTreeControl(new ClientContext(this));
				if (owner.Config.DefaultPanelTree == ConfigStore.DefaultPanelKind.Vertical)
				{
					owner.BottomDock.AddPage(View.HostDock);
					owner.BottomDock.SelectPage(View.HostDock);
				}
				else if (owner.Config.DefaultPanelTree == ConfigStore.DefaultPanelKind.Horizontal)
				{
					owner.RightDock.AddPage(View.HostDock);
					owner.RightDock.SelectPage(View.HostDock);
				}
				else if (owner.Config.DefaultPanelTree == ConfigStore.DefaultPanelKind.Main)
				{
					owner.LeftDock.AddPage(View.HostDock);
					owner.LeftDock.SelectPage(View.HostDock);
				}
				else if (owner.Config.DefaultPanelTree == ConfigStore.DefaultPanelKind.Free)
				{
					// Free still adds the page to the bottom dock first, so the page has a host
					// before it is popped out.
					owner.BottomDock.AddPage(View.HostDock);
					View.HostDock.PopOutAtHost();
				}

				// TempNode is added first, so it sits at index 0 and is the fallback anchor for
				// AddNode(DccView).
				TempNode = new TreeNode("Tree", 12, 12);
				TempNode.Tag = new ClientContext(this);
				View.ChannelTree.Nodes.Add(TempNode);
				AllNode = new TreeNode("Servers", 13, 13);
				View.ChannelTree.Nodes.Add(AllNode);

				// AddNode(DccView) reads the Node of the log, ignore and notify windows, so those
				// must be set before any DccView is added.
				if (owner.notifyWindow != null) owner.notifyWindow.Node = AddNode(owner.notifyWindow);
				if (owner.ignoreWindow != null) owner.ignoreWindow.Node = AddNode(owner.ignoreWindow);
				if (owner.logWindow != null) owner.logWindow.Node = AddNode(owner.logWindow);
				if (owner.dccWindow != null) owner.dccWindow.Node = AddNode(owner.dccWindow);
				foreach (IrcConnection session in owner.Sessions)
				{
					session.TreeNode = AddNode(session);
					foreach (ChannelWindow channel in session.Users) channel.TreeItem = AddNode(channel);
					foreach (QueryWindow query in session.Queries) query.treeNode = AddNode(query);
					if (session.ListWindow != null) session.ListWindow.treeNode = AddNode(session.ListWindow);
					if (session.LinksWindow != null) session.LinksWindow.treeNode = AddNode(session.LinksWindow);
				}
				foreach (ButtonItem chat in owner.DccChats) chat.TreeNode = AddNode(chat);
				foreach (ChannelList window in owner.userWindows) window.TreeNode = AddNode(window);
				if (owner.transferWindow != null) owner.transferWindow.Node = AddNode(owner.transferWindow);
				if (owner.rawWindow != null) owner.rawWindow.Node = AddNode(owner.rawWindow);
				if (owner.eventsWindow != null) owner.eventsWindow.Node = AddNode(owner.eventsWindow);
				if (owner.urlWindow != null) owner.urlWindow.treeNode = AddNode(owner.urlWindow);
				// Each AddNode selects its new node, so the tree ends on TempNode only because
				// this call comes last.
				SelectNode(TempNode);
			}

			/// <summary>
			/// Clears every window's node, which dies with the tree, then disposes the view.
			/// </summary>
			public void Close()
			{
				// Nodes belong to the tree disposed below, so every window's reference is cleared
				// before the view goes.
				if (Panel.notifyWindow != null) Panel.notifyWindow.Node = null;
				if (Panel.ignoreWindow != null) Panel.ignoreWindow.Node = null;
				if (Panel.logWindow != null) Panel.logWindow.Node = null;
				if (Panel.dccWindow != null) Panel.dccWindow.Node = null;
				foreach (IrcConnection session in Panel.Sessions)
				{
					session.TreeNode = null;
					foreach (ChannelWindow channel in session.Users) channel.TreeItem = null;
					foreach (QueryWindow query in session.Queries) query.treeNode = null;
					if (session.ListWindow != null) session.ListWindow.treeNode = null;
					if (session.LinksWindow != null) session.LinksWindow.treeNode = null;
				}
				foreach (ButtonItem chat in Panel.DccChats) chat.TreeNode = null;
				foreach (ChannelList window in Panel.userWindows) window.TreeNode = null;
				if (Panel.transferWindow != null) Panel.transferWindow.Node = null;
				if (Panel.rawWindow != null) Panel.rawWindow.Node = null;
				if (Panel.eventsWindow != null) Panel.eventsWindow.Node = null;
				if (Panel.urlWindow != null) Panel.urlWindow.treeNode = null;
				View.Dispose();
				// After Close, View and Panel are null, so calling AddNode or Close again throws.
				View = null;
				Panel = null;
			}

			/// <summary>
			/// The files node follows the browser, ignore or notify node, whichever exists first,
			/// else the tree node.
			/// </summary>
			public TreeNode AddNode(DccView window)
			{
				// The same image index is used for the normal and the selected image.
				TreeNode node = new TreeNode(window.Panel.DockPane.GetTitle(), window.Panel.DockPane.GetImageIndex(), window.Panel.DockPane.GetImageIndex());
				node.Tag = new ClientContext(window);

				// Index + 1 places the new node right after its anchor, shifting later nodes down.
				View.ChannelTree.Nodes.Insert(
					Panel.logWindow != null ? Panel.logWindow.Node.Index + 1 : Panel.ignoreWindow != null ? Panel.ignoreWindow.Node.Index + 1 :
					Panel.notifyWindow != null ? Panel.notifyWindow.Node.Index + 1 : TempNode.Index + 1, node);

				SelectNode(node);
				return node;
			}
		}
	}
}
