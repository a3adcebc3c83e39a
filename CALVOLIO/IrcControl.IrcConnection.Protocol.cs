using System;
using System.Collections;
using System.Net;
using System.Text;
using System.Windows.Forms;

namespace CALVOLIO
{
	public partial class IrcControl : UserControl
	{
	  /// <summary>
    /// IRC Server: socket events and the protocol parser
    /// </summary>
    public partial class IrcConnection
    {
			// ------------------------------------------------------------- //
			// Event

			private void OnSocketEvent()
			{
				// Events can still arrive after Session was cleared by a disconnect.
				if (this.Session == null)
				{
				  return;
				}

				int status = this.Session.StatusCode;
				string text = this.Session.StatusText;

				if (status == SocketConnection.ConnectionStatus.DataReceived)
				{
					this.ProcessLine(text);
				}
				else if (status == SocketConnection.ConnectionStatus.Established)
				{
					this.WriteLine(12, "*** Connected to {0} ({1})", this.DisplayName, this.ServerPort);

					if (this.ServerPassword != null && this.ServerPassword != "")
					{
						this.SendMessage("PASS {0}", this.ServerPassword);
					}
					this.SendMessage("NICK {0}", this.Owner.Config.GetNickname());
					this.SendMessage("USER {0} 0 * :{1}", this.Owner.Config.GetUserName(), this.Owner.Config.GetRealName());
					this.UpdateTitle();
				}
				else if (status == SocketConnection.ConnectionStatus.OptionFailed)
				{
					this.WriteLine(12, "*** Unable to set socket option: {0}", text);
				}
				else if (status == SocketConnection.ConnectionStatus.ProxyConnected)
				{
					this.WriteLine(12, "*** Connecting to {0} ({1})", this.DisplayName, this.ServerPort);
				}
				else if (status == SocketConnection.ConnectionStatus.ProxyConnecting || status == SocketConnection.ConnectionStatus.Negotiating)
				{
					// Intermediate states: no output and no teardown.
					return;
				}
				else
				{
					// Terminal codes: the connection is gone.
					if (status == SocketConnection.ConnectionStatus.ResolveFailed)
					{
						this.WriteLine(12, "*** Unable to resolve {0}", text);
					}
					else if (status == SocketConnection.ConnectionStatus.ConnectFailed)
					{
						this.WriteLine(12, "*** Unable to connect to {0}", text);
					}
					else if (status == SocketConnection.ConnectionStatus.Disconnected)
					{
						this.WriteLine(12, "*** SSL negotiation failed ({0})", text);
					}
					else if (status == SocketConnection.ConnectionStatus.Error)
					{
						this.WriteLine(12, text == null ? "*** Proxy disconnected" : "*** Proxy disconnected ({0})", text);
					}
					else
					{
						this.WriteLine(12, text == null ? "*** Disconnected" : "*** Disconnected ({0})", text);
					}

					// Read before Closed(), which clears registered; both the alarm and the retry
					// decision need the state the connection had.
					bool wasRegistered = this.registered;

					// Session is nulled before Closed(), so its UpdateTitle and any later event
					// already see the connection as gone.
					this.Session.Disconnect();
					this.Session = null;
					this.Closed();

					if (wasRegistered)
					{
						this.Alarm(this.Owner.Config.AlarmDisconnected, this.View.tree);
					}

					// A failure before registration, or a lost connection with AutoReconnect, arms
					// the retry; a failed retry leaves the count to the idle timer.
					if (!this.retrying && (!wasRegistered || this.Owner.Config.AutoReconnect))
					{
						// The retry count comes from the config, and the timer starts now.
						this.ResendCount = this.Owner.Config.ConnectionRetry;
						this.LastResend = DateTime.Now;
						this.retrying = true;
					}
				}
			}

