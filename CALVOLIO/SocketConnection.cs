/*
 * Runs one TCP connection per instance on a worker thread that either constructor starts, and
 * reports progress through a single callback. Run takes one of three paths: a socket that was
 * already accepted, an outgoing connection (optionally through a SOCKS4, SOCKS5 or HTTP CONNECT
 * proxy, optionally wrapped in TLS), or a listener that binds locally or asks a SOCKS server to
 * BIND. Each path that succeeds ends in a shared receive loop, which delivers whole lines or raw
 * buffers until the peer closes. Each event sets StatusCode and StatusText and then calls
 * Control.Invoke. Sending runs on the caller's thread, and only while State is Connected.
 */
using System;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using System.Threading;
using CALVOLIO;

namespace CALVOLIO {
	/// <summary>
	/// Thread-driven network connection class for reliable byte transmission over TCP/IP.
	/// 
	/// This class also has a built-in support for client-side and server-side SOCKS4 and SOCKS5 firewalls, as well as client-side HTTP tunnels (proxy servers).
	/// </summary>
	internal class SocketConnection {

		/// <summary>
		/// The receive loops never read more than this many bytes into buffer. The array is one
		/// byte longer so that a zero terminator still fits after a full buffer.
		/// </summary>
		private const int BufferSize = 32768;	// Connection thread buffer length.
		/// <summary>
		/// Every event is marshalled through this control's Invoke. The constructors drop the
		/// callback when it is null, so without a control no events are raised at all.
		/// </summary>
		private Control control;
		/// <summary>
		/// The receive loop reads this on every pass, so a change takes effect with the next
		/// received data. It also decides whether SendFormatted appends '\n'.
		/// </summary>
		public bool LineMode;	// Line switch.
		/// <summary>
		/// Holds a ProxyType value. The constructors force it to None unless a proxy host is given
		/// and the proxy port is positive, so ProxyHost is non-null wherever ProxyMode is not None.
		/// </summary>
		public int ProxyMode;	// Proxy type.
		public string ProxyHost;	// SOCKS firewall or HTTP tunnel host.
		/// <summary>
		/// Run fills this in once the proxy host is resolved. The SOCKS bind path falls back on it
		/// when the proxy reports an all-zero listening address.
		/// </summary>
		public IPAddress ProxyAddress;	// SOCKS firewall or HTTP tunnel IP address.
		public int ProxyPort;	// SOCKS firewall or HTTP tunnel port.
		public string ProxyUser;	// SOCKS firewall or HTTP tunnel user name.
		public string ProxyPassword;	// SOCKS firewall or HTTP tunnel password.
		/// <summary>
		/// Holds a ConnectionState value. SendFormatted and SendBytes send nothing until Run sets
		/// it to Connected.
		/// </summary>
		public int State;	// Connection status.
		public bool IsListener;	// Constructor mode: false = new outgoing connection, true = new server-side connection.
		/// <summary>
		/// The first constructor forces this to false for listeners, and the second constructor
		/// sets it to false. When it is true, SecureSocket carries the connection, and DataSocket
		/// is only filled in after TLS succeeds.
		/// </summary>
		public bool UseSsl;	// SSL flag.
		public string RemoteHost;	// Constructor mode: false = target host, true = listening address.
		public int RemotePort;	// Constructor mode: false = target port, true = listening starting port.
		/// <summary>
		/// Negative input is stored as 0, which means that only RemotePort itself is tried.
		/// </summary>
		public int PortRange;	// Constructor mode: false = un-used, true = listening port range.
		/// <summary>
		/// Holds the result of the last Dns.Resolve on the connect host or the proxy host. Only the
		/// first address in its list is used.
		/// </summary>
		public IPHostEntry HostEntry;	// Hostname to IP address resolution entry.
		public SecureSocket SecureSocket;	// SSL socket.
		public Socket DataSocket;	// Network connection socket.
		public Socket ListenSocket;	// Server-side listening socket.
		/// <summary>
		/// For listeners, this is the address and port a peer should connect to: either the locally
		/// bound port or the one the SOCKS server reports.
		/// </summary>
		public IPEndPoint LocalEndPoint;	// Local post-connection bind address and port.
		/// <summary>
		/// For outgoing connections, this is the endpoint that is actually dialled, so it holds the
		/// proxy's endpoint when a proxy is set. For listeners, it is the peer that connected.
		/// </summary>
		public IPEndPoint RemoteEndPoint;	// Target or connecting address and port.
		private int receiveBufferSize;	// Receive buffers length.
		private int sendBufferSize;	// Send buffers length.
		public bool KeepAlive;	// Keep-alive flag.
		/// <summary>
		/// Invoked after StatusCode and StatusText are set. A null value suppresses all events,
		/// which is how Disconnect silences the thread before tearing it down.
		/// </summary>
		private MethodInvoker handler;	// Event callback.
		private Thread thread;	// Connection thread.
		/// <summary>
		/// This field and StatusText are overwritten before each event. Control.Invoke waits for
		/// the handler, so the handler must read them during its own call, before the worker thread
		/// moves on.
		/// </summary>
		public int StatusCode;	// Event type.
		public string StatusText;	// Event string.
		/// <summary>
		/// Handshakes and the receive loop share this buffer. For a raw DataReceived event, the
		/// handler reads buffer[0..BufferedCount), and the buffer is reused only after the handler
		/// returns.
		/// </summary>
		public byte[] buffer;	// Receive buffers.
		/// <summary>
		/// Counts the valid bytes at the front of buffer. Reads append after it, and it is reset to
		/// 0 once the data has been consumed.
		/// </summary>
		public int BufferedCount;	// Receive buffer index.

		public static bool IsIpAddress(string text) {	// Rough IPv4 address check: digits and exactly three dots.
			int a = 0;

			foreach (char c in text) {
				if (c == '.') {
					a++;
				} else if (!Char.IsDigit(c)) {
					return false;
				}
			}

			// Texts with two dots or with four dots, such as '1.2.3' or '1.2.3.4.5', return false,
			// so the callers treat them as host names and send them to Dns.Resolve.
			return (a == 3);
		}

		/// <summary>
		/// Stores the settings and then starts Run on a new thread straight away, so every field
		/// Run reads must be set before thread.Start. incoming selects the listener path. For a
		/// listener, host is an optional IPv4 bind address and port is the first port to try.
		/// Otherwise, host and port name the target.
		/// </summary>
		public SocketConnection(Control owner, MethodInvoker callback, int so_rcvbuff, int so_sndbuff, bool keepalive, bool line, int proxy, string proxyhost, int proxyport, string proxyuser, string proxypassword, bool incoming, bool ssl, string host, int port, int range) {	// Listening or outgoing connection.
			control = owner;
			LineMode = line;
			ProxyHost = proxyhost;
			ProxyAddress = null;
			ProxyPort = proxyport;
			ProxyUser = proxyuser;
			ProxyPassword = proxypassword;
			// For example, proxy type 1 with a null host, or with a port of 0, ends up as
			// ProxyMode 0, and the connection goes direct.
			ProxyMode = (ProxyHost != null && ProxyPort > 0 ? proxy : 0);
			IsListener = incoming;
			// Listeners never use TLS, whatever ssl says.
			UseSsl = (incoming ? false : ssl);
			RemoteHost = host;
			RemotePort = port;
			PortRange = (range >= 0 ? range : 0);
			SecureSocket = null;
			DataSocket = null;
			ListenSocket = null;
			LocalEndPoint = null;
			RemoteEndPoint = null;
			HostEntry = null;
			// The callback is kept only when there is a control to invoke it through.
			handler = (control != null ? callback : null);
			receiveBufferSize = so_rcvbuff;
			sendBufferSize = so_sndbuff;
			KeepAlive = keepalive;
			StatusCode = ConnectionStatus.Closed;	// Reseting event type.
			StatusText = null;	// Reseting event string.
			// The spare byte past BufferSize lets the loops write a zero at buffer[BufferedCount]
			// even when BufferSize bytes are buffered.
			buffer = new byte[BufferSize + 1];
			BufferedCount = 0;

			thread = new Thread(new ThreadStart(Run));
			if (incoming) {
				thread.Name = "Listening";
			} else {
				thread.Name = String.Format("{0}:{1}", host, port);
			}
			thread.Start();
		}

