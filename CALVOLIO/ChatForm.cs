using System;
using System.Windows.Forms;

namespace CALVOLIO
{
	/// <summary>
	/// Query and DCC chat window: the layout of ChatControl (output pane above a multiline input
	/// box), with every handler working for a query (IsUser) or a DCC chat (IsGroup).
	/// </summary>
	internal partial class ChatForm : UserControl
	{
		private IrcControl.ClientContext context;

		internal ScrollableRichTextBox output;
		internal TextBox InputBox;
		private ContextMenu contextMenu;

		private System.ComponentModel.Container components = null;

		private bool skipFocus;

		public TabPageHost HostDock;
		/// <summary>
		/// Tab, Page and DockPane all return the same host under different names.
		/// </summary>
		public TabPageHost Tab { get { return HostDock; } }
		public TabPageHost Page { get { return HostDock; } }
		public TabPageHost DockPane { get { return HostDock; } }

		/// <summary>
		/// Queries take the "Query" font and colours and the query image; DCC chats take "Chat".
		/// </summary>
		public ChatForm( IrcControl.ClientContext ctx )
		{
			InitializeComponent();

			context = ctx;

			// The name is both the tab title and the configuration key prefix, as in "QueryFill"
			// or "ChatFill".
			string name = context.IsUser ? "Query" : "Chat";

			HostDock = new TabPageHost( new TabPageHost.ImageIndexSelector( IrcControl.ClientContext.GetNodeKey ), context.IsUser ? 2 : 5, 21, 22, name, name, this );
			HostDock.Tag = context;
			HostDock.CloseRequested += new EventHandler( OnClose );
			HostDock.ImageIndexChanged += new EventHandler( UpdateTreeNodeImage );
			HostDock.Deactivated += new EventHandler( OnSelectTreeNode );

			context.Irc.Config.ApplyFont( output, name );
			context.Irc.Config.ApplyColor( output, name + "Fill" );
			context.Irc.Config.ApplyFont( InputBox, "Input" );
			context.Irc.Config.ApplyColor( InputBox, "InputFill" );
			context.Irc.Config.ApplyColor( InputBox, "InputText" );
			// Called directly so the input height matches the "Input" font just applied.
			OnInputFontChanged( InputBox, null );
			output.SetMaxLength( context.Irc.Config.GetBufferedLines() );
		}

		/// <summary>
		/// The tab host is disposed and Tag cleared on every call, including finalizer calls where
		/// disposing is false.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if ( HostDock != null )
			{
				HostDock.Dispose();
				HostDock = null;
			}

			Tag = null;

			if( disposing )
			{
				if ( components != null )
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component designer code
		private void InitializeComponent()
		{
			this.output = new ScrollableRichTextBox();
			this.contextMenu = new ContextMenu();
			this.InputBox = new TextBox();
			this.SuspendLayout();
			// 
			// output
			// 
			this.output.ContextMenu = this.contextMenu;
			this.output.Dock = System.Windows.Forms.DockStyle.Fill;
			this.output.Font = new System.Drawing.Font("Courier New", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.output.Location = new System.Drawing.Point(0, 0);
			this.output.Name = "jrb_data";
			this.output.SetSelectionColor(System.Drawing.Color.Empty);
			this.output.Size = new System.Drawing.Size(256, 203);
			this.output.TabIndex = 1;
			this.output.TabStop = false;
			this.output.MouseUp += new System.Windows.Forms.MouseEventHandler(this.OnOutputMouseUp);
			this.output.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnOutputMouseDown);
			// 
			// contextMenu
			// 
			this.contextMenu.Popup += new System.EventHandler(OnContextMenuPopup);
			// 
			// InputBox
			// 
			this.InputBox.AcceptsTab = true;
			this.InputBox.BackColor = System.Drawing.Color.White;
			this.InputBox.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.InputBox.Font = new System.Drawing.Font("Courier New", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.InputBox.ForeColor = System.Drawing.Color.Black;
			this.InputBox.Location = new System.Drawing.Point(0, 203);
			this.InputBox.Multiline = true;
			this.InputBox.Name = "tx_input";
			this.InputBox.Size = new System.Drawing.Size(256, 21);
			this.InputBox.TabIndex = 0;
			this.InputBox.Text = "";
			this.InputBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnInputKeyDown);
			this.InputBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnInputKeyPress);
			this.InputBox.FontChanged += new System.EventHandler(this.OnInputFontChanged);
			this.InputBox.MouseWheel += new System.Windows.Forms.MouseEventHandler(this.OnInputMouseWheel);
			// 
			// ChatForm
			// 
			this.Controls.Add(this.output);
			this.Controls.Add(this.InputBox);
			this.Name = "IRCQuery";
			this.Size = new System.Drawing.Size(256, 224);
			this.Enter += new System.EventHandler(OnControlEnter);
			this.ResumeLayout(false);
		}
		#endregion

