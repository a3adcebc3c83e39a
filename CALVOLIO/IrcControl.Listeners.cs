/*
 * Runs two background TCP listeners and defines helper records for an IRC control.
 * IdentServer2.RunServer answers each incoming ident line with a USERID reply built from UserName.
 * DccListener.RunListener reads one command line per connection and turns "100" chat offers and
 * "120" resume offers into DccConnection entries. The UI is told what happened through an Invoke
 * callback after StatusCode and StatusText are set. ServerView files window nodes under lazily
 * created group nodes, keeping each group in a fixed top-level sequence and some groups sorted by
 * GetOrder.
 */
namespace CALVOLIO
{
	using System;
	using System.IO;
	using System.Net;
	using System.Net.Sockets;
	using System.Text;
	using System.Threading;
	using System.Collections;
	using System.Windows.Forms;
	using System.Drawing;

	// Control that handles the IRC protocol
	public partial class IrcControl : UserControl
	{
		// Ident server
		internal partial class IdentServer2
		{
			// Ident modes
			public class IdentFormats
			{
				/// <summary>
				/// The three mode values map one-to-one to the names handled by ToName and
				/// FromName, so a mode survives a round trip through its name.
				/// </summary>
				public const int ModeOff = 0;
				public const int ModeAlways = 1;
				public const int ModeOnConnect = 2;

				/// <summary>
				/// Returns null for any value other than the three modes, such as -1 or 3.
				/// </summary>
				public static string ToName(int type)
				{
					switch (type)
					{
						case ModeOff:
							return "Off";
						case ModeAlways:
							return "Always";
						case ModeOnConnect:
							return "OnConnect";
						default:
							return null;
					}
				}

				/// <summary>
				/// Matching ignores case, so "always" and "ALWAYS" both give ModeAlways; any other
				/// string, including null, gives -1.
				/// </summary>
				public static int FromName(string type)
				{
					if (String.Compare(type, "Off", true) == 0)
						return ModeOff;
					if (String.Compare(type, "Always", true) == 0)
						return ModeAlways;
					if (String.Compare(type, "OnConnect", true) == 0)
						return ModeOnConnect;

					return -1;
				}
			};

