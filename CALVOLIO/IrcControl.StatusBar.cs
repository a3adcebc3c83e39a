/*
 * Builds three pieces of the IrcControl UI: a chat window that docks, logs and raises alarms on
 * new lines, a four-panel status bar, and the main toolbar. ChannelList places its view in a dock
 * chosen by configuration, joins a tab group or pops out, and registers with the tree window and
 * log file. WriteLine then formats, shows and logs each line, and flags the tab when it is not
 * focused. StatusBarController keeps one selected panel, stretched and filled with text from the
 * owner's nick lists, sessions, channels or transfers, and writes the choice back to Config.
 * StatusButton fills the toolbar with buttons whose pushed state mirrors configuration, and its
 * Dispose tears them down again.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Collections;
using System.Text;
using System.Diagnostics;
using System.Net.Sockets;
using Microsoft.Win32;
using System.Globalization;
using System.Runtime.InteropServices;

namespace CALVOLIO
{
	/// <summary>
	/// Interaction IRC
	/// </summary>

	public partial class IrcControl : UserControl
	{
		public partial class ChannelList
		{
			/// <summary>
			/// Reads the timestamp and alarm settings once, so later configuration changes do not
			/// reach an existing window. It then builds the view, docks it, groups it, adds a tree
			/// node and optionally opens a log, in that order.
			/// </summary>
			public ChannelList (IrcControl owner, String target)
			{
				// Owner is needed by every later step, including the config reads just below and
				// the sound call in WriteLine.
				Owner 			= owner;
				Target			= target;
				ShowTimestamps	= owner.Config.GetTimeStamp		();
				// WindowIndex is the page count at creation time; the alarm flags in WriteLine
				// are looked up by this index.
				WindowIndex		= owner.Config.GetAlarmNewData		();Debug.Assert (WindowIndex!=-1);
				// Log stays null unless auto-logging opens a file at the end of the constructor;
				// WriteLine and Close both test it for null.
				Log				= null;

				// The view gets a context that wraps this window. DefaultPanelUserWindow picks the
				// dock: 0 is left, 1 bottom, 2 right, and 3 adds to the left dock and pops the
				// page out at once. Any other value adds the page to no dock.
				View			= new IrcUserWindowControl (new ClientContext (this));

				//

				if		(owner.Config.DefaultPanelUserWindow==1)		owner.BottomDock.AddPage		(View.HostDock);
				else if	(owner.Config.DefaultPanelUserWindow==2)		owner.RightDock.AddPage			(View.HostDock);
				else if	(owner.Config.DefaultPanelUserWindow==0)		owner.LeftDock.AddPage			(View.HostDock);
				else if	(owner.Config.DefaultPanelUserWindow==3)		{owner.LeftDock.AddPage			(View.HostDock);View.HostDock.PopOutAtHost ();}

				//

				if		(owner.Config.GroupUserWindow)
				{
					// With grouping on, a new window joins the tab group of the first existing
					// user window. When none exists yet it starts out popped out, unless setting 3
					// has already popped it out above.
					if		(owner.userWindows.Count>0)
					{
						// Index 0 is cast to ChannelList, so userWindows is expected to hold
						// ChannelList entries only.
						View.HostDock.AttachToGroup				((((ChannelList)(owner.userWindows[0])).View.HostDock).currentGroup);
						View.HostDock.FocusTab				();
					}
					else if	(owner.Config.DefaultPanelUserWindow!=3)	View.HostDock.PopOutAtHost				();
				}
				else	View.HostDock.FocusTab ();

				//

				TreeNode		= null!=owner.treeWindow?owner.treeWindow.AddNode (this):null;

				//

				if		(owner.Config.GetAutoLog())		Log=IrcControl.OpenLogFile	(new ClientContext (this));
			}
			/// <summary>
			/// Undoes the constructor's registrations and clears View and Owner. WriteLine reads
			/// both, so it must not be called after Close.
			/// </summary>
			public void Close ()
			{
				// The tree node is removed before Owner is cleared, because the tree window is
				// reached through Owner.
				if		(null!=Owner.treeWindow)		Owner.treeWindow.RemoveNode		(this);
				// The log is closed and the field nulled, so a later WriteLine skips file logging.
				if		(null!=Log)						{IrcControl.CloseLogFile (Log);Log=null;}
				View				.Dispose		();
				View				= null;
				Owner				= null;
			}

			/// <summary>
			/// Appends one line to the view, to the log if one is open, and raises the window's
			/// alarms when its tab is not focused. A Color argument is used as is; anything else is
			/// cast to int and looked up in ColorPalette. A newline is prepended only when the view
			/// already holds text, so the first line has none.
			/// </summary>
			public void WriteLine (object color, String format, params Object [] args)
			{
				// A null format writes nothing at all, not even a timestamp or a log entry.
				if		(null==format)				return;

				// With null args, a format containing '{' gets one empty argument. "a {0} b" then
				// becomes "a  b". A format without braces gets zero arguments and is used
				// verbatim.
				if		(null==args)
				{
					// When args is empty, String.Format is skipped below, so stray braces in a
					// plain message cannot throw.
					if (-1!=format.IndexOf('{'))	args=new Object [1]{""};
					else							args=new Object[0];
				}
										
				//

				string				line;
				// The timestamp is two-digit hour and minute, so 9:05 gives "[09:05] text".
				// FilterText runs on the formatted message only, not on the timestamp prefix. The
				// same line, with the timestamp, goes to the view and to the log.
				if		(ShowTimestamps)		line=String.Format ("[{0:00}:{1:00}] {2}", System.DateTime.Now.Hour, System.DateTime.Now.Minute, IrcControl.FilterText (0==args.Length?format:String.Format (format, args)));
				else							line=IrcControl.FilterText (0==args.Length?format:String.Format (format, args));

				//

				View.DataView.AppendColoredText(color is Color? (Color)color:IrcControl.ColorPalette.GetColor ((int)color),0==View.DataView.GetTextEnd()?line:'\n'+line);

				// file logging

				if (null!=Log)
				{
					// The log receives the line without the leading newline that the view gets.
					IrcControl.WriteLog	(Log, line);
				}

				//

				if		(!View.HostDock.IsFocusedInGroup())
				{
					// The alarm flags are looked up by WindowIndex. With the side flag set the tab
					// is pinned, otherwise it is only marked active. A sound plays only if a style
					// is also set for that index.
					if		(IrcControl.ConfigStore.AlarmKind.HasSideFlag(WindowIndex))		View.HostDock.SetIsPinned	(true);
					else																	View.HostDock.SetIsActive	(true);
					// The sound is chosen by the stored style and played through Owner, which
					// Close clears.
					if		(IrcControl.ConfigStore.AlarmKind.HasStyle(WindowIndex))			Owner.PlaySoundForEvent		(IrcControl.ConfigStore.AlarmKind.GetStyle	(WindowIndex));
				}
			}
		}

		//
		// status bar
		public class StatusBarController
		{
			//

			const int	panelWidth		= 26;

			//

			public StatusBarController (IrcControl owner)
			{
				// Panels stays null and ActivePanel stays -1 when the owner has no status bar.
				// UpdatePanelText checks for that case and returns.
				Owner				= owner;
				Panels				= null;
				ActivePanel			= -1;

				if		(null!=owner.StatusBar)
				{
					// There are exactly four panels. Their array index is the panel number used by
					// ActivePanel, Config.StatusBarSelection and PanelNames.
					Panels					= new StatusBarPanel[4];

					// ShowPanels must be on for the panel collection to be displayed instead of
					// plain bar text. The panels themselves are added to the bar later, by
					// SelectPanel.
					owner.StatusBar.ShowPanels	= true;
					owner.StatusBar.SizingGrip	= false;
					// The click handler is subscribed here and removed in Dispose with an equal
					// delegate.
					owner.StatusBar.PanelClick	+= new StatusBarPanelClickEventHandler (OnPanelClick);
					for (int i=0; i<4; i++)
					{
						Panels[i]			= new StatusBarPanel ();
						// Icons by index: 0 alert, 1 idle, 2 blank, 3 spare. Tooltips are added
						// only when the platform is not Win32Windows.
						Panels[i].Icon		= 0==i?IrcControl.trayIconAlert:1==i?IrcControl.trayIconIdle:2==i?IrcControl.trayIconBlank:3==i?IrcControl.trayIconSpare:null;
						// Every panel starts raised at the fixed 26-pixel width; only the selected
						// one is changed by SelectPanel.
						Panels[i].Width		= panelWidth;
						Panels[i].BorderStyle=StatusBarPanelBorderStyle.Raised;
						//
						if		(PlatformID.Win32Windows!=Environment.OSVersion.Platform)
							Panels[i].ToolTipText=PanelNames.GetPanelName (i);
					}
					// A stored selection from 0 to 3 is restored. Anything else falls back to the
					// "Channels" panel, index 2, and SelectPanel writes that index back to Config.
					if		(owner.Config.StatusBarSelection>=0 && owner.Config.StatusBarSelection<4)	SelectPanel (Panels[owner.Config.StatusBarSelection])	;
					else																			SelectPanel (Panels[PanelNames.GetPanelIndex ("Channels")])	;
					//

					owner.StatusBar.Visible				= true;
				}
			}

			/// <summary>
			/// Hides the bar and clears its panels before disposing them, then drops Owner. Dispose
			/// reads Owner first, so it expects to be called only once.
			/// </summary>
			public void Dispose ()
			{
				if		(null!=Owner.StatusBar)
				{
					// The bar's panel collection is cleared here, so the panel objects disposed
					// below are no longer shown.
					Owner.StatusBar			.Visible		= false;
					Owner.StatusBar			.Panels			.Clear			();
					Owner.StatusBar			.PanelClick		-=new StatusBarPanelClickEventHandler (OnPanelClick);
				}

				// Panels is null when no status bar existed, and then nothing is disposed.
				if		(null!=Panels)
				{
					for (int i=0; i<Panels.Length; i++)
					{
						if		(null!=Panels[i])
						{
							Panels[i]	.Dispose	();
						}
					}
					// With Panels null, a later UpdatePanelText returns at its first check.
					Panels					= null;
				}

				Owner				= null;
			}

			// refreshes the text of the selected panel only
			public void UpdatePanelText ()
			{
				// Fills only the selected panel. Panel 0 lists nick-list names, 1 connected
				// sessions, 2 channels with user counts, 3 active transfer totals. Parts are
				// joined by two spaces. When nothing qualifies, the panel text is cleared.
				if		(null==Panels || ActivePanel<0 || ActivePanel>=Panels.Length)			return;

				//

				StringBuilder			text			;
				text							= 		null					;

				// Panel 0 takes only nick lists that have at least one entry, and their names are
				// kept in sorted order.
				if		(0==ActivePanel)
				{
					ArrayList											names				;
					names												= 		null;

					// Each name is inserted before the first existing name that CompareNames ranks
					// equal or greater, so equal names are both kept. The list is then sorted
					// again with NameComparer.
					foreach	(IrcControl.ChannelInfo list in Owner.nickLists)
					{
						if	(list.Entries.Count>0)
						{
							if		(null==names)
							{
								names										= new ArrayList	();
							}
							{
								int j, count;
								for (j=0, count=names.Count; j<count; j++)
									if	(IrcControl.TextUtil.CompareNames ((String)(names[j]), list.Name)>=0)
										break;
								// When no existing name ranks equal or greater, j reaches count
								// and the name is appended at the end.
								if	(j>=count)	names.Add (list.Name);
								else			names.Insert (j, list.Name);
							}
						}
					}//each list

					if		(null!=names)
					{
						// This final order comes from NameComparer, whatever order the insertion
						// loop built.
						names.Sort (new TextUtil.NameComparer ());

						foreach	(String name in names)
						{
							// The text builder is created on the first name, so the separator goes
							// only between names.
							if		(null==text){
														text 							= new StringBuilder ()	;
							}
							else						text.Append						("  ")						;
							text						.Append						(name)						;
						}
					}
				}
				else if	(1==ActivePanel)
				{
					// Panel 1 lists connected sessions only, each as "nick host". A '$' is put
					// before the host when ServerOption is set, as in "nick $host".
					foreach		(IrcControl.IrcConnection connection in Owner.Sessions)
					{
						if		(connection.IsConnected())
						{
													if	(null==text)				{	text 					= new StringBuilder ()	;	}
													else											text	.Append		("  ")						;
													text			.Append			(connection.MyNick)					;
													text			.Append			(' ')						;
							if		(connection.ServerOption)	text		.Append			('$')						;
													text			.Append			(connection.Session.RemoteHost)				;
						}
					}
				}
				else if	(2==ActivePanel)
				{
					// Panel 2 lists every channel in every session's Users, as "name count".
					// Connection state is not checked here.
					foreach		(IrcControl.IrcConnection connection in Owner.Sessions)
					{
						foreach	(IrcControl.ChannelWindow channel in connection.Users)
						{
							{
													if		(null==text)		{	text					= new StringBuilder ()	;	}
													else											text.Append	("  ")						;
													text				.Append			(channel.Name)					;
													text				.Append			(' ')						;
													text				.Append			(channel.GetUserCount ())					;
							}
						}
					}
				}
				else if	(3==ActivePanel)
				{//
					// Panel 3 counts and sums per direction. Only transfers in Phase 2 count,
					// because the else belongs to the inner IsDownload test.
					int										incomingCount				;
					int										incomingRate				;
					int										outgoingCount				;
					int										outgoingRate				;
					incomingCount									= 0;
					incomingRate									= 0;
					outgoingCount									= 0;
					outgoingRate									= 0;

					// Example: two phase-2 downloads with Progress 1024 and 512 give count 2 and
					// sum 1536, shown as "[IN: 2 / 1.5 K/s] ".
					foreach	(IrcControl.DccTransfer transfer in Owner.DccTransfers)
					{
						if	(transfer.Phase==2)
						if	(transfer.IsDownload)
						{
							++incomingCount							;
							incomingRate							+=transfer.Progress				;
						}
						else{
							++outgoingCount							;
							outgoingRate							+= transfer.Progress				;
						}
					}//each transfer

										// The builder exists only when some transfer counted.
										// Otherwise text stays null and the panel is cleared
										// below.
										if	(0!=incomingCount || 0!=outgoingCount)	text					= new StringBuilder ()				;

					if	(0!=incomingCount)		{
													text			.Append			("[IN: ")			;
													text			.Append			(incomingCount.ToString ())	;
													text			.Append			(" / ")				;
													// The sum is divided by 1024 and formatted "n1" in
													// the invariant culture, so the decimal point and
													// thousands separators do not depend on the user's
													// locale.
													text	.Append((((double)
														incomingRate/1024)).ToString ("n1",
														NumberFormatInfo.InvariantInfo))								;
													text			.Append			(" K/s] ")			;
					}

					if		(0!=outgoingCount)	{
													text			.Append			("[OUT: ")			;
													text			.Append			(outgoingCount.ToString ())	;
													text			.Append			(" / ")				;
													text	.Append((((double)
														outgoingRate/1024)).ToString ("n1",
														NumberFormatInfo.InvariantInfo))								;
													text			.Append			(" K/s] ")			;
					}


					// The ALL group appears only when both directions are active and adds their
					// counts and sums. For 2 in and 1 out with sums 1536 and 512 it shows "[ALL: 3
					// / 2.0 K/s] ".
					if		(0!=incomingCount &&	0!=outgoingCount)	{
													text			.Append			("[ALL: ")			;
													text			.Append			(Convert.ToString (
																					incomingCount+
																					outgoingCount))				;
													text			.Append			(" / ")				;
													text	.Append((((double)
														(incomingRate+outgoingRate)/1024)).ToString ("n1",
														NumberFormatInfo.InvariantInfo))								;
													text			.Append			(" K/s] ")			;
					}
				}

				// The panel text is assigned only when it differs from the current text.
				if		(null!=text)											{
													string value		;
													value				= text.ToString ()	;
							if		(Panels[ActivePanel].Text!=value)					Panels[ActivePanel].Text					=					value	;
													text				= null;
													return;};

				// No qualifying item leaves text null. The panel is then set to null unless its
				// text already reads as empty.
				if		(null==text)												{		if	(Panels[ActivePanel].Text!="")	Panels[ActivePanel].Text					= null; }
			}

			//
			//
			//
			public void SelectPanel (StatusBarPanel panel)
			{
				// Reselecting the active panel does nothing; the -1 test keeps the index lookup
				// away from the initial state.
				if		(-1!=ActivePanel&&Panels[ActivePanel]==panel)				return;

				//

				Owner			.StatusBar.Panels.Clear ();
				// The bar's panels are rebuilt in array order, leaving out the chosen one. A
				// formerly sunken panel is reset to raised, fixed width and no text, so only one
				// panel ever shows content.
				for (int i=0; i<Panels.Length; i++)
				{
					if		(Panels[i]!=panel)
					{
						if		(Panels[i].BorderStyle==StatusBarPanelBorderStyle.Sunken)
						{
							Panels[i].BorderStyle	=StatusBarPanelBorderStyle.Raised;
							Panels[i].AutoSize		=StatusBarPanelAutoSize.None;
							Panels[i].Width			=panelWidth;
							Panels[i].Text			= null;
						}
						// The chosen panel is not added in this loop. ActivePanel becomes its
						// array index, and if it is not in Panels, ActivePanel keeps its old
						// value.
						Owner	.StatusBar.Panels.Add (Panels[i]);
					}
					else		ActivePanel			=i;
				}

				// The chosen panel is added last with Spring sizing, so it fills the width left by
				// the fixed 26-pixel panels and shows at the right end.
				panel.BorderStyle						=StatusBarPanelBorderStyle.Sunken;
				panel.AutoSize							=StatusBarPanelAutoSize.Spring;
				Owner	.StatusBar.Panels.Add (panel);
				//

				UpdatePanelText ();
				//
				Owner.Config.StatusBarSelection=ActivePanel;
			}

			/// <summary>
			/// A click on a non-active panel selects it. A single click on the active panel does
			/// nothing, and a double click copies that panel's text to the clipboard.
			/// </summary>
			private void OnPanelClick (object sender, StatusBarPanelClickEventArgs e)
			{
				if		(-1!=ActivePanel && e.StatusBarPanel==Panels[ActivePanel])
				{
					if		(2==e.Clicks)
					{
						try										// Clipboard may fail
						{
							// The second argument true asks for the data to stay on the clipboard
							// after the application exits. Any exception is swallowed, so a failed
							// copy changes nothing.
							Clipboard.SetDataObject		(e.StatusBarPanel.Text, true);
						}
						catch									// eat any exceptions
						{
						}
					}
				}
				else	SelectPanel (e.StatusBarPanel);
			}
			/// <summary>
			/// Maps panel numbers to names and back. Only 0 to 3 have names; Spare, 4, maps to
			/// null.
			/// </summary>
			public class PanelNames
			{
				public const int Notify		= 0				;
				public const int Servers	= 1				;
				public const int Channels	= 2				;
				public const int Transfers	= 3				;
				public const int Spare		= 4				;

				public static string GetPanelName	(int index)
				{
					if		(0==index)	return "Notify"			;
					if		(1==index)	return "Servers"		;
					if		(2==index)	return "Channels"		;
					if		(3==index)	return "Transfers"		;
					return null;
				}

				/// <summary>
				/// Matching ignores case, so "channels" returns 2. Unknown names return -1, and a
				/// caller that indexes Panels with that would go out of range.
				/// </summary>
				public static int GetPanelIndex	(string name)
				{
					if		(string.Compare 	(name,"Notify",	true) == 0)		return 0;
					if		(string.Compare 	(name,"Servers",	true) == 0)		return 1;
					if		(string.Compare		(name,"Channels",true) == 0)		return 2;
					if		(string.Compare		(name,"Transfers",true)== 0)		return 3;
					return -1;
				}
			}//status panel
			/// <summary>
			/// Owner is set by the constructor and cleared by Dispose, after which no member that
			/// reads it may run.
			/// </summary>
			internal	IrcControl		Owner;

			/// <summary>
			/// Panels keeps a fixed index order while the bar shows them reordered. ActivePanel is
			/// an index into this array, -1 before any selection.
			/// </summary>
			public	StatusBarPanel [] Panels;
			//
			internal	int				ActivePanel;
		}//StatusBarPanels

		//

		public partial class StatusButton
		{
			/// <summary>
			/// Owner supplies the toolbar, its images and the configuration read when the buttons
			/// are created. It is cleared at the end of Dispose.
			/// </summary>
			internal	IrcControl		Owner		;
			//

			public	ToolBarButton	ConnectButton				;
			//

			public	ToolBarButton	ChannelsButton				;
			public	ToolBarButton	LinksButton					;
			public	ToolBarButton	AwayButton					;
			public	ToolBarButton	LockButton					;
			public	ToolBarButton	ConfigureButton				;
			public	ToolBarButton	ProxyButton					;
			public	ToolBarButton	IdentButton					;
			public	ToolBarButton	AutoLogButton				;
			public	ToolBarButton	TimeStampButton				;
			public	ToolBarButton	AliasButton					;
			public	ToolBarButton	TreeButton				;
			public	ToolBarButton	NotifyButton				;
			public	ToolBarButton	IgnoreButton				;
			public	ToolBarButton	BrowserButton				;
			public	ToolBarButton	FilesButton					;
			public	ToolBarButton	TransfersButton					;
			public	ToolBarButton	RawButton					;
			public	ToolBarButton	EventsButton				;
			public	ToolBarButton	UrlButton					;
			public	ToolBarButton	LeftDockButton				;
			public	ToolBarButton	RightDockButton				;
			public	ToolBarButton	HorizontalTopButton			;
			public	ToolBarButton	BottomDockButton			;
			public	ToolBarButton	TabPanelButton				;
			public	ToolBarButton	ButtonPanelButton			;
			public	ToolBarButton	FlatPanelButton				;
			//

			public	ToolBarButton	ShowStatusButton			;
			public	ToolBarButton	ShowInTaskBarButton			;
			public	ToolBarButton	TrayIconButton				;

			public	ToolBarButton	HomePageButton				;
			public	ToolBarButton	DocsButton					;
			public	ToolBarButton	AboutButton					;

			/// <summary>
			/// Every button field is set to null first, so all stay null when no toolbar exists.
			/// Otherwise buttons are created and added in order, with separators between groups.
			/// Toggle buttons take their initial pushed state from configuration or the owner.
			/// </summary>
			public StatusButton (IrcControl owner)
			{
				Owner							=		owner	;

				ConnectButton =
				ChannelsButton	=
				LinksButton	=
				AwayButton	=
				LockButton	=
				ConfigureButton	=
				ProxyButton	=	
				IdentButton	=
				AutoLogButton	=
				TimeStampButton	=
				AliasButton	=
				TreeButton	=
				NotifyButton	=
				IgnoreButton	=
				BrowserButton	=
				FilesButton	=
				TransfersButton=
				RawButton	=
				EventsButton	=
				UrlButton	=
				LeftDockButton	=
				RightDockButton=
				HorizontalTopButton	=
				BottomDockButton	=
				TabPanelButton	=
				ButtonPanelButton	=
				FlatPanelButton	=
				ShowStatusButton	=
				ShowInTaskBarButton	=
				TrayIconButton=
				HomePageButton	=
				DocsButton	=
				AboutButton							=		null;

								// Buttons are created only when a toolbar exists; Dispose applies
								// the same condition before disposing them.
								if		(null!=owner.ToolBar)
				{
					// The image list is set before buttons are added. Every ImageIndex below
					// indexes Owner.ToolImages.
					owner.ToolBar			.Appearance				=ToolBarAppearance.Flat;
					owner.ToolBar			.ButtonSize				=new Size (19,17);
					owner.ToolBar			.Height					=25;
					owner.ToolBar			.ImageList				=Owner.ToolImages;
					owner.ToolBar			.ShowToolTips			=true;
					// Clicks reach OnButtonClick through this subscription, which Dispose removes.
					owner.ToolBar			.ButtonClick			+=new ToolBarButtonClickEventHandler (OnButtonClick);

					ConnectButton = new ToolBarButton();
					ConnectButton              .ImageIndex		= 35						;
					ConnectButton              .ToolTipText		=										"Connect"			;
					ConnectButton              .Style			=				ToolBarButtonStyle.PushButton;
					owner.ToolBar.Buttons.		Add (ConnectButton)																;

					ChannelsButton = new ToolBarButton();
					ChannelsButton             .ImageIndex		= 3						;
					ChannelsButton             .ToolTipText		=										"Channels"			;
					ChannelsButton             .Style			=				ToolBarButtonStyle.PushButton;
					owner.ToolBar.Buttons.		Add (ChannelsButton)																;

					LinksButton = new ToolBarButton();
					LinksButton		.ImageIndex		= 4						;
					LinksButton		.ToolTipText		=										"Links"				;
					LinksButton		.Style			=				ToolBarButtonStyle.PushButton;
					owner.ToolBar.Buttons.		Add (LinksButton)																;

					AwayButton = new ToolBarButton();
					AwayButton		.ImageIndex		= 36						;
					AwayButton		.ToolTipText		=										"Away"				;
					// Away always starts unpushed; no configuration value is read for it.
					AwayButton		.Style			=				ToolBarButtonStyle.ToggleButton;
					AwayButton		.Pushed			=	false							;
					owner.ToolBar.Buttons.		Add (AwayButton)																;

					LockButton = new ToolBarButton();
					LockButton		.ImageIndex		= 37						;
					LockButton		.ToolTipText		=										"Lock"				;
					LockButton		.Style			=				ToolBarButtonStyle.PushButton;
					owner.ToolBar.Buttons.		Add (LockButton)																;

					{ToolBarButton separator = new ToolBarButton();separator.Style=ToolBarButtonStyle.Separator;owner.ToolBar.Buttons.Add (separator);}

					ConfigureButton = new ToolBarButton();
					ConfigureButton	.ImageIndex		= 38						;
					ConfigureButton	.ToolTipText		=										"Configure"			;
					ConfigureButton	.Style			=				ToolBarButtonStyle.PushButton;
					owner.ToolBar.Buttons.		Add (ConfigureButton)																;

					{ToolBarButton separator = new ToolBarButton();separator.Style=ToolBarButtonStyle.Separator;owner.ToolBar.Buttons.Add (separator);}

					ProxyButton		= new ToolBarButton();
					ProxyButton		.ImageIndex		= 39						;
					ProxyButton		.ToolTipText		=										"Proxy"				;
					ProxyButton		.Style			=				ToolBarButtonStyle.ToggleButton;
					// Proxy, auto-log, time-stamp and the show toggles below are pushed when the
					// matching setting returns true.
					ProxyButton		.Pushed			=	owner.Config.GetUseProxy()					;
					owner.ToolBar.Buttons.		Add (ProxyButton)																;

					IdentButton		= new ToolBarButton();
					IdentButton		.ImageIndex		= 40						;
					IdentButton		.ToolTipText		=										"Ident"				;
					IdentButton		.Style			=				ToolBarButtonStyle.ToggleButton;
					// Ident is pushed only when the owner already has an ident server object.
					if		(null!=owner.IdentServer)		IdentButton.Pushed=true;
					owner.ToolBar.Buttons.		Add (IdentButton)																;

					AutoLogButton	= new ToolBarButton();
					AutoLogButton	.ImageIndex		= 41						;
					AutoLogButton	.ToolTipText		=										"Auto Log"			;
					AutoLogButton	.Style			=				ToolBarButtonStyle.ToggleButton;
					AutoLogButton	.Pushed			=	owner.Config.GetAutoLog()					;
					owner.ToolBar.Buttons.		Add (AutoLogButton)																;

					TimeStampButton	= new ToolBarButton();
					TimeStampButton	.ImageIndex		= 42						;
					TimeStampButton	.ToolTipText		=										"Time Stamp"			;
					TimeStampButton	.Style			=				ToolBarButtonStyle.ToggleButton;
					TimeStampButton	.Pushed			=	owner.Config.GetTimeStamp()					;
					owner.ToolBar.Buttons.		Add (TimeStampButton)																;

					AliasButton		= new ToolBarButton();
					AliasButton		.ImageIndex		= 43						;
					AliasButton		.ToolTipText		=										"Alias"				;
					AliasButton		.Style			=				ToolBarButtonStyle.PushButton;
					owner.ToolBar.Buttons.		Add (AliasButton)																;

					{ToolBarButton separator = new ToolBarButton();separator.Style=ToolBarButtonStyle.Separator;owner.ToolBar.Buttons.Add (separator);}

					TreeButton	= new ToolBarButton();
					TreeButton	.ImageIndex		= 12						;
					TreeButton	.ToolTipText		=										"Tree"				;
					TreeButton	.Style			=				ToolBarButtonStyle.ToggleButton;
					TreeButton	.Pushed			=	owner.Config.GetShowTree	()					;
					owner.ToolBar.Buttons.		Add (TreeButton)																;

					NotifyButton	= new ToolBarButton();
					NotifyButton	.ImageIndex		= 8						;
					NotifyButton	.ToolTipText		=										"Notify"			;
					NotifyButton	.Style			=				ToolBarButtonStyle.ToggleButton;
					NotifyButton	.Pushed			=	owner.Config.GetShowNotify	()					;
					owner.ToolBar.Buttons.		Add (NotifyButton)																;

					IgnoreButton	= new ToolBarButton();
					IgnoreButton	.ImageIndex		= 9						;
					IgnoreButton	.ToolTipText		=										"Ignore"			;
					IgnoreButton	.Style			=				ToolBarButtonStyle.ToggleButton;
					IgnoreButton	.Pushed			=	owner.Config.GetShowIgnore	()					;
					owner.ToolBar.Buttons.		Add (IgnoreButton)																;

					BrowserButton	= new ToolBarButton();
					BrowserButton	.ImageIndex		= 10						;
					BrowserButton	.ToolTipText		=										"Browser"			;
					BrowserButton	.Style			=				ToolBarButtonStyle.ToggleButton;
					BrowserButton	.Pushed			=	owner.Config.GetShowBrowser	()					;
					owner.ToolBar.Buttons.		Add (BrowserButton)																;

					FilesButton		= new ToolBarButton();
					FilesButton		.ImageIndex		= 11						;
					FilesButton		.ToolTipText		=										"Files"				;
					FilesButton		.Style			=				ToolBarButtonStyle.ToggleButton;
					FilesButton		.Pushed			=	owner.Config.GetShowFiles()					;
					owner.ToolBar.Buttons.		Add (FilesButton)																;

					TransfersButton		= new ToolBarButton();
					TransfersButton		.ImageIndex		= 7							;
					TransfersButton		.ToolTipText		=										"Transfers"			;
					TransfersButton		.Style			=				ToolBarButtonStyle.ToggleButton				;
					TransfersButton		.Pushed			=	owner.Config.GetShowTransfers	()					;
					owner.ToolBar.Buttons.		Add (TransfersButton)																;

					RawButton		= new ToolBarButton();
					RawButton		.ImageIndex		= IrcControl.RawImageIndex							;
					RawButton		.ToolTipText		=										"Raw"				;
					RawButton		.Style			=				ToolBarButtonStyle.ToggleButton				;
					RawButton		.Pushed			=	owner.Config.GetShowRaw	()					;
					owner.ToolBar.Buttons.		Add (RawButton)																;

					EventsButton	= new ToolBarButton();
					EventsButton	.ImageIndex		= 16			;
					EventsButton	.ToolTipText		=							"Events"			;
					EventsButton	.Style			=	ToolBarButtonStyle.ToggleButton					;
					EventsButton	.Pushed			=	owner.Config.GetShowEvents	()			;
					owner.ToolBar.Buttons.		Add (EventsButton)									;

					UrlButton		= new ToolBarButton();
					UrlButton		.ImageIndex		= 17			;
					UrlButton		.ToolTipText		=							"URL"				;
					UrlButton		.Style			=	ToolBarButtonStyle.ToggleButton					;
					UrlButton		.Pushed			=	owner.Config.GetShowUrl()			;
					owner.ToolBar.Buttons.		Add (UrlButton)									;

					{ToolBarButton separator = new ToolBarButton();separator.Style=ToolBarButtonStyle.Separator;owner.ToolBar.Buttons.Add (separator);}

					LeftDockButton	= new ToolBarButton();
					LeftDockButton	.ImageIndex		= 44			;
					LeftDockButton	.ToolTipText		=							"Vertical Panel Left"	;
					LeftDockButton	.Style			=	ToolBarButtonStyle.ToggleButton					;
					// Left and Right are pushed by the vertical docking value. At most one of them
					// can be pushed at start, and neither if the docking is something else.
					if		(owner.Config.GetVerticalPanelDocking()==DockStyle.Left)
						LeftDockButton	.Pushed			=	true;
					owner.ToolBar.Buttons.		Add (LeftDockButton)									;

					RightDockButton	= new ToolBarButton();
					RightDockButton	.ImageIndex		= 45			;
					RightDockButton	.ToolTipText		=							"Vertical Panel Right"	;
					RightDockButton	.Style			=	ToolBarButtonStyle.ToggleButton					;
					if		(owner.Config.GetVerticalPanelDocking()==DockStyle.Right)
						RightDockButton	.Pushed			=	true;
					owner.ToolBar.Buttons.		Add (RightDockButton)									;

					{ToolBarButton separator = new ToolBarButton();separator.Style=ToolBarButtonStyle.Separator;owner.ToolBar.Buttons.Add (separator);}

					HorizontalTopButton				= new ToolBarButton();
					HorizontalTopButton				.ImageIndex		= 46			;
					HorizontalTopButton				.ToolTipText		=							"Horizontal Panel Top"	;
					HorizontalTopButton				.Style			=	ToolBarButtonStyle.ToggleButton					;
					// Top and Bottom follow the horizontal docking value in the same way.
					if		(owner.Config.GetHorizontalPanelDocking()==DockStyle.Top)
						HorizontalTopButton			.Pushed			=	true;
					owner.ToolBar.Buttons.		Add (HorizontalTopButton)									;

					BottomDockButton				= new ToolBarButton();
					BottomDockButton				.ImageIndex		= 47					;
					BottomDockButton				.ToolTipText		=							"Horizontal Panel Bottom"	;
					BottomDockButton				.Style			=	ToolBarButtonStyle.ToggleButton					;
					if		(owner.Config.GetHorizontalPanelDocking()==DockStyle.Bottom)
						BottomDockButton			.Pushed			=	true;
					owner.ToolBar.Buttons.		Add (BottomDockButton)									;

					{ToolBarButton separator = new ToolBarButton();separator.Style=ToolBarButtonStyle.Separator;owner.ToolBar.Buttons.Add (separator);}
					//
					TabPanelButton				= new ToolBarButton();
					TabPanelButton				.ImageIndex		= 48				;
					TabPanelButton				.ToolTipText		=							"Tab Panel Style"	;
					TabPanelButton				.Style			=	ToolBarButtonStyle.ToggleButton					;
					// Tab style is pushed only when main and vertical styles are TopTab and the
					// horizontal style matches its side. That means BottomTab when docked at the
					// bottom, or TopTab when docked at the top.
					if		(owner.Config.GetStyle()==ConfigStore.PanelDocking.TopTab && owner.Config.GetVerticalPanelStyle()==ConfigStore.PanelDocking.TopTab)
					{
						if		(
								(owner.Config.GetHorizontalPanelDocking()==DockStyle.Bottom && owner.Config.GetHorizontalPanelStyle()==ConfigStore.PanelDocking.BottomTab)	||
								(owner.Config.GetHorizontalPanelDocking()==DockStyle.Top	&& owner.Config.GetHorizontalPanelStyle()==ConfigStore.PanelDocking.TopTab)
								)
									TabPanelButton.Pushed	=	true;
					}
					owner.ToolBar.Buttons.		Add (TabPanelButton)						;

					ButtonPanelButton				= new ToolBarButton();
					ButtonPanelButton				.ImageIndex		= 49				;
					ButtonPanelButton				.ToolTipText		=							"Button Panel Style"	;
					ButtonPanelButton				.Style			=	ToolBarButtonStyle.ToggleButton					;
					// Button style needs all three styles to be TopButton, with no check of the
					// horizontal docking side; flat style below uses the same test with
					// TopFlatButton.
					if		(owner.Config.GetStyle()==ConfigStore.PanelDocking.TopButton && owner.Config.GetVerticalPanelStyle()==ConfigStore.PanelDocking.TopButton && owner.Config.GetHorizontalPanelStyle()==ConfigStore.PanelDocking.TopButton)
						ButtonPanelButton.Pushed	=	true;
					owner.ToolBar.Buttons.		Add (ButtonPanelButton)						;

					FlatPanelButton				= new ToolBarButton();
					FlatPanelButton				.ImageIndex		= 50				;
					FlatPanelButton				.ToolTipText		=							"FlatButton Panel Style"	;
					FlatPanelButton				.Style			=	ToolBarButtonStyle.ToggleButton					;
					if		(owner.Config.GetStyle()==ConfigStore.PanelDocking.TopFlatButton && owner.Config.GetVerticalPanelStyle()==ConfigStore.PanelDocking.TopFlatButton && owner.Config.GetHorizontalPanelStyle()==ConfigStore.PanelDocking.TopFlatButton)
						FlatPanelButton.Pushed	=	true;
					owner.ToolBar.Buttons.		Add (FlatPanelButton)						;

					{ToolBarButton separator = new ToolBarButton();separator.Style=ToolBarButtonStyle.Separator;owner.ToolBar.Buttons.Add (separator);}
					//
					ShowStatusButton				= new ToolBarButton();
					ShowStatusButton				.ImageIndex		= 51					;
					ShowStatusButton				.ToolTipText		=							"Status Bar"		;
					ShowStatusButton				.Style			=	ToolBarButtonStyle.ToggleButton					;
					ShowStatusButton				.Pushed			=	owner.Config.GetShowStatusBar()					;
					owner.ToolBar.Buttons.		Add (ShowStatusButton)									;

					ShowInTaskBarButton				= new ToolBarButton();
					ShowInTaskBarButton				.ImageIndex		= 52					;
					ShowInTaskBarButton				.ToolTipText		=							"Show In Task Bar"	;
					ShowInTaskBarButton				.Style			=	ToolBarButtonStyle.ToggleButton					;
					ShowInTaskBarButton				.Pushed			=	owner.Config.GetShowInTaskBar()					;
					owner.ToolBar.Buttons.		Add (ShowInTaskBarButton)									;

					TrayIconButton			= new ToolBarButton();
					TrayIconButton			.ImageIndex		= 53					;
					TrayIconButton			.ToolTipText		=							"Tray Icon"			;
					TrayIconButton			.Style			=	ToolBarButtonStyle.ToggleButton					;
					TrayIconButton			.Pushed			=	owner.Config.GetTrayIcon ()					;
					owner.ToolBar.Buttons.		Add (TrayIconButton)									;

					{ToolBarButton separator = new ToolBarButton();separator.Style=ToolBarButtonStyle.Separator;owner.ToolBar.Buttons.Add (separator);}
					//

					HomePageButton				= new ToolBarButton();
					HomePageButton				.ImageIndex		= 54						;
					HomePageButton				.ToolTipText		=										"HomePage"			;
					HomePageButton				.Style			=				ToolBarButtonStyle.PushButton ;
					owner.ToolBar.Buttons.		Add (HomePageButton)												;

					DocsButton				= new ToolBarButton();
					DocsButton				.ImageIndex		= 55					;
					DocsButton				.ToolTipText		=										"Documentation"		;
					DocsButton				.Style			=				ToolBarButtonStyle.PushButton ;
					owner.ToolBar.Buttons.		Add (DocsButton)												;

					AboutButton				= new ToolBarButton();
					AboutButton				.ImageIndex		= 56					;
					AboutButton				.ToolTipText		=										"About"				;
					AboutButton				.Style			=				ToolBarButtonStyle.PushButton ;
					owner.ToolBar.Buttons.		Add (AboutButton)												;

					// The toolbar is shown only after all buttons are in place.
					owner.ToolBar			.Visible		=true									;
				}
			}
			//
			public void Dispose ()
			{
				// When there is no toolbar, the buttons were never created and stay null, so the
				// whole block is skipped.
				if		(null!=Owner.ToolBar)
				{
					// Handler removal, hiding and clearing come before disposal, so no click
					// arrives for a disposed button.
					Owner.ToolBar				.ButtonClick	-=new ToolBarButtonClickEventHandler (OnButtonClick);
					Owner.ToolBar				.Visible		=false;
					Owner.ToolBar				.Buttons		.Clear	()				;
					// The image list is detached from the toolbar; the list itself is not disposed
					// here.
					Owner.ToolBar				.ImageList		= null;

					// Each button is disposed and its field nulled. This runs after Buttons.Clear
					// has removed them from the toolbar.
					ConnectButton			.Dispose		()									;
					ConnectButton			=null;
					//
					ChannelsButton			.Dispose		()									;
					ChannelsButton			=null;

					LinksButton				.Dispose		()									;
					LinksButton				=null;

					AwayButton				.Dispose		()									;
					AwayButton				=null;

					LockButton				.Dispose		()									;
					LockButton				=null;

					ConfigureButton			.Dispose		()									;
					ConfigureButton			=null;

					ProxyButton				.Dispose		()									;
					ProxyButton				=null;

					IdentButton				.Dispose		()									;
					IdentButton				=null;

					AutoLogButton			.Dispose		()									;
					AutoLogButton			=null;

					TimeStampButton			.Dispose		()									;
					TimeStampButton			=null;

					AliasButton				.Dispose		()									;
					AliasButton				=null;

					TreeButton			.Dispose		()									;
					TreeButton			=null;

					NotifyButton			.Dispose		()									;
					NotifyButton			=null;

					IgnoreButton			.Dispose		()									;
					IgnoreButton			=null;

					BrowserButton			.Dispose		()									;
					BrowserButton			=null;

					FilesButton				.Dispose		()									;
					FilesButton				=null;

					TransfersButton				.Dispose		()									;
					TransfersButton				=null;

					RawButton				.Dispose		()									;
					RawButton				=null;

					EventsButton			.Dispose		()									;
					EventsButton			=null;

					UrlButton				.Dispose		()									;
					UrlButton				=null;

					LeftDockButton			.Dispose		()									;
					LeftDockButton			=null;

					RightDockButton			.Dispose		()									;
					RightDockButton			=null;

					HorizontalTopButton		.Dispose		()									;
					HorizontalTopButton		=null;

					BottomDockButton		.Dispose		()									;
					BottomDockButton		=null;

					TabPanelButton			.Dispose		()									;
					TabPanelButton			=null;

					ButtonPanelButton		.Dispose		()									;
					ButtonPanelButton		=null;

					FlatPanelButton			.Dispose		()									;
					FlatPanelButton			=null;

					ShowStatusButton		.Dispose		()									;
					ShowStatusButton		=null;

					ShowInTaskBarButton		.Dispose		()									;
					ShowInTaskBarButton		=null;

					TrayIconButton			.Dispose		()									;
					TrayIconButton			=null;

					HomePageButton			.Dispose		()									;
					HomePageButton			=null;

					DocsButton				.Dispose		()									;
					DocsButton				=null;

					AboutButton				.Dispose		()									;
					AboutButton				=null;
				}
				// Owner is cleared last because the toolbar test above reads it.
				Owner			= null;
			}
		}
	}//IrcControl

}
