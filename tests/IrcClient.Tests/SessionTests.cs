using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using CALVOLIO;
using Xunit;

namespace IrcClient.Tests
{
	/// <summary>
	/// The server session against ngircd on 127.0.0.1: connect and register, the alternate nick,
	/// PING, /nick, /quit and /reconnect, a second session, TLS, the retry and /dns.
	/// </summary>
	public class SessionTests
	{
		static IrcControl.IrcConnection Session(IrcControl irc, int index)
		{
			return (IrcControl.IrcConnection)irc.Sessions[index];
		}

		static string Status(IrcControl.IrcConnection session)
		{
			return session.View.output.Text;
		}

		/// <summary>Sets nick and a user name ngircd takes, and connects Sessions[0] until registered.</summary>
		static IrcControl.IrcConnection Connect(IrcControl irc, string nick, string args)
		{
			irc.Config.SetNickname(nick);
			irc.Config.SetUserName("tester");
			irc.SendCommand("/server " + args);
			IrcControl.IrcConnection session = Session(irc, 0);
			Assert.True(Harness.Pump(() => session.IsRegistered()));
			return session;
		}

		/// <summary>Quits every session, so the server's per-address limit is not reached.</summary>
		static void Stop(IrcControl irc)
		{
			foreach (IrcControl.IrcConnection session in irc.Sessions)
				session.Quit(null);
			Harness.Stop(irc);
		}

		[Fact]
		public void ServerConnectsRegistersAndShowsTheWelcome()
		{
			IrcControl irc = Harness.Start();
			string me = Harness.Unique("me");
			IrcControl.IrcConnection session = Connect(irc, me, Harness.Host + " " + Harness.Port);

			Assert.Equal(me, session.MyNick);
			Assert.True(Harness.Pump(() => Status(session).Contains("End of MOTD command") && session.ResolvedAddress != null));
			Assert.Contains("Welcome to the Internet Relay Network " + me, Status(session));
			// 005 PREFIX and CHANTYPES; USERHOST gave the address seen by the server.
			Assert.Equal("~&@%+", session.x97);
			Assert.Equal("#&+", session.qg);
			Assert.Equal(IPAddress.Loopback, session.ResolvedAddress);
			Stop(irc);
		}

		[Fact]
		public void TakenNickMakesTheSecondSessionUseTheAltNick()
		{
			IrcControl irc = Harness.Start();
			string me = Harness.Unique("me"), alt = Harness.Unique("alt");
			irc.Config.SetAltNickname(alt);
			Connect(irc, me, Harness.Host + " " + Harness.Port);

			irc.SendCommand("/newserver " + Harness.Host + " " + Harness.Port);
			Assert.Equal(2, irc.Sessions.Count);
			IrcControl.IrcConnection second = Session(irc, 1);
			Assert.True(Harness.Pump(() => second.IsRegistered()));
			Assert.Equal(alt, second.MyNick);
			Assert.Contains("Nickname already in use", Status(second));
			Stop(irc);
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
			new Thread(() =>
			{
				using (TcpClient client = listener.AcceptTcpClient())
				{
					StreamReader reader = new StreamReader(client.GetStream());
					StreamWriter writer = new StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\r\n" };
					for (string line; (line = reader.ReadLine()) != null && !line.StartsWith("USER "); ) { }
					script(client, reader, writer);
					while (reader.ReadLine() != null) { }
				}
				listener.Stop();
			}) { IsBackground = true }.Start();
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
				for (string line; (line = reader.ReadLine()) != null && pong == null; )
					if (line.StartsWith("PONG"))
						pong = line;
			});

