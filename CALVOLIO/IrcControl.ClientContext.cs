using System;
using System.Windows.Forms;
using CALVOLIO;
using Microsoft.Win32;
using System.ComponentModel;

namespace CALVOLIO
{
	public partial class IrcControl : System.Windows.Forms.UserControl
	{

		public partial class StatusButton
		{
			/// <summary>
			/// Dispatches a toolbar click by comparing e.Button against each button field in turn.
			/// The first match handles the click and returns, and a button that matches none of
			/// them does nothing. Branches that need a connection act only on the session
			/// FindActiveSession returns, and do nothing when it returns null.
			/// </summary>
			private void OnButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e) {
				// Connect toggles in priority order: quit a connected session, reconnect with the
				// details the session already holds, connect to the first recent server, or send a
				// bare /server.
				if( e.Button == ConnectButton) {
					IrcControl.IrcConnection session = Owner.FindActiveSession();
					if( session != null) {
						if( session.IsConnected() == true) {
							session.Quit(null);
							return;
						}
						if( session.DisplayName != null) {
							// A non-null DisplayName means the session has connected before, so
							// its stored server, name, port and password are reused as they are.
							session.Connect(session.ServerOption, session.DisplayName, session.ServerPort, session.ServerPassword);
							return;
						}
						IrcControl.ConfigStore.ConfigValue recent = Owner.Config.FindGroup("RecentServers");
						// The check for an empty group means Items[0] is read only when at least
						// one entry exists. Entries are "label server port [password]"; the label
						// is left out.
						if( recent != null && recent.Items.Count > 0) {
							string entry = (string)recent.Items[0];
							// For an entry "L S 6667" the label L is cut off and "/server S 6667"
							// is sent. If the entry has no space, IndexOf gives -1, so
							// Substring(0) sends the whole entry.
							Owner.SendCommand(new IrcControl.ClientContext(session), "/server " + entry.Substring(entry.IndexOf(' ') + 1));
							return;
						}
						Owner.SendCommand(new IrcControl.ClientContext(session), "/server");
						return;
					}
					return;
				}

				// Once registered, /list is sent. If not, an existing list window from an earlier
				// connection is brought to the front. With neither, the user is told there is no
				// connection.
				if( e.Button == ChannelsButton) {
					IrcControl.IrcConnection session = Owner.FindActiveSession();
					if( session != null) {
						if( session.IsRegistered() == true) {
							Owner.SendCommand(new IrcControl.ClientContext(session), "/list");
							return;
						}
						if( session.ListWindow != null) {
							session.ListWindow.view.HostDock.FocusHostForm();
							return;
						}
						MessageBox.Show("You are not connected !");
						return;
					}
					return;
				}

				// Same rule as the channels button, using /links and the session's LinksWindow.
				if( e.Button == LinksButton) {
					IrcControl.IrcConnection session = Owner.FindActiveSession();
					if( session != null) {
						if( session.IsRegistered() == true) {
							Owner.SendCommand(new IrcControl.ClientContext(session), "/links");
							return;
						}
						if( session.LinksWindow != null) {
							session.LinksWindow.view.HostDock.FocusHostForm();
							return;
						}
						MessageBox.Show("You are not connected !");
						return;
					}
					return;
				}

				if( e.Button == AwayButton) {
					// Every session is checked, not only the active one, because the away state
					// covers all registered sessions at once.
					bool anyRegistered = false;
					foreach( IrcControl.IrcConnection session in Owner.Sessions) {
						if( session.IsRegistered() == true) {
							anyRegistered = true;
							break;
						}
					}
					// Pushed already holds the state after the click, so true means the user has
					// just switched away on.
					if( e.Button.Pushed == true) {
						if( anyRegistered == true) {
							// This goes through SendMessage rather than SendCommand, unlike the
							// release branch below.
							Owner.SendMessage("/gaway $?\"Enter Your Away Message\"");
							return;
						}
						// With no registered session the toggle is undone, so the button never
						// shows away while nothing is connected.
						e.Button.Pushed = false;
						MessageBox.Show("You are not connected !");
						return;
					}
					// Releasing the button sends /gaway with no argument.
					Owner.SendCommand("/gaway");
					return;
				}

				if( e.Button == LockButton) {
					// A LockCode of 0 means this click starts the restrict flow. Any other value locks the
					// program at once.
					if( Owner.Config.LockCode == 0) {
						Owner.SendCommand("/config Restrict");
						return;
					}
					Owner.Lock();
					return;
				}

				if( e.Button == ConfigureButton) {
					Owner.SendCommand("/configure");
					return;
				}

				if( e.Button == ProxyButton) {
					// A push is refused while no proxy type or host is configured. The button is
					// released and the proxy settings page opens instead.
					if( e.Button.Pushed == true) {
						if( Owner.Config.ProxyType == SocketConnection.ProxyType.None || Owner.Config.ProxyHost == null) {
							e.Button.Pushed = false;
							Owner.SendCommand("/configure Connection Proxy");
							return;
						}
					}
					// Reached on release, and on a push when proxy settings exist, so the stored
					// flag always matches the button.
					Owner.Config.SetUseProxy(e.Button.Pushed);
					return;
				}

				if( e.Button == IdentButton) {
					if( e.Button.Pushed == true) {
						// The ident mode is stored as 1 when pushed and 0 when released.
						Owner.Config.SetIdentMode(1);
						return;
					}
					Owner.Config.SetIdentMode(0);
					return;
				}

				// This toggle and those like it below copy the button's new Pushed state straight
				// into the matching Config setter, with no check.
				if( e.Button == AutoLogButton) {
					Owner.Config.SetAutoLog(e.Button.Pushed);
					return;
				}

				if( e.Button == TimeStampButton) {
					Owner.Config.SetTimeStamp(e.Button.Pushed);
					return;
				}

				if( e.Button == AliasButton) {
					Owner.SendCommand("/configure Alias");
					return;
				}

				if( e.Button == TreeButton) {
					Owner.Config.SetShowTree(e.Button.Pushed);
					return;
				}

				if( e.Button == NotifyButton) {
					Owner.Config.SetShowNotify(e.Button.Pushed);
					return;
				}

				if( e.Button == IgnoreButton) {
					Owner.Config.SetShowIgnore(e.Button.Pushed);
					return;
				}

				if( e.Button == BrowserButton) {
					Owner.Config.SetShowBrowser(e.Button.Pushed);
					return;
				}

				if( e.Button == FilesButton) {
					Owner.Config.SetShowFiles(e.Button.Pushed);
					return;
				}

				if( e.Button == TransfersButton) {
					Owner.Config.SetShowTransfers(e.Button.Pushed);
					return;
				}

				if( e.Button == RawButton) {
					Owner.Config.SetShowRaw(e.Button.Pushed);
					return;
				}

				if( e.Button == EventsButton) {
					Owner.Config.SetShowEvents(e.Button.Pushed);
					return;
				}

				if( e.Button == UrlButton) {
					Owner.Config.SetShowUrl(e.Button.Pushed);
					return;
				}

				// The docking buttons act as a choice between options. Clicking the one already
				// pushed releases it, so it is pushed back and nothing changes. Only a newly
				// pushed button applies its docking side.
				if( e.Button == LeftDockButton) {
					if( e.Button.Pushed == false) {
						e.Button.Pushed = true;
						return;
					}
					Owner.Config.SetVerticalPanelDocking(DockStyle.Left);
					return;
				}

				if( e.Button == RightDockButton) {
					if( e.Button.Pushed == false) {
						e.Button.Pushed = true;
						return;
					}
					Owner.Config.SetVerticalPanelDocking(DockStyle.Right);
					return;
				}

				// Same rule as the vertical pair, for the top and bottom docking of the horizontal
				// panel.
				if( e.Button == HorizontalTopButton) {
					if( e.Button.Pushed == false) {
						e.Button.Pushed = true;
						return;
					}
					Owner.Config.SetHorizontalPanelDocking(DockStyle.Top);
					return;
				}

				if( e.Button == BottomDockButton) {
					if( e.Button.Pushed == false) {
						e.Button.Pushed = true;
						return;
					}
					Owner.Config.SetHorizontalPanelDocking(DockStyle.Bottom);
					return;
				}

				// The three panel-style buttons follow the same choice rule, and each sends a
				// /panelstyle command for all panels.
				if( e.Button == TabPanelButton) {
					if( e.Button.Pushed == false) {
						e.Button.Pushed = true;
						return;
					}
					Owner.SendCommand("/panelstyle All Tab");
					return;
				}

				if( e.Button == ButtonPanelButton) {
					if( e.Button.Pushed == false) {
						e.Button.Pushed = true;
						return;
					}
					Owner.SendCommand("/panelstyle All Button");
					return;
				}

				if( e.Button == FlatPanelButton) {
					if( e.Button.Pushed == false) {
						e.Button.Pushed = true;
						return;
					}
					Owner.SendCommand("/panelstyle All FlatButton");
					return;
				}

				if( e.Button == ShowStatusButton) {
					Owner.Config.SetShowStatusBar(e.Button.Pushed);
					return;
				}

				if( e.Button == ShowInTaskBarButton) {
					Owner.Config.SetShowInTaskBar(e.Button.Pushed);
					return;
				}

				if( e.Button == TrayIconButton) {
					Owner.Config.SetTrayIcon(e.Button.Pushed);
					return;
				}

				if( e.Button == HomePageButton) {
					Owner.SendCommand("/homepage");
					return;
				}

				if( e.Button == DocsButton) {
					Owner.SendCommand("/homepage documentation");
					return;
				}

				if( e.Button == AboutButton) {
					Owner.SendCommand("/about");
				}
			}
		}

