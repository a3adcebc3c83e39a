using System;
using System.Collections;
using System.Drawing;
using System.Net;
using System.Text;
using System.Windows.Forms;

namespace CALVOLIO
{
	public partial class IrcControl : UserControl
	{
	  /// <summary>
    /// IRC Server
    /// </summary>
    public partial class IrcConnection
    {
			internal IrcControl Owner;
			internal SocketConnection Session;

			// The status window; its tab host, output and input are reached through it.
			internal ChatControl View;
			internal TreeNode TreeNode;
			internal IrcControl.InputHistory Transcript;
			internal System.IO.StreamWriter LogWriter;

			// Command-name completion state of the status input.
			internal string PendingSource;
			internal string PendingTarget;

			public ArrayList Users;
			public ArrayList Queries;
			public ArrayList TimedCommands;
			internal IrcControl.ChannelListWindow ListWindow;
			internal IrcControl.ChannelItem LinksWindow;

			// Server parameters, kept for reconnect and retry. ServerOption is the SSL flag.
			public string DisplayName;
			public int ServerPort;
			public string ServerPassword;
			public bool ServerOption;

			// Own current nick, and the network name (005 NETWORK=), null until known.
			public string MyNick;
			public string Nick;
			public IPAddress ResolvedAddress;
			public string NameList;

			// UseColors is the timestamp flag; WindowId the alarm flags.
			public bool UseColors;
			public int WindowId;

			public bool IsAway;
			public bool NickRetryPending;
			public DateTime LastActivity;
			public DateTime LastNickAttempt;
			public DateTime LastResend;
			public int ResendCount;

			// Channel-type chars and nick-prefix chars (005 CHANTYPES, PREFIX); server and own
			// nick for the "Status" double-click action.
			public string ChannelTypes = "#&";
			public string NickPrefixes = "@+";
			public string StatusServer;
			public string StatusNick;

			private bool registered;
			private bool retrying;

			// ------------------------------------------------------------- //
			// Constructor

			public IrcConnection(IrcControl owner)
			{
				this.Owner = owner;
				this.Session = null;
				this.Users = new ArrayList();
				this.Queries = new ArrayList();
				this.TimedCommands = new ArrayList();
				this.UseColors = owner.Config.GetTimeStamp();
				this.WindowId = owner.Config.GetAlarmNewData();
				this.Transcript = new IrcControl.InputHistory(owner.Config.GetRecallLines());
				this.LastActivity = DateTime.Now;

				// The view is created before docking and before UpdateTitle, because both reach it
				// through View.tree.
				this.View = new ChatControl(new IrcControl.ClientContext(this));

				// 0 = left, 1 = bottom, 2 = right, 3 = left then floated.
				if (owner.Config.DefaultPanelStatus == ConfigStore.DefaultPanelKind.Vertical)
				{
					owner.BottomDock.AddPage(this.View.tree);
				}
				else if (owner.Config.DefaultPanelStatus == ConfigStore.DefaultPanelKind.Horizontal)
				{
					owner.RightDock.AddPage(this.View.tree);
				}
				else if (owner.Config.DefaultPanelStatus == ConfigStore.DefaultPanelKind.Main)
				{
					owner.LeftDock.AddPage(this.View.tree);
				}
				else if (owner.Config.DefaultPanelStatus == ConfigStore.DefaultPanelKind.Free)
				{
					owner.LeftDock.AddPage(this.View.tree);
					this.View.tree.PopOutAtHost();
				}

				// TreeNode stays null when no tree window is open; UpdateTitle and the tree
				// window's RemoveNode both allow for that.
				if (owner.treeWindow != null)
				{
					this.TreeNode = owner.treeWindow.AddNode(this);
				}
				else
				{
					this.TreeNode = null;
				}

				// LogWriter is opened only with auto-log on; WriteLine and Close check it for
				// null.
				if (owner.Config.GetAutoLog())
				{
					this.LogWriter = IrcControl.OpenLogFile(new IrcControl.ClientContext(this));
				}

				// UpdateTitle runs last because it needs View and TreeNode.
				this.UpdateTitle();
			}

			// The status view under its other name.
			internal ChatControl TitleBar
			{
				get { return this.View; }
			}

			// ------------------------------------------------------------- //
			// State

			public bool IsConnected()
			{
				// A null session counts as not connected, so callers need no null check of their
				// own.
				return this.Session != null && this.Session.State == SocketConnection.ConnectionState.Connected;
			}

			public bool IsRegistered()
			{
				// The registered flag alone is not enough: once the socket leaves the Connected
				// state this returns false, even before the flag is reset.
				return this.registered && this.IsConnected();
			}