			// Cleanup once the socket is gone.
			private void Closed()
			{
				this.registered = false;
				this.IsAway = false;
				this.NickRetryPending = false;

				foreach (IrcControl.ChannelWindow channel in this.Users)
				{
					channel.IsParted = true;
				}

				// The notify entries seen through this server leave with the connection.
				bool changed = false;
				foreach (IrcControl.ChannelInfo notify in this.Owner.nickLists)
				{
					// Entries are keyed by this server's DisplayName; empty groups are not
					// touched.
					if (notify.Entries.Count > 0 && notify.RemoveEntry(this.DisplayName))
					{
						changed = true;
					}
				}
				if (changed && this.Owner.notifyWindow != null)
				{
					this.Owner.notifyWindow.UpdateTitle();
					this.Owner.notifyWindow.RefreshState();
				}

				this.StopIdent();
				this.UpdateTitle();
			}

			// An event's alarm: the side flag marks the window's tab, the style plays its sound.
			private void Alarm(int alarm, TabPageHost tab)
			{
				if (IrcControl.ConfigStore.AlarmKind.HasSideFlag(alarm) && tab != null)
				{
					tab.SetIsPinned(true);
				}
				if (IrcControl.ConfigStore.AlarmKind.HasStyle(alarm))
				{
					this.Owner.PlaySoundForEvent(IrcControl.ConfigStore.AlarmKind.GetStyle(alarm));
				}
			}

			// Runs the lines of a group (OnConnect, AutoJoin, OnJoin) as if typed in the window.
			private void RunGroup(string groupName, IrcControl.ClientContext context)
			{
				IrcControl.ConfigStore.ConfigValue group = this.Owner.Config.FindGroup(groupName);
				if (group != null)
				{
					foreach (string line in group.Items)
					{
						this.Owner.SendMessage(null, context, line);
					}
				}
			}

			private void StopIdent()
			{
				// Only an ident server run for the connection is stopped. This runs at 001 and
				// again on close.
				if (this.Owner.Config.GetIdentMode() == IdentServer2.IdentFormats.ModeOnConnect && this.Owner.IdentServer != null)
				{
					this.Owner.IdentServer.Stop();
					this.Owner.IdentServer = null;
				}
			}

			// ------------------------------------------------------------- //
			// Parser

			private void ProcessLine(string line)
			{
				// This check must come before line[0] is read.
				if (line == null || line == "")
				{
					return;
				}

				if (this.Owner.rawWindow != null)
				{
					this.Owner.rawWindow.Print(true, "{0}", line);
				}

				// Every line counts as activity, even one dropped below as unparsable.
				this.LastActivity = DateTime.Now;

				// Triggers see the raw line before parsing, including lines that are then dropped.
				foreach (IrcControl.RegexTrigger trigger in this.Owner.RegexTriggers)
				{
					trigger.Evaluate(this, line);
				}

				// [:prefix] command params [:trailing]
				string source = null;
				string user = null;
				string host = null;
				int pos = 0;

				// A prefix ":nick!user@host" gives source "nick", user "user" and host "host";
				// ":nick@host" leaves user null; a prefix without '@', such as a server name,
				// stays whole in source with user and host null.
				if (line[0] == ':')
				{
					pos = line.IndexOf(' ');
					// A prefix with nothing after it is dropped.
					if (pos == -1)
					{
						return;
					}
					source = line.Substring(1, pos - 1);
					pos++;

					int bang = source.IndexOf('!');
					int at = source.IndexOf('@');
					if (at != -1)
					{
						host = source.Substring(at + 1);
						if (bang != -1 && bang < at)
						{
							user = source.Substring(bang + 1, at - bang - 1);
						}
						source = source.Substring(0, bang != -1 && bang < at ? bang : at);
					}
				}

				ArrayList words = new ArrayList();
				// Runs of spaces are skipped, and ':' starts the trailing parameter only after the
				// first word. So "PRIVMSG #c :hi there" gives PRIVMSG, #c and "hi there", with the
				// trailing text keeping its spaces.
				while (pos < line.Length)
				{
					if (line[pos] == ' ')
					{
						pos++;
					}
					else if (line[pos] == ':' && words.Count > 0)
					{
						words.Add(line.Substring(pos + 1));
						break;
					}
					else
					{
						int end = line.IndexOf(' ', pos);
						if (end == -1)
						{
							end = line.Length;
						}
						words.Add(line.Substring(pos, end - pos));
						pos = end;
					}
				}

				if (words.Count == 0)
				{
					return;
				}

				string command = ((string)words[0]).ToUpper();
				words.RemoveAt(0);
				string[] p = (string[])words.ToArray(typeof(string));

				// Only three-character commands starting with a digit count as numerics;
				// everything else goes to ProcessMessage.
				if (command.Length == 3 && Char.IsDigit(command[0]))
				{
					this.ProcessReply(command, source, p);
				}
				else
				{
					this.ProcessMessage(command, source, user, host, p);
				}
			}

