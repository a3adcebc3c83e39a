using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace IrcClient.Tests
{
	/// <summary>A raw IRC client on its own socket; every line it reads is kept.</summary>
	internal sealed class RawClient : IDisposable
	{
		readonly TcpClient tcp = new TcpClient(Harness.Host, Harness.Port);
		readonly List<string> lines = new List<string>();
		public readonly string Nick;

		public RawClient(string nick)
		{
			Nick = nick;
			new Thread(Read) { IsBackground = true }.Start();
			Send("NICK " + nick);
			Send("USER " + nick + " 0 * :raw client");
			Assert.True(Wait(" 001 "));
		}

		void Read()
		{
			try
			{
				StreamReader reader = new StreamReader(tcp.GetStream());
				for (string line; (line = reader.ReadLine()) != null; )
				{
					if (line.StartsWith("PING "))
						Send("PONG " + line.Substring(5));
					lock (lines)
						lines.Add(line);
				}
			}
			catch (IOException) { }
			catch (ObjectDisposedException) { }
		}

		public void Send(string line)
		{
			byte[] data = Encoding.UTF8.GetBytes(line + "\r\n");
			tcp.GetStream().Write(data, 0, data.Length);
		}

		/// <summary>Pumps the program's message loop until a line read contains text.</summary>
		public bool Wait(string text)
		{
			return Harness.Pump(() => { lock (lines) return lines.Exists(l => l.Contains(text)); });
		}

		/// <summary>The first line read that contains text, or null.</summary>
		public string Find(string text)
		{
			lock (lines)
				return lines.Find(l => l.Contains(text));
		}

		public void Dispose()
		{
			tcp.Close();
		}
	}
}
