/*
 * Creates and runs the panes an IRC control hosts: a status text pane, a URL list, a server-links
 * tree, a channel list and a private query window, plus a nick record that handles mode prefixes.
 * Each pane's constructor reads its own default-panel setting to pick the bottom, right or left
 * dock, or to pop the page out. It then registers with the owner's tree window when one exists,
 * and Close undoes that registration and disposes the view. The links and channel panes fill in a
 * Begin/Add/End cycle, where the first Add starts loading on its own and End builds the tree or
 * sorts. Whenever a pane receives content while it is not focused in its dock group, it is pinned
 * or marked active and may play a sound, keyed by the window id taken from GetAlarmNewData.
 */
using System;
using System.Text;
using System.Collections;
using System.Windows.Forms;
using System.IO;
using System.Net.Sockets;
using Microsoft.Win32;

namespace CALVOLIO
{
public partial class IrcControl : UserControl
{
    #region ChatNode
    public partial class ChatNode
    {
        /// <summary>
        /// Index comes from GetAlarmNewData and is the key that Print later uses to look up the
        /// side-flag and sound style. The page is added to the dock chosen by DefaultPanelRaw; if
        /// the setting matches none of the four kinds, the page is added to no dock. With Free, the
        /// page is first added to the right dock and then popped out.
        /// </summary>
        public ChatNode(IrcControl owner)
        {
            this.Owner = owner;
            this.Index = owner.Config.GetAlarmNewData();
            this.Tab = new IrcUserWindowControl(new ClientContext(this));

            if (owner.Config.DefaultPanelRaw == ConfigStore.DefaultPanelKind.Vertical)
            {
                owner.BottomDock.AddPage(this.Tab.HostDock);
                owner.BottomDock.SelectPage(this.Tab.HostDock);
            }
            else if (owner.Config.DefaultPanelRaw == ConfigStore.DefaultPanelKind.Horizontal)
            {
                owner.RightDock.AddPage(this.Tab.HostDock);
                owner.RightDock.SelectPage(this.Tab.HostDock);
            }
            else if (owner.Config.DefaultPanelRaw == ConfigStore.DefaultPanelKind.Main)
            {
                owner.LeftDock.AddPage(this.Tab.HostDock);
                owner.LeftDock.SelectPage(this.Tab.HostDock);
            }
            else if (owner.Config.DefaultPanelRaw == ConfigStore.DefaultPanelKind.Free)
            {
                owner.RightDock.AddPage(this.Tab.HostDock);
                this.Tab.HostDock.PopOutAtHost();
            }

            // Node stays null when there is no tree window. Close tests Owner.treeWindow rather
            // than Node before it removes the entry.
            if (owner.treeWindow != null)
                this.Node = owner.treeWindow.AddNode(this);
            else
                this.Node = null;
        }

        /// <summary>
        /// Close clears Tab and Owner. After it returns, a second Close or any Print on this node
        /// dereferences null, so each node must be closed exactly once and not used afterwards.
        /// </summary>
        public void Close()
        {
            if (this.Owner.treeWindow != null)
            {
                this.Owner.treeWindow.RemoveNode(this);
            }
            this.Tab.Dispose();
            this.Tab = null;
            this.Owner = null;
        }

        /// <summary>
        /// A null text writes nothing. An explicitly null argument array is replaced so the call
        /// still works: text that contains '{' is formatted with one empty-string argument, so
        /// Print(false, "x {0}", null) writes "x ". Otherwise the text is written verbatim, and any
        /// braces in it are never treated as format items.
        /// </summary>
        public void Print(bool important, string txt, params object[] o)
        {
            if (txt == null)
                return;

            object[] args = o;
            if (args == null)
            {
                if (-1 != txt.IndexOf('{'))
                {
                    args = new object[] { "" };
                }
                else
                {
                    args = new object[0];
                }
            }

            // Every line is built with a leading newline so it starts below the previous one. When
            // the view is still empty (GetTextEnd() is 0), that newline is cut off so the first
            // line does not begin with a blank line.
            StringBuilder str = new StringBuilder("\n");
            if (args.Length == 0)
                str.Append(txt);
            else
                str.AppendFormat(txt, args);

            // Important lines are drawn with palette entry 11 and all others with entry 8.
            this.Tab.DataView.AppendColoredText(ColorPalette.GetColor(important ? 11 : 8),
                this.Tab.DataView.GetTextEnd() == 0 ? str.ToString(1, str.Length - 1) : str.ToString());

            // The activity notice is raised only when the tab is not the focused page of its
            // group. A side flag set for this Index pins the tab; otherwise the tab is only marked
            // active. A sound is played when a style is configured.
            if (!this.Tab.HostDock.IsFocusedInGroup())
            {
                if (ConfigStore.AlarmKind.HasSideFlag(this.Index))
                    this.Tab.HostDock.SetIsPinned(true);
                else
                    this.Tab.HostDock.SetIsActive(true);

                if (ConfigStore.AlarmKind.HasStyle(this.Index))
                    this.Owner.PlaySoundForEvent(ConfigStore.AlarmKind.GetStyle(this.Index));
            }
        }
    }
    #endregion


    #region ChannelEntry
    /// <summary>
    /// Window that lists URLs, each split into three columns. lastSearch and searchDown remember
    /// the last Search so that a later call with a null term repeats it. windowId is the alarm key,
    /// and sorter holds the column most recently chosen in SortBy.
    /// </summary>
    public class ChannelEntry
    {
        internal IrcControl owner;

        public string lastSearch;
        public bool searchDown;
        public int windowId;

        internal UrlComparer sorter;
        internal IrcUrlListControl view;
        internal TreeNode treeNode;

