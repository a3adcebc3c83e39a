using System;
using System.IO;
using System.Net;
using System.Text;
using System.Globalization;
using System.Windows.Forms;

namespace CALVOLIO
{
	public partial class IrcControl : UserControl
	{
		/// <summary>
		/// DCC decimal form of an IPv4 address, built from its bytes as an unsigned number, so
		/// 127.0.0.1 gives "2130706433".
		/// </summary>
		public static string ToDccAddress(IPAddress address)
		{
			byte[] b = address.GetAddressBytes();
			return ((uint)b[0] << 24 | (uint)b[1] << 16 | (uint)b[2] << 8 | (uint)b[3]).ToString();
		}

		/// <summary>
		/// The inverse of ToDccAddress, for incoming offers: "2130706433" gives 127.0.0.1. Text
		/// that is not an unsigned number gives null.
		/// </summary>
		public static IPAddress FromDccAddress(string text)
		{
			uint n;
			if (!UInt32.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out n))
				return null;
			return new IPAddress(new byte[] { (byte)(n >> 24), (byte)(n >> 16), (byte)(n >> 8), (byte)n });
		}

		/// <summary>
		/// Opens (appends to) the log of a window: "name.log" in the log folder, falling back to
		/// the base folder, named after the channel, query nick, chat nick, user window or
		/// session. Returns null when the window kind has no log or the file cannot be opened.
		/// </summary>
		internal static StreamWriter OpenLogFile(ClientContext context)
		{
			string name = null;
			if (context.IsChannel) name = context.Channel.Name;
			else if (context.IsUser) name = context.User.nick;
			else if (context.IsGroup) name = context.Group.Nick;
			else if (context.IsList) name = context.List.Target;
			else if (context.IsSession) name = context.GetSession().DisplayName != null ? context.GetSession().DisplayName : "Status";
			if (name == null)
				return null;

			// Characters a file name cannot hold become '_'.
			foreach (char c in Path.GetInvalidFileNameChars())
				name = name.Replace(c, '_');

			string folder = context.Irc.Config.GetLogFolder() != null ? context.Irc.Config.GetLogFolder() : context.Irc.Config.GetBaseFolder();
			StreamWriter writer;
			try
			{
				writer = new StreamWriter(folder + name + ".log", true, Encoding.Default);
			}
			catch
			{
				writer = null;
			}
			return writer;
		}

		public static void CloseLogFile(StreamWriter writer)
		{
			try
			{
				writer.Close();
			}
			catch {}
		}

		/// <summary>
		/// Writes one line to a log and flushes it, so the file is whole while the window is
		/// open. A write error is ignored.
		/// </summary>
		public static void WriteLog(StreamWriter writer, string line)
		{
			try
			{
				writer.WriteLine(line);
				writer.Flush();
			}
			catch {}
		}

		public partial class IrcConnection
		{
			/// <summary>
			/// An incoming CTCP DCC request from nick; text is the CTCP body after "DCC ", such as
			/// "CHAT chat 2130706433 5000" or "SEND file 2130706433 5000 1024". New chat and file
			/// offers are asked about (0), accepted (1), refused (2) or ignored (3) as
			/// ActionChatRequest and ActionReceiveRequest say; accept is true when the user
			/// accepted an offer at the prompt, whose Accept command is "/dcc accept nick text".
			/// Malformed requests are dropped.
			/// </summary>
			public void HandleDcc(string nick, string user, string host, string text, bool accept)
			{
				CommandLine words = new CommandLine(text, true, 0);
				string kind = words.Count > 0 ? words.Words[0].ToUpper() : null;

				if (kind == "CHAT" && words.Count >= 4)
				{
					DccChat(nick, user, host, text, words, accept);
				}
				else if (kind == "SEND" && words.Count >= 5)
				{
					DccSend(nick, user, host, text, words, accept);
				}
				else if ((kind == "RESUME" || kind == "ACCEPT") && words.Count >= 4)
				{
					DccResume(nick, words, kind == "ACCEPT");
				}
				else if (kind == "REJECT" && words.Count >= 3)
				{
					DccReject(nick, words);
				}

				words.Clear();
			}