		internal partial class ClientContext
		{
			/// Parent of this object
			public IrcControl Irc = null;
			/// The same parent under the name the options dialog uses
			public IrcControl Client { get { return Irc; } }
			
			/// <summary>
			/// Written only through SetSession. Every constructor except the connection one sets it
			/// to null.
			/// </summary>
			private IrcControl.IrcConnection session = null;
			/// <summary>
			/// These reference fields hold the object the context was built from. The constructors
			/// here fill at most one of them.
			/// </summary>
			public IrcControl.ChannelWindow Channel = null;
			public IrcControl.QueryWindow User = null;
			public IrcControl.ChannelListWindow Query = null;
			public IrcControl.ChannelItem Item = null;
			public IrcControl.ButtonItem Group	= null;
			public IrcControl.ChannelList List = null;
			public IrcControl.ServerView Server = null;
			public IrcControl.NotifyPanel Panel = null;
			public IrcControl.IgnorePanel Status = null;
			public IrcControl.LogPanel Main = null;
			public IrcControl.DccView Dcc = null;
			public IrcControl.DccFileItem Log = null;
			public IrcControl.ChatNode Options = null;
			public IrcControl.DialogView Dialog = null;
			public IrcControl.ChannelEntry Script = null;			
			
			/// <summary>
			/// The Is flags select which reference field is live. The methods below test them in a
			/// fixed order and act on the first flag that is true.
			/// </summary>
			public bool IsOwner = false;
			public bool IsSession = false;
			public bool IsChannel = false;
			public bool IsUser = false;
			public bool IsQuery = false;
			public bool IsItem = false;
			public bool IsGroup = false;
			public bool IsList = false;
			public bool IsServer = false;
			public bool IsPanel = false;
			public bool IsStatus = false;
			public bool IsMain = false;
			public bool IsDcc = false;
			public bool IsLog = false;
			public bool IsOptions = false;
			public bool IsDialog = false;
			public bool IsScript = false;
			
			
			/// <summary>
			/// Sort key for a tab host whose Tag holds a ClientContext. A null Tag gives 0, the
			/// same value GetOrder returns for a context with no flag set. A Tag of any other type
			/// makes the cast throw.
			/// </summary>
			public static int GetNodeKey(CALVOLIO.TabPageHost host) {
				if( host.Tag != null) {
					return ((IrcControl.ClientContext)host.Tag).GetOrder();
				}
				return 0;
			}
			
