using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace CALVOLIO
{
	public partial class IrcControl : UserControl
	{
		/// <summary>The one open channel modes dialog (/chanctrl), null when none is open.</summary>
		internal ChannelModesForm channelModesForm;

		/// <summary>
		/// A joined channel: its view, its members (TextUtil entries), topic, modes and bans. The
		/// session's parser creates it on the own JOIN, adds it to Users after the constructor,
		/// calls Joined on every own JOIN, and feeds it: 353 AddNames, 366 EndNames, 332 and TOPIC
		/// SetTopic, 324 and MODE ApplyModes, 367 AddBan, JOIN AddMember, PART/KICK/QUIT
		/// RemoveMember, NICK RenameMember, and writes the lines with WriteLine. An own PART or
		/// KICK, or a disconnect, sets IsParted.
		/// </summary>
		public partial class ChannelWindow
		{
			// Mode letters of the nick prefixes, in the order of their prefix characters.
			private const string PrefixModes = "qaohv";
			private const string PrefixChars = "~&@%+";

			internal IrcConnection Connection;
			public string Name;
			public string Key;
			internal ChannelView View;
			internal TreeNode TreeItem;
			public int WindowId;
			public bool IsParted;
			public bool ShowTimestamps;
			public StreamWriter Log;

			internal InputHistory InputHistory;
			internal string lastAlias;
			internal string lastWord;
			internal string lastToken;

			// Members in nick-list order; pendingNames collects a 353 reply until its 366.
			internal ArrayList Members;
			private ArrayList pendingNames;
			// After a join the names are followed by a WHO (up to WhoOnJoinLimit members), whose
			// replies fill the members' ident, host, real name and away state.
			private bool whoOnNames;
			internal bool WhoPending;

			// Topic history, newest first; TopicHistory[0] is the current topic (null before any).
			internal ArrayList TopicHistory;
			// Simple modes set (letters, k and l included), the limit and the bans.
			private string modes;
			internal int Limit;
			internal ArrayList Bans;

			public ChannelWindow(IrcConnection connection, string name)
			{
				this.Connection = connection;
				this.Name = name;

				IrcControl owner = connection.Owner;
				this.ShowTimestamps = owner.Config.GetTimeStamp();
				this.WindowId = owner.Config.GetAlarmNewData();
				this.InputHistory = new InputHistory(owner.Config.GetRecallLines());
				this.Members = new ArrayList();
				this.TopicHistory = new ArrayList();
				this.TopicHistory.Add(null);
				this.modes = "";
				this.Bans = new ArrayList();
				this.View = new ChannelView(new ClientContext(this));

				if (owner.Config.DefaultPanelChannel == ConfigStore.DefaultPanelKind.Vertical)
					owner.BottomDock.AddPage(this.View.Node);
				else if (owner.Config.DefaultPanelChannel == ConfigStore.DefaultPanelKind.Horizontal)
					owner.RightDock.AddPage(this.View.Node);
				else if (owner.Config.DefaultPanelChannel == ConfigStore.DefaultPanelKind.Main)
					owner.LeftDock.AddPage(this.View.Node);
				else if (owner.Config.DefaultPanelChannel == ConfigStore.DefaultPanelKind.Free)
				{
					owner.LeftDock.AddPage(this.View.Node);
					this.View.Node.PopOutAtHost();
				}

				if (owner.Config.GroupChannel)
				{
					bool attached = false;
					// The new channel joins the group of the first open channel of any session; this
					// one is not in its session's Users yet.
					foreach (IrcConnection session in owner.Sessions)
					{
						if (session.Users.Count > 0)
						{
							this.View.Node.AttachToGroup(((ChannelWindow)session.Users[0]).View.Node.currentGroup);
							attached = true;
							break;
						}
					}
					if (!attached && owner.Config.DefaultPanelChannel != ConfigStore.DefaultPanelKind.Free)
						this.View.Node.PopOutAtHost();
				}
				this.View.Node.FocusTab();

				this.TreeItem = (owner.treeWindow != null) ? owner.treeWindow.AddNode(this) : null;
				this.RefreshDisplay();

				if (owner.Config.GetAutoLog())
					this.Log = IrcControl.OpenLogFile(new ClientContext(this));
			}

			/// <summary>
			/// The own JOIN, the first or one after a part or a disconnect: the bans and the topic
			/// of before are dropped, and the modes and the ban list are asked for at once; the
			/// replies (and 332) fill the modes, Limit, Key, Bans and the topic.
			/// </summary>
			public void Joined()
			{
				IsParted = false;
				Bans.Clear();
				if (GetTopic() != null)
					SetTopic(null);
				Connection.SendMessage("MODE {0}", Name);
				Connection.SendMessage("MODE {0} b", Name);
				whoOnNames = true;
			}

			internal ChannelView Body { get { return View; } }

			public void Close()
			{
				if (this.Log != null)
				{
					IrcControl.CloseLogFile(this.Log);
					this.Log = null;
				}
				this.View.Dispose();
				this.View = null;
				if (this.Connection.Owner.treeWindow != null)
					this.Connection.Owner.treeWindow.RemoveNode(this);
				this.InputHistory = null;
				this.Connection = null;
			}

			/// <summary>
			/// Writes one line to the window, the log and the activity flags, as
			/// ChannelList.WriteLine does. Color is a Color or a palette index.
			/// </summary>
			public void WriteLine(object color, string format, params object[] args)
			{
				if (format == null)
					return;
				if (args == null)
					args = (format.IndexOf('{') != -1) ? new object[] { "" } : new object[0];

				string line = IrcControl.FilterText(args.Length == 0 ? format : string.Format(format, args));
				if (ShowTimestamps)
					line = string.Format("[{0:00}:{1:00}] {2}", DateTime.Now.Hour, DateTime.Now.Minute, line);

				View.OutputView.AppendColoredText(color is Color ? (Color)color : ColorPalette.GetColor((int)color), View.OutputView.GetTextEnd() == 0 ? line : "\n" + line);

				if (Log != null)
					IrcControl.WriteLog(Log, line);

				if (!View.Node.IsFocusedInGroup())
				{
					if (ConfigStore.AlarmKind.HasSideFlag(WindowId))
						View.Node.SetIsPinned(true);
					else
						View.Node.SetIsActive(true);
					if (ConfigStore.AlarmKind.HasStyle(WindowId))
						Connection.Owner.PlaySoundForEvent(ConfigStore.AlarmKind.GetStyle(WindowId));
				}
			}

			/// <summary>Sends a plain line to the channel and echoes it in colour 8.</summary>
			public void SendText(string t)
			{
				if (this.Connection.IsConnected())
				{
					this.Connection.SendMessage("PRIVMSG {0} :{1}", this.Name, t);
					if (this.Connection.MyNick != null)
					{
						// "\x1ACTION text\x1" is echoed as "* nick text".
						if (t.StartsWith("\x1" + "ACTION ") && t.EndsWith("\x1"))
							this.WriteLine(8, "* {0} {1}", this.Connection.MyNick, t.Substring(8, t.Length - 9));
						else
							this.WriteLine(8, "<{0}> {1}", this.Connection.MyNick, t);
					}
				}
				else
				{
					this.WriteLine(12, "*** Not connected !", new object[0]);
				}
			}

			/// <summary>
			/// The input line, as QueryWindow.Print: with bCheckCom, "//text" goes through the alias
			/// expansion and "/cmd" to the command dispatcher; anything else is said.
			/// </summary>
			public void SendText(bool bCheckCom, string txt, params object[] o)
			{
				if (txt == null || txt == "")
					return;
				if (o == null)
					o = (txt.IndexOf('{') != -1) ? new object[] { "" } : new object[0];
				string s = (o.Length == 0) ? txt : string.Format(txt, o);
				if (s == "")
					return;

				this.lastAlias = null;
				this.lastWord = null;
				this.lastToken = null;
				this.Connection.Owner.mouseMovedRecently = true;
				this.InputHistory.Add(s);

				if (bCheckCom)
				{
					int len = s.Length;
					// "//3/" (a digit and a third slash) falls through to the command check.
					if (len > 2 && s[0] == '/' && s[1] == '/' && (!Char.IsDigit(s[2]) || len < 4 || s[3] != '/'))
					{
						this.Connection.Owner.SendMessage(null, new ClientContext(this), s.Substring(1));
						return;
					}
					if (len > 1 && s[0] == '/')
					{
						this.Connection.Owner.SendCommand(new ClientContext(this), s);
						return;
					}
				}
				this.SendText(s);
			}

			/// <summary>
			/// Tab completion over the member nicks, as CommandTable.CycleCommandName: when current
			/// equals filter the search resumes past that nick with prefix as the filter. Matching
			/// is a case-insensitive starts-with; null when no nick matches.
			/// </summary>
			public string CompleteNick(bool forward, string current, string prefix, string filter)
			{
				int count = Members.Count;
				int start = 0;
				if (current != null && current == filter)
				{
					for (int index = 0; index < count; index++)
					{
						if (string.Compare(((TextUtil)Members[index]).nick, current, true) == 0)
						{
							start = forward ? (index + 1 < count ? index + 1 : 0) : (index > 0 ? index - 1 : count - 1);
							break;
						}
					}
					filter = (prefix == null) ? "" : prefix;
				}
				for (int i = start, remaining = count; remaining > 0; remaining--)
				{
					string nick = ((TextUtil)Members[i]).nick;
					if (string.Compare(nick, 0, filter, 0, filter.Length, true) == 0)
						return nick;
					i = forward ? (i + 1 < count ? i + 1 : 0) : (i > 0 ? i - 1 : count - 1);
				}
				return null;
			}

			/// <summary>
			/// Tab title and caption: the name, the modes (key hidden by HideChannelKey), the member
			/// statistics when ChannelStats is on, and the topic.
			/// </summary>
			public void RefreshDisplay()
			{
				StringBuilder title = new StringBuilder(Name);
				string m = GetModeString();
				if (m != "")
					title.Append(" [").Append(m).Append(']');
				if (Connection.Owner.Config.GetChannelStats())
				{
					// "#c [+nt] 5 users @1 +2" counts each member under its highest prefix.
					title.Append(' ').Append(Members.Count).Append(" users");
					for (int i = 0; i < Connection.NickPrefixes.Length; i++)
					{
						int n = 0;
						foreach (TextUtil member in Members)
							if (Rank(member) == i)
								n++;
						if (n > 0)
							title.Append(' ').Append(Connection.NickPrefixes[i]).Append(n);
					}
				}
				string topic = GetTopic();
				if (topic != null && topic != "")
					title.Append(": ").Append(IrcControl.FilterText(topic));

				View.Node.Text = title.ToString();
				View.Node.SetTitle(Name);
				if (TreeItem != null)
					TreeItem.Text = Name;
			}

			public int GetUserCount()
			{
				return Members.Count;
			}

			// ------------------------------------------------------------- //
			// Topic and modes

			/// <summary>The current topic.</summary>
			internal string GetTopic()
			{
				return (string)TopicHistory[0];
			}

			/// <summary>332 and TOPIC: the new topic goes first in the history.</summary>
			public void SetTopic(string topic)
			{
				TopicHistory.Remove(topic);
				TopicHistory.Insert(0, topic);
				RefreshDisplay();
			}

			/// <summary>Whether the channel has the mode c.</summary>
			internal bool HasMode(char c)
			{
				return modes.IndexOf(c) != -1;
			}

			/// <summary>The mode letters that the dialog has no check box for.</summary>
			internal string OtherModes
			{
				get
				{
					StringBuilder other = new StringBuilder();
					foreach (char c in modes)
						if ("spmtinlk".IndexOf(c) == -1)
							other.Append(c);
					return other.ToString();
				}
			}

			/// <summary>The modes with their arguments in letter order, e.g. "+ntlk 10 key".</summary>
			internal string GetModeString()
			{
				if (modes == "")
					return "";
				StringBuilder s = new StringBuilder("+" + modes);
				foreach (char c in modes)
				{
					if (c == 'l')
						s.Append(' ').Append(Limit);
					else if (c == 'k' && Key != null && !Connection.Owner.Config.GetHideChannelKey())
						s.Append(' ').Append(Key);
				}
				return s.ToString();
			}

			/// <summary>
			/// 324 (replace, the full set) and MODE: p[index] is the mode string, its arguments
			/// follow. Prefix modes (o, v, …) change members, b the ban list, k and l the key and
			/// the limit; e and I only take their argument.
			/// </summary>
			public void ApplyModes(string by, bool replace, string[] p, int index)
			{
				if (replace)
				{
					modes = "";
					Limit = 0;
					Key = null;
				}
				bool add = true;
				int arg = index + 1;
				foreach (char c in p[index])
				{
					int prefix = PrefixModes.IndexOf(c);
					if (c == '+' || c == '-')
						add = (c == '+');
					else if (prefix != -1 && Connection.NickPrefixes.IndexOf(PrefixChars[prefix]) != -1)
					{
						if (arg < p.Length)
						{
							TextUtil member = FindMember(p[arg++]);
							if (member != null)
							{
								int bit = 1 << Connection.NickPrefixes.IndexOf(PrefixChars[prefix]);
								member.prefixFlags = add ? (member.prefixFlags | bit) : (member.prefixFlags & ~bit);
								Place(member);
							}
						}
					}
					else if (c == 'b' || c == 'e' || c == 'I')
					{
						if (arg < p.Length)
						{
							string mask = p[arg++];
							if (c == 'b' && add)
								AddBan(mask, by, DateTime.Now);
							else if (c == 'b')
								RemoveBan(mask);
						}
					}
					else
					{
						// The key comes with both +k and -k, the limit only with +l.
						string value = ((c == 'k' || (c == 'l' && add)) && arg < p.Length) ? p[arg++] : null;
						if (c == 'k')
							Key = add ? value : null;
						else if (c == 'l')
							Limit = add ? int.Parse(value) : 0;
						modes = modes.Replace(c.ToString(), "");
						if (add)
							modes += c;
					}
				}
				RefreshDisplay();
			}

			/// <summary>367 and MODE +b; a mask already listed is kept once.</summary>
			public void AddBan(string mask, string by, DateTime at)
			{
				foreach (BanEntry ban in Bans)
					if (string.Compare(ban.Mask, mask, true) == 0)
						return;
				Bans.Add(new BanEntry(mask, by, at));
			}

			public void RemoveBan(string mask)
			{
				foreach (BanEntry ban in Bans)
				{
					if (string.Compare(ban.Mask, mask, true) == 0)
					{
						Bans.Remove(ban);
						return;
					}
				}
			}

			// ------------------------------------------------------------- //
			// Members

			/// <summary>353: names with their prefixes, collected until EndNames.</summary>
			public void AddNames(string names)
			{
				if (pendingNames == null)
					pendingNames = new ArrayList();
				foreach (string name in names.Split(' '))
				{
					if (name != "")
					{
						TextUtil member = NewMember(name, null, null);
						pendingNames.Insert(IndexFor(pendingNames, member), member);
					}
				}
			}

			/// <summary>366: the collected names become the member list.</summary>
			public void EndNames()
			{
				if (pendingNames == null)
					return;
				Members = pendingNames;
				pendingNames = null;
				View.UserList.BeginUpdate();
				View.UserList.Items.Clear();
				View.UserList.Items.AddRange(Members.ToArray());
				View.UserList.EndUpdate();
				RefreshDisplay();
				if (whoOnNames && GetUserCount() <= Connection.Owner.Config.WhoOnJoinLimit)
				{
					WhoPending = true;
					Connection.SendMessage("WHO {0}", Name);
				}
				whoOnNames = false;
			}

			/// <summary>JOIN of another nick; name may carry prefixes.</summary>
			public TextUtil AddMember(string name, string ident, string host)
			{
				TextUtil member = NewMember(name, ident, host);
				Place(member);
				RefreshDisplay();
				return member;
			}

			/// <summary>PART, KICK and QUIT; false when nick is no member.</summary>
			public bool RemoveMember(string nick)
			{
				TextUtil member = FindMember(nick);
				if (member == null)
					return false;
				View.UserList.Items.RemoveAt(Members.IndexOf(member));
				Members.Remove(member);
				RefreshDisplay();
				return true;
			}

			/// <summary>NICK; false when oldNick is no member.</summary>
			public bool RenameMember(string oldNick, string newNick)
			{
				TextUtil member = FindMember(oldNick);
				if (member == null)
					return false;
				int flags = member.prefixFlags;
				member.PrefixedNick = newNick;
				member.prefixFlags = flags;
				Place(member);
				return true;
			}

			public TextUtil FindMember(string nick)
			{
				int hash = nick.ToLower().GetHashCode();
				foreach (TextUtil member in Members)
					if (member.nameHash == hash && string.Compare(member.nick, nick, true) == 0)
						return member;
				return null;
			}

			// "@+nick" gives both prefix flags and the nick "nick".
			private TextUtil NewMember(string name, string ident, string host)
			{
				int flags = 0;
				int i = 0;
				while (i < name.Length - 1 && Connection.NickPrefixes.IndexOf(name[i]) != -1)
					flags |= 1 << Connection.NickPrefixes.IndexOf(name[i++]);
				TextUtil member = new TextUtil();
				member.serverInfo = this;
				member.PrefixedNick = name.Substring(i);
				member.prefixFlags = flags;
				member.ident = ident;
				member.host = host;
				return member;
			}

			// Puts a new or changed member at its place in Members and the nick list, keeping its
			// selection.
			private void Place(TextUtil member)
			{
				bool selected = false;
				int old = Members.IndexOf(member);
				if (old != -1)
				{
					selected = View.UserList.GetSelected(old);
					Members.RemoveAt(old);
					View.UserList.Items.RemoveAt(old);
				}
				int i = IndexFor(Members, member);
				Members.Insert(i, member);
				View.UserList.Items.Insert(i, member);
				if (selected)
					View.UserList.SetSelected(i, true);
			}

			// Members sort by their highest prefix, then by nick.
			private static int IndexFor(ArrayList list, TextUtil member)
			{
				int i = 0;
				while (i < list.Count && (Rank((TextUtil)list[i]) < Rank(member) || (Rank((TextUtil)list[i]) == Rank(member) && TextUtil.CompareNames(((TextUtil)list[i]).nick, member.nick) <= 0)))
					i++;
				return i;
			}

			private static int Rank(TextUtil member)
			{
				int i = 0;
				while (i < 32 && (member.prefixFlags & (1 << i)) == 0)
					i++;
				return i;
			}
		}

		/// <summary>One entry of a channel's ban list: mask, set by, set at.</summary>
		public class BanEntry
		{
			public string Mask;
			public string SetBy;
			public DateTime SetAt;

			public BanEntry(string mask, string by, DateTime at)
			{
				Mask = mask;
				SetBy = by;
				SetAt = at;
			}
		}

		/// <summary>The static half of TextUtil: the name order of notify groups and windows.</summary>
		public partial class TextUtil
		{
			public static int CompareNames(string a, string b)
			{
				return string.Compare(a, b, true);
			}

			public class NameComparer : IComparer
			{
				public int Compare(object a, object b)
				{
					return CompareNames((string)a, (string)b);
				}
			}
		}
	}
}
