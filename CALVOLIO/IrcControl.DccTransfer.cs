/*
 * Tracks one DCC file transfer of the IrcControl. It opens the local file, sets up or accepts the
 * socket, and keeps the counters and list-view row that show progress. The three constructors
 * cover a transfer negotiated over an IrcConnection, a download on an already-accepted Socket, and
 * a send that connects out to a given address and port; each resolves the path, opens a
 * FileStream, sets Phase and ErrorCode, and registers a row with Owner.transferWindow. Phase runs
 * 0 pending, 1 connecting or waiting, 2 transferring and 3 ended, and ErrorCode 0 means success.
 * SeekTo and Redirect supply the start position or the peer endpoint for a waiting transfer, while
 * TryFinish, Abort and Decline move it to phase 3 and call Finish to close the file, report and
 * alert.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using System.Globalization;
using System.Timers;

namespace CALVOLIO
{
	public partial class IrcControl : UserControl
	{
		public partial class DccTransfer
		{
			/// <summary>
			/// Builds a transfer negotiated through connection. A nonzero cport makes this side the
			/// one that connects out (IsPassive), and zero makes it listen. The port is kept in
			/// BytesDone and id in BytesTotal.
			/// </summary>
			public DccTransfer(IrcConnection connection, bool isDownload, String address, int cport, int id, String file, bool resuming, long size, String nick, String user, String host)
			{
				Owner = connection.Owner;						// Since we are going to access this a lot, speed things up a little
				Session = connection;
				Channel = connection.Session.RemoteHost;
				LocalPath = connection.Nick;
				Nick = nick;
				RemoteHost = user;
				Host = host;
				IsDownload = isDownload;
				Alias = address;
				BytesDone = cport;
				BytesTotal = id;
				IsPassive = cport == 0 ? false : true;
				LastActivity = DateTime.MinValue;
				LastTick = DateTime.MinValue;
				CompletedAt = DateTime.MinValue;
				IsCompleted = false;
				AwaitingReply = false;
				BytesAtLastCheck = 0;
				BytesTransferred = 0;
				AckedBytes = 0;
				FileSize = size;
				NeedsRefresh = false;
				PercentDone = 0;
				Progress = 0;
				Elapsed = TimeSpan.Zero;
				Remaining = TimeSpan.Zero;
				// A 7 KB buffer, sized independently of the 32 KB socket buffers passed to
				// SocketConnection below.
				Buffer = new byte[7 * 1024];

				// A bare file name with no separator is placed in the in or out folder by
				// direction, falling back to the base folder and then the working directory; a
				// name with a separator is used as given. Example: "a.txt" with in folder C:\dl
				// gives C:\dl\a.txt, while "C:\x\a.txt" keeps that path and gets FileName "a.txt".
				int lastSlash = file.LastIndexOfAny(new char[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar });
				if (lastSlash == -1)
				{
					String parentFolder = null;
					if (IsDownload)
					{
						parentFolder = Owner.Config.GetInFolder();
					}
					else
					{
						parentFolder = Owner.Config.GetOutFolder();
					}
					if ((parentFolder == null) || !Directory.Exists(parentFolder))
					{
						if ((Owner.Config.GetBaseFolder() != null) && Directory.Exists(Owner.Config.GetBaseFolder())) parentFolder = Owner.Config.GetBaseFolder();
						else
						{
							// GetCurrentDirectory can throw; the exception is swallowed and
							// parentFolder is left unchanged.
							try
							{
								parentFolder = Directory.GetCurrentDirectory();
							}
							catch { }
						}
					}
					if (parentFolder == null)
					{
						FullPath = file;
					}
					else if (parentFolder.EndsWith(Path.DirectorySeparatorChar.ToString()) || parentFolder.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
					{
						FullPath = parentFolder + file;
					}
					else
					{
						FullPath = parentFolder + Path.DirectorySeparatorChar + file;
					}
					FileName = file;
				}
				else if ((lastSlash + 1) < file.Length)
				{
					FullPath = file;
					FileName = file.Substring(lastSlash + 1);
				}
				else
				{
					// A path ending in a separator has no file name part, so FileName becomes
					// empty.
					FullPath = file;
					FileName = "";
				}
				try
				{
					// Downloads open for writing: Append when resuming, so Position starts at the
					// existing length, otherwise Create, which starts empty. Uploads open
					// read-only and let other readers share the file. Any exception leaves File
					// null.
					File = new FileStream(FullPath, IsDownload ? (resuming ? FileMode.Append : FileMode.Create) : FileMode.Open, IsDownload ? FileAccess.Write : FileAccess.Read, IsDownload ? FileShare.None : FileShare.Read);
				}
				catch
				{
					File = null;
				}
				// A failed open ends the transfer at once with phase 3 and ErrorCode 1, and no
				// socket is created.
				if (File == null)
				{
					ErrorCode = 1;
					Phase = 3;
					connection.PrintLine(Owner.Config.RedirectToActiveDcc, 20, "*** Unable to open file: {0}", new object[1] { FullPath });
				}
				else
				{
					ErrorCode = 0;
					Phase = 0;
					bool preparedResume = false;
					// Resuming a download starts the counters at the existing file length and
					// sends DCC RESUME with the port and position. The connection is not created
					// here; SeekTo creates it for a passive download still in phase 0.
					if (IsDownload && (resuming == true))
					{
						BytesAtLastCheck = File.Position;
						BytesTransferred = AckedBytes = BytesAtLastCheck;
						// The trailing id is appended with a leading space only when BytesTotal is
						// positive; otherwise the null formats as nothing. Example: port 5000,
						// position 1048576 and id 7 end the message with "5000 1048576 7".
						connection.SendMessage("PRIVMSG {0} :\u0001DCC RESUME {1} {2} {3}{4}\u0001", new object[5] { Nick, "file.ext", BytesDone, BytesAtLastCheck, BytesTotal > 0 ? ' ' + BytesTotal.ToString() : null });
						connection.PrintLine(Owner.Config.RedirectToActiveCtcp, 13, "-> [{0}] DCC RESUME {1} {2} {3}{4}", new object[5] { Nick, "file.ext", BytesDone, BytesAtLastCheck, BytesTotal > 0 ? ' ' + BytesTotal.ToString() : null });
						preparedResume = true;
					}
					else if (!IsDownload)
					{
						// Uploads take the real size from the opened file, replacing the size
						// argument.
						FileSize = File.Length;
					}
					// A passive transfer with no pending resume connects straight to Alias on the
					// port held in BytesDone.
					if (IsPassive)
					{
						if (!preparedResume)
						{
							Connection = new SocketConnection(Owner, new MethodInvoker(ProcessState), 32 * 1024, 32 * 1024, Owner.Config.SocketKeepAlive, false,
								(Owner.Config.GetUseProxy() && Owner.Config.TransfersThroughProxy) ? Owner.Config.ProxyType : SocketConnection.ProxyType.None, Owner.Config.ProxyHost, Owner.Config.ProxyPort, Owner.Config.ProxyUser, Owner.Config.ProxyPassword, false, false, Alias, BytesDone, 0);
						}
					}
					else if (!isDownload)
					{
						// A send listens only when no transfer proxy is used and either a host
						// address is configured or the local socket address equals
						// ResolvedAddress. Otherwise it switches to IsPassive and advertises port
						// 0 with a token, and no local listener is opened; Redirect later connects
						// to the endpoint it is given.
						if ((Owner.Config.GetUseProxy() && Owner.Config.TransfersThroughProxy) || (Owner.Config.GetHostAddress() == null && !((IPEndPoint)(connection.Session.DataSocket.LocalEndPoint)).Address.Equals(connection.ResolvedAddress)))
						{
							// The token is NextId, post-incremented, so each such send gets the
							// next number.
							BytesTotal = NextId++;
							IsPassive = true;
							IPAddress ip = null;
							// Through a SOCKS proxy the advertised address is the proxy host. A
							// literal IP is parsed here. A host name is resolved asynchronously
							// with OnHostResolved as the callback; ip then stays null, so no SEND
							// goes out from this constructor.
							if (Owner.Config.GetUseProxy() && Owner.Config.TransfersThroughProxy && ((Owner.Config.ProxyType == SocketConnection.ProxyType.Socks4) || (Owner.Config.ProxyType == SocketConnection.ProxyType.Socks5)))
							{
								if (SocketConnection.IsIpAddress(Owner.Config.ProxyHost))
								{
									try
									{
										ip = IPAddress.Parse(Owner.Config.ProxyHost);
									}
									catch
									{
										ip = null;
									}
									// A literal that fails to parse ends the transfer with
									// ErrorCode 4.
									if (ip == null)
									{
										ErrorCode = 4;
										Phase = 3;
									}
								}
								else
								{
									Dns.BeginResolve(Owner.Config.ProxyHost, new AsyncCallback(OnHostResolved), null);
								}
							}
							else if (connection.ResolvedAddress != null)
							{
								// Without a SOCKS proxy, the address the server connection
								// resolved is preferred, then the local socket address.
								ip = connection.ResolvedAddress;
							}
							else
							{
								ip = ((IPEndPoint)(connection.Session.DataSocket.LocalEndPoint)).Address;
							}

							if (ip != null)
							{
								// Spaces in the advertised name become underscores. ToDccAddress
								// formats ip for the message, the 0 is the port field and the last
								// field is the token.
								connection.SendMessage("PRIVMSG {0} :\u0001DCC SEND {1} {2} 0 {3} {4}\u0001", new object[5] { nick, FileName.Replace(' ', '_'), IrcControl.ToDccAddress(ip), FileSize, BytesTotal.ToString() });
								connection.PrintLine(Owner.Config.RedirectToActiveCtcp, 13, "-> [{0}] DCC SEND {1} {2} 0 {3} {4}", new object[5] { nick, FileName.Replace(' ', '_'), IrcControl.ToDccAddress(ip), FileSize, BytesTotal.ToString() });
							}

						}
						else
						{
							// Listening send: unlike the connecting calls, this passes true and
							// the configured port range as first port plus span (last minus first)
							// instead of a single remote port.
							Connection = new SocketConnection(Owner, new MethodInvoker(ProcessState), 32 * 1024, 32 * 1024, Owner.Config.SocketKeepAlive, false,
								(Owner.Config.GetUseProxy() && Owner.Config.TransfersThroughProxy) ? Owner.Config.ProxyType : SocketConnection.ProxyType.None, Owner.Config.ProxyHost, Owner.Config.ProxyPort, Owner.Config.ProxyUser, Owner.Config.ProxyPassword, true, false, Alias, Owner.Config.ListeningPortFirst, Owner.Config.ListeningPortLast - Owner.Config.ListeningPortFirst);
						}
					}
					else
					{
						// An active download listens the same way across the configured port
						// range.
						Connection = new SocketConnection(Owner, new MethodInvoker(ProcessState), 32 * 1024, 32 * 1024, Owner.Config.SocketKeepAlive, false,
							(Owner.Config.GetUseProxy() && Owner.Config.TransfersThroughProxy) ? Owner.Config.ProxyType : SocketConnection.ProxyType.None, Owner.Config.ProxyHost, Owner.Config.ProxyPort, Owner.Config.ProxyUser, Owner.Config.ProxyPassword, true, false, Alias, Owner.Config.ListeningPortFirst, Owner.Config.ListeningPortLast - Owner.Config.ListeningPortFirst);
					}
				}

				// The row is added after Phase and ErrorCode are set, so UpdateListItem shows the
				// right status even after an open failure.
				if (Owner.transferWindow != null)
				{
					Item = Owner.transferWindow.AddItem(this);
					Owner.transferWindow.UpdateState();
				}
				else
				{
					Item = null;
				}
				UpdateListItem();
			}

			/// <summary>
			/// Builds a download on an already-connected socket. Host and port come from its remote
			/// endpoint, and there is no session. After a good open it starts directly in phase 2
			/// with LastTick stamped. IsCompleted is set true, which selects that flag's branches
			/// in SeekTo, TryFinish and UpdateListItem.
			/// </summary>
			public DccTransfer(IrcControl owner, Socket socket, String file, bool resuming, long size, String nick)
			{
				Owner = owner;
				Session = null;
				Channel = null;
				LocalPath = null;
				Nick = nick;
				RemoteHost = null;
				Host = ((IPEndPoint)(socket.RemoteEndPoint)).Address.ToString();
				IsDownload = true;
				Alias = Host;
				BytesDone = ((IPEndPoint)(socket.RemoteEndPoint)).Port;
				BytesTotal = 0;
				IsPassive = true;
				LastActivity = DateTime.MinValue;
				LastTick = DateTime.MinValue;
				CompletedAt = DateTime.MinValue;
				IsCompleted = true;
				AwaitingReply = false;
				BytesAtLastCheck = 0;
				BytesTransferred = 0;
				AckedBytes = 0;
				FileSize = size;
				NeedsRefresh = false;
				PercentDone = 0;
				Progress = 0;
				Elapsed = TimeSpan.Zero;
				Remaining = TimeSpan.Zero;
				Buffer = new byte[7 * 1024];

				int lastSlash = file.LastIndexOfAny(new char[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar });
				if (lastSlash == -1)
				{
					// Incoming files resolve against the in folder, with the same base-folder and
					// working-directory fallbacks.
					String parentFolder = owner.Config.GetInFolder();
					if ((parentFolder == null) || !Directory.Exists(parentFolder))
					{
						if ((owner.Config.GetBaseFolder() != null) && Directory.Exists(owner.Config.GetBaseFolder())) parentFolder = owner.Config.GetBaseFolder();
						else
						{
							try
							{
								parentFolder = Directory.GetCurrentDirectory();
							}
							catch { }
						}
					}
					if (parentFolder == null)
					{
						FullPath = file;
					}
					else if (parentFolder.EndsWith(Path.DirectorySeparatorChar.ToString()) || parentFolder.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
					{
						FullPath = parentFolder + file;
					}
					else
					{
						FullPath = parentFolder + Path.DirectorySeparatorChar + file;
					}
					FileName = file;
				}
				else if ((lastSlash + 1) < file.Length)
				{
					FullPath = file;
					FileName = file.Substring(lastSlash + 1);
				}
				else
				{
					FullPath = file;
					FileName = "";
				}
				try
				{
					// Opens for writing only; Append continues at the current end, and Create
					// starts empty.
					File = new FileStream(FullPath, resuming ? FileMode.Append : FileMode.Create, FileAccess.Write, FileShare.None);
				}
				catch
				{
					File = null;
				}
				if (File == null)
				{
					ErrorCode = 1;
					Phase = 3;
					if (Session != null)
					{
						Session.PrintLine(owner.Config.RedirectToActiveDcc, 20, "*** Unable to open file: {0}", new object[1] { FullPath });
					}
				}
				else
				{
					ErrorCode = 0;
					Phase = 2;
					LastTick = DateTime.Now;
					// After Append, Position equals the existing length, so the counters start
					// there and the rate counts only new bytes.
					if (resuming)
					{
						BytesAtLastCheck = File.Position;
						BytesTransferred = AckedBytes = BytesAtLastCheck;
					}
					// Wraps the given socket instead of connecting, using the same 32 KB buffers.
					Connection = new SocketConnection(owner, new MethodInvoker(ProcessState), 32 * 1024, 32 * 1024, owner.Config.SocketKeepAlive, false, socket);
				}

				if (owner.transferWindow != null)
				{
					Item = owner.transferWindow.AddItem(this);
					owner.transferWindow.UpdateState();
				}
				else
				{
					Item = null;
				}
				UpdateListItem();
			}

			/// <summary>
			/// Builds a send that connects out to address:port with no IRC session; the address
			/// also serves as Nick. FileSize stays 0 until the file opens, and IsCompleted is set
			/// true as in the socket constructor.
			/// </summary>
			public DccTransfer(IrcControl owner, String address, int port, String file)
			{
				Owner = owner;
				Session = null;
				Channel = null;
				LocalPath = null;
				Nick = address;
				RemoteHost = null;
				Host = null;
				IsDownload = false;
				Alias = address;
				BytesDone = port;
				BytesTotal = 0;
				IsPassive = true;
				LastActivity = DateTime.MinValue;
				LastTick = DateTime.MinValue;
				CompletedAt = DateTime.MinValue;
				IsCompleted = true;
				AwaitingReply = false;
				BytesAtLastCheck = 0;
				BytesTransferred = 0;
				AckedBytes = 0;
				FileSize = 0;
				NeedsRefresh = false;
				PercentDone = 0;
				Progress = 0;
				Elapsed = TimeSpan.Zero;
				Remaining = TimeSpan.Zero;
				Buffer = new byte[7 * 1024];

				int lastSlash = file.LastIndexOfAny(new char[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar });
				if (lastSlash == -1)
				{
					// Outgoing files resolve against the out folder.
					String parentFolder = owner.Config.GetOutFolder();
					if ((parentFolder == null) || !Directory.Exists(parentFolder))
					{
						if ((owner.Config.GetBaseFolder() != null) && Directory.Exists(owner.Config.GetBaseFolder())) parentFolder = owner.Config.GetBaseFolder();
						else
						{
							try
							{
								parentFolder = Directory.GetCurrentDirectory();
							}
							catch { }
						}
					}
					if (parentFolder == null)
					{
						FullPath = file;
					}
					else if (parentFolder.EndsWith(Path.DirectorySeparatorChar.ToString()) || parentFolder.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
					{
						FullPath = parentFolder + file;
					}
					else
					{
						FullPath = parentFolder + Path.DirectorySeparatorChar + file;
					}
					FileName = file;
				}
				else if ((lastSlash + 1) < file.Length)
				{
					FullPath = file;
					FileName = file.Substring(lastSlash + 1);
				}
				else
				{
					FullPath = file;
					FileName = "";
				}
				try
				{
					File = new FileStream(FullPath, FileMode.Open, FileAccess.Read, FileShare.Read);
				}
				catch
				{
					File = null;
				}
				if (File == null)
				{
					ErrorCode = 1;
					Phase = 3;
					if (Session != null)
					{
						Session.PrintLine(Owner.Config.RedirectToActiveDcc, 20, "*** Unable to open file: {0}", new object[1] { FullPath });
					}
				}
				else
				{
					ErrorCode = 0;
					Phase = 0;
					FileSize = File.Length;
					// Connects straight to Alias on BytesDone; this call passes true where the
					// session's connecting calls pass false.
					Connection = new SocketConnection(Owner, new MethodInvoker(ProcessState), 32 * 1024, 32 * 1024, Owner.Config.SocketKeepAlive, true,
						(Owner.Config.GetUseProxy() && Owner.Config.TransfersThroughProxy) ? Owner.Config.ProxyType : SocketConnection.ProxyType.None, Owner.Config.ProxyHost, Owner.Config.ProxyPort, Owner.Config.ProxyUser, Owner.Config.ProxyPassword, false, false, Alias, BytesDone, 0);
				}

				if (Owner.transferWindow != null)
				{
					Item = Owner.transferWindow.AddItem(this);
					Owner.transferWindow.UpdateState();
				}
				else
				{
					Item = null;
				}
				UpdateListItem();
			}

			/// <summary>
			/// Disconnects, closes the file while ignoring errors, clears the row's Tag and
			/// sub-items before removing it, and drops Session and Owner. Because Owner is null
			/// afterwards, no method that reads Owner may run after Close.
			/// </summary>
			public void Close()
			{
				if (Connection != null)
				{
					Connection.Disconnect();
					Connection = null;
				}
				if (File != null)
				{
					try
					{
						File.Close();
					}
					catch { }
					File = null;
				}
				if (Item != null)
				{
					Item.Tag = null;
					Item.SubItems.Clear();
					Item.Remove();
					Item = null;
				}
				Session = null;
				Owner = null;
			}

			/// <summary>
			/// Refreshes the row and the derived fields PercentDone, Progress, Elapsed and
			/// Remaining. The fields are computed even when there is no row. NeedsRefresh is
			/// cleared at the end, so a flag set by other methods means the row is stale.
			/// </summary>
			public void UpdateListItem()
			{
				if (Item != null)
				{
					Item.SubItems[0].Text = IsDownload ? "IN" : "OUT";
					Item.SubItems[1].Text = Nick;
					Item.SubItems[2].Text = FileName;
					Item.SubItems[3].Text = BytesTransferred.ToString("n0", NumberFormatInfo.InvariantInfo) + " / " + FileSize.ToString("n0", NumberFormatInfo.InvariantInfo);
					if (Phase == 0)
					{
						Item.SubItems[4].Text = "Pending";
					}
					else if (Phase == 1)
					{
						// The IsPassive side is the one connecting, so phase 1 shows Connecting
						// for it and Waiting for a listener.
						Item.SubItems[4].Text = IsPassive ? "Connecting" : "Waiting";
					}
					else if (Phase == 2)
					{
						Item.SubItems[4].Text = (IsCompleted && AwaitingReply) ? "Requesting" : "Transfering";
					}
					else if (Phase == 3)
					{
						if (ErrorCode == 0)
						{
							Item.SubItems[4].Text = "Done";
						}
						else
						{
							Item.SubItems[4].Text = GetErrorText();
						}
					}
				}
				// Percent uses integer math and is skipped for an unknown size. Example: 512,000
				// of 2,048,000 bytes gives 51,200,000 / 2,048,000 = 25%.
				if (FileSize > 0)
				{
					PercentDone = (int)((BytesTransferred * 100) / FileSize);
					if (Item != null)
					{
						Item.SubItems[5].Text = PercentDone.ToString() + '%';
					}
				}
				else if (Item != null)
				{
					Item.SubItems[5].Text = null;
				}
				// The rate applies while transferring, or after the end if CompletedAt is later
				// than LastActivity. It counts only bytes since BytesAtLastCheck, so resumed bytes
				// are excluded. Example: going from 1,000,000 to 1,512,000 bytes in 50 s gives
				// 10,240 B/s, shown as 10.0 K/s.
				if ((LastActivity != DateTime.MinValue) && (((Phase == 2) && (LastActivity != DateTime.Now)) || ((Phase == 3) && (CompletedAt > LastActivity))))
				{
					TimeSpan duration;
					if (Phase == 2)
					{
						duration = DateTime.Now - LastActivity;
					}
					else
					{
						duration = CompletedAt - LastActivity;
					}
					if (duration.TotalSeconds > 0)
					{
						Progress = (int)((BytesTransferred - BytesAtLastCheck) / duration.TotalSeconds);
					}
					else
					{
						Progress = 0;
					}
					if (Item != null)
					{
						Item.SubItems[6].Text = (((double)Progress) / 1024).ToString("n1", NumberFormatInfo.InvariantInfo) + " K/s";
					}
				}
				else if (Item != null)
				{
					Item.SubItems[6].Text = null;
				}
				// Elapsed uses the same time window. It is formatted h:mm:ss when the Hours
				// component is nonzero, and m:ss otherwise.
				if ((LastActivity != DateTime.MinValue) && (((Phase == 2) && (LastActivity != DateTime.Now)) || ((Phase == 3) && (CompletedAt > LastActivity))))
				{
					if (Phase == 2)
					{
						Elapsed = DateTime.Now - LastActivity;
					}
					else
					{
						Elapsed = CompletedAt - LastActivity;
					}
					if (Item != null)
					{
						if (Elapsed.Hours > 0)
						{
							Item.SubItems[7].Text = String.Format("{0}:{1:00}:{2:00}", Elapsed.Hours, Elapsed.Minutes, Elapsed.Seconds);
						}
						else
						{
							Item.SubItems[7].Text = String.Format("{0}:{1:00}", Elapsed.Minutes, Elapsed.Seconds);
						}
					}
				}
				else if (Item != null)
				{
					Item.SubItems[7].Text = null;
				}
				// Remaining time extrapolates the rate so far and needs some new bytes, which
				// avoids dividing by zero. Example: 2,536,000 total, 1,512,000 done and 512,000
				// new in 50 s gives 1,024,000 × 50 / 512,000 = 100 s, shown as 1:40.
				if ((Phase == 2) && (LastActivity != DateTime.MinValue) && (BytesTransferred != BytesAtLastCheck))
				{
					TimeSpan duration = DateTime.Now - LastActivity;
					int secondsLeft = (int)(((FileSize - BytesTransferred) * duration.TotalSeconds) / (BytesTransferred - BytesAtLastCheck));

					Remaining = TimeSpan.FromSeconds(secondsLeft);

					if (Item != null)
					{
						if (Remaining.Hours > 0)
						{
							Item.SubItems[8].Text = String.Format("{0}:{1:00}:{2:00}", Remaining.Hours, Remaining.Minutes, Remaining.Seconds);
						}
						else
						{
							Item.SubItems[8].Text = String.Format("{0}:{1:00}", Remaining.Minutes, Remaining.Seconds);
						}
					}
				}
				else if (Item != null)
				{
					Item.SubItems[8].Text = null;
				}
				NeedsRefresh = false;
			}
			
			/// <summary>
			/// Sets the start position for a transfer that has not begun moving data. For a send it
			/// seeks the file, but only while pending (passive), while waiting (listening), or in
			/// phase 2 when IsCompleted is set. For a download it resets the counters and, if
			/// passive, opens the connection the resuming constructor held back. In any other state
			/// nothing changes.
			/// </summary>
			public void SeekTo(long position)
			{
				if (!IsDownload)
				{
					if ((!IsCompleted && ((IsPassive && (Phase == 0)) || (!IsPassive && (Phase == 1)))) || (IsCompleted && (Phase == 2)))
					{
						BytesTransferred = AckedBytes = BytesAtLastCheck = position;
						File.Seek(position, SeekOrigin.Begin);
						NeedsRefresh = true;
					}
				}
				if (IsDownload && !IsCompleted)
				{
					if ((IsPassive && (Phase == 0)) || (!IsPassive && (Phase == 1)))
					{
						BytesTransferred = AckedBytes = BytesAtLastCheck = position;
						if (IsPassive)
						{
							Connection = new SocketConnection(Owner, new MethodInvoker(ProcessState), 32 * 1024, 32 * 1024, Owner.Config.SocketKeepAlive, false,
								(Owner.Config.GetUseProxy() && Owner.Config.TransfersThroughProxy) ? Owner.Config.ProxyType : SocketConnection.ProxyType.None, Owner.Config.ProxyHost, Owner.Config.ProxyPort, Owner.Config.ProxyUser, Owner.Config.ProxyPassword, false, false, Alias, BytesDone, 0);
						}
						NeedsRefresh = true;
					}
				}
			}
			
			/// <summary>
			/// Ends a send with ErrorCode 3 in the same states SeekTo accepts for sends, and
			/// returns true. Downloads, and sends in other states, return false and are left as
			/// they are.
			/// </summary>
			public bool TryFinish()
			{
				if (!IsCompleted && !IsDownload && ((IsPassive && (Phase == 0)) || (!IsPassive && (Phase == 1))) || (IsCompleted && !IsDownload && (Phase == 2)))
				{
					if (Connection != null)
					{
						Connection.Disconnect();
						Connection = null;
					}
					ErrorCode = 3;
					Phase = 3;
					NeedsRefresh = true;
					if (Owner.transferWindow != null)
					{
						Owner.transferWindow.UpdateState();
					}
					Finish();
					return true;
				}
				return false;
			}
			
			/// <summary>
			/// Gives a passive send still in phase 0 the peer endpoint, replacing Alias and
			/// BytesDone, and connects to it. In any other state the call does nothing.
			/// </summary>
			public void Redirect(String address, int port)
			{
				if (!IsCompleted && !IsDownload && IsPassive && (Phase == 0))
				{
					Alias = address;
					BytesDone = port;
					Connection = new SocketConnection(Owner, new MethodInvoker(ProcessState), 32 * 1024, 32 * 1024, Owner.Config.SocketKeepAlive, false,
						(Owner.Config.GetUseProxy() && Owner.Config.TransfersThroughProxy) ? Owner.Config.ProxyType : SocketConnection.ProxyType.None, Owner.Config.ProxyHost, Owner.Config.ProxyPort, Owner.Config.ProxyUser, Owner.Config.ProxyPassword, false, false, Alias, BytesDone, 0);
				}
			}
			
			/// <summary>
			/// Stops the transfer in any state with ErrorCode 13. It reads Owner, so it cannot
			/// follow Close.
			/// </summary>
			public void Abort()
			{
				if (Connection != null)
				{
					Connection.Disconnect();
					Connection = null;
				}
				ErrorCode = 13;
				Phase = 3;
				NeedsRefresh = true;
				if (Owner.transferWindow != null)
				{
					Owner.transferWindow.UpdateState();
				}
				Finish();
			}
			
			/// <summary>
			/// Refuses a transfer that has not connected yet, ending it with ErrorCode 14. Once
			/// data flows (phase 2), or when the IsCompleted flag is set, it does nothing.
			/// </summary>
			public void Decline()
			{
				if (!IsCompleted && ((IsPassive && (Phase == 0)) || (!IsPassive && (Phase == 1))))
				{
					if (Connection != null)
					{
						Connection.Disconnect();
						Connection = null;
					}
					ErrorCode = 14;
					Phase = 3;
					NeedsRefresh = true;
					if (Owner.transferWindow != null)
					{
						Owner.transferWindow.UpdateState();
					}
					Finish();
				}
			}
			
			/// <summary>
			/// Closes the file and stamps CompletedAt. It pins the transfer list and plays a sound
			/// as the receive or send alarm settings ask. When Phase is 3, it also works out the
			/// final rate and reports the result.
			/// </summary>
			private void Finish()
			{
				if (File != null)
				{
					File.Close();
					File = null;
				}

				CompletedAt = DateTime.Now;

				if ((IsDownload && ConfigStore.AlarmKind.HasSideFlag(Owner.Config.AlarmReceiveDone)) ||
					(!IsDownload && ConfigStore.AlarmKind.HasSideFlag(Owner.Config.AlarmSendDone)))
				{
					if (Owner.transferWindow != null) Owner.transferWindow.ListPanel.tree.SetIsPinned(true);
				}

				if (IsDownload && ConfigStore.AlarmKind.HasStyle(Owner.Config.AlarmReceiveDone))
				{
					Owner.PlaySoundForEvent(ConfigStore.AlarmKind.GetStyle(Owner.Config.AlarmReceiveDone));
				}
				else if (!IsDownload && ConfigStore.AlarmKind.HasStyle(Owner.Config.AlarmSendDone))
				{
					Owner.PlaySoundForEvent(ConfigStore.AlarmKind.GetStyle(Owner.Config.AlarmSendDone));
				}

				if (Phase == 3)
				{
					// The final rate uses the same formula as UpdateListItem, over the span from
					// LastActivity to CompletedAt.
					Elapsed = CompletedAt - LastActivity;
					if (Elapsed.TotalSeconds > 0)
					{
						Progress = (int)((BytesTransferred - BytesAtLastCheck) / Elapsed.TotalSeconds);
					}
					else
					{
						Progress = 0;
					}
					// The report goes to the transfer's own session, or to the first session for
					// transfers created without one.
					IrcConnection target = null;
					if (Session != null)
					{
						target = Session;
					}
					else if ((Owner.Sessions != null) && (Owner.Sessions[0] != null))
					{
						target = (IrcConnection)Owner.Sessions[0];
					}
					if (target != null)
					{
						if (ErrorCode == 0)
						{
							String elapsedText;
							if (Elapsed.Hours > 0)
							{
								elapsedText = String.Format("{0}:{1:00}:{2:00}", Elapsed.Hours, Elapsed.Minutes, Elapsed.Seconds);
							}
							else
							{
								elapsedText = String.Format("{0}:{1:00}", Elapsed.Minutes, Elapsed.Seconds);
							}
							target.PrintLine(Owner.Config.RedirectToActiveDcc, 20, "*** DCC: File \"{0}\" succesfully {1} ({2} {3} K/s)", new object[4] { FullPath, IsDownload ? "received" : "sent", elapsedText, (((double)Progress) / 1024).ToString("n1", NumberFormatInfo.InvariantInfo) });
						}
						else
						{
							target.PrintLine(Owner.Config.RedirectToActiveDcc, 20, "*** DCC: File \"{0}\" not {1} ({2})", new object[3] { FullPath, IsDownload ? "received" : "sent", GetErrorText() });
						}
					}
					if (Owner.transferWindow != null)
					{
						// UpdateState runs only when the config keeps this kind of result, success
						// or failure, in the list.
						if (((ErrorCode == 0) && !Owner.Config.TransfersClearCompleted) || ((ErrorCode != 0) && !Owner.Config.TransfersClearIncomplete))
						{
							Owner.transferWindow.UpdateState();
						}
					}
				}
			}
		}
	}
}