		/// <summary>
		/// Wraps a socket that was already accepted elsewhere. Run sees DataSocket already set and
		/// goes straight to socket options and the receive loop. sock must already be connected,
		/// because its RemoteEndPoint is read here to name the peer and the thread.
		/// </summary>
		public SocketConnection(Control owner, MethodInvoker callback, int so_rcvbuff, int so_sndbuff, bool keepalive, bool line, Socket sock) {	// Accepted connection.
			control = owner;
			LineMode = line;
			ProxyHost = null;
			ProxyAddress = null;
			ProxyPort = 0;
			ProxyUser = null;
			ProxyPassword = null;
			ProxyMode = 0;
			IsListener = false;
			UseSsl = false;
			// RemoteHost and RemotePort only describe the peer here. This path never resolves or
			// dials them.
			RemoteHost = ((IPEndPoint)sock.RemoteEndPoint).Address.ToString();
			RemotePort = ((IPEndPoint)sock.RemoteEndPoint).Port;
			PortRange = 0;
			SecureSocket = null;
			DataSocket = sock;
			ListenSocket = null;
			LocalEndPoint = null;
			RemoteEndPoint = null;
			HostEntry = null;
			handler = (control != null ? callback : null);
			receiveBufferSize = so_rcvbuff;
			sendBufferSize = so_sndbuff;
			KeepAlive = keepalive;
			StatusCode = ConnectionStatus.Closed;	// Reseting event type.
			StatusText = null;	// Reseting event string.
			buffer = new byte[BufferSize + 1];
			BufferedCount = 0;

			thread = new Thread(new ThreadStart(Run));
			thread.Name = String.Format("{0}:{1}", RemoteHost, RemotePort);
			thread.Start();
		}

		/// <summary>
		/// The callback is cleared first, so nothing raised during the abort or the closes reaches
		/// the owner. The optional message is sent before the abort, while State is still
		/// Connected, because SendBytes sends nothing otherwise. Errors from Shutdown are ignored,
		/// but Close always runs, and each socket field is nulled.
		/// </summary>
		public void Disconnect(string message, params object[] args) {	// Stops the connection thread and closes the underlying sockets.
			handler = null;	// Clearing the event callback.
			if (message != null) {
				SendFormatted(message, args);	// Optionally send a shutdown message for the socket.
			}

			// Only a live thread is aborted. Each step of Run catches ThreadAbortException
			// separately and returns without raising an event.
			if (thread != null && thread.IsAlive) {
				thread.Abort();
				thread = null;
			}
			if (SecureSocket != null) {	// SSL socket.
				try {
					SecureSocket.SecureShutdown(SocketShutdown.Both);
				} catch {}
				SecureSocket.SecureClose();
				SecureSocket = null;
			}
			if (DataSocket != null) {
				try {
					DataSocket.Shutdown(SocketShutdown.Both);
				} catch {}
				DataSocket.Close();
				DataSocket = null;
			}
			if (ListenSocket != null) {
				try {
					ListenSocket.Shutdown(SocketShutdown.Both);
				} catch {}
				ListenSocket.Close();
				ListenSocket = null;
			}
		}

		/// <summary>
		/// Closes without sending a parting message.
		/// </summary>
		public void Disconnect() {
			Disconnect(null);
		}

		/// <summary>
		/// Sends a formatted text string, followed by a line feed in line mode.
		/// </summary>
		/// <returns>Returns number of transmitted bytes.</returns>
		public int SendFormatted(string format, params object[] o) {
			if (format == null) {
				return 0;
			} else {
				// A null argument array, such as a single null passed as the argument, becomes
				// {""} when the format contains a brace, so '{0}' formats as empty text. Otherwise
				// it becomes an empty array.
				if (o == null) {
					if (format.IndexOf('{') != -1) {
						o = new object[] {""};
					} else {
						o = new object[] {};
					}
				}

				if (State == ConnectionState.Connected) {
					string text;
					if (!LineMode) {
						// With no arguments, the format is sent verbatim, so braces in it are not
						// treated as placeholders.
						text = (o.Length == 0 ? format : String.Format(format, o));
					} else {
						// Example in line mode: the format 'PING {0}' with the argument 'x' sends
						// the bytes of 'PING x\n'. No CR is added.
						text = String.Concat(o.Length == 0 ? format : String.Format(format, o), '\n');
					}

					// The text is encoded with Encoding.Default, the same encoding the receive
					// loop uses to decode lines. The array is sized to the exact encoded byte
					// count.
					byte[] ba = new byte[Encoding.Default.GetByteCount(text)];
					int length = Encoding.Default.GetBytes(text, 0, text.Length, ba, 0);

					// Returns whatever SendBytes reports, which can be fewer bytes than were
					// encoded, or 0 on failure.
					return SendBytes(ba, length);
				} else {
					return 0;
				}
			}
		}

		/// <summary>
		/// Writes length bytes from the start of data, on the caller's thread, and goes through
		/// SecureSend when UseSsl is set. Any exception is swallowed and reported as 0 bytes, the
		/// same value that sending while not connected returns, so the return value alone cannot
		/// tell the two cases apart. No event is raised.
		/// </summary>
		public int SendBytes(byte[] data, int length) {
			if (State == ConnectionState.Connected) {
				int a = 0;
				try {
					if (!UseSsl) {
						a = DataSocket.Send(data, 0, length, SocketFlags.None);
					} else {
						a = SecureSocket.SecureSend(data, 0, length, SocketFlags.None);
					}
				} catch {}
				return a;
			} else {
				return 0;
			}
		}

		public void SetLineMode(bool line) {	// Line switch setter.
			LineMode = line;
		}

