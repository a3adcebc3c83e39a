/*
 * Resets, loads and saves the settings held by ConfigStore, together with its named groups of text
 * items. ApplyOption restores one named option to a built-in default, or every option in its list
 * when given null. LoadOptionsFile calls it for each entry of panelNames before reading, so
 * options missing from the file end up at their defaults, and ApplyLoadedOptions does the same
 * reset without a file. Groups is the shared list of ConfigValue objects: FindGroup looks labels
 * up in it, SetGroup and ReadGroups fill it, SaveOptions writes its Colors and Fonts entries, and
 * the alias methods keep AliasGroup inside it. Files are plain text made of bracketed section
 * headers, each followed by item lines that are usually indented by one space.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Text;
using Microsoft.Win32;

namespace CALVOLIO
{
   public partial class IrcControl : UserControl
   {
      public partial class ConfigStore
      {
#region Options Methods

         /// <summary>
         /// Restores default values by name. The name is matched against each known option with a
         /// case-insensitive String.Compare, so "nick" and "NICK" both reset Nick, and a null name
         /// passes every test and resets every option listed here. Every test runs even after a
         /// match, and a name that matches none leaves all settings unchanged. Options that have a
         /// Set method are reset through it, so that setter's own work runs as well; the rest are
         /// assigned straight to their property.
         /// </summary>
         public void ApplyOption (string option)
         {
            // Set all..

            if (option == null || String.Compare (option, "Nick", true) == 0)
               SetNickname (null);
            // The identity options here, like Nick above, are reset by handing null to their
            // setter; what is stored for null is decided inside each setter.
            if (option == null || String.Compare (option, "AltNick", true) == 0)
               SetAltNickname (null);
            if (option == null || String.Compare (option, "User", true) == 0)
               SetUserName (null);
            if (option == null || String.Compare (option, "Comment", true) == 0)
               SetRealName (null);
            if (option == null || String.Compare (option, "QuitMessage", true) == 0)
               SetQuitMessage (null);

            // The panel layout group: main and side panel styles, the docks the side panels attach
            // to (left and bottom), and their size values of 144 and 114.
            if (option == null || String.Compare (option, "MainPanelStyle", true) == 0)
               SetStyle (0);

            if (option == null || String.Compare (option, "VerticalPanelStyle", true) == 0)
               SetVerticalPanelStyle (0);
            if (option == null || String.Compare (option, "VerticalPanelDocking", true) == 0)
               SetVerticalPanelDocking (DockStyle.Left);
            if (option == null || String.Compare (option, "VerticalPanelWidth", true) == 0)
               SetPanelWidth (144);

            if (option == null || String.Compare (option, "HorizontalPanelStyle", true) == 0)
               SetHorizontalPanelStyle (1);
            if (option == null || String.Compare (option, "HorizontalPanelDocking", true) == 0)
               SetHorizontalPanelDocking (DockStyle.Bottom);
            if (option == null || String.Compare (option, "HorizontalPanelHeight", true) == 0)
               SetPanelHeight (114);

            // DefaultPanel values are integer codes assigned straight to their properties: Tree,
            // Notify and Ignore get 1, Transfers, Raw, Events and URL get 2, and the rest get 0.
            if (option == null || String.Compare (option, "DefaultPanelTree", true) == 0)
               DefaultPanelTree = 1;
            if (option == null || String.Compare (option, "DefaultPanelNotify", true) == 0)
               DefaultPanelNotify = 1;
            if (option == null || String.Compare (option, "DefaultPanelIgnore", true) == 0)
               DefaultPanelIgnore = 1;
            if (option == null || String.Compare (option, "DefaultPanelBrowser", true) == 0)
               DefaultPanelBrowser = 0;
            if (option == null || String.Compare (option, "DefaultPanelFiles", true) == 0)
               DefaultPanelFiles = 0;

            if (option == null || String.Compare (option, "DefaultPanelStatus", true) == 0)
               DefaultPanelStatus = 0;

            if (option == null || String.Compare (option, "DefaultPanelChannel", true) == 0)
               DefaultPanelChannel = 0;
            if (option == null || String.Compare (option, "DefaultPanelQuery", true) == 0)
               DefaultPanelQuery = 0;
            if (option == null || String.Compare (option, "DefaultPanelChannelList", true) == 0)
               DefaultPanelChannelList = 0;
            if (option == null || String.Compare (option, "DefaultPanelLinkList", true) == 0)
               DefaultPanelLinkList = 0;

            if (option == null || String.Compare (option, "DefaultPanelChat", true) == 0)
               DefaultPanelChat = 0;
            if (option == null || String.Compare (option, "DefaultPanelUserWindow", true) == 0)
               DefaultPanelUserWindow = 0;
            if (option == null || String.Compare (option, "DefaultPanelTransfers", true) == 0)
               DefaultPanelTransfers = 2;
            if (option == null || String.Compare (option, "DefaultPanelRaw", true) == 0)
               DefaultPanelRaw = 2;
            if (option == null || String.Compare (option, "DefaultPanelEvents", true) == 0)
               DefaultPanelEvents = 2;
            // The option name is DefaultPanelURL while the property is DefaultPanelUrl; because
            // matching ignores case, either spelling selects this branch.
            if (option == null || String.Compare (option, "DefaultPanelURL", true) == 0)
               DefaultPanelUrl = 2;

            // Grouping of channel, query, chat and user windows is switched off by default.
            if (option == null || String.Compare (option, "GroupChannel", true) == 0)
               GroupChannel = false;
            if (option == null || String.Compare (option, "GroupQuery", true) == 0)
               GroupQuery = false;
            if (option == null || String.Compare (option, "GroupChat", true) == 0)
               GroupChat = false;
            if (option == null || String.Compare (option, "GroupUserWindow", true) == 0)
               GroupUserWindow = false;

            // Panel behaviour flags go through their setters; only PanelLinked defaults to off.
            if (option == null || String.Compare (option, "PanelLinked", true) == 0)
               SetPanelLinked (false);
            if (option == null || String.Compare (option, "PanelSorted", true) == 0)
               SetPanelSorted (true);
            if (option == null || String.Compare (option, "PanelMultiLine", true) == 0)
               SetPanelMultiLine (true);
            if (option == null || String.Compare (option, "PanelBalloon", true) == 0)
               SetPanelBalloon (true);

            // Each Show option for the panels defaults to shown, through its setter.
            if (option == null || String.Compare (option, "ShowTree", true) == 0)
               SetShowTree (true);
            if (option == null || String.Compare (option, "ShowNotify", true) == 0)
               SetShowNotify (true);
            if (option == null || String.Compare (option, "ShowIgnore", true) == 0)
               SetShowIgnore (true);
            if (option == null || String.Compare (option, "ShowBrowser", true) == 0)
               SetShowBrowser (true);
            if (option == null || String.Compare (option, "ShowFiles", true) == 0)
               SetShowFiles (true);
            if (option == null || String.Compare (option, "ShowTransfers", true) == 0)
               SetShowTransfers (true);
            if (option == null || String.Compare (option, "ShowRaw", true) == 0)
               SetShowRaw (true);
            if (option == null || String.Compare (option, "ShowEvents", true) == 0)
               SetShowEvents (true);
            if (option == null || String.Compare (option, "ShowURL", true) == 0)
               SetShowUrl (true);

            // Window state returns to Normal, position and size are reset by passing null to their
            // setters, opacity goes back to 100, and always-on-top and transparency are off.
            if (option == null || String.Compare (option, "WindowState", true) == 0)
               SetWindowState (FormWindowState.Normal);
            if (option == null || String.Compare (option, "WindowLocation", true) == 0)
               SetPosition (null);
            if (option == null || String.Compare (option, "WindowSize", true) == 0)
               SetSize (null);
            if (option == null || String.Compare (option, "WindowOnTop", true) == 0)
               SetTopMost (false);
            if (option == null || String.Compare (option, "WindowOpacity", true) == 0)
               SetOpacityPercent (100);
            if (option == null || String.Compare (option, "WindowTransparency", true) == 0)
               SetTransparencyEnabled (false);
            if (option == null || String.Compare (option, "WindowToolBar", true) == 0)
               SetShowToolBar (true);
            if (option == null || String.Compare (option, "WindowStatusBar", true) == 0)
               SetShowStatusBar (true);
            // StatusBarSelection is an integer property set directly to 2, while the status bar
            // flag above uses a setter.
            if (option == null || String.Compare (option, "WindowStatusBarSelection", true) == 0)
               StatusBarSelection = 2;
            if (option == null || String.Compare (option, "WindowShowInTaskBar", true) == 0)
               SetShowInTaskBar (true);
            if (option == null || String.Compare (option, "WindowTrayIcon", true) == 0)
               SetTrayIcon (true);

            // Proxy use is off and every proxy field is cleared: type None, host, user and
            // password null, port 0. The three ThroughProxy flags still default to true.
            if (option == null || String.Compare (option, "Proxy", true) == 0)
               SetUseProxy (false);
            if (option == null || String.Compare (option, "ProxyType", true) == 0)
               ProxyType = CALVOLIO.SocketConnection.ProxyType.None;
            if (option == null || String.Compare (option, "ProxyHost", true) == 0)
               ProxyHost = null;
            if (option == null || String.Compare (option, "ProxyPort", true) == 0)
               ProxyPort = 0;
            if (option == null || String.Compare (option, "ProxyUser", true) == 0)
               ProxyUser = null;
            if (option == null || String.Compare (option, "ProxyPassword", true) == 0)
               ProxyPassword = null;
            if (option == null || String.Compare (option, "ServerThroughProxy", true) == 0)
               ServerThroughProxy = true;
            if (option == null || String.Compare (option, "ChatThroughProxy", true) == 0)
               ChatThroughProxy = true;
            if (option == null || String.Compare (option, "TransfersThroughProxy", true) == 0)
               TransfersThroughProxy = true;

            // Ident mode resets to 1, with the port taken from IrcControl.IdentPort.
            if (option == null || String.Compare (option, "Ident", true) == 0)
               SetIdentMode (1);
            // Defaults read from IrcControl constants follow those constants, so changing one
            // changes what a reset yields. This applies to IdentPort here and further down to
            // DefaultRetryTimeout, AutoAwayDefaultSeconds, DefaultBufferedLines,
            // DefaultIdleTimeout and DefaultDccServerPort.
            if (option == null || String.Compare (option, "IdentPort", true) == 0)
               SetIdentPort (IrcControl.IdentPort);
            if (option == null || String.Compare (option, "IdentShowRequests", true) == 0)
               IdentShowRequests = true;
            // ConnectionRetry resets to 100, and auto reconnect and auto away are both on.
            if (option == null || String.Compare (option, "ConnectionRetry", true) == 0)
               ConnectionRetry = 100;
            if (option == null || String.Compare (option, "ConnectionRetryTimeout", true) == 0)
               ConnectionRetryTimeout = IrcControl.DefaultRetryTimeout;
            if (option == null || String.Compare (option, "AutoReconnect", true) == 0)
               AutoReconnect = true;
            if (option == null || String.Compare (option, "AutoAway", true) == 0)
               AutoAway = true;
            if (option == null || String.Compare (option, "AutoAwayTimeout", true) == 0)
               AutoAwayTimeout = IrcControl.AutoAwayDefaultSeconds;

            // Every RedirectToActive flag defaults to false. The option names spell CTCP, DNS and
            // DCC in capitals while the properties use Ctcp, Dns and Dcc; matching ignores case,
            // so either spelling selects the option.
            if (option == null || String.Compare (option, "RedirectToActiveInvite", true) == 0)
               RedirectToActiveInvite = false;
            if (option == null || String.Compare (option, "RedirectToActiveNotice", true) == 0)
               RedirectToActiveNotice = false;
            if (option == null || String.Compare (option, "RedirectToActiveNotify", true) == 0)
               RedirectToActiveNotify = false;
            if (option == null || String.Compare (option, "RedirectToActiveWhois", true) == 0)
               RedirectToActiveWhois = false;
            if (option == null || String.Compare (option, "RedirectToActiveCTCP", true) == 0)
               RedirectToActiveCtcp = false;
            if (option == null || String.Compare (option, "RedirectToActiveDNS", true) == 0)
               RedirectToActiveDns = false;
            if (option == null || String.Compare (option, "RedirectToActiveIdent", true) == 0)
               RedirectToActiveIdent = false;
            if (option == null || String.Compare (option, "RedirectToActiveDCC", true) == 0)
               RedirectToActiveDcc = false;
            // Ping replies are hidden by default, while server pinging, invisible mode and nick
            // recovery are on and the MOTD and CTCP are not skipped or ignored.
            if (option == null || String.Compare (option, "ShowPingPong", true) == 0)
               ShowPingPong = false;
            if (option == null || String.Compare (option, "PingServer", true) == 0)
               PingServer = true;
            if (option == null || String.Compare (option, "SkipMOTD", true) == 0)
               SkipMotd = false;
            if (option == null || String.Compare (option, "ModeInvisible", true) == 0)
               ModeInvisible = true;
            if (option == null || String.Compare (option, "IgnoreCTCP", true) == 0)
               IgnoreCtcp = false;
            if (option == null || String.Compare (option, "RecoverNick", true) == 0)
               SetRecoverNick (true);

            // Every channel message filter defaults to false.
            if (option == null || String.Compare (option, "FilterChannelTopic", true) == 0)
               FilterChannelTopic = false;
            if (option == null || String.Compare (option, "FilterChannelQuit", true) == 0)
               FilterChannelQuit = false;
            if (option == null || String.Compare (option, "FilterChannelJoin", true) == 0)
               FilterChannelJoin = false;
            if (option == null || String.Compare (option, "FilterChannelPart", true) == 0)
               FilterChannelPart = false;
            if (option == null || String.Compare (option, "FilterChannelKick", true) == 0)
               FilterChannelKick = false;
            if (option == null || String.Compare (option, "FilterChannelMode", true) == 0)
               FilterChannelMode = false;
            if (option == null || String.Compare (option, "FilterChannelNickChange", true) == 0)
               FilterChannelNickChange = false;
            if (option == null || String.Compare (option, "FilterChannelUserHost", true) == 0)
               FilterChannelUserHost = false;

            // Nick list defaults: SetNickList(1), SetNickListWidth(0) and the colour flag go
            // through setters, while auto focus and balloon are plain properties set to true.
            if (option == null || String.Compare (option, "NickList", true) == 0)
               SetNickList (1);
            if (option == null || String.Compare (option, "NickListWidth", true) == 0)
               SetNickListWidth (0);
            if (option == null || String.Compare (option, "NickListColors", true) == 0)
               SetNickListColors (true);
            if (option == null || String.Compare (option, "NickListAutoFocus", true) == 0)
               NickListAutoFocus = true;
            if (option == null || String.Compare (option, "NickListBalloon", true) == 0)
               NickListBalloon = true;

            // Joining on invite and rejoining after a kick are off, and rejoining after a
            // reconnect is on.
            if (option == null || String.Compare (option, "AutoJoinOnInvite", true) == 0)
               AutoJoinOnInvite = false;
            if (option == null || String.Compare (option, "AutoRejoinOnReconnect", true) == 0)
               AutoRejoinOnReconnect = true;
            if (option == null || String.Compare (option, "AutoRejoinOnKick", true) == 0)
               AutoRejoinOnKick = false;
            if (option == null || String.Compare (option, "PrefixNick", true) == 0)
               PrefixNick = false;
            if (option == null || String.Compare (option, "ChannelStats", true) == 0)
               SetChannelStats (true);
            if (option == null || String.Compare (option, "HideChannelKey", true) == 0)
               SetHideChannelKey (false);
            if (option == null || String.Compare (option, "IgnoreKick", true) == 0)
               IgnoreKick = false;

            // Input and scrollback sizes: one input line and a recall history of 50, with the
            // buffered line count taken from IrcControl.DefaultBufferedLines.
            if (option == null || String.Compare (option, "InputLines", true) == 0)
               SetInputLines (1);
            if (option == null || String.Compare (option, "RecallLines", true) == 0)
               SetRecallLines (50);
            if (option == null || String.Compare (option, "BufferedLines", true) == 0)
               SetBufferedLines (IrcControl.DefaultBufferedLines);
            if (option == null || String.Compare (option, "AutoLog", true) == 0)
               SetAutoLog (false);
            // Option names do not always follow the member they reset: Comment resets the real
            // name, DirectoryLog the log folder, and later DirectoryReceive, DirectorySend and
            // OutsideIP the in folder, out folder and host address. Callers and files must use the
            // option name.
            if (option == null || String.Compare (option, "DirectoryLog", true) == 0)
               SetLogFolder (null);
            if (option == null || String.Compare (option, "CatchURL", true) == 0)
               CatchUrl = true;
            // URL catching is on with SetMaximumUrl(100), and caught URLs are not logged.
            if (option == null || String.Compare (option, "MaximumURL", true) == 0)
               SetMaximumUrl (100);
            if (option == null || String.Compare (option, "LogURL", true) == 0)
               LogUrl = false;

            if (option == null || String.Compare (option, "TimeStamp", true) == 0)
               SetTimeStamp (false);
            if (option == null || String.Compare (option, "Highlight", true) == 0)
               Highlight = true;
            if (option == null || String.Compare (option, "HighlightOwnNick", true) == 0)
               HighlightOwnNick = true;
            if (option == null || String.Compare (option, "HighlightWindow", true) == 0)
               HighlightWindow = false;

            // All six sound file paths are cleared to null, while the PC speaker stays enabled.
            if (option == null || String.Compare (option, "FileSoundOne", true) == 0)
               FileSoundOne = null;
            if (option == null || String.Compare (option, "FileSoundTwo", true) == 0)
               FileSoundTwo = null;
            if (option == null || String.Compare (option, "FileSoundThree", true) == 0)
               FileSoundThree = null;
            if (option == null || String.Compare (option, "FileSoundFour", true) == 0)
               FileSoundFour = null;
            if (option == null || String.Compare (option, "FileSoundFive", true) == 0)
               FileSoundFive = null;
            if (option == null || String.Compare (option, "FileSoundSix", true) == 0)
               FileSoundSix = null;
            if (option == null || String.Compare (option, "PCSpeaker", true) == 0)
               PcSpeaker = true;

            // Alarm and Action values are integer codes stored as given; only AlarmNewData goes
            // through a setter.
            if (option == null || String.Compare (option, "AlarmNewData", true) == 0)
               SetAlarmNewData (0);
            if (option == null || String.Compare (option, "AlarmHighlight", true) == 0)
               AlarmHighlight = 8;
            if (option == null || String.Compare (option, "AlarmNotice", true) == 0)
               AlarmNotice = 0;
            if (option == null || String.Compare (option, "AlarmDisconnected", true) == 0)
               AlarmDisconnected = 9;
            if (option == null || String.Compare (option, "AlarmInvited", true) == 0)
               AlarmInvited = 1;
            if (option == null || String.Compare (option, "AlarmKicked", true) == 0)
               AlarmKicked = 1;
            if (option == null || String.Compare (option, "AlarmNewQuery", true) == 0)
               AlarmNewQuery = 11;

            if (option == null || String.Compare (option, "AlarmChatRequest", true) == 0)
               AlarmChatRequest = 1;
            if (option == null || String.Compare (option, "AlarmChatDisconnected", true) == 0)
               AlarmChatDisconnected = 0;
            if (option == null || String.Compare (option, "AlarmReceiveRequest", true) == 0)
               AlarmReceiveRequest = 1;
            if (option == null || String.Compare (option, "AlarmReceiveDone", true) == 0)
               AlarmReceiveDone = 1;
            if (option == null || String.Compare (option, "AlarmSendDone", true) == 0)
               AlarmSendDone = 1;

            if (option == null || String.Compare (option, "AlarmNotifyOnline", true) == 0)
               AlarmNotifyOnline = 0;
            if (option == null || String.Compare (option, "AlarmNotifyOffline", true) == 0)
               AlarmNotifyOffline = 0;
            if (option == null || String.Compare (option, "ActionChatRequest", true) == 0)
               ActionChatRequest = 0;
            if (option == null || String.Compare (option, "ActionReceiveRequest", true) == 0)
               ActionReceiveRequest = 0;

            // Receive and send folders are reset through their setters with null, and both
            // listening port bounds reset to 0.
            if (option == null || String.Compare (option, "DirectoryReceive", true) == 0)
               SetInFolder (null);
            if (option == null || String.Compare (option, "DirectorySend", true) == 0)
               SetOutFolder (null);
            if (option == null || String.Compare (option, "TransfersClearCompleted", true) == 0)
               TransfersClearCompleted = true;
            if (option == null || String.Compare (option, "TransfersClearIncomplete", true) == 0)
               TransfersClearIncomplete = false;
            if (option == null || String.Compare (option, "TransfersTimeout", true) == 0)
               TransfersTimeout = IrcControl.DefaultIdleTimeout;
            if (option == null || String.Compare (option, "ListeningPortFirst", true) == 0)
               ListeningPortFirst = 0;
            if (option == null || String.Compare (option, "ListeningPortLast", true) == 0)
               ListeningPortLast = 0;
            // The DCC server is off by default, while its chat and send switches default to on and
            // its port comes from DefaultDccServerPort.
            if (option == null || String.Compare (option, "DCCServer", true) == 0)
               SetDccServer (false);
            if (option == null || String.Compare (option, "DCCServerPort", true) == 0)
               SetDccServerPort (DefaultDccServerPort);
            if (option == null || String.Compare (option, "DCCServerChat", true) == 0)
               SetDccServerChat (true);
            if (option == null || String.Compare (option, "DCCServerSend", true) == 0)
               SetDccServerSend (true);
            if (option == null || String.Compare (option, "OutsideIP", true) == 0)
               SetHostAddress (null);

            // File panel options reset through setters; only FilesTrueIcons is off.
            if (option == null || String.Compare (option, "FilesShowLocation", true) == 0)
               SetFilesShowLocation (true);
            if (option == null || String.Compare (option, "FilesShowTree", true) == 0)
               SetFilesShowTree (true);
            if (option == null || String.Compare (option, "FilesShowStatusBar", true) == 0)
               SetFilesShowStatusBar (true);
            if (option == null || String.Compare (option, "FilesTrueIcons", true) == 0)
               SetFilesTrueIcons (false);

            // BrowserInternal is a plain property set to true; the favorites options are off and
            // the browser status bar is on, all through setters.
            if (option == null || String.Compare (option, "BrowserInternal", true) == 0)
               BrowserInternal = true;
            if (option == null || String.Compare (option, "BrowserShowFavorites", true) == 0)
               SetBrowserShowFavorites (false);
            if (option == null || String.Compare (option, "BrowserSortFavoritesByName", true) == 0)
               SetBrowserSortFavoritesByName (false);
            if (option == null || String.Compare (option, "BrowserShowStatusBar", true) == 0)
               SetBrowserShowStatusBar (true);

            // LockCode resets to 0 and LockOnStart to false.
            if (option == null || String.Compare (option, "LockCode", true) == 0)
               LockCode = 0;
            if (option == null || String.Compare (option, "LockOnStart", true) == 0)
               LockOnStart = false;

            if (option == null || String.Compare (option, "WhoisOnQuery", true) == 0)
               WhoisOnQuery = false;
            if (option == null || String.Compare (option, "NewQueryToBack", true) == 0)
               NewQueryToBack = false;
            // HostMaskLevel resets to 1 and WhoOnJoinLimit to 200.
            if (option == null || String.Compare (option, "HostMaskLevel", true) == 0)
               HostMaskLevel = 1;
            if (option == null || String.Compare (option, "WhoOnJoinLimit", true) == 0)
               WhoOnJoinLimit = 200;
            if (option == null || String.Compare (option, "ConfirmExit", true) == 0)
               ConfirmExit = false;
            // SpareMemory is off, SocketKeepAlive and SaveOnExit are on; SaveOnExit is the last
            // test, so a null option ends here.
            if (option == null || String.Compare (option, "SpareMemory", true) == 0)
               SpareMemory = false;
            if (option == null || String.Compare (option, "SocketKeepAlive", true) == 0)
               SocketKeepAlive = true;
            if (option == null || String.Compare (option, "SaveOnExit", true) == 0)
               SaveOnExit = true;
         }

#endregion

#region File Methods

         /// <summary>
         /// Linear, case-insensitive search of Groups by label that returns the first group in list
         /// order with an equal label, or null when none matches.
         /// </summary>
         public IrcControl.ConfigStore.ConfigValue FindGroup (string label)
         {
            // Get Option..

            foreach (ConfigStore.ConfigValue group in Groups)
               if (String.Compare (group.Label, label, true) == 0)
                  return group;

            return null;
         }

         /// <summary>
         /// Replaces the items of the group named by label, creating or removing the group as
         /// needed. A null array is ignored entirely. An array with no non-empty string (empty, or
         /// only nulls and "") removes the group if it exists and does nothing if it does not. The
         /// labels Highlight, DoubleClick and Alias are mirrored into their own fields, and the
         /// Disable label drives IrcControl.CommandTable. Example: SetGroup("Alias", new string[0])
         /// clears AliasGroup and removes the group, after which AddAlias builds a new one.
         /// </summary>
         public void SetGroup (string label, string [] items)
         {
            // Set Option..

            if (items == null)
               return;

            // hasItems is true only if at least one entry is non-null and non-empty; the scan
            // stops at the first such entry.
            bool hasItems = false;

            if (items.Length > 0)
               foreach (string item in items)
                  if (item != null && item.Length > 0)
                  {
                     hasItems = true;

                     break;
                  }

            ConfigStore.ConfigValue group = FindGroup (label);

            // Removing a group also clears the field that points to it for the Highlight,
            // DoubleClick and Alias labels, so those fields never keep a group that has left
            // Groups.
            if (!hasItems && group != null)
            {
               // Remove..

               if (String.Compare (label, "Highlight", true) == 0)
                  HighlightGroup = null;
               else if (String.Compare (label, "DoubleClick", true) == 0)
                  DoubleClickGroup = null;
               else if (String.Compare (label, "Alias", true) == 0)
                  AliasGroup = null;

               // The group is taken out of Groups before it is released, so a lookup never finds
               // a released group.
               Groups.Remove (group);
               group.Release ();

               // For Disable, the same DisableCommand(null) call the add path makes is issued,
               // here with no items to disable afterwards.
               if (String.Compare (label, "Disable", true) == 0)
                  IrcControl.CommandTable.DisableCommand (null);
            }
            else if (hasItems)
            {
               // Add/Modify..

               if (group != null)
                  group.Items.Clear ();
               else
               {
                  // A new group for Highlight, DoubleClick or Alias is also stored in its own
                  // field, so AddAlias and RemoveAlias work on the same object that Groups
                  // holds.
                  group = new ConfigStore.ConfigValue (label);

                  Groups.Add (group);

                  if (String.Compare (label, "Highlight", true) == 0)
                     HighlightGroup = group;
                  else if (String.Compare (label, "DoubleClick", true) == 0)
                     DoubleClickGroup = group;
                  else if (String.Compare (label, "Alias", true) == 0)
                     AliasGroup = group;
               }

               // Only non-null, non-empty strings are copied, in order. An existing group had its
               // list cleared just before, so the object stays the same and any field pointing at
               // it still sees the current items. Example: {"a", "", null, "b"} leaves Items as a,
               // b.
               foreach (string item in items)
                  if (item != null && item.Length > 0)
                     group.Items.Add (item);

               // Every command is enabled again, then every item of the Disable group is passed
               // to DisableCommand after the list has been rebuilt.
               if (String.Compare (label, "Disable", true) == 0)
                  IrcControl.CommandTable.DisableCommand (null);
               if (String.Compare (label, "Disable", true) == 0)
                  foreach (string item in group.Items)
                     IrcControl.CommandTable.DisableCommand (item);
            }
         }

         /// <summary>
         /// Reads groups from a stream. Lines before a header, blank lines and lines starting with
         /// # are skipped; a header is a line of at least three characters framed by [ and ], and
         /// its inner text is the label. Each following line becomes an item until a line starting
         /// with [ or the end of the stream. One leading space is dropped first, so " foo" and
         /// "foo" both give foo while "  foo" keeps one space. A label seen again, in the file or
         /// already in Groups, has its items replaced, not merged.
         /// </summary>
         public void ReadGroups (StreamReader reader)
         {
            string line;

            ConfigStore.ConfigValue group;

            while (reader.Peek () > -1)
            {
               line = reader.ReadLine ();

               if (line == null || line.Length == 0 || line [0] == '#')
                  continue;

               if ((!line.StartsWith ("[")) || line.Length <= 2 || !line.EndsWith ("]"))
                  continue;

               // Substring drops only the first and last characters, so "[Alias]" gives Alias and
               // any inner brackets stay in the label.
               string label = line.Substring (1, line.Length - 2);

               // Reusing the existing group keeps its object in place in Groups, so a field such
               // as AliasGroup that points to it sees the new items.
               if ((group = FindGroup (label)) == null)
               {
                  group = new ConfigStore.ConfigValue (label);

                  Groups.Add (group);
               }
               else
                  group.Items.Clear ();

               while (true)
               {
                  // Peek looks at the next character without consuming it, so a line starting with
                  // [ stays in the stream for the outer loop to read as the next header. An
                  // indented " [x]" is checked before its space is removed and is therefore taken
                  // as an item.
                  int next = reader.Peek ();

                  if (next <= -1 || next == '[')
                  {
                     // A header with no items before the next header or the end is removed and
                     // released, so an empty section leaves no group. For example, "[A]" directly
                     // followed by "[B]" drops A, and an A already in Groups loses its earlier
                     // items and is removed as well.
                     if (group != null && group.Items.Count == 0)
                     {
                        Groups.Remove (group);

                        group.Release ();}

                     break;
                  }

                  // Only one leading space is consumed here; a blank line or # line after it is
                  // then skipped just like an unindented one.
                  if (next == ' ')
                     reader.Read ();

                  line = reader.ReadLine ();

                  if (line == null || line.Length == 0 || line [0] == '#')
                     continue;

                  if (group == null)
                     continue;

                  group.Items.Add (line);
               }
            }
         }

         /// <summary>
         /// Fills Groups from a group file and reports whether the file was found and opened. A
         /// bare file name (no directory separator) is first looked for in GetBaseFolder(), joined
         /// by plain concatenation with no separator added; if it is not there, the name is used as
         /// given. Returns false without touching Groups when no file exists or the StreamReader
         /// cannot be opened; otherwise it reads, closes and returns true.
         /// </summary>
         public bool LoadConfig (string fileName, bool deleteAfter)
         {
            string path;

            // Read From File..

            if (GetBaseFolder () != null && Directory.Exists (GetBaseFolder ()) && fileName.IndexOfAny (new char [] {Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar}) == -1)
            {
               path = GetBaseFolder () + fileName;

               if (File.Exists (path))
                  fileName = path;
            }

            // File.Exists returns false for an empty or invalid path as well as a missing file, so
            // these give false here and no exception.
            if (!File.Exists (fileName))
               return false;

            StreamReader reader;

            try
            {
               // Reads with the same Encoding.Default that SaveOptions writes with, so both sides
               // use one encoding.
               reader = new StreamReader (fileName, Encoding.Default);
            }
            catch
            {
               // An open failure of any kind is turned into false.
               return false;
            }

            ReadGroups (reader);

            reader.Close ();

            // With deleteAfter the file is deleted after reading; a failed delete is ignored and
            // the method still returns true.
            if (deleteAfter)
               try { File.Delete (fileName); } catch {}

            return true;
         }

         /// <summary>
         /// Resets every option named in panelNames, plus colours and fonts, without reading a
         /// file, then selects the first page of each dock. The bottom and right docks are only
         /// touched when visible and non-empty, and the left dock only needs pages, whatever its
         /// visibility.
         /// </summary>
         public void ApplyLoadedOptions ()
         {
            // Set Defaults..

            foreach (string name in panelNames)
               ApplyOption (name);

            ResetColor ();
            ResetFont ();

            // pages[0] is cast to TabPageHost, so each dock's page collection is expected to hold
            // that type.
            if (owner.BottomDock.Visible && owner.BottomDock.pages.Count > 0)
               owner.BottomDock.SelectPage ((CALVOLIO.TabPageHost) owner.BottomDock.pages [0]);
            if (owner.RightDock.Visible && owner.RightDock.pages.Count > 0)
               owner.RightDock.SelectPage ((CALVOLIO.TabPageHost) owner.RightDock.pages [0]);
            if (owner.LeftDock.pages.Count > 0)
               owner.LeftDock.SelectPage ((CALVOLIO.TabPageHost) owner.LeftDock.pages [0]);
         }

         /// <summary>
         /// Reads an options file into the live settings, with the same path lookup as LoadConfig.
         /// It returns false when the file cannot be found or opened, and then nothing is reset.
         /// Defaults are applied only once the file is open, then each line of the Options, Colors
         /// and Fonts sections is applied; other sections are read past and ignored.
         /// </summary>
         public bool LoadOptionsFile (string fileName)
         {
            // Import from File..

            if (GetBaseFolder () != null && Directory.Exists (GetBaseFolder ()) && fileName.IndexOfAny (new char [] {Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar}) == -1)
            {
               string path = GetBaseFolder () + fileName;

               if (File.Exists (path))
                  fileName = path;
            }

            if (!File.Exists (fileName))
               return false;

            StreamReader reader;

            try
            {
               reader = new StreamReader (fileName, Encoding.Default);
            }
            catch
            {
               return false;
            }

            // Set Defaults..

            foreach (string name in panelNames)
               ApplyOption (name);

            ResetColor ();
            ResetFont ();

            // Read Options..

            while (reader.Peek () > -1)
            {
               string line = reader.ReadLine ();

               if (line == null || line.Length == 0 || line [0] == '#')
                  continue;

               // Same header rule as ReadGroups. Here the section name only selects how the
               // following lines are applied, and no group is created for it.
               if ((!line.StartsWith ("[")) || line.Length <= 2 || !line.EndsWith ("]"))
                  continue;

               string section = line.Substring (1, line.Length - 2);

               while (true)
               {
                  // As in ReadGroups, a line starting with [ is left for the outer loop and ends
                  // this section.
                  int next = reader.Peek ();

                  if (next <= -1 || next == '[')
                     break;

                  if (next == ' ')
                     reader.Read ();

                  line = reader.ReadLine ();

                  if (line == null || line.Length == 0 || line [0] == '#')
                     continue;

                  // Splits the line at its first space. Leading spaces go into the key, the text
                  // up to the first space after them completes the key, and everything after that
                  // space, spaces included, is the value. Example: "Nick foo bar" gives key Nick
                  // and value "foo bar"; "ShowTree" alone gives key ShowTree and no value; "Nick "
                  // gives an empty value that still counts as present.
                  StringBuilder key = new StringBuilder (),
                                value = new StringBuilder ();
                  int index = 0;
                  int length = line.Length;

                  for (; index < length && line [index] == ' '; index++)
                     key.Append (' ');

                  bool hasValue = false;

                  for (; index < length; index++)
                     if (!hasValue && line [index] == ' ')
                        hasValue = true;
                     else if (!hasValue)
                        key.Append (line [index]);
                     else
                        value.Append (line [index]);

                  // A line indented by two or more spaces keeps the extra spaces in its key, so "
                  // Nick x" does not equal Nick. In Options, a key reaches ApplyConfigSetting only
                  // if it equals a panelNames entry ignoring case, with null for a missing value,
                  // and unknown keys are dropped. Colors and Fonts keys go to SetColor and SetFont
                  // with no such check, after the value is parsed by ParseColor or ParseFont.
                  if (key.Length > 0)
                     if (String.Compare (section, "Options", true) == 0)
                     {
                        string option = key.ToString ();

                        foreach (string name in panelNames)
                           if (String.Compare (name, option, true) == 0)
                           {
                              ApplyConfigSetting (option, hasValue ? value.ToString () : null);

                              break;
                           }
                     }
                     else if (String.Compare (section, "Colors", true) == 0)
                        SetColor (ParseColor (value.ToString ()), key.ToString ());
                     else if (String.Compare (section, "Fonts", true) == 0)
                        SetFont (ParseFont (value.ToString ()), key.ToString ());
               }
            }

            // Dock pages are selected after the reader is closed, in the same way as
            // ApplyLoadedOptions.
            reader.Close ();

            // Event ..

            if (owner.BottomDock.Visible && owner.BottomDock.pages.Count > 0)
               owner.BottomDock.SelectPage ((CALVOLIO.TabPageHost) owner.BottomDock.pages [0]);
            if (owner.RightDock.Visible && owner.RightDock.pages.Count > 0)
               owner.RightDock.SelectPage ((CALVOLIO.TabPageHost) owner.RightDock.pages [0]);
            if (owner.LeftDock.pages.Count > 0)
               owner.LeftDock.SelectPage ((CALVOLIO.TabPageHost) owner.LeftDock.pages [0]);

            return true;
         }

         /// <summary>
         /// Writes the current options, plus any Colors and Fonts groups, and returns false only
         /// when the writer cannot be created. A bare name always goes into GetBaseFolder() when
         /// that folder exists, even if no file is there yet, while the load methods fall back to
         /// the name as given. The file is overwritten, not appended to.
         /// </summary>
         public bool SaveOptions (string fileName)
         {
            StreamWriter writer;

            // Export to File..

            if (GetBaseFolder () != null && Directory.Exists (GetBaseFolder ()) && fileName.IndexOfAny (new char [] {Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar}) == -1)
               fileName = GetBaseFolder () + fileName;

            try
            {
               writer = new StreamWriter (fileName, false, Encoding.Default);
            }
            catch
            {
               return false;
            }

            writer.WriteLine ("[Options]");

            foreach (string name in panelNames)
            {
               // Options whose GetSetting is null are left out, so on load they keep the default
               // that LoadOptionsFile applies first. Each line gets one leading space, which the
               // loader's single-space skip removes, leaving "name value" for its split at the
               // first space.
               string setting = GetSetting (name);

               if (setting != null)
                  writer.WriteLine (" {0} {1}", name, setting);
            }

            writer.WriteLine ("");

            // Only groups labelled Colors or Fonts (in any case) that have at least one item are
            // written: a header, then each item indented by one space, then a blank line. Other
            // groups in Groups are not saved here, and LoadOptionsFile reads these sections back
            // through SetColor and SetFont.
            foreach (ConfigStore.ConfigValue group in Groups)
               if (String.Compare (group.Label, "Colors", true) == 0 || String.Compare (group.Label, "Fonts", true) == 0)
                  if (group.Items.Count > 0)
                  {
                     writer.WriteLine ("[{0}]", group.Label);

                     foreach (string item in group.Items)
                        writer.WriteLine (" {0}", item);

                     writer.WriteLine ("");
                  }

            writer.Close ();

            return true;
         }
#endregion

#region Alias Methods

         /// <summary>
         /// Adds or replaces an alias entry and returns false if the text is rejected. The text
         /// must start with / and contain " /", so "/j /join" is accepted while "/j join" and "j
         /// /join" are not. An entry for which IrcControl.StartsWithWord(alias, entry, ' ') holds
         /// is removed first, and the new text is appended, so a replaced alias also moves to the
         /// end of the list.
         /// </summary>
         public bool AddAlias (string alias)
         {
            // Add Alias..

            if (alias == null || alias == "" || alias [0] != '/' || alias.IndexOf (" /") == -1)
               return false;

            // The Alias group is created on first use and added to Groups, as SetGroup would do.
            if (AliasGroup == null)
            {
               AliasGroup = new CALVOLIO.IrcControl.ConfigStore.ConfigValue ("Alias");

               Groups.Add (AliasGroup);
            }

            if (AliasGroup != null)
            {
               // The break right after Remove ends the foreach at once, before the enumeration can
               // continue over the changed list, so at most one old entry is replaced.
               foreach (string entry in AliasGroup.Items)
                  if (IrcControl.StartsWithWord (alias, entry, ' '))
                  {
                     AliasGroup.Items.Remove (entry);

                     break;
                  }

               AliasGroup.Items.Add (alias);
            }

            return true;
         }

         /// <summary>
         /// Removes the first entry whose first word matches the alias. When the group becomes
         /// empty it is taken out of Groups, released and cleared, so the next AddAlias creates a
         /// new one.
         /// </summary>
         public bool RemoveAlias (string alias)
         {
            // Remove Alias..

            if (AliasGroup == null || alias == null || alias == "" || alias [0] != '/')
               return false;

            // Leaving through return right after Items.Remove means the foreach never steps on
            // once the list has changed.
            foreach (string entry in AliasGroup.Items)
               if (IrcControl.StartsWithWord (alias, entry, ' '))
               {
                  AliasGroup.Items.Remove (entry);

                  if (AliasGroup.Items.Count == 0)
                  {
                     Groups.Remove (AliasGroup);
                     AliasGroup.Release ();

                     AliasGroup = null;
                  }

                  return true;
               }

            return false;
         }

         /// <summary>
         /// Returns the text stored after an alias, or null. The alias must start with /, and for
         /// each entry where StartsWithWord holds, the result skips alias.Length characters plus
         /// one separator. Example: alias "/j" and entry "/j /join #x" give "/join #x". An entry no
         /// longer than alias.Length + 1, such as "/j ", would yield nothing, so it is passed over
         /// and the search goes on to later entries.
         /// </summary>
         public string GetAliasTarget (string alias)
         {
            // Exist Alias String..

            if (AliasGroup == null || alias == null || alias == "" || alias [0] != '/')
               return null;

            foreach (string entry in AliasGroup.Items)
               if (IrcControl.StartsWithWord (alias, entry, ' ') && entry.Length > alias.Length + 1)
                  return entry.Substring (alias.Length + 1);

            return null;
         }
#endregion
      }
   }
}