			// listen thread
			private void RunServer()
			{
				// Runs on its own thread: set up the socket, bind and listen, then serve one
				// client at a time until Accept fails or the thread is aborted. A thread abort
				// ends the method quietly, with no callback.
				ListenSocket = new Socket(AddressFamily.InterNetwork,
									   SocketType.Stream, ProtocolType.Tcp);
				try
				{
					ListenSocket.SetSocketOption(SocketOptionLevel.Socket,
											  SocketOptionName.ReuseAddress, 1);
				}
				catch (ThreadAbortException)
				{
					return;
				}
				catch
				{
					// A ReuseAddress failure is reported but not fatal, so the method still goes
					// on to bind.
					if (callback != null)
					{
						StatusCode = IdentEvent.SetOptionFailed;
						StatusText = "ReuseAddress";
						try { owner.Invoke(callback); }
						catch { }
					}
				}

				// Binds to every local IPv4 address on the port the configuration gives for ident.
				IPEndPoint v_ip = new IPEndPoint(IPAddress.Any,
												 owner.Config.GetIdentPort());
				// bind listening port
				try
				{
					ListenSocket.Bind(v_ip);
				}
				catch (ThreadAbortException)
				{
					return;
				}
				catch
				{
					if (callback != null)
					{
						StatusCode = IdentEvent.BindFailed;
						StatusText = null;
						try { owner.Invoke(callback); }
						catch { }
					}
					// Without a bound socket nothing can be served, so the thread ends after
					// reporting.
					return;
				}

				try
				{
					// activate listening
					ListenSocket.Listen(20);
				}
				catch (ThreadAbortException)
				{
					return;
				}
				catch
				{
					if (callback != null)
					{
						StatusCode = IdentEvent.ListenFailed;
						StatusText = null;
						try { owner.Invoke(callback); }
						catch { }
					}
					return;
				}

				// One byte more than BufferSize, so the zero written at index L fits even when the
				// buffer is full.
				byte[] v_buffer = new byte[BufferSize + 1];

				// Incoming connection handling loop
				while (true)
				{
					// ClientSocket holds only the connection being served, and it is nulled again
					// before the next Accept.
					try
					{
						// accept connection
						this.ClientSocket = ListenSocket.Accept();
					}
					catch (ThreadAbortException)
					{
						break;
					}
					catch
					{
						if (callback != null)
						{
							StatusCode = IdentEvent.AcceptFailed;
							StatusText = null;
							try { owner.Invoke(callback); }
							catch { }
						}
						break;
					}

					// Check for filtered IPs
					if (owner.MatchTrigger(true,
											@"!@" +
												((IPEndPoint)ClientSocket.RemoteEndPoint).
												Address.ToString()))
					{
						// clean-up
						try { ClientSocket.Shutdown(SocketShutdown.Both); }
						catch (ThreadAbortException)
						{
							break;
						}
						catch
						{
						}
						// A client whose address matches the trigger mask is closed at once and
						// gets no reply.
						ClientSocket.Close();
						ClientSocket = null;
						continue;
					}

					// linger until data is sent
					try
					{
						// Close then blocks for up to 2 seconds while the reply is still being
						// sent. If this option fails, it is reported and the client is still
						// served.
						ClientSocket.SetSocketOption(SocketOptionLevel.Socket,
												 SocketOptionName.Linger,
												 new LingerOption(true, 2));
					}
					catch (ThreadAbortException)
					{
						break;
					}
					catch
					{
						if (callback != null)
						{
							StatusCode = IdentEvent.SetOptionFailed;
							StatusText = "Linger";
							try { owner.Invoke(callback); }
							catch { }
						}
					}

					// L is how many bytes of the request have arrived so far. Each Receive appends
					// at offset L.
					int L = 0;						// buffer length (terminator)
					// The budget is counted down only by time spent in Poll, so it spans the whole
					// request, not each read.
					int time = 5000;				// maximum time to wait for data in milliseconds
					int r;							// read
					bool keep_going;

					// wait for the request
					do
					{
						DateTime t = DateTime.Now; 	// for delta time (used to count down maximum waiting time)
						// The loop ends with no reply when the budget runs out or Poll reports no
						// readable data in time.
						if (time <= 0 || !ClientSocket.Poll(time * RetryDelayMs, SelectMode.SelectRead))
						{
							break;
						}

						// add delta time
						time -= (int)(DateTime.Now - t).TotalMilliseconds;

						// read
						try
						{
							// Receives at most the free space left, BufferSize - L.
							r = ClientSocket.Receive(v_buffer, L,
												 BufferSize - L,
												 SocketFlags.None);
						}
						catch (ThreadAbortException)
						{
							return;
						}
						catch (Exception e)
						{
							if (callback != null)
							{
								StatusCode = IdentEvent.ReceiveFailed;
								StatusText = e.Message;
								try { owner.Invoke(callback); }
								catch { }
							}
							// A failed read is handled like a closed connection, with r set to 0,
							// so the next test leaves the loop.
							r = 0;
						}

						if (r <= 0)
							break;

						keep_going = true;
						L += r;
						// Terminates the data after the last byte received, using the spare slot
						// reserved in the buffer.
						v_buffer[L] = 0;		// mark for easy conversion to string

						// Search for end of line (EOL)
						for (int p = 0; p < L; p++)
						{
							// The scan starts at 0 on every pass, so a line feed that arrives in a
							// later read is still found.
							if (v_buffer[p] == 0x0A)
							{
								// Confirm CRLF end of line and recover EOL byte position
								bool HasCR;

								// For "113, 6667\r\n" the LF is at index 10 and the CR at index 9.
								// The text kept is the first 9 bytes, "113, 6667", without the CR.
								if (p > 0 && v_buffer[p - 1] == 0x0D)
								{
									HasCR = true;
								}
								else
								{
									HasCR = false;
								}

								// RFC1413 ident reply
								string str = Encoding.Default.GetString(v_buffer, 0, HasCR ? p - 1 : p) + " : USERID : WINDOWS : " + UserName + '\n';
								// The reply repeats the request text and adds the fixed fields and
								// UserName, for example "113, 6667 : USERID : WINDOWS : name\n".
								// Send errors other than an abort are ignored.
								byte[] reply = Encoding.Default.GetBytes(str);

								try
								{
									ClientSocket.Send(reply, 0, reply.Length, SocketFlags.None);
								}
								catch (ThreadAbortException)
								{
									return;
								}
								catch { }

								// Notify owner that the request was answered
								if (callback != null)
								{
									// StatusText carries the remote address of the client that was
									// answered.
									StatusCode = 5;
									StatusText = ((IPEndPoint)ClientSocket.RemoteEndPoint).Address.ToString();
									try { owner.Invoke(callback); }
									catch { }
								}
								// Only the first line is answered. Clearing keep_going ends the
								// do-while loop, which otherwise also stops once the buffer is
								// full.
								keep_going = false;
								break;
							}
						}
					} while (keep_going && BufferSize > L);

					// make sure the client gets the ident reply
					try
					{
						// Shutdown errors are ignored, but the socket is always closed and cleared
						// before the next Accept.
						ClientSocket.Shutdown(SocketShutdown.Both);
					}
					catch (ThreadAbortException)
					{
						break;
					}
					catch
					{
					}
					ClientSocket.Close();
					ClientSocket = null;
				}
			}

			// Status id's
			public class IdentEvent
			{
				/// <summary>
				/// These values are written to StatusCode before the callback is invoked, and
				/// DccListener reuses them for its own setup failures.
				/// </summary>
				public const int SetOptionFailed = 0;
				public const int BindFailed = 1;
				public const int ListenFailed = 2;
				public const int AcceptFailed = 3;
				public const int ReceiveFailed = 4;
				public const int SendFailed = 5;
			}
		}

		// DCC connection listener
		internal class DccListener
		{
			/// <summary>
			/// Size of the request buffer. A command line that has no LF within this many bytes is
			/// dropped with no reply.
			/// </summary>
			const int MaxByteBufferSize = 1024;
			IrcControl owner;
			public string SessionName;
			public bool ChatEnabled;
			public bool SendEnabled;

