/*
 * Provides the chat area of one sub-window: an output pane and a user list split by a draggable
 * splitter, with a multi-line input box docked below. Keystrokes in the input box go through
 * OnKeyDown and then OnKeyPress, which act on the connection context in ircOwner: sending lines,
 * completing words, walking the input history, scrolling the output and running function-key
 * aliases. Mouse handlers send focus back to the input box and track hovering over the user list
 * through hovering, lastFocus, lastFocusMousePosition, nickHelp and nickHelpWindow. Context menus
 * are filled just before they open, from the menu section named "NickList" or "Channel". The
 * handlers use ircOwner and Node without null checks, so both must be set before input arrives.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.Text;

namespace CALVOLIO
{
    /// <summary>
    /// サブウィンドウの構成要素
    /// </summary>
    internal partial class ChannelView : UserControl
    {
      private const int MAX_NUMBER_OF_LINES = 1000;

      // 左ペインとユーザリストを抱えるパネル
      private Panel pn_chan;

      // チャットを表示するテキストボックス
      internal ScrollableRichTextBox OutputView;

      // ユーザリストとの分割線
      internal Splitter UserSplitter;

      // ユーザリスト
      internal ListBox UserList;

      // チャット入力欄
      internal TextBox InputBox;

      // チャット表示部のコンテキストメニュー
      private ContextMenu cm_chan;

      // ユーザ一覧のコンテキストメニュー
      private ContextMenu cm_nicks;

      // 接続情報への参照
      private IrcControl.ClientContext ircOwner;

      /// <summary>
      /// Designer container. Dispose releases it only on the disposing path.
      /// </summary>
      private System.ComponentModel.IContainer components;

      /// <summary>
      /// While true, releasing the mouse over the output pane leaves focus where it is instead of
      /// moving it to the input box.
      /// </summary>
      private bool userAction;

      // コンテキストメニュー表示中か
      private bool bContextMenu;

      /// <summary>
      /// Host tab node. Dispose disposes it and sets it to null, but OnKeyDown reads it without a
      /// null check.
      /// </summary>
      public TabPageHost Node;

      /// <summary>
      /// Tooltip for the user list. It is disposed and set to null when the mouse leaves the list
      /// during a hover.
      /// </summary>
      private ToolTip nickHelpWindow;

      /// <summary>
      /// True from OnLstUserIdle until OnLstUserMouseLeave. It guards the MouseMove subscription so
      /// the handler is attached once and removed once.
      /// </summary>
      internal bool hovering;

      /// <summary>
      /// Mouse position in UserList client coordinates, taken when a hover starts. It is reset to
      /// Point.Empty when the hover ends.
      /// </summary>
      private Point lastFocusMousePosition;

      /// <summary>
      /// Cleared both when a hover starts and when it ends.
      /// </summary>
      private string nickHelp;

      /// <summary>
      /// DateTime.MinValue marks that no hover is being tracked. The wheel handler refreshes this
      /// value only when it differs from MinValue.
      /// </summary>
      private DateTime lastFocus;

      /// <summary>
      /// 資源を解放する
      /// </summary>
      /// <param name="disposing">マネージ・アンマネージの両資源を解放する場合はtrue</param>
      protected override void Dispose(bool disposing)
      {
        // Node is disposed even when disposing is false, and before base.Dispose runs.
        if(Node != null)
        {
          Node.Dispose();
          Node = null;
        }

        // このコントロールに結びついたデータをクリア
        this.Tag = null;

        if( disposing && ( components != null ) )
        {
          components.Dispose();
        }

        base.Dispose( disposing );
      }

        #region コンポーネント デザイナで生成されたコード
        /// <summary>
        /// デザイナのサポートに必要なメソッドです。このメソッドの内容を
        /// コード エディタで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            this.pn_chan = new System.Windows.Forms.Panel();
            this.OutputView = new ScrollableRichTextBox();
            this.cm_chan = new System.Windows.Forms.ContextMenu();
            this.UserSplitter = new System.Windows.Forms.Splitter();
            this.UserList = new System.Windows.Forms.ListBox();
            this.cm_nicks = new System.Windows.Forms.ContextMenu();
            this.InputBox = new System.Windows.Forms.TextBox();
            this.pn_chan.SuspendLayout();
            this.SuspendLayout();
            // 
            // pn_chan
            // 
            this.pn_chan.Controls.Add(this.OutputView);
            this.pn_chan.Controls.Add(this.UserSplitter);
            this.pn_chan.Controls.Add(this.UserList);
            this.pn_chan.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pn_chan.Location = new System.Drawing.Point(0, 0);
            this.pn_chan.Name = "pn_chan";
            this.pn_chan.Size = new System.Drawing.Size(336, 251);
            this.pn_chan.TabIndex = 1;
            // 
            // OutputView
            // 
            this.OutputView.ContextMenu = this.cm_chan;
            this.OutputView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.OutputView.Font = new System.Drawing.Font("Courier New", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.OutputView.Location = new System.Drawing.Point(0, 0);
            this.OutputView.Name = "jrb_data";
            this.OutputView.SetSelectionColor(System.Drawing.Color.Empty);
            this.OutputView.Size = new System.Drawing.Size(238, 251);
            this.OutputView.TabIndex = 1;
            this.OutputView.TabStop = false;
            this.OutputView.MouseUp += new System.Windows.Forms.MouseEventHandler(this.jrb_data_MouseUp);
            this.OutputView.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnLBMouseDown);
            this.cm_chan.Popup += new System.EventHandler(this.OnPopUpMenu);
            // 
            // UserSplitter
            // 
            this.UserSplitter.Dock = System.Windows.Forms.DockStyle.Right;
            this.UserSplitter.Location = new System.Drawing.Point(238, 0);
            this.UserSplitter.Name = "sp_user";
            this.UserSplitter.Size = new System.Drawing.Size(2, 251);
            this.UserSplitter.TabIndex = 1;
            this.UserSplitter.TabStop = false;
            // 
            // UserList
            // 
            this.UserList.BackColor = System.Drawing.Color.White;
            this.UserList.ContextMenu = this.cm_nicks;
            this.UserList.Dock = System.Windows.Forms.DockStyle.Right;
            this.UserList.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.UserList.Font = new System.Drawing.Font("Courier New", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.UserList.ForeColor = System.Drawing.Color.Black;
            this.UserList.IntegralHeight = false;
            this.UserList.ItemHeight = 15;
            this.UserList.Location = new System.Drawing.Point(240, 0);
            this.UserList.Name = "ls_user";
            this.UserList.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
            this.UserList.Size = new System.Drawing.Size(96, 251);
            this.UserList.TabIndex = 0;
            this.UserList.TabStop = false;
            this.UserList.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnLBMouseDown);
            this.UserList.DoubleClick += new System.EventHandler(this.OnDblClickNicknames);
            this.UserList.FontChanged += new System.EventHandler(this.OnTextBoxFontChanged);
            this.UserList.MouseHover += new System.EventHandler(this.OnLstUserIdle);
            this.UserList.MouseWheel += new System.Windows.Forms.MouseEventHandler(this.OnMouseWheel);
            this.UserList.MouseEnter += new System.EventHandler(this.OnLstUserToFocus);
            this.UserList.MouseLeave += new System.EventHandler(this.OnLstUserMouseLeave);
            this.UserList.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.OnDrawItem_LsUser);
            this.cm_nicks.Popup += new System.EventHandler(this.OnPopUpMenu);
            // 
            // InputBox
            // 
            this.InputBox.AcceptsTab = true;
            this.InputBox.BackColor = System.Drawing.Color.White;
            this.InputBox.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.InputBox.Font = new System.Drawing.Font("Courier New", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.InputBox.ForeColor = System.Drawing.Color.Black;
            this.InputBox.Location = new System.Drawing.Point(0, 251);
            this.InputBox.Multiline = true;
            this.InputBox.Name = "tx_input";
            this.InputBox.Size = new System.Drawing.Size(336, 21);
            this.InputBox.TabIndex = 0;
            this.InputBox.Text = "";
            this.InputBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnKeyDown);
            this.InputBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnKeyPress);
            this.InputBox.FontChanged += new System.EventHandler(this.OnTextBoxFontChanged);
            this.InputBox.MouseWheel += new System.Windows.Forms.MouseEventHandler(this.OnMouseWheel);
            // 
            // IRCChan
            // 
            this.AllowDrop = true;
            this.Controls.Add(this.pn_chan);
            this.Controls.Add(this.InputBox);
            this.Name = "IRCChan";
            this.Size = new System.Drawing.Size(336, 272);
            this.DragEnter += new System.Windows.Forms.DragEventHandler(this.OnDragEnter);
            this.Enter += new System.EventHandler(this.OnChanToFocus);
            this.DragDrop += new System.Windows.Forms.DragEventHandler(this.OnDragDrop);
            this.pn_chan.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        #endregion

        // 入力欄へフォーカスする
        public void FocusInput()
        {
            this.InputBox.Focus();
        }

        // キー入力
        private void OnKeyPress(object sender, KeyPressEventArgs e)
        {
            // Both CR and LF count as Enter. The key is always marked handled, so Enter never puts
            // a newline into the box; line breaks can only come from pasted text.
            if(e.KeyChar == '\r' || e.KeyChar == '\n')
            {
                // Outside an attached channel, Enter is swallowed and nothing is sent.
                if(ircOwner.IsChannel && ircOwner.IsAttached())
                {
                    // A lone "/" is replaced by the next history entry, and "/!" by the latest
                    // one, instead of being sent.
                    if(InputBox.Text == "/")
                    {
                        InputBox.Text = ircOwner.Channel.InputHistory.Next("");
                        InputBox.Select(InputBox.TextLength, 0);
                    }
                    else if(InputBox.Text == "/!")
                    {
                        InputBox.Text = ircOwner.Channel.InputHistory.Latest();
                        InputBox.Select(InputBox.TextLength, 0);
                    }
                    else
                    {
                        // 複数行の入力は1行ずつ送信する
                        int from = 0;
                        int index;
                        int sent = 0;
                        // Each CRLF-separated line is sent, up to ten sends per Enter. Empty lines
                        // between breaks are skipped. Clearing the box afterwards drops any text
                        // left past the tenth send. For example, "a\r\n\r\nb" sends "a", skips the
                        // empty line when index equals from (3), then sends "b".
                        while(sent < 10)
                        {
                            index = InputBox.Text.IndexOf("\r\n", from);
                            if(index != -1)
                            {
                                if(index > from)
                                {
                                    ircOwner.Channel.SendText(false, InputBox.Text.Substring(from, index - from), new object[0]);
                                    sent++;
                                }
                                from = index + 2;
                            }
                            else
                            {
                                // The last segment is always sent, even when it is empty; "a\r\n"
                                // sends "a" and then "". The first argument is true only when this
                                // is the first send and Ctrl is not held.
                                ircOwner.Channel.SendText(sent == 0 && Control.ModifierKeys != Keys.Control, InputBox.Text.Substring(from), new object[0]);
                                sent++;
                                break;
                            }
                        }
                        InputBox.Text = null;
                    }
                }
                e.Handled = true;
            }
            else if(e.KeyChar == 0x0b)
            {
                // Ctrl+K arrives as 0x0b. It puts the character with code 3 at the caret,
                // replacing any selection.
                InputBox.SelectedText = new string((char)3, 1);
                e.Handled = true;
            }
            else if(e.KeyChar == '\t')
            {
                if(ircOwner.IsChannel && ircOwner.IsAttached())
                {
                    // Scans back from the caret to the character after the previous space, then
                    // counts forward to the next space or ':' to get the token. For "hi bo" with
                    // the caret at 5, pos becomes 3 and length 2, giving "bo".
                    int pos = InputBox.SelectionStart;
                    while(pos > 0 && InputBox.Text[pos - 1] != ' ')
                    {
                        pos--;
                    }

                    int length = 0;
                    int textLength = InputBox.TextLength;
                    for(int pos1 = pos; pos1 < textLength && InputBox.Text[pos1] != ' ' && InputBox.Text[pos1] != ':'; pos1++)
                    {
                        length++;
                    }

                    if(length > 0)
                    {
                        // Shift cycles completions backwards.
                        bool forward = Control.ModifierKeys == Keys.Shift ? false : true;
                        // A token starting with '/' is completed against command names. The slash
                        // itself stays outside the replaced range.
                        if(InputBox.Text[pos] == '/')
                        {
                            string alias = InputBox.Text.Substring(pos + 1, length - 1);
                            string next = IrcControl.CommandTable.CycleCommandName(forward, ircOwner.Channel.lastAlias, ircOwner.Channel.lastWord, alias);
                            if(next != null)
                            {
                                InputBox.SelectionStart = pos + 1;
                                InputBox.SelectionLength = length - 1;
                                InputBox.SelectedText = next;
                                // lastWord is reset to the typed text only when the token is not
                                // the previous completion result. On repeated Tab presses, the
                                // text first typed is therefore passed along with the last result.
                                if(ircOwner.Channel.lastAlias != alias)
                                {
                                    ircOwner.Channel.lastWord = alias;
                                }
                                ircOwner.Channel.lastAlias = next;
                            }
                        }
                        else
                        {
                            string monoToken = InputBox.Text.Substring(pos, length);
                            string next = ircOwner.Channel.CompleteNick(forward, ircOwner.Channel.lastToken, ircOwner.Channel.lastWord, monoToken);
                            if(next != null)
                            {
                                InputBox.SelectionStart = pos;
                                // A ':' right after the token is selected and written back, so
                                // "bo:" becomes "bob:" rather than "bob::".
                                if(pos + length < textLength && InputBox.Text[pos + length] == ':')
                                {
                                    InputBox.SelectionLength = length + 1;
                                    InputBox.SelectedText = next + ':';
                                }
                                else
                                {
                                    InputBox.SelectionLength = length;
                                    InputBox.SelectedText = next;
                                }
                                if(ircOwner.Channel.lastToken != monoToken)
                                {
                                    ircOwner.Channel.lastWord = monoToken;
                                }
                                ircOwner.Channel.lastToken = next;
                            }
                        }
                    }
                }
                e.Handled = true;
            }
            else if(e.KeyChar == 0x15)
            {
                // Ctrl+U (0x15) clears the whole input.
                InputBox.Text = null;
                e.Handled = true;
            }
            else if(e.KeyChar == 0x7f)
            {
                // Ctrl+Backspace arrives as 0x7f. It deletes leftward from the caret: first any
                // spaces, then the word before them. For "foo bar  " with the caret at 9, pos
                // moves to 7 and then to 4, so "bar  " (5 characters) is removed. Any selection
                // length is ignored.
                int pos = InputBox.SelectionStart;
                while(pos > 0 && InputBox.Text[pos - 1] == ' ')
                {
                    pos--;
                }
                while(pos > 0 && InputBox.Text[pos - 1] != ' ')
                {
                    pos--;
                }
                int length = InputBox.SelectionStart - pos;
                if(length > 0)
                {
                    InputBox.SelectionStart = pos;
                    InputBox.SelectionLength = length;
                    InputBox.SelectedText = "";
                }
                e.Handled = true;
            }
            else
            {
                // Escape, Ctrl+F and Ctrl+G are swallowed here so they reach the text box as no
                // characters. OnKeyDown carries out their actions.
                if(e.KeyChar == 0x1b || e.KeyChar == 0x06 || e.KeyChar == 0x07)
                {
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// キーを押した
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
    void OnKeyDown(object sender, KeyEventArgs e)
        {
            // Any key pressed in the input box clears the node's active flag when it is active or
            // pinned.
            if(Node.GetIsActive() || Node.GetIsPinned())
            {
                Node.SetIsActive(false);
            }

            if(e.KeyCode == System.Windows.Forms.Keys.Up)
            {
                // Up recalls history only with Ctrl held or with the caret at the end of the text,
                // so plain Up still moves between lines of multi-line text. Once that condition is
                // met the key is marked handled even when no channel is attached.
                if(e.Control || InputBox.SelectionStart == InputBox.TextLength)
                {
          if(ircOwner.IsChannel && ircOwner.IsAttached())
          {
          InputBox.Text = ircOwner.Channel.InputHistory.Next(InputBox.Text);
          InputBox.Select(InputBox.TextLength, 0);
          }
                  e.Handled = true;
                }
    }
            else if(e.KeyCode == System.Windows.Forms.Keys.Down)
            {
                if(e.Control || InputBox.SelectionStart == InputBox.TextLength)
                {
          if(ircOwner.IsChannel && ircOwner.IsAttached())
          {
          InputBox.Text = ircOwner.Channel.InputHistory.Previous(InputBox.Text);
          InputBox.Select(InputBox.TextLength, 0);
          }
                  e.Handled = true;
                }
    }
            else if(e.KeyCode == System.Windows.Forms.Keys.PageUp)
            {
    // With Shift or Ctrl, PageUp and PageDown scroll by one unit; otherwise they scroll a page.
    if(e.Shift || e.Control)
    {
    OutputView.ScrollTo(OutputView.GetScrollValue() - 1);
    }
    else
    {
    OutputView.PageUp();
    }
                e.Handled = true;
            }
            else if(e.KeyCode == System.Windows.Forms.Keys.PageDown)
            {
                if(e.Shift || e.Control)
                {
    OutputView.ScrollTo(OutputView.GetScrollValue() + 1);
    }
    else
    {
    OutputView.PageDown();
    }
                e.Handled = true;
            }
            else if(e.KeyCode == System.Windows.Forms.Keys.Home && InputBox.TextLength == 0)
            {
    // Home and End jump the output only when the input is empty, so they still move the caret
    // while text is being typed.
    OutputView.ScrollTo(OutputView.GetScrollMinimum());
                e.Handled = true;
            }
            else if(e.KeyCode == System.Windows.Forms.Keys.End && InputBox.TextLength == 0)
            {
    OutputView.ScrollTo(OutputView.GetScrollMaximum());
                e.Handled = true;
            }
            else if(Keys.F1 <= e.KeyCode && e.KeyCode <= Keys.F12)
            {
                if(ircOwner.IsChannel && ircOwner.IsAttached())
                {
                    if(ircOwner.Irc.Config.AliasGroup != null)
                    {
                        // Builds the alias key from "/", then 's' for Shift, 'c' for Ctrl, 'f' and
                        // the key number. Ctrl+Shift+F5 becomes "/scf5".
                        StringBuilder key = new StringBuilder("/");
                        if(e.Shift)
                        {
                            key.Append('s');
                        }
                        if(e.Control)
                        {
                            key.Append('c');
                        }
          key.Append('f');
                        key.Append(((int)e.KeyCode - (int)Keys.F1 + 1).ToString());

                        string alias = ircOwner.Irc.Config.GetAliasTarget(key.ToString());
                        if(alias != null)
                        {
              ircOwner.Irc.SendMessage(null, ircOwner, alias);
              e.Handled = true;
            return;
                        }
                        else if(e.KeyCode == Keys.F4 && e.Control && !e.Shift && !e.Alt)
                        {
              e.Handled = true;
                            OnChannelClosed(null, null);
                            return;
                        }
          }
        }
      }
            else if(e.KeyCode == Keys.Escape)
            {
                if(ircOwner.IsChannel && ircOwner.IsAttached())
                {
          // Escape sends "/free" or "/dock" depending on NeedsDetach.
          if(Node.NeedsDetach())
          {
            ircOwner.Irc.SendCommand(ircOwner, "/free");
          }
          else
          {
            ircOwner.Irc.SendCommand(ircOwner, "/dock");
    }
                    e.Handled = true;
        }
      }
            else if(e.KeyCode == Keys.F && e.Control)
            {
                if(ircOwner.IsAttached())
                {
                    // Ctrl+F queues a text-entry dialog and passes two "/find" command templates
                    // to it. Unlike most keys here, Ctrl+F and Ctrl+G need only attachment, not a
                    // channel.
                    IrcControl.DialogQueue.Enqueue(ircOwner, "Enter Text", "", "Cancel", "Up", "Down", null, "/find -r $!", "/find $!");
                    e.Handled = true;
                }
            }
            else if(e.KeyCode == Keys.G && e.Control)
            {
                if(ircOwner.IsAttached())
                {
          ircOwner.Irc.SendCommand(ircOwner, "/find");
                    e.Handled = true;
                }
            }
        }

        // チャット欄でマウスを離したら入力欄へフォーカスする
        private void jrb_data_MouseUp(object sender, MouseEventArgs e)
        {
            // A left-button release with text selected copies the selection and clears it. The
            // caret then always moves to the end of the text before focus goes back to the input
            // box.
            if(sender.Equals(OutputView))
            {
                this.bContextMenu = false;
                // 左クリックで選択範囲をコピーする
                if(e.Button == MouseButtons.Left && OutputView.GetSelectionLength() != 0)
                {
                    OutputView.CopySelection();
                    OutputView.SetSelectionLength(0);
                }
                OutputView.SelectRange(OutputView.GetTextEnd(), 0);
                if(!userAction)
                {
                    FocusInput();
                }
            }
        }

        //ホイールを転がした時に表示スクロールさせる
        private void OnMouseWheel(object sender, MouseEventArgs e)
        {
            if(sender.Equals(InputBox))
            {
                // The test amounts to |Delta| ≤ 40: such small wheel steps scroll one unit in
                // their direction, and zero does nothing. Larger deltas scroll Delta/40 units
                // using integer division, so a delta of 120 scrolls 3 units up.
                if((0 <= e.Delta && e.Delta <= 40) || (e.Delta <= 0 && e.Delta >= - 40))
                {
                    if(e.Delta > 0)
                    {
            OutputView.ScrollTo(OutputView.GetScrollValue() - 1);
                    }
                    else if(e.Delta < 0)
                    {
            OutputView.ScrollTo(OutputView.GetScrollValue() + 1);
                    }
                }
                else
                {
          OutputView.ScrollTo(OutputView.GetScrollValue() - e.Delta / 40);
        }
            }
            else if(sender.Equals(UserList))
            {
                // Wheel movement over the user list only refreshes the hover timestamp while a
                // hover is being tracked.
                if(lastFocus != DateTime.MinValue)
                {
                    lastFocus = DateTime.Now;
                }
            }
        }

        /// <summary>
        /// Selects the channel's item in the tree window when that window exists.
        /// </summary>
        private void OnTreeNodeUpdate(object sender, EventArgs e)
        {
            if(ircOwner.IsChannel && ircOwner.IsAttached() && ircOwner.Irc.treeWindow != null)
            {
                ircOwner.Irc.treeWindow.SelectNode(ircOwner.Channel.TreeItem);
            }
        }

        /// <summary>
        /// Whenever this control is entered, focus is sent on to the input box.
        /// </summary>
        private void OnChanToFocus(object sender, EventArgs e)
        {
            FocusInput();
        }

        /// <summary>
        /// Also called directly by Ctrl+F4 with null arguments.
        /// </summary>
        private void OnChannelClosed(object sender, EventArgs e)
        {
            if(ircOwner.IsChannel && ircOwner.IsAttached())
            {
                ircOwner.Irc.SendCommand(ircOwner, "/close");
            }
        }

        /// <summary>
        /// コンテキストメニューを表示する直前にメニュー項目を作成する
        /// </summary>
        /// <param name="sender">表示されるコンテキストメニュー</param>
        /// <param name="e">事象の引数を表す<see cref="EventArgs"/></param>
        private void OnPopUpMenu(object sender, EventArgs e)
        {
            // The user-list menu, or the chat menu while bContextMenu is set, is filled from the
            // "NickList" section. Otherwise the chat menu uses "Channel". Only the first section
            // whose name matches, ignoring case, is used.
            if(bContextMenu || sender.Equals(cm_nicks))
            {
      if(ircOwner.IsChannel && ircOwner.IsAttached())
            {
          foreach(IrcControl.MenuSection section in ircOwner.Irc.MenuServers)
          {
            if (string.Compare(section.SectionName, "NickList", true) == 0)
            {
              section.FillMenu(ircOwner, sender.Equals(cm_nicks) ? cm_nicks : cm_chan);
              break;
            }
          }
        }
    }
            else if(sender.Equals(cm_chan))
            {
        if(ircOwner.IsChannel && ircOwner.IsAttached())
        {
          foreach(IrcControl.MenuSection section in ircOwner.Irc.MenuServers)
          {
            if(string.Compare(section.SectionName, "Channel", true) == 0)
            {
              section.FillMenu(ircOwner, cm_chan);
              break;
            }
          }
        }
      }
        }

        private void OnTextBoxFontChanged(object sender, EventArgs e)
        {
      if(sender.Equals(InputBox))
      {
        // Height is (font height + 1) × the configured number of input lines + 6. A font height of
        // 15 with 2 lines gives 38.
        int height = (InputBox.Font.Height + 1) * this.ircOwner.Irc.Config.GetInputLines() + 6;
        if(InputBox.Height != height)
        {
          InputBox.Height = height;
          return;
        }
      }
      else if(sender.Equals(UserList))
            {
        // Keeps the owner-drawn rows one pixel taller than the font.
        UserList.ItemHeight = UserList.Font.Height + 1;
            }
        }
        private void OnDragEnter(object sender, DragEventArgs e)
        {
            // Dropped files are accepted only while at least one user is selected in the list.
            if(e.Data != null && e.Data.GetDataPresent(DataFormats.FileDrop) && UserList.SelectedItems.Count > 0)
            {
                e.Effect = DragDropEffects.Copy;
            }
            else
            {
                e.Effect = DragDropEffects.None;
            }
        }

        private void UpdateTabImage(object sender, EventArgs e)
        {
            // Copies the tab's image index to the channel's tree item. The item turns red when
            // that index equals the focused image index; otherwise a set colour is reset to
            // Color.Empty.
            if(ircOwner.IsChannel && ircOwner.IsAttached() && Node != null && Node.GetHostPage() != null && ircOwner.Channel.TreeItem != null)
            {
                ircOwner.Channel.TreeItem.ImageIndex = ircOwner.Channel.TreeItem.SelectedImageIndex = Node.GetHostPage().ImageIndex;
                if(Node.GetHostPage().ImageIndex == Node.GetFocusedImageIndex())
                {
                    ircOwner.Channel.TreeItem.ForeColor = System.Drawing.Color.FromArgb(212, 0, 0);
                }
                else if(ircOwner.Channel.TreeItem.ForeColor != System.Drawing.Color.Empty)
                {
                    ircOwner.Channel.TreeItem.ForeColor = System.Drawing.Color.Empty;
                }
            }
        }

        // ユーザ欄からマウスが離れたら入力欄にフォーカスする
        private void OnLstUserMouseLeave(object sender, EventArgs e)
        {
            // Ends the hover by unhooking MouseMove, resetting the hover state and disposing the
            // tooltip. Focus goes back to the input box only when auto-focus is on and the list
            // holds focus.
            if(hovering)
            {
                hovering = false;
                UserList.MouseMove -= new MouseEventHandler(OnLstUserIdled);
                this.lastFocus = DateTime.MinValue;
                this.lastFocusMousePosition = System.Drawing.Point.Empty;
                this.nickHelp = null;
                if(this.nickHelpWindow != null)
                {
                    this.nickHelpWindow.Dispose();
                    this.nickHelpWindow = null;
                }
            }
            if(ircOwner.Irc.Config.NickListAutoFocus && UserList.Visible && UserList.Focused)
            {
                FocusInput();
            }
        }
        private void OnLstUserToFocus(object sender, EventArgs e)
        {
            // Takes focus into the list only when auto-focus is on, the list is visible and this
            // control already contains focus.
            if(ircOwner.Irc.Config.NickListAutoFocus && UserList.Visible && this.ContainsFocus)
            {
                UserList.Focus();
            }
        }
        private void OnLstUserIdle(object sender, EventArgs e)
        {
            // Starts a hover only once and only when balloons are enabled. lastFocus is set 501 ms
            // in the past rather than to the current time.
            if(!hovering && ircOwner.Irc.Config.NickListBalloon)
            {
                lastFocus = DateTime.Now.Subtract(TimeSpan.FromMilliseconds(501));
                lastFocusMousePosition = UserList.PointToClient(System.Windows.Forms.Control.MousePosition);
                nickHelp = null;
                hovering = true;
                UserList.MouseMove += new MouseEventHandler(OnLstUserIdled);
            }
        }
    }
}