			// Text of a numeric reply: every parameter after our own nick.
			private static string JoinParams(string[] p, int start)
			{
				// With p = {"me", "Welcome", "to", "IRC"} and start 1 this gives "Welcome to IRC";
				// a start past the end gives "".
				return p.Length > start ? String.Join(" ", p, start, p.Length - start) : "";
			}

			// ------------------------------------------------------------- //
			// Numeric replies

			private void ProcessReply(string command, string source, string[] p)
			{
				int numeric = Int32.Parse(command);

				// Cases that return are swallowed; those that break, or match no case, fall
				// through to the printing below.
				switch (numeric)
				{
					case 1:
						this.registered = true;
						this.retrying = false;
						this.ResendCount = 0;
						// The first parameter is the nick the server accepted, which can be the
						// alternate rather than the configured one.
						this.MyNick = p[0];
						this.StatusServer = this.DisplayName;
						this.StatusNick = this.MyNick;
						this.ResolvedAddress = null;
						this.WriteLine(11, "{0}", JoinParams(p, 1));
						this.Owner.Config.AddRecentServer(this.ServerOption, this.DisplayName, this.ServerPort, this.ServerPassword);
						this.SendMessage("USERHOST {0}", this.MyNick);
						if (this.Owner.Config.ModeInvisible)
						{
							this.SendMessage("MODE {0} +i", this.MyNick);
						}
						this.StopIdent();
						this.UpdateTitle();

						// Rejoin from the name list "<network> #a,#b key,-".
						if (this.Owner.Config.AutoRejoinOnReconnect && this.NameList != null)
						{
							// Split on single spaces, "<network> #a,#b key,-" gives rejoin[1]
							// "#a,#b" and rejoin[2] "key,-", so the name list needs at least three
							// fields.
							string[] rejoin = this.NameList.Split(' ');
							this.SendMessage("JOIN {0} {1}", rejoin[1], rejoin[2]);
						}

						// OnConnect runs before AutoJoin, both with a context on this connection.
						this.RunGroup("OnConnect", new IrcControl.ClientContext(this));
						this.RunGroup("AutoJoin", new IrcControl.ClientContext(this));
						return;

					case 5:
						foreach (string token in p)
						{
							if (token.StartsWith("NETWORK="))
							{
								// "NETWORK=" is 8 characters, so "NETWORK=Example" gives
								// "Example"; "CHANTYPES=" is 10.
								this.Nick = token.Substring(8);
								this.UpdateTitle();
							}
							else if (token.StartsWith("CHANTYPES="))
							{
								this.ChannelTypes = token.Substring(10);
							}
							else if (token.StartsWith("PREFIX=") && token.IndexOf(')') != -1)
							{
								// "(ov)@+" gives "@+".
								this.NickPrefixes = token.Substring(token.IndexOf(')') + 1);
							}
						}
						break;

					case 302:
						// Replies asked for internally are hidden.
						bool show = false;
						// The last parameter is a space-separated list. Entries that TryRoute
						// consumes are hidden, and the reply is printed only if some entry was not
						// consumed; an empty list is hidden too.
						foreach (string reply in p[p.Length - 1].Split(' '))
						{
							if (reply != "" && !this.TryRoute(reply))
							{
								show = true;
							}
						}
						if (!show)
						{
							return;
						}
						break;

					case 303:
						this.ProcessIson(p[p.Length - 1]);
						return;

					case 305:
					case 306:
						// Unaway / now away: the toolbar's Away button follows.
						this.IsAway = numeric == 306;
						if (this.Owner.ToolBarHelperInstance != null)
						{
							this.Owner.ToolBarHelperInstance.AwayButton.Pushed = this.IsAway;
						}
						break;

					case 321:
						if (this.ListWindow == null)
						{
							this.ListWindow = new IrcControl.ChannelListWindow(this);
						}
						this.ListWindow.BeginRetrieve();
						return;

					case 322:
						if (this.ListWindow == null)
						{
							// 322 also creates the window, so a list that arrives without 321
							// still fills it.
							this.ListWindow = new IrcControl.ChannelListWindow(this);
						}
						this.ListWindow.AddChannel(p[1], p[2], p.Length > 3 ? p[3] : "");
						return;

					case 323:
						if (this.ListWindow != null)
						{
							this.ListWindow.EndRetrieve();
						}
						return;

					case 364:
						if (this.LinksWindow == null)
						{
							this.LinksWindow = new IrcControl.ChannelItem(this);
						}
						// The first 364 of a burst starts the load; 365 ends it.
						if (!this.LinksWindow.isLoading)
						{
							this.LinksWindow.BeginLoad();
						}
						this.LinksWindow.AddServer(p[1], p[2], p.Length > 3 ? p[3] : "");
						return;

					case 365:
						if (this.LinksWindow != null)
						{
							this.LinksWindow.EndLoad();
						}
						return;

					case 324:
						if (this.FindChannel(p[1]) != null)
						{
							// p[0] is our nick and p[1] the channel, so modes start at p[2].
							this.FindChannel(p[1]).ApplyModes(null, true, p, 2);
							return;
						}
						break;

					case 332:
						if (this.FindChannel(p[1]) != null)
						{
							this.FindChannel(p[1]).SetTopic(p[2]);
							this.FindChannel(p[1]).WriteLine(2, "*** Topic is '{0}'", p[2]);
							return;
						}
						break;

					case 353:
						if (this.FindChannel(p[2]) != null)
						{
							// In 353 p[1] is the channel type symbol, so the channel is p[2] and
							// the names are p[3].
							this.FindChannel(p[2]).AddNames(p[3]);
							return;
						}
						break;

					case 366:
						if (this.FindChannel(p[1]) != null)
						{
							this.FindChannel(p[1]).EndNames();
							return;
						}
						break;

					case 352:
						// "<channel> <user> <host> <server> <nick> <H|G>… :<hops> <real name>", asked
						// for on join.
						if (this.FindChannel(p[1]) != null && this.FindChannel(p[1]).WhoPending)
						{
							// p[1] is the channel, p[2] the user, p[3] the host, p[5] the nick,
							// and p[6] starts with G when away. Replies are absorbed only while
							// WhoPending is set; after 315 clears it, WHO output prints normally.
							IrcControl.TextUtil member = this.FindChannel(p[1]).FindMember(p[5]);
							if (member != null)
							{
								member.ident = p[2];
								member.host = p[3];
								member.isAway = p[6].StartsWith("G");
								// p[7] is "<hops> <real name>", so "3 Some Name" gives "Some
								// Name"; with no space the real name is empty.
								member.realName = p[7].IndexOf(' ') != -1 ? p[7].Substring(p[7].IndexOf(' ') + 1) : "";
							}
							return;
						}
						break;

					case 315:
						if (this.FindChannel(p[1]) != null && this.FindChannel(p[1]).WhoPending)
						{
							this.FindChannel(p[1]).WhoPending = false;
							return;
						}
						break;

					case 367:
						// The ban list asked for on join fills the channel's list.
						if (this.FindChannel(p[1]) != null)
						{
							// p[4] is Unix seconds, turned into local time; without it the ban is
							// dated now, and without p[3] the setter is null.
							this.FindChannel(p[1]).AddBan(p[2], p.Length > 3 ? p[3] : null, p.Length > 4 ? new DateTime(1970, 1, 1).AddSeconds(Double.Parse(p[4])).ToLocalTime() : DateTime.Now);
							return;
						}
						break;

					case 329:
					case 368:
						// The rest of the MODE and ban-list replies asked for on join.
						if (this.FindChannel(p[1]) != null)
						{
							return;
						}
						break;

					case 372:
					case 375:
					case 376:
						// SkipMOTD
						if (this.Owner.Config.SkipMotd)
						{
							return;
						}
						break;

					case 401:
						this.DccUserOffline(p[1]);
						break;

					case 433:
						// Before registration the alternate nick is tried; RecoverNick then
						// retries the nick every 10 seconds.
						if (!this.registered && p.Length > 1 && String.Compare(p[1], this.Owner.Config.GetNickname(), true) == 0 && this.Owner.Config.GetAltNickname() != null)
						{
							// The alternate is tried only when the rejected nick is the configured
							// one, so a rejected alternate gets no further attempt here. The reply
							// is still printed below.
							this.SendMessage("NICK {0}", this.Owner.Config.GetAltNickname());
							this.NickRetryPending = this.Owner.Config.GetRecoverNick();
							this.LastNickAttempt = DateTime.Now;
						}
						break;
				}

				// Channel replies go to their channel window when it is open.
				IrcControl.ChannelWindow channel = p.Length > 1 ? this.FindChannel(p[1]) : null;
				// Replies shaped like 353 carry the channel in p[2], hence the second lookup.
				if (channel == null && p.Length > 2)
				{
					channel = this.FindChannel(p[2]);
				}

				if (channel != null)
				{
					channel.WriteLine(11, "{0}", JoinParams(p, 1));
				}
				else
				{
					// Numerics 400–599 are errors and print in colour 17.
					this.WriteLine(numeric >= 400 && numeric < 600 ? 17 : 11, "{0}", JoinParams(p, 1));
				}
			}

