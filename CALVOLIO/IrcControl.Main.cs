using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace CALVOLIO
{
	public partial class IrcControl : UserControl
	{
		#region Fields

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		internal ConfigStore Config;

		// Sessions[0] is the status session that LoadConf writes the startup notice to.
		internal ArrayList Sessions;
		internal ArrayList DccChats;
		internal ArrayList DccTransfers;
		internal ArrayList MenuServers;
		internal ArrayList Triggers;
		internal ArrayList RegexTriggers;
		internal ArrayList nickLists;
		internal ArrayList pendingRequests;
		internal ArrayList userWindows;

		// LeftDock is the main area, BottomDock the vertical side panel and RightDock the
		// horizontal panel.
		internal DockableTabControl LeftDock;
		internal DockableTabControl BottomDock;
		internal DockableTabControl RightDock;
		internal System.Windows.Forms.Splitter Splitter;
		internal System.Windows.Forms.Splitter rightSplitter;

		internal ServerView treeWindow;
		internal NotifyPanel notifyWindow;
		internal IgnorePanel ignoreWindow;
		internal LogPanel logWindow;
		internal DccView dccWindow;
		internal DccFileItem transferWindow;
		internal ChatNode rawWindow;
		internal DialogView eventsWindow;
		internal ChannelEntry urlWindow;

		internal System.Windows.Forms.NotifyIcon TrayIcon;
		internal System.Windows.Forms.ContextMenu trayContextMenu;
		internal IdentServer2 IdentServer;
		internal DccListener DccServer;

		internal System.Windows.Forms.StatusBar StatusBar;
		internal System.Windows.Forms.ToolBar ToolBar;
		// Toolbar, tab and tree images share one list. 21 and 22 are every tab's active and
		// alert images.
		internal System.Windows.Forms.ImageList ToolImages;
		internal StatusBarController StatusBarHelperInstance;
		internal StatusButton ToolBarHelperInstance;
		private System.Windows.Forms.Timer idleTimer;

		internal EventEditForm eventEditor;
		// The one open options dialog; null while none is open.
		internal OptionsForm optionsWindow;
		internal System.Windows.Forms.ColorDialog colorDialog;
		internal System.Windows.Forms.FontDialog fontDialog;

		private DateTime lastActivityTime;
		private DateTime lastKeepAlive;
		private DateTime lastNickCheck;
		private Point lastMousePosition;
		private FormWindowState lastWindowState;
		internal bool mouseMovedRecently;

		internal static Icon mainIconDefault, mainIconConnecting, mainIconAway;
		internal static Icon trayIconDefault, trayIconConnecting, trayIconAway, trayIconAlert, trayIconIdle, trayIconBlank, trayIconSpare;
		internal static bool trayBlinkOn;
		internal static string lastTrayTip;
		// Non-null while menus and dialogs are blocked.
		internal static object trayMenuState;

		internal static string AppTag, ClientSuffix, LineEnding, HeaderPrefix, AltHeaderPrefix, AppLabel;
		internal static string ConnectingMessage, AltNoticeHeader, ServerLimitFormat, HelpText, ErrorText;
		internal static string ConnectText, DisconnectText, ReconnectText, ServerPrefix, ServerFooter, QuitText;
		internal static string AwayHeader, KeepAliveText, ChannelHeader, AltChannelHeader;
		internal static string JoinText, DefaultNickname, DefaultAltNickname, DefaultUserName, DefaultRealName, ModeText, InviteText;
		internal static string MenuFileName, NamesText, ReconnectKey, WhowasText, ListText, PingText, PongText;

		// Also the size of each session's block of tree order keys (IrcControl.ClientContext.cs).
		internal const int RetryDelayMs = 1000;
		internal const int MinInputWidth = 20;
		internal const int RawImageIndex = 15;
		internal const int IdentPort = 113;
		internal const int DefaultDccServerPort = 59;
		internal const int DefaultBufferedLines = 500;
		internal const int DefaultRetryTimeout = 30;
		internal const int DefaultColumnCount = 80;
		internal const int AutoAwayDefaultSeconds = 600;
		internal const int DefaultIdleTimeout = 300;
		internal const string DefaultFontSpec = "\"Microsoft Sans Serif\" 8.25 R 0";

		#endregion

		public IrcControl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			// The status session; LoadConf writes the startup notice to it.
			Sessions.Add(new IrcConnection(this));
		}

		/// <summary>
		/// Clean up any resources being used. A tray icon left visible would stay in the tray
		/// after the program ends, and the servers and connections run on threads that would keep
		/// the process alive. Each session quits with the quit message, as /quit does.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				TrayIcon.Visible = false;
				if(IdentServer != null) IdentServer.Stop();
				if(DccServer != null) DccServer.Stop();
				foreach(IrcConnection c in Sessions) c.Quit(null);
				foreach(ButtonItem d in DccChats) if(d.Connection != null) d.Connection.Disconnect();
				foreach(DccTransfer t in DccTransfers) if(t.Connection != null) t.Connection.Disconnect();
				// The docks let go of their pages undisposed, and a view left to its finalizer
				// disposes its page on the finalizer thread, which fails once the display is
				// gone. So every view (the control its page hosts in front) is disposed here.
				foreach(DockableTabControl dock in DockableTabControl.instances.ToArray())
					if(dock == LeftDock || dock == BottomDock || dock == RightDock || dock.hostForm != null)
						foreach(TabPageHost page in dock.pages.ToArray())
							page.Controls[0].Dispose();
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// The docks start with the styles the ConfigStore defaults describe (main style 0,
		/// vertical style 0, horizontal style 1), because the style setters skip unchanged values.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.Config = new ConfigStore(this);
			this.Sessions = new ArrayList();
			this.DccChats = new ArrayList();
			this.DccTransfers = new ArrayList();
			this.MenuServers = new ArrayList();
			this.Triggers = new ArrayList();
			this.RegexTriggers = new ArrayList();
			this.nickLists = new ArrayList();
			this.pendingRequests = new ArrayList();
			this.userWindows = new ArrayList();
			this.ToolImages = new System.Windows.Forms.ImageList(this.components);
			this.LeftDock = new DockableTabControl();
			this.BottomDock = new DockableTabControl();
			this.RightDock = new DockableTabControl();
			this.Splitter = new System.Windows.Forms.Splitter();
			this.rightSplitter = new System.Windows.Forms.Splitter();
			this.trayContextMenu = new System.Windows.Forms.ContextMenu();
			this.TrayIcon = new System.Windows.Forms.NotifyIcon(this.components);
			this.idleTimer = new System.Windows.Forms.Timer(this.components);
			this.colorDialog = new System.Windows.Forms.ColorDialog();
			this.fontDialog = new System.Windows.Forms.FontDialog();
			this.SuspendLayout();
			//
			// icons and images: blank placeholders, the art is missing
			//
			mainIconDefault = mainIconConnecting = mainIconAway = Icon.FromHandle(new Bitmap(16, 16).GetHicon());
			trayIconDefault = trayIconConnecting = trayIconAway = mainIconDefault;
			trayIconAlert = trayIconIdle = trayIconBlank = trayIconSpare = mainIconDefault;
			DockableTabControl.SetIcons(mainIconDefault, mainIconConnecting, mainIconAway);
			this.ToolImages.ImageSize = new System.Drawing.Size(16, 16);
			for(int i = 0; i < 57; i++)
				this.ToolImages.Images.Add(new Bitmap(16, 16));
			//
			// LeftDock
			//
			this.LeftDock.Dock = System.Windows.Forms.DockStyle.Fill;
			this.LeftDock.Name = "LeftDock";
			this.LeftDock.SetAutoHide(false);
			this.LeftDock.SetSizeMode(System.Windows.Forms.TabSizeMode.FillToRight);
			this.LeftDock.SetPadding(new System.Drawing.Point(5, 4));
			this.LeftDock.SetImageList(this.ToolImages);
			//
			// BottomDock
			//
			this.BottomDock.Dock = System.Windows.Forms.DockStyle.Left;
			this.BottomDock.Name = "BottomDock";
			this.BottomDock.Visible = false;
			this.BottomDock.Width = 144;
			this.BottomDock.SetPadding(new System.Drawing.Point(5, 4));
			this.BottomDock.SetImageList(this.ToolImages);
			this.BottomDock.VisibleChanged += new System.EventHandler(this.SyncPanelVisibility);
			this.BottomDock.DockChanged += new System.EventHandler(this.OnPanelDockChanged);
			//
			// Splitter
			//
			this.Splitter.Dock = System.Windows.Forms.DockStyle.Left;
			this.Splitter.Name = "Splitter";
			this.Splitter.Visible = false;
			//
			// RightDock
			//
			this.RightDock.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.RightDock.Name = "RightDock";
			this.RightDock.Visible = false;
			this.RightDock.Height = 114;
			this.RightDock.SetAlignment(System.Windows.Forms.TabAlignment.Bottom);
			this.RightDock.SetPadding(new System.Drawing.Point(5, 4));
			this.RightDock.SetImageList(this.ToolImages);
			this.RightDock.VisibleChanged += new System.EventHandler(this.SyncPanelVisibility);
			this.RightDock.DockChanged += new System.EventHandler(this.OnPanelDockChanged);
			//
			// rightSplitter
			//
			this.rightSplitter.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.rightSplitter.Name = "rightSplitter";
			this.rightSplitter.Visible = false;
			DockableTabControl.KeyRouter = new System.Windows.Forms.KeyEventHandler(this.HandleKeyDown);
			//
			// trayContextMenu
			//
			this.trayContextMenu.Popup += new System.EventHandler(this.RebuildTrayMenu);
			//
			// TrayIcon
			//
			this.TrayIcon.ContextMenu = this.trayContextMenu;
			this.TrayIcon.Icon = trayIconDefault;
			this.TrayIcon.Visible = false;
			this.TrayIcon.MouseClick += new System.Windows.Forms.MouseEventHandler(this.RestoreFromTray);
			//
			// idleTimer
			//
			this.idleTimer.Enabled = true;
			this.idleTimer.Interval = 500;
			this.idleTimer.Tick += new System.EventHandler(this.OnIdleTimer);
			//
			// IrcControl
			//
			this.Controls.Add(this.LeftDock);
			this.Controls.Add(this.rightSplitter);
			this.Controls.Add(this.RightDock);
			this.Controls.Add(this.Splitter);
			this.Controls.Add(this.BottomDock);
			this.Name = "IrcControl";
			this.Size = new System.Drawing.Size(792, 471);
			this.ResumeLayout(false);

			this.lastActivityTime = this.lastKeepAlive = this.lastNickCheck = DateTime.Now;
			this.lastMousePosition = Control.MousePosition;
			this.lastWindowState = FormWindowState.Normal;
		}
		#endregion

		/// <summary>
		/// Key router of every dock: Alt+1 to Alt+9 select that page of the dock, Alt+0 the tenth.
		/// </summary>
		void HandleKeyDown(object sender, KeyEventArgs e)
		{
			DockableTabControl dock = sender as DockableTabControl;
			if(dock == null || e.Modifiers != Keys.Alt || e.KeyCode < Keys.D0 || e.KeyCode > Keys.D9) return;
			int n = (e.KeyCode == Keys.D0) ? 10 : e.KeyCode - Keys.D0;
			if(n <= dock.pages.Count)
			{
				dock.SelectPage((TabPageHost)dock.pages[n - 1]);
				e.Handled = true;
			}
		}

		/// <summary>
		/// Name and version of the program, for the startup notice and the CTCP VERSION reply.
		/// </summary>
		internal string GetVersionLine()
		{
			System.Reflection.AssemblyName name = typeof(IrcControl).Assembly.GetName();
			return name.Name + " " + name.Version;
		}

		/// <summary>
		/// A left click on the tray icon brings the window back in the state it had before it was
		/// minimized, as TabPageHost.FocusHostForm does.
		/// </summary>
		void RestoreFromTray(object sender, MouseEventArgs e)
		{
			Form form = FindForm();
			if(form == null || e.Button != MouseButtons.Left) return;
			form.Visible = true;
			if(form.WindowState == FormWindowState.Minimized)
				form.WindowState = (form.Tag is FormWindowState) ? (FormWindowState)form.Tag : FormWindowState.Normal;
			form.Activate();
		}

		public partial class ConfigStore
		{
			/// <summary>
			/// Pushes the loaded settings into the window: dock sides and sizes, the three tab
			/// styles, multi-line tabs and their tooltips, the panels whose Show flag is on,
			/// ShowInTaskbar, and the logs of the windows opened before the file was read. The setters skip unchanged values, so these are set
			/// here whatever they were.
			/// </summary>
			public void ApplySettings()
			{
				owner.BottomDock.Dock = owner.Splitter.Dock = verticalPanelDocking;
				owner.BottomDock.Width = panelWidth;
				owner.RightDock.Dock = owner.rightSplitter.Dock = horizontalPanelDocking;
				owner.RightDock.Height = horizontalPanelHeight;
				// Clearing the stored styles makes each setter apply its style again.
				int main = mainPanelStyle, vertical = verticalPanelStyle, horizontal = horizontalPanelStyle;
				mainPanelStyle = verticalPanelStyle = horizontalPanelStyle = -1;
				SetStyle(main); SetVerticalPanelStyle(vertical); SetHorizontalPanelStyle(horizontal);
				SetPanelMultiLine(GetPanelMultiLine()); SetPanelBalloon(GetPanelBalloon());
				// The tree comes first, so the panels after it get their tree nodes.
				if(GetShowTree() && owner.treeWindow == null) owner.treeWindow = new ServerView(owner);
				if(GetShowNotify() && owner.notifyWindow == null) owner.notifyWindow = new NotifyPanel(owner);
				if(GetShowIgnore() && owner.ignoreWindow == null) owner.ignoreWindow = new IgnorePanel(owner);
				if(GetShowBrowser() && owner.logWindow == null) owner.logWindow = new LogPanel(owner);
				if(GetShowFiles() && owner.dccWindow == null) owner.dccWindow = new DccView(owner);
				if(GetShowTransfers() && owner.transferWindow == null) owner.transferWindow = new DccFileItem(owner);
				if(GetShowRaw() && owner.rawWindow == null) owner.rawWindow = new ChatNode(owner);
				if(GetShowEvents() && owner.eventsWindow == null) owner.eventsWindow = new DialogView(owner);
				if(GetShowUrl() && owner.urlWindow == null) owner.urlWindow = new ChannelEntry(owner);
				Form form = owner.FindForm();
				if(form != null) form.ShowInTaskbar = GetShowInTaskBar();
				SetAutoLog(autoLog);
			}
		}

		#region Stand-ins

		/// <summary>
		/// Stand-in: returns its argument unchanged. The static constructor's strings are hidden on
		/// purpose and nothing here decodes them.
		/// </summary>
		private static string DecodeString(string s)
		{
			return s;
		}

		/// <summary>
		/// Stand-in for the licence checksum, whose logic is not in the files: it always refuses.
		/// Null equals no key's checksum, so no key passes the licence check.
		/// </summary>
		internal static int? x81(int licenseType, int licenseNumber, string title)
		{
			return null;
		}

		#endregion
	}
}
