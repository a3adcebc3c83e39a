/*
 * A user control that pairs a scrolling output box with a docked multiline input box for one chat
 * session context. The input box's KeyDown and KeyPress handlers turn keys into history recall,
 * command-name completion, scrolling, function-key aliases and commands sent through context.Irc.
 * Mouse handlers on the output copy selections, act on double-clicked addresses or channels, and
 * then return focus to the input. The tab host in tree routes close requests to OnQuit and mirrors
 * its image onto the session's tree node. skipFocus carries a decision from MouseDown to the
 * following MouseUp.
 */
using System;

using System.Windows.Forms;

namespace CALVOLIO
{
	internal class ChatControl : UserControl
	{
		/// <summary>
		/// Read by nearly every handler; most actions run only while IsSession and IsAttached()
		/// both hold.
		/// </summary>
		private IrcControl.ClientContext context;

		internal ScrollableRichTextBox output;
		internal TextBox inputBox;
		private ContextMenu contextMenu;

		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Reset on every output MouseDown and set when that handler has already focused the input,
		/// so OnOutputMouseUp does not focus it again.
		/// </summary>
		private bool skipFocus;

		/// <summary>
		/// The status window of one session: its tab page carries the context in Tag, which the
		/// sorted docks read through GetNodeKey. Closing the tab quits the session.
		/// </summary>
		public ChatControl( IrcControl.ClientContext ctx )
		{
			InitializeComponent();
			// context is assigned before the Config calls, and the font change handler reads
			// context.Irc.
			context = ctx;
			tree = new TabPageHost( new TabPageHost.ImageIndexSelector( IrcControl.ClientContext.GetNodeKey ), 0, 21, 22, "Status", "Status", this );
			tree.Tag = ctx;
			tree.CloseRequested += new EventHandler( OnQuit );
			tree.ImageIndexChanged += new EventHandler( UpdateTreeNodeImage );
			tree.Deactivated += new EventHandler( OnSelectTreeNode );
			ctx.Irc.Config.ApplyFont( output, "Status" );
			ctx.Irc.Config.ApplyColor( output, "StatusFill" );
			ctx.Irc.Config.ApplyFont( inputBox, "Input" );
			ctx.Irc.Config.ApplyColor( inputBox, "InputFill" );
			ctx.Irc.Config.ApplyColor( inputBox, "InputText" );
		}

		/// <summary>
		/// tree is disposed whatever the disposing flag is, and nulling it makes the null check in
		/// UpdateTreeNodeImage skip later image updates.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if ( tree != null )
			{
				tree.Dispose();
				tree = null;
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

		#region Vom Komponenten-Designer generierter Code
		/// <summary>
		/// Erforderliche Methode für die Designerunterstützung.
		/// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
		/// </summary>
		private void InitializeComponent()
		{
			this.output = new ScrollableRichTextBox();
			this.contextMenu = new ContextMenu();
			this.inputBox = new TextBox();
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
			// inputBox
			// 
			this.inputBox.AcceptsTab = true;
			this.inputBox.BackColor = System.Drawing.Color.White;
			this.inputBox.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.inputBox.Font = new System.Drawing.Font("Courier New", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.inputBox.ForeColor = System.Drawing.Color.Black;
			this.inputBox.Location = new System.Drawing.Point(0, 203);
			this.inputBox.Multiline = true;
			this.inputBox.Name = "tx_input";
			this.inputBox.Size = new System.Drawing.Size(256, 21);
			this.inputBox.TabIndex = 0;
			this.inputBox.Text = "";
			this.inputBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnInputKeyDown);
			this.inputBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnInputKeyPress);
			this.inputBox.FontChanged += new System.EventHandler(this.OnInputFontChanged);
			this.inputBox.MouseWheel += new System.Windows.Forms.MouseEventHandler(this.OnInputMouseWheel);
			// 
			// ChatControl
			// 
			this.Controls.Add(this.output);
			this.Controls.Add(this.inputBox);
			this.Name = "IRCServ";
			this.Size = new System.Drawing.Size(256, 224);
			this.Enter += new System.EventHandler(OnControlEnter);
			this.ResumeLayout(false);
		}
		#endregion

