/*
 * Keeps the settings store behind an IRC control and pushes each changed setting into the live
 * interface: the two docked tab panels, the host form, every open channel, query and DCC chat
 * window, the ident and DCC listeners, and the file and browser panels. Each setter works from the
 * stored field and the owner control it reaches through owner. Most setters first compare the new
 * value with the stored one and skip all work when nothing changed. Folder setters given null
 * build a default under the base folder, so SetBaseFolder has to run before them. Static helpers
 * at the end turn booleans, fonts and colors into the text forms the store uses.
 */
using System;
using System.IO;
using System.Net;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace CALVOLIO
{
    public partial class IrcControl : UserControl
    {
        #region Classes

        /// <summary>
        /// This class handles all the properties.
        /// </summary>
        public partial class ConfigStore
        {
            /// <summary>Sets the appearance of the tab strip of the docked tab control.</summary>
            public void SetVerticalPanelStyle(int value)
            {
                // An unchanged style index skips all layout work,
                // and any value outside 0..5 falls through to the style for 0.
                if (verticalPanelStyle != value)
                {
                    // The alignment, appearance and item-size changes are bracketed by
                    // SaveTabs/RestoreTabs with suspension on, so the tab strip is laid out
                    // once at the end rather than after each step.
                    owner.BottomDock.SaveTabs();
                    owner.BottomDock.SetSuspended(true);
                    switch (value)
                    {
                        default:
                        case 0:
                            owner.BottomDock.SetAlignment(TabAlignment.Top);
                            owner.BottomDock.SetAppearance(TabAppearance.Normal);
                            // Normal tabs get a padding of (5, 4) and both button looks get (5,
                            // 3); SetPadding is called only when the current padding differs, so a
                            // change of alignment alone leaves the padding untouched.
                            if (owner.BottomDock.GetPadding() != new Point(5, 4)) owner.BottomDock.SetPadding(new Point(5, 4));
                            break;
                        case 1:
                            owner.BottomDock.SetAlignment(TabAlignment.Bottom);
                            owner.BottomDock.SetAppearance(TabAppearance.Normal);
                            if (owner.BottomDock.GetPadding() != new Point(5, 4)) owner.BottomDock.SetPadding(new Point(5, 4));
                            break;
                        case 2:
                            owner.BottomDock.SetAlignment(TabAlignment.Top);
                            owner.BottomDock.SetAppearance(TabAppearance.Buttons);
                            if (owner.BottomDock.GetPadding() != new Point(5, 3)) owner.BottomDock.SetPadding(new Point(5, 3));
                            break;
                        case 3:
                            owner.BottomDock.SetAlignment(TabAlignment.Bottom);
                            owner.BottomDock.SetAppearance(TabAppearance.Buttons);
                            if (owner.BottomDock.GetPadding() != new Point(5, 3)) owner.BottomDock.SetPadding(new Point(5, 3));
                            break;
                        case 4:
                            owner.BottomDock.SetAlignment(TabAlignment.Top);
                            owner.BottomDock.SetAppearance(TabAppearance.FlatButtons);
                            if (owner.BottomDock.GetPadding() != new Point(5, 3)) owner.BottomDock.SetPadding(new Point(5, 3));
                            break;
                        case 5:
                            owner.BottomDock.SetAlignment(TabAlignment.Bottom);
                            owner.BottomDock.SetAppearance(TabAppearance.FlatButtons);
                            if (owner.BottomDock.GetPadding() != new Point(5, 3)) owner.BottomDock.SetPadding(new Point(5, 3));
                            break;
                    }
                    // The new index is stored before RestoreTabs and RefreshLayout run, so
                    // anything those calls read already sees the new style.
                    verticalPanelStyle = value;
                    owner.BottomDock.SetSuspended(false);
                    owner.BottomDock.RestoreTabs();
                    // The channel tree lives in a tab on this dock, so once its tabs are restored
                    // the tree is expanded again, but only if the tree window has been created.
                    if (owner.treeWindow != null)
                        owner.treeWindow.View.ChannelTree.ExpandAll();
                    // Runs after the dock is unsuspended and refilled, so the overall layout is
                    // computed with the new tab strip in place.
                    RefreshLayout();
                }
            }

            public DockStyle GetVerticalPanelDocking()
            {
                return verticalPanelDocking;
            }

            public int GetPanelWidth()
            {
                return panelWidth;
            }
            public void SetPanelWidth(int value)
            {
                // Either mismatch triggers the update, so a stored width that matches while the
                // dock was resized elsewhere still pushes the stored value back. With panelWidth
                // 200 and a dock 180 wide, a call with 200 sets the dock back to 200.
                if (value != panelWidth || value != owner.BottomDock.Width)
                {
                    panelWidth = value;
                    owner.BottomDock.Width = value;
                }
            }

            public int GetHorizontalPanelStyle()
            {
                return horizontalPanelStyle;
            }
            public void SetHorizontalPanelStyle(int value)
            {
                // Same scheme as SetVerticalPanelStyle, applied to RightDock and tracked in
                // horizontalPanelStyle. Indices outside 0..5 use the style for 0.
                if (horizontalPanelStyle != value)
                {
                    owner.RightDock.SaveTabs();
                    owner.RightDock.SetSuspended(true);
                    switch (value)
                    {
                        default:
                        case 0:
                            owner.RightDock.SetAlignment(TabAlignment.Top);
                            owner.RightDock.SetAppearance(TabAppearance.Normal);
                            if (owner.RightDock.GetPadding() != new Point(5, 4)) owner.RightDock.SetPadding(new Point(5, 4));
                            break;
                        case 1:
                            owner.RightDock.SetAlignment(TabAlignment.Bottom);
                            owner.RightDock.SetAppearance(TabAppearance.Normal);
                            if (owner.RightDock.GetPadding() != new Point(5, 4)) owner.RightDock.SetPadding(new Point(5, 4));
                            break;
                        case 2:
                            owner.RightDock.SetAlignment(TabAlignment.Top);
                            owner.RightDock.SetAppearance(TabAppearance.Buttons);
                            if (owner.RightDock.GetPadding() != new Point(5, 3)) owner.RightDock.SetPadding(new Point(5, 3));
                            break;
                        case 3:
                            owner.RightDock.SetAlignment(TabAlignment.Bottom);
                            owner.RightDock.SetAppearance(TabAppearance.Buttons);
                            if (owner.RightDock.GetPadding() != new Point(5, 3)) owner.RightDock.SetPadding(new Point(5, 3));
                            break;
                        case 4:
                            owner.RightDock.SetAlignment(TabAlignment.Top);
                            owner.RightDock.SetAppearance(TabAppearance.FlatButtons);
                            if (owner.RightDock.GetPadding() != new Point(5, 3)) owner.RightDock.SetPadding(new Point(5, 3));
                            break;
                        case 5:
                            owner.RightDock.SetAlignment(TabAlignment.Bottom);
                            owner.RightDock.SetAppearance(TabAppearance.FlatButtons);
                            if (owner.RightDock.GetPadding() != new Point(5, 3)) owner.RightDock.SetPadding(new Point(5, 3));
                            break;
                    }
                    // Unlike the vertical style, no tree expansion follows RestoreTabs here; only
                    // the layout is refreshed.
                    horizontalPanelStyle = value;
                    owner.RightDock.SetSuspended(false);
                    owner.RightDock.RestoreTabs();
                    RefreshLayout();
                }
            }

            public DockStyle GetHorizontalPanelDocking()
            {
                return horizontalPanelDocking;
            }

            public int GetPanelHeight()
            {
                return horizontalPanelHeight;
            }
            public void SetPanelHeight(int value)
            {
                // Same rule as SetPanelWidth: the height is rewritten when the field or the actual
                // RightDock height differs from the value.
                if (value != horizontalPanelHeight || value != owner.RightDock.Height)
                {
                    horizontalPanelHeight = value;
                    owner.RightDock.Height = value;
                }
            }

            public bool GetPanelLinked()
            {
                return panelLinked;
            }

            public bool GetPanelSorted()
            {
                return panelSorted;
            }

            public bool GetPanelMultiLine()
            {
                return panelMultiLine;
            }

            public bool GetPanelBalloon()
            {
                return panelBalloon;
            }
            public bool GetShowTree()
            {
                return showTree;
            }
            public bool GetShowNotify()
            {
                return showNotify;
            }
            public bool GetShowIgnore()
            {
                return showIgnore;
            }
            public bool GetShowBrowser()
            {
                return showBrowser;
            }
            public bool GetShowFiles()
            {
                return showFiles;
            }
            public bool GetShowTransfers()
            {
                return showTransfers;
            }
            public bool GetShowRaw()
            {
                return showRaw;
            }
            public bool GetShowEvents()
            {
                return showEvents;
            }
            public bool GetShowUrl()
            {
                return showUrl;
            }

            /// <summary>The current window state.</summary>
            public FormWindowState GetWindowState()
            {
                return windowState;
            }
            public void SetWindowState(FormWindowState value)
            {
                Form F = owner.FindForm();
                // Without a host form nothing happens at all, not even the stored field changes,
                // so GetWindowState keeps returning the previous state.
                if (F != null && windowState != value)
                {
                    windowState = value;
                    F.WindowState = value;
                }
            }
            /// <summary>The window's default position propery.</summary>
            public string GetPosition()
            {
                return windowLocation;
            }
            public void SetPosition(string value)
            {
                Form F = this.owner.FindForm();
                // The raw string is stored before it is parsed, so a malformed value is still kept
                // and returned by GetPosition even though the form does not move.
                if (F != null && this.windowLocation != value)
                {
                    this.windowLocation = value;
                    if (this.windowLocation != null)
                    {
                        // The expected text is "x,y". For "100,200" the comma is at 3, x parses
                        // from "100" and y from "200". Text without a comma is stored but changes
                        // nothing on the form.
                        int i = this.windowLocation.IndexOf(",");
                        if (i != -1)
                        {
                            int x;
                            // Either half failing int.Parse ends the method without moving the
                            // form; the bad string stays in windowLocation.
                            try { x = int.Parse(this.windowLocation.Substring(0, i)); }
                            catch { return; }
                            int y;
                            try { y = int.Parse(this.windowLocation.Substring(i + 1)); }
                            catch { return; }
                            // The location is written only when it differs, to avoid a needless
                            // move of the form.
                            Point L = F.Location;
                            if (L.X != x || L.Y != y)
                                F.Location = new Point(x, y);
                            // Manual start position is set even when the location already matched,
                            // so the form uses this position instead of letting Windows choose
                            // one.
                            F.StartPosition = FormStartPosition.Manual;
                        }
                    }
                }
            }
            /// <summary>The window's default size propery.</summary>
            public string GetSize()
            {
                return size;
            }
            /// <summary>
            /// Parses a "width,height" string such as "800,600" the same way SetPosition parses a
            /// location, storing the text before parsing it.
            /// </summary>
            public void SetSize(string value)
            {
                Form F = this.owner.FindForm();
                if (F != null && this.size != value)
                {
                    this.size = value;
                    if (this.size != null)
                    {
                        int x;
                        int y;
                        int i = this.size.IndexOf(",");
                        if (i != -1)
                        {
                            try { x = int.Parse(this.size.Substring(0, i)); }
                            catch { return; }
                            try { y = int.Parse(this.size.Substring(i + 1)); }
                            catch { return; }
                            // Resizes only when width or height differs. Unlike SetPosition, the
                            // start position of the form is left as it is.
                            if (F.Size.Width != x || F.Size.Height != y)
                                F.Size = new Size(x, y);
                        }
                    }
                }
            }
            /// <summary>Returns true if the window is always on top.</summary>
            public bool GetTopMost()
            {
                return windowOnTop;
            }
            public void SetTopMost(bool value)
            {
                Form F = this.owner.FindForm();
                // windowOnTop and the form's TopMost change together, and only when a form exists.
                if (F != null && windowOnTop != value)
                {
                    windowOnTop = value;
                    F.TopMost = value;
                }
            }
            /// <summary>The window's opacity.</summary>
            public int GetOpacityPercent()
            {
                return opacityPercent;
            }
            public void SetOpacityPercent(int value)
            {
                Form F = owner.FindForm();

                // Clamps to 0..100 first: -5 becomes 0 and 150 becomes 100.
                int n = value < 0 ? 0 : value > 100 ? 100 : value;
                // The comparison is against the form's actual opacity, not opacityPercent, so when
                // the form already shows this level the stored field is not updated either.
                if (F != null && n != (int)(F.Opacity * 100))
                {
                    F.Opacity = (double)(n / 100d);
                    // Layered drawing is switched off only at full opacity and only when no
                    // transparency key is in use, because the key also needs AllowTransparency.
                    if (n == 100 && !GetTransparencyEnabled())
                        F.AllowTransparency = false;
                    opacityPercent = n;
                }
            }
            /// <summary>Returns true if the window is see through.</summary>
            public bool GetTransparencyEnabled()
            {
                return windowTransparency;
            }
            public void SetTransparencyEnabled(bool value)
            {
                Form F = owner.FindForm();
                if (F != null && value != windowTransparency)
                {
                    // Turning the feature on installs the stored transparency color as the form's
                    // key, so pixels of that color become see-through.
                    if (value)
                    {
                        F.TransparencyKey = GetTransparencyColor();
                    }
                    else
                    {
                        F.TransparencyKey = Color.Empty;
                        // On disable the key is cleared, but AllowTransparency stays on unless
                        // opacity is at 100, so a partly transparent form keeps working.
                        if (GetOpacityPercent() == 100)
                            F.AllowTransparency = false;
                    }
                    windowTransparency = value;
                }
            }

            public bool GetShowToolBar()
            {
                return windowToolBar;
            }
            public bool GetShowStatusBar()
            {
                return windowStatusBar;
            }
            public bool GetShowInTaskBar()
            {
                return windowShowInTaskBar;
            }
            public bool GetTrayIcon()
            {
                return windowTrayIcon;
            }
            public bool GetUseProxy()
            {
                return useProxy;
            }
            public int GetIdentMode()
            {
                return identType;
            }

            public int GetIdentPort()
            {
                return identPort;
            }
            public void SetIdentPort(int value)
            {
                // Zero and negative ports are ignored and leave the old port in place.
                if (value != identPort && value > 0)
                {
                    identPort = value;
                    if (owner.IdentServer != null)
                    {
                        // A running ident server is stopped and replaced with a new instance
                        // created after identPort changes; with no server running only the stored
                        // port changes.
                        owner.IdentServer.Stop();
                        owner.IdentServer = new IdentServer2(owner, new MethodInvoker(owner.HandleIdentEvent), userName);
                    }
                }
            }
            public bool GetRecoverNick()
            {
                return recoverNick;
            }

            /// <summary>The time stamp mode.</summary>
            public int GetNickList()
            {
                return nickList;
            }
            public void SetNickList(int value)
            {
                if (value != nickList)
                {
                    // Value 0 hides the nick list and its splitter, 1 docks both right and 2 docks
                    // both left; the splitter always takes the same side as the list so it sits
                    // between list and text.
                    foreach (IrcConnection session in owner.Sessions)
                    {
                        foreach (ChannelWindow channel in session.Users)
                        {
                            if (value == 0)
                            {
                                channel.Body.NickSplitter.Visible = false;
                                channel.Body.NickList.Visible = false;
                            }
                            else if (value == 2)
                            {
                                channel.Body.NickSplitter.Dock = DockStyle.Left;
                                channel.Body.NickList.Dock = DockStyle.Left;
                                channel.Body.NickSplitter.Visible = true;
                                channel.Body.NickList.Visible = true;
                            }
                            else if (value == 1)
                            {
                                channel.Body.NickSplitter.Dock = DockStyle.Right;
                                channel.Body.NickList.Dock = DockStyle.Right;
                                channel.Body.NickSplitter.Visible = true;
                                channel.Body.NickList.Visible = true;
                            }
                        }
                    }
                }
                // Runs outside the change check, so any value is stored, including ones other than
                // 0, 1 or 2 that change no channel windows.
                nickList = value;
            }

            public int GetNickListWidth()
            {
                return nickListWidth;
            }

            public bool GetNickListColors()
            {
                return nickListColors;
            }
            public void SetNickListColors(bool value)
            {
                if (value != nickListColors)
                {
                    foreach (IrcConnection session in owner.Sessions)
                    {
                        foreach (ChannelWindow channel in session.Users)
                        {
                            // Owner drawing is turned on when colors are enabled, so the nick list
                            // items are painted by the control's own drawing code rather than by
                            // the default list box drawing.
                            channel.Body.NickList.DrawMode = value ? DrawMode.OwnerDrawFixed : DrawMode.Normal;
                        }
                    }
                    nickListColors = value;
                }
            }

            public bool GetChannelStats()
            {
                return channelStats;
            }
            public void SetChannelStats(bool value)
            {
                if (channelStats != value)
                {
                    // The field changes before the loop, so each channel's RefreshDisplay runs
                    // with the new setting already stored.
                    channelStats = value;
                    foreach (IrcConnection session in owner.Sessions)
                    {
                        foreach (ChannelWindow channel in session.Users)
                        {
                            channel.RefreshDisplay();
                        }
                    }
                }
            }

            public bool GetHideChannelKey()
            {
                return hideChannelKey;
            }
            public void SetHideChannelKey(bool value)
            {
                if (value != hideChannelKey)
                {
                    hideChannelKey = value;
                    foreach (IrcConnection session in owner.Sessions) foreach (ChannelWindow channel in session.Users)
                        {
                            // Only channels with a non-empty key are refreshed, since a channel
                            // without a key shows nothing to hide.
                            if (channel.Key != null && channel.Key != "") channel.RefreshDisplay();
                        }
                }
            }

            public int GetInputLines()
            {
                return inputLines;
            }
            public void SetInputLines(int value)
            {
                // Clamps to 1..10 lines: 0 becomes 1 and 25 becomes 10.
                int A = value < 1 ? 1 : value > 10 ? 10 : value;
                if (inputLines != A)
                {
                    inputLines = A;
                    foreach (IrcConnection session in owner.Sessions)
                    {
                        // Height is (font height + 1) times the line count plus 6. A font 13
                        // pixels high with 3 lines gives 14 * 3 + 6 = 48.
                        session.View.inputBox.Height = (session.View.inputBox.Font.Height + 1) * inputLines + 6;
                        foreach (ChannelWindow channel in session.Users)
                        {
                            channel.Body.InputBox.Height = (channel.Body.InputBox.Font.Height + 1) * inputLines + 6;
                        }
                        foreach (QueryWindow query in session.Queries)
                        {
                            query.view.InputBox.Height = (query.view.InputBox.Font.Height + 1) * inputLines + 6;
                        }
                    }
                    // DCC chats are not tied to a session, so they are resized in a separate loop
                    // over the owner's chat list.
                    foreach (ButtonItem chat in owner.DccChats)
                    {
                        chat.Window.InputBox.Height = (chat.Window.InputBox.Font.Height + 1) * inputLines + 6;
                    }
                }
            }

            public int GetRecallLines()
            {
                return recallLines;
            }
            public void SetRecallLines(int value)
            {
                // Clamps without a change check: values below 10 become 10 and values above
                // RetryDelayMs become RetryDelayMs.
                recallLines =
                    value < 10 ? 10 :
                    value > RetryDelayMs ? RetryDelayMs :
                    value;
            }

            public int GetBufferedLines()
            {
                return bufferedLines;
            }

            public bool GetAutoLog()
            {
                return autoLog;
            }

            /// <summary>The log to file folder.</summary>
            public string GetLogFolder()
            {
                return directoryLog;
            }
            public void SetLogFolder(string value)
            {
                if (value != null)
                {
                    // A path without a trailing separator gets one, so "C:\Chat" becomes
                    // "C:\Chat\" and later code can append file names directly.
                    if (!value.EndsWith(Path.DirectorySeparatorChar.ToString()) && !value.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
                    {
                        directoryLog = value + Path.DirectorySeparatorChar;
                        return;
                    }
                    directoryLog = value;
                    return;
                }
                // With null, the default is the "Logs" folder under the base folder, used only if
                // that directory already exists; otherwise the log folder becomes null.
                if (GetBaseFolder() != null)
                {
                    string logs = GetBaseFolder() + "Logs" + Path.DirectorySeparatorChar;
                    if (Directory.Exists(logs))
                    {
                        directoryLog = logs;
                        return;
                    }
                    directoryLog = null;
                    return;
                }
                directoryLog = null;
            }

            /// <summary>The maximum URL history.</summary>
            public int GetMaximumUrl()
            {
                return MaximumUrl;
            }
            public void SetMaximumUrl(int value)
            {
                // Zero removes the whole "URL" group and clears the URL window; a smaller positive
                // limit trims stored URLs down to the new count.
                if (value != MaximumUrl)
                {
                    MaximumUrl = value;
                    ConfigValue a = FindGroup("URL");
                    if (a != null)
                    {
                        if (MaximumUrl == 0)
                        {
                            // The group is taken out of Groups before Release is called on it.
                            Groups.Remove(a);
                            a.Release();
                            if (owner.urlWindow != null)
                            {
                                owner.urlWindow.ClearUrls();
                                owner.urlWindow.UpdateTitle();
                                owner.urlWindow.UpdateActivity();
                            }
                        }
                        else if (a.Items.Count > MaximumUrl)
                        {
                            // The oldest entries are at index 0 and go first. With 12 URLs and a
                            // limit of 10, items 0 and 1 are removed, each also taken out of the
                            // URL window before it leaves the list.
                            while (a.Items.Count > MaximumUrl)
                            {
                                if (owner.urlWindow != null)
                                    owner.urlWindow.RemoveUrl((string)a.Items[0]);
                                a.Items.RemoveAt(0);
                            }
                            if (owner.urlWindow != null)
                            {
                                owner.urlWindow.UpdateTitle();
                                owner.urlWindow.UpdateActivity();
                            }
                        }
                    }
                }
            }

            public bool GetTimeStamp()
            {
                return timeStamp;
            }

            public Color GetNickListPrefixColor()
            {
                return nickListPrefixColor;
            }
            public void SetNickListPrefixColor(Color value)
            {
                if (value != nickListPrefixColor)
                {
                    nickListPrefixColor = value;
                    // Each channel's nick list is repainted so the new prefix color shows at once;
                    // the same loop follows each of the nick list color setters below.
                    foreach (IrcConnection session in owner.Sessions) foreach (ChannelWindow channel in session.Users) channel.Body.NickList.Refresh();
                }
            }
            public Color GetNickListOwnColor()
            {
                return nickListOwnColor;
            }
            public void SetNickListOwnColor(Color value)
            {
                if (value != nickListOwnColor)
                {
                    nickListOwnColor = value;
                    foreach (IrcConnection session in owner.Sessions) foreach (ChannelWindow channel in session.Users) channel.Body.NickList.Refresh();
                }
            }
            public Color GetNickListNotifyColor()
            {
                return nickListNotifyColor;
            }
            public void SetNickListNotifyColor(Color value)
            {
                if (value != nickListNotifyColor)
                {
                    nickListNotifyColor = value;
                    foreach (IrcConnection session in owner.Sessions) foreach (ChannelWindow channel in session.Users) channel.Body.NickList.Refresh();
                }
            }
            /// <summary>The background color.</summary>
            public Color GetNickListIgnoreColor()
            {
                return nickListIgnoreColor;
            }
            public void SetNickListIgnoreColor(Color value)
            {
                if (value != nickListIgnoreColor)
                {
                    nickListIgnoreColor = value;
                    foreach (IrcConnection session in owner.Sessions) foreach (ChannelWindow channel in session.Users) channel.Body.NickList.Refresh();
                }
            }
            /// <summary>The transparency key of the form.</summary>
            public Color GetTransparencyColor()
            {
                return transparencyColor;
            }

            public int GetAlarmNewData()
            {
                return AlarmNewData;
            }

            public string GetInFolder()
            {
                return directoryReceive;
            }
            public void SetInFolder(string value)
            {
                if (value != null)
                {
                    if (!value.EndsWith(Path.DirectorySeparatorChar.ToString()) && !value.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
                    {
                        directoryReceive = value + Path.DirectorySeparatorChar;
                        return;
                    }
                    directoryReceive = value;
                    return;
                }
                // Same rules as SetLogFolder: an explicit path gets a trailing separator, and null
                // falls back to an existing "In" folder under the base folder, or to null.
                if (GetBaseFolder() != null)
                {
                    string folder = GetBaseFolder() + "In" + Path.DirectorySeparatorChar;
                    if (Directory.Exists(folder))
                    {
                        directoryReceive = folder;
                        return;
                    }
                    directoryReceive = null;
                    return;
                }
                directoryReceive = null;
            }

            public string GetOutFolder()
            {
                return directorySend;
            }
            public void SetOutFolder(string value)
            {
                if (value != null)
                {
                    if (!value.EndsWith(Path.DirectorySeparatorChar.ToString()) && !value.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
                    {
                        directorySend = value + Path.DirectorySeparatorChar;
                        return;
                    }
                    directorySend = value;
                    return;
                }
                // Null falls back to an existing "Out" folder under the base folder, or to null
                // when there is none.
                if (GetBaseFolder() != null)
                {
                    string folder = GetBaseFolder() + "Out" + Path.DirectorySeparatorChar;
                    if (Directory.Exists(folder))
                    {
                        directorySend = folder;
                        return;
                    }
                    directorySend = null;
                    return;
                }
                directorySend = null;
            }

            public bool GetDccServer()
            {
                return dccServer;
            }
            public void SetDccServer(bool value)
            {
                if (value != dccServer)
                {
                    dccServer = value;
                    // Turning the server on creates a listener only if none exists; the nickname
                    // and the chat and send flags are passed at creation.
                    if (dccServer && owner.DccServer == null)
                    {
                        owner.DccServer = new DccListener(owner, new MethodInvoker(owner.HandleDccEvent), nickname, dccServerChat, dccServerSend);
                    }
                    else if (!dccServer)
                    {
                        // Turning it off stops the listener and drops the reference, so a later
                        // switch back on creates a new one.
                        if (owner.DccServer != null)
                        {
                            owner.DccServer.Stop();
                            owner.DccServer = null;
                        }
                    }
                }
            }
            public int GetDccServerPort()
            {
                return dccServerPort;
            }
            public void SetDccServerPort(int value)
            {
                // Like SetIdentPort: non-positive ports are ignored, and a running listener is
                // stopped and recreated after the stored port changes.
                if (value != dccServerPort && value > 0)
                {
                    dccServerPort = value;
                    if (owner.DccServer != null)
                    {
                        owner.DccServer.Stop();
                        owner.DccServer = new DccListener(owner, new MethodInvoker(owner.HandleDccEvent), nickname, dccServerChat, dccServerSend);
                    }
                }
            }
            public bool GetDccServerChat()
            {
                return dccServerChat;
            }
            public bool GetDccServerSend()
            {
                return dccServerSend;
            }

            public string GetHostAddress()
            {
                return outsideIp;
            }
            public void SetHostAddress(string value)
            {
                if (value != null && value != "")
                {
                    try
                    {
                        IPAddress.Parse(value);
                    }
                    catch
                    {
                        return;
                    }
                    outsideIp = value;
                }
                else
                {
                    // Null and empty text both clear the address to null.
                    outsideIp = null;
                }
            }
            public bool GetFilesShowLocation()
            {
                return filesShowLocation;
            }
            public void SetFilesShowLocation(bool value)
            {
                if (value != filesShowLocation)
                {
                    filesShowLocation = value;
                    // The setting is pushed to the file list only when the DCC window exists;
                    // otherwise it is just stored for later.
                    if (owner.dccWindow != null)
                        owner.dccWindow.Panel.fileList.SetShowLocation(filesShowLocation);
                }
            }
            public bool GetFilesShowTree()
            {
                return filesShowTree;
            }
            public void SetFilesShowTree(bool value)
            {
                if (value != filesShowTree)
                {
                    filesShowTree = value;
                    if (owner.dccWindow != null)
                        owner.dccWindow.Panel.fileList.SetCanClose(filesShowTree);
                }
            }
            public bool GetFilesShowStatusBar()
            {
                return filesShowStatusBar;
            }
            public void SetFilesShowStatusBar(bool value)
            {
                if (value != filesShowStatusBar)
                {
                    filesShowStatusBar = value;
                    if (owner.dccWindow != null)
                        owner.dccWindow.Panel.fileList.SetShowStatusBar(filesShowStatusBar);
                }
            }
            public bool GetFilesTrueIcons()
            {
                return filesTrueIcons;
            }
            public void SetFilesTrueIcons(bool value)
            {
                if (value != filesTrueIcons)
                {
                    filesTrueIcons = value;
                    if (owner.dccWindow != null)
                    {
                        // The one flag drives both the file list state (Active or Inactive) and
                        // its auto-reconnect setting.
                        owner.dccWindow.Panel.fileList.SetState(filesTrueIcons ? FileListView.HubState.Active : FileListView.HubState.Inactive);
                        owner.dccWindow.Panel.fileList.SetAutoReconnect(filesTrueIcons);
                    }
                }
            }

            public bool GetBrowserShowFavorites()
            {
                return browserShowFavorites;
            }
            public void SetBrowserShowFavorites(bool value)
            {
                if (browserShowFavorites != value)
                {
                    browserShowFavorites = value;
                    // Each browser setter stores the value and forwards it to the browser in the
                    // log window, if that window exists.
                    if (owner.logWindow != null)
                        owner.logWindow.Panel.Browser.SetShowFavorites(value);
                }
            }
            public bool GetBrowserSortFavoritesByName()
            {
                return browserSortFavoritesByName;
            }
            public void SetBrowserSortFavoritesByName(bool value)
            {
                if (browserSortFavoritesByName != value)
                {
                    browserSortFavoritesByName = value;
                    if (owner.logWindow != null)
                        owner.logWindow.Panel.Browser.SetSortFavoritesByName(value);
                }
            }
            public bool GetBrowserShowStatusBar()
            {
                return browserShowStatusBar;
            }
            public void SetBrowserShowStatusBar(bool value)
            {
                if (browserShowStatusBar != value)
                {
                    browserShowStatusBar = value;
                    if (owner.logWindow != null)
                        owner.logWindow.Panel.Browser.SetShowStatusBar(value);
                }
            }

            public string GetBaseFolder()
            {
                return baseFolder;
            }
            public void SetBaseFolder(string value)
            {
                if (value != null)
                {
                    // A non-null folder gets a trailing separator; the folder setters rely on this
                    // when they append "Logs", "In" or "Out" to it. Null is stored as is.
                    if (!value.EndsWith(Path.DirectorySeparatorChar.ToString()) && !value.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
                    {
                        baseFolder = value + Path.DirectorySeparatorChar;
                        return;
                    }
                    baseFolder = value;
                    return;
                }
                baseFolder = value;
            }

            #region Methods

            /// <summary>
            /// Writes a boolean as "On" or "Off", the same words ParseOnOff reads back.
            /// </summary>
            public static string BoolToOnOff(bool value)
            {
                if (value)
                    return "On";
                else
                    return "Off";
            }
            public static bool ParseOnOff(bool current, string text)
            {
                // Matching ignores case. ParseOnOff(true, "toggle") gives false.
                if (string.Compare(text, "On", true) == 0) return true;
                if (string.Compare(text, "Off", true) == 0) return false;
                if (string.Compare(text, "Toggle", true) == 0) return !current;
                // Any other text, including null, keeps the current value instead of failing.
                return current;
            }
            /// <summary>Converts the specified font to a string representation.</summary>
            public static string FontToString(Font font)
            {
                // The result is the quoted family name, the size in points, the style letters and
                // the GDI character set, separated by spaces. Bold italic 9-point Arial with
                // charset 1 gives "\"Arial\" 9 BI 1".
                if (font == null)
                    return null;
                else
                    return
                        '"' + font.FontFamily.Name + "\" " +
                        font.SizeInPoints.ToString(NumberFormatInfo.InvariantInfo) + ' ' +
                        (font.Bold ? "B" : null) + (font.Italic ? "I" : null) +
                        (!font.Bold && !font.Italic ? "R" : null) + ' ' +
                        font.GdiCharSet.ToString();
            }
            public static string ColorToString(Color c)
            {
                // Color.Empty is written as the word "Empty". Any other color, including a fully
                // transparent black built from numbers, is written as its values.
                if (c == Color.Empty)
                    return "Empty";
                else
                    return
                        c.A + " " +
                        c.R + " " +
                        c.G + " " +
                        c.B;
            }

            #endregion
        }

        #endregion
    }
}