			public IrcControl.ChannelWindow FindChannel(string name)
			{
				// Users must hold only ChannelWindow items, because foreach casts each one. The
				// name match ignores case, the first match wins, and null means no match.
				foreach (IrcControl.ChannelWindow channel in this.Users)
				{
					if (String.Compare(channel.Name, name, true) == 0)
					{
						return channel;
					}
				}
				return null;
			}

			// ------------------------------------------------------------- //
			// Title

			public void InitializeTitleBar()
			{
				// The height is per-line font height plus one, times the configured line count,
				// plus 6. Example: font height 13 and 2 lines give (13 + 1) * 2 + 6 = 34.
				this.View.inputBox.Height = (this.View.inputBox.Font.Height + 1) * this.Owner.Config.GetInputLines() + 6;
				this.UpdateTitle();
			}

			public void UpdateTitle()
			{
				// The full title reads "Status: srv (me)" while connected with a known nick. The
				// tab caption and tree node use only the server name, or "Status" before any
				// connect.
				StringBuilder title = new StringBuilder("Status");

				if (this.DisplayName != null)
				{
					title.Append(": ");
					title.Append(this.DisplayName);
					if (this.IsConnected() && this.MyNick != null)
					{
						title.Append(" (");
						title.Append(this.MyNick);
						title.Append(')');
					}
				}

				string caption = this.DisplayName != null ? this.DisplayName : "Status";
				this.View.tree.Text = title.ToString();
				this.View.tree.SetTitle(caption);
				if (this.TreeNode != null)
				{
					this.TreeNode.Text = caption;
				}
			}

			// ------------------------------------------------------------- //
			// Print to the status window

			public void WriteLine(object color, string format, params object[] o)
			{
				if (format == null)
				{
					return;
				}

				// With no arguments, a format holding '{' gets one empty-string argument, so "{0}"
				// formats to nothing. Any higher index still throws FormatException.
				if (o == null)
				{
					o = format.IndexOf('{') != -1 ? new object[] { "" } : new object[0];
				}

				// Without arguments the format is not passed through String.Format, so braces in
				// it are kept literally.
				string text = o.Length == 0 ? format : String.Format(format, o);
				string[] lines = text.Split('\n');
				// color must be a boxed Color or an int palette index. Any other type throws
				// InvalidCastException.
				Color textColor = color is Color ? (Color)color : IrcControl.ColorPalette.GetColor((int)color);

				// A final empty piece (text ending in '\n') is dropped.
				for (int i = 0; i < lines.Length; i++)
				{
					// i > 0 keeps a lone empty string as one blank line. Example: "a\nb\n" splits
					// into "a", "b", "" and prints two lines.
					if (i == lines.Length - 1 && i > 0 && lines[i] == "")
					{
						break;
					}

					string line = IrcControl.FilterText(lines[i]);
					if (this.UseColors)
					{
						// Example: at 9:05 the line becomes "[09:05] text". The log gets the same
						// stamped text.
						line = String.Format("[{0:00}:{1:00}] {2}", DateTime.Now.Hour, DateTime.Now.Minute, line);
					}

					// The first line in an empty output gets no leading newline, so the output
					// never starts with a blank line.
					this.View.output.AppendColoredText(textColor, this.View.output.GetTextEnd() == 0 ? line : '\n' + line);

					if (this.LogWriter != null)
					{
						IrcControl.WriteLog(this.LogWriter, line);
					}
				}

				// Alerts are raised only when the status view is not the focused page of its
				// group.
				if (!this.View.tree.IsFocusedInGroup())
				{
					if (IrcControl.ConfigStore.AlarmKind.HasSideFlag(this.WindowId))
					{
						this.View.tree.SetIsPinned(true);
					}
					else
					{
						this.View.tree.SetIsActive(true);
					}

					if (IrcControl.ConfigStore.AlarmKind.HasStyle(this.WindowId))
					{
						this.Owner.PlaySoundForEvent(IrcControl.ConfigStore.AlarmKind.GetStyle(this.WindowId));
					}
				}
			}

			// ------------------------------------------------------------- //
			// Connect

			public void Connect(bool ssl, string server, int port, string password)
			{
				if (server == null)
				{
					return;
				}

				// A manual connect starts a fresh retry count. Requeue keeps the count so the
				// caller can limit retries.
				this.ResendCount = 0;
				this.retrying = false;
				this.Start(ssl, server, port, password);
			}

			// Retry from the idle timer: the retry count is left to the caller.
			public void Requeue(bool ssl, string server, int port, string password)
			{
				this.retrying = true;
				this.Start(ssl, server, port, password);
			}

