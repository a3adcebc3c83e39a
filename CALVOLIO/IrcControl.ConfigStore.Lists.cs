/*
 * Keeps the IRC client's list-style settings as named groups of space-separated text entries
 * inside ConfigStore, and turns some of them into values the UI uses. Each list (recent servers,
 * auto-connect servers, caught URLs, fonts, nick list widths, colors, options) is found with
 * FindGroup by its name, and a group is created when the first entry is added. Entries are matched
 * by their leading word through IrcControl.StartsWithWord, and a removal that leaves a group empty
 * drops the group from Groups and releases it. URL changes are mirrored into owner.urlWindow when
 * that window exists, and can be appended to a log file. Nested classes map panel and alarm
 * settings between integer codes and names or bit fields.
 */
namespace CALVOLIO
{
	using System;
	using System.Text;
	using System.IO;
	using System.Net.Sockets;
	using System.Drawing;
	using System.Drawing.Drawing2D;
	using System.Windows.Forms;
	using Microsoft.Win32;

	public partial class IrcControl : System.Windows.Forms.UserControl { 
		public partial class ConfigStore {     
			/// <summary>
			/// Cap on the recent-server list: AddRecentServer puts each new entry at index 0 and
			/// then trims from the end, so the oldest entries are the ones dropped.
			/// </summary>
			private const int MaxRecentServers = 15;

