/*
 * Applies one configuration name/value pair to the ConfigStore by comparing the name, ignoring
 * case, against a long else-if chain of known keys. The first key that matches is the only one
 * handled, and a name that matches none is ignored. Each branch turns the text into the setting's
 * type: on/off flags through ParseOnOff, integers through Int32.Parse, and named choices through
 * the nested kind parsers. It then either assigns a field or calls a setter. Most keys are
 * independent, but ConfigVersion and the listening port pair depend on values already stored, so
 * the order in which pairs arrive can change the result.
 */
using System;
using System.Net.Sockets;
using System.Windows.Forms;

namespace CALVOLIO
{
	public partial class IrcControl : UserControl
	{
		public partial class ConfigStore
		{
			/// <summary>
			/// Handles exactly one pair per call and returns nothing; the caller gets no signal
			/// when a name is unknown or a value is rejected, so the only visible result is the
			/// store's state afterwards.
			/// </summary>
			public void ApplyConfigSetting(String name,String value) {
				// Each comparison uses the ignore-case overload of String.Compare and tests for
				// zero, so "nick", "NICK" and "Nick" all select the same branch; only the name is
				// matched this way, and the value's case matters only where a branch compares it.
				if(String.Compare(name,"ConfigVersion",true)==0) {
					// Only the first successfully parsed ConfigVersion is kept: once it is
					// non-zero, later ConfigVersion pairs are skipped, so a file with "3" followed
					// by "5" ends at 3.
					if(ConfigVersion==0) {
						try {
							// A failed parse (null, non-numeric or out of Int32 range) is
							// swallowed and leaves ConfigVersion at 0, so a later ConfigVersion
							// pair can still set it; an explicit "0" also leaves it open.
							ConfigVersion=Int32.Parse(value);
						} catch (Exception) {}
					}
				} else if(String.Compare(name,"LicenseName",true)==0) {
					// The licence text is handed to the setter unparsed, so any checking of it
					// happens inside SetTitle and SetKey.
					SetTitle(value);
				} else if(String.Compare(name,"LicenseKey",true)==0) {
					SetKey(value);
				} else if(String.Compare(name,"Beginner",true)==0) {
					// ParseOnOff receives the current value together with the text, and its result
					// replaces the field; the same pattern is repeated for every on/off key below,
					// using the getter where the flag lives behind a Get/Set pair.
					Beginner=ParseOnOff(Beginner,value);
				} else if(String.Compare(name,"LoadServers",true)==0) {
					LoadServers=ParseOnOff(LoadServers,value);
				} else if(String.Compare(name,"Nick",true)==0) {
					SetNickname(value);
				} else if(String.Compare(name,"AltNick",true)==0) {
					SetAltNickname(value);
				} else if(String.Compare(name,"User",true)==0) {
					SetUserName(value);
				} else if(String.Compare(name,"Comment",true)==0) {
					SetRealName(value);
				} else if(String.Compare(name,"QuitMessage",true)==0) {
					SetQuitMessage(value);
				} else if(String.Compare(name,"MainPanelStyle",true)==0) {
					// PanelDocking.Parse returns -1 for text it does not recognise, and that case
					// leaves the current style untouched instead of applying a default.
					Int32 style=ConfigStore.PanelDocking.Parse(value);
					if(style!=-1) {
						SetStyle(style);
					}
				} else if(String.Compare(name,"VerticalPanelStyle",true)==0) {
					Int32 style=ConfigStore.PanelDocking.Parse(value);
					if(style!=-1) {
						SetVerticalPanelStyle(style);
					}
				} else if(String.Compare(name,"VerticalPanelDocking",true)==0) {
					// Only "Right", ignoring case, docks the vertical panel right; any other
					// value, including a misspelling or an empty string, docks it left rather than
					// keeping the previous side.
					if(String.Compare(value,"Right",true)==0) {
						SetVerticalPanelDocking(DockStyle.Right);
					} else {
						SetVerticalPanelDocking(DockStyle.Left);
					}
				} else if(String.Compare(name,"VerticalPanelWidth",true)==0) {
					// A width that parses is passed as is, with no range check in this method; one
					// that does not parse, for example "wide", resets the width to 144.
					try {
						SetPanelWidth(Int32.Parse(value));
					} catch (Exception) {
						SetPanelWidth(144);
					}
				} else if(String.Compare(name,"HorizontalPanelStyle",true)==0) {
					Int32 style=ConfigStore.PanelDocking.Parse(value);
					if(style!=-1) {
						SetHorizontalPanelStyle(style);
					}
				} else if(String.Compare(name,"HorizontalPanelDocking",true)==0) {
					// Only "Top", ignoring case, docks the horizontal panel at the top; every
					// other value, including unknown text, selects Bottom.
					if(String.Compare(value,"Top",true)==0) {
						SetHorizontalPanelDocking(DockStyle.Top);
					} else {
						SetHorizontalPanelDocking(DockStyle.Bottom);
					}
				} else if(String.Compare(name,"HorizontalPanelHeight",true)==0) {
					// An unparsable height resets the panel height to 114, mirroring the width
					// branch, instead of keeping the previous height.
					try {
						SetPanelHeight(Int32.Parse(value));
					} catch (Exception) {
						SetPanelHeight(114);
					}
				} else if(String.Compare(name,"DefaultPanelTree",true)==0) {
					// Each DefaultPanel key maps a panel name to an integer through
					// DefaultPanelKind.Parse; -1 marks an unknown name and keeps the stored
					// choice, so a bad value for one panel does not disturb the others.
					Int32 panel=ConfigStore.DefaultPanelKind.Parse(value);
					if(panel!=-1) {
						DefaultPanelTree=panel;
					}
				} else if(String.Compare(name,"DefaultPanelNotify",true)==0) {
					Int32 panel=ConfigStore.DefaultPanelKind.Parse(value);
					if(panel!=-1) {
						DefaultPanelNotify=panel;
					}
				} else if(String.Compare(name,"DefaultPanelIgnore",true)==0) {
					Int32 panel=ConfigStore.DefaultPanelKind.Parse(value);
					if(panel!=-1) {
						DefaultPanelIgnore=panel;
					}
				} else if(String.Compare(name,"DefaultPanelBrowser",true)==0) {
					Int32 panel=ConfigStore.DefaultPanelKind.Parse(value);
					if(panel!=-1) {
						DefaultPanelBrowser=panel;
					}
				} else if(String.Compare(name,"DefaultPanelFiles",true)==0) {
					Int32 panel=ConfigStore.DefaultPanelKind.Parse(value);
					if(panel!=-1) {
						DefaultPanelFiles=panel;
					}
				} else if(String.Compare(name,"DefaultPanelStatus",true)==0) {
					Int32 panel=ConfigStore.DefaultPanelKind.Parse(value);
					if(panel!=-1) {
						DefaultPanelStatus=panel;
					}
				} else if(String.Compare(name,"DefaultPanelChannel",true)==0) {
					Int32 panel=ConfigStore.DefaultPanelKind.Parse(value);
					if(panel!=-1) {
						DefaultPanelChannel=panel;
					}
				} else if(String.Compare(name,"DefaultPanelQuery",true)==0) {
					Int32 panel=ConfigStore.DefaultPanelKind.Parse(value);
					if(panel!=-1) {
						DefaultPanelQuery=panel;
					}
				} else if(String.Compare(name,"DefaultPanelChannelList",true)==0) {
					Int32 panel=ConfigStore.DefaultPanelKind.Parse(value);
					if(panel!=-1) {
						DefaultPanelChannelList=panel;
					}
				} else if(String.Compare(name,"DefaultPanelLinkList",true)==0) {
					Int32 panel=ConfigStore.DefaultPanelKind.Parse(value);
					if(panel!=-1) {
						DefaultPanelLinkList=panel;
					}
				} else if(String.Compare(name,"DefaultPanelChat",true)==0) {
					Int32 panel=ConfigStore.DefaultPanelKind.Parse(value);
					if(panel!=-1) {
						DefaultPanelChat=panel;
					}
				} else if(String.Compare(name,"DefaultPanelUserWindow",true)==0) {
					Int32 panel=ConfigStore.DefaultPanelKind.Parse(value);
					if(panel!=-1) {
						DefaultPanelUserWindow=panel;
					}
				} else if(String.Compare(name,"DefaultPanelTransfers",true)==0) {
					Int32 panel=ConfigStore.DefaultPanelKind.Parse(value);
					if(panel!=-1) {
						DefaultPanelTransfers=panel;
					}
				} else if(String.Compare(name,"DefaultPanelRaw",true)==0) {
					Int32 panel=ConfigStore.DefaultPanelKind.Parse(value);
					if(panel!=-1) {
						DefaultPanelRaw=panel;
					}
				} else if(String.Compare(name,"DefaultPanelEvents",true)==0) {
					Int32 panel=ConfigStore.DefaultPanelKind.Parse(value);
					if(panel!=-1) {
						DefaultPanelEvents=panel;
					}
				} else if(String.Compare(name,"DefaultPanelURL",true)==0) {
					Int32 panel=ConfigStore.DefaultPanelKind.Parse(value);
					if(panel!=-1) {
						DefaultPanelUrl=panel;
					}
				} else if(String.Compare(name,"GroupChannel",true)==0) {
					GroupChannel=ParseOnOff(GroupChannel,value);
				} else if(String.Compare(name,"GroupQuery",true)==0) {
					// The `this.` qualifier here and in later branches changes nothing; it reads
					// and writes the same member as the unqualified form.
					this.GroupQuery=ParseOnOff(this.GroupQuery,value);
				} else if(String.Compare(name,"GroupChat",true)==0) {
					GroupChat=ParseOnOff(GroupChat,value);
				} else if(String.Compare(name,"GroupUserWindow",true)==0) {
					GroupUserWindow=ParseOnOff(GroupUserWindow,value);
				} else if(String.Compare(name,"PanelLinked",true)==0) {
					// Flags kept behind Get/Set pairs are read through the getter and written
					// through the setter, so whatever the setter does as a side effect also
					// happens when a configuration file is loaded.
					SetPanelLinked(ParseOnOff(GetPanelLinked(),value));
				} else if(String.Compare(name,"PanelSorted",true)==0) {
					this.SetPanelSorted(ParseOnOff(GetPanelSorted(),value));
				} else if(String.Compare(name,"PanelMultiLine",true)==0) {
					SetPanelMultiLine(ParseOnOff(GetPanelMultiLine(),value));
				} else if(String.Compare(name,"PanelBalloon",true)==0) {
					this.SetPanelBalloon(ParseOnOff(this.GetPanelBalloon(),value));
				} else if(String.Compare(name,"ShowTree",true)==0) {
					this.SetShowTree(ParseOnOff(GetShowTree(),value));
				} else if(String.Compare(name,"ShowNotify",true)==0) {
					this.SetShowNotify(ParseOnOff(GetShowNotify(),value));
				} else if(String.Compare(name,"ShowIgnore",true)==0) {
					this.SetShowIgnore(ParseOnOff(GetShowIgnore(),value));
				} else if(String.Compare(name,"ShowBrowser",true)==0) {
					this.SetShowBrowser(ParseOnOff(GetShowBrowser(),value));
				} else if(String.Compare(name,"ShowFiles",true)==0) {
					SetShowFiles(ParseOnOff(GetShowFiles(),value));
				} else if(String.Compare(name,"ShowTransfers",true)==0) {
					this.SetShowTransfers(ParseOnOff(GetShowTransfers(),value));
				} else if(String.Compare(name,"ShowRaw",true)==0) {
					SetShowRaw(ParseOnOff(this.GetShowRaw(),value));
				} else if(String.Compare(name,"ShowEvents",true)==0) {
					SetShowEvents(ParseOnOff(this.GetShowEvents(),value));
				} else if(String.Compare(name,"ShowURL",true)==0) {
					SetShowUrl(ParseOnOff(GetShowUrl(),value));
				} else if(String.Compare(name,"WindowState",true)==0) {
					// The window state is set only for the three exact names, ignoring case; any
					// other text leaves the current state as it was, because there is no final
					// else.
					if(String.Compare(value,"Normal",true)==0) {
						SetWindowState(FormWindowState.Normal);
					} else if(String.Compare(value,"Minimized",true)==0) {
						SetWindowState(FormWindowState.Minimized);
					} else if(String.Compare(value,"Maximized",true)==0) {
						SetWindowState(FormWindowState.Maximized);
					}
				} else if(String.Compare(name,"WindowLocation",true)==0) {
					// Location and size arrive as raw strings and are parsed inside SetPosition
					// and SetSize, not here.
					SetPosition(value);
				} else if(String.Compare(name,"WindowSize",true)==0) {
					SetSize(value);
				} else if(String.Compare(name,"WindowOnTop",true)==0) {
					SetTopMost(ParseOnOff(GetTopMost(),value));
				} else if(String.Compare(name,"WindowOpacity",true)==0) {
					// An unparsable opacity resets it to 100; a number that parses is handed on
					// unchanged, so any clamping to a percentage range would have to happen in
					// SetOpacityPercent.
					try {
						SetOpacityPercent(Int32.Parse(value));
					} catch (Exception) {
						SetOpacityPercent(100);
					}
				} else if(String.Compare(name,"WindowTransparency",true)==0) {
					SetTransparencyEnabled(ParseOnOff(GetTransparencyEnabled(),value));
				} else if(String.Compare(name,"WindowToolBar",true)==0) {
					SetShowToolBar(ParseOnOff(GetShowToolBar(),value));
				} else if(String.Compare(name,"WindowStatusBar",true)==0) {
					SetShowStatusBar(ParseOnOff(this.GetShowStatusBar(),value));
				} else if(String.Compare(name,"WindowStatusBarSelection",true)==0) {
					// The status bar selection is looked up by panel name in
					// StatusBarController.PanelNames; -1 means no such name and keeps the current
					// selection.
					Int32 selection=CALVOLIO.IrcControl.StatusBarController.PanelNames.GetPanelIndex(value);
					if(selection!=-1) {
						StatusBarSelection=selection;
					}
				} else if(String.Compare(name,"WindowShowInTaskBar",true)==0) {
					SetShowInTaskBar(ParseOnOff(GetShowInTaskBar(),value));
				} else if(String.Compare(name,"WindowTrayIcon",true)==0) {
					SetTrayIcon(ParseOnOff(this.GetTrayIcon(),value));
				} else if(String.Compare(name,"Proxy",true)==0) {
					SetUseProxy(ParseOnOff(this.GetUseProxy(),value));
				} else if(String.Compare(name,"ProxyType",true)==0) {
					// SocketConnection.ProxyType.Parse maps the proxy type name to an integer, and
					// -1 leaves the stored proxy type unchanged.
					Int32 proxyType=CALVOLIO.SocketConnection.ProxyType.Parse(value);
					if(proxyType!=-1) {
						ProxyType=proxyType;
					}
				} else if(String.Compare(name,"ProxyHost",true)==0) {
					// Proxy host, user and password are stored exactly as given, including empty
					// strings, with no parsing or trimming in this method.
					ProxyHost=value;
				} else if(String.Compare(name,"ProxyPort",true)==0) {
					// A failed parse keeps the previous ProxyPort, and the check that follows runs
					// in both cases.
					try {
						ProxyPort=Int32.Parse(value);
					} catch (Exception) {}
					// Negative ports are clamped to 0, so "-5" is stored as 0; values above the
					// TCP port range are not limited here.
					if(ProxyPort<0) {
						ProxyPort=0;
					}
				} else if(String.Compare(name,"ProxyUser",true)==0) {
					ProxyUser=value;
				} else if(String.Compare(name,"ProxyPassword",true)==0) {
					ProxyPassword=value;
				} else if(String.Compare(name,"ServerThroughProxy",true)==0) {
					ServerThroughProxy=ParseOnOff(ServerThroughProxy,value);
				} else if(String.Compare(name,"ChatThroughProxy",true)==0) {
					ChatThroughProxy=ParseOnOff(ChatThroughProxy,value);
				} else if(String.Compare(name,"TransfersThroughProxy",true)==0) {
					TransfersThroughProxy=ParseOnOff(TransfersThroughProxy,value);
				} else if(String.Compare(name,"Ident",true)==0) {
					// The ident name is converted by IdentServer2.IdentFormats.FromName, and
					// SetIdentMode is called only when the result is not -1.
					Int32 identMode=CALVOLIO.IrcControl.IdentServer2.IdentFormats.FromName(value);
					if(identMode!=-1) {
						SetIdentMode(identMode);
					}
				} else if(String.Compare(name,"IdentPort",true)==0) {
					// From here on most numeric keys use an empty catch, so text that does not
					// parse leaves the previous value in place rather than falling back to a
					// default.
					try {
						SetIdentPort(Int32.Parse(value));
					} catch (Exception) {}
				} else if(String.Compare(name,"IdentShowRequests",true)==0) {
					IdentShowRequests=ParseOnOff(IdentShowRequests,value);
				} else if(String.Compare(name,"ConnectionRetry",true)==0) {
					// Retry count and timeout are stored as parsed, with no bounds applied in this
					// method, so zero or negative values pass straight through.
					try {
						ConnectionRetry=Int32.Parse(value);
					} catch (Exception) {}
				} else if(String.Compare(name,"ConnectionRetryTimeout",true)==0) {
					try {
						ConnectionRetryTimeout=Int32.Parse(value);
					} catch (Exception) {}
				} else if(String.Compare(name,"AutoReconnect",true)==0) {
					AutoReconnect=ParseOnOff(AutoReconnect,value);
				} else if(String.Compare(name,"AutoAway",true)==0) {
					AutoAway=ParseOnOff(AutoAway,value);
				} else if(String.Compare(name,"AutoAwayTimeout",true)==0) {
					try {
						AutoAwayTimeout=Int32.Parse(value);
					} catch (Exception) {}
				} else if(String.Compare(name,"RedirectToActiveInvite",true)==0) {
					RedirectToActiveInvite=ParseOnOff(RedirectToActiveInvite,value);
				} else if(String.Compare(name,"RedirectToActiveNotice",true)==0) {
					RedirectToActiveNotice=ParseOnOff(RedirectToActiveNotice,value);
				} else if(String.Compare(name,"RedirectToActiveNotify",true)==0) {
					RedirectToActiveNotify=ParseOnOff(RedirectToActiveNotify,value);
				} else if(String.Compare(name,"RedirectToActiveWhois",true)==0) {
					this.RedirectToActiveWhois=ParseOnOff(this.RedirectToActiveWhois,value);
				} else if(String.Compare(name,"RedirectToActiveCTCP",true)==0) {
					RedirectToActiveCtcp=ParseOnOff(RedirectToActiveCtcp,value);
				} else if(String.Compare(name,"RedirectToActiveDNS",true)==0) {
					RedirectToActiveDns=ParseOnOff(RedirectToActiveDns,value);
				} else if(String.Compare(name,"RedirectToActiveIdent",true)==0) {
					RedirectToActiveIdent=ParseOnOff(RedirectToActiveIdent,value);
				} else if(String.Compare(name,"RedirectToActiveDCC",true)==0) {
					RedirectToActiveDcc=ParseOnOff(RedirectToActiveDcc,value);
				} else if(String.Compare(name,"ShowPingPong",true)==0) {
					ShowPingPong=ParseOnOff(ShowPingPong,value);
				} else if(String.Compare(name,"PingServer",true)==0) {
					PingServer=ParseOnOff(PingServer,value);
				} else if(String.Compare(name,"SkipMOTD",true)==0) {
					SkipMotd=ParseOnOff(SkipMotd,value);
				} else if(String.Compare(name,"ModeInvisible",true)==0) {
					ModeInvisible=ParseOnOff(ModeInvisible,value);
				} else if(String.Compare(name,"IgnoreCTCP",true)==0) {
					IgnoreCtcp=ParseOnOff(IgnoreCtcp,value);
				} else if(String.Compare(name,"RecoverNick",true)==0) {
					SetRecoverNick(ParseOnOff(this.GetRecoverNick(),value));
				} else if(String.Compare(name,"FilterChannelTopic",true)==0) {
					FilterChannelTopic=ParseOnOff(FilterChannelTopic,value);
				} else if(String.Compare(name,"FilterChannelQuit",true)==0) {
					FilterChannelQuit=ParseOnOff(FilterChannelQuit,value);
				} else if(String.Compare(name,"FilterChannelJoin",true)==0) {
					FilterChannelJoin=ParseOnOff(FilterChannelJoin,value);
				} else if(String.Compare(name,"FilterChannelPart",true)==0) {
					FilterChannelPart=ParseOnOff(FilterChannelPart,value);
				} else if(String.Compare(name,"FilterChannelKick",true)==0) {
					FilterChannelKick=ParseOnOff(FilterChannelKick,value);
				} else if(String.Compare(name,"FilterChannelMode",true)==0) {
					FilterChannelMode=ParseOnOff(FilterChannelMode,value);
				} else if(String.Compare(name,"FilterChannelNickChange",true)==0) {
					FilterChannelNickChange=ParseOnOff(FilterChannelNickChange,value);
				} else if(String.Compare(name,"FilterChannelUserHost",true)==0) {
					FilterChannelUserHost=ParseOnOff(FilterChannelUserHost,value);
				} else if(String.Compare(name,"NickList",true)==0) {
					// DockSide.Parse returns -1 for an unknown side, which skips SetNickList and
					// keeps the current nick list placement.
					Int32 dockSide=CALVOLIO.IrcControl.ConfigStore.DockSide.Parse(value);
					if(dockSide!=-1) {
						SetNickList(dockSide);
					}
				} else if(String.Compare(name,"NickListWidth",true)==0) {
					// A width that is not a number falls back to DefaultColumnCount instead of
					// keeping the old width.
					try {
						SetNickListWidth(Int32.Parse(value));
					} catch (Exception) {
						SetNickListWidth(IrcControl.DefaultColumnCount);
					}
				} else if(String.Compare(name,"NickListColors",true)==0) {
					SetNickListColors(ParseOnOff(GetNickListColors(),value));
				} else if(String.Compare(name,"NickListAutoFocus",true)==0) {
					NickListAutoFocus=ParseOnOff(NickListAutoFocus,value);
				} else if(String.Compare(name,"NickListBalloon",true)==0) {
					NickListBalloon=ParseOnOff(NickListBalloon,value);
				} else if(String.Compare(name,"AutoJoinOnInvite",true)==0) {
					AutoJoinOnInvite=ParseOnOff(AutoJoinOnInvite,value);
				} else if(String.Compare(name,"AutoRejoinOnReconnect",true)==0) {
					AutoRejoinOnReconnect=ParseOnOff(AutoRejoinOnReconnect,value);
				} else if(String.Compare(name,"AutoRejoinOnKick",true)==0) {
					AutoRejoinOnKick=ParseOnOff(AutoRejoinOnKick,value);
				} else if(String.Compare(name,"PrefixNick",true)==0) {
					PrefixNick=ParseOnOff(PrefixNick,value);
				} else if(String.Compare(name,"ChannelStats",true)==0) {
					SetChannelStats(ParseOnOff(GetChannelStats(),value));
				} else if(String.Compare(name,"HideChannelKey",true)==0) {
					SetHideChannelKey(ParseOnOff(GetHideChannelKey(),value));
				} else if(String.Compare(name,"IgnoreKick",true)==0) {
					IgnoreKick=ParseOnOff(IgnoreKick,value);
				} else if(String.Compare(name,"InputLines",true)==0) {
					// Input, recall and buffered line counts go through their setters only when
					// the text parses; invalid text keeps the existing counts.
					try {
						SetInputLines(Int32.Parse(value));
					} catch (Exception) {}
				} else if(String.Compare(name,"RecallLines",true)==0) {
					try {
						SetRecallLines(Int32.Parse(value));
					} catch (Exception) {}
				} else if(String.Compare(name,"BufferedLines",true)==0) {
					try {
						SetBufferedLines(Int32.Parse(value));
					} catch (Exception) {}
				} else if(String.Compare(name,"AutoLog",true)==0) {
					SetAutoLog(ParseOnOff(GetAutoLog(),value));
				} else if(String.Compare(name,"DirectoryLog",true)==0) {
					// The log folder path is passed unparsed, so whatever checking the path gets
					// happens inside SetLogFolder.
					SetLogFolder(value);
				} else if(String.Compare(name,"CatchURL",true)==0) {
					CatchUrl=ParseOnOff(CatchUrl,value);
				} else if(String.Compare(name,"MaximumURL",true)==0) {
					try {
						SetMaximumUrl(Int32.Parse(value));
					} catch (Exception) {}
				} else if(String.Compare(name,"LogURL",true)==0) {
					LogUrl=ParseOnOff(LogUrl,value);
				} else if(String.Compare(name,"TimeStamp",true)==0) {
					SetTimeStamp(ParseOnOff(GetTimeStamp(),value));
				} else if(String.Compare(name,"Highlight",true)==0) {
					this.Highlight=ParseOnOff(this.Highlight,value);
				} else if(String.Compare(name,"HighlightOwnNick",true)==0) {
					HighlightOwnNick=ParseOnOff(HighlightOwnNick,value);
				} else if(String.Compare(name,"HighlightWindow",true)==0) {
					HighlightWindow=ParseOnOff(HighlightWindow,value);
				} else if(String.Compare(name,"FileSoundOne",true)==0) {
					FileSoundOne=value;
				} else if(String.Compare(name,"FileSoundTwo",true)==0) {
					FileSoundTwo=value;
				} else if(String.Compare(name,"FileSoundThree",true)==0) {
					FileSoundThree=value;
				} else if(String.Compare(name,"FileSoundFour",true)==0) {
					FileSoundFour=value;
				} else if(String.Compare(name,"FileSoundFive",true)==0) {
					FileSoundFive=value;
				} else if(String.Compare(name,"FileSoundSix",true)==0) {
					FileSoundSix=value;
				} else if(String.Compare(name,"PCSpeaker",true)==0) {
					PcSpeaker=ParseOnOff(PcSpeaker,value);
				} else if(String.Compare(name,"AlarmNewData",true)==0) {
					// AlarmKind.ParseFlags converts the value into an alarm flag set that is
					// stored without a -1 check, unlike the single-choice keys above; only
					// AlarmNewData goes through a setter, and the other alarm keys assign their
					// fields directly.
					SetAlarmNewData(ConfigStore.AlarmKind.ParseFlags(value));
				} else if(String.Compare(name,"AlarmHighlight",true)==0) {
					AlarmHighlight=ConfigStore.AlarmKind.ParseFlags(value);
				} else if(String.Compare(name,"AlarmNotice",true)==0) {
					AlarmNotice=ConfigStore.AlarmKind.ParseFlags(value);
				} else if(String.Compare(name,"AlarmDisconnected",true)==0) {
					AlarmDisconnected=ConfigStore.AlarmKind.ParseFlags(value);
				} else if(String.Compare(name,"AlarmInvited",true)==0) {
					AlarmInvited=ConfigStore.AlarmKind.ParseFlags(value);
				} else if(String.Compare(name,"AlarmKicked",true)==0) {
					AlarmKicked=ConfigStore.AlarmKind.ParseFlags(value);
				} else if(String.Compare(name,"AlarmNewQuery",true)==0) {
					AlarmNewQuery=ConfigStore.AlarmKind.ParseFlags(value);
				} else if(String.Compare(name,"AlarmChatRequest",true)==0) {
					AlarmChatRequest=ConfigStore.AlarmKind.ParseFlags(value);
				} else if(String.Compare(name,"AlarmChatDisconnected",true)==0) {
					AlarmChatDisconnected=ConfigStore.AlarmKind.ParseFlags(value);
				} else if(String.Compare(name,"AlarmReceiveRequest",true)==0) {
					AlarmReceiveRequest=ConfigStore.AlarmKind.ParseFlags(value);
				} else if(String.Compare(name,"AlarmReceiveDone",true)==0) {
					AlarmReceiveDone=ConfigStore.AlarmKind.ParseFlags(value);
				} else if(String.Compare(name,"AlarmSendDone",true)==0) {
					AlarmSendDone=ConfigStore.AlarmKind.ParseFlags(value);
				} else if(String.Compare(name,"AlarmNotifyOnline",true)==0) {
					AlarmNotifyOnline=ConfigStore.AlarmKind.ParseFlags(value);
				} else if(String.Compare(name,"AlarmNotifyOffline",true)==0) {
					AlarmNotifyOffline=ConfigStore.AlarmKind.ParseFlags(value);
				} else if(String.Compare(name,"ActionChatRequest",true)==0) {
					// ActionKind.FromName returns -1 for an unknown action, and that case keeps
					// the current action for chat or receive requests.
					Int32 action=ConfigStore.ActionKind.FromName(value);
					if(action!=-1) {
						ActionChatRequest=action;
					}
				} else if(String.Compare(name,"ActionReceiveRequest",true)==0) {
					Int32 action=ConfigStore.ActionKind.FromName(value);
					if(action!=-1) {
						ActionReceiveRequest=action;
					}
				} else if(String.Compare(name,"DirectoryReceive",true)==0) {
					// Receive and send folders are passed as raw text to their setters.
					SetInFolder(value);
				} else if(String.Compare(name,"DirectorySend",true)==0) {
					SetOutFolder(value);
				} else if(String.Compare(name,"TransfersClearCompleted",true)==0) {
					TransfersClearCompleted=ParseOnOff(TransfersClearCompleted,value);
				} else if(String.Compare(name,"TransfersClearIncomplete",true)==0) {
					TransfersClearIncomplete=ParseOnOff(TransfersClearIncomplete,value);
				} else if(String.Compare(name,"TransfersTimeout",true)==0) {
					try {
						TransfersTimeout=Int32.Parse(value);
					} catch (Exception) {}
				} else if(String.Compare(name,"ListeningPortFirst",true)==0) {
					// A failed parse keeps the old ListeningPortFirst, but the range adjustment
					// below still runs against whatever value is now stored.
					try {
						ListeningPortFirst=Int32.Parse(value);
					} catch (Exception) {}
					// The first port is kept no greater than the last: "0" forces the last port to
					// 0 too, and setting first to 5000 while last is 4000 raises last to 5000.
					if(ListeningPortFirst==0) {
						ListeningPortLast=0;
					} else if(ListeningPortFirst>ListeningPortLast) {
						ListeningPortLast=ListeningPortFirst;
					}
				} else if(String.Compare(name,"ListeningPortLast",true)==0) {
					// As with the first port, text that does not parse keeps the old
					// ListeningPortLast, and the adjustment below still runs.
					try {
						ListeningPortLast=Int32.Parse(value);
					} catch (Exception) {}
					// Keeps the pair ordered from the other side. With first at 0, last "7000"
					// also sets first to 7000; with first at 6000, last "5500" lowers first to
					// 5500. Because of this, "First=5000, Last=5100" and "Last=5100, First=5000"
					// both end at 5000–5100.
					if(ListeningPortFirst==0 || ListeningPortLast<ListeningPortFirst) {
						ListeningPortFirst=ListeningPortLast;
					}
				} else if(String.Compare(name,"DCCServer",true)==0) {
					// The DCC server on/off flag, its port and its chat and send options each go
					// through their own setter, so any change to the listener is left to those
					// setters.
					SetDccServer(ParseOnOff(GetDccServer(),value));
				} else if(String.Compare(name,"DCCServerPort",true)==0) {
					try {
						SetDccServerPort(Int32.Parse(value));
					} catch (Exception) {}
				} else if(String.Compare(name,"DCCServerChat",true)==0) {
					SetDccServerChat(ParseOnOff(GetDccServerChat(),value));
				} else if(String.Compare(name,"DCCServerSend",true)==0) {
					SetDccServerSend(ParseOnOff(GetDccServerSend(),value));
				} else if(String.Compare(name,"OutsideIP",true)==0) {
					// The outside address is passed as raw text; SetHostAddress does any parsing
					// or resolving.
					SetHostAddress(value);
				} else if(String.Compare(name,"FilesShowLocation",true)==0) {
					SetFilesShowLocation(ParseOnOff(GetFilesShowLocation(),value));
				} else if(String.Compare(name,"FilesShowTree",true)==0) {
					SetFilesShowTree(ParseOnOff(GetFilesShowTree(),value));
				} else if(String.Compare(name,"FilesShowStatusBar",true)==0) {
					this.SetFilesShowStatusBar(ParseOnOff(GetFilesShowStatusBar(),value));
				} else if(String.Compare(name,"FilesTrueIcons",true)==0) {
					SetFilesTrueIcons(ParseOnOff(GetFilesTrueIcons(),value));
				} else if(String.Compare(name,"BrowserInternal",true)==0) {
					BrowserInternal=ParseOnOff(BrowserInternal,value);
				} else if(String.Compare(name,"BrowserShowFavorites",true)==0) {
					SetBrowserShowFavorites(ParseOnOff(GetBrowserShowFavorites(),value));
				} else if(String.Compare(name,"BrowserSortFavoritesByName",true)==0) {
					SetBrowserSortFavoritesByName(ParseOnOff(GetBrowserSortFavoritesByName(),value));
				} else if(String.Compare(name,"BrowserShowStatusBar",true)==0) {
					SetBrowserShowStatusBar(ParseOnOff(GetBrowserShowStatusBar(),value));
				} else if(String.Compare(name,"LockCode",true)==0) {
					try {
						// LockCode is read as hexadecimal, so "1F" stores 31; HexNumber does not
						// accept a "0x" prefix, so "0x1F" fails and keeps the old code, and eight
						// hex digits with the top bit set parse to a negative Int32.
						LockCode=Int32.Parse(value,System.Globalization.NumberStyles.HexNumber);
					} catch (Exception) {}
				} else if(String.Compare(name,"LockOnStart",true)==0) {
					LockOnStart=ParseOnOff(LockOnStart,value);
				} else if(String.Compare(name,"WhoisOnQuery",true)==0) {
					WhoisOnQuery=ParseOnOff(WhoisOnQuery,value);
				} else if(String.Compare(name,"NewQueryToBack",true)==0) {
					NewQueryToBack=ParseOnOff(NewQueryToBack,value);
				} else if(String.Compare(name,"HostMaskLevel",true)==0) {
					// HostMaskLevelKind.FieldIndex's result is assigned directly with no further
					// check.
					HostMaskLevel=ConfigStore.HostMaskLevelKind.FieldIndex(value);
				} else if(String.Compare(name,"WhoOnJoinLimit",true)==0) {
					try {
						// The who-on-join limit is stored as parsed, with no bounds check in this
						// method.
						WhoOnJoinLimit=Int32.Parse(value);
					} catch (Exception) {}
				} else if(String.Compare(name,"ConfirmExit",true)==0) {
					ConfirmExit=ParseOnOff(ConfirmExit,value);
				} else if(String.Compare(name,"SpareMemory",true)==0) {
					SpareMemory=ParseOnOff(SpareMemory,value);
				} else if(String.Compare(name,"SocketKeepAlive",true)==0) {
					SocketKeepAlive=ParseOnOff(SocketKeepAlive,value);
				} else if(String.Compare(name,"SaveOnExit",true)==0) {
					// The chain ends without a final else, so a name not listed above, such as a
					// misspelled key, is ignored without any error.
					SaveOnExit=ParseOnOff(SaveOnExit,value);
				}
			}
		}
	}
}