        /// <summary>
        /// The page is docked according to DefaultPanelUrl; with Free, it is docked on the right
        /// before being popped out. The list is then rebuilt from the "URL" configuration group,
        /// one AddUrl per stored line, and the last entry is selected. When that group is absent,
        /// the list starts empty and the constructor does not refresh the title.
        /// </summary>
        public ChannelEntry(IrcControl owner)
        {
            this.owner = owner;
            this.lastSearch = null;
            this.searchDown = true;
            this.windowId = owner.Config.GetAlarmNewData();
            this.sorter = new UrlComparer(1);
            this.view = new IrcUrlListControl(new ClientContext(this));

            if (owner.Config.DefaultPanelUrl == ConfigStore.DefaultPanelKind.Vertical)
            {
                owner.BottomDock.AddPage(this.view.HostDock);
                owner.BottomDock.SelectPage(this.view.HostDock);
            }
            else if (owner.Config.DefaultPanelUrl == ConfigStore.DefaultPanelKind.Horizontal)
            {
                owner.RightDock.AddPage(this.view.HostDock);
                owner.RightDock.SelectPage(this.view.HostDock);
            }
            else if (owner.Config.DefaultPanelUrl == ConfigStore.DefaultPanelKind.Main)
            {
                owner.LeftDock.AddPage(this.view.HostDock);
                owner.LeftDock.SelectPage(this.view.HostDock);
            }
            else if (owner.Config.DefaultPanelUrl == ConfigStore.DefaultPanelKind.Free)
            {
                owner.RightDock.AddPage(this.view.HostDock);
                this.view.HostDock.PopOutAtHost();
            }

            if (owner.treeWindow != null)
                this.treeNode = owner.treeWindow.AddNode(this);
            else
                this.treeNode = null;

            ConfigStore.ConfigValue urls = owner.Config.FindGroup("URL");
            if (urls != null)
            {
                foreach (string url in urls.Items)
                {
                    this.AddUrl(url);
                }
                this.SelectLast();
                this.UpdateTitle();
            }
        }

        public void Close()
        {
            if (this.owner.treeWindow != null)
            {
                this.owner.treeWindow.RemoveNode(this);
            }
            this.view.Dispose();
            this.view = null;
            this.owner = null;
        }

        /// <summary>
        /// AddUrl raises no activity notice itself, so callers invoke this after adding. It uses
        /// the same pin/active/sound logic as the other panes, keyed by windowId.
        /// </summary>
        public void UpdateActivity()
        {
            if (!this.view.HostDock.IsFocusedInGroup())
            {
                if (ConfigStore.AlarmKind.HasSideFlag(this.windowId))
                    this.view.HostDock.SetIsPinned(true);
                else
                    this.view.HostDock.SetIsActive(true);

                if (ConfigStore.AlarmKind.HasStyle(this.windowId))
                    this.owner.PlaySoundForEvent(ConfigStore.AlarmKind.GetStyle(this.windowId));
            }
        }

        /// <summary>
        /// The title is "URL" for an empty list and "URL: 5" for five items.
        /// </summary>
        public void UpdateTitle()
        {
            string title = "URL";
            int count = this.view.UrlListView.Items.Count;
            if (count > 0)
            {
                title += ": " + count.ToString();
            }

            this.view.HostDock.Text = title;
        }

        public void AddUrl(string line)
        {
            string[] columns = new string[3];

            int first = line.IndexOf(" ");
            if (first != -1)
            {
                columns[2] = line.Substring(0, first);
                first++;
                int second = line.IndexOf(" ", first);
                if (second != -1)
                {
                    // Commas in the middle field are shown as " / ", so "a,b" is displayed as "a /
                    // b".
                    columns[1] = line.Substring(first, second - first).Replace(",", " / ");
                    columns[0] = line.Substring(second + 1);
                }
                else
                {
                    columns[1] = line.Substring(first).Replace(",", " / ");
                }
            }
            else
            {
                columns[2] = line;
            }

            this.view.UrlListView.Items.Add(new ListViewItem(columns));
        }

        /// <summary>
        /// Matching uses column 2, the leading field that AddUrl stores there, and the
        /// StartsWithWord test with a space separator. The loop stops after the first match, so
        /// each call removes at most one item.
        /// </summary>
        public void RemoveUrl(string url)
        {
            foreach (ListViewItem item in this.view.UrlListView.Items)
            {
                if (IrcControl.StartsWithWord(url, item.SubItems[2].Text, ' ', true))
                {
                    this.view.UrlListView.Items.Remove(item);
                    break;
                }
            }
        }

        public void ClearUrls()
        {
            this.view.UrlListView.Items.Clear();
        }

        /// <summary>
        /// On an empty list this does nothing. Otherwise it clears the selection, scrolls the last
        /// item into view and selects it.
        /// </summary>
        public void SelectLast()
        {
            int count = this.view.UrlListView.Items.Count;
            if (count > 0)
            {
                this.view.UrlListView.SelectedItems.Clear();
                this.view.UrlListView.Items[count - 1].EnsureVisible();
                this.view.UrlListView.Items[count - 1].Selected = true;
            }
        }

        /// <summary>
        /// The column is stored before the early return, so later sorts use it even when nothing is
        /// reordered now. Column 0, or a list with fewer than two items, leaves the current order
        /// unchanged.
        /// </summary>
        public void SortBy(int No)
        {
            this.sorter.column = No;

            if (No == 0 || this.view.UrlListView.Items.Count < 2)
                return;

            // For columns 2 and 3, "[Sorting...]" is appended to the title and Update forces a
            // repaint before the sort runs. The items are copied out, sorted with the comparer and
            // put back, and UpdateTitle then replaces the temporary title.
            if (No == UrlComparer.SortColumns.BySecondColumn || No == UrlComparer.SortColumns.ByThirdColumn)
            {
                this.view.HostDock.Text = this.view.HostDock.Text + "  [Sorting...]";
                this.view.HostDock.Update();

                ListViewItem[] iList = new ListViewItem[this.view.UrlListView.Items.Count];
                this.view.UrlListView.Items.CopyTo(iList, 0);

                Array.Sort(iList, this.sorter);

                this.view.UrlListView.Items.Clear();
                this.view.UrlListView.Items.AddRange(iList);
                this.UpdateTitle();
                return;
            }

            // Column 1 does not sort. It clears the list and reloads it from the "URL"
            // configuration group, which restores the stored order; if that group is missing, the
            // list stays empty.
            if (No == UrlComparer.SortColumns.ByFirstColumn)
            {
                this.view.UrlListView.Items.Clear();
                ConfigStore.ConfigValue urls = this.owner.Config.FindGroup("URL");
                if (urls != null)
                {
                    foreach (string url in urls.Items)
                    {
                        this.AddUrl(url);
                    }
                    this.SelectLast();
                    this.UpdateTitle();
                }
            }
        }

