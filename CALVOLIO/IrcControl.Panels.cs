/*
 * Manages the side panels of an IRC control. The code covers the server tree's nodes for each
 * panel kind, notify groups of nicks shown in a tree, wildcard ignore filters listed in the ignore
 * panel, log and file panels, and error labels for transfers. Each panel constructor docks its
 * host in the owner dock chosen by a configuration value, registers a node through the owner's
 * treeWindow if one exists, and builds UI entries for data objects that already exist. Data
 * objects (ChannelInfo, NickEntry, MaskFilter) create their own node or list item only while the
 * matching panel is open, so either may be created first. Close removes the node, disposes the
 * host and sets Owner to null, so no panel method may be called after it.
 */
using System;
using System.Collections;

using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;

namespace CALVOLIO
{
    public partial class IrcControl : UserControl
    {
        public partial class ServerView
        {
            /// <summary>
            /// Builds a node from the dock pane's title and image index and tags it with a
            /// ClientContext, so later handlers can find the DialogView from the node. It then
            /// inserts the node among the fixed top-level nodes and selects it. With no WatchNode,
            /// the node goes right after the first existing node in the chain LogsNode, IgnoreNode,
            /// NotifyNode, DccNode, QueriesNode, else AllNode. For example, LogsNode null and
            /// IgnoreNode at index 3 gives index 4. With a WatchNode, it goes after the raw
            /// window's node, else after WatchNode.
            /// </summary>
            public TreeNode AddNode(DialogView entry)
            {
                // Passing the same index for normal and selected images keeps the icon unchanged
                // when the node is selected.
                TreeNode node = new TreeNode(entry.ListPanel.DockPane.GetTitle(), entry.ListPanel.DockPane.GetEffectiveImageIndex(), entry.ListPanel.DockPane.GetEffectiveImageIndex());
                node.Tag = new ClientContext(entry);
                if (WatchNode == null)
                {
                    // AllNode is the last fallback and is dereferenced without a check, so it must
                    // exist whenever every other group reference is null.
                    View.ChannelTree.Nodes.Insert(LogsNode != null ? LogsNode.Index + 1 :
                                         IgnoreNode != null ? IgnoreNode.Index + 1 :
                                         NotifyNode != null ? NotifyNode.Index + 1 :
                                         DccNode != null ? DccNode.Index + 1 :
                                         QueriesNode != null ? QueriesNode.Index + 1 :
                                         AllNode.Index + 1, node);
                }
                else
                {
                    // A non-null rawWindow is expected to have a non-null Node, because its index
                    // is read directly.
                    View.ChannelTree.Nodes.Insert(Panel.rawWindow != null ? Panel.rawWindow.Node.Index + 1 : WatchNode.Index + 1, node);
                }
                SelectNode(node);
                return node;
            }

            /// <summary>
            /// Works like the DialogView overload, except that with a WatchNode present the events
            /// window's node is tried before the raw window's node. So with eventsWindow at index 6
            /// the new node lands at 7 whatever rawWindow holds.
            /// </summary>
            public TreeNode AddNode(ChannelEntry entry)
            {
                TreeNode node = new TreeNode(entry.view.HostDock.GetTitle(), entry.view.HostDock.GetEffectiveImageIndex(), entry.view.HostDock.GetEffectiveImageIndex());
                node.Tag = new ClientContext(entry);
                if (WatchNode == null)
                {
                    View.ChannelTree.Nodes.Insert(LogsNode != null ? LogsNode.Index + 1 :
                                         IgnoreNode != null ? IgnoreNode.Index + 1 :
                                         NotifyNode != null ? NotifyNode.Index + 1 :
                                         DccNode != null ? DccNode.Index + 1 :
                                         QueriesNode != null ? QueriesNode.Index + 1 :
                                         AllNode.Index + 1, node);
                }
                else
                {
                    View.ChannelTree.Nodes.Insert(Panel.eventsWindow != null ? Panel.eventsWindow.Node.Index + 1 :
                                         Panel.rawWindow != null ? Panel.rawWindow.Node.Index + 1 :
                                         WatchNode.Index + 1, node);
                }
                SelectNode(node);
                return node;
            }

            /// <summary>
            /// The Tag is cleared before removal so the detached node keeps no reference back to
            /// the panel's context. The field is then nulled, so a second call finds null and does
            /// nothing. Every RemoveNode overload below follows this pattern.
            /// </summary>
            public void RemoveNode(NotifyPanel item)
            {
                if (item.Node != null)
                {
                    item.Node.Tag = null;
                    item.Node.Remove();
                    item.Node = null;
                }
            }

            public void RemoveNode(IgnorePanel item)
            {
                if (item.Node != null)
                {
                    item.Node.Tag = null;
                    item.Node.Remove();
                    item.Node = null;
                }
            }

            public void RemoveNode(LogPanel item)
            {
                if (item.Node != null)
                {
                    item.Node.Tag = null;
                    item.Node.Remove();
                    item.Node = null;
                }
            }

            public void RemoveNode(DccView item)
            {
                if (item.Node != null)
                {
                    item.Node.Tag = null;
                    item.Node.Remove();
                    item.Node = null;
                }
            }

            public void RemoveNode(IrcConnection item)
            {
                if (item.TreeNode != null)
                {
                    item.TreeNode.Tag = null;
                    item.TreeNode.Remove();
                    item.TreeNode = null;
                }
            }

