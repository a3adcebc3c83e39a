using System;
using System.Collections.Generic;
using System.IO;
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
	/// Channel windows against ngircd on 127.0.0.1: the program joins a channel where a second,
	/// raw-socket client already sits as operator.
	/// </summary>
	public class ChannelsTests
	{
		/// <summary>
		/// Connects the program as a new nick and joins a fresh channel where other is operator;
		/// returns the channel window once NAMES and the modes have arrived.
		/// </summary>
		static IrcControl.ChannelWindow Join(IrcControl irc, RawClient other, string channel, string myNick)
		{
			// The first client to join a new channel becomes its operator. Waiting for 366 (end of
			// NAMES) makes sure that happens before the program joins.
			other.Send("JOIN " + channel);
			Assert.True(other.Wait(" 366 " + other.Nick + " " + channel));
			IrcControl.IrcConnection session = Harness.Connect(irc, myNick);
			irc.SendCommand(new IrcControl.ClientContext(session), "/join " + channel);
			IrcControl.ChannelWindow window = null;
			// Returns only when the window exists and lists both members.
			Assert.True(Harness.Pump(() => (window = session.FindChannel(channel)) != null && window.GetUserCount() == 2));
			// The other client must also see the join, so later commands from it reach a channel
			// the program is in.
			Assert.True(other.Wait(" JOIN :" + channel));
			return window;
		}

		static object Field(object o, string name)
		{
			// GetField returns null for an unknown name, so a misspelt field fails here.
			return o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
		}

		/// <summary>Types text in the channel's input box and presses key there.</summary>
		static void Type(IrcControl.ChannelWindow window, string text, char key)
		{
			window.View.InputBox.Text = text;
			// Puts the caret at the end, as if the text had been typed.
			window.View.InputBox.Select(text.Length, 0);
			Press(window, key);
		}

		static void Press(IrcControl.ChannelWindow window, char key)
		{
			// Calls the private key handler directly, with the input box as sender. The parameter
			// types pick the overload.
			typeof(ChannelView).GetMethod("OnKeyPress", BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(object), typeof(KeyPressEventArgs) }, null).Invoke(window.View, new object[] { window.View.InputBox, new KeyPressEventArgs(key) });
		}

		[Fact]
		public void JoinShowsNickListTopicLinesAndModes()
		{
			IrcControl irc = Harness.Start();
			string channel = Harness.Unique("#chan"), me = Harness.Unique("me");
			using (RawClient other = new RawClient(Harness.Unique("op")))
			{
				other.Send("JOIN " + channel);
				other.Send("TOPIC " + channel + " :a topic for the test");
				other.Send("MODE " + channel + " +tl 42");
				// Waiting for the server's MODE reply means the topic and modes are set before the
				// program joins.
				Assert.True(other.Wait("MODE " + channel));
				IrcControl.ChannelWindow window = Join(irc, other, channel, me);

				// Modes arrive after the join, so pump until the limit shows.
				Assert.True(Harness.Pump(() => window.HasMode('l')));
				Assert.Equal("a topic for the test", window.GetTopic());
				// The operator sorts first and carries "@".
				Assert.Equal(new string[] { "@" + other.Nick, me }, new string[] { ((IrcControl.TextUtil)window.View.UserList.Items[0]).PrefixedNick, ((IrcControl.TextUtil)window.View.UserList.Items[1]).PrefixedNick });

				other.Send("PRIVMSG " + channel + " :hello from the other side");
				Assert.True(Harness.Pump(() => window.View.OutputView.Text.Contains("<" + other.Nick + "> hello from the other side")));

				Type(window, "hello back", '\r');
				Assert.True(other.Wait("PRIVMSG " + channel + " :hello back"));
				Assert.Contains("<" + me + "> hello back", window.View.OutputView.Text);

				// BufferedLines limits the open window (the box keeps at least 200 lines).
				irc.SendCommand("/setconf BufferedLines 200");
				for (int i = 0; i < 230; i++)
					window.WriteLine(0, "line {0}", i);
				// 230 lines with a limit of 200 may leave at most 201. Trimming must not drop
				// below 150.
				Assert.InRange(window.View.OutputView.GetLines().Length, 150, 201);

				irc.SendCommand(new IrcControl.ClientContext(window), "/chanctrl");
				ChannelModesForm form = irc.channelModesForm;
				Assert.NotNull(form);
				// The dialog reflects the channel: topic, +t, and +l 42 set; +s not set.
				Assert.Equal("a topic for the test", ((TextBox)Field(form, "topicTextBox")).Text);
				Assert.True(((CheckBox)Field(form, "topicCheckBox")).Checked);
				Assert.True(((CheckBox)Field(form, "limitCheckBox")).Checked);
				Assert.False(((CheckBox)Field(form, "secretCheckBox")).Checked);
				Assert.Equal("42", ((TextBox)Field(form, "limitTextBox")).Text);
			}
			Harness.Stop(irc);
		}

		[Fact]
		public void MeActionReachesTheChannel()
		{
			IrcControl irc = Harness.Start();
			string channel = Harness.Unique("#chan"), me = Harness.Unique("me");
			using (RawClient other = new RawClient(Harness.Unique("op")))
			{
				IrcControl.ChannelWindow window = Join(irc, other, channel, me);
				Type(window, "/me waves", '\r');
				// CTCP ACTION is wrapped in \x01 on both sides.
				Assert.True(other.Wait("PRIVMSG " + channel + " :\x01" + "ACTION waves\x01"));
				Assert.Contains("* " + me + " waves", window.View.OutputView.Text);
			}
			Harness.Stop(irc);
		}

		[Fact]
		public void NickListAndTopicFollowChannelEvents()
		{
			IrcControl irc = Harness.Start();
			string channel = Harness.Unique("#chan"), me = Harness.Unique("me"), renamed = Harness.Unique("nn");
			using (RawClient other = new RawClient(Harness.Unique("op")))
			using (RawClient third = new RawClient(Harness.Unique("th")))
			{
				IrcControl.ChannelWindow window = Join(irc, other, channel, me);
				third.Send("JOIN " + channel);
				Assert.True(Harness.Pump(() => window.GetUserCount() == 3));

				// A voiced member moves up between the operator and the plain nicks.
				other.Send("MODE " + channel + " +v " + third.Nick);
				Assert.True(Harness.Pump(() => window.FindMember(third.Nick).PrefixedNick == "+" + third.Nick));
				// Order is operator at 0, voiced at 1, then plain nicks.
				Assert.Equal(1, window.Members.IndexOf(window.FindMember(third.Nick)));

				third.Send("NICK " + renamed);
				Assert.True(Harness.Pump(() => window.FindMember(renamed) != null && window.FindMember(third.Nick) == null));

				third.Send("PART " + channel);
				Assert.True(Harness.Pump(() => window.GetUserCount() == 2));
				third.Send("JOIN " + channel);
				Assert.True(Harness.Pump(() => window.GetUserCount() == 3));
				third.Send("QUIT :bye");
				Assert.True(Harness.Pump(() => window.GetUserCount() == 2));

				// A new topic goes first in the history the modes dialog offers.
				other.Send("TOPIC " + channel + " :second topic");
				Assert.True(Harness.Pump(() => window.GetTopic() == "second topic"));
				// The channel had no topic before, so the older history entry is null.
				Assert.Equal(new object[] { "second topic", null }, window.TopicHistory.ToArray());

				other.Send("KICK " + channel + " " + me + " :out");
				// A kick marks the window parted rather than closing it.
				Assert.True(Harness.Pump(() => window.IsParted));
				Assert.Contains(me + " was kicked by " + other.Nick, window.View.OutputView.Text);
			}
			Harness.Stop(irc);
		}

		[Fact]
		public void ChannelCommandsReachTheServer()
		{
			IrcControl irc = Harness.Start();
			string channel = Harness.Unique("#chan"), me = Harness.Unique("me");
			using (RawClient other = new RawClient(Harness.Unique("op")))
			{
				IrcControl.ChannelWindow window = Join(irc, other, channel, me);
				Type(window, "/cycle", '\r');
				Assert.True(Harness.Pump(() => window.View.OutputView.Text.Contains(me + " has left " + channel)));
				// /cycle parts and then rejoins, so the window must come back unparted.
				Assert.True(Harness.Pump(() => !window.IsParted));
				other.Send("MODE " + channel + " +o " + me);
				// The commands below need operator status.
				Assert.True(Harness.Pump(() => window.FindMember(me) != null && window.FindMember(me).prefixFlags != 0));

				foreach (string[] command in new string[][] {
					new string[] { "/topic set by me", "TOPIC " + channel + " :set by me" },
					new string[] { "/mode " + channel + " +m", "MODE " + channel + " +m" },
					new string[] { "/voice " + other.Nick, "MODE " + channel + " +v " + other.Nick },
					new string[] { "/ban " + other.Nick, "MODE " + channel + " +b " },
					new string[] { "/kick " + other.Nick + " bye", "KICK " + channel + " " + other.Nick + " :bye" } })
				{
					Type(window, command[0], '\r');
					Assert.True(other.Wait(command[1]));
				}
			}
			Harness.Stop(irc);
		}

		[Fact]
		public void DoubleClickedNickRunsTheNickListActionAndHoverShowsItsBalloon()
		{
			IrcControl irc = Harness.Start();
			// $1 stands for the double-clicked nick.
			irc.Config.SetGroup("DoubleClick", new string[] { "NickList /query $1" });
			string channel = Harness.Unique("#chan"), me = Harness.Unique("me");
			using (RawClient other = new RawClient(Harness.Unique("op")))
			{
				IrcControl.ChannelWindow window = Join(irc, other, channel, me);
				ListBox list = window.View.UserList;
				// Item 0 is the operator, so the query opens for other.Nick.
				list.SetSelected(0, true);
				typeof(ChannelView).GetMethod("OnDblClickNicknames", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(window.View, new object[] { list, EventArgs.Empty });
				Assert.Equal(other.Nick, ((IrcControl.QueryWindow)window.Connection.Queries[0]).nick);

				// The mouse rests on the first nick: the balloon names it, with the user, host and real
				// name the WHO after the join brought.
				Assert.True(Harness.Pump(() => !window.WhoPending));
				// This moves the real mouse cursor; the idle handler locates the item from the
				// cursor position.
				Cursor.Position = list.PointToScreen(new System.Drawing.Point(5, list.GetItemRectangle(0).Top + 2));
				typeof(ChannelView).GetMethod("OnLstUserIdle", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(window.View, new object[] { list, EventArgs.Empty });
				window.View.OnLstUserIdled(list, null);
				// Format is nick!user@host, a newline, then the real name.
				Assert.Equal(other.Nick + "!~" + other.Nick + "@127.0.0.1\nraw client", (string)Field(window.View, "nickHelp"));
			}
			Harness.Stop(irc);
		}

		[Fact]
		public void FilesDroppedOnSelectedNicksAreOfferedByDcc()
		{
			string folder = Harness.NewFolder();
			IrcControl irc = Harness.Start(folder);
			string file = Path.Combine(folder, "dropped.txt");
			File.WriteAllText(file, "dropped");
			string channel = Harness.Unique("#chan"), me = Harness.Unique("me");
			using (RawClient other = new RawClient(Harness.Unique("op")))
			{
				IrcControl.ChannelWindow window = Join(irc, other, channel, me);
				// The dropped file is offered to the selected nick.
				window.View.UserList.SetSelected(0, true);
				DragEventArgs drop = new DragEventArgs(new DataObject(DataFormats.FileDrop, new string[] { file }), 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy);
				typeof(ChannelView).GetMethod("OnDragDrop", BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(object), typeof(DragEventArgs) }, null).Invoke(window.View, new object[] { window.View, drop });
				// Only the command and file name are matched; the address and port that follow
				// vary.
				Assert.True(other.Wait("\x01" + "DCC SEND dropped.txt "));
			}
			Harness.Stop(irc);
		}

		[Fact]
		public void BanListFollowsModeAndTheDialogRemovesBans()
		{
			IrcControl irc = Harness.Start();
			string channel = Harness.Unique("#chan"), me = Harness.Unique("me");
			using (RawClient other = new RawClient(Harness.Unique("op")))
			{
				IrcControl.ChannelWindow window = Join(irc, other, channel, me);
				other.Send("MODE " + channel + " +o " + me);
				other.Send("MODE " + channel + " +b bad!*@*");
				// Wait for both the ban and the program's own operator status, which removing bans
				// needs.
				Assert.True(Harness.Pump(() => window.Bans.Count == 1 && window.FindMember(me).prefixFlags != 0));
				Assert.Equal(other.Nick, ((IrcControl.BanEntry)window.Bans[0]).SetBy);

				// Removing the row and pressing OK sends "-b mask"; the server's MODE empties the list.
				irc.SendCommand(new IrcControl.ClientContext(window), "/chanctrl");
				ChannelModesForm form = irc.channelModesForm;
				((ListView)Field(form, "banListView")).Items.Clear();
				typeof(ChannelModesForm).GetMethod("Button_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { Field(form, "okButton"), EventArgs.Empty });
				Assert.True(other.Wait("MODE " + channel + " -b bad!*@*"));
				Assert.True(Harness.Pump(() => window.Bans.Count == 0));
				// OK closes the dialog, and the program drops its reference to it.
				Assert.Null(irc.channelModesForm);
			}
			Harness.Stop(irc);
		}

		[Fact]
		public void TabCompletesNicksAndSlashRecallsTheLastLine()
		{
			IrcControl irc = Harness.Start();
			string channel = Harness.Unique("#chan"), me = Harness.Unique("me");
			using (RawClient other = new RawClient(Harness.Unique("op")))
			{
				IrcControl.ChannelWindow window = Join(irc, other, channel, me);

				// "op" and "me" both start members; Tab on "o" gives the operator, a second Tab on
				// the completed nick wraps back to it as the only match.
				Type(window, "hi o", '\t');
				// Tab completes the partial word "o" to the operator's nick.
				Assert.Equal("hi " + other.Nick, window.View.InputBox.Text);
				Press(window, '\t');
				// With one match, a second Tab leaves the nick unchanged.
				Assert.Equal("hi " + other.Nick, window.View.InputBox.Text);

				Type(window, "first line", '\r');
				Assert.True(other.Wait(":first line"));
				// A lone "/" recalls the last line sent instead of sending anything.
				Type(window, "/", '\r');
				Assert.Equal("first line", window.View.InputBox.Text);
			}
			Harness.Stop(irc);
		}

		[Fact]
		public void PartLeavesTheWindowOpenARejoinRenewsItsModesAndAutoLogWritesTheLog()
		{
			string folder = Harness.NewFolder();
			IrcControl irc = Harness.Start(folder);
			irc.Config.SetAutoLog(true);
			string channel = Harness.Unique("#chan"), me = Harness.Unique("me");
			using (RawClient other = new RawClient(Harness.Unique("op")))
			{
				IrcControl.ChannelWindow window = Join(irc, other, channel, me);
				other.Send("MODE " + channel + " +lb 5 bad!*@*");
				other.Send("PRIVMSG " + channel + " :logged line");
				Assert.True(Harness.Pump(() => window.View.OutputView.Text.Contains("logged line") && window.HasMode('l') && window.Bans.Count == 1));

				Type(window, "/part", '\r');
				Assert.True(other.Wait(" PART " + channel));
				Assert.True(Harness.Pump(() => window.IsParted));
				// Parting keeps the same window object registered in the session.
				Assert.Same(window, ((IrcControl.IrcConnection)irc.Sessions[0]).FindChannel(channel));

				// The limit and the ban go while the window is parted; the rejoin shows neither.
				other.Send("MODE " + channel + " -lb bad!*@*");
				// Waiting for the reply ensures the modes are gone before the rejoin.
				Assert.True(other.Wait("MODE " + channel + " -"));
				Type(window, "/join " + channel, '\r');
				// The rejoin must read fresh modes and bans rather than keep the old ones.
				Assert.True(Harness.Pump(() => !window.IsParted && !window.HasMode('l')));
				Assert.Empty(window.Bans);
			}
			Harness.Stop(irc);
			// The logs are searched only after the program has stopped.
			string[] logs = Directory.GetFiles(folder, "*.log", SearchOption.AllDirectories);
			// The log may still be open for writing.
			Assert.Contains(logs, f => new StreamReader(new FileStream(f, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)).ReadToEnd().Contains("logged line"));
		}
	}
}
