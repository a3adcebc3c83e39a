/*
 * Lets the user edit one IRC channel's topic, simple modes, limit, key, extra mode letters and ban
 * list, starting from the state held in a ClientContext's channel. The constructor copies tab
 * styling from LeftDock, fills the controls from the channel and shows the form. Apply and OK
 * compare the controls with the channel's state at click time and send commands only for what
 * changed: a topic command, one combined mode command, then ban removals and ban additions in
 * batches of up to four. Cancel, OK and Escape dispose the form and clear Irc.channelModesForm,
 * and the Closing handler clears it as well.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Text;

namespace CALVOLIO
{
	/// <summary>
	/// A non-modal tool window bound to one channel context. It keeps no snapshot of the channel,
	/// so every Apply compares the controls with whatever the channel holds at that moment.
	/// </summary>
	internal class ChannelModesForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.TextBox topicTextBox;
		private System.Windows.Forms.TextBox keyTextBox;
		private System.Windows.Forms.TextBox limitTextBox;
		private System.Windows.Forms.ListView banListView;
		private System.Windows.Forms.Button cancelButton;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.TabPage bansTabPage;
		private System.Windows.Forms.TabControl tabControl;
		private System.Windows.Forms.TabPage modesTabPage;
		private System.Windows.Forms.Button removeButton;
		private System.Windows.Forms.Button addButton;
		private System.Windows.Forms.Button editButton;
		private System.Windows.Forms.ColumnHeader maskColumn;
		private System.Windows.Forms.ColumnHeader whoColumn;
		private System.Windows.Forms.ColumnHeader timeColumn;
		private System.Windows.Forms.Label topicLabel;
		private System.Windows.Forms.Button applyButton;
		private System.Windows.Forms.Label otherLabel;
		private System.Windows.Forms.TextBox otherTextBox;
		private System.Windows.Forms.CheckBox secretCheckBox;
		private System.Windows.Forms.CheckBox privateCheckBox;
		private System.Windows.Forms.CheckBox moderatedCheckBox;
		private System.Windows.Forms.CheckBox topicCheckBox;
		private System.Windows.Forms.CheckBox inviteCheckBox;
		private System.Windows.Forms.CheckBox noExternalCheckBox;
		private System.Windows.Forms.CheckBox limitCheckBox;
		private System.Windows.Forms.CheckBox keyCheckBox;
		private System.Windows.Forms.ComboBox topicComboBox;
		/// <summary>
		/// Used in two ways: it supplies the channel's current state when building commands, and it
		/// reaches Irc to send those commands and clear channelModesForm.
		/// </summary>
		private IrcControl.ClientContext context;
		
		private System.ComponentModel.Container components = null; 

		/// <summary>
		/// InitializeComponent must run first, because every control used below is created there.
		/// The caller does not need to show the form, since the constructor ends by calling Show.
		/// </summary>
		public ChannelModesForm(IrcControl.ClientContext channelContext)
		{
			this.InitializeComponent();
			
			// initialize
			context = channelContext;
			// Each tab style is copied from LeftDock only when it differs, which avoids a needless
			// re-layout of the tab control.
			if (tabControl.Padding != channelContext.Irc.LeftDock.GetPadding())
			{
				tabControl.Padding = channelContext.Irc.LeftDock.GetPadding();
			}
			if (tabControl.Alignment != channelContext.Irc.LeftDock.GetAlignment())
			{
				tabControl.Alignment = channelContext.Irc.LeftDock.GetAlignment();
			}
			if (tabControl.Appearance != channelContext.Irc.LeftDock.GetAppearance())
			{
				tabControl.Appearance = channelContext.Irc.LeftDock.GetAppearance();
			}
			if (tabControl.Font != channelContext.Irc.LeftDock.Font)
			{
				tabControl.Font = channelContext.Irc.LeftDock.Font;
			}
			tabControl.ImageList = channelContext.Irc.ToolImages;
			modesTabPage.ImageIndex = 19;
			bansTabPage.ImageIndex = 20;
			// If the name is "#c", GetModeString returns "+nt" and there are three bans, the title
			// becomes "#c +nt (3 bans)". With no bans the bracketed part is left out.
			this.Text = channelContext.Channel.Name + " " + channelContext.Channel.GetModeString() + ((channelContext.Channel.Bans.Count > 0) ? (" (" + channelContext.Channel.Bans.Count + " bans)") : "");
			this.topicTextBox.Text = IrcControl.StripFormatCodes(channelContext.Channel.GetTopic());
			foreach (string str in channelContext.Channel.TopicHistory)
			{
				// Null history entries become empty strings. The SelectedIndexChanged handler's
				// string cast then gives "" instead of null.
				topicComboBox.Items.Add((str == null) ? "" : IrcControl.StripFormatCodes(str));
			}
			// This assumes TopicHistory has at least one entry; an empty list makes index 0 out of range.
			// Setting the index also raises SelectedIndexChanged, which overwrites the topic box
			// with the first history entry.
			this.topicComboBox.SelectedIndex = 0;
			secretCheckBox.Checked = channelContext.Channel.HasMode('s');
			this.privateCheckBox.Checked = channelContext.Channel.HasMode('p');
			this.moderatedCheckBox.Checked = channelContext.Channel.HasMode('m');
			this.topicCheckBox.Checked = channelContext.Channel.HasMode('t');
			this.inviteCheckBox.Checked = channelContext.Channel.HasMode('i');
			this.noExternalCheckBox.Checked = channelContext.Channel.HasMode('n');
			this.limitCheckBox.Checked = channelContext.Channel.HasMode('l');
			this.keyCheckBox.Checked = channelContext.Channel.HasMode('k');
			// A limit of zero or less leaves the box empty. If the user then checks Limit, Apply's
			// parse of the empty text fails, falls back to 0, and no limit is sent.
			if (channelContext.Channel.Limit > 0)
			{
				this.limitTextBox.Text = channelContext.Channel.Limit.ToString();
			}
			this.keyTextBox.Text = channelContext.Channel.Key;
			if (channelContext.Channel.OtherModes != null)
			{
				this.otherTextBox.Text = channelContext.Channel.OtherModes;
			}
			// One buffer is reused for every ban. ListViewItem copies the strings into its
			// subitems, so overwriting the buffer does not change rows already added.
			string[] buffer = new string[3];
			// The first column holds the mask. Apply compares only this column (the item's Text)
			// against the channel's bans; the Who and Time columns are display only.
			foreach (IrcControl.BanEntry ban in channelContext.Channel.Bans)
			{
				buffer[0] = ban.Mask;
				buffer[1] = ban.SetBy;
				buffer[2] = ban.SetAt.ToString("G");
				banListView.Items.Add(new ListViewItem(buffer));
			}
			this.Show();
		}
		protected override void Dispose(bool disposing)
		{
			if ((disposing == true) && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Builds and lays out the controls while layout is suspended. All five buttons share
		/// Button_Click, which tells them apart by sender. The topic, key and limit boxes share
		/// Control_KeyPress with the form, while the other-modes box is not wired to it. KeyPreview
		/// lets the form see Escape first, and LabelEdit on the ban list is what lets the Add and
		/// Edit buttons call BeginEdit.
		/// </summary>
		private void InitializeComponent()
		{	
			this.secretCheckBox = new System.Windows.Forms.CheckBox();
			this.privateCheckBox = new System.Windows.Forms.CheckBox();
			this.moderatedCheckBox = new System.Windows.Forms.CheckBox();
			this.topicCheckBox = new System.Windows.Forms.CheckBox();
			this.inviteCheckBox = new System.Windows.Forms.CheckBox();
			this.noExternalCheckBox = new System.Windows.Forms.CheckBox();
			this.limitCheckBox = new System.Windows.Forms.CheckBox();
			this.keyCheckBox = new System.Windows.Forms.CheckBox();
			this.topicTextBox = new System.Windows.Forms.TextBox();
			this.keyTextBox = new System.Windows.Forms.TextBox();
			this.limitTextBox = new System.Windows.Forms.TextBox();
			this.banListView = new System.Windows.Forms.ListView();
			this.maskColumn = new System.Windows.Forms.ColumnHeader();
			this.whoColumn = new System.Windows.Forms.ColumnHeader();
			this.timeColumn = new System.Windows.Forms.ColumnHeader();
			this.cancelButton = new System.Windows.Forms.Button();
			this.okButton = new System.Windows.Forms.Button();
			this.tabControl = new System.Windows.Forms.TabControl();
			this.modesTabPage = new System.Windows.Forms.TabPage();
			this.topicComboBox = new System.Windows.Forms.ComboBox();
			this.otherTextBox = new System.Windows.Forms.TextBox();
			this.otherLabel = new System.Windows.Forms.Label();
			this.topicLabel = new System.Windows.Forms.Label();
			this.bansTabPage = new System.Windows.Forms.TabPage();
			this.addButton = new System.Windows.Forms.Button();
			this.editButton = new System.Windows.Forms.Button();
			this.removeButton = new System.Windows.Forms.Button();
			this.applyButton = new System.Windows.Forms.Button();
			this.tabControl.SuspendLayout();
			this.modesTabPage.SuspendLayout();
			this.bansTabPage.SuspendLayout();
			this.SuspendLayout();

			this.secretCheckBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.secretCheckBox.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.secretCheckBox.Location = new System.Drawing.Point(8, 88);
			this.secretCheckBox.Name = "ch_s";
			this.secretCheckBox.Size = new System.Drawing.Size(80, 24);
			this.secretCheckBox.TabIndex = 3;
			this.secretCheckBox.Text = "&Secret";
			
			this.privateCheckBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.privateCheckBox.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.privateCheckBox.Location = new System.Drawing.Point(8, 112);
			this.privateCheckBox.Name = "ch_p";
			this.privateCheckBox.Size = new System.Drawing.Size(80, 24);
			this.privateCheckBox.TabIndex = 7;
			this.privateCheckBox.Text = "&Private";
			
			this.moderatedCheckBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.moderatedCheckBox.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.moderatedCheckBox.Location = new System.Drawing.Point(8, 136);
			this.moderatedCheckBox.Name = "ch_m";
			this.moderatedCheckBox.Size = new System.Drawing.Size(80, 24);
			this.moderatedCheckBox.TabIndex = 11;
			this.moderatedCheckBox.Text = "&Moderated";
			
			this.topicCheckBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.topicCheckBox.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.topicCheckBox.Location = new System.Drawing.Point(96, 88);
			this.topicCheckBox.Name = "ch_t";
			this.topicCheckBox.Size = new System.Drawing.Size(80, 24);
			this.topicCheckBox.TabIndex = 4;
			this.topicCheckBox.Text = "&Topic";
			
			this.inviteCheckBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.inviteCheckBox.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.inviteCheckBox.Location = new System.Drawing.Point(96, 112);
			this.inviteCheckBox.Name = "ch_i";
			this.inviteCheckBox.Size = new System.Drawing.Size(80, 24);
			this.inviteCheckBox.TabIndex = 8;
			this.inviteCheckBox.Text = "&Invite";
			
			this.noExternalCheckBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.noExternalCheckBox.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.noExternalCheckBox.Location = new System.Drawing.Point(96, 136);
			this.noExternalCheckBox.Name = "ch_n";
			this.noExternalCheckBox.Size = new System.Drawing.Size(96, 24);
			this.noExternalCheckBox.TabIndex = 12;
			this.noExternalCheckBox.Text = "&No external";
			
			this.limitCheckBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.limitCheckBox.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.limitCheckBox.Location = new System.Drawing.Point(184, 88);
			this.limitCheckBox.Name = "ch_l";
			this.limitCheckBox.Size = new System.Drawing.Size(56, 24);
			this.limitCheckBox.TabIndex = 5;
			this.limitCheckBox.Text = "&Limit:";
			
			this.keyCheckBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.keyCheckBox.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.keyCheckBox.Location = new System.Drawing.Point(184, 112);
			this.keyCheckBox.Name = "ch_k";
			this.keyCheckBox.Size = new System.Drawing.Size(56, 24);
			this.keyCheckBox.TabIndex = 9;
			this.keyCheckBox.Text = "&Key:";
			
			this.topicTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.topicTextBox.AutoSize = false;
			this.topicTextBox.Location = new System.Drawing.Point(8, 32);
			this.topicTextBox.Multiline = true;
			this.topicTextBox.Name = "tx_topic";
			this.topicTextBox.Size = new System.Drawing.Size(288, 48);
			this.topicTextBox.TabIndex = 2;
			this.topicTextBox.Text = "";
			this.topicTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.Control_KeyPress);
			
			this.keyTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.keyTextBox.Location = new System.Drawing.Point(240, 114);
			this.keyTextBox.Name = "tx_k";
			this.keyTextBox.Size = new System.Drawing.Size(56, 20);
			this.keyTextBox.TabIndex = 10;
			this.keyTextBox.Text = "";
			this.keyTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.Control_KeyPress);
			
			this.limitTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.limitTextBox.Location = new System.Drawing.Point(240, 90);
			this.limitTextBox.Name = "tx_l";
			this.limitTextBox.Size = new System.Drawing.Size(56, 20);
			this.limitTextBox.TabIndex = 6;
			this.limitTextBox.Text = "";
			this.limitTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.Control_KeyPress);
			
			this.banListView.AllowColumnReorder = true;
			this.banListView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.banListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																				 this.maskColumn,
																				 this.whoColumn,
																				 this.timeColumn});
			this.banListView.FullRowSelect = true;
			this.banListView.LabelEdit = true;
			this.banListView.Location = new System.Drawing.Point(0, 0);
			this.banListView.Name = "lv_ban";
			this.banListView.Size = new System.Drawing.Size(304, 130);
			this.banListView.TabIndex = 0;
			this.banListView.View = System.Windows.Forms.View.Details;
			this.banListView.KeyDown += new System.Windows.Forms.KeyEventHandler(this.BanListView_KeyDown);
			this.banListView.AfterLabelEdit += new System.Windows.Forms.LabelEditEventHandler(this.BanListView_AfterLabelEdit);
			
			this.maskColumn.Text = "Mask";
			this.maskColumn.Width = 142;
			
			this.whoColumn.Text = "Who";
			this.whoColumn.Width = 90;
			
			this.timeColumn.Text = "Time";
			this.timeColumn.Width = 58;
			
			this.cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.cancelButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.cancelButton.Location = new System.Drawing.Point(4, 198);
			this.cancelButton.Name = "bt_cancel";
			this.cancelButton.Size = new System.Drawing.Size(72, 24);
			this.cancelButton.TabIndex = 1;
			this.cancelButton.Text = "Cancel";
			this.cancelButton.Click += new System.EventHandler(this.Button_Click);
			
			this.okButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.okButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.okButton.Location = new System.Drawing.Point(236, 198);
			this.okButton.Name = "bt_ok";
			this.okButton.Size = new System.Drawing.Size(72, 24);
			this.okButton.TabIndex = 3;
			this.okButton.Text = "OK";
			this.okButton.Click += new System.EventHandler(this.Button_Click);
			
			this.tabControl.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.tabControl.Controls.Add(this.modesTabPage);
			this.tabControl.Controls.Add(this.bansTabPage);
			this.tabControl.Location = new System.Drawing.Point(0, 0);
			this.tabControl.Name = "tc_chanctrl";
			this.tabControl.Padding = new System.Drawing.Point(5, 4);
			this.tabControl.SelectedIndex = 0;
			this.tabControl.Size = new System.Drawing.Size(312, 192);
			this.tabControl.SizeMode = System.Windows.Forms.TabSizeMode.FillToRight;
			this.tabControl.TabIndex = 0;
			
			this.modesTabPage.Controls.Add(this.topicComboBox);
			this.modesTabPage.Controls.Add(this.keyCheckBox);
			this.modesTabPage.Controls.Add(this.topicTextBox);
			this.modesTabPage.Controls.Add(this.moderatedCheckBox);
			this.modesTabPage.Controls.Add(this.noExternalCheckBox);
			this.modesTabPage.Controls.Add(this.topicCheckBox);
			this.modesTabPage.Controls.Add(this.privateCheckBox);
			this.modesTabPage.Controls.Add(this.limitCheckBox);
			this.modesTabPage.Controls.Add(this.secretCheckBox);
			this.modesTabPage.Controls.Add(this.limitTextBox);
			this.modesTabPage.Controls.Add(this.keyTextBox);
			this.modesTabPage.Controls.Add(this.inviteCheckBox);
			this.modesTabPage.Controls.Add(this.otherTextBox);
			this.modesTabPage.Controls.Add(this.otherLabel);
			this.modesTabPage.Controls.Add(this.topicLabel);
			this.modesTabPage.Location = new System.Drawing.Point(4, 22);
			this.modesTabPage.Name = "tp_modes";
			this.modesTabPage.Size = new System.Drawing.Size(304, 166);
			this.modesTabPage.TabIndex = 0;
			this.modesTabPage.Text = "Modes";
			
			this.topicComboBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.topicComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.topicComboBox.Location = new System.Drawing.Point(40, 8);
			this.topicComboBox.Name = "co_topic";
			this.topicComboBox.Size = new System.Drawing.Size(256, 21);
			this.topicComboBox.TabIndex = 1;
			this.topicComboBox.SelectedIndexChanged += new System.EventHandler(this.TopicComboBox_SelectedIndexChanged);

			this.otherTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.otherTextBox.Location = new System.Drawing.Point(240, 139);
			this.otherTextBox.Name = "tx_other";
			this.otherTextBox.Size = new System.Drawing.Size(56, 20);
			this.otherTextBox.TabIndex = 14;
			this.otherTextBox.Text = "";
			
			this.otherLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.otherLabel.Location = new System.Drawing.Point(200, 136);
			this.otherLabel.Name = "lb_other";
			this.otherLabel.Size = new System.Drawing.Size(40, 24);
			this.otherLabel.TabIndex = 13;
			this.otherLabel.Text = "Other:";
			this.otherLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			
			this.topicLabel.Location = new System.Drawing.Point(6, 10);
			this.topicLabel.Name = "lb_topic";
			this.topicLabel.Size = new System.Drawing.Size(42, 14);
			this.topicLabel.TabIndex = 0;
			this.topicLabel.Text = "Topic:";
			
			this.bansTabPage.Controls.Add(this.addButton);
			this.bansTabPage.Controls.Add(this.editButton);
			this.bansTabPage.Controls.Add(this.removeButton);
			this.bansTabPage.Controls.Add(this.banListView);
			this.bansTabPage.Location = new System.Drawing.Point(4, 22);
			this.bansTabPage.Name = "tp_bans";
			this.bansTabPage.Size = new System.Drawing.Size(304, 166);
			this.bansTabPage.TabIndex = 1;
			this.bansTabPage.Text = "Bans";
			
			this.addButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.addButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.addButton.Location = new System.Drawing.Point(228, 138);
			this.addButton.Name = "bt_add";
			this.addButton.Size = new System.Drawing.Size(72, 24);
			this.addButton.TabIndex = 3;
			this.addButton.Text = "Add";
			this.addButton.Click += new System.EventHandler(this.Button_Click);
			
			this.editButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
			this.editButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.editButton.Location = new System.Drawing.Point(116, 138);
			this.editButton.Name = "bt_edit";
			this.editButton.Size = new System.Drawing.Size(72, 24);
			this.editButton.TabIndex = 2;
			this.editButton.Text = "Edit";
			this.editButton.Click += new System.EventHandler(this.Button_Click);
			
			this.removeButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.removeButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.removeButton.Location = new System.Drawing.Point(4, 138);
			this.removeButton.Name = "bt_remove";
			this.removeButton.Size = new System.Drawing.Size(72, 24);
			this.removeButton.TabIndex = 1;
			this.removeButton.Text = "Remove";
			this.removeButton.Click += new System.EventHandler(this.Button_Click);
			
			this.applyButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
			this.applyButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.applyButton.Location = new System.Drawing.Point(120, 198);
			this.applyButton.Name = "bt_apply";
			this.applyButton.Size = new System.Drawing.Size(72, 24);
			this.applyButton.TabIndex = 2;
			this.applyButton.Text = "Apply";
			this.applyButton.Click += new System.EventHandler(this.Button_Click);
			
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(312, 224);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.applyButton);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.tabControl);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
			this.KeyPreview = true;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "IRCChanCtrl";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.TopMost = true;
			this.Closing += new System.ComponentModel.CancelEventHandler(this.ChannelModesForm_Closing);
			this.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.Control_KeyPress);
			
			this.tabControl.ResumeLayout(false);
			this.modesTabPage.ResumeLayout(false);
			this.bansTabPage.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		/// <summary>
		/// This runs when the window is closed through its frame instead of a button.
		/// </summary>
		private void ChannelModesForm_Closing(object sender, CancelEventArgs e)
		{
			// channelModesForm is cleared on every close path so the owner does not keep a reference to a
			// disposed dialog.
			context.Irc.channelModesForm = null;
		}
		/// <summary>
		/// The sender is matched by reference against the five buttons. Apply and OK share the
		/// command-building path and differ only in what happens after sending.
		/// </summary>
		private void Button_Click(object sender, EventArgs e)
		{
			// Cancel disposes the form without sending anything; all edits are discarded.
			if (sender.Equals(cancelButton))
			{
				this.Dispose();
				// The reference is cleared after Dispose. The context field can still be read at
				// this point, because it is a plain field on the disposed object.
				context.Irc.channelModesForm = null;
			}
			else if (sender.Equals(applyButton) || sender.Equals(okButton))
			{
				// addModes and removeModes collect mode letters. modeArgs collects each
				// space-prefixed argument in the order its letter was queued. command is reused
				// later for the ban batches.
				StringBuilder addModes = new StringBuilder();
				StringBuilder modeArgs = new StringBuilder();
				StringBuilder removeModes = new StringBuilder();
				StringBuilder extraModes = new StringBuilder();
				StringBuilder command = new StringBuilder();
				int limit;
				// With no attached context nothing is sent, but OK still closes the dialog and
				// Apply still resets the title.
				if (context.IsAttached())
				{
					string topic = IrcControl.StripFormatCodes(context.Channel.GetTopic());
					// The box's Text is never null, so a null topic is turned into "" to let an
					// empty box count as unchanged.
					if (topic == null)
					{
						topic = "";
					}
					// The topic command is sent only when the box differs from the current topic
					// after the same StripFormatCodes conversion used to fill it. A topic with no change sends
					// no command.
					if (this.topicTextBox.Text != topic)
					{
						context.Irc.SendCommand(context, "/topic " + context.Channel.Name + " " + topicTextBox.Text);
					}
					// Each of the six simple flags is queued only when the checkbox differs from
					// the current mode. Checked with 's' already set, or unchecked with 's'
					// absent, queues nothing.
					if (secretCheckBox.Checked && !context.Channel.HasMode('s'))
					{
						addModes.Append('s');
					}
					else if (!secretCheckBox.Checked && context.Channel.HasMode('s'))
					{
						removeModes.Append('s');
					}
					if (this.privateCheckBox.Checked && !context.Channel.HasMode('p'))
					{
						addModes.Append('p');
					}
					else if (!this.privateCheckBox.Checked && context.Channel.HasMode('p'))
					{
						removeModes.Append('p');
					}
					if (this.moderatedCheckBox.Checked && !context.Channel.HasMode('m'))
					{
						addModes.Append('m');
					}
					else if (!this.moderatedCheckBox.Checked && context.Channel.HasMode('m'))
					{
						removeModes.Append('m');
					}
					if (this.topicCheckBox.Checked && !context.Channel.HasMode('t'))
					{
						addModes.Append('t');
					}
					else if (!this.topicCheckBox.Checked && context.Channel.HasMode('t'))
					{
						removeModes.Append('t');
					}
					if (this.inviteCheckBox.Checked && !context.Channel.HasMode('i'))
					{
						addModes.Append('i');
					}
					else if (!this.inviteCheckBox.Checked && context.Channel.HasMode('i'))
					{
						removeModes.Append('i');
					}
					if (this.noExternalCheckBox.Checked && !context.Channel.HasMode('n'))
					{
						addModes.Append('n');
					}
					else if (!this.noExternalCheckBox.Checked && context.Channel.HasMode('n'))
					{
						removeModes.Append('n');
					}
					// Each letter or digit in the other-modes box that is not already set is
					// added. Characters are not de-duplicated, so "aa" adds 'a' twice.
					foreach (char mode in this.otherTextBox.Text)
					{
						if (char.IsLetterOrDigit(mode) && !context.Channel.HasMode(mode))
						{
							addModes.Append(mode);
						}
					}
					// Every character of the stored other-modes string that is missing from the
					// box is removed. This includes non-alphanumeric characters, which the add
					// pass skips.
					if (context.Channel.OtherModes != null)
					{
						foreach (char ch in context.Channel.OtherModes)
						{
							// IndexOf with a char is case-sensitive. If 'A' is stored and the box
							// holds "a", 'A' is queued for removal and 'a' for addition.
							if (this.otherTextBox.Text.IndexOf(ch) == -1)
							{
								removeModes.Append(ch);
							}
						}
					}
					if (this.limitCheckBox.Checked)
					{
						try
						{
							// Parsing fails on empty text, non-numeric text and values beyond the
							// int range, and every such failure ends as 0. Text such as "-5"
							// parses to -5, passes the non-zero test and is sent.
							limit = int.Parse(this.limitTextBox.Text);
						}
						catch
						{
							limit = 0;
						}
						// A limit that does not parse, or parses to zero, sends nothing. This
						// holds even if 'l' is currently set, so such input never clears the
						// limit. The limit is re-sent when the value differs or the mode is not
						// yet on.
						if ((limit != 0) && ((limit != context.Channel.Limit) || !context.Channel.HasMode('l')))
						{
							addModes.Append('l');
							modeArgs.Append(' ');
							modeArgs.Append(limit.ToString());
						}
					}
					else if (!this.limitCheckBox.Checked && context.Channel.HasMode('l'))
					{
						removeModes.Append('l');
					}
					// With Key checked but the box empty, neither branch runs, because the else-if
					// requires Key to be unchecked. An already set key is therefore left alone.
					if (this.keyCheckBox.Checked && (this.keyTextBox.Text != ""))
					{
						// The key is re-sent when the text differs from the stored key or 'k' is
						// off. An empty key box with 'k' checked sends nothing, as an empty limit.
						if ((this.keyTextBox.Text != context.Channel.Key) || !context.Channel.HasMode('k'))
						{
							addModes.Append('k');
							modeArgs.Append(' ');
							modeArgs.Append(this.keyTextBox.Text);
						}
					}
					else if (!this.keyCheckBox.Checked && context.Channel.HasMode('k'))
					{
						removeModes.Append('k');
					}
					// Removals are written before additions, for example "/mode #c -s+tl 50".
					// Arguments are appended after all flags in the order they were queued: limit
					// first, then key. This matches the order of 'l' and 'k' in the added flags.
					if ((addModes.Length > 0) || (removeModes.Length > 0))
					{
						// Example: channel "#c" has 's' set, Secret is unchecked, Topic is checked
						// while unset, Limit is checked with "50" and Key is checked with "pw".
						// The result is "/mode #c -s+tlk 50 pw".
						command.Append("/mode ");
						command.Append(context.Channel.Name);
						command.Append(' ');
						if (removeModes.Length > 0)
						{
							command.Append('-');
							command.Append(removeModes.ToString());
						}
						if (addModes.Length > 0)
						{
							command.Append('+');
							command.Append(addModes.ToString());
						}
						if (extraModes.Length > 0)
						{
							command.Append(extraModes.ToString());
						}
						if (modeArgs.Length > 0)
						{
							command.Append(modeArgs.ToString());
						}
						context.Irc.SendCommand(context, command.ToString());
					}
					// The mode command has already been sent, so the builder is reset to collect
					// the ban masks.
					command = new StringBuilder();
					int n = 0;
					// Each ban is compared with every row, so the work grows with the number of
					// bans times the number of rows.
					foreach (IrcControl.BanEntry ban in context.Channel.Bans)
					{
						bool b = false;
						// Stale bans are found by a case-insensitive match of each ban mask
						// against the first column of every list row. A ban whose mask is no
						// longer in the list is queued for removal.
						foreach (ListViewItem item in banListView.Items)
						{
							if (string.Compare(ban.Mask, item.Text, true) == 0)
							{
								b = true;
								break;
							}
						}
						if (!b)
						{
							n++;
							command.Append(' ');
							command.Append(ban.Mask);
							// Removals go out in batches of four masks per mode command, with one
							// 'b' per mask. For example, six removed bans give "-bbbb m1 m2 m3
							// m4", then "-bb m5 m6".
							if (n >= 4)
							{
								// The four 'b' letters are written directly because this branch
								// runs only when exactly four masks have been collected.
								context.Irc.SendCommand(context, "/mode " + context.Channel.Name + " -bbbb" + command.ToString());
								n = 0;
								command = new StringBuilder();
							}
						}
					}
					// This flushes the last partial batch. The flag string is built to match the
					// leftover count, so the number of 'b's always equals the number of masks.
					if (n > 0)
					{
						StringBuilder flags = new StringBuilder();
						for (int j = 0; j < n; j ++)
						{
							flags.Append('b');
						}
						this.context.Irc.SendCommand(this.context, "/mode " + context.Channel.Name + " -" + flags.ToString() + command.ToString());
					}
					command = new StringBuilder();
					n = 0;
					// This is the reverse pass: any list row with no case-insensitive match among
					// the current bans is sent as a new ban, four masks per command. An edited row
					// counts as both a removal of the old mask and an addition of the new one.
					foreach (ListViewItem y in banListView.Items)
					{
						bool b = false;
						foreach (IrcControl.BanEntry ban in context.Channel.Bans)
						{
							if (string.Compare(ban.Mask, y.Text, true) == 0)
							{
								b = true;
								break;
							}
						}
						if (!b)
						{
							n++;
							command.Append(' ');
							command.Append(y.Text);
							if (n >= 4)
							{
								context.Irc.SendCommand(context, "/mode " + context.Channel.Name + " +bbbb" + command.ToString());
								n = 0;
								command = new StringBuilder();
							}
						}
					}
					if (n > 0)
					{
						StringBuilder flags = new StringBuilder();
						for (int j = 0; j < n; j ++)
						{
							flags.Append('b');
						}
						this.context.Irc.SendCommand(this.context, "/mode " + context.Channel.Name + " +" + flags.ToString() + command.ToString());
					}
				}
				// OK disposes only after all commands have been sent. Apply keeps the form open
				// with the user's edits still in place.
				if (sender.Equals(okButton))
				{
					this.Dispose();
					context.Irc.channelModesForm = null;
				}
				else
				{
					// The title is reset to the bare channel name, dropping the mode and ban-count
					// suffix set in the constructor.
					this.Text = context.Channel.Name;
				}
			}
			else
			{
				if (sender.Equals(removeButton))
				{
					// Removal changes only the list. The bans are removed on the server only on
					// Apply or OK, when the list is compared with the channel's bans.
					if (banListView.SelectedItems.Count > 0)
					{
						// The selection is copied first, because removing items while enumerating
						// SelectedItems would change the collection under the loop.
						ArrayList items = new ArrayList();
						foreach (ListViewItem o in banListView.SelectedItems)
						{
							items.Add(o);
						}
						foreach (ListViewItem o in items)
						{
							o.SubItems.Clear();
							o.Remove();
						}
						items.Clear();
					}
				}
				else if (sender.Equals(editButton))
				{
					// Edit does nothing unless exactly one row is selected. With several rows
					// selected it is a no-op.
					if (banListView.SelectedItems.Count == 1)
					{
						banListView.SelectedItems[0].BeginEdit();
					}
				}
				else if (sender.Equals(addButton))
				{
					// A blank row is added and put straight into label edit. If the edit ends
					// empty or is cancelled, AfterLabelEdit removes the row.
					ListViewItem newItem = new ListViewItem("");
					banListView.Items.Add(newItem);
					// The row must be in the list before BeginEdit, which starts label editing on
					// the first column.
					newItem.BeginEdit();
				}
			}
		}
		/// <summary>
		/// This handler is shared by the form and three text boxes; the sender decides whether
		/// Escape or Enter handling applies. The character codes are Escape (27), carriage return
		/// (13) and line feed (10).
		/// </summary>
		private void Control_KeyPress(object sender, KeyPressEventArgs e)
		{
			if (sender.Equals(this))
			{
				// Escape at form level closes the dialog like Cancel. KeyPreview lets the form see
				// the key before the focused control.
				if (e.KeyChar == 27)
				{
					e.Handled = true;
					this.Dispose();
					context.Irc.channelModesForm = null;
				}
			}
			else
			{
				// Enter and line feed are swallowed in the text boxes so they cannot insert
				// newlines. This applies to the multiline topic box too, which keeps the topic on
				// one line.
				if ((e.KeyChar == 13) || (e.KeyChar == 10))
				{
					e.Handled = true;
				}
			}
		}
		/// <summary>
		/// e.Item is the row index. The event fires for edits started by both the Add and Edit
		/// buttons.
		/// </summary>
		private void BanListView_AfterLabelEdit(object sender, LabelEditEventArgs e)
		{
			if (e == null)
			{
				return;
			}
			// A null Label means the edit was cancelled or the text was left unchanged. The row is
			// dropped only if its text is still empty, which is the case for an unused Add row.
			if (e.Label == null)
			{
				if (this.banListView.Items[e.Item].SubItems[0].Text == "")
				{
					this.banListView.Items[e.Item].SubItems.Clear();
					this.banListView.Items[e.Item].Remove();
				}
			}
			else if (e.Label.Trim() == "")
			{
				this.banListView.Items[e.Item].SubItems.Clear();
				this.banListView.Items[e.Item].Remove();
				e.CancelEdit = true;
			}
		}
		private void TopicComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			// All items added in the constructor are strings, so the cast holds. Choosing an entry
			// replaces anything typed in the topic box.
			this.topicTextBox.Text = (string) this.topicComboBox.SelectedItem;
		}
		private void BanListView_KeyDown(object sender, KeyEventArgs e)
		{ 	// remove ban entries
			// The Delete key removes rows the same way as the Remove button. Handled stops the key
			// from being processed further.
			if ((e.KeyCode == Keys.Delete) && (banListView.SelectedItems.Count > 0))
			{
				ArrayList items = new ArrayList();
				foreach (ListViewItem o in banListView.SelectedItems)
				{
					items.Add(o);
				}
				foreach (ListViewItem o in items)
				{
					o.SubItems.Clear();
					o.Remove();
				}
				items.Clear();
				e.Handled = true;
			}
		}
	}
}