            /// <summary>
            /// Besides removing the item's node, this drops QueriesNode once it has no children
            /// left, so that group heading is shown only while it holds something.
            /// </summary>
            public void RemoveNode(ChannelWindow item)
            {
                if (item.TreeItem != null)
                {
                    item.TreeItem.Tag = null;
                    item.TreeItem.Remove();
                    item.TreeItem = null;
                    // The check runs after the removal, so removing the last child brings the
                    // count to 0 and removes the heading in the same call.
                    if (QueriesNode != null && QueriesNode.Nodes.Count == 0)
                    {
                        QueriesNode.Remove();
                        QueriesNode = null;
                    }
                }
            }

            /// <summary>
            /// Same pattern; DccNode is removed when this removal leaves it without children.
            /// </summary>
            public void RemoveNode(QueryWindow item)
            {
                if (item.treeNode != null)
                {
                    item.treeNode.Tag = null;
                    item.treeNode.Remove();
                    item.treeNode = null;
                    if (DccNode != null && DccNode.Nodes.Count == 0)
                    {
                        DccNode.Remove();
                        DccNode = null;
                    }
                }
            }

            /// <summary>
            /// Same pattern; NotifyNode is removed when this removal leaves it without children.
            /// </summary>
            public void RemoveNode(ChannelListWindow item)
            {
                if (item.treeNode != null)
                {
                    item.treeNode.Tag = null;
                    item.treeNode.Remove();
                    item.treeNode = null;
                    if (NotifyNode != null && NotifyNode.Nodes.Count == 0)
                    {
                        NotifyNode.Remove();
                        NotifyNode = null;
                    }
                }
            }

            /// <summary>
            /// Same pattern; IgnoreNode is removed when this removal leaves it without children.
            /// </summary>
            public void RemoveNode(ChannelItem item)
            {
                if (item.treeNode != null)
                {
                    item.treeNode.Tag = null;
                    item.treeNode.Remove();
                    item.treeNode = null;
                    if (IgnoreNode != null && IgnoreNode.Nodes.Count == 0)
                    {
                        IgnoreNode.Remove();
                        IgnoreNode = null;
                    }
                }
            }

            /// <summary>
            /// Removal cascades up two levels. WatchGroupNode is dropped when it has no children
            /// left, and only then is WatchNode dropped as well, if it has also become childless.
            /// </summary>
            public void RemoveNode(ButtonItem item)
            {
                if (item.TreeNode != null)
                {
                    item.TreeNode.Tag = null;
                    item.TreeNode.Remove();
                    item.TreeNode = null;
                    if (WatchGroupNode != null && WatchGroupNode.Nodes.Count == 0)
                    {
                        WatchGroupNode.Remove();
                        WatchGroupNode = null;
                        // This is nested so WatchNode is checked only after WatchGroupNode has
                        // gone; WatchGroupNode itself may have been one of WatchNode's children.
                        if (WatchNode != null && WatchNode.Nodes.Count == 0)
                        {
                            WatchNode.Remove();
                            WatchNode = null;
                        }
                    }
                }
            }

            /// <summary>
            /// Same pattern; LogsNode is removed when this removal leaves it without children.
            /// </summary>
            public void RemoveNode(ChannelList item)
            {
                if (item.TreeNode != null)
                {
                    item.TreeNode.Tag = null;
                    item.TreeNode.Remove();
                    item.TreeNode = null;
                    if (LogsNode != null && LogsNode.Nodes.Count == 0)
                    {
                        LogsNode.Remove();
                        LogsNode = null;
                    }
                }
            }

            /// <summary>
            /// Same pattern; WatchNode is removed directly when this removal leaves it without
            /// children.
            /// </summary>
            public void RemoveNode(DccFileItem item)
            {
                if (item.Node != null)
                {
                    item.Node.Tag = null;
                    item.Node.Remove();
                    item.Node = null;
                    if (WatchNode != null && WatchNode.Nodes.Count == 0)
                    {
                        WatchNode.Remove();
                        WatchNode = null;
                    }
                }
            }

            public void RemoveNode(ChatNode item)
            {
                if (item.Node != null)
                {
                    item.Node.Tag = null;
                    item.Node.Remove();
                    item.Node = null;
                }
            }

            public void RemoveNode(DialogView item)
            {
                if (item.Node != null)
                {
                    item.Node.Tag = null;
                    item.Node.Remove();
                    item.Node = null;
                }
            }

            public void RemoveNode(ChannelEntry item)
            {
                if (item.treeNode != null)
                {
                    item.treeNode.Tag = null;
                    item.treeNode.Remove();
                    item.treeNode = null;
                }
            }

            /// <summary>
            /// A null node is ignored. The selection is assigned only when it differs from the
            /// current one, so selecting the already selected node is a no-op.
            /// </summary>
            public void SelectNode(TreeNode node)
            {
                if (node != null && View.ChannelTree.SelectedNode != node)
                {
                    View.ChannelTree.SelectedNode = node;
                }
            }
        }

        /// <summary>
        /// A named notify group. It holds NickEntry objects in Entries and, while the notify panel
        /// is open, a top-level node in that panel's tree. A group with entries counts as "on" in
        /// NotifyPanel.UpdateTitle.
        /// </summary>
        public class ChannelInfo
        {
            internal IrcControl Owner;
            public string Name;
            /// <summary>
            /// ArrayList of NickEntry. Whether it is empty decides the group's icon (18 empty, 8
            /// otherwise) and its sort band in NotifyPanel.InsertGroup.
            /// </summary>
            public ArrayList Entries;
            /// <summary>
            /// Null while the notify panel is closed; NotifyPanel's constructor fills it and its
            /// Close clears it.
            /// </summary>
            internal TreeNode Node;