			/// <summary>
			/// Each constructor sets exactly one Is flag, and only when its argument is non-null.
			/// The other constructors read their argument's Owner (or Panel or owner) first, so they throw on
			/// null before the flag check is reached.
			/// </summary>
			public ClientContext(IrcControl owner)
			{
				// Irc is taken straight from the argument, so this is the only constructor that
				// accepts null without throwing.
				Irc = owner;
								
				// An owner-level context has no connection.
				SetSession(null);
				
				Channel	 	= null;
				User	 	= null;
				Query	 	= null;
				Item	 	= null;
				Group	= null;
				List	= null;
				Server	= null;
				Panel	= null;
				Status	= null;
				Main	= null;
				Dcc	= null;
				Log	= null;
				Options	= null;
				Dialog	= null;
				Script	= null;
				
				IsOwner 	 					= false;
				 // A null owner leaves every flag false. IsAttached then returns false, GetOrder
				 // and GetSortValue return 0, and GetControl returns null.
				 if(owner != null) IsOwner = true;
				IsSession			 = false;
				IsChannel 		 				= false;
				IsUser 		 		= false;
				IsQuery 	 			= false;
				IsItem 	= false;
				IsGroup 	 				= false;
				IsList 	 			= false;
				IsServer 	= false;
				IsPanel	 		= false;
				IsStatus	 	= false;
				IsMain	 = false;
				IsDcc 	= false;
				IsLog 	 			= false;
				IsOptions	 		= false;
				IsDialog	 		= false;
				IsScript	 = false;
				
			}
		
			public ClientContext(IrcControl.IrcConnection connection)
			{
				// Irc comes from the connection's Owner. The connection is also stored as the
				// session, which the other constructors set to null.
				Irc = connection.Owner;
				
				SetSession(connection);
				
				Channel	 	= null;
				User	 	= null;
				Query	 	= null;
				Item	 	= null;
				Group	= null;
				List	= null;
				Server	= null;
				Panel	= null;
				Status	= null;
				Main	= null;
				Dcc	= null;
				Log	= null;
				Options	= null;
				Dialog	= null;
				Script	= null;
				
				IsOwner 	= false;
				IsSession 			= false;
				// Only IsSession is set, even though methods such as WriteLine and GetOrder also
				// read the session for the channel, user, query and item kinds.
				if(connection != null) IsSession = true;
				IsChannel 			= false;
				IsUser 		= false;
				IsQuery 		= false;
				IsItem 	= false;
				IsGroup 			= false;
				IsList 		= false;
				IsServer	= false;
				IsPanel 	= false;
				IsStatus 	= false;
				IsMain 		= false;
				IsDcc 		= false;
				IsLog 	= false;
				IsOptions 		= false;
				IsDialog 	= false;
				IsScript 		= false;
				
			}
			