		public void FocusInput()
		{
			InputBox.Focus();
		}

		/// <summary>
		/// The input history of the query or of the chat.
		/// </summary>
		private IrcControl.InputHistory GetHistory()
		{
			return context.IsUser ? context.User.history : context.Group.Transcript;
		}

		/// <summary>
		/// The tree node of the query or of the chat; null while the tree is closed.
		/// </summary>
		private TreeNode GetTreeNode()
		{
			return context.IsUser ? context.User.treeNode : context.Group.TreeNode;
		}

		private void OnInputKeyPress( object sender, KeyPressEventArgs e )
		{
			// Enter sends the line only while the window is attached, but is always swallowed so
			// the multiline box never inserts a line break.
			if ( e.KeyChar == '\r' || e.KeyChar == '\n' )
			{
				if ( context.IsAttached() )
				{
					// A lone "/" or "/!" is not sent; it is replaced by text from the history.
					if ( InputBox.Text == "/" )
					{
						InputBox.Text = GetHistory().Next( "" );
						InputBox.Select( InputBox.TextLength, 0 );
					}
					else if ( InputBox.Text == "/!" )
					{
						InputBox.Text = GetHistory().Latest();
						InputBox.Select( InputBox.TextLength, 0 );
					}
					else
					{
						// Each line goes out alone, at most ten per Enter, as in ChannelView: the
						// CRLF-ended lines as text, and the tail parsed as a command only when it is
						// the first line and Shift alone is not held.
						int from = 0, index, sent = 0;
						// Lines sent with nothing in them are passed on but not counted. With
						// "a\r\n\r\nb", "a", "" and "b" all go out and sent ends at 2.
						while ( sent < 10 )
						{
							index = InputBox.Text.IndexOf( "\r\n", from );
							string line = InputBox.Text.Substring( from, ( index != -1 ? index : InputBox.TextLength ) - from );
							// The test is sent == 0, not the first line, so "\r\n/join #x" is
							// still parsed as a command after the empty first line.
							bool parse = index == -1 && sent == 0 && Control.ModifierKeys != Keys.Shift;
							if ( context.IsUser )
							{
								context.User.Print( parse, line, new object[0] );
							}
							else
							{
								context.Group.PrintLine( parse, line, new object[0] );
							}
							if ( line != "" ) sent++;
							if ( index == -1 ) break;
							// Steps over the two-character CRLF.
							from = index + 2;
						}
						// Anything after the tenth non-empty line is dropped here along with the
						// rest of the text.
						InputBox.Text = null;
					}
				}

				e.Handled = true;
				return;
			}

			// Ctrl+K inserts character code 3 at the caret, replacing any selection.
			if ( e.KeyChar == 11 )
			{
				InputBox.SelectedText = new string( (char) 3, 1 );
				e.Handled = true;
				return;
			}

			if ( e.KeyChar == '\t' )
			{
				if ( context.IsAttached() )
				{
					// The word is bounded by spaces on either side of the caret; the caret may be
					// anywhere inside it.
					int wordStart = InputBox.SelectionStart;
					while ( wordStart > 0 && InputBox.Text[ wordStart - 1 ] != ' ' ) {--wordStart;}

					int wordLength = 0;
					int pos = wordStart;
					int textLength = InputBox.TextLength;
					while ( pos < textLength && InputBox.Text[ pos ] != ' ' ) {++pos; ++wordLength;}

					// Only command names complete; the completion state is the window's own pair
					// (the last completion and the prefix the user typed).
					if ( wordLength > 0 && InputBox.Text[ wordStart ] == '/' )
					{
						// Alt alone cycles backwards.
						bool forward = Control.ModifierKeys != Keys.Alt;

						// The leading "/" is left out of the typed part.
						string typed = InputBox.Text.Substring( wordStart + 1, wordLength - 1 );
						string last = context.IsUser ? context.User.pendingText : context.Group.LogFileName;
						string prefix = context.IsUser ? context.User.lastAction : context.Group.LogPath;
						string completed = IrcControl.CommandTable.CycleCommandName( forward, last, prefix, typed );
						if ( completed != null )
						{
							InputBox.SelectionStart = wordStart + 1;
							InputBox.SelectionLength = wordLength - 1;
							InputBox.SelectedText = completed;
							// A word that differs from the last completion is a new prefix.
							// Otherwise the old prefix is kept, so repeated Tabs cycle through the
							// matches of what was first typed.
							if ( last != typed )
							{
								prefix = typed;
							}
							if ( context.IsUser )
							{
								context.User.pendingText = completed;
								context.User.lastAction = prefix;
							}
							else
							{
								context.Group.LogFileName = completed;
								context.Group.LogPath = prefix;
							}
						}
					}
				}

				// AcceptsTab lets Tab reach the box; swallowing it keeps a tab character out even
				// when nothing completes.
				e.Handled = true;
				return;
			}

			if ( e.KeyChar == 21 )
			{
				/** STRG + U */

				InputBox.Text = null;
				e.Handled = true;
				return;
			}

			if ( e.KeyChar == 127 )
			{
				/** STRG + BACKSPACE */

				int wordStart = InputBox.SelectionStart;
				// Spaces before the caret are skipped first, then the word: "foo bar  " with the
				// caret at the end deletes "bar  ".
				while ( wordStart > 0 && InputBox.Text[ wordStart - 1 ] == ' ' ) {--wordStart;}
				while ( wordStart > 0 && InputBox.Text[ wordStart - 1 ] != ' ' ) {--wordStart;}

				int length = InputBox.SelectionStart - wordStart;
				if ( length > 0 )
				{
					InputBox.SelectionStart = wordStart;
					InputBox.SelectionLength = length;
					InputBox.SelectedText = "";
				}

				e.Handled = true;
				return;
			}

			// Escape, Ctrl+F and Ctrl+G are swallowed here because KeyDown acts on them.
			if ( e.KeyChar == 27 || e.KeyChar == 6 || e.KeyChar == 7 )
			{
				e.Handled = true;
				return;
			}
		}