		public void FocusInput()
		{
			inputBox.Focus();
		}

		/// <summary>
		/// Each handled character sets Handled so the TextBox does not insert it; any other
		/// character falls through to normal typing.
		/// </summary>
		private void OnInputKeyPress( object sender, KeyPressEventArgs e )
		{
			if ( e.KeyChar == '\r' || e.KeyChar == '\n' )
			{
				/** ENTER */

				if ( context.IsSession && context.IsAttached() )
				{
					if ( inputBox.Text == "/" )
					{
						inputBox.Text = context.GetSession().Transcript.Next( "" );
						inputBox.Select( inputBox.TextLength, 0 );
					}
					else if ( inputBox.Text == "/!" )
					{
						inputBox.Text = context.GetSession().Transcript.Latest();
						inputBox.Select( inputBox.TextLength, 0 );
					}
					else
					{
						// The flag is true unless Shift is the only modifier held, so Shift+Enter
						// passes false and Ctrl+Shift+Enter passes true.
						context.GetSession().HandleInput( Control.ModifierKeys != Keys.Shift, inputBox.Text, new object[0] );
        				inputBox.Text = null;
					}
				}

				// Enter is swallowed even when no session is attached, so the multiline box never
				// gets a line break from it.
				e.Handled = true;
                return;
            }

			// Character 11 (Ctrl+K) replaces the current selection with one character of code 3.
			if ( e.KeyChar == 11 )
			{
				/** STRG + K*/

				inputBox.SelectedText = new string( (char) 3, 1 );
 				e.Handled = true;
                return;
			}

			if ( e.KeyChar == '\t' )
			{
				/** TAB */

				if ( context.IsSession && context.IsAttached() )
				{
					/** Cursor von hinten nach vorn bis zum Space gehen */
					int wordStart = inputBox.SelectionStart;
					// The word is found around the caret: back to the character after a space,
					// then forward to the next space or the end. For "/jo in" with the caret at 3,
					// wordStart is 0 and wordLength is 3.
					while ( wordStart > 0 && inputBox.Text[ wordStart - 1 ] != ' ' ) {--wordStart;}

					/** Laenge des Wortes von vorn bis Space oder Zeilenende zaehlen */
					int wordLength = 0;
					int pos = wordStart;
					int textLength = inputBox.TextLength;
					while ( pos < textLength && inputBox.Text[ pos ] != ' ' ) {++pos; ++wordLength;}

					// A nonzero length also guarantees that Text[wordStart] is in range.
					if ( wordLength > 0 )
					{
						// Cycling goes backward only when Alt is the only modifier held.
						bool forward = Control.ModifierKeys != Keys.Alt;

						/** Auto IRC-Kommando vervollstaendigen */
						if ( inputBox.Text[ wordStart ] == '/' )
						{
							// The slash is left out, so "/jo" gives "jo", and only the characters
							// after the slash are replaced.
							string typed = inputBox.Text.Substring( wordStart + 1, wordLength - 1 );
							string completed = IrcControl.CommandTable.CycleCommandName( forward, context.GetSession().PendingSource, context.GetSession().PendingTarget, typed );
							if ( completed != null )
							{
								inputBox.SelectionStart = wordStart + 1;
								inputBox.SelectionLength = wordLength - 1;
								inputBox.SelectedText = completed;
								// PendingTarget keeps the prefix the user typed; it is only replaced when
								// the last completion differs from the current word, so repeated
								// Tab presses keep cycling from the same prefix.
								if ( context.GetSession().PendingSource != typed )
								{
									context.GetSession().PendingTarget = typed;
								}
								context.GetSession().PendingSource = completed;
							}
						}
					}
				}

				e.Handled = true;
                return;
			}

			if ( e.KeyChar == 21 )
			{
				/** STRG + U */

				inputBox.Text = null;
				e.Handled = true;
                return;
			}

			// Character 127 deletes back from the caret: first any spaces, then the word before
			// them. For "say hello  " with the caret at 11, wordStart ends at 4 and seven
			// characters are removed.
			if ( e.KeyChar == 127 )
			{
				/** STRG + BACKSPACE */

				/** Hinteres Space suchen */
				int wordStart = inputBox.SelectionStart;
				while ( wordStart > 0 && inputBox.Text[ wordStart - 1 ] == ' ' ) {--wordStart;}
				while ( wordStart > 0 && inputBox.Text[ wordStart - 1 ] != ' ' ) {--wordStart;}

				/** Word bis zum Cursor abschneiden */
				int length = inputBox.SelectionStart - wordStart;
				if ( length > 0 )
				{
					inputBox.SelectionStart = wordStart;
					inputBox.SelectionLength = length;
					inputBox.SelectedText = "";
				}

				e.Handled = true;
                return;
			}

			// For Escape, Ctrl+F and Ctrl+G the character is only suppressed here; OnInputKeyDown
			// performs their actions.
			if ( e.KeyChar == 27 )
			{
				/** ESCAPE */

				e.Handled = true;
				return;
			}

			if ( e.KeyChar == 6 )
			{
				/** STRG + F */

				e.Handled = true;
                return;
			}

			if ( e.KeyChar == 7 )
			{
				/** STRG + G */

				e.Handled = true;
                return;
			}
		}