			public ClientContext(IrcControl.ButtonItem chat)
			{
				// Stores the argument in Group and sets IsGroup. Its DccChats entry later decides
				// IsAttached and GetOrder.
				Irc = chat.Owner;
				
				SetSession(null);
				
				Channel	 	= null;
				User	 	= null;
				Query	 	= null;
				Item	 	= null;
				Group	= chat;
				List	= null;
				Server	= null;
				Panel	= null;
				Status	= null;
				Main	= null;
				Dcc	= null;
				Log	= null;
				Options	= null;
				Dialog	= null;
				Script	= null;
				
				IsOwner 	= false;
				IsSession		 	= false;
				IsChannel 		 		= false;
				IsUser	 	= false;
				IsQuery 	 	= false;
				IsItem 	= false;
				IsGroup 			= false;
				if(chat != null) IsGroup = true;
				IsList 		 	= false;
				IsServer 	= false;
				IsPanel 	 = false;
				IsStatus 	= false;
				IsMain 	 = false;
				IsDcc 	= false;
				IsLog 	 	= false;
				IsOptions	 = false;
				IsDialog	 	= false;
				IsScript		 = false;
				
			}

			public ClientContext(IrcControl.ChannelList userWindow)
			{
				// Stores the argument in List. Its position in Irc.userWindows later gives its
				// order.
				Irc 	= userWindow.Owner;
				
				SetSession(null);
				
				Channel	 	= null;
				User	 	= null;
				Query	 	= null;
				Item	 	= null;
				Group	= null;
				List	= userWindow;
				Server	= null;
				Panel	= null;
				Status	= null;
				Main	= null;
				Dcc	= null;
				Log	= null;
				Options	= null;
				Dialog	= null;
				Script	= null;
				
				IsOwner 	= false;
				IsSession		 		= false;
				IsChannel 		 	= false;
				IsUser	 	= false;
				IsQuery 	 	= false;
				IsItem 	= false;
				IsGroup			 		= false;
				IsList 			= false;
				if(userWindow != null) IsList = true;
				IsServer 	= false;
				IsPanel 	 	= false;
				IsStatus 	 = false;
				IsMain 	= false;
				IsDcc 	 = false;
				IsLog 	 	= false;
				IsOptions	 	= false;
				IsDialog	 	= false;
				IsScript	 	= false;
				
			}

			public ClientContext(IrcControl.ServerView treeWindow)
			{
				// Unlike the other constructors, Irc is read from the argument's Panel member.
				Irc = treeWindow.Panel;
				
				SetSession(null);
				
				Channel	 	= null;
				User	 	= null;
				Query	 	= null;
				Item	 	= null;
				Group	 	= null;
				List	 	= null;
				Server	= treeWindow;
				Panel	= null;
				Status	= null;
				Main	= null;
				Dcc	= null;
				Log	= null;
				Options	= null;
				Dialog	= null;
				Script	= null;
				
				IsOwner	= false;
				IsSession 		= false;
				IsChannel 		 		= false;
				IsUser 	= false;
				IsQuery 	 	= false;
				IsItem	= false;
				IsGroup	= false;
				IsList 		= false;
				IsServer 			= false;
				if(treeWindow != null) IsServer = true;
				IsPanel 	 		= false;
				IsStatus 	 = false;
				IsMain 	= false;
				IsDcc 	 = false;
				IsLog 	 	= false;
				IsOptions 	= false;
				IsDialog 	 	= false;
				IsScript		 = false;
			}

			public ClientContext(IrcControl.NotifyPanel notifyWindow)
			{
				// Stores the argument in Panel. GetOrder gives this kind a fixed order of 2.
				Irc = notifyWindow.Owner;
				
				SetSession(null);
				
				Channel	 	= null;
				User	 	= null;
				Query	 	= null;
				Item	 	= null;
				Group	 	= null;
				List	 	= null;
				Server	 	= null;
				Panel	= notifyWindow;
				Status	= null;
				Main	= null;
				Dcc	= null;
				Log	= null;
				Options	= null;
				Dialog	= null;
				Script	= null;
				
				IsOwner	= false;
				IsSession 		= false;
				IsChannel 		 		= false;
				IsUser 	= false;
				IsQuery 	 	= false;
				IsItem	= false;
				IsGroup	= false;
				IsList 		= false;
				IsServer 		= false;
				IsPanel 			= false;
				if(notifyWindow != null) IsPanel = true;
				IsStatus 	 = false;
				IsMain 	= false;
				IsDcc 	 = false;
				IsLog 	 	= false;
				IsOptions 	= false;
				IsDialog 	 	= false;
				IsScript		 = false;
				
			}

			public ClientContext(IrcControl.IgnorePanel ignoreWindow)
			{
				// The IgnorePanel goes into the field named Status, and IsStatus marks it.
				Irc 	= ignoreWindow.Owner;
				
				SetSession(null);
				
				Channel	 	= null;
				User	 	= null;
				Query	 	= null;
				Item	 	= null;
				Group	 	= null;
				List	 	= null;
				Server	 	= null;
				Panel	 = null;
				Status	= ignoreWindow;
				Main	= null;
				Dcc	= null;
				Log	= null;
				Options	= null;
				Dialog	= null;
				Script	= null;
				
				IsOwner	= false;
				IsSession 		= false;
				IsChannel 		 		= false;
				IsUser 	= false;
				IsQuery 	 	= false;
				IsItem	= false;
				IsGroup	= false;
				IsList 		= false;
				IsServer 		= false;
				IsPanel 		= false;
				IsStatus 			= false;
				if(ignoreWindow != null) IsStatus = true;
				IsMain 	= false;
				IsDcc 	 = false;
				IsLog 	 	= false;
				IsOptions 	= false;
				IsDialog 	 	= false;
				IsScript		 = false;
				
			}

