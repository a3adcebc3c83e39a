using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using CALVOLIO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IrcClient.Tests
{
	/// <summary>
	/// Starts the program as MainForm.Main does, behind the licence check: the test's own call sets
	/// Config.IsLoaded before LoadConf. The IRC server is the ngircd that tests/ngircd.sh starts on
	/// 127.0.0.1 (6667 plain, 6697 TLS).
	/// </summary>
	internal static class Harness
	{
		public const string Host = "127.0.0.1";
		public const int Port = 6667, SslPort = 6697;

		public static IrcControl Start()
		{
			return Start(NewFolder());
		}

		public static IrcControl Start(string folder)
		{
			MainForm form = new MainForm();
			IrcControl irc = (IrcControl)Field(form, "irc");
			irc.Config.IsLoaded = true;
			Assert.True(irc.LoadConf((MainMenu)Field(form, "mm_main"), (ToolBar)Field(form, "tb_main"), (StatusBar)Field(form, "sb_main"), folder));
			return irc;
		}

		static int count;

		/// <summary>A nick or channel name no other test uses.</summary>
		public static string Unique(string prefix)
		{
			return prefix + Math.Abs(Environment.TickCount % 100000) + "x" + Interlocked.Increment(ref count);
		}

		/// <summary>Sets the nick and a user name ngircd takes, and connects Sessions[0] until registered.</summary>
		public static IrcControl.IrcConnection Connect(IrcControl irc, string nick)
		{
			irc.Config.SetNickname(nick);
			irc.Config.SetUserName("tester");
			irc.SendCommand("/server " + Host + " " + Port);
			IrcControl.IrcConnection session = (IrcControl.IrcConnection)irc.Sessions[0];
			Assert.True(Pump(() => session.IsRegistered()));
			return session;
		}

		/// <summary>A fresh data folder with the Logs, In and Out folders Main makes.</summary>
		public static string NewFolder()
		{
			string s = Path.Combine(Path.GetTempPath(), "ircclient-" + Guid.NewGuid().ToString("N"));
			foreach (string sub in new string[] { "Logs", "In", "Out" })
				Directory.CreateDirectory(Path.Combine(s, sub));
			return s;
		}

		/// <summary>Runs the message loop until done() holds or the time runs out.</summary>
		public static bool Pump(Func<bool> done, int milliseconds = 10000)
		{
			DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
			while (!done())
			{
				if (DateTime.Now > end)
					return false;
				Application.DoEvents();
				Thread.Sleep(10);
			}
			return true;
		}

		public static void Stop(IrcControl irc)
		{
			// The dialog queue is static and holds at most QueueLimit requests: the prompts of this
			// start are closed (each close shows the next) so they don't fill it for later tests.
			TextPromptForm prompt;
			while ((prompt = Application.OpenForms.OfType<TextPromptForm>().FirstOrDefault()) != null)
				prompt.Close();
			Form form = irc.FindForm();
			if (form != null)
				form.Dispose();
		}

		static object Field(object o, string name)
		{
			return o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
		}
	}
}
