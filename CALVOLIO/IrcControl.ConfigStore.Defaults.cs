/*
 * Gives a new ConfigStore its default values and turns each setting back into text by name. The
 * constructor assigns the store's fields fixed values or IrcControl constants, so a fresh store
 * can be queried before anything else sets it. GetSetting takes a setting name, tests it
 * case-insensitively against one key after another, and formats the value of the first match.
 * Booleans go through BoolToOnOff, numbers through ToString, and numeric codes through the name
 * tables of nested kinds such as PanelDocking, DefaultPanelKind, AlarmKind and ActionKind. Many
 * values are read back through getter methods rather than straight from the fields, and a name
 * that matches no key yields null.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.Resources;

namespace CALVOLIO
{
  public partial class IrcControl : UserControl
  {

    public partial class ConfigStore
    {
      /// <summary>
      /// Sets every setting to its built-in default. It reads nothing from disk and keeps a
      /// reference to the owning control. Several defaults come from IrcControl constants
      /// (DefaultNickname, DefaultAltNickname, DefaultUserName, DefaultRealName, IdentPort,
      /// DefaultRetryTimeout and others), so changing one of those also changes what a fresh
      /// store reports.
      /// </summary>
      public ConfigStore( IrcControl owner )
      {
        this.owner = owner;
        // ConfigVersion starts at 0, and GetSetting reports it with ToString, so a fresh store
        // answers "0" for the ConfigVersion key.
        this.ConfigVersion = 0;
        // nickOverride and key start null. GetSetting never reads these fields directly: the Nick
        // and LicenseKey keys go through GetNickname and GetKey.
        this.nickOverride = null;
        this.key = null;
        this.Beginner = true;
        this.LoadServers = true;
        // The four identity fields take IrcControl constants. GetSetting reads them back through
        // GetNickname, GetAltNickname, GetUserName and GetRealName rather than through the fields.
        this.nickname = IrcControl.DefaultNickname;
        this.altNickName = IrcControl.DefaultAltNickname;
        this.userName = IrcControl.DefaultUserName;
        this.realName = IrcControl.DefaultRealName;
        // quitMessage starts null and is reported through GetQuitMessage.
        this.quitMessage = null;
        // Panel styles are numeric codes that GetSetting turns into names with
        // PanelDocking.GetName. The main and vertical panels start at code 0 and the horizontal
        // panel at code 1.
        this.mainPanelStyle = 0;
        this.verticalPanelStyle = 0;
        // GetSetting reports only Right or Left for the vertical panel and only Top or Bottom for
        // the horizontal one. Any other DockStyle stored here would read back as Left or Bottom.
        this.verticalPanelDocking = DockStyle.Left;
        // The vertical panel starts 144 wide and the horizontal panel 114 high. GetSetting returns
        // both as plain integers through GetPanelWidth and GetPanelHeight.
        this.panelWidth = 144;
        this.horizontalPanelStyle = 1;
        this.horizontalPanelDocking = DockStyle.Bottom;
        this.horizontalPanelHeight = 114;
        // The DefaultPanel codes fall in three groups. Tree, Notify and Ignore get 1; Browser
        // through UserWindow get 0; Transfers, Raw, Events and Url get 2. GetSetting names each
        // code with DefaultPanelKind.GetName.
        this.DefaultPanelTree = 1;
        this.DefaultPanelNotify = 1;
        this.DefaultPanelIgnore = 1;
        this.DefaultPanelBrowser = 0;
        this.DefaultPanelFiles = 0;
        this.DefaultPanelStatus = 0;
        this.DefaultPanelChannel = 0;
        this.DefaultPanelQuery = 0;
        this.DefaultPanelChannelList = 0;
        this.DefaultPanelLinkList = 0;
        this.DefaultPanelChat = 0;
        this.DefaultPanelUserWindow = 0;
        this.DefaultPanelTransfers = 2;
        this.DefaultPanelRaw = 2;
        this.DefaultPanelEvents = 2;
        this.DefaultPanelUrl = 2;
        // The four Group flags start off and are reported with BoolToOnOff under keys of the same
        // names.
        this.GroupChannel = false;
        this.GroupQuery = false;
        this.GroupChat = false;
        this.GroupUserWindow = false;
        // The panel flags start with linking off and sorting, multi-line and balloons on.
        // GetSetting reads them through their Get methods.
        this.panelLinked = false;
        this.panelSorted = true;
        this.panelMultiLine = true;
        this.panelBalloon = true;
        // All nine Show flags start on. GetSetting reports each one through its own getter, for
        // example ShowURL through GetShowUrl.
        this.showTree = true;
        this.showNotify = true;
        this.showIgnore = true;
        this.showBrowser = true;
        this.showFiles = true;
        this.showTransfers = true;
        this.showRaw = true;
        this.showEvents = true;
        this.showUrl = true;
        // The window starts in the Normal state, with location and size null. GetSetting reports
        // these through GetPosition and GetSize, so those methods decide what an unset position or
        // size reads as.
        this.windowState = FormWindowState.Normal;
        this.windowLocation = null;
        this.size = null;
        this.windowOnTop = false;
        // Opacity is a percentage and starts at 100. It is stored apart from the transparency flag
        // that follows, which starts off, with Magenta set below as transparencyColor.
        this.opacityPercent = 100;
        this.windowTransparency = false;
        this.windowToolBar = true;
        this.windowStatusBar = true;
        // StatusBarSelection holds the index 2. GetSetting names it with
        // StatusBarController.PanelNames.GetPanelName.
        this.StatusBarSelection = 2;
        this.windowShowInTaskBar = true;
        this.windowTrayIcon = true;
        this.useProxy = false;
        // The proxy starts unused: its type is None, host, user and password are null, and the
        // port is 0, which GetSetting reports as null rather than "0". The three ThroughProxy
        // flags that follow start on.
        this.ProxyType = CALVOLIO.SocketConnection.ProxyType.None;
        this.ProxyHost = null;
        this.ProxyPort = 0;
        this.ProxyUser = null;
        this.ProxyPassword = null;
        this.ServerThroughProxy = true;
        this.ChatThroughProxy = true;
        this.TransfersThroughProxy = true;
        // identType 1 is a code that GetSetting names with IdentServer2.IdentFormats.ToName,
        // reading it through GetIdentMode. The ident port comes from the IdentPort constant and is
        // read through GetIdentPort.
        this.identType = 1;
        this.identPort = IrcControl.IdentPort;
        this.IdentShowRequests = true;
        // ConnectionRetry starts at 100 and ConnectionRetryTimeout at the DefaultRetryTimeout
        // constant. GetSetting reports both as plain numbers.
        this.ConnectionRetry = 100;
        this.ConnectionRetryTimeout = IrcControl.DefaultRetryTimeout;
        this.AutoReconnect = true;
        this.AutoAway = true;
        // AutoAwayTimeout takes the AutoAwayDefaultSeconds constant and is reported as a plain
        // number.
        this.AutoAwayTimeout = IrcControl.AutoAwayDefaultSeconds;
        // All eight RedirectToActive flags start off. Their keys spell CTCP, DNS and DCC in
        // capitals, but the compare ignores case, so any casing reaches these fields.
        this.RedirectToActiveInvite = false;
        this.RedirectToActiveNotice = false;
        this.RedirectToActiveNotify = false;
        this.RedirectToActiveWhois = false;
        this.RedirectToActiveCtcp = false;
        this.RedirectToActiveDns = false;
        this.RedirectToActiveIdent = false;
        this.RedirectToActiveDcc = false;
        this.ShowPingPong = false;
        this.PingServer = true;
        this.SkipMotd = false;
        this.ModeInvisible = true;
        this.IgnoreCtcp = false;
        // recoverNick starts on and is reported through GetRecoverNick. The FilterChannel flags
        // that follow all start off.
        this.recoverNick = true;
        this.FilterChannelTopic = false;
        this.FilterChannelQuit = false;
        this.FilterChannelJoin = false;
        this.FilterChannelPart = false;
        this.FilterChannelKick = false;
        this.FilterChannelMode = false;
        this.FilterChannelNickChange = false;
        this.FilterChannelUserHost = false;
        // nickList 1 is a code named by DockSide.GetName. The list width takes the
        // DefaultColumnCount constant and is reported as a number through GetNickListWidth.
        this.nickList = 1;
        this.nickListWidth = IrcControl.DefaultColumnCount;
        this.nickListColors = true;
        this.NickListAutoFocus = true;
        this.NickListBalloon = true;
        this.AutoJoinOnInvite = false;
        this.AutoRejoinOnReconnect = true;
        this.AutoRejoinOnKick = false;
        this.PrefixNick = false;
        this.channelStats = true;
        this.hideChannelKey = false;
        this.IgnoreKick = false;
        // The input area starts at 1 line and the recall history at 50. The buffer size takes the
        // DefaultBufferedLines constant, and all three are reported as plain numbers.
        this.inputLines = 1;
        this.recallLines = 50;
        this.bufferedLines = IrcControl.DefaultBufferedLines;
        // Logging starts off. directoryLog starts null and is reported through GetLogFolder rather
        // than through the field.
        this.autoLog = false;
        this.directoryLog = null;
        // URL catching starts on with a cap of 100, which GetSetting reads through GetMaximumUrl.
        // Logging of URLs starts off.
        this.CatchUrl = true;
        this.MaximumUrl = 100;
        this.LogUrl = false;
        this.timeStamp = false;
        this.Highlight = true;
        this.HighlightOwnNick = true;
        this.HighlightWindow = false;
        this.nickListPrefixColor = Color.Red;
        // Color.FromArgb(143 - 16, 0, 0) is red 127, green 0, blue 0, a darker red than the 212
        // used for NickHighlightColor below. GetSetting has no key for any of these colours.
        this.nickListOwnColor = Color.FromArgb(143 - 16, 0, 0);
        this.nickListNotifyColor = Color.DarkGreen;
        this.nickListIgnoreColor = Color.Red;
        this.HighlightColor = Color.Blue;
        this.NickHighlightColor = Color.FromArgb(212, 0, 0);
        this.transparencyColor = Color.Magenta;
        // The six sound slots start null, and GetSetting returns them exactly as stored.
        this.FileSoundOne = null;
        this.FileSoundTwo = null;
        this.FileSoundThree = null;
        this.FileSoundFour = null;
        this.FileSoundFive = null;
        this.FileSoundSix = null;
        this.PcSpeaker = false;
        // Each alarm value is passed to AlarmKind.DescribeFlags, so it is read as a set of flags.
        // For example, 9 is 8 plus 1, 11 is 8 plus 2 plus 1, and 0 sets none.
        this.AlarmNewData = 0;
        this.AlarmHighlight = 8;
        this.AlarmNotice = 0;
        this.AlarmDisconnected = 9;
        this.AlarmInvited = 1;
        this.AlarmKicked = 1;
        this.AlarmNewQuery = 11;
        this.AlarmChatRequest = 1;
        this.AlarmChatDisconnected = 0;
        this.AlarmReceiveRequest = 1;
        this.AlarmReceiveDone = 9;
        this.AlarmSendDone = 9;
        this.AlarmNotifyOnline = 0;
        this.AlarmNotifyOffline = 0;
        // Both action codes start at 0 and are named by ActionKind.ToName.
        this.ActionChatRequest = 0;
        this.ActionReceiveRequest = 0;
        // The receive and send folders start null. GetSetting reports them through GetInFolder and
        // GetOutFolder.
        this.directoryReceive = null;
        this.directorySend = null;
        this.TransfersClearCompleted = true;
        this.TransfersClearIncomplete = false;
        // TransfersTimeout takes the DefaultIdleTimeout constant and is reported as a plain
        // number.
        this.TransfersTimeout = IrcControl.DefaultIdleTimeout;
        // The listening ports start at 0, and GetSetting returns them as "0". ProxyPort differs:
        // when it is 0, GetSetting returns null.
        this.ListeningPortFirst = 0;
        this.ListeningPortLast = 0;
        // The DCC server starts off, on the DefaultDccServerPort port, with chat and send both
        // enabled. Each value is read through its own getter.
        this.dccServer = false;
        this.dccServerPort = DefaultDccServerPort;
        this.dccServerChat = true;
        this.dccServerSend = true;
        // outsideIp starts null, and GetSetting reports it through GetHostAddress.
        this.outsideIp = null;
        this.filesShowLocation = true;
        this.filesShowTree = true;
        this.filesShowStatusBar = true;
        this.filesTrueIcons = false;
        this.BrowserInternal = true;
        this.browserShowFavorites = false;
        this.browserSortFavoritesByName = false;
        this.browserShowStatusBar = true;
        // A LockCode of 0 means no lock code is set, and any other
        // value is written in upper-case hex. For example, 255 becomes "FF".
        this.LockCode = 0;
        // LockOnStart starts off and is reported with BoolToOnOff. There is no other lock setting
        // beside LockCode.
        this.LockOnStart = false;
        this.WhoisOnQuery = false;
        this.NewQueryToBack = false;
        // HostMaskLevel 1 is a code named by HostMaskLevelKind.FieldName. WhoOnJoinLimit starts at
        // 200 and is reported as a plain number.
        this.HostMaskLevel = 1;
        this.WhoOnJoinLimit = 200;
        this.ConfirmExit = false;
        this.SpareMemory = false;
        this.SocketKeepAlive = true;
        this.SaveOnExit = true;
        this.baseFolder = null;
        // LicenseType and LicenseNumber start null, and GetSetting returns them as stored, so a
        // fresh store answers null for both.
        this.LicenseType = null;
        this.LicenseNumber = null;
        // Groups always starts as an empty list and is never left null, so callers can add to it
        // at once.
        this.Groups = new ArrayList();
        // The Highlight, DoubleClick and Alias groups are not loaded yet, so their fields start null.
        this.HighlightGroup = null;
        this.DoubleClickGroup = null;
        this.AliasGroup = null;
        // IsLoaded starts false, and IsBusy and IsUpdating start false. IsVisible and IsEnabled
        // start true. GetSetting has no key for these flags or for Groups and the three group
        // fields.
        this.IsBusy = false;
        this.IsUpdating = false;
        this.IsVisible = true;
        this.IsLoaded = false;
        this.IsEnabled = true;
        // ConnectTimeout takes its value from the MinInputWidth constant, so changing that
        // constant also changes this default.
        this.ConnectTimeout = IrcControl.MinInputWidth;
        // LastActivity takes the local time at the moment the store is built.
        this.LastActivity = DateTime.Now;
      }

      // Config-list -------------------------------

      public string GetSetting( string name )
      {
        // Base
        if ( String.Compare( name, "ConfigVersion", true ) == 0 ) { return this.ConfigVersion.ToString(); }
        // GetSetting tests keys one after another with case-insensitive String.Compare and returns
        // on the first match, so "nick" and "NICK" reach the same value. A null name compares
        // unequal to every key and, like any unknown name, falls through to the final null.
        if ( String.Compare( name, "LicenseName", true ) == 0 ) { return this.GetTitle(); }
        // LicenseName and LicenseKey come from GetTitle and GetKey, not from fields assigned in
        // the constructor.
        if ( String.Compare( name, "LicenseKey", true ) == 0 ) { return this.GetKey(); }
        if ( String.Compare( name, "LicenseType", true ) == 0 ) { return this.LicenseType; }
        if ( String.Compare( name, "LicenseNumber", true ) == 0 ) { return this.LicenseNumber; }
        // Every on/off setting goes through BoolToOnOff, so the text form of every boolean is set
        // in that one method.
        if ( String.Compare( name, "Beginner", true ) == 0 ) { return BoolToOnOff( this.Beginner ); }
        if ( String.Compare( name, "LoadServers", true ) == 0 ) { return BoolToOnOff( this.LoadServers ); }

        // User -------------------------------
        if ( String.Compare( name, "Nick", true ) == 0 ) { return this.GetNickname(); }
        // The Nick, AltNick, User and Comment keys map to the nickname, alternate nickname, user
        // name and real-name getters. Comment is the key for the real name.
        if ( String.Compare( name, "AltNick", true ) == 0 ) { return this.GetAltNickname(); }
        if ( String.Compare( name, "User", true ) == 0 ) { return this.GetUserName(); }
        if ( String.Compare( name, "Comment", true ) == 0 ) { return this.GetRealName(); }
        if ( String.Compare( name, "QuitMessage", true ) == 0 ) { return this.GetQuitMessage(); }

        // Main -------------------------------
        if ( String.Compare( name, "MainPanelStyle", true ) == 0 ) { return ConfigStore.PanelDocking.GetName( this.GetStyle() ); }
        // The main, vertical and horizontal panel styles all use the PanelDocking name table,
        // reading through GetStyle and the two panel-style getters.
        if ( String.Compare( name, "VerticalPanelStyle", true ) == 0 ) { return ConfigStore.PanelDocking.GetName( this.GetVerticalPanelStyle() ); }
        // Only DockStyle.Right gives "Right"; every other docking, such as Top or Fill, gives
        // "Left".
        if ( String.Compare( name, "VerticalPanelDocking", true ) == 0 ) { if ( this.GetVerticalPanelDocking() == DockStyle.Right ) { return "Right"; } return "Left"; }
        if ( String.Compare( name, "VerticalPanelWidth", true ) == 0 ) { return this.GetPanelWidth().ToString(); }
        if ( String.Compare( name, "HorizontalPanelStyle", true ) == 0 ) { return ConfigStore.PanelDocking.GetName( this.GetHorizontalPanelStyle() ); }
        // Only DockStyle.Top gives "Top"; every other docking gives "Bottom".
        if ( String.Compare( name, "HorizontalPanelDocking", true ) == 0 ) { if ( this.GetHorizontalPanelDocking() == DockStyle.Top ) { return "Top"; } return "Bottom"; }
        if ( String.Compare( name, "HorizontalPanelHeight", true ) == 0 ) { return this.GetPanelHeight().ToString(); }

        // All sixteen DefaultPanel keys share the DefaultPanelKind name table, so the codes 0, 1
        // and 2 read the same for every panel.
        if ( String.Compare( name, "DefaultPanelTree", true ) == 0 ) { return ConfigStore.DefaultPanelKind.GetName( this.DefaultPanelTree ); }
        if ( String.Compare( name, "DefaultPanelNotify", true ) == 0 ) { return ConfigStore.DefaultPanelKind.GetName( this.DefaultPanelNotify ); }
        if ( String.Compare( name, "DefaultPanelIgnore", true ) == 0 ) { return ConfigStore.DefaultPanelKind.GetName( this.DefaultPanelIgnore ); }
        if ( String.Compare( name, "DefaultPanelBrowser", true ) == 0 ) { return ConfigStore.DefaultPanelKind.GetName( this.DefaultPanelBrowser ); }
        if ( String.Compare( name, "DefaultPanelFiles", true ) == 0 ) { return ConfigStore.DefaultPanelKind.GetName( this.DefaultPanelFiles ); }
        if ( String.Compare( name, "DefaultPanelStatus", true ) == 0 ) { return ConfigStore.DefaultPanelKind.GetName( this.DefaultPanelStatus ); }
        if ( String.Compare( name, "DefaultPanelChannel", true ) == 0 ) { return ConfigStore.DefaultPanelKind.GetName( this.DefaultPanelChannel ); }
        if ( String.Compare( name, "DefaultPanelQuery", true ) == 0 ) { return ConfigStore.DefaultPanelKind.GetName( this.DefaultPanelQuery ); }
        if ( String.Compare( name, "DefaultPanelChannelList", true ) == 0 ) { return ConfigStore.DefaultPanelKind.GetName( this.DefaultPanelChannelList ); }
        if ( String.Compare( name, "DefaultPanelLinkList", true ) == 0 ) { return ConfigStore.DefaultPanelKind.GetName( this.DefaultPanelLinkList ); }
        if ( String.Compare( name, "DefaultPanelChat", true ) == 0 ) { return ConfigStore.DefaultPanelKind.GetName( this.DefaultPanelChat ); }
        if ( String.Compare( name, "DefaultPanelUserWindow", true ) == 0 ) { return ConfigStore.DefaultPanelKind.GetName( this.DefaultPanelUserWindow ); }
        if ( String.Compare( name, "DefaultPanelTransfers", true ) == 0 ) { return ConfigStore.DefaultPanelKind.GetName( DefaultPanelTransfers ); }
        if ( String.Compare( name, "DefaultPanelRaw", true ) == 0 ) { return ConfigStore.DefaultPanelKind.GetName( DefaultPanelRaw ); }
        if ( String.Compare( name, "DefaultPanelEvents", true ) == 0 ) { return ConfigStore.DefaultPanelKind.GetName( DefaultPanelEvents ); }
        // The key DefaultPanelURL reads the field DefaultPanelUrl. The difference in case does not
        // matter because the compare ignores case.
        if ( String.Compare( name, "DefaultPanelURL", true ) == 0 ) { return ConfigStore.DefaultPanelKind.GetName( DefaultPanelUrl ); }

        if( String.Compare( name, "GroupChannel", true ) == 0 ) { return BoolToOnOff( this.GroupChannel ); }
        if ( String.Compare( name, "GroupQuery", true ) == 0 ) { return BoolToOnOff( this.GroupQuery ); }
        if ( String.Compare( name, "GroupChat", true ) == 0 ) { return BoolToOnOff( this.GroupChat ); }
        if ( String.Compare( name, "GroupUserWindow", true ) == 0 ) { return BoolToOnOff( this.GroupUserWindow ); }

        if ( String.Compare( name, "PanelLinked", true ) == 0 ) { return BoolToOnOff( this.GetPanelLinked() ); }
        if ( String.Compare( name, "PanelSorted", true ) == 0 ) { return BoolToOnOff( this.GetPanelSorted() ); }
        if ( String.Compare( name, "PanelMultiLine", true ) == 0 ) { return BoolToOnOff( this.GetPanelMultiLine() ); }
        if ( String.Compare( name, "PanelBalloon", true ) == 0 ) { return BoolToOnOff( this.GetPanelBalloon() ); }

        if ( String.Compare( name, "ShowTree", true ) == 0 ) { return BoolToOnOff( this.GetShowTree() ); }
        if ( String.Compare( name, "ShowNotify", true ) == 0 ) { return BoolToOnOff( this.GetShowNotify() ); }
        if ( String.Compare( name, "ShowIgnore", true ) == 0 ) { return BoolToOnOff( this.GetShowIgnore() ); }
        if ( String.Compare( name, "ShowBrowser", true ) == 0 ) { return BoolToOnOff( this.GetShowBrowser() ); }
        if ( String.Compare( name, "ShowFiles", true ) == 0 ) { return BoolToOnOff( this.GetShowFiles() ); }
        if ( String.Compare( name, "ShowTransfers", true ) == 0 ) { return BoolToOnOff( this.GetShowTransfers() ); }
        if ( String.Compare( name, "ShowRaw", true ) == 0 ) { return BoolToOnOff( this.GetShowRaw() ); }
        if ( String.Compare( name, "ShowEvents", true ) == 0 ) { return BoolToOnOff( this.GetShowEvents() ); }
        if ( String.Compare( name, "ShowURL", true ) == 0 ) { return BoolToOnOff( this.GetShowUrl() ); }

        // WindowState names the three FormWindowState values through nested tests. A value outside
        // those three would leave this block without returning and end at the final null.
        if ( String.Compare( name, "WindowState", true ) == 0 ) { if ( this.GetWindowState() == FormWindowState.Normal ) { return "Normal"; }
          if ( this.GetWindowState() == FormWindowState.Minimized ) { return "Minimized"; }
          if ( this.GetWindowState() == FormWindowState.Maximized ) { return "Maximized"; } }
        if ( String.Compare( name, "WindowLocation", true ) == 0 ) { return this.GetPosition(); }
        if ( String.Compare( name, "WindowSize", true ) == 0 ) { return GetSize(); }
        if ( String.Compare( name, "WindowOnTop", true ) == 0 ) { return BoolToOnOff( this.GetTopMost() ); }
        // Opacity is returned as a bare percentage, for example "100" for a fresh store.
        if ( String.Compare( name, "WindowOpacity", true ) == 0 ) { return this.GetOpacityPercent().ToString(); }
        if ( String.Compare( name, "WindowTransparency", true ) == 0 ) { return BoolToOnOff( this.GetTransparencyEnabled() ); }
        if ( String.Compare( name, "WindowToolBar", true ) == 0 ) { return BoolToOnOff( this.GetShowToolBar() ); }
        if ( String.Compare( name, "WindowStatusBar", true ) == 0 ) { return BoolToOnOff( this.GetShowStatusBar() ); }
        // The status bar selection is returned as the panel name for its index, not as the index
        // itself.
        if ( String.Compare( name, "WindowStatusBarSelection", true ) == 0 ) { return IrcControl.StatusBarController.PanelNames.GetPanelName( this.StatusBarSelection ); }
        if ( String.Compare( name, "WindowShowInTaskBar", true ) == 0 ) { return BoolToOnOff( this.GetShowInTaskBar() ); }
        if ( String.Compare( name, "WindowTrayIcon", true ) == 0 ) { return BoolToOnOff( this.GetTrayIcon() ); }

        // Proxy -------------------------------
        if ( String.Compare( name, "Proxy", true ) == 0 ) { return BoolToOnOff( this.GetUseProxy() ); }
        // ProxyType is named by SocketConnection.ProxyType.GetName, so a fresh store reports the
        // name of None.
        if ( String.Compare( name, "ProxyType", true ) == 0 ) { return CALVOLIO.SocketConnection.ProxyType.GetName( this.ProxyType ); }
        // A port of 0 counts as unset and gives null. Any other value, such as 8080, gives "8080".
        if ( String.Compare( name, "ProxyPort", true ) == 0 ) { if ( this.ProxyPort != 0 ) { return this.ProxyPort.ToString(); } return null; }
        // Proxy host, user and password are returned as stored, so they are null when unset.
        if ( String.Compare( name, "ProxyHost", true ) == 0 ) { return this.ProxyHost; }
        if ( String.Compare( name, "ProxyUser", true ) == 0 ) { return this.ProxyUser; }
        if ( String.Compare( name, "ProxyPassword", true ) == 0 ) { return this.ProxyPassword; }

        // Connection -------------------------------
        if ( String.Compare( name, "ServerThroughProxy", true ) == 0 ) { return BoolToOnOff( this.ServerThroughProxy ); }
        if ( String.Compare( name, "ChatThroughProxy", true ) == 0 ) { return BoolToOnOff( this.ChatThroughProxy ); }
        // The Ident key reads the mode through GetIdentMode and names it with IdentFormats.ToName.
        // IdentPort reads through GetIdentPort.
        if ( String.Compare( name, "Ident", true ) == 0 ) { return CALVOLIO.IrcControl.IdentServer2.IdentFormats.ToName( this.GetIdentMode() ); }
        if ( String.Compare( name, "IdentPort", true ) == 0 ) { return this.GetIdentPort().ToString(); }
        if ( String.Compare( name, "IdentShowRequests", true ) == 0 ) { return BoolToOnOff( this.IdentShowRequests ); }
        if ( String.Compare( name, "ConnectionRetry", true ) == 0 ) { return this.ConnectionRetry.ToString(); }
        if ( String.Compare( name, "ConnectionRetryTimeout", true ) == 0 ) { return this.ConnectionRetryTimeout.ToString(); }
        if ( String.Compare( name, "TransfersThroughProxy", true ) == 0 ) { return BoolToOnOff( this.TransfersThroughProxy ); }
        if ( String.Compare( name, "AutoReconnect", true ) == 0 ) { return BoolToOnOff( this.AutoReconnect ); }
        if ( String.Compare( name, "AutoAway", true ) == 0 ) { return BoolToOnOff( this.AutoAway ); }
        if ( String.Compare( name, "AutoAwayTimeout", true ) == 0 ) { return this.AutoAwayTimeout.ToString(); }
        if ( String.Compare( name, "RedirectToActiveInvite", true ) == 0 ) { return BoolToOnOff( this.RedirectToActiveInvite ); }
        if ( String.Compare( name, "RedirectToActiveNotice", true ) == 0 ) { return BoolToOnOff( this.RedirectToActiveNotice ); }
        if ( String.Compare( name, "RedirectToActiveNotify", true ) == 0 ) { return BoolToOnOff( this.RedirectToActiveNotify ); }
        if ( String.Compare( name, "RedirectToActiveWhois", true ) == 0 ) { return BoolToOnOff( this.RedirectToActiveWhois ); }
        if ( String.Compare( name, "RedirectToActiveCTCP", true ) == 0 ) { return BoolToOnOff( this.RedirectToActiveCtcp ); }
        if ( String.Compare( name, "RedirectToActiveDNS", true ) == 0 ) { return BoolToOnOff( this.RedirectToActiveDns ); }
        if ( String.Compare( name, "RedirectToActiveIdent", true ) == 0 ) { return BoolToOnOff( this.RedirectToActiveIdent ); }
        if ( String.Compare( name, "RedirectToActiveDCC", true ) == 0 ) { return BoolToOnOff( this.RedirectToActiveDcc ); }
        if ( String.Compare( name, "ShowPingPong", true ) == 0 ) { return BoolToOnOff( this.ShowPingPong ); }
        if ( String.Compare( name, "PingServer", true ) == 0 ) { return BoolToOnOff( this.PingServer ); }
        if ( String.Compare( name, "SkipMOTD", true ) == 0 ) { return BoolToOnOff( this.SkipMotd ); }
        if ( String.Compare( name, "ModeInvisible", true ) == 0 ) { return BoolToOnOff( this.ModeInvisible ); }
        if ( String.Compare( name, "IgnoreCTCP", true ) == 0 ) { return BoolToOnOff( this.IgnoreCtcp ); }
        if ( String.Compare( name, "RecoverNick", true ) == 0 ) { return BoolToOnOff( this.GetRecoverNick() ); }

        if ( String.Compare( name, "FilterChannelTopic", true ) == 0 ) { return BoolToOnOff( this.FilterChannelTopic ); }
        if ( String.Compare( name, "FilterChannelQuit", true ) == 0 ) { return BoolToOnOff( this.FilterChannelQuit ); }
        if ( String.Compare( name, "FilterChannelJoin", true ) == 0 ) { return BoolToOnOff( this.FilterChannelJoin ); }
        if ( String.Compare( name, "FilterChannelPart", true ) == 0 ) { return BoolToOnOff( this.FilterChannelPart ); }
        if ( String.Compare( name, "FilterChannelKick", true ) == 0 ) { return BoolToOnOff( this.FilterChannelKick ); }
        if ( String.Compare( name, "FilterChannelMode", true ) == 0 ) { return BoolToOnOff( this.FilterChannelMode ); }
        if ( String.Compare( name, "FilterChannelNickChange", true ) == 0 ) { return BoolToOnOff( this.FilterChannelNickChange ); }
        if ( String.Compare( name, "FilterChannelUserHost", true ) == 0 ) { return BoolToOnOff( this.FilterChannelUserHost ); }

        // NickList is named through DockSide.GetName from GetNickList. The width and colour flag
        // come from their own getters.
        if ( String.Compare( name, "NickList", true ) == 0 ) { return ConfigStore.DockSide.GetName( this.GetNickList() ); }
        if ( String.Compare( name, "NickListWidth", true ) == 0 ) { return this.GetNickListWidth().ToString(); }
        if ( String.Compare( name, "NickListColors", true ) == 0 ) { return BoolToOnOff( this.GetNickListColors() ); }
        if ( String.Compare( name, "NickListAutoFocus", true ) == 0 ) { return BoolToOnOff( this.NickListAutoFocus ); }
        if ( String.Compare( name, "NickListBalloon", true ) == 0 ) { return BoolToOnOff( this.NickListBalloon ); }

        if ( String.Compare( name, "AutoJoinOnInvite", true ) == 0 ) { return BoolToOnOff( this.AutoJoinOnInvite ); }
        if ( String.Compare( name, "AutoRejoinOnReconnect", true ) == 0 ) { return BoolToOnOff( this.AutoRejoinOnReconnect ); }
        if ( String.Compare( name, "AutoRejoinOnKick", true ) == 0 ) { return BoolToOnOff( this.AutoRejoinOnKick ); }
        if ( String.Compare( name, "PrefixNick", true ) == 0 ) { return BoolToOnOff( this.PrefixNick ); }
        if ( String.Compare( name, "ChannelStats", true ) == 0 ) { return BoolToOnOff( this.GetChannelStats() ); }
        if ( String.Compare( name, "HideChannelKey", true ) == 0 ) { return BoolToOnOff( this.GetHideChannelKey() ); }
        if ( String.Compare( name, "IgnoreKick", true ) == 0 ) { return BoolToOnOff( this.IgnoreKick ); }

        // The line counts are read through getters and returned as plain numbers, so a fresh store
        // gives "1" and "50" for the first two.
        if ( String.Compare( name, "InputLines", true ) == 0 ) { return this.GetInputLines().ToString(); }
        if ( String.Compare( name, "RecallLines", true ) == 0 ) { return this.GetRecallLines().ToString(); }
        if ( String.Compare( name, "BufferedLines", true ) == 0 ) { return this.GetBufferedLines().ToString(); }

        if ( String.Compare( name, "AutoLog", true ) == 0 ) { return BoolToOnOff( this.GetAutoLog() ); }
        if ( String.Compare( name, "DirectoryLog", true ) == 0 ) { return this.GetLogFolder(); }

        if ( String.Compare( name, "CatchURL", true ) == 0 ) { return BoolToOnOff( this.CatchUrl ); }
        if ( String.Compare( name, "MaximumURL", true ) == 0 ) { return this.GetMaximumUrl().ToString(); }
        if ( String.Compare( name, "LogURL", true ) == 0 ) { return BoolToOnOff( this.LogUrl ); }

        if ( String.Compare( name, "TimeStamp", true ) == 0 ) { return BoolToOnOff( this.GetTimeStamp() ); }

        // Highlight -------------------------------
        if ( String.Compare( name, "Highlight", true ) == 0 ) { return BoolToOnOff( this.Highlight ); }
        if ( String.Compare( name, "HighlightOwnNick", true ) == 0 ) { return BoolToOnOff( this.HighlightOwnNick ); }
        if ( String.Compare( name, "HighlightWindow", true ) == 0 ) { return BoolToOnOff( this.HighlightWindow ); }

        // Audio -------------------------------
        if ( String.Compare( name, "FileSoundOne", true ) == 0 ) { return this.FileSoundOne; }
        // A null sound file means no sound is set and is returned as null.
        if ( String.Compare( name, "FileSoundTwo", true ) == 0 ) { return this.FileSoundTwo; }
        if ( String.Compare( name, "FileSoundThree", true ) == 0 ) { return this.FileSoundThree; }
        if ( String.Compare( name, "FileSoundFour", true ) == 0 ) { return this.FileSoundFour; }
        if ( String.Compare( name, "FileSoundFive", true ) == 0 ) { return this.FileSoundFive; }
        if ( String.Compare( name, "FileSoundSix", true ) == 0 ) { return this.FileSoundSix; }
        if ( String.Compare( name, "PCSpeaker", true ) == 0 ) { return BoolToOnOff( this.PcSpeaker ); }

        // Only AlarmNewData is read through a getter, GetAlarmNewData. The other alarm keys pass
        // their fields straight to DescribeFlags.
        if ( String.Compare( name, "AlarmNewData", true ) == 0 ) { return IrcControl.ConfigStore.AlarmKind.DescribeFlags( this.GetAlarmNewData() ); }
        if ( String.Compare( name, "AlarmHighlight", true ) == 0 ) { return IrcControl.ConfigStore.AlarmKind.DescribeFlags( this.AlarmHighlight ); }
        if ( String.Compare( name, "AlarmNotice", true ) == 0 ) { return IrcControl.ConfigStore.AlarmKind.DescribeFlags( this.AlarmNotice ); }
        if ( String.Compare( name, "AlarmDisconnected", true ) == 0 ) { return IrcControl.ConfigStore.AlarmKind.DescribeFlags( this.AlarmDisconnected ); }
        if ( String.Compare( name, "AlarmInvited", true ) == 0 ) { return IrcControl.ConfigStore.AlarmKind.DescribeFlags( this.AlarmInvited ); }
        if ( String.Compare( name, "AlarmKicked", true ) == 0 ) { return IrcControl.ConfigStore.AlarmKind.DescribeFlags( this.AlarmKicked ); }
        if ( String.Compare( name, "AlarmNewQuery", true ) == 0 ) { return IrcControl.ConfigStore.AlarmKind.DescribeFlags( this.AlarmNewQuery ); }
        if ( String.Compare( name, "AlarmChatRequest", true ) == 0 ) { return IrcControl.ConfigStore.AlarmKind.DescribeFlags( this.AlarmChatRequest ); }
        if ( String.Compare( name, "AlarmChatDisconnected", true ) == 0 ) { return IrcControl.ConfigStore.AlarmKind.DescribeFlags( this.AlarmChatDisconnected ); }
        if ( String.Compare( name, "AlarmReceiveRequest", true ) == 0 ) { return IrcControl.ConfigStore.AlarmKind.DescribeFlags( this.AlarmReceiveRequest ); }
        if ( String.Compare( name, "AlarmReceiveDone", true ) == 0 ) { return IrcControl.ConfigStore.AlarmKind.DescribeFlags( this.AlarmReceiveDone ); }
        if ( String.Compare( name, "AlarmSendDone", true ) == 0 ) { return IrcControl.ConfigStore.AlarmKind.DescribeFlags( this.AlarmSendDone ); }
        if ( String.Compare( name, "AlarmNotifyOnline", true ) == 0 ) { return IrcControl.ConfigStore.AlarmKind.DescribeFlags( this.AlarmNotifyOnline ); }
        if ( String.Compare( name, "AlarmNotifyOffline", true ) == 0 ) { return IrcControl.ConfigStore.AlarmKind.DescribeFlags( this.AlarmNotifyOffline ); }

        // The two action keys use ActionKind.ToName, a separate name table from the one used for
        // the alarms.
        if ( String.Compare( name, "ActionChatRequest", true ) == 0 ) { return IrcControl.ConfigStore.ActionKind.ToName( this.ActionChatRequest ); }
        if ( String.Compare( name, "ActionReceiveRequest", true ) == 0 ) { return IrcControl.ConfigStore.ActionKind.ToName( this.ActionReceiveRequest ); }

        // Transfers -------------------------------
        if ( String.Compare( name, "DirectoryReceive", true ) == 0 ) { return this.GetInFolder(); }
        // The transfer folders are read through GetInFolder and GetOutFolder rather than from
        // directoryReceive and directorySend.
        if ( String.Compare( name, "DirectorySend", true ) == 0 ) { return this.GetOutFolder(); }
        if ( String.Compare( name, "TransfersClearCompleted", true ) == 0 ) { return BoolToOnOff( this.TransfersClearCompleted ); }
        if ( String.Compare( name, "TransfersClearIncomplete", true ) == 0 ) { return BoolToOnOff( this.TransfersClearIncomplete ); }
        if ( String.Compare( name, "TransfersTimeout", true ) == 0 ) { return this.TransfersTimeout.ToString(); }

        // DCC -------------------------------
        if ( String.Compare( name, "ListeningPortFirst", true ) == 0 ) { return this.ListeningPortFirst.ToString(); }
        // Both listening ports are returned even when 0, giving "0".
        if ( String.Compare( name, "ListeningPortLast", true ) == 0 ) { return this.ListeningPortLast.ToString(); }

        if ( String.Compare( name, "DCCServer", true ) == 0 ) { return BoolToOnOff( this.GetDccServer() ); }
        // The DCC server keys are spelled DCCServer in capitals but still match the getters
        // whatever their case.
        if ( String.Compare( name, "DCCServerPort", true ) == 0 ) { return this.GetDccServerPort().ToString(); }
        if ( String.Compare( name, "DCCServerChat", true ) == 0 ) { return BoolToOnOff( this.GetDccServerChat() ); }
        if ( String.Compare( name, "DCCServerSend", true ) == 0 ) { return BoolToOnOff( this.GetDccServerSend() ); }

        // OutsideIP reads through GetHostAddress rather than from the outsideIp field.
        if ( String.Compare( name, "OutsideIP", true ) == 0 ) { return this.GetHostAddress(); }

        // Files -------------------------------
        if ( String.Compare( name, "FilesShowLocation", true ) == 0 ) { return BoolToOnOff( this.GetFilesShowLocation() ); }
        if ( String.Compare( name, "FilesShowTree", true ) == 0 ) { return BoolToOnOff( this.GetFilesShowTree() ); }
        if ( String.Compare( name, "FilesShowStatusBar", true ) == 0 ) { return BoolToOnOff( this.GetFilesShowStatusBar() ); }
        if ( String.Compare( name, "FilesTrueIcons", true ) == 0 ) { return BoolToOnOff( this.GetFilesTrueIcons() ); }

        // Browser -------------------------------
        if ( String.Compare( name, "BrowserInternal", true ) == 0 ) { return BoolToOnOff( this.BrowserInternal ); }
        if ( String.Compare( name, "BrowserShowFavorites", true ) == 0 ) { return BoolToOnOff( this.GetBrowserShowFavorites() ); }
        if ( String.Compare( name, "BrowserSortFavoritesByName", true ) == 0 ) { return BoolToOnOff( this.GetBrowserSortFavoritesByName() ); }
        if ( String.Compare( name, "BrowserShowStatusBar", true ) == 0 ) { return BoolToOnOff( this.GetBrowserShowStatusBar() ); }

        // Security -------------------------------
        if ( String.Compare( name, "LockCode", true ) == 0 ) { if ( this.LockCode == 0 ) { return null; } return this.LockCode.ToString( "X" ); }
        // LockOnStart is an ordinary on/off value. Only LockCode is written in hex.
        if ( String.Compare( name, "LockOnStart", true ) == 0 ) { return BoolToOnOff( this.LockOnStart ); }

        // More -------------------------------
        if ( String.Compare( name, "WhoisOnQuery", true ) == 0 ) { return BoolToOnOff( this.WhoisOnQuery ); }
        if ( String.Compare( name, "NewQueryToBack", true ) == 0 ) { return BoolToOnOff( this.NewQueryToBack ); }

        // HostMaskLevel is named through HostMaskLevelKind.FieldName. WhoOnJoinLimit is a plain
        // number, 200 on a fresh store.
        if ( String.Compare( name, "HostMaskLevel", true ) == 0 ) { return IrcControl.ConfigStore.HostMaskLevelKind.FieldName( this.HostMaskLevel ); }
        if ( String.Compare( name, "WhoOnJoinLimit", true ) == 0 ) { return this.WhoOnJoinLimit.ToString(); }

        if ( String.Compare( name, "ConfirmExit", true ) == 0 ) { return BoolToOnOff( this.ConfirmExit ); }

        if ( String.Compare( name, "SpareMemory", true ) == 0 ) { return BoolToOnOff( this.SpareMemory ); }
        if ( String.Compare( name, "SocketKeepAlive", true ) == 0 ) { return BoolToOnOff( this.SocketKeepAlive ); }

        if ( String.Compare( name, "SaveOnExit", true ) == 0 ) { return BoolToOnOff( this.SaveOnExit ); }

        // Reached for a null name, any name not listed above, or a WindowState outside its three
        // values. Callers cannot tell this null from a setting whose own value is null, such as an
        // unset ProxyHost, a zero ProxyPort or a zero LockCode.
        return null;
      }
    }
  }
}