			/// <summary>
			/// AcceptedSocket is the connection being read. It is set to null once its socket is
			/// handed to a DccConnection or closed.
			/// </summary>
			public Socket AcceptedSocket = null;
			public Socket ListenSocket = null;
			/// <summary>
			/// Holds the chat and resume connections that are still waiting for the UI to decide on
			/// them. Stop sets it to null.
			/// </summary>
			public ArrayList Connections = null;

			/// <summary>
			/// The notifier is invoked through owner on the UI thread. When it is null, every
			/// request is turned down as unavailable.
			/// </summary>
			MethodInvoker notifier;
			Thread worker;

			public int StatusCode;		// info about status
			public string StatusText;
			public DccConnection Current;

			public DccListener(IrcControl pInstance, MethodInvoker pUINotify,
									  string localip,
									  bool chat, bool send)
			{
				owner = pInstance;
				SessionName = localip;
				ChatEnabled = chat;
				SendEnabled = send;

				AcceptedSocket = null;
				ListenSocket = null;
				Connections = new ArrayList();

				// With no owner there is nothing to Invoke on, so the notifier is dropped.
				notifier = pInstance != null ? pUINotify : null;
				worker = new Thread(new ThreadStart(RunListener));
				worker.Name = string.Format("DCC Server");
				worker.Start();

				// Blocks the caller for 100 ms after the worker thread has started.
				Thread.Sleep(100);
			}

			// Abort server
			public void Stop()
			{
				// Cleared first, so the worker stops raising notifications while the sockets are
				// being torn down.
				notifier = null;

				if (worker != null && worker.IsAlive)
				{
					// Aborting makes the worker's pending socket call raise ThreadAbortException,
					// which each catch in RunListener turns into a quiet exit.
					worker.Abort();
					worker = null;
				}

				if (AcceptedSocket != null)
				{
					try { AcceptedSocket.Shutdown(SocketShutdown.Both); }
					catch { }
					AcceptedSocket.Close();
					AcceptedSocket = null;
				}

				if (ListenSocket != null)
				{
					try { ListenSocket.Shutdown(SocketShutdown.Both); }
					catch { }
					ListenSocket.Close();
					ListenSocket = null;
				}

				// Closes every pending connection before the list is cleared. Stop can't be called
				// twice, because Connections is null afterwards.
				foreach (DccConnection v_d in Connections)
				{
					v_d.Close();
				}
				Connections.Clear();
				Connections = null;
			}

			// reject incoming resume offer
			public void Decline(DccConnection dcc)
			{
				// The connection leaves the list but its socket stays open, held by the
				// DccConnection the caller passed in.
				dcc.SendLine("101 " + SessionName);
				Connections.Remove(dcc);
			}

			// accept
			public void Resume(DccConnection dcc, long resume)
			{
				// Sends the resume offset back on the same line as SessionName, for example "121
				// <SessionName> 4096". The socket stays open for the transfer.
				dcc.SendLine("121 " + SessionName + ' ' + resume.ToString());
				Connections.Remove(dcc);
			}

			// reject chat
			public void Reject(DccConnection dcc)
			{
				// Unlike Decline and Resume, this closes the socket after sending the reply.
				dcc.SendLine("151 rejected");
				dcc.Close();
				Connections.Remove(dcc);
			}

			// unavailable service
			public void Refuse(DccConnection dcc)
			{
				dcc.SendLine("150 unavailable");
				dcc.Close();
				Connections.Remove(dcc);
			}

			/// <summary>
			/// The address is compared without regard to case and the port must match exactly.
			/// Returns null when nothing matches.
			/// </summary>
			public DccConnection FindConnection(string clnthost, int port)
			{
				foreach (DccConnection v_d in Connections)
				{
					if (String.Compare(v_d.RemoteAddress, clnthost, true) == 0 &&
						v_d.RemotePort == port)
						return v_d;
				}
				return null;
			}