			public ClientContext(IrcControl.LogPanel logWindow)
			{
				// The LogPanel goes into the field named Main, and IsMain marks it.
				Irc  = logWindow.Owner;
				
				SetSession(null);
				
				Channel	 	= null;
				User	 	= null;
				Query	 	= null;
				Item	 	= null;
				Group	 	= null;
				List	 	= null;
				Server	 	= null;
				Panel	 = null;
				Status	 = null;
				Main	= logWindow;
				Dcc	= null;
				Log	= null;
				Options	= null;
				Dialog	= null;
				Script	= null;
				
				IsOwner	= false;
				IsSession 	= false;
				IsChannel 	= false;
				IsUser 	= false;
				IsQuery 	= false;
				IsItem	= false;
				IsGroup	= false;
				IsList 	= false;
				IsServer 	= false;
				IsPanel 	= false;
				IsStatus 	= false;
				IsMain 		= false;
				if(logWindow != null) IsMain = true;
				IsDcc 	= false;
				IsLog 	 	= false;
				IsOptions 	= false;
				IsDialog 	= false;
				IsScript	= false;
			}

			public ClientContext(IrcControl.DccView dccWindow)
			{
				Irc  		= dccWindow.Owner;
				
				SetSession(null);
				
				Channel	 	= null;
				User	 	= null;
				Query	 	= null;
				Item	 	= null;
				Group	 	= null;
				List	 	= null;
				Server	 	= null;
				Panel	 = null;
				Status	 = null;
				Main	= null;
				Dcc	= dccWindow;
				Log	= null;
				Options	= null;
				Dialog	= null;
				Script	= null;
				
				IsOwner	= false;
				IsSession 	= false;
				IsChannel 	= false;
				IsUser 	= false;
				IsQuery 	= false;
				IsItem	= false;
				IsGroup	= false;
				IsList 	= false;
				IsServer 	= false;
				IsPanel 	= false;
				IsStatus 	= false;
				IsMain 	= false;
				IsDcc 		= false;
				if(dccWindow != null) IsDcc = true;
				IsLog 	 	= false;
				IsOptions 	= false;
				IsDialog 	= false;
				IsScript	= false;
			}

			public ClientContext(IrcControl.DccFileItem transferWindow)
			{
				// The DccFileItem goes into the field named Log, and IsLog marks it.
				Irc  	= transferWindow.Owner;
				
				SetSession(null);
				
				Channel	 	= null;
				User	 	= null;
				Query	 	= null;
				Item	 	= null;
				Group	 	= null;
				List	 	= null;
				Server	 	= null;
				Panel	 = null;
				Status	 = null;
				Main	= null;
				Dcc	= null;
				Log	= transferWindow;
				Options	= null;
				Dialog	= null;
				Script	= null;
				
				IsOwner	= false;
				IsSession 	= false;
				IsChannel 	= false;
				IsUser 	= false;
				IsQuery 	= false;
				IsItem	= false;
				IsGroup	= false;
				IsList 	= false;
				IsServer 	= false;
				IsPanel 	= false;
				IsStatus 	= false;
				IsMain 	= false;
				IsDcc 	= false;
				IsLog 		= false;
				if(transferWindow != null) IsLog = true;
				IsOptions 	= false;
				IsDialog 	= false;
				IsScript	= false;
			}

			public ClientContext(IrcControl.ChatNode rawWindow)
			{
				// The ChatNode goes into the field named Options, and IsOptions marks it.
				Irc  		= rawWindow.Owner;
				
				SetSession(null);
				
				Channel	 	= null;
				User	 	= null;
				Query	 	= null;
				Item	 	= null;
				Group	 	= null;
				List	 	= null;
				Server	 	= null;
				Panel	 = null;
				Status	 = null;
				Main	= null;
				Dcc	= null;
				Log	= null;
				Options	= rawWindow;
				Dialog	= null;
				Script	= null;
				
				IsOwner	= false;
				IsSession 	= false;
				IsChannel 	= false;
				IsUser 	= false;
				IsQuery 	= false;
				IsItem	= false;
				IsGroup	= false;
				IsList 	= false;
				IsServer 	= false;
				IsPanel 	= false;
				IsStatus 	= false;
				IsMain 	= false;
				IsDcc 	= false;
				IsLog 	 	= false;
				IsOptions 		= false;
				if(rawWindow != null) IsOptions = true;
				IsDialog 	= false;
				IsScript	= false;
			}