		/// <summary>
		/// KeyDown arrives before KeyPress. Any key first clears the tab's active state when it is
		/// active or pinned.
		/// </summary>
		private void OnInputKeyDown( object sender, KeyEventArgs e )
		{
			if ( tree.GetIsActive() || tree.GetIsPinned() )
			{
				tree.SetIsActive( false );
			}

			/** UP */

			if ( e.KeyCode == Keys.Up )
			{
				// History is used only with Ctrl or with the caret at the end; otherwise the arrow
				// moves the caret inside the multiline text. The key is handled even when no
				// session is attached.
				if ( e.Control || inputBox.SelectionStart == inputBox.TextLength )
				{
					if ( context.IsSession && context.IsAttached() )
					{
						/** Last command from history */
						inputBox.Text = context.GetSession().Transcript.Next( inputBox.Text );
						inputBox.Select( inputBox.TextLength, 0 );
					}

					e.Handled = true;
					return;
				}
			}

			/** DOWN */

			if ( e.KeyCode == Keys.Down )
			{
				if ( e.Control || inputBox.SelectionStart == inputBox.TextLength )
				{
					if ( context.IsSession && context.IsAttached() )
					{
						/** Next command from history */
						inputBox.Text = context.GetSession().Transcript.Previous( inputBox.Text );
						inputBox.Select( inputBox.TextLength, 0 );
					}

					e.Handled = true;
					return;
				}
			}

			/** PAGE UP */

			if ( e.KeyCode == Keys.PageUp )
			{
				// Shift or Ctrl scrolls one unit; otherwise a full page.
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

			/** PAGE DOWN */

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

			/** POS 1 */

			if ( e.KeyCode == Keys.Home && inputBox.TextLength == 0 )
			{
				output.ScrollTo( output.GetScrollMinimum() );
				e.Handled = true;
				return;
			}

			/** END */

			if ( e.KeyCode == Keys.End && inputBox.TextLength == 0 )
			{
				output.ScrollTo( output.GetScrollMaximum() );
				e.Handled = true;
				return;
			}

			/*** F1 - F12 **/

			if ( (Int32) e.KeyCode >= (Int32) Keys.F1 && (Int32) e.KeyCode <= (Int32) Keys.F12 )
			{
				if ( context.IsSession && context.IsAttached() && context.Irc.Config.AliasGroup != null )
				{
					System.Text.StringBuilder key = new System.Text.StringBuilder( "/" );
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
						OnQuit( null, null );
						return;
					}
				}
			}

			/** ESCAPE */

			else if ( e.KeyCode == Keys.Escape )
			{
				if ( context.IsSession && context.IsAttached() )
				{
					if ( tree.NeedsDetach() )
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

			/** STRG + F */

			else if ( e.KeyCode == Keys.F && e.Control )
			{
				// Unlike the other keys, Ctrl+F and Ctrl+G require only IsAttached(), not
				// IsSession.
				if ( context.IsAttached() )
				{
					IrcControl.DialogQueue.Enqueue( context, "Enter Text", "", "Cancel", "Up", "Down", null, "/find -r $!", "/find $!" );
					e.Handled = true;
					return;
				}
			}

			/** STRG + G */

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

		/// <summary>
		/// A left-button selection is copied and then collapsed. For any button the output caret
		/// moves to the end of the text, and focus returns to the input unless MouseDown has set
		/// skipFocus.
		/// </summary>
		private void OnOutputMouseUp( object sender, MouseEventArgs e )
		{
			if ( sender.Equals( output ) )
			{
				if ( e.Button == MouseButtons.Left )
				{
					if ( output.GetSelectionLength() != 0 )
					{
						output.CopySelection();
						output.SetSelectionLength( 0 );
					}
				}
				
				output.SelectRange( output.GetTextEnd(), 0 );

				if ( !skipFocus )
				{
					FocusInput();
				}
			}
		}

		private void OnInputMouseWheel( object sender, MouseEventArgs e )
		{
			// Deltas from -40 to 40 scroll one unit by their sign, and zero does nothing. Larger
			// deltas scroll Delta/40 units with truncation: 120 moves the value up by 3, -240
			// moves it down by 6, and 100 moves it up by 2.
			if ( ( e.Delta >= 0 && e.Delta <= 40 ) || ( e.Delta <= 0 && e.Delta >= -40 ) )
			{
				/** mice & gamepad wheels */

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

		/// <summary>
		/// Runs when the tab is deactivated and selects the session's node in the tree window if
		/// that window exists.
		/// </summary>
		private void OnSelectTreeNode( object sender, EventArgs e )
		{
			if ( context.IsSession && context.IsAttached() && context.Irc.treeWindow != null )
			{
				context.Irc.treeWindow.SelectNode( context.GetSession().TreeNode );
			}
		}

		private void OnControlEnter( object sender, EventArgs e )
		{
			FocusInput();
		}

		/// <summary>
		/// Reached from the tab's close request and from Ctrl+F4. It sends "/quit" only for an
		/// attached session.
		/// </summary>
		private void OnQuit( object sender, EventArgs e )
		{
			/** quit client */

			if ( context.IsSession && context.IsAttached() )
			{
				context.Irc.SendCommand( context, "/quit" );
			}
		}

		private void OnContextMenuPopup( object sender, EventArgs e )
		{
			if ( sender.Equals( contextMenu ) )
			{
				if ( context.IsSession && context.IsAttached() )
				{
					// Only the first section whose name equals "Status", ignoring case, fills the
					// menu.
					foreach ( IrcControl.MenuSection section in context.Irc.MenuServers )
					{
						if ( String.Compare( section.SectionName, "Status", true ) == 0 )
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
			if ( sender.Equals( inputBox ) )
			{
				// Each input line takes font height plus 1, plus 6 overall. A font height of 14
				// with one line gives 21, the designer's height; three lines give 51.
				int height = ( inputBox.Font.Height + 1 ) * context.Irc.Config.GetInputLines() + 6;

				if ( inputBox.Height != height )
				{
					inputBox.Height = height;
				}
			}
		}

		private void OnOutputMouseDown( object sender, MouseEventArgs e )
		{
			skipFocus = false;

			/** Condition Side Buttons */

			if ( e.Button == MouseButtons.XButton1 )
			{
				tree.SelectPrevious();
				return;
			}

			if ( e.Button == MouseButtons.XButton2 )
			{
				tree.SelectNext();
				return;
			}

			/** DoubleClick to open Address or Channel */

			if ( sender.Equals( output ) && e.Button == MouseButtons.Left && e.Clicks == 2 && output.GetSelectionLength() == 0 && context.IsSession && context.IsAttached() )
			{
				if ( output.GetTextEnd() > 0 )
				{
					/** DoubleClick on Text */

					string word = output.GetWordAtSelection();
					
					if ( word != null )
					{
						if ( word.IndexOf( "://" ) != -1 || String.Compare( word, 0, "www.", 0, 4, true ) == 0 )
						{
							/** Address */
							skipFocus = true;
							FocusInput();
							context.Irc.SendCommand( context, "/launch -n " + word );
							return;
						}

						// At least two characters are needed because word[1] is read. If
						// ChannelTypes held '#' and NickPrefixes held '@', "@#room" would become
						// "#room".
						if ( word.Length > 1 )
						{
							// A channel word starts with a channel prefix, or with a character
							// from NickPrefixes followed by one; that leading character is then stripped.
							if ( context.GetSession().ChannelTypes.IndexOf( word[ 0 ] ) != -1 || ( context.GetSession().NickPrefixes.IndexOf( word[ 0 ] ) != -1 && context.GetSession().ChannelTypes.IndexOf( word[ 1 ] ) != -1 ) )
							{
								/** Channel */

								if ( context.GetSession().ChannelTypes.IndexOf( word[ 0 ] ) == -1 )
								{
									word = word.Substring( 1 );
								}

								// An open channel window is brought up; otherwise the channel is
								// joined only when the session is registered.
								IrcControl.ChannelWindow channel = context.GetSession().FindChannel( word );
								if ( channel != null )
								{
									channel.View.Node.FocusHostForm();
								}
								else if ( context.GetSession().IsRegistered() )
								{
									context.Irc.SendCommand( context, "/join " + word );
								}
	
								return;
							}
						}
					}
				}

				/** DoubleClick on blank or invalid string */

				string action = context.Irc.Config.GetOptionValue( "Status" );
				if ( action != null )
				{
					skipFocus = true;
					FocusInput();
					IrcControl.CommandLine line = new IrcControl.CommandLine( "- " + context.GetSession().StatusServer + ' ' + context.GetSession().StatusNick, false, 0 );
					context.Irc.SendMessage( line, context, action );
					line.Clear();
				}
			}
		}

		/// <summary>
		/// The session's tree node takes the tab's image for both normal and selected states. It is
		/// drawn in red while that image is the focused one; otherwise its color is reset to Empty,
		/// but only if it is not already Empty.
		/// </summary>
		private void UpdateTreeNodeImage( object sender, EventArgs e )
		{
			if ( context.IsSession && context.IsAttached() && tree != null && tree.GetHostPage() != null && context.GetSession().TreeNode != null )
			{
				context.GetSession().TreeNode.ImageIndex = context.GetSession().TreeNode.SelectedImageIndex = tree.GetHostPage().ImageIndex;

				if ( tree.GetHostPage().ImageIndex == tree.GetFocusedImageIndex() )
				{
					context.GetSession().TreeNode.ForeColor = System.Drawing.Color.FromArgb( 212, 0, 0 );
				}
				else
				{
					if ( context.GetSession().TreeNode.ForeColor != System.Drawing.Color.Empty )
					{
						context.GetSession().TreeNode.ForeColor = System.Drawing.Color.Empty;
					}
				}
			}
		}

		/// <summary>
		/// Created in the constructor and nulled in Dispose; handlers that run after disposal must
		/// check it for null.
		/// </summary>
		public TabPageHost tree;
	}
}