			private void Start(bool ssl, string server, int port, string password)
			{
				// Any earlier session is torn down first. QUIT is sent only if that session is
				// still connected.
				if (this.Session != null)
				{
					if (this.IsConnected())
					{
						this.Session.Disconnect("QUIT :{0}", this.Owner.Config.GetQuitMessage());
					}
					else
					{
						this.Session.Disconnect();
					}
					// Session is cleared before Closed runs, so IsConnected is false inside it.
					this.Session = null;
					this.Closed();
				}

				this.ServerOption = ssl;
				this.DisplayName = server;
				// A port of 0 means the default 6667.
				this.ServerPort = port != 0 ? port : 6667;
				this.ServerPassword = password;
				// Registration and network name are reset; they are set again from server replies
				// on the new session.
				this.registered = false;
				this.Nick = null;

				// Ident mode 2 (OnConnect) runs the ident server while connecting.
				if (this.Owner.Config.GetIdentMode() == IdentServer2.IdentFormats.ModeOnConnect && this.Owner.IdentServer == null)
				{
					// The ident server is created once and kept on the owner. Later connects reuse
					// it.
					this.Owner.IdentServer = new IdentServer2(this.Owner, new MethodInvoker(this.Owner.HandleIdentEvent), this.Owner.Config.GetUserName());
				}

				// A proxy is used only when it is enabled globally and server traffic is set to go
				// through it.
				bool useProxy = this.Owner.Config.GetUseProxy() && this.Owner.Config.ServerThroughProxy;
				if (useProxy)
				{
					this.WriteLine(12, "*** Connecting to {0} {1} ({2})", this.Owner.Config.ProxyType==1 ? "Socks4 proxy" : this.Owner.Config.ProxyType==2 ? "Socks5 proxy" : this.Owner.Config.ProxyType==3 ? "HTTP proxy" : "proxy", this.Owner.Config.ProxyHost, this.Owner.Config.ProxyPort);
				}
				else
				{
					this.WriteLine(12, "*** Connecting to {0} ({1})", this.DisplayName, this.ServerPort);
				}

				// Proxy host and credentials are always passed; ProxyType.None keeps them unused
				// for a direct connect.
				this.Session = new SocketConnection(this.Owner, new MethodInvoker(this.OnSocketEvent), 8192, 8192, this.Owner.Config.SocketKeepAlive, true, useProxy ? this.Owner.Config.ProxyType : SocketConnection.ProxyType.None, this.Owner.Config.ProxyHost, this.Owner.Config.ProxyPort, this.Owner.Config.ProxyUser, this.Owner.Config.ProxyPassword, false, this.ServerOption, this.DisplayName, this.ServerPort, 0);
				// The activity time restarts so idle and retry timing counts from this attempt.
				this.LastActivity = DateTime.Now;
				this.UpdateTitle();
			}

			// ------------------------------------------------------------- //
			// Quit

			public void Quit(string message)
			{
				// The retry count is reset even when there is no session, so a quit always stops
				// further retries.
				this.ResendCount = 0;

				if (this.Session == null)
				{
					return;
				}

				// Disconnect sends the QUIT before closing and raises no Closed event.
				this.Session.Disconnect("QUIT :{0}", message != null ? message : this.Owner.Config.GetQuitMessage());
				// Session is cleared before the message and Closed, so the title no longer shows
				// the nick.
				this.Session = null;
				this.WriteLine(12, "*** Disconnected");
				this.Closed();
			}

			public void CheckNotifyList()
			{
				// With no notify groups a bare "ISON" is sent.
				StringBuilder command = new StringBuilder("ISON");

				foreach (IrcControl.ChannelInfo notify in this.Owner.nickLists)
				{
					command.Append(' ');
					command.Append(notify.Name);
				}

				this.SendMessage(command.ToString());
			}

			// ------------------------------------------------------------- //
			// Close (/close)

			public void Close()
			{
				// Quit runs first so QUIT reaches the server before the windows close.
				this.Quit(null);

				foreach (IrcControl.ChannelWindow channel in this.Users)
				{
					channel.Close();
				}
				this.Users.Clear();

				foreach (IrcControl.QueryWindow query in this.Queries)
				{
					query.Close();
				}
				this.Queries.Clear();

				if (this.ListWindow != null)
				{
					this.ListWindow.Close();
					this.ListWindow = null;
				}

				if (this.LinksWindow != null)
				{
					this.LinksWindow.Close();
					this.LinksWindow = null;
				}

				if (this.Owner.treeWindow != null)
				{
					this.Owner.treeWindow.RemoveNode(this);
				}

				if (this.LogWriter != null)
				{
					IrcControl.CloseLogFile(this.LogWriter);
					this.LogWriter = null;
				}

				// The view is disposed only after the tree node and log are released. Removing the
				// session from the owner's list comes last.
				this.View.Dispose();
				this.Owner.Sessions.Remove(this);
			}
    }
	}
}