			/// <summary>
			/// "CHAT chat ip port [id]": the answer to our reverse request (same id) connects it;
			/// otherwise it is an offer, where port 0 with an id asks us to listen.
			/// </summary>
			private void DccChat(string nick, string user, string host, string text, CommandLine words, bool accept)
			{
				IPAddress ip = IrcControl.FromDccAddress(words.Words[2]);
				int port;
				int id;
				try
				{
					port = int.Parse(words.Words[3]);
					id = words.Count > 4 ? int.Parse(words.Words[4]) : 0;
				}
				catch
				{
					return;
				}
				if (ip == null)
					return;

				if (port != 0 && id != 0)
				{
					foreach (ButtonItem chat in this.Owner.DccChats)
					{
						if (chat.Request == this && chat.ChatId == id && String.Compare(chat.Nick, nick, true) == 0)
						{
							chat.SetTarget(ip.ToString(), port);
							return;
						}
					}
				}

				if (!accept && this.Owner.Config.ActionChatRequest < 2)
					this.Alarm(this.Owner.Config.AlarmChatRequest, this.View.tree);
				if (accept || this.Owner.Config.ActionChatRequest == ConfigStore.ActionKind.Accept)
				{
					this.Owner.DccChats.Add(new ButtonItem(this, false, ip.ToString(), port, id, nick, user, host));
				}
				else if (this.Owner.Config.ActionChatRequest == ConfigStore.ActionKind.Ask)
				{
					// The offer reaches the commands as words ($1 nick, $2- offer), never as
					// template text, so a "|" or "$" in it stays plain text.
					DialogQueue.Enqueue(new ClientContext(this), DialogQueue.DialogRequest.RequestKind.Default, nick + " (" + ip.ToString() + ") wants to chat ?", null,
						"Ignore", "Refuse", "Accept", new CommandLine("- " + nick + ' ' + text, true, 0),
						null, 0, "/ctcpreply $1 DCC REJECT CHAT chat", 0, "/dcc accept $1 $2-", 0);
				}
				else if (this.Owner.Config.ActionChatRequest == ConfigStore.ActionKind.Refuse)
				{
					this.SendMessage("NOTICE {0} :\u0001DCC REJECT CHAT chat\u0001", nick);
					this.PrintLine(this.Owner.Config.RedirectToActiveDcc, 20, "*** DCC: Auto refusing chat from {0} ({1})", nick, ip.ToString());
				}
				else if (this.Owner.Config.ActionChatRequest == ConfigStore.ActionKind.Ignore)
				{
					this.PrintLine(this.Owner.Config.RedirectToActiveDcc, 20, "*** DCC: Auto ignoring chat from {0} ({1})", nick, ip.ToString());
				}
			}

			/// <summary>
			/// "SEND file ip port size [id]": the answer to our passive offer (same id) redirects
			/// it; otherwise it is an offer, received into the In folder. A shorter file already
			/// there is resumed (the transfer sends RESUME itself); a complete one is refused.
			/// </summary>
			private void DccSend(string nick, string user, string host, string text, CommandLine words, bool accept)
			{
				IPAddress ip = IrcControl.FromDccAddress(words.Words[2]);
				int port;
				long size;
				int id;
				try
				{
					port = int.Parse(words.Words[3]);
					size = long.Parse(words.Words[4]);
					id = words.Count > 5 ? int.Parse(words.Words[5]) : 0;
				}
				catch
				{
					return;
				}
				if (ip == null)
					return;

				if (port != 0 && id != 0)
				{
					foreach (DccTransfer transfer in this.Owner.DccTransfers)
					{
						if (transfer.Session == this && !transfer.IsDownload && transfer.BytesTotal == id && String.Compare(transfer.Nick, nick, true) == 0)
						{
							transfer.Redirect(ip.ToString(), port);
							return;
						}
					}
				}

				if (!accept && this.Owner.Config.ActionReceiveRequest < 2)
					this.Alarm(this.Owner.Config.AlarmReceiveRequest, this.View.tree);
				if (accept || this.Owner.Config.ActionReceiveRequest == ConfigStore.ActionKind.Accept)
				{
					string fileName = IrcControl.GetReceivedFileName(words.Words[1]);
					string folder = this.Owner.Config.GetInFolder();
					if (folder == null || !Directory.Exists(folder))
					{
						folder = (this.Owner.Config.GetBaseFolder() != null && Directory.Exists(this.Owner.Config.GetBaseFolder())) ? this.Owner.Config.GetBaseFolder() : Directory.GetCurrentDirectory();
					}
					string path = Path.Combine(folder, fileName);

					// A shorter file on disk is resumed from its length; an equal or larger one is
					// taken as complete and refused.
					bool resume = File.Exists(path);
					if (resume && new FileInfo(path).Length >= size)
					{
						this.SendMessage("NOTICE {0} :\u0001DCC REJECT SEND {1}\u0001", nick, words.Words[1]);
						this.PrintLine(this.Owner.Config.RedirectToActiveDcc, 20, "*** DCC: File {0} already completed", path);
						return;
					}
					this.Owner.DccTransfers.Add(new DccTransfer(this, true, ip.ToString(), port, id, fileName, resume, size, nick, user, host));
				}
				else if (this.Owner.Config.ActionReceiveRequest == ConfigStore.ActionKind.Ask)
				{
					DialogQueue.Enqueue(new ClientContext(this), DialogQueue.DialogRequest.RequestKind.Default, nick + " (" + ip.ToString() + ") wants to send you:\n\n" + words.Words[1] + " (" + size.ToString("n0", NumberFormatInfo.InvariantInfo) + " bytes)", null,
						"Ignore", "Refuse", "Accept", new CommandLine("- " + nick + ' ' + text, true, 0),
						null, 0, "/ctcpreply $1 DCC REJECT SEND $3", 0, "/dcc accept $1 $2-", 0);
				}
				else if (this.Owner.Config.ActionReceiveRequest == ConfigStore.ActionKind.Refuse)
				{
					this.SendMessage("NOTICE {0} :\u0001DCC REJECT SEND {1}\u0001", nick, words.Words[1]);
					this.PrintLine(this.Owner.Config.RedirectToActiveDcc, 20, "*** DCC: Auto refusing send from {0} ({1})", nick, ip.ToString());
				}
				else if (this.Owner.Config.ActionReceiveRequest == ConfigStore.ActionKind.Ignore)
				{
					this.PrintLine(this.Owner.Config.RedirectToActiveDcc, 20, "*** DCC: Auto ignoring send from {0} ({1})", nick, ip.ToString());
				}
			}