			// listen thread
			private void RunListener()
			{
				// Same setup steps as the ident listener, but with the DCC server port and a
				// backlog of 50. Failure codes come from IdentServer2.IdentEvent.
				ListenSocket = new Socket(AddressFamily.InterNetwork,
									   SocketType.Stream, ProtocolType.Tcp);
				try
				{
					ListenSocket.SetSocketOption(SocketOptionLevel.Socket,
											  SocketOptionName.ReuseAddress, 1);
				}
				catch (ThreadAbortException)
				{
					return;
				}
				catch
				{
					if (notifier != null)
					{
						StatusCode = IdentServer2.IdentEvent.SetOptionFailed;
						StatusText = "ReuseAddress";
						try { owner.Invoke(notifier); }
						catch { }
					}
				}

				IPEndPoint v_ip = new IPEndPoint(IPAddress.Any,
												 owner.Config.
												 GetDccServerPort());
				// bind listening port
				try
				{
					// A bind failure ends the thread after reporting, so no DCC requests are
					// accepted.
					ListenSocket.Bind(v_ip);
				}
				catch (ThreadAbortException)
				{
					return;
				}
				catch
				{
					if (notifier != null)
					{
						StatusCode = IdentServer2.IdentEvent.BindFailed;
						StatusText = null;
						try { owner.Invoke(notifier); }
						catch { }
					}
					return;
				}

				try
				{
					// activate listening
					ListenSocket.Listen(50);
				}
				catch (ThreadAbortException)
				{
					return;
				}
				catch
				{
					if (notifier != null)
					{
						StatusCode = IdentServer2.IdentEvent.ListenFailed;
						StatusText = null;
						try { owner.Invoke(notifier); }
						catch { }
					}
					return;
				}

				// One spare byte beyond MaxByteBufferSize leaves room for the zero marker written
				// at index L.
				byte[] v_buffer = new byte[MaxByteBufferSize + 1];

				// Incoming connection handling loop
				while (true)
				{
					string words;
					bool recognized;

					// Connections are handled one at a time, and each one is finished or handed
					// off before the next Accept.
					try
					{
						// accept connection
						AcceptedSocket = ListenSocket.Accept();
					}
					catch (ThreadAbortException)
					{
						break;
					}
					catch
					{
						if (notifier != null)
						{
							StatusCode = IdentServer2.IdentEvent.AcceptFailed;
							StatusText = null;
							try { owner.Invoke(notifier); }
							catch { }
						}
						break;
					}

					// Check for filtered IPs
					if (owner.MatchTrigger(true,
											@"!@" +
												((IPEndPoint)AcceptedSocket.RemoteEndPoint).
												Address.ToString()))
					{
						// clean-up
						try { AcceptedSocket.Shutdown(SocketShutdown.Both); }
						catch (ThreadAbortException)
						{
							break;
						}
						catch
						{
						}
						// Filtered clients are closed without any "150" reply.
						AcceptedSocket.Close();
						AcceptedSocket = null;
						continue;
					}

					// linger until data is sent
					try
					{
						// Close waits up to 2 seconds so that a "150 unavailable" reply can still
						// be delivered.
						AcceptedSocket.SetSocketOption(SocketOptionLevel.Socket,
												 SocketOptionName.Linger,
												 new LingerOption(true, 2));
					}
					catch (ThreadAbortException)
					{
						break;
					}
					catch
					{
						if (notifier != null)
						{
							StatusCode = IdentServer2.IdentEvent.SetOptionFailed;
							StatusText = "Linger";
							try { owner.Invoke(notifier); }
							catch { }
						}
					}

					// Same 5000 ms budget and byte count as in the ident loop. The outer while
					// ends on timeout, a closed or failed read, the first line, or a full buffer.
					int L = 0;						// buffer length (terminator)
					int time = 5000;				// maximum time to wait for data in milliseconds
					int r;							// read
					bool keep_going;

					// wait for the request
					while (true)
					{
						DateTime t = DateTime.Now; 	// for delta time (used to count down maximum waiting time)
						// Timing out or a closed peer leaves the loop without any reply. The
						// cleanup below then closes the socket.
						if (time <= 0 || !AcceptedSocket.Poll(time * RetryDelayMs, SelectMode.SelectRead))
						{
							break;
						}

						// add delta time
						time -= (int)(DateTime.Now - t).TotalMilliseconds;

						// read
						try
						{
							// Reads at most MaxByteBufferSize - L bytes, so L never goes past the
							// buffer length.
							r = AcceptedSocket.Receive(v_buffer, L,
												 MaxByteBufferSize - L,
												 SocketFlags.None);
						}
						catch (ThreadAbortException)
						{
							return;
						}
						catch (Exception e)
						{
							if (notifier != null)
							{
								StatusCode = IdentServer2.IdentEvent.ReceiveFailed;
								StatusText = e.Message;
								try { owner.Invoke(notifier); }
								catch { }
							}
							r = 0;
						}

						if (r <= 0)
							break;

						keep_going = true;
						L += r;
						// Marks the end of the received bytes in the spare slot.
						v_buffer[L] = 0;		// mark for easy conversion to string

						// Search for end of line (EOL)
						for (int p = 0; p < L; p++)
						{
							if (v_buffer[p] == 0x0A)
							{
								// Confirm CRLF end of line and recover EOL byte position
								bool HasCR;

								if (p > 0 && v_buffer[p - 1] == 0x0D)
								{
									HasCR = true;
								}
								else
								{
									HasCR = false;
								}

								// Packetize data
								words = Encoding.Default.GetString(v_buffer, 0,
																   HasCR ? p - 1 : p);
								// The line is split into words. Every branch below needs at least
								// two words, the code and a nick.
								CommandLine v_incoming =
									new CommandLine(words, false, 0);

								recognized = false;
								// A request counts as recognized only when a notifier exists and
								// the command is allowed.
								if (notifier != null && v_incoming.Count > 1)
								{
									// "100 <nick>" starts a chat when ChatEnabled is set. The
									// accepted socket moves into a new DccConnection marked as
									// chat.
									if (v_incoming.Words[0] == "100" && ChatEnabled)
									{
										recognized = true;
										StatusCode = 5;		// incoming chat
										StatusText = null;
										Current =
											new DccConnection(AcceptedSocket,
															v_incoming.
															Words[1], true);
										Connections.Add(Current);		// add new chat

										try
										{
											owner.Invoke(notifier);
										}
										catch { }
									}
									else
										if (v_incoming.Words[0] == "120" &&
											SendEnabled && v_incoming.Count > 3)
									{
										long skip;
										// A resume offset that does not parse becomes 0, and the
										// offer is then turned down below.
										try { skip = long.Parse(v_incoming.Words[2]); }
										catch { skip = 0; }

										// validate file name
										int pos = v_incoming.Rest[3].LastIndexOfAny(new char[]
																					{
																						Path.
																						DirectorySeparatorChar,
																						Path.
																						AltDirectorySeparatorChar
																					});
										string file;
										// Keeps only the text after the last directory separator.
										// "dir/a.txt" gives "a.txt", and a name that ends in a
										// separator, such as "dir/", gives null.
										if (pos == -1)
										{
											file = v_incoming.Rest[3];
										}
										else
										{
											if (pos + 1 < v_incoming.Rest[3].Length)
											{
												file = v_incoming.Rest[3].Substring(pos + 1);
											}
											else
											{
												file = null;
											}
										}

										// Only a positive offset with a usable name is recognized.
										// "120 nick 0 a.txt" or a non-numeric offset falls through
										// to the "150" reply.
										if (skip > 0 && file != null)
										{
											recognized = true;
											StatusCode = 6;		// incoming resume offer
											StatusText = null;
											// The DccConnection takes the socket together with the
											// nick from word 1, the offset and the trimmed file
											// name.
											Current =
												new DccConnection(AcceptedSocket,
																v_incoming.Words[1],
																skip, file);
											Connections.Add(Current);		// add new download (resume offer)

											try
											{
												owner.Invoke(notifier);
											}
											catch { }
										}
									}
								}
								v_incoming.Clear();

								// Any request that was not taken on gets "150 unavailable", and
								// the connection is then closed here.
								if (!recognized)
								{
									string v_w = "150 unavailable\n";
									// The reply bytes are written into the request buffer itself,
									// and r becomes their length.
									r = Encoding.Default.GetBytes(v_w, 0, v_w.Length, v_buffer, 0);

									try
									{
										AcceptedSocket.Send(v_buffer, 0, r, SocketFlags.None);
									}
									catch (ThreadAbortException)
									{
										return;
									}
									catch { }

									// make sure the client gets the rejection message
									try { AcceptedSocket.Shutdown(SocketShutdown.Both); }
									catch (ThreadAbortException)
									{
										return;
									}
									catch { }
									AcceptedSocket.Close();
								}
								// Cleared in both cases, so the cleanup after the loop does not
								// close a socket that now belongs to a DccConnection.
								AcceptedSocket = null;
								keep_going = false;
								break;
							}
						}
						// Stops after the first line or once the buffer is full, even if the full
						// buffer holds no LF.
						if (!keep_going || MaxByteBufferSize <= L)
							break;
					}

					// Reached only when no line was handled, for example on timeout, a closed peer
					// or a full buffer, so the socket is still owned here.
					if (AcceptedSocket != null)
					{
						try { AcceptedSocket.Shutdown(SocketShutdown.Both); }
						catch (ThreadAbortException)
						{
							break;
						}
						catch
						{
						}
						AcceptedSocket.Close();
						AcceptedSocket = null;
					}
				}
			}

