using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace CALVOLIO
{
	public partial class IrcControl : UserControl
	{
		// Names of the aliases being run, so an alias that calls its own name runs the built-in.
		private ArrayList runningAliases = new ArrayList();

		/// <summary>
		/// Runs one typed command line, "/name words". "//N/name words" runs it in session N
		/// (1-based, as Connect). An alias of the name comes first; otherwise the name is looked up
		/// in the CommandTable, and a name that is not there is sent to the server as it is.
		/// </summary>
		internal void SendCommand(ClientContext me, string line)
		{
			if (me == null || line == null || line.Length < 2 || line[0] != '/')
				return;
			if (line[1] == '/')
			{
				int slash = line.IndexOf('/', 2), index;
				if (slash == -1 || !int.TryParse(line.Substring(2, slash - 2), out index) || index < 1 || index > Sessions.Count)
					return;
				me = new ClientContext((IrcConnection)Sessions[index - 1]);
				line = line.Substring(slash);
			}
			CommandLine words = new CommandLine(line, true, 0);
			if (words.Count == 0 || words.Words[0].Length < 2)
				return;
			string name = words.Words[0].Substring(1).ToLower();
			string alias = Config.GetAliasTarget(words.Words[0]);
			if (alias != null && !runningAliases.Contains(name))
			{
				runningAliases.Add(name);
				try
				{
					this.ExecuteLines(words, me, null, alias, 0);
				}
				finally
				{
					runningAliases.Remove(name);
				}
				return;
			}
			int id = CommandTable.ResolveCommand(me, words.Count - 1, name);
			if (id == -2)
				return;
			IrcConnection session = me.GetSession();
			if (id == -1)
			{
				if (session.IsConnected())
					session.SendMessage(name.ToUpper() + (words.Count > 1 ? " " + words.Rest[1] : ""));
				else
					me.WriteLine(12, "*** Unknown command: {0}", name);
				return;
			}
			string w1 = Arg(words, 1), w2 = Arg(words, 2);
			string chan = me.IsChannel ? me.Channel.Name : null;
			switch (id)
			{
				case 0: case 1: case 2:		// server, newserver, reconnect: [-ssl] [$]host [port] [pass]
				{
					int n = w1 == "-ssl" ? 2 : 1;
					string host = id == 2 ? null : Arg(words, n);
					if (id == 1)
						AddSession(n == 2 || (host != null && host[0] == '$'), host == null ? null : host.TrimStart('$'), ToInt(Arg(words, n + 1)), Arg(words, n + 2));
					else if (host != null)
						session.Connect(n == 2 || host[0] == '$', host.TrimStart('$'), ToInt(Arg(words, n + 1)), Arg(words, n + 2));
					else
						session.Connect(session.ServerOption, session.DisplayName, session.ServerPort, session.ServerPassword);
					return;
				}
				case 3:		// newstatus
					AddSession();
					return;
				case 4: case 5:		// raw, quote
					session.SendMessage(words.Rest[1]);
					return;
				case 6:		// nick
					if (session.IsConnected())
						session.SendMessage("NICK " + w1);
					else
						Config.SetNickname(w1);
					return;
				case 7:		// gnick
					Config.SetNickname(w1);
					foreach (IrcConnection s in Sessions)
						if (s.IsConnected())
							s.SendMessage("NICK " + w1);
					return;
				case 8:		// alias /name /command
					if (!Config.AddAlias(words.Rest[1]))
						me.WriteLine(12, "*** Invalid alias: {0}", words.Rest[1]);
					return;
				case 9:		// aliases
					if (Config.AliasGroup != null)
						foreach (string entry in Config.AliasGroup.Items)
							me.WriteLine(9, "{0}", entry);
					return;
				case 10:		// unalias
					if (!Config.RemoveAlias(w1))
						me.WriteLine(12, "*** No such alias: {0}", w1);
					return;
				case 11:		// timers
					foreach (TimedCommand tc in session.TimedCommands)
						me.WriteLine(9, "{0} {1} {2} {3}", tc.Name, tc.RemainingRuns, tc.Interval, tc.Command);
					return;
				case 12:		// timer name repetitions seconds command (0 repetitions: no end); timer name stops it
					if (words.Count > 2 && words.Count < 5)
					{
						me.WriteLine(12, "*** Not enough parameters !");
						return;
					}
					foreach (TimedCommand tc in session.TimedCommands)
						if (String.Compare(tc.Name, w1, true) == 0)
						{
							session.TimedCommands.Remove(tc);
							break;
						}
					if (words.Count > 2)
						session.TimedCommands.Add(new TimedCommand(w1, ToInt(w2), ToInt(Arg(words, 3)), words.Rest[4]));
					return;
				case 13:		// set [-uSECONDS] name value
				{
					if (words.Count < 2)
						goto case 18;
					int n = w1.StartsWith("-u") ? 2 : 1;
					RemoveVariable(Arg(words, n));
					pendingRequests.Add(new PendingRequest(Arg(words, n), Tail(words, n + 1), n == 2 ? ToInt(w1.Substring(2)) : 0));
					return;
				}
				case 14:		// unset
					RemoveVariable(w1);
					return;
				case 15:		// unsetall
					pendingRequests.Clear();
					return;
				case 16: case 17:		// inc, dec
				{
					PendingRequest variable = FindVariable(w1);
					if (variable == null)
						pendingRequests.Add(variable = new PendingRequest(w1, "0"));
					if (id == 16)
						variable.IncreaseDownloadCount();
					else
						variable.DecreaseDownloadCount();
					return;
				}
				case 18: case 19:		// vars, variables
					foreach (PendingRequest variable in pendingRequests)
						me.WriteLine(9, "{0} = {1}", variable.File, variable.Size);
					return;
				case 20:		// echo
					me.WriteLine(12, "{0}", Tail(words, 1) ?? "");
					return;
				case 21:		// say
					me.SendLine(words.Rest[1]);
					return;
				case 22: case 23:		// me, action
					me.SendLine("\u0001ACTION " + words.Rest[1] + "\u0001");
					return;
				case 24: case 25: case 26: case 28: case 29:		// ame, aaction, actionall, amsg, msgall
					foreach (ChannelWindow channel in session.Users)
						channel.SendText(id < 27 ? "\u0001ACTION " + words.Rest[1] + "\u0001" : words.Rest[1]);
					return;
				case 27:		// describe target action
					session.SendMessage("PRIVMSG " + w1 + " :\u0001ACTION " + words.Rest[2] + "\u0001");
					return;
				case 30:		// away [reason]
					session.SendMessage(words.Count > 1 ? "AWAY :" + words.Rest[1] : "AWAY");
					return;
				case 31:		// gaway [reason]
					foreach (IrcConnection s in Sessions)
						if (s.IsRegistered())
							s.SendMessage(words.Count > 1 ? "AWAY :" + words.Rest[1] : "AWAY");
					return;
				case 32: case 33:		// gtimestamp, gts [On|Off|Toggle]
					Config.ApplyConfigSetting("TimeStamp", Tail(words, 1) ?? "Toggle");
					return;
				case 34: case 35:		// timestamp, ts [On|Off|Toggle]: this window only
				{
					string value = Tail(words, 1) ?? "Toggle";
					if (me.IsChannel)
						me.Channel.ShowTimestamps = ConfigStore.ParseOnOff(me.Channel.ShowTimestamps, value);
					else if (me.IsUser)
						me.User.logEnabled = ConfigStore.ParseOnOff(me.User.logEnabled, value);
					else if (me.IsGroup)
						me.Group.LogEnabled = ConfigStore.ParseOnOff(me.Group.LogEnabled, value);
					else if (me.IsList)
						me.List.ShowTimestamps = ConfigStore.ParseOnOff(me.List.ShowTimestamps, value);
					else if (me.IsSession)
						session.UseColors = ConfigStore.ParseOnOff(session.UseColors, value);
					return;
				}
				case 36:		// ajoin
				{
					ConfigStore.ConfigValue group = Config.FindGroup("AutoJoin");
					if (group != null)
						foreach (string item in group.Items)
							this.SendMessage(null, me, item);
					return;
				}
				case 37:		// join #a,#b [keys]
					session.SendMessage("JOIN " + words.Rest[1]);
					return;
				case 38:		// dialog kind title command: kind a RequestKind name, $! the answer
				{
					int kind = Array.IndexOf(new string[] { "default", "text", "save", "browsefolder", "openfiles", "openfile", "prompt" }, w1.ToLower());
					if (kind == -1)
					{
						me.WriteLine(12, "*** Unknown dialog: {0}", w1);
						return;
					}
					bool file = kind >= DialogQueue.DialogRequest.RequestKind.Save && kind <= DialogQueue.DialogRequest.RequestKind.OpenFile;
					DialogQueue.Enqueue(me, kind, w2, kind == DialogQueue.DialogRequest.RequestKind.Text || kind == DialogQueue.DialogRequest.RequestKind.Prompt ? "" : null, "Cancel", null, "OK", words, file ? Tail(words, 3) : null, 0, null, 0, Tail(words, 3), 0);
					return;
				}
				case 39:		// partall
					foreach (ChannelWindow channel in session.Users)
						if (!channel.IsParted)
							session.SendMessage("PART " + channel.Name);
					return;
				case 40: case 41:		// part, leave [#channel] [reason]
				{
					int n = words.Count > 1 && (chan == null || session.ChannelTypes.IndexOf(w1[0]) != -1) ? 2 : 1;
					if (n == 2)
						chan = w1;
					if (chan != null)
						session.SendMessage("PART " + chan + (words.Count > n ? " :" + words.Rest[n] : ""));
					return;
				}
				case 42: case 62: case 63: case 77: case 84: case 86: case 87: case 98: case 99: case 104: case 105: case 106: case 107:
					try
					{
						RunFileCommand(me, id, words);
					}
					catch (Exception e)
					{
						me.WriteLine(17, "*** {0}", e.Message);
					}
					return;
				case 43: case 44:		// cycle, hop #channel: leave this channel and join that one
					if (chan != null)
						session.SendMessage("PART " + chan);
					if (id == 44 || chan != null)
						session.SendMessage("JOIN " + (id == 44 ? w1 : chan));
					return;
				case 45:		// clipboard
					Clipboard.SetDataObject(words.Rest[1], true);
					return;
				case 46:		// log [On|Off|Toggle]: this window's log file
				{
					string value = Tail(words, 1);
					if (me.IsChannel)
						me.Channel.Log = SwitchLog(me, me.Channel.Log, value);
					else if (me.IsUser)
						me.User.logWriter = SwitchLog(me, me.User.logWriter, value);
					else if (me.IsGroup)
						me.Group.LogWriter = SwitchLog(me, me.Group.LogWriter, value);
					else if (me.IsList)
						me.List.Log = SwitchLog(me, me.List.Log, value);
					else if (me.IsSession)
						session.LogWriter = SwitchLog(me, session.LogWriter, value);
					return;
				}
				case 47: case 48:		// disconnect, quit [message]
					session.Quit(Tail(words, 1));
					return;
				case 49:		// exit
					if (FindForm() != null)
						FindForm().Close();
					return;
				case 50: case 51:		// gquit, gdisconnect [message]
					foreach (IrcConnection s in Sessions)
						if (s.IsConnected())
							s.Quit(Tail(words, 1));
					return;
				case 52:		// close
					CloseWindow(me);
					return;
				case 53:		// closemsg
					foreach (QueryWindow query in session.Queries)
						query.Close();
					session.Queries.Clear();
					return;
				case 54:		// msg target text; to a nick it opens the query as /query does
					if (session.ChannelTypes.IndexOf(w1[0]) == -1)
						goto case 88;
					session.SendMessage("PRIVMSG " + w1 + " :" + words.Rest[2]);
					me.WriteLine(8, "-> *{0}* {1}", w1, words.Rest[2]);
					return;
				case 55:		// notice target text
					session.SendMessage("NOTICE " + w1 + " :" + words.Rest[2]);
					me.WriteLine(8, "-> -{0}- {1}", w1, words.Rest[2]);
					return;
				case 56:		// ctcpreply target text
					session.SendMessage("NOTICE " + w1 + " :\u0001" + words.Rest[2] + "\u0001");
					return;
				case 57:		// version [target]
					if (w1 != null)
						session.SendMessage("PRIVMSG " + w1 + " :\u0001VERSION\u0001");
					else
						me.WriteLine(9, "{0}", GetVersionLine());
					return;
				case 58:		// about
					me.WriteLine(9, "{0}", GetVersionLine());
					return;
				case 59:		// help: the command names
				{
					StringBuilder names = new StringBuilder("***");
					string first = CommandTable.CycleCommandName(true, null, null, ""), next = first;
					while (next != null)
					{
						names.Append(' ').Append(next);
						next = CommandTable.CycleCommandName(true, next, "", next);
						if (next == first)
							break;
					}
					me.WriteLine(9, "{0}", names);
					return;
				}
				case 60:		// ping target
					session.SendMessage("PRIVMSG " + w1 + " :\u0001PING " + ((long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds).ToString() + "\u0001");
					return;
				case 61:		// ctcp target command [text]
					session.SendMessage("PRIVMSG " + w1 + " :\u0001" + w2.ToUpper() + (words.Count > 3 ? " " + words.Rest[3] : "") + "\u0001");
					return;
				case 64: case 65: case 66: case 67: case 68: case 69:		// kick, ban, kickbanignore, kickban, bankickignore, bankick
				{
					if (chan == null)
						return;
					string mask = BanMask(me, w1);
					bool banFirst = id == 65 || id >= 68;
					if (banFirst)
						session.SendMessage("MODE " + chan + " +b " + mask);
					if (id != 65)
						session.SendMessage("KICK " + chan + " " + w1 + (words.Count > 2 ? " :" + words.Rest[2] : ""));
					if (!banFirst && id != 64)
						session.SendMessage("MODE " + chan + " +b " + mask);
					if (id == 66 || id == 68)
						Triggers.Add(new MaskFilter(this, mask));
					return;
				}
				case 70: case 71: case 72: case 73: case 74: case 114:		// qmsg, ohmsg, omsg, hmsg, vmsg, eomsg text
				case 108: case 109: case 110: case 111: case 112: case 113:		// qnotice, ohnotice, onotice, hnotice, vnotice, eonotice text
				{
					// The eo forms go to the operators, as the o forms (their difference is not known).
					string[] prefixes = { "~", "@%", "@", "%", "+", "@" };
					if (chan != null)
						session.SendMessage((id < 108 || id == 114 ? "PRIVMSG " : "NOTICE ") + prefixes[id == 114 ? 5 : id < 108 ? id - 70 : id - 108] + chan + " :" + words.Rest[1]);
					return;
				}
				case 75: case 76:		// chanctrl, channel
					if (me.IsChannel && channelModesForm == null)
						channelModesForm = new ChannelModesForm(me);
					else if (channelModesForm != null)
						channelModesForm.Activate();
					return;
				case 78:		// whois nick
					session.SendMessage("WHOIS " + words.Rest[1]);
					return;
				case 79:		// swhois nick: asks the nick's own server
					session.SendMessage("WHOIS " + w1 + " " + w1);
					return;
				case 80:		// loadscheme file
					Config.LoadOptionsFile(words.Rest[1]);
					return;
				case 81:		// savescheme file
					Config.SaveOptions(words.Rest[1]);
					return;
				case 82:		// resetscheme
					Config.ApplyLoadedOptions();
					return;
				case 83:		// whowas nick
					session.SendMessage("WHOWAS " + words.Rest[1]);
					return;
				case 85:		// invite nick #channel
					session.SendMessage("INVITE " + w1 + " " + w2);
					return;
				case 88: case 89:		// query, private nick [text]
				{
					QueryWindow query = null;
					foreach (QueryWindow q in session.Queries)
						if (String.Compare(q.nick, w1, true) == 0)
							query = q;
					if (query == null)
					{
						query = new QueryWindow(session, w1, null, null);
						session.Queries.Add(query);
					}
					else
						query.view.HostDock.FocusTab();
					if (words.Count > 2)
						query.SendText(words.Rest[2]);
					return;
				}
				case 90:		// kill nick reason
					session.SendMessage("KILL " + w1 + " :" + (Tail(words, 2) ?? ""));
					return;
				case 91: case 92:		// dns, nslookup host
					System.Net.Dns.BeginResolve(w1, new AsyncCallback(session.OnResolved), w1);
					return;
				case 93: case 94: case 95: case 96: case 97:		// op, dop, deop, voice, devoice nicks
					if (chan != null)
						session.SendMessage("MODE " + chan + (id == 93 || id == 96 ? " +" : " -") + new string(id < 96 ? 'o' : 'v', words.Count - 1) + " " + words.Rest[1]);
					return;
				case 100:		// dcc chat nick | chat host port | send nick [files] | send host port file
					if (String.Compare(w1, "chat", true) == 0)
						DccChats.Add(words.Count > 3 ? new ButtonItem(this, w2, ToInt(Arg(words, 3))) : new ButtonItem(session, true, null, 0, 0, w2, null, null));
					else if (String.Compare(w1, "send", true) == 0 && words.Count == 3)
						DialogQueue.Enqueue(me, DialogQueue.DialogRequest.RequestKind.OpenFiles, "Send to " + w2, null, null, null, null, null, "/dcc send " + w2 + " $!", 0, null, 0, null, 0);
					else if (String.Compare(w1, "send", true) == 0 && words.Count == 5 && ToInt(Arg(words, 3)) > 0)
						DccTransfers.Add(new DccTransfer(this, w2, ToInt(Arg(words, 3)), Arg(words, 4)));
					else if (String.Compare(w1, "send", true) == 0)
						for (int n = 3; n < words.Count; n++)
							DccTransfers.Add(new DccTransfer(session, false, null, 0, 0, words.Words[n], false, 0, w2, null, null));
					else if (String.Compare(w1, "accept", true) == 0 && words.Count > 3)
						session.HandleDcc(w2, null, null, words.Rest[3], true);	// the Accept button of an incoming DCC offer
					return;
				case 101: case 102:		// notify, ignore [-r] nick or mask; no name shows the panel
				{
					if (words.Count < 2)
					{
						SendCommand(me, id == 101 ? "/show Notify" : "/show Ignore");
						return;
					}
					string item = w1 == "-r" ? w2 : w1;
					if (item == null)
					{
						me.WriteLine(12, "*** Not enough parameters !");
						return;
					}
					if (id == 102)
						item = BanMask(me, item);
					ArrayList list = id == 101 ? nickLists : Triggers;
					object found = null;
					foreach (object entry in list)
						if (String.Compare(id == 101 ? ((ChannelInfo)entry).Name : ((MaskFilter)entry).Pattern, item, true) == 0)
							found = entry;
					if (w1 != "-r" && found == null)
						list.Add(id == 101 ? new ChannelInfo(this, item) : new MaskFilter(this, item));
					else if (w1 == "-r" && found != null)
					{
						list.Remove(found);
						if (id == 101)
							((ChannelInfo)found).Release();
						else
							((MaskFilter)found).Release();
						if (id == 101 && notifyWindow != null)
							notifyWindow.UpdateTitle();
						if (id == 102 && ignoreWindow != null)
							ignoreWindow.UpdateTitle();
					}
					return;
				}
				case 103:		// url [-r] url...; none shows the panel
					if (words.Count < 2)
						SendCommand(me, "/show URL");
					else if (w1 != "-r")
						Config.AddUrl(words.Rest[1]);
					else
						for (int n = 2; n < words.Count; n++)
							Config.RemoveUrl(words.Words[n]);
					return;
				case 115:		// topic [#channel] [text]
				{
					int n = words.Count > 1 && (chan == null || session.ChannelTypes.IndexOf(w1[0]) != -1) ? 2 : 1;
					if (n == 2)
						chan = w1;
					if (chan != null)
						session.SendMessage("TOPIC " + chan + (words.Count > n ? " :" + words.Rest[n] : ""));
					return;
				}
				case 116:		// mode target modes
					session.SendMessage("MODE " + words.Rest[1]);
					return;
				case 117:		// umode [modes]
					session.SendMessage("MODE " + session.MyNick + (words.Count > 1 ? " " + words.Rest[1] : ""));
					return;
				case 118:		// links [mask]
					if (session.LinksWindow == null)
						session.LinksWindow = new ChannelItem(session);
					session.SendMessage("LINKS" + (words.Count > 1 ? " " + words.Rest[1] : ""));
					return;
				case 119:		// map
					session.SendMessage("MAP");
					return;
				case 120:		// list [parameters]
					if (session.ListWindow == null)
						session.ListWindow = new ChannelListWindow(session);
					session.SendMessage("LIST" + (words.Count > 1 ? " " + words.Rest[1] : ""));
					return;
				case 121:		// save file: the window's text, tree or list
					try
					{
						SaveWindow(me, words.Rest[1]);
					}
					catch (Exception e)
					{
						me.WriteLine(17, "*** {0}", e.Message);
					}
					return;
				case 122:		// find [-r] [text]: no text repeats the last search
				{
					bool up = w1 == "-r";
					string text = Tail(words, up ? 2 : 1);
					if (GetOutput(me) != null)
						GetOutput(me).FindText(text, true, !up);
					else if (me.IsScript)
						me.Script.Search(text, !up);
					else if (me.IsQuery)
						me.Query.Search(text, !up);
					return;
				}
				case 123:		// clear
					if (GetOutput(me) != null)
						GetOutput(me).ClearText();
					return;
				case 124:		// clearall
					foreach (IrcConnection s in Sessions)
					{
						s.View.output.ClearText();
						foreach (ChannelWindow channel in s.Users)
							channel.View.OutputView.ClearText();
						foreach (QueryWindow query in s.Queries)
							query.view.output.ClearText();
					}
					foreach (ButtonItem chat in DccChats)
						chat.Window.output.ClearText();
					foreach (ChannelList window in userWindows)
						window.View.DataView.ClearText();
					return;
				case 125:		// launch [-n] url
				{
					string url = w1 == "-n" ? Tail(words, 2) : words.Rest[1];
					if (url == null)
						me.WriteLine(12, "*** Not enough parameters !");
					else if (Config.BrowserInternal)
						SendCommand(me, "/browse " + url);
					else
						Process.Start(url);
					return;
				}
				case 126:		// browse url: the internal browser
					Config.SetShowBrowser(true);
					logWindow.Panel.Browser.Navigate(words.Rest[1]);
					new ClientContext(logWindow).GetControl().FocusHostForm();
					return;
				case 127:		// panelstyle Main|Vertical|Horizontal|All Tab|Button|FlatButton: keeps top or bottom
					foreach (string area in new string[] { "Main", "Vertical", "Horizontal" })
						if (String.Compare(w1, area, true) == 0 || String.Compare(w1, "All", true) == 0)
							Config.ApplyConfigSetting(area + "PanelStyle", (Config.GetSetting(area + "PanelStyle").StartsWith("Bottom") ? "Bottom" : "Top") + w2);
					return;
				case 128:		// show panel | Channel name | Query nick | Chat nick | UserWindow name
				{
					ClientContext target = FindWindow(session, w1.ToLower(), Tail(words, 2));
					if (target != null)
						target.GetControl().FocusHostForm();
					return;
				}
				case 129:		// free: the window leaves its dock
					me.GetControl().PopOutAtHost();
					return;
				case 130:		// dock: back to the window's default dock
				{
					string[] names = { "Status", "Channel", "Query", "ChannelList", "LinkList", "Chat", "UserWindow", "Tree", "Notify", "Ignore", "Browser", "Files", "Transfers", "Raw", "Events", "URL" };
					bool[] kinds = { me.IsSession, me.IsChannel, me.IsUser, me.IsQuery, me.IsItem, me.IsGroup, me.IsList, me.IsServer, me.IsPanel, me.IsStatus, me.IsMain, me.IsDcc, me.IsLog, me.IsOptions, me.IsDialog, me.IsScript };
					int kind = ConfigStore.DefaultPanelKind.Parse(Config.GetSetting("DefaultPanel" + names[Array.IndexOf(kinds, true)]));
					DockableTabControl dock = kind == ConfigStore.DefaultPanelKind.Vertical ? BottomDock : kind == ConfigStore.DefaultPanelKind.Horizontal ? RightDock : LeftDock;
					me.GetControl().AttachToGroup(dock);
					dock.SelectPage(me.GetControl());
					return;
				}
				case 131:		// ident [Off|Always|OnConnect]: no value prints the setting
					if (words.Count < 2)
						SendCommand(me, "/getconf Ident");
					else
						Config.ApplyConfigSetting("Ident", Tail(words, 1));
					return;
				case 132:		// proxy [On|Off|Toggle]
					Config.ApplyConfigSetting("Proxy", Tail(words, 1) ?? "Toggle");
					return;
				case 142:		// sort
					Config.ApplyConfigSetting("PanelSorted", words.Rest[1]);
					return;
				case 143:		// nicklist None|Right|Left
					Config.ApplyConfigSetting("NickList", words.Rest[1]);
					return;
				case 144:		// showintaskbar
					Config.ApplyConfigSetting("WindowShowInTaskBar", words.Rest[1]);
					return;
				case 145:		// ontop
					Config.ApplyConfigSetting("WindowOnTop", words.Rest[1]);
					return;
				case 146:		// opacity percent
					Config.ApplyConfigSetting("WindowOpacity", words.Rest[1]);
					return;
				case 147:		// transparency
					Config.ApplyConfigSetting("WindowTransparency", words.Rest[1]);
					return;
				case 133:		// setalarm name [SoundOne..SoundSix] [Blink]: toggles what is given
				{
					int flags = ConfigStore.AlarmKind.ParseFlags(Config.GetSetting("Alarm" + w1));
					Config.ApplyConfigSetting("Alarm" + w1, ConfigStore.AlarmKind.DescribeFlags(ConfigStore.AlarmKind.MergeBlink(flags, ConfigStore.AlarmKind.ParseFlags(Tail(words, 2)))));
					return;
				}
				case 134:		// setcolor name [A R G B]: no value asks
					if (words.Count > 2)
						Config.SetColor(ConfigStore.ParseColor(words.Rest[2]), w1);
					else
						Config.ChooseColor(w1);
					return;
				case 135:		// resetcolor [name]
					Config.ResetColor(w1);
					return;
				case 136:		// setfont name [font]: no value asks
					if (words.Count > 2)
						Config.SetFont(ConfigStore.ParseFont(words.Rest[2]), w1);
					else
						Config.ChooseFont(w1);
					return;
				case 137:		// resetfont [name]
					Config.ResetFont(w1);
					return;
				case 138:		// setconf name value
					Config.ApplyConfigSetting(w1, Tail(words, 2));
					return;
				case 139:		// getconf name
					me.WriteLine(9, "{0} {1}", w1, Config.GetSetting(w1));
					return;
				case 140:		// saveconf
					Config.WriteConfig(NamesText);
					return;
				case 141:		// resetconf [name]
					Config.ApplyOption(w1);
					return;
				case 148:		// sysinfo
					me.WriteLine(9, "*** {0}, CLR {1}, {2} processors, {3} MB in use", Environment.OSVersion, Environment.Version, Environment.ProcessorCount, Environment.WorkingSet / 1048576);
					return;
				case 149:		// uptime
					me.WriteLine(9, "*** System up {0}, client up {1}", TimeSpan.FromMilliseconds(Environment.TickCount & int.MaxValue), DateTime.Now - Process.GetCurrentProcess().StartTime);
					return;
				case 150:		// beep [times]
					SoundPlayer.PlayBeep(Math.Max(1, ToInt(w1)), 50);
					return;
				case 151:		// sound [times]: the default sound
					PlayNotification(Math.Max(1, ToInt(w1)));
					return;
				case 152:		// play file [times] [delay]
					SoundPlayer.PlayFile(w1, Math.Max(1, ToInt(w2)), ToInt(Arg(words, 3)));
					return;
				case 153:		// splay slot: the sound of an event slot, 1 to 6
					PlaySoundForEvent(ToInt(w1));
					return;
				case 154: case 165:		// homepage, update
					me.WriteLine(12, "*** {0}: no address is known", name);
					return;
				case 155:		// register [name key]
					if (words.Count > 2)
					{
						Config.SetTitle(w1);
						Config.SetKey(w2);
					}
					me.WriteLine(12, Config.IsLoaded ? "*** Registered to {0}" : "*** Not registered", Config.GetTitle());
					return;
				case 156: case 157:		// config, configure [page]
					if (optionsWindow == null)
						new OptionsForm(me);
					if (words.Count > 1)
						optionsWindow.SelectNodeByName(words.Rest[1]);
					optionsWindow.Activate();
					return;
				case 158: case 159:		// uwin, userwindow name [text]
				{
					ChannelList window = null;
					foreach (ChannelList w in userWindows)
						if (String.Compare(w.Target, w1, true) == 0)
							window = w;
					if (window == null)
						userWindows.Add(window = new ChannelList(this, w1));
					if (words.Count > 2)
						window.WriteLine(0, "{0}", words.Rest[2]);
					return;
				}
				case 160:		// event network|* pattern command
				{
					RegexTrigger trigger = new RegexTrigger(this, true, w1, w2, words.Rest[3]);
					if (trigger.ErrorMessage != null)
					{
						me.WriteLine(17, "*** Regex Error: {0}", trigger.ErrorMessage);
						trigger.Detach();
					}
					else
						RegexTriggers.Add(trigger);
					return;
				}
				case 161:		// events
					SendCommand(me, "/show Events");
					return;
				case 162:		// load file: its groups, then the Disable group again
				{
					Config.LoadConfig(words.Rest[1], false);
					ConfigStore.ConfigValue group = Config.FindGroup("Disable");
					CommandTable.DisableCommand(null);
					if (group != null)
						foreach (string item in group.Items)
							CommandTable.DisableCommand(item);
					return;
				}
				case 163:		// lock
					Lock();
					return;
				case 164:		// dccserver [On|Off|Toggle] | accept|acceptsel|refuse|ignore address port [file]
				{
					DccListener.DccConnection dcc = DccServer != null && words.Count > 3 ? DccServer.FindConnection(w2, ToInt(Arg(words, 3))) : null;
					if (words.Count < 3)
						Config.SetDccServer(ConfigStore.ParseOnOff(Config.GetDccServer(), w1 ?? "Toggle"));
					else if (dcc == null)
						me.WriteLine(20, "*** DCC Server: no request from {0} ({1})", w2, Arg(words, 3));
					else if (String.Compare(w1, "refuse", true) == 0)
						DccServer.Reject(dcc);
					else if (String.Compare(w1, "ignore", true) == 0)
						DccServer.Refuse(dcc);
					else if (String.Compare(w1, "acceptsel", true) == 0)
						DialogQueue.Enqueue(me, DialogQueue.DialogRequest.RequestKind.Save, "Save As", GetReceivedFileName(dcc.FilePath), null, null, null, null, "/dccserver accept " + w2 + " " + Arg(words, 3) + " \"$!\"", 0, null, 0, null, 0);
					else if (dcc.IsChat)
					{
						DccServer.Decline(dcc);
						DccChats.Add(new ButtonItem(this, dcc.Socket, dcc.RemoteNick));
					}
					else
						AcceptFile(dcc, Arg(words, 4));
					return;
				}
			}
		}

		/// <summary>
		/// Receives a file offered through the DCC server, into the given file or, with none, into
		/// the download folder. A shorter file of that name is resumed; an equal or larger one is
		/// taken as complete and the offer is rejected.
		/// </summary>
		private void AcceptFile(DccListener.DccConnection dcc, string file)
		{
			if (file == null)
			{
				string folder = Config.GetInFolder();
				if (!Directory.Exists(folder))
					folder = Directory.Exists(Config.GetBaseFolder()) ? Config.GetBaseFolder() : Directory.GetCurrentDirectory();
				file = Path.Combine(folder, GetReceivedFileName(dcc.FilePath));
			}
			long length = File.Exists(file) ? new FileInfo(file).Length : 0;
			if (length > 0 && length >= dcc.Position)
			{
				DccServer.Reject(dcc);
				((IrcConnection)Sessions[0]).PrintLine(Config.RedirectToActiveDcc, 20, "*** DCC: File {0} already completed", new object[] { file });
				return;
			}
			DccServer.Resume(dcc, length);
			DccTransfers.Add(new DccTransfer(this, dcc.Socket, file, length > 0, dcc.Position, dcc.RemoteNick));
		}

		/// <summary>
		/// The file and process commands; relative paths are taken from the current directory,
		/// which cd changes.
		/// </summary>
		private void RunFileCommand(ClientContext me, int id, CommandLine words)
		{
			string w1 = Arg(words, 1), w2 = Arg(words, 2);
			switch (id)
			{
				case 42:		// copy file target
					File.Copy(w1, w2);
					break;
				case 62:		// remove file
					File.Delete(w1);
					break;
				case 63:		// write file text: appends one line
					using (StreamWriter writer = new StreamWriter(w1, true, Encoding.Default))
						writer.WriteLine(Tail(words, 2) ?? "");
					break;
				case 77:		// move file target
					File.Move(w1, w2);
					break;
				case 84:		// rename file name: in the same folder
					File.Move(w1, Path.Combine(Path.GetDirectoryName(Path.GetFullPath(w1)), w2));
					break;
				case 86: case 87:		// dir, ls [folder]
					foreach (string entry in Directory.GetFileSystemEntries(w1 ?? Directory.GetCurrentDirectory()))
						me.WriteLine(9, Directory.Exists(entry) ? "{0}" + Path.DirectorySeparatorChar : "{0}", Path.GetFileName(entry));
					break;
				case 98:		// mkdir folder
					Directory.CreateDirectory(w1);
					break;
				case 99:		// rmdir folder
					Directory.Delete(w1);
					break;
				case 104:		// cd folder
					Directory.SetCurrentDirectory(w1);
					break;
				case 105:		// pwd
					me.WriteLine(9, "{0}", Directory.GetCurrentDirectory());
					break;
				case 106: case 107:		// run, exec program [arguments]
					Process.Start(w1, Tail(words, 2) ?? "");
					break;
			}
		}

		/// <summary>
		/// Writes the window's lines to a file: the text of a text window, the tree of the links
		/// window, the rows of the channel list and URL windows.
		/// </summary>
		private void SaveWindow(ClientContext me, string file)
		{
			using (StreamWriter writer = new StreamWriter(file, false, Encoding.Default))
			{
				if (me.IsItem)
					foreach (TreeNode node in me.Item.view.Tree.Nodes)
						ChannelItem.WriteTree(writer, node);
				else if (me.IsQuery || me.IsScript)
					foreach (ListViewItem item in (me.IsQuery ? me.Query.view.Channels : me.Script.view.UrlListView).Items)
					{
						StringBuilder line = new StringBuilder();
						foreach (ListViewItem.ListViewSubItem sub in item.SubItems)
							line.Append(line.Length > 0 ? " " : "").Append(sub.Text);
						writer.WriteLine(line.ToString());
					}
				else if (GetOutput(me) != null)
					foreach (string line in GetOutput(me).GetLines())
						writer.WriteLine(line);
			}
		}

		/// <summary>Closes the window of the context and drops it from its owner's list.</summary>
		private void CloseWindow(ClientContext me)
		{
			IrcConnection session = me.GetSession();
			if (me.IsSession)
			{
				// The first session is the status window and stays.
				if (Sessions.IndexOf(session) > 0)
					session.Close();
			}
			else if (me.IsChannel)
			{
				if (!me.Channel.IsParted && session.IsConnected())
					session.SendMessage("PART " + me.Channel.Name);
				me.Channel.Close();
				session.Users.Remove(me.Channel);
				// A closed channel leaves the rejoin list "<network> #a,#b key,-".
				if (session.NameList != null)
				{
					string[] list = session.NameList.Split(' ');
					ArrayList names = new ArrayList(list[1].Split(',')), keys = new ArrayList(list[2].Split(','));
					int i = names.IndexOf(me.Channel.Name);
					if (i != -1) { names.RemoveAt(i); keys.RemoveAt(i); }
					session.NameList = names.Count == 0 ? null : list[0] + ' ' + String.Join(",", (string[])names.ToArray(typeof(string))) + ' ' + String.Join(",", (string[])keys.ToArray(typeof(string)));
				}
			}
			else if (me.IsUser)
			{
				me.User.Close();
				session.Queries.Remove(me.User);
			}
			else if (me.IsQuery)
			{
				me.Query.Close();
				session.ListWindow = null;
			}
			else if (me.IsItem)
			{
				me.Item.Close();
				session.LinksWindow = null;
			}
			else if (me.IsGroup)
			{
				me.Group.Close();
				DccChats.Remove(me.Group);
			}
			else if (me.IsList)
			{
				userWindows.Remove(me.List);
				me.List.Close();
			}
			else if (me.IsServer)
				Config.SetShowTree(false);
			else if (me.IsPanel)
				Config.SetShowNotify(false);
			else if (me.IsStatus)
				Config.SetShowIgnore(false);
			else if (me.IsMain)
				Config.SetShowBrowser(false);
			else if (me.IsDcc)
				Config.SetShowFiles(false);
			else if (me.IsLog)
				Config.SetShowTransfers(false);
			else if (me.IsOptions)
				Config.SetShowRaw(false);
			else if (me.IsDialog)
				Config.SetShowEvents(false);
			else if (me.IsScript)
				Config.SetShowUrl(false);
		}

		/// <summary>
		/// The window /show names: a panel (made when missing), the status, list or links window of
		/// the session, or the channel, query, DCC chat or user window of that name. Null when there
		/// is none.
		/// </summary>
		private ClientContext FindWindow(IrcConnection session, string kind, string name)
		{
			switch (kind)
			{
				case "tree": Config.SetShowTree(true); return new ClientContext(treeWindow);
				case "notify": Config.SetShowNotify(true); return new ClientContext(notifyWindow);
				case "ignore": Config.SetShowIgnore(true); return new ClientContext(ignoreWindow);
				case "browser": Config.SetShowBrowser(true); return new ClientContext(logWindow);
				case "files": Config.SetShowFiles(true); return new ClientContext(dccWindow);
				case "transfers": Config.SetShowTransfers(true); return new ClientContext(transferWindow);
				case "raw": Config.SetShowRaw(true); return new ClientContext(rawWindow);
				case "events": Config.SetShowEvents(true); return new ClientContext(eventsWindow);
				case "url": Config.SetShowUrl(true); return new ClientContext(urlWindow);
				case "status": return new ClientContext(session);
				case "channels": return session.ListWindow != null ? new ClientContext(session.ListWindow) : null;
				case "links": return session.LinksWindow != null ? new ClientContext(session.LinksWindow) : null;
			}
			foreach (ChannelWindow channel in session.Users)
				if (kind == "channel" && String.Compare(channel.Name, name, true) == 0)
					return new ClientContext(channel);
			foreach (QueryWindow query in session.Queries)
				if (kind == "query" && String.Compare(query.nick, name, true) == 0)
					return new ClientContext(query);
			foreach (ButtonItem chat in DccChats)
				if (kind == "chat" && String.Compare(chat.Nick, name, true) == 0)
					return new ClientContext(chat);
			foreach (ChannelList window in userWindows)
				if (kind == "userwindow" && String.Compare(window.Target, name, true) == 0)
					return new ClientContext(window);
			return null;
		}

		/// <summary>The text box of a text window; null for the other windows.</summary>
		private static ScrollableRichTextBox GetOutput(ClientContext me)
		{
			if (me.IsChannel)
				return me.Channel.View.OutputView;
			if (me.IsUser)
				return me.User.view.output;
			if (me.IsGroup)
				return me.Group.Window.output;
			if (me.IsList)
				return me.List.View.DataView;
			if (me.IsOptions)
				return me.Options.Tab.DataView;
			if (me.IsSession)
				return me.GetSession().View.output;
			return null;
		}

		/// <summary>Opens or closes a window's log: "On", "Off", or with no value the other way.</summary>
		private static StreamWriter SwitchLog(ClientContext me, StreamWriter log, string value)
		{
			if (ConfigStore.ParseOnOff(log != null, value ?? "Toggle") == (log != null))
				return log;
			if (log == null)
				return OpenLogFile(me);
			CloseLogFile(log);
			return null;
		}

		/// <summary>
		/// The ban and ignore mask of a nick: a mask (holding '!' or '@') is kept; a nick in the
		/// channel gets the HostMaskLevel form, *!user@* or *!*@host; any other nick nick!*@*.
		/// </summary>
		private string BanMask(ClientContext me, string nick)
		{
			if (nick.IndexOfAny(new char[] { '!', '@' }) != -1)
				return nick;
			TextUtil member = me.IsChannel ? me.Channel.FindMember(nick) : null;
			if (member == null || member.host == null || Config.HostMaskLevel == ConfigStore.HostMaskLevelKind.Nick)
				return nick + "!*@*";
			return Config.HostMaskLevel == ConfigStore.HostMaskLevelKind.User ? "*!" + member.ident + "@*" : "*!*@" + member.host;
		}

		private PendingRequest FindVariable(string name)
		{
			foreach (PendingRequest variable in pendingRequests)
				if (String.Compare(variable.File, name, true) == 0)
					return variable;
			return null;
		}

		private void RemoveVariable(string name)
		{
			PendingRequest variable = FindVariable(name);
			if (variable != null)
				pendingRequests.Remove(variable);
		}

		/// <summary>Word n of the line, or null past its end.</summary>
		private static string Arg(CommandLine words, int n)
		{
			return n < words.Count ? words.Words[n] : null;
		}

		/// <summary>The text from word n on, or null past the end of the line.</summary>
		private static string Tail(CommandLine words, int n)
		{
			return n < words.Count ? words.Rest[n] : null;
		}

		private static int ToInt(string text)
		{
			int value;
			return int.TryParse(text, out value) ? value : 0;
		}

		/// <summary>
		/// Expands an action before its lines run: "|" after a space starts a new line (a "|" inside
		/// a word, as in the nick "al|away", is kept), "$N" is word N of words,
		/// "$N-" the text from word N on, "$!" the answer given to a dialog. "$?"prompt"" asks
		/// through the DialogQueue, and "$$?"prompt"" asks and drops an empty answer: the action is
		/// stored, expanded up to the question, and null is returned; the answer comes back as
		/// argument with offset at the question, where expansion resumes. Any other "$" is kept.
		/// </summary>
		internal string BuildAction(CommandLine words, ClientContext me, string argument, string text, int offset)
		{
			StringBuilder result = new StringBuilder(text.Length);
			// Text before offset was expanded on the pass that asked.
			result.Append(text, 0, offset);
			int i = offset, length = text.Length;
			while (i < length)
			{
				char c = text[i];
				char next = i + 1 < length ? text[i + 1] : '\0';
				// A question, $?"prompt" or $$?"prompt", runs from i to close.
				int open = i + (next == '$' ? 3 : 2);
				int close = c == '$' && (next == '?' || (next == '$' && open - 1 < length && text[open - 1] == '?')) && open < length && text[open] == '"' ? text.IndexOf('"', open + 1) : -1;
				if (c == '|' && (i == 0 || text[i - 1] == ' '))
				{
					// "/a | /b" gives the lines "/a" and "/b".
					while (result.Length > 0 && result[result.Length - 1] == ' ')
						result.Length--;
					result.Append('\n');
					for (i++; i < length && text[i] == ' '; i++) ;
				}
				else if (c == '$' && next == '!')
				{
					result.Append(argument);
					i += 2;
				}
				else if (close != -1)
				{
					if (argument == null || i != offset)
					{
						DialogQueue.Enqueue(me, DialogQueue.DialogRequest.RequestKind.Text, text.Substring(open + 1, close - open - 1), "", "Cancel", null, "OK", words, null, 0, null, 0, result.ToString() + text.Substring(i), result.Length);
						return null;
					}
					if (next == '$' && argument == "")
						return null;
					result.Append(argument);
					i = close + 1;
				}
				else if (c == '$' && next >= '0' && next <= '9')
				{
					int n = 0;
					for (i++; i < length && text[i] >= '0' && text[i] <= '9'; i++)
						n = n * 10 + text[i] - '0';
					bool rest = i < length && text[i] == '-';
					if (rest)
						i++;
					if (words != null && n < words.Count)
						result.Append(rest ? words.Rest[n] : words.Words[n]);
				}
				else
				{
					result.Append(c);
					i++;
				}
			}
			return result.ToString();
		}

		/// <summary>
		/// The state of a menu entry's condition: 0 enabled, 1 checked, 2 disabled. "SSL" is always
		/// enabled, as SecureSocket is built in; a setting that reads "On" is checked.
		/// </summary>
		internal int EvaluateMenuCommand(ClientContext me, bool flag, string section, string condition)
		{
			if (String.Compare(condition, "SSL", true) == 0)
				return 0;
			return Config.GetSetting(condition) == "On" ? 1 : 0;
		}

		/// <summary>
		/// True when the first sep-separated word of a equals that of b; "/j" matches "/j /join #x".
		/// The three-argument form ignores case.
		/// </summary>
		internal static bool StartsWithWord(string a, string b, char sep)
		{
			return StartsWithWord(a, b, sep, true);
		}

		internal static bool StartsWithWord(string a, string b, char sep, bool ignoreCase)
		{
			int i = a.IndexOf(sep), j = b.IndexOf(sep);
			return String.Compare(i == -1 ? a : a.Substring(0, i), j == -1 ? b : b.Substring(0, j), ignoreCase) == 0;
		}

		/// <summary>
		/// The first word of a "url source time" entry with "http://" when it has no scheme and no
		/// trailing "/", as CatchUrls stores it.
		/// </summary>
		internal static string NormalizeUrl(string url)
		{
			int end = url.IndexOf(' ');
			string first = end == -1 ? url : url.Substring(0, end);
			if (first.IndexOf("://") == -1)
				first = "http://" + first;
			return first.TrimEnd('/') + (end == -1 ? "" : url.Substring(end));
		}

		/// <summary>
		/// Drops the IRC format codes: bold \x02, colour \x03 with up to two digits and an optional
		/// ",NN" background, plain \x0F, reverse \x16 and underline \x1F. Null gives null.
		/// </summary>
		internal static string StripFormatCodes(string text)
		{
			if (text == null)
				return null;
			StringBuilder result = new StringBuilder(text.Length);
			for (int i = 0; i < text.Length; i++)
			{
				char c = text[i];
				if (c == '\x03')
				{
					int start = i;
					for (int n = 0; n < 2 && i + 1 < text.Length && text[i + 1] >= '0' && text[i + 1] <= '9'; n++)
						i++;
					// A comma is part of the code only after a colour and before a digit.
					if (i > start && i + 2 < text.Length && text[i + 1] == ',' && text[i + 2] >= '0' && text[i + 2] <= '9')
					{
						i += 2;
						if (i + 1 < text.Length && text[i + 1] >= '0' && text[i + 1] <= '9')
							i++;
					}
				}
				else if (c != '\x02' && c != '\x0F' && c != '\x16' && c != '\x1F')
					result.Append(c);
			}
			return result.ToString();
		}

		/// <summary>StripFormatCodes, the name the window printers use.</summary>
		internal static string FilterText(string text)
		{
			return StripFormatCodes(text);
		}

		internal partial class DialogQueue
		{
			/// <summary>
			/// A dialog with a title, a text box holding text (none when text is null) and up to
			/// three buttons; button N runs cmdN, with "$!" the text typed.
			/// </summary>
			public static void Enqueue(ClientContext owner, string title, string text, string b1, string b2, string b3, string cmd1, string cmd2, string cmd3)
			{
				Enqueue(owner, text != null ? DialogRequest.RequestKind.Text : DialogRequest.RequestKind.Default, title, text, b1, b2, b3, null, cmd1, 0, cmd2, 0, cmd3, 0);
			}
		}

		internal partial class MenuSection
		{
			/// <summary>Runs the parameter of the clicked entry in the context the menu was shown for.</summary>
			private void OnEntryClick(object sender, EventArgs e)
			{
				MenuEntry entry = FindEntry(entries, sender);
				if (entry != null && target != null && target.IsAttached())
					owner.SendMessage(null, target, entry.Parameter);
			}

			private static MenuEntry FindEntry(ArrayList list, object item)
			{
				foreach (MenuEntry entry in list)
				{
					if (entry.Item == item)
						return entry;
					MenuEntry child = entry.Children != null ? FindEntry(entry.Children, item) : null;
					if (child != null)
						return child;
				}
				return null;
			}
		}
	}
}
