/*
 * Connects a tree of option categories to the tab pages of the options form. SelectNodeByName
 * turns a case-insensitive name such as "Server SSL" into a tree selection. SectionTreeAfterSelect
 * takes a selected node and picks the matching tab page by the node's text and, for sub-pages, by
 * its parent's text. In WinForms, setting SelectedNode raises the tree's AfterSelect event, so the
 * two meet whenever that handler is attached to the tree.
 */
namespace CALVOLIO {
	using System;
	using System.Drawing;
	using System.Windows.Forms;
	using System.Resources;
	
	//============================================================  
	// <T>Options form. A TreeView allows to select different  
	// categories of options, each shown on its own tab page.</T>  
	//============================================================  
	internal partial class OptionsForm : Form {
		//============================================================  
		// <T>Moves the tree view selection node to the specified node  
		// and shows the corresponding property sheet page.</T>  
		//  
		// @param name String with the name of the node to be selected.  
		//============================================================  
		public void SelectNodeByName(string name) {
			// The break inside the child loop only leaves that inner loop, so this flag carries
			// the match out and stops the outer loop too. If no node matches, the current
			// selection is left as it was.
			bool found = false;
			// Only root nodes and their direct children are searched, and deeper levels are never
			// reached.
			foreach (TreeNode node in this.sectionTree.Nodes) {
				// search node name in root nodes
				if (string.Compare(name, node.Text, true) == 0) {
					found = true;
					this.sectionTree.SelectedNode = node;
					break;
				}
				// search node name in child nodes
				foreach (TreeNode child in node.Nodes) {
					// A child matches on the root text, one space and the child text, compared
					// without case, so "server ssl" selects child "SSL" under root "Server". The
					// child text alone does not match.
					if (string.Compare(name, node.Text + ' ' + child.Text, true) == 0) {
						found = true;
						this.sectionTree.SelectedNode = child;
						break;
					}
				}
				if (found) {
					break;
				}
			}
		}
		//============================================================  
		// <T>Handles the node selection events. Activates the  
		// corresponding property page.</T>  
		//  
		// @param sender The sender of the event.  
		// @param e TreeViewEventArgs with the reference to the selected tree view node.  
		//============================================================  
		private void SectionTreeAfterSelect(object sender, TreeViewEventArgs e) {
			if (e.Node != null) {
				// Branches are tried in order and the first match wins. Names that appear under
				// more than one parent, such as Auto and Other, also test the parent's text, while
				// the remaining names match a node at any depth.
				if (e.Node.Text == "Info") {
					tabs.SelectedTab = infoTab;
				} else if (e.Node.Text == "Layout") {
					tabs.SelectedTab = layoutTab;
				} else if ((e.Node.Text == "Panel") && (e.Node.Parent != null) && (e.Node.Parent.Text == "Layout")) {
					tabs.SelectedTab = layoutPanelTab;
				} else if ((e.Node.Text == "Default") && (e.Node.Parent != null) && (e.Node.Parent.Text == "Layout")) {
					tabs.SelectedTab = layoutDefaultTab;
				} else if (e.Node.Text == "Window") {
					tabs.SelectedTab = windowTab;
				} else if (e.Node.Text == "Connection") {
					tabs.SelectedTab = connectionTab;
				} else if ((e.Node.Text == "Proxy") && (e.Node.Parent != null) && (e.Node.Parent.Text == "Connection")) {
					tabs.SelectedTab = connectionProxyTab;
				} else if (e.Node.Text == "Server") {
					tabs.SelectedTab = serverTab;
				} else if ((e.Node.Text == "Auto") && (e.Node.Parent != null) && (e.Node.Parent.Text == "Server")) {
					tabs.SelectedTab = serverAutoTab;
				} else if ((e.Node.Text == "List") && (e.Node.Parent != null) && (e.Node.Parent.Text == "Server")) {
					tabs.SelectedTab = serverListTab;
				} else if ((e.Node.Text == "SSL") && (e.Node.Parent != null) && (e.Node.Parent.Text == "Server")) {
					tabs.SelectedTab = serverSslTab;
				} else if (e.Node.Text == "Channel") {
					tabs.SelectedTab = channelTab;
				} else if ((e.Node.Text == "Other") && (e.Node.Parent != null) && (e.Node.Parent.Text == "Channel")) {
					tabs.SelectedTab = channelOtherTab;
				} else if ((e.Node.Text == "Auto") && (e.Node.Parent != null) && (e.Node.Parent.Text == "Channel")) {
					tabs.SelectedTab = channelAutoTab;
				} else if (e.Node.Text == "Text") {
					tabs.SelectedTab = textTab;
				} else if ((e.Node.Text == "Highlight") && (e.Node.Parent != null) && (e.Node.Parent.Text == "Text")) {
					tabs.SelectedTab = textHighlightTab;
				} else if (e.Node.Text == "Color") {
					tabs.SelectedTab = colorTab;
				} else if ((e.Node.Text == "Message") && (e.Node.Parent != null) && (e.Node.Parent.Text == "Color")) {
					tabs.SelectedTab = colorMessageTab;
				} else if ((e.Node.Text == "NickList") && (e.Node.Parent != null) && (e.Node.Parent.Text == "Color")) {
					tabs.SelectedTab = colorNickListTab;
				} else if ((e.Node.Text == "Other") && (e.Node.Parent != null) && (e.Node.Parent.Text == "Color")) {
					tabs.SelectedTab = colorOtherTab;
				} else if (e.Node.Text == "Font") {
					tabs.SelectedTab = fontTab;
				} else if (e.Node.Text == "Sound") {
					tabs.SelectedTab = soundTab;
				} else if (e.Node.Text == "Alarm") {
					tabs.SelectedTab = alarmTab;
				} else if (e.Node.Text == "DCC") {
					tabs.SelectedTab = dccTab;
				} else if ((e.Node.Text == "Transfers") && (e.Node.Parent != null) && (e.Node.Parent.Text == "DCC")) {
					tabs.SelectedTab = dccTransfersTab;
				} else if (e.Node.Text == "Restrict") {
					tabs.SelectedTab = restrictTab;
				} else if (e.Node.Text == "DoubleClick") {
					tabs.SelectedTab = doubleClickTab;
				} else if (e.Node.Text == "Alias") {
					tabs.SelectedTab = aliasTab;
				} else if (e.Node.Text == "OnStart") {
					tabs.SelectedTab = onStartTab;
				} else if (e.Node.Text == "Other") {
					tabs.SelectedTab = otherTab;
				} else if (e.Node.Text == "Advanced") {
					tabs.SelectedTab = advancedTab;
				}
				// Runs for every non-null node, matched or not, so a node with unknown text keeps
				// the current tab but still returns focus to the tree.
				this.sectionTree.Focus();
			}
		}
	}
}