			// Event id's
			public class DccEvent
			{
				/// <summary>
				/// Seven distinct event ids, numbered from 0 to 6.
				/// </summary>
				public const int ChatRequest = 0;
				public const int ChatAccepted = 1;
				public const int FileRequest = 2;
				public const int FileAccepted = 3;
				public const int FileProgress = 4;
				public const int FileCompleted = 5;
				public const int FileFailed = 6;
			}

			// Simple Tcp socket
			public class DccConnection
			{
				public string RemoteNick;
				public Socket Socket;
				public bool IsChat;
				public bool IsFileTransfer;
				public string RemoteAddress;	// ip address
				public int RemotePort;
				public long Position;

				public string FilePath;		// filename

				// client connection
				public DccConnection(Socket s, string arg, bool fChat)
				{
					// The remote address and port are read from the socket when the object is
					// built. FindConnection matches on them later.
					Socket = s;
					RemoteNick = arg;
					IsChat = fChat;
					IsFileTransfer = false;
					RemoteAddress = ((IPEndPoint)s.RemoteEndPoint).Address.ToString();
					RemotePort = ((IPEndPoint)s.RemoteEndPoint).Port;
					Position = 0;

					FilePath = null;
				}

				// client connection (resume)
				public DccConnection(Socket s, string arg, long sk, string file)
				{
					Socket = s;
					RemoteNick = arg;
					IsChat = false;
					IsFileTransfer = true;
					RemoteAddress = ((IPEndPoint)s.RemoteEndPoint).Address.ToString();
					RemotePort = ((IPEndPoint)s.RemoteEndPoint).Port;
					// Position starts at the resume offset the peer sent, rather than 0 as for
					// chat.
					Position = sk;

					FilePath = file;
				}

				// close
				public void Close()
				{
					// Calling Close again does nothing to the socket, because Socket is null after
					// the first call.
					if (Socket != null)
					{
						try { Socket.Shutdown(SocketShutdown.Both); }
						catch { }
						Socket.Close();
						Socket = null;
					}

					RemoteNick = null;
					RemoteAddress = null;
					FilePath = null;
				}