            /// <summary>
            /// Creates the group's tree node if the notify panel is open and refreshes that panel
            /// unless Config.IsBusy is set. It then sends an ISON query for the name on every
            /// registered connection.
            /// </summary>
            public ChannelInfo(IrcControl owner, string name)
            {
                Owner = owner;
                Entries = new ArrayList();
                Name = name;
                // The node is built here from the current Entries, which is still empty, so a new
                // group starts with the empty icon and in the empty band.
                if (owner.notifyWindow != null)
                {
                    Node = owner.notifyWindow.CreateGroupNode(this);
                }
                else
                {
                    Node = null;
                }
                // The title and alert refresh are skipped while Config.IsBusy is true; the notify
                // panel's constructor calls UpdateTitle itself when it opens.
                if (owner.Config.IsBusy == false && owner.notifyWindow != null)
                {
                    owner.notifyWindow.UpdateTitle();
                    owner.notifyWindow.RefreshState();
                }
                foreach (IrcConnection connection in owner.Sessions)
                {
                    if (connection.IsRegistered() == true)
                    {
                        // Only connections reporting IsRegistered get the query; the empty array
                        // means no extra format arguments are passed.
                        connection.SendMessage("ISON " + name, new object[0]);
                    }
                }
            }

            /// <summary>
            /// Releases every entry's node, then empties and nulls Entries and detaches the group
            /// node. RemoveEntry and AssignEntry dereference Entries, so neither may be called on a
            /// released group.
            /// </summary>
            public void Release()
            {
                foreach (NickEntry entry in Entries)
                {
                    entry.Release();
                }
                Entries.Clear();
                Entries = null;
                if (Node != null)
                {
                    Node.Tag = null;
                    Node.Remove();
                    Node = null;
                }
                Owner = null;
            }