		private void OnInputKeyDown( object sender, KeyEventArgs e )
		{
			if ( HostDock.GetIsActive() || HostDock.GetIsPinned() )
			{
				HostDock.SetIsActive( false );
			}

			if ( e.KeyCode == Keys.Up )
			{
				// Without Ctrl, Up recalls history only with the caret at the end of the text;
				// elsewhere it moves the caret between lines.
				if ( e.Control || InputBox.SelectionStart == InputBox.TextLength )
				{
					if ( context.IsAttached() )
					{
						InputBox.Text = GetHistory().Next( InputBox.Text );
						InputBox.Select( InputBox.TextLength, 0 );
					}

					e.Handled = true;
					return;
				}
			}

			if ( e.KeyCode == Keys.Down )
			{
				if ( e.Control || InputBox.SelectionStart == InputBox.TextLength )
				{
					if ( context.IsAttached() )
					{
						InputBox.Text = GetHistory().Previous( InputBox.Text );
						InputBox.Select( InputBox.TextLength, 0 );
					}

					e.Handled = true;
					return;
				}
			}

			if ( e.KeyCode == Keys.PageUp )
			{
				// Shift or Ctrl scrolls one line; plain PageUp scrolls a page.
				if ( e.Shift || e.Control )
				{
					output.ScrollTo( output.GetScrollValue() - 1 );
				}
				else
				{
					output.PageUp();
				}

				e.Handled = true;
				return;
			}

			if ( e.KeyCode == Keys.PageDown )
			{
				if ( e.Shift || e.Control )
				{
					output.ScrollTo( output.GetScrollValue() + 1 );
				}
				else
				{
					output.PageDown();
				}

				e.Handled = true;
				return;
			}

			// Home and End scroll the output only while the input is empty; otherwise they move
			// the caret.
			if ( e.KeyCode == Keys.Home && InputBox.TextLength == 0 )
			{
				output.ScrollTo( output.GetScrollMinimum() );
				e.Handled = true;
				return;
			}

			if ( e.KeyCode == Keys.End && InputBox.TextLength == 0 )
			{
				output.ScrollTo( output.GetScrollMaximum() );
				e.Handled = true;
				return;
			}

			// Relies on F1 to F12 being consecutive key codes.
			if ( (Int32) e.KeyCode >= (Int32) Keys.F1 && (Int32) e.KeyCode <= (Int32) Keys.F12 )
			{
				if ( context.IsAttached() && context.Irc.Config.AliasGroup != null )
				{
					// Builds the binding key: for Ctrl+Shift+F5 it is "/scf5".
					System.Text.StringBuilder key = new System.Text.StringBuilder( "/" );
					// Alt does not enter the key, so Alt+F5 looks up "/f5".
					if ( e.Shift ) {key.Append( 's' );}
					if ( e.Control ) {key.Append( 'c' );}
					key.Append( 'f' );
					key.Append( ( ( (Int32) e.KeyCode ) - ( (Int32) Keys.F1 ) + 1 ).ToString() );

					string command = context.Irc.Config.GetAliasTarget( key.ToString() );

					if ( command != null )
					{
						context.Irc.SendMessage( null, context, command );
						e.Handled = true;
						return;
					}

					/** STRG + F4 */
					if ( e.KeyCode == Keys.F4 && e.Control && !e.Shift && !e.Alt )
					{
						e.Handled = true;
						OnClose( null, null );
						return;
					}
				}
			}
			else if ( e.KeyCode == Keys.Escape )
			{
				if ( context.IsAttached() )
				{
					if ( HostDock.NeedsDetach() )
					{
						context.Irc.SendCommand( context, "/free" );
					}
					else
					{
						context.Irc.SendCommand( context, "/dock" );
					}

					e.Handled = true;
					return;
				}
			}
			else if ( e.KeyCode == Keys.F && e.Control )
			{
				if ( context.IsAttached() )
				{
					IrcControl.DialogQueue.Enqueue( context, "Enter Text", "", "Cancel", "Up", "Down", null, "/find -r $!", "/find $!" );
					e.Handled = true;
					return;
				}
			}
			else if ( e.KeyCode == Keys.G && e.Control )
			{
				if ( context.IsAttached() )
				{
					context.Irc.SendCommand( context, "/find" );
					e.Handled = true;
					return;
				}
			}
		}