			private void ProcessIson(string nicks)
			{
				foreach (string nick in nicks.Split(' '))
				{
					if (nick == "")
					{
						continue;
					}

					foreach (IrcControl.ChannelInfo notify in this.Owner.nickLists)
					{
						// There is no break, so every group with this name gets the entry.
						if (String.Compare(notify.Name, nick, true) != 0)
						{
							continue;
						}

						IrcControl.ChannelInfo.NickEntry found = null;
						foreach (IrcControl.ChannelInfo.NickEntry entry in notify.Entries)
						{
							// A group holds at most one entry per server, keyed by the session's
							// remote host, so a nick seen again on this server only reactivates
							// that entry.
							if (String.Compare(entry.Nick, this.Session.RemoteHost, true) == 0)
							{
								found = entry;
							}
						}

						if (found != null)
						{
							found.IsActive = true;
						}
						else
						{
							notify.Entries.Add(new IrcControl.ChannelInfo.NickEntry(notify, this.Session.RemoteHost, nick));
							// A group's first entry turns it online, as the 30-second pass turns an
							// emptied one offline: image 8, placed again, title and state refreshed.
							if (notify.Entries.Count == 1 && notify.Node != null)
							{
								notify.Node.ImageIndex = notify.Node.SelectedImageIndex = 8;
								if (this.Owner.notifyWindow != null)
								{
									// Removed and reinserted so InsertGroup places the group again
									// now that it is online.
									notify.Node.Remove();
									this.Owner.notifyWindow.InsertGroup(notify, notify.Node);
								}
							}
							if (this.Owner.notifyWindow != null)
							{
								this.Owner.notifyWindow.UpdateTitle();
								this.Owner.notifyWindow.RefreshState();
							}
							this.PrintLine(this.Owner.Config.RedirectToActiveNotify, 12, "*** {0} is online", nick);
							this.Alarm(this.Owner.Config.AlarmNotifyOnline, this.Owner.notifyWindow != null ? this.Owner.notifyWindow.Host.HostDock : null);
							// USERHOST fetches the address of a nick that has just come online.
							this.SendMessage("USERHOST {0}", nick);
						}
					}
				}
			}

