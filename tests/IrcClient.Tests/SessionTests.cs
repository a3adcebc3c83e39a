using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using CALVOLIO;
using Xunit;

namespace IrcClient.Tests
{
	/// <summary>
	/// The server session against ngircd on 127.0.0.1: connect and register, the alternate nick,
	/// PING, /nick, /quit and /reconnect, /newserver and /newstatus, TLS, a proxy, ident, the
	/// retry and /dns.
	/// </summary>
	public class SessionTests
	{
		static IrcControl.IrcConnection Session(IrcControl irc, int index)
		{
			// Index 0 is the status session opened at start; later sessions are added after it.
			return (IrcControl.IrcConnection)irc.Sessions[index];
		}

		static string Status(IrcControl.IrcConnection session)
		{
			return session.View.output.Text;
		}

		[Fact]
		public void ServerConnectsRegistersAndShowsTheWelcome()
		{
			IrcControl irc = Harness.Start();
			string me = Harness.Unique("me");
			IrcControl.IrcConnection session = Harness.Connect(irc, me);

			Assert.Equal(me, session.MyNick);
			// The resolved address comes after the welcome, so the wait covers both.
			Assert.True(Harness.Pump(() => Status(session).Contains("End of MOTD command") && session.ResolvedAddress != null));
			Assert.Contains("Welcome to the Internet Relay Network " + me, Status(session));
			// 005 PREFIX and CHANTYPES; USERHOST gave the address seen by the server.
			Assert.Equal("~&@%+", session.NickPrefixes);
			Assert.Equal("#&+", session.ChannelTypes);
			Assert.Equal(IPAddress.Loopback, session.ResolvedAddress);
			// The Raw panel shows each line sent or read on a line of its own.
			Assert.Contains("NICK " + me, irc.rawWindow.Tab.DataView.GetLines());
			Harness.Stop(irc);
		}

		[Fact]
		public void TakenNickMakesTheSecondSessionUseTheAltNick()
		{
			IrcControl irc = Harness.Start();
			string me = Harness.Unique("me"), alt = Harness.Unique("alt");
			irc.Config.SetAltNickname(alt);
			Harness.Connect(irc, me);

			irc.SendCommand("/newserver " + Harness.Host + " " + Harness.Port);
			// /newserver adds the session at once, before it connects.
			Assert.Equal(2, irc.Sessions.Count);
			IrcControl.IrcConnection second = Session(irc, 1);
			// The wait is for registration, because the alt nick is only taken after the server
			// rejects the first one.
			Assert.True(Harness.Pump(() => second.IsRegistered()));
			Assert.Equal(alt, second.MyNick);
			Assert.Contains("Nickname already in use", Status(second));
			Harness.Stop(irc);
		}

		[Fact]
		public void NewStatusOpensAnIdleSessionThatConnectsFromItsOwnInput()
		{
			IrcControl irc = Harness.Start();
			irc.SendCommand("/newstatus");
			Assert.Equal(2, irc.Sessions.Count);
			IrcControl.IrcConnection second = Session(irc, 1);
			// No connection until the session's own input asks for one.
			Assert.Null(second.Session);

			irc.Config.SetNickname(Harness.Unique("me"));
			irc.Config.SetUserName("tester");
			// Input given to the second session connects that session, leaving session 0 idle.
			second.HandleInput(true, "/server " + Harness.Host + " " + Harness.Port);
			Assert.True(Harness.Pump(() => second.IsRegistered()));
			Assert.Null(Session(irc, 0).Session);
			Harness.Stop(irc);
		}

		/// <summary>
		/// Plays the server on 127.0.0.1 for what ngircd does not show at once: takes one client,
		/// reads up to its USER line, runs script, then reads on until the client leaves. Returns
		/// the port (port 0: any free one).
		/// </summary>
		static int Fake(int port, Action<TcpClient, StreamReader, StreamWriter> script)
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
			// A background thread, so a script that never ends cannot keep the test process alive.
			new Thread(() =>
			{
				using (TcpClient client = listener.AcceptTcpClient())
				{
					StreamReader reader = new StreamReader(client.GetStream());
					StreamWriter writer = new StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\r\n" };
					// Skips registration up to USER, so the script runs after NICK and USER.
					for (string line; (line = reader.ReadLine()) != null && !line.StartsWith("USER "); ) { }
					script(client, reader, writer);
					// Reads until the client leaves; closing early would look like the server
					// dropping the connection.
					while (reader.ReadLine() != null) { }
				}
				// Serves a single client; a later connection is refused.
				listener.Stop();
			}) { IsBackground = true }.Start();
			// Read after Start, so with port 0 this is the port the system picked.
			return ((IPEndPoint)listener.LocalEndpoint).Port;
		}

