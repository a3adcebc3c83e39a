using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using CALVOLIO;
using Xunit;

namespace IrcClient.Tests
{
	/// <summary>The Options dialog (issue 10), opened as the user opens it: through /config.</summary>
	public class OptionsTests
	{
		static T Get<T>(object form, string name)
		{
			// The dialog's controls are private fields read by name, so renaming a field breaks
			// these tests only when they run.
			return (T)typeof(OptionsForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
		}

		static OptionsForm Open(IrcControl irc, string command)
		{
			irc.SendCommand(command);
			Assert.NotNull(irc.optionsWindow);
			return irc.optionsWindow;
		}

		static void Close(IrcControl irc)
		{
			if (irc.optionsWindow != null)
				irc.optionsWindow.Dispose();
			Harness.Stop(irc);
		}

		[Fact]
		public void ConfigShowsTheSettingsAndOkSavesTheChanges()
		{
			string folder = Harness.NewFolder();
			IrcControl irc = Harness.Start(folder);
			try
			{
				IrcControl.ConfigStore config = irc.Config;
				OptionsForm form = Open(irc, "/config");
				Assert.Equal(config.GetNickname(), Get<TextBox>(form, "nicknameBox").Text);
				Assert.Equal(config.AutoReconnect, Get<CheckBox>(form, "autoReconnectCheck").Checked);
				Assert.Equal(config.IgnoreCtcp, Get<CheckBox>(form, "ignoreCtcpCheck").Checked);
				Assert.Equal(config.GetNickList(), Get<ComboBox>(form, "viewModeCombo").SelectedIndex);
				Assert.Equal(config.DefaultPanelTransfers, Get<ComboBox>(form, "transfersPanelCombo").SelectedIndex);
				Assert.Equal(config.ConnectionRetry, (int)Get<NumericUpDown>(form, "connectionRetryUpDown").Value);
				Assert.Equal(config.GetPanelWidth(), (int)Get<NumericUpDown>(form, "panelWidthUpDown").Value);
				Assert.Equal(config.GetColor("MessageJoin"), Get<Button>(form, "joinColorButton").ForeColor);

				bool ignoreCtcp = !config.IgnoreCtcp;
				// Moves to the next of the three modes, wrapping: 2 becomes 0, so the value always
				// differs.
				int viewMode = (config.GetNickList() + 1) % 3;
				// Compared below by ToArgb, because Color equality also compares how the colour
				// was made, not only its value.
				Color join = Color.FromArgb(1, 2, 3);
				Get<TextBox>(form, "nicknameBox").Text = "optnick";
				Get<CheckBox>(form, "ignoreCtcpCheck").Checked = ignoreCtcp;
				Get<RadioButton>(form, "pcSpeakerRadio").Checked = true;
				Get<ComboBox>(form, "viewModeCombo").SelectedIndex = viewMode;
				Get<NumericUpDown>(form, "connectionRetryUpDown").Value = 7;
				Get<TextBox>(form, "aliasBox").Lines = new string[] { "/hi /say hi" };
				Get<Button>(form, "joinColorButton").ForeColor = join;
				Get<Button>(form, "okButton").PerformClick();

				// OK disposes the dialog and clears optionsWindow.
				Assert.Null(irc.optionsWindow);
				Assert.True(form.IsDisposed);
				Assert.Equal("optnick", config.GetNickname());
				Assert.Equal(ignoreCtcp, config.IgnoreCtcp);
				Assert.True(config.PcSpeaker);
				Assert.Equal(viewMode, config.GetNickList());
				Assert.Equal(7, config.ConnectionRetry);
				Assert.Equal("/hi /say hi", (string)config.FindGroup("Alias").Items[0]);
				Assert.Equal(join.ToArgb(), config.GetColor("MessageJoin").ToArgb());
				// An empty box leaves an unset setting unset.
				Assert.Null(config.ProxyHost);

				string saved = File.ReadAllText(Path.Combine(folder, IrcControl.NamesText));
				Assert.Contains(" Nick optnick", saved);
				Assert.Contains(" ConnectionRetry 7", saved);
				Assert.Contains("[Alias]", saved);
			}
			finally
			{
				Close(irc);
			}
		}

		[Fact]
		public void ConfigWithASectionOpensAtThatPage()
		{
			IrcControl irc = Harness.Start();
			try
			{
				OptionsForm form = Open(irc, "/config Connection Proxy");
				Assert.Same(Get<TabPage>(form, "connectionProxyTab"), Get<TabControl>(form, "tabs").SelectedTab);
				// A section with a subsection selects the child node, here Proxy under Connection.
				Assert.Equal("Proxy", Get<TreeView>(form, "sectionTree").SelectedNode.Text);
			}
			finally
			{
				Close(irc);
			}
		}

		[Fact]
		public void CancelChangesNothing()
		{
			IrcControl irc = Harness.Start();
			try
			{
				string nick = irc.Config.GetNickname();
				// Any value a setting takes shows, and the dialog opens again after a cancel.
				irc.SendCommand("/setconf ConnectionRetry -1");
				OptionsForm form = Open(irc, "/config");
				Assert.Equal(-1, Get<NumericUpDown>(form, "connectionRetryUpDown").Value);
				Get<TextBox>(form, "nicknameBox").Text = "othernick";
				Get<Button>(form, "cancelButton").PerformClick();
				Assert.Null(irc.optionsWindow);
				Assert.Equal(nick, irc.Config.GetNickname());
				// Opening again proves that cancel cleared optionsWindow.
				Open(irc, "/config");
			}
			finally
			{
				Close(irc);
			}
		}

		[Fact]
		public void ResetSchemeReturnsTheSchemeToItsDefaults()
		{
			IrcControl irc = Harness.Start();
			try
			{
				irc.Config.SetColor(Color.FromArgb(255, 1, 2, 3), "Highlight");
				OptionsForm form = Open(irc, "/config");
				// This button resets the scheme and closes the dialog.
				Get<Button>(form, "reloadButton").PerformClick();
				Assert.Null(irc.optionsWindow);
				Assert.Equal(Color.Blue, irc.Config.HighlightColor);
			}
			finally
			{
				Close(irc);
			}
		}

		[Fact]
		public void EscapeClosesTheDialog()
		{
			IrcControl irc = Harness.Start();
			try
			{
				OptionsForm form = Open(irc, "/config");
				// 27 is the Escape character code.
				typeof(Control).GetMethod("OnKeyPress", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { new KeyPressEventArgs((char)27) });
				Assert.True(form.IsDisposed);
				Assert.Null(irc.optionsWindow);
			}
			finally
			{
				Close(irc);
			}
		}

		[Fact]
		public void LoadPassMapsStylesAlarmsAndTheLockCode()
		{
			IrcControl irc = Harness.Start();
			try
			{
				irc.Config.SetStyle(5);
				irc.Config.AlarmNewQuery = 11;
				irc.Config.LockCode = 12345;
				OptionsForm form = Open(irc, "/config Restrict");
				// Styles 4/5 (flat buttons) are the fourth entry; alarm 11 is sound three with the side flag.
				Assert.Equal(3, Get<ComboBox>(form, "SecondLevelCombo").SelectedIndex);
				Assert.Equal(3, Get<ComboBox>(form, "newQueryAlarmCombo").SelectedIndex);
				Assert.True(Get<CheckBox>(form, "newQueryAlarmSideCheck").Checked);
				Assert.Equal("12345", Get<TextBox>(form, "lockPasswordBox").Text);
				// The box stays disabled while a lock code is set.
				Assert.False(Get<TextBox>(form, "lockPasswordBox").Enabled);

				// Saving the unchanged lock box keeps the lock code; the alarm round-trips.
				Get<Button>(form, "okButton").PerformClick();
				// The unchanged box keeps the stored code rather than replacing it with a code
				// made from its text.
				Assert.Equal(12345, irc.Config.LockCode);
				Assert.Equal(11, irc.Config.AlarmNewQuery);
			}
			finally
			{
				Close(irc);
			}
		}

		[Fact]
		public void PresetSetsTheLevelsAndALevelClearsThePreset()
		{
			IrcControl irc = Harness.Start();
			try
			{
				OptionsForm form = Open(irc, "/config Layout");
				ComboBox preset = Get<ComboBox>(form, "PresetCombo");
				// Preset 2 sets all three levels to entry 3.
				preset.SelectedIndex = 2;
				Assert.Equal(3, Get<ComboBox>(form, "FirstLevelCombo").SelectedIndex);
				Assert.Equal(3, Get<ComboBox>(form, "SecondLevelCombo").SelectedIndex);
				Assert.Equal(3, Get<ComboBox>(form, "ThirdLevelCombo").SelectedIndex);
				Assert.Equal(2, preset.SelectedIndex);
				// The user picking a level (a committed selection) clears the preset.
				typeof(ComboBox).GetMethod("OnSelectionChangeCommitted", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Get<ComboBox>(form, "ModeCombo"), new object[] { EventArgs.Empty });
				Assert.Equal(-1, preset.SelectedIndex);
			}
			finally
			{
				Close(irc);
			}
		}

		[Fact]
		public void DccPortMinimumDragsTheMaximum()
		{
			IrcControl irc = Harness.Start();
			try
			{
				OptionsForm form = Open(irc, "/config DCC");
				Get<NumericUpDown>(form, "MaximumUpDown").Value = 5000;
				// Raising the minimum above the maximum pushes the maximum up to match.
				Get<NumericUpDown>(form, "MinimumUpDown").Value = 6000;
				Assert.Equal(6000, Get<NumericUpDown>(form, "MaximumUpDown").Value);
			}
			finally
			{
				Close(irc);
			}
		}
	}
}