			/// <summary>
			/// Case-insensitive search for any of the given terms. After that, the items of
			/// HighlightGroup are checked against the lowercased text exactly as stored, so only
			/// lowercase items can match there.
			/// </summary>
			public bool ContainsAnyTerm(string text, params string[] terms) {
				// The text is lowercased once, and each term is lowercased before its IndexOf, so
				// the match ignores case.
				string lowered = text.ToLower();
				if(terms != null) {
					foreach(string term in terms) {
						// Null terms are skipped, and a null terms array just moves on to the
						// HighlightGroup check.
						if(term != null && lowered.IndexOf(term.ToLower()) != -1) return true;
					}
				}
				if(HighlightGroup == null) return false;
				foreach(string term in HighlightGroup.Items) {
					if(lowered.IndexOf(term) != -1) return true;
				}
				return false;
			}
			public void AddRecentServer(bool secure, string server, int port, string password) {
				// Secure and plain servers go in separate groups, so the same host can appear once
				// in each list.
				string groupName = secure ? "RecentSSLServers" : "RecentServers";
				ConfigValue group = FindGroup(groupName);
				if(group == null) {
					group = new ConfigValue(groupName);
					Groups.Add(group);
				}
				// Only the first entry that matches the server is removed, and the loop stops
				// right after the Remove because changing Items during the foreach would break the
				// enumeration.
				foreach(string entry in group.Items) {
					if(IrcControl.StartsWithWord(server, entry, ' ', true)) {
						group.Items.Remove(entry);
						break;
					}
				}
				// The entry starts with the server name, so the match at 43 finds it again on a
				// later call. For example, server "host", port 6667 and no password give "host
				// host 6667".
				StringBuilder line = new StringBuilder();
				line.Append(server);
				line.Append(' ');
				line.Append(server);
				line.Append(' ');
				line.Append(port.ToString());
				if(password != null && password != "") {
					line.Append(' ');
					line.Append(password);
				}
				// The newest entry goes to the front, so the most recently used server is listed
				// first.
				group.Items.Insert(0, line.ToString());
				while(group.Items.Count > MaxRecentServers) group.Items.RemoveAt(group.Items.Count - 1);
			}
			/// <summary>
			/// Unlike the recent list, this group has no size cap and new entries are added at the
			/// end.
			/// </summary>
			public void AddAutoConnect(bool secure, string server, int port, string password) {
				ConfigValue group = FindGroup("AutoConnect");
				if(group == null) {
					group = new ConfigValue("AutoConnect");
					Groups.Add(group);
				}
				StringBuilder line = new StringBuilder();
				// A leading '$' marks a secure server. RemoveAutoConnect and IsAutoConnect build
				// the same prefixed key to find it. For example, a secure "host" on port 6697 is
				// stored as "$host 6697".
				if(secure) line.Append('$');
				line.Append(server);
				// A port of zero or less is left out, so the entry can be just the server name.
				if(port > 0) {
					line.Append(' ');
					line.Append(port.ToString());
				}
				if(password != null && password != "") {
					line.Append(' ');
					line.Append(password);
				}
				string text = line.ToString();
				// The matching key here is the whole new line, with port and password, and not
				// only the server.
				foreach(string entry in group.Items) {
					if(IrcControl.StartsWithWord(text, entry, ' ', true)) {
						group.Items.Remove(entry);
						break;
					}
				}
				group.Items.Add(text);
			}
			public void RemoveAutoConnect(bool secure, string server) {
				ConfigValue group = FindGroup("AutoConnect");
				if(group == null) return;
				// The key carries the same '$' prefix AddAutoConnect stores, so a secure server
				// and a plain server with the same name are different entries.
				string key = secure ? "$" + server : server;
				foreach(string entry in group.Items) {
					if(IrcControl.StartsWithWord(key, entry, ' ', true)) {
						group.Items.Remove(entry);
						// An emptied group is taken out of Groups and released rather than being
						// kept with no items.
						if(group.Items.Count == 0) {
							Groups.Remove(group);
							group.Release();
						}
						return;
					}
				}
			}
			public bool IsAutoConnect(bool secure, string server) {
				ConfigValue group = FindGroup("AutoConnect");
				if(group == null) return false;
				string key = secure ? "$" + server : server;
				foreach(string entry in group.Items) {
					if(IrcControl.StartsWithWord(key, entry, ' ', true)) return true;
				}
				return false;
			}
			public bool CatchUrls(string source, string text) {
				if(text == null || text == "" || GetMaximumUrl() == 0) return false;
				bool added = false;
				int start = 0;
				// A URL ends at the first of these characters. Any other punctuation, a tab or a
				// carriage return stays part of the URL.
				char[] terminators = new char[] { ')', ' ', '\'', '"', '\n' };
				while(true) {
					int schemePos = text.IndexOf("://", start);
					// When "://" sits at index 0 the walk-back is skipped and schemePos stays 0.
					// When it reaches index 0 over letters it stops there.
					if(schemePos > 0) {
						schemePos--;
						for(; schemePos >= 0; schemePos--) {
							if(!char.IsLetter(text[schemePos])) {
								schemePos++;
								break;
							}
							if(schemePos == 0) break;
						}
					}
					int wwwPos = text.IndexOf("www.", start);
					if(schemePos == -1 && wwwPos == -1) break;
					int begin;
					if(schemePos == -1) begin = wwwPos;
					else if(wwwPos == -1) begin = schemePos;
					else if(schemePos < wwwPos) begin = schemePos;
					else if(wwwPos < schemePos) begin = wwwPos;
					else break;
					int end = text.IndexOfAny(terminators, begin);
					string url;
					if(end == -1) {
						url = text.Substring(begin);
						if(begin != wwwPos && url.EndsWith("://") || begin != schemePos && url.EndsWith("www.")) break;
						string prefix = begin == wwwPos ? "http://" : "";
						if(AddUrl(prefix + url.TrimEnd('/') + " " + source + " " + DateTime.Now.ToString("G"))) added = true;
						break;
					}
					url = text.Substring(begin, end - begin);
					// The same bare-prefix check as at 140, but a rejected match here does not
					// stop the scan.
					if((begin == wwwPos || !url.EndsWith("://")) && (begin == schemePos || !url.EndsWith("www."))) {
						string prefix = begin == wwwPos ? "http://" : "";
						if(AddUrl(prefix + url.TrimEnd('/') + " " + source + " " + DateTime.Now.ToString("G"))) added = true;
					}
					// The next search starts at the terminator just found, so a URL already taken
					// is not matched again.
					start = end;
				}
				return added;
			}
			public bool AddUrl(string url) {
				if(url == null || url == "" || GetMaximumUrl() == 0) return false;
				// The URL is normalized before the duplicate check, so entries are compared in
				// their normalized form.
				url = IrcControl.NormalizeUrl(url);
				ConfigValue group = FindGroup("URL");
				if(group != null) {
					foreach(string entry in group.Items) {
						// A URL that already matches a stored entry is rejected and returns false
						// without touching the window or the log.
						if(IrcControl.StartsWithWord(url, entry, ' ', true)) return false;
					}
					// The oldest entries at index 0 are removed, and also taken out of the URL
					// window, until there is room for one more below GetMaximumUrl.
					while(group.Items.Count >= GetMaximumUrl()) {
						if(owner.urlWindow != null) owner.urlWindow.RemoveUrl((string)group.Items[0]);
						group.Items.RemoveAt(0);
					}
				} else {
					group = new ConfigValue("URL");
					Groups.Add(group);
				}
				group.Items.Add(url);
				if(owner.urlWindow != null) {
					owner.urlWindow.AddUrl(url);
					owner.urlWindow.SelectLast();
					owner.urlWindow.UpdateTitle();
					owner.urlWindow.UpdateActivity();
				}
				if(LogUrl) {
					// The log goes to the log folder, or the base folder when none is set. A file
					// that cannot be opened skips the logging but still reports success.
					string path = (GetLogFolder() != null ? GetLogFolder() : GetBaseFolder()) + "URL.log";
					StreamWriter writer;
					try {
						writer = new StreamWriter(path, true, Encoding.Default);
					} catch {
						writer = null;
					}
					if(writer != null) {
						writer.WriteLine(url);
						writer.Close();
					}
				}
				return true;
			}
			public bool RemoveUrl(string url) {
				if(url == null || url == "") return false;
				if(url.IndexOf("://") == -1) url = "http://" + url;
				ConfigValue group = FindGroup("URL");
				if(group == null) return false;
				foreach(string entry in group.Items) {
					if(IrcControl.StartsWithWord(url, entry, ' ', true)) {
						group.Items.Remove(entry);
						if(group.Items.Count == 0) {
							Groups.Remove(group);
							group.Release();
						}
						if(owner.urlWindow != null) {
							owner.urlWindow.RemoveUrl(url);
							owner.urlWindow.UpdateTitle();
							owner.urlWindow.UpdateActivity();
						}
						return true;
					}
				}
				return false;
			}
			public Font GetDefaultFont(string name) {
				// These eight window kinds, compared ignoring case, default to a fixed-width
				// Courier New at size 9. Every other name uses IrcControl.DefaultFontSpec.
				if(string.Compare(name, "Input", true) == 0 || string.Compare(name, "Status", true) == 0 || string.Compare(name, "Channel", true) == 0 || string.Compare(name, "NickList", true) == 0 || string.Compare(name, "Query", true) == 0 || string.Compare(name, "Chat", true) == 0 || string.Compare(name, "UserWindow", true) == 0 || string.Compare(name, "Raw", true) == 0) return ParseFont("\"Courier New\" 9 R 0");
				return ParseFont(IrcControl.DefaultFontSpec);
			}
			public Font GetCustomFont(string name) {
				ConfigValue group = FindGroup("Fonts");
				if(group == null) return null;
				foreach(string entry in group.Items) {
					// Font entries are "name spec". One with nothing after the name and its space
					// is skipped, and the search goes on.
					if(IrcControl.StartsWithWord(name, entry, ' ', true) && entry.Length > name.Length + 1) return ParseFont(entry.Substring(name.Length + 1));
				}
				return null;
			}
			public void ApplyFont(Control control, string name) {
				Remember(control, name);
				Font font = GetCustomFont(name);
				// The control keeps its current font when no custom font is stored.
				if(font != null && control.Font != font) control.Font = font;
			}
			public Font GetFont(string name) {
				Font font = GetCustomFont(name);
				if(font == null) return GetDefaultFont(name);
				return font;
			}
			public void ChooseFont(string name) {
				Font font = GetFont(name);
				owner.fontDialog.Font = font;
				// SetFont runs only when the dialog is confirmed and returns a different font, so
				// cancelling or keeping the same font stores nothing.
				if(owner.fontDialog.ShowDialog() == DialogResult.OK && owner.fontDialog.Font != font) SetFont(owner.fontDialog.Font, name);
			}
			public void ResetFont() {
				// Passes null to the ResetFont overload that takes a name.
				ResetFont(null);
			}
			public void SetNickListWidth(string name, int width) {
				ConfigValue group = FindGroup("NickListWidth");
				if(group == null) {
					group = new ConfigValue("NickListWidth");
					Groups.Add(group);
				}
				// Any earlier width for the name is removed first, so each name keeps one entry,
				// and the new entry goes at the end.
				foreach(string entry in group.Items) {
					if(IrcControl.StartsWithWord(name, entry, ' ', true)) {
						group.Items.Remove(entry);
						break;
					}
				}
				group.Items.Add(name + " " + width.ToString());
			}
			public void RemoveNickListWidth(string name) {
				ConfigValue group = FindGroup("NickListWidth");
				if(group == null) return;
				foreach(string entry in group.Items) {
					if(IrcControl.StartsWithWord(name, entry, ' ', true)) {
						group.Items.Remove(entry);
						if(group.Items.Count == 0) {
							Groups.Remove(group);
							group.Release();
						}
						return;
					}
				}
			}
			public int GetNickListWidth(string name) {
				ConfigValue group = FindGroup("NickListWidth");
				if(group == null) return 0;
				foreach(string entry in group.Items) {
					// Width entries are "name width". For "#chan 150", the text after "#chan "
					// parses to 150. Text that does not parse gives 0, the same as when no entry
					// is found.
					if(IrcControl.StartsWithWord(name, entry, ' ', true) && entry.Length > name.Length + 1) {
						int width;
						try {
							width = int.Parse(entry.Substring(name.Length + 1));
						} catch {
							width = 0;
						}
						return width;
					}
				}
				return 0;
			}
			public Color GetDefaultColor(string name) {
				// Names are compared ignoring case. Each of these has a fixed default color.
				if(string.Compare(name, "NickListPrefix", true) == 0) return Color.Red;
				if(string.Compare(name, "NickListOwn", true) == 0) return Color.FromArgb(127, 0, 0);
				if(string.Compare(name, "NickListNotify", true) == 0) return Color.DarkGreen;
				if(string.Compare(name, "NickListIgnore", true) == 0) return Color.Red;
				if(string.Compare(name, "Highlight", true) == 0) return Color.Blue;
				if(string.Compare(name, "NickHighlight", true) == 0) return Color.FromArgb(212, 0, 0);
				if(string.Compare(name, "Transparent", true) == 0) return Color.Magenta;
				// Any name starting with "Message" takes its default from the palette, looked up
				// by the rest of the name. For example, "MessageJoin" looks up "Join".
				if(string.Compare(name, 0, "Message", 0, 7, true) == 0) return ColorPalette.GetSysColor(name.Substring(7));
				if(string.Compare(name, "TitleFill", true) == 0) return SystemColors.Control;
				string[] whiteFills = new string[] { "InputFill", "StatusFill", "ChannelFill", "NickListFill", "QueryFill", "ChannelListFill", "LinkListFill", "ChatFill", "UserWindowFill", "TreeFill", "NotifyFill", "IgnoreFill", "FilesFill", "TransfersFill", "RawFill", "EventsFill", "URLFill" };
				foreach(string fill in whiteFills) {
					if(string.Compare(name, fill, true) == 0) return Color.White;
				}
				string[] blackTexts = new string[] { "TitleText", "InputText", "NickListText", "ChannelListText", "LinkListText", "TreeText", "NotifyText", "IgnoreText", "FilesText", "TransfersText", "EventsText", "URLText" };
				foreach(string text in blackTexts) {
					if(string.Compare(name, text, true) == 0) return Color.Black;
				}
				// Color.Empty means there is no default. GetColor returns it as is for unknown
				// names.
				return Color.Empty;
			}
			public Color GetCustomColor(string name) {
				ConfigValue group = FindGroup("Colors");
				if(group == null) return Color.Empty;
				foreach(string entry in group.Items) {
					// Color entries are "name value", and the value is parsed with ParseColor.
					if(IrcControl.StartsWithWord(name, entry, ' ', true) && entry.Length > name.Length + 1) return ParseColor(entry.Substring(name.Length + 1));
				}
				return Color.Empty;
			}
			public void ApplyColor(Control control, string name) {
				Remember(control, name);
				Color color = GetCustomColor(name);
				if(color == Color.Empty) return;
				// Names ending in "Text" (case-sensitive) set the foreground color, and all others
				// set the background color.
				if(name.EndsWith("Text")) {
					if(control.ForeColor != color) control.ForeColor = color;
				} else if(control.BackColor != color) {
					control.BackColor = color;
				}
			}
			public Color GetColor(string name) {
				Color color = GetCustomColor(name);
				if(color == Color.Empty) return GetDefaultColor(name);
				return color;
			}
			public void ChooseColor(string name) {
				Color color = GetColor(name);
				owner.colorDialog.Color = color;
				// Like ChooseFont, SetColor runs only on OK with a changed color.
				if(owner.colorDialog.ShowDialog() == DialogResult.OK && owner.colorDialog.Color != color) SetColor(owner.colorDialog.Color, name);
			}
			public void ResetColor() {
				ResetColor(null);
			}
			/// <summary>
			/// Returns the text after "name " in the matching DoubleClickGroup entry, or null if there
			/// is none.
			/// </summary>
			public string GetOptionValue(string name) {
				if(DoubleClickGroup == null) return null;
				foreach(string entry in DoubleClickGroup.Items) {
					if(IrcControl.StartsWithWord(name, entry, ' ', true) && entry.Length > name.Length + 1) return entry.Substring(name.Length + 1);
				}
				return null;
			}
			static ConfigStore() {
				// Every configuration key name, in a fixed order.
				keyNames = new string[] {
					"ConfigVersion", "LicenseName", "LicenseKey", "Beginner", "LoadServers",
					"Nick", "AltNick", "User", "Comment", "QuitMessage",
					"MainPanelStyle", "VerticalPanelStyle", "VerticalPanelDocking", "VerticalPanelWidth", "HorizontalPanelStyle",
					"HorizontalPanelDocking", "HorizontalPanelHeight", "DefaultPanelTree", "DefaultPanelNotify", "DefaultPanelIgnore",
					"DefaultPanelBrowser", "DefaultPanelFiles", "DefaultPanelStatus", "DefaultPanelChannel", "DefaultPanelQuery",
					"DefaultPanelChannelList", "DefaultPanelLinkList", "DefaultPanelChat", "DefaultPanelUserWindow", "DefaultPanelTransfers",
					"DefaultPanelRaw", "DefaultPanelEvents", "DefaultPanelURL", "GroupChannel", "GroupQuery",
					"GroupChat", "GroupUserWindow", "PanelLinked", "PanelSorted", "PanelMultiLine",
					"PanelBalloon", "ShowTree", "ShowNotify", "ShowIgnore", "ShowBrowser",
					"ShowFiles", "ShowTransfers", "ShowRaw", "ShowEvents", "ShowURL",
					"WindowState", "WindowLocation", "WindowSize", "WindowOnTop", "WindowOpacity",
					"WindowTransparency", "WindowToolBar", "WindowStatusBar", "WindowStatusBarSelection", "WindowShowInTaskBar",
					"WindowTrayIcon", "ProxyType", "ProxyHost", "ProxyPort", "ProxyUser",
					"ProxyPassword", "Proxy", "ServerThroughProxy", "ChatThroughProxy", "TransfersThroughProxy",
					"Ident", "IdentPort", "IdentShowRequests", "ConnectionRetry", "ConnectionRetryTimeout",
					"AutoReconnect", "AutoAway", "AutoAwayTimeout", "RedirectToActiveInvite", "RedirectToActiveNotice",
					"RedirectToActiveNotify", "RedirectToActiveWhois", "RedirectToActiveCTCP", "RedirectToActiveDNS", "RedirectToActiveIdent",
					"RedirectToActiveDCC", "ShowPingPong", "PingServer", "SkipMOTD", "ModeInvisible",
					"IgnoreCTCP", "RecoverNick", "FilterChannelTopic", "FilterChannelQuit", "FilterChannelJoin",
					"FilterChannelPart", "FilterChannelKick", "FilterChannelMode", "FilterChannelNickChange", "FilterChannelUserHost",
					"NickList", "NickListWidth", "NickListColors", "NickListAutoFocus", "NickListBalloon",
					"AutoJoinOnInvite", "AutoRejoinOnReconnect", "AutoRejoinOnKick", "PrefixNick", "ChannelStats",
					"HideChannelKey", "IgnoreKick", "InputLines", "RecallLines", "BufferedLines",
					"AutoLog", "DirectoryLog", "CatchURL", "MaximumURL", "LogURL",
					"TimeStamp", "Highlight", "HighlightOwnNick", "HighlightWindow", "FileSoundOne",
					"FileSoundTwo", "FileSoundThree", "FileSoundFour", "FileSoundFive", "FileSoundSix",
					"PCSpeaker", "AlarmNewData", "AlarmHighlight", "AlarmNotice", "AlarmDisconnected",
					"AlarmInvited", "AlarmKicked", "AlarmNewQuery", "AlarmChatRequest", "AlarmChatDisconnected",
					"AlarmReceiveRequest", "AlarmReceiveDone", "AlarmSendDone", "AlarmNotifyOnline", "AlarmNotifyOffline",
					"ActionChatRequest", "ActionReceiveRequest", "DirectoryReceive", "DirectorySend", "TransfersClearCompleted",
					"TransfersClearIncomplete", "TransfersTimeout", "ListeningPortFirst", "ListeningPortLast", "DCCServer",
					"DCCServerPort", "DCCServerChat", "DCCServerSend", "OutsideIP", "FilesShowLocation",
					"FilesShowTree", "FilesShowStatusBar", "FilesTrueIcons", "BrowserInternal", "BrowserShowFavorites",
					"BrowserSortFavoritesByName", "BrowserShowStatusBar", "LockCode", "LockOnStart", "WhoisOnQuery",
					"NewQueryToBack", "HostMaskLevel", "WhoOnJoinLimit", "ConfirmExit", "SpareMemory",
					"SocketKeepAlive", "SaveOnExit"
				};
				// A subset of keyNames that covers panel layout, window state, the nick list and
				// the input lines.
				panelNames = new string[] {
					"MainPanelStyle", "VerticalPanelStyle", "VerticalPanelDocking", "VerticalPanelWidth", "HorizontalPanelStyle",
					"HorizontalPanelDocking", "HorizontalPanelHeight", "DefaultPanelTree", "DefaultPanelNotify", "DefaultPanelIgnore",
					"DefaultPanelBrowser", "DefaultPanelFiles", "DefaultPanelStatus", "DefaultPanelChannel", "DefaultPanelQuery",
					"DefaultPanelChannelList", "DefaultPanelLinkList", "DefaultPanelChat", "DefaultPanelUserWindow", "DefaultPanelTransfers",
					"DefaultPanelRaw", "DefaultPanelEvents", "DefaultPanelURL", "GroupChannel", "GroupQuery",
					"GroupChat", "GroupUserWindow", "PanelLinked", "PanelSorted", "PanelMultiLine",
					"PanelBalloon", "ShowTree", "ShowNotify", "ShowIgnore", "ShowBrowser",
					"ShowFiles", "ShowTransfers", "ShowRaw", "ShowEvents", "ShowURL",
					"WindowState", "WindowLocation", "WindowSize", "WindowOnTop", "WindowOpacity",
					"WindowTransparency", "WindowToolBar", "WindowStatusBar", "WindowStatusBarSelection", "WindowShowInTaskBar",
					"WindowTrayIcon", "NickList", "NickListWidth", "InputLines"
				};
			}
			/// <summary>
			/// Maps the VerticalPanelDocking and HorizontalPanelDocking codes 0 to 5 to their names
			/// and back. GetName returns null and Parse returns -1 for anything outside the set.
			/// Parse ignores case, and a null name also gives -1.
			/// </summary>
			public class PanelDocking {	
				public const int TopTab = 0;
				public const int BottomTab = 1;
				public const int TopButton = 2;
				public const int BottomButton = 3;
				public const int TopFlatButton = 4;
				public const int BottomFlatButton = 5;
				public static string GetName(int value) {		
					if(value == 0) return "TopTab";
					if(value == 1) return "BottomTab";
					if(value == 2) return "TopButton";					
					if(value == 3) return "BottomButton";
					if(value == 4) return "TopFlatButton";
					if(value == 5) return "BottomFlatButton";					
					return null;
				}
				public static int Parse(string name) {
					if(string.Compare(name, "TopTab", true) == 0) return 0;
					if(string.Compare(name, "BottomTab", true) == 0) return 1;
					if(string.Compare(name, "TopButton", true) == 0) return 2;
					if(string.Compare(name, "BottomButton", true) == 0) return 3;
					if(string.Compare(name, "TopFlatButton", true) == 0) return 4;
					if(string.Compare(name, "BottomFlatButton", true) == 0) return 5;
					return -1;
				}
			}
			/// <summary>
			/// Codes 0 to 3 for where a default panel goes, with the same GetName and Parse round
			/// trip as PanelDocking.
			/// </summary>
			public class DefaultPanelKind {
				public const int Main = 0;
				public const int Vertical = 1;
				public const int Horizontal = 2;
				public const int Free = 3;
				public static string GetName(int value) {		
					if(value == 0) return "Main";
					if(value == 1) return "Vertical";
					if(value == 2) return "Horizontal";				
					if(value == 3) return "Free";					
					return null;
				}
				public static int Parse(string name) {
					if(string.Compare(name, "Main", true) == 0) return 0;
					if(string.Compare(name, "Vertical", true) == 0) return 1;
					if(string.Compare(name, "Horizontal", true) == 0) return 2;				
					if(string.Compare(name, "Free", true) == 0) return 3;
					return -1;
				}
			}		
			/// <summary>
			/// Codes 0 to 2 for the docking side. An unknown value gives null, and an unknown name
			/// gives -1.
			/// </summary>
			public class DockSide {
				public const int None = 0;
				public const int Right = 1;
				public const int Left = 2;				
				public static string GetName(int value) {
					if(value == 0) return "None";
					if(value == 1) return "Right";
					if(value == 2) return "Left";
					return null;
				}
				public static int Parse(string name) {
					if(string.Compare(name, "None", true) == 0) return 0;
					if(string.Compare(name, "Right", true) == 0) return 1;
					if(string.Compare(name, "Left", true) == 0) return 2;
					return -1;
				}
			}
			public partial class AlarmKind {
				/// <summary>
				/// Alarm flags keep a style in the low three bits and a separate flag in bit 8.
				/// StyleEight has the same value as that flag bit, so GetStyle masks it away.
				/// </summary>
				public const int StyleNone = 0;
				public const int StyleOne = 1;
				public const int StyleTwo = 2;
				public const int StyleThree = 3;
				public const int StyleFour = 4;
				public const int StyleFive = 5;			
				public const int StyleSix = 6;			
				public const int StyleEight = 8;
				public static int GetStyle(int flags) {
					// For example, flags 13 (8 | 5) give style 5, and HasSideFlag returns true for
					// them.
					return flags & 7;
				}
				public static bool HasStyle(int flags) {
					if((flags & 7) != 0) return true;
					return false;
				}
				public static bool HasSideFlag(int flags) {
					if((flags & 8) != 0) return true;
					return false;
				}				
				public static int WithSideFlag(int flags, bool side) {
					// When side is false the flags come back unchanged, so a bit 8 that is already
					// set is not cleared.
					if(!side) return flags;
					return flags | 8;
				}				
			}
		}
	}    
}