		private void OnOutputMouseUp( object sender, MouseEventArgs e )
		{
			if ( sender.Equals( output ) )
			{
				if ( e.Button == MouseButtons.Left )
				{
					// Releasing the left button after a selection copies it and clears it.
					if ( output.GetSelectionLength() != 0 )
					{
						output.CopySelection();
						output.SetSelectionLength( 0 );
					}
				}

				// The caret always returns to the end of the output.
				output.SelectRange( output.GetTextEnd(), 0 );

				// The press handler sets skipFocus when a double click has already moved focus to
				// the input.
				if ( !skipFocus )
				{
					FocusInput();
				}
			}
		}

		private void OnInputMouseWheel( object sender, MouseEventArgs e )
		{
			// Small wheel steps of up to 40 either way scroll a single line. Larger ones scroll
			// Delta/40 lines: Delta 120 scrolls up 3, Delta -120 scrolls down 3, Delta 0 does
			// nothing.
			if ( ( e.Delta >= 0 && e.Delta <= 40 ) || ( e.Delta <= 0 && e.Delta >= -40 ) )
			{
				if ( e.Delta > 0 )
				{
					output.ScrollTo( output.GetScrollValue() - 1 );
				}
				else if ( e.Delta < 0 )
				{
					output.ScrollTo( output.GetScrollValue() + 1 );
				}
			}
			else
			{
				output.ScrollTo( output.GetScrollValue() - e.Delta / 40);
			}
		}

		private void OnSelectTreeNode( object sender, EventArgs e )
		{
			if ( context.IsAttached() && context.Irc.treeWindow != null )
			{
				context.Irc.treeWindow.SelectNode( GetTreeNode() );
			}
		}

		private void OnControlEnter( object sender, EventArgs e )
		{
			FocusInput();
		}

