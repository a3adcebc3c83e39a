/*
 * Hosts the IRC client's sessions inside a Windows Forms control. LoadConf prepares everything at
 * startup, and the remaining methods run commands, build menus, route output and react to ident
 * and DCC server events. Sessions is the shared list of IrcConnection objects. Connect and
 * AddSession address it by 1-based index, and Sessions[0] is the default target for startup
 * output, server notices and commands given without a context. Text to execute goes from
 * SendMessage to ExecuteLines, where BuildAction expands it, and each resulting line that starts
 * with '/' goes to SendCommand. Ident and DCC server callbacks read a status code and print to the
 * first session; on fatal codes they stop the server and clear its field, so later callbacks
 * return at once.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace CALVOLIO
{
	public partial class IrcControl : UserControl
	{
		#region Load

		/// <summary>
		/// Returns false before doing anything while the configuration is visible but not yet
		/// loaded, or is being updated. It also returns false when the startup lock dialog is not
		/// confirmed; otherwise it runs the whole startup sequence and returns true. Form-level
		/// steps run only when the control already sits on a form, since FindForm returns null
		/// otherwise.
		/// </summary>
		public bool LoadConf(MainMenu mainMenu, ToolBar toolBar, StatusBar statusBar, string directory)
		{
			if ((this.Config.IsVisible && !this.Config.IsLoaded) || this.Config.IsUpdating)
				return false;

			this.ToolBar = toolBar;
			this.StatusBar = statusBar;
			// Reused for the OnStart group and then for the AutoConnect group near the end.
			ConfigStore.ConfigValue action;
			Form form = this.FindForm();
			if (form != null)
			{
				// From here on, the host form's activation, deactivation, closing and resizing
				// drive this control's handlers.
				form.Activated += new EventHandler(this.FocusActivePanel);
				form.Deactivate += new EventHandler(this.HideMinimizedForm);
				form.Closing += new CancelEventHandler(this.ConfirmExit);
				form.Resize += new EventHandler(this.RememberWindowState);
			}
			// A directory that does not exist is ignored and the current base folder stays.
			if (directory != null && System.IO.Directory.Exists(directory))
				Config.SetBaseFolder(directory);
			// Everything inside this block depends on OpenConfig returning true; the settings,
			// command table, menus and banner below run either way.
			if (Config.OpenConfig(NamesText))
			{
				// When a base folder is known, each of the log, in and out folders that is still
				// unset is passed to its setter with null.
				if (this.Config.GetBaseFolder() != null)
				{
					if (this.Config.GetLogFolder() == null)
						this.Config.SetLogFolder(null);
					if (this.Config.GetInFolder() == null)
						this.Config.SetInFolder(null);
					if (this.Config.GetOutFolder() == null)
						this.Config.SetOutFolder(null);
				}

				this.Config.ApplyFont(this.LeftDock, "Tab");

				// The title font and colors are copied onto the first session's tree only when one
				// is configured (non-null, or not Color.Empty) and it differs from what the tree
				// already uses.
				Font newFont = this.Config.GetCustomFont("Title");
				if (newFont != null && ((IrcConnection)Sessions[0]).TitleBar.tree.GetLabelFont() != newFont)
					((IrcConnection)Sessions[0]).TitleBar.tree.SetLabelFont(newFont);
				Color newColor = this.Config.GetCustomColor("TitleFill");
				if (newColor != Color.Empty && (((IrcConnection)Sessions[0]).TitleBar.tree.GetNormalBackColor() != newColor))
					((IrcConnection)Sessions[0]).TitleBar.tree.SetNormalBackColor(newColor);
				newColor = this.Config.GetCustomColor("TitleText");
				if (newColor != Color.Empty && (((IrcConnection)Sessions[0]).TitleBar.tree.GetNormalForeColor() != newColor))
					((IrcConnection)Sessions[0]).TitleBar.tree.SetNormalForeColor(newColor);


				this.Config.ApplyFont(((IrcConnection)Sessions[0]).TitleBar.output, "Status");
				this.Config.ApplyColor(((IrcConnection)Sessions[0]).TitleBar.output, "StatusFill");
				this.Config.ApplyFont(((IrcConnection)Sessions[0]).TitleBar.inputBox, "Input");
				this.Config.ApplyColor(((IrcConnection)Sessions[0]).TitleBar.inputBox, "InputFill");
				this.Config.ApplyColor(((IrcConnection)Sessions[0]).TitleBar.inputBox, "InputText");

				((IrcConnection)Sessions[0]).InitializeTitleBar();

				this.Config.ApplyFont(BottomDock, "Tab");
				this.Config.ApplyFont(RightDock, "Tab");

				// The opacity setting is raised to at least MinInputWidth.
				if (this.Config.GetOpacityPercent() < MinInputWidth)
					this.Config.SetOpacityPercent(MinInputWidth);

				// The modal lock dialog is shown only when LockOnStart is set and LockCode is
				// nonzero. It borrows the host form's caption and icon and is disposed right
				// after. Any result but OK stops loading with false, after the form handlers and
				// folders have already been set.
				if (this.Config.LockOnStart == true && this.Config.LockCode != 0)
				{
					ConnectDialog formWelcome = new ConnectDialog(this);
					if (form != null)
					{
						formWelcome.Text = form.Text;
						formWelcome.Icon = form.Icon;
					}
					DialogResult r = formWelcome.ShowDialog();
					formWelcome.Dispose();
					if (r != DialogResult.OK)
						return (false);
				}
			}
			// Runs whether or not OpenConfig returned true.
			Config.ApplySettings();
			// Tab completion walks the command names in sorted order.
			CommandTable.SortCommandTable();
			// An ident server is started here only in ModeAlways and only if none exists yet; its
			// status changes arrive through HandleIdentEvent.
			if (Config.GetIdentMode() == IdentServer2.IdentFormats.ModeAlways && IdentServer == null)
				IdentServer = new IdentServer2(this, new MethodInvoker(this.HandleIdentEvent), this.Config.GetUserName());
			if (form != null)
			{
				// Each helper is created once, and only when its setting asks for it and the host
				// passed in the matching bar.
				if (this.Config.GetShowToolBar() && this.ToolBarHelperInstance == null && toolBar != null)
					this.ToolBarHelperInstance = new StatusButton(this);

				if (this.Config.GetShowStatusBar() && this.StatusBarHelperInstance == null && statusBar != null)
					this.StatusBarHelperInstance = new StatusBarController(this);

				if (this.Config.GetTrayIcon() == true && this.TrayIcon.Visible == false)
					this.TrayIcon.Visible = true;
			}
			// LoadServers acts once: it is cleared after LoadConfig with ReconnectKey succeeds,
			// and the configuration is written back only while IsUpdating is true.
			if (this.Config.LoadServers && this.Config.LoadConfig(ReconnectKey, false))
			{
				this.Config.LoadServers = false;
				if (this.Config.IsUpdating == true)
					this.Config.WriteConfig(NamesText);
			}

			// Each loaded section whose name begins with "Main" (case-insensitive) becomes a
			// top-level menu labelled "&" plus the rest of the name, so "MainServer" shows as
			// "Server" with S as its access key. The single "-" child makes the item a popup, so
			// its Popup event fires.
			MenuSection.LoadSections(this, new MenuSection.CommandEvaluator(this.EvaluateMenuCommand), this.MenuServers, MenuFileName);
			if (mainMenu != null)
			{
				MenuItem[] subItems = new MenuItem[1];
				foreach (MenuSection section in this.MenuServers)
				{
					if (string.Compare(section.SectionName, 0, "Main", 0, 4, true) == 0)
					{
						string text = "&" + section.SectionName.Substring(4);
						subItems[0] = new MenuItem("-");
						MenuItem item = new MenuItem(text, subItems);
						item.Popup += new EventHandler(this.OnMainMenuClick);
						mainMenu.MenuItems.Add(item);
					}
				}
			}

			if (form != null)
			{
				// A minimized form is shown in normal state far off-screen, then minimized again
				// and moved back to the origin, so the normal-size display happens out of view.
				if (form.WindowState == FormWindowState.Minimized)
				{
					form.Location = new Point(-5000, -5000);
					form.WindowState = FormWindowState.Normal;
					form.Show();
					form.WindowState = FormWindowState.Minimized;
					form.Location = new Point(0, 0);
				}
				else
					form.Show();
				// With SpareMemory set, a window that is not minimized is minimized and put
				// straight back into its previous state.
				if (this.Config.SpareMemory && form.WindowState != FormWindowState.Minimized)
				{
					FormWindowState state = form.WindowState;
					form.WindowState = FormWindowState.Minimized;
					form.WindowState = state;
				}
				form.Update();
			}
			((IrcConnection)Sessions[0]).TitleBar.tree.FocusTab();

			// The banner is written with colors off, and the setting is restored from GetTimeStamp
			// afterwards. Exactly one middle line is chosen: HelpText with the license number and
			// title when loaded, ServerLimitFormat when ConnectTimeout is positive, and AwayHeader
			// otherwise.
			if (!this.Config.IsVisible)
			{
				IrcConnection first = (IrcConnection)Sessions[0];
				first.UseColors = false;
				first.WriteLine(12, "-\n" + ConnectingMessage + "\n", new object[0]);
				if (this.Config.IsLoaded)
					first.WriteLine(18, HelpText + "\n", new object[] { this.Config.LicenseNumber, this.Config.GetTitle() });
				else if (this.Config.ConnectTimeout > 0)
					first.WriteLine(21, ServerLimitFormat + "\n", new object[] { this.Config.ConnectTimeout });
				else
				{
					first.WriteLine(21, AwayHeader + "\n", new object[0]);
					// Forces the output to repaint before the notification and the Sleep, which
					// blocks this thread for RetryDelayMs, so the message is already on screen
					// during the pause.
					first.TitleBar.output.Update();
					this.PlayNotification(4);
					System.Threading.Thread.Sleep(RetryDelayMs);
				}
				first.WriteLine(9, this.GetVersionLine(), new object[0]);
				first.WriteLine(12, "-\n", new object[0]);
				first.UseColors = this.Config.GetTimeStamp();
			}

			// Each OnStart line goes through SendMessage in the first session's context, so it is
			// expanded before any '/' lines run.
			if ((action = this.Config.FindGroup("OnStart")) != null)
			{
				ClientContext context = new ClientContext((IrcConnection)Sessions[0]);
				foreach (string line in action.Items)
					this.SendMessage(null, context, line);
			}
			// The first AutoConnect entry uses /server and each later one /newserver, so entries
			// "a" and "b" give "/server a" then "/newserver b". Without an AutoConnect group, a
			// beginner is asked through DialogQueue instead: the Yes answer runs /server for
			// EFnet, and the Expert Mode answer turns Beginner off and saves.
			if ((action = this.Config.FindGroup("AutoConnect")) != null)
			{
				bool firstPass = true;
				foreach (string theStartup in action.Items)
				{
					if (firstPass == true)
						SendCommand("/server " + theStartup);
					else
						SendCommand("/newserver " + theStartup);
					firstPass = false;
				}
			}
			else if (this.Config.Beginner == true)
				DialogQueue.Enqueue(new ClientContext((IrcConnection)Sessions[0]), "Would you like to connect to the largest IRC network (EFnet) ?", null, "Expert Mode", "No", "Yes", "/setconf Beginner Off | /saveconf", null, "/server irc.efnet.net");
			return true;
		}
		/// <summary>
		/// The index is 1-based; zero, negative values and values past Sessions.Count return
		/// silently. The shorter overloads pass port 0 and null for whatever they omit.
		/// </summary>
		public void Connect(int index, bool makeActiveConnection, string theStartup, int port, string serverPass)
		{
			if (index <= 0 || index > this.Sessions.Count) return;
			((IrcConnection)Sessions[index - 1]).Connect(makeActiveConnection, theStartup, port, serverPass);
		}
		public void Connect(int index, bool makeActiveConnection)
		{
			Connect(index, makeActiveConnection, null, 0, null);
		}
		public void Connect(int index, bool makeActiveConnection, string theStartup)
		{
			Connect(index, makeActiveConnection, theStartup, 0, null);
		}
		public void Connect(int index, bool makeActiveConnection, string theStartup, int port)
		{
			Connect(index, makeActiveConnection, theStartup, port, null);
		}
		/// <summary>
		/// Sessions.Add returns the zero-based slot, so adding 1 gives the 1-based index that
		/// Connect expects. With one existing session, the new one lands in Sessions[1] and 2 is
		/// returned. The new session is connected right away with the given arguments.
		/// </summary>
		public int AddSession(bool makeActiveConnection, string theStartup, int port, string serverPass)
		{
			int index = Sessions.Add(new IrcConnection(this)) + 1;
			this.Connect(index, makeActiveConnection, theStartup, port, serverPass);
			return index;
		}

		public int AddSession()
		{
			return AddSession(false, null, 0, null);
		}
		public int AddSession(bool makeActiveConnection, string theStartup)
		{
			return AddSession(makeActiveConnection, theStartup, 0, null);
		}
		public int AddSession(bool makeActiveConnection, string theStartup, int port)
		{
			return AddSession(makeActiveConnection, theStartup, port, null);
		}



		#endregion
		/// <summary>
		/// Wraps the key in a KeyEventArgs and hands it to HandleKeyDown for whichever dock holds
		/// the active control, checking the left, bottom and right docks in that order. Returns
		/// whether the handler marked the key handled, and false when focus is in none of them.
		/// </summary>
		public bool ProcessKey(Keys key)
		{
			KeyEventArgs ev = new KeyEventArgs(key);
			ev.Handled = false;

			if (ActiveControl == LeftDock || LeftDock.Contains(ActiveControl))
				this.HandleKeyDown(LeftDock, ev);

			else if (ActiveControl == BottomDock || BottomDock.Contains(ActiveControl))
				this.HandleKeyDown(BottomDock, ev);

			else if (ActiveControl == RightDock || RightDock.Contains(ActiveControl))
				this.HandleKeyDown(RightDock, ev);
			return ev.Handled;
		}
		/// <summary>
		/// Runs the command in the first session's context; nothing happens when that slot is null.
		/// </summary>
		public void SendCommand(string theStartup)
		{
			if (Sessions[0] != null)
				this.SendCommand(new ClientContext((IrcConnection)Sessions[0]), theStartup);
		}

		/// <summary>
		/// Runs line once per piece of block. For a separator other than space, block is wrapped in
		/// quotes and each separator becomes a quote boundary, so "a,b" with ',' turns into "a"
		/// "b". Each non-empty word then replaces block inside line, in quotes, so "/join a,b" runs
		/// as /join "a" and /join "b". Empty pieces, such as the middle of "a,,b", are skipped.
		/// </summary>
		internal void SendCommand(ClientContext me, string line, string block, char spliter)
		{
			CommandLine wp = new CommandLine((spliter != ' ' ? "\"" + block.Replace(spliter.ToString(), "\" \"") + '"' : block), true, 0);
			for (int j = 0; j < wp.Count; j++)
				if(wp.Words[j] != "")
					this.SendCommand(me, line.Replace(block, '"' + wp.Words[j] + '"'));
			wp.Clear();
		}
		public void SendMessage(string theShortCut)
		{
			if (this.Sessions[0] != null)
				this.SendMessage(null, new ClientContext((IrcConnection)this.Sessions[0]), theShortCut);
		}
		internal void SendMessage(CommandLine words, ClientContext me, string theShortCut)
		{
			this.ExecuteLines(words, me, null, theShortCut, 0);
		}

		/// <summary>
		/// Does nothing for a null context or text, or when BuildAction returns null or the context
		/// is no longer attached. The expanded result is split on '\n', and only pieces starting
		/// with '/' run as commands, so "/a\nhi\n/b" runs "/a" and "/b" and drops "hi".
		/// </summary>
		private void ExecuteLines(CommandLine words, ClientContext me, string argument, string argument2, int line)
		{
			if (me == null || argument2 == null)
				return;
			string result = this.BuildAction(words, me, argument, argument2, line);
			if (result == null || !me.IsAttached()) return;
			// An answered prompt resumes the alias that asked ("/name" in words) as still running,
			// so its lines run the command inside, as they do with no prompt.
			string running = argument != null && words != null && words.Count > 0 && words.Words[0].Length > 1 && words.Words[0][0] == '/' ? words.Words[0].Substring(1).ToLower() : null;
			if (running != null) runningAliases.Add(running);
			try
			{
				int from = 0, to = 0, length = result.Length;
				while (from < length)
				{
					to = result.IndexOf('\n', from);
					// When no newline remains and nothing has been consumed yet, result is used
					// whole without a Substring copy.
					string part = to != -1 ? result.Substring(from, to - from) : ((from > 0) ? result.Substring(from) : result);
					if (part != null && part != "" && part[0] == '/')
						this.SendCommand(me, part);
					if (to == -1) break;
					from = to + 1;
				}
			}
			finally
			{
				// The removal sits in finally, so the alias leaves runningAliases even when a
				// command throws.
				if (running != null) runningAliases.Remove(running);
			}
		}

		/// <summary>
		/// Expands text through BuildAction as ExecuteLines does, but returns the text instead of
		/// running it.
		/// </summary>
		private string ExpandText(CommandLine words, ClientContext me, string text)
		{
			return (this.BuildAction(words, me, null, text, 0));
		}
		/// <summary>
		/// Beeps on the PC speaker when that is configured; otherwise it passes the sound number to
		/// PlayFile with no file path.
		/// </summary>
		private void PlayNotification(int sound)
		{
			if (this.Config.PcSpeaker == true)
			{
				SoundPlayer.PlayBeep(sound, 50);
				return;
			}
			SoundPlayer.PlayFile(null, sound, 100);
		}
		/// <summary>
		/// Numbers 1 to 6 pick the matching configured file, while the PC speaker setting always
		/// beeps with 1 whatever the number. A number outside 1 to 6, an unset file or a file
		/// missing on disk falls back to PlayNotification with the same number.
		/// </summary>
		private void PlaySoundForEvent(int sound)
		{
			if (this.Config.PcSpeaker == true)
			{
				SoundPlayer.PlayBeep(1, 50);
				return;
			}
			string soundFile = null;
			switch (sound)
			{
				case 1:
					soundFile = this.Config.FileSoundOne;
					break;
				case 2:
					soundFile = this.Config.FileSoundTwo;
					break;
				case 3:
					soundFile = this.Config.FileSoundThree;
					break;
				case 4:
					soundFile = this.Config.FileSoundFour;
					break;
				case 5:
					soundFile = this.Config.FileSoundFive;
					break;
				case 6:
					soundFile = this.Config.FileSoundSix;
					break;
			}
			if (soundFile != null && System.IO.File.Exists(soundFile))
			{
				SoundPlayer.PlayFile(soundFile, 1, 0);
				return;
			}
			PlayNotification(sound);
		}

		/// <summary>
		/// Replaces the MainServer section with a fresh one built from the current sessions every
		/// time this runs.
		/// </summary>
		private void RebuildServerMenu(MenuItem menuItem)
		{
			foreach (MenuSection section in MenuServers)
			{
				if (string.Compare(section.SectionName, "MainServer", true) == 0)
				{
					section.Clear();
					MenuServers.Remove(section);
					// The break right after Remove stops the foreach before the changed collection
					// is enumerated again.
					break;
				}
			}
			MenuSection menu = new MenuSection(this, new MenuSection.CommandEvaluator(this.EvaluateMenuCommand), "MainServer");
			int index = 1;
			foreach (IrcConnection session in Sessions)
			{
				// The prefix uses the same 1-based numbering as Connect, so the second session's
				// entries start with "//2/".
				string prefix = "//" + index.ToString();
				// A connected session is labelled with its DisplayName; any other is labelled
				// "Status".
				menu.AddEntry(session.IsConnected() ? session.DisplayName : "Status");
				this.AddServerEntries(menu, prefix + "/server ");
				if (session.DisplayName != null)
					menu.AddEntry(" Reconnect " + prefix + "/reconnect");
				if (session.Session != null)
					menu.AddEntry(" Disconnect " + prefix + "/quit");
				// Only sessions after the first get a Close entry.
				if (index > 1)
					menu.AddEntry(" Close " + prefix + "/close");
				menu.AddEntry(" -");
				menu.AddEntry(" Nick " + prefix + "/nick $$?\"Enter Your Nick\"");
				// Away, channel and list entries appear only for registered sessions, with one
				// Part entry per joined channel.
				if (session.IsRegistered())
				{
					menu.AddEntry(" Away " + prefix + "/away $?\"Enter Away Reason\"");
					menu.AddEntry(" Channel");
					menu.AddEntry("  Join " + prefix + "/join $$?\"Enter Channel\"");
					if (session.Users.Count != 0)
					{
						menu.AddEntry("  Part");
						foreach (ChannelWindow channel in session.Users)
							menu.AddEntry("   " + channel.Name + " " + prefix + "/part " + channel.Name);
					}
					menu.AddEntry(" -");
					menu.AddEntry(" List");
					menu.AddEntry("  Channels " + prefix + "/list");
					menu.AddEntry("  Links " + prefix + "/links");
				}
				index++;
			}
			// The trailing New branch offers /newserver entries and /newstatus.
			menu.AddEntry("New");
			this.AddServerEntries(menu, "/newserver ");
			menu.AddEntry(" Status /newstatus");
			MenuServers.Add(menu);
			menu.FillMenuItem(new ClientContext((IrcConnection)Sessions[0]), menuItem);
		}

		/// <summary>
		/// Adds the same Connect layout twice, plain first and then SSL. The SSL pass inserts "SSL"
		/// into the group names, so RecentServers becomes RecentSSLServers and Servers becomes
		/// SSLServers, and it adds "-ssl " to the command.
		/// </summary>
		private void AddServerEntries(MenuSection menu, string command)
		{
			for (int pass = 0; pass < 2; pass++)
			{
				bool ssl = pass == 1;
				string kind = ssl ? "SSL" : "";
				string server = ssl ? command + "-ssl $" : command + "$";
				string edit = ssl ? "   Edit /config Server SSL" : "   Edit /config Server List";
				menu.AddEntry(ssl ? " !SSL!SSLConnect" : " Connect");
				menu.AddEntry("  Recent");
				this.AddGroupEntry(menu, "Recent" + kind + "Servers", server);
				menu.AddEntry(edit);
				menu.AddEntry("  -");
				menu.AddEntry("  Custom");
				this.AddGroupEntry(menu, "Custom" + kind + "Servers", server);
				menu.AddEntry(edit);
				menu.AddEntry("  List");
				this.AddGroupEntry(menu, kind + "Servers", server);
				menu.AddEntry("   Update /update Servers");
				menu.AddEntry("  -");
				menu.AddEntry("  Other " + (ssl ? command + "-ssl $$?\"Enter SSL Server\"" : command + "$$?\"Enter Server\""));
			}
		}

		/// <summary>
		/// The separator is added only when the group exists in the configuration.
		/// </summary>
		private void AddGroupEntry(MenuSection menu, string group, string server)
		{
			menu.AddEntry("   ![" + group + "] " + server);
			if (this.Config.FindGroup(group) != null)
				menu.AddEntry("   -");
		}

		/// <summary>
		/// MainServer is rebuilt on every call. Other names are matched case-insensitively, and an
		/// unknown name leaves menuItem as it is.
		/// </summary>
		private void BuildMenuItem(MenuItem menuItem, string name)
		{
			if (string.Compare(name, "MainServer", true) == 0)
			{
				this.RebuildServerMenu(menuItem);
				return;
			}
			foreach (MenuSection section in MenuServers)
			{
				if (string.Compare(section.SectionName, name, true) == 0)
				{
					section.FillMenuItem(new ClientContext((IrcConnection)Sessions[0]), menuItem);
					break;
				}
			}
		}

		/// <summary>
		/// Returns true as soon as any filter matches, checking them in Triggers order; an empty
		/// list gives false.
		/// </summary>
		internal bool MatchTrigger(bool mainActive, string text)
		{

			foreach (MaskFilter filter in Triggers)
			{
				if (filter.TryMatch(mainActive, text))
					return true;
			}
			return false;
		}
		internal bool MatchTriggerFields(bool mainActive, string fistPart, string secondPart, string serverName)
		{
			if (Triggers.Count == 0)
				return false;
			return this.MatchTrigger(mainActive, fistPart + '!' + secondPart + '@' + serverName);
		}

		/// <summary>
		/// The first focused window wins. The search goes session by session (status tree, then
		/// channels, then queries) and then through DCC chats. With nothing focused, the line goes
		/// to the first session.
		/// </summary>
		private void RouteMessage(int theAction, string line, params object[] parameters)
		{
			// Send to current window
			foreach (IrcConnection client in Sessions)
			{
				if (client.TitleBar.tree.IsFocusedInGroup() == true)
				{
					client.WriteLine(theAction, line, parameters);
					return;
				}
				foreach (ChannelWindow channel in client.Users)
				{
					if (channel.View.Node.IsFocusedInGroup() == true)
					{
						channel.WriteLine(theAction, line, parameters);
						return;
					}
				}
				foreach (QueryWindow query in client.Queries)
				{
					if (query.view.Page.IsFocusedInGroup() == true)
					{
						query.WriteLine(theAction, line, parameters);
						return;
					}
				}
			}
			foreach (ButtonItem chat in this.DccChats)
			{
				if (chat.Window.Page.IsFocusedInGroup() == true)
				{
					chat.WriteLine(theAction, line, parameters);
					return;
				}
			}
			if (this.Sessions.Count > 0 && this.Sessions[0] != null)
				((IrcConnection)this.Sessions[0]).WriteLine(theAction, line, parameters);
		}

		/// <summary>
		/// Uses the same focus search as RouteMessage and also checks the list and links windows.
		/// With nothing focused it returns the last session rather than the first, and null when
		/// there are no sessions.
		/// </summary>
		internal IrcConnection FindActiveSession()
		{
			foreach (IrcConnection client in Sessions)
			{
				if (client.TitleBar.tree.IsFocusedInGroup() == true)
					return (client);
				foreach (ChannelWindow channel in client.Users)
					if (channel.View.Node.IsFocusedInGroup() == true)
						return (client);
				foreach (QueryWindow query in client.Queries)
					if (query.view.Page.IsFocusedInGroup() == true)
						return (client);
				if (client.ListWindow != null && client.ListWindow.view.HostDock.IsFocusedInGroup() == true)
					return (client);
				if (client.LinksWindow != null && client.LinksWindow.view.HostDock.IsFocusedInGroup() == true)
					return (client);
			}
			if (Sessions.Count > 0)
				return ((IrcConnection)Sessions[Sessions.Count - 1]);
			else
				return (null);
		}

		/// <summary>
		/// Status 0 only reports a socket option problem and keeps the server running. Codes 1 to 3
		/// report the failure, stop the server and clear the field, and 4 is ignored. Code 5
		/// reports a served request only when IdentShowRequests is set, and any other code is
		/// printed as an error and stops the server.
		/// </summary>
		private void HandleIdentEvent()
		{
			if (IdentServer == null)
				return;
			if (IdentServer.StatusCode == 0)
			{
				if (Sessions != null && Sessions[0] != null)
					((IrcConnection)Sessions[0]).PrintLine(Config.RedirectToActiveIdent, 19, "*** Ident: unable to set socket option: {0}", new object[] { IdentServer.StatusText });
			}
			else if (IdentServer.StatusCode == 1)
			{
				if (Sessions != null && Sessions[0] != null)
					((IrcConnection)Sessions[0]).PrintLine(Config.RedirectToActiveIdent, 19, "*** Ident: unable to bind port", new object[0]);
				IdentServer.Stop();
				IdentServer = null;
			}
			else if (IdentServer.StatusCode == 2)
			{
				if (Sessions != null && Sessions[0] != null)
					((IrcConnection)Sessions[0]).PrintLine(Config.RedirectToActiveIdent, 19, "*** Ident: unable to listen", new object[0]);
				IdentServer.Stop();
				IdentServer = null;
			}
			else if (IdentServer.StatusCode == 3)
			{
				if (Sessions != null && Sessions[0] != null)
					((IrcConnection)Sessions[0]).PrintLine(Config.RedirectToActiveIdent, 19, "*** Ident: unable to accept connection", new object[0]);
				IdentServer.Stop();
				IdentServer = null;
			}
			else if (IdentServer.StatusCode == 4)
				return;
			else if (IdentServer.StatusCode == 5)
			{
				if (this.Config.IdentShowRequests == true && Sessions != null && Sessions[0] != null)
					((IrcConnection)Sessions[0]).PrintLine(Config.RedirectToActiveIdent, 19, "*** Ident request from {0}, replied: {1}", new object[] { IdentServer.StatusText, IdentServer.UserName });
			}
			else
			{
				if (Sessions != null && Sessions[0] != null)
					((IrcConnection)Sessions[0]).PrintLine(Config.RedirectToActiveIdent, 19, "*** Ident error: {0} / {1}", new object[] { IdentServer.StatusCode.ToString(), IdentServer.StatusText });
				IdentServer.Stop();
				IdentServer = null;
			}
		}
		/// <summary>
		/// Keeps only what follows the last '\', '/' or ':', so "C:\dir\a.txt" gives "a.txt". A
		/// name that is empty, or only dots and spaces, after trimming gets "_" in front of its
		/// trimmed form, so " . " gives "_." and "dir/" gives "_". Returns null for null.
		/// </summary>
		private static string GetReceivedFileName(string filePath)
		{
			if (filePath == null)
				return null;
			int slash = filePath.LastIndexOfAny(new char[] { '\\', '/', ':' });
			string name = slash >= 0 ? filePath.Substring(slash + 1) : filePath;
			if (name.Trim().Trim('.').Length == 0)
				name = "_" + name.Trim();
			return name;
		}
		/// <summary>
		/// Status codes 0 to 4 are handled as in HandleIdentEvent. Code 5 is an incoming chat
		/// request, 6 is an incoming file offer, and any other code prints an error and drops the
		/// server.
		/// </summary>
		private void HandleDccEvent()
		{
			if (DccServer == null)
				return;
			if (DccServer.StatusCode == 0)
			{
				if (Sessions != null && Sessions[0] != null)
					((IrcConnection)Sessions[0]).PrintLine(Config.RedirectToActiveDcc, 20, "*** DCC Server: unable to set socket option: {0}", new object[] { DccServer.StatusText });
			}
			else if (DccServer.StatusCode == 1)
			{
				if (Sessions != null && Sessions[0] != null)
					((IrcConnection)Sessions[0]).PrintLine(Config.RedirectToActiveDcc, 20, "*** DCC Server: unable to bind port", new object[0]);
				DccServer.Stop();
				DccServer = null;
			}
			else if (DccServer.StatusCode == 2)
			{
				if (Sessions != null && Sessions[0] != null)
					((IrcConnection)Sessions[0]).PrintLine(Config.RedirectToActiveDcc, 20, "*** DCC Server: unable to listen", new object[0]);
				DccServer.Stop();
				DccServer = null;
			}
			else if (DccServer.StatusCode == 3)
			{
				if (Sessions != null && Sessions[0] != null)
					((IrcConnection)Sessions[0]).PrintLine(Config.RedirectToActiveDcc, 20, "*** DCC Server: unable to accept connection", new object[0]);
				DccServer.Stop();
				DccServer = null;
			}
			else if (DccServer.StatusCode == 4)
				return;
			else if (DccServer.StatusCode == 5)
			{
				// ActionChatRequest picks the response. 0 asks through DialogQueue with ignore,
				// refuse and accept commands keyed by the remote address and port, and 1 calls
				// Decline and opens a chat ButtonItem on the request's socket. 2 calls Reject and
				// 3 calls Refuse, each with a printed notice, and other values leave the request
				// unanswered.
				if (this.Config.ActionChatRequest == 0)
				{
					ClientContext context = new ClientContext(this);
					DialogQueue.Enqueue(
						context,
						DccServer.Current.RemoteNick + " (" + DccServer.Current.RemoteAddress + ") wants to chat ?",
						null,
						"Ignore", "Refuse", "Accept",
						"/dccserver ignore " + DccServer.Current.RemoteAddress + ' ' + DccServer.Current.RemotePort.ToString(),
						"/dccserver refuse " + DccServer.Current.RemoteAddress + ' ' + DccServer.Current.RemotePort.ToString(),
						"/dccserver accept " + DccServer.Current.RemoteAddress + ' ' + DccServer.Current.RemotePort.ToString()
						);
				}
				else if (this.Config.ActionChatRequest == 1)
				{
					DccServer.Decline(DccServer.Current);
					this.DccChats.Add(new ButtonItem(this, DccServer.Current.Socket, DccServer.Current.RemoteNick));
				}
				else if (this.Config.ActionChatRequest == 2)
				{
					DccServer.Reject(DccServer.Current);
					if (this.Sessions != null && Sessions[0] != null)
						((IrcConnection)this.Sessions[0]).PrintLine(Config.RedirectToActiveDcc, 20, "*** DCC: Auto refusing chat from {0} ({1})", new object[] { DccServer.Current.RemoteNick, DccServer.Current.RemoteAddress });
				}
				else if (this.Config.ActionChatRequest == 3)
				{
					DccServer.Refuse(DccServer.Current);
					if (this.Sessions != null && Sessions[0] != null)
						((IrcConnection)this.Sessions[0]).PrintLine(Config.RedirectToActiveDcc, 20, "*** DCC: Auto ignoring chat from {0} ({1})", new object[] { DccServer.Current.RemoteNick, DccServer.Current.RemoteAddress });
				}
			}
			else if (DccServer.StatusCode == 6)
			{
				if (this.Config.ActionReceiveRequest == 0)
				{
					ClientContext context = new ClientContext(this);
					// Position is shown as the offered size with invariant thousands separators,
					// so 1234567 reads "1,234,567 bytes"; the accept answer runs acceptsel.
					DialogQueue.Enqueue(
						context,
						DccServer.Current.RemoteNick + " (" + DccServer.Current.RemoteAddress + ") wants to send you:\n\n" + DccServer.Current.FilePath + " (" + DccServer.Current.Position.ToString("n0", System.Globalization.NumberFormatInfo.InvariantInfo) + " bytes)",
						null,
						"Ignore", "Refuse", "Accept",
						"/dccserver ignore " + DccServer.Current.RemoteAddress + ' ' + DccServer.Current.RemotePort.ToString(),
						"/dccserver refuse " + DccServer.Current.RemoteAddress + ' ' + DccServer.Current.RemotePort.ToString(),
						"/dccserver acceptsel " + DccServer.Current.RemoteAddress + ' ' + DccServer.Current.RemotePort.ToString()
						);
				}
				else if (this.Config.ActionReceiveRequest == 1)
				{
					// The file goes to the in folder if it exists, else to the base folder if that
					// exists, else to the current directory; a failure to read the current
					// directory is swallowed.
					string fileName = GetReceivedFileName(DccServer.Current.FilePath);
					string pathFile = Config.GetInFolder();
					// Get Default Download Directory
					if (pathFile == null || System.IO.Directory.Exists(pathFile) == false)
					{
						// Get Base Directory
						if (Config.GetBaseFolder() != null && System.IO.Directory.Exists(Config.GetBaseFolder()) == true)
							pathFile = Config.GetBaseFolder();
						else
						{
							// Get Current Directory
							try
							{
								pathFile = System.IO.Directory.GetCurrentDirectory();
							}
							catch { }
						}
					}
					// Found a path, so append 
					if(pathFile != null)
					{
						// A separator is added only when the folder does not already end in one,
						// so "C:\in" and "C:\in\" both give "C:\in\a.txt".
						if (pathFile.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()) == false && pathFile.EndsWith(System.IO.Path.AltDirectorySeparatorChar.ToString()) == false)
							pathFile += System.IO.Path.DirectorySeparatorChar + fileName;
						else
							pathFile += fileName;
					}
					else
						pathFile = fileName;

					// An existing file shorter than Position resumes from its length with the flag
					// true, so 400 bytes of a 1000-byte offer resume at 400. An equal or longer
					// file is rejected as already completed, and a new file resumes at 0.
					if (System.IO.File.Exists(pathFile) == true)
					{
						// Get File Info
						System.IO.FileInfo fileInfo = new System.IO.FileInfo(pathFile);
						if(fileInfo.Length < DccServer.Current.Position)
						{
							DccServer.Resume(DccServer.Current, fileInfo.Length);
							DccTransfers.Add(new DccTransfer(this, DccServer.Current.Socket, fileName, true, DccServer.Current.Position, DccServer.Current.RemoteNick)); 
						}
						else
						{
							DccServer.Reject(DccServer.Current);
							if (Sessions != null && Sessions[0] != null)
								((IrcConnection)Sessions[0]).PrintLine(Config.RedirectToActiveDcc, 20, "*** DCC: File {0} already completed", new object[] { pathFile });
						}
					}
					else
					{
						DccServer.Resume(DccServer.Current, 0);
						DccTransfers.Add(new DccTransfer(this, DccServer.Current.Socket, fileName, false, DccServer.Current.Position, DccServer.Current.RemoteNick)); 
					}
				}
				else if (this.Config.ActionReceiveRequest == 2)
				{
					DccServer.Reject(DccServer.Current);
					if (Sessions != null && Sessions[0] != null)
						((IrcConnection)Sessions[0]).PrintLine(Config.RedirectToActiveDcc, 20, "*** DCC: Auto refusing send from {0} ({1})", new object[] { DccServer.Current.RemoteNick, DccServer.Current.RemoteAddress });
				}
				else if (this.Config.ActionReceiveRequest == 3)
				{
					DccServer.Refuse(DccServer.Current);
					if (Sessions != null && Sessions[0] != null)
						((IrcConnection)Sessions[0]).PrintLine(Config.RedirectToActiveDcc, 20, "*** DCC: Auto ignoring send from {0} ({1})", new object[] { DccServer.Current.RemoteNick, DccServer.Current.RemoteAddress });
				}
			}
			else
			{
				if (Sessions != null && Sessions[0] != null)
					((IrcConnection)Sessions[0]).PrintLine(Config.RedirectToActiveDcc, 20, "*** DCC Server error: {0} / {1}", new object[] { DccServer.StatusCode.ToString(), DccServer.StatusText });
				DccServer.Stop();
				DccServer = null;
			}
		}
	}
}
