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
			/// Handles every toolbar button. Each branch returns, so at most one action runs per
			/// click.
			/// </summary>
			private void OnButtonClick(object A_0, System.Windows.Forms.ToolBarButtonClickEventArgs A_1) {
				if( A_1.Button == ConnectButton) {
					// The Connect button toggles. It quits if connected, reconnects with the last
					// settings if a nick is known, and otherwise uses the first recent server or a
					// bare /server.
					IrcControl.IrcConnection session = Owner.FindActiveSession();
					if( session != null) {
						if( session.IsConnected() == true) {
							session.Quit(null);
							return;
						}
						if( session.DisplayName != null) {
							session.Connect(session.ServerOption, session.DisplayName, session.ServerPort, session.ServerPassword);
							return;
						}
						IrcControl.ConfigStore.ConfigValue recent = Owner.Config.FindGroup("RecentServers");
						// The check for an empty group means Items[0] is read only when at least
						// one entry exists. Entries are "label server port [password]"; the label
						// is left out.
						if( recent != null && recent.Items.Count > 0) {
							string entry = (string)recent.Items[0];
							Owner.SendCommand(new IrcControl.ClientContext(session), "/server " + entry.Substring(entry.IndexOf(' ') + 1));
							return;
						}
						Owner.SendCommand(new IrcControl.ClientContext(session), "/server");
						return;
					}
					return;
				}

				if( A_1.Button == ChannelsButton) {
					IrcControl.IrcConnection session = Owner.FindActiveSession();
					if( session != null) {
						// When not registered, this brings an already open list window to the
						// front instead of sending /list.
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

				if( A_1.Button == LinksButton) {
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

				if( A_1.Button == AwayButton) {
					bool anyRegistered = false;
					foreach( IrcControl.IrcConnection session in Owner.Sessions) {
						if( session.IsRegistered() == true) {
							anyRegistered = true;
							break;
						}
					}
					// Pushed already shows the new state. If no session is registered, the button
					// is pushed back out so it does not show away.
					if( A_1.Button.Pushed == true) {
						if( anyRegistered == true) {
							Owner.SendMessage("/gaway $?\"Enter Your Away Message\"");
							return;
						}
						A_1.Button.Pushed = false;
						MessageBox.Show("You are not connected !");
						return;
					}
					Owner.SendCommand("/gaway");
					return;
				}

				if( A_1.Button == LockButton) {
					// Sequence 0 means this click starts the restrict flow. Any other value locks the
					// program at once.
					if( Owner.Config.Sequence == 0) {
						Owner.SendCommand("/config Restrict");
						return;
					}
					Owner.Lock();
					return;
				}

				if( A_1.Button == ConfigureButton) {
					Owner.SendCommand("/configure");
					return;
				}

				if( A_1.Button == ProxyButton) {
					// Proxy cannot be turned on until both values are set. The button is released
					// and the proxy settings page is opened instead.
					if( A_1.Button.Pushed == true) {
						if( Owner.Config.FontSize == 0 || Owner.Config.FontName == null) {
							A_1.Button.Pushed = false;
							Owner.SendCommand("/configure Connection Proxy");
							return;
						}
					}
					Owner.Config.SetUseProxy(A_1.Button.Pushed);
					return;
				}

				if( A_1.Button == IdentButton) {
					if( A_1.Button.Pushed == true) {
						Owner.Config.SetIdentMode(1);
						return;
					}
					Owner.Config.SetIdentMode(0);
					return;
				}

				if( A_1.Button == AutoLogButton) {
					Owner.Config.SetAutoLog(A_1.Button.Pushed);
					return;
				}

				if( A_1.Button == ShowNamesButton) {
					Owner.Config.SetTimeStamp(A_1.Button.Pushed);
					return;
				}

				if( A_1.Button == AliasButton) {
					Owner.SendCommand("/configure Alias");
					return;
				}

				if( A_1.Button == AutoJoinButton) {
					Owner.Config.SetShowTree(A_1.Button.Pushed);
					return;
				}

				if( A_1.Button == IgnoreButton2) {
					Owner.Config.SetShowNotify(A_1.Button.Pushed);
					return;
				}

				if( A_1.Button == IgnoreButton) {
					Owner.Config.SetShowIgnore(A_1.Button.Pushed);
					return;
				}

				if( A_1.Button == BrowserButton) {
					Owner.Config.SetShowBrowser(A_1.Button.Pushed);
					return;
				}

				if( A_1.Button == FilesButton) {
					Owner.Config.SetShowFiles(A_1.Button.Pushed);
					return;
				}

				if( A_1.Button == BeepButton) {
					Owner.Config.SetShowTransfers(A_1.Button.Pushed);
					return;
				}

				if( A_1.Button == RawButton) {
					Owner.Config.SetShowRaw(A_1.Button.Pushed);
					return;
				}

				if( A_1.Button == EventsButton) {
					Owner.Config.SetShowEvents(A_1.Button.Pushed);
					return;
				}

				if( A_1.Button == TrayButton) {
					Owner.Config.SetShowUrl(A_1.Button.Pushed);
					return;
				}

				if( A_1.Button == LeftDockButton) {
					// This works as a radio group. Clicking the pressed button pushes it back in,
					// so one side always stays chosen and nothing is saved.
					if( A_1.Button.Pushed == false) {
						A_1.Button.Pushed = true;
						return;
					}
					Owner.Config.SetVerticalPanelDocking(DockStyle.Left);
					return;
				}

				if( A_1.Button == RightDockButton) {
					if( A_1.Button.Pushed == false) {
						A_1.Button.Pushed = true;
						return;
					}
					Owner.Config.SetVerticalPanelDocking(DockStyle.Right);
					return;
				}

				if( A_1.Button == HorizontalTopButton) {
					if( A_1.Button.Pushed == false) {
						A_1.Button.Pushed = true;
						return;
					}
					Owner.Config.SetHorizontalPanelDocking(DockStyle.Top);
					return;
				}

				if( A_1.Button == BottomDockButton) {
					if( A_1.Button.Pushed == false) {
						A_1.Button.Pushed = true;
						return;
					}
					Owner.Config.SetHorizontalPanelDocking(DockStyle.Bottom);
					return;
				}

				// The same radio behaviour applies here. The style is applied to all panels
				// through a command rather than saved as a config value.
				if( A_1.Button == TabPanelButton) {
					if( A_1.Button.Pushed == false) {
						A_1.Button.Pushed = true;
						return;
					}
					Owner.SendCommand("/panelstyle All Tab");
					return;
				}

				if( A_1.Button == ButtonPanelButton) {
					if( A_1.Button.Pushed == false) {
						A_1.Button.Pushed = true;
						return;
					}
					Owner.SendCommand("/panelstyle All Button");
					return;
				}

				if( A_1.Button == FlatPanelButton) {
					if( A_1.Button.Pushed == false) {
						A_1.Button.Pushed = true;
						return;
					}
					Owner.SendCommand("/panelstyle All FlatButton");
					return;
				}

				if( A_1.Button == ShowStatusButton) {
					Owner.Config.SetShowStatusBar(A_1.Button.Pushed);
					return;
				}

				if( A_1.Button == ShowInTaskBarButton) {
					Owner.Config.SetShowInTaskBar(A_1.Button.Pushed);
					return;
				}

				if( A_1.Button == ShowMenuButton) {
					Owner.Config.SetTrayIcon(A_1.Button.Pushed);
					return;
				}

				if( A_1.Button == HomePageButton) {
					Owner.SendCommand("/homepage");
					return;
				}

				if( A_1.Button == DocsButton) {
					Owner.SendCommand("/homepage documentation");
					return;
				}

				if( A_1.Button == AboutButton) {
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
			
			private IrcControl.IrcConnection session = null;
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
			/// Sorting key for a tab host. A host with no Tag sorts as 0, the same as an untagged
			/// context. A Tag of any other type throws on the cast.
			/// </summary>
			public static int GetNodeKey(CALVOLIO.TabPageHost A_0) {
				if( A_0.Tag != null) {
					return ((IrcControl.ClientContext)A_0.Tag).GetOrder();
				}
				return 0;
			}
			
			/// <summary>
			/// Each constructor sets exactly one Is flag, and only when its argument is non-null.
			/// The other constructors read A_0.Owner (or Panel or owner) first, so they throw on
			/// null before the flag check is reached.
			/// </summary>
			public ClientContext(IrcControl A_0)
			{
				Irc = A_0;
								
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
				 if(A_0 != null) IsOwner = true;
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
		
			public ClientContext(IrcControl.IrcConnection A_0)
			{
				Irc = A_0.Owner;
				
				SetSession(A_0);
				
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
				if(A_0 != null) IsSession = true;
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
			
			public ClientContext(IrcControl.ButtonItem A_0)
			{
				Irc = A_0.Owner;
				
				SetSession(null);
				
				Channel	 	= null;
				User	 	= null;
				Query	 	= null;
				Item	 	= null;
				Group	= A_0;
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
				if(A_0 != null) IsGroup = true;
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

			public ClientContext(IrcControl.ChannelList A_0)
			{
				Irc 	= A_0.Owner;
				
				SetSession(null);
				
				Channel	 	= null;
				User	 	= null;
				Query	 	= null;
				Item	 	= null;
				Group	= null;
				List	= A_0;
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
				if(A_0 != null) IsList = true;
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

			/// <summary>
			/// The owner here comes from the view's Panel member, not from an Owner member.
			/// </summary>
			public ClientContext(IrcControl.ServerView A_0)
			{
				Irc = A_0.Panel;
				
				SetSession(null);
				
				Channel	 	= null;
				User	 	= null;
				Query	 	= null;
				Item	 	= null;
				Group	 	= null;
				List	 	= null;
				Server	= A_0;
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
				if(A_0 != null) IsServer = true;
				IsPanel 	 		= false;
				IsStatus 	 = false;
				IsMain 	= false;
				IsDcc 	 = false;
				IsLog 	 	= false;
				IsOptions 	= false;
				IsDialog 	 	= false;
				IsScript		 = false;
			}

			public ClientContext(IrcControl.NotifyPanel A_0)
			{
				Irc = A_0.Owner;
				
				SetSession(null);
				
				Channel	 	= null;
				User	 	= null;
				Query	 	= null;
				Item	 	= null;
				Group	 	= null;
				List	 	= null;
				Server	 	= null;
				Panel	= A_0;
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
				if(A_0 != null) IsPanel = true;
				IsStatus 	 = false;
				IsMain 	= false;
				IsDcc 	 = false;
				IsLog 	 	= false;
				IsOptions 	= false;
				IsDialog 	 	= false;
				IsScript		 = false;
				
			}

			public ClientContext(IrcControl.IgnorePanel A_0)
			{
				Irc 	= A_0.Owner;
				
				SetSession(null);
				
				Channel	 	= null;
				User	 	= null;
				Query	 	= null;
				Item	 	= null;
				Group	 	= null;
				List	 	= null;
				Server	 	= null;
				Panel	 = null;
				Status	= A_0;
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
				if(A_0 != null) IsStatus = true;
				IsMain 	= false;
				IsDcc 	 = false;
				IsLog 	 	= false;
				IsOptions 	= false;
				IsDialog 	 	= false;
				IsScript		 = false;
				
			}

			public ClientContext(IrcControl.LogPanel A_0)
			{
				Irc  = A_0.Owner;
				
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
				Main	= A_0;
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
				if(A_0 != null) IsMain = true;
				IsDcc 	= false;
				IsLog 	 	= false;
				IsOptions 	= false;
				IsDialog 	= false;
				IsScript	= false;
			}

			public ClientContext(IrcControl.DccView A_0)
			{
				Irc  		= A_0.Owner;
				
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
				Dcc	= A_0;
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
				if(A_0 != null) IsDcc = true;
				IsLog 	 	= false;
				IsOptions 	= false;
				IsDialog 	= false;
				IsScript	= false;
			}

			public ClientContext(IrcControl.DccFileItem A_0)
			{
				Irc  	= A_0.Owner;
				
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
				Log	= A_0;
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
				if(A_0 != null) IsLog = true;
				IsOptions 	= false;
				IsDialog 	= false;
				IsScript	= false;
			}

			public ClientContext(IrcControl.ChatNode A_0)
			{
				Irc  		= A_0.Owner;
				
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
				Options	= A_0;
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
				if(A_0 != null) IsOptions = true;
				IsDialog 	= false;
				IsScript	= false;
			}

			public ClientContext(IrcControl.DialogView A_0)
			{
				Irc  	= A_0.Owner;
				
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
				Dialog	= A_0;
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
				if(A_0 != null) IsDialog = true;
				IsScript	= false;
			}

			public ClientContext(IrcControl.ChannelEntry A_0)
			{
				Irc 	= A_0.owner;
				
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
				Script	= A_0;
				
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
				if(A_0 != null) IsScript = true;
			}
		

			/// <summary>
			/// Clears all references but leaves the Is flags set. Calls made after this that rely
			/// on a flag will then see null fields.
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
			/// Writes output to the first matching target in the order group, list, user, channel.
			/// Otherwise it goes to the session, so a context with no flag and no session fails at
			/// that last call.
			/// </summary>
			public void SendCommand(object A_0, string A_1, params object[] A_2) {
				if( IsGroup == true) {
					Group.WriteLine(A_0, A_1, A_2);
					return;
				}
				
				if( IsList == true) {
					List.WriteLine2(A_0, A_1, A_2);
					return;
				}
				
				if( IsUser == true) {
					User.WriteLine(A_0, A_1, A_2);
					return;
				}
				
				if( IsChannel == true) {
					Channel.WriteLine(A_0, A_1, A_2);
					return;
				}
				
				this.GetSession().WriteLine(A_0, A_1, A_2);
			}

			/// <summary>
			/// Sends typed text only to group, user or channel targets. For any other kind it
			/// silently does nothing.
			/// </summary>
			public void SendLine(string A_0) {
				if( IsGroup == true) {
					Group.SendChatText(A_0);
					return;
				}
				
				if( IsUser == true) {
					User.SendText(A_0);
					return;
				}
				
				if( IsChannel == true) {
					Channel.SendText(A_0);
				}
			}
			
			[System.Runtime.CompilerServices.SpecialName]
			public void SetSession(IrcControl.IrcConnection A_0) {
				session = A_0;
			}
			
			/// <summary>
			/// Reports whether the entry's window is still registered with its owner. Only the
			/// first flag that is set, in this order, decides the answer. With no flag set the
			/// answer is false.
			/// </summary>
			[System.Runtime.CompilerServices.SpecialName]
			public bool IsAttached() {
				if( IsOwner == true) {
					if(Irc != null) {
						return true;
					}
					return false;
				}
				
				// Needs Irc to be non-null. A context built from a connection takes Irc from that
				// connection's Owner.
				if( IsSession == true) {
					if(Irc.Sessions.Contains( this.GetSession() ) == true ) {
						return true;
					}
					return false;
				}
				
				// The channel must still be in its session's Users list and the session must still
				// be open. If either is gone, the entry counts as detached.
				if( IsChannel == true) {
					if(Irc.Sessions.Contains( this.GetSession() ) == true) {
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
			/// Reads the stored window number for the entry's kind. Server, Main, Dcc and Dialog
			/// entries have no such number and get 0.
			/// </summary>
			[System.Runtime.CompilerServices.SpecialName]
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
			/// This is the counterpart of GetSortValue and writes the same fields. For kinds with
			/// no field it does nothing.
			/// </summary>
			[System.Runtime.CompilerServices.SpecialName]
			public void SetSortValue(int A_0) {
				
				if( IsSession == true) {
					this.GetSession().WindowId = A_0;
					return;
				}
				
				if( IsChannel == true) {
					this.Channel.WindowId = A_0;
					return;
				}
				
				if( IsUser == true) {
					this.User.windowId = A_0;
					return;
				}
				
				if( IsQuery == true) {
					Query.windowId = A_0;
					return;
				}
				
				if( IsItem == true) {
					Item.windowId = A_0;
					return;
				}
				
				if( IsGroup == true) {
					this.Group.LogLimit = A_0;
					return;
				}
				
				if( IsList == true) {
					List.WindowIndex = A_0;
					return;
				}
				
				if( IsPanel == true) {
					Panel.ViewId = A_0;
					return;
				}
				
				if( this.IsStatus == true) {
					this.Status.ViewId = A_0;
					return;
				}

				if( IsLog == true) {
					Log.ViewId = A_0;
					return;
				}
				
				if( IsOptions == true) {
					this.Options.Index = A_0;
					return;
				}
				
				if( IsScript == true) {
					Script.windowId = A_0;
					return;
				}
				
			}
		

			/// <summary>
			/// Finds the dock host that shows this entry's window. It returns null when no flag is
			/// set, so callers must check before use.
			/// </summary>
			[System.Runtime.CompilerServices.SpecialName]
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
					return List.Session.HostDock;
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
			/// Gives the key used to order tree or tab entries. The fixed panels take 1 to 9 and so
			/// always sort ahead of any session entry, which starts at one RetryDelayMs. Entries
			/// that match no flag get 0 and sort first of all.
			/// </summary>
			[System.Runtime.CompilerServices.SpecialName]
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
				
				
				// A session's key is (index + 1) * RetryDelayMs, so each session owns a block of
				// keys. A session no longer in Sessions is treated as if it came after the last
				// one. For example, with RetryDelayMs at 1000, the second session (index 1) gets
				// 2000.
				if( IsSession == true) {
					int sessionOrder = Irc.Sessions.IndexOf( this.GetSession() );
					// A missing entry (-1) is placed one slot past the end instead of using -1, so
					// the base is never 0 and never collides with the fixed panels.
					if( sessionOrder == -1 ) sessionOrder = Irc.Sessions.Count;
					sessionOrder = (sessionOrder+1) * RetryDelayMs;
					
					return sessionOrder;
				}
				
				// A channel's key is its session's base plus its position in Users plus one. With
				// a base of 2000, the third channel (index 2) gets 2003. Ordering stays right only
				// while a session holds fewer than 100 channels, because query keys begin at base
				// + 101.
				if( IsChannel == true) {
					int sessionOrder = Irc.Sessions.IndexOf( this.GetSession() );
					if( sessionOrder == -1 ) sessionOrder = Irc.Sessions.Count;
					sessionOrder = (sessionOrder+1) * RetryDelayMs;					
					int channelOrder = this.GetSession().Users.IndexOf( this.Channel );
					if( channelOrder == -1 ) channelOrder = this.GetSession().Users.Count;
					channelOrder = sessionOrder + (channelOrder+1);
										
					return channelOrder;
				}
				
				// A query's key is base + 100 + position + 1, so queries follow the channels of
				// the same session. For example, base 2000 and index 0 give 2101. The list and
				// links windows sit just past 201 and 202 in that block, so more than 100 queries
				// would overlap them.
				if( IsUser == true) {
					int sessionOrder = Irc.Sessions.IndexOf( this.GetSession() );
					if( sessionOrder == -1 ) sessionOrder = Irc.Sessions.Count;
					sessionOrder = (sessionOrder+1) * RetryDelayMs;
					int userOrder = this.GetSession().Queries.IndexOf( this.User );
					if( userOrder == -1 ) userOrder = this.GetSession().Queries.Count;
					userOrder = sessionOrder + 100 + (userOrder+1);
					
					return userOrder;
				}
				
				// The list window has one slot per session at base + 201, right after the query
				// range.
				if( IsQuery == true) {
					int sessionOrder = Irc.Sessions.IndexOf( this.GetSession() );
					if( sessionOrder == -1 ) sessionOrder = Irc.Sessions.Count;
					sessionOrder = (sessionOrder+1) * RetryDelayMs;
					int queryOrder = sessionOrder + 100 + 100 + 1;
					
					return queryOrder;
				}
				
				// The links window comes one slot after the list window, at base + 202.
				if( IsItem == true) {
					int sessionOrder = Irc.Sessions.IndexOf( this.GetSession() );
					if( sessionOrder == -1 ) sessionOrder = Irc.Sessions.Count;
					sessionOrder = (sessionOrder+1) * RetryDelayMs;
					int itemOrder = sessionOrder + 100 + 100 + 1 + 1;
					
					return itemOrder;
				}
				
				// DCC chats start at 100001 and come after every session block. This holds only
				// while RetryDelayMs times the session count stays below that value.
				if( IsGroup == true) {
					int chatOrder = Irc.DccChats.IndexOf( this.Group );
					if( chatOrder == -1 ) chatOrder = Irc.DccChats.Count;
					chatOrder = 100000 + (chatOrder+1);
					
					return chatOrder;
				}
				
				// User windows start at 100101, so they follow up to 100 DCC chats. More chats
				// than that would overlap this range.
				if( IsList == true) {
					int listOrder = Irc.userWindows.IndexOf( List );
					if( listOrder == -1 ) listOrder = Irc.userWindows.Count;
					listOrder = 100100 + (listOrder+1);
					return listOrder;
				}
				
				
				return 0;
			}
		}




	}
}