		private void OnClose( object sender, EventArgs e )
		{
			if ( context.IsAttached() )
			{
				context.Irc.SendCommand( context, "/close" );
			}
		}

		private void OnContextMenuPopup( object sender, EventArgs e )
		{
			if ( sender.Equals( contextMenu ) )
			{
				if ( context.IsAttached() )
				{
					foreach ( IrcControl.MenuSection section in context.Irc.MenuServers )
					{
						// Only the first section whose name matches, in any case, fills the menu.
						if ( String.Compare( section.SectionName, context.IsUser ? "Query" : "Chat", true ) == 0 )
						{
							section.FillMenu( context, contextMenu );
							break;
						}
					}
				}
			}
		}

		private void OnInputFontChanged( object sender, EventArgs e )
		{
			if ( sender.Equals( InputBox ) )
			{
				// With a font 15 pixels high and 2 input lines: (15 + 1) * 2 + 6 = 38.
				int height = ( InputBox.Font.Height + 1 ) * context.Irc.Config.GetInputLines() + 6;

				if ( InputBox.Height != height )
				{
					InputBox.Height = height;
				}
			}
		}

		private void OnOutputMouseDown( object sender, MouseEventArgs e )
		{
			// Reset on every press so a stale value never skips the focus move on release.
			skipFocus = false;

			if ( e.Button == MouseButtons.XButton1 )
			{
				HostDock.SelectPrevious();
				return;
			}

			if ( e.Button == MouseButtons.XButton2 )
			{
				HostDock.SelectNext();
				return;
			}

			/** DoubleClick to open Address or Channel */

			if ( sender.Equals( output ) && e.Button == MouseButtons.Left && e.Clicks == 2 && output.GetSelectionLength() == 0 && context.IsAttached() )
			{
				IrcControl.IrcConnection session = context.GetSession();

				if ( output.GetTextEnd() > 0 )
				{
					string word = output.GetWordAtSelection();

					if ( word != null )
					{
						if ( word.IndexOf( "://" ) != -1 || String.Compare( word, 0, "www.", 0, 4, true ) == 0 )
						{
							skipFocus = true;
							FocusInput();
							context.Irc.SendCommand( context, "/launch -n " + word );
							return;
						}

						// The session may be null here, so channel words are only tested when one
						// exists.
						if ( word.Length > 1 && session != null )
						{
							if ( session.ChannelTypes.IndexOf( word[ 0 ] ) != -1 || ( session.NickPrefixes.IndexOf( word[ 0 ] ) != -1 && session.ChannelTypes.IndexOf( word[ 1 ] ) != -1 ) )
							{
								if ( session.ChannelTypes.IndexOf( word[ 0 ] ) == -1 )
								{
									word = word.Substring( 1 );
								}

								IrcControl.ChannelWindow channel = session.FindChannel( word );
								if ( channel != null )
								{
									channel.View.Node.FocusTab();
								}
								else if ( session.IsRegistered() )
								{
									context.Irc.SendCommand( context, "/join " + word );
								}

								return;
							}
						}
					}
				}

				/** DoubleClick on blank or invalid string */

				string action = context.Irc.Config.GetOptionValue( context.IsUser ? "Query" : "Chat" );
				if ( action != null )
				{
					skipFocus = true;
					FocusInput();
					IrcControl.CommandLine line = new IrcControl.CommandLine( "- " + ( context.IsUser ? context.User.nick : context.Group.Nick ), false, 0 );
					context.Irc.SendMessage( line, context, action );
					line.Clear();
				}
			}
		}

		private void UpdateTreeNodeImage( object sender, EventArgs e )
		{
			TreeNode node = context.IsAttached() ? GetTreeNode() : null;

			if ( node != null && HostDock != null && HostDock.GetHostPage() != null )
			{
				node.ImageIndex = node.SelectedImageIndex = HostDock.GetHostPage().ImageIndex;

				// The focused image turns the node red. The reset assigns only when a colour is
				// set.
				if ( HostDock.GetHostPage().ImageIndex == HostDock.GetFocusedImageIndex() )
				{
					node.ForeColor = System.Drawing.Color.FromArgb( 212, 0, 0 );
				}
				else if ( node.ForeColor != System.Drawing.Color.Empty )
				{
					node.ForeColor = System.Drawing.Color.Empty;
				}
			}
		}
	}
}