		/// <summary>
		/// The first test tells the three paths apart: a socket given to the accepted-connection
		/// constructor, an outgoing connection, or a listener. A successful path sets State to
		/// Connected, raises Established and falls into the receive loop at the end. A failure
		/// raises its event and returns, which ends the thread. ThreadAbortException is caught
		/// apart from other exceptions at each step, so an abort is never reported as a failure.
		/// </summary>
		private void Run() {	// Connection thread.
			int count;	// Transferred byte count.
			// Carries the latest exception message or proxy reply text into the Error,
			// Disconnected or Closed event. It can still be null, for example when a peer closes
			// without sending a reply.
			string error = null;	// Error or reply message.
			string proxyText;
			string location;

			// Only the second constructor sets a socket before the thread starts, so this branch
			// is the accepted-connection path.
			if ((DataSocket != null) || (SecureSocket != null)) {	// Accepted connection.
				try {
					if (!UseSsl) {
						DataSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer, receiveBufferSize);
					} else {
						SecureSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer, receiveBufferSize);
					}
				} catch (ThreadAbortException) {
					return;
				} catch {
					if (handler != null) {
						StatusCode = ConnectionStatus.OptionFailed;
						StatusText = "ReceiveBuffer";
						try {
							control.Invoke(handler);
						} catch {}
					}
				}
				try {
					if (!UseSsl) {
						DataSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendBuffer, sendBufferSize);
					} else {
						SecureSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendBuffer, sendBufferSize);
					}
				} catch (ThreadAbortException) {
					return;
				} catch {
					if (handler != null) {
						StatusCode = ConnectionStatus.OptionFailed;
						StatusText = "SendBuffer";
						try {
							control.Invoke(handler);
						} catch {}
					}
				}
				if (KeepAlive) {
					try {
						if (!UseSsl) {
							DataSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, 1);
						} else {
							SecureSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, 1);
						}
					} catch (ThreadAbortException) {
						return;
					} catch {
						if (handler != null) {
							StatusCode = ConnectionStatus.OptionFailed;
							StatusText = "KeepAlive";
							try {
								control.Invoke(handler);
							} catch {}
						}
					}
				}
				try {
					if (!UseSsl) {
						DataSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Linger, new LingerOption(true, 2));	// Timeout of 2 seconds for linger.
					} else {
						SecureSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Linger, new LingerOption(true, 2));
					}
				} catch (ThreadAbortException) {
					return;
				} catch {
					if (handler != null) {
						StatusCode = ConnectionStatus.OptionFailed;
						StatusText = "Linger";
						try {
							control.Invoke(handler);
						} catch {}
					}
				}

				// The literal 2 matches ConnectionState.Connected. From here on, SendBytes will
				// send.
				State = 2;	// "CONNECTED".

				if (handler != null) {
					StatusCode = ConnectionStatus.Established;
					StatusText = null;
					try {
						control.Invoke(handler);
					} catch {}
				}
			} else if (!IsListener) {	// New client-side connection.
				IPAddress targetAddress = null;	// SOCKS target IP address.
				string connectHost;
				int connectPort;

				// State stays Idle while names are resolved, so sends are refused during this
				// time.
				State = ConnectionState.Idle;

				// Both SOCKS connect requests built below carry the target as four IPv4 bytes, so
				// the target must be resolved here first. An HTTP proxy receives the name itself
				// in CONNECT, so it needs no local lookup.
				if (ProxyMode == ProxyType.Socks4 || ProxyMode == ProxyType.Socks5) {
					if (IsIpAddress(RemoteHost)) {
						try {
							targetAddress = IPAddress.Parse(RemoteHost);
						} catch (ThreadAbortException) {
							return;
						} catch {
							if (handler != null) {
								StatusCode = ConnectionStatus.ResolveFailed;
								StatusText = RemoteHost;
								try {
									control.Invoke(handler);
								} catch {}
							}

							return;
						}
					} else {
						IPHostEntry targetEntry;
						try {
							targetEntry = Dns.Resolve(RemoteHost);
						} catch (ThreadAbortException) {
							return;
						} catch {
							if (handler != null) {
								StatusCode = ConnectionStatus.ResolveFailed;
								StatusText = RemoteHost;
								try {
									control.Invoke(handler);
								} catch {}
							}

							return;
						}

						// Only the first address of the entry is used. The requests below copy
						// four bytes from it.
						targetAddress = targetEntry.AddressList[0];
					}
				}
				// The TCP connection goes to the proxy when a proxy is set, and to the target
				// otherwise.
				if (ProxyMode == ProxyType.None) {
					connectHost = RemoteHost;
					connectPort = RemotePort;
				} else {
					connectHost = ProxyHost;
					connectPort = ProxyPort;
				}

				IPAddress address;	// Address to connect to.

				if (IsIpAddress(connectHost)) {
					try {
						address = IPAddress.Parse(connectHost);
					} catch (ThreadAbortException) {
						return;
					} catch {
						if (handler != null) {
							StatusCode = ConnectionStatus.ResolveFailed;
							StatusText = connectHost;
							try {
								control.Invoke(handler);
							} catch {}
						}

						return;
					}

					if (ProxyMode != ProxyType.None) {
						ProxyAddress = address;
					}
					RemoteEndPoint = new IPEndPoint(address, connectPort);
				} else {
					try {
						HostEntry = Dns.Resolve(connectHost);
					} catch (ThreadAbortException) {
						return;
					} catch {
						if (handler != null) {
							StatusCode = ConnectionStatus.ResolveFailed;
							StatusText = connectHost;
							try {
								control.Invoke(handler);
							} catch {}
						}

						return;
					}

					if (ProxyMode != ProxyType.None) {
						ProxyAddress = HostEntry.AddressList[0];
					}
					RemoteEndPoint = new IPEndPoint(HostEntry.AddressList[0], connectPort);
				}

				State = 1;	// "CONNECTING".

				if (handler != null) {
					// This first progress event tells the owner whether the socket is heading for
					// the target itself or for a proxy.
					StatusCode = (ProxyMode == ProxyType.None ? ConnectionStatus.Negotiating : ConnectionStatus.ProxyConnecting);
					StatusText = null;
					try {
						control.Invoke(handler);
					} catch {}
				}

				// Exactly one of DataSocket and SecureSocket is created here, according to UseSsl,
				// and every later call picks the same one. With TLS, the proxy handshake uses the
				// plain Send and Receive calls on this socket. SecureReceive is used only after
				// Negotiate.
				if (!UseSsl) {
					DataSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
				} else {
					SecureSocket = new SecureSocket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp, SecureSocket.SecureProtocol.Tls);
				}
				try {
					if (!UseSsl) {
						DataSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer, receiveBufferSize);
					} else {
						SecureSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer, receiveBufferSize);
					}
				} catch (ThreadAbortException) {
					return;
				} catch {
					if (handler != null) {
						StatusCode = ConnectionStatus.OptionFailed;
						StatusText = "ReceiveBuffer";
						try {
							control.Invoke(handler);
						} catch {}
					}
				}
				try {
					if (!UseSsl) {
						DataSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendBuffer, sendBufferSize);
					} else {
						SecureSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendBuffer, sendBufferSize);
					}
				} catch (ThreadAbortException) {
					return;
				} catch {
					if (handler != null) {
						StatusCode = ConnectionStatus.OptionFailed;
						StatusText = "SendBuffer";
						try {
							control.Invoke(handler);
						} catch {}
					}
				}
				if (KeepAlive) {
					try {
						if (!UseSsl) {
							DataSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, 1);
						} else {
							SecureSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, 1);
						}
					} catch (ThreadAbortException) {
						return;
					} catch {
						if (handler != null) {
							StatusCode = ConnectionStatus.OptionFailed;
							StatusText = "KeepAlive";
							try {
								control.Invoke(handler);
							} catch {}
						}
					}
				}
				try {
					if (!UseSsl) {
						DataSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Linger, new LingerOption(true, 2));	// Timeout of 2 seconds for linger.
					} else {
						SecureSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Linger, new LingerOption(true, 2));
					}
				} catch (ThreadAbortException) {
					return;
				} catch {
					if (handler != null) {
						StatusCode = ConnectionStatus.OptionFailed;
						StatusText = "Linger";
						try {
							control.Invoke(handler);
						} catch {}
					}
				}
				// Connect blocks this thread until the TCP connection succeeds or fails. A failure
				// is reported as ConnectFailed, with the host followed by the port in parentheses,
				// for example 'proxyhost (1080)', and it ends the thread.
				try {
					if (!UseSsl) {
						DataSocket.Connect(RemoteEndPoint);
					} else {
						SecureSocket.Connect(RemoteEndPoint);
					}
				} catch (ThreadAbortException) {
					return;
				} catch {
					if (handler != null) {
						StatusCode = ConnectionStatus.ConnectFailed;
						StatusText = connectHost + " (" + connectPort.ToString() + ')';
						try {
							control.Invoke(handler);
						} catch {}
					}

					return;
				}

				// Each handshake below leaves handshaken false unless the proxy grants the tunnel.
				// In that case, error holds the reason.
				if (ProxyMode != ProxyType.None) {	// Proxy handshake.
					if (handler != null) {
						StatusCode = ConnectionStatus.ProxyConnected;
						StatusText = null;
						try {
							control.Invoke(handler);
						} catch {}
					}

					bool handshaken = false;

					if (ProxyMode == ProxyType.Http) {	// HTTP proxy tunnel handshake.
						if ((ProxyUser != null) || (ProxyPassword != null)) {
							// Either credential alone is enough to add the header. A null part
							// concatenates as empty text, so the user 'u' with a null password
							// encodes 'u:'.
							proxyText = "CONNECT " + RemoteHost + ':' + RemotePort.ToString() + " HTTP/1.0\r\nProxy-Authorization: Basic " + Convert.ToBase64String(Encoding.Default.GetBytes(ProxyUser + ':' + ProxyPassword)) + "\r\n\r\n";	// Proxy authentification is performed by "basic authentication" header parameters.
						} else {
							proxyText = "CONNECT " + RemoteHost + ':' + RemotePort.ToString() + " HTTP/1.0\r\n\r\n";
						}

						// The request is encoded into the shared buffer. Send failures are ignored
						// here and show up as a failed or empty receive below.
						count = Encoding.Default.GetBytes(proxyText, 0, proxyText.Length, buffer, 0);
						try {
							if (!UseSsl) {
								DataSocket.Send(buffer, 0, count, SocketFlags.None);
							} else {
								SecureSocket.Send(buffer, 0, count, SocketFlags.None);
							}
						} catch (ThreadAbortException) {
							return;
						} catch {}

						if (handler != null) {
							StatusCode = ConnectionStatus.Negotiating;
							StatusText = null;
							try {
								control.Invoke(handler);
							} catch {}
						}

						BufferedCount = 0;

						// The proxy's reply is accumulated until it contains a '\n'. The first
						// line, without its CR, ends up in proxyText. A count of 0 or an error ends
						// the loop with proxyText possibly still null, which count > 0 below screens
						// out.
						do {	// Until the first "\n", or an error code.
							try {
								if (!UseSsl) {
									// Each read is limited to the free space left after
									// BufferedCount, so the accumulated reply can never pass
									// BufferSize.
									count = DataSocket.Receive(buffer, BufferedCount, BufferSize - BufferedCount, SocketFlags.None);
								} else {
									count = SecureSocket.Receive(buffer, BufferedCount, BufferSize - BufferedCount, SocketFlags.None);
								}
							} catch (ThreadAbortException) {
								return;
							} catch (Exception e1) {
								error = e1.Message;
								count = 0;
							}

							if (count <= 0) {
								break;
							}

							BufferedCount += count;
							buffer[BufferedCount] = 0x00;

							proxyText = null;
							for (int h = 0; h < BufferedCount; h++) {
								if (buffer[h] == '\n') {
									bool hasCr;
									if (h > 0 && buffer[h - 1] == '\r') {
										hasCr = true;
									} else {
										hasCr = false;
									}

									proxyText = Encoding.Default.GetString(buffer, 0, hasCr ? h - 1 : h);
									break;
								}
							}
						} while (proxyText == null);

						if (count > 0) {	// Reply line received.
							// Only a status line that begins exactly with 'HTTP/1.0 ' and has
							// something after that prefix is examined. Any other line gives
							// 'Invalid reply'.
							if (proxyText.StartsWith("HTTP/1.0 ") && proxyText.Length > 9) {
								int code;

								try {
									// Example: 'HTTP/1.0 200 Connection established' yields
									// Substring(9, 3) = '200'. A line too short for three
									// characters, or a code that is not numeric, throws, and the
									// code becomes -1, which falls to the last branch.
									code = Int32.Parse(proxyText.Substring(9, 3));
								} catch {
									code = -1;
								}

								if (code == 200) {	// Handshake success.
									// On success the buffer is cleared, so the receive loop starts
									// empty.
									BufferedCount = 0;
									handshaken = true;
								} else if (code == 302) {	// Proxy redirect.
									// A redirect still fails the handshake. The whole buffered
									// reply is rescanned for a Location header so that its target
									// can be shown in the error text.
									proxyText = Encoding.Default.GetString(buffer, 0, BufferedCount);
									int h = proxyText.IndexOf("Location: ");
									if (h != -1) {	// Redirect header found.
										// The value starts 10 characters after the match, which is
										// the length of 'Location: '. It runs up to the next '\n',
										// and a trailing CR is trimmed.
										int x = proxyText.IndexOf("\n", h + 10);
										if (x != -1) {	// Redirect URL end found.
											location = proxyText.Substring(h + 10, x - (h + 10)).TrimEnd('\r');
											error = "Redirect: " + location;
										} else {	// Invalid redirect header.
											error = "Invalid redirection";
										}
									} else {	// Invalid redirect result.
										error = "Invalid redirection";
									}
								} else if (code == 401 || code == 407) {	// Authorization required.
									// The wording depends on whether credentials were sent with
									// the request.
									if (ProxyUser != null || ProxyPassword != null) {
										error = "Authentification failed";
									} else {
										error = "Authentification required";
									}
								} else {	// Other errors.
									// Example: the status line 'HTTP/1.0 403 Forbidden' gives the
									// error '403 Forbidden'.
									error = proxyText.Substring(9);
								}
							} else {	// Invalid reply.
								error = "Invalid reply";
							}
						}
					} else if (ProxyMode == ProxyType.Socks4) {	// SOCKS4 handshake.
						// Request layout: version 4, command 1 (connect), the port high byte then
						// low byte, the four target address bytes, then the user ID and a zero
						// byte. Example: port 6667 gives 0x1A and 0x0B.
						buffer[0] = 0x04;	// SOCKS version.
						buffer[1] = 0x01;	// SOCKS command.
						buffer[2] = (byte)((RemotePort >> 8) & 0xFF);	// Target port.
						buffer[3] = (byte)(RemotePort & 0xFF);	// Target port.
						Array.Copy(targetAddress.GetAddressBytes(), 0, buffer, 4, 4);	// Target IP.
						if (ProxyUser != null) {
							// count is the number of user ID bytes encoded at offset 8. After 8 is
							// added, count points just past the user ID, where the terminating
							// zero goes.
							count = Encoding.Default.GetBytes(ProxyUser, 0, ProxyUser.Length, buffer, 8);
						} else {
							count = 0;
						}
						count += 8;
						buffer[count++] = 0x00;	// User ID ends with a null.

						try {
							if (!UseSsl) {
								DataSocket.Send(buffer, 0, count, SocketFlags.None);
							} else {
								SecureSocket.Send(buffer, 0, count, SocketFlags.None);
							}
						} catch (ThreadAbortException) {
							return;
						} catch {}

						if (handler != null) {
							StatusCode = ConnectionStatus.Negotiating;
							StatusText = null;
							try {
								control.Invoke(handler);
							} catch {}
						}

						BufferedCount = 0;

						do {	// Until the first 2 bytes or an error code.
							try {
								if (!UseSsl) {
									count = DataSocket.Receive(buffer, BufferedCount, BufferSize - BufferedCount, SocketFlags.None);
								} else {
									count = SecureSocket.Receive(buffer, BufferedCount, BufferSize - BufferedCount, SocketFlags.None);
								}
							} catch (ThreadAbortException) {
								return;
							} catch (Exception e2) {
								error = e2.Message;
								count = 0;
							}

							if (count <= 0) {
								break;
							}

							BufferedCount += count;
							buffer[BufferedCount] = 0x00;
						} while (BufferedCount < 2);	// OK and error messages are of a minimum and equal length of 2 bytes.

						// count is positive only when the loop stopped because two bytes had
						// arrived. A closed or failed socket leaves handshaken false, with error
						// holding the exception text or null.
						if (count > 0) {
							// Only the second reply byte, the status code, is examined.
							if (buffer[1] == 0x5B) {	// Request rejected or failed.
								error = "Connection failed";
							} else if (buffer[1] == 0x5C) {	// Request failed because the remote client was not running identd.
								error = "Identd not running";
							} else if (buffer[1] == 0x5D) {	// Request failed because identd reported a different user ID.
								error = "Identd response does not match user name";
							} else if (buffer[1] == 0x5A) {	// Connection successful.
								BufferedCount = 0;
								handshaken = true;
							} else {	// Undocumented error.
								error = "Error " + buffer[1];
							}
						}
					} else if (ProxyMode == ProxyType.Socks5) {	// SOCKS5 handshake.
						// step tracks the exchange: 0 waits for the method choice, 1 waits for the
						// username/password result, and 2 waits for the reply to the connect
						// request. replied records that a request reply arrived.
						int step = 0;
						bool replied = false;

						count = 0;
						buffer[count++] = 0x05;	// SOCKS version.
						// The username/password method is offered only when at least one
						// credential is set.
						if (ProxyUser != null || ProxyPassword != null) {
							buffer[count++] = 0x02;	// Method count.
							buffer[count++] = 0x00;	// No authentification method.
							buffer[count++] = 0x02;	// "Username/Password" authentification method.
						} else {
							buffer[count++] = 0x01;	// Method count.
							buffer[count++] = 0x00;	// No authentification method.
						}

						try {
							if (!UseSsl) {
								DataSocket.Send(buffer, 0, count, SocketFlags.None);
							} else {
								SecureSocket.Send(buffer, 0, count, SocketFlags.None);
							}
						} catch (ThreadAbortException) {
							return;
						} catch {}

						BufferedCount = 0;

						// Every reply is examined only through its second byte, so each pass waits
						// for at least two bytes and then acts on the current step. After sending
						// the next message, it resets BufferedCount and continues to collect the
						// next reply.
						while (true) {	// Until the request reply or an error code.
							try {
								if (!UseSsl) {
									count = DataSocket.Receive(buffer, BufferedCount, BufferSize - BufferedCount, SocketFlags.None);
								} else {
									count = SecureSocket.Receive(buffer, BufferedCount, BufferSize - BufferedCount, SocketFlags.None);
								}
							} catch (ThreadAbortException) {
								return;
							} catch (Exception e3) {
								error = e3.Message;
								count = 0;
							}

							if (count <= 0) {
								break;
							}

							BufferedCount += count;
							buffer[BufferedCount] = 0x00;

							if (BufferedCount >= 2) {
								if (step == 0) {	// Resolve authentification.
									if (buffer[1] == 0x00) {	// Authentification not requiered, send request.
										step = 2;
										// The request is version 5, command 1 (connect), reserved
										// 0, and address type 1 (IPv4), followed by the four
										// address bytes and the port high byte first: 10 bytes in
										// all.
										buffer[0] = 0x05;	// SOCKS version.
										buffer[1] = 0x01;	// SOCKS command.
										buffer[2] = 0x00;	// Reserved byte.
										buffer[3] = 0x01;	// IPv4 address type.
										Array.Copy(targetAddress.GetAddressBytes(), 0, buffer, 4, 4);	// Target IP.
										buffer[8] = (byte)((RemotePort >> 8) & 0xFF);	// Target port.
										buffer[9] = (byte)(RemotePort & 0xFF);	// Target port.

										try {
											if (!UseSsl) {
												DataSocket.Send(buffer, 0, 10, SocketFlags.None);
											} else {
												SecureSocket.Send(buffer, 0, 10, SocketFlags.None);
											}
										} catch (ThreadAbortException) {
											return;
										} catch {}

										// Negotiating is raised only after the connect request
										// itself has been sent.
										if (handler != null) {
											StatusCode = ConnectionStatus.Negotiating;
											StatusText = null;
											try {
												control.Invoke(handler);
											} catch {}
										}

										BufferedCount = 0;
										continue;
									} else if (buffer[1] == 0x02) {	// Authentification requiered.
										step = 1;
										count = 0;
										// The sub-negotiation message is version 1, the user
										// length, the user bytes, the password length, and the
										// password bytes. A missing credential is sent with a
										// length of 0.
										buffer[count++] = 0x01;	// Password authentification sub-protocol version.
										if (ProxyUser != null) {
											buffer[count++] = (byte)ProxyUser.Length;	// User name length.
											count += Encoding.Default.GetBytes(ProxyUser, 0, ProxyUser.Length, buffer, count);	// User name.
										} else {
											buffer[count++] = 0x00;	// User name length.
										}
										if (ProxyPassword != null) {
											buffer[count++] = (byte)ProxyPassword.Length;	// Password length.
											count += Encoding.Default.GetBytes(ProxyPassword, 0, ProxyPassword.Length, buffer, count);	// Password.
										} else {
											buffer[count++] = 0x00;	// Password length.
										}

										try {
											if (!UseSsl) {
												DataSocket.Send(buffer, 0, count, SocketFlags.None);
											} else {
												SecureSocket.Send(buffer, 0, count, SocketFlags.None);
											}
										} catch (ThreadAbortException) {
											return;
										} catch {}

										BufferedCount = 0;
										continue;
									} else if (ProxyUser == null && ProxyPassword == null) {
										error = "Authentification required";
										break;
									} else {
										error = "Authentification method not supported";
										break;
									}
								} else if (step == 1) {	// Resolve sent authentification.
									// The authentication result is judged by its second byte, and
									// 0x00 means success.
									if (buffer[1] == 0x00) {	// Authentification succeeded, send request.
										step = 2;
										buffer[0] = 0x05;	// SOCKS version.
										buffer[1] = 0x01;	// SOCKS command.
										buffer[2] = 0x00;	// Reserved byte.
										buffer[3] = 0x01;	// IPv4 address type.
										Array.Copy(targetAddress.GetAddressBytes(), 0, buffer, 4, 4);	// Target IP.
										buffer[8] = (byte)((RemotePort >> 8) & 0xFF);	// Target port.
										buffer[9] = (byte)(RemotePort & 0xFF);	// Target port.

										try {
											if (!UseSsl) {
												DataSocket.Send(buffer, 0, 10, SocketFlags.None);
											} else {
												SecureSocket.Send(buffer, 0, 10, SocketFlags.None);
											}
										} catch (ThreadAbortException) {
											return;
										} catch {}

										if (handler != null) {
											StatusCode = ConnectionStatus.Negotiating;
											StatusText = null;
											try {
												control.Invoke(handler);
											} catch {}
										}

										BufferedCount = 0;
										continue;
									} else {
										error = "Authentification failed";
										break;
									}
								} else if (step == 2) {	// Resolve request reply.
									// At step 2, any reply of two or more bytes ends the loop, and
									// its status byte is decoded below.
									replied = true;
									break;
								}
							}
						}

						// replied stays false when the loop broke on a receive error, on a closed
						// socket, or on an authentication failure. In those cases error holds the
						// exception text, an authentication message, or null after a silent close.
						if (replied) {
							if (buffer[1] == 0x01) {	// General SOCKS server failure.
								error = "Socks server failure";
							} else if (buffer[1] == 0x02) {	// Connection not allowed by ruleset.
								error = "Connection not allowed by ruleset";
							} else if (buffer[1] == 0x03) {	// Network unreachable.
								error = "Network unreachable";
							} else if (buffer[1] == 0x04) {	// Host unreachable.
								error = "Host unreachable";
							} else if (buffer[1] == 0x05) {	// Connection refused.
								error = "Connection refused";
							} else if (buffer[1] == 0x06) {	// Time to live expired (TTL).
								error = "Time to live expired";
							} else if (buffer[1] == 0x07) {	// Command not supported.
								error = "Command not supported";
							} else if (buffer[1] == 0x08) {	// Address not supported.
								error = "Address not supported";
							} else if (buffer[1] == 0x09) {	// Invalid address.
								error = "Invalid address";
							} else if (buffer[1] == 0x00) {	// Succeeded.
								BufferedCount = 0;
								handshaken = true;
							} else {	// Undocumented error.
								error = "Error " + buffer[1];
							}
						}
					} else {	// No handshake for other proxy types.
						// Any ProxyMode value other than the three known types connects to the
						// proxy host and continues as if a tunnel had been granted.
						handshaken = true;
					}

					// A failed handshake closes the socket and reports Error with the collected
					// text. The thread ends without reaching the receive loop.
					if (!handshaken) {
						if (!UseSsl) {
							DataSocket.Close();
							DataSocket = null;
						} else {
							SecureSocket.SecureClose();
							SecureSocket = null;
						}

						if (handler != null) {
							StatusCode = ConnectionStatus.Error;
							StatusText = error;
							try {
								control.Invoke(handler);
							} catch {}
						}
						return;	// Abort connection thread if failed.
					}
				}

				// TLS is negotiated only after any proxy tunnel is up, so the TLS exchange passes
				// through the proxy to the target. TargetHost therefore names the target, not the
				// proxy.
				if (UseSsl) {	// SSL negotiation.
					int result;
					try {
						SecureSocket.TargetHost = RemoteHost;	// Server name for the TLS negotiation.
						result = SecureSocket.Negotiate();
						if (result < 0) {
							error = SecureSocket.GetErrorText(result);
						}
					} catch (ThreadAbortException) {
						return;
					} catch {
						result = -1;
					}

					// A negative result, or an exception mapped to -1, shuts down and closes the
					// secure socket and reports Disconnected with whatever error text was
					// gathered.
					if (result < 0) {
						try {
							SecureSocket.SecureShutdown(SocketShutdown.Both);
						} catch (ThreadAbortException) {
							return;
						} catch {}
						SecureSocket.SecureClose();
						SecureSocket = null;

						if (handler != null) {
							StatusCode = ConnectionStatus.Disconnected;
							StatusText = error;
							try {
								control.Invoke(handler);
							} catch {}
						}
						return;
					}
					DataSocket = SecureSocket.Socket;	// DCC reads the local address from DataSocket.
				}

				State = 2;	// "CONNECTED".

				if (handler != null) {
					StatusCode = ConnectionStatus.Established;
					StatusText = null;
					try {
						control.Invoke(handler);
					} catch {}
				}
			} else {	// Listening.
				// bindAddress stays null when RemoteHost is missing, is not an IPv4 text, or fails
				// to parse. The BIND requests then send 0.0.0.0.
				IPAddress bindAddress = null;	// Requested bind address.

				if (RemoteHost != null && IsIpAddress(RemoteHost)) {	// First validate the user input if it is not null, then cast the requested address.
					try {
						bindAddress = IPAddress.Parse(RemoteHost);
					} catch (ThreadAbortException) {
						return;
					} catch {
						bindAddress = null;
					}
				}

				// A SOCKS BIND makes the proxy listen on this side's behalf. The control
				// connection gets a first reply naming where the proxy listens and a second reply
				// once a peer connects, after which the same socket carries the data.
				if (ProxyMode == ProxyType.Socks4 || ProxyMode == ProxyType.Socks5) {	// Binding through a SOCKS server.
					IPEndPoint proxyEndPoint;

					// ProxyHost is non-null here, because the constructors would otherwise have
					// set ProxyMode to None.
					if (IsIpAddress(ProxyHost)) {
						try {
							ProxyAddress = IPAddress.Parse(ProxyHost);
						} catch (ThreadAbortException) {
							return;
						} catch {
							if (handler != null) {
								StatusCode = ConnectionStatus.ResolveFailed;
								StatusText = ProxyHost;
								try {
									control.Invoke(handler);
								} catch {}
							}

							return;
						}

						proxyEndPoint = new IPEndPoint(ProxyAddress, ProxyPort);
					} else {
						try {
							HostEntry = Dns.Resolve(ProxyHost);
						} catch (ThreadAbortException) {
							return;
						} catch {
							if (handler != null) {
								StatusCode = ConnectionStatus.ResolveFailed;
								StatusText = ProxyHost;
								try {
									control.Invoke(handler);
								} catch {}
							}

							return;
						}

						ProxyAddress = HostEntry.AddressList[0];
						proxyEndPoint = new IPEndPoint(ProxyAddress, ProxyPort);
					}

					// State is Connecting from the dial to the proxy until the peer's connection
					// is reported in the second reply.
					State = 1;	// "CONNECTING".

					if (handler != null) {
						StatusCode = ConnectionStatus.ProxyConnecting;
						StatusText = null;
						try {
							control.Invoke(handler);
						} catch {}
					}

					if (!UseSsl) {
						DataSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
					} else {
						SecureSocket = new SecureSocket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp, SecureSocket.SecureProtocol.Tls);
					}
					try {
						if (!UseSsl) {
							DataSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer, receiveBufferSize);
						} else {
							SecureSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer, receiveBufferSize);
						}
					} catch (ThreadAbortException) {
						return;
					} catch {
						if (handler != null) {
							StatusCode = ConnectionStatus.OptionFailed;
							StatusText = "ReceiveBuffer";
							try {
								control.Invoke(handler);
							} catch {}
						}
					}
					try {
						if (!UseSsl) {
							DataSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendBuffer, sendBufferSize);
						} else {
							SecureSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendBuffer, sendBufferSize);
						}
					} catch (ThreadAbortException) {
						return;
					} catch {
						if (handler != null) {
							StatusCode = ConnectionStatus.OptionFailed;
							StatusText = "SendBuffer";
							try {
								control.Invoke(handler);
							} catch {}
						}
					}
					if (KeepAlive) {
						try {
							if (!UseSsl) {
								DataSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, 1);
							} else {
								SecureSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, 1);
							}
						} catch (ThreadAbortException) {
							return;
						} catch {
							if (handler != null) {
								StatusCode = ConnectionStatus.OptionFailed;
								StatusText = "KeepAlive";
								try {
									control.Invoke(handler);
								} catch {}
							}
						}
					}
					try {
						if (!UseSsl) {
							DataSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Linger, new LingerOption(true, 2));
						} else {
							SecureSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Linger, new LingerOption(true, 2));
						}
					} catch (ThreadAbortException) {
						return;
					} catch {
						if (handler != null) {
							StatusCode = ConnectionStatus.OptionFailed;
							StatusText = "Linger";
							try {
								control.Invoke(handler);
							} catch {}
						}
					}
					try {
						if (!UseSsl) {
							// Connect blocks until the control connection to the proxy is up. A
							// failure is reported as ConnectFailed, with the proxy host and port.
							DataSocket.Connect(proxyEndPoint);
						} else {
							SecureSocket.Connect(proxyEndPoint);
						}
					} catch (ThreadAbortException) {
						return;
					} catch {
						if (handler != null) {
							StatusCode = ConnectionStatus.ConnectFailed;
							StatusText = ProxyHost + " (" + ProxyPort.ToString() + ')';
							try {
								control.Invoke(handler);
							} catch {}
						}

						return;
					}
					if (handler != null) {
						StatusCode = ConnectionStatus.ProxyConnected;
						StatusText = null;
						try {
							control.Invoke(handler);
						} catch {}
					}

					bool bound = false;

					if (ProxyMode == ProxyType.Socks4) {	// SOCKS4 BIND operation.
						// This has the same layout as the SOCKS4 connect request, but with command
						// 2. The port is zero, and the address is either the requested bind
						// address or 0.0.0.0.
						buffer[0] = 0x04;	// SOCKS version.
						buffer[1] = 0x02;	// SOCKS command.
						buffer[2] = 0x00;	// Integer port is required, though not used for bind.
						buffer[3] = 0x00;	// Integer port is required, though not used for bind.

						if (bindAddress != null) {	// Requested address, or none.
							Array.Copy(bindAddress.GetAddressBytes(), 0, buffer, 4, 4);
						} else {
							buffer[4] = 0x00;
							buffer[5] = 0x00;
							buffer[6] = 0x00;
							buffer[7] = 0x00;
						}

						if (ProxyUser != null) {
							count = Encoding.Default.GetBytes(ProxyUser, 0, ProxyUser.Length, buffer, 8);
						} else {
							count = 0;
						}
						count += 8;
						buffer[count++] = 0x00;	// User ID ends with a null.

						try {
							if (!UseSsl) {
								DataSocket.Send(buffer, 0, count, SocketFlags.None);
							} else {
								SecureSocket.Send(buffer, 0, count, SocketFlags.None);
							}
						} catch (ThreadAbortException) {
							return;
						} catch {}

						BufferedCount = 0;

						// Only two bytes are awaited before the reply is judged, so each pass
						// stops as soon as the status byte is available.
						do {	// Until the first request bind result or an error code.
							try {
								if (!UseSsl) {
									count = DataSocket.Receive(buffer, BufferedCount, BufferSize - BufferedCount, SocketFlags.None);
								} else {
									count = SecureSocket.Receive(buffer, BufferedCount, BufferSize - BufferedCount, SocketFlags.None);
								}
							} catch (ThreadAbortException) {
								return;
							} catch (Exception e4) {
								error = e4.Message;
								count = 0;
							}

							if (count <= 0) {
								break;
							}

							BufferedCount += count;
							buffer[BufferedCount] = 0x00;
						} while (BufferedCount < 2);	// OK and error messages are of a minimum and equal length of 2 bytes.

						if (count > 0) {
							if (buffer[1] == 0x5B) {	// Request rejected or failed.
								error = "Bind failed";
							} else if (buffer[1] == 0x5C) {	// Request failed because the remote client was not running identd.
								error = "Identd not running";
							} else if (buffer[1] == 0x5D) {	// Request failed because identd reported a different user ID.
								error = "Identd response does not match user name";
							} else if (buffer[1] == 0x5A) {	// Request granted successfully.
								// A granted reply carries the proxy's listening port in bytes 2
								// and 3 and its address in bytes 4 to 7. For example, 0x04 and
								// 0x00 give port 1024. An all-zero address is replaced by the
								// proxy's own address, because that is where peers must connect.
								if (buffer[4] == 0 && buffer[5] == 0 && buffer[6] == 0 && buffer[7] == 0) {	// No address given: the SOCKS server's own.
									LocalEndPoint = new IPEndPoint((ProxyAddress != null ? ProxyAddress : IPAddress.Any), (buffer[2] << 8) | buffer[3]);
								} else {
									// On a little-endian machine, BitConverter reads buffer[4] as
									// the lowest byte, and the long form of IPEndPoint takes the
									// lowest byte as the first octet. The address therefore keeps
									// its wire order.
									LocalEndPoint = new IPEndPoint(BitConverter.ToUInt32(buffer, 4), (buffer[2] << 8) | buffer[3]);
								}
								BufferedCount = 0;
								bound = true;	// Continue to post-bind.
							} else {	// Undocumented error.
								error = "Error " + buffer[1];
							}
						}
					} else if (ProxyMode == ProxyType.Socks5) {	// SOCKS5 BIND operation.
						int step = 0;
						bool replied = false;

						count = 0;
						buffer[count++] = 0x05;	// SOCKS version.
						if (ProxyUser != null || ProxyPassword != null) {
							buffer[count++] = 0x02;	// Method count.
							buffer[count++] = 0x00;	// No authentification method.
							buffer[count++] = 0x02;	// "Username/Password" authentification method.
						} else {
							buffer[count++] = 0x01;	// Method count.
							buffer[count++] = 0x00;	// No authentification method.
						}

						try {
							if (!UseSsl) {
								DataSocket.Send(buffer, 0, count, SocketFlags.None);
							} else {
								SecureSocket.Send(buffer, 0, count, SocketFlags.None);
							}
						} catch (ThreadAbortException) {
							return;
						} catch {}

						BufferedCount = 0;

						while (true) {	// Until the request reply or an error code.
							try {
								if (!UseSsl) {
									count = DataSocket.Receive(buffer, BufferedCount, BufferSize - BufferedCount, SocketFlags.None);
								} else {
									count = SecureSocket.Receive(buffer, BufferedCount, BufferSize - BufferedCount, SocketFlags.None);
								}
							} catch (ThreadAbortException) {
								return;
							} catch (Exception e5) {
								error = e5.Message;
								count = 0;
							}

							if (count <= 0) {
								break;
							}

							BufferedCount += count;
							buffer[BufferedCount] = 0x00;

							if (BufferedCount >= 2) {
								if (step == 0) {	// Resolve authentification.
									if (buffer[1] == 0x00) {	// Authentification not requiered, send request.
										step = 2;
										buffer[0] = 0x05;	// SOCKS version.
										buffer[1] = 0x02;	// SOCKS command.
										buffer[2] = 0x00;	// Reserved byte.
										buffer[3] = 0x01;	// IPv4 address type.

										if (bindAddress != null) {	// Requested address, or none.
											Array.Copy(bindAddress.GetAddressBytes(), 0, buffer, 4, 4);
										} else {
											buffer[4] = 0x00;
											buffer[5] = 0x00;
											buffer[6] = 0x00;
											buffer[7] = 0x00;
										}

										buffer[8] = 0x00;	// Target port announcement.
										buffer[9] = 0x00;	// Target port announcement.

										try {
											if (!UseSsl) {
												DataSocket.Send(buffer, 0, 10, SocketFlags.None);
											} else {
												SecureSocket.Send(buffer, 0, 10, SocketFlags.None);
											}
										} catch (ThreadAbortException) {
											return;
										} catch {}

										BufferedCount = 0;
										continue;
									} else if (buffer[1] == 0x02) {	// Authentification requiered.
										step = 1;
										count = 0;
										buffer[count++] = 0x01;	// Password authentification sub-protocol version.
										if (ProxyUser != null) {
											buffer[count++] = (byte)ProxyUser.Length;	// User name length.
											count += Encoding.Default.GetBytes(ProxyUser, 0, ProxyUser.Length, buffer, count);	// User name.
										} else {
											buffer[count++] = 0x00;	// User name length.
										}
										if (ProxyPassword != null) {
											buffer[count++] = (byte)ProxyPassword.Length;	// Password length.
											count += Encoding.Default.GetBytes(ProxyPassword, 0, ProxyPassword.Length, buffer, count);	// Password.
										} else {
											buffer[count++] = 0x00;	// Password length.
										}

										try {
											if (!UseSsl) {
												DataSocket.Send(buffer, 0, count, SocketFlags.None);
											} else {
												SecureSocket.Send(buffer, 0, count, SocketFlags.None);
											}
										} catch (ThreadAbortException) {
											return;
										} catch {}

										BufferedCount = 0;
										continue;
									} else if (ProxyUser == null && ProxyPassword == null) {
										error = "Authentification required";
										break;
									} else {
										error = "Authentification method not supported";
										break;
									}
								} else if (step == 1) {	// Resolve sent authentification.
									if (buffer[1] == 0x00) {	// Authentification succeeded, send request.
										step = 2;
										buffer[0] = 0x05;	// SOCKS version.
										buffer[1] = 0x02;	// SOCKS command.
										buffer[2] = 0x00;	// Reserved byte.
										buffer[3] = 0x01;	// IPv4 address type.

										if (bindAddress != null) {	// Requested address, or none.
											Array.Copy(bindAddress.GetAddressBytes(), 0, buffer, 4, 4);
										} else {
											buffer[4] = 0x00;
											buffer[5] = 0x00;
											buffer[6] = 0x00;
											buffer[7] = 0x00;
										}

										buffer[8] = 0x00;	// Target port announcement.
										buffer[9] = 0x00;	// Target port announcement.

										try {
											if (!UseSsl) {
												DataSocket.Send(buffer, 0, 10, SocketFlags.None);
											} else {
												SecureSocket.Send(buffer, 0, 10, SocketFlags.None);
											}
										} catch (ThreadAbortException) {
											return;
										} catch {}

										BufferedCount = 0;
										continue;
									} else {
										error = "Authentification failed";
										break;
									}
								} else if (step == 2) {	// Resolve request reply.
									replied = true;
									break;
								}
							}
						}

						if (replied) {
							if (buffer[1] == 0x01) {	// General SOCKS server failure.
								error = "Socks server failure";
							} else if (buffer[1] == 0x02) {	// Bind not allowed by ruleset.
								error = "Bind not allowed by ruleset";
							} else if (buffer[1] == 0x03) {	// Network unreachable.
								error = "Network unreachable";
							} else if (buffer[1] == 0x04) {	// Host unreachable.
								error = "Host unreachable";
							} else if (buffer[1] == 0x05) {	// Connection refused.
								error = "Connection refused";
							} else if (buffer[1] == 0x06) {	// Time to live expired (TTL).
								error = "Time to live expired";
							} else if (buffer[1] == 0x07) {	// Command not supported.
								error = "Command not supported";
							} else if (buffer[1] == 0x08) {	// Address not supported.
								error = "Address not supported";
							} else if (buffer[1] == 0x09) {	// Invalid address.
								error = "Invalid address";
							} else if (buffer[1] == 0x00) {	// Request granted successfully.
								if (buffer[4] == 0 && buffer[5] == 0 && buffer[6] == 0 && buffer[7] == 0) {	// No address given: the SOCKS server's own.
									// In SOCKS5 replies the port follows the four address bytes,
									// so it is read from bytes 8 and 9 rather than from bytes 2
									// and 3 as in SOCKS4.
									LocalEndPoint = new IPEndPoint((ProxyAddress != null ? ProxyAddress : IPAddress.Any), (buffer[8] << 8) | buffer[9]);
								} else {
									LocalEndPoint = new IPEndPoint(BitConverter.ToUInt32(buffer, 4), (buffer[8] << 8) | buffer[9]);
								}
								BufferedCount = 0;
								bound = true;	// Continue to post-bind.
							} else {	// Undocumented error.
								error = "Error " + buffer[1];
							}
						}
					}

					// A failed BIND closes the control connection and reports Error with the
					// collected text.
					if (!bound) {
						if (!UseSsl) {
							DataSocket.Close();
							DataSocket = null;
						} else {
							SecureSocket.SecureClose();
							SecureSocket = null;
						}

						if (handler != null) {
							StatusCode = ConnectionStatus.Error;
							StatusText = error;
							try {
								control.Invoke(handler);
							} catch {}
						}
						return;	// Abort connection thread if failed.
					}

					// LocalEndPoint is already set when this event fires, so the handler can read
					// where peers should connect before the thread blocks waiting for the second
					// reply.
					if (handler != null) {
						StatusCode = ConnectionStatus.Negotiating;
						StatusText = null;
						try {
							control.Invoke(handler);
						} catch {}
					}

					// BufferedCount was reset after the first reply, so this loop collects the
					// second reply, which arrives once a peer has connected to the bound port.
					do {	// Until the second request bind result or an error code.
						try {
							if (!UseSsl) {
								count = DataSocket.Receive(buffer, BufferedCount, BufferSize - BufferedCount, SocketFlags.None);
							} else {
								count = SecureSocket.Receive(buffer, BufferedCount, BufferSize - BufferedCount, SocketFlags.None);
							}
						} catch (ThreadAbortException) {
							return;
						} catch (Exception e6) {
							error = e6.Message;
							count = 0;
						}

						if (count <= 0) {
							break;
						}

						BufferedCount += count;
						buffer[BufferedCount] = 0x00;
					} while (BufferedCount < 2);	// OK and error messages are of a minimum and equal length of 2 bytes.

					bool accepted = false;

					if (count > 0) {
						if (ProxyMode == ProxyType.Socks4) {	// SOCKS4 BIND operation.
							if (buffer[1] == 0x5B) {	// Request rejected or failed.
								error = "Connection mismatch";
							} else if (buffer[1] == 0x5A) {	// Connection successful.
								// An all-zero address leaves the peer address as IPAddress.Any,
								// and only the port is kept.
								if (buffer[4] == 0 && buffer[5] == 0 && buffer[6] == 0 && buffer[7] == 0) {
									RemoteEndPoint = new IPEndPoint(IPAddress.Any, (buffer[2] << 8) | buffer[3]);
								} else {
									RemoteEndPoint = new IPEndPoint(BitConverter.ToUInt32(buffer, 4), (buffer[2] << 8) | buffer[3]);
								}
								State = 2;	// "CONNECTED".

								if (handler != null) {
									StatusCode = ConnectionStatus.Established;
									StatusText = null;
									try {
										control.Invoke(handler);
									} catch {}
								}

								BufferedCount = 0;
								accepted = true;
							} else {	// Undocumented error.
								error = "Error " + buffer[1];
							}
						} else if (ProxyMode == ProxyType.Socks5) {	// SOCKS5 BIND operation.
							// Only 0x02 gets its own text here. Every other failure code falls to
							// the numeric error.
							if (buffer[1] == 0x02) {	// Connection not allowed by ruleset.
								error = "Connection mismatch";
							} else if (buffer[1] == 0x00) {	// Connection successful.
								if (buffer[4] == 0 && buffer[5] == 0 && buffer[6] == 0 && buffer[7] == 0) {
									RemoteEndPoint = new IPEndPoint(IPAddress.Any, (buffer[8] << 8) | buffer[9]);
								} else {
									RemoteEndPoint = new IPEndPoint(BitConverter.ToUInt32(buffer, 4), (buffer[8] << 8) | buffer[9]);
								}
								State = 2;	// "CONNECTED".

								if (handler != null) {
									StatusCode = ConnectionStatus.Established;
									StatusText = null;
									try {
										control.Invoke(handler);
									} catch {}
								}

								BufferedCount = 0;
								accepted = true;
							} else {	// Undocumented error.
								error = "Error " + buffer[1];
							}
						}
					}

					// If the peer's connection is refused or the proxy closes, the control
					// connection is closed and Error is raised.
					if (!accepted) {
						if (!UseSsl) {
							DataSocket.Close();
							DataSocket = null;
						} else {
							SecureSocket.SecureClose();
							SecureSocket = null;
						}

						if (handler != null) {
							StatusCode = ConnectionStatus.Error;
							StatusText = error;
							try {
								control.Invoke(handler);
							} catch {}
						}
						return;	// Abort connection thread if failed.
					}
				} else {	// Direct listening.
					State = ConnectionState.Idle;

					// The socket binds on all local interfaces. bindAddress only matters for a
					// SOCKS BIND.
					ListenSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

					LocalEndPoint = new IPEndPoint(IPAddress.Any, RemotePort);	// Port 0 lets Windows pick one.

					bool xe1 = false;
					// Bind is retried on successive ports until one succeeds. Example: RemotePort
					// 5000 with PortRange 3 tries 5000, 5001, 5002 and 5003, and reports
					// BindFailed when 5003 also fails. With PortRange 0, only RemotePort is tried.
					while (!xe1) {
						xe1 = true;

						try {
							ListenSocket.Bind(LocalEndPoint);
						} catch (ThreadAbortException) {
							return;
						} catch {
							xe1 = false;

							if (LocalEndPoint.Port >= RemotePort + PortRange) {
								if (handler != null) {
									StatusCode = ConnectionStatus.BindFailed;
									StatusText = null;
									try {
										control.Invoke(handler);
									} catch {}
								}
								return;	// Abort connection thread if failed.
							} else {
								LocalEndPoint.Port++;	// Attempt the next port on error.
							}
						}
					}

					// With port 0 the system chose the port, so the real port is read back into
					// LocalEndPoint for the caller.
					if (LocalEndPoint.Port == 0) {
						LocalEndPoint.Port = ((IPEndPoint)ListenSocket.LocalEndPoint).Port;
					}

					try {
						// The backlog is 20, although only one connection is ever accepted.
						ListenSocket.Listen(20);
					} catch (ThreadAbortException) {
						return;
					} catch {
						if (handler != null) {
							StatusCode = ConnectionStatus.ListenFailed;
							StatusText = null;
							try {
								control.Invoke(handler);
							} catch {}
						}
						return;
					}
					State = 1;	// "BINDING PORT".

					// Negotiating is raised once LocalEndPoint holds the final port, so the
					// handler can announce that port before Accept blocks.
					if (handler != null) {
						StatusCode = ConnectionStatus.Negotiating;
						StatusText = null;
						try {
							control.Invoke(handler);
						} catch {}
					}

					try {
						// Accept blocks until a peer connects, and only this first connection is
						// taken.
						DataSocket = ListenSocket.Accept();
					} catch (ThreadAbortException) {
						return;
					} catch {
						if (handler != null) {
							StatusCode = ConnectionStatus.AcceptFailed;
							StatusText = null;
							try {
								control.Invoke(handler);
							} catch {}
						}
						return;	// Abort connection thread if failed.
					}

					RemoteEndPoint = (IPEndPoint)DataSocket.RemoteEndPoint;	// Returns actual connection end-point.

					// The listening socket is closed right after the first accept, so this
					// instance carries just one connection and accepts no further ones.
					try {
						ListenSocket.Shutdown(SocketShutdown.Both);
					} catch (ThreadAbortException) {
						return;
					} catch {}
					ListenSocket.Close();
					ListenSocket = null;

					// There is no TLS branch here, because listeners never use TLS.
					try {
						DataSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer, receiveBufferSize);
					} catch (ThreadAbortException) {
						return;
					} catch {
						if (handler != null) {
							StatusCode = ConnectionStatus.OptionFailed;
							StatusText = "ReceiveBuffer";
							try {
								control.Invoke(handler);
							} catch {}
						}
					}
					try {
						DataSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendBuffer, sendBufferSize);
					} catch (ThreadAbortException) {
						return;
					} catch {
						if (handler != null) {
							StatusCode = ConnectionStatus.OptionFailed;
							StatusText = "SendBuffer";
							try {
								control.Invoke(handler);
							} catch {}
						}
					}
					if (KeepAlive) {
						try {
							DataSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, 1);
						} catch (ThreadAbortException) {
							return;
						} catch {
							if (handler != null) {
								StatusCode = ConnectionStatus.OptionFailed;
								StatusText = "KeepAlive";
								try {
									control.Invoke(handler);
								} catch {}
							}
						}
					}
					try {
						DataSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Linger, new LingerOption(true, 2));
					} catch (ThreadAbortException) {
						return;
					} catch {
						if (handler != null) {
							StatusCode = ConnectionStatus.OptionFailed;
							StatusText = "Linger";
							try {
								control.Invoke(handler);
							} catch {}
						}
					}

					State = 2;	// "CONNECTED".

					if (handler != null) {
						StatusCode = ConnectionStatus.Established;
						StatusText = null;
						try {
							control.Invoke(handler);
						} catch {}
					}
				}
			}

			// Every successful path arrives here with State set to Connected, and the receive loop
			// starts with an empty buffer.
			BufferedCount = 0;

			// Each pass reads into the free space after BufferedCount, so a partial line left by
			// an earlier pass stays in front of the new data.
			while (true) {	// Data exchange.
				try {
					if (!UseSsl) {
						count = DataSocket.Receive(buffer, BufferedCount, BufferSize - BufferedCount, SocketFlags.None);
					} else {
						// TLS data is read with SecureReceive. Its negative return codes are
						// turned into error text below.
						count = SecureSocket.SecureReceive(buffer, BufferedCount, BufferSize - BufferedCount, SocketFlags.None);
					}
				} catch (ThreadAbortException) {
					return;
				} catch (Exception e7) {
					error = e7.Message;
					count = 0;
				}

				// Zero bytes means the peer closed the connection, and an exception is handled the
				// same way, with its message as the reason. Either way the socket is shut down and
				// closed, Closed is raised with error (null after an orderly close), and the
				// thread ends.
				if (count <= 0) {	// Connection closed or failed.
					try {
						if (!UseSsl) {
							DataSocket.Shutdown(SocketShutdown.Both);
						} else {
							SecureSocket.SecureShutdown(SocketShutdown.Both);
						}
					} catch (ThreadAbortException) {
						return;
					} catch {}
					if (!UseSsl) {
						DataSocket.Close();
						DataSocket = null;
					} else {
						if (count < 0) {
							error = SecureSocket.GetErrorText(count);
						}
						SecureSocket.SecureClose();
						SecureSocket = null;
					}

					if (handler != null) {
						StatusCode = ConnectionStatus.Closed;
						StatusText = error;
						try {
							control.Invoke(handler);
						} catch {}
					}

					return;
				}

				BufferedCount += count;
				if (LineMode) {
					buffer[BufferedCount] = 0x00;

					bool end;	// EOL signal.
					// Each '\n' ends a line, and a CR just before it is dropped from StatusText.
					// For example, 'ab\r\n' gives 'ab' and 'a\n' gives 'a', while a bare '\r\n' or
					// '\n' raises no event.
					for (int index = 0; index < BufferedCount; index++) {
						if (buffer[index] == '\n') {
							if (index > 0 && buffer[index - 1] == '\r') {
								end = true;
							} else {
								end = false;
							}

							if (index > 1 || (index == 1 && !end)) {	// Avoid an empty string for an empty line.
								if (handler != null) {
									StatusCode = ConnectionStatus.DataReceived;
									StatusText = Encoding.Default.GetString(buffer, 0, (end ? index - 1 : index));
									try {
										control.Invoke(handler);
									} catch {}
								}
							}

							// The consumed line and its '\n' are moved out of the buffer. The
							// remainder, plus the zero terminator (hence the +1), is copied to the
							// front. Example: 10 buffered bytes with '\n' at index 3 leave 6
							// bytes, and 7 bytes are copied.
							index++;
							Array.Copy(buffer, index, buffer, 0, BufferedCount - index + 1);	// Copy the next line from this index.
							BufferedCount -= index;	// Decrease the length of the following data by this length.
							index = 0;
						}
					}
				}

				if (LineMode) {
					// A full buffer with no line end is handed over raw so that reading can
					// continue. Otherwise the partial line waits for more data.
					if (BufferedCount != BufferSize) {	// Keep waiting for the end of line unless the buffer is full.
						continue;
					}
				}

				// Normal mode, or a full buffer in line mode, hands over the waiting data from the receive buffer.
				if (handler != null) {
					// StatusText is not set here, so the handler reads the raw bytes from
					// buffer[0..BufferedCount). Because Invoke waits for the handler to return,
					// the buffer is cleared only afterwards.
					StatusCode = ConnectionStatus.DataReceived;
					try {
						control.Invoke(handler);
					} catch {}
				}
				BufferedCount = 0;
			}
		}

		/// <summary>
		/// These are the values stored in ProxyMode. GetName and Parse map them to and from their
		/// text names.
		/// </summary>
		public class ProxyType {	// Proxy type constants.
			public const int None = 0;
			public const int Socks4 = 1;
			public const int Socks5 = 2;
			public const int Http = 3;

			/// <summary>
			/// Returns null for any value outside the four constants.
			/// </summary>
			public static string GetName(int type) {
				if (type == None) {
					return "None";
				} else if (type == Socks4) {
					return "Socks4";
				} else if (type == Socks5) {
					return "Socks5";
				} else if (type == Http) {
					return "HTTP";
				} else {
					return null;
				}
			}

			/// <summary>
			/// Matching ignores case, so 'socks5' and 'SOCKS5' both give Socks5. Any other text,
			/// including null, gives -1.
			/// </summary>
			public static int Parse(string name) {
				if (String.Compare(name, "None", true) == 0) {
					return None;
				} else if (String.Compare(name, "Socks4", true) == 0) {
					return Socks4;
				} else if (String.Compare(name, "Socks5", true) == 0) {
					return Socks5;
				} else if (String.Compare(name, "HTTP", true) == 0) {
					return Http;
				} else {
					return -1;
				}
			}
		}

		/// <summary>
		/// These are the values held in State. Run also assigns the literals 1 and 2, which match
		/// Connecting and Connected.
		/// </summary>
		public class ConnectionState {	// Connection state constants.
			public const int Idle = 0;
			public const int Connecting = 1;
			public const int Connected = 2;
		}

		/// <summary>
		/// These are the values placed in StatusCode before each callback, and Closed is also the
		/// initial value the constructors set. In line mode, DataReceived carries the line in
		/// StatusText. Failure events carry a host, an option name or an error message, and a raw
		/// DataReceived leaves StatusText unchanged.
		/// </summary>
		public class ConnectionStatus {	// Event type constants.
			public const int ResolveFailed = 0;
			public const int OptionFailed = 1;
			public const int BindFailed = 2;
			public const int ListenFailed = 3;
			public const int AcceptFailed = 4;
			public const int ConnectFailed = 5;
			public const int Disconnected = 6;
			public const int ProxyConnecting = 7;
			public const int ProxyConnected = 8;
			public const int Error = 9;
			public const int Negotiating = 10;
			public const int Established = 11;
			public const int DataReceived = 12;
			public const int Closed = 13;
		}
	}
}
