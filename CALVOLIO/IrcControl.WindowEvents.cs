/*
 * Runs the IRC control's background work from a periodic idle-timer handler. Each tick it sets
 * window and tray icons from a flash state, and sends keep-alive, nick-retry, ping, timed and
 * reconnect traffic for each connection. It also expires pending requests, sweeps the notify list
 * every 30 seconds, prunes DCC transfers and switches auto-away from mouse and keyboard idleness.
 * Other handlers react to form and dock events: exit confirmation with an optional config save,
 * window-state memory, splitter visibility and panel tab styles. The tray menu is rebuilt as a
 * "Tray" MenuSection from live windows and sessions, and ColorPalette maps event names to default
 * and current colors by shared index.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Text;

namespace CALVOLIO {
	public partial class IrcControl : UserControl
	{
		#region Events
		/// <summary>
		/// Work is split into independent blocks that each compare DateTime.Now against a stored
		/// timestamp, so a block does something only once its own interval has passed since it last
		/// acted.
		/// </summary>
		void OnIdleTimer(object sender, EventArgs e)
		{
			// n selects the icon set: 0 gives default, 1 or 2 gives connecting, 3 gives away, and
			// any other value leaves the current icon unchanged.
			int n = DockableTabControl.ComputeFlashState();
			// The form icon is touched only while Config.IsVisible is false; the inequality checks
			// avoid reassigning the same icon on every tick.
			if(!Config.IsVisible)
			{
				Form theForm = FindForm();
				if(theForm != null)
				{
					if(n==0 && theForm.Icon != mainIconDefault) theForm.Icon = mainIconDefault;
					else if((n==1 || n==2) && theForm.Icon != mainIconConnecting) theForm.Icon = mainIconConnecting;
					else if(n==3 && theForm.Icon != mainIconAway) theForm.Icon = mainIconAway;
				}
			}
			if(Config.GetTrayIcon())
			{
				if(n==0 && TrayIcon.Icon != trayIconDefault) TrayIcon.Icon = trayIconDefault;
				else if((n==1 || n==2) && TrayIcon.Icon != trayIconConnecting) TrayIcon.Icon = trayIconConnecting;
				else if(n==3 && TrayIcon.Icon != trayIconAway) TrayIcon.Icon = trayIconAway;
			}
			if(StatusBarHelperInstance != null)
			{
				StatusBarHelperInstance.UpdatePanelText();
			}
			foreach(IrcConnection connection in Sessions)
			{
				foreach(ChannelWindow channel in connection.Users)
				{
					// A user list the pointer is hovering over gets its idle callback once per
					// tick.
					if(channel.View.hovering)
					{
						channel.View.OnLstUserIdled(channel.View.UserList, null);
					}
				}
				// lastKeepAlive is one field shared by all connections, so once the first
				// connection in a tick resets it, later connections see under 60 seconds and write
				// nothing that tick.
				if(Config.IsVisible && !Config.IsLoaded)
				{
					TimeSpan t = DateTime.Now - lastKeepAlive;
					if(t.TotalSeconds>60)
					{
						lastKeepAlive = DateTime.Now;
						connection.WriteLine(21, KeepAliveText + '\n');
					}
				}
				// While a nick retry is pending, connected and a nickname is configured, NICK is
				// resent at most once every 10 seconds.
				if(connection.NickRetryPending && Config.GetNickname()!=null && connection.IsConnected())
				{
					TimeSpan t = DateTime.Now - connection.LastNickAttempt;
					if(t.TotalSeconds>10)
					{
						connection.LastNickAttempt = DateTime.Now;
						connection.SendMessage("NICK "+Config.GetNickname());
					}
				}
				// A command fires once more than Interval seconds have passed since LastRun. With
				// Limited set and RemainingRuns 3, the first two runs drop it to 2 and 1, and the
				// third run queues it for removal but still sends, giving three runs.
				if(connection.TimedCommands.Count>0)
				{
					// Finished commands are collected here and removed after the loop, so the
					// collection being enumerated is not changed mid-iteration.
					ArrayList killqueue = null;
					ClientContext context = new ClientContext(connection);
					foreach(TimedCommand tc in connection.TimedCommands)
					{
						TimeSpan t = DateTime.Now - tc.LastRun;
						if(t.TotalSeconds>tc.Interval)
						{
							tc.LastRun = DateTime.Now;
							if(tc.Limited!=0)
							{
								if(tc.RemainingRuns>1) tc.RemainingRuns--;
								else
								{
									if(killqueue==null) killqueue = new ArrayList();
									killqueue.Add(tc);
								}
							}
							SendMessage(null,context,tc.Command);
						}
					}
					if(killqueue!=null)
					{
						foreach(TimedCommand tc in killqueue)
						{
							connection.TimedCommands.Remove(tc);
						}
						killqueue.Clear();
					}
				}
				// PING is sent only while connected and after more than 60 seconds since
				// connection.LastActivity.
				if(Config.PingServer && connection.IsConnected())
				{
					TimeSpan t = DateTime.Now - connection.LastActivity;
					if(t.TotalSeconds>60)
					{
						connection.SendMessage("PING "+connection.Session.RemoteHost);
					}
				}
				// Each reconnect attempt waits ConnectionRetryTimeout seconds after the last one,
				// reuses the stored server, port and password, and uses up one of ResendCount. It
				// is skipped while DisplayName is null.
				if(connection.ResendCount>0)
				{
					TimeSpan t = DateTime.Now - connection.LastResend;
					if(t.TotalSeconds>Config.ConnectionRetryTimeout && connection.DisplayName != null)
					{
						connection.LastResend = DateTime.Now;
						connection.Requeue(connection.ServerOption,connection.DisplayName,connection.ServerPort,connection.ServerPassword);
						connection.ResendCount--;
					}
				}
			}
			if(pendingRequests.Count>0)
			{
				ArrayList killqueue = null;
				foreach(PendingRequest request in pendingRequests)
				{
					// An ExpiresAt of DateTime.MinValue means the request never expires; any other
					// value drops the request once the time has passed.
					if(request.ExpiresAt != DateTime.MinValue && DateTime.Now > request.ExpiresAt)
					{
						if(killqueue==null) killqueue = new ArrayList();
						killqueue.Add(request);
					}
				}
				if(killqueue!=null)
				{
					foreach(PendingRequest request in killqueue)
					{
						pendingRequests.Remove(request);
					}
					killqueue.Clear();
				}
			}
			// Notify sweep, every 30 seconds: matching entries still marked inactive are reported
			// offline and removed. Then every matching entry is set inactive and CheckNotifyList
			// runs again, so an entry whose IsActive stays false until the next sweep is the one
			// dropped.
			if(nickLists.Count>0)
			{
				TimeSpan t = DateTime.Now - lastNickCheck;
				if(t.TotalSeconds>30)
				{
					ArrayList killqueue = null;
					foreach(IrcConnection connection in Sessions)
					{
						if(connection.IsConnected())
						{
							int theCount = 0;
							StringBuilder sb = new StringBuilder();
							foreach(ChannelInfo info in nickLists)
							{
								foreach(ChannelInfo.NickEntry entry in info.Entries)
								{
									if(string.Compare(connection.Session.RemoteHost,entry.Nick,true)==0 && !entry.IsActive)
									{
										// The Contains check keeps an entry already queued from
										// being listed and counted twice.
										if(killqueue==null || !killqueue.Contains(entry))
										{
											if(theCount>0) sb.Append(' ');
											sb.Append(entry.Note);
											theCount++;
											if(killqueue==null) killqueue = new ArrayList();
											killqueue.Add(entry);
										}
									}
								}
							}
							// Notes are joined by spaces. Two notes "a" and "b" print "*** [ a b ]
							// are no longer online", while a single note uses the "is no longer
							// online" form.
							if(theCount>1) connection.PrintLine(Config.RedirectToActiveNotify, 12, "*** [ {0} ] are no longer online\n", sb.ToString());
							else if(theCount==1) connection.PrintLine(Config.RedirectToActiveNotify, 12, "*** {0} is no longer online\n", sb.ToString());
						}
					}
					bool bSwap = false;
					if(killqueue!=null)
					{
						foreach(ChannelInfo.NickEntry entry in killqueue)
						{
							// When a group loses its last entry, its node gets image index 18 and
							// is reinserted through InsertGroup. It can also pin the notify dock
							// and play the offline sound, depending on the AlarmNotifyOffline
							// flags.
							entry.Group.Entries.Remove(entry);
							entry.Release();
							if(entry.Group.Entries.Count==0)
							{
								bSwap=true;
								if(entry.Group.Node!=null)
								{
									entry.Group.Node.ImageIndex = entry.Group.Node.SelectedImageIndex = 18;
									if(notifyWindow!=null)
									{
										entry.Group.Node.Remove();
										notifyWindow.InsertGroup(entry.Group,entry.Group.Node);
										if(ConfigStore.AlarmKind.HasSideFlag(Config.AlarmNotifyOffline)) notifyWindow.Host.HostDock.SetIsPinned(true);
									}
								}
								if(ConfigStore.AlarmKind.HasStyle(Config.AlarmNotifyOffline)) PlaySoundForEvent(ConfigStore.AlarmKind.GetStyle(Config.AlarmNotifyOffline));
							}
						}
						killqueue.Clear();
					}
					// bSwap makes the notify window refresh its title and state once, after all
					// removals, rather than once per entry.
					if(bSwap && notifyWindow!=null)
					{
						notifyWindow.UpdateTitle();
						notifyWindow.RefreshState();
					}
					foreach(IrcConnection connection in Sessions)
					{
						if(connection.IsConnected())
						{
							// The reset and recheck are skipped for a connection whose channel
							// list is still being retrieved.
							if(connection.ListWindow == null || !connection.ListWindow.isRetrieving)
							{
								foreach(ChannelInfo info in nickLists)
								{
									foreach(ChannelInfo.NickEntry entry in info.Entries)
									{
										if(string.Compare(connection.Session.RemoteHost,entry.Nick,true)==0)
										{
											entry.IsActive=false;
										}
									}
								}
								connection.CheckNotifyList();
							}
						}
					}
					// The timestamp is taken after the sweep, so the next one starts 30 seconds
					// after this one ends.
					lastNickCheck = DateTime.Now;
				}
			}
			else
			{
				// With an empty notify list the timestamp keeps moving, so the first sweep after
				// entries appear waits a full 30 seconds.
				lastNickCheck = DateTime.Now;
			}
			if(DccTransfers.Count>0)
			{
				ArrayList killqueue = null;
				foreach(DccTransfer transfer in DccTransfers)
				{
					// Transfers flagged NeedsRefresh redraw their list item on each tick.
					if(transfer.NeedsRefresh) transfer.UpdateListItem();
					// A phase 2 transfer is aborted if it has not ticked for more than
					// Config.TransfersTimeout seconds.
					if(transfer.Phase==2)
					{
						TimeSpan t = DateTime.Now - transfer.LastTick;
						if(t.TotalSeconds>Config.TransfersTimeout)
						{
							transfer.Abort();
						}
					}
					if(transfer.Phase==3)
					{
						// && binds tighter than ||. A finished transfer is cleared when it
						// succeeded and TransfersClearCompleted is set, or failed and TransfersClearIncomplete is set.
						if(transfer.ErrorCode==0 && Config.TransfersClearCompleted || transfer.ErrorCode != 0 && Config.TransfersClearIncomplete)
						{
							if(killqueue==null) killqueue = new ArrayList();
							killqueue.Add(transfer);
						}
					}
				}
				if(killqueue != null)
				{
					foreach(DccTransfer transfer in killqueue)
					{
						// Each transfer is removed from the list before Close is called on it.
						DccTransfers.Remove(transfer);
						transfer.Close();
					}
					killqueue.Clear();
				}
				// The transfer summary is refreshed on every tick that has any transfers, even if
				// none were removed.
				if(transferWindow!=null) transferWindow.UpdateSummary();
			}
			// The user counts as idle only when mouseMovedRecently is false, the pointer has not
			// moved since the last tick, and no mouse button or modifier key is down.
			if(!mouseMovedRecently && Control.MousePosition.Equals(lastMousePosition) && Control.MouseButtons==MouseButtons.None && Control.ModifierKeys==Keys.None)
			{
				if(Config.AutoAway)
				{
					TimeSpan t = DateTime.Now - lastActivityTime;
					// After AutoAwayTimeout seconds without activity, every connected session not
					// yet away is marked away and sent AWAY with a reason, and the toolbar button
					// is shown pushed.
					if(t.TotalSeconds>Config.AutoAwayTimeout)
					{
						foreach(IrcConnection connection in Sessions)
						{
							if(!connection.IsAway && connection.IsConnected())
							{
								connection.IsAway = true;
								connection.SendMessage("AWAY :Auto-Away after {0} seconds of inactivity.",Config.AutoAwayTimeout);
							}
						}
						if(ToolBarHelperInstance!=null) ToolBarHelperInstance.AwayButton.Pushed = true;
					}
				}
			}
			else
			{
				// On activity, away is cleared only if the idle gap just ended was over the
				// timeout. With a 300-second timeout, moving after 400 seconds sends a bare AWAY,
				// while moving after 100 seconds leaves a manual away in place.
				if(Config.AutoAway)
				{
					TimeSpan t = DateTime.Now - lastActivityTime;
					if(t.TotalSeconds > Config.AutoAwayTimeout)
					{
						foreach(IrcConnection connection in Sessions)
						{
							if(connection.IsAway && connection.IsConnected())
							{
								connection.IsAway = false;
								connection.SendMessage("AWAY");
							}
						}
						if(ToolBarHelperInstance!=null)
						{
							ToolBarHelperInstance.AwayButton.Pushed = false;
						}
					}
				}
				// Recording the position and time here resets the idle clock that both branches
				// measure from.
				lastMousePosition = Control.MousePosition;
				lastActivityTime = DateTime.Now;
				mouseMovedRecently = false;
			}
		}
		/// <summary>
		/// Docks are checked bottom, then right, then left. The first visible dock whose selected
		/// page holds the focus has that page raise Deactivated; if none holds focus, nothing is
		/// raised.
		/// </summary>
		void FocusActivePanel(object sender, EventArgs e)
		{
			TabPageHost thePage = null;
			if(BottomDock.Visible)
			{
				thePage = BottomDock.GetSelectedPage();
				if(thePage!=null && !thePage.ContainsFocus) thePage = null;
			}
			if(thePage == null && RightDock.Visible)
			{
				thePage = RightDock.GetSelectedPage();
				if(thePage!=null && !thePage.ContainsFocus) thePage = null;
			}
			if(thePage == null && LeftDock.Visible)
			{
				thePage = LeftDock.GetSelectedPage();
				if(thePage!=null && !thePage.ContainsFocus) thePage = null;
			}
			if(thePage != null) thePage.RaiseDeactivated();
		}
		void HideMinimizedForm(object sender, EventArgs e)
		{
			Form form = (Form)sender;
			// A form minimized while ShowInTaskbar is off is hidden completely, so it is reachable
			// only from the tray.
			if(form != null && form.WindowState == FormWindowState.Minimized && !form.ShowInTaskbar) //minimized to tray...
			{
				form.Visible = false;
			}
		}
		void ConfirmExit(object sender, CancelEventArgs e)
		{
			// The exit confirmation appears only when ConfirmExit is set and at least one connection,
			// chat or active transfer exists.
			if(Config.ConfirmExit)
			{
				// Only registered connections, connected chats and phase 2 transfers are counted.
				int theCount = 0;
				int theChatCount = 0;
				int theTransfers = 0;
				foreach(IrcConnection c in Sessions)
				{
					if(c.IsRegistered()) theCount++;
				}
				foreach(ButtonItem chat in DccChats)
				{
					if(chat.State==ButtonItem.ChatStates.Connected) theChatCount++;
				}
				foreach(DccTransfer transfer in DccTransfers)
				{
					if(transfer.Phase==2) theTransfers++;
				}
				// sb stays null until something is counted, and a newline goes only between parts.
				// Two servers and one transfer give "You are connected to 2 server(s).\nYou have 1
				// transfer(s) active.\n\nConfirm Exit:".
				StringBuilder sb = null;
				if(theCount>0)
				{
					if(sb==null) sb = new StringBuilder();
					else sb.Append('\n');
					sb.AppendFormat("You are connected to {0} server(s).", theCount);
				}
				if(theChatCount > 0)
				{
					if(sb==null) sb = new StringBuilder();
					else sb.Append('\n');
					sb.AppendFormat("You have {0} chat(s) connected.", theChatCount);
				}
				if(theTransfers > 0)
				{
					if(sb==null) sb = new StringBuilder();
					else sb.Append('\n');
					sb.AppendFormat("You have {0} transfer(s) active.", theTransfers);
				}
				if(sb != null)
				{
					sb.Append("\n\nConfirm Exit:");
					// Button2, Cancel, is the default, so pressing Enter keeps the program open.
					if(MessageBox.Show(sb.ToString(),"Exit", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2)==DialogResult.Cancel)
					{
						e.Cancel=true;
					}
				}
			}
			// SaveOnExit: the settings are written when the window really closes.
			if(!e.Cancel && Config.SaveOnExit)
				Config.WriteConfig(NamesText);
		}
		/// <summary>
		/// Minimized states are ignored, so lastWindowState and Tag keep the last normal or
		/// maximized state. Tag is written only when it is null or already holds a FormWindowState,
		/// so other uses of Tag are not overwritten.
		/// </summary>
		void RememberWindowState(object sender, EventArgs e)
		{
			Form theform = (Form)sender;
			if(theform.WindowState != FormWindowState.Minimized && lastWindowState != theform.WindowState)
			{
				lastWindowState = theform.WindowState;
				if(theform.Tag==null || theform.Tag is FormWindowState)
					theform.Tag=theform.WindowState;
			}
		}
		void OnMainMenuClick(object sender, EventArgs e)
		{
			// Ampersand accelerators are stripped from the menu text, so "&File" builds the menu
			// named "MainFile".
			string name = "Main" + ((MenuItem)sender).Text.Replace("&","");
			BuildMenuItem((MenuItem)sender,name);
		}
		void SyncPanelVisibility(object sender, EventArgs e)
		{
			// Each splitter is shown or hidden together with the dock it belongs to.
			if(sender.Equals(BottomDock))
			{
				Splitter.Visible = BottomDock.Visible;
			}
			else if(sender.Equals(RightDock))
			{
				rightSplitter.Visible = RightDock.Visible;
			}
		}

		/// <summary>
		/// The new docking is stored in Config. When the right dock moves to the top or bottom and
		/// the two tab styles sit in the opposite arrangement, both styles are swapped together.
		/// </summary>
		void OnPanelDockChanged(object sender, EventArgs e)
		{
			if(sender.Equals(BottomDock))
			{
				Config.SetVerticalPanelDocking(BottomDock.Dock);
			}
			else if(sender.Equals(RightDock))
			{
				Config.SetHorizontalPanelDocking(RightDock.Dock);
				if(RightDock.Dock==DockStyle.Top)
				{
					if(Config.GetHorizontalPanelStyle()==ConfigStore.PanelDocking.BottomTab && Config.GetStyle()==ConfigStore.PanelDocking.TopTab)
					{
						Config.SetHorizontalPanelStyle(ConfigStore.PanelDocking.TopTab);
						Config.SetStyle(ConfigStore.PanelDocking.BottomTab);
					}
				}
				else if(RightDock.Dock==DockStyle.Bottom)
				{
					if(Config.GetHorizontalPanelStyle()==ConfigStore.PanelDocking.TopTab && Config.GetStyle()==ConfigStore.PanelDocking.BottomTab)
					{
						Config.SetHorizontalPanelStyle(ConfigStore.PanelDocking.BottomTab);
						Config.SetStyle(ConfigStore.PanelDocking.TopTab);
					}
				}
			}
		}
		#endregion

		#region Context Menus
		/// <summary>
		/// Nothing is rebuilt while trayMenuState is set. Otherwise any previous "Tray" section is
		/// cleared and removed, and the loop breaks right after Remove so enumeration does not
		/// continue over the changed list.
		/// </summary>
		void RebuildTrayMenu(object sender, EventArgs e)
		{
			if(trayMenuState != null) return;
			foreach(MenuSection section in MenuServers)
			{
				if(string.Compare(section.SectionName,"Tray",true)==0)
				{
					section.Clear();
					MenuServers.Remove(section);
					break;
				}
			}
			MenuSection menu = new MenuSection(this, new MenuSection.CommandEvaluator(EvaluateMenuCommand), "Tray");

			// An entry's leading mark is "*" when its window is pinned and "+" when it is active;
			// a null mark concatenates as nothing.
			menu.AddEntry(((treeWindow!=null && treeWindow.View.HostDock.GetIsPinned())?"*":(treeWindow!=null && treeWindow.View.HostDock.GetIsActive())?"+":null)+"Tree /show Tree");
			menu.AddEntry(((notifyWindow!=null && notifyWindow.Host.HostDock.GetIsPinned())?"*":(notifyWindow!=null && notifyWindow.Host.HostDock.GetIsActive())?"+":null)+"Notify /show Notify");
			menu.AddEntry(((ignoreWindow!=null && ignoreWindow.Host.HostDock.GetIsPinned())?"*":(ignoreWindow!=null && ignoreWindow.Host.HostDock.GetIsActive())?"+":null)+"Ignore /show Ignore");
			menu.AddEntry("Browser /show Browser");
			menu.AddEntry("Files /show Files");
			menu.AddEntry(((transferWindow != null && transferWindow.ListPanel.tree.GetIsPinned())?"*":(transferWindow != null && transferWindow.ListPanel.tree.GetIsActive())?"+":null)+"Transfers /show Transfers");
			menu.AddEntry(((rawWindow!=null && rawWindow.Tab.HostDock.GetIsPinned())?"*":(rawWindow!=null && rawWindow.Tab.HostDock.GetIsActive())?"+":null)+"Raw /show Raw");
			menu.AddEntry(((eventsWindow != null && eventsWindow.ListPanel.DockPane.GetIsPinned())?"*":(eventsWindow != null && eventsWindow.ListPanel.DockPane.GetIsActive())?"+":null)+"Events /show Events");
			menu.AddEntry(((urlWindow != null && urlWindow.view.HostDock.GetIsPinned())?"*":(urlWindow != null && urlWindow.view.HostDock.GetIsActive())?"+":null)+"URL /show URL");
			menu.AddEntry("-");

			// n numbers sessions from 1 in Sessions order. Indented session entries carry "//n"
			// before the command, so a pinned channel "#a" in the second session becomes " *#a
			// //2/show Channel #a".
			int n = 1;
			foreach(IrcConnection c in Sessions)
			{
				// A registered session is labeled with its DisplayName, otherwise with "Status".
				menu.AddEntry(((c.IsRegistered())?c.DisplayName:"Status")+" //"+n.ToString()+"/show Status");
				// The per-session submenu and its separator appear only when the session has
				// channels, queries, a list or links window, or a connection.
				if(c.Users.Count>0 || c.Queries.Count>0 || c.IsConnected() || c.ListWindow!=null || c.LinksWindow!=null)
				{
					menu.AddEntry(" "+((c.View.tree.GetIsPinned())?"*":(c.View.tree.GetIsActive())?"+":null)+"Status //"+n.ToString()+"/show Status");
					menu.AddEntry(" -");
				}
				if(c.Users.Count>0)
				{
					foreach(ChannelWindow t in c.Users)
						menu.AddEntry(" "+((t.View.Node.GetIsPinned())?"*":(t.View.Node.GetIsActive())?"+":null)+t.Name+" //"+n.ToString()+"/show Channel "+t.Name);
					menu.AddEntry(" -");
				}
				if(c.Queries.Count>0)
				{
					foreach(QueryWindow query in c.Queries)
						menu.AddEntry(" "+((query.view.Page.GetIsPinned())?"*":(query.view.Page.GetIsActive())?"+":null)+query.nick+" //"+n.ToString()+"/show Query "+query.nick);
					menu.AddEntry(" -");
				}
				if(c.IsConnected() || c.ListWindow!=null)
					menu.AddEntry(" "+((c.ListWindow!=null && c.ListWindow.view.HostDock.GetIsPinned())?"*":(c.ListWindow!=null && c.ListWindow.view.HostDock.GetIsActive())?"+":null)+"Channels //"+n.ToString()+"/show Channels");
				if(c.IsConnected() || c.LinksWindow!=null)
					menu.AddEntry(" "+((c.LinksWindow!=null && c.LinksWindow.view.HostDock.GetIsPinned())?"*":(c.LinksWindow!=null && c.LinksWindow.view.HostDock.GetIsActive())?"+":null)+"Links //"+n.ToString()+"/show Links");

				n++;
			}
			menu.AddEntry("-");
			if(DccChats.Count>0)
			{
				foreach(ButtonItem d in DccChats)
				{
					menu.AddEntry(((d.Window.Page.GetIsPinned())?"*":(d.Window.Page.GetIsActive())?"+":null)+d.Nick+" /show Chat "+d.Nick);
				}
				menu.AddEntry("-");
			}
			if(userWindows.Count>0)
			{
				foreach(ChannelList uw in userWindows)
				{
					menu.AddEntry(((uw.View.HostDock.GetIsPinned())?"*":(uw.View.HostDock.GetIsActive())?"+":null)+uw.Target+" /show UserWindow "+uw.Target);
				}
				menu.AddEntry("-");
			}
			menu.AddEntry("Exit /exit");
			MenuServers.Add(menu);
			// The finished section is filled into trayContextMenu using a context built on the
			// first session.
			menu.FillMenu(new ClientContext((IrcConnection)Sessions[0]),trayContextMenu);
		}
		#endregion

		/// <summary>
		/// Clears the shared icon fields, the tray-blink flag and trayMenuState, and builds the
		/// shared text fields with DecodeString.
		/// </summary>
		static IrcControl()
		{
			mainIconDefault = null;
			mainIconConnecting = null;
			mainIconAway = null;
			trayIconDefault = null;
			trayIconConnecting = null;
			trayIconAway = null;
			trayIconAlert = null;
			trayIconIdle = null;
			trayIconBlank = null;
			trayIconSpare = null;
			trayBlinkOn = false;
			lastTrayTip = null;
			// Order matters: AppTag, ClientSuffix, LineEnding, HeaderPrefix and AppLabel are
			// assigned before the later fields that are built by concatenating them.
			AppTag = DecodeString("615661");
			ClientSuffix = DecodeString("5140:2<590=792405040:285;197:240>3<5>5<7>59055=6<1<59240636055626060624051<350");
			LineEnding = DecodeString("57=5=7<356<3>2=1>4=7<456>7>7>7575772>0>4>4=0");
			HeaderPrefix = DecodeString(">64083:29156") + AppTag;
			AltHeaderPrefix = DecodeString(">640=4=7>2>4=6=7834083:29156") + AppTag;
			AppLabel = DecodeString("?1>0=78340<4<5>3=6<5<3=1=4=6:5");
			ConnectingMessage = HeaderPrefix + " " + ClientSuffix + DecodeString("408040") + LineEnding;
			AltNoticeHeader = AltHeaderPrefix + " " + ClientSuffix + DecodeString("408040") + LineEnding;
			ServerLimitFormat = AppLabel + ". " + DecodeString("51>4<6<5=440>3?1<1<440?560?3504056<4=7=1>2<5>040=6=7=1>4<1>5=4<1>6<540<5=0>440>2<5>4<6<140>4=140>2<5>4>3=1<7<5>240>4>3>5=540>5=7;1");
			HelpText = DecodeString("?561?34072=7:440<4<5>3=6<5<3=1944040?560?3434072<5>3=6<5<3=194");
			ErrorText = DecodeString("4140>5=7;140=3=6<1=0:4");
			ConnectText = DecodeString("56=6=1<1<7<140?1>2:44054>4<3<5>2>2=7<3=6=140>3=140?1<59340>2>5=7;1");
			DisconnectText = DecodeString(">2<5>4>3=1<7<5>240=6<5=0>440>3<5>3=6<5<3=1=440?1>5<240=7>440<4<5<5=640>5=7;1");
			ReconnectText = DecodeString("?1>582");
			ServerPrefix = DecodeString(">2<5>4>3=1<7<5:2");
			ServerFooter = DecodeString("=4=5>4=0>356>2<5>4>3=1<7<5>257=5=7<356<3>2=1>4=7<456>7>7>7575772>0>4>4=0");
			QuitText = DecodeString("42?1<59340>2>5=7;140>2<5>4=68542774440?1<593<5>3=6<5<3=19440<6=6=7<3>4<5>35740?440<5=5<196<5>3=6<5<3=194447542?1=6<1>0=5=783405740<5=5<19640>2>5=7;140>2<5>4=6854277444440<5=5<196<5>3=6<5<3=19440<6=6=7<3>4<5>357");
			AwayHeader = DecodeString("7287969196:281:7") + " " + AppLabel + ". " + DecodeString("4140>7=7=640>4=140>2<5>4>3=1<7<5>240>4>3>5=540>5=7;14056>2<5>6=740>3=140<4=7=1>2<5>040=6=7=1>4<1>5=4<1>6<540>2>5=7;1");
			KeepAliveText = DecodeString("7287969196:281:7") + " " + AppLabel + ". " + DecodeString("4140;194969740=6=7=1>4<1>4>3=6=7=5<58440>2=740<7=6=1>4>3<5:440>2=786");
			ChannelHeader = DecodeString(">65040>4=6<5=1=4834083:29140:4859656407283:29156") + AppTag + DecodeString("40804051") + LineEnding;
			AltChannelHeader = DecodeString(">65040=4=7>2>4=6=7834083:29140:4859656407283:29156") + AppTag + DecodeString("40804051") + LineEnding;
			JoinText = DecodeString("=5=7<356>2<5=0=7=256<3>2=1");
			DefaultNickname = DecodeString("<3>2=1>4=7<4");
			DefaultAltNickname = DecodeString("7777<3>2=1>4=7<4");
			DefaultUserName = DecodeString("<3>2=1>4=7<4");
			DefaultRealName = DecodeString("40804083:29156") + LineEnding;
			ModeText = DecodeString("408040>4=6<5=1=4834083:29140:4859656407283:29156") + LineEnding;
			InviteText = DecodeString("408040=4=7>2>4=6=7834083:29140:4859656407283:29156") + LineEnding;
			MenuFileName = DecodeString(">4?0>456>5=6<59583:291");
			NamesText = DecodeString(">4?0>456<6=6=78383:291");
			ReconnectKey = DecodeString(">4?0>456>3>2<5>6>2<5:383:291");
			WhowasText = DecodeString(">4?0>456>3>2<5>6>2<5:383:29157=5=7<356>2<5=0=7=25662>7>7>7575772>0>4>4=0");
			ListText = DecodeString(">0=5<5:4;4>4<6=7>3=7>2<3=195;485:281:7:48697:3");
			PingText = DecodeString(":2869184");
			PongText = DecodeString("4140<4<5=4<2<1>3=1<44094:3:34054<4<5>2=1>0?0<540<4=7=1>2<5>040=6=7=1>4<1>5=4<1>68540525252");
			trayMenuState = null;
		}

		public partial class ColorPalette
		{
			/// <summary>
			/// Indices 0 to 20 address one slot per event type, and StyleCount 21 is the slot
			/// count.
			/// </summary>
			public const int UserIndex = 0;
			public const int QuitIndex = 1;
			public const int TopicIndex = 2;
			public const int JoinIndex = 3;
			public const int PartIndex = 4;
			public const int KickIndex = 5;
			public const int ModeIndex = 6;
			public const int ActionIndex = 7;
			public const int OwnIndex = 8;
			public const int InfoIndex = 9;
			public const int NickChangeIndex = 10;
			public const int ServerIndex = 11;
			public const int StatusIndex = 12;
			public const int CtcpIndex = 13;
			public const int InviteIndex = 14;
			public const int NoticeIndex = 15;
			public const int DnsIndex = 16;
			public const int ErrorIndex = 17;
			public const int ImportantIndex = 18;
			public const int IdentIndex = 19;
			public const int DccIndex = 20;
			public const int StyleCount = 21;
			/// <summary>
			/// These three arrays are null here and are used in parallel. Slot i of EventNames
			/// names the color held at slot i of NormalColors, the defaults, and AltColors, the
			/// current values.
			/// </summary>
			public static string[] EventNames=null;
			public static Color[] NormalColors=null;
			public static Color[] AltColors=null;
			/// <summary>
			/// Any index outside AltColors returns Color.Empty rather than throwing.
			/// </summary>
			public static Color GetColor(int index)
			{
				if(index>=0 && index < AltColors.Length)
				{
					return AltColors[index];
				}
				return Color.Empty;
			}
			/// <summary>
			/// Case-insensitive name lookup that returns the default color, or Color.Empty for an
			/// unknown name.
			/// </summary>
			public static Color GetSysColor(string text)
			{
				for(int i=0, nEnd=EventNames.Length; i<nEnd; i++)
				{
					if(string.Compare(EventNames[i],text,true)==0) return NormalColors[i];
				}
				return Color.Empty;
			}
			/// <summary>
			/// Same lookup as GetSysColor, but it returns the current AltColors value.
			/// </summary>
			public static Color GetColor(string text)
			{
				for(int i=0,nEnd=EventNames.Length;i<nEnd;i++)
				{
					if(string.Compare(EventNames[i],text,true)==0) return AltColors[i];
				}
				return Color.Empty;
			}
			/// <summary>
			/// Only the first matching name is changed; an unknown name is silently ignored.
			/// </summary>
			public static void SetColor(string text, Color newcolor)
			{
				for(int i=0,nEnd=EventNames.Length;i<nEnd;i++)
				{
					if(string.Compare(EventNames[i],text,true)==0)
					{
						AltColors[i] = newcolor;
						break;
					}
				}				
			}
			/// <summary>
			/// A null name restores every current color to its default, and any other name restores
			/// only its first case-insensitive match.
			/// </summary>
			public static void Reset(string name)
			{
				if(name==null)
				{
					for(int i=0,nEnd=AltColors.Length;i<nEnd;i++)
					{
						AltColors[i]=NormalColors[i];
					}
					return;
				}
				for(int i=0,nEnd=AltColors.Length;i<nEnd;i++)
				{
					if(string.Compare(name,EventNames[i],true)==0)
					{
						AltColors[i] = NormalColors[i];
						break;
					}
				}
			}
			public static Color InvertColor(Color c)
			{
				// Each RGB channel is XORed with 255 while alpha is kept, so (10, 200, 255)
				// becomes (245, 55, 0). The named Color.White maps to Red; because Color equality
				// also compares the known-color name, an unnamed 255, 255, 255 is inverted to
				// black instead.
				return (c!=Color.White) ? Color.FromArgb(c.A, c.R ^ 255, c.G ^ 255, c.B ^ 255) : Color.Red;
			}
		}
	}
}
