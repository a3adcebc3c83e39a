/*
 * Shows a small modeless editor for one regex trigger belonging to an IrcControl, either filling
 * its fields from an existing trigger or starting blank for a new one. The constructor shows the
 * form itself, so creating it is enough to display it. OkButtonClick trims and checks the three
 * text fields, then either calls Update on the existing trigger or builds a new one and adds it to
 * the owner's RegexTriggers list. OK, Escape and closing each clear the owner's eventEditor slot,
 * which callers check so that only one editor is open at a time.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace CALVOLIO
{
	internal class EventEditForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label serverLabel;
		private System.Windows.Forms.TextBox matchTextBox;
		private System.Windows.Forms.Label matchLabel;
		private System.Windows.Forms.Label commandLabel;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Label matchHintLabel;
		private System.Windows.Forms.Label serverHintLabel;
		private System.Windows.Forms.Label commandHintLabel;
		private System.Windows.Forms.TextBox commandTextBox;
		private System.Windows.Forms.Label statusLabel;
		private System.Windows.Forms.ComboBox statusCombo;
		private System.Windows.Forms.TextBox serverTextBox;

		/// <summary>
		/// Owner whose RegexTriggers list receives new triggers and whose eventEditor slot is
		/// cleared when this form goes away.
		/// </summary>
		private IrcControl irc;
		/// <summary>
		/// Null in new-entry mode; OkButtonClick uses it to choose between updating and creating.
		/// </summary>
		private IrcControl.RegexTrigger trigger;

		private System.ComponentModel.Container components = null;

		/// <summary>
		/// A null trigger opens the form for a new entry, defaulting to Inactive; otherwise fields
		/// are loaded from the existing trigger.
		/// </summary>
		public EventEditForm(IrcControl owner, IrcControl.RegexTrigger existingTrigger)
		{
			InitializeComponent();

			irc = owner;
			trigger = existingTrigger;

			if (existingTrigger != null)
			{
				// Index 0 is "Active" and 1 is "Inactive", matching the combo's item order.
				statusCombo.SelectedIndex = existingTrigger.IsEnabled ? 0 : 1;
				serverTextBox.Text = existingTrigger.Sender;
				matchTextBox.Text = existingTrigger.Pattern;
				commandTextBox.Text = existingTrigger.Command;
			}
			else
			{
				statusCombo.SelectedIndex = 1;
			}
			Show();
			// Focus is set after Show, since a hidden control cannot take focus.
			if (existingTrigger == null) serverTextBox.Focus();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
				components.Dispose();
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.serverLabel = new System.Windows.Forms.Label();
			this.serverTextBox = new System.Windows.Forms.TextBox();
			this.matchTextBox = new System.Windows.Forms.TextBox();
			this.matchLabel = new System.Windows.Forms.Label();
			this.commandTextBox = new System.Windows.Forms.TextBox();
			this.commandLabel = new System.Windows.Forms.Label();
			this.okButton = new System.Windows.Forms.Button();
			this.matchHintLabel = new System.Windows.Forms.Label();
			this.serverHintLabel = new System.Windows.Forms.Label();
			this.commandHintLabel = new System.Windows.Forms.Label();
			this.statusLabel = new System.Windows.Forms.Label();
			this.statusCombo = new System.Windows.Forms.ComboBox();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.serverLabel.Location = new System.Drawing.Point(72, 0);
			this.serverLabel.Name = "label1";
			this.serverLabel.Size = new System.Drawing.Size(62, 16);
			this.serverLabel.TabIndex = 2;
			this.serverLabel.Text = "Net/Server:";
			// 
			// tx_netserv
			// 
			this.serverTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.serverTextBox.Location = new System.Drawing.Point(72, 16);
			this.serverTextBox.Name = "tx_netserv";
			this.serverTextBox.Size = new System.Drawing.Size(192, 20);
			this.serverTextBox.TabIndex = 4;
			this.serverTextBox.Text = "";
			this.serverTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.HandleKeyPress);
			// 
			// tx_match
			// 
			this.matchTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.matchTextBox.Location = new System.Drawing.Point(0, 56);
			this.matchTextBox.Name = "tx_match";
			this.matchTextBox.Size = new System.Drawing.Size(264, 20);
			this.matchTextBox.TabIndex = 7;
			this.matchTextBox.Text = "";
			this.matchTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.HandleKeyPress);
			// 
			// label2
			// 
			this.matchLabel.Location = new System.Drawing.Point(0, 40);
			this.matchLabel.Name = "label2";
			this.matchLabel.Size = new System.Drawing.Size(48, 16);
			this.matchLabel.TabIndex = 5;
			this.matchLabel.Text = "Match:";
			// 
			// tx_command
			// 
			this.commandTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.commandTextBox.Location = new System.Drawing.Point(0, 96);
			this.commandTextBox.Name = "tx_command";
			this.commandTextBox.Size = new System.Drawing.Size(264, 20);
			this.commandTextBox.TabIndex = 10;
			this.commandTextBox.Text = "";
			this.commandTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.HandleKeyPress);
			// 
			// label3
			// 
			this.commandLabel.Location = new System.Drawing.Point(0, 80);
			this.commandLabel.Name = "label3";
			this.commandLabel.Size = new System.Drawing.Size(64, 16);
			this.commandLabel.TabIndex = 8;
			this.commandLabel.Text = "Command:";
			// 
			// bt_ok
			// 
			this.okButton.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.okButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.okButton.Location = new System.Drawing.Point(0, 128);
			this.okButton.Name = "bt_ok";
			this.okButton.Size = new System.Drawing.Size(264, 24);
			this.okButton.TabIndex = 11;
			this.okButton.Text = "OK";
			this.okButton.Click += new System.EventHandler(this.OkButtonClick);
			// 
			// label4
			// 
			this.matchHintLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.matchHintLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.matchHintLabel.Location = new System.Drawing.Point(157, 41);
			this.matchHintLabel.Name = "label4";
			this.matchHintLabel.Size = new System.Drawing.Size(112, 16);
			this.matchHintLabel.TabIndex = 6;
			this.matchHintLabel.Text = "Syntax: Extended Regex";
			// 
			// label5
			// 
			this.serverHintLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.serverHintLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.serverHintLabel.Location = new System.Drawing.Point(137, 1);
			this.serverHintLabel.Name = "label5";
			this.serverHintLabel.Size = new System.Drawing.Size(128, 16);
			this.serverHintLabel.TabIndex = 3;
			this.serverHintLabel.Text = "Network or Server or * for any";
			// 
			// label6
			// 
			this.commandHintLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.commandHintLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.commandHintLabel.Location = new System.Drawing.Point(151, 81);
			this.commandHintLabel.Name = "label6";
			this.commandHintLabel.Size = new System.Drawing.Size(112, 16);
			this.commandHintLabel.TabIndex = 9;
			this.commandHintLabel.Text = "Syntax:  /Command [args]";
			// 
			// label7
			// 
			this.statusLabel.Location = new System.Drawing.Point(0, 0);
			this.statusLabel.Name = "label7";
			this.statusLabel.Size = new System.Drawing.Size(40, 16);
			this.statusLabel.TabIndex = 0;
			this.statusLabel.Text = "Status:";
			// 
			// co_status
			// 
			this.statusCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.statusCombo.Items.AddRange(new object[] {
														  "Active",
														  "Inactive"});
			this.statusCombo.Location = new System.Drawing.Point(0, 16);
			this.statusCombo.Name = "co_status";
			this.statusCombo.Size = new System.Drawing.Size(64, 21);
			this.statusCombo.TabIndex = 1;
			// 
			// IRCEvent
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(264, 152);
			this.Controls.Add(this.serverLabel);
			this.Controls.Add(this.statusCombo);
			this.Controls.Add(this.statusLabel);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.commandTextBox);
			this.Controls.Add(this.commandLabel);
			this.Controls.Add(this.matchTextBox);
			this.Controls.Add(this.matchLabel);
			this.Controls.Add(this.serverTextBox);
			this.Controls.Add(this.matchHintLabel);
			this.Controls.Add(this.commandHintLabel);
			this.Controls.Add(this.serverHintLabel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
			this.KeyPreview = true;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "IRCEvent";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Event";
			this.TopMost = true;
			this.Closing += new System.ComponentModel.CancelEventHandler(this.FormClosingHandler);
			this.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.HandleKeyPress);
			this.ResumeLayout(false);

		}
		#endregion

		private void OkButtonClick(object sender, System.EventArgs e)
		{
			// Leading and trailing blanks are dropped before checking, so "  *  " counts as the
			// any-server wildcard.
			string server = serverTextBox.Text.Trim();
			string match = matchTextBox.Text.Trim();
			string command = commandTextBox.Text.Trim();

			// Blank or "*" server means any; anything else must not contain a space or quote.
			if (server != "" && server != "*" && server.IndexOfAny(new char[] {' ', '"'}) != -1)
			{
				MessageBox.Show("Server should not contains space or quote");
				return;
			}
			// Checks run in field order and stop at the first failure, leaving the form open with
			// the entered text intact.
			if (match == "")
			{
				MessageBox.Show("Match should not be empty");
				return;
			}
			if (match.IndexOf('"') != -1)
			{
				MessageBox.Show("Match should not contains quote");
				return;
			}
			if (command == "")
			{
				MessageBox.Show("Command should not be empty");
				return;
			}
			if (!command.StartsWith("/"))
			{
				MessageBox.Show("Command should start with a '/'");
				return;
			}
			string error;
			// The blank-to-"*" mapping applies on this path too, so an edited trigger never stores
			// an empty server.
			if (trigger != null)
			{
				// Update returns a regex error message or null; on error the form stays open with
				// the old trigger kept.
				error = trigger.Update(statusCombo.SelectedIndex == 0, server == "" ? "*" : server, match, command);
				if (error != null)
				{
					MessageBox.Show("Regex Error: " + error);
					return;
				}
			}
			else
			{
				// A blank server is stored as "*".
				var newTrigger = new IrcControl.RegexTrigger(irc, statusCombo.SelectedIndex == 0, server == "" ? "*" : server, match, command);
				error = newTrigger.ErrorMessage;
				if (error != null)
				{
					MessageBox.Show("Regex Error: " + error);
					// A trigger that failed to compile is detached and never added to the list.
					newTrigger.Detach(); return;
				}
				irc.RegexTriggers.Add(newTrigger);
			}
			// Clearing eventEditor lets a later double-click open a new editor.
			Dispose(); irc.eventEditor = null;
		}

		private void FormClosingHandler(object sender, System.ComponentModel.CancelEventArgs e)
		{
			irc.eventEditor = null;
		}

		private void HandleKeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			// Enter calls the click handler directly with null event arguments, which it never
			// reads.
			if ((sender.Equals(serverTextBox) || sender.Equals(matchTextBox) || sender.Equals(commandTextBox) ))
			{
				// Enter in any text box acts as OK; Escape only closes when pressed elsewhere on
				// the form.
				if (e.KeyChar == '\r') OkButtonClick(okButton, null);
			}
			else if (e.KeyChar == 27)
			{
				e.Handled = true;
				Dispose(); irc.eventEditor = null;
			}
		}
	}
}
