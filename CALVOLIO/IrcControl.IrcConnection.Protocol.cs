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
				if (this.Session == null)
				{
				  return;
				}

				int A_0 = this.Session.StatusCode;
				string A_1 = this.Session.StatusText;

				if (A_0 == 12)
				{
					this.ProcessLine(A_1);
				}
				else if (A_0 == 11)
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
				else if (A_0 == 1)
				{
					this.WriteLine(12, "*** Unable to set socket option: {0}", A_1);
				}
				else if (A_0 == 8)
				{
					this.WriteLine(12, "*** Connecting to {0} ({1})", this.DisplayName, this.ServerPort);
				}
				else if (A_0 == 7 || A_0 == 10)
				{
					return;
				}
				else
				{
					// Terminal codes: the connection is gone.
					if (A_0 == 0)
					{
						this.WriteLine(12, "*** Unable to resolve {0}", A_1);
					}
					else if (A_0 == 5)
					{
						this.WriteLine(12, "*** Unable to connect to {0}", A_1);
					}
					else if (A_0 == 6)
					{
						this.WriteLine(12, "*** SSL negotiation failed ({0})", A_1);
					}
					else if (A_0 == 9)
					{
						this.WriteLine(12, A_1 == null ? "*** Proxy disconnected" : "*** Proxy disconnected ({0})", A_1);
					}
					else
					{
						this.WriteLine(12, A_1 == null ? "*** Disconnected" : "*** Disconnected ({0})", A_1);
					}

					bool A_2 = this.registered;

					this.Session.Disconnect();
					this.Session = null;
					this.Closed();

					if (A_2)
					{
						this.Alarm(this.Owner.Config.AlarmDisconnected, this.View.tree);
					}

					// A failure before registration, or a lost connection with AutoReconnect, arms
					// the retry; a failed retry leaves the count to the idle timer.
					if (!this.retrying && (!A_2 || this.Owner.Config.AutoReconnect))
					{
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

				foreach (IrcControl.ChannelWindow A_1 in this.Users)
				{
					A_1.IsParted = true;
				}

				// The notify entries seen through this server leave with the connection.
				bool A_2 = false;
				foreach (IrcControl.ChannelInfo A_3 in this.Owner.nickLists)
				{
					if (A_3.Entries.Count > 0 && A_3.RemoveEntry(this.DisplayName))
					{
						A_2 = true;
					}
				}
				if (A_2 && this.Owner.notifyWindow != null)
				{
					this.Owner.notifyWindow.UpdateTitle();
					this.Owner.notifyWindow.RefreshState();
				}

				this.StopIdent();
				this.UpdateTitle();
			}

			// An event's alarm: the side flag marks the window's tab, the style plays its sound.
			private void Alarm(int A_0, TabPageHost A_1)
			{
				if (IrcControl.ConfigStore.AlarmKind.HasSideFlag(A_0) && A_1 != null)
				{
					A_1.SetIsPinned(true);
				}
				if (IrcControl.ConfigStore.AlarmKind.HasStyle(A_0))
				{
					this.Owner.PlaySoundForEvent(IrcControl.ConfigStore.AlarmKind.GetStyle(A_0));
				}
			}

			// Runs the lines of a group (OnConnect, AutoJoin, OnJoin) as if typed in the window.
			private void RunGroup(string A_0, IrcControl.ClientContext A_1)
			{
				IrcControl.ConfigStore.ConfigValue A_2 = this.Owner.Config.FindGroup(A_0);
				if (A_2 != null)
				{
					foreach (string A_3 in A_2.Items)
					{
						this.Owner.SendMessage(null, A_1, A_3);
					}
				}
			}

			private void StopIdent()
			{
				if (this.Owner.Config.GetMinimumWidth() == 2 && this.Owner.IdentServer != null)
				{
					this.Owner.IdentServer.Stop();
					this.Owner.IdentServer = null;
				}
			}

			// ------------------------------------------------------------- //
			// Parser

			private void ProcessLine(string A_0)
			{
				if (A_0 == null || A_0 == "")
				{
					return;
				}

				if (this.Owner.rawWindow != null)
				{
					this.Owner.rawWindow.Print(true, "{0}", A_0);
				}

				this.LastActivity = DateTime.Now;

				foreach (IrcControl.RegexTrigger A_1 in this.Owner.RegexTriggers)
				{
					A_1.Evaluate(this, A_0);
				}

				// [:prefix] command params [:trailing]
				string A_2 = null;
				string A_3 = null;
				string A_4 = null;
				int A_5 = 0;

				if (A_0[0] == ':')
				{
					A_5 = A_0.IndexOf(' ');
					if (A_5 == -1)
					{
						return;
					}
					A_2 = A_0.Substring(1, A_5 - 1);
					A_5++;

					int tmp0 = A_2.IndexOf('!');
					int tmp1 = A_2.IndexOf('@');
					if (tmp1 != -1)
					{
						A_4 = A_2.Substring(tmp1 + 1);
						if (tmp0 != -1 && tmp0 < tmp1)
						{
							A_3 = A_2.Substring(tmp0 + 1, tmp1 - tmp0 - 1);
						}
						A_2 = A_2.Substring(0, tmp0 != -1 && tmp0 < tmp1 ? tmp0 : tmp1);
					}
				}

				ArrayList A_6 = new ArrayList();
				while (A_5 < A_0.Length)
				{
					if (A_0[A_5] == ' ')
					{
						A_5++;
					}
					else if (A_0[A_5] == ':' && A_6.Count > 0)
					{
						A_6.Add(A_0.Substring(A_5 + 1));
						break;
					}
					else
					{
						int tmp2 = A_0.IndexOf(' ', A_5);
						if (tmp2 == -1)
						{
							tmp2 = A_0.Length;
						}
						A_6.Add(A_0.Substring(A_5, tmp2 - A_5));
						A_5 = tmp2;
					}
				}

				if (A_6.Count == 0)
				{
					return;
				}

				string A_7 = ((string)A_6[0]).ToUpper();
				A_6.RemoveAt(0);
				string[] p = (string[])A_6.ToArray(typeof(string));

				if (A_7.Length == 3 && Char.IsDigit(A_7[0]))
				{
					this.ProcessReply(A_7, A_2, p);
				}
				else
				{
					this.ProcessMessage(A_7, A_2, A_3, A_4, p);
				}
			}

			// Text of a numeric reply: every parameter after our own nick.
			private static string JoinParams(string[] p, int A_0)
			{
				return p.Length > A_0 ? String.Join(" ", p, A_0, p.Length - A_0) : "";
			}

			// ------------------------------------------------------------- //
			// Numeric replies

			private void ProcessReply(string A_0, string A_1, string[] p)
			{
				int A_2 = Int32.Parse(A_0);

				switch (A_2)
				{
					case 1:
						this.registered = true;
						this.retrying = false;
						this.ResendCount = 0;
						this.MyNick = p[0];
						this.qd = this.DisplayName;
						this.pz = this.MyNick;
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
							string[] A_3 = this.NameList.Split(' ');
							this.SendMessage("JOIN {0} {1}", A_3[1], A_3[2]);
						}

						this.RunGroup("OnConnect", new IrcControl.ClientContext(this));
						this.RunGroup("AutoJoin", new IrcControl.ClientContext(this));
						return;

					case 5:
						foreach (string A_8 in p)
						{
							if (A_8.StartsWith("NETWORK="))
							{
								this.Nick = A_8.Substring(8);
								this.UpdateTitle();
							}
							else if (A_8.StartsWith("CHANTYPES="))
							{
								this.qg = A_8.Substring(10);
							}
							else if (A_8.StartsWith("PREFIX=") && A_8.IndexOf(')') != -1)
							{
								// "(ov)@+" gives "@+".
								this.x97 = A_8.Substring(A_8.IndexOf(')') + 1);
							}
						}
						break;

					case 302:
						// Replies asked for internally are hidden.
						bool A_9 = false;
						foreach (string A_10 in p[p.Length - 1].Split(' '))
						{
							if (A_10 != "" && !this.TryRoute(A_10))
							{
								A_9 = true;
							}
						}
						if (!A_9)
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
						this.IsAway = A_2 == 306;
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
						if (this.x8(p[1]) != null)
						{
							this.x8(p[1]).ApplyModes(null, true, p, 2);
							return;
						}
						break;

					case 332:
						if (this.x8(p[1]) != null)
						{
							this.x8(p[1]).SetTopic(p[2]);
							this.x8(p[1]).WriteLine(2, "*** Topic is '{0}'", p[2]);
							return;
						}
						break;

					case 353:
						if (this.x8(p[2]) != null)
						{
							this.x8(p[2]).AddNames(p[3]);
							return;
						}
						break;

					case 366:
						if (this.x8(p[1]) != null)
						{
							this.x8(p[1]).EndNames();
							return;
						}
						break;

					case 352:
						// "<channel> <user> <host> <server> <nick> <H|G>… :<hops> <real name>", asked
						// for on join.
						if (this.x8(p[1]) != null && this.x8(p[1]).WhoPending)
						{
							IrcControl.TextUtil A_7 = this.x8(p[1]).FindMember(p[5]);
							if (A_7 != null)
							{
								A_7.ident = p[2];
								A_7.host = p[3];
								A_7.isAway = p[6].StartsWith("G");
								A_7.realName = p[7].IndexOf(' ') != -1 ? p[7].Substring(p[7].IndexOf(' ') + 1) : "";
							}
							return;
						}
						break;

					case 315:
						if (this.x8(p[1]) != null && this.x8(p[1]).WhoPending)
						{
							this.x8(p[1]).WhoPending = false;
							return;
						}
						break;

					case 367:
						// The ban list asked for on join fills the channel's list.
						if (this.x8(p[1]) != null)
						{
							this.x8(p[1]).AddBan(p[2], p.Length > 3 ? p[3] : null, p.Length > 4 ? new DateTime(1970, 1, 1).AddSeconds(Double.Parse(p[4])).ToLocalTime() : DateTime.Now);
							return;
						}
						break;

					case 329:
					case 368:
						// The rest of the MODE and ban-list replies asked for on join.
						if (this.x8(p[1]) != null)
						{
							return;
						}
						break;

					case 372:
					case 375:
					case 376:
						// SkipMOTD
						if (this.Owner.Config.ColorNicks)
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
							this.SendMessage("NICK {0}", this.Owner.Config.GetAltNickname());
							this.NickRetryPending = this.Owner.Config.GetPinned();
							this.LastNickAttempt = DateTime.Now;
						}
						break;
				}

				// Channel replies go to their channel window when it is open.
				IrcControl.ChannelWindow A_13 = p.Length > 1 ? this.x8(p[1]) : null;
				if (A_13 == null && p.Length > 2)
				{
					A_13 = this.x8(p[2]);
				}

				if (A_13 != null)
				{
					A_13.WriteLine(11, "{0}", JoinParams(p, 1));
				}
				else
				{
					this.WriteLine(A_2 >= 400 && A_2 < 600 ? 17 : 11, "{0}", JoinParams(p, 1));
				}
			}

			private void ProcessIson(string A_0)
			{
				foreach (string A_1 in A_0.Split(' '))
				{
					if (A_1 == "")
					{
						continue;
					}

					foreach (IrcControl.ChannelInfo A_2 in this.Owner.nickLists)
					{
						if (String.Compare(A_2.Name, A_1, true) != 0)
						{
							continue;
						}

						IrcControl.ChannelInfo.NickEntry A_3 = null;
						foreach (IrcControl.ChannelInfo.NickEntry A_4 in A_2.Entries)
						{
							if (String.Compare(A_4.Nick, this.Session.RemoteHost, true) == 0)
							{
								A_3 = A_4;
							}
						}

						if (A_3 != null)
						{
							A_3.IsActive = true;
						}
						else
						{
							A_2.Entries.Add(new IrcControl.ChannelInfo.NickEntry(A_2, this.Session.RemoteHost, A_1));
							// A group's first entry turns it online, as the 30-second pass turns an
							// emptied one offline: image 8, placed again, title and state refreshed.
							if (A_2.Entries.Count == 1 && A_2.Node != null)
							{
								A_2.Node.ImageIndex = A_2.Node.SelectedImageIndex = 8;
								if (this.Owner.notifyWindow != null)
								{
									A_2.Node.Remove();
									this.Owner.notifyWindow.InsertGroup(A_2, A_2.Node);
								}
							}
							if (this.Owner.notifyWindow != null)
							{
								this.Owner.notifyWindow.UpdateTitle();
								this.Owner.notifyWindow.RefreshState();
							}
							this.PrintLine(this.Owner.Config.RedirectToActiveNotify, 12, "*** {0} is online", A_1);
							this.Alarm(this.Owner.Config.AlarmNotifyOnline, this.Owner.notifyWindow != null ? this.Owner.notifyWindow.Host.HostDock : null);
							this.SendMessage("USERHOST {0}", A_1);
						}
					}
				}
			}

			// ------------------------------------------------------------- //
			// Messages

			private void ProcessMessage(string A_0, string A_1, string A_2, string A_3, string[] p)
			{
				bool A_4 = A_1 != null && String.Compare(A_1, this.MyNick, true) == 0;
				string A_5 = p.Length > 0 ? p[p.Length - 1] : "";
				IrcControl.ChannelWindow A_6 = p.Length > 0 ? this.x8(p[0]) : null;

				if (A_0 == "PING")
				{
					this.SendMessage("PONG :{0}", A_5);
					if (this.Owner.Config.LogQueries)
					{
						this.WriteLine(12, "*** PING? PONG! {0}", A_5);
					}
				}
				else if (A_0 == "PONG")
				{
					if (this.Owner.Config.LogQueries)
					{
						this.WriteLine(12, "*** PONG {0}", A_5);
					}
				}
				else if (A_0 == "JOIN")
				{
					if (A_4)
					{
						if (A_6 == null)
						{
							A_6 = new IrcControl.ChannelWindow(this, A_5);
							this.Users.Add(A_6);
						}
						A_6.Joined();
						this.UpdateNameList();
						this.RunGroup("OnJoin", new IrcControl.ClientContext(A_6));
					}
					else if (A_6 != null)
					{
						A_6.AddMember(A_1, A_2, A_3);
					}
					// FilterChannelJoin hides the joins of others.
					if (A_6 != null && (A_4 || !this.Owner.Config.ConfirmClose))
					{
						A_6.WriteLine(3, "*** {0} ({1}@{2}) has joined {3}", A_1, A_2, A_3, A_5);
					}
				}
				else if (A_0 == "PART")
				{
					if (A_6 != null)
					{
						A_6.RemoveMember(A_1);
						if (A_4 || !this.Owner.Config.FilterChannelPart)
						{
							A_6.WriteLine(4, "*** {0} has left {1}{2}", A_1, p[0], p.Length > 1 && A_5 != "" ? " (" + A_5 + ")" : null);
						}
						if (A_4)
						{
							A_6.IsParted = true;
							this.UpdateNameList();
						}
					}
				}
				else if (A_0 == "KICK")
				{
					bool A_7 = String.Compare(p[1], this.MyNick, true) == 0;
					if (A_6 != null)
					{
						A_6.RemoveMember(p[1]);
						// FilterChannelKick
						if (A_7 || !this.Owner.Config.AutoSave)
						{
							A_6.WriteLine(5, "*** {0} was kicked by {1} ({2})", p[1], A_1, A_5);
						}
						if (A_7)
						{
							A_6.IsParted = true;
							this.UpdateNameList();
							this.Alarm(this.Owner.Config.AlarmKicked, A_6.View.Node);
							// AutoRejoinOnKick
							if (this.Owner.Config.AnimateTabs)
							{
								this.SendMessage("JOIN {0} {1}", A_6.Name, A_6.Key != null ? A_6.Key : "");
							}
						}
					}
				}
				else if (A_0 == "QUIT")
				{
					// Shown in every channel the nick was on (unless FilterChannelQuit) and in
					// its query.
					foreach (IrcControl.ChannelWindow A_8 in this.Users)
					{
						if (A_8.RemoveMember(A_1) && !this.Owner.Config.ConfirmQuit)
						{
							A_8.WriteLine(1, "*** {0} has quit ({1})", A_1, A_5);
						}
					}
					IrcControl.QueryWindow A_9 = this.FindQuery(A_1);
					if (A_9 != null)
					{
						A_9.WriteLine(1, "*** {0} has quit ({1})", A_1, A_5);
					}
				}
				else if (A_0 == "NICK")
				{
					if (A_4)
					{
						this.MyNick = A_5;
						this.pz = A_5;
						if (String.Compare(A_5, this.Owner.Config.GetNickname(), true) == 0)
						{
							this.NickRetryPending = false;
						}
						this.UpdateTitle();
						this.WriteLine(10, "*** You are now known as {0}", A_5);
					}
					foreach (IrcControl.ChannelWindow A_10 in this.Users)
					{
						if (A_10.RenameMember(A_1, A_5) && (A_4 || !this.Owner.Config.FilterChannelNickChange))
						{
							A_10.WriteLine(10, "*** {0} is now known as {1}", A_1, A_5);
						}
					}
					IrcControl.QueryWindow A_11 = this.FindQuery(A_1);
					if (A_11 != null)
					{
						A_11.SetIdentity(A_5, A_2, A_3);
						A_11.WriteLine(10, "*** {0} is now known as {1}", A_1, A_5);
					}
					foreach (IrcControl.ButtonItem A_12 in this.Owner.DccChats)
					{
						if (A_12.Request == this && String.Compare(A_12.Nick, A_1, true) == 0)
						{
							A_12.SetIdentity(A_5, A_2, A_3);
						}
					}
				}
				else if (A_0 == "MODE")
				{
					if (A_6 != null)
					{
						A_6.ApplyModes(A_1, false, p, 1);
						// FilterChannelMode
						if (!this.Owner.Config.AutoOpenDcc)
						{
							A_6.WriteLine(6, "*** {0} sets mode {1}", A_1, JoinParams(p, 1));
						}
					}
					else
					{
						this.WriteLine(6, "*** {0} sets mode {1}", A_1, JoinParams(p, 1));
					}
				}
				else if (A_0 == "TOPIC")
				{
					if (A_6 != null)
					{
						A_6.SetTopic(A_5);
						if (!this.Owner.Config.FilterChannelTopic)
						{
							A_6.WriteLine(2, "*** {0} changes topic to '{1}'", A_1, A_5);
						}
					}
				}
				else if (A_0 == "INVITE")
				{
					if (!this.Owner.MatchTriggerFields(true, A_1, A_2, A_3))
					{
						this.PrintLine(this.Owner.Config.AutoReconnect2, 14, "*** {0} ({1}@{2}) invites you to join {3}", A_1, A_2, A_3, A_5);
						this.Alarm(this.Owner.Config.AlarmInvited, this.View.tree);
						if (this.Owner.Config.AutoJoinOnInvite)
						{
							this.SendMessage("JOIN {0}", A_5);
						}
					}
				}
				else if (A_0 == "PRIVMSG" || A_0 == "NOTICE")
				{
					if (A_2 != null && this.Owner.MatchTriggerFields(true, A_1, A_2, A_3))
					{
						return;
					}

					if (A_5.Length > 1 && A_5[0] == '\x01' && A_5[A_5.Length - 1] == '\x01')
					{
						this.ProcessCtcp(A_0 == "NOTICE", A_1, A_2, A_3, p[0], A_5.Substring(1, A_5.Length - 2));
					}
					else
					{
						this.ProcessText(A_0 == "NOTICE", false, A_1, A_2, A_3, A_6, A_5);
					}
				}
				else if (A_0 == "ERROR")
				{
					this.WriteLine(17, "*** {0}", A_5);
				}
				else
				{
					this.WriteLine(11, "{0} {1}", A_0, JoinParams(p, 0));
				}
			}

			// ------------------------------------------------------------- //
			// Text

			private IrcControl.QueryWindow FindQuery(string A_0)
			{
				foreach (IrcControl.QueryWindow A_1 in this.Queries)
				{
					if (String.Compare(A_1.nick, A_0, true) == 0)
					{
						return A_1;
					}
				}
				return null;
			}

			private void ProcessText(bool A_0, bool A_7, string A_1, string A_2, string A_3, IrcControl.ChannelWindow A_5, string A_6)
			{
				// Notices from the server, or before registration, go to the status window.
				if (A_2 == null || !this.registered)
				{
					this.WriteLine(15, "-{0}- {1}", A_1, A_6);
					return;
				}

				int A_8 = A_0 ? 15 : A_7 ? 7 : this.Owner.Config.CompactMode && this.Owner.Config.ContainsAnyTerm(A_6, this.Owner.Config.HighlightOwnNick ? this.MyNick : null) ? 18 : 0;
				string A_9 = A_0 ? "-{0}- {1}" : A_7 ? "* {0} {1}" : "<{0}> {1}";
				int A_11 = A_8 == 18 ? this.Owner.Config.AlarmHighlight : A_0 ? this.Owner.Config.AlarmNotice : 0;

				if (this.Owner.Config.AutoCollapse)
				{
					this.Owner.Config.CatchUrls(A_1, A_6);
				}

				if (A_5 != null)
				{
					A_5.WriteLine(A_8, A_9, A_1, A_6);
					this.Alarm(A_11, A_5.View.Node);
					return;
				}

				IrcControl.QueryWindow A_10 = this.FindQuery(A_1);

				if (A_0)
				{
					if (A_10 != null)
					{
						A_10.WriteLine(A_8, A_9, A_1, A_6);
					}
					else
					{
						this.PrintLine(this.Owner.Config.RedirectToActiveNotice, A_8, A_9, A_1, A_6);
					}
					this.Alarm(A_11, A_10 != null ? A_10.view.Page : this.View.tree);
					return;
				}

				if (A_10 == null)
				{
					A_10 = new IrcControl.QueryWindow(this, A_1, A_2, A_3);
					this.Queries.Add(A_10);
					this.Alarm(this.Owner.Config.AlarmNewQuery, A_10.view.Page);

					// WhoisOnQuery
					if (this.Owner.Config.Hidden)
					{
						this.SendMessage("WHOIS {0}", A_1);
					}
				}

				A_10.WriteLine(A_8, A_9, A_1, A_6);
				this.Alarm(A_11, A_10.view.Page);
			}

			// ------------------------------------------------------------- //
			// CTCP

			private void ProcessCtcp(bool A_0, string A_1, string A_2, string A_3, string A_4, string A_5)
			{
				int A_6 = A_5.IndexOf(' ');
				string A_7 = (A_6 == -1 ? A_5 : A_5.Substring(0, A_6)).ToUpper();
				string A_8 = A_6 == -1 ? "" : A_5.Substring(A_6 + 1);

				if (A_7 == "ACTION")
				{
					this.ProcessText(false, true, A_1, A_2, A_3, this.x8(A_4), A_8);
					return;
				}

				if (A_0)
				{
					this.PrintLine(this.Owner.Config.RedirectToActiveCtcp, 13, "*** [{0}] {1} reply: {2}", A_1, A_7, A_8);
					// A refusal of our DCC offer (DCC REJECT) comes back as a CTCP reply.
					if (A_7 == "DCC")
					{
						this.HandleDcc(A_1, A_2, A_3, A_8, false);
					}
					return;
				}

				this.PrintLine(this.Owner.Config.RedirectToActiveCtcp, 13, "*** [{0}] {1}", A_1, A_5);

				// DCC requests are answered by their own handler.
				if (A_7 == "DCC")
				{
					this.HandleDcc(A_1, A_2, A_3, A_8, false);
					return;
				}

				if (this.Owner.Config.IgnoreCtcp)
				{
					return;
				}

				if (A_7 == "VERSION")
				{
					this.SendMessage("NOTICE {0} :\x01VERSION {1}\x01", A_1, this.Owner.GetVersionLine());
				}
				else if (A_7 == "PING")
				{
					this.SendMessage("NOTICE {0} :\x01PING {1}\x01", A_1, A_8);
				}
				else if (A_7 == "TIME")
				{
					this.SendMessage("NOTICE {0} :\x01TIME {1}\x01", A_1, DateTime.Now.ToString("ddd MMM dd HH:mm:ss yyyy"));
				}
			}
    }
	}
}
