using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace CALVOLIO
{
	internal partial class OptionsForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.TreeView sectionTree;
		private System.Windows.Forms.TabControl tabs;
		private System.Windows.Forms.TabPage infoTab, layoutTab, layoutPanelTab, layoutDefaultTab, windowTab, connectionTab, connectionProxyTab, serverTab, serverAutoTab, serverListTab, serverSslTab;
		private System.Windows.Forms.TabPage channelTab, channelOtherTab, channelAutoTab, textTab, textHighlightTab, colorTab, colorMessageTab, colorNickListTab, colorOtherTab, fontTab, soundTab, alarmTab;
		private System.Windows.Forms.TabPage dccTab, dccTransfersTab, restrictTab, doubleClickTab, aliasTab, onStartTab, otherTab, advancedTab;
		private System.Windows.Forms.Button okButton, cancelButton, saveButton, reloadButton, loadSchemeButton, saveSchemeButton;

		// info, layout, window, connection, proxy
		private System.Windows.Forms.TextBox nicknameBox, altNicknameBox, userNameBox, realNameBox, quitMessageBox;
		private System.Windows.Forms.ComboBox PresetCombo, SecondLevelCombo, ThirdLevelCombo, ExtraCombo, FirstLevelCombo, ModeCombo;
		private System.Windows.Forms.NumericUpDown panelWidthUpDown, panelHeightUpDown;
		private System.Windows.Forms.CheckBox showHeaderCheck, showFooterCheck, allowResizeCheck, sizableCheck;
		private System.Windows.Forms.CheckBox maximizableCheck, showInTaskbarCheck, controlBoxCheck, autoScrollCheck, draggableCheck, lockedCheck, visibleCheck, enabledCheck, focusableCheck;
		private System.Windows.Forms.CheckBox alwaysOnTopCheck, groupQueryCheck, autoAway2Check, groupUserWindowCheck;
		private System.Windows.Forms.ComboBox treePanelCombo, notifyPanelCombo, ignorePanelCombo, browserPanelCombo, filesPanelCombo, statusPanelCombo, bufferSizeCombo, queryPanelCombo;
		private System.Windows.Forms.ComboBox channelListPanelCombo, channelLimitCombo, chatPanelCombo, userWindowPanelCombo, transfersPanelCombo, rawPanelCombo, eventsPanelCombo, urlPanelCombo;
		private System.Windows.Forms.ComboBox windowStateCombo;
		private System.Windows.Forms.Button savePositionButton, resetPositionButton, saveSizeButton, resetSizeButton;
		private System.Windows.Forms.NumericUpDown opacityUpDown;
		private System.Windows.Forms.CheckBox topMostCheck, transparencyCheck, shadowCheck, roundedCheck, gradientCheck, flatCheck;
		private System.Windows.Forms.ComboBox minimumWidthCombo;
		private System.Windows.Forms.NumericUpDown refreshIntervalUpDown, connectionRetryUpDown, connectionRetryTimeoutUpDown, autoAwayTimeoutUpDown;
		private System.Windows.Forms.CheckBox identShowRequestsCheck, autoReconnectCheck, autoAwayCheck, autoReconnect2Check, redirectNoticeCheck, redirectNotifyCheck, collapsibleCheck, redirectCtcpCheck;
		private System.Windows.Forms.CheckBox redirectDnsCheck, redirectIdentCheck, logChannelsCheck, logQueriesCheck, logServerCheck, colorNicksCheck, invisibleCheck, ignoreCtcpCheck, pinnedCheck;
		private System.Windows.Forms.CheckBox animatedCheck, serverProxyCheck, chatProxyCheck, showStatusBarCheck;
		private System.Windows.Forms.ComboBox fontSizeCombo;
		private System.Windows.Forms.TextBox fontNameBox, backgroundImageBox, proxyPasswordBox;
		private System.Windows.Forms.NumericUpDown proxyPortUpDown;

		// server, channel, text
		private System.Windows.Forms.TextBox autoConnectBox, onConnectBox, recentServersBox, customServersBox, recentSslServersBox, customSslServersBox;
		private System.Windows.Forms.ComboBox viewModeCombo;
		private System.Windows.Forms.NumericUpDown columnCountUpDown;
		private System.Windows.Forms.CheckBox ownerDrawCheck, closeToTrayCheck, nickListBalloonCheck;
		private System.Windows.Forms.TextBox nickListWidthBox, autoJoinBox, onJoinBox;
		private System.Windows.Forms.CheckBox filterTopicCheck, confirmQuitCheck, confirmCloseCheck, filterPartCheck, autoSaveCheck, autoOpenDccCheck, filterUserHostCheck, filterNickChangeCheck;
		private System.Windows.Forms.CheckBox prefixNickCheck, highlightEnabledCheck, showItemTextCheck, autoJoinOnInviteCheck, autoRejoinCheck, animateTabsCheck, ignoreKickCheck;
		private System.Windows.Forms.NumericUpDown itemHeightUpDown, maxItemsUpDown, sortOrderUpDown, historyCountUpDown;
		private System.Windows.Forms.CheckBox recursiveCheck, autoCollapseCheck, logUrlCheck, useColorsCheck, compactModeCheck, highlightOwnNickCheck, fullscreenCheck;
		private System.Windows.Forms.Button logFolderButton;
		private System.Windows.Forms.TextBox highlightBox;

		// color, font
		private System.Windows.Forms.RadioButton titleThemeRadio, treeThemeRadio, notifyThemeRadio, ignoreThemeRadio, filesThemeRadio, inputThemeRadio, statusThemeRadio, channelThemeRadio, nickListThemeRadio;
		private System.Windows.Forms.RadioButton queryThemeRadio, channelListThemeRadio, linkListThemeRadio, chatThemeRadio, userWindowThemeRadio, transfersThemeRadio, rawThemeRadio, eventsThemeRadio, urlThemeRadio;
		private System.Windows.Forms.RadioButton selectedThemeButton;
		private System.Windows.Forms.ComboBox fillColorCombo, textColorCombo;
		private System.Windows.Forms.Label textColorLabel;
		private System.Windows.Forms.Button resetThemeButton;
		private System.Windows.Forms.Button statusColorButton, serverColorButton, noticeColorButton, inviteColorButton, ctcpColorButton, dccColorButton, dnsColorButton, identColorButton, errorColorButton;
		private System.Windows.Forms.Button importantColorButton, infoColorButton, quitColorButton, topicColorButton, joinColorButton, partColorButton, kickColorButton, modeColorButton, nickChangeColorButton;
		private System.Windows.Forms.Button actionColorButton, ownColorButton, userColorButton, resetMessageColorsButton;
		private System.Windows.Forms.Button nickPrefixColorButton, nickOwnColorButton, nickNotifyColorButton, nickIgnoreColorButton, resetNickColorsButton;
		private System.Windows.Forms.Button highlightColorButton, nickHighlightColorButton, transparentColorButton, resetHighlightColorsButton;
		// ApplyButton is the font button of the "Tab" entry.
		private System.Windows.Forms.Button ApplyButton, titleFontButton, treeFontButton, notifyFontButton, ignoreFontButton, browserFontButton, filesFontButton, inputFontButton, statusFontButton, channelFontButton;
		private System.Windows.Forms.Button nickListFontButton, queryFontButton, channelListFontButton, linkListFontButton, chatFontButton, userWindowFontButton, transfersFontButton, rawFontButton, eventsFontButton;
		private System.Windows.Forms.Button urlFontButton, resetFontsButton;

		// sound, alarm
		private System.Windows.Forms.RadioButton pcSpeakerRadio, defaultSoundRadio1, defaultSoundRadio2, defaultSoundRadio3, defaultSoundRadio4, defaultSoundRadio5, defaultSoundRadio6;
		private System.Windows.Forms.Button soundFileButton1, soundFileButton2, soundFileButton3, soundFileButton4, soundFileButton5, soundFileButton6;
		private System.Windows.Forms.Button testSoundButton1, testSoundButton2, testSoundButton3, testSoundButton4, testSoundButton5, testSoundButton6;
		private System.Windows.Forms.ComboBox pageAlarmCombo, highlightAlarmCombo, noticeAlarmCombo, disconnectedAlarmCombo, invitedAlarmCombo, kickedAlarmCombo, newQueryAlarmCombo;
		private System.Windows.Forms.ComboBox notifyOnlineAlarmCombo, notifyOfflineAlarmCombo, chatRequestAlarmCombo, chatDisconnectedAlarmCombo, receiveRequestAlarmCombo, receiveDoneAlarmCombo, sendDoneAlarmCombo;
		private System.Windows.Forms.Button pageAlarmResetButton, highlightAlarmResetButton, noticeAlarmResetButton, disconnectedAlarmResetButton, invitedAlarmResetButton, kickedAlarmResetButton, newQueryAlarmResetButton;
		private System.Windows.Forms.Button notifyOnlineAlarmResetButton, notifyOfflineAlarmResetButton, chatRequestAlarmResetButton, chatDisconnectedAlarmResetButton, receiveRequestAlarmResetButton, receiveDoneAlarmResetButton, sendDoneAlarmResetButton;
		private System.Windows.Forms.CheckBox pageAlarmSideCheck, highlightAlarmSideCheck, noticeAlarmSideCheck, disconnectedAlarmSideCheck, invitedAlarmSideCheck, kickedAlarmSideCheck, newQueryAlarmSideCheck;
		private System.Windows.Forms.CheckBox notifyOnlineAlarmSideCheck, notifyOfflineAlarmSideCheck, chatDisconnectedAlarmSideCheck, receiveDoneAlarmSideCheck, sendDoneAlarmSideCheck;

		// dcc, restrict, groups, other, advanced
		private System.Windows.Forms.NumericUpDown MinimumUpDown, MaximumUpDown, retryLimitUpDown, levelUpDown;
		private System.Windows.Forms.TextBox hostAddressBox;
		private System.Windows.Forms.ComboBox chatRequestActionCombo, receiveRequestActionCombo;
		private System.Windows.Forms.CheckBox connectedCheck, secureModeCheck, compressedCheck, allowReconnectCheck, mutedCheck;
		private System.Windows.Forms.Button inFolderButton, outFolderButton;
		private System.Windows.Forms.TextBox lockPasswordBox, lockConfirmBox, disableBox, doubleClickBox, aliasBox, onStartBox;
		private System.Windows.Forms.CheckBox lockOnStartCheck;
		private System.Windows.Forms.Button lockButton, lockFieldsButton;
		private System.Windows.Forms.CheckBox internalBrowserCheck, notifyOnStartCheck, notifyOnMessageCheck, notifyOnErrorCheck, loggingCheck, debugModeCheck, verboseCheck, reconnectCheck;
		private System.Windows.Forms.CheckBox hiddenCheck, newQueryToBackCheck, autoHideCheck, boldCheck, italicCheck;
		private System.Windows.Forms.ComboBox offsetCombo;
		private System.Windows.Forms.NumericUpDown stepUpDown;

		private IrcControl.ClientContext owner;

		private System.ComponentModel.Container components = null;

		// Layout of InitializeComponent: the page being filled, the left edge of its current column,
		// the top of its next row, and the caption label placed last.
		private System.Windows.Forms.TabPage page;
		private int column, row;
		private System.Windows.Forms.Label caption;

		/// <summary>
		/// Opens the one options dialog of the owner's IrcControl, showing the current settings.
		/// </summary>
		public OptionsForm(IrcControl.ClientContext ctx)
		{
			InitializeComponent();

			owner = ctx;

			LoadValues();
			sectionTree.SelectedNode = sectionTree.Nodes[0];
			Show();
			// Only a dialog that opened is the open one.
			owner.Irc.optionsWindow = this;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
				components.Dispose();
			base.Dispose(disposing);
		}

		/// <summary>
		/// The load pass, the mirror of the save pass (HandleButtonClick): each control gets the
		/// value its save branch compares against.
		/// </summary>
		private void LoadValues()
		{
			IrcControl.ConfigStore config = owner.Client.Config;

			nicknameBox.Text = config.GetNickname();
			altNicknameBox.Text = config.GetAltNickname();
			userNameBox.Text = config.GetUserName();
			realNameBox.Text = config.GetRealName();
			quitMessageBox.Text = config.GetQuitMessage();

			// Styles 2/3 are buttons and 4/5 flat buttons, top and bottom alike.
			SecondLevelCombo.SelectedIndex = (config.GetStyle() < 2) ? config.GetStyle() : config.GetStyle() / 2 + 1;
			ThirdLevelCombo.SelectedIndex = (config.GetVerticalPanelStyle() < 2) ? config.GetVerticalPanelStyle() : config.GetVerticalPanelStyle() / 2 + 1;
			FirstLevelCombo.SelectedIndex = (config.GetHorizontalPanelStyle() < 2) ? config.GetHorizontalPanelStyle() : config.GetHorizontalPanelStyle() / 2 + 1;
			ExtraCombo.SelectedIndex = (config.GetVerticalPanelDocking() == DockStyle.Right) ? 1 : 0;
			ModeCombo.SelectedIndex = (config.GetHorizontalPanelDocking() == DockStyle.Bottom) ? 1 : 0;
			panelWidthUpDown.Value = config.GetPanelWidth();
			panelHeightUpDown.Value = config.GetPanelHeight();

			showHeaderCheck.Checked = config.GetPanelLinked();
			showFooterCheck.Checked = config.GetPanelSorted();
			allowResizeCheck.Checked = config.GetPanelMultiLine();
			sizableCheck.Checked = config.GetPanelBalloon();
			maximizableCheck.Checked = config.GetShowTree();
			showInTaskbarCheck.Checked = config.GetShowNotify();
			controlBoxCheck.Checked = config.GetShowIgnore();
			autoScrollCheck.Checked = config.GetShowBrowser();
			draggableCheck.Checked = config.GetShowFiles();
			lockedCheck.Checked = config.GetShowTransfers();
			visibleCheck.Checked = config.GetShowRaw();
			enabledCheck.Checked = config.GetShowEvents();
			focusableCheck.Checked = config.GetShowUrl();
			alwaysOnTopCheck.Checked = config.GroupChannel;
			groupQueryCheck.Checked = config.GroupQuery;
			autoAway2Check.Checked = config.GroupChat;
			groupUserWindowCheck.Checked = config.GroupUserWindow;

			treePanelCombo.SelectedIndex = config.DefaultPanelTree;
			notifyPanelCombo.SelectedIndex = config.DefaultPanelNotify;
			ignorePanelCombo.SelectedIndex = config.DefaultPanelIgnore;
			browserPanelCombo.SelectedIndex = config.DefaultPanelBrowser;
			filesPanelCombo.SelectedIndex = config.DefaultPanelFiles;
			statusPanelCombo.SelectedIndex = config.DefaultPanelStatus;
			bufferSizeCombo.SelectedIndex = config.DefaultPanelChannel;
			queryPanelCombo.SelectedIndex = config.DefaultPanelQuery;
			channelListPanelCombo.SelectedIndex = config.DefaultPanelChannelList;
			channelLimitCombo.SelectedIndex = config.DefaultPanelLinkList;
			chatPanelCombo.SelectedIndex = config.DefaultPanelChat;
			userWindowPanelCombo.SelectedIndex = config.DefaultPanelUserWindow;
			transfersPanelCombo.SelectedIndex = config.DefaultPanelTransfers;
			rawPanelCombo.SelectedIndex = config.DefaultPanelRaw;
			eventsPanelCombo.SelectedIndex = config.DefaultPanelEvents;
			urlPanelCombo.SelectedIndex = config.DefaultPanelUrl;

			windowStateCombo.SelectedIndex = (config.GetWindowState() == FormWindowState.Maximized) ? 1 : (config.GetWindowState() == FormWindowState.Minimized) ? 2 : 0;
			opacityUpDown.Value = config.GetOpacityPercent();
			topMostCheck.Checked = config.GetTopMost();
			transparencyCheck.Checked = config.GetTransparencyEnabled();
			shadowCheck.Checked = config.GetShowToolBar();
			roundedCheck.Checked = config.GetShowStatusBar();
			gradientCheck.Checked = config.GetShowInTaskBar();
			flatCheck.Checked = config.GetTrayIcon();

			minimumWidthCombo.SelectedIndex = config.GetIdentMode();
			refreshIntervalUpDown.Value = config.GetIdentPort();
			identShowRequestsCheck.Checked = config.IdentShowRequests;
			connectionRetryUpDown.Value = config.ConnectionRetry;
			connectionRetryTimeoutUpDown.Value = config.ConnectionRetryTimeout;
			autoReconnectCheck.Checked = config.AutoReconnect;
			autoAwayCheck.Checked = config.AutoAway;
			autoAwayTimeoutUpDown.Value = config.AutoAwayTimeout;
			autoReconnect2Check.Checked = config.RedirectToActiveInvite;
			redirectNoticeCheck.Checked = config.RedirectToActiveNotice;
			redirectNotifyCheck.Checked = config.RedirectToActiveNotify;
			collapsibleCheck.Checked = config.RedirectToActiveWhois;
			redirectCtcpCheck.Checked = config.RedirectToActiveCtcp;
			redirectDnsCheck.Checked = config.RedirectToActiveDns;
			redirectIdentCheck.Checked = config.RedirectToActiveIdent;
			logChannelsCheck.Checked = config.RedirectToActiveDcc;
			logQueriesCheck.Checked = config.ShowPingPong;
			logServerCheck.Checked = config.PingServer;
			colorNicksCheck.Checked = config.SkipMotd;
			invisibleCheck.Checked = config.ModeInvisible;
			ignoreCtcpCheck.Checked = config.IgnoreCtcp;
			pinnedCheck.Checked = config.GetRecoverNick();

			animatedCheck.Checked = config.GetUseProxy();
			fontSizeCombo.SelectedIndex = config.ProxyType;
			fontNameBox.Text = config.ProxyHost;
			proxyPortUpDown.Value = config.ProxyPort;
			backgroundImageBox.Text = config.ProxyUser;
			proxyPasswordBox.Text = config.ProxyPassword;
			serverProxyCheck.Checked = config.ServerThroughProxy;
			chatProxyCheck.Checked = config.ChatThroughProxy;
			showStatusBarCheck.Checked = config.TransfersThroughProxy;

			autoConnectBox.Lines = GroupLines("AutoConnect");
			onConnectBox.Lines = GroupLines("OnConnect");
			recentServersBox.Lines = GroupLines("RecentServers");
			customServersBox.Lines = GroupLines("CustomServers");
			recentSslServersBox.Lines = GroupLines("RecentSSLServers");
			customSslServersBox.Lines = GroupLines("CustomSSLServers");

			viewModeCombo.SelectedIndex = config.GetNickList();
			columnCountUpDown.Value = config.GetNickListWidth();
			ownerDrawCheck.Checked = config.GetNickListColors();
			closeToTrayCheck.Checked = config.NickListAutoFocus;
			nickListBalloonCheck.Checked = config.NickListBalloon;
			nickListWidthBox.Lines = GroupLines("NickListWidth");

			filterTopicCheck.Checked = config.FilterChannelTopic;
			confirmQuitCheck.Checked = config.FilterChannelQuit;
			confirmCloseCheck.Checked = config.FilterChannelJoin;
			filterPartCheck.Checked = config.FilterChannelPart;
			autoSaveCheck.Checked = config.FilterChannelKick;
			autoOpenDccCheck.Checked = config.FilterChannelMode;
			filterUserHostCheck.Checked = config.FilterChannelUserHost;
			filterNickChangeCheck.Checked = config.FilterChannelNickChange;
			prefixNickCheck.Checked = config.PrefixNick;
			highlightEnabledCheck.Checked = config.GetChannelStats();
			showItemTextCheck.Checked = config.GetHideChannelKey();
			autoJoinOnInviteCheck.Checked = config.AutoJoinOnInvite;
			autoRejoinCheck.Checked = config.AutoRejoinOnReconnect;
			animateTabsCheck.Checked = config.AutoRejoinOnKick;
			ignoreKickCheck.Checked = config.IgnoreKick;
			autoJoinBox.Lines = GroupLines("AutoJoin");
			onJoinBox.Lines = GroupLines("OnJoin");

			itemHeightUpDown.Value = config.GetInputLines();
			maxItemsUpDown.Value = config.GetRecallLines();
			sortOrderUpDown.Value = config.GetBufferedLines();
			recursiveCheck.Checked = config.GetAutoLog();
			logFolderButton.Text = config.GetLogFolder();
			autoCollapseCheck.Checked = config.CatchUrl;
			historyCountUpDown.Value = config.GetMaximumUrl();
			logUrlCheck.Checked = config.LogUrl;
			useColorsCheck.Checked = config.GetTimeStamp();
			compactModeCheck.Checked = config.Highlight;
			highlightOwnNickCheck.Checked = config.HighlightOwnNick;
			fullscreenCheck.Checked = config.HighlightWindow;
			highlightBox.Lines = GroupLines("Highlight");

			// A radio tagged "!" keeps only its fill; the others carry fill and text.
			foreach (RadioButton radio in new RadioButton[] { titleThemeRadio, treeThemeRadio, notifyThemeRadio, ignoreThemeRadio, filesThemeRadio, inputThemeRadio, statusThemeRadio, channelThemeRadio, nickListThemeRadio, queryThemeRadio, channelListThemeRadio, linkListThemeRadio, chatThemeRadio, userWindowThemeRadio, transfersThemeRadio, rawThemeRadio, eventsThemeRadio, urlThemeRadio })
			{
				string tag = ((string)radio.Tag).TrimStart('!');
				radio.BackColor = config.GetColor(tag + "Fill");
				if (!((string)radio.Tag).StartsWith("!"))
					radio.ForeColor = config.GetColor(tag + "Text");
			}
			statusColorButton.ForeColor = config.GetColor("MessageStatus");
			serverColorButton.ForeColor = config.GetColor("MessageServer");
			noticeColorButton.ForeColor = config.GetColor("MessageNotice");
			inviteColorButton.ForeColor = config.GetColor("MessageInvite");
			ctcpColorButton.ForeColor = config.GetColor("MessageCTCP");
			dccColorButton.ForeColor = config.GetColor("MessageDCC");
			dnsColorButton.ForeColor = config.GetColor("MessageDNS");
			identColorButton.ForeColor = config.GetColor("MessageIdent");
			errorColorButton.ForeColor = config.GetColor("MessageError");
			importantColorButton.ForeColor = config.GetColor("MessageImportant");
			infoColorButton.ForeColor = config.GetColor("MessageInfo");
			quitColorButton.ForeColor = config.GetColor("MessageQuit");
			topicColorButton.ForeColor = config.GetColor("MessageTopic");
			joinColorButton.ForeColor = config.GetColor("MessageJoin");
			partColorButton.ForeColor = config.GetColor("MessagePart");
			kickColorButton.ForeColor = config.GetColor("MessageKick");
			modeColorButton.ForeColor = config.GetColor("MessageMode");
			nickChangeColorButton.ForeColor = config.GetColor("MessageNickChange");
			actionColorButton.ForeColor = config.GetColor("MessageAction");
			ownColorButton.ForeColor = config.GetColor("MessageOwn");
			userColorButton.ForeColor = config.GetColor("MessageUser");
			nickPrefixColorButton.ForeColor = config.GetColor("NickListPrefix");
			nickOwnColorButton.ForeColor = config.GetColor("NickListOwn");
			nickNotifyColorButton.ForeColor = config.GetColor("NickListNotify");
			nickIgnoreColorButton.ForeColor = config.GetColor("NickListIgnore");
			highlightColorButton.ForeColor = config.GetColor("Highlight");
			nickHighlightColorButton.ForeColor = config.GetColor("NickHighlight");
			transparentColorButton.ForeColor = config.GetColor("Transparent");

			// Each font button shows its entry's name in that entry's font.
			foreach (Button button in new Button[] { ApplyButton, titleFontButton, treeFontButton, notifyFontButton, ignoreFontButton, browserFontButton, filesFontButton, inputFontButton, statusFontButton, channelFontButton, nickListFontButton, queryFontButton, channelListFontButton, linkListFontButton, chatFontButton, userWindowFontButton, transfersFontButton, rawFontButton, eventsFontButton, urlFontButton })
				button.Font = config.GetFont(button.Text);

			pcSpeakerRadio.Checked = config.PcSpeaker;
			LoadSound(defaultSoundRadio1, soundFileButton1, config.FileSoundOne);
			LoadSound(defaultSoundRadio2, soundFileButton2, config.FileSoundTwo);
			LoadSound(defaultSoundRadio3, soundFileButton3, config.FileSoundThree);
			LoadSound(defaultSoundRadio4, soundFileButton4, config.FileSoundFour);
			LoadSound(defaultSoundRadio5, soundFileButton5, config.FileSoundFive);
			LoadSound(defaultSoundRadio6, soundFileButton6, config.FileSoundSix);

			LoadAlarm(pageAlarmCombo, pageAlarmSideCheck, config.GetAlarmNewData());
			LoadAlarm(highlightAlarmCombo, highlightAlarmSideCheck, config.AlarmHighlight);
			LoadAlarm(noticeAlarmCombo, noticeAlarmSideCheck, config.AlarmNotice);
			LoadAlarm(disconnectedAlarmCombo, disconnectedAlarmSideCheck, config.AlarmDisconnected);
			LoadAlarm(invitedAlarmCombo, invitedAlarmSideCheck, config.AlarmInvited);
			LoadAlarm(kickedAlarmCombo, kickedAlarmSideCheck, config.AlarmKicked);
			LoadAlarm(newQueryAlarmCombo, newQueryAlarmSideCheck, config.AlarmNewQuery);
			LoadAlarm(notifyOnlineAlarmCombo, notifyOnlineAlarmSideCheck, config.AlarmNotifyOnline);
			LoadAlarm(notifyOfflineAlarmCombo, notifyOfflineAlarmSideCheck, config.AlarmNotifyOffline);
			LoadAlarm(chatRequestAlarmCombo, null, config.AlarmChatRequest);
			LoadAlarm(chatDisconnectedAlarmCombo, chatDisconnectedAlarmSideCheck, config.AlarmChatDisconnected);
			LoadAlarm(receiveRequestAlarmCombo, null, config.AlarmReceiveRequest);
			LoadAlarm(receiveDoneAlarmCombo, receiveDoneAlarmSideCheck, config.AlarmReceiveDone);
			LoadAlarm(sendDoneAlarmCombo, sendDoneAlarmSideCheck, config.AlarmSendDone);

			// The minimum goes first: raising it drags the maximum along (HandleRangeChanged).
			MinimumUpDown.Value = config.ListeningPortFirst;
			MaximumUpDown.Value = config.ListeningPortLast;
			hostAddressBox.Text = config.GetHostAddress();
			chatRequestActionCombo.SelectedIndex = config.ActionChatRequest;
			connectedCheck.Checked = config.GetDccServer();
			retryLimitUpDown.Value = config.GetDccServerPort();
			secureModeCheck.Checked = config.GetDccServerChat();
			compressedCheck.Checked = config.GetDccServerSend();
			receiveRequestActionCombo.SelectedIndex = config.ActionReceiveRequest;
			inFolderButton.Text = config.GetInFolder();
			outFolderButton.Text = config.GetOutFolder();
			allowReconnectCheck.Checked = config.TransfersClearCompleted;
			mutedCheck.Checked = config.TransfersClearIncomplete;
			levelUpDown.Value = config.TransfersTimeout;

			doubleClickBox.Lines = GroupLines("DoubleClick");
			aliasBox.Lines = GroupLines("Alias");
			onStartBox.Lines = GroupLines("OnStart");

			// The save pass takes an unchanged LockCode.ToString() as "no new password"; with a
			// password set, the restrict fields open locked.
			if (config.LockCode != 0)
			{
				lockPasswordBox.Text = lockConfirmBox.Text = config.LockCode.ToString();
				lockFieldsButton.Text = "Unlock Fields";
				lockPasswordBox.Enabled = lockConfirmBox.Enabled = lockOnStartCheck.Enabled = disableBox.Enabled = false;
			}
			lockOnStartCheck.Checked = config.LockOnStart;
			disableBox.Lines = GroupLines("Disable");

			internalBrowserCheck.Checked = config.BrowserInternal;
			notifyOnStartCheck.Checked = config.GetBrowserShowFavorites();
			notifyOnMessageCheck.Checked = config.GetBrowserShowStatusBar();
			notifyOnErrorCheck.Checked = config.GetBrowserSortFavoritesByName();
			loggingCheck.Checked = config.GetFilesShowLocation();
			debugModeCheck.Checked = config.GetFilesShowTree();
			verboseCheck.Checked = config.GetFilesShowStatusBar();
			reconnectCheck.Checked = config.GetFilesTrueIcons();
			hiddenCheck.Checked = config.WhoisOnQuery;
			newQueryToBackCheck.Checked = config.NewQueryToBack;
			autoHideCheck.Checked = config.ConfirmExit;
			boldCheck.Checked = config.SocketKeepAlive;
			italicCheck.Checked = config.SaveOnExit;
			offsetCombo.SelectedIndex = config.HostMaskLevel;
			stepUpDown.Value = config.WhoOnJoinLimit;
		}

		private string[] GroupLines(string label)
		{
			IrcControl.ConfigStore.ConfigValue group = owner.Client.Config.FindGroup(label);
			if (group == null)
				return new string[0];
			return (string[])group.Items.ToArray(typeof(string));
		}

		// A sound without a file plays the default; "Other" is the file button's text for none.
		private static void LoadSound(RadioButton radio, Button file, string name)
		{
			radio.Checked = (name == null);
			file.Text = (name == null) ? "Other" : name;
		}

		private static void LoadAlarm(ComboBox combo, CheckBox side, int alarm)
		{
			combo.SelectedIndex = IrcControl.ConfigStore.AlarmKind.GetStyle(alarm);
			if (side != null)
				side.Checked = IrcControl.ConfigStore.AlarmKind.HasSideFlag(alarm);
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			string[] panels = new string[] { "Main", "Vertical", "Horizontal", "Free" };
			string[] styles = new string[] { "Top Tabs", "Bottom Tabs", "Buttons", "Flat Buttons" };
			string[] actions = new string[] { "Ask", "Accept", "Refuse", "Ignore" };
			CheckBox none;

			this.components = new System.ComponentModel.Container();
			this.sectionTree = new System.Windows.Forms.TreeView();
			this.tabs = new System.Windows.Forms.TabControl();
			this.SuspendLayout();
			// 
			// sectionTree: each node shows its page (SectionTreeAfterSelect)
			// 
			this.sectionTree.HideSelection = false;
			this.sectionTree.SetBounds(4, 4, 136, 396);
			this.sectionTree.Nodes.AddRange(new TreeNode[] { Node("Info"), Node("Layout", "Panel", "Default"), Node("Window"), Node("Connection", "Proxy"), Node("Server", "Auto", "List", "SSL"), Node("Channel", "Other", "Auto"), Node("Text", "Highlight"), Node("Color", "Message", "NickList", "Other"), Node("Font"), Node("Sound"), Node("Alarm"), Node("DCC", "Transfers"), Node("Restrict"), Node("DoubleClick"), Node("Alias"), Node("OnStart"), Node("Other"), Node("Advanced") });
			this.sectionTree.ExpandAll();
			this.sectionTree.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.SectionTreeAfterSelect);
			this.tabs.SetBounds(144, 4, 452, 396);
			// 
			// pages
			// 
			infoTab = AddPage("Info");
			nicknameBox = AddBox("Nickname:");
			altNicknameBox = AddBox("Alternative:");
			userNameBox = AddBox("User name:");
			realNameBox = AddBox("Real name:");
			quitMessageBox = AddBox("Quit message:");

			layoutTab = AddPage("Layout");
			PresetCombo = AddCombo("Preset:", "Tabs", "Buttons", "Flat Buttons");
			SecondLevelCombo = AddCombo("Main style:", styles);
			ThirdLevelCombo = AddCombo("Vertical style:", styles);
			ExtraCombo = AddCombo("Vertical side:", "Left", "Right");
			panelWidthUpDown = AddUpDown("Vertical width:");
			FirstLevelCombo = AddCombo("Horizontal style:", styles);
			ModeCombo = AddCombo("Horizontal side:", "Top", "Bottom");
			panelHeightUpDown = AddUpDown("Horizontal height:");
			// Only a level the user picks clears the preset; the levels the preset sets keep it.
			PresetCombo.SelectedIndexChanged += new System.EventHandler(this.HandleSelectionChanged);
			foreach (ComboBox combo in new ComboBox[] { SecondLevelCombo, ThirdLevelCombo, ExtraCombo, FirstLevelCombo, ModeCombo })
				combo.SelectionChangeCommitted += new System.EventHandler(this.HandleSelectionChanged);

			layoutPanelTab = AddPage("Panel");
			showHeaderCheck = AddCheck("Panels linked");
			showFooterCheck = AddCheck("Panels sorted");
			allowResizeCheck = AddCheck("Panel tabs multiline");
			sizableCheck = AddCheck("Panel balloon help");
			maximizableCheck = AddCheck("Show tree");
			showInTaskbarCheck = AddCheck("Show notify");
			controlBoxCheck = AddCheck("Show ignore");
			autoScrollCheck = AddCheck("Show browser");
			draggableCheck = AddCheck("Show files");
			lockedCheck = AddCheck("Show transfers");
			visibleCheck = AddCheck("Show raw");
			enabledCheck = AddCheck("Show events");
			focusableCheck = AddCheck("Show URL");
			alwaysOnTopCheck = AddCheck("Group channels");
			groupQueryCheck = AddCheck("Group queries");
			autoAway2Check = AddCheck("Group chats");
			groupUserWindowCheck = AddCheck("Group user windows");

			layoutDefaultTab = AddPage("Default");
			treePanelCombo = AddCombo("Tree:", panels);
			notifyPanelCombo = AddCombo("Notify:", panels);
			ignorePanelCombo = AddCombo("Ignore:", panels);
			browserPanelCombo = AddCombo("Browser:", panels);
			filesPanelCombo = AddCombo("Files:", panels);
			statusPanelCombo = AddCombo("Status:", panels);
			bufferSizeCombo = AddCombo("Channel:", panels);
			queryPanelCombo = AddCombo("Query:", panels);
			channelListPanelCombo = AddCombo("Channel list:", panels);
			channelLimitCombo = AddCombo("Link list:", panels);
			chatPanelCombo = AddCombo("Chat:", panels);
			userWindowPanelCombo = AddCombo("User window:", panels);
			transfersPanelCombo = AddCombo("Transfers:", panels);
			rawPanelCombo = AddCombo("Raw:", panels);
			eventsPanelCombo = AddCombo("Events:", panels);
			urlPanelCombo = AddCombo("URL:", panels);

			windowTab = AddPage("Window");
			windowStateCombo = AddCombo("Window state:", "Normal", "Maximized", "Minimized");
			savePositionButton = AddButton("Save position", null, 120);
			resetPositionButton = AddButton("Reset position", null, 120);
			saveSizeButton = AddButton("Save size", null, 120);
			resetSizeButton = AddButton("Reset size", null, 120);
			opacityUpDown = AddUpDown("Opacity %:");
			topMostCheck = AddCheck("Always on top");
			transparencyCheck = AddCheck("Transparency");
			shadowCheck = AddCheck("Tool bar");
			roundedCheck = AddCheck("Status bar");
			gradientCheck = AddCheck("Show in task bar");
			flatCheck = AddCheck("Tray icon");

			connectionTab = AddPage("Connection");
			minimumWidthCombo = AddCombo("Ident:", "Off", "Always", "OnConnect");
			refreshIntervalUpDown = AddUpDown("Ident port:");
			identShowRequestsCheck = AddCheck("Show ident requests");
			connectionRetryUpDown = AddUpDown("Retries:");
			connectionRetryTimeoutUpDown = AddUpDown("Retry delay:");
			autoReconnectCheck = AddCheck("Reconnect");
			autoAwayCheck = AddCheck("Auto away");
			autoAwayTimeoutUpDown = AddUpDown("Away after:");
			autoReconnect2Check = AddCheck("Invite to active window");
			redirectNoticeCheck = AddCheck("Notice to active window");
			redirectNotifyCheck = AddCheck("Notify to active window");
			collapsibleCheck = AddCheck("Whois to active window");
			redirectCtcpCheck = AddCheck("CTCP to active window");
			redirectDnsCheck = AddCheck("DNS to active window");
			redirectIdentCheck = AddCheck("Ident to active window");
			logChannelsCheck = AddCheck("DCC to active window");
			logQueriesCheck = AddCheck("Show ping pong");
			logServerCheck = AddCheck("Ping server");
			colorNicksCheck = AddCheck("Skip MOTD");
			invisibleCheck = AddCheck("Invisible");
			ignoreCtcpCheck = AddCheck("Ignore CTCP");
			pinnedCheck = AddCheck("Recover nick");

			connectionProxyTab = AddPage("Proxy");
			animatedCheck = AddCheck("Use proxy");
			fontSizeCombo = AddCombo("Type:", "None", "Socks4", "Socks5", "HTTP");
			fontNameBox = AddBox("Host:");
			proxyPortUpDown = AddUpDown("Port:");
			backgroundImageBox = AddBox("User:");
			proxyPasswordBox = AddBox("Password:");
			proxyPasswordBox.PasswordChar = '*';
			serverProxyCheck = AddCheck("Server through proxy");
			chatProxyCheck = AddCheck("Chats through proxy");
			showStatusBarCheck = AddCheck("Transfers through proxy");

			serverTab = AddPage("Server");
			serverAutoTab = AddPage("Auto");
			autoConnectBox = AddLines("Auto connect:");
			onConnectBox = AddLines("On connect:");
			serverListTab = AddPage("List");
			recentServersBox = AddLines("Recent servers:");
			customServersBox = AddLines("Custom servers:");
			serverSslTab = AddPage("SSL");
			recentSslServersBox = AddLines("Recent SSL servers:");
			customSslServersBox = AddLines("Custom SSL servers:");

			channelTab = AddPage("Channel");
			viewModeCombo = AddCombo("Nick list:", "None", "Right", "Left");
			columnCountUpDown = AddUpDown("Nick list width:");
			ownerDrawCheck = AddCheck("Nick list colors");
			closeToTrayCheck = AddCheck("Nick list auto focus");
			nickListBalloonCheck = AddCheck("Nick list balloon help");
			nickListWidthBox = AddLines("Nick list width per channel:");

			channelOtherTab = AddPage("Other");
			filterTopicCheck = AddCheck("Filter topic");
			confirmQuitCheck = AddCheck("Filter quit");
			confirmCloseCheck = AddCheck("Filter join");
			filterPartCheck = AddCheck("Filter part");
			autoSaveCheck = AddCheck("Filter kick");
			autoOpenDccCheck = AddCheck("Filter mode");
			filterUserHostCheck = AddCheck("Filter user host");
			filterNickChangeCheck = AddCheck("Filter nick change");
			prefixNickCheck = AddCheck("Prefix nick");
			highlightEnabledCheck = AddCheck("Channel stats");
			showItemTextCheck = AddCheck("Hide channel key");
			autoJoinOnInviteCheck = AddCheck("Join on invite");
			autoRejoinCheck = AddCheck("Rejoin on reconnect");
			animateTabsCheck = AddCheck("Rejoin on kick");
			ignoreKickCheck = AddCheck("Ignore kick");

			channelAutoTab = AddPage("Auto");
			autoJoinBox = AddLines("Auto join:");
			onJoinBox = AddLines("On join:");

			textTab = AddPage("Text");
			itemHeightUpDown = AddUpDown("Input lines:");
			maxItemsUpDown = AddUpDown("Recall lines:");
			sortOrderUpDown = AddUpDown("Buffered lines:");
			recursiveCheck = AddCheck("Auto log");
			logFolderButton = AddButton(null, "Log folder:", 300);
			autoCollapseCheck = AddCheck("Catch URLs");
			historyCountUpDown = AddUpDown("Maximum URLs:");
			logUrlCheck = AddCheck("Log URLs");
			useColorsCheck = AddCheck("Time stamp");

			textHighlightTab = AddPage("Highlight");
			compactModeCheck = AddCheck("Highlight");
			highlightOwnNickCheck = AddCheck("Highlight own nick");
			fullscreenCheck = AddCheck("Highlight window");
			highlightBox = AddLines("Highlight words:");

			colorTab = AddPage("Color");
			titleThemeRadio = AddTheme("Title", "Title");
			treeThemeRadio = AddTheme("Tree", "Tree");
			notifyThemeRadio = AddTheme("Notify", "Notify");
			ignoreThemeRadio = AddTheme("Ignore", "Ignore");
			filesThemeRadio = AddTheme("Files", "Files");
			inputThemeRadio = AddTheme("Input", "Input");
			statusThemeRadio = AddTheme("Status", "!Status");
			channelThemeRadio = AddTheme("Channel", "!Channel");
			nickListThemeRadio = AddTheme("Nick list", "NickList");
			queryThemeRadio = AddTheme("Query", "!Query");
			channelListThemeRadio = AddTheme("Channel list", "ChannelList");
			linkListThemeRadio = AddTheme("Link list", "LinkList");
			chatThemeRadio = AddTheme("Chat", "!Chat");
			userWindowThemeRadio = AddTheme("User window", "!UserWindow");
			transfersThemeRadio = AddTheme("Transfers", "Transfers");
			rawThemeRadio = AddTheme("Raw", "!Raw");
			eventsThemeRadio = AddTheme("Events", "Events");
			urlThemeRadio = AddTheme("URL", "URL");
			fillColorCombo = AddCombo("Fill:");
			textColorCombo = AddCombo("Text:");
			textColorLabel = caption;
			fillColorCombo.Click += new System.EventHandler(this.HandleButtonClick);
			textColorCombo.Click += new System.EventHandler(this.HandleButtonClick);
			resetThemeButton = AddButton("Reset", null, 100);

			colorMessageTab = AddPage("Message");
			statusColorButton = AddButton("Status", null, 200);
			serverColorButton = AddButton("Server", null, 200);
			noticeColorButton = AddButton("Notice", null, 200);
			inviteColorButton = AddButton("Invite", null, 200);
			ctcpColorButton = AddButton("CTCP", null, 200);
			dccColorButton = AddButton("DCC", null, 200);
			dnsColorButton = AddButton("DNS", null, 200);
			identColorButton = AddButton("Ident", null, 200);
			errorColorButton = AddButton("Error", null, 200);
			importantColorButton = AddButton("Important", null, 200);
			infoColorButton = AddButton("Info", null, 200);
			quitColorButton = AddButton("Quit", null, 200);
			topicColorButton = AddButton("Topic", null, 200);
			joinColorButton = AddButton("Join", null, 200);
			partColorButton = AddButton("Part", null, 200);
			kickColorButton = AddButton("Kick", null, 200);
			modeColorButton = AddButton("Mode", null, 200);
			nickChangeColorButton = AddButton("Nick change", null, 200);
			actionColorButton = AddButton("Action", null, 200);
			ownColorButton = AddButton("Own", null, 200);
			userColorButton = AddButton("User", null, 200);
			resetMessageColorsButton = AddButton("Reset", null, 200);

			colorNickListTab = AddPage("NickList");
			nickPrefixColorButton = AddButton("Prefix", null, 200);
			nickOwnColorButton = AddButton("Own", null, 200);
			nickNotifyColorButton = AddButton("Notify", null, 200);
			nickIgnoreColorButton = AddButton("Ignore", null, 200);
			resetNickColorsButton = AddButton("Reset", null, 200);

			colorOtherTab = AddPage("Other");
			highlightColorButton = AddButton("Highlight", null, 200);
			nickHighlightColorButton = AddButton("Nick highlight", null, 200);
			transparentColorButton = AddButton("Transparent", null, 200);
			resetHighlightColorsButton = AddButton("Reset", null, 200);

			// The font buttons' texts are the font entry names (LoadValues).
			fontTab = AddPage("Font");
			ApplyButton = AddButton("Tab", null, 200);
			titleFontButton = AddButton("Title", null, 200);
			treeFontButton = AddButton("Tree", null, 200);
			notifyFontButton = AddButton("Notify", null, 200);
			ignoreFontButton = AddButton("Ignore", null, 200);
			browserFontButton = AddButton("Browser", null, 200);
			filesFontButton = AddButton("Files", null, 200);
			inputFontButton = AddButton("Input", null, 200);
			statusFontButton = AddButton("Status", null, 200);
			channelFontButton = AddButton("Channel", null, 200);
			nickListFontButton = AddButton("NickList", null, 200);
			queryFontButton = AddButton("Query", null, 200);
			channelListFontButton = AddButton("ChannelList", null, 200);
			linkListFontButton = AddButton("LinkList", null, 200);
			chatFontButton = AddButton("Chat", null, 200);
			userWindowFontButton = AddButton("UserWindow", null, 200);
			transfersFontButton = AddButton("Transfers", null, 200);
			rawFontButton = AddButton("Raw", null, 200);
			eventsFontButton = AddButton("Events", null, 200);
			urlFontButton = AddButton("URL", null, 200);
			resetFontsButton = AddButton("Reset", null, 200);

			// The speaker radio shares a row with a sound card radio; each default radio has a
			// row of its own, which only its file button clears.
			soundTab = AddPage("Sound");
			Panel output = (Panel)Place(new Panel(), "Play with:", 330, 24);
			RadioButton cardRadio = new RadioButton();
			cardRadio.Text = "Sound card";
			cardRadio.SetBounds(0, 0, 100, 23);
			cardRadio.Checked = true;
			this.pcSpeakerRadio = new RadioButton();
			this.pcSpeakerRadio.Text = "PC speaker";
			this.pcSpeakerRadio.SetBounds(104, 0, 100, 23);
			output.Controls.AddRange(new Control[] { cardRadio, pcSpeakerRadio });
			AddSound("Sound 1:", out testSoundButton1, out defaultSoundRadio1, out soundFileButton1);
			AddSound("Sound 2:", out testSoundButton2, out defaultSoundRadio2, out soundFileButton2);
			AddSound("Sound 3:", out testSoundButton3, out defaultSoundRadio3, out soundFileButton3);
			AddSound("Sound 4:", out testSoundButton4, out defaultSoundRadio4, out soundFileButton4);
			AddSound("Sound 5:", out testSoundButton5, out defaultSoundRadio5, out soundFileButton5);
			AddSound("Sound 6:", out testSoundButton6, out defaultSoundRadio6, out soundFileButton6);

			alarmTab = AddPage("Alarm");
			pageAlarmCombo = AddAlarm("New data:", true, out pageAlarmSideCheck, out pageAlarmResetButton);
			highlightAlarmCombo = AddAlarm("Highlight:", true, out highlightAlarmSideCheck, out highlightAlarmResetButton);
			noticeAlarmCombo = AddAlarm("Notice:", true, out noticeAlarmSideCheck, out noticeAlarmResetButton);
			disconnectedAlarmCombo = AddAlarm("Disconnected:", true, out disconnectedAlarmSideCheck, out disconnectedAlarmResetButton);
			invitedAlarmCombo = AddAlarm("Invited:", true, out invitedAlarmSideCheck, out invitedAlarmResetButton);
			kickedAlarmCombo = AddAlarm("Kicked:", true, out kickedAlarmSideCheck, out kickedAlarmResetButton);
			newQueryAlarmCombo = AddAlarm("New query:", true, out newQueryAlarmSideCheck, out newQueryAlarmResetButton);
			notifyOnlineAlarmCombo = AddAlarm("Notify online:", true, out notifyOnlineAlarmSideCheck, out notifyOnlineAlarmResetButton);
			notifyOfflineAlarmCombo = AddAlarm("Notify offline:", true, out notifyOfflineAlarmSideCheck, out notifyOfflineAlarmResetButton);
			chatRequestAlarmCombo = AddAlarm("Chat request:", false, out none, out chatRequestAlarmResetButton);
			chatDisconnectedAlarmCombo = AddAlarm("Chat closed:", true, out chatDisconnectedAlarmSideCheck, out chatDisconnectedAlarmResetButton);
			receiveRequestAlarmCombo = AddAlarm("Receive request:", false, out none, out receiveRequestAlarmResetButton);
			receiveDoneAlarmCombo = AddAlarm("Receive done:", true, out receiveDoneAlarmSideCheck, out receiveDoneAlarmResetButton);
			sendDoneAlarmCombo = AddAlarm("Send done:", true, out sendDoneAlarmSideCheck, out sendDoneAlarmResetButton);

			dccTab = AddPage("DCC");
			MinimumUpDown = AddUpDown("First port:");
			MaximumUpDown = AddUpDown("Last port:");
			MinimumUpDown.ValueChanged += new System.EventHandler(this.HandleRangeChanged);
			MaximumUpDown.ValueChanged += new System.EventHandler(this.HandleRangeChanged);
			hostAddressBox = AddBox("Host address:");
			chatRequestActionCombo = AddCombo("Chat request:", actions);
			receiveRequestActionCombo = AddCombo("Send request:", actions);
			connectedCheck = AddCheck("DCC server");
			retryLimitUpDown = AddUpDown("Server port:");
			secureModeCheck = AddCheck("Server chat");
			compressedCheck = AddCheck("Server send");

			dccTransfersTab = AddPage("Transfers");
			inFolderButton = AddButton(null, "Receive folder:", 300);
			outFolderButton = AddButton(null, "Send folder:", 300);
			allowReconnectCheck = AddCheck("Clear completed");
			mutedCheck = AddCheck("Clear incomplete");
			levelUpDown = AddUpDown("Timeout:");

			restrictTab = AddPage("Restrict");
			lockPasswordBox = AddBox("Lock password:");
			lockConfirmBox = AddBox("Confirm:");
			lockPasswordBox.PasswordChar = lockConfirmBox.PasswordChar = '*';
			lockOnStartCheck = AddCheck("Lock on start");
			disableBox = AddLines("Disabled commands:");
			lockButton = AddButton("Lock", null, 100);
			lockFieldsButton = AddButton("Lock Fields", null, 100);

			doubleClickTab = AddPage("DoubleClick");
			doubleClickBox = AddLines("Double click:");
			aliasTab = AddPage("Alias");
			aliasBox = AddLines("Aliases:");
			onStartTab = AddPage("OnStart");
			onStartBox = AddLines("On start:");

			otherTab = AddPage("Other");
			internalBrowserCheck = AddCheck("Internal browser");
			notifyOnStartCheck = AddCheck("Browser favorites");
			notifyOnMessageCheck = AddCheck("Browser status bar");
			notifyOnErrorCheck = AddCheck("Favorites by name");
			loggingCheck = AddCheck("Files location");
			debugModeCheck = AddCheck("Files tree");
			verboseCheck = AddCheck("Files status bar");
			reconnectCheck = AddCheck("Files true icons");

			advancedTab = AddPage("Advanced");
			hiddenCheck = AddCheck("Whois on query");
			newQueryToBackCheck = AddCheck("New query to back");
			autoHideCheck = AddCheck("Confirm exit");
			boldCheck = AddCheck("Socket keep alive");
			italicCheck = AddCheck("Save on exit");
			offsetCombo = AddCombo("Host mask:", "Nick", "User", "Host");
			stepUpDown = AddUpDown("Who on join limit:");
			// 
			// form buttons
			// 
			okButton = AddFormButton("OK", 4, 72);
			cancelButton = AddFormButton("Cancel", 80, 72);
			saveButton = AddFormButton("Save", 156, 72);
			// reloadButton resets the scheme, as /resetscheme does (ApplyLoadedOptions).
			reloadButton = AddFormButton("Reset Scheme", 232, 96);
			loadSchemeButton = AddFormButton("Load Scheme", 332, 96);
			saveSchemeButton = AddFormButton("Save Scheme", 432, 96);
			// 
			// OptionsForm
			// 
			this.ClientSize = new System.Drawing.Size(600, 436);
			this.Controls.Add(this.tabs);
			this.Controls.Add(this.sectionTree);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.KeyPreview = true;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "OptionsForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Options";
			this.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.HandleEscapeKey);
			this.Closing += new System.ComponentModel.CancelEventHandler(this.HandleFormClosing);
			this.ResumeLayout(false);
		}
		#endregion

		private static TreeNode Node(string text, params string[] children)
		{
			TreeNode node = new TreeNode(text);
			foreach (string child in children)
				node.Nodes.Add(child);
			return node;
		}

		private TabPage AddPage(string text)
		{
			page = new TabPage(text);
			tabs.TabPages.Add(page);
			column = 8;
			row = 8;
			return page;
		}

		/// <summary>
		/// Puts the control on the current page under the last one, after a caption label when
		/// text is not null. A row that would pass the page bottom starts the next column.
		/// </summary>
		private Control Place(Control control, string text, int width, int height)
		{
			if (row + height > 356)
			{
				column += 220;
				row = 8;
			}
			int left = column;
			if (text != null)
			{
				caption = new Label();
				caption.Text = text;
				caption.SetBounds(column, row + 3, 104, 16);
				page.Controls.Add(caption);
				left += 104;
			}
			control.SetBounds(left, row, width, height);
			page.Controls.Add(control);
			row += height + 4;
			return control;
		}

		private CheckBox AddCheck(string text)
		{
			CheckBox check = new CheckBox();
			check.Text = text;
			Place(check, null, 212, 20);
			return check;
		}

		private TextBox AddBox(string text)
		{
			return (TextBox)Place(new TextBox(), text, 200, 20);
		}

		private TextBox AddLines(string text)
		{
			Label label = new Label();
			label.Text = text;
			Place(label, null, 420, 16);
			TextBox box = new TextBox();
			box.Multiline = true;
			box.ScrollBars = ScrollBars.Both;
			box.WordWrap = false;
			Place(box, null, 420, 130);
			return box;
		}

		private ComboBox AddCombo(string text, params string[] items)
		{
			ComboBox combo = new ComboBox();
			combo.DropDownStyle = ComboBoxStyle.DropDownList;
			combo.Items.AddRange(items);
			Place(combo, text, 110, 21);
			return combo;
		}

		private NumericUpDown AddUpDown(string text)
		{
			NumericUpDown upDown = new NumericUpDown();
			// Any value the settings take, which are whole numbers.
			upDown.Minimum = int.MinValue;
			upDown.Maximum = int.MaxValue;
			Place(upDown, text, 80, 20);
			return upDown;
		}

		private Button AddButton(string text, string label, int width)
		{
			Button button = new Button();
			button.Text = text;
			button.Click += new System.EventHandler(this.HandleButtonClick);
			Place(button, label, width, 23);
			return button;
		}

		private Button AddFormButton(string text, int left, int width)
		{
			Button button = new Button();
			button.Text = text;
			button.SetBounds(left, 406, width, 24);
			button.Click += new System.EventHandler(this.HandleButtonClick);
			this.Controls.Add(button);
			return button;
		}

		private RadioButton AddTheme(string text, string tag)
		{
			RadioButton radio = new RadioButton();
			radio.Text = text;
			radio.Tag = tag;
			radio.Click += new System.EventHandler(this.HandleButtonClick);
			Place(radio, null, 120, 20);
			return radio;
		}

		private void AddSound(string text, out Button test, out RadioButton radio, out Button file)
		{
			Panel panel = (Panel)Place(new Panel(), text, 330, 24);
			test = new Button();
			test.Text = "Test";
			test.SetBounds(0, 0, 50, 23);
			radio = new RadioButton();
			radio.Text = "Default";
			radio.SetBounds(56, 0, 70, 23);
			file = new Button();
			file.SetBounds(130, 0, 200, 23);
			panel.Controls.AddRange(new Control[] { test, radio, file });
			test.Click += new System.EventHandler(this.HandleButtonClick);
			radio.Click += new System.EventHandler(this.HandleButtonClick);
			file.Click += new System.EventHandler(this.HandleButtonClick);
		}

		/// <summary>
		/// An alarm row: the sound combo, a side flag check when blink is true, and a reset button.
		/// </summary>
		private ComboBox AddAlarm(string text, bool blink, out CheckBox side, out Button reset)
		{
			ComboBox combo = AddCombo(text, "None", "Sound One", "Sound Two", "Sound Three", "Sound Four", "Sound Five", "Sound Six");
			side = null;
			if (blink)
			{
				side = new CheckBox();
				side.Text = "Blink";
				side.SetBounds(combo.Right + 8, combo.Top, 60, 21);
				page.Controls.Add(side);
			}
			reset = new Button();
			reset.Text = "Reset";
			reset.SetBounds(combo.Right + 72, combo.Top - 1, 60, 23);
			reset.Click += new System.EventHandler(this.HandleButtonClick);
			page.Controls.Add(reset);
			return combo;
		}
	}
}