			// ------------------------------------------------------------- //
			// Messages

			private void ProcessMessage(string command, string nick, string user, string host, string[] p)
			{
				// nick is the prefix source; for a server-sourced line, user and host are null.
				bool isSelf = nick != null && String.Compare(nick, this.MyNick, true) == 0;
				string text = p.Length > 0 ? p[p.Length - 1] : "";
				IrcControl.ChannelWindow channel = p.Length > 0 ? this.FindChannel(p[0]) : null;

				if (command == "PING")
				{
					this.SendMessage("PONG :{0}", text);
					if (this.Owner.Config.ShowPingPong)
					{
						this.WriteLine(12, "*** PING? PONG! {0}", text);
					}
				}
				else if (command == "PONG")
				{
					if (this.Owner.Config.ShowPingPong)
					{
						this.WriteLine(12, "*** PONG {0}", text);
					}
				}
				else if (command == "JOIN")
				{
					if (isSelf)
					{
						if (channel == null)
						{
							// The channel name is the last JOIN parameter. A window is created
							// only for our own join; joins by others are recorded only in channels
							// already open.
							channel = new IrcControl.ChannelWindow(this, text);
							this.Users.Add(channel);
						}
						channel.Joined();
						this.UpdateNameList();
						this.RunGroup("OnJoin", new IrcControl.ClientContext(channel));
					}
					else if (channel != null)
					{
						channel.AddMember(nick, user, host);
					}
					// FilterChannelJoin hides the joins of others.
					if (channel != null && (isSelf || !this.Owner.Config.FilterChannelJoin))
					{
						channel.WriteLine(3, "*** {0} ({1}@{2}) has joined {3}", nick, user, host, text);
					}
				}
				else if (command == "PART")
				{
					if (channel != null)
					{
						channel.RemoveMember(nick);
						if (isSelf || !this.Owner.Config.FilterChannelPart)
						{
							// The reason appears only when PART carried a second, non-empty
							// parameter; a null argument formats as nothing.
							channel.WriteLine(4, "*** {0} has left {1}{2}", nick, p[0], p.Length > 1 && text != "" ? " (" + text + ")" : null);
						}
						if (isSelf)
						{
							channel.IsParted = true;
							this.UpdateNameList();
						}
					}
				}
				else if (command == "KICK")
				{
					bool kickedSelf = String.Compare(p[1], this.MyNick, true) == 0;
					if (channel != null)
					{
						channel.RemoveMember(p[1]);
						// FilterChannelKick
						if (kickedSelf || !this.Owner.Config.FilterChannelKick)
						{
							channel.WriteLine(5, "*** {0} was kicked by {1} ({2})", p[1], nick, text);
						}
						if (kickedSelf)
						{
							channel.IsParted = true;
							this.UpdateNameList();
							this.Alarm(this.Owner.Config.AlarmKicked, channel.View.Node);
							// AutoRejoinOnKick
							if (this.Owner.Config.AutoRejoinOnKick)
							{
								// The stored key, or an empty string, is sent so a keyed channel
								// can be rejoined.
								this.SendMessage("JOIN {0} {1}", channel.Name, channel.Key != null ? channel.Key : "");
							}
						}
					}
				}
				else if (command == "QUIT")
				{
					// Shown in every channel the nick was on (unless FilterChannelQuit) and in
					// its query.
					foreach (IrcControl.ChannelWindow userChannel in this.Users)
					{
						// RemoveMember's result limits the quit line to channels the nick was in.
						if (userChannel.RemoveMember(nick) && !this.Owner.Config.FilterChannelQuit)
						{
							userChannel.WriteLine(1, "*** {0} has quit ({1})", nick, text);
						}
					}
					IrcControl.QueryWindow query = this.FindQuery(nick);
					if (query != null)
					{
						query.WriteLine(1, "*** {0} has quit ({1})", nick, text);
					}
				}
				else if (command == "NICK")
				{
					if (isSelf)
					{
						this.MyNick = text;
						this.StatusNick = text;
						// Reaching the configured nick ends the recovery retries.
						if (String.Compare(text, this.Owner.Config.GetNickname(), true) == 0)
						{
							this.NickRetryPending = false;
						}
						this.UpdateTitle();
						this.WriteLine(10, "*** You are now known as {0}", text);
					}
					foreach (IrcControl.ChannelWindow userChannel in this.Users)
					{
						if (userChannel.RenameMember(nick, text) && (isSelf || !this.Owner.Config.FilterChannelNickChange))
						{
							userChannel.WriteLine(10, "*** {0} is now known as {1}", nick, text);
						}
					}
					IrcControl.QueryWindow query = this.FindQuery(nick);
					if (query != null)
					{
						query.SetIdentity(text, user, host);
						query.WriteLine(10, "*** {0} is now known as {1}", nick, text);
					}
					// Only DCC chats opened through this connection follow the rename.
					foreach (IrcControl.ButtonItem chat in this.Owner.DccChats)
					{
						if (chat.Request == this && String.Compare(chat.Nick, nick, true) == 0)
						{
							chat.SetIdentity(text, user, host);
						}
					}
				}
				else if (command == "MODE")
				{
					if (channel != null)
					{
						channel.ApplyModes(nick, false, p, 1);
						// FilterChannelMode
						if (!this.Owner.Config.FilterChannelMode)
						{
							channel.WriteLine(6, "*** {0} sets mode {1}", nick, JoinParams(p, 1));
						}
					}
					else
					{
						this.WriteLine(6, "*** {0} sets mode {1}", nick, JoinParams(p, 1));
					}
				}
				else if (command == "TOPIC")
				{
					if (channel != null)
					{
						channel.SetTopic(text);
						if (!this.Owner.Config.FilterChannelTopic)
						{
							channel.WriteLine(2, "*** {0} changes topic to '{1}'", nick, text);
						}
					}
				}
				else if (command == "INVITE")
				{
					// An inviter matched by MatchTriggerFields is dropped with no output and no
					// alarm.
					if (!this.Owner.MatchTriggerFields(true, nick, user, host))
					{
						this.PrintLine(this.Owner.Config.RedirectToActiveInvite, 14, "*** {0} ({1}@{2}) invites you to join {3}", nick, user, host, text);
						this.Alarm(this.Owner.Config.AlarmInvited, this.View.tree);
						if (this.Owner.Config.AutoJoinOnInvite)
						{
							this.SendMessage("JOIN {0}", text);
						}
					}
				}
				else if (command == "PRIVMSG" || command == "NOTICE")
				{
					// Server messages (no user) are never matched and are always processed.
					if (user != null && this.Owner.MatchTriggerFields(true, nick, user, host))
					{
						return;
					}

					// A CTCP body sits between \x01 bytes, so "\x01VERSION\x01" gives "VERSION"; a
					// lone \x01 stays plain text.
					if (text.Length > 1 && text[0] == '\x01' && text[text.Length - 1] == '\x01')
					{
						this.ProcessCtcp(command == "NOTICE", nick, user, host, p[0], text.Substring(1, text.Length - 2));
					}
					else
					{
						this.ProcessText(command == "NOTICE", false, nick, user, host, channel, text);
					}
				}
				else if (command == "ERROR")
				{
					this.WriteLine(17, "*** {0}", text);
				}
				else
				{
					this.WriteLine(11, "{0} {1}", command, JoinParams(p, 0));
				}
			}