				// send
				public int SendLine(string pointer, params object[] o)
				{
					// A null text sends nothing and returns 0.
					if (pointer == null)
						return 0;

					if (o == null)
					{
						// A null argument array that meets a brace gets one empty argument, so
						// "a{0}b" is sent as "ab".
						if (pointer.IndexOf('{') != -1)
							o = new object[] {""};
						else
							o = new object[]{};
					}

					if (Socket != null)
					{
						// With no arguments the text is sent as it is, braces included. Otherwise
						// it goes through string.Format, and a newline is always appended.
						string s = (o.Length ==
							 0 ? pointer : string.Format(pointer, o)) + '\n';

						byte[] buffer = Encoding.Default.GetBytes(s);
						int length = buffer.Length;
						int r = 0;

						try { r = Socket.Send(buffer, 0, length, SocketFlags.None); }
						catch { }

						// Returns the number of bytes Send reports, or 0 if sending threw or the
						// socket was already closed.
						return r;
					}
					return 0;
				}
			};
		}

		public class PendingRequest
		{
			public string File;
			public DateTime ExpiresAt;
			public string Size;

			/// <summary>
			/// The last argument is a number of seconds from now. For example, 30 expires 30 s
			/// after construction, and 0 gives DateTime.MinValue.
			/// </summary>
			public PendingRequest(string file, string size, int DateTimeNow)
			{
				// Set date and time (use minimum value if specified zero)
				ExpiresAt = (DateTimeNow ==
							0 ? DateTime.MinValue : DateTime.Now +
							TimeSpan.FromSeconds(DateTimeNow));
				File = file;
				Size = size;
			}

			public PendingRequest(string file, string size)
			{
				File = file;
				Size = size;
				ExpiresAt = DateTime.MinValue;
			}

			/// <summary>
			/// Size holds the count as text. Text that does not parse as an int counts as 0.
			/// </summary>
			public int GetDownloadCount()
			{
				int count;

				try { count = int.Parse(Size); }
				catch { return 0; }

				return count;
			}

			// increase counter
			public void IncreaseDownloadCount()
			{
				int count = GetDownloadCount() + 1;
				Size = count.ToString();
			}

			// decrease counter
			public void DecreaseDownloadCount()
			{
				// The count can go below zero. "0" becomes "-1", and text that does not parse
				// becomes "-1" as well.
				int count = GetDownloadCount() - 1;
				Size = count.ToString();
			}
		};

		public class TimedCommand
		{
			public string Name;

			public int Limited;
			public int RemainingRuns;
			public int Interval;

			public DateTime LastRun;			// initial time

			public string Command;

			public TimedCommand(string a, int type, int w, string cmd)
			{
				Name = a;
				Limited = type;
				// A type of zero (no limit) gives RemainingRuns zero; any other type is copied
				// into RemainingRuns as is.
				RemainingRuns = (type == 0 ? 0 : type);
				Interval = w;
				this.Command = cmd;

				// LastRun starts at construction time, so the first interval is counted from
				// creation.
				LastRun = DateTime.Now;
			}
		};

		// Tree of open windows
		public partial class ServerView
		{
			/// <summary>
			/// The group nodes below are created on first use and otherwise stay null. Each AddNode
			/// checks them to find where a new group belongs at the top level.
			/// </summary>
			internal IrcControl Panel;
			public TreeNode AllNode;
			public TreeNode QueriesNode;
			public TreeNode DccNode;
			public TreeNode NotifyNode;
			public TreeNode IgnoreNode;
			public TreeNode WatchNode;
			public TreeNode WatchGroupNode;
			public TreeNode LogsNode;
			internal IrcTreeControl View;
			internal TreeNode TempNode;

			/// <summary>
			/// Every overload wraps the window in a ClientContext stored in Tag, inserts the node,
			/// selects it with SelectNode and returns it.
			/// </summary>
			public TreeNode AddNode(NotifyPanel window)
			{
				TreeNode node = new TreeNode(window.Host.HostDock.GetTitle(), window.Host.HostDock.GetImageIndex(), window.Host.HostDock.GetImageIndex());
				node.Tag = new ClientContext(window);

				// Goes at top level, right after TempNode.
				View.ChannelTree.Nodes.Insert(TempNode.Index + 1, node);

				SelectNode(node);
				return node;
			}

			public TreeNode AddNode(IgnorePanel window)
			{
				TreeNode node = new TreeNode(window.Host.HostDock.GetTitle(), window.Host.HostDock.GetImageIndex(), window.Host.HostDock.GetImageIndex());
				node.Tag = new ClientContext(window);

				// Goes after the notify window's node if there is one, otherwise after TempNode.
				View.ChannelTree.Nodes.Insert(
					Panel.notifyWindow != null ? Panel.notifyWindow.Node.Index + 1 : TempNode.Index + 1, node);

				SelectNode(node);
				return node;
			}