			IrcControl irc = Harness.Start();
			Connect(irc, "pinged", Harness.Host + " " + port);
			Assert.True(Harness.Pump(() => pong != null));
			Assert.Equal("PONG :tok42", pong);
			Stop(irc);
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
					query.WriteLine(((IPEndPoint)client.Client.RemoteEndPoint).Port + ", " + ((IPEndPoint)client.Client.LocalEndPoint).Port);
					reply = new StreamReader(ident.GetStream()).ReadLine();
				}
				writer.WriteLine(":irc.fake 001 identified :Welcome");
			});

			IrcControl irc = Harness.Start();
			irc.Config.SetRefreshInterval(identPort);
			irc.Config.SetIdentMode(2);
			Assert.Null(irc.IdentServer);
			Connect(irc, "identified", Harness.Host + " " + port);
			Assert.Contains(": USERID : WINDOWS : tester", reply);
			Assert.Null(irc.IdentServer);
			Stop(irc);
		}

		[Fact]
		public void NickCommandChangesTheNick()
		{
			IrcControl irc = Harness.Start();
			string renamed = Harness.Unique("nn");
			IrcControl.IrcConnection session = Connect(irc, Harness.Unique("me"), Harness.Host + " " + Harness.Port);

			irc.SendCommand(new IrcControl.ClientContext(session), "/nick " + renamed);
			Assert.True(Harness.Pump(() => session.MyNick == renamed));
			Assert.Contains("You are now known as " + renamed, Status(session));
			Stop(irc);
		}

		[Fact]
		public void QuitSendsItsMessageAndReconnectRegistersAgain()
		{
			IrcControl irc = Harness.Start();
			string me = Harness.Unique("me"), channel = Harness.Unique("#q");
			IrcControl.IrcConnection session = Connect(irc, me, Harness.Host + " " + Harness.Port);

			// A second session, under the alternate nick, in the same channel sees the quit message.
			irc.Config.SetAltNickname(Harness.Unique("w"));
			irc.SendCommand("/newserver " + Harness.Host + " " + Harness.Port);
			IrcControl.IrcConnection watcher = Session(irc, 1);
			Assert.True(Harness.Pump(() => watcher.IsRegistered()));
			irc.SendCommand(new IrcControl.ClientContext(session), "/join " + channel);
			irc.SendCommand(new IrcControl.ClientContext(watcher), "/join " + channel);
			Assert.True(Harness.Pump(() => watcher.x8(channel) != null && watcher.x8(channel).GetUserCount() == 2));

			irc.SendCommand(new IrcControl.ClientContext(session), "/quit see you");
			Assert.False(session.IsConnected());
			Assert.Equal(0, session.ResendCount);
			Assert.True(Harness.Pump(() => watcher.x8(channel).GetUserCount() == 1));
			Assert.Contains(me + " has quit", watcher.x8(channel).View.OutputView.Text);
			Assert.Contains("see you", watcher.x8(channel).View.OutputView.Text);

			irc.SendCommand(new IrcControl.ClientContext(session), "/reconnect");
			Assert.True(Harness.Pump(() => session.IsRegistered()));
			Assert.Equal(me, session.MyNick);
			Stop(irc);
		}

		[Fact]
		public void SslServerRegistersOverTls()
		{
			IrcControl irc = Harness.Start();
			IrcControl.IrcConnection session = Connect(irc, Harness.Unique("me"), "-ssl " + Harness.Host + " " + Harness.SslPort);

			Assert.True(session.ServerOption);
			Assert.True(session.Session.UseSsl);
			// DCC reads the local address from DataSocket, on TLS sessions too.
			Assert.NotNull(session.Session.DataSocket.LocalEndPoint);
			Assert.True(Harness.Pump(() => Status(session).Contains("End of MOTD command")));
			Stop(irc);
		}

		[Fact]
		public void FailedConnectIsRetriedUntilTheServerAnswers()
		{
			int port = FreePort();
			IrcControl irc = Harness.Start();
			irc.Config.SetUserName("tester");
			irc.Config.ConnectionRetryTimeout = 1;
			IrcControl.IrcConnection session = Session(irc, 0);
			irc.SendCommand("/server " + Harness.Host + " " + port);
			Assert.True(Harness.Pump(() => Status(session).Contains("Unable to connect")));
			Assert.Null(session.Session);
			Assert.Equal(irc.Config.ConnectionRetry, session.ResendCount);

			Fake(port, (client, reader, writer) => writer.WriteLine(":irc.fake 001 retried :Welcome"));
			Assert.True(Harness.Pump(() => session.IsRegistered()));
			Assert.Equal(0, session.ResendCount);
			Stop(irc);
		}

		[Fact]
		public void DnsPrintsTheAddress()
		{
			IrcControl irc = Harness.Start();
			IrcControl.IrcConnection session = Session(irc, 0);
			irc.SendCommand("/dns localhost");
			Assert.True(Harness.Pump(() => Status(session).Contains("Resolved localhost to ")));
			Stop(irc);
		}
	}
}