			// ------------------------------------------------------------- //
			// Text

			private IrcControl.QueryWindow FindQuery(string nick)
			{
				foreach (IrcControl.QueryWindow query in this.Queries)
				{
					if (String.Compare(query.nick, nick, true) == 0)
					{
						return query;
					}
				}
				return null;
			}

			private void ProcessText(bool isNotice, bool isAction, string nick, string user, string host, IrcControl.ChannelWindow channel, string text)
			{
				// Notices from the server, or before registration, go to the status window.
				if (user == null || !this.registered)
				{
					this.WriteLine(15, "-{0}- {1}", nick, text);
					return;
				}

				// Colours are 15 for a notice, 7 for an action, 18 for a highlight and 0 for plain
				// text; only highlights and notices carry an alarm.
				int color = isNotice ? 15 : isAction ? 7 : this.Owner.Config.Highlight && this.Owner.Config.ContainsAnyTerm(text, this.Owner.Config.HighlightOwnNick ? this.MyNick : null) ? 18 : 0;
				string format = isNotice ? "-{0}- {1}" : isAction ? "* {0} {1}" : "<{0}> {1}";
				int alarm = color == 18 ? this.Owner.Config.AlarmHighlight : isNotice ? this.Owner.Config.AlarmNotice : 0;

				if (this.Owner.Config.CatchUrl)
				{
					this.Owner.Config.CatchUrls(nick, text);
				}

				if (channel != null)
				{
					channel.WriteLine(color, format, nick, text);
					this.Alarm(alarm, channel.View.Node);
					return;
				}

				IrcControl.QueryWindow query = this.FindQuery(nick);

				// Notices never open a query; without one they go to the window chosen by
				// RedirectToActiveNotice.
				if (isNotice)
				{
					if (query != null)
					{
						query.WriteLine(color, format, nick, text);
					}
					else
					{
						this.PrintLine(this.Owner.Config.RedirectToActiveNotice, color, format, nick, text);
					}
					this.Alarm(alarm, query != null ? query.view.Page : this.View.tree);
					return;
				}

				if (query == null)
				{
					// A new query raises AlarmNewQuery before the message's own alarm below.
					query = new IrcControl.QueryWindow(this, nick, user, host);
					this.Queries.Add(query);
					this.Alarm(this.Owner.Config.AlarmNewQuery, query.view.Page);

					// WhoisOnQuery
					if (this.Owner.Config.WhoisOnQuery)
					{
						this.SendMessage("WHOIS {0}", nick);
					}
				}

				query.WriteLine(color, format, nick, text);
				this.Alarm(alarm, query.view.Page);
			}