			public TreeNode AddNode(LogPanel window)
			{
				TreeNode node = new TreeNode(window.Panel.HostDock.GetTitle(), window.Panel.HostDock.GetImageIndex(), window.Panel.HostDock.GetImageIndex());
				node.Tag = new ClientContext(window);

				// Goes after the ignore window's node, else the notify window's node, else
				// TempNode.
				View.ChannelTree.Nodes.Insert(
					Panel.ignoreWindow != null ? Panel.ignoreWindow.Node.Index + 1 : Panel.notifyWindow !=
					null ? Panel.notifyWindow.Node.Index + 1 : TempNode.Index + 1, node);

				SelectNode(node);
				return node;
			}

			public TreeNode AddNode(IrcConnection window)
			{
				TreeNode node = new TreeNode(window.View.tree.GetTitle(), window.View.tree.GetImageIndex(), window.View.tree.GetImageIndex());
				node.Tag = new ClientContext(window);

				// The loop inserts before the first child whose order is higher, which keeps the
				// children sorted. For orders 1, 3, 5 a new 3 goes after the existing 3 and before
				// 5.
				int id = ((ClientContext)node.Tag).GetOrder();
				bool allocated = false;

				// Keep nodes ordered
				foreach (TreeNode subnode in AllNode.Nodes)
				{
					if (((ClientContext)subnode.Tag).GetOrder() > id)
					{
						AllNode.Nodes.Insert(subnode.Index, node);
						allocated = true;
						break;
					}
				}

				// When no child has a higher order, the node is added at the end.
				if (!allocated)
					AllNode.Nodes.Add(node);

				AllNode.Expand();

				SelectNode(node);
				return node;
			}

			public TreeNode AddNode(ChannelWindow window)
			{
				if (QueriesNode == null)
				{
					// Created on first use and placed directly after AllNode.
					QueriesNode = new TreeNode("Channel", 1, 1);
					View.ChannelTree.Nodes.Insert(AllNode.Index + 1, QueriesNode);
				}

				TreeNode node = new TreeNode(window.View.Node.GetTitle(), window.View.Node.GetImageIndex(), window.View.Node.GetImageIndex());
				node.Tag = new ClientContext(window);

				int id = ((ClientContext)node.Tag).GetOrder();
				bool allocated = false;

				// Keep nodes ordered
				foreach (TreeNode subnode in QueriesNode.Nodes)
				{
					if (((ClientContext)subnode.Tag).GetOrder() > id)
					{
						QueriesNode.Nodes.Insert(subnode.Index, node);
						allocated = true;
						break;
					}
				}

				if (!allocated)
					QueriesNode.Nodes.Add(node);

				QueriesNode.Expand();

				SelectNode(node);
				return node;
			}

			public TreeNode AddNode(QueryWindow window)
			{
				if (DccNode == null)
				{
					// Placed after the nearest earlier group that exists, in the order QueriesNode
					// then AllNode. The groups further down use longer chains of the same kind.
					DccNode = new TreeNode("Query", 2, 2);
					View.ChannelTree.Nodes.Insert(
						QueriesNode != null ? QueriesNode.Index + 1 : AllNode.Index + 1, DccNode);
				}

				TreeNode node = new TreeNode(window.view.HostDock.GetTitle(), window.view.HostDock.GetImageIndex(), window.view.HostDock.GetImageIndex());
				node.Tag = new ClientContext(window);

				int id = ((ClientContext)node.Tag).GetOrder();
				bool allocated = false;

				// Keep nodes ordered
				foreach (TreeNode subnode in DccNode.Nodes)
				{
					if (((ClientContext)subnode.Tag).GetOrder() > id)
					{
						DccNode.Nodes.Insert(subnode.Index, node);
						allocated = true;
						break;
					}
				}

				if (!allocated)
					DccNode.Nodes.Add(node);

				DccNode.Expand();

				SelectNode(node);
				return node;
			}

			public TreeNode AddNode(ChannelListWindow window)
			{
				if (NotifyNode == null)
				{
					NotifyNode = new TreeNode("Channels", 3, 3);
					View.ChannelTree.Nodes.Insert(
						DccNode != null ? DccNode.Index + 1 : QueriesNode !=
						null ? QueriesNode.Index + 1 : AllNode.Index + 1, NotifyNode);
				}

				TreeNode node = new TreeNode(window.view.HostDock.GetTitle(), window.view.HostDock.GetImageIndex(), window.view.HostDock.GetImageIndex());
				node.Tag = new ClientContext(window);

				int id = ((ClientContext)node.Tag).GetOrder();
				bool allocated = false;

				// Keep nodes ordered
				foreach (TreeNode subnode in NotifyNode.Nodes)
				{
					if (((ClientContext)subnode.Tag).GetOrder() > id)
					{
						NotifyNode.Nodes.Insert(subnode.Index, node);
						allocated = true;
						break;
					}
				}

				if (!allocated)
					NotifyNode.Nodes.Add(node);

				NotifyNode.Expand();

				SelectNode(node);
				return node;
			}

