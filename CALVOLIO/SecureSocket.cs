using System;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;

namespace CALVOLIO
{
	/// <summary>
	/// TCP socket with a TLS layer (SslStream) negotiated after connect; Send and Receive stay
	/// plain for proxy handshakes before the negotiation.
	/// </summary>
	public class SecureSocket
	{
		public enum SecureProtocol { Tls }

		public Socket Socket;
		public string TargetHost;	// Server name for the negotiation.
		private SslStream stream;
		private string error;

		public SecureSocket(AddressFamily family, SocketType type, ProtocolType protocol, SecureProtocol secure) {
			Socket = new Socket(family, type, protocol);
		}

		public void SetSocketOption(SocketOptionLevel level, SocketOptionName name, int value) {
			Socket.SetSocketOption(level, name, value);
		}

		public void SetSocketOption(SocketOptionLevel level, SocketOptionName name, object value) {
			Socket.SetSocketOption(level, name, value);
		}

		public void Connect(EndPoint remote) {
			Socket.Connect(remote);
		}

		public int Send(byte[] buffer, int offset, int size, SocketFlags flags) {
			return Socket.Send(buffer, offset, size, flags);
		}

		public int Receive(byte[] buffer, int offset, int size, SocketFlags flags) {
			return Socket.Receive(buffer, offset, size, flags);
		}

		/// <summary>
		/// Returns 0 when the handshake succeeds, -1 with the reason kept for GetErrorText. Any
		/// certificate is accepted.
		/// </summary>
		public int Negotiate() {
			try {
				stream = new SslStream(new NetworkStream(Socket, false), false, delegate { return true; });
				stream.AuthenticateAsClient(TargetHost != null ? TargetHost : ((IPEndPoint)Socket.RemoteEndPoint).Address.ToString(), null, SslProtocols.Tls | SslProtocols.Tls11 | SslProtocols.Tls12, false);
				return 0;
			} catch (Exception e) {
				error = e.InnerException != null ? e.InnerException.Message : e.Message;
				return -1;
			}
		}

		public string GetErrorText(int code) {
			return error;
		}

		public int SecureSend(byte[] buffer, int offset, int size, SocketFlags flags) {
			stream.Write(buffer, offset, size);
			return size;
		}

		/// <summary>
		/// 0 at end of stream, -1 on any failure (a closed stream throws various exceptions).
		/// </summary>
		public int SecureReceive(byte[] buffer, int offset, int size, SocketFlags flags) {
			try {
				return stream.Read(buffer, offset, size);
			} catch (Exception e) {
				error = e.Message;
				return -1;
			}
		}

		public void SecureShutdown(SocketShutdown how) {
			Socket.Shutdown(how);
		}

		public void SecureClose() {
			if (stream != null) {
				try {
					stream.Close();
				} catch {}
				stream = null;
			}
			Socket.Close();
		}
	}
}
