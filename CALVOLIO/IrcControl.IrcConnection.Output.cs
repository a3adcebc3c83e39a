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
			/// <summary>
			/// Callback shape used to hand a status line back to the UI thread through
			/// Owner.Invoke.
			/// </summary>
			internal delegate void StringCallback(string A_0);

			// ------------------------------------------------------------- //
			// Search Id

			public bool TryRoute(string A_0)
			{
				if (!this.IsRegistered())
				{
					return false;
				}

				int A_4 = 0;

				StringBuilder A_5 = new StringBuilder();
				StringBuilder A_6 = new StringBuilder();
				StringBuilder A_7 = new StringBuilder();

				char ch;

				string A_8;
				string A_9;
				string A_10;
				bool A_11;

				string tmp0 = A_0;

				// The separators themselves are dropped. A later '=' or '@' switches the segment
				// again, so text after it goes to that segment.
				for (int tmp1 = 0; tmp1 < tmp0.Length; tmp1++)
				{
					       ch = tmp0[tmp1];
					if (ch == '=')
					{
						A_4 = 1;
						continue;
					}
					else if (ch == '@')
					{
						A_4 = 2;
						continue;
					}
					else if (A_4 == 0)
					{
						// '*' is stripped from the name segment only.
						if (ch != '*')
						{
							A_5.Append(ch);
						}
					}
					else if (A_4 == 1)
					{
						// '+' and '-' are stripped from the flags segment only.
						if ((ch != '-') && (ch != '+'))
						{
							A_6.Append(ch);
						}
					}
					else if (A_4 == 2)
					{
						A_7.Append(ch);
					}
				}

				A_8 = A_5.ToString();
				A_9 = A_6.ToString();
				A_10 = A_7.ToString();

				A_7 = null;
				A_6 = null;
				A_5 = null;

			// ------------------------------------------------------------- //

				// Set address

				A_11 = false;

				// The address is captured only once, and only when the name matches our own nick,
				// ignoring case.
				if ((this.ResolvedAddress == null) && (String.Compare(A_8, this.MyNick, true) == 0))
				{
					A_11 = true;

					if (CALVOLIO.SocketConnection.IsIpAddress(A_10))
					{
						try
						{
							this.ResolvedAddress =  IPAddress.Parse(A_10);
						}
						catch
						{
							this.ResolvedAddress = null;
						}
					}
					else
					{
					  // Lookup finishes on a pool thread. OnResolvedAddress marshals the result
					  // back to the UI thread.
					  Dns.BeginResolve(A_10, new AsyncCallback(this.OnResolvedAddress), null);
					}
				}

			// ------------------------------------------------------------- //

				// Flags

				for (int tmp2 = 0; tmp2 < this.Owner.nickLists.Count; tmp2++)
				{
					     IrcControl.ChannelInfo A_1 = (IrcControl.ChannelInfo)this.Owner.nickLists[tmp2];

					if (String.Compare(A_1.Name, A_8, true) == 0)
					{
						if (A_1.AssignEntry(this.Session.RemoteHost, A_9, A_10))
						{
						  return true;
						}

						return A_11;
					}
				}

				return A_11;

		  // ------------------------------------------------------------- //
		}

			// ------------------------------------------------------------- //
			// Update channel

			public void UpdateNameList()
			{
				StringBuilder A_0 = null;
				StringBuilder A_1 = null;

				foreach (IrcControl.ChannelWindow A_2 in this.Users)
				{
					if (!A_2.IsParted)
					{
						if (A_0 == null)
						{
							A_0 = new StringBuilder();
							A_1 = new StringBuilder();
						}
						else
						{
							A_0.Append(',');
							A_1.Append(',');
						}
						A_0.Append(A_2.Name);
						A_1.Append(A_2.Key != null ? A_2.Key : "-");
					}
				}

				if (A_0 != null)
				{
				  // Falls back to DisplayName when no nick is set yet.
				  this.NameList = (this.Nick != null ? this.Nick : this.DisplayName) + ' ' + A_0.ToString() + ' ' + A_1.ToString();
				}
				else
				{
					this.NameList = null;
				}
			}

			// ------------------------------------------------------------- //
			// Add text to the server console

			public void PrintLine(bool A_0, int A_1, string A_2, params object[] o)
			{
				if (!A_0)
				{
					this.WriteLine(A_1, A_2, o);
				}
				else
				{
					// A trailing newline is trimmed only when routing to the active window.
					this.Owner.RouteMessage(A_1, A_2.EndsWith("\n") ? A_2.TrimEnd('\n') : A_2, o);
				}
			}

			// ------------------------------------------------------------- //
			// Request

			public void SendMessage(string A_0, params object[] A_1)
			{
				if (this.IsConnected())
				{
					if (this.Owner.rawWindow != null)
					{
						this.Owner.rawWindow.Print(false, A_0, A_1);
					}

				  this.Session.SendFormatted(A_0, A_1);

					this.LastActivity = DateTime.Now;
				}
				else
				{
				  this.WriteLine(12, "*** Not connected !");
				}
			}

			// ------------------------------------------------------------- //
			// Msg

			public void WriteLine3(bool A_0, string A_1, params object[] o)
			{
				// Records the line, then dispatches it when the flag is set. Empty input and lines
				// that format to empty are ignored.
				if (A_1 == null || A_1 == "")
				{
					return;
				}

			  if (o == null)
				{
					// With no arguments, text containing '{' is still formatted, with one empty
					// argument, so "{0}" becomes empty.
					if (A_1.IndexOf('{') != -1)
					{
						o = new object[] { "" };
					}
					else
					{
						o = new object[] {};
					}
				}

				string A_2 = o.Length == 0 ? A_1 : String.Format(A_1, o);

				if (A_2 != "")
				{
					this.PendingSource = null;
					this.PendingTarget = null;

					this.Owner.mouseMovedRecently = true;
					this.Transcript.Add(A_2);

					if (A_0)
					{
						int A_3 = A_2.Length;

						// "//text" sends "/text" as a message. "//5/..." (digit then slash) falls
						// through to the command path instead.
						if ((A_3 > 2) && (A_2[0] == '/') && (A_2[1] == '/'))
						{
							if (!Char.IsDigit(A_2[2]) || (A_3 < 4) || (A_2[3] != '/'))
							{
								Owner.SendMessage(null, new IrcControl.ClientContext(this), A_2.Substring(1));
								return;
							}
						}

						if ((A_3 > 1) && (A_2[0] == '/'))
						{
							this.Owner.SendCommand(new ClientContext(this), A_2);
						}
					}
				}
			}

			// ------------------------------------------------------------- //
			// Internals

			internal void OnResolved(IAsyncResult A_0)
			{
				IPHostEntry A_1;
				// AsyncState is read as the queried string. When it was an IP, the arguments swap
				// so the query is always printed first.
				bool A_2 = SocketConnection.IsIpAddress((string)A_0.AsyncState);

				try
				{
					A_1 = Dns.EndResolve(A_0);
				}
				catch
				{
					// Invoke blocks this pool thread until the UI thread prints the message.
					this.Owner.Invoke(new StringCallback(this.ReportError), new object[] { String.Format("*** Unable to resolve {0}\n", (string)A_0.AsyncState) });
					return;
				}

				this.Owner.Invoke(new StringCallback(this.ReportError), new object[] { String.Format("*** Resolved {0} to {1}\n", !A_2 ? A_1.HostName : A_1.AddressList[0].ToString(), !A_2 ? A_1.AddressList[0].ToString() : A_1.HostName) });
			}

			// ------------------------------------------------------------- //
			// Internal

			internal void ReportError(string A_0)
			{
				// Ignores messages arriving after this session left the owner's list.
				if (this.Owner != null && this.Owner.Sessions.Contains(this))
				{
				  this.PrintLine(this.Owner.Config.RedirectToActiveDns, 16, A_0);
				}
			}

			internal void OnResolvedAddress(IAsyncResult A_0)
			{
				IPHostEntry A_1;

				try
				{
					A_1 = Dns.EndResolve(A_0);
				}
				catch
				{
					// A failed lookup leaves ResolvedAddress null, so a later TryRoute can try
					// again.
					return;
				}

				// Only the first address of the entry is kept.
				this.Owner.Invoke(new IPAddressCallback(this.SetAddress), new object[] { A_1.AddressList[0] });
			}

			internal void SetAddress(IPAddress A_0)
			{
				this.ResolvedAddress = A_0;
			}

			internal delegate void IPAddressCallback(IPAddress A_0);
    }
	}
}