			public TreeNode AddNode(ChannelItem window)
			{
				if (IgnoreNode == null)
				{
					IgnoreNode = new TreeNode("Links", 4, 4);
					View.ChannelTree.Nodes.Insert(
						NotifyNode != null ? NotifyNode.Index + 1 : DccNode !=
						null ? DccNode.Index + 1 : QueriesNode != null ? QueriesNode.Index + 1 : AllNode.Index + 1, IgnoreNode);
				}

				TreeNode node = new TreeNode(window.view.HostDock.GetTitle(), window.view.HostDock.GetImageIndex(), window.view.HostDock.GetImageIndex());
				node.Tag = new ClientContext(window);

				int id = ((ClientContext)node.Tag).GetOrder();
				bool allocated = false;

				// Keep nodes ordered
				foreach (TreeNode subnode in IgnoreNode.Nodes)
				{
					if (((ClientContext)subnode.Tag).GetOrder() > id)
					{
						IgnoreNode.Nodes.Insert(subnode.Index, node);
						allocated = true;
						break;
					}
				}

				if (!allocated)
					IgnoreNode.Nodes.Add(node);

				IgnoreNode.Expand();

				SelectNode(node);
				return node;
			}

			public TreeNode AddNode(ButtonItem window)
			{
				if (WatchNode == null)
				{
					// Here the placement chain starts from IgnoreNode. The DccFileItem overload
					// starts from LogsNode instead.
					WatchNode = new TreeNode("DCC", 14, 14);
					View.ChannelTree.Nodes.Insert(
						IgnoreNode != null ? IgnoreNode.Index + 1 : NotifyNode !=
						null ? NotifyNode.Index + 1 : DccNode != null ? DccNode.Index + 1 : QueriesNode !=
						null ? QueriesNode.Index + 1 : AllNode.Index + 1, WatchNode);
				}

				if (WatchGroupNode == null)
				{
					// The "Chat" group is always the first child of WatchNode. Its items are
					// appended in arrival order, not sorted.
					WatchGroupNode = new TreeNode("Chat", 5, 5);
					WatchNode.Nodes.Insert(0, WatchGroupNode);
				}

				TreeNode node = new TreeNode(window.Window.HostDock.GetTitle(), window.Window.HostDock.GetImageIndex(), window.Window.HostDock.GetImageIndex());
				node.Tag = new ClientContext(window);

				WatchGroupNode.Nodes.Add(node);

				WatchGroupNode.Expand();

				SelectNode(node);
				return node;
			}

			public TreeNode AddNode(ChannelList window)
			{
				if (LogsNode == null)
				{
					// LogsNode is placed after WatchNode when that exists. Its entries are
					// appended without sorting.
					LogsNode = new TreeNode("User Window", 6, 6);
					View.ChannelTree.Nodes.Insert(
						WatchNode != null ? WatchNode.Index + 1 : IgnoreNode != null ? IgnoreNode.Index + 1 : NotifyNode !=
						null ? NotifyNode.Index + 1 : DccNode != null ? DccNode.Index + 1 : QueriesNode !=
						null ? QueriesNode.Index + 1 : AllNode.Index + 1, LogsNode);
				}

				TreeNode node = new TreeNode(window.View.HostDock.GetTitle(), window.View.HostDock.GetImageIndex(), window.View.HostDock.GetImageIndex());
				node.Tag = new ClientContext(window);

				LogsNode.Nodes.Add(node);

				LogsNode.Expand();

				SelectNode(node);
				return node;
			}

			public TreeNode AddNode(DccFileItem window)
			{
				if (WatchNode == null)
				{
					// DCC file items go straight under WatchNode, after any children already
					// there, including the "Chat" group.
					WatchNode = new TreeNode("DCC", 14, 14);
					View.ChannelTree.Nodes.Insert(
						LogsNode != null ? LogsNode.Index + 1 : IgnoreNode != null ? IgnoreNode.Index + 1 : NotifyNode !=
						null ? NotifyNode.Index + 1 : DccNode != null ? DccNode.Index + 1 : QueriesNode !=
						null ? QueriesNode.Index + 1 : AllNode.Index + 1, WatchNode);
				}

				TreeNode node = new TreeNode(window.ListPanel.tree.GetTitle(), window.ListPanel.tree.GetImageIndex(), window.ListPanel.tree.GetImageIndex());
				node.Tag = new ClientContext(window);

				WatchNode.Nodes.Add(node);
				WatchNode.Expand();

				SelectNode(node);
				return node;
			}

			public TreeNode AddNode(ChatNode window)
			{
				TreeNode node = new TreeNode(window.Tab.HostDock.GetTitle(), window.Tab.HostDock.GetImageIndex(), window.Tab.HostDock.GetImageIndex());
				node.Tag = new ClientContext(window);

				// Chat nodes sit at top level. They go right after WatchNode if it exists,
				// otherwise after the last group in the chain that exists.
				if (WatchNode == null)
					View.ChannelTree.Nodes.Insert(
						LogsNode != null ? LogsNode.Index + 1 : IgnoreNode != null ? IgnoreNode.Index + 1 : NotifyNode !=
						null ? NotifyNode.Index + 1 : DccNode != null ? DccNode.Index + 1 : QueriesNode !=
						null ? QueriesNode.Index + 1 : AllNode.Index + 1, node);
				else
					View.ChannelTree.Nodes.Insert(WatchNode.Index + 1, node);

				SelectNode(node);
				return node;
			}
		}
	}
}