			// ------------------------------------------------------------- //
			// CTCP

			private void ProcessCtcp(bool isReply, string nick, string user, string host, string target, string message)
			{
				int space = message.IndexOf(' ');
				string ctcpCommand = (space == -1 ? message : message.Substring(0, space)).ToUpper();
				string args = space == -1 ? "" : message.Substring(space + 1);

				if (ctcpCommand == "ACTION")
				{
					// The target picks the window: a channel action goes to the channel, a private
					// one to a query, opened if needed.
					this.ProcessText(false, true, nick, user, host, this.FindChannel(target), args);
					return;
				}

				// CTCP replies are only printed and never answered; DCC replies also go to
				// HandleDcc.
				if (isReply)
				{
					this.PrintLine(this.Owner.Config.RedirectToActiveCtcp, 13, "*** [{0}] {1} reply: {2}", nick, ctcpCommand, args);
					// A refusal of our DCC offer (DCC REJECT) comes back as a CTCP reply.
					if (ctcpCommand == "DCC")
					{
						this.HandleDcc(nick, user, host, args, false);
					}
					return;
				}

				this.PrintLine(this.Owner.Config.RedirectToActiveCtcp, 13, "*** [{0}] {1}", nick, message);

				// DCC requests are answered by their own handler.
				if (ctcpCommand == "DCC")
				{
					this.HandleDcc(nick, user, host, args, false);
					return;
				}

				// Checked after printing and after DCC, so IgnoreCtcp silences only the automatic
				// answers below.
				if (this.Owner.Config.IgnoreCtcp)
				{
					return;
				}

				if (ctcpCommand == "VERSION")
				{
					// Answers go out as NOTICE, following the CTCP convention that notices are
					// never answered.
					this.SendMessage("NOTICE {0} :\x01VERSION {1}\x01", nick, this.Owner.GetVersionLine());
				}
				else if (ctcpCommand == "PING")
				{
					this.SendMessage("NOTICE {0} :\x01PING {1}\x01", nick, args);
				}
				else if (ctcpCommand == "TIME")
				{
					this.SendMessage("NOTICE {0} :\x01TIME {1}\x01", nick, DateTime.Now.ToString("ddd MMM dd HH:mm:ss yyyy"));
				}
			}
    }
	}
}