		/// <summary>A port just freed, with no listener.</summary>
		static int FreePort()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		[Fact]
		public void PingIsAnsweredWithPong()
		{
			string pong = null;
			int port = Fake(0, (client, reader, writer) =>
			{
				writer.WriteLine(":irc.fake 001 pinged :Welcome");
				writer.WriteLine("PING :tok42");
				// Stops at the first PONG or when the client closes.
				for (string line; (line = reader.ReadLine()) != null && pong == null; )
					if (line.StartsWith("PONG"))
						pong = line;
			});

			IrcControl irc = Harness.Start();
			irc.SendCommand("/server " + Harness.Host + " " + port);
			Assert.True(Harness.Pump(() => pong != null));
			Assert.Equal("PONG :tok42", pong);
			Harness.Stop(irc);
		}

		[Fact]
		public void IdentOnConnectAnswersWhileConnectingAndStopsAtTheWelcome()
		{
			// A free port stands for 113; the fake server asks ident before its welcome.
			int identPort = FreePort();
			string reply = null;
			int port = Fake(0, (client, reader, writer) =>
			{
				using (TcpClient ident = new TcpClient(Harness.Host, identPort))
				{
					StreamWriter query = new StreamWriter(ident.GetStream()) { AutoFlush = true, NewLine = "\r\n" };
					// The query names the client's port first, then the server's, as the ident
					// answerer sees them.
					query.WriteLine(((IPEndPoint)client.Client.RemoteEndPoint).Port + ", " + ((IPEndPoint)client.Client.LocalEndPoint).Port);
					reply = new StreamReader(ident.GetStream()).ReadLine();
				}
				writer.WriteLine(":irc.fake 001 identified :Welcome");
			});

			IrcControl irc = Harness.Start();
			irc.Config.SetIdentPort(identPort);
			irc.Config.SetIdentMode(2);
			irc.Config.SetUserName("tester");
			// The ident answerer exists only while connecting, so it is null before the connect
			// and after the welcome.
			Assert.Null(irc.IdentServer);
			irc.SendCommand("/server " + Harness.Host + " " + port);
			Assert.True(Harness.Pump(() => Session(irc, 0).IsRegistered()));
			Assert.Contains(": USERID : WINDOWS : tester", reply);
			Assert.Null(irc.IdentServer);
			Harness.Stop(irc);
		}

		[Fact]
		public void NickCommandChangesTheNick()
		{
			IrcControl irc = Harness.Start();
			string renamed = Harness.Unique("nn");
			IrcControl.IrcConnection session = Harness.Connect(irc, Harness.Unique("me"));

			irc.SendCommand(new IrcControl.ClientContext(session), "/nick " + renamed);
			Assert.True(Harness.Pump(() => session.MyNick == renamed));
			Assert.Contains("You are now known as " + renamed, Status(session));
			Harness.Stop(irc);
		}

		[Fact]
		public void QuitSendsItsMessageAndReconnectRegistersAgain()
		{
			IrcControl irc = Harness.Start();
			string me = Harness.Unique("me"), channel = Harness.Unique("#q"), closed = Harness.Unique("#c");
			IrcControl.IrcConnection session = Harness.Connect(irc, me);
			irc.SendCommand("/show Notify");

			// A client in the same channel sees the quit message; the notify panel shows it online
			// while connected.
			irc.SendCommand(new IrcControl.ClientContext(session), "/join " + channel);
			irc.SendCommand(new IrcControl.ClientContext(session), "/join " + closed);
			using (RawClient watcher = new RawClient(Harness.Unique("w")))
			{
				watcher.Send("JOIN " + channel);
				Assert.True(watcher.Wait(" 366 "));
				irc.SendCommand("/notify " + watcher.Nick);
				// The notify panel's title ends with the online and offline counts.
				Assert.True(Harness.Pump(() => irc.notifyWindow.Host.HostDock.Text.EndsWith("on:1  off:0")));
				// A closed channel is not joined again on reconnect.
				Assert.True(Harness.Pump(() => session.FindChannel(closed) != null));
				irc.SendCommand(new IrcControl.ClientContext(session.FindChannel(closed)), "/close");
				irc.SendCommand(new IrcControl.ClientContext(session), "/quit see you");
				// /quit disconnects at once and clears ResendCount, so no automatic retry follows.
				Assert.False(session.IsConnected());
				Assert.Equal(0, session.ResendCount);
				Assert.EndsWith("on:0  off:1", irc.notifyWindow.Host.HostDock.Text);
				Assert.True(watcher.Wait(" QUIT :"));
				Assert.StartsWith(":" + me + "!", watcher.Find(" QUIT :"));
				Assert.Contains("see you", watcher.Find(" QUIT :"));
			}

			irc.SendCommand(new IrcControl.ClientContext(session), "/reconnect");
			// Waits for the channel to be joined again, not just for registration.
			Assert.True(Harness.Pump(() => session.IsRegistered() && !session.FindChannel(channel).IsParted));
			Assert.Equal(me, session.MyNick);
			Assert.Null(session.FindChannel(closed));
			Harness.Stop(irc);
		}

