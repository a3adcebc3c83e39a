/*
 * Runs one direct chat window of one of three kinds: a DCC chat started from a server session, an
 * already accepted incoming socket, or an outgoing link to a chat server. Each constructor fills
 * the fields and calls Initialize to build the window and tab. It then either creates a
 * SocketConnection or sends a DCC CHAT offer through the session, and last registers a tree node
 * and sets the title. From then on, progress arrives through OnSocketEvent, which reads the
 * connection's StatusCode, moves State between the ChatStates values and prints status lines.
 * Typed text enters through PrintLine and leaves through SendChatText, and every displayed line
 * passes through WriteLine, which also feeds the log and the tab alerts.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Net;
using System.Net.Sockets;

namespace CALVOLIO
{
	public partial class IrcControl : UserControl
	{
	  /// <summary>
    /// IRC Chat
    /// </summary>
    public partial class ButtonItem
    {
      /// <summary>
      /// Shared by every chat. The reverse-request branch of the first constructor takes the
      /// current value and increments it. It starts at 1, so a ChatId of 0 can mean no id, and the
      /// Negotiating handler relies on that to leave the id off the DCC offer.
      /// </summary>
      public static int nextChatId = 1;
		  internal IrcControl Owner;
			/// <summary>
			/// The server session that created this chat. It is null for chats built from a socket
			/// or a chat-server address, and Close clears it. GetDisplayName and the DCC offers
			/// depend on it.
			/// </summary>
			internal IrcControl.IrcConnection Request;

			public string Target = null;
			public string ServerName = null;
			public string Channel = null;
			public string Nick = null;
			public string UserName = null;
			public string HostName = null;
			public bool IsOutgoing;
			public string RemoteHost = null;
			public int Port;
			public int ChatId;
			/// <summary>
			/// Set per constructor. It is true when a known remote endpoint is connected to, when a
			/// socket was accepted, or when a port-0 offer waits for the peer's endpoint. It is
			/// false when a local port is opened and advertised.
			/// </summary>
			public bool IsListening;
			/// <summary>
			/// Together with IsOutgoing, this marks the chat kind. Both are true only for
			/// chat-server links, which use the 100/101 greeting; IsIncoming alone marks an
			/// accepted socket.
			/// </summary>
			public bool IsIncoming;
			/// <summary>
			/// Set after the '100' greeting to a chat server and cleared when its reply arrives.
			/// While it is set, SendChatText refuses to send and the title shows Requesting.
			/// </summary>
			public bool ReplyPending;
			public int State;
			/// <summary>
			/// Read from GetTimeStamp. WriteLine uses it to prefix each line with the hour and
			/// minute.
			/// </summary>
			public bool LogEnabled;
			/// <summary>
			/// Read from GetAlarmNewData. WriteLine decodes it with AlarmKind to pin or mark the
			/// tab and to pick a sound when text arrives while the tab is unfocused.
			/// </summary>
			public int LogLimit;
			internal string LogFileName = null;
		 	internal string LogPath = null;

			/// <summary>
			/// Open only while logging. The Established handler opens it when AutoLog is on;
			/// Disconnect, the Closed handler and Close release it.
			/// </summary>
			public System.IO.StreamWriter LogWriter = null;

			/// <summary>
			/// Keeps lines typed into this chat, capped at the configured recall line count.
			/// </summary>
			internal IrcControl.InputHistory Transcript = null;

			// ------------------------------------------------------------- //
			// State

			public class ChatStates
			{
			  /// <summary>
			  /// The values follow the life cycle. A chat starts in Requesting (or in Connected for
			  /// an accepted socket), goes to Connecting on Negotiating and to Connected on
			  /// Established, and ends in Disconnected, which nothing in this class leaves.
			  /// </summary>
			  public const int Requesting = 0;
			  public const int Connecting = 1;
			  public const int Connected = 2;
			  public const int Disconnected = 3;
			}

			/// <summary>
			/// The own nick: the session's current one when the chat came from a server session,
			/// otherwise the one the constructor set in Target.
			/// </summary>
			public string GetDisplayName()
			{
				if (this.Request != null)
				{
					return this.Request.MyNick;
				}

				return this.Target;
			}

			public bool IsConnected()
			{
				// Looks at the socket, not at State, so a chat whose Connection was cleared
				// reports false even while State still says Connected.
				if (this.Connection != null && this.Connection.State == SocketConnection.ConnectionState.Connected)
				{
					return true;
				}

				return false;
			}

			// ------------------------------------------------------------- //
			// Constructor 1 : local ( DCC )

			public ButtonItem(IrcControl.IrcConnection session, bool isOutgoing, string address, int cport, int id, string nick, string user, string host)
			{
				this.Owner = session.Owner;
				this.Request = session;

				this.ServerName = session.Session.RemoteHost;
				this.Channel = session.Nick;

				this.Target = session.MyNick;
				this.Nick = nick;
				this.UserName = user;
				this.HostName = host;
				this.IsOutgoing = isOutgoing;
				this.RemoteHost = address;
				this.Port = cport;
				this.ChatId = id;
				// A nonzero port means the peer already offered an endpoint to connect to; port 0
				// means this side must provide one. For example, an offer with port 5000 gives
				// IsListening true and a connection to RemoteHost:5000.
				this.IsListening = cport==0 ? false : true;
				this.IsIncoming = false;

				// Initialize must run before any PrintStatus, because it creates the window those
				// lines go to. It also resets Connection to null, so the socket is created only
				// after it.
				this.Initialize();

				this.State = ChatStates.Requesting;

				if (this.IsListening)
				{
					// The status line names the proxy when chats go through one, since the first
					// connect is to the proxy. ProxyType 1, 2 and 3 map to Socks4, Socks5 and
					// HTTP.
					if (this.Owner.Config.ChatThroughProxy && this.Owner.Config.GetUseProxy())
					{
						this.PrintStatus(20, "*** Connecting to {0} {1} ({2})", this.Owner.Config.ProxyType==1 ? "Socks4 proxy" : this.Owner.Config.ProxyType==2 ? "Socks5 proxy" : this.Owner.Config.ProxyType==3 ? "HTTP proxy" : "proxy", this.Owner.Config.ProxyHost, this.Owner.Config.ProxyPort);
					}
					else
					{
						this.PrintStatus(20, "*** Connecting to {0} ({1})", this.RemoteHost, this.Port);
					}

					this.Connection = new SocketConnection(this.Owner, new MethodInvoker(this.OnSocketEvent), 8192, 8192, this.Owner.Config.SocketKeepAlive, true, (this.Owner.Config.GetUseProxy() && this.Owner.Config.ChatThroughProxy) ? this.Owner.Config.ProxyType : SocketConnection.ProxyType.None, this.Owner.Config.ProxyHost, this.Owner.Config.ProxyPort, this.Owner.Config.ProxyUser, this.Owner.Config.ProxyPassword, false, false, this.RemoteHost, this.Port, 0);
				}
				else
				{
				  if (isOutgoing)
					{
						// Instead of opening a local port, a port-0 offer with a fresh ChatId is
						// sent in two cases. One is when chats use a proxy; the other is when no
						// host address is configured and the session socket's local address
						// differs from the address the server reported. The peer's endpoint then
						// arrives through SetTarget.
						if ((this.Owner.Config.GetUseProxy() && this.Owner.Config.ChatThroughProxy) || (this.Owner.Config.GetHostAddress() == null && !((IPEndPoint)session.Session.DataSocket.LocalEndPoint).Address.Equals(session.ResolvedAddress)))
						{
							this.ChatId = nextChatId++;

							this.IsListening = true;

							IPAddress advertisedAddress = null;

							// With a SOCKS proxy, the proxy's own address is advertised. A name
							// that is not an IP literal is looked up asynchronously, and the offer
							// is then sent later from OnProxyAddress.
							if (this.Owner.Config.GetUseProxy() && this.Owner.Config.ChatThroughProxy && (this.Owner.Config.ProxyType==SocketConnection.ProxyType.Socks4 || this.Owner.Config.ProxyType==SocketConnection.ProxyType.Socks5))
							{
								if (CALVOLIO.SocketConnection.IsIpAddress(this.Owner.Config.ProxyHost))
								{
									try
									{
										advertisedAddress =  IPAddress.Parse(this.Owner.Config.ProxyHost);
									}
									catch
									{
										advertisedAddress = null;
									}
									// Unreachable after a successful Parse; advertisedAddress stays null only
									// when Parse threw.
									if (advertisedAddress == null)
									{
										this.PrintStatus(20, "*** Unable to resolve proxy host: {0}", this.Owner.Config.ProxyHost);
										this.State = ChatStates.Disconnected;
									}
								}
								else
								{
									Dns.BeginResolve(this.Owner.Config.ProxyHost, new AsyncCallback(this.OnProxyResolved), null);
								}
							}
							else if (session.ResolvedAddress != null)
							{
								advertisedAddress = session.ResolvedAddress;
							}
							else
							{
								advertisedAddress = ((IPEndPoint)session.Session.DataSocket.LocalEndPoint).Address;
							}

							// Stays null while a DNS lookup is pending or after a failed parse,
							// and then no offer goes out here.
							if (advertisedAddress != null)
							{
								session.SendMessage("PRIVMSG {0} :\u0001DCC CHAT chat {1} 0 {2}\u0001", nick, IrcControl.ToDccAddress(advertisedAddress), this.ChatId.ToString());
								session.PrintLine(this.Owner.Config.RedirectToActiveCtcp, 13, "-> [{0}] DCC CHAT chat {1} 0 {2}", nick, IrcControl.ToDccAddress(advertisedAddress), this.ChatId.ToString());

								this.PrintStatus(20, "*** Requesting connection");
							}
						}
						else
						{
							// Opens a local port in the configured range, where the last argument
							// is the span: ports 1024 to 1030 give 6. The DCC offer carrying the
							// chosen port is sent from OnSocketEvent once the status reaches
							// Negotiating.
							this.Connection = new SocketConnection(this.Owner, new MethodInvoker(this.OnSocketEvent), 8192, 8192, this.Owner.Config.SocketKeepAlive, true, (this.Owner.Config.GetUseProxy() && this.Owner.Config.ChatThroughProxy) ? this.Owner.Config.ProxyType : SocketConnection.ProxyType.None, this.Owner.Config.ProxyHost, this.Owner.Config.ProxyPort, this.Owner.Config.ProxyUser, this.Owner.Config.ProxyPassword, true, false, this.RemoteHost, this.Owner.Config.ListeningPortFirst, this.Owner.Config.ListeningPortLast - this.Owner.Config.ListeningPortFirst);
						}
					}
					else
					{
						// The same local-port setup applies when isOutgoing is false. Only a SOCKS
						// proxy gets a status line here.
						if (this.Owner.Config.ChatThroughProxy && this.Owner.Config.GetUseProxy())
						{
						  if (this.Owner.Config.ProxyType==SocketConnection.ProxyType.Socks4 || this.Owner.Config.ProxyType==SocketConnection.ProxyType.Socks5)
							{
								this.PrintStatus(20, "*** Connecting to {0} {1} ({2})", this.Owner.Config.ProxyType==1 ? "Socks4 proxy" : this.Owner.Config.ProxyType==2 ? "Socks5 proxy" : this.Owner.Config.ProxyType==3 ? "HTTP proxy" : "proxy", this.Owner.Config.ProxyHost, this.Owner.Config.ProxyPort);
							}
						}

						this.Connection = new SocketConnection(this.Owner, new MethodInvoker(this.OnSocketEvent), 8192, 8192, this.Owner.Config.SocketKeepAlive, true, (this.Owner.Config.GetUseProxy() && this.Owner.Config.ChatThroughProxy) ? this.Owner.Config.ProxyType : SocketConnection.ProxyType.None, this.Owner.Config.ProxyHost, this.Owner.Config.ProxyPort, this.Owner.Config.ProxyUser, this.Owner.Config.ProxyPassword, true, false, this.RemoteHost, this.Owner.Config.ListeningPortFirst, this.Owner.Config.ListeningPortLast - this.Owner.Config.ListeningPortFirst);
					}
				}

				// The tree node is optional, and both UpdateTitle and Close check for it.
				if (this.Owner.treeWindow != null)
				{
					this.TreeNode = this.Owner.treeWindow.AddNode(this);
				}
				else
				{
					this.TreeNode = null;
				}

				this.UpdateTitle();
			}

			internal SocketConnection Connection = null;
		  internal CALVOLIO.ChatForm Window;

			internal TreeNode TreeNode = null;

			// ------------------------------------------------------------- //
			// Constructor 2 : remote ( DCC / reverse DCC )

			public ButtonItem(IrcControl owner, Socket socket, string nick)
			{
				this.Owner = owner;
				this.Request = null;

			  this.ServerName = null;
				this.Channel = null;

				// Without a session, the own nick comes from the configuration.
				this.Target = owner.Config.GetNickname();
				this.Nick = nick;
				this.UserName = null;
				this.HostName = ((IPEndPoint)socket.RemoteEndPoint).Address.ToString();
				this.IsOutgoing = false;
				this.RemoteHost = this.HostName;
				this.Port = ((IPEndPoint)socket.RemoteEndPoint).Port;
				this.ChatId = 0;
				this.IsListening = true;
				this.IsIncoming = true;

				this.Initialize();

				this.State = ChatStates.Connected;

				// The accepted socket is wrapped as it is. State was already set to Connected, so
				// SendChatText works at once.
				this.Connection = new SocketConnection(this.Owner, new MethodInvoker(this.OnSocketEvent), 8192, 8192, this.Owner.Config.SocketKeepAlive, true, socket);

				if (this.Owner.treeWindow != null)
				{
					this.TreeNode = this.Owner.treeWindow.AddNode(this);
				}
				else
				{
					this.TreeNode = null;
				}

				this.UpdateTitle();
			}

			// ------------------------------------------------------------- //
			// Constructor 3 : Chat Servers

			public ButtonItem(IrcControl owner, string address, int port)
			{
				this.Owner = owner;
				this.Request = null;
			  this.ServerName = null;
				this.Channel = null;
				this.Target = owner.Config.GetNickname();
				// Nick holds the server address until a 101 reply replaces it with the peer's
				// nick.
				this.Nick = address;
				this.UserName = null;
				this.HostName = null;
				this.IsOutgoing = true;
				this.RemoteHost = address;
				this.Port = port;
				this.ChatId = 0;
				this.IsListening = true;
				// Both IsOutgoing and IsIncoming are true here. This selects the 100/101 greeting
				// in OnSocketEvent and the chat-server case in RefuseChat and SendChatText.
				this.IsIncoming = true;

				this.Initialize();

				this.State = ChatStates.Requesting;

				if (this.Owner.Config.GetUseProxy() && this.Owner.Config.ChatThroughProxy)
				{
					this.PrintStatus(20, "*** Connecting to {0} {1} ({2})", this.Owner.Config.ProxyType==1 ? "Socks4 proxy" : this.Owner.Config.ProxyType==2 ? "Socks5 proxy" : this.Owner.Config.ProxyType==3 ? "HTTP proxy" : "proxy", this.Owner.Config.ProxyHost, this.Owner.Config.ProxyPort);
				}
				else
				{
					this.PrintStatus(20, "*** Connecting to {0} ({1})", this.RemoteHost, this.Port);
				}

				this.Connection = new SocketConnection(this.Owner, new MethodInvoker(this.OnSocketEvent), 8192, 8192, this.Owner.Config.SocketKeepAlive, true, (this.Owner.Config.GetUseProxy() && this.Owner.Config.ChatThroughProxy) ? this.Owner.Config.ProxyType : SocketConnection.ProxyType.None, this.Owner.Config.ProxyHost, this.Owner.Config.ProxyPort, this.Owner.Config.ProxyUser, this.Owner.Config.ProxyPassword, false, false, this.RemoteHost, this.Port, 0);

				if (this.Owner.treeWindow != null)
				{
					this.TreeNode = this.Owner.treeWindow.AddNode(this);
				}
				else
				{
					this.TreeNode = null;
				}

				this.UpdateTitle();
			}

			// ------------------------------------------------------------- //
			// Initialize

			private void Initialize()
			{
			  // Resets per-chat state and builds the window. It leaves Connection null, so callers
			  // create the socket after it.
			  this.ReplyPending = false;
				this.LogEnabled = this.Owner.Config.GetTimeStamp();
				this.LogLimit = this.Owner.Config.GetAlarmNewData();

				this.LogWriter = null;
				this.LogFileName = null;
				this.LogPath = null;
				this.Transcript = new IrcControl.InputHistory(this.Owner.Config.GetRecallLines());
				this.Connection = null;

				this.Window = new CALVOLIO.ChatForm(new CALVOLIO.IrcControl.ClientContext(this));
				
				// DefaultPanelChat picks the dock: 0 left, 1 bottom, 2 right, and 3 left and then
				// popped out. Any other value adds the tab nowhere.
				if (this.Owner.Config.DefaultPanelChat == 1)
				{
				  this.Owner.BottomDock.AddPage(this.Window.Tab);
				}
				else if (this.Owner.Config.DefaultPanelChat == 2)
				{
					this.Owner.RightDock.AddPage(this.Window.Tab);
				}
				else if (this.Owner.Config.DefaultPanelChat == 0)
				{
					this.Owner.LeftDock.AddPage(this.Window.Tab);
				}
				else if (this.Owner.Config.DefaultPanelChat == 3)
				{
					this.Owner.LeftDock.AddPage(this.Window.Tab);
					this.Window.Tab.PopOutAtHost();
				}

				// With GroupChat on, the tab joins the group of the chat at index 0 of
				// Owner.DccChats when that list is non-empty. Otherwise it pops out on its own,
				// unless mode 3 already did so.
				if (this.Owner.Config.GroupChat)
				{
					if (this.Owner.DccChats.Count > 0)
					{
						this.Window.Tab.AttachToGroup(((ButtonItem)this.Owner.DccChats[0]).Window.Tab.currentGroup);
						this.Window.Tab.FocusTab();
					}
					else if (this.Owner.Config.DefaultPanelChat != 3)
					{
						this.Window.Tab.PopOutAtHost();
					}
				}
				else
				{
					this.Window.Tab.FocusTab();
				}
			}

			// ------------------------------------------------------------- //
			// Close

			public void Close()
			{
				// Releases things in order: log, socket, window, tree node, then the references.
				// After Close, Owner is null, and OnProxyResolved and OnProxyAddress check that
				// before touching the chat.
				if (this.LogWriter != null)
				{
					CALVOLIO.IrcControl.CloseLogFile(this.LogWriter);
					this.LogWriter = null;
				}

			  if (this.Connection != null)
				{
					this.Connection.Disconnect();
					this.Connection = null;
				}

				// Window is null after this, so UpdateTitle, WriteLine and PrintStatus must not be
				// called on a closed chat.
				this.Window.Dispose();
				this.Window = null;

				if(this.Owner.treeWindow != null)
				{
					this.Owner.treeWindow.RemoveNode(this);
				}

				this.Transcript = null;
				this.Owner = null;
				this.Request = null;
			}

			// ------------------------------------------------------------- //
			// Update title

			public void UpdateTitle()
			{
			  // Example: Nick bob, user u, host h and State Connected give 'Chat: bob (u@h)
			  // (Connected)'. Without a host the parenthesis is left out, and without a user only
			  // the host is shown.
			  StringBuilder title = new StringBuilder();

				title.Append("Chat: ");
				title.Append(this.Nick);

				if (this.HostName != null)
				{
					title.Append(" (");
					if (this.UserName != null)
					{
						title.Append(this.UserName);
						title.Append('@');
					}
					title.Append(this.HostName);
					title.Append(')');
				}

				if (this.State == ChatStates.Requesting)
				{
					title.Append(" (Requesting)");
				}
				else if (this.State == ChatStates.Connecting)
				{
					// A chat with IsListening false waits for the peer to reach the advertised
					// port, so it reads Waiting connection.
					title.Append(!this.IsListening ? " (Waiting connection)" : " (Connecting)");
				}
				else if (this.State == ChatStates.Connected)
				{
					// A chat-server link still awaiting the 101 reply shows Requesting although
					// the socket is up.
					title.Append(this.IsIncoming && this.ReplyPending ? " (Requesting)" : " (Connected)");
				}
				else if (this.State == ChatStates.Disconnected)
				{
					title.Append(" (Disconnected)");
				}

				this.Window.Tab.Text = title.ToString();

				// The tab's short title and the tree node show only the nick.
				this.Window.Tab.SetTitle(this.Nick);

				if (this.TreeNode != null)
				{
					this.TreeNode.Text = this.Nick;
				}
			}

			// ------------------------------------------------------------- //
			// Refuse

			public bool RefuseChat()
			{
				// Refusal covers only chats this side started that are not yet joined: a port-0
				// offer still in Requesting, a local-port offer in Connecting, or a chat-server
				// link that is Connected. In any other case it returns false and changes nothing.
				if ((!this.IsIncoming && this.IsOutgoing && ((this.IsListening && this.State==ChatStates.Requesting) || (!this.IsListening && this.State==ChatStates.Connecting))) ||
						(this.IsIncoming && this.IsOutgoing && this.State==ChatStates.Connected))
				{
					this.PrintStatus(20, "*** Chat refused");

					this.Disconnect();

				  return true;
				}

				return false;
			}

			// ------------------------------------------------------------- //
			// Connect

			public void SetTarget(string address, int port)
			{
				// Accepts the peer's endpoint only for a chat in Requesting that sent a port-0
				// offer. In any other state the call is ignored, so a repeated reply opens no
				// second socket.
				if (!this.IsIncoming && this.IsOutgoing && this.IsListening && this.State==ChatStates.Requesting)
				{
					this.RemoteHost = address;
					this.Port = port;

				  if (this.Owner.Config.ChatThroughProxy && this.Owner.Config.GetUseProxy())
					{
						this.PrintStatus(20, "*** Connecting to {0} {1} ({2})", this.Owner.Config.ProxyType==1 ? "Socks4 proxy" : this.Owner.Config.ProxyType==2 ? "Socks5 proxy" : this.Owner.Config.ProxyType==3 ? "HTTP proxy" : "proxy", this.Owner.Config.ProxyHost, this.Owner.Config.ProxyPort);
					}
					else
					{
						this.PrintStatus(20, "*** Connecting to {0} ({1})", this.RemoteHost, this.Port);
					}

					this.Connection = new SocketConnection(this.Owner, new MethodInvoker(this.OnSocketEvent), 8192, 8192, this.Owner.Config.SocketKeepAlive, true, (this.Owner.Config.GetUseProxy() && this.Owner.Config.ChatThroughProxy) ? this.Owner.Config.ProxyType : SocketConnection.ProxyType.None, this.Owner.Config.ProxyHost, this.Owner.Config.ProxyPort, this.Owner.Config.ProxyUser, this.Owner.Config.ProxyPassword, false, false, this.RemoteHost, this.Port, 0);
				}
			}

			// ------------------------------------------------------------- //
			// Not connected

			public void WarnIfNotConnected()
			{
				// Only chats this side started are checked. An offer still unanswered gets a
				// warning and is disconnected.
				if (!this.IsIncoming)
				{
					if ((this.IsListening && this.State==ChatStates.Requesting) || (!this.IsListening && this.State==ChatStates.Connecting))
					{
						this.PrintStatus(18, "*** {0} is not connected !", this.Nick);

						this.Disconnect();
					}
				}
			}

			// ------------------------------------------------------------- //
			// Nick / id

			public void SetIdentity(string newNick, string newUser, string newHost)
			{
				this.Nick = newNick;
				this.UserName = newUser;
				this.HostName = newHost;

				this.UpdateTitle();
			}

			// ------------------------------------------------------------- //
			// Send

			public void SendChatText(string text)
			{
				// Text goes out only when State is Connected and, for chat-server links, after the
				// 101 reply. Otherwise the user sees Not connected.
				if (this.State == ChatStates.Connected && (!this.IsIncoming || !this.ReplyPending))
				{
					this.Connection.SendFormatted(text);

					// Nothing is echoed locally when no own nick is known.
					if (this.GetDisplayName() != null)
					{
						// A CTCP ACTION is echoed as an emote. '\x01ACTION waves\x01' has length
						// 14, and Substring(8, 5) drops the 8-character prefix and the closing
						// \x01 to leave 'waves'.
						if (text.StartsWith("\x01" + "ACTION " ) && text.EndsWith("\x01"))
						{
						  this.PrintStatus(8, "* {0} {1}", this.GetDisplayName(), text.Substring(8, text.Length - 9));
						}
						else
						{
						  this.PrintStatus(8, "<{0}> {1}", this.GetDisplayName(), text);
						}
					}
				}
				else
				{
				  this.PrintStatus(20, "*** Not connected !");
				}
			}

			// ------------------------------------------------------------- //
			// Msg

			public void PrintLine(bool parse, string format, params object[] o)
			{
				// Null or empty input does nothing.
				if (format == null || format == "")
				{
					return;
				}

			  if (o == null)
				{
					// With no arguments but a brace in the text, one empty-string argument is
					// supplied so Format has a value for {0}; for example, 'a{0}b' becomes 'ab'.
					if (format.IndexOf('{') != -1)
					{
						o = new object[] { "" };
					}
					else
					{
						o = new object[] {};
					}
				}

				// With no arguments, the text is used as it is, so braces in plain text never
				// reach Format.
				string line = o.Length == 0 ? format : String.Format(format, o);

				if (line != "")
				{
					this.LogFileName = null;
					this.LogPath = null;

					this.Owner.mouseMovedRecently = true;
					// Every non-empty line is stored in the recall history before it is
					// interpreted.
					this.Transcript.Add(line);

					if (parse)
					{
						int length = line.Length;

						// A doubled slash escapes a command, so '//help' is sent as the text
						// '/help'. The exception is a digit followed by a third slash, as in
						// '//2/...', which falls through and runs as a command.
						if ((length > 2) && (line[0] == '/') && (line[1] == '/'))
						{
							if (!Char.IsDigit(line[2]) || (length < 4) || (line[3] != '/'))
							{
								this.Owner.SendMessage(null, new IrcControl.ClientContext(this), line.Substring(1));
								return;
							}
						}

						// A single leading slash runs the line as a command in this chat's
						// context. Anything else, and every line when parse is false, is sent as
						// chat text.
						if ((length > 1) && (line[0] == '/'))
						{
							this.Owner.SendCommand(new ClientContext(this), line);

							return;
						}

						this.SendChatText(line);
					}
					else
					{
						this.SendChatText(line);
					}
				}
			}

			// ------------------------------------------------------------- //
			// Print

			/// <summary>
			/// Writes one line to the chat window, the log and the activity flags. Color is either a
			/// Color or an int palette index; a null format writes nothing.
			/// </summary>
			public void WriteLine(object color, string format, params object[] o)
			{
				if (format == null)
				{
					return;
				}

				if (o == null)
				{
					if (format.IndexOf('{') != -1)
					{
						o = new object[] { "" };
					}
					else
					{
						o = new object[] {};
					}
				}

				// With timestamps on, a line reads "[09:05] text".
				string line = IrcControl.FilterText(o.Length == 0 ? format : String.Format(format, o));
				if (this.LogEnabled)
				{
					line = String.Format("[{0:00}:{1:00}] {2}", DateTime.Now.Hour, DateTime.Now.Minute, line);
				}

				// Each line after the first starts with a newline, so the window never begins with
				// an empty line. Color is used directly when it is a Color and is otherwise
				// unboxed as an int palette index.
				this.Window.output.AppendColoredText(color is System.Drawing.Color ? (System.Drawing.Color)color : IrcControl.ColorPalette.GetColor((int)color), this.Window.output.GetTextEnd() == 0 ? line : "\n" + line);

				if (this.LogWriter != null)
				{
					// The log gets the same text as the window, timestamp included.
					IrcControl.WriteLog(this.LogWriter, line);
				}

				// Alerts fire only when the tab is not focused in its group. The tab is pinned if
				// LogLimit has the side flag and marked active otherwise, and a sound plays when a
				// style is set.
				if (!this.Window.HostDock.IsFocusedInGroup())
				{
					if (IrcControl.ConfigStore.AlarmKind.HasSideFlag(this.LogLimit))
					{
						this.Window.HostDock.SetIsPinned(true);
					}
					else
					{
						this.Window.HostDock.SetIsActive(true);
					}

					if (IrcControl.ConfigStore.AlarmKind.HasStyle(this.LogLimit))
					{
						this.Owner.PlaySoundForEvent(IrcControl.ConfigStore.AlarmKind.GetStyle(this.LogLimit));
					}
				}
			}

			/// <summary>
			/// Passes an int palette index to WriteLine as its color.
			/// </summary>
			public void PrintStatus(int color, string format, params object[] o)
			{
				this.WriteLine(color, format, o);
			}

			// ------------------------------------------------------------- //
			// Disconnect

			public void Disconnect()
			{
				// The log is closed here only with AutoLog on, matching the Established handler
				// that opened it.
				if (this.Owner.Config.GetAutoLog() && this.LogWriter != null)
				{
					CALVOLIO.IrcControl.CloseLogFile(this.LogWriter);
					this.LogWriter = null;
				}

			  if (this.Connection != null)
				{
					// The socket state is read before Disconnect so the message can tell a dropped
					// live chat from a cancelled attempt.
					int connectionState = this.Connection.State;

				  this.Connection.Disconnect();
					this.Connection = null;

				  if (connectionState == SocketConnection.ConnectionState.Connected)
					{
						this.PrintStatus(20, "*** Disconnected");
					}
					else
					{
						this.PrintStatus(20, "*** Canceled");
					}
				}

				// State and title change only once, and Disconnect also works when Connection is
				// already null.
				if (this.State != ChatStates.Disconnected)
				{
					this.State = ChatStates.Disconnected;
					this.UpdateTitle();
				}
			}

			// ------------------------------------------------------------- //
			// Event

			private void OnSocketEvent()
			{
				// Called by the SocketConnection, possibly after the chat dropped it, so a null
				// Connection means nothing to do. Each branch handles one StatusCode. Most failure
				// branches disconnect, clear Connection and set Disconnected, and the check at the
				// end turns that into a title update.
				if (this.Connection == null)
				{
				  return;
				}

				if (this.Connection.StatusCode == SocketConnection.ConnectionStatus.ResolveFailed)
				{
					this.PrintStatus(20, "*** Unable to resolve {0}", this.Connection.StatusText);

					this.Connection.Disconnect();
					this.Connection = null;
					this.State = ChatStates.Disconnected;
				}
				else if (this.Connection.StatusCode == SocketConnection.ConnectionStatus.OptionFailed)
				{
					// A failed socket option is only reported, and the connection carries on.
					this.PrintStatus(20, "*** Unable to set socket option: {0}", this.Connection.StatusText);
				}
				else if (this.Connection.StatusCode == SocketConnection.ConnectionStatus.BindFailed)
				{
					this.PrintStatus(20, "*** Unable to bind port (check port range)");
					this.Connection.Disconnect();
					this.Connection = null;
					this.State = ChatStates.Disconnected;
				}
				else if (this.Connection.StatusCode == SocketConnection.ConnectionStatus.ListenFailed)
				{
					this.PrintStatus(20, "*** Unable to listen");
					this.Connection.Disconnect();
					this.Connection = null;
					this.State = ChatStates.Disconnected;
				}
				else if (this.Connection.StatusCode == SocketConnection.ConnectionStatus.AcceptFailed)
				{
					this.PrintStatus(20, "*** Unable to accept connection");
					this.Connection.Disconnect();
					this.Connection = null;
					this.State = ChatStates.Disconnected;
				}
				else if (this.Connection.StatusCode == SocketConnection.ConnectionStatus.ConnectFailed)
				{
					this.PrintStatus(20, "*** Unable to connect to {0}", this.Connection.StatusText);
					this.Connection.Disconnect();
					this.Connection = null;
					this.State = ChatStates.Disconnected;
				}
				else if (this.Connection.StatusCode == SocketConnection.ConnectionStatus.ProxyConnected)
				{
					// Once the proxy link is up, a chat that advertises a local port asks the
					// proxy to bind; the others go on to the peer.
					if (!this.IsListening)
					{
				    this.PrintStatus(20, "*** Requesting bind");
					}
					else
					{
				    this.PrintStatus(20, "*** Connecting to {0} ({1})", this.RemoteHost, this.Port);
					}
				}
				else if (this.Connection.StatusCode == SocketConnection.ConnectionStatus.Error)
				{
					if (this.Connection.StatusText == null)
					{
						this.PrintStatus(20, "*** Proxy disconnected");
					}
					else
					{
				    this.PrintStatus(20, "*** Proxy disconnected ({0})", this.Connection.StatusText);
					}

					this.Connection.Disconnect();
					this.Connection = null;
					this.State = ChatStates.Disconnected;
				}
				else if (this.Connection.StatusCode == SocketConnection.ConnectionStatus.Negotiating)
				{
					// Negotiating moves the chat to Connecting. For a chat that opens its own
					// port, the port is read from LocalEndPoint here and offered to the peer.
					this.State = ChatStates.Connecting;

					if (!this.IsListening)
					{
						if (this.Request != null)
						{
						  IPAddress address = null;

							// The advertised address is chosen in this order: the bound address
							// reported through a SOCKS proxy unless it is IPAddress.Any, the
							// configured host address if it parses, the address the server
							// reported for this client, then the session socket's local address.
							if (this.Owner.Config.GetUseProxy() && this.Owner.Config.ChatThroughProxy && (this.Owner.Config.ProxyType==SocketConnection.ProxyType.Socks4 || this.Owner.Config.ProxyType==SocketConnection.ProxyType.Socks5))
							{
								if (!this.Connection.LocalEndPoint.Address.Equals(IPAddress.Any))
								{
									address = this.Connection.LocalEndPoint.Address;
								}
							}
							else if (this.Owner.Config.GetHostAddress() != null)
							{
								try
								{
									address = IPAddress.Parse(this.Owner.Config.GetHostAddress());
								}
								catch
								{
									address = null;
								}
							}

							if (address == null)
							{
								if (this.Request.ResolvedAddress != null)
								{
							    address = this.Request.ResolvedAddress;
							  }
							  else
							  {
							    address = ((IPEndPoint)this.Request.Session.DataSocket.LocalEndPoint).Address;
							  }
							}

							this.Port = this.Connection.LocalEndPoint.Port;

							// The id is appended only when nonzero. With port 5001 and ChatId 5
							// the offer ends in '5001 5'; with ChatId 0 it ends at the port,
							// because a null argument formats as empty.
							this.Request.SendMessage("PRIVMSG {0} :\u0001DCC CHAT chat {1} {2}{3}\u0001", this.Nick, IrcControl.ToDccAddress(address), this.Port, this.ChatId==0 ? null : ' ' + this.ChatId.ToString());
							this.Request.PrintLine(this.Owner.Config.RedirectToActiveCtcp, 13, "-> [{0}] DCC CHAT chat {1} {2}{3}", this.Nick, IrcControl.ToDccAddress(address), this.Port, this.ChatId==0 ? null : ' ' + this.ChatId.ToString());
							this.PrintStatus(20, "*** Waiting for connection at {0} ({1})", address.ToString(), this.Port);
							this.UpdateTitle();
						}
						else
						{
							// Without a session the offer cannot be sent, so the chat ends.
							this.PrintStatus(20, "*** Disconnected from server");
						  this.Connection.Disconnect();
						  this.Connection = null;
							this.State = ChatStates.Disconnected;
						}
					}
					else
					{
						this.UpdateTitle();
					}
				}
				else if (this.Connection.StatusCode == SocketConnection.ConnectionStatus.Established)
				{
					this.State = ChatStates.Connected;

					// With AutoLog on, the chat is logged from the moment it connects; the log is
					// closed again on disconnect.
					if (this.Owner.Config.GetAutoLog() && this.LogWriter == null)
					{
						this.LogWriter = CALVOLIO.IrcControl.OpenLogFile(new IrcControl.ClientContext(this));
					}

					// The peer's endpoint is printed for accepted sockets and for chats whose peer
					// reached the advertised port. Other chats get a plain Connected.
					if ((this.IsIncoming && !this.IsOutgoing) || (!this.IsIncoming && !this.IsListening))
					{
						this.PrintStatus(20, "*** Connected to {0} ({1})", ((IPEndPoint)this.Connection.DataSocket.RemoteEndPoint).Address.ToString(), ((IPEndPoint)this.Connection.DataSocket.RemoteEndPoint).Port);
					}
					else
					{
						this.PrintStatus(20, "*** Connected");
					}

					// A chat-server link greets with '100 <own nick>' and holds sending until the
					// reply.
					if (this.IsIncoming && this.IsOutgoing)
					{
						this.PrintStatus(20, "*** Requesting chat");
						
						this.Connection.SendFormatted("100 " + this.GetDisplayName());

						this.ReplyPending = true;
					}

					this.UpdateTitle();
				}
				else if (this.Connection.StatusCode == SocketConnection.ConnectionStatus.DataReceived)
				{
					if (this.IsIncoming && this.IsOutgoing && this.ReplyPending)
					{
						// The first word is the reply code and the second the peer's nick. '101
						// alice' accepts and renames the chat to alice; 150 and 151 report
						// unavailable and rejected, and any other code is shown before
						// disconnecting.
						IrcControl.CommandLine reply = new IrcControl.CommandLine(this.Connection.StatusText, false, 0);

						if (reply.Words[0] == "101")
						{
							this.PrintStatus(20, "*** Accepted by {0}", reply.Words[1]);

							this.Nick = reply.Words[1];
							this.HostName = this.RemoteHost;

							this.UpdateTitle();
						}
						else
						{
							if (reply.Words[0] == "150")
							{
								this.PrintStatus(20, "*** Unavailable");
							}
							else if (reply.Words[0] == "151")
							{
								this.PrintStatus(20, "*** Rejected");
							}
							else
							{
								this.PrintStatus(20, "*** Unknown DCC server reply ({0})", reply.Words[0]);
							}

							this.Disconnect();
						}

						reply.Clear();

						this.ReplyPending = false;
					}
					else
					{
						// Ordinary incoming text. ACTION lines are shown as emotes, using the same
						// offsets as SendChatText.
						if (this.Connection.StatusText.StartsWith("\x01" + "ACTION ") && this.Connection.StatusText.EndsWith("\x01"))
						{
						  this.PrintStatus(7, "* {0} {1}", this.Nick, this.Connection.StatusText.Substring(8, this.Connection.StatusText.Length - 9));
						}
						else
						{
						  this.PrintStatus(0, "<{0}> {1}", this.Nick, this.Connection.StatusText);
						}

						if (this.Owner.Config.CatchUrl)
						{
							this.Owner.Config.CatchUrls(this.Nick, this.Connection.StatusText);
						}
					}
				}
				else if (this.Connection.StatusCode == SocketConnection.ConnectionStatus.Closed)
				{
					// When the peer closes, the auto-log is closed and the reason is shown when
					// present. The chat-disconnected alarm setting may then pin the tab or play a
					// sound.
					if (this.Owner.Config.GetAutoLog() && this.LogWriter != null)
					{
						CALVOLIO.IrcControl.CloseLogFile(this.LogWriter);
						this.LogWriter = null;
					}

					if (this.Connection.StatusText == null)
					{
						this.PrintStatus(20, "*** Disconnected");
					}
					else
					{
						this.PrintStatus(20, "*** Disconnected ({0})", this.Connection.StatusText);
					}

					this.Connection.Disconnect();
					this.Connection = null;
					this.State = ChatStates.Disconnected;

				  if (CALVOLIO.IrcControl.ConfigStore.AlarmKind.HasSideFlag(this.Owner.Config.AlarmChatDisconnected))
				  {
						this.Window.Tab.SetIsPinned(true);
					}

					if (CALVOLIO.IrcControl.ConfigStore.AlarmKind.HasStyle(this.Owner.Config.AlarmChatDisconnected))
					{
						this.Owner.PlaySoundForEvent(CALVOLIO.IrcControl.ConfigStore.AlarmKind.GetStyle(this.Owner.Config.AlarmChatDisconnected));
					}
				}

				// Every branch that cleared Connection gets its title refreshed here, so the
				// failure branches need no UpdateTitle of their own.
				if (this.Connection == null)
				{
					this.UpdateTitle();
				}
			}

			/// <summary>
			/// Lets OnProxyAddress be called through Control.Invoke.
			/// </summary>
			internal delegate void ResolvedAddressHandler(System.Net.IPAddress address);

			/// <summary>
			/// Runs on the DNS callback thread. It only collects the result and hands the first
			/// address, or null on failure, to the UI thread.
			/// </summary>
			internal void OnProxyResolved(IAsyncResult result)
			{
				IPHostEntry hostEntry = null;

				try
				{
					hostEntry = Dns.EndResolve(result);
				}
				catch
				{
					hostEntry = null;
				}

				// Close may have cleared Owner while the lookup ran; the result is then dropped.
				IrcControl owner = this.Owner;
				if (owner != null)
				{
					owner.Invoke(new ResolvedAddressHandler(this.OnProxyAddress), new object[] { hostEntry == null ? null : hostEntry.AddressList[0] });
				}
			}

			internal void OnProxyAddress(System.Net.IPAddress proxyAddress)
			{
				// The result is used only while the chat is still open, listed in DccChats, and
				// its session is registered. Otherwise it is dropped and State is left as it is.
				if (this.Owner != null && this.Owner.DccChats.Contains(this))
				{
					if (this.Request != null && this.Request.IsRegistered())
					{
						// A failed lookup ends the chat. A successful one sends the deferred
						// port-0 offer, with the proxy's address.
						if (proxyAddress == null)
						{
							this.PrintStatus(20, "*** Unable to resolve proxy host: {0}", this.Owner.Config.ProxyHost);
							this.State = ChatStates.Disconnected;

					    this.UpdateTitle();
						}
						else
						{
							this.Request.SendMessage("PRIVMSG {0} :\u0001DCC CHAT chat {1} 0 {2}\u0001", this.Nick, IrcControl.ToDccAddress(proxyAddress), this.ChatId.ToString());
							this.Request.PrintLine(this.Owner.Config.RedirectToActiveCtcp, 13, "-> [{0}] DCC CHAT chat {1} 0 {2}", this.Nick, IrcControl.ToDccAddress(proxyAddress), this.ChatId.ToString());
							this.PrintStatus(20, "*** Requesting connection");
						}
					}
				}
			}
		}
	}
}