			public ClientContext(IrcControl.DialogView eventsWindow)
			{
				Irc  	= eventsWindow.Owner;
				
				SetSession(null);
				
				Channel	 	= null;
				User	 	= null;
				Query	 	= null;
				Item	 	= null;
				Group	 	= null;
				List	 	= null;
				Server	 	= null;
				Panel	 = null;
				Status	 = null;
				Main	= null;
				Dcc	= null;
				Log	= null;
				Options	= null;
				Dialog	= eventsWindow;
				Script	= null;
				
				IsOwner	= false;
				IsSession 	= false;
				IsChannel 	= false;
				IsUser 	= false;
				IsQuery 	= false;
				IsItem	= false;
				IsGroup	= false;
				IsList 	= false;
				IsServer 	= false;
				IsPanel 	= false;
				IsStatus 	= false;
				IsMain 	= false;
				IsDcc 	= false;
				IsLog 	 	= false;
				IsOptions 	= false;
				IsDialog 		= false;
				if(eventsWindow != null) IsDialog = true;
				IsScript	= false;
			}

			public ClientContext(IrcControl.ChannelEntry urlWindow)
			{
				// The owner is read through the lowercase owner member of ChannelEntry.
				Irc 	= urlWindow.owner;
				
				SetSession(null);
				
				Channel	 	= null;
				User	 	= null;
				Query	 	= null;
				Item	 	= null;
				Group	 	= null;
				List	 	= null;
				Server	 	= null;
				Panel	 = null;
				Status	 = null;
				Main	= null;
				Dcc	= null;
				Log	= null;
				Options	= null;
				Dialog	= null;
				Script	= urlWindow;
				
				IsOwner	= false;
				IsSession 	= false;
				IsChannel 	= false;
				IsUser 	= false;
				IsQuery 	= false;
				IsItem	= false;
				IsGroup	= false;
				IsList 	= false;
				IsServer 	= false;
				IsPanel 	= false;
				IsStatus 	= false;
				IsMain 	= false;
				IsDcc 	= false;
				IsLog 	 	= false;
				IsOptions 	= false;
				IsDialog 	= false;
				IsScript 			= false;
				if(urlWindow != null) IsScript = true;
			}
		

			/// <summary>
			/// Clears Irc, the session and every reference field. The Is flags keep their values.
			/// </summary>
			public void Reset()
			{
				Irc	 	= null;

				SetSession(null);
								
				Channel	 	= null;
				User	 	= null;
				Query	 	= null;
				Item	 	= null;
				Group	= null;
				List	= null;
				Server	= null;
				Panel	= null;
				Status	= null;
				Main	= null;
				Dcc	= null;
				Log	= null;
				Options	= null;
				Dialog	= null;
				Script	= null;
			}

			/// <summary>
			/// Output goes to the first live target in the order group, list, user, channel. Any
			/// other kind, including the single-panel kinds, writes through GetSession().
			/// </summary>
			public void WriteLine(object color, string format, params object[] args) {
				if( IsGroup == true) {
					Group.WriteLine(color, format, args);
					return;
				}
				
				if( IsList == true) {
					List.WriteLine(color, format, args);
					return;
				}
				
				if( IsUser == true) {
					User.WriteLine(color, format, args);
					return;
				}
				
				if( IsChannel == true) {
					Channel.WriteLine(color, format, args);
					return;
				}
				
				this.GetSession().WriteLine(color, format, args);
			}

			/// <summary>
			/// Only group, user and channel contexts can send text. For every other kind the text
			/// is dropped without error.
			/// </summary>
			public void SendLine(string text) {
				if( IsGroup == true) {
					Group.SendChatText(text);
					return;
				}
				
				if( IsUser == true) {
					User.SendText(text);
					return;
				}
				
				if( IsChannel == true) {
					Channel.SendText(text);
				}
			}
			
			/// <summary>
			/// The single setter for the private session field, used by all constructors and by
			/// Reset.
			/// </summary>
			public void SetSession(IrcControl.IrcConnection value) {
				session = value;
			}
			
