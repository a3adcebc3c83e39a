using System;
using System.Collections;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace CALVOLIO
{
    public partial class IrcControl : UserControl
    {
        public partial class ConfigStore
        {
            // The setters below act on the live state (a panel exists, a dock side, a log is open)
            // rather than on the stored value, so calling one again with the current value brings
            // the window in line. While the file is being read (IsBusy) the window-level ones only
            // store the value; ApplySettings and LoadConf create what is on afterwards.

            /// <summary>Sets the nickname. Null or empty gives the default; an invalid nick is ignored.</summary>
            public void SetNickname(string value)
            {
                // An equal value returns here, so the DCC server name is not reassigned.
                if (nickname != value)
                {
                    // An invalid nick leaves both the stored nickname and the DCC server name as
                    // they were.
                    if (value == null || value == "" || IrcControl.IsValidNick(value, true))
                    {
                        if (value == null || value == "")
                            nickname = IrcControl.DefaultNickname;
                        else
                            nickname = value;
                        // The DCC server answers with the nickname, so it follows the change.
                        if (owner.DccServer != null)
                            owner.DccServer.SessionName = nickname;
                    }
                }
            }

            /// <summary>Docks the vertical panel and its splitter on the left or the right.</summary>
            public void SetVerticalPanelDocking(DockStyle value)
            {
                verticalPanelDocking = value;
                // The dock's DockChanged event calls back here; the checks end that round.
                if (owner.BottomDock.Dock != value)
                    owner.BottomDock.Dock = value;
                if (owner.Splitter.Dock != value)
                    owner.Splitter.Dock = value;
                // Updates the Left and Right dock buttons; it does nothing while there is no
                // toolbar.
                RefreshLayout();
            }

            /// <summary>Docks the horizontal panel and its splitter at the top or the bottom.</summary>
            public void SetHorizontalPanelDocking(DockStyle value)
            {
                horizontalPanelDocking = value;
                if (owner.RightDock.Dock != value)
                    owner.RightDock.Dock = value;
                if (owner.rightSplitter.Dock != value)
                    owner.rightSplitter.Dock = value;
                RefreshLayout();
            }

            /// <summary>While on, the main window owns the panels' floating windows.</summary>
            public void SetPanelLinked(bool value)
            {
                panelLinked = value;
                // Reaches every dock listed in DockableTabControl.instances. Null leaves the
                // floating windows without an owner form, as does a control not yet on a form.
                foreach (DockableTabControl dock in DockableTabControl.instances)
                    dock.ownerForm = value ? owner.FindForm() : null;
            }

            public void SetPanelSorted(bool value)
            {
                panelSorted = value;
                foreach (DockableTabControl dock in DockableTabControl.instances)
                    dock.SetKeepSorted(value);
            }

            public void SetPanelMultiLine(bool value)
            {
                panelMultiLine = value;
                foreach (DockableTabControl dock in DockableTabControl.instances)
                    dock.SetMultiline(value);
            }

            public void SetPanelBalloon(bool value)
            {
                panelBalloon = value;
                foreach (DockableTabControl dock in DockableTabControl.instances)
                    dock.SetShowToolTips(value);
            }

            public void SetShowTree(bool value)
            {
                showTree = value;
                if (IsBusy)
                    return;
                if (value && owner.treeWindow == null)
                    owner.treeWindow = new ServerView(owner);
                else if (!value && owner.treeWindow != null)
                {
                    owner.treeWindow.Close();
                    // Cleared so that a later true builds a new panel rather than reusing the
                    // closed one.
                    owner.treeWindow = null;
                }
                RefreshLayout();
            }

            public void SetShowNotify(bool value)
            {
                showNotify = value;
                if (IsBusy)
                    return;
                if (value && owner.notifyWindow == null)
                    owner.notifyWindow = new NotifyPanel(owner);
                else if (!value && owner.notifyWindow != null)
                {
                    owner.notifyWindow.Close();
                    owner.notifyWindow = null;
                }
                RefreshLayout();
            }

            public void SetShowIgnore(bool value)
            {
                showIgnore = value;
                if (IsBusy)
                    return;
                if (value && owner.ignoreWindow == null)
                    owner.ignoreWindow = new IgnorePanel(owner);
                else if (!value && owner.ignoreWindow != null)
                {
                    owner.ignoreWindow.Close();
                    owner.ignoreWindow = null;
                }
                RefreshLayout();
            }

            public void SetShowBrowser(bool value)
            {
                showBrowser = value;
                if (IsBusy)
                    return;
                if (value && owner.logWindow == null)
                    owner.logWindow = new LogPanel(owner);
                else if (!value && owner.logWindow != null)
                {
                    owner.logWindow.Close();
                    owner.logWindow = null;
                }
                RefreshLayout();
            }

            public void SetShowFiles(bool value)
            {
                showFiles = value;
                if (IsBusy)
                    return;
                if (value && owner.dccWindow == null)
                    owner.dccWindow = new DccView(owner);
                else if (!value && owner.dccWindow != null)
                {
                    owner.dccWindow.Close();
                    owner.dccWindow = null;
                }
                RefreshLayout();
            }

            public void SetShowTransfers(bool value)
            {
                showTransfers = value;
                if (IsBusy)
                    return;
                if (value && owner.transferWindow == null)
                    owner.transferWindow = new DccFileItem(owner);
                else if (!value && owner.transferWindow != null)
                {
                    owner.transferWindow.Release();
                    owner.transferWindow = null;
                }
                RefreshLayout();
            }

            public void SetShowRaw(bool value)
            {
                showRaw = value;
                if (IsBusy)
                    return;
                if (value && owner.rawWindow == null)
                    owner.rawWindow = new ChatNode(owner);
                else if (!value && owner.rawWindow != null)
                {
                    owner.rawWindow.Close();
                    owner.rawWindow = null;
                }
                RefreshLayout();
            }

            public void SetShowEvents(bool value)
            {
                showEvents = value;
                if (IsBusy)
                    return;
                if (value && owner.eventsWindow == null)
                    owner.eventsWindow = new DialogView(owner);
                else if (!value && owner.eventsWindow != null)
                {
                    owner.eventsWindow.Release();
                    owner.eventsWindow = null;
                }
                RefreshLayout();
            }

            public void SetShowUrl(bool value)
            {
                showUrl = value;
                if (IsBusy)
                    return;
                if (value && owner.urlWindow == null)
                    owner.urlWindow = new ChannelEntry(owner);
                else if (!value && owner.urlWindow != null)
                {
                    owner.urlWindow.Close();
                    owner.urlWindow = null;
                }
                RefreshLayout();
            }

            /// <summary>Builds or removes the toolbar buttons, as LoadConf does at start.</summary>
            public void SetShowToolBar(bool value)
            {
                windowToolBar = value;
                if (IsBusy)
                    return;
                // Without a ToolBar no buttons are built, but the flag stays on for a later call.
                if (value && owner.ToolBarHelperInstance == null && owner.ToolBar != null)
                    owner.ToolBarHelperInstance = new StatusButton(owner);
                else if (!value && owner.ToolBarHelperInstance != null)
                {
                    owner.ToolBarHelperInstance.Dispose();
                    // RefreshLayout returns early from here on because the helper is null.
                    owner.ToolBarHelperInstance = null;
                }
            }

            public void SetShowStatusBar(bool value)
            {
                windowStatusBar = value;
                if (IsBusy)
                    return;
                if (value && owner.StatusBarHelperInstance == null && owner.StatusBar != null)
                    owner.StatusBarHelperInstance = new StatusBarController(owner);
                else if (!value && owner.StatusBarHelperInstance != null)
                {
                    owner.StatusBarHelperInstance.Dispose();
                    owner.StatusBarHelperInstance = null;
                }
                RefreshLayout();
            }

            public void SetShowInTaskBar(bool value)
            {
                windowShowInTaskBar = value;
                Form form = owner.FindForm();
                // Changing Form.ShowInTaskbar recreates the window handle, so it is assigned only
                // when it differs.
                if (!IsBusy && form != null && form.ShowInTaskbar != value)
                    form.ShowInTaskbar = value;
                RefreshLayout();
            }

            public void SetTrayIcon(bool value)
            {
                windowTrayIcon = value;
                if (!IsBusy && owner.TrayIcon != null && owner.TrayIcon.Visible != value)
                    owner.TrayIcon.Visible = value;
                RefreshLayout();
            }

            /// <summary>Stored only: the proxy is read when a connection starts.</summary>
            public void SetUseProxy(bool value)
            {
                useProxy = value;
                RefreshLayout();
            }

            /// <summary>0 Off, 1 Always (the ident server runs now), 2 OnConnect.</summary>
            public void SetIdentMode(int mode)
            {
                identType = mode;
                if (IsBusy)
                    return;
                // Any mode but 1 stops a running server, so 2 and out-of-range values do too. A
                // server for OnConnect is not started here.
                if (mode == 1 && owner.IdentServer == null)
                    owner.IdentServer = new IdentServer2(owner, new MethodInvoker(owner.HandleIdentEvent), userName);
                else if (mode != 1 && owner.IdentServer != null)
                {
                    owner.IdentServer.Stop();
                    owner.IdentServer = null;
                }
                RefreshLayout();
            }

            public void SetRecoverNick(bool value)
            {
                recoverNick = value;
            }

            /// <summary>
            /// The width of the nick lists of channels that have no width of their own in the
            /// NickListWidth group. 0, like a missing entry there, sets no width.
            /// </summary>
            public void SetNickListWidth(int width)
            {
                nickListWidth = width;
                // A width of 0 or less is stored, but the open nick lists keep their current
                // width.
                if (width <= 0)
                    return;
                foreach (IrcConnection session in owner.Sessions)
                    foreach (ChannelWindow channel in session.Users)
                        if (GetNickListWidth(channel.Name) == 0)
                            channel.Body.NickList.Width = width;
            }

            /// <summary>The line limit of the channel, query and DCC chat windows, open ones too.</summary>
            public void SetBufferedLines(int value)
            {
                bufferedLines = value;
                // There is no range check; each output takes the value as given.
                foreach (IrcConnection session in owner.Sessions)
                {
                    foreach (ChannelWindow channel in session.Users)
                        channel.View.OutputView.SetMaxLength(value);
                    foreach (QueryWindow query in session.Queries)
                        query.view.output.SetMaxLength(value);
                }
                foreach (ButtonItem chat in owner.DccChats)
                    chat.Window.output.SetMaxLength(value);
            }

            /// <summary>Opens or closes the logs of the open windows.</summary>
            public void SetAutoLog(bool value)
            {
                autoLog = value;
                if (IsBusy)
                    return;
                foreach (IrcConnection session in owner.Sessions)
                {
                    // The session's own log is switched along with its channels and queries.
                    session.LogWriter = SwitchLog(session.LogWriter, new ClientContext(session));
                    foreach (ChannelWindow channel in session.Users)
                        channel.Log = SwitchLog(channel.Log, new ClientContext(channel));
                    foreach (QueryWindow query in session.Queries)
                        query.logWriter = SwitchLog(query.logWriter, new ClientContext(query));
                }
                foreach (ButtonItem chat in owner.DccChats)
                    chat.LogWriter = SwitchLog(chat.LogWriter, new ClientContext(chat));
                foreach (ChannelList window in owner.userWindows)
                    window.Log = SwitchLog(window.Log, new ClientContext(window));
                RefreshLayout();
            }

            /// <summary>
            /// Opens a log only where none is open and closes one only where one is open, so
            /// repeating the same setting touches no file. Returns the writer the caller must
            /// store, which is null whenever autoLog is off.
            /// </summary>
            StreamWriter SwitchLog(StreamWriter log, ClientContext context)
            {
                if (autoLog && log == null)
                    return IrcControl.OpenLogFile(context);
                if (!autoLog && log != null)
                    IrcControl.CloseLogFile(log);
                // When logging is on, an open log is returned as it is and the file is not
                // reopened.
                return autoLog ? log : null;
            }

            /// <summary>The open windows take the new time stamp setting; new ones copy it.</summary>
            public void SetTimeStamp(bool value)
            {
                timeStamp = value;
                foreach (IrcConnection session in owner.Sessions)
                {
                    session.UseColors = value;
                    foreach (ChannelWindow channel in session.Users)
                        channel.ShowTimestamps = value;
                    foreach (QueryWindow query in session.Queries)
                        query.logEnabled = value;
                }
                foreach (ButtonItem chat in owner.DccChats)
                    chat.LogEnabled = value;
                foreach (ChannelList window in owner.userWindows)
                    window.ShowTimestamps = value;
                RefreshLayout();
            }

            /// <summary>Stored only: windows copy it as their own alarm flags when they open.</summary>
            public void SetAlarmNewData(int value)
            {
                AlarmNewData = value;
            }

            public void SetDccServerChat(bool value)
            {
                dccServerChat = value;
                // With no DCC server only the field changes.
                if (owner.DccServer != null)
                    owner.DccServer.ChatEnabled = value;
            }

            public void SetDccServerSend(bool value)
            {
                dccServerSend = value;
                if (owner.DccServer != null)
                    owner.DccServer.SendEnabled = value;
            }

            /// <summary>Brings the toolbar buttons in line with the settings, by the rules that build them.</summary>
            public void RefreshLayout()
            {
                StatusButton bar = owner.ToolBarHelperInstance;
                // ProxyButton stands for the whole set; the other buttons are read below without a
                // null check.
                if (bar == null || bar.ProxyButton == null)
                    return;
                bar.ProxyButton.Pushed = GetUseProxy();
                // Shows whether an ident server exists, not identType, so mode 2 leaves this
                // button up.
                bar.IdentButton.Pushed = owner.IdentServer != null;
                bar.AutoLogButton.Pushed = GetAutoLog();
                bar.TimeStampButton.Pushed = GetTimeStamp();
                bar.TreeButton.Pushed = GetShowTree();
                bar.NotifyButton.Pushed = GetShowNotify();
                bar.IgnoreButton.Pushed = GetShowIgnore();
                bar.BrowserButton.Pushed = GetShowBrowser();
                bar.FilesButton.Pushed = GetShowFiles();
                bar.TransfersButton.Pushed = GetShowTransfers();
                bar.RawButton.Pushed = GetShowRaw();
                bar.EventsButton.Pushed = GetShowEvents();
                bar.UrlButton.Pushed = GetShowUrl();
                // A docking that is neither Left nor Right, such as Fill, leaves both buttons up.
                bar.LeftDockButton.Pushed = GetVerticalPanelDocking() == DockStyle.Left;
                bar.RightDockButton.Pushed = GetVerticalPanelDocking() == DockStyle.Right;
                bar.HorizontalTopButton.Pushed = GetHorizontalPanelDocking() == DockStyle.Top;
                bar.BottomDockButton.Pushed = GetHorizontalPanelDocking() == DockStyle.Bottom;
                // The tab preset needs TopTab for the main and vertical styles, and a horizontal
                // tab that faces its edge. Docked Bottom it needs BottomTab, and docked Top it
                // needs TopTab. For example, Bottom with TopTab leaves this button up.
                bar.TabPanelButton.Pushed = GetStyle() == PanelDocking.TopTab && GetVerticalPanelStyle() == PanelDocking.TopTab && (GetHorizontalPanelDocking() == DockStyle.Bottom && GetHorizontalPanelStyle() == PanelDocking.BottomTab || GetHorizontalPanelDocking() == DockStyle.Top && GetHorizontalPanelStyle() == PanelDocking.TopTab);
                // The button presets need all three styles equal; docking does not matter.
                bar.ButtonPanelButton.Pushed = GetStyle() == PanelDocking.TopButton && GetVerticalPanelStyle() == PanelDocking.TopButton && GetHorizontalPanelStyle() == PanelDocking.TopButton;
                bar.FlatPanelButton.Pushed = GetStyle() == PanelDocking.TopFlatButton && GetVerticalPanelStyle() == PanelDocking.TopFlatButton && GetHorizontalPanelStyle() == PanelDocking.TopFlatButton;
                bar.ShowStatusButton.Pushed = GetShowStatusBar();
                bar.ShowInTaskBarButton.Pushed = GetShowInTaskBar();
                bar.TrayIconButton.Pushed = GetTrayIcon();
            }

            // Colours and fonts -------------------------------

            /// <summary>The inverse of ColorToString: "Empty" or "A R G B". Anything else gives Color.Empty.</summary>
            public static Color ParseColor(string text)
            {
                if (text == null)
                    return Color.Empty;
                // Single spaces only: a doubled space adds an empty part, the count is no longer
                // 4, and the result is Empty. The text "Empty" gives one part and so Color.Empty.
                string[] parts = text.Trim().Split(' ');
                if (parts.Length != 4)
                    return Color.Empty;
                // Example: "255 0 128 0" gives alpha 255, red 0, green 128 and blue 0. A part
                // above 255 makes FromArgb throw, and a non-number makes int.Parse throw; both
                // give Color.Empty.
                try { return Color.FromArgb(int.Parse(parts[0]), int.Parse(parts[1]), int.Parse(parts[2]), int.Parse(parts[3])); }
                catch { return Color.Empty; }
            }

            /// <summary>The inverse of FontToString: "\"Family\" size B|I|BI|R charset". Anything else gives null.</summary>
            public static Font ParseFont(string text)
            {
                if (text == null || !text.StartsWith("\""))
                    return null;
                // The first quote after the opening one ends the family, so a family name cannot
                // hold a quote.
                int end = text.IndexOf('"', 1);
                if (end == -1)
                    return null;
                // Example: "\"Family\" 9.75 BI 0" has its closing quote at 7. The family is
                // "Family" and the parts are "9.75", "BI" and "0", giving bold and italic with
                // charset 0.
                string[] parts = text.Substring(end + 1).Trim().Split(' ');
                if (parts.Length != 3)
                    return null;
                FontStyle style = FontStyle.Regular;
                if (parts[1].IndexOf('B') != -1)
                    style |= FontStyle.Bold;
                if (parts[1].IndexOf('I') != -1)
                    style |= FontStyle.Italic;
                // The size is read with the invariant culture, so the decimal point is a dot in
                // every locale. A charset above 255 makes byte.Parse throw, which gives null.
                try { return new Font(text.Substring(1, end - 1), float.Parse(parts[0], NumberFormatInfo.InvariantInfo), style, GraphicsUnit.Point, byte.Parse(parts[2])); }
                catch { return null; }
            }

            /// <summary>
            /// Stores "name value" in the named group, replacing the name's entry; a null value
            /// only removes it, and an emptied group is dropped.
            /// </summary>
            void SetEntry(string label, string name, string value)
            {
                ConfigValue group = FindGroup(label);
                if (group == null)
                {
                    // Nothing to remove and no empty group to create.
                    if (value == null)
                        return;
                    group = new ConfigValue(label);
                    Groups.Add(group);
                }
                foreach (string entry in group.Items)
                {
                    if (IrcControl.StartsWithWord(name, entry, ' ', true))
                    {
                        group.Items.Remove(entry);
                        // Only the first matching entry goes. Breaking right after Remove also
                        // keeps the enumeration from going on over a changed list.
                        break;
                    }
                }
                if (value != null)
                    group.Items.Add(name + " " + value);
                // A removal can empty the group, and an empty group is not kept.
                if (group.Items.Count == 0)
                {
                    Groups.Remove(group);
                    group.Release();
                }
            }

            /// <summary>
            /// Sets a colour of the Colors group; Color.Empty returns it to its default. Message
            /// colours go to the palette, the nick list, highlight and transparency colours to
            /// their live fields.
            /// </summary>
            // The controls ApplyFont and ApplyColor styled, with the setting's name, so that a colour
            // or font set later reaches the windows already open.
            private ArrayList styled = new ArrayList();

            /// <summary>
            /// Names match without regard to case, and a pair already held is not added twice.
            /// Controls stay listed until a Restyle finds them disposed.
            /// </summary>
            private void Remember(Control control, string name)
            {
                foreach (object[] pair in styled)
                    if (pair[0] == control && string.Compare((string)pair[1], name, true) == 0)
                        return;
                styled.Add(new object[] { control, name });
            }

            private void Restyle(string name, bool font)
            {
                Color color = GetColor(name);
                // A copy is walked so disposed controls can be dropped during the loop. Every
                // Restyle call prunes them, whatever name it is for.
                foreach (object[] pair in styled.ToArray())
                {
                    Control control = (Control)pair[0];
                    if (control.IsDisposed)
                        styled.Remove(pair);
                    else if (string.Compare((string)pair[1], name, true) != 0)
                        continue;
                    else if (font)
                        control.Font = GetFont(name);
                    else if (color != Color.Empty && name.EndsWith("Text"))
                        control.ForeColor = color;
                    else if (color != Color.Empty)
                        control.BackColor = color;
                }
            }

            public void SetColor(Color color, string name)
            {
                // Color.Empty removes the entry so that GetColor falls back to the default.
                SetEntry("Colors", name, color == Color.Empty ? null : ColorToString(color));
                // Read back after storing, so for Color.Empty the live fields get what GetColor
                // now returns rather than Empty itself.
                Color value = GetColor(name);
                // The first seven characters are compared without regard to case. Example:
                // "MessageJoin" uses palette key "Join". The palette gets the colour as passed,
                // and Empty resets the key.
                if (string.Compare(name, 0, "Message", 0, 7, true) == 0)
                {
                    if (color == Color.Empty)
                        ColorPalette.Reset(name.Substring(7));
                    else
                        ColorPalette.SetColor(name.Substring(7), color);
                }
                else if (string.Compare(name, "NickListPrefix", true) == 0)
                    SetNickListPrefixColor(value);
                else if (string.Compare(name, "NickListOwn", true) == 0)
                    SetNickListOwnColor(value);
                else if (string.Compare(name, "NickListNotify", true) == 0)
                    SetNickListNotifyColor(value);
                else if (string.Compare(name, "NickListIgnore", true) == 0)
                    SetNickListIgnoreColor(value);
                else if (string.Compare(name, "Highlight", true) == 0)
                    HighlightColor = value;
                else if (string.Compare(name, "NickHighlight", true) == 0)
                    NickHighlightColor = value;
                else if (string.Compare(name, "Transparent", true) == 0)
                {
                    transparencyColor = value;
                    Form form = owner.FindForm();
                    // The key is applied only while transparency is on; otherwise it waits in
                    // transparencyColor.
                    if (form != null && GetTransparencyEnabled())
                        form.TransparencyKey = value;
                }
                Restyle(name, false);
            }

            /// <summary>Sets a font of the Fonts group; null returns it to its default.</summary>
            public void SetFont(Font font, string name)
            {
                SetEntry("Fonts", name, FontToString(font));
                if (string.Compare(name, "Tab", true) == 0)
                {
                    // Read back so that a null font gives the docks the default Tab font.
                    Font tab = GetFont(name);
                    owner.LeftDock.Font = tab;
                    owner.BottomDock.Font = tab;
                    owner.RightDock.Font = tab;
                }
                Restyle(name, true);
            }

            /// <summary>Returns one colour, or all of them when the name is null, to the default.</summary>
            public void ResetColor(string name)
            {
                if (name != null)
                {
                    SetColor(Color.Empty, name);
                    return;
                }
                // The whole group goes first, so the SetColor calls below find no entry and create
                // no empty group.
                ConfigValue group = FindGroup("Colors");
                if (group != null)
                {
                    Groups.Remove(group);
                    group.Release();
                }
                // Null resets the whole palette.
                ColorPalette.Reset(null);
                foreach (string live in new string[] { "NickListPrefix", "NickListOwn", "NickListNotify", "NickListIgnore", "Highlight", "NickHighlight", "Transparent" })
                    SetColor(Color.Empty, live);
                foreach (object[] pair in styled.ToArray())
                    Restyle((string)pair[1], false);
            }

            /// <summary>Returns one font, or all of them when the name is null, to the default.</summary>
            public void ResetFont(string name)
            {
                if (name != null)
                {
                    SetFont(null, name);
                    return;
                }
                ConfigValue group = FindGroup("Fonts");
                if (group != null)
                {
                    Groups.Remove(group);
                    group.Release();
                }
                // The Fonts group is already gone, so this only puts the default Tab font back on
                // the docks.
                SetFont(null, "Tab");
                foreach (object[] pair in styled.ToArray())
                    Restyle((string)pair[1], true);
            }

            // The configuration file -------------------------------

            /// <summary>
            /// Reads the configuration file: the [Options] keys in the order of keyNames, every
            /// other section as a group, and the Events, Ignore and Notify sections into the live
            /// lists. Returns false when the file is missing or cannot be read.
            /// </summary>
            public bool OpenConfig(string fileName)
            {
                // Keeps the window-level setters from building windows during the load. Both
                // returns clear it.
                IsBusy = true;
                if (!LoadConfig(fileName, false))
                {
                    IsBusy = false;
                    return false;
                }
                ConfigValue group = FindGroup("Options");
                if (group != null)
                {
                    // keyNames puts LicenseName before LicenseKey and the default panels before
                    // the panels.
                    foreach (string name in keyNames)
                    {
                        // The order of keyNames decides the order of application, not the file.
                        // The first matching entry wins, and keys not in keyNames are not applied.
                        foreach (string entry in group.Items)
                        {
                            if (IrcControl.StartsWithWord(name, entry, ' ', true))
                            {
                                // A bare name passes null. Example: "Nickname abc" passes "abc",
                                // taken from index 9.
                                ApplyConfigSetting(name, entry.Length > name.Length ? entry.Substring(name.Length + 1) : null);
                                break;
                            }
                        }
                    }
                    // WriteConfig builds [Options] from GetSetting, so keeping the group would
                    // write it twice.
                    Groups.Remove(group);
                    group.Release();
                }
                // These groups stay in Groups and are held by reference, so changes made through
                // them are written back.
                HighlightGroup = FindGroup("Highlight");
                DoubleClickGroup = FindGroup("DoubleClick");
                AliasGroup = FindGroup("Alias");
                // Disable stays in Groups and is written back as read.
                if ((group = FindGroup("Disable")) != null)
                    foreach (string item in group.Items)
                        IrcControl.CommandTable.DisableCommand(item);
                if ((group = FindGroup("Colors")) != null)
                    foreach (string item in group.Items.ToArray())
                        SetColor(ParseColor(item.Substring(item.IndexOf(' ') + 1)), item.Split(' ')[0]);
                if ((group = FindGroup("Events")) != null)
                {
                    foreach (string item in group.Items)
                    {
                        RegexTrigger trigger = RegexTrigger.FromConfigLine(owner, item);
                        // A line FromConfigLine rejects is dropped here and so is absent from the
                        // next WriteConfig.
                        if (trigger != null)
                            owner.RegexTriggers.Add(trigger);
                    }
                    // Events, Ignore and Notify are written from the live lists, so their groups
                    // go to avoid writing them twice.
                    Groups.Remove(group);
                    group.Release();
                }
                if ((group = FindGroup("Ignore")) != null)
                {
                    foreach (string item in group.Items)
                        owner.Triggers.Add(new MaskFilter(owner, item));
                    Groups.Remove(group);
                    group.Release();
                }
                if ((group = FindGroup("Notify")) != null)
                {
                    foreach (string item in group.Items)
                        owner.nickLists.Add(new ChannelInfo(owner, item));
                    Groups.Remove(group);
                    group.Release();
                }
                IsBusy = false;
                return true;
            }

            /// <summary>
            /// Writes the configuration file: the [Options] keys that have a value, every group,
            /// then the event triggers, the ignore masks and the notify nicks. A bare name is
            /// written in the base folder. Returns false when the file cannot be created.
            /// </summary>
            public bool WriteConfig(string fileName)
            {
                StreamWriter writer;

                // The folder and name are joined as plain strings, so the base folder must end
                // with a separator. A name holding either separator is used as given.
                if (GetBaseFolder() != null && Directory.Exists(GetBaseFolder()) && fileName.IndexOfAny(new char[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar }) == -1)
                    fileName = GetBaseFolder() + fileName;

                try
                {
                    writer = new StreamWriter(fileName, false, Encoding.Default);
                }
                catch
                {
                    // If the file cannot be created, nothing is written.
                    return false;
                }

                writer.WriteLine("[Options]");
                foreach (string name in keyNames)
                {
                    string setting = GetSetting(name);
                    if (setting != null)
                        writer.WriteLine(" {0} {1}", name, setting);
                }
                writer.WriteLine("");

                foreach (ConfigValue group in Groups)
                    WriteSection(writer, group.Label, group.Items);

                // One list serves all three sections and is cleared between them.
                ArrayList items = new ArrayList();
                foreach (RegexTrigger trigger in owner.RegexTriggers)
                    items.Add(trigger.ToString());
                WriteSection(writer, "Events", items);
                items.Clear();
                foreach (MaskFilter filter in owner.Triggers)
                    items.Add(filter.Pattern);
                WriteSection(writer, "Ignore", items);
                items.Clear();
                foreach (ChannelInfo nick in owner.nickLists)
                    items.Add(nick.Name);
                WriteSection(writer, "Notify", items);

                writer.Close();

                return true;
            }

            static void WriteSection(StreamWriter writer, string label, ArrayList items)
            {
                // An empty section gets no header at all.
                if (items.Count == 0)
                    return;
                writer.WriteLine("[{0}]", label);
                foreach (string item in items)
                    writer.WriteLine(" {0}", item);
                writer.WriteLine("");
            }
        }
    }
}
