using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace CALVOLIO
{
    internal partial class ChannelView : UserControl
    {
        /// <summary>
        /// The view of a channel window: its tab, the configured fonts and colours, the nick list
        /// side, width and drawing, and the input height.
        /// </summary>
        public ChannelView(IrcControl.ClientContext ctx)
        {
            InitializeComponent();
            ircOwner = ctx;
            this.Tag = ctx;

            IrcControl.ConfigStore config = ctx.Irc.Config;
            string name = ctx.Channel.Name;
            // The tab carries the channel name as both of its titles, and its Tag is the same
            // context as this view's Tag.
            Node = new TabPageHost(new TabPageHost.ImageIndexSelector(IrcControl.ClientContext.GetNodeKey), 1, 21, 22, name, name, this);
            Node.Tag = ctx;
            Node.CloseRequested += new EventHandler(OnChannelClosed);
            Node.ImageIndexChanged += new EventHandler(UpdateTabImage);
            Node.Deactivated += new EventHandler(OnTreeNodeUpdate);
            UserSplitter.SplitterMoved += new SplitterEventHandler(OnSplitterMoved);
            // Without owner drawing the list shows each member's DisplayNick.
            UserList.DisplayMember = "DisplayNick";

            config.ApplyFont(OutputView, "Channel");
            config.ApplyColor(OutputView, "ChannelFill");
            config.ApplyFont(UserList, "NickList");
            config.ApplyColor(UserList, "NickListFill");
            config.ApplyColor(UserList, "NickListText");
            config.ApplyFont(InputBox, "Input");
            config.ApplyColor(InputBox, "InputFill");
            config.ApplyColor(InputBox, "InputText");
            // The output keeps at most the configured number of buffered lines.
            OutputView.SetMaxLength(config.GetBufferedLines());

            // View mode 0 hides the nick list, 1 puts it right, 2 left.
            if (config.GetNickList() == IrcControl.ConfigStore.DockSide.None)
            {
                UserSplitter.Visible = false;
                UserList.Visible = false;
            }
            else if (config.GetNickList() == IrcControl.ConfigStore.DockSide.Left)
            {
                UserSplitter.Dock = DockStyle.Left;
                UserList.Dock = DockStyle.Left;
            }
            int width = config.GetNickListWidth(name);
            // A stored per-channel width of zero or less falls back to the global nick list width.
            UserList.Width = (width > 0) ? width : config.GetNickListWidth();
            // Owner drawing is used only when nick list colours are on; otherwise the
            // DisplayMember set above gives the text.
            UserList.DrawMode = config.GetNickListColors() ? DrawMode.OwnerDrawFixed : DrawMode.Normal;
            // Run by hand with a null event once the fonts above are applied, as the FontChanged
            // handlers would be.
            OnTextBoxFontChanged(InputBox, null);
            OnTextBoxFontChanged(UserList, null);
        }

        internal ListBox NickList { get { return UserList; } }
        internal Splitter NickSplitter { get { return UserSplitter; } }

        // The width the user gives the nick list is kept per channel.
        private void OnSplitterMoved(object sender, SplitterEventArgs e)
        {
            // The width is stored under the channel name, and only while this view is a channel
            // still attached.
            if (ircOwner.IsChannel && ircOwner.IsAttached())
            {
                ircOwner.Irc.Config.SetNickListWidth(ircOwner.Channel.Name, UserList.Width);
            }
        }

        private void OnLBMouseDown(object sender, MouseEventArgs e)
        {
            // Cleared on every press; only a double click that opens a link, opens or joins a
            // channel, or runs the configured action sets it.
            userAction = false;

            // The back and forward mouse buttons step between tabs before the attachment check, so
            // they also work on a detached window.
            if (e.Button == MouseButtons.XButton1)
            {
                Node.SelectPrevious();
                return;
            }
            if (e.Button == MouseButtons.XButton2)
            {
                Node.SelectNext();
                return;
            }
            if (!ircOwner.IsChannel || !ircOwner.IsAttached())
            {
                return;
            }

            // One handler serves both the nick list and the output view; the sender tells them
            // apart.
            if (sender.Equals(UserList))
            {
                // A right press on a nick that is not selected selects it alone, so the menu acts
                // on it.
                int index = UserList.IndexFromPoint(e.X, e.Y);
                if (e.Button == MouseButtons.Right && index != ListBox.NoMatches && !UserList.GetSelected(index))
                {
                    UserList.ClearSelected();
                    UserList.SetSelected(index, true);
                }
            }
            else if (e.Button == MouseButtons.Right)
            {
                // A right press on a member's nick in the text selects it in the nick list and
                // turns the menu into the NickList one.
                IrcControl.TextUtil member = NickAt(OutputView.GetWordAtPoint(Control.MousePosition));
                if (member != null)
                {
                    UserList.ClearSelected();
                    // The index in Channel.Members is used as the list index, so the list must
                    // hold the members in that same order.
                    UserList.SetSelected(ircOwner.Channel.Members.IndexOf(member), true);
                    bContextMenu = true;
                }
            }
            else if (e.Button == MouseButtons.Left && e.Clicks == 2 && OutputView.GetSelectionLength() == 0 && OutputView.GetTextEnd() > 0)
            {
                IrcControl.IrcConnection session = ircOwner.GetSession();
                string word = OutputView.GetWordAtSelection();
                if (word != null && (word.IndexOf("://") != -1 || string.Compare(word, 0, "www.", 0, 4, true) == 0))
                {
                    userAction = true;
                    FocusInput();
                    ircOwner.Irc.SendCommand(ircOwner, "/launch -n " + word);
                    return;
                }
                // The Length > 1 test makes word[1] safe. If '@' is a nick prefix and '#' a
                // channel type, "@#chan" counts as a channel word.
                if (word != null && word.Length > 1 && (session.ChannelTypes.IndexOf(word[0]) != -1 || (session.NickPrefixes.IndexOf(word[0]) != -1 && session.ChannelTypes.IndexOf(word[1]) != -1)))
                {
                    // A channel word, possibly behind a nick prefix: an open channel comes up,
                    // another is joined.
                    userAction = true;
                    // Exactly one leading prefix character is dropped, so "@#chan" becomes
                    // "#chan".
                    word = (session.ChannelTypes.IndexOf(word[0]) == -1) ? word.Substring(1) : word;
                    IrcControl.ChannelWindow channel = session.FindChannel(word);
                    if (channel != null)
                    {
                        channel.View.Node.FocusHostForm();
                    }
                    else
                    {
                        ircOwner.Irc.SendCommand(ircOwner, "/join " + word);
                    }
                    return;
                }

                // Neither a link nor a channel: the configured "Channel" action runs, given "- "
                // and the channel name as its line.
                string action = ircOwner.Irc.Config.GetOptionValue("Channel");
                if (action != null)
                {
                    userAction = true;
                    FocusInput();
                    IrcControl.CommandLine line = new IrcControl.CommandLine("- " + ircOwner.Channel.Name, false, 0);
                    ircOwner.Irc.SendMessage(line, ircOwner, action);
                    line.Clear();
                }
            }
        }

        // The member whose nick is the word, which may be written "<nick>" or with prefixes.
        private IrcControl.TextUtil NickAt(string word)
        {
            if (word == null)
            {
                return null;
            }
            // "<@nick>:" trims to "@nick", and the loop below turns that into "nick".
            word = word.Trim('<', '>', ':', ',');
            // At least one character always remains, so a word made only of prefix characters is
            // looked up as a single character.
            while (word.Length > 1 && ircOwner.GetSession().NickPrefixes.IndexOf(word[0]) != -1)
            {
                word = word.Substring(1);
            }
            return ircOwner.Channel.FindMember(word);
        }

        private void OnDblClickNicknames(object sender, EventArgs e)
        {
            if (UserList.SelectedItems.Count > 0 && ircOwner.IsChannel && ircOwner.IsAttached())
            {
                string action = ircOwner.Irc.Config.GetOptionValue("NickList");
                if (action != null)
                {
                    // The selected nicks are the action's $1, $2, ...
                    StringBuilder text = new StringBuilder("-");
                    // Nicks are appended in selection order, so "a" and "b" selected give the line
                    // "- a b".
                    foreach (IrcControl.TextUtil member in UserList.SelectedItems)
                    {
                        text.Append(' ').Append(member.nick);
                    }
                    IrcControl.CommandLine line = new IrcControl.CommandLine(text.ToString(), false, 0);
                    ircOwner.Irc.SendMessage(line, ircOwner, action);
                    line.Clear();
                }
            }
        }

        /// <summary>
        /// Owner-drawn nick list: the own nick, prefixed members, notified and ignored nicks in
        /// their NickList colours, the others in the list's text colour.
        /// </summary>
        private void OnDrawItem_LsUser(object sender, DrawItemEventArgs e)
        {
            // The background and the focus rectangle are drawn even for an index outside the list,
            // which an empty list reports as -1.
            e.DrawBackground();
            if (e.Index >= 0 && e.Index < UserList.Items.Count)
            {
                IrcControl.TextUtil member = (IrcControl.TextUtil)UserList.Items[e.Index];
                IrcControl.ConfigStore config = ircOwner.Irc.Config;
                Color color = UserList.ForeColor;
                // The order sets the priority: selection, then own nick, prefix, notify, ignore. A
                // notified member with a prefix shows in the prefix colour.
                if ((e.State & DrawItemState.Selected) != 0)
                {
                    color = SystemColors.HighlightText;
                }
                else if (string.Compare(member.nick, ircOwner.GetSession().MyNick, true) == 0)
                {
                    color = config.GetNickListOwnColor();
                }
                else if (member.prefixFlags != 0)
                {
                    color = config.GetNickListPrefixColor();
                }
                else if (IsNotified(member.nick))
                {
                    color = config.GetNickListNotifyColor();
                }
                else if (ircOwner.Irc.MatchTriggerFields(false, member.nick, member.ident, member.host))
                {
                    color = config.GetNickListIgnoreColor();
                }
                // A brush is created and disposed for each item drawn.
                using (Brush brush = new SolidBrush(color))
                {
                    e.Graphics.DrawString(member.DisplayNick, e.Font, brush, e.Bounds.X, e.Bounds.Y);
                }
            }
            e.DrawFocusRectangle();
        }

        private bool IsNotified(string nick)
        {
            // A linear, case-insensitive scan of the notify list, repeated for every item drawn.
            foreach (IrcControl.ChannelInfo notify in ircOwner.Irc.nickLists)
            {
                if (string.Compare(notify.Name, nick, true) == 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Hover over the nick list (MouseMove while hovering, and the UI timer with e null): once
        /// the mouse has been still for 500 ms the balloon shows nick!ident@host, the real name
        /// and the away state of the member under it.
        /// </summary>
        internal void OnLstUserIdled(object sender, MouseEventArgs e)
        {
            // The cursor position is read directly because e is null when the timer calls in.
            Point position = UserList.PointToClient(Control.MousePosition);
            // Any movement restarts the 500 ms wait and shows nothing.
            if (position != lastFocusMousePosition)
            {
                lastFocusMousePosition = position;
                lastFocus = DateTime.Now;
                return;
            }
            int index = UserList.IndexFromPoint(position);
            if (DateTime.Now.Subtract(lastFocus).TotalMilliseconds < 500 || index == ListBox.NoMatches)
            {
                return;
            }
            IrcControl.TextUtil member = (IrcControl.TextUtil)UserList.Items[index];
            string help = member.nick + "!" + member.ident + "@" + member.host;
            if (member.realName != null)
            {
                help += "\n" + member.realName;
            }
            if (member.isAway)
            {
                help += "\n(away)";
            }
            // The balloon is shown again only when its text changes, so repeated timer ticks over
            // one member do not redraw it.
            if (help != nickHelp)
            {
                nickHelp = help;
                if (nickHelpWindow == null)
                {
                    // One ToolTip is created on first use and reused afterwards.
                    nickHelpWindow = new ToolTip();
                }
                // Shown 20 pixels below the cursor so it does not cover the hovered nick.
                nickHelpWindow.Show(help, UserList, position.X, position.Y + 20);
            }
        }

        // Files dropped on the view go by DCC to every selected nick.
        private void OnDragDrop(object sender, DragEventArgs e)
        {
            if (ircOwner.IsChannel && ircOwner.IsAttached() && e.Data != null && e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                // Every dropped file goes to every selected nick: 2 nicks and 3 files give 6
                // commands. With no selection nothing is sent.
                foreach (IrcControl.TextUtil member in UserList.SelectedItems)
                {
                    foreach (string file in (string[])e.Data.GetData(DataFormats.FileDrop))
                    {
                        // The path is quoted so a path with spaces stays one argument.
                        ircOwner.Irc.SendCommand(ircOwner, "/dcc send " + member.nick + " \"" + file + "\"");
                    }
                }
            }
        }
    }
}