			/// <summary>
			/// Reports whether the referenced object is still registered with Irc. List-held kinds
			/// are checked with Contains, and single panels by reference equality with Irc's field.
			/// For example, a context holding a ServerView returns false once Irc.treeWindow refers
			/// to a different view. With no flag set the result is false.
			/// </summary>
			public bool IsAttached() {
				// An owner context is attached whenever Irc is set.
				if( IsOwner == true) {
					if(Irc != null) {
						return true;
					}
					return false;
				}
				
				if( IsSession == true) {
					// A session counts only while it is still in Irc.Sessions.
					if(Irc.Sessions.Contains( this.GetSession() ) == true ) {
						return true;
					}
					return false;
				}
				
				if( IsChannel == true) {
					if(Irc.Sessions.Contains( this.GetSession() ) == true) {
						// A channel needs both its session in Irc.Sessions and itself in that
						// session's Users list.
						if(this.GetSession().Users.Contains( this.Channel ) == true)
						return true;
					}
					return false;
				}
				
				if( IsUser == true) {
					if(Irc.Sessions.Contains( this.GetSession() ) == true) {
						if(this.GetSession().Queries.Contains( this.User ) == true)
						return true;
					}
					return false;
				}
				
				if( IsQuery == true) {
					if(Irc.Sessions.Contains( this.GetSession() ) == true) {
						// The list window must still be the one the session currently holds in
						// ListWindow.
						if(this.GetSession().ListWindow == Query)
						return true;
					}
					return false;
				}
				
				if( IsItem == true) {
					if(Irc.Sessions.Contains( this.GetSession() ) == true) {
						if(this.GetSession().LinksWindow == Item)
						return true;
					}
					return false;
				}

				if( IsGroup == true) {
					// DCC chat contexts are checked against Irc.DccChats and need no session.
					if(Irc.DccChats.Contains( this.Group ) == true) {
						return true;
					}
					return false;
				}
				
				if( IsList == true) {
					if(Irc.userWindows.Contains( List ) == true) {
						return true;
					}
					return false;
				}
				
				if( IsServer == true) {
					if(Irc.treeWindow == Server) {
						return true;
					}
					return false;
				}
				
				if( IsPanel == true) {
					if(Irc.notifyWindow == Panel) {
						return true;
					}
					return false;
				}
				
				if( this.IsStatus == true) {
					if(Irc.ignoreWindow == this.Status) {
						return true;
					}
					return false;
				}
				
				if( IsMain == true) {
					if(Irc.logWindow == this.Main) {
						return true;
					}
					return false;
				}
				
				if( IsDcc == true) {
					if(Irc.dccWindow ==  Dcc) {
						return true;
					}
					return false;
				}

				if( IsLog == true) {
					if(Irc.transferWindow ==  Log) {
						return true;
					}
					return false;
				}
				
				if( IsOptions == true) {
					if(Irc.rawWindow == this.Options) {
						return true;
					}
					return false;
				}
				
				if( IsDialog == true) {
					if(Irc.eventsWindow == this.Dialog) {
						return true;
					}
					return false;
				}
								
				if( IsScript == true) {
					if(Irc.urlWindow == Script) {
						return true;
					}
					return false;
				}
				
				return false;
				
			}
		

			/// <summary>
			/// Reads the per-kind index stored on the referenced object. A group uses its LogLimit
			/// member. Owner, server, main, DCC and dialog contexts, or no flag at all, give 0.
			/// </summary>
			public int GetSortValue() {
				
				if( IsSession == true) {
					return this.GetSession().WindowId;
				}
				
				if( IsChannel == true) {
					return this.Channel.WindowId;
				}
				
				if( IsUser == true) {
					return this.User.windowId;
				}
				
				if( IsQuery == true) {
					return Query.windowId;
				}
				
				if( IsItem == true) {
					return Item.windowId;
				}
				
				if( IsGroup == true) {
					return this.Group.LogLimit;
				}
				
				if( IsList == true) {
					return List.WindowIndex;
				}
				
				if( IsPanel == true) {
					return Panel.ViewId;
				}
				
				if( this.IsStatus == true) {
					return this.Status.ViewId;
				}

				if( IsLog == true) {
					return Log.ViewId;
				}
				
				if( IsOptions == true) {
					return this.Options.Index;
				}
				
				if( IsScript == true) {
					return Script.windowId;
				}
				
				return 0;
			}
		

			/// <summary>
			/// Writes to the same members GetSortValue reads, so a value set here is what
			/// GetSortValue returns next. Kinds that GetSortValue reports as 0 ignore the value.
			/// </summary>
			public void SetSortValue(int value) {
				
				if( IsSession == true) {
					this.GetSession().WindowId = value;
					return;
				}
				
				if( IsChannel == true) {
					this.Channel.WindowId = value;
					return;
				}
				
				if( IsUser == true) {
					this.User.windowId = value;
					return;
				}
				
				if( IsQuery == true) {
					Query.windowId = value;
					return;
				}
				
				if( IsItem == true) {
					Item.windowId = value;
					return;
				}
				
				if( IsGroup == true) {
					this.Group.LogLimit = value;
					return;
				}
				
				if( IsList == true) {
					List.WindowIndex = value;
					return;
				}
				
				if( IsPanel == true) {
					Panel.ViewId = value;
					return;
				}
				
				if( this.IsStatus == true) {
					this.Status.ViewId = value;
					return;
				}

				if( IsLog == true) {
					Log.ViewId = value;
					return;
				}
				
				if( IsOptions == true) {
					this.Options.Index = value;
					return;
				}
				
				if( IsScript == true) {
					Script.windowId = value;
					return;
				}
				
			}
		

			/// <summary>
			/// Finds the tab host for the referenced object, each kind through its own member path.
			/// An owner context, or no flag, gives null.
			/// </summary>
			public CALVOLIO.TabPageHost GetControl() {
				
				if( IsSession == true) {
					return this.GetSession().View.tree;
				}
				
				if( IsChannel == true) {
					return this.Channel.View.Node;
				}
				
				if( IsUser == true) {
					return this.User.view.DockPane;
				}
				
				if( IsQuery == true) {
					return Query.view.HostDock;
				}
				
				if( IsItem == true) {
					return Item.view.HostDock;
				}
				
				if( IsGroup == true) {
					return this.Group.Window.DockPane;
				}
				
				if( IsList == true) {
					return List.View.HostDock;
				}
				
				if( IsServer == true) {
					return Server.View.HostDock;
				}
				
				if( IsPanel == true) {
					return Panel.Host.HostDock;
				}
				
				if( this.IsStatus == true) {
					return this.Status.Host.HostDock;
				}
				
				if( IsMain == true) {
					return this.Main.Panel.HostDock;
				}
				
				if( IsDcc == true) {
					return Dcc.Panel.DockPane;
				}

				if( IsLog == true) {
					return Log.ListPanel.tree;
				}
				
				if( IsOptions == true) {
					return this.Options.Tab.HostDock;
				}
				
				if( IsDialog == true) {
					return this.Dialog.ListPanel.DockPane;
				}
				
				if( IsScript == true) {
					return Script.view.HostDock;
				}
				
				return null;
								
			}
		

