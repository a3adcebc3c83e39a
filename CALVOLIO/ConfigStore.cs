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
            public void SetTabLayout(int A_0)
            {
                // The style index is stored in maxLines. An unchanged value skips all layout work,
                // and any value outside 0..5 falls through to the style for 0.
                if (maxLines != A_0)
                {
                    // The alignment, appearance and item-size changes are bracketed by
                    // SaveTabs/RestoreTabs with suspension on, so the tab strip is laid out
                    // once at the end rather than after each step.
                    owner.BottomDock.SaveTabs();
                    owner.BottomDock.SetSuspended(true);
                    switch (A_0)
                    {
                        default:
                        case 0:
                            owner.BottomDock.SetAlignment(TabAlignment.Top);
                            owner.BottomDock.SetAppearance(TabAppearance.Normal);
                            // Normal tabs use item size 5,4 and button styles use 5,3. The size is
                            // written only when it differs, to avoid a needless relayout.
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
                    maxLines = A_0;
                    owner.BottomDock.SetSuspended(false);
                    owner.BottomDock.RestoreTabs();
                    // The tree window is optional. When it exists, its nodes are expanded again
                    // after the dock has been laid out.
                    if (owner.treeWindow != null)
                        owner.treeWindow.View.ChannelTree.ExpandAll();
                    RefreshLayout();
                }
            }

            public DockStyle GetTabDock()
            {
                return dockStyle;
            }

            public int GetPanelWidth()
            {
                return panelWidth;
            }
            public void SetPanelWidth(int A_0)
            {
                // Also writes when the stored width matches but the dock's actual width has
                // drifted, so the stored value and the control are forced back into step.
                if (A_0 != panelWidth || A_0 != owner.BottomDock.Width)
                {
                    panelWidth = A_0;
                    owner.BottomDock.Width = A_0;
                }
            }

            public int GetBottomTabStyle()
            {
                return bottomTabStyleIndex;
            }
            public void SetBottomTabStyle(int A_0)
            {
                // Same scheme as SetTabLayout, applied to RightDock and tracked in
                // bottomTabStyleIndex. Indices outside 0..5 use the style for 0.
                if (bottomTabStyleIndex != A_0)
                {
                    owner.RightDock.SaveTabs();
                    owner.RightDock.SetSuspended(true);
                    switch (A_0)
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
                    bottomTabStyleIndex = A_0;
                    owner.RightDock.SetSuspended(false);
                    owner.RightDock.RestoreTabs();
                    RefreshLayout();
                }
            }

            public DockStyle GetBottomDock()
            {
                return alternateDock;
            }

            public int GetPanelHeight()
            {
                return horizontalPanelHeight;
            }
            public void SetPanelHeight(int A_0)
            {
                // Rewrites the height whenever the stored value or the dock's live height differs
                // from the request.
                if (A_0 != horizontalPanelHeight || A_0 != owner.RightDock.Height)
                {
                    horizontalPanelHeight = A_0;
                    owner.RightDock.Height = A_0;
                }
            }

            public bool GetShowHeader()
            {
                return connecting;
            }

            public bool GetShowFooter()
            {
                return connected;
            }

            public bool GetAllowResize()
            {
                return allowResize;
            }

            public bool GetSizable()
            {
                return panelBalloon;
            }
            public bool GetMaximizable()
            {
                return flashTaskbar;
            }
            public bool GetShowInTaskbar()
            {
                return hasFocus;
            }
            public bool GetControlBox()
            {
                return controlBox;
            }
            public bool GetAutoScroll()
            {
                return autoScroll;
            }
            public bool GetDraggable()
            {
                return draggable;
            }
            public bool GetLocked()
            {
                return locked2;
            }
            public bool GetVisibleFlag()
            {
                return showHidden;
            }
            public bool GetEnabledFlag()
            {
                return autoJoin;
            }
            public bool GetFocusable()
            {
                return closing;
            }

            /// <summary>The current window state.</summary>
            public FormWindowState GetWindowState()
            {
                return windowState;
            }
            public void SetWindowState(FormWindowState A_0)
            {
                // Does nothing when the control is not yet hosted on a form, and in that case the
                // field is left unchanged too.
                Form F = owner.FindForm();
                if (F != null && windowState != A_0)
                {
                    windowState = A_0;
                    F.WindowState = A_0;
                }
            }
            /// <summary>The window's default position propery.</summary>
            public string GetPosition()
            {
                return logFolder;
            }
            public void SetPosition(string A_0)
            {
                Form F = this.owner.FindForm();
                // The value is a string of the form "x,y", for example "120,80". It is stored
                // before parsing, so a malformed string is kept but the form does not move.
                if (F != null && this.logFolder != A_0)
                {
                    this.logFolder = A_0;
                    if (this.logFolder != null)
                    {
                        int i = this.logFolder.IndexOf(",");
                        if (i != -1)
                        {
                            int x;
                            // int.Parse uses the current culture. If either part fails to parse,
                            // the method returns without moving the window.
                            try { x = int.Parse(this.logFolder.Substring(0, i)); }
                            catch { return; }
                            int y;
                            try { y = int.Parse(this.logFolder.Substring(i + 1)); }
                            catch { return; }
                            Point L = F.Location;
                            if (L.X != x || L.Y != y)
                                F.Location = new Point(x, y);
                            // Manual start position is set even when the location was already
                            // correct, so a later Show keeps the given coordinates.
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
            public void SetSize(string A_0)
            {
                Form F = this.owner.FindForm();
                // Expects "width,height", for example "640,480". Text without a comma is stored
                // but has no effect on the form.
                if (F != null && this.size != A_0)
                {
                    this.size = A_0;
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
                            if (F.Size.Width != x || F.Size.Height != y)
                                F.Size = new Size(x, y);
                        }
                    }
                }
            }
            /// <summary>Returns true if the window is always on top.</summary>
            public bool GetTopMost()
            {
                return loaded;
            }
            public void SetTopMost(bool A_0)
            {
                Form F = this.owner.FindForm();
                // TopMost is tracked in the loaded field and is only applied when a form exists.
                if (F != null && loaded != A_0)
                {
                    loaded = A_0;
                    F.TopMost = A_0;
                }
            }
            /// <summary>The window's opacity.</summary>
            public int GetOpacityPercent()
            {
                return opacityPercent;
            }
            public void SetOpacityPercent(int A_0)
            {
                Form F = owner.FindForm();

                // Clamps the value into 0..100 before comparing, so -5 is stored as 0 and 150 as
                // 100. The comparison is against the form's live opacity, not the stored field, so
                // a form changed elsewhere is still brought back in line.
                int n = A_0 < 0 ? 0 : A_0 > 100 ? 100 : A_0;
                if (F != null && n != (int)(F.Opacity * 100))
                {
                    // Opacity is a fraction, so 40 percent becomes 0.4. The 100d divisor forces
                    // double division; an integer divide would turn every value below 100 into 0.
                    F.Opacity = (double)(n / 100d);
                    // Layering is switched off again only when the window is fully opaque and no
                    // transparency key is in use, since either feature still needs it.
                    if (n == 100 && !GetTransparencyEnabled())
                        F.AllowTransparency = false;
                    // The field is only updated when a form exists and the value differs, so
                    // without a form the requested percentage is not remembered.
                    opacityPercent = n;
                }
            }
            /// <summary>Returns true if the window is see through.</summary>
            public bool GetTransparencyEnabled()
            {
                return busy;
            }
            public void SetTransparencyEnabled(bool A_0)
            {
                Form F = owner.FindForm();
                if (F != null && A_0 != busy)
                {
                    if (A_0)
                    {
                        // The key colour comes from GetTransparencyColor, so that colour must be
                        // set before transparency is turned on.
                        F.TransparencyKey = GetTransparencyColor();
                    }
                    else
                    {
                        // Clearing the key alone leaves the window layered. AllowTransparency is
                        // dropped as well only when opacity is back at 100.
                        F.TransparencyKey = Color.Empty;
                        if (GetOpacityPercent() == 100)
                            F.AllowTransparency = false;
                    }
                    busy = A_0;
                }
            }

            public bool GetShadow()
            {
                return locked;
            }
            public bool GetRounded()
            {
                return pendingSave;
            }
            public bool GetGradient()
            {
                return gradient;
            }
            public bool GetFlat()
            {
                return flat;
            }
            public bool GetAnimated()
            {
                return animated;
            }
            public int GetMinimumWidth()
            {
                return identType;
            }

            public int GetRefreshInterval()
            {
                return identPort;
            }
            public void SetRefreshInterval(int A_0)
            {
                // Zero and negative values are ignored. A change restarts the ident listener only
                // if one is already running; otherwise the value is just stored for later.
                if (A_0 != identPort && A_0 > 0)
                {
                    identPort = A_0;
                    if (owner.IdentServer != null)
                    {
                        // The old server is stopped before the new one is created, presumably so
                        // the two do not run at once.
                        owner.IdentServer.Stop();
                        owner.IdentServer = new IdentServer2(owner, new MethodInvoker(owner.HandleIdentEvent), userName);
                    }
                }
            }
            public bool GetPinned()
            {
                return pinned;
            }

            /// <summary>The time stamp mode.</summary>
            public int GetViewMode()
            {
                return minWidth;
            }
            public void SetViewMode(int A_0)
            {
                // 0 hides the nick list, 1 docks it on the right and 2 on the left. Other values
                // leave the existing channel windows unchanged.
                if (A_0 != minWidth)
                {
                    foreach (IrcConnection session in owner.Sessions)
                    {
                        foreach (ChannelWindow channel in session.Users)
                        {
                            if (A_0 == 0)
                            {
                                channel.Body.NickSplitter.Visible = false;
                                channel.Body.NickList.Visible = false;
                            }
                            else if (A_0 == 2)
                            {
                                channel.Body.NickSplitter.Dock = DockStyle.Left;
                                channel.Body.NickList.Dock = DockStyle.Left;
                                channel.Body.NickSplitter.Visible = true;
                                channel.Body.NickList.Visible = true;
                            }
                            else if (A_0 == 1)
                            {
                                channel.Body.NickSplitter.Dock = DockStyle.Right;
                                channel.Body.NickList.Dock = DockStyle.Right;
                                channel.Body.NickSplitter.Visible = true;
                                channel.Body.NickList.Visible = true;
                            }
                        }
                    }
                }
                // The mode is assigned outside the change check, so it is stored even when no
                // window was updated.
                minWidth = A_0;
            }

            public int GetColumnCount()
            {
                return columnCount;
            }

            public bool GetOwnerDraw()
            {
                return hideOnMinimize;
            }
            public void SetOwnerDraw(bool A_0)
            {
                if (A_0 != hideOnMinimize)
                {
                    foreach (IrcConnection session in owner.Sessions)
                    {
                        foreach (ChannelWindow channel in session.Users)
                        {
                            // Applies only to channel windows that exist now.
                            channel.Body.NickList.DrawMode = A_0 ? DrawMode.OwnerDrawFixed : DrawMode.Normal;
                        }
                    }
                    hideOnMinimize = A_0;
                }
            }

            public bool GetHighlightEnabled()
            {
                return channelStats;
            }
            public void SetHighlightEnabled(bool A_0)
            {
                if (channelStats != A_0)
                {
                    channelStats = A_0;
                    foreach (IrcConnection session in owner.Sessions)
                    {
                        foreach (ChannelWindow channel in session.Users)
                        {
                            channel.RefreshDisplay();
                        }
                    }
                }
            }

            public bool GetShowItemText()
            {
                return hideChannelKey;
            }
            public void SetShowItemText(bool A_0)
            {
                if (A_0 != hideChannelKey)
                {
                    hideChannelKey = A_0;
                    foreach (IrcConnection session in owner.Sessions) foreach (ChannelWindow channel in session.Users)
                        {
                            // Only channels with a non-empty key are redrawn, since the others
                            // show no key to hide.
                            if (channel.Key != null && channel.Key != "") channel.RefreshDisplay();
                        }
                }
            }

            public int GetItemHeightFactor()
            {
                return dragX;
            }
            public void SetItemHeightFactor(int A_0)
            {
                // Clamps the factor to 1..10.
                int A = A_0 < 1 ? 1 : A_0 > 10 ? 10 : A_0;
                if (dragX != A)
                {
                    dragX = A;
                    foreach (IrcConnection session in owner.Sessions)
                    {
                        // The input box is sized to that many text lines plus padding. For
                        // example, a font height of 13 and a factor of 2 gives (13+1)*2+6 = 34
                        // pixels. Status, channel, query and DCC chat inputs all use the same
                        // formula.
                        session.View.inputBox.Height = (session.View.inputBox.Font.Height + 1) * dragX + 6;
                        foreach (ChannelWindow channel in session.Users)
                        {
                            channel.Body.InputBox.Height = (channel.Body.InputBox.Font.Height + 1) * dragX + 6;
                        }
                        foreach (QueryWindow query in session.Queries)
                        {
                            query.view.InputBox.Height = (query.view.InputBox.Font.Height + 1) * dragX + 6;
                        }
                    }
                    foreach (ButtonItem chat in owner.DccChats)
                    {
                        chat.Window.InputBox.Height = (chat.Window.InputBox.Font.Height + 1) * dragX + 6;
                    }
                }
            }

            public int GetMaxItems()
            {
                return dragY;
            }
            public void SetMaxItems(int A_0)
            {
                // Clamps the value to at least 10 and at most RetryDelayMs.
                dragY =
                    A_0 < 10 ? 10 :
                    A_0 > RetryDelayMs ? RetryDelayMs :
                    A_0;
            }

            public int GetSortOrder()
            {
                return bufferedLines;
            }

            public bool GetRecursive()
            {
                return autoLog;
            }

            /// <summary>The log to file folder.</summary>
            public string GetLogFolder()
            {
                return directoryLog;
            }
            public void SetLogFolder(string A_0)
            {
                // A non-null path is stored with a trailing separator, for example "C:\\Logs"
                // becomes "C:\\Logs\\". A path already ending in either separator is kept as is.
                if (A_0 != null)
                {
                    if (!A_0.EndsWith(Path.DirectorySeparatorChar.ToString()) && !A_0.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
                    {
                        directoryLog = A_0 + Path.DirectorySeparatorChar;
                        return;
                    }
                    directoryLog = A_0;
                    return;
                }
                // A null value falls back to a "Logs" folder under the base folder, but only if
                // that folder already exists; it is never created here. Otherwise the folder is
                // null.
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
            public int GetHistoryCount()
            {
                return MaximumUrl;
            }
            public void SetHistoryCount(int A_0)
            {
                if (A_0 != MaximumUrl)
                {
                    MaximumUrl = A_0;
                    // Trims the "URL" group to the new limit. When the limit is raised, nothing
                    // else happens.
                    ConfigValue a = FindGroup("URL");
                    if (a != null)
                    {
                        if (MaximumUrl == 0)
                        {
                            // A limit of 0 removes and releases the whole group, and the URL
                            // window is emptied.
                            Channels.Remove(a);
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
                            // The oldest entries sit at index 0. They are removed first and
                            // mirrored in the URL window so the window and the list stay
                            // consistent.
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

            public bool GetUseColors()
            {
                return splitterMoved;
            }

            public Color GetHeaderColor()
            {
                return headerColor;
            }
            public void SetHeaderColor(Color A_0)
            {
                if (A_0 != headerColor)
                {
                    headerColor = A_0;
                    // Only existing nick lists are repainted.
                    foreach (IrcConnection session in owner.Sessions) foreach (ChannelWindow channel in session.Users) channel.Body.NickList.Refresh();
                }
            }
            public Color GetBorderColor()
            {
                return borderColor2;
            }
            public void SetBorderColor(Color A_0)
            {
                if (A_0 != borderColor2)
                {
                    borderColor2 = A_0;
                    foreach (IrcConnection session in owner.Sessions) foreach (ChannelWindow channel in session.Users) channel.Body.NickList.Refresh();
                }
            }
            public Color GetTextColor()
            {
                return noticeColor;
            }
            public void SetTextColor(Color A_0)
            {
                if (A_0 != noticeColor)
                {
                    noticeColor = A_0;
                    foreach (IrcConnection session in owner.Sessions) foreach (ChannelWindow channel in session.Users) channel.Body.NickList.Refresh();
                }
            }
            /// <summary>The background color.</summary>
            public Color GetBackColor()
            {
                return backColor;
            }
            public void SetBackColor(Color A_0)
            {
                if (A_0 != backColor)
                {
                    backColor = A_0;
                    foreach (IrcConnection session in owner.Sessions) foreach (ChannelWindow channel in session.Users) channel.Body.NickList.Refresh();
                }
            }
            /// <summary>The transparency key of the form.</summary>
            public Color GetTransparencyColor()
            {
                return borderColor;
            }

            public int GetPageCount()
            {
                return AlarmNewData;
            }

            public string GetInFolder()
            {
                return cachedHost;
            }
            public void SetInFolder(string A_0)
            {
                // Uses the same rules as SetLogFolder, with an "In" folder under the base folder
                // as the fallback.
                if (A_0 != null)
                {
                    if (!A_0.EndsWith(Path.DirectorySeparatorChar.ToString()) && !A_0.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
                    {
                        cachedHost = A_0 + Path.DirectorySeparatorChar;
                        return;
                    }
                    cachedHost = A_0;
                    return;
                }
                if (GetBaseFolder() != null)
                {
                    string folder = GetBaseFolder() + "In" + Path.DirectorySeparatorChar;
                    if (Directory.Exists(folder))
                    {
                        cachedHost = folder;
                        return;
                    }
                    cachedHost = null;
                    return;
                }
                cachedHost = null;
            }

            public string GetOutFolder()
            {
                return cachedPath;
            }
            public void SetOutFolder(string A_0)
            {
                // Uses the same rules as SetLogFolder, with an "Out" folder under the base folder
                // as the fallback.
                if (A_0 != null)
                {
                    if (!A_0.EndsWith(Path.DirectorySeparatorChar.ToString()) && !A_0.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
                    {
                        cachedPath = A_0 + Path.DirectorySeparatorChar;
                        return;
                    }
                    cachedPath = A_0;
                    return;
                }
                if (GetBaseFolder() != null)
                {
                    string folder = GetBaseFolder() + "Out" + Path.DirectorySeparatorChar;
                    if (Directory.Exists(folder))
                    {
                        cachedPath = folder;
                        return;
                    }
                    cachedPath = null;
                    return;
                }
                cachedPath = null;
            }

            public bool GetConnected()
            {
                return connected2;
            }
            public void SetConnected(bool A_0)
            {
                if (A_0 != connected2)
                {
                    connected2 = A_0;
                    // Turning the option on starts a DCC listener only if none exists. Turning it
                    // off stops the listener and clears it.
                    if (connected2 && owner.DccServer == null)
                    {
                        owner.DccServer = new DccListener(owner, new MethodInvoker(owner.HandleDccEvent), label, dccServerChat, compressed);
                    }
                    else if (!connected2)
                    {
                        if (owner.DccServer != null)
                        {
                            owner.DccServer.Stop();
                            owner.DccServer = null;
                        }
                    }
                }
            }
            public int GetRetryLimit()
            {
                return dccServerPort;
            }
            public void SetRetryLimit(int A_0)
            {
                // Zero and negative values are ignored. A running DCC listener is restarted so the
                // new value takes effect; a stopped one stays stopped.
                if (A_0 != dccServerPort && A_0 > 0)
                {
                    dccServerPort = A_0;
                    if (owner.DccServer != null)
                    {
                        owner.DccServer.Stop();
                        owner.DccServer = new DccListener(owner, new MethodInvoker(owner.HandleDccEvent), label, dccServerChat, compressed);
                    }
                }
            }
            public bool GetSecureMode()
            {
                return dccServerChat;
            }
            public bool GetCompressed()
            {
                return compressed;
            }

            public string GetHostAddress()
            {
                return defaultUser;
            }
            public void SetHostAddress(string A_0)
            {
                // Null or empty text clears the value. Text that IPAddress.Parse rejects is
                // ignored, and the previous value is kept.
                if (A_0 != null && A_0 != "")
                {
                    try
                    {
                        IPAddress.Parse(A_0);
                    }
                    catch
                    {
                        return;
                    }
                    defaultUser = A_0;
                }
                else
                {
                    defaultUser = null;
                }
            }
            public bool GetLoggingEnabled()
            {
                return filesShowLocation;
            }
            public void SetLoggingEnabled(bool A_0)
            {
                if (A_0 != filesShowLocation)
                {
                    filesShowLocation = A_0;
                    if (owner.dccWindow != null)
                        owner.dccWindow.Panel.fileList.SetShowLocation(filesShowLocation);
                }
            }
            public bool GetDebugMode()
            {
                return canClose;
            }
            public void SetDebugMode(bool A_0)
            {
                if (A_0 != canClose)
                {
                    canClose = A_0;
                    if (owner.dccWindow != null)
                        owner.dccWindow.Panel.fileList.SetCanClose(canClose);
                }
            }
            public bool GetVerbose()
            {
                return filesShowStatusBar;
            }
            public void SetVerbose(bool A_0)
            {
                if (A_0 != filesShowStatusBar)
                {
                    filesShowStatusBar = A_0;
                    if (owner.dccWindow != null)
                        owner.dccWindow.Panel.fileList.SetShowStatusBar(filesShowStatusBar);
                }
            }
            public bool GetAutoReconnect()
            {
                return autoReconnect;
            }
            public void SetAutoReconnect(bool A_0)
            {
                if (A_0 != autoReconnect)
                {
                    autoReconnect = A_0;
                    if (owner.dccWindow != null)
                    {
                        // The hub state and the auto-reconnect flag are both pushed to an open
                        // file list.
                        owner.dccWindow.Panel.fileList.SetState(autoReconnect ? FileListView.HubState.Active : FileListView.HubState.Inactive);
                        owner.dccWindow.Panel.fileList.SetAutoReconnect(autoReconnect);
                    }
                }
            }

            public bool GetNotifyOnStart()
            {
                return browserShowFavorites;
            }
            public void SetNotifyOnStart(bool A_0)
            {
                if (browserShowFavorites != A_0)
                {
                    browserShowFavorites = A_0;
                    if (owner.logWindow != null)
                        owner.logWindow.Panel.Browser.SetShowFavorites(A_0);
                }
            }
            public bool GetNotifyOnError()
            {
                return browserSortFavoritesByName;
            }
            public void SetNotifyOnError(bool A_0)
            {
                if (browserSortFavoritesByName != A_0)
                {
                    browserSortFavoritesByName = A_0;
                    if (owner.logWindow != null)
                        owner.logWindow.Panel.Browser.SetSortFavoritesByName(A_0);
                }
            }
            public bool GetNotifyOnMessage()
            {
                return browserShowStatusBar;
            }
            public void SetNotifyOnMessage(bool A_0)
            {
                if (browserShowStatusBar != A_0)
                {
                    browserShowStatusBar = A_0;
                    if (owner.logWindow != null)
                        owner.logWindow.Panel.Browser.SetShowStatusBar(A_0);
                }
            }

            public string GetBaseFolder()
            {
                return baseFolder;
            }
            public void SetBaseFolder(string A_0)
            {
                // Adds a trailing separator so that callers can append a subfolder name directly.
                // A null value is stored as null.
                if (A_0 != null)
                {
                    if (!A_0.EndsWith(Path.DirectorySeparatorChar.ToString()) && !A_0.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
                    {
                        baseFolder = A_0 + Path.DirectorySeparatorChar;
                        return;
                    }
                    baseFolder = A_0;
                    return;
                }
                baseFolder = A_0;
            }

            #region Methods

            public static string BoolToOnOff(bool A_0)
            {
                if (A_0)
                    return "On";
                else
                    return "Off";
            }
            /// <summary>
            /// Matching is case-insensitive. "Toggle" inverts the current value, and any other
            /// text, including null, returns the current value unchanged.
            /// </summary>
            public static bool ParseOnOff(bool A_0, string A_1)
            {
                if (string.Compare(A_1, "On", true) == 0) return true;
                if (string.Compare(A_1, "Off", true) == 0) return false;
                if (string.Compare(A_1, "Toggle", true) == 0) return !A_0;
                return A_0;
            }
            /// <summary>Converts the specified font to a string representation.</summary>
            public static string FontToString(Font A_0)
            {
                // Produces a quoted family name, the size in invariant-culture points, style
                // letters and the GDI charset. For example, 9.5 pt bold Arial gives "\"Arial\" 9.5
                // B 1". "R" marks a regular font, and bold italic gives "BI".
                if (A_0 == null)
                    return null;
                else
                    return
                        '"' + A_0.FontFamily.Name + "\" " +
                        A_0.SizeInPoints.ToString(NumberFormatInfo.InvariantInfo) + ' ' +
                        (A_0.Bold ? "B" : null) + (A_0.Italic ? "I" : null) +
                        (!A_0.Bold && !A_0.Italic ? "R" : null) + ' ' +
                        A_0.GdiCharSet.ToString();
            }
            public static string ColorToString(Color c)
            {
                // Color.Empty is written as "Empty". Any other colour is written as alpha, red,
                // green and blue separated by spaces, for example "255 0 128 255".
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
