using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using CALVOLIO;
using Xunit;

namespace IrcClient.Tests
{
	/// <summary>
	/// Queries, DCC chats and DCC transfers against ngircd on 127.0.0.1: the other end is a
	/// raw-socket IRC client, whose DCC side is a plain socket on 127.0.0.1, or the program itself.
	/// </summary>
	public class ChatTests
	{
		/// <summary>Types text into a query or chat window and presses key.</summary>
		static void Type(ChatForm view, string text, char key)
		{
			// The key handler reads the input box, so the text is set there first, as if typed.
			view.InputBox.Text = text;
			// The caret goes after the last character, where real typing would leave it.
			view.InputBox.Select(text.Length, 0);
			// The handler is private, so reflection reaches it. If it is renamed, GetMethod
			// returns null and Invoke throws NullReferenceException.
			typeof(ChatForm).GetMethod("OnInputKeyPress", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(view, new object[] { view.InputBox, new KeyPressEventArgs(key) });
		}

		/// <summary>Accepts the program's connection on listener, pumping while it comes.</summary>
		static TcpClient Accept(TcpListener listener)
		{
			// Pending polls without blocking, so the program keeps getting pumped while it dials.
			// AcceptTcpClient then returns at once.
			Assert.True(Harness.Pump(() => listener.Pending()));
			TcpClient peer = listener.AcceptTcpClient();
			// A read that gets no line fails after 10 s instead of hanging the run.
			peer.ReceiveTimeout = 10000;
			return peer;
		}

		static TcpListener Listen()
		{
			// Port 0 lets the system pick a free port. PortOf reads it back once the listener has
			// started.
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			return listener;
		}

		static int PortOf(TcpListener listener)
		{
			return ((IPEndPoint)listener.LocalEndpoint).Port;
		}

		static byte[] RandomBytes(int n)
		{
			byte[] data = new byte[n];
			// Seeding with n gives the same bytes for the same size on every run, so a failed
			// transfer can be repeated.
			new Random(n).NextBytes(data);
			return data;
		}

		static string Ctcp(string nick, string text)
		{
			// CTCP text is wrapped in \x01 inside the PRIVMSG body.
			return "PRIVMSG " + nick + " :\x01" + text + "\x01";
		}

		/// <summary>Waits for the prompt that asks text, closing those before it, and presses Accept.</summary>
		static void PressAccept(string text)
		{
			TextPromptForm form = null;
			Assert.True(Harness.Pump(() =>
			{
				form = Application.OpenForms.OfType<TextPromptForm>().FirstOrDefault(f => f.Visible);
				// Any other visible prompt, such as the start-up one, is closed so the one being
				// waited for can show.
				if (form != null && !form.Controls.OfType<Label>().Any(l => l.Text.Contains(text)))
				{
					form.Close();
					form = null;
				}
				return form != null;
			}));
			// Index 2 is taken as Accept. Reordering the buttons changes what this presses.
			form.Buttons[2].PerformClick();
		}

		static void Write(TcpClient peer, string line)
		{
			// Lines end in a bare "\n". Encoding.ASCII turns any non-ASCII character into '?'.
			byte[] data = Encoding.ASCII.GetBytes(line + "\n");
			peer.GetStream().Write(data, 0, data.Length);
		}

		[Fact]
		public void PrivateMessageOpensAQueryWhereTypedTextGoesOutLogsAndCloseClosesIt()
		{
			IrcControl irc = Harness.Start();
			string me = Harness.Unique("me");
			using (RawClient other = new RawClient(Harness.Unique("qp")))
			{
				IrcControl.IrcConnection session = Harness.Connect(irc, me);
				// Three input lines set the box height checked below.
				irc.SendCommand("/setconf InputLines 3");
				other.Send("PRIVMSG " + me + " :hello in private");
				IrcControl.QueryWindow query = null;
				// The query is captured inside the lambda, so it is still usable after Pump. The
				// wait covers both the window and the rendered line.
				Assert.True(Harness.Pump(() => session.Queries.Count == 1 && (query = (IrcControl.QueryWindow)session.Queries[0]).view.output.Text.Contains("<" + other.Nick + "> hello in private")));
				Assert.Equal(other.Nick, query.nick);
				// With a font height of 13, for example, the box is (13 + 1) * 3 + 6 = 48 pixels.
				Assert.Equal((query.view.InputBox.Font.Height + 1) * 3 + 6, query.view.InputBox.Height);

				// "/log" turns this window's log on: the next line goes to "nick.log".
				Type(query.view, "/log on", '\r');
				Type(query.view, "hello back", '\r');
				Assert.True(other.Wait("PRIVMSG " + other.Nick + " :hello back"));
				Assert.Contains("<" + me + "> hello back", query.view.output.Text);
				// "/log" with no argument turns the log off and drops the writer.
				Type(query.view, "/log", '\r');
				Assert.Null(query.logWriter);
				// Pasted lines go out one by one, none as a raw line of its own.
				Type(query.view, "one\r\ntwo\r\nQUIT :x", '\r');
				Assert.True(other.Wait("PRIVMSG " + other.Nick + " :QUIT :x"));
				// "two" was sent before the line just awaited on the same connection, so looking
				// it up is enough.
				Assert.NotNull(other.Find("PRIVMSG " + other.Nick + " :two"));
				// The log sits in the log folder, or in the base folder when none is set.
				Assert.Contains("hello back", File.ReadAllText(Path.Combine(irc.Config.GetLogFolder() ?? irc.Config.GetBaseFolder(), other.Nick + ".log")));

				Type(query.view, "/close", '\r');
				Assert.True(Harness.Pump(() => session.Queries.Count == 0));

				// "/msg nick text" opens the query again and sends through it.
				irc.SendCommand(new IrcControl.ClientContext(session), "/msg " + other.Nick + " once more");
				Assert.True(other.Wait("PRIVMSG " + other.Nick + " :once more"));
				// Reopening the query leaves exactly one, not a second window for the same nick.
				Assert.Single(session.Queries);
			}
			Harness.Stop(irc);
		}

		[Fact]
		public void AcceptedDccChatCarriesLinesBothWaysAndIsLogged()
		{
			string folder = Harness.NewFolder();
			IrcControl irc = Harness.Start(folder);
			// Accept avoids a prompt that would hold the connection back.
			irc.Config.ApplyConfigSetting("ActionChatRequest", "Accept");
			// Auto-log opens the chat's log without a "/log on".
			irc.Config.SetAutoLog(true);
			string me = Harness.Unique("me");
			using (RawClient other = new RawClient(Harness.Unique("dc")))
			{
				Harness.Connect(irc, me);
				TcpListener listener = Listen();
				// The offer names the listener's port, which the program then dials.
				other.Send(Ctcp(me, "DCC CHAT chat 2130706433 " + PortOf(listener)));
				using (TcpClient peer = Accept(listener))
				{
					IrcControl.ButtonItem chat = (IrcControl.ButtonItem)irc.DccChats[0];
					Assert.True(Harness.Pump(() => chat.IsConnected()));
					Assert.Equal(other.Nick, chat.Nick);

					byte[] line = Encoding.ASCII.GetBytes("hello over dcc\n");
					peer.GetStream().Write(line, 0, line.Length);
					Assert.True(Harness.Pump(() => chat.Window.output.Text.Contains("<" + other.Nick + "> hello over dcc")));

					Type(chat.Window, "hi back", '\r');
					// ReadLine is bounded by the peer's 10 s ReceiveTimeout.
					Assert.Equal("hi back", new StreamReader(peer.GetStream()).ReadLine());
					Assert.Contains("<" + me + "> hi back", chat.Window.output.Text);
				}
				// The peer hung up: the chat ends and its log is closed with both lines in it.
				IrcControl.ButtonItem ended = (IrcControl.ButtonItem)irc.DccChats[0];
				Assert.True(Harness.Pump(() => ended.State == IrcControl.ButtonItem.ChatStates.Disconnected));
				string log = File.ReadAllText(Path.Combine(irc.Config.GetLogFolder() ?? irc.Config.GetBaseFolder(), other.Nick + ".log"));
				Assert.Contains("hello over dcc", log);
				Assert.Contains("hi back", log);
				listener.Stop();
			}
			Harness.Stop(irc);
		}

		[Fact]
		public void AskedChatOfferOpensTheChatWhenAccepted()
		{
			IrcControl irc = Harness.Start();
			irc.Config.ApplyConfigSetting("ActionChatRequest", "Ask");
			string me = Harness.Unique("me");
			using (RawClient other = new RawClient(Harness.Unique("ak")))
			{
				Harness.Connect(irc, me);
				TcpListener listener = Listen();
				other.Send(Ctcp(me, "DCC CHAT chat 2130706433 " + PortOf(listener)));
				// The prompt text carries the peer's address in parentheses.
				PressAccept(other.Nick + " (127.0.0.1) wants to chat ?");
				using (TcpClient peer = Accept(listener))
				{
					IrcControl.ButtonItem chat = (IrcControl.ButtonItem)irc.DccChats[0];
					Assert.True(Harness.Pump(() => chat.IsConnected()));
					Assert.Equal(other.Nick, chat.Nick);
				}
				listener.Stop();
			}
			Harness.Stop(irc);
		}

		[Fact]
		public void AcceptingAnAskedFileOfferRunsNoCommandFromTheOfferedName()
		{
			IrcControl irc = Harness.Start();
			irc.Config.ApplyConfigSetting("ActionReceiveRequest", "Ask");
			string me = Harness.Unique("me");
			using (RawClient other = new RawClient(Harness.Unique("ak")))
			{
				Harness.Connect(irc, me);
				// The quoted name holds " | " and then a /set. If it were run as a command line, a
				// variable named injected would show up in pendingRequests.
				other.Send(Ctcp(me, "DCC SEND \"a | /set injected 1\" 2130706433 1 10"));
				PressAccept("wants to send you");
				Assert.DoesNotContain(irc.pendingRequests.Cast<IrcControl.PendingRequest>(), v => v.File == "injected");
			}
			Harness.Stop(irc);
		}

		[Fact]
		public void DccServerTakesAnAskedChatAndAFileOnItsPort()
		{
			string folder = Harness.NewFolder();
			IrcControl irc = Harness.Start(folder);
			irc.Config.ApplyConfigSetting("ActionChatRequest", "Ask");
			irc.Config.ApplyConfigSetting("ActionReceiveRequest", "Accept");
			irc.Config.SetNickname("server" + Harness.Unique("n"));
			// Binding port 0 and stopping at once yields a port that is free for the DCC server to
			// bind.
			TcpListener free = Listen();
			int port = PortOf(free);
			free.Stop();
			irc.Config.ApplyConfigSetting("DCCServerPort", port.ToString());
			irc.SendCommand("/dccserver on");

			// "100 nick" asks for a chat; Accept answers "101 own-nick" and opens it.
			using (TcpClient peer = new TcpClient(Harness.Host, port))
			{
				peer.ReceiveTimeout = 10000;
				// "100 nick" is the chat request on the DCC server port.
				Write(peer, "100 peer");
				PressAccept("peer (127.0.0.1) wants to chat ?");
				// The "101" reply is sent only once Accept is pressed, so it is read after the
				// prompt.
				Assert.Equal("101 " + irc.Config.GetNickname(), new StreamReader(peer.GetStream()).ReadLine());
				IrcControl.ButtonItem chat = (IrcControl.ButtonItem)irc.DccChats[0];
				Write(peer, "hello server");
				Assert.True(Harness.Pump(() => chat.Window.output.Text.Contains("<peer> hello server")));
			}

			// "120 nick size file" offers a file; it is received from 0 ("121 own-nick 0").
			byte[] data = RandomBytes(30000);
			IrcControl.DccTransfer transfer;
			using (TcpClient peer = new TcpClient(Harness.Host, port))
			{
				peer.ReceiveTimeout = 10000;
				Write(peer, "120 peer 30000 served.bin");
				// The reply is read only once the transfer exists, so it is not awaited before the
				// offer is handled.
				Assert.True(Harness.Pump(() => irc.DccTransfers.Count == 1));
				Assert.Equal("121 " + irc.Config.GetNickname() + " 0", new StreamReader(peer.GetStream()).ReadLine());
				peer.GetStream().Write(data, 0, data.Length);
				transfer = (IrcControl.DccTransfer)irc.DccTransfers[0];
				// All 30000 bytes are acknowledged before the peer closes, so the close cannot cut
				// the file short.
				Assert.True(Harness.Pump(() => transfer.AckedBytes == 30000));
			}
			// Phase 3 with ErrorCode 0 is what both receive tests take as a finished transfer.
			Assert.True(Harness.Pump(() => transfer.Phase == 3));
			Assert.Equal(0, transfer.ErrorCode);
			Assert.Equal(data, File.ReadAllBytes(transfer.FullPath));
			Harness.Stop(irc);
		}

		[Fact]
		public void PassiveDccChatOfferMakesTheProgramListenAndAnswer()
		{
			IrcControl irc = Harness.Start();
			irc.Config.ApplyConfigSetting("ActionChatRequest", "Accept");
			string me = Harness.Unique("me");
			using (RawClient other = new RawClient(Harness.Unique("pc")))
			{
				Harness.Connect(irc, me);
				// Port 0 with an id asks the program to listen; it answers with its port and the id.
				other.Send(Ctcp(me, "DCC CHAT chat 2130706433 0 77"));
				// The answer ends with address, port and id, e.g. "... 2130706433 51234 77", so
				// the port is the second field from the end.
				Assert.True(other.Wait(" 77\x01"));
				string[] answer = other.Find(" 77\x01").TrimEnd('\x01').Split(' ');
				// The answer carries the same address number the offer used.
				Assert.Equal("2130706433", answer[answer.Length - 3]);
				using (TcpClient peer = new TcpClient(Harness.Host, int.Parse(answer[answer.Length - 2])))
				{
					IrcControl.ButtonItem chat = (IrcControl.ButtonItem)irc.DccChats[0];
					Assert.True(Harness.Pump(() => chat.IsConnected()));
					byte[] line = Encoding.ASCII.GetBytes("reverse works\n");
					peer.GetStream().Write(line, 0, line.Length);
					Assert.True(Harness.Pump(() => chat.Window.output.Text.Contains("<" + other.Nick + "> reverse works")));
				}
			}
			Harness.Stop(irc);
		}

		[Fact]
		public void RefusedChatOfferIsAnsweredWithRejectAndOpensNoChat()
		{
			IrcControl irc = Harness.Start();
			irc.Config.ApplyConfigSetting("ActionChatRequest", "Refuse");
			string me = Harness.Unique("me");
			using (RawClient other = new RawClient(Harness.Unique("rc")))
			{
				Harness.Connect(irc, me);
				// Nothing listens on 5999; a refusal must not dial it.
				other.Send(Ctcp(me, "DCC CHAT chat 2130706433 5999"));
				Assert.True(other.Wait("NOTICE " + other.Nick + " :\x01" + "DCC REJECT CHAT chat\x01"));
				Assert.Empty(irc.DccChats);
			}
			Harness.Stop(irc);
		}

		[Fact]
		public void OwnChatOfferEndsWhenThePeerRejectsIt()
		{
			IrcControl irc = Harness.Start();
			string me = Harness.Unique("me");
			using (RawClient other = new RawClient(Harness.Unique("oc")))
			{
				IrcControl.IrcConnection session = Harness.Connect(irc, me);
				irc.SendCommand(new IrcControl.ClientContext(session), "/dcc chat " + other.Nick);
				// The chat item is read only after the offer has gone out.
				Assert.True(other.Wait(":\x01" + "DCC CHAT chat "));
				IrcControl.ButtonItem chat = (IrcControl.ButtonItem)irc.DccChats[0];

				other.Send("NOTICE " + me + " :\x01" + "DCC REJECT CHAT chat\x01");
				Assert.True(Harness.Pump(() => chat.State == IrcControl.ButtonItem.ChatStates.Disconnected));
				Assert.Contains("*** Chat refused", chat.Window.output.Text);
			}
			Harness.Stop(irc);
		}

		[Fact]
		public void DccSendToItselfDeliversEqualBytesAndTheTransfersPanelShowsSortsAndDeletesBothEnds()
		{
			string folder = Harness.NewFolder();
			IrcControl irc = Harness.Start(folder);
			irc.Config.ApplyConfigSetting("ActionReceiveRequest", "Accept");
			// Completed rows are kept so the panel can still show them below.
			irc.Config.ApplyConfigSetting("TransfersClearCompleted", "off");
			// Showing transfers creates the panel whose list is checked.
			irc.Config.SetShowTransfers(true);
			byte[] data = RandomBytes(200000);
			string source = Path.Combine(folder, "Out", "data.bin");
			File.WriteAllBytes(source, data);
			string me = Harness.Unique("me");

			IrcControl.IrcConnection session = Harness.Connect(irc, me);
			irc.SendCommand(new IrcControl.ClientContext(session), "/dcc send " + me + " \"" + source + "\"");
			// Sending to one's own nick makes two transfers, one upload and one download. The 20 s
			// wait leaves room for 200000 bytes.
			Assert.True(Harness.Pump(() => irc.DccTransfers.Count == 2 && ((IrcControl.DccTransfer)irc.DccTransfers[0]).Phase == 3 && ((IrcControl.DccTransfer)irc.DccTransfers[1]).Phase == 3, 20000));

			foreach (IrcControl.DccTransfer transfer in irc.DccTransfers)
				Assert.Equal(0, transfer.ErrorCode);
			// The order of the two transfers is not fixed, so the download is picked by
			// IsDownload.
			IrcControl.DccTransfer received = (IrcControl.DccTransfer)irc.DccTransfers[((IrcControl.DccTransfer)irc.DccTransfers[0]).IsDownload ? 0 : 1];
			Assert.Equal(Path.Combine(irc.Config.GetInFolder() ?? irc.Config.GetBaseFolder(), "data.bin"), received.FullPath);
			Assert.Equal(data, File.ReadAllBytes(received.FullPath));

			// The rows follow on the next tick of the timer.
			ListView list = irc.transferWindow.ListPanel.transferList;
			Assert.Equal(2, list.Items.Count);
			Assert.True(Harness.Pump(() => list.Items.Cast<ListViewItem>().All(i => i.SubItems[4].Text == "Done")));
			// The rows are sorted here because their order before the column click is not fixed.
			Assert.Equal(new string[] { "IN", "OUT" }, list.Items.Cast<ListViewItem>().Select(i => i.SubItems[0].Text).OrderBy(t => t));
			foreach (ListViewItem item in list.Items)
				Assert.Equal("100%", item.SubItems[5].Text);

			// A click on the I/O column sorts the rows by it; Delete removes the selected row.
			TransferListControl panel = irc.transferWindow.ListPanel;
			typeof(TransferListControl).GetMethod("OnColumnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(panel, new object[] { list, new ColumnClickEventArgs(0) });
			Assert.Equal(new string[] { "IN", "OUT" }, list.Items.Cast<ListViewItem>().Select(i => i.SubItems[0].Text));
			// Selection needs the list's window, which a shown panel has.
			Assert.NotEqual(IntPtr.Zero, list.Handle);
			// After the sort, row 1 is the upload. Deleting it leaves only the download.
			list.Items[1].Selected = true;
			typeof(TransferListControl).GetMethod("OnListKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(panel, new object[] { list, new KeyEventArgs(Keys.Delete) });
			Assert.Single(list.Items);
			Assert.True(((IrcControl.DccTransfer)Assert.Single(irc.DccTransfers)).IsDownload);
			Harness.Stop(irc);
		}

		[Fact]
		public void PartialFileIsResumedThroughResumeAndAccept()
		{
			string folder = Harness.NewFolder();
			IrcControl irc = Harness.Start(folder);
			irc.Config.ApplyConfigSetting("ActionReceiveRequest", "Accept");
			byte[] data = RandomBytes(50000);
			string target = Path.Combine(irc.Config.GetInFolder() ?? irc.Config.GetBaseFolder(), "part.bin");
			// 20000 of the 50000 bytes are already on disk.
			using (FileStream partial = File.Create(target))
				partial.Write(data, 0, 20000);
			string me = Harness.Unique("me");
			using (RawClient other = new RawClient(Harness.Unique("rs")))
			{
				Harness.Connect(irc, me);
				TcpListener listener = Listen();
				int port = PortOf(listener);
				other.Send(Ctcp(me, "DCC SEND part.bin 2130706433 " + port + " 50000"));
				// RESUME names file.ext, not part.bin, and carries the offer's port and the 20000
				// bytes on disk. The ACCEPT echoes all three.
				Assert.True(other.Wait("DCC RESUME file.ext " + port + " 20000"));
				other.Send(Ctcp(me, "DCC ACCEPT file.ext " + port + " 20000"));

				IrcControl.DccTransfer transfer = (IrcControl.DccTransfer)irc.DccTransfers[0];
				using (TcpClient peer = Accept(listener))
				{
					// Only the remaining bytes are sent: 20000 + 30000 = 50000 acknowledged.
					peer.GetStream().Write(data, 20000, 30000);
					Assert.True(Harness.Pump(() => transfer.AckedBytes == 50000));
				}
				Assert.True(Harness.Pump(() => transfer.Phase == 3));
				Assert.Equal(0, transfer.ErrorCode);
				listener.Stop();
			}
			Harness.Stop(irc);
			// The file is compared after Stop.
			Assert.Equal(data, File.ReadAllBytes(target));
		}

		[Fact]
		public void OfferOfAFileAlreadyCompleteIsRejected()
		{
			string folder = Harness.NewFolder();
			IrcControl irc = Harness.Start(folder);
			irc.Config.ApplyConfigSetting("ActionReceiveRequest", "Accept");
			File.WriteAllBytes(Path.Combine(irc.Config.GetInFolder() ?? irc.Config.GetBaseFolder(), "done.bin"), RandomBytes(1000));
			string me = Harness.Unique("me");
			using (RawClient other = new RawClient(Harness.Unique("dn")))
			{
				Harness.Connect(irc, me);
				// done.bin already holds all 1000 offered bytes, so there is nothing to receive
				// and the offer is rejected.
				other.Send(Ctcp(me, "DCC SEND done.bin 2130706433 5999 1000"));
				Assert.True(other.Wait("NOTICE " + other.Nick + " :\x01" + "DCC REJECT SEND done.bin\x01"));
				Assert.Empty(irc.DccTransfers);
			}
			Harness.Stop(irc);
		}
	}
}