			/// <summary>
			/// Builds a tab order. The single panels take fixed keys 1 to 9 and are checked first.
			/// Session-bound kinds sit in blocks of (session index + 1) * RetryDelayMs. DCC chats
			/// start at 100001 and user windows at 100101.
			/// </summary>
			public int GetOrder() {
				
				if( IsServer == true) {
					return 1;
				}
				
				if( IsPanel == true) {
					return 2;
				}
				
				if( this.IsStatus == true) {
					return 3;
				}
				
				if( IsMain == true) {
					return 4;
				}
				
				if( IsDcc == true) {
					return 5;
				}

				if( IsLog == true) {
					return 6;
				}
				
				if( IsOptions == true) {
					return 7;
				}
				
				if( IsDialog == true) {
					return 8;
				}
				
				if( IsScript == true) {
					return 9;
				}
				
				
				if( IsSession == true) {
					int sessionOrder = Irc.Sessions.IndexOf( this.GetSession() );
					// A session no longer in the list sorts after every listed one. With 3
					// sessions its index becomes 3, giving a block of 4 * RetryDelayMs.
					if( sessionOrder == -1 ) sessionOrder = Irc.Sessions.Count;
					// For the second session (index 1) the base is 2 * RetryDelayMs. The session's
					// own tab uses the base itself, so it comes before its children.
					sessionOrder = (sessionOrder+1) * RetryDelayMs;
					
					return sessionOrder;
				}
				
				if( IsChannel == true) {
					int sessionOrder = Irc.Sessions.IndexOf( this.GetSession() );
					if( sessionOrder == -1 ) sessionOrder = Irc.Sessions.Count;
					sessionOrder = (sessionOrder+1) * RetryDelayMs;					
					// Channels follow the base directly. The first channel (index 0) of the second
					// session gets 2 * RetryDelayMs + 1.
					int channelOrder = this.GetSession().Users.IndexOf( this.Channel );
					if( channelOrder == -1 ) channelOrder = this.GetSession().Users.Count;
					channelOrder = sessionOrder + (channelOrder+1);
										
					return channelOrder;
				}
				
				if( IsUser == true) {
					int sessionOrder = Irc.Sessions.IndexOf( this.GetSession() );
					if( sessionOrder == -1 ) sessionOrder = Irc.Sessions.Count;
					sessionOrder = (sessionOrder+1) * RetryDelayMs;
					int userOrder = this.GetSession().Queries.IndexOf( this.User );
					if( userOrder == -1 ) userOrder = this.GetSession().Queries.Count;
					// Users start 100 past the session base. The third user (index 2) of the
					// second session gets 2 * RetryDelayMs + 103.
					userOrder = sessionOrder + 100 + (userOrder+1);
					
					return userOrder;
				}
				
				if( IsQuery == true) {
					int sessionOrder = Irc.Sessions.IndexOf( this.GetSession() );
					if( sessionOrder == -1 ) sessionOrder = Irc.Sessions.Count;
					sessionOrder = (sessionOrder+1) * RetryDelayMs;
					// The list window has a fixed offset of 201 from its session base, after the
					// channel and user ranges.
					int queryOrder = sessionOrder + 100 + 100 + 1;
					
					return queryOrder;
				}
				
				if( IsItem == true) {
					int sessionOrder = Irc.Sessions.IndexOf( this.GetSession() );
					if( sessionOrder == -1 ) sessionOrder = Irc.Sessions.Count;
					sessionOrder = (sessionOrder+1) * RetryDelayMs;
					// The links window takes the next value after the list window, base + 202.
					int itemOrder = sessionOrder + 100 + 100 + 1 + 1;
					
					return itemOrder;
				}
				
				if( IsGroup == true) {
					int chatOrder = Irc.DccChats.IndexOf( this.Group );
					if( chatOrder == -1 ) chatOrder = Irc.DccChats.Count;
					// The third chat (index 2) gets 100003. A chat missing from DccChats takes
					// index Count and sorts last.
					chatOrder = 100000 + (chatOrder+1);
					
					return chatOrder;
				}
				
				if( IsList == true) {
					int listOrder = Irc.userWindows.IndexOf( List );
					if( listOrder == -1 ) listOrder = Irc.userWindows.Count;
					// The first user window gets 100101, so user windows sort after chats that
					// have indexes 0 to 98.
					listOrder = 100100 + (listOrder+1);
					return listOrder;
				}
				
				
				// Owner contexts, and contexts with no flag set, sort as 0, before the fixed
				// panels.
				return 0;
			}
		}




	}
}
