using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using CALVOLIO;
using Xunit;

namespace IrcClient.Tests
{
	/// <summary>
	/// Typed commands through the dispatcher, IrcControl.SendCommand, in the status window of the
	/// program started behind the licence check; the server commands against ngircd on 127.0.0.1.
	/// </summary>
	public class CommandsTests
	{
		static IrcControl.ClientContext Status(IrcControl irc)
		{
			// Sessions[0] is the status session these commands run in.
			return new IrcControl.ClientContext((IrcControl.IrcConnection)irc.Sessions[0]);
		}

		static string Output(IrcControl irc)
		{
			return ((IrcControl.IrcConnection)irc.Sessions[0]).View.output.Text;
		}

		static string Variable(IrcControl irc, string name)
		{
			// Variables are kept as PendingRequest entries: File holds the name and Size the
			// value.
			foreach (IrcControl.PendingRequest variable in irc.pendingRequests)
				if (variable.File == name)
					return variable.Size;
			return null;
		}

		/// <summary>Waits for the queued prompt, types the answer and presses its OK button.</summary>
		static void Answer(string text)
		{
			// A prompt without a text box (the start-up question) is closed, which shows the next.
			TextPromptForm form = null;
			Assert.True(Harness.Pump(() =>
			{
				form = Application.OpenForms.OfType<TextPromptForm>().FirstOrDefault(f => f.Visible);
				// A prompt without a text box cannot take the answer, so it is closed and the loop
				// keeps waiting.
				if (form != null && form.Input == null)
					form.Close();
				return form != null && form.Input != null;
			}));
			form.Input.Text = text;
			form.Buttons[2].PerformClick();
			// OK both closes and disposes the prompt.
			Assert.True(form.IsDisposed);
		}

		[Fact]
		public void AliasRunsItsLinesWithTheWords()
		{
			IrcControl irc = Harness.Start();
			// $1 is the first word and $2- the rest: "bob and al" gives who = bob and "hi|there
			// and al".
			irc.SendCommand(Status(irc), "/alias /greet /set who $1 | /echo hi|there $2-");
			irc.SendCommand(Status(irc), "/greet bob and al");
			Assert.Equal("bob", Variable(irc, "who"));
			// Only a "|" after a space splits; one inside a word, as in a nick, stays.
			Assert.Contains("hi|there and al", Output(irc));
			Harness.Stop(irc);
		}

		[Fact]
		public void AliasNamedLikeACommandRunsTheCommandInside()
		{
			IrcControl irc = Harness.Start();
			// Inside its own alias, /echo runs the built-in command, not the alias again.
			irc.SendCommand(Status(irc), "/alias /echo /echo [$1-]");
			irc.SendCommand(Status(irc), "/echo x y");
			Assert.Contains("[x y]", Output(irc));
			// So does the line resumed by a prompt's answer.
			irc.SendCommand(Status(irc), "/alias /echo /echo said $?\"What\"");
			irc.SendCommand(Status(irc), "/echo x");
			Answer("hello");
			Assert.Contains("said hello", Output(irc));
			Harness.Stop(irc);
		}

		[Fact]
		public void SetIncDecAndVarsKeepCounters()
		{
			IrcControl irc = Harness.Start();
			irc.SendCommand(Status(irc), "/set n 5");
			irc.SendCommand(Status(irc), "/inc n");
			// /dec on an unset variable starts from 0, giving -1.
			irc.SendCommand(Status(irc), "/dec m");
			irc.SendCommand(Status(irc), "/vars");
			Assert.Contains("n = 6", Output(irc));
			Assert.Contains("m = -1", Output(irc));
			irc.SendCommand(Status(irc), "/unset n");
			Assert.Null(Variable(irc, "n"));
			Harness.Stop(irc);
		}

		[Fact]
		public void TimerRunsItsCommandAsOftenAsAskedOrUntilStopped()
		{
			IrcControl irc = Harness.Start();
			// "t 2 0" runs twice and removes itself; "u 0 0" repeats until "/timer u" stops it.
			// One timer left means t has finished.
			irc.SendCommand(Status(irc), "/timer t 2 0 /inc fired");
			irc.SendCommand(Status(irc), "/timer u 0 0 /inc endless");
			IrcControl.IrcConnection session = (IrcControl.IrcConnection)irc.Sessions[0];
			Assert.True(Harness.Pump(() => session.TimedCommands.Count == 1));
			Assert.Equal("2", Variable(irc, "fired"));
			irc.SendCommand(Status(irc), "/timer u");
			Assert.Empty(session.TimedCommands);
			Harness.Stop(irc);
		}

		[Fact]
		public void EchoPrintsInTheSessionTheLinePrefixNames()
		{
			IrcControl irc = Harness.Start();
			// The context carries no session; the "//1" prefix picks the session the echo goes to.
			irc.SendCommand(new IrcControl.ClientContext(irc), "//1/echo hello there");
			Assert.Contains("hello there", Output(irc));
			Harness.Stop(irc);
		}