            /// <summary>
            /// Removes the first entry whose nick matches case-insensitively. It returns true when
            /// the group is left empty, which also holds if nothing matched and the group was
            /// already empty. For example, with Entries ["Bob"], RemoveEntry("bob") removes Bob,
            /// switches the node to icon 18, re-sorts the node and returns true.
            /// </summary>
            public bool RemoveEntry(string nick)
            {
                foreach (NickEntry entry in Entries)
                {
                    if (string.Compare(entry.Nick, nick, true) == 0)
                    {
                        Entries.Remove(entry);
                        entry.Release();
                        // The loop must stop right after Entries.Remove, because continuing to
                        // enumerate an ArrayList after changing it throws.
                        break;
                    }
                }
                if (Entries.Count == 0)
                {
                    if (Node != null)
                    {
                        Node.ImageIndex = Node.SelectedImageIndex = 18;
                        if (Owner.notifyWindow != null)
                        {
                            // The node is taken out and inserted again because InsertGroup places
                            // empty groups in a separate band; it only runs while the notify
                            // window exists.
                            Node.Remove();
                            Owner.notifyWindow.InsertGroup(this, Node);
                        }
                    }
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Fills Ident and Host for the matching nick only the first time. It returns true only
            /// on that first fill; an unknown nick or an entry that already has an Ident returns
            /// false. On success an "ident@host" child is added under the entry's node, matching
            /// what CreateEntryNode builds.
            /// </summary>
            public bool AssignEntry(string nick, string ident, string host)
            {
                foreach (NickEntry entry in Entries)
                {
                    if (string.Compare(entry.Nick, nick, true) == 0)
                    {
                        if (entry.Ident == null)
                        {
                            entry.Ident = ident;
                            entry.Host = host;
                            if (entry.Node != null)
                            {
                                entry.Node.Nodes.Add(new TreeNode(entry.Ident + '@' + entry.Host, 18, 18));
                            }
                            return true;
                        }
                        return false;
                    }
                }
                return false;
            }

            /// <summary>
            /// One nick in a group, with its note, its ident and host once known, and a tree node
            /// while the notify panel is open. The constructor does not add the entry to
            /// group.Entries.
            /// </summary>
            public class NickEntry
            {
                internal ChannelInfo Group;
                public bool IsActive;
                public string Nick;
                public string Note;
                public string Ident;
                public string Host;
                internal TreeNode Node;

                public NickEntry(ChannelInfo group, string nick, string note)
                {
                    Group = group;
                    IsActive = true;
                    Nick = nick;
                    Note = note;
                    Ident = null;
                    Host = null;
                    // group.Owner must still be set, so entries cannot be created for a released
                    // group.
                    if (group.Owner.notifyWindow != null)
                    {
                        // CreateEntryNode both builds the node and inserts it under the group's
                        // node in session order.
                        Node = group.Owner.notifyWindow.CreateEntryNode(group.Node, this);
                        return;
                    }
                    Node = null;
                }

                /// <summary>
                /// Only detaches the tree node; the entry stays in its group's Entries.
                /// </summary>
                public void Release()
                {
                    if (Node != null)
                    {
                        Node.Remove();
                        Node = null;
                    }
                }
            }
        }
        /// <summary>
        /// Notify panel that shows every ChannelInfo group as a top-level node with its nick
        /// entries beneath.
        /// </summary>
        public class NotifyPanel
        {
            internal IrcControl Owner;

            /// <summary>
            /// Alarm id from Config.GetAlarmNewData. RefreshState passes it to
            /// ConfigStore.AlarmKind to decide pinning or activation and which sound to play.
            /// </summary>
            public int ViewId;

            internal NotifyHost Host;
            internal TreeNode Node;

            /// <summary>
            /// The host must exist before the loop over nickLists, because CreateGroupNode inserts
            /// into Host.NotifyTree. Existing groups get their nodes rebuilt here, since they were
            /// created while the panel was closed.
            /// </summary>
            public NotifyPanel(IrcControl owner)
            {
                Owner = owner;
                ViewId = owner.Config.GetAlarmNewData();
                Host = new NotifyHost(new ClientContext(this));
                // DefaultPanelNotify selects the dock: 1 bottom, 2 right, 0 left, and 3 adds the
                // page to the bottom dock and pops it out. Any other value leaves the host in no
                // dock.
                if (owner.Config.DefaultPanelNotify == 1)
                {
                    owner.BottomDock.AddPage(Host.HostDock);
                    owner.BottomDock.SelectPage(Host.HostDock);
                }
                else if (owner.Config.DefaultPanelNotify == 2)
                {
                    owner.RightDock.AddPage(Host.HostDock);
                    owner.RightDock.SelectPage(Host.HostDock);
                }
                else if (owner.Config.DefaultPanelNotify == 0)
                {
                    owner.LeftDock.AddPage(Host.HostDock);
                    owner.LeftDock.SelectPage(Host.HostDock);
                }
                else
                    if (owner.Config.DefaultPanelNotify == 3)
                    {
                        owner.BottomDock.AddPage(Host.HostDock);
                        Host.HostDock.PopOutAtHost();
                    }
                if (owner.treeWindow != null)
                {
                    TreeNode treeNode = owner.treeWindow.AddNode(this);
                    Node = treeNode;
                }
                else
                {
                    TreeNode treeNode = null;
                    Node = treeNode;
                }

                // Each group's stale or null Node is replaced by a fresh one placed in sorted
                // order.
                foreach (ChannelInfo group in owner.nickLists)
                {
                    group.Node = CreateGroupNode(group);
                }
                UpdateTitle();
            }
            /// <summary>
            /// Detaches every entry and group node and nulls their references, so ChannelInfo and
            /// NickEntry see a null Node and stop touching the panel. It then removes the panel's
            /// server-tree node and disposes the host.
            /// </summary>
            public void Close()
            {
                foreach (ChannelInfo group in Owner.nickLists)
                {
                    foreach (ChannelInfo.NickEntry entry in group.Entries)
                    {
                        if (entry.Node != null)
                        {
                            entry.Node.Remove();
                            entry.Node = null;
                        }
                    }
                    if (group.Node != null)
                    {
                        group.Node.Tag = null;
                        group.Node.Remove();
                        group.Node = null;
                    }
                }

                if (Owner.treeWindow != null)
                {
                    Owner.treeWindow.RemoveNode(this);
                }
                Host.Dispose();
                Host = null;
                Owner = null;
            }

            /// <summary>
            /// Draws attention only when the dock is not focused within its group: it pins the dock
            /// if the alarm id has the side flag, otherwise marks it active. A sound is played if
            /// the id carries a style.
            /// </summary>
            public void RefreshState()
            {
                if (Host.HostDock.IsFocusedInGroup() == false)
                {
                    if (ConfigStore.AlarmKind.HasSideFlag(ViewId) == true)
                    {
                        Host.HostDock.SetIsPinned(true);
                    }
                    else
                    {
                        Host.HostDock.SetIsActive(true);
                    }
                    if (ConfigStore.AlarmKind.HasStyle(ViewId) == true)
                    {
                        Owner.PlaySoundForEvent(ConfigStore.AlarmKind.GetStyle(ViewId));
                    }
                }
            }
            /// <summary>
            /// The total is the number of top-level nodes in the notify tree, and "on" counts
            /// groups in nickLists with at least one entry. For example, 5 groups of which 2 have
            /// entries gives "Notify: 5  on:2  off:3". With no nodes the title is just "Notify".
            /// </summary>
            public void UpdateTitle()
            {
                string title = "Notify";
                int total;
                int offline;
                int online = 0;

                // The total comes from the tree while "on" comes from nickLists; the two agree
                // while each group has exactly one top-level node.
                offline = total = Host.NotifyTree.Nodes.Count;

                foreach (ChannelInfo group in Owner.nickLists)
                {
                    if (group.Entries.Count > 0)
                    {
                        online++;
                        offline--;
                    }
                }

                if (total > 0)
                {
                    title = title + ": " + total.ToString() + "  on:" + online.ToString() + "  off:" + offline.ToString();
                }

                Host.HostDock.Text = title;
            }

            /// <summary>
            /// Keeps top-level nodes in two bands: nodes with children first, then childless ones,
            /// each ordered by TextUtil.CompareNames. Existing nodes are judged by their child
            /// count and the new group by its Entries count.
            /// </summary>
            public void InsertGroup(ChannelInfo group, TreeNode node)
            {
                int index = 0;
                int count = Host.NotifyTree.Nodes.Count;

                while (index < count)
                {
                    // The scan stops at the first slot where the group belongs. A non-empty group
                    // stops at the first childless node, or at a non-empty node whose name
                    // compares >= its own. An empty group skips every node with children, then
                    // stops at the first empty node comparing >= its name. For example, in
                    // [alpha(2), delta(1), beta(0), zeta(0)] an empty "carol" stops at zeta, index
                    // 3.
                    if ((group.Entries.Count != 0 || Host.NotifyTree.Nodes[index].Nodes.Count == 0) &&
                       ((group.Entries.Count != 0 && Host.NotifyTree.Nodes[index].Nodes.Count == 0) ||
                       TextUtil.CompareNames(Host.NotifyTree.Nodes[index].Text, group.Name) >= 0))
                    {
                        break;
                    }
                    index++;
                }
                // Reaching count means no slot matched, so the node is appended.
                if (index >= count)
                {
                    Host.NotifyTree.Nodes.Add(node);
                }
                else
                {
                    Host.NotifyTree.Nodes.Insert(index, node);
                }
            }

            //Add a user to notify list
            public void InsertEntry(ChannelInfo.NickEntry entry, TreeNode parent, TreeNode node)
            {
                // entryOrder is the index of the first registered session whose Session.RemoteHost
                // equals the nick, ignoring case, or Sessions' count when none does. Children are
                // compared the same way by their text. The new node is inserted before the first
                // child with a strictly larger order. For example, with sessions [A, B], a nick
                // matching B (order 1) and children of order [0, 2], it goes to position 1.
                int entryOrder = 0;

                foreach (IrcConnection connection in Owner.Sessions)
                {
                    if (connection.IsRegistered() == true && string.Compare(entry.Nick, connection.Session.RemoteHost, true) == 0)
                    {
                        break;
                    }
                    // The counter is also advanced past sessions that are not registered, so the
                    // order follows each session's place in Sessions.
                    entryOrder++;
                }

                int position = 0;
                int nodeOrder;
                foreach (TreeNode child in parent.Nodes)
                {
                    nodeOrder = 0;
                    foreach (IrcConnection connection in Owner.Sessions)
                    {
                        if (connection.IsRegistered() == true && string.Compare(child.Text, connection.Session.RemoteHost, true) == 0)
                        {
                            break;
                        }
                        nodeOrder++;
                    }

                    if (entryOrder < nodeOrder)
                    {
                        // Inserting changes the collection being enumerated, so the loop must
                        // break immediately.
                        parent.Nodes.Insert(position, node);
                        break;
                    }
                    position++;
                }
                // Count <= position holds only when the loop ran through every child without
                // inserting; after an insert the count exceeds position.
                if (parent.Nodes.Count <= position)
                {
                    parent.Nodes.Add(node);
                }
            }

            /// <summary>
            /// The entry nodes are built under the new node before InsertGroup runs, so the child
            /// count it sees already reflects the entries. The Tag links the node back to its
            /// group.
            /// </summary>
            public TreeNode CreateGroupNode(ChannelInfo group)
            {
                TreeNode node = new TreeNode(group.Name, ((group.Entries.Count == 0) ? 18 : 8), ((group.Entries.Count == 0) ? 18 : 8));
                node.Tag = group;
                foreach (ChannelInfo.NickEntry entry in group.Entries)
                {
                    entry.Node = CreateEntryNode(node, entry);
                }
                InsertGroup(group, node);
                return node;
            }
            /// <summary>
            /// The nick node's first child is always the note, and an "ident@host" child follows
            /// only when Ident is already known. AssignEntry adds that second child later
            /// otherwise.
            /// </summary>
            public TreeNode CreateEntryNode(TreeNode parent, ChannelInfo.NickEntry entry)
            {
                TreeNode node = new TreeNode(entry.Nick, 0, 0);
                node.Nodes.Add(new TreeNode(entry.Note, 18, 18));

                if (entry.Ident != null)
                {
                    node.Nodes.Add(new TreeNode(entry.Ident + '@' + entry.Host, 18, 18));
                }
                InsertEntry(entry, parent, node);
                return node;
            }

            /// <summary>
            /// Only empties the tree; the Node fields of ChannelInfo and NickEntry objects are left
            /// as they are.
            /// </summary>
            public void ClearNodes()
            {
                Host.NotifyTree.Nodes.Clear();
            }
        }

        /// <summary>
        /// Ignore rule built from a wildcard mask. It counts the texts it matches and mirrors that
        /// count in the ignore panel's list item.
        /// </summary>
        public class MaskFilter
        {
            internal IrcControl Owner;

            public string Pattern;
            public int MatchCount;
            /// <summary>
            /// Set when the regex could not be built, with line breaks replaced by spaces; null
            /// otherwise.
            /// </summary>
            public string ErrorMessage;
            Regex Matcher;
            internal ListViewItem Item;

            /// <summary>
            /// Anchors the mask at both ends, turns '*' into ".*" and '?' into '.', and escapes
            /// every other character. For example, "a?b.c*" becomes "^a.b\.c.*$", which must match
            /// the whole text.
            /// </summary>
            private static string WildcardToRegex(string mask)
            {
                StringBuilder builder = new StringBuilder();

                builder.Append('^');
                foreach (char c in mask)
                {
                    switch (c)
                    {
                    case '*':
                        builder.Append(".*");
                        break;
                    case '?':
                        builder.Append('.');
                        break;
                    case '.':
                        builder.Append(@"\.");
                        break;
                    default:
                        builder.Append(Regex.Escape(c.ToString()));
                        break;
                    }
                }
                builder.Append('$');

                return builder.ToString();
            }

            /// <summary>
            /// A pattern that fails to compile leaves Matcher null, so TryMatch always returns
            /// false for it. The filter still gets a list item, so it stays visible in the panel.
            /// </summary>
            public MaskFilter(IrcControl owner, string pattern)
            {
                Owner = owner;

                Pattern = pattern;
                MatchCount = 0;
                ErrorMessage = null;
                try
                {
                    // IgnoreCase makes masks case-insensitive; Compiled builds the regex once per
                    // filter.
                    Matcher = new Regex(WildcardToRegex(pattern), RegexOptions.Compiled | RegexOptions.IgnoreCase);
                }
                catch (Exception e)
                {
                    Matcher = null;
                    ErrorMessage = e.Message.Replace("\r\n", " ");
                }

                if (owner.ignoreWindow != null)
                {
                    Item = owner.ignoreWindow.AddItem(this);
                }
                else
                {
                    Item = null;
                }

                // The ignore panel's title and alert refresh are skipped while Config.IsBusy is
                // true.
                if (owner.Config.IsBusy == false)
                {
                    if (owner.ignoreWindow != null)
                    {
                        owner.ignoreWindow.UpdateTitle();
                        owner.ignoreWindow.RefreshState();
                    }
                }
            }
            /// <summary>
            /// Removes the list item from the ignore list and drops the regex and owner. TryMatch
            /// must not be called afterwards, because a null Owner is dereferenced on a counted
            /// match.
            /// </summary>
            public void Release()
            {
                if (Item != null)
                {
                    Item.SubItems.Clear();
                    Item.Remove();
                    Item = null;
                }
                Matcher = null;
                Owner = null;
            }
            /// <summary>
            /// Returns whether the text matches the whole mask. Only when count is true does a
            /// match increment MatchCount, rewrite the list item's first column and trigger the
            /// ignore panel's alert.
            /// </summary>
            public bool TryMatch(bool count, string text)
            {
                if (Matcher == null)
                {
                    return false;
                }
                bool matched = Matcher.IsMatch(text);
                if (matched == true)
                {
                    if (count == true)
                    {
                        MatchCount++;
                        if (Item != null)
                        {
                            // SubItems[0] is the count column that AddItem filled from MatchCount.
                            Item.SubItems[0].Text = MatchCount.ToString();
                        }
                        if (Owner.ignoreWindow != null)
                        {
                            Owner.ignoreWindow.RefreshState();
                        }
                    }
                }
                return matched;
            }
        }
        /// <summary>
        /// Ignore panel that lists each MaskFilter as a row of match count and pattern, with column
        /// sorting.
        /// </summary>
        public class IgnorePanel
        {
            internal IrcControl Owner;

            public int ViewId;
            /// <summary>
            /// Starts at column 0, SortKind.None, so rows keep their insertion order until Sort is
            /// called.
            /// </summary>
            internal ItemComparer Comparer;

            internal IgnoreHost Host;
            internal TreeNode Node;

            public IgnorePanel(IrcControl owner)
            {
                Owner = owner;
                ViewId = owner.Config.GetAlarmNewData();
                Comparer = new ItemComparer(0);

                Host = new IgnoreHost(new ClientContext(this));
                // DefaultPanelIgnore selects the dock: Vertical bottom, Horizontal right, Main
                // left, and Free adds to the bottom dock and pops out. Any other value docks
                // nothing.
                if (owner.Config.DefaultPanelIgnore == ConfigStore.DefaultPanelKind.Vertical)
                {
                    owner.BottomDock.AddPage(Host.HostDock);
                    owner.BottomDock.SelectPage(Host.HostDock);
                }
                else if (owner.Config.DefaultPanelIgnore == ConfigStore.DefaultPanelKind.Horizontal)
                {
                    owner.RightDock.AddPage(Host.HostDock);
                    owner.RightDock.SelectPage(Host.HostDock);
                }
                else if (owner.Config.DefaultPanelIgnore == ConfigStore.DefaultPanelKind.Main)
                {
                    owner.LeftDock.AddPage(Host.HostDock);
                    owner.LeftDock.SelectPage(Host.HostDock);
                }
                else
                    if (owner.Config.DefaultPanelIgnore == ConfigStore.DefaultPanelKind.Free)
                    {
                        owner.BottomDock.AddPage(Host.HostDock);
                        Host.HostDock.PopOutAtHost();
                    }

                if (owner.treeWindow != null)
                {
                    TreeNode treeNode = owner.treeWindow.AddNode(this);
                    Node = treeNode;
                }
                else
                {
                    TreeNode treeNode = null;
                    Node = treeNode;
                }

                // Filters created while the panel was closed have no item; each gets one here.
                foreach (MaskFilter filter in owner.Triggers)
                {
                    filter.Item = AddItem(filter);
                }

                UpdateTitle();
            }
            /// <summary>
            /// Clears every filter's Item reference, so later TryMatch and Release calls skip the
            /// list. It then removes the panel's server-tree node and disposes the host.
            /// </summary>
            public void Close()
            {
                foreach (MaskFilter filter in Owner.Triggers)
                {
                    if (filter.Item != null)
                    {
                        filter.Item.Tag = null;
                        filter.Item.SubItems.Clear();
                        filter.Item = null;
                    }
                }

                if (Owner.treeWindow != null)
                {
                    Owner.treeWindow.RemoveNode(this);
                }
                Host.Dispose();
                Host = null;
                Owner = null;
            }

            public void RefreshState()
            {
                if (Host.HostDock.IsFocusedInGroup() == false)
                {
                    if (ConfigStore.AlarmKind.HasSideFlag(ViewId) == true)
                    {
                        Host.HostDock.SetIsPinned(true);
                    }
                    else
                    {
                        Host.HostDock.SetIsActive(true);
                    }
                    if (ConfigStore.AlarmKind.HasStyle(ViewId) == true)
                    {
                        Owner.PlaySoundForEvent(ConfigStore.AlarmKind.GetStyle(ViewId));
                    }
                }
            }

            /// <summary>
            /// Shows the row count, for example "Ignore: 3", or just "Ignore" when the list is
            /// empty.
            /// </summary>
            public void UpdateTitle()
            {
                string title = "Ignore";
                int count = Host.IgnoreList.Items.Count;
                if (count > 0)
                {
                    title = title + ": " + count.ToString();
                }
                Host.HostDock.Text = title;
            }
            public ListViewItem AddItem(MaskFilter filter)
            {
                // Column 0 holds the match count and column 1 the pattern; ItemComparer's 1-based
                // column numbers map onto these indexes.
                ListViewItem item = new ListViewItem(new string[] { filter.MatchCount.ToString(), filter.Pattern });
                Host.IgnoreList.Items.Add(item);

                return item;
            }
            public void ClearItems()
            {
                Host.IgnoreList.Items.Clear();
            }

            /// <summary>
            /// The column is stored even for None, so the comparer then reports all rows equal.
            /// With fewer than two rows nothing is reordered.
            /// </summary>
            public void Sort(int column)
            {
                Comparer.Column = column;
                if (column == ItemComparer.SortKind.None)
                {
                    return;
                }
                if (Host.IgnoreList.Items.Count < 2)
                {
                    return;
                }

                // The marker is painted at once with Update because the sort runs on the UI
                // thread. UpdateTitle at the end rewrites the title without it.
                Host.HostDock.Text += "  [Sorting...]";
                Host.HostDock.Update();

                // Rows are copied out, sorted as an array and put back in one AddRange, rather
                // than reordered in place inside the ListView.
                ListViewItem[] items = new ListViewItem[Host.IgnoreList.Items.Count];
                Host.IgnoreList.Items.CopyTo(items, 0);
                Array.Sort(items, Comparer);
                Host.IgnoreList.Items.Clear();
                Host.IgnoreList.Items.AddRange(items);

                UpdateTitle();
            }

            public class ItemComparer : IComparer
            {
                public int Column;

                public ItemComparer(int column)
                {
                    Column = column;
                }

                public int Compare(object first, object second)
                {
                    // Column is 1-based: ByCount (1) reads sub-item 0 and ByText (2) reads
                    // sub-item 1.
                    int index = Column - 1;

                    if (Column == SortKind.None)
                    {
                        return 0;
                    }
                    if (Column == SortKind.ByCount)
                    {
                        // Rows with null text sort after rows with text in both modes.
                        if (((ListViewItem)first).SubItems[index].Text == null && ((ListViewItem)second).SubItems[index].Text == null)
                        {
                            return 0;
                        }
                        if (((ListViewItem)first).SubItems[index].Text == null)
                        {
                            return 1;
                        }
                        if (((ListViewItem)second).SubItems[index].Text == null)
                        {
                            return -1;
                        }

                        int firstValue;
                        int secondValue;
                        // A count that does not parse makes the pair compare equal instead of
                        // throwing out of the sort.
                        try { firstValue = Int32.Parse(((ListViewItem)first).SubItems[index].Text); }
                        catch { return 0; }
                        try { secondValue = Int32.Parse(((ListViewItem)second).SubItems[index].Text); }
                        catch { return 0; }

                        // Subtracting first from second sorts counts in descending order. For
                        // example, "5" against "12" gives 12 - 5 = 7, so the row with 5 goes after
                        // the row with 12.
                        return (secondValue - firstValue);
                    }
                    else
                        if (Column == SortKind.ByText)
                        {
                            if (((ListViewItem)first).SubItems[index].Text == null && ((ListViewItem)second).SubItems[index].Text == null)
                            {
                                return 0;
                            }
                            if (((ListViewItem)first).SubItems[index].Text == null)
                            {
                                return 1;
                            }
                            if (((ListViewItem)second).SubItems[index].Text == null)
                            {
                                return -1;
                            }

                            // Empty patterns sort after non-empty ones; the rest compare
                            // case-insensitively in ascending order.
                            if (((ListViewItem)first).SubItems[index].Text == "" && ((ListViewItem)second).SubItems[index].Text == "")
                            {
                                return 0;
                            }
                            if (((ListViewItem)first).SubItems[index].Text == "")
                            {
                                return 1;
                            }
                            if (((ListViewItem)second).SubItems[index].Text == "")
                            {
                                return -1;
                            }
                            return String.Compare(((ListViewItem)first).SubItems[index].Text, ((ListViewItem)second).SubItems[index].Text, true);
                        }
                    return 0;
                }

                public class SortKind
                {
                    public const int None = 0;
                    public const int ByCount = 1;
                    public const int ByText = 2;
                }
            }
        }

        /// <summary>
        /// Log panel hosting a ServerHost, docked according to DefaultPanelBrowser and listed in
        /// the server tree.
        /// </summary>
        public class LogPanel
        {
            internal IrcControl Owner;
            internal ServerHost Panel;
            internal TreeNode Node;
            public LogPanel(IrcControl owner)
            {
                Owner = owner;

                Panel = new ServerHost(new ClientContext(this));
                if (owner.Config.DefaultPanelBrowser == ConfigStore.DefaultPanelKind.Vertical)
                {
                    owner.BottomDock.AddPage(Panel.HostDock);
                    owner.BottomDock.SelectPage(Panel.HostDock);
                }
                else if (owner.Config.DefaultPanelBrowser == ConfigStore.DefaultPanelKind.Horizontal)
                {
                    owner.RightDock.AddPage(Panel.HostDock);
                    owner.RightDock.SelectPage(Panel.HostDock);
                }
                else if (owner.Config.DefaultPanelBrowser == ConfigStore.DefaultPanelKind.Main)
                {
                    owner.LeftDock.AddPage(Panel.HostDock);
                    owner.LeftDock.SelectPage(Panel.HostDock);
                }
                else
                    if (owner.Config.DefaultPanelBrowser == ConfigStore.DefaultPanelKind.Free)
                    {
                        owner.BottomDock.AddPage(Panel.HostDock);
                        Panel.HostDock.PopOutAtHost();
                    }

                if (owner.treeWindow != null)
                {
                    TreeNode treeNode = owner.treeWindow.AddNode(this);
                    Node = treeNode;
                }
                else
                {
                    TreeNode treeNode = null;
                    Node = treeNode;
                }
            }

            public void Close()
            {
                if (Owner.treeWindow != null)
                {
                    Owner.treeWindow.RemoveNode(this);
                }
                Panel.Dispose();
                Panel = null;
                Owner = null;
            }

            /// <summary>
            /// Forwards text to the host's Browser; Panel is null after Close, so this must not be
            /// called then.
            /// </summary>
            public void AppendText(string text)
            {
                Panel.Browser.AppendText(text);
            }
        }
        /// <summary>
        /// File panel hosting a FilesPanel, docked according to DefaultPanelFiles with the same
        /// mapping as the other panels.
        /// </summary>
        public class DccView
        {
            internal IrcControl Owner;
            internal FilesPanel Panel;
            internal TreeNode Node;

            public DccView(IrcControl owner)
            {
                Owner = owner;

                Panel = new FilesPanel(new ClientContext(this));
                if (owner.Config.DefaultPanelFiles == ConfigStore.DefaultPanelKind.Vertical)
                {
                    owner.BottomDock.AddPage(Panel.DockPane);
                    owner.BottomDock.SelectPage(Panel.DockPane);
                }
                else if (owner.Config.DefaultPanelFiles == ConfigStore.DefaultPanelKind.Horizontal)
                {
                    owner.RightDock.AddPage(Panel.DockPane);
                    owner.RightDock.SelectPage(Panel.DockPane);
                }
                else if (owner.Config.DefaultPanelFiles == ConfigStore.DefaultPanelKind.Main)
                {
                    owner.LeftDock.AddPage(Panel.DockPane);
                    owner.LeftDock.SelectPage(Panel.DockPane);
                }
                else
                    if (owner.Config.DefaultPanelFiles == ConfigStore.DefaultPanelKind.Free)
                    {
                        owner.BottomDock.AddPage(Panel.DockPane);
                        Panel.DockPane.PopOutAtHost();
                    }

                if (owner.treeWindow != null)
                {
                    TreeNode treeNode = owner.treeWindow.AddNode(this);
                    Node = treeNode;
                }
                else
                {
                    TreeNode treeNode = null;
                    Node = treeNode;
                }
            }

            public void Close()
            {
                if (Owner.treeWindow != null)
                {
                    Owner.treeWindow.RemoveNode(this);
                }
                Panel.Dispose();
                Panel = null;
                Owner = null;
            }
        }
        public partial class DccTransfer
        {
            /// <summary>
            /// 0x1c00 is 7168 bytes.
            /// </summary>
            public const int BufferSize = 0x1c00;
            internal IrcControl Owner;
            internal IrcConnection Session;

            public string Channel;
            public string LocalPath;
            public string Nick;
            public string RemoteHost;
            public string Host;
            public string FullPath;
            public string FileName;
            public bool IsDownload;
            public string Alias;
            public int BytesDone;
            public int BytesTotal;
            public bool IsPassive;
            public DateTime LastActivity;
            public DateTime LastTick;
            public DateTime CompletedAt;
            public bool IsCompleted;
            public bool AwaitingReply;
            public long BytesAtLastCheck;
            public long BytesTransferred;
            public long AckedBytes;
            public long FileSize;
            public FileStream File;
            public int Phase;
            public int ErrorCode;
            public bool NeedsRefresh;
            public int PercentDone;
            public int Progress;
            public TimeSpan Elapsed;
            public TimeSpan Remaining;

            byte[] Buffer;

            internal SocketConnection Connection;
            internal ListViewItem Item;

            /// <summary>
            /// Maps ErrorCode to a short label: 0 means no error and returns null, codes 1 through
            /// 14 each have a label, and any other value also returns null.
            /// </summary>
            public string GetErrorText()
            {
                switch (ErrorCode)
                {
                case 0:
                    return null;
                case 1:
                    return "Open Error";
                case 2:
                    return "Write Error";
                case 3:
                    return "Refused";
                case 4:
                    return "Dns Error";
                case 5:
                    return "Socket Error";
                case 6:
                    return "Bind Error";
                case 7:
                    return "Listen Error";
                case 8:
                    return "Accept Error";
                case 9:
                    return "Connection Error";
                case 10:
                    return "Proxy Error";
                case 11:
                    return "Server Error";
                case 12:
                    return "Incomplete";
                case 13:
                    return "Timeout";
                case 14:
                    return "User Offline";
                }
                return null;
            }
        }
    }
}