			/// <summary>
			/// "RESUME file port position [id]" asks our send to nick to go on from position; it
			/// is answered with ACCEPT. "ACCEPT file port position [id]" answers the RESUME of our
			/// receive. The transfer is the one on that port, or with that id when port is 0.
			/// </summary>
			private void DccResume(string nick, CommandLine words, bool accepted)
			{
				int port;
				long position;
				int id;
				try
				{
					port = int.Parse(words.Words[2]);
					position = long.Parse(words.Words[3]);
					id = words.Count > 4 ? int.Parse(words.Words[4]) : 0;
				}
				catch
				{
					return;
				}

				foreach (DccTransfer transfer in this.Owner.DccTransfers)
				{
					if (transfer.Session == this && transfer.IsDownload == accepted && String.Compare(transfer.Nick, nick, true) == 0 && (port != 0 ? transfer.BytesDone == port : transfer.BytesTotal == id))
					{
						transfer.SeekTo(position);
						if (!accepted)
						{
							this.SendMessage("PRIVMSG {0} :\u0001DCC ACCEPT {1} {2} {3}{4}\u0001", nick, words.Words[1], port, position, id > 0 ? ' ' + id.ToString() : null);
							this.PrintLine(this.Owner.Config.RedirectToActiveCtcp, 13, "-> [{0}] DCC ACCEPT {1} {2} {3}{4}", nick, words.Words[1], port, position, id > 0 ? ' ' + id.ToString() : null);
						}
						return;
					}
				}
			}

			/// <summary>
			/// "REJECT CHAT chat" refuses our pending chat with nick; "REJECT SEND file" our
			/// pending send of that file.
			/// </summary>
			private void DccReject(string nick, CommandLine words)
			{
				if (String.Compare(words.Words[1], "CHAT", true) == 0)
				{
					foreach (ButtonItem chat in this.Owner.DccChats)
					{
						if (chat.Request == this && String.Compare(chat.Nick, nick, true) == 0 && chat.RefuseChat())
						{
							return;
						}
					}
				}
				else if (String.Compare(words.Words[1], "SEND", true) == 0)
				{
					foreach (DccTransfer transfer in this.Owner.DccTransfers)
					{
						if (transfer.Session == this && !transfer.IsDownload && String.Compare(transfer.Nick, nick, true) == 0 && transfer.FileName.Replace(' ', '_') == words.Words[2] && transfer.TryFinish())
						{
							return;
						}
					}
				}
			}

			/// <summary>
			/// 401 (no such nick): chats and transfers still waiting for nick end as not connected
			/// and "User Offline".
			/// </summary>
			public void DccUserOffline(string nick)
			{
				foreach (ButtonItem chat in this.Owner.DccChats)
				{
					if (chat.Request == this && String.Compare(chat.Nick, nick, true) == 0)
					{
						chat.WarnIfNotConnected();
					}
				}
				foreach (DccTransfer transfer in this.Owner.DccTransfers)
				{
					if (transfer.Session == this && String.Compare(transfer.Nick, nick, true) == 0)
					{
						transfer.Decline();
					}
				}
			}
		}
	}
}