		[Fact]
		public void SetconfChangesWhatGetconfPrints()
		{
			IrcControl irc = Harness.Start();
			irc.SendCommand(Status(irc), "/setconf BrowserInternal Off");
			Assert.False(irc.Config.BrowserInternal);
			irc.SendCommand(Status(irc), "/getconf BrowserInternal");
			Assert.Contains("BrowserInternal Off", Output(irc));
			Harness.Stop(irc);
		}

		[Fact]
		public void PromptAnswerResumesTheAction()
		{
			IrcControl irc = Harness.Start();
			// "- one" supplies $1 = one. Nothing is set until both prompts are answered: $? asks
			// and $$? asks for a required answer.
			irc.SendMessage(new IrcControl.CommandLine("- one", false, 0), Status(irc), "/set a $1 | /set b $?\"Your answer\" | /set c $$?\"Again\"");
			Answer("two");
			Assert.Null(Variable(irc, "a"));
			Answer("three");
			Assert.Equal("one", Variable(irc, "a"));
			Assert.Equal("two", Variable(irc, "b"));
			Assert.Equal("three", Variable(irc, "c"));
			Harness.Stop(irc);
		}

		[Fact]
		public void EmptyAnswerToARequiredPromptDropsTheAction()
		{
			IrcControl irc = Harness.Start();
			// $$? requires an answer, so an empty one drops the whole line.
			irc.SendMessage(null, Status(irc), "/set a $$?\"Your answer\"");
			Answer("");
			Assert.Null(Variable(irc, "a"));
			Harness.Stop(irc);
		}

		[Fact]
		public void FileCommandsWriteCopyAndRemove()
		{
			IrcControl irc = Harness.Start();
			string folder = Harness.NewFolder(), a = Path.Combine(folder, "a.txt"), b = Path.Combine(folder, "b.txt");
			irc.SendCommand(Status(irc), "/write \"" + a + "\" hello world");
			irc.SendCommand(Status(irc), "/copy \"" + a + "\" \"" + b + "\"");
			irc.SendCommand(Status(irc), "/remove \"" + a + "\"");
			Assert.False(File.Exists(a));
			// /write ends the text with Environment.NewLine.
			Assert.Equal("hello world" + Environment.NewLine, File.ReadAllText(b));
			// The error of a file command is printed.
			irc.SendCommand(Status(irc), "/copy \"" + a + "\" \"" + b + "\"");
			// a.txt was removed, so this copy fails and its error is the last line printed.
			Assert.Contains("a.txt", Output(irc).Split('\n').Last());
			Harness.Stop(irc);
		}

		[Fact]
		public void UnknownCommandAndTooFewParametersPrintTheirMessages()
		{
			IrcControl irc = Harness.Start();
			irc.SendCommand(Status(irc), "/frobnicate now");
			Assert.Contains("*** Unknown command: frobnicate", Output(irc));
			foreach (string line in new string[] { "/msg bob", "/ignore -r", "/launch -n" })
			{
				irc.SendCommand(Status(irc), line);
				// EndsWith makes sure the message belongs to this command, not an earlier one.
				Assert.EndsWith("*** Not enough parameters !", Output(irc));
			}
			irc.SendCommand(Status(irc), "/ident");
			Assert.EndsWith("Ident " + irc.Config.GetSetting("Ident"), Output(irc));
			Harness.Stop(irc);
		}

		[Fact]
		public void DisableGroupOfTheFileTurnsCommandsOffAndAShorterListOnAgain()
		{
			string folder = Harness.NewFolder();
			File.WriteAllText(Path.Combine(folder, IrcControl.NamesText), "[Disable]\n /echo\n");
			IrcControl irc = Harness.Start(folder);
			try
			{
				irc.SendCommand(Status(irc), "/echo gone");
				Assert.DoesNotContain("gone", Output(irc));
				// Setting the group replaces its list, so /echo is no longer disabled.
				irc.Config.SetGroup("Disable", new string[] { "/beep" });
				irc.SendCommand(Status(irc), "/echo back");
				Assert.Contains("back", Output(irc));
			}
			finally
			{
				// This runs in finally so the disabled list is reset even when an assertion fails.
				IrcControl.CommandTable.DisableCommand(null);
				Harness.Stop(irc);
			}
		}

		[Fact]
		public void ServerJoinAndUnknownCommandsReachNgircd()
		{
			IrcControl irc = Harness.Start();
			string nick = Harness.Unique("cmd"), channel = "#" + nick;
			IrcControl.IrcConnection session = Harness.Connect(irc, nick);
			irc.SendCommand(Status(irc), "/join " + channel);
			// The status output is the failure message, showing what the server answered.
			Assert.True(Harness.Pump(() => session.FindChannel(channel) != null), Output(irc));
			// A name the table does not know goes to the server as it is.
			irc.SendCommand(Status(irc), "/lusers");
			// "There are" comes from the server's LUSERS reply.
			Assert.True(Harness.Pump(() => Output(irc).Contains("There are")), Output(irc));
			irc.SendCommand(Status(irc), "/quit");
			Assert.True(Harness.Pump(() => !session.IsConnected()), Output(irc));
			Harness.Stop(irc);
		}
	}
}
