#pragma warning disable 108 // new keyword hiding
#pragma warning disable 114 // new keyword hiding
namespace CALVOLIO
{
	internal partial class OptionsForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Single click handler for every button, radio and colour combo on the form. The sender
		/// picks the branch, and a sender matching none does nothing.
		/// </summary>
		private void HandleButtonClick(System.Object sender, System.EventArgs e)
		{
			if( sender.Equals( savePositionButton ) )
			{
				// FindForm returns null while the client has no form, and then nothing is saved.
				System.Windows.Forms.Form form = owner.Client.FindForm();
	
				if( form != null )
				{
					// Stored as "X,Y", e.g. a form at 120, 80 gives "120,80"; null clears the
					// saved position.
					owner.Client.Config.SetPosition( ( form.Location.X.ToString() + ',' ) + form.Location.Y.ToString() );
				}
			}
			else if( sender.Equals( resetPositionButton ) )
			{
				owner.Client.Config.SetPosition( null );
			}
			else if( sender.Equals( saveSizeButton ) )
			{
				System.Windows.Forms.Form form = owner.Client.FindForm();
	
				if( form != null )
				{
					// Stored as "Width,Height", e.g. a form 800 wide and 600 high gives "800,600".
					owner.Client.Config.SetSize( ( form.Size.Width.ToString() + ',' ) + form.Size.Height.ToString() );
				}
			}
			else if( sender.Equals( resetSizeButton ) )
			{
				owner.Client.Config.SetSize( null );
			}
			else if( sender.Equals( logFolderButton ) )
			{
				// Each dialog is disposed once its result has been used.
				System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
				dialog.Description = "Select Log Directory";
				// The dialog opens at the current folder; cancelling keeps the button text.
				dialog.SelectedPath = logFolderButton.Text;
	
				if( dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK )
				{
					logFolderButton.Text = dialog.SelectedPath;
				}

				dialog.Dispose();
			}
			else if( sender.Equals( titleThemeRadio ) || sender.Equals( treeThemeRadio ) || sender.Equals( notifyThemeRadio ) || sender.Equals( ignoreThemeRadio ) || sender.Equals( filesThemeRadio ) || sender.Equals( inputThemeRadio ) || sender.Equals( statusThemeRadio ) || sender.Equals( channelThemeRadio ) || sender.Equals( nickListThemeRadio ) || sender.Equals( queryThemeRadio ) || sender.Equals( this.channelListThemeRadio ) || sender.Equals( linkListThemeRadio ) || sender.Equals( chatThemeRadio ) || sender.Equals( userWindowThemeRadio ) || sender.Equals( transfersThemeRadio ) || sender.Equals( rawThemeRadio ) || sender.Equals( eventsThemeRadio ) || sender.Equals( urlThemeRadio ) )
			{
				// Remembers which theme the swatches edit; the swatches are loaded from the
				// radio's own back and fore colours.
				selectedThemeButton = (System.Windows.Forms.RadioButton)sender;

				fillColorCombo.BackColor = selectedThemeButton.BackColor;
				textColorCombo.BackColor = selectedThemeButton.ForeColor;
				
				string tag = (string)selectedThemeButton.Tag;

				// A tag starting with "!" marks a theme that has only a fill colour, so the text
				// colour controls are hidden while it is selected. A null tag shows both.
				if( tag != null && tag.StartsWith( "!" ) )
				{
					textColorLabel.Visible = false;
					textColorCombo.Visible = false;
				}
				else
				{
					textColorLabel.Visible = true;
					textColorCombo.Visible = true;
				}
			}
			else if( sender.Equals( fillColorCombo ) || sender.Equals( textColorCombo ) )
			{
				System.Windows.Forms.ComboBox combo = (System.Windows.Forms.ComboBox)sender;
				// The combo serves only as a colour swatch. Its list is closed at once and the
				// colour comes from a ColorDialog; its BackColor is the value carried.
				combo.DroppedDown = false;

				System.Windows.Forms.ColorDialog colorDialog = new System.Windows.Forms.ColorDialog();
				colorDialog.FullOpen = true;
				colorDialog.Color = combo.BackColor;
	
				// Cancelling or picking the same colour leaves both the swatch and the theme radio
				// unchanged.
				if( colorDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK &&
					colorDialog.Color != combo.BackColor )
				{
					combo.BackColor = colorDialog.Color;
	
					// Without a selected theme radio the swatch changes but no theme takes the
					// colour, so nothing of it is saved.
					if( selectedThemeButton != null )
					{
						if( sender.Equals( fillColorCombo ) )
						{
							selectedThemeButton.BackColor = colorDialog.Color;
						}
						else if( sender.Equals( textColorCombo ) )
						{
							selectedThemeButton.ForeColor = colorDialog.Color;
						}
					}
				}

				colorDialog.Dispose();
			}
			else if( sender.Equals( resetThemeButton ) )
			{
				// Nothing happens until a theme radio has been picked, and a radio without a tag
				// can't be reset.
				if( selectedThemeButton != null && selectedThemeButton.Tag != null )
				{
					string tag = (string)selectedThemeButton.Tag;

					if( tag.StartsWith( "!" ) )
					{
						// The "!" is stripped before the key is built, e.g. tag "!Status" asks for
						// the default of "StatusFill"; only the fill is reset.
						selectedThemeButton.BackColor = fillColorCombo.BackColor = owner.Client.Config.GetDefaultColor( tag.Substring( 1 ) + "Fill" );
					}
					else
					{
						// A plain tag resets both colours, e.g. "Tree" gives "TreeFill" and
						// "TreeText".
						selectedThemeButton.BackColor = fillColorCombo.BackColor = owner.Client.Config.GetDefaultColor( tag + "Fill" );
						selectedThemeButton.ForeColor = textColorCombo.BackColor = owner.Client.Config.GetDefaultColor( tag + "Text" );
					}
				}
			}
			else if( sender.Equals( statusColorButton ) || sender.Equals( serverColorButton ) || sender.Equals( noticeColorButton ) || sender.Equals( inviteColorButton ) || sender.Equals( this.ctcpColorButton ) || sender.Equals( dccColorButton ) || sender.Equals( dnsColorButton ) || sender.Equals( identColorButton ) || sender.Equals( errorColorButton ) || sender.Equals( importantColorButton ) || sender.Equals( infoColorButton ) || sender.Equals( quitColorButton ) || sender.Equals( topicColorButton ) || sender.Equals( this.joinColorButton ) || sender.Equals( partColorButton ) || sender.Equals( kickColorButton ) || sender.Equals( modeColorButton ) || sender.Equals( nickChangeColorButton ) || sender.Equals( actionColorButton ) || sender.Equals( ownColorButton ) || sender.Equals( userColorButton ) || sender.Equals( nickPrefixColorButton ) || sender.Equals( nickOwnColorButton ) || sender.Equals( nickNotifyColorButton ) || sender.Equals( nickIgnoreColorButton ) || sender.Equals( highlightColorButton ) || sender.Equals( nickHighlightColorButton ) || sender.Equals( transparentColorButton ) )
			{
				// Message colour buttons keep their colour in ForeColor; the reset buttons set it
				// there and saving reads it from there.
				System.Windows.Forms.Button button = (System.Windows.Forms.Button)sender;

				System.Windows.Forms.ColorDialog colorDialog = new System.Windows.Forms.ColorDialog();
				colorDialog.FullOpen = true;
				colorDialog.Color = button.ForeColor;
	
				if( colorDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK &&
					colorDialog.Color != button.ForeColor )
				{
					button.ForeColor = colorDialog.Color;
				}

				colorDialog.Dispose();
			}
			else if( sender.Equals( resetMessageColorsButton ) )
			{
				// Resets only the buttons. The defaults reach Config only when Save or OK is
				// pressed, as with the other reset buttons.
				statusColorButton.ForeColor = owner.Client.Config.GetDefaultColor( "MessageStatus" );
				serverColorButton.ForeColor = owner.Client.Config.GetDefaultColor( "MessageServer" );
				noticeColorButton.ForeColor = owner.Client.Config.GetDefaultColor( "MessageNotice" );
				inviteColorButton.ForeColor = owner.Client.Config.GetDefaultColor( "MessageInvite" );
				this.ctcpColorButton.ForeColor = owner.Client.Config.GetDefaultColor( "MessageCTCP" );
				dccColorButton.ForeColor = owner.Client.Config.GetDefaultColor( "MessageDCC" );
				dnsColorButton.ForeColor = owner.Client.Config.GetDefaultColor( "MessageDNS" );
				identColorButton.ForeColor = owner.Client.Config.GetDefaultColor( "MessageIdent" );
				errorColorButton.ForeColor = owner.Client.Config.GetDefaultColor( "MessageError" );
				importantColorButton.ForeColor = owner.Client.Config.GetDefaultColor( "MessageImportant" );
				infoColorButton.ForeColor = owner.Client.Config.GetDefaultColor( "MessageInfo" );
				quitColorButton.ForeColor = owner.Client.Config.GetDefaultColor( "MessageQuit" );
				topicColorButton.ForeColor = owner.Client.Config.GetDefaultColor( "MessageTopic" );
				this.joinColorButton.ForeColor = owner.Client.Config.GetDefaultColor( "MessageJoin" );
				partColorButton.ForeColor = owner.Client.Config.GetDefaultColor( "MessagePart" );
				kickColorButton.ForeColor = owner.Client.Config.GetDefaultColor( "MessageKick" );
				modeColorButton.ForeColor = owner.Client.Config.GetDefaultColor( "MessageMode" );
				nickChangeColorButton.ForeColor = owner.Client.Config.GetDefaultColor( "MessageNickChange" );
				actionColorButton.ForeColor = owner.Client.Config.GetDefaultColor( "MessageAction" );
				ownColorButton.ForeColor = owner.Client.Config.GetDefaultColor( "MessageOwn" );
				userColorButton.ForeColor = owner.Client.Config.GetDefaultColor( "MessageUser" );
			}
			else if( sender.Equals( resetNickColorsButton ) )
			{
				nickPrefixColorButton.ForeColor = owner.Client.Config.GetDefaultColor( "NickListPrefix" );
				nickOwnColorButton.ForeColor = owner.Client.Config.GetDefaultColor( "NickListOwn" );
				nickNotifyColorButton.ForeColor = owner.Client.Config.GetDefaultColor( "NickListNotify" );
				nickIgnoreColorButton.ForeColor = owner.Client.Config.GetDefaultColor( "NickListIgnore" );
			}
			else if( sender.Equals( resetHighlightColorsButton ) )
			{
				highlightColorButton.ForeColor = owner.Client.Config.GetDefaultColor( "Highlight" );
				nickHighlightColorButton.ForeColor = owner.Client.Config.GetDefaultColor( "NickHighlight" );
				transparentColorButton.ForeColor = owner.Client.Config.GetDefaultColor( "Transparent" );
			}
			else if( sender.Equals( ApplyButton ) || sender.Equals( titleFontButton ) || sender.Equals( treeFontButton ) || sender.Equals( notifyFontButton ) || sender.Equals( ignoreFontButton ) || sender.Equals( browserFontButton ) || sender.Equals( filesFontButton ) || sender.Equals( inputFontButton ) || sender.Equals( statusFontButton ) || sender.Equals( channelFontButton ) || sender.Equals( nickListFontButton ) || sender.Equals( queryFontButton ) || sender.Equals( channelListFontButton ) || sender.Equals( linkListFontButton ) || sender.Equals( chatFontButton ) || sender.Equals( userWindowFontButton ) || sender.Equals( transfersFontButton ) || sender.Equals( rawFontButton ) || sender.Equals( eventsFontButton ) || sender.Equals( urlFontButton ) )
			{
				// The chosen font is held in the button's Font until saving.
				System.Windows.Forms.Button button = (System.Windows.Forms.Button)sender;

				System.Windows.Forms.FontDialog fontDialog = new System.Windows.Forms.FontDialog();
				fontDialog.AllowVerticalFonts = false;
				fontDialog.ShowEffects = false;
				fontDialog.Font = button.Font;

				if( fontDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK &&
					fontDialog.Font != button.Font )
				{
					button.Font = fontDialog.Font;
				}

				fontDialog.Dispose();
			}
			else if( sender.Equals( resetFontsButton ) )
			{
				// ApplyButton carries the "Tab" font and is handled like the other font buttons.
				ApplyButton.Font = owner.Client.Config.GetDefaultFont( "Tab" );
				titleFontButton.Font = owner.Client.Config.GetDefaultFont( "Title" );
				treeFontButton.Font = owner.Client.Config.GetDefaultFont( "Tree" );
				notifyFontButton.Font = owner.Client.Config.GetDefaultFont( "Notify" );
				ignoreFontButton.Font = owner.Client.Config.GetDefaultFont( "Ignore" );
				browserFontButton.Font = owner.Client.Config.GetDefaultFont( "Browser" );
				filesFontButton.Font = owner.Client.Config.GetDefaultFont( "Files" );
				inputFontButton.Font = owner.Client.Config.GetDefaultFont( "Input" );
				statusFontButton.Font = owner.Client.Config.GetDefaultFont( "Status" );
				channelFontButton.Font = owner.Client.Config.GetDefaultFont( "Channel" );
				nickListFontButton.Font = owner.Client.Config.GetDefaultFont( "NickList" );
				queryFontButton.Font = owner.Client.Config.GetDefaultFont( "Query" );
				channelListFontButton.Font = owner.Client.Config.GetDefaultFont( "ChannelList" );
				linkListFontButton.Font = owner.Client.Config.GetDefaultFont( "LinkList" );
				chatFontButton.Font = owner.Client.Config.GetDefaultFont( "Chat" );
				userWindowFontButton.Font = owner.Client.Config.GetDefaultFont( "UserWindow" );
				transfersFontButton.Font = owner.Client.Config.GetDefaultFont( "Transfers" );
				rawFontButton.Font = owner.Client.Config.GetDefaultFont( "Raw" );
				eventsFontButton.Font = owner.Client.Config.GetDefaultFont( "Events" );
				urlFontButton.Font = owner.Client.Config.GetDefaultFont( "URL" );
			}
			else if( sender.Equals( defaultSoundRadio1 ) )
			{
				// Choosing the default sound drops any chosen file. The button returns to "Other",
				// and saving then stores null for this slot.
				soundFileButton1.Text = "Other";
			}
			else if( sender.Equals( defaultSoundRadio2 ) )
			{
				soundFileButton2.Text = "Other";
			}
			else if( sender.Equals( defaultSoundRadio3 ) )
			{
				soundFileButton3.Text = "Other";
			}
			else if( sender.Equals( defaultSoundRadio4 ) )
			{
				soundFileButton4.Text = "Other";
			}
			else if( sender.Equals( defaultSoundRadio5 ) )
			{
				soundFileButton5.Text = "Other";
			}
			else if( sender.Equals( defaultSoundRadio6 ) )
			{
				soundFileButton6.Text = "Other";
			}
			else if( sender.Equals( soundFileButton1 ) || sender.Equals( soundFileButton2 ) || sender.Equals( soundFileButton3 ) || sender.Equals( soundFileButton4 ) || sender.Equals( soundFileButton5 ) || sender.Equals( soundFileButton6 ) )
			{
				// radio is always set here, since the outer condition accepts only these six
				// buttons and each has its branch.
				System.Windows.Forms.Button button = (System.Windows.Forms.Button)sender;
				System.Windows.Forms.RadioButton radio = null;

				if( sender.Equals( soundFileButton1 ) )
				{
					radio = defaultSoundRadio1;
				}
				else if( sender.Equals( soundFileButton2 ) )
				{
					radio = defaultSoundRadio2;
				}
				else if( sender.Equals( soundFileButton3 ) )
				{
					radio = defaultSoundRadio3;
				}
				else if( sender.Equals( soundFileButton4 ) )
				{
					radio = defaultSoundRadio4;
				}
				else if( sender.Equals( soundFileButton5 ) )
				{
					radio = defaultSoundRadio5;
				}
				else if( sender.Equals( soundFileButton6 ) )
				{
					radio = defaultSoundRadio6;
				}

				// RestoreDirectory puts the working directory back after the dialog closes. The
				// dialog opens in the config base folder.
				System.Windows.Forms.OpenFileDialog dialog = new System.Windows.Forms.OpenFileDialog();
				dialog.RestoreDirectory = true;
				dialog.InitialDirectory = owner.Client.Config.GetBaseFolder();
				dialog.Title = "Select Sound File";
				dialog.Filter = "Sound Files (*.wav)|*.wav";

				// "Other" is the text the button carries when no file is chosen, so it is never
				// offered as a file name.
				if( button.Text != "Other" )
				{
					dialog.FileName = button.Text;
				}

				if( dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK )
				{
					// Picking a file turns the default radio off, so the slot counts as a custom
					// file both in the test buttons and when saving.
					radio.Checked = false;
					button.Text = dialog.FileName;
				}

				dialog.Dispose();
			}
			else if( sender.Equals( testSoundButton1 ) )
			{
				// pcSpeakerRadio takes precedence over the slot's own choice; after it come the
				// default sound, then a chosen file. With "Other" and no default, nothing plays.
				if( pcSpeakerRadio.Checked )
				{
					CALVOLIO.SoundPlayer.PlayBeep( 1, 50 );
				}
				else if( defaultSoundRadio1.Checked )
				{
					// Slot 1's default passes 0 as the last argument, while slots 2 to 6 pass 100.
					// A chosen file is played with 1 and 0 in every slot.
					CALVOLIO.SoundPlayer.PlayFile( null, 1, 0 );
				}
				else if( soundFileButton1.Text != "Other" )
				{
					CALVOLIO.SoundPlayer.PlayFile( soundFileButton1.Text, 1, 0 );
				}
			}
			else if( sender.Equals( testSoundButton2 ) )
			{
				if( pcSpeakerRadio.Checked )
				{
					CALVOLIO.SoundPlayer.PlayBeep( 2, 50 );
				}
				else if( defaultSoundRadio2.Checked )
				{
					CALVOLIO.SoundPlayer.PlayFile( null, 2, 100 );
				}
				else if( soundFileButton2.Text != "Other" )
				{
					CALVOLIO.SoundPlayer.PlayFile( soundFileButton2.Text, 1, 0 );
				}
			}
			else if( sender.Equals( testSoundButton3 ) )
			{
				if( pcSpeakerRadio.Checked )
				{
					CALVOLIO.SoundPlayer.PlayBeep( 3, 50 );
				}
				else if( defaultSoundRadio3.Checked )
				{
					CALVOLIO.SoundPlayer.PlayFile( null, 3, 100 );
				}
				else if( soundFileButton3.Text != "Other" )
				{
					CALVOLIO.SoundPlayer.PlayFile( soundFileButton3.Text, 1, 0 );
				}
			}
			else if( sender.Equals( testSoundButton4 ) )
			{
				if( pcSpeakerRadio.Checked )
				{
					CALVOLIO.SoundPlayer.PlayBeep( 4, 50 );
				}
				else if( defaultSoundRadio4.Checked )
				{
					CALVOLIO.SoundPlayer.PlayFile( null, 4, 100 );
				}
				else if( soundFileButton4.Text != "Other" )
				{
					CALVOLIO.SoundPlayer.PlayFile( soundFileButton4.Text, 1, 0 );
				}
			}
			else if( sender.Equals( testSoundButton5 ) )
			{
				if( pcSpeakerRadio.Checked )
				{
					CALVOLIO.SoundPlayer.PlayBeep( 5, 50 );
				}
				else if( defaultSoundRadio5.Checked )
				{
					CALVOLIO.SoundPlayer.PlayFile( null, 5, 100 );
				}
				else if( soundFileButton5.Text != "Other" )
				{
					CALVOLIO.SoundPlayer.PlayFile( soundFileButton5.Text, 1, 0 );
				}
			}
			else if( sender.Equals( testSoundButton6 ) )
			{
				if( pcSpeakerRadio.Checked )
				{
					CALVOLIO.SoundPlayer.PlayBeep( 6, 50 );
				}
				else if( defaultSoundRadio6.Checked )
				{
					CALVOLIO.SoundPlayer.PlayFile( null, 6, 100 );
				}
				else if( soundFileButton6.Text != "Other" )
				{
					CALVOLIO.SoundPlayer.PlayFile( soundFileButton6.Text, 1, 0 );
				}
			}
			else if( sender.Equals( pageAlarmResetButton ) )
			{
				// Each alarm's reset restores its own default combo index and side flag. Defaults
				// differ per alarm, e.g. new query resets to index 3 with the flag set.
				pageAlarmSideCheck.Checked = false;
				pageAlarmCombo.SelectedIndex = 0;
			}
			else if( sender.Equals( highlightAlarmResetButton ) )
			{
				highlightAlarmSideCheck.Checked = true;
				highlightAlarmCombo.SelectedIndex = 0;
			}
			else if( sender.Equals( noticeAlarmResetButton ) )
			{
				noticeAlarmSideCheck.Checked = false;
				noticeAlarmCombo.SelectedIndex = 0;
			}
			else if( sender.Equals( disconnectedAlarmResetButton ) )
			{
				disconnectedAlarmSideCheck.Checked = true;
				disconnectedAlarmCombo.SelectedIndex = 1;
			}
			else if( sender.Equals( invitedAlarmResetButton ) )
			{
				invitedAlarmSideCheck.Checked = false;
				invitedAlarmCombo.SelectedIndex = 1;
			}
			else if( sender.Equals( kickedAlarmResetButton ) )
			{
				kickedAlarmSideCheck.Checked = false;
				kickedAlarmCombo.SelectedIndex = 1;
			}
			else if( sender.Equals( newQueryAlarmResetButton ) )
			{
				newQueryAlarmSideCheck.Checked = true;
				newQueryAlarmCombo.SelectedIndex = 3;
			}
			else if( sender.Equals( notifyOnlineAlarmResetButton ) )
			{
				notifyOnlineAlarmSideCheck.Checked = false;
				notifyOnlineAlarmCombo.SelectedIndex = 0;
			}
			else if( sender.Equals( notifyOfflineAlarmResetButton ) )
			{
				notifyOfflineAlarmSideCheck.Checked = false;
				notifyOfflineAlarmCombo.SelectedIndex = 0;
			}
			else if( sender.Equals( chatRequestAlarmResetButton ) )
			{
				// Chat request has no side check; saving always passes false for it, as for
				// receive request.
				chatRequestAlarmCombo.SelectedIndex = 1;
			}
			else if( sender.Equals( chatDisconnectedAlarmResetButton ) )
			{
				chatDisconnectedAlarmSideCheck.Checked = false;
				chatDisconnectedAlarmCombo.SelectedIndex = 0;
			}
			else if( sender.Equals( receiveRequestAlarmResetButton ) )
			{
				receiveRequestAlarmCombo.SelectedIndex = 1;
			}
			else if( sender.Equals( receiveDoneAlarmResetButton ) )
			{
				receiveDoneAlarmSideCheck.Checked = false;
				receiveDoneAlarmCombo.SelectedIndex = 1;
			}
			else if( sender.Equals( sendDoneAlarmResetButton ) )
			{
				sendDoneAlarmSideCheck.Checked = false;
				sendDoneAlarmCombo.SelectedIndex = 1;
			}
			else if( sender.Equals( inFolderButton ) )
			{
				System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
				dialog.Description = "Select Receive Directory";
				dialog.SelectedPath = inFolderButton.Text;
	
				if( dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK )
				{
					inFolderButton.Text = dialog.SelectedPath;
				}

				dialog.Dispose();
			}
			else if( sender.Equals( outFolderButton ) )
			{
				System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
				dialog.Description = "Select Send Directory";
				dialog.SelectedPath = outFolderButton.Text;
	
				if( dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK )
				{
					outFolderButton.Text = dialog.SelectedPath;
				}

				dialog.Dispose();
			}
			else if( sender.Equals( lockButton ) )
			{
				// Locking needs a stored lock code, where zero means none. The form is disposed
				// and its reference on Client cleared before Lock runs, so Client holds no
				// disposed options window.
				if( owner.Client.Config.LockCode != 0 )
				{
					this.Dispose();
					owner.Client.optionsWindow = null;

					owner.Client.Lock();
				}
				else
				{
					System.Windows.Forms.MessageBox.Show( "No lock password set !" );
				}
			}
			else if( sender.Equals( lockFieldsButton ) )
			{
				if( owner.Client.Config.LockCode != 0 )
				{
					// The button text doubles as state: "Lock Fields" means the lock fields are
					// editable now.
					if( lockFieldsButton.Text == "Lock Fields" )
					{
						lockFieldsButton.Text = "Unlock Fields";

						// Locked fields can't be edited, but their values are still read and
						// saved.
						lockPasswordBox.Enabled = false;
						lockConfirmBox.Enabled = false;

						lockOnStartCheck.Enabled = false;
						disableBox.Enabled = false;
					}
					else
					{
						// Unlocking goes through ConnectDialog, and only an OK result re-enables
						// the fields; locking needs no prompt. The dialog takes the host form's
						// title and icon when there is one.
						System.Windows.Forms.Form form = owner.Client.FindForm();
						CALVOLIO.ConnectDialog dialog = new CALVOLIO.ConnectDialog( owner.Client );

						if( form != null )
						{
							dialog.Text = form.Text;
							dialog.Icon = form.Icon;
						}

						System.Windows.Forms.DialogResult result = dialog.ShowDialog();
						dialog.Dispose();

						if( result == System.Windows.Forms.DialogResult.OK )
						{
							lockFieldsButton.Text = "Lock Fields";

							lockPasswordBox.Enabled = true;
							lockConfirmBox.Enabled = true;

							lockOnStartCheck.Enabled = true;
							disableBox.Enabled = true;
						}
					}
				}
				else
				{
					System.Windows.Forms.MessageBox.Show( "No lock password set !" );
				}
			}
			else if( sender.Equals( loadSchemeButton ) )
			{
				System.Windows.Forms.OpenFileDialog dialog = new System.Windows.Forms.OpenFileDialog();
				dialog.RestoreDirectory = true;
				dialog.InitialDirectory = owner.Client.Config.GetBaseFolder();
				dialog.Title = "Load Scheme File";
				dialog.Filter = "Text Files (*.txt)|*.txt";

				if( dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK )
				{
					// The form is closed only on OK and before loading, so no open form is left
					// showing values the file replaces.
					this.Dispose();
					owner.Client.optionsWindow = null;

					owner.Client.Config.LoadOptionsFile( dialog.FileName );
				}

				dialog.Dispose();
			}
			else if( sender.Equals( saveSchemeButton ) )
			{
				// Saves what Config holds; edits not yet applied with Save or OK are not in it.
				System.Windows.Forms.SaveFileDialog dialog = new System.Windows.Forms.SaveFileDialog();
				dialog.RestoreDirectory = true;
				dialog.InitialDirectory = owner.Client.Config.GetBaseFolder();
				dialog.Title = "Save Scheme File";
				dialog.Filter = "Text Files (*.txt)|*.txt";

				if( dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK )
				{
					owner.Client.Config.SaveOptions( dialog.FileName );
				}

				dialog.Dispose();
			}
			else if( sender.Equals( reloadButton ) )
			{
				// The form's edits are not applied; the form is closed first and Config then
				// applies its loaded options.
				this.Dispose();
				owner.Client.optionsWindow = null;

				owner.Client.Config.ApplyLoadedOptions();
			}
			else if( sender.Equals( cancelButton ) )
			{
				// Closes without writing anything; edits made in the form are lost.
				this.Dispose();
				owner.Client.optionsWindow = null;
			}
			else if( sender.Equals( saveButton ) || sender.Equals( okButton ) )
			{
				// OK and Save share this apply path. They differ only in whether the form closes
				// at the end, and a lock password mismatch can veto that close.
				bool closeAfterSave = ( sender.Equals( okButton ) );

				if( owner.Client.Config.GetNickname() != nicknameBox.Text )
				{
					owner.Client.Config.SetNickname( nicknameBox.Text );
					// The box is refilled from Config after the set, so it shows what Config holds
					// rather than what was typed. The next comparison then starts from the stored
					// value.
					nicknameBox.Text = owner.Client.Config.GetNickname();
				}

				if( owner.Client.Config.GetAltNickname() != altNicknameBox.Text )
				{
					owner.Client.Config.SetAltNickname( altNicknameBox.Text );
					altNicknameBox.Text = owner.Client.Config.GetAltNickname();
				}

				if( owner.Client.Config.GetUserName() != userNameBox.Text )
				{
					owner.Client.Config.SetUserName( userNameBox.Text );
					userNameBox.Text = owner.Client.Config.GetUserName();
				}

				if( owner.Client.Config.GetRealName() != realNameBox.Text )
				{
					owner.Client.Config.SetRealName( realNameBox.Text );
				}

				// A null quit message counts as empty, so an empty box against a null message
				// writes nothing.
				if( ( owner.Client.Config.GetQuitMessage() ?? "" ) != quitMessageBox.Text )
				{
					owner.Client.Config.SetQuitMessage( quitMessageBox.Text );
				}

				// The control feeding each setting is the one named in its comparison. Several
				// control names differ from the setting they feed, e.g. maximizableCheck sets
				// ShowTree and alwaysOnTopCheck sets GroupChannel.
				if( owner.Client.Config.GetShowTree() != maximizableCheck.Checked )
				{
					owner.Client.Config.SetShowTree( maximizableCheck.Checked );
				}

				if( owner.Client.Config.GetShowNotify() != showInTaskbarCheck.Checked )
				{
					owner.Client.Config.SetShowNotify( showInTaskbarCheck.Checked );
				}

				if( owner.Client.Config.GetShowIgnore() != controlBoxCheck.Checked )
				{
					owner.Client.Config.SetShowIgnore( controlBoxCheck.Checked );
				}

				if( owner.Client.Config.GetShowBrowser() != autoScrollCheck.Checked )
				{
					owner.Client.Config.SetShowBrowser( autoScrollCheck.Checked );
				}

				if( owner.Client.Config.GetShowFiles() != draggableCheck.Checked )
				{
					owner.Client.Config.SetShowFiles( draggableCheck.Checked );
				}

				if( owner.Client.Config.GetShowTransfers() != lockedCheck.Checked )
				{
					owner.Client.Config.SetShowTransfers( lockedCheck.Checked );
				}

				if( owner.Client.Config.GetShowRaw() != visibleCheck.Checked )
				{
					owner.Client.Config.SetShowRaw( visibleCheck.Checked );
				}

				if( owner.Client.Config.GetShowEvents() != enabledCheck.Checked )
				{
					owner.Client.Config.SetShowEvents( enabledCheck.Checked );
				}

				if( owner.Client.Config.GetShowUrl() != focusableCheck.Checked )
				{
					owner.Client.Config.SetShowUrl( focusableCheck.Checked );
				}

				if( owner.Client.Config.GroupChannel != alwaysOnTopCheck.Checked )
				{
					owner.Client.Config.GroupChannel = alwaysOnTopCheck.Checked;
				}

				if( owner.Client.Config.GroupQuery != groupQueryCheck.Checked )
				{
					owner.Client.Config.GroupQuery = groupQueryCheck.Checked;
				}

				if( owner.Client.Config.GroupChat != autoAway2Check.Checked )
				{
					owner.Client.Config.GroupChat = autoAway2Check.Checked;
				}

				if( owner.Client.Config.GroupUserWindow != groupUserWindowCheck.Checked )
				{
					owner.Client.Config.GroupUserWindow = groupUserWindowCheck.Checked;
				}

				if( owner.Client.Config.GetPanelLinked() != showHeaderCheck.Checked )
				{
					owner.Client.Config.SetPanelLinked( showHeaderCheck.Checked );
				}

				if( owner.Client.Config.GetPanelSorted() != showFooterCheck.Checked )
				{
					owner.Client.Config.SetPanelSorted( showFooterCheck.Checked );
				}

				if( owner.Client.Config.GetPanelMultiLine() != allowResizeCheck.Checked )
				{
					owner.Client.Config.SetPanelMultiLine( allowResizeCheck.Checked );
				}

				if( owner.Client.Config.GetPanelBalloon() != sizableCheck.Checked )
				{
					owner.Client.Config.SetPanelBalloon( sizableCheck.Checked );
				}

				// SecondLevelCombo index 0, 1 and 2 map to styles 0, 1 and 2, but index 3 maps to
				// style 4. An index outside 0..3, such as -1 with nothing selected, leaves the
				// style unchanged. Each branch skips the setter when the value already matches.
				if( SecondLevelCombo.SelectedIndex == 0 && owner.Client.Config.GetStyle() != 0 )
				{
					owner.Client.Config.SetStyle( 0 );
				}
				else if( SecondLevelCombo.SelectedIndex == 1 && owner.Client.Config.GetStyle() != 1 )
				{
					owner.Client.Config.SetStyle( 1 );
				}
				else if( SecondLevelCombo.SelectedIndex == 2 && owner.Client.Config.GetStyle() != 2 )
				{
					owner.Client.Config.SetStyle( 2 );
				}
				else if( SecondLevelCombo.SelectedIndex == 3 && owner.Client.Config.GetStyle() != 4 )
				{
					owner.Client.Config.SetStyle( 4 );
				}

				// Same index-to-style map as above: index 3 stores 4. So picking the fourth entry
				// while 4 is already stored writes nothing.
				if( ThirdLevelCombo.SelectedIndex == 0 && owner.Client.Config.GetVerticalPanelStyle() != 0 )
				{
					owner.Client.Config.SetVerticalPanelStyle( 0 );
				}
				else if( ThirdLevelCombo.SelectedIndex == 1 && owner.Client.Config.GetVerticalPanelStyle() != 1 )
				{
					owner.Client.Config.SetVerticalPanelStyle( 1 );
				}
				else if( ThirdLevelCombo.SelectedIndex == 2 && owner.Client.Config.GetVerticalPanelStyle() != 2 )
				{
					owner.Client.Config.SetVerticalPanelStyle( 2 );
				}
				else if( ThirdLevelCombo.SelectedIndex == 3 && owner.Client.Config.GetVerticalPanelStyle() != 4 )
				{
					owner.Client.Config.SetVerticalPanelStyle( 4 );
				}

				// Index 0 stores Left and 1 stores Right; any other index leaves the docking as it
				// is.
				if( ExtraCombo.SelectedIndex == 0 && owner.Client.Config.GetVerticalPanelDocking() != System.Windows.Forms.DockStyle.Left )
				{
					owner.Client.Config.SetVerticalPanelDocking( System.Windows.Forms.DockStyle.Left );
				}
				else if( ExtraCombo.SelectedIndex == 1 && owner.Client.Config.GetVerticalPanelDocking() != System.Windows.Forms.DockStyle.Right)
				{
					owner.Client.Config.SetVerticalPanelDocking( System.Windows.Forms.DockStyle.Right);
				}

				// NumericUpDown holds a decimal; the cast drops any fraction, so only whole values
				// reach Config.
				if( owner.Client.Config.GetPanelWidth() != (int)panelWidthUpDown.Value )
				{
					owner.Client.Config.SetPanelWidth( (int)panelWidthUpDown.Value );
				}

				// Same map again for the horizontal panel: indices 0, 1, 2, 3 store 0, 1, 2, 4.
				if( FirstLevelCombo.SelectedIndex == 0 && owner.Client.Config.GetHorizontalPanelStyle() != 0 )
				{
					owner.Client.Config.SetHorizontalPanelStyle( 0 );
				}
				else if( FirstLevelCombo.SelectedIndex == 1 && owner.Client.Config.GetHorizontalPanelStyle() != 1 )
				{
					owner.Client.Config.SetHorizontalPanelStyle( 1 );
				}
				else if( FirstLevelCombo.SelectedIndex == 2 && owner.Client.Config.GetHorizontalPanelStyle() != 2 )
				{
					owner.Client.Config.SetHorizontalPanelStyle( 2 );
				}
				else if( FirstLevelCombo.SelectedIndex == 3 && owner.Client.Config.GetHorizontalPanelStyle() != 4 )
				{
					owner.Client.Config.SetHorizontalPanelStyle( 4 );
				}

				// Index 0 stores Top and 1 stores Bottom; other indices leave the docking
				// untouched.
				if( ModeCombo.SelectedIndex == 0 && owner.Client.Config.GetHorizontalPanelDocking() != System.Windows.Forms.DockStyle.Top )
				{
					owner.Client.Config.SetHorizontalPanelDocking( System.Windows.Forms.DockStyle.Top );
				}
				else if( ModeCombo.SelectedIndex == 1 && owner.Client.Config.GetHorizontalPanelDocking() != System.Windows.Forms.DockStyle.Bottom )
				{
					owner.Client.Config.SetHorizontalPanelDocking( System.Windows.Forms.DockStyle.Bottom );
				}

				if( owner.Client.Config.GetPanelHeight() != (int)panelHeightUpDown.Value )
				{
					owner.Client.Config.SetPanelHeight( (int)panelHeightUpDown.Value );
				}

				if( owner.Client.Config.DefaultPanelTree != treePanelCombo.SelectedIndex )
				{
					owner.Client.Config.DefaultPanelTree = treePanelCombo.SelectedIndex;
				}

				if( owner.Client.Config.DefaultPanelNotify != notifyPanelCombo.SelectedIndex )
				{
					owner.Client.Config.DefaultPanelNotify = notifyPanelCombo.SelectedIndex;
				}

				if( owner.Client.Config.DefaultPanelIgnore != ignorePanelCombo.SelectedIndex )
				{
					owner.Client.Config.DefaultPanelIgnore = ignorePanelCombo.SelectedIndex;
				}

				if( owner.Client.Config.DefaultPanelBrowser != browserPanelCombo.SelectedIndex )
				{
					owner.Client.Config.DefaultPanelBrowser = browserPanelCombo.SelectedIndex;
				}

				if( owner.Client.Config.DefaultPanelFiles != filesPanelCombo.SelectedIndex )
				{
					owner.Client.Config.DefaultPanelFiles = filesPanelCombo.SelectedIndex;
				}

				if( owner.Client.Config.DefaultPanelStatus != statusPanelCombo.SelectedIndex )
				{
					owner.Client.Config.DefaultPanelStatus = statusPanelCombo.SelectedIndex;
				}

				if( owner.Client.Config.DefaultPanelChannel != bufferSizeCombo.SelectedIndex )
				{
					owner.Client.Config.DefaultPanelChannel = bufferSizeCombo.SelectedIndex;
				}

				if( owner.Client.Config.DefaultPanelQuery != queryPanelCombo.SelectedIndex )
				{
					owner.Client.Config.DefaultPanelQuery = queryPanelCombo.SelectedIndex;
				}

				if( owner.Client.Config.DefaultPanelChannelList != channelListPanelCombo.SelectedIndex )
				{
					owner.Client.Config.DefaultPanelChannelList = channelListPanelCombo.SelectedIndex;
				}

				if( owner.Client.Config.DefaultPanelLinkList != channelLimitCombo.SelectedIndex )
				{
					owner.Client.Config.DefaultPanelLinkList = channelLimitCombo.SelectedIndex;
				}

				if( owner.Client.Config.DefaultPanelChat != chatPanelCombo.SelectedIndex )
				{
					owner.Client.Config.DefaultPanelChat = chatPanelCombo.SelectedIndex;
				}

				if( owner.Client.Config.DefaultPanelUserWindow != userWindowPanelCombo.SelectedIndex )
				{
					owner.Client.Config.DefaultPanelUserWindow = userWindowPanelCombo.SelectedIndex;
				}

				if( owner.Client.Config.DefaultPanelTransfers != transfersPanelCombo.SelectedIndex )
				{
					owner.Client.Config.DefaultPanelTransfers = transfersPanelCombo.SelectedIndex;
				}

				if( owner.Client.Config.DefaultPanelRaw != rawPanelCombo.SelectedIndex )
				{
					owner.Client.Config.DefaultPanelRaw = rawPanelCombo.SelectedIndex;
				}

				if( owner.Client.Config.DefaultPanelEvents != eventsPanelCombo.SelectedIndex )
				{
					owner.Client.Config.DefaultPanelEvents = eventsPanelCombo.SelectedIndex;
				}

				if( owner.Client.Config.DefaultPanelUrl != urlPanelCombo.SelectedIndex )
				{
					owner.Client.Config.DefaultPanelUrl = urlPanelCombo.SelectedIndex;
				}

				// Indices 0, 1 and 2 map to Normal, Maximized and Minimized; other indices change
				// nothing.
				if( windowStateCombo.SelectedIndex == 0 && owner.Client.Config.GetWindowState() != System.Windows.Forms.FormWindowState.Normal )
				{
					owner.Client.Config.SetWindowState( System.Windows.Forms.FormWindowState.Normal );
				}
				else if( windowStateCombo.SelectedIndex == 1 && owner.Client.Config.GetWindowState() != System.Windows.Forms.FormWindowState.Maximized )
				{
					owner.Client.Config.SetWindowState( System.Windows.Forms.FormWindowState.Maximized );
				}
				else if( windowStateCombo.SelectedIndex == 2 && owner.Client.Config.GetWindowState() != System.Windows.Forms.FormWindowState.Minimized )
				{
					owner.Client.Config.SetWindowState( System.Windows.Forms.FormWindowState.Minimized );
				}

				if( owner.Client.Config.GetOpacityPercent() != (int)opacityUpDown.Value )
				{
					owner.Client.Config.SetOpacityPercent( (int)opacityUpDown.Value );
				}

				if( owner.Client.Config.GetTopMost() != topMostCheck.Checked )
				{
					owner.Client.Config.SetTopMost( topMostCheck.Checked );
				}

				if( owner.Client.Config.GetTransparencyEnabled() != transparencyCheck.Checked )
				{
					owner.Client.Config.SetTransparencyEnabled( transparencyCheck.Checked );
				}

				if( owner.Client.Config.GetShowToolBar() != shadowCheck.Checked )
				{
					owner.Client.Config.SetShowToolBar( shadowCheck.Checked );
				}

				if( owner.Client.Config.GetShowStatusBar() != roundedCheck.Checked )
				{
					owner.Client.Config.SetShowStatusBar( roundedCheck.Checked );
				}

				if( owner.Client.Config.GetShowInTaskBar() != gradientCheck.Checked )
				{
					owner.Client.Config.SetShowInTaskBar( gradientCheck.Checked );
				}

				if( owner.Client.Config.GetTrayIcon() != flatCheck.Checked )
				{
					owner.Client.Config.SetTrayIcon( flatCheck.Checked );
				}

				if( owner.Client.Config.GetIdentMode() != minimumWidthCombo.SelectedIndex )
				{
					owner.Client.Config.SetIdentMode( minimumWidthCombo.SelectedIndex );
				}

				if( owner.Client.Config.GetIdentPort() != (int)refreshIntervalUpDown.Value )
				{
					owner.Client.Config.SetIdentPort( (int)refreshIntervalUpDown.Value );
				}

				if( owner.Client.Config.IdentShowRequests != identShowRequestsCheck.Checked )
				{
					owner.Client.Config.IdentShowRequests = identShowRequestsCheck.Checked;
				}

				if( owner.Client.Config.ConnectionRetry != (int)connectionRetryUpDown.Value )
				{
					owner.Client.Config.ConnectionRetry = (int)connectionRetryUpDown.Value;
				}

				if( owner.Client.Config.ConnectionRetryTimeout != (int)connectionRetryTimeoutUpDown.Value )
				{
					owner.Client.Config.ConnectionRetryTimeout = (int)connectionRetryTimeoutUpDown.Value;
				}

				if( owner.Client.Config.AutoReconnect != autoReconnectCheck.Checked )
				{
					owner.Client.Config.AutoReconnect = autoReconnectCheck.Checked;
				}

				if( owner.Client.Config.GetUseProxy() != animatedCheck.Checked )
				{
					owner.Client.Config.SetUseProxy( animatedCheck.Checked );
				}

				if( owner.Client.Config.ServerThroughProxy != serverProxyCheck.Checked )
				{
					owner.Client.Config.ServerThroughProxy = serverProxyCheck.Checked;
				}

				if( owner.Client.Config.ChatThroughProxy != chatProxyCheck.Checked )
				{
					owner.Client.Config.ChatThroughProxy = chatProxyCheck.Checked;
				}

				if( owner.Client.Config.TransfersThroughProxy != showStatusBarCheck.Checked )
				{
					owner.Client.Config.TransfersThroughProxy = showStatusBarCheck.Checked;
				}

				if( owner.Client.Config.ProxyType != fontSizeCombo.SelectedIndex )
				{
					owner.Client.Config.ProxyType = fontSizeCombo.SelectedIndex;
				}

				if( owner.Client.Config.ProxyHost != fontNameBox.Text )
				{
					// An empty box is stored as null, not as an empty string. The proxy user and
					// password below follow the same rule.
					owner.Client.Config.ProxyHost = ( fontNameBox.Text != "" ) ? fontNameBox.Text : null;
				}

				if( owner.Client.Config.ProxyPort != (int)proxyPortUpDown.Value )
				{
					owner.Client.Config.ProxyPort = (int)proxyPortUpDown.Value;
				}

				if( owner.Client.Config.ProxyUser != backgroundImageBox.Text )
				{
					owner.Client.Config.ProxyUser = ( backgroundImageBox.Text != "" ) ? backgroundImageBox.Text : null;
				}

				if( owner.Client.Config.ProxyPassword != proxyPasswordBox.Text )
				{
					owner.Client.Config.ProxyPassword = ( proxyPasswordBox.Text != "" ) ? proxyPasswordBox.Text : null;
				}

				if( owner.Client.Config.AutoAway != autoAwayCheck.Checked )
				{
					owner.Client.Config.AutoAway = autoAwayCheck.Checked;
				}

				if( owner.Client.Config.AutoAwayTimeout != (int)autoAwayTimeoutUpDown.Value )
				{
					owner.Client.Config.AutoAwayTimeout = (int)autoAwayTimeoutUpDown.Value;
				}

				if( owner.Client.Config.RedirectToActiveInvite != autoReconnect2Check.Checked )
				{
					owner.Client.Config.RedirectToActiveInvite = autoReconnect2Check.Checked;
				}

				if( owner.Client.Config.RedirectToActiveNotice != redirectNoticeCheck.Checked )
				{
					owner.Client.Config.RedirectToActiveNotice = redirectNoticeCheck.Checked;
				}

				if( owner.Client.Config.RedirectToActiveNotify != redirectNotifyCheck.Checked )
				{
					owner.Client.Config.RedirectToActiveNotify = redirectNotifyCheck.Checked;
				}

				if( owner.Client.Config.RedirectToActiveWhois != collapsibleCheck.Checked )
				{
					owner.Client.Config.RedirectToActiveWhois = collapsibleCheck.Checked;
				}

				if (owner.Client.Config.RedirectToActiveCtcp != redirectCtcpCheck.Checked)
				{
					owner.Client.Config.RedirectToActiveCtcp = redirectCtcpCheck.Checked;
				}

				if (owner.Client.Config.RedirectToActiveDns != redirectDnsCheck.Checked)
				{
					owner.Client.Config.RedirectToActiveDns = redirectDnsCheck.Checked;
				}

				if( owner.Client.Config.RedirectToActiveIdent != redirectIdentCheck.Checked )
				{
					owner.Client.Config.RedirectToActiveIdent = redirectIdentCheck.Checked;
				}

				if( owner.Client.Config.RedirectToActiveDcc != logChannelsCheck.Checked )
				{
					owner.Client.Config.RedirectToActiveDcc = logChannelsCheck.Checked;
				}

				if( owner.Client.Config.ShowPingPong != logQueriesCheck.Checked )
				{
					owner.Client.Config.ShowPingPong = logQueriesCheck.Checked;
				}

				if( owner.Client.Config.PingServer != logServerCheck.Checked )
				{
					owner.Client.Config.PingServer = logServerCheck.Checked;
				}

				if( owner.Client.Config.SkipMotd != colorNicksCheck.Checked )
				{
					owner.Client.Config.SkipMotd = colorNicksCheck.Checked;
				}

				if( owner.Client.Config.ModeInvisible != invisibleCheck.Checked )
				{
					owner.Client.Config.ModeInvisible = invisibleCheck.Checked;
				}

				if( owner.Client.Config.IgnoreCtcp != ignoreCtcpCheck.Checked )
				{
					owner.Client.Config.IgnoreCtcp = ignoreCtcpCheck.Checked;
				}

				if( owner.Client.Config.GetRecoverNick() != pinnedCheck.Checked )
				{
					owner.Client.Config.SetRecoverNick( pinnedCheck.Checked );
				}
				
				// Text groups are written on every save, changed or not, one entry per line of the
				// box. The same holds for the other SetGroup calls below.
				owner.Client.Config.SetGroup( "AutoConnect", autoConnectBox.Lines );
				owner.Client.Config.SetGroup( "OnConnect", onConnectBox.Lines );
				owner.Client.Config.SetGroup( "RecentServers", recentServersBox.Lines );
				owner.Client.Config.SetGroup( "CustomServers", customServersBox.Lines );
				owner.Client.Config.SetGroup( "RecentSSLServers", recentSslServersBox.Lines );
				owner.Client.Config.SetGroup( "CustomSSLServers", customSslServersBox.Lines );

				if( owner.Client.Config.GetNickList() != viewModeCombo.SelectedIndex )
				{
					owner.Client.Config.SetNickList( viewModeCombo.SelectedIndex );
				}

				if( owner.Client.Config.GetNickListColors() != ownerDrawCheck.Checked )
				{
					owner.Client.Config.SetNickListColors( ownerDrawCheck.Checked );
				}

				if( owner.Client.Config.NickListAutoFocus != closeToTrayCheck.Checked )
				{
					owner.Client.Config.NickListAutoFocus = closeToTrayCheck.Checked;
				}

				if( owner.Client.Config.NickListBalloon != nickListBalloonCheck.Checked )
				{
					owner.Client.Config.NickListBalloon = nickListBalloonCheck.Checked;
				}

				if( owner.Client.Config.GetNickListWidth() != (int)columnCountUpDown.Value )
				{
					owner.Client.Config.SetNickListWidth( (int)columnCountUpDown.Value );
				}

				// Stores the box's lines under the "NickListWidth" group, apart from the numeric
				// width set just above.
				owner.Client.Config.SetGroup( "NickListWidth", nickListWidthBox.Lines );

				if( owner.Client.Config.FilterChannelTopic != filterTopicCheck.Checked )
				{
					owner.Client.Config.FilterChannelTopic = filterTopicCheck.Checked;
				}

				if( owner.Client.Config.FilterChannelQuit != confirmQuitCheck.Checked )
				{
					owner.Client.Config.FilterChannelQuit = confirmQuitCheck.Checked;
				}

				if( owner.Client.Config.FilterChannelJoin != confirmCloseCheck.Checked )
				{
					owner.Client.Config.FilterChannelJoin = confirmCloseCheck.Checked;
				}

				if( owner.Client.Config.FilterChannelPart != filterPartCheck.Checked )
				{
					owner.Client.Config.FilterChannelPart = filterPartCheck.Checked;
				}

				if( owner.Client.Config.FilterChannelKick != autoSaveCheck.Checked )
				{
					owner.Client.Config.FilterChannelKick = autoSaveCheck.Checked;
				}

				if( owner.Client.Config.FilterChannelMode != autoOpenDccCheck.Checked )
				{
					owner.Client.Config.FilterChannelMode = autoOpenDccCheck.Checked;
				}

				if( owner.Client.Config.FilterChannelUserHost != filterUserHostCheck.Checked )
				{
					owner.Client.Config.FilterChannelUserHost = filterUserHostCheck.Checked;
				}

				if( owner.Client.Config.FilterChannelNickChange != filterNickChangeCheck.Checked )
				{
					owner.Client.Config.FilterChannelNickChange = filterNickChangeCheck.Checked;
				}

				if( owner.Client.Config.PrefixNick != prefixNickCheck.Checked )
				{
					owner.Client.Config.PrefixNick = prefixNickCheck.Checked;
				}

				if( owner.Client.Config.GetChannelStats() != highlightEnabledCheck.Checked )
				{
					owner.Client.Config.SetChannelStats( highlightEnabledCheck.Checked );
				}

				if( owner.Client.Config.GetHideChannelKey() != showItemTextCheck.Checked )
				{
					owner.Client.Config.SetHideChannelKey( showItemTextCheck.Checked );
				}

				if( owner.Client.Config.AutoJoinOnInvite != autoJoinOnInviteCheck.Checked )
				{
					owner.Client.Config.AutoJoinOnInvite = autoJoinOnInviteCheck.Checked;
				}

				if( owner.Client.Config.AutoRejoinOnReconnect != autoRejoinCheck.Checked )
				{
					owner.Client.Config.AutoRejoinOnReconnect = autoRejoinCheck.Checked;
				}

				if( owner.Client.Config.AutoRejoinOnKick != animateTabsCheck.Checked )
				{
					owner.Client.Config.AutoRejoinOnKick = animateTabsCheck.Checked;
				}

				if( owner.Client.Config.IgnoreKick != ignoreKickCheck.Checked )
				{
					owner.Client.Config.IgnoreKick = ignoreKickCheck.Checked;
				}

				owner.Client.Config.SetGroup( "AutoJoin", autoJoinBox.Lines );
				owner.Client.Config.SetGroup( "OnJoin", onJoinBox.Lines );

				if( owner.Client.Config.GetInputLines() != (int)itemHeightUpDown.Value )
				{
					owner.Client.Config.SetInputLines( (int)itemHeightUpDown.Value );
				}

				if( owner.Client.Config.GetRecallLines() != (int)maxItemsUpDown.Value )
				{
					owner.Client.Config.SetRecallLines( (int)maxItemsUpDown.Value );
				}

				if( owner.Client.Config.GetBufferedLines() != (int)sortOrderUpDown.Value )
				{
					owner.Client.Config.SetBufferedLines( (int)sortOrderUpDown.Value );
				}

				if( owner.Client.Config.GetAutoLog() != recursiveCheck.Checked )
				{
					owner.Client.Config.SetAutoLog( recursiveCheck.Checked );
				}

				if( owner.Client.Config.GetLogFolder() != logFolderButton.Text )
				{
					// The folder comes from the button's text, which the log folder dialog fills;
					// an empty text is stored as null.
					owner.Client.Config.SetLogFolder( ( logFolderButton.Text != "" ) ? logFolderButton.Text : null );
				}

				if( owner.Client.Config.CatchUrl != autoCollapseCheck.Checked )
				{
					owner.Client.Config.CatchUrl = autoCollapseCheck.Checked;
				}

				if( owner.Client.Config.GetMaximumUrl() != (int)historyCountUpDown.Value )
				{
					owner.Client.Config.SetMaximumUrl( (int)historyCountUpDown.Value );
				}

				if( owner.Client.Config.LogUrl != logUrlCheck.Checked )
				{
					owner.Client.Config.LogUrl = logUrlCheck.Checked;
				}

				if( owner.Client.Config.GetTimeStamp() != useColorsCheck.Checked )
				{
					owner.Client.Config.SetTimeStamp( useColorsCheck.Checked );
				}

				if( owner.Client.Config.Highlight != compactModeCheck.Checked )
				{
					owner.Client.Config.Highlight = compactModeCheck.Checked;
				}

				if( owner.Client.Config.HighlightOwnNick != highlightOwnNickCheck.Checked )
				{
					owner.Client.Config.HighlightOwnNick = highlightOwnNickCheck.Checked;
				}

				if( owner.Client.Config.HighlightWindow != fullscreenCheck.Checked )
				{
					owner.Client.Config.HighlightWindow = fullscreenCheck.Checked;
				}

				owner.Client.Config.SetGroup( "Highlight", highlightBox.Lines );

				// The theme radios' BackColor and ForeColor hold the edited fill and text colours.
				// Status, Channel, Query, Chat, UserWindow and Raw save only their fill.
				if( titleThemeRadio.BackColor != owner.Client.Config.GetColor( "TitleFill" ) )
				{
					owner.Client.Config.SetColor( titleThemeRadio.BackColor, "TitleFill" );
				}

				if( titleThemeRadio.ForeColor != owner.Client.Config.GetColor( "TitleText" ) )
				{
					owner.Client.Config.SetColor( titleThemeRadio.ForeColor, "TitleText" );
				}

				if( treeThemeRadio.BackColor != owner.Client.Config.GetColor( "TreeFill" ) )
				{
					owner.Client.Config.SetColor( treeThemeRadio.BackColor, "TreeFill" );
				}

				if( treeThemeRadio.ForeColor != owner.Client.Config.GetColor( "TreeText" ) )
				{
					owner.Client.Config.SetColor( treeThemeRadio.ForeColor, "TreeText" );
				}

				if( notifyThemeRadio.BackColor != owner.Client.Config.GetColor( "NotifyFill" ) )
				{
					owner.Client.Config.SetColor( notifyThemeRadio.BackColor, "NotifyFill" );
				}

				if( notifyThemeRadio.ForeColor != owner.Client.Config.GetColor( "NotifyText" ) )
				{
					owner.Client.Config.SetColor( notifyThemeRadio.ForeColor, "NotifyText" );
				}

				if( ignoreThemeRadio.BackColor != owner.Client.Config.GetColor( "IgnoreFill" ) )
				{
					owner.Client.Config.SetColor( ignoreThemeRadio.BackColor, "IgnoreFill" );
				}

				if( ignoreThemeRadio.ForeColor != owner.Client.Config.GetColor( "IgnoreText" ) )
				{
					owner.Client.Config.SetColor( ignoreThemeRadio.ForeColor, "IgnoreText" );
				}

				if( filesThemeRadio.BackColor != owner.Client.Config.GetColor( "FilesFill" ) )
				{
					owner.Client.Config.SetColor( filesThemeRadio.BackColor, "FilesFill" );
				}

				if( filesThemeRadio.ForeColor != owner.Client.Config.GetColor( "FilesText" ) )
				{
					owner.Client.Config.SetColor( filesThemeRadio.ForeColor, "FilesText" );
				}

				if( inputThemeRadio.BackColor != owner.Client.Config.GetColor( "InputFill" ) )
				{
					owner.Client.Config.SetColor( inputThemeRadio.BackColor, "InputFill" );
				}

				if( inputThemeRadio.ForeColor != owner.Client.Config.GetColor( "InputText" ) )
				{
					owner.Client.Config.SetColor( inputThemeRadio.ForeColor, "InputText" );
				}

				if( statusThemeRadio.BackColor != owner.Client.Config.GetColor( "StatusFill" ) )
				{
					owner.Client.Config.SetColor( statusThemeRadio.BackColor, "StatusFill" );
				}

				if( channelThemeRadio.BackColor != owner.Client.Config.GetColor( "ChannelFill" ) )
				{
					owner.Client.Config.SetColor( channelThemeRadio.BackColor, "ChannelFill" );
				}

				if( nickListThemeRadio.BackColor != owner.Client.Config.GetColor( "NickListFill" ) )
				{
					owner.Client.Config.SetColor( nickListThemeRadio.BackColor, "NickListFill" );
				}

				if( nickListThemeRadio.ForeColor != owner.Client.Config.GetColor( "NickListText" ) )
				{
					owner.Client.Config.SetColor( nickListThemeRadio.ForeColor, "NickListText" );
				}

				if( queryThemeRadio.BackColor != owner.Client.Config.GetColor( "QueryFill" ) )
				{
					owner.Client.Config.SetColor( queryThemeRadio.BackColor, "QueryFill" );
				}

				if( this.channelListThemeRadio.BackColor != owner.Client.Config.GetColor( "ChannelListFill" ) )
				{
					owner.Client.Config.SetColor( this.channelListThemeRadio.BackColor, "ChannelListFill" );
				}

				if( this.channelListThemeRadio.ForeColor != owner.Client.Config.GetColor( "ChannelListText" ) )
				{
					owner.Client.Config.SetColor( this.channelListThemeRadio.ForeColor, "ChannelListText" );
				}

				if( linkListThemeRadio.BackColor != owner.Client.Config.GetColor( "LinkListFill" ) )
				{
					owner.Client.Config.SetColor( linkListThemeRadio.BackColor, "LinkListFill" );
				}

				if( linkListThemeRadio.ForeColor != owner.Client.Config.GetColor( "LinkListText" ) )
				{
					owner.Client.Config.SetColor( linkListThemeRadio.ForeColor, "LinkListText" );
				}

				if( chatThemeRadio.BackColor != owner.Client.Config.GetColor( "ChatFill" ) )
				{
					owner.Client.Config.SetColor( chatThemeRadio.BackColor, "ChatFill" );
				}

				if( userWindowThemeRadio.BackColor != owner.Client.Config.GetColor( "UserWindowFill" ) )
				{
					owner.Client.Config.SetColor( userWindowThemeRadio.BackColor, "UserWindowFill" );
				}

				if( transfersThemeRadio.BackColor != owner.Client.Config.GetColor( "TransfersFill" ) )
				{
					owner.Client.Config.SetColor( transfersThemeRadio.BackColor, "TransfersFill" );
				}

				if( transfersThemeRadio.ForeColor != owner.Client.Config.GetColor( "TransfersText" ) )
				{
					owner.Client.Config.SetColor( transfersThemeRadio.ForeColor, "TransfersText" );
				}

				if( rawThemeRadio.BackColor != owner.Client.Config.GetColor( "RawFill" ) )
				{
					owner.Client.Config.SetColor( rawThemeRadio.BackColor, "RawFill" );
				}

				if( eventsThemeRadio.BackColor != owner.Client.Config.GetColor( "EventsFill" ) )
				{
					owner.Client.Config.SetColor( eventsThemeRadio.BackColor, "EventsFill" );
				}

				if( eventsThemeRadio.ForeColor != owner.Client.Config.GetColor( "EventsText" ) )
				{
					owner.Client.Config.SetColor( eventsThemeRadio.ForeColor, "EventsText" );
				}

				if( urlThemeRadio.BackColor != owner.Client.Config.GetColor( "URLFill" ) )
				{
					owner.Client.Config.SetColor( urlThemeRadio.BackColor, "URLFill" );
				}

				if( urlThemeRadio.ForeColor != owner.Client.Config.GetColor( "URLText" ) )
				{
					owner.Client.Config.SetColor( urlThemeRadio.ForeColor, "URLText" );
				}

				// Each message and nick colour is written only when it differs from the stored
				// one.
				if( statusColorButton.ForeColor != owner.Client.Config.GetColor( "MessageStatus" ) )
				{
					owner.Client.Config.SetColor( statusColorButton.ForeColor, "MessageStatus" );
				}

				if( serverColorButton.ForeColor != owner.Client.Config.GetColor( "MessageServer" ) )
				{
					owner.Client.Config.SetColor( serverColorButton.ForeColor, "MessageServer" );
				}

				if( noticeColorButton.ForeColor != owner.Client.Config.GetColor( "MessageNotice" ) )
				{
					owner.Client.Config.SetColor( noticeColorButton.ForeColor, "MessageNotice" );
				}

				if( inviteColorButton.ForeColor != owner.Client.Config.GetColor( "MessageInvite" ) )
				{
					owner.Client.Config.SetColor( inviteColorButton.ForeColor, "MessageInvite" );
				}

				if( this.ctcpColorButton.ForeColor != owner.Client.Config.GetColor( "MessageCTCP" ) )
				{
					owner.Client.Config.SetColor( this.ctcpColorButton.ForeColor, "MessageCTCP" );
				}

				if( dccColorButton.ForeColor != owner.Client.Config.GetColor( "MessageDCC" ) )
				{
					owner.Client.Config.SetColor( dccColorButton.ForeColor, "MessageDCC" );
				}

				if( dnsColorButton.ForeColor != owner.Client.Config.GetColor( "MessageDNS" ) )
				{
					owner.Client.Config.SetColor( dnsColorButton.ForeColor, "MessageDNS" );
				}

				if( identColorButton.ForeColor != owner.Client.Config.GetColor( "MessageIdent" ) )
				{
					owner.Client.Config.SetColor( identColorButton.ForeColor, "MessageIdent" );
				}

				if( errorColorButton.ForeColor != owner.Client.Config.GetColor( "MessageError" ) )
				{
					owner.Client.Config.SetColor( errorColorButton.ForeColor, "MessageError" );
				}

				if( importantColorButton.ForeColor != owner.Client.Config.GetColor( "MessageImportant" ) )
				{
					owner.Client.Config.SetColor( importantColorButton.ForeColor, "MessageImportant" );
				}

				if( infoColorButton.ForeColor != owner.Client.Config.GetColor( "MessageInfo" ) )
				{
					owner.Client.Config.SetColor( infoColorButton.ForeColor, "MessageInfo" );
				}

				if( quitColorButton.ForeColor != owner.Client.Config.GetColor( "MessageQuit" ) )
				{
					owner.Client.Config.SetColor( quitColorButton.ForeColor, "MessageQuit" );
				}

				if( topicColorButton.ForeColor != owner.Client.Config.GetColor( "MessageTopic" ) )
				{
					owner.Client.Config.SetColor( topicColorButton.ForeColor, "MessageTopic" );
				}

				if( this.joinColorButton.ForeColor != owner.Client.Config.GetColor( "MessageJoin" ) )
				{
					owner.Client.Config.SetColor( this.joinColorButton.ForeColor, "MessageJoin" );
				}

				if( partColorButton.ForeColor != owner.Client.Config.GetColor( "MessagePart" ) )
				{
					owner.Client.Config.SetColor( partColorButton.ForeColor, "MessagePart" );
				}

				if( kickColorButton.ForeColor != owner.Client.Config.GetColor( "MessageKick" ) )
				{
					owner.Client.Config.SetColor( kickColorButton.ForeColor, "MessageKick" );
				}

				if( modeColorButton.ForeColor != owner.Client.Config.GetColor( "MessageMode" ) )
				{
					owner.Client.Config.SetColor( modeColorButton.ForeColor, "MessageMode" );
				}

				if( nickChangeColorButton.ForeColor != owner.Client.Config.GetColor( "MessageNickChange" ) )
				{
					owner.Client.Config.SetColor( nickChangeColorButton.ForeColor, "MessageNickChange" );
				}

				if( actionColorButton.ForeColor != owner.Client.Config.GetColor( "MessageAction" ) )
				{
					owner.Client.Config.SetColor( actionColorButton.ForeColor, "MessageAction" );
				}

				if( ownColorButton.ForeColor != owner.Client.Config.GetColor( "MessageOwn" ) )
				{
					owner.Client.Config.SetColor( ownColorButton.ForeColor, "MessageOwn" );
				}

				if( userColorButton.ForeColor != owner.Client.Config.GetColor( "MessageUser" ) )
				{
					owner.Client.Config.SetColor( userColorButton.ForeColor, "MessageUser" );
				}

				if( nickPrefixColorButton.ForeColor != owner.Client.Config.GetColor( "NickListPrefix" ) )
				{
					owner.Client.Config.SetColor( nickPrefixColorButton.ForeColor, "NickListPrefix" );
				}

				if( nickOwnColorButton.ForeColor != owner.Client.Config.GetColor( "NickListOwn" ) )
				{
					owner.Client.Config.SetColor( nickOwnColorButton.ForeColor, "NickListOwn" );
				}

				if( nickNotifyColorButton.ForeColor != owner.Client.Config.GetColor( "NickListNotify" ) )
				{
					owner.Client.Config.SetColor( nickNotifyColorButton.ForeColor, "NickListNotify" );
				}

				if( nickIgnoreColorButton.ForeColor != owner.Client.Config.GetColor( "NickListIgnore" ) )
				{
					owner.Client.Config.SetColor( nickIgnoreColorButton.ForeColor, "NickListIgnore" );
				}

				if( highlightColorButton.ForeColor != owner.Client.Config.GetColor( "Highlight" ) )
				{
					owner.Client.Config.SetColor( highlightColorButton.ForeColor, "Highlight" );
				}

				if( nickHighlightColorButton.ForeColor != owner.Client.Config.GetColor( "NickHighlight" ) )
				{
					owner.Client.Config.SetColor( nickHighlightColorButton.ForeColor, "NickHighlight" );
				}

				if( transparentColorButton.ForeColor != owner.Client.Config.GetColor( "Transparent" ) )
				{
					owner.Client.Config.SetColor( transparentColorButton.ForeColor, "Transparent" );
				}

				// object.Equals copes with a null on either side and compares Font values rather
				// than references.
				if( !object.Equals( ApplyButton.Font, owner.Client.Config.GetFont( "Tab" ) ) )
				{
					owner.Client.Config.SetFont( ApplyButton.Font, "Tab" );
				}

				if( !object.Equals( titleFontButton.Font, owner.Client.Config.GetFont( "Title" ) ) )
				{
					owner.Client.Config.SetFont( titleFontButton.Font, "Title" );
				}

				if( !object.Equals( treeFontButton.Font, owner.Client.Config.GetFont( "Tree" ) ) )
				{
					owner.Client.Config.SetFont( treeFontButton.Font, "Tree" );
				}

				if( !object.Equals( notifyFontButton.Font, owner.Client.Config.GetFont( "Notify" ) ) )
				{
					owner.Client.Config.SetFont( notifyFontButton.Font, "Notify" );
				}

				if( !object.Equals( ignoreFontButton.Font, owner.Client.Config.GetFont( "Ignore" ) ) )
				{
					owner.Client.Config.SetFont( ignoreFontButton.Font, "Ignore" );
				}

				if( !object.Equals( browserFontButton.Font, owner.Client.Config.GetFont( "Browser" ) ) )
				{
					owner.Client.Config.SetFont( browserFontButton.Font, "Browser" );
				}

				if( !object.Equals( filesFontButton.Font, owner.Client.Config.GetFont( "Files" ) ) )
				{
					owner.Client.Config.SetFont( filesFontButton.Font, "Files" );
				}

				if( !object.Equals( inputFontButton.Font, owner.Client.Config.GetFont( "Input" ) ) )
				{
					owner.Client.Config.SetFont( inputFontButton.Font, "Input" );
				}

				if( !object.Equals( statusFontButton.Font, owner.Client.Config.GetFont( "Status" ) ) )
				{
					owner.Client.Config.SetFont( statusFontButton.Font, "Status" );
				}

				if( !object.Equals( channelFontButton.Font, owner.Client.Config.GetFont( "Channel" ) ) )
				{
					owner.Client.Config.SetFont( channelFontButton.Font, "Channel" );
				}

				if( !object.Equals( nickListFontButton.Font, owner.Client.Config.GetFont( "NickList" ) ) )
				{
					owner.Client.Config.SetFont( nickListFontButton.Font, "NickList" );
				}

				if( !object.Equals( queryFontButton.Font, owner.Client.Config.GetFont( "Query" ) ) )
				{
					owner.Client.Config.SetFont( queryFontButton.Font, "Query" );
				}

				if( !object.Equals( channelListFontButton.Font, owner.Client.Config.GetFont( "ChannelList" ) ) )
				{
					owner.Client.Config.SetFont( channelListFontButton.Font, "ChannelList" );
				}

				if( !object.Equals( linkListFontButton.Font, owner.Client.Config.GetFont( "LinkList" ) ) )
				{
					owner.Client.Config.SetFont( linkListFontButton.Font, "LinkList" );
				}

				if( !object.Equals( chatFontButton.Font, owner.Client.Config.GetFont( "Chat" ) ) )
				{
					owner.Client.Config.SetFont( chatFontButton.Font, "Chat" );
				}

				if( !object.Equals( userWindowFontButton.Font, owner.Client.Config.GetFont( "UserWindow" ) ) )
				{
					owner.Client.Config.SetFont( userWindowFontButton.Font, "UserWindow" );
				}

				if( !object.Equals( transfersFontButton.Font, owner.Client.Config.GetFont( "Transfers" ) ) )
				{
					owner.Client.Config.SetFont( transfersFontButton.Font, "Transfers" );
				}

				if( !object.Equals( rawFontButton.Font, owner.Client.Config.GetFont( "Raw" ) ) )
				{
					owner.Client.Config.SetFont( rawFontButton.Font, "Raw" );
				}

				if( !object.Equals( eventsFontButton.Font, owner.Client.Config.GetFont( "Events" ) ) )
				{
					owner.Client.Config.SetFont( eventsFontButton.Font, "Events" );
				}

				if( !object.Equals( urlFontButton.Font, owner.Client.Config.GetFont( "URL" ) ) )
				{
					owner.Client.Config.SetFont( urlFontButton.Font, "URL" );
				}

				// Per sound slot: a checked default radio stores null; otherwise a chosen file
				// stores its path. With neither, the text still reads "Other" and the stored value
				// is left as it was.
				if( defaultSoundRadio1.Checked && owner.Client.Config.FileSoundOne != null )
				{
					owner.Client.Config.FileSoundOne = null;
				}
				else if( !defaultSoundRadio1.Checked && soundFileButton1.Text != "Other" && soundFileButton1.Text != owner.Client.Config.FileSoundOne )
				{
					owner.Client.Config.FileSoundOne = soundFileButton1.Text;
				}

				if( defaultSoundRadio2.Checked && owner.Client.Config.FileSoundTwo != null )
				{
					owner.Client.Config.FileSoundTwo = null;
				}
				else if( !defaultSoundRadio2.Checked && soundFileButton2.Text != "Other" && soundFileButton2.Text != owner.Client.Config.FileSoundTwo )
				{
					owner.Client.Config.FileSoundTwo = soundFileButton2.Text;
				}

				if( defaultSoundRadio3.Checked && owner.Client.Config.FileSoundThree != null )
				{
					owner.Client.Config.FileSoundThree = null;
				}
				else if( !defaultSoundRadio3.Checked && soundFileButton3.Text != "Other" && soundFileButton3.Text != owner.Client.Config.FileSoundThree )
				{
					owner.Client.Config.FileSoundThree = soundFileButton3.Text;
				}

				if( defaultSoundRadio4.Checked && owner.Client.Config.FileSoundFour != null )
				{
					owner.Client.Config.FileSoundFour = null;
				}
				else if( !defaultSoundRadio4.Checked && soundFileButton4.Text != "Other" && soundFileButton4.Text != owner.Client.Config.FileSoundFour )
				{
					owner.Client.Config.FileSoundFour = soundFileButton4.Text;
				}

				if( defaultSoundRadio5.Checked && owner.Client.Config.FileSoundFive != null )
				{
					owner.Client.Config.FileSoundFive = null;
				}
				else if( !defaultSoundRadio5.Checked && soundFileButton5.Text != "Other" && soundFileButton5.Text != owner.Client.Config.FileSoundFive )
				{
					owner.Client.Config.FileSoundFive = soundFileButton5.Text;
				}

				if( defaultSoundRadio6.Checked && owner.Client.Config.FileSoundSix != null )
				{
					owner.Client.Config.FileSoundSix = null;
				}
				else if( !defaultSoundRadio6.Checked && soundFileButton6.Text != "Other" && soundFileButton6.Text != owner.Client.Config.FileSoundSix )
				{
					owner.Client.Config.FileSoundSix = soundFileButton6.Text;
				}

				if( owner.Client.Config.PcSpeaker != pcSpeakerRadio.Checked )
				{
					owner.Client.Config.PcSpeaker = pcSpeakerRadio.Checked;
				}

				// Each alarm stores its combo index combined with its side flag through
				// WithSideFlag. It is written only when that combined value changed.
				if( owner.Client.Config.GetAlarmNewData() != IrcControl.ConfigStore.AlarmKind.WithSideFlag( pageAlarmCombo.SelectedIndex, pageAlarmSideCheck.Checked ) )
				{
					owner.Client.Config.SetAlarmNewData( IrcControl.ConfigStore.AlarmKind.WithSideFlag( pageAlarmCombo.SelectedIndex, pageAlarmSideCheck.Checked ) );
				}

				if( owner.Client.Config.AlarmHighlight != IrcControl.ConfigStore.AlarmKind.WithSideFlag( highlightAlarmCombo.SelectedIndex, highlightAlarmSideCheck.Checked ) )
				{
					owner.Client.Config.AlarmHighlight = IrcControl.ConfigStore.AlarmKind.WithSideFlag( highlightAlarmCombo.SelectedIndex, highlightAlarmSideCheck.Checked );
				}

				if( owner.Client.Config.AlarmNotice != IrcControl.ConfigStore.AlarmKind.WithSideFlag( noticeAlarmCombo.SelectedIndex, noticeAlarmSideCheck.Checked ) )
				{
					owner.Client.Config.AlarmNotice = IrcControl.ConfigStore.AlarmKind.WithSideFlag( noticeAlarmCombo.SelectedIndex, noticeAlarmSideCheck.Checked );
				}

				if( owner.Client.Config.AlarmDisconnected != IrcControl.ConfigStore.AlarmKind.WithSideFlag( disconnectedAlarmCombo.SelectedIndex, disconnectedAlarmSideCheck.Checked ) )
				{
					owner.Client.Config.AlarmDisconnected = IrcControl.ConfigStore.AlarmKind.WithSideFlag( disconnectedAlarmCombo.SelectedIndex, disconnectedAlarmSideCheck.Checked );
				}

				if( owner.Client.Config.AlarmInvited != IrcControl.ConfigStore.AlarmKind.WithSideFlag( invitedAlarmCombo.SelectedIndex, invitedAlarmSideCheck.Checked ) )
				{
					owner.Client.Config.AlarmInvited = IrcControl.ConfigStore.AlarmKind.WithSideFlag( invitedAlarmCombo.SelectedIndex, invitedAlarmSideCheck.Checked );
				}

				if( owner.Client.Config.AlarmKicked != IrcControl.ConfigStore.AlarmKind.WithSideFlag( kickedAlarmCombo.SelectedIndex, kickedAlarmSideCheck.Checked ) )
				{
					owner.Client.Config.AlarmKicked = IrcControl.ConfigStore.AlarmKind.WithSideFlag( kickedAlarmCombo.SelectedIndex, kickedAlarmSideCheck.Checked );
				}

				if( owner.Client.Config.AlarmNewQuery != IrcControl.ConfigStore.AlarmKind.WithSideFlag( newQueryAlarmCombo.SelectedIndex, newQueryAlarmSideCheck.Checked ) )
				{
					owner.Client.Config.AlarmNewQuery = IrcControl.ConfigStore.AlarmKind.WithSideFlag( newQueryAlarmCombo.SelectedIndex, newQueryAlarmSideCheck.Checked );
				}

				if( owner.Client.Config.AlarmNotifyOnline != IrcControl.ConfigStore.AlarmKind.WithSideFlag( notifyOnlineAlarmCombo.SelectedIndex, notifyOnlineAlarmSideCheck.Checked ) )
				{
					owner.Client.Config.AlarmNotifyOnline = IrcControl.ConfigStore.AlarmKind.WithSideFlag( notifyOnlineAlarmCombo.SelectedIndex, notifyOnlineAlarmSideCheck.Checked );
				}

				if( owner.Client.Config.AlarmNotifyOffline != IrcControl.ConfigStore.AlarmKind.WithSideFlag( notifyOfflineAlarmCombo.SelectedIndex, notifyOfflineAlarmSideCheck.Checked ) )
				{
					owner.Client.Config.AlarmNotifyOffline = IrcControl.ConfigStore.AlarmKind.WithSideFlag( notifyOfflineAlarmCombo.SelectedIndex, notifyOfflineAlarmSideCheck.Checked );
				}

				// Fixed false: this alarm has no side check.
				if( owner.Client.Config.AlarmChatRequest != IrcControl.ConfigStore.AlarmKind.WithSideFlag( chatRequestAlarmCombo.SelectedIndex, false ) )
				{
					owner.Client.Config.AlarmChatRequest = IrcControl.ConfigStore.AlarmKind.WithSideFlag( chatRequestAlarmCombo.SelectedIndex, false );
				}

				if( owner.Client.Config.AlarmChatDisconnected != IrcControl.ConfigStore.AlarmKind.WithSideFlag( chatDisconnectedAlarmCombo.SelectedIndex, chatDisconnectedAlarmSideCheck.Checked ) )
				{
					owner.Client.Config.AlarmChatDisconnected = IrcControl.ConfigStore.AlarmKind.WithSideFlag( chatDisconnectedAlarmCombo.SelectedIndex, chatDisconnectedAlarmSideCheck.Checked );
				}

				if( owner.Client.Config.AlarmReceiveRequest != IrcControl.ConfigStore.AlarmKind.WithSideFlag( receiveRequestAlarmCombo.SelectedIndex, false ) )
				{
					owner.Client.Config.AlarmReceiveRequest = IrcControl.ConfigStore.AlarmKind.WithSideFlag( receiveRequestAlarmCombo.SelectedIndex, false );
				}

				if( owner.Client.Config.AlarmReceiveDone != IrcControl.ConfigStore.AlarmKind.WithSideFlag( receiveDoneAlarmCombo.SelectedIndex, receiveDoneAlarmSideCheck.Checked ) )
				{
					owner.Client.Config.AlarmReceiveDone = IrcControl.ConfigStore.AlarmKind.WithSideFlag( receiveDoneAlarmCombo.SelectedIndex, receiveDoneAlarmSideCheck.Checked );
				}

				if( owner.Client.Config.AlarmSendDone != IrcControl.ConfigStore.AlarmKind.WithSideFlag( sendDoneAlarmCombo.SelectedIndex, sendDoneAlarmSideCheck.Checked ) )
				{
					owner.Client.Config.AlarmSendDone = IrcControl.ConfigStore.AlarmKind.WithSideFlag( sendDoneAlarmCombo.SelectedIndex, sendDoneAlarmSideCheck.Checked );
				}

				// Both ends of the listening port range come from their own boxes and are saved
				// independently.
				if( owner.Client.Config.ListeningPortFirst != (int)MinimumUpDown.Value )
				{
					owner.Client.Config.ListeningPortFirst = (int)MinimumUpDown.Value;
				}

				if( owner.Client.Config.ListeningPortLast != (int)MaximumUpDown.Value )
				{
					owner.Client.Config.ListeningPortLast = (int)MaximumUpDown.Value;
				}

				if( owner.Client.Config.GetHostAddress() != hostAddressBox.Text )
				{
					owner.Client.Config.SetHostAddress( hostAddressBox.Text );
				}

				if( owner.Client.Config.ActionChatRequest != chatRequestActionCombo.SelectedIndex )
				{
					owner.Client.Config.ActionChatRequest = chatRequestActionCombo.SelectedIndex;
				}

				if( owner.Client.Config.GetDccServer() != connectedCheck.Checked )
				{
					owner.Client.Config.SetDccServer( connectedCheck.Checked );
				}

				if( owner.Client.Config.GetDccServerPort() != (int)retryLimitUpDown.Value )
				{
					owner.Client.Config.SetDccServerPort( (int)retryLimitUpDown.Value );
				}

				if( owner.Client.Config.GetDccServerChat() != secureModeCheck.Checked )
				{
					owner.Client.Config.SetDccServerChat( secureModeCheck.Checked );
				}

				if( owner.Client.Config.GetDccServerSend() != compressedCheck.Checked )
				{
					owner.Client.Config.SetDccServerSend( compressedCheck.Checked );
				}

				if( owner.Client.Config.ActionReceiveRequest != receiveRequestActionCombo.SelectedIndex )
				{
					owner.Client.Config.ActionReceiveRequest = receiveRequestActionCombo.SelectedIndex;
				}

				// Same empty-to-null rule as the log folder: an empty receive or send folder is
				// stored as null.
				if( owner.Client.Config.GetInFolder() != inFolderButton.Text )
				{
					owner.Client.Config.SetInFolder( ( inFolderButton.Text != "" ) ? inFolderButton.Text : null );
				}

				if( owner.Client.Config.GetOutFolder() != outFolderButton.Text )
				{
					owner.Client.Config.SetOutFolder( ( outFolderButton.Text != "" ) ? outFolderButton.Text : null );
				}

				if( owner.Client.Config.TransfersClearCompleted != allowReconnectCheck.Checked )
				{
					owner.Client.Config.TransfersClearCompleted = allowReconnectCheck.Checked;
				}

				if( owner.Client.Config.TransfersClearIncomplete != mutedCheck.Checked )
				{
					owner.Client.Config.TransfersClearIncomplete = mutedCheck.Checked;
				}

				if( owner.Client.Config.TransfersTimeout != (int)levelUpDown.Value )
				{
					owner.Client.Config.TransfersTimeout = (int)levelUpDown.Value;
				}

				owner.Client.Config.SetGroup( "DoubleClick", doubleClickBox.Lines );
				owner.Client.Config.SetGroup( "Alias", aliasBox.Lines );
				owner.Client.Config.SetGroup( "OnStart", onStartBox.Lines );

				// The lock password is checked only after every other setting has been pushed to
				// Config. A mismatch keeps those changes and WriteConfig below still runs; only
				// the close is cancelled.
				if( lockPasswordBox.Text != lockConfirmBox.Text )
				{
					System.Windows.Forms.MessageBox.Show( "Lock password & confirm don't match !" );
					closeAfterSave = false;
				}
				else if( owner.Client.Config.LockCode == 0 )
				{
					// With no lock yet, an empty box leaves the code at zero, so saving without a
					// password never creates a lock.
					if( lockPasswordBox.Text != "" )
					{
						// Config receives the value from IrcControl.LockCode, not the typed text.
						owner.Client.Config.LockCode = IrcControl.LockCode( lockPasswordBox.Text );
					}
				}
				else if( lockPasswordBox.Text == "" )
				{
					// An empty box with a stored code removes the lock. Zero is the value the lock
					// and lock-fields buttons treat as no password.
					owner.Client.Config.LockCode = 0;
				}
				else if( owner.Client.Config.LockCode.ToString() != lockPasswordBox.Text )
				{
					// When the box text equals the stored code written as digits, the code is
					// kept; any other text goes through IrcControl.LockCode and replaces it.
					owner.Client.Config.LockCode = IrcControl.LockCode( lockPasswordBox.Text );
				}

				if( owner.Client.Config.LockOnStart != lockOnStartCheck.Checked )
				{
					owner.Client.Config.LockOnStart = lockOnStartCheck.Checked;
				}

				owner.Client.Config.SetGroup( "Disable", disableBox.Lines );

				if( owner.Client.Config.BrowserInternal != internalBrowserCheck.Checked )
				{
					owner.Client.Config.BrowserInternal = internalBrowserCheck.Checked;
				}

				if( owner.Client.Config.GetBrowserShowFavorites() != notifyOnStartCheck.Checked )
				{
					owner.Client.Config.SetBrowserShowFavorites( notifyOnStartCheck.Checked );
				}

				if( owner.Client.Config.GetBrowserShowStatusBar() != notifyOnMessageCheck.Checked )
				{
					owner.Client.Config.SetBrowserShowStatusBar( notifyOnMessageCheck.Checked );
				}

				if( owner.Client.Config.GetBrowserSortFavoritesByName() != notifyOnErrorCheck.Checked )
				{
					owner.Client.Config.SetBrowserSortFavoritesByName( notifyOnErrorCheck.Checked );
				}

				if( owner.Client.Config.GetFilesShowLocation() != loggingCheck.Checked )
				{
					owner.Client.Config.SetFilesShowLocation( loggingCheck.Checked );
				}

				if( owner.Client.Config.GetFilesShowTree() != debugModeCheck.Checked )
				{
					owner.Client.Config.SetFilesShowTree( debugModeCheck.Checked );
				}

				if( owner.Client.Config.GetFilesShowStatusBar() != verboseCheck.Checked )
				{
					owner.Client.Config.SetFilesShowStatusBar( verboseCheck.Checked );
				}

				if( owner.Client.Config.GetFilesTrueIcons() != reconnectCheck.Checked )
				{
					owner.Client.Config.SetFilesTrueIcons( reconnectCheck.Checked );
				}

				if( owner.Client.Config.WhoisOnQuery != hiddenCheck.Checked )
				{
					owner.Client.Config.WhoisOnQuery = hiddenCheck.Checked;
				}

				if( owner.Client.Config.NewQueryToBack != newQueryToBackCheck.Checked )
				{
					owner.Client.Config.NewQueryToBack = newQueryToBackCheck.Checked;
				}

				if( owner.Client.Config.ConfirmExit != autoHideCheck.Checked )
				{
					owner.Client.Config.ConfirmExit = autoHideCheck.Checked;
				}

				if( owner.Client.Config.SocketKeepAlive != boldCheck.Checked )
				{
					owner.Client.Config.SocketKeepAlive = boldCheck.Checked;
				}

				if( owner.Client.Config.SaveOnExit != italicCheck.Checked )
				{
					owner.Client.Config.SaveOnExit = italicCheck.Checked;
				}

				// The combo's index itself is stored as the host mask level.
				if( owner.Client.Config.HostMaskLevel != offsetCombo.SelectedIndex )
				{
					owner.Client.Config.HostMaskLevel = offsetCombo.SelectedIndex;
				}

				if( owner.Client.Config.WhoOnJoinLimit != (int)stepUpDown.Value )
				{
					owner.Client.Config.WhoOnJoinLimit = (int)stepUpDown.Value;
				}

				// Runs on both Save and OK, and also after a lock password mismatch, so everything
				// set above is written even when the form stays open.
				owner.Client.Config.WriteConfig( IrcControl.NamesText );

				// Only OK closes; Save keeps the form open with the values it just applied.
				if( closeAfterSave )
				{
					this.Dispose();
					owner.Client.optionsWindow = null;
				}
			}
		}
	}
}
