/*
 * Server-session helpers for output and input. TryRoute parses a nick, user and host reply,
 * captures this client's own address once and updates watched nicks. UpdateNameList rebuilds a
 * nick and channel summary from joined channels, while PrintLine, SendMessage and HandleInput
 * carry text to the console, the server and the command parser. The DNS callbacks run off the UI
 * thread and pass their results through Owner.Invoke to ReportError or SetAddress.
 * ResolvedAddress, set here, is what DCC chat offers fall back on when no other address is chosen.
 */
using System;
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
			internal delegate void StringCallback(string text);

			// ------------------------------------------------------------- //
			// Search Id

			public bool TryRoute(string reply)
			{
				// Nothing is parsed before the session is registered.
				if (!this.IsRegistered())
				{
					return false;
				}

				int segment = 0;

				StringBuilder nickBuilder = new StringBuilder();
				StringBuilder userBuilder = new StringBuilder();
				StringBuilder hostBuilder = new StringBuilder();

				char ch;

				string nick;
				string user;
				string host;
				bool isOwnNick;

				string text = reply;

				// Splits the reply into three parts: text before '=' is the nick without '*', text
				// up to '@' is the user without '-' or '+', and the rest is the host. Each '=' or
				// '@' switches part. Example: 'bob*=+ident@somehost' gives nick bob, user ident
				// and host somehost.
				for (int i = 0; i < text.Length; i++)
				{
					       ch = text[i];
					if (ch == '=')
					{
						segment = 1;
						continue;
					}
					else if (ch == '@')
					{
						segment = 2;
						continue;
					}
					else if (segment == 0)
					{
						if (ch != '*')
						{
							nickBuilder.Append(ch);
						}
					}
					else if (segment == 1)
					{
						if ((ch != '-') && (ch != '+'))
						{
							userBuilder.Append(ch);
						}
					}
					else if (segment == 2)
					{
						hostBuilder.Append(ch);
					}
				}

				nick = nickBuilder.ToString();
				user = userBuilder.ToString();
				host = hostBuilder.ToString();

				hostBuilder = null;
				userBuilder = null;
				nickBuilder = null;

			// ------------------------------------------------------------- //

				// Set address

				isOwnNick = false;

				// The address is captured only once, and only when the name matches our own nick,
				// ignoring case.
				if ((this.ResolvedAddress == null) && (String.Compare(nick, this.MyNick, true) == 0))
				{
					isOwnNick = true;

					// An IP literal is parsed at once. A host name is resolved in the background
					// and stored later by SetAddress.
					if (CALVOLIO.SocketConnection.IsIpAddress(host))
					{
						try
						{
							this.ResolvedAddress =  IPAddress.Parse(host);
						}
						catch
						{
							this.ResolvedAddress = null;
						}
					}
					else
					{
					  Dns.BeginResolve(host, new AsyncCallback(this.OnResolvedAddress), null);
					}
				}

			// ------------------------------------------------------------- //

				// Flags

				for (int i = 0; i < this.Owner.nickLists.Count; i++)
				{
					     // The first watched entry whose name matches the nick, ignoring case,
					     // decides the result. It returns true if AssignEntry accepts the server,
					     // user and host, and otherwise whether this was the own-nick capture.
					     IrcControl.ChannelInfo notify = (IrcControl.ChannelInfo)this.Owner.nickLists[i];

					if (String.Compare(notify.Name, nick, true) == 0)
					{
						if (notify.AssignEntry(this.Session.RemoteHost, user, host))
						{
						  return true;
						}

						return isOwnNick;
					}
				}

				// True only when the own-nick capture above ran.
				return isOwnNick;

		  // ------------------------------------------------------------- //
		}

			// ------------------------------------------------------------- //
			// Update channel

			public void UpdateNameList()
			{
				StringBuilder channels = null;
				StringBuilder keys = null;

				// Collects every channel not parted, with its key or '-' when it has none.
				// Example: #a with key k and #b without give 'nick #a,#b k,-'; with no such
				// channels, NameList becomes null.
				foreach (IrcControl.ChannelWindow channel in this.Users)
				{
					if (!channel.IsParted)
					{
						if (channels == null)
						{
							channels = new StringBuilder();
							keys = new StringBuilder();
						}
						else
						{
							channels.Append(',');
							keys.Append(',');
						}
						channels.Append(channel.Name);
						keys.Append(channel.Key != null ? channel.Key : "-");
					}
				}

				if (channels != null)
				{
				  // The session's Nick is used when set, otherwise DisplayName.
				  this.NameList = (this.Nick != null ? this.Nick : this.DisplayName) + ' ' + channels.ToString() + ' ' + keys.ToString();
				}
				else
				{
					this.NameList = null;
				}
			}

			// ------------------------------------------------------------- //
			// Add text to the server console

			public void PrintLine(bool toActive, int color, string format, params object[] o)
			{
				if (!toActive)
				{
					this.WriteLine(color, format, o);
				}
				else
				{
					// Trailing newlines are trimmed before routing to the active window.
					this.Owner.RouteMessage(color, format.EndsWith("\n") ? format.TrimEnd('\n') : format, o);
				}
			}

			// ------------------------------------------------------------- //
			// Request

			public void SendMessage(string format, params object[] args)
			{
				if (this.IsConnected())
				{
					// Each outgoing line is echoed to the raw window when one is open, and
					// LastActivity records the send time.
					if (this.Owner.rawWindow != null)
					{
						this.Owner.rawWindow.Print(false, format, args);
					}

				  this.Session.SendFormatted(format, args);

					this.LastActivity = DateTime.Now;
				}
				else
				{
				  // Nothing is queued while disconnected; the user is told instead.
				  this.WriteLine(12, "*** Not connected !");
				}
			}

			// ------------------------------------------------------------- //
			// Msg

			public void HandleInput(bool execute, string format, params object[] o)
			{
				// Same formatting and slash parsing as ButtonItem.PrintLine, but text without a
				// leading slash is only stored in the history, not sent.
				if (format == null || format == "")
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

				string text = o.Length == 0 ? format : String.Format(format, o);

				if (text != "")
				{
					this.PendingSource = null;
					this.PendingTarget = null;

					this.Owner.mouseMovedRecently = true;
					this.Transcript.Add(text);

					if (execute)
					{
						int length = text.Length;

						if ((length > 2) && (text[0] == '/') && (text[1] == '/'))
						{
							if (!Char.IsDigit(text[2]) || (length < 4) || (text[3] != '/'))
							{
								Owner.SendMessage(null, new IrcControl.ClientContext(this), text.Substring(1));
								return;
							}
						}

						if ((length > 1) && (text[0] == '/'))
						{
							this.Owner.SendCommand(new ClientContext(this), text);
						}
					}
				}
			}

			// ------------------------------------------------------------- //
			// Internals

			internal void OnResolved(IAsyncResult result)
			{
				IPHostEntry entry;
				// AsyncState is read as the queried string. When it was an IP, the arguments swap
				// so the query is always printed first.
				bool queriedAddress = SocketConnection.IsIpAddress((string)result.AsyncState);

				try
				{
					entry = Dns.EndResolve(result);
				}
				catch
				{
					// Failure and success are both reported on the UI thread through Invoke.
					this.Owner.Invoke(new StringCallback(this.ReportError), new object[] { String.Format("*** Unable to resolve {0}\n", (string)result.AsyncState) });
					return;
				}

				this.Owner.Invoke(new StringCallback(this.ReportError), new object[] { String.Format("*** Resolved {0} to {1}\n", !queriedAddress ? entry.HostName : entry.AddressList[0].ToString(), !queriedAddress ? entry.AddressList[0].ToString() : entry.HostName) });
			}

			// ------------------------------------------------------------- //
			// Internal

			internal void ReportError(string message)
			{
				// Messages for a session already removed from Owner.Sessions are dropped.
				if (this.Owner != null && this.Owner.Sessions.Contains(this))
				{
				  this.PrintLine(this.Owner.Config.RedirectToActiveDns, 16, message);
				}
			}

			internal void OnResolvedAddress(IAsyncResult result)
			{
				IPHostEntry entry;

				try
				{
					entry = Dns.EndResolve(result);
				}
				catch
				{
					// A failed lookup leaves ResolvedAddress null, so a later TryRoute for the own
					// nick can try again.
					return;
				}

				// Only the first address of the entry is kept, and SetAddress runs on the UI
				// thread.
				this.Owner.Invoke(new IPAddressCallback(this.SetAddress), new object[] { entry.AddressList[0] });
			}

			internal void SetAddress(IPAddress address)
			{
				this.ResolvedAddress = address;
			}

			internal delegate void IPAddressCallback(IPAddress address);
    }
	}
}