        /// <summary>
        /// A null term repeats the previous search in its stored direction, and returns false if
        /// nothing was searched before. A new term is remembered together with its direction.
        /// Matching is a case-insensitive substring test against all three columns.
        /// </summary>
        public bool Search(string s, bool down)
        {
            if (s == null)
            {
                if (this.lastSearch == null)
                {
                    return false;
                }
                s = this.lastSearch;
                down = this.searchDown;
            }
            else
            {
                this.lastSearch = s;
                this.searchDown = down;
            }

            s = s.ToLower();

            int y = 0;
            int temp = this.view.UrlListView.Items.Count;
            int count = temp;

            // With exactly one item selected, the search starts at its neighbour in the search
            // direction and checks count-1 items, so the selected item itself is skipped.
            // Otherwise it starts at index 0 and checks every item. For example, with 5 items,
            // item 3 selected and down set, the order is 4, 0, 1, 2.
            if (this.view.UrlListView.SelectedIndices.Count == 1)
            {
                y = this.view.UrlListView.SelectedIndices[0] + (down ? +1 : -1);
                temp--;
            }

            while (temp > 0)
            {
                // The index wraps at both ends. Searching upward with nothing selected therefore
                // visits 0, then the last item, then the one before it, and so on.
                if (y >= count)
                {
                    y = 0;
                }
                else if (y < 0)
                {
                    y = count - 1;
                }

                ListViewItem item = this.view.UrlListView.Items[y];
                if (item.SubItems[0].Text.ToLower().IndexOf(s) != -1 || item.SubItems[1].Text.ToLower().IndexOf(s) != -1 || item.SubItems[2].Text.ToLower().IndexOf(s) != -1)
                {
                    this.view.UrlListView.SelectedItems.Clear();
                    this.view.UrlListView.Items[y].EnsureVisible();
                    this.view.UrlListView.Items[y].Selected = true;
                    break;
                }

                if (down)
                {
                    y++;
                }
                else
                {
                    y--;
                }
                temp--;
            }

            // temp reaches 0 only when every candidate was checked without a match. An empty list,
            // or a one-item list whose only item is selected, returns false immediately.
            if (temp == 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// column is 1-based and maps to sub-item column-1. Column 0 and values above 3 make every
        /// pair compare equal. Within a column, null text sorts after any text, empty text sorts
        /// after non-empty text, and the rest uses a case-insensitive String.Compare.
        /// </summary>
        public class UrlComparer : IComparer
        {
            public int column;

            public UrlComparer(int column)
            {
                this.column = column;
            }

            public int Compare(Object x, Object y)
            {
                int subIndex = this.column - 1;
                if (this.column == 0)
                    return 0;

                if (this.column == 2 || this.column == 1 || this.column == 3)
                {
                    if (((ListViewItem)x).SubItems[subIndex].Text == null && ((ListViewItem)y).SubItems[subIndex].Text == null)
                        return 0;
                    if (((ListViewItem)x).SubItems[subIndex].Text == null)
                        return 1;
                    if (((ListViewItem)y).SubItems[subIndex].Text == null)
                        return -1;
                    if (((ListViewItem)x).SubItems[subIndex].Text == "" && ((ListViewItem)y).SubItems[subIndex].Text == "")
                        return 0;
                    if (((ListViewItem)x).SubItems[subIndex].Text == "")
                        return 1;
                    if (((ListViewItem)y).SubItems[subIndex].Text == "")
                        return -1;
                    return String.Compare(((ListViewItem)x).SubItems[subIndex].Text, ((ListViewItem)y).SubItems[subIndex].Text, true);
                }
                return 0;
            }

            /// <summary>
            /// These constants are the column numbers that SortBy and the comparer accept, where 0
            /// means no sorting.
            /// </summary>
            public class SortColumns
            {
                public const int NoSort = 0;
                public const int ByFirstColumn = 1;
                public const int BySecondColumn = 2;
                public const int ByThirdColumn = 3;
            }
        }
    }
    #endregion


    #region ChannelItem
    /// <summary>
    /// Window that shows the server links as a tree. servers collects a ServerEntry for each reply
    /// while isLoading is set, and serverCount counts them for the title. The tree itself is built
    /// only in EndLoad.
    /// </summary>
    public class ChannelItem
    {
        internal IrcConnection connection;

        public bool isLoading;
        public int serverCount;
        public ArrayList servers;
        public int windowId;

        internal IrcLinksControl view;
        internal TreeNode treeNode;

        /// <summary>
        /// Each node is written on its own line, indented by as many spaces as the level in its
        /// ServerEntry tag; PadLeft to Length+level adds exactly level spaces, so level 2 and
        /// "irc.x" give "  irc.x". Children are written depth-first after their parent. Every
        /// node's Tag must be a ServerEntry, or the cast throws.
        /// </summary>
        public static void WriteTree(StreamWriter writer, TreeNode node)
        {
            writer.WriteLine(node.Text.PadLeft(node.Text.Length + ((ServerEntry)node.Tag).level, ' '));
            foreach (TreeNode child in node.Nodes)
            {
                WriteTree(writer, child);
            }
        }

        /// <summary>
        /// The page is docked according to DefaultPanelLinkList; with Free, it is docked on the
        /// left before being popped out. The first title reads "Links: 0 Servers".
        /// </summary>
        public ChannelItem(IrcConnection connection)
        {
            this.connection = connection;
            this.isLoading = false;
            this.serverCount = 0;
            this.servers = new ArrayList();
            this.windowId = connection.Owner.Config.GetAlarmNewData();
            this.view = new IrcLinksControl(new ClientContext(this));

            IrcControl owner = connection.Owner;
            if (owner.Config.DefaultPanelLinkList == ConfigStore.DefaultPanelKind.Vertical)
            {
                owner.BottomDock.AddPage(this.view.HostDock);
                owner.BottomDock.SelectPage(this.view.HostDock);
            }
            else if (owner.Config.DefaultPanelLinkList == ConfigStore.DefaultPanelKind.Horizontal)
            {
                owner.RightDock.AddPage(this.view.HostDock);
                owner.RightDock.SelectPage(this.view.HostDock);
            }
            else if (owner.Config.DefaultPanelLinkList == ConfigStore.DefaultPanelKind.Main)
            {
                owner.LeftDock.AddPage(this.view.HostDock);
                owner.LeftDock.SelectPage(this.view.HostDock);
            }
            else if (owner.Config.DefaultPanelLinkList == ConfigStore.DefaultPanelKind.Free)
            {
                owner.LeftDock.AddPage(this.view.HostDock);
                this.view.HostDock.PopOutAtHost();
            }

            if (owner.treeWindow != null)
                this.treeNode = owner.treeWindow.AddNode(this);
            else
                this.treeNode = null;

            this.UpdateTitle();
        }

        /// <summary>
        /// The tree nodes of the entries are detached before the view is disposed. The entry from
        /// the owner's tree window is removed afterwards, and the connection is cleared last
        /// because it is used to reach that tree window.
        /// </summary>
        public void Close()
        {
            foreach (ServerEntry entry in this.servers)
            {
                entry.RemoveNode();
            }
            this.servers.Clear();
            this.servers = null;

            this.view.Dispose();
            this.view = null;

            if (this.connection.Owner.treeWindow != null)
            {
                this.connection.Owner.treeWindow.RemoveNode(this);
            }

            this.connection = null;
        }

        /// <summary>
        /// While loading, the title is just "Links". Otherwise the count is formatted with
        /// invariant group separators, for example "Links: 1,234 Servers".
        /// </summary>
        public void UpdateTitle()
        {
            string title = "Links";
            if (!this.isLoading)
            {
                title += ": " + this.serverCount.ToString("n0", System.Globalization.NumberFormatInfo.InvariantInfo) + " Servers";
            }

            this.view.HostDock.Text = title;
        }

        public void ClearServers()
        {
            this.serverCount = 0;
            this.servers.Clear();
            this.view.Tree.Nodes.Clear();
            this.UpdateTitle();
        }

        /// <summary>
        /// ClearServers refreshes the title before isLoading is set, so the title is not changed to
        /// "Links" here. The next refresh happens in EndLoad.
        /// </summary>
        public void BeginLoad()
        {
            this.ClearServers();
            this.isLoading = true;
        }

        /// <summary>
        /// The first AddServer of a batch starts loading by itself, so calling BeginLoad beforehand
        /// is optional. The info text is split at its first space into a hop count and a
        /// description; a count that does not parse becomes 0. For example, "2 Main hub" gives hops
        /// 2 and description "Main hub".
        /// </summary>
        public void AddServer(string servername, string parent, string info)
        {
            if (!this.isLoading)
                BeginLoad();

            int space = info.IndexOf(" ");
            int len = info.Length;
            int hops;
            string desc;

            // When there is no space, or the space is the last character, the whole text is parsed
            // as the count and the description stays null. For example, "3 " parses as 3, because
            // Int32.Parse accepts trailing white space.
            if (space != -1 && space + 1 < len)
            {
                try
                {
                    hops = Int32.Parse(info.Substring(0, space));
                }
                catch
                {
                    hops = 0;
                }
                space++;
                desc = info.Substring(space, len - space);
            }
            else
            {
                try
                {
                    hops = Int32.Parse(info);
                }
                catch
                {
                    hops = 0;
                }
                desc = null;
            }

            this.servers.Add(new ServerEntry(servername, parent, desc, hops));
            this.serverCount++;
        }

        /// <summary>
        /// Entries whose name equals their parent name, ignoring case, become roots. Every other
        /// entry is counted as unplaced and attached in the loop below.
        /// </summary>
        public void EndLoad()
        {
            this.isLoading = false;

            int unplaced = 0;
            foreach (ServerEntry entry in this.servers)
            {
                if (String.Compare(entry.name, entry.parentName, true) == 0)
                {
                    string text = entry.name;
                    if (entry.description != null)
                        text += "  " + IrcControl.StripFormatCodes(entry.description);

                    entry.node = new TreeNode(text, 13, 13);
                    entry.node.Tag = entry;
                    this.view.Tree.Nodes.Add(entry.node);
                    entry.isPlaced = true;
                }
                else
                {
                    unplaced++;
                }
            }

            // Each pass attaches every unplaced entry under the first placed entry whose name
            // matches its parent name. Because isPlaced is checked live, a parent placed earlier
            // in the same pass can already receive children. With entries listed as C (parent B),
            // B (parent A), A (root), the first pass places B and the second pass places C.
            if (this.servers.Count > 0 && unplaced > 0)
            {
                while (unplaced > 0)
                {
                    int before = unplaced;

                    foreach (ServerEntry child in this.servers)
                    {
                        if (child.isPlaced)
                            continue;

                        foreach (ServerEntry parent in this.servers)
                        {
                            if (parent.isPlaced && String.Compare(parent.name, child.parentName, true) == 0)
                            {
                                string text = child.name;
                                if (child.description != null)
                                    text += "  " + IrcControl.StripFormatCodes(child.description);

                                child.node = new TreeNode(text, 13, 13);
                                child.node.Tag = child;
                                parent.node.Nodes.Add(child.node);
                                child.isPlaced = true;
                                unplaced--;
                                break;
                            }
                        }
                    }

                    // When a whole pass places nothing, the remaining entries have no placed
                    // parent. The unplaced entry with the lowest level is then made an extra root;
                    // on a tie the earlier entry wins, because the comparison is strict. This
                    // guarantees the loop keeps making progress.
                    if (before == unplaced)
                    {
                        ServerEntry orphan = null;
                        int lowest = 9999;
                        foreach (ServerEntry entry in this.servers)
                        {
                            if (!entry.isPlaced && entry.level < lowest)
                            {
                                lowest = entry.level;
                                orphan = entry;
                            }
                        }

                        // The loop ends here if no unplaced entry has a level below 9999, since no
                        // orphan can be chosen then.
                        if (orphan == null)
                            break;

                        string text = orphan.name;
                        if (orphan.description != null)
                            text += "  " + IrcControl.StripFormatCodes(orphan.description);

                        orphan.node = new TreeNode(text, 13, 13);
                        orphan.node.Tag = orphan;
                        this.view.Tree.Nodes.Add(orphan.node);
                        orphan.isPlaced = true;
                        unplaced--;
                    }
                }
            }

            // The finished tree is expanded fully and the first root is scrolled into view. The
            // title and the activity notice are raised only once per load, not once per server.
            if (this.view.Tree.Nodes.Count > 0)
            {
                this.view.Tree.ExpandAll();
                this.view.Tree.Nodes[0].EnsureVisible();
            }

            this.UpdateTitle();

            if (!this.view.HostDock.IsFocusedInGroup())
            {
                if (ConfigStore.AlarmKind.HasSideFlag(this.windowId))
                    this.view.HostDock.SetIsPinned(true);
                else
                    this.view.HostDock.SetIsActive(true);

                if (ConfigStore.AlarmKind.HasStyle(this.windowId))
                    this.connection.Owner.PlaySoundForEvent(ConfigStore.AlarmKind.GetStyle(this.windowId));
            }
        }

        /// <summary>
        /// Holds one server reply while the tree is built. level holds the hop count parsed in
        /// AddServer, isPlaced records whether EndLoad has attached the entry, and node is the tree
        /// node it was given.
        /// </summary>
        public class ServerEntry
        {
            public string name;
            public string parentName;
            public string description;
            public int level;
            public bool isPlaced;
            public TreeNode node;

            public ServerEntry(string name, string parentName, string description, int level)
            {
                this.name = name;
                this.parentName = parentName;
                this.description = description;
                this.level = level;
                this.isPlaced = false;
                this.node = null;
            }

            /// <summary>
            /// For an entry that was never placed, node is null and this does nothing.
            /// </summary>
            public void RemoveNode()
            {
                if (this.node != null)
                {
                    this.node.Remove();
                    this.node = null;
                }
            }
        }
    }
    #endregion


    #region ChannelListWindow
    /// <summary>
    /// Window that lists channels with their user counts and topics. userCount is the sum of the
    /// parsed user column. isRetrieving is set between the first AddChannel and EndRetrieve, and
    /// while it is set, sorting is refused.
    /// </summary>
    public class ChannelListWindow
    {
        internal IrcConnection connection;

        public int userCount;
        public string lastSearch;
        public bool searchDown;
        public bool isRetrieving;
        public int windowId;

        internal ChannelComparer sorter;
        internal IrcChannelListControl view;
        internal TreeNode treeNode;

        /// <summary>
        /// The page is docked according to DefaultPanelChannelList; with Free, it is docked on the
        /// left before being popped out.
        /// </summary>
        public ChannelListWindow(IrcConnection connection)
        {
            this.connection = connection;
            this.userCount = 0;
            this.lastSearch = null;
            this.searchDown = true;
            this.isRetrieving = false;
            this.windowId = connection.Owner.Config.GetAlarmNewData();
            this.sorter = new ChannelComparer(1);
            this.view = new IrcChannelListControl(new ClientContext(this));

            IrcControl owner = connection.Owner;
            if (owner.Config.DefaultPanelChannelList == ConfigStore.DefaultPanelKind.Vertical)
            {
                owner.BottomDock.AddPage(this.view.HostDock);
                owner.BottomDock.SelectPage(this.view.HostDock);
            }
            else if (owner.Config.DefaultPanelChannelList == ConfigStore.DefaultPanelKind.Horizontal)
            {
                owner.RightDock.AddPage(this.view.HostDock);
                owner.RightDock.SelectPage(this.view.HostDock);
            }
            else if (owner.Config.DefaultPanelChannelList == ConfigStore.DefaultPanelKind.Main)
            {
                owner.LeftDock.AddPage(this.view.HostDock);
                owner.LeftDock.SelectPage(this.view.HostDock);
            }
            else if (owner.Config.DefaultPanelChannelList == ConfigStore.DefaultPanelKind.Free)
            {
                owner.LeftDock.AddPage(this.view.HostDock);
                this.view.HostDock.PopOutAtHost();
            }

            if (owner.treeWindow != null)
                this.treeNode = owner.treeWindow.AddNode(this);
            else
                this.treeNode = null;

            this.UpdateTitle();
        }

        public void Close()
        {
            this.view.Dispose();
            this.view = null;
            if (this.connection.Owner.treeWindow != null)
            {
                this.connection.Owner.treeWindow.RemoveNode(this);
            }
            this.connection = null;
        }

        /// <summary>
        /// For example, the title reads "Channels: 1,234  Users: 56,789". "  [Retrieving...]" is
        /// appended while retrieving; otherwise a null is concatenated, which adds nothing.
        /// </summary>
        public void UpdateTitle()
        {
            string title = "Channels: " + this.view.Channels.Items.Count.ToString("n0", System.Globalization.NumberFormatInfo.InvariantInfo)
                + "  Users: " + this.userCount.ToString("n0", System.Globalization.NumberFormatInfo.InvariantInfo)
                + (this.isRetrieving ? "  [Retrieving...]" : null);

            this.view.HostDock.Text = title;
        }

        public void ClearChannels()
        {
            this.view.Channels.Items.Clear();
            this.userCount = 0;
            this.UpdateTitle();
        }

        /// <summary>
        /// ClearChannels refreshes the title before the flag is set, so the retrieving marker first
        /// appears at the next refresh in AddChannel.
        /// </summary>
        public void BeginRetrieve()
        {
            this.ClearChannels();
            this.isRetrieving = true;
        }

        /// <summary>
        /// The first AddChannel of a batch starts retrieving by itself. Topics have their format
        /// codes stripped before display. A user field that is not a number adds 0 to the total but
        /// is still shown as received.
        /// </summary>
        public void AddChannel(string name, string users, string topic)
        {
            if (!this.isRetrieving)
                this.BeginRetrieve();

            this.view.Channels.Items.Add(new ListViewItem(new string[] { name, users, IrcControl.StripFormatCodes(topic) }));
            int amount;
            try
            {
                amount = Int32.Parse(users);
            }
            catch
            {
                amount = 0;
            }

            this.userCount += amount;
            // The title is refreshed only when the item count is a multiple of 20, that is after
            // the 20th, 40th item and so on. EndRetrieve does the final refresh.
            if (this.view.Channels.Items.Count % 20 == 0)
                this.UpdateTitle();

            // The activity check runs for each added channel, not once per batch.
            if (!this.view.HostDock.IsFocusedInGroup())
            {
                if (ConfigStore.AlarmKind.HasSideFlag(this.windowId))
                    this.view.HostDock.SetIsPinned(true);
                else
                    this.view.HostDock.SetIsActive(true);

                if (ConfigStore.AlarmKind.HasStyle(this.windowId))
                    this.connection.Owner.PlaySoundForEvent(ConfigStore.AlarmKind.GetStyle(this.windowId));
            }
        }

        /// <summary>
        /// The flag must be cleared before SortBy is called, because SortBy returns immediately
        /// while retrieving. The stored column is then re-applied to the complete list.
        /// </summary>
        public void EndRetrieve()
        {
            this.isRetrieving = false;
            this.UpdateTitle();
            this.SortBy(this.sorter.column);
        }

        /// <summary>
        /// While retrieving, the request is dropped without even storing the column. Column 0, or
        /// fewer than two items, keeps the current order. Every other column is sorted by copying
        /// the items out, sorting them with the comparer and refilling the list.
        /// </summary>
        public void SortBy(int No)
        {
            if (this.isRetrieving)
                return;

            this.sorter.column = No;

            if (No == 0 || this.view.Channels.Items.Count < 2)
                return;

            this.view.HostDock.Text = this.view.HostDock.Text + "  [Sorting...]";
            this.view.HostDock.Update();

            ListViewItem[] iList = new ListViewItem[this.view.Channels.Items.Count];
            this.view.Channels.Items.CopyTo(iList, 0);

            Array.Sort(iList, this.sorter);

            this.view.Channels.Items.Clear();
            this.view.Channels.Items.AddRange(iList);
            this.UpdateTitle();
        }

        /// <summary>
        /// This search works like the URL list's search. A null term repeats the last one, the
        /// selected item is skipped, the index wraps at both ends, and false means no item matched.
        /// </summary>
        public bool Search(string s, bool down)
        {
            if (s == null)
            {
                if (this.lastSearch == null)
                {
                    return false;
                }
                s = this.lastSearch;
                down = this.searchDown;
            }
            else
            {
                this.lastSearch = s;
                this.searchDown = down;
            }

            s = s.ToLower();

            int y = 0;
            int temp = this.view.Channels.Items.Count;
            int count = temp;

            if (this.view.Channels.SelectedIndices.Count == 1)
            {
                y = this.view.Channels.SelectedIndices[0] + (down ? +1 : -1);
                temp--;
            }

            while (temp > 0)
            {
                if (y >= count)
                {
                    y = 0;
                }
                else if (y < 0)
                {
                    y = count - 1;
                }

                ListViewItem item = this.view.Channels.Items[y];
                if (item.SubItems[0].Text.ToLower().IndexOf(s) != -1 || item.SubItems[1].Text.ToLower().IndexOf(s) != -1 || item.SubItems[2].Text.ToLower().IndexOf(s) != -1)
                {
                    this.view.Channels.SelectedItems.Clear();
                    this.view.Channels.Items[y].EnsureVisible();
                    this.view.Channels.Items[y].Selected = true;
                    break;
                }

                if (down)
                {
                    y++;
                }
                else
                {
                    y--;
                }
                temp--;
            }

            if (temp == 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The name and topic columns compare as text: null sorts last, empty sorts after
        /// non-empty, and the rest is compared case-insensitively.
        /// </summary>
        public class ChannelComparer : IComparer
        {
            public int column;

            public ChannelComparer(int column)
            {
                this.column = column;
            }

            public int Compare(Object x, Object y)
            {
                int subIndex = this.column - 1;

                if (this.column == ChannelSortColumns.NoSort)
                    return 0;

                if (this.column == ChannelSortColumns.ByName || this.column == ChannelSortColumns.ByTopic)
                {
                    if (((ListViewItem)x).SubItems[subIndex].Text == null && ((ListViewItem)y).SubItems[subIndex].Text == null)
                        return 0;
                    if (((ListViewItem)x).SubItems[subIndex].Text == null)
                        return 1;
                    if (((ListViewItem)y).SubItems[subIndex].Text == null)
                        return -1;
                    if (((ListViewItem)x).SubItems[subIndex].Text == "" && ((ListViewItem)y).SubItems[subIndex].Text == "")
                        return 0;
                    if (((ListViewItem)x).SubItems[subIndex].Text == "")
                        return 1;
                    if (((ListViewItem)y).SubItems[subIndex].Text == "")
                        return -1;

                    return String.Compare(((ListViewItem)x).SubItems[subIndex].Text,
                        ((ListViewItem)y).SubItems[subIndex].Text, true);
                }
                else if (this.column == ChannelSortColumns.ByUserCount)
                {
                    if (((ListViewItem)x).SubItems[subIndex].Text == null && ((ListViewItem)y).SubItems[subIndex].Text == null)
                        return 0;
                    if (((ListViewItem)x).SubItems[subIndex].Text == null)
                        return 1;
                    if (((ListViewItem)y).SubItems[subIndex].Text == null)
                        return -1;

                    int a, b;
                    try { a = Int32.Parse(((ListViewItem)x).SubItems[subIndex].Text); }
                    catch { return 0; }
                    try { b = Int32.Parse(((ListViewItem)y).SubItems[subIndex].Text); }
                    catch { return 0; }

                    return b - a;
                }

                return 0;
            }

            /// <summary>
            /// The values follow the display order of the columns: name, user count, topic. 0 means
            /// no sorting.
            /// </summary>
            public class ChannelSortColumns
            {
                public const int NoSort = 0;
                public const int ByName = 1;
                public const int ByUserCount = 2;
                public const int ByTopic = 3;
            }
        }
    }
    #endregion


    #region QueryWindow
    public partial class QueryWindow
    {
        /// <summary>
        /// Private conversation window with one nick. logEnabled is set from GetTimeStamp and
        /// decides whether WriteLine prefixes each line with the time. logWriter is non-null while
        /// a log file is open. history records every line entered through Print, up to the number
        /// of lines GetRecallLines returns.
        /// </summary>
        internal IrcConnection connection;

        public string nick;
        public string userName;
        public string host;
        public bool logEnabled;
        public int windowId;
        public StreamWriter logWriter;

        internal string pendingText;
        internal string lastAction;
        internal InputHistory history;
        internal ChatForm view;
        internal TreeNode treeNode;

        /// <summary>
        /// Unlike the other panes, the page is added to its dock without being selected. With Free,
        /// it is popped out at once; if NewQueryToBack is set, the form that was active before is
        /// activated again, so the new query does not keep the foreground.
        /// </summary>
        public QueryWindow(IrcConnection connection, string nick, string userName, string host)
        {
            this.connection = connection;
            this.nick = nick;
            this.userName = userName;
            this.host = host;

            IrcControl owner = connection.Owner;
            this.logEnabled = owner.Config.GetTimeStamp();
            this.windowId = owner.Config.GetAlarmNewData();
            this.logWriter = null;
            this.pendingText = null;
            this.lastAction = null;
            this.history = new InputHistory(owner.Config.GetRecallLines());
            this.view = new ChatForm(new ClientContext(this));

            if (owner.Config.DefaultPanelQuery == ConfigStore.DefaultPanelKind.Vertical)
            {
                owner.BottomDock.AddPage(this.view.HostDock);
            }
            else if (owner.Config.DefaultPanelQuery == ConfigStore.DefaultPanelKind.Horizontal)
            {
                owner.RightDock.AddPage(this.view.HostDock);
            }
            else if (owner.Config.DefaultPanelQuery == ConfigStore.DefaultPanelKind.Main)
            {
                owner.LeftDock.AddPage(this.view.HostDock);
            }
            else if (owner.Config.DefaultPanelQuery == ConfigStore.DefaultPanelKind.Free)
            {
                owner.LeftDock.AddPage(this.view.HostDock);
                if (owner.Config.NewQueryToBack)
                {
                    Form active = Form.ActiveForm;
                    this.view.HostDock.PopOutAtHost();
                    if (active != null)
                        active.Activate();
                }
                else
                {
                    this.view.HostDock.PopOutAtHost();
                }
            }

            // With GroupQuery, the new window joins the dock group of the first query of the first
            // session that has any query. Focus moves to its tab unless NewQueryToBack is set. If
            // no group was found, the page is popped out on its own; the Free kind is skipped here
            // because it was already popped out above.
            if (owner.Config.GroupQuery)
            {
                bool attached = false;
                foreach (IrcConnection session in owner.Sessions)
                {
                    if (session.Queries.Count > 0)
                    {
                        this.view.HostDock.AttachToGroup(((QueryWindow)session.Queries[0]).view.HostDock.currentGroup);
                        if (!owner.Config.NewQueryToBack)
                        {
                            this.view.HostDock.FocusTab();
                        }
                        attached = true;
                        break;
                    }
                }

                if (!attached && owner.Config.DefaultPanelQuery != ConfigStore.DefaultPanelKind.Free)
                {
                    if (owner.Config.NewQueryToBack)
                    {
                        Form active = Form.ActiveForm;
                        this.view.HostDock.PopOutAtHost();
                        if (active != null)
                            active.Activate();
                    }
                    else
                    {
                        this.view.HostDock.PopOutAtHost();
                    }
                }
            }
            else if (!owner.Config.NewQueryToBack)
            {
                this.view.HostDock.FocusTab();
            }

            if (owner.treeWindow != null)
                this.treeNode = owner.treeWindow.AddNode(this);
            else
                this.treeNode = null;

            // This must follow the tree registration, because UpdateTitle also writes the nick
            // into treeNode.
            this.UpdateTitle();

            // When auto-logging is on, a log file is opened right away, and WriteLine writes every
            // line to it.
            if (owner.Config.GetAutoLog())
            {
                this.logWriter = IrcControl.OpenLogFile(new ClientContext(this));
            }
        }

        /// <summary>
        /// The log file is closed before the view is disposed, and the connection is cleared last
        /// because it is used to reach the tree window.
        /// </summary>
        public void Close()
        {
            if (this.logWriter != null)
            {
                IrcControl.CloseLogFile(this.logWriter);
                this.logWriter = null;
            }
            this.view.Dispose();
            this.view = null;

            if (this.connection.Owner.treeWindow != null)
            {
                this.connection.Owner.treeWindow.RemoveNode(this);
            }
            this.history = null;
            this.connection = null;
        }

        /// <summary>
        /// The long title, "Query: nick (user@host)", is used only when both the user name and the
        /// host are known. The short dock title and the tree node show only the nick.
        /// </summary>
        public void UpdateTitle()
        {
            StringBuilder str = new StringBuilder("Query: ");
            str.Append(nick);

            if (userName != null && host != null)
            {
                str.Append(" (");
                str.Append(userName);
                str.Append('@');
                str.Append(host);
                str.Append(')');
            }

            string title = str.ToString();
            this.view.HostDock.Text = title;
            this.view.HostDock.SetTitle(nick);
            if (this.treeNode != null)
                this.treeNode.Text = nick;
        }

        /// <summary>
        /// A null user name or host drops the part in parentheses from the next title.
        /// </summary>
        public void SetIdentity(string newNick, string newUser, string newHost)
        {
            this.nick = newNick;
            this.userName = newUser;
            this.host = newHost;
            this.UpdateTitle();
        }

        /// <summary>
        /// The text is sent as a PRIVMSG to the query's nick. It is echoed locally only when the
        /// connection knows its own nick.
        /// </summary>
        public void SendText(string t)
        {
            if (this.connection.IsConnected())
            {
                IrcConnection conn = this.connection;
                string format = "PRIVMSG {0} :{1}";
                object[] args = { this.nick, t };
                conn.SendMessage(format, args);

                if (this.connection.MyNick != null)
                {
                    // A CTCP ACTION is echoed as "* me text". Substring(8, Length-9) removes the
                    // leading \x1 plus "ACTION " (8 characters) and the trailing \x1, so
                    // "\x1ACTION waves\x1" (14 characters) gives "waves".
                    if (t.StartsWith("\x1" + "ACTION ") && t.EndsWith("\x1"))
                    {
                        string format2 = "* {0} {1}";
                        object[] args2 =
                        {
                            this.connection.MyNick,
                            t.Substring(8, t.Length - 9)
                        };
                        this.WriteColored(8, format2, args2);
                    }
                    else
                    {
                        string format3 = "<{0}> {1}";
                        object[] args3 = { this.connection.MyNick, t };
                        this.WriteColored(8, format3, args3);
                    }
                }
            }
            else
            {
                // When disconnected, nothing is sent. The notice is written in palette entry 12
                // with an empty argument list, so its text is used verbatim.
                string format4 = "*** Not connected !";
                object[] args4 = new object[0];
                this.WriteColored(12, format4, args4);
            }
        }

        /// <summary>
        /// Handles a line the user entered. Null or empty input does nothing. A null argument array
        /// is handled as in WriteLine, so Print(true, "{0}", null) formats to "" and does nothing.
        /// </summary>
        public void Print(bool bCheckCom, string txt, params object[] o)
        {
            if (txt == null || txt == "")
                return;

            object[] args = o;
            if (args == null)
            {
                if (-1 != txt.IndexOf('{'))
                {
                    args = new object[] { "" };
                }
                else
                {
                    args = new object[0];
                }
            }
            string s = (args.Length == 0) ? txt : string.Format(txt, args);

            if (s != "")
            {
                // Clearing the pending text and last action, setting the owner's
                // mouseMovedRecently flag and adding to history all happen before the command
                // check. Commands are therefore recalled from history just like chat lines.
                this.pendingText = null;
                this.lastAction = null;
                this.connection.Owner.mouseMovedRecently = true;
                this.history.Add(s);

                if (bCheckCom == true)
                {
                    int len = s.Length;

                    // A line starting with "//" is passed, minus its first slash, to the owner's
                    // SendMessage, so "//x" sends "/x". The exception is a line of the form "//" +
                    // digit + "/", such as "//2/", which falls through to command handling.
                    if (len > 2 && s[0] == '/' && s[1] == '/')
                    {
                        if (!Char.IsDigit(s[2]) || len < 4 || s[3] != '/')
                        {
                            this.connection.Owner.SendMessage(null, new ClientContext(this), s.Substring(1));
                            return;
                        }
                    }

                    // Any other line that starts with '/' and is longer than one character goes to
                    // SendCommand. A lone "/", or any line entered while bCheckCom is false, is
                    // sent as plain text.
                    if (len > 1 && s[0] == '/')
                    {
                        this.connection.Owner.SendCommand(new ClientContext(this), s);
                        return;
                    }
                }
                this.SendText(s);
            }
        }

        /// <summary>
        /// Writes one line to the window, the log and the activity flags. Color is either a Color
        /// or an int palette index; a null format writes nothing.
        /// </summary>
        public void WriteLine(object color, string txt, params object[] o)
        {
            // A null argument array is handled as in Print: text that contains '{' gets one
            // empty-string argument, and otherwise the text is used verbatim.
            if (txt == null)
                return;

            object[] args = o;
            if (args == null)
            {
                if (-1 != txt.IndexOf('{'))
                {
                    args = new object[] { "" };
                }
                else
                {
                    args = new object[0];
                }
            }

            // With timestamps on, a line reads "[09:05] text".
            string line = IrcControl.FilterText(args.Length == 0 ? txt : string.Format(txt, args));
            // FilterText runs before the time prefix is added, so the prefix itself is never
            // filtered. Hour and minute come from the local clock and are padded to two digits
            // each.
            if (this.logEnabled)
                line = string.Format("[{0:00}:{1:00}] {2}", DateTime.Now.Hour, DateTime.Now.Minute, line);

            // Any color argument that is not a System.Drawing.Color is cast to int and looked up
            // in the palette. A newline is inserted only between lines, never before the first
            // line.
            this.view.output.AppendColoredText(color is System.Drawing.Color ? (System.Drawing.Color)color : ColorPalette.GetColor((int)color), this.view.output.GetTextEnd() == 0 ? line : "\n" + line);

            // The log receives the same line as the window, including its time prefix.
            if (this.logWriter != null)
                IrcControl.WriteLog(this.logWriter, line);

            // This is the same unfocused-pane notice as in the other windows, keyed by this
            // query's windowId.
            if (!this.view.HostDock.IsFocusedInGroup())
            {
                if (ConfigStore.AlarmKind.HasSideFlag(this.windowId))
                    this.view.HostDock.SetIsPinned(true);
                else
                    this.view.HostDock.SetIsActive(true);

                if (ConfigStore.AlarmKind.HasStyle(this.windowId))
                    this.connection.Owner.PlaySoundForEvent(ConfigStore.AlarmKind.GetStyle(this.windowId));
            }
        }

        /// <summary>
        /// The int is boxed into WriteLine's object parameter, which sends it down the
        /// palette-lookup branch there.
        /// </summary>
        public void WriteColored(int color, string txt, params object[] o)
        {
            this.WriteLine(color, txt, o);
        }
    }
    #endregion


    #region TextUtil
    public partial class TextUtil
    {
        /// <summary>
        /// serverInfo supplies the connection whose NickPrefixes string gives each prefix character
        /// its bit. Bit i in prefixFlags stands for the character at index i of that string.
        /// nameHash is the hash of the lowercased nick.
        /// </summary>
        internal ChannelWindow serverInfo;

        public string nick;
        public string ident;
        public string host;
        public string realName;
        public string account;
        public bool isAway;
        public int prefixFlags;
        public int nameHash;

        /// <summary>
        /// When several flags are set, the lowest bit wins, which is the earliest character in
        /// NickPrefixes. For example, with prefixes "@+" and flags 3, the result is "@" + nick.
        /// Bits at or beyond the length of NickPrefixes are ignored.
        /// </summary>
        public string PrefixedNick
        {
            get
            {
                if (prefixFlags != 0)
                {
                    for (int i = 0, len = this.serverInfo.Connection.NickPrefixes.Length; i < len; i++)
                    {
                        if ((prefixFlags & (1 << i)) != 0)
                            return this.serverInfo.Connection.NickPrefixes[i] + nick;
                    }
                }
                return nick;
            }
            // Only the first character is checked against NickPrefixes, so at most one flag is set
            // from the assigned value, and only one character is stripped from it. With prefixes
            // "@+", assigning "@+bob" sets bit 0 and stores the nick "+bob". nameHash is
            // recomputed from the stored nick each time.
            set
            {
                prefixFlags = 0;

                if (value != null && value != "")
                {
                    int num = this.serverInfo.Connection.NickPrefixes.IndexOf(value[0]);
                    if (num != -1)
                    {
                        prefixFlags = 1 << num;
                    }
                }

                nick = (prefixFlags == 0) ? value : value.Substring(1);
                nameHash = nick.ToLower().GetHashCode();
            }
        }

        /// <summary>
        /// The PrefixNick setting chooses between the prefixed form and the bare nick.
        /// </summary>
        public string DisplayNick
        {
            get
            {
                if (!this.serverInfo.Connection.Owner.Config.PrefixNick)
                    return nick;
                return PrefixedNick;
            }
        }
    }
    #endregion
}
}