		[Fact]
		public void SslServerRegistersOverTls()
		{
			IrcControl irc = Harness.Start();
			irc.Config.SetNickname(Harness.Unique("me"));
			irc.Config.SetUserName("tester");
			irc.SendCommand("/server -ssl " + Harness.Host + " " + Harness.SslPort);
			IrcControl.IrcConnection session = Session(irc, 0);
			Assert.True(Harness.Pump(() => session.IsRegistered()));

			Assert.True(session.ServerOption);
			Assert.True(session.Session.UseSsl);
			// DCC reads the local address from DataSocket, on TLS sessions too.
			Assert.NotNull(session.Session.DataSocket.LocalEndPoint);
			Assert.True(Harness.Pump(() => Status(session).Contains("End of MOTD command")));
			Harness.Stop(irc);
		}

		/// <summary>
		/// An HTTP proxy on 127.0.0.1 for one client: hands its CONNECT line to request, opens that
		/// target, answers 200 and relays both ways. Returns the port.
		/// </summary>
		static int HttpProxy(Action<string> request)
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			new Thread(() =>
			{
				using (TcpClient client = listener.AcceptTcpClient())
				{
					// Stops listening after the first client.
					listener.Stop();
					StreamReader reader = new StreamReader(client.GetStream());
					string line = reader.ReadLine();
					// Skips the request headers up to the blank line.
					while (!String.IsNullOrEmpty(reader.ReadLine())) { }
					// "CONNECT host:port HTTP/1.0" gives target[0] the host and target[1] the
					// port.
					string[] target = line.Split(' ')[1].Split(':');
					using (TcpClient server = new TcpClient(target[0], int.Parse(target[1])))
					{
						byte[] ok = Encoding.ASCII.GetBytes("HTTP/1.0 200 Connection established\r\n\r\n");
						client.GetStream().Write(ok, 0, ok.Length);
						request(line);
						// Either side closing ends a copy with an exception, which ends the relay.
						new Thread(() => { try { server.GetStream().CopyTo(client.GetStream()); } catch { } }) { IsBackground = true }.Start();
						try { client.GetStream().CopyTo(server.GetStream()); } catch { }
					}
				}
			}) { IsBackground = true }.Start();
			return ((IPEndPoint)listener.LocalEndpoint).Port;
		}

		[Fact]
		public void ProxySettingSendsTheConnectionThroughTheProxy()
		{
			string request = null;
			int proxy = HttpProxy(line => request = line);
			IrcControl irc = Harness.Start();
			foreach (string setting in new string[] { "Proxy On", "ProxyType HTTP", "ProxyHost " + Harness.Host, "ProxyPort " + proxy })
				irc.SendCommand("/setconf " + setting);

			IrcControl.IrcConnection session = Harness.Connect(irc, Harness.Unique("me"));
			Assert.Equal("CONNECT " + Harness.Host + ":" + Harness.Port + " HTTP/1.0", request);
			Assert.Contains("*** Connecting to HTTP proxy " + Harness.Host + " (" + proxy + ")", Status(session));
			Harness.Stop(irc);
		}

		[Fact]
		public void FailedConnectIsRetriedUntilTheServerAnswers()
		{
			int port = FreePort();
			IrcControl irc = Harness.Start();
			irc.Config.SetUserName("tester");
			// A short retry timeout keeps the test quick.
			irc.Config.ConnectionRetryTimeout = 1;
			IrcControl.IrcConnection session = Session(irc, 0);
			irc.SendCommand("/server " + Harness.Host + " " + port);
			Assert.True(Harness.Pump(() => Status(session).Contains("Unable to connect")));
			Assert.Null(session.Session);
			// After the first failure the counter holds ConnectionRetry; it returns to 0 once
			// registered.
			Assert.Equal(irc.Config.ConnectionRetry, session.ResendCount);

			// A listener now opens on the refused port, and the next retry reaches it.
			Fake(port, (client, reader, writer) => writer.WriteLine(":irc.fake 001 retried :Welcome"));
			Assert.True(Harness.Pump(() => session.IsRegistered()));
			Assert.Equal(0, session.ResendCount);
			Harness.Stop(irc);
		}

		[Fact]
		public void DnsPrintsTheAddress()
		{
			IrcControl irc = Harness.Start();
			IrcControl.IrcConnection session = Session(irc, 0);
			irc.SendCommand("/dns localhost");
			Assert.True(Harness.Pump(() => Status(session).Contains("Resolved localhost to ")));
			Harness.Stop(irc);
		}
	}
}
