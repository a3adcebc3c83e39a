using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Threading;
using System.Resources;
using System.Net.Sockets;
using System.Security.Cryptography;

namespace CALVOLIO
{
	public partial class IrcControl : System.Windows.Forms.UserControl
	{
		//////////////////////////////////
		// Userlist class
		//////////////////////////////////
		#region Userlist class

		public partial class ConfigStore
		{
			//////////////////////////////////
			// UserFlag class
			//////////////////////////////////

			public partial class AlarmKind
			{
				public static string DescribeFlags( int flags )
				{
				// returns the string representation of the alarm flags
					StringBuilder text = new StringBuilder();

					if( HasStyle(flags) )
					{
						if( text.Length > 0 ) text.Append(' ');
						text.Append("Sound");
						switch ( GetStyle(flags) )
						{
							// A style value outside 1 to 6 is still written as "One", so parsing
							// this text back gives 1.
							default:
							case 1:
								text.Append("One");
								break;
							case 2:
								text.Append("Two");
								break;
							case 3:
								text.Append("Three");
								break;
							case 4:
								text.Append("Four");
								break;
							case 5:
								text.Append("Five");
								break;
							case 6:
								text.Append("Six");
								break;
						}
					}
					if( HasSideFlag(flags) )
					{
						if( text.Length > 0 ) text.Append(' ');
						text.Append("Blink");
					}

					if( text.Length > 0 ) return text.ToString();
					else return "None";
				}
				public static int ParseFlags( string text )
				{
				// returns the bitmask representation of the alarm flags
					int flags = 0;
					int index;

					if( text == null ) return 0;
					if( text == "" ) return 0;

					index = text.IndexOf("Sound");
					if( index != -1 )
					{
						// Skips the five letters of "Sound", so the style name has to follow it
						// directly, as in "SoundTwo Blink".
						index += 5;
						if( index < text.Length )
						{
							if( string.Compare(text, index, "One", 0, 3, true) == 0 )
							{
								flags = 1;
							}
							else if( string.Compare(text, index, "Two", 0, 3, true) == 0 )
							{
								flags = 2;
							}
							else if( string.Compare(text, index, "Three", 0, 5, true) == 0 )
							{
								flags = 3;
							}
							else if( string.Compare(text, index, "Four", 0, 4, true) == 0 )
							{
								flags = 4;
							}
							else if( string.Compare(text, index, "Five", 0, 4, true) == 0 )
							{
								flags = 5;
							}
							else if( string.Compare(text, index, "Six", 0, 3, true) == 0 )
							{
								flags = 6;
							}
						}
					}

					index = text.IndexOf("Blink");
					// Bit 8 is the blink flag. It is set independently of the sound style, which
					// occupies the low three bits (values 1 to 6).
					if( index != -1 ) flags |= 8;

					return flags;
				}
				public static int MergeBlink( int flags, int change )
				{
				// toggles the blink flag or the sound style given in change on the flags
					if( HasSideFlag(change) )
					{
						if( HasSideFlag(flags) ) flags &= ~8;
						else flags |= 8;
					}
					else if( HasStyle(change) )
					{
						// Choosing the style that is already set turns sound off (style 0).
						// Choosing another style replaces it. The blink bit is kept in both cases.
						if( GetStyle(flags) == GetStyle(change) ) flags &= ~7;
						else
						{
							flags &= ~7;
							flags |= change & 7;
						}
					}

					return flags;
				}
			}

			//////////////////////////////////
			// DefaultRole class
			//////////////////////////////////

			public class ActionKind
			{
				public const int Ask = 0;
				public const int Accept = 1;
				public const int Refuse = 2;
				public const int Ignore = 3;

				public static string ToName( int kind )
				{
				// Default role to string
					switch ( kind )
					{
						case 0:		// DEFAULT_ROLE_ASK
							return "Ask";

						case 1:		// DEFAULT_ROLE_ACCEPT
							return "Accept";

						case 2:		// DEFAULT_ROLE_REFUSE
							return "Refuse";

						case 3:		// DEFAULT_ROLE_IGNORE
							return "Ignore";

						// Unknown values give null, and FromName returns -1 for unknown names, so
						// callers must check for both.
						default:
							return null;
					}
				}
				public static int FromName( string name )
				{
				// String to Default role
					if( string.Compare(name, "Ask", true) == 0 ) return 0;	// Ask
					if( string.Compare(name, "Accept", true) == 0 ) return 1;	// Accept
					if( string.Compare(name, "Refuse", true) == 0 ) return 2;	// Refuse
					if( string.Compare(name, "Ignore", true) == 0 ) return 3;	// Ignore

					return -1;
				}
			}

			//////////////////////////////////
			// MatchFlag class
			//////////////////////////////////

			public class HostMaskLevelKind
			{
				public const int Nick = 0;
				public const int User = 1;
				public const int Host = 2;

				public static string FieldName( int level )
				{
				// MatchFlag to string
					switch ( level )
					{
						case 0:		// MATCH_FLAG_NICK
							return "Nick";

						case 1:		// MATCH_FLAG_USER
							return "User";

						case 2:		// MATCH_FLAG_HOST
							return "Host";

						default:
							return null;
					}
				}
				public static int FieldIndex( string name )
				{
				// String to MatchFlag
					if( string.Compare(name, "Nick", true) == 0 ) return 0;	// NICK
					if( string.Compare(name, "User", true) == 0 ) return 1;	// USER
					if( string.Compare(name, "Host", true) == 0 ) return 2;	// HOST

					return -1;
				}
			}

			//////////////////////////////////
			// UserlistBlock class
			//////////////////////////////////

			public class ConfigValue
			{
				public string Label;				// block label
				public ArrayList Items;

				public ConfigValue( string label )
				{
					Label = label;
					Items = new ArrayList();
				}
				public void Release()
				{
				// Gets rid of the block members
					if( Items != null )
					{
						// Label is cleared only when Items was non-null, so a second Release does
						// nothing.
						Items.Clear();
						Items = null;
						Label = null;
					}
				}
			}
		}

		#endregion

		//////////////////////////////////
		// ClientQueue structure
		//////////////////////////////////
		#region ClientQueue structure

		internal partial class DialogQueue
		{
			public class DialogRequest
			{
				public class RequestKind
				{
					public const int Default = 0;
					public const int Text = 1;			// text box
					public const int Save = 2;			// save file
					public const int BrowseFolder = 3;	// folder
					public const int OpenFiles = 4;		// multi-open
					public const int OpenFile = 5;
					public const int Prompt = 6;
				}

				public CALVOLIO.IrcControl.ClientContext Owner;	// client interface
				public int Kind;						// type of client request
				public string Title;					// title of dialog
				public string SelectedPath;				// initial text, path or file name
				public string Extra1;					// label for button 0
				public string Extra2;					// label for button 1
				public string Extra3;					// label for button 2
				public CALVOLIO.IrcControl.CommandLine Argument;	// arguments for output
				public string Command1;					// command for button 0
				public int Offset1;						// command offset for button 0
				public string Command2;					// command for button 1
				public int Offset2;						// command offset for button 1
				public string Command3;					// command for button 2
				public int Offset3;						// command offset for button2
				public bool Done;						// if the dialog for the queued client has been started

				public DialogRequest( CALVOLIO.IrcControl.ClientContext owner, int kind, string title, string txt, string b1, string b2, string b3, CALVOLIO.IrcControl.CommandLine arg, string cmd1, int off1, string cmd2, int off2, string cmd3, int off3 )
				{
					Owner = owner;

					Kind = kind;

					Title = title;
					SelectedPath = txt;
					Extra1 = b1;
					Extra2 = b2;
					Extra3 = b3;

					// The arguments are cloned so that Release can clear this copy without
					// touching the caller's CommandLine.
					Argument = ( arg == null ? null : arg.Clone() );

					Command1 = cmd1;
					Offset1 = off1;

					Command2 = cmd2;
					Offset2 = off2;

					Command3 = cmd3;
					Offset3 = off3;

					Done = false;
				}
				public void Release()
				{
					Owner = null;

					Title = null;
					SelectedPath = null;
					Extra1 = null;
					Extra2 = null;
					Extra3 = null;

					if( Argument != null )
					{
						Argument.Clear();
						Argument = null;
					}

					Command1 = null;
					Command2 = null;
					Command3 = null;
				}
			}

			public static ArrayList pending = null;
			public const int QueueLimit = 30;	// the largest number of queued dialogs

			public static void Enqueue( ClientContext owner, int kind, string title, string text, string b1, string b2, string b3, CommandLine arg, string cmd1, int off1, string cmd2, int off2, string cmd3, int off3 )
			{
				// While trayMenuState is non-null, new requests are dropped, not queued, and the
				// queue is not processed.
				if( trayMenuState != null ) return;

				if( pending == null ) pending = new ArrayList();

				// Once the queue holds QueueLimit requests, further requests are silently
				// discarded, but processing is still attempted.
				if( pending.Count < DialogQueue.QueueLimit ) pending.Add( new DialogQueue.DialogRequest(owner, kind, title, text, b1, b2, b3, arg, cmd1, off1, cmd2, off2, cmd3, off3) );

				DialogQueue.ProcessQueue();
			}
			public static void ProcessQueue()
			{
				// Only the head request is handled. Requests whose owner has detached are removed
				// without running anything, and the loop moves on to the next one.
				while ( pending != null && pending.Count > 0 )
				{
					DialogRequest request = (DialogRequest)pending[0];

					if( request.Owner.IsAttached() == false )	// client destroyed
					{
						pending.Remove( request );
					}
					else
					{
						// Done marks the head request as already showing. Reentrant calls stop
						// here, so two dialogs are never opened for the same request.
						if( request.Done ) break;	// this dialog is currently happening
						request.Done = true;

						switch( request.Kind )
						{
							case 0:	// buttons only
							case 1:	// textbox
							case 6:	// prompt
								// The text prompt is not modal, so this returns at once. The form
								// is expected to finish the request, which calls ProcessQueue
								// again.
								new CALVOLIO.TextPromptForm( request );	// starts a textbox dialog and exits this routine
								return;		// calling processqueued again after textbox ends

							case 3:	// folder browser blocks
							{
								FolderBrowserDialog dialog;
								dialog = new FolderBrowserDialog();
								dialog.Description = request.Title;
								if( request.SelectedPath != null ) dialog.SelectedPath = request.SelectedPath;
								else if( request.Owner.Irc.Config.GetBaseFolder() != null && Directory.Exists(request.Owner.Irc.Config.GetBaseFolder()) )
									dialog.SelectedPath = request.Owner.Irc.Config.GetBaseFolder();
								else
								{
									try
									{
										// GetCurrentDirectory can throw. On failure the dialog
										// keeps its default start folder.
										dialog.SelectedPath = Directory.GetCurrentDirectory();
									}
									catch {}
								}

								// Folder and file dialogs are modal, so the request is completed
								// right after ShowDialog. Complete then calls ProcessQueue
								// recursively for the next request.
								if( dialog.ShowDialog() == DialogResult.OK )
								{
									string folder;
									// A separator is appended unless one is already there, so the
									// command always receives a folder path ending in a separator,
									// e.g. "C:\logs" becomes "C:\logs\".
									folder = (dialog.SelectedPath.EndsWith(Path.DirectorySeparatorChar.ToString()) || dialog.SelectedPath.EndsWith(Path.AltDirectorySeparatorChar.ToString()) ? dialog.SelectedPath : dialog.SelectedPath + Path.DirectorySeparatorChar);
									DialogQueue.SendResult( request, 1, folder );
								}
								DialogQueue.Complete( request );

								dialog.Dispose();
								break;
							}

							case 2:	// file save dialog blocks
							case 4:	// mulit-file open blocks
							case 5:	// file open blocks
							{
								OpenFileDialog dialog;
								dialog = new OpenFileDialog();
								// Kind 2 (save) also uses an OpenFileDialog. With CheckFileExists
								// false, a name that does not exist yet can still be entered.
								dialog.RestoreDirectory = true;
								if( request.Kind != 2 )
								{
									dialog.Multiselect = request.Kind == 4;
									dialog.CheckFileExists = true;
								}
								else
								{
									dialog.Multiselect = false;
									dialog.CheckFileExists = false;
								}
								if( request.Owner.Irc.Config.GetBaseFolder() != null && Directory.Exists(request.Owner.Irc.Config.GetBaseFolder()) ) dialog.InitialDirectory = request.Owner.Irc.Config.GetBaseFolder();
								else
								{
									try
									{
										dialog.InitialDirectory = Directory.GetCurrentDirectory();
									}
									catch {}
								}
								dialog.Title = request.Title;
								if( request.SelectedPath != null ) dialog.FileName = request.SelectedPath;

								if( dialog.ShowDialog() == DialogResult.OK )
								{
									if( request.Kind == 2 ) DialogQueue.SendResult( request, 1, dialog.FileName );
									else
									{
										StringBuilder names;
										names = new StringBuilder();

										int count;
										count = 0;
										foreach( string fileName in dialog.FileNames )
										{
											// Each selected file is quoted and the names are
											// separated by single spaces, e.g. "a b.txt" "c.txt",
											// so a CommandLine built with quotes enabled splits
											// them back into words.
											if( count > 0 ) names.Append(' ');
											names.Append('"');
											names.Append(fileName);
											names.Append('"');
											count++;
										}

										DialogQueue.SendResult( request, 1, names.ToString() );
									}
								}
								DialogQueue.Complete( request );

								dialog.Dispose();
								break;
							}
						}
						break;
					}
				}
			}
			public static void SendResult( DialogRequest request, int button, string text )
			{
				// Buttons are matched against RequestKind values: 3 (BrowseFolder) picks command
				// 3, 2 (Save) picks command 2, and any other value picks command 1. The folder and
				// file dialogs here pass 1; TextPromptForm passes the number of its button.
				request.Owner.Irc.ExecuteLines( request.Argument, request.Owner, text, (button == DialogRequest.RequestKind.BrowseFolder ? request.Command3 : ( button == DialogRequest.RequestKind.Save ? request.Command2 : request.Command1 )), (button == DialogRequest.RequestKind.BrowseFolder ? request.Offset3 : ( button == DialogRequest.RequestKind.Save ? request.Offset2 : request.Offset1 )) );
			}
			public static void Complete( DialogRequest request )
			{
				// The request must be removed before ProcessQueue runs again; otherwise its Done
				// flag would stop the loop at the head.
				pending.Remove( request );
				request.Release();
				DialogQueue.ProcessQueue();
			}
			public static void ClearQueue()
			{
				if( pending != null )
				{
					foreach( DialogRequest request in pending )
					{
						request.Release();
					}
					pending.Clear();
					pending = null;
				}
			}
		}

		#endregion

		#region RChooserStruct structure

		internal partial class MenuSection
		{
			public class MenuEntry
			{
				public int Indent;				// the number of leading spaces
				public string SubmenuName;		// the name of the config block this entry expands to
				public string Condition;		// the match condition of entry
				public string Text;				// the menu item text
				public string Parameter;		// the command parameter

				public MenuItem Item;
				public ArrayList Children;

				public MenuEntry( string line )
				{
					Indent = 0;
					SubmenuName = null;

					int pos;

					int end;

					int length;
					length = line.Length;

					bool conditionIsText;		// the condition has no closing !
					conditionIsText = false;

					// Leading spaces set the nesting depth. BuildMenu indexes a 20-entry level
					// array with Indent, so depth must stay below 20.
					for ( pos = 0; pos < length; pos++ )
					{
						if( line[pos] != ' ' ) break;
						Indent++;
					}
					if( pos < length && line[pos] == '!' )
					{
						pos++;
						if( pos < length )
						{
							// The search starts one character past the opening '!', so a condition
							// is never empty: "!!x" searches from the second '!'.
							end = line.IndexOf("!", pos+1);
							if( end != -1 )
							{
								Condition = line.Substring(pos, end-pos);
								pos = end+1;
							}
							else conditionIsText = true;
						}
						else conditionIsText = true;	// no closing !, must be part of namestring
					}
					else
					{
						Condition = null;
					}

					// Text ends at the first space and everything after it is the parameter, so
					// menu text cannot contain spaces. A trailing single space gives a null
					// parameter.
					end = line.IndexOf(" ", pos);		// checking for a parameter
					if( end != -1 )
					{
						Text = line.Substring(pos, end-pos);
						end++;
						if( end < length ) Parameter = line.Substring(end);
						else Parameter = null;
					}
					else
					{
						Text = line.Substring(pos);
						Parameter = null;
					}

					// When there is no closing '!', the condition is the item text itself, e.g.
					// "!away" gives Text "away" and Condition "away".
					if( conditionIsText ) Condition = Text;

					// A condition in square brackets, e.g. "![ops]!", turns the entry into a
					// reference to the config group "ops". It has no text or condition of its own.
					if( Condition != null && Condition.StartsWith("[") && Condition.EndsWith("]") )
					{			// entry is a config block
						SubmenuName = Condition.Substring(1, Condition.Length-2);
						Condition = null;
						Text = null;
					}

					Item = null;
					Children = null;
				}
				public void ReleaseItems()
				{
				// frees the menuitem and block entries tree in this entry
					if( Item != null )
					{
						Item.MenuItems.Clear();
						Item.Dispose();
						Item = null;
					}

					if( Children != null )
					{
						foreach( MenuEntry child in Children )
						{
							child.ReleaseItems();
						}
						Children.Clear();
						Children = null;
					}
				}
				public void Rebuild()
				{
				// frees the menuitem and block entries tree in this entry and creates new ones
					if( Item != null )
					{
						Item.MenuItems.Clear();
						Item.Dispose();
						Item = null;
					}

					if( Children != null )
					{
						foreach( MenuEntry child in Children )
						{
							child.ReleaseItems();
						}
						Children.Clear();
						Children = null;
					}

					if( SubmenuName == null )
					{
						// Only non-group entries get a MenuItem. Group entries get a Children list
						// instead and have no Item.
						Item = new MenuItem( Text );
					}
					else
					{
						Children = new ArrayList();
					}
				}
			}

			//  evaluates a condition for a client: 0 = enabled, 1 = checked, 2 = disabled
			internal delegate int CommandEvaluator( IrcControl.ClientContext context, bool flag, string section, string condition );

			private IrcControl owner;				// the IRC window
			public string SectionName;			// name of this section

			private IrcControl.ClientContext target;		// client that is being matched for menuitems
			private ArrayList entries;		// menu entries of this section
			private ContextMenu contextMenu;		// the menu that we are adding the list to
			private MenuItem parentItem;		// or the menu item
			private MenuSection.CommandEvaluator evaluator;			// condition evaluator

			public static void LoadSections( IrcControl owner, MenuSection.CommandEvaluator evaluator, ArrayList sections, string fileName )
			{
				if( sections == null ) return;

				string fullName;
				if( owner.Config.GetBaseFolder() != null && Directory.Exists(owner.Config.GetBaseFolder()) )
				{
					// A bare file name is first looked for in the base folder. A name that
					// contains a separator is used as given.
					if( fileName.IndexOfAny(new Char[]{Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar}) == -1 )
					{
						fullName = owner.Config.GetBaseFolder() + fileName;
						if( File.Exists(fullName) ) fileName = fullName;
					}
				}
				if( !File.Exists(fileName) ) return;

				StreamReader reader;	// stream reader for the file
				try
				{
					reader = new StreamReader( fileName, Encoding.Default );
				}
				catch
				{
					return;
				}

				string line;
				MenuSection section;
				while ( reader.Peek() > -1 )
				{
					line = reader.ReadLine();
					if( line != null && line != "" && line[0] != '#' )
					{
						// A header needs at least one character between the brackets; "[]" is
						// skipped.
						if( line.StartsWith("[") && line.Length > 2 && line.EndsWith("]") )	// must at least be 2 chars;
						{
							line = line.Substring(1, line.Length-2);			// chops off []
							section = new MenuSection( owner, evaluator, line );
							section.ReadEntries( reader );
							sections.Add( section );
						}
					}
				}
				reader.Close();
			}

			public MenuSection( IrcControl owner, MenuSection.CommandEvaluator evaluator, string name )
			{
				this.owner = owner;
				SectionName = name;

				target = null;
				entries = new ArrayList();
				this.evaluator = evaluator;

				contextMenu = null;
				parentItem = null;
			}
			public void Clear()
			{
			// frees all the memebers inside
				if( contextMenu != null )
				{
					contextMenu.MenuItems.Clear();
					contextMenu = null;
				}

				if( parentItem != null )
				{
					parentItem.MenuItems.Clear();
					parentItem = null;
				}

				foreach( MenuEntry entry in entries )
				{
					entry.ReleaseItems();
				}
				entries.Clear();
				entries = null;
			}
			public void AddEntry( string line )
			{
				entries.Add( new MenuEntry(line) );
			}
			public void ReadEntries( StreamReader reader )
			{
				string line;
				int next;
				// Reading stops at a line starting with '[' without consuming it, so LoadSections
				// reads that header as the next section.
				while ( (next = reader.Peek()) > -1 && next != '[' )
				{
					// Only one leading space is dropped, which lowers each entry's Indent by one
					// compared with the file.
					if( next == ' ' ) reader.Read();	// gets rid of a space as first character
					line = reader.ReadLine();
					if( line != null && line != "" && line[0] != '#' )	// a comment
					{
						AddEntry( line );
					}
				}
			}
			private MenuEntry BuildMenu( ArrayList list, ContextMenu menu, MenuItem parent )
			{
			// iterates through list, the cached list of menu entries
			// with ArrayLists for blocks, walking down the list of blocks for each entry
				MenuEntry targetmark;	// an entry that has a valid match string
				targetmark = null;

				MenuEntry[] levelmark;	// marks the last menu item added to this level
				levelmark = new MenuEntry[20];
				for( int i = 0; i < 20; i++ ) levelmark[i] = null;

				foreach( MenuEntry entry in list )
				{
					if( entry.SubmenuName != null )	// a config block reference
					{
					// this is a reference to a block defined in the config
					// expand the config block and add members to this ArrayList
						entry.Rebuild();
						ConfigStore.ConfigValue block;
						block = owner.Config.FindGroup( entry.SubmenuName );
						if( block != null )
						{
							foreach( string line in block.Items )
							{
								MenuEntry child;
								child = new MenuEntry( line );
								// "$" in the group reference's parameter is replaced with each
								// child's parameter, e.g. "/msg $" with "hi" gives "/msg hi". A
								// null child parameter makes Replace remove the "$".
								if( entry.Parameter != null && child.Parameter != "" )
									child.Parameter = entry.Parameter.Replace( "$", child.Parameter );
								entry.Children.Add(child);
							}

							// A group at top level, or under a level with no parent item yet, adds
							// its children to the menu being built. Otherwise they go under the
							// last item one indent up.
							if( entry.Indent == 0 || levelmark[entry.Indent-1] == null )
							{
								MenuEntry result;
								result = BuildMenu( entry.Children, menu, parent );
								if( result != null )
								{
									levelmark[0] = result;
									targetmark = entry;
								}
							}
							else
							{
								MenuEntry result;
								result = BuildMenu( entry.Children, null, levelmark[entry.Indent-1].Item );	// recursion indicates branching
								if( result != null )
								{
									levelmark[entry.Indent] = result;
									targetmark = entry;
								}
							}
						}
					}
				// Process match strings
					else
					{
						// An item is rebuilt when it has none, or when a group entry at the same
						// indent matched earlier in this pass, so the later entry replaces it.
						if( entry.Item == null || (targetmark != null && targetmark.Indent == entry.Indent) )
						{
						// no menu item for this node or this is a same level node replacing the
						// previously matched node
							entry.Rebuild();
							if( entry.Parameter != null && entry.Parameter != "" && entry.Item != null )
							{
								// A Click handler is attached only to freshly built items with a
								// non-empty parameter, so reused items keep their existing
								// handler.
								entry.Item.Click += new EventHandler( OnEntryClick );
							}

							if( entry.Indent == 0 || levelmark[entry.Indent-1] == null )
							{
								if( menu != null ) menu.MenuItems.Add( entry.Item );
								else if( parent != null ) parent.MenuItems.Add( entry.Item );
							}
							else
							{
								levelmark[entry.Indent-1].Item.MenuItems.Add( entry.Item );
							}
						}
						else if( entry.Indent == 0 || levelmark[entry.Indent-1] == null )
						{
							if( menu != null ) menu.MenuItems.Add( entry.Item );
							else if( parent != null ) parent.MenuItems.Add( entry.Item );
						}
					// Matching this menu item
						if( entry.Condition != null && evaluator != null )
						{
						// lowest common denomiator in match string
							int start;

							int next, length;

							int state;

							char[] separators;
							separators = new Char[]{'&', '|'};

							// Parts of a condition are joined by '&' and '|', evaluated left to
							// right with no precedence. For '&', any part whose state differs from
							// the first part's state disables the item (2). For '|', a part
							// returning 0 enables it.
							if( (start = entry.Condition.IndexOfAny(separators)) != -1 )
							{
								next = 0;
								length = entry.Condition.Length;
								state = evaluator( target, false, SectionName, entry.Condition.Substring(0, start) );

								start++;
								if( start < length )
								{
									do
									{
										next = entry.Condition.IndexOfAny( separators, start );
										if( next == -1 ) next = length;
										int partState = evaluator( target, false, SectionName, entry.Condition.Substring( start, next-start ) );
										if( entry.Condition[start-1] == '&' && partState != state )
										{
											state = 2;
											break;
										}
										if( entry.Condition[start-1] == '|' && partState == 0 )
										{
											state = partState;
										}
										start = next+1;
									} while ( start < length );
								}
							}
							else
							{
								state = evaluator( target, false, SectionName, entry.Condition );
							}

							// States are 0 = enabled, 1 = checked, 2 = disabled. Any other value
							// leaves the item as it was.
							if( state == 0 )
							{	// none
								entry.Item.Enabled = true;
								entry.Item.Checked = false;
							}
							else if( state == 1 )
							{	// checked
								entry.Item.Enabled = true;
								entry.Item.Checked = true;
							}
							else if( state == 2 )
							{	// exclude
								entry.Item.Enabled = false;
								entry.Item.Checked = false;
							}
						}

						// Records the last plain entry at each depth so that deeper entries can
						// attach to its MenuItem.
						levelmark[entry.Indent] = entry;
					}
				}

				MenuEntry first;
				// Returns the last top-level entry placed, or null when nothing was placed at
				// depth 0. The caller uses this to decide whether a group produced anything.
				first = levelmark[0];

				for( int i = 0; i < 20; i++ ) levelmark[i] = null;
				levelmark = null;

				return first;
			}
			private void RebuildMenu( ClientContext context, ContextMenu menu, MenuItem parent )
			{
			// iterate through each entry until the first is found that contains
			// all the members.  In the case of same depth entries, the last entry encountered
			// wins and is used.

			// free members
				if( contextMenu != null )
				{
					contextMenu.MenuItems.Clear();
					contextMenu = null;
				}
				if( parentItem != null )
				{
					parentItem.MenuItems.Clear();
					parentItem = null;
				}
				// The target menu is cleared before rebuilding, so items from an earlier show are
				// never duplicated.
				if( menu != null ) menu.MenuItems.Clear();
				else if( parent != null ) parent.MenuItems.Clear();

		// Start building new tree
				target = context;
				BuildMenu( entries, menu, parent );
				contextMenu = menu;
				parentItem = parent;
			}
			public void FillMenu( ClientContext context, ContextMenu menu )
			{
		// doesnt' do target = context for thread protection reasons
				RebuildMenu( context, menu, null );
			}
			public void FillMenuItem( ClientContext context, MenuItem parent )
			{
		// doesnt' do target = context for thread protection reasons
				RebuildMenu( context, null, parent );
			}
		}

		#endregion

		//////////////////////////////////
		// commandargs class
		//////////////////////////////////
		#region commandargs class

		internal class CommandLine
		{
			public string[] Words;
			public string[] Rest;
			public int Count;

			public CommandLine( string line, bool quotes, int maxWords )
			{
				int pos;		// char count
				int length;		// strlen( string ) as pass through is done twice ( just so parms CAN
						// be dynamically allocated, as the alternative was unknown, but not very long
						// max command length.

				length = line.Length;

				int letters;
				char ch;
				bool quoted;

				// With maxWords 0, the line is scanned once to count the words so that the arrays
				// can be sized exactly. A null line fails here, before the null check below.
				if( maxWords == 0 )
				{
					for ( pos=0, letters=0; pos < length; pos++ )
					{
					// skip leading space(s)

						while( pos<length && line[pos] == ' ' ) pos++;

						quoted = false;
						for( ; pos < length; pos++ )
						{
							ch = line[pos];
							if( quotes == true && ch == '"' )
							{
								quoted = !quoted;
							}
							else
							{
								if( quoted == false && ch == ' ' )
								{
								// ok, we have a parm we need so lets count
									maxWords++;
									letters = 0;
									break;	// and we're done getting out
								}
								else
								{	// count word letter
									letters++;
								}
							}
						}
					}
					// Counts a final word that has no trailing space.
					if( letters > 0 ) maxWords++;		// don't forget that last parm without space(s) at end
				}

				Words = new string[maxWords];
				Rest = new string[maxWords];
				int[] starts = new int[maxWords];

				Count = 0;

				for( pos=0; pos < maxWords; pos++ )
				{
					starts[pos] = -1;
				}

				if( line == null ) return;	// nothing to process

				StringBuilder word = new StringBuilder();
				for( pos=0; Count < maxWords && pos < length; )
				{
				// skip leading space(s)

					while( pos<length && line[pos] == ' ' ) pos++;

					// Records where each word starts, so Rest[i] holds the original text from word
					// i to the end, quotes included, e.g. for "a b c", Rest[1] is "b c".
					starts[Count] = pos;
					quoted = false;

				// parse out into array
					for( ; pos < length; pos++ )
					{
						ch = line[pos];
						// With quotes enabled, quote marks only toggle grouping and are left out
						// of the word, so "a b" becomes the single word a b.
						if( quotes == true && ch == '"' )
						{
							quoted = !quoted;
						}
						else
						{
							if( quoted == false && ch == ' ' ) // out of while loop
							{
								Words[Count] = word.ToString();
								word = new StringBuilder();
								Count++;
								// Once maxWords words are taken, the rest of the line is ignored
								// except through Rest.
								break;	// back here with pos == index into line for strlen to count
							}
							else
							{
								word.Append(ch);
							}
						}
					}
				}
				if( Count < maxWords && word.Length > 0 )
				{
				// the loop was broken off due to end of line
					Words[Count] = word.ToString();
					Count++;
				}

				// Unused slots are set to empty strings, so callers can index up to maxWords
				// without null checks.
				for( pos=Count; pos < maxWords; pos++ )
				{
					Words[pos] = "";
				}

				for( pos=0; pos<Count; pos++ )
				{
					if( starts[pos] != -1 ) Rest[pos] = line.Substring( starts[pos] );
				}
				for( ; pos < maxWords; pos++ )
				{
					Rest[pos] = "";
				}
			}
			public CommandLine()
			{
				Words = null;
				Rest = null;
				Count = 0;
			}
			public CommandLine Clone()
			{
				CommandLine copy = new CommandLine();

				// Clone needs Words and Rest to be non-null. Calling it after Clear fails.
				copy.Words = new string[ this.Words.Length ];
				this.Words.CopyTo( copy.Words, 0 );

				copy.Rest = new string[ this.Rest.Length ];
				this.Rest.CopyTo( copy.Rest, 0 );

				copy.Count = this.Count;
				return copy;
			}
			public void Clear()
			{
				int i, end;
				if( this.Words != null && this.Rest != null )
				{
					int size = this.Words.Length;
					for( i=0, end=size; i < end; i++ )
					{
						this.Words[i] = null;
						this.Rest[i] = null;
					}
				}
				this.Words = null;
				this.Rest = null;
			}
		}

		#endregion

		//////////////////////////////////
		// hostmask class
		//////////////////////////////////
		#region hostmask class
		private class UserMask
		{
			public string Nick;
			public string User;
			public string Host;

			public UserMask( string mask )		//  nick!user@host
			{
				Nick = null;				// nick
				User = null;				// identuser
				Host = null;				// host

				if( mask != null && mask != "" )
				{
					int bang;
					bang = mask.IndexOf( '!' );
					// Without '!' all fields stay null. A mask with '!' but no '@' sets only Nick.
					if( bang == -1 ) return;

					Nick = mask.Substring( 0, bang );

					int at;
					at = mask.IndexOf( '@', bang );
					if( at == -1 ) return;

					User = mask.Substring( bang+1, at-bang-1 );

					// A mask that ends right after '@' leaves Host null rather than empty.
					if( at+1 >= mask.Length ) return;
					Host = mask.Substring( at + 1 );
				}
			}
		}

		#endregion

		//////////////////////////////////
		// previousmemory class
		//////////////////////////////////
		#region previousmemory class

		internal class InputHistory
		{
			private string[] entries;		// the recently input commands
			private int cursor;				// pointer

			public InputHistory( int size )
			{
				entries = new string[size];

				for( int i=0; i<size; i++ )
				{
					entries[i] = null;
				}
				cursor = 0;
			}
			public void Add( string text )
			{
				if( text == null ) return;
				if( text == "" ) return;

				// The newest entry is at index 0 and the oldest is dropped once the array is full.
				// Adding resets browsing to the newest entry.
				for( int i=entries.Length-1; i>0; i-- ) entries[i] = entries[i-1];
				entries[0] = text;
				cursor = 0;
			}
			public string Latest()
			{
				return entries[0];
			}
			public string Next( string text )
			{
				// On the first step back, the text being typed is saved into the history so that
				// stepping forward can return to it.
				if( cursor == 0 && text != null && text != "" )
				{
				// first call
					Add( text );
					cursor = 1;
				}

				if( cursor < entries.Length && entries[cursor] != null )
				{
				// up
					cursor++;
					return entries[cursor-1];
				}
				// At the oldest entry the current text is returned unchanged.
				return text;
			}
			public string Previous( string text )
			{
				if( cursor == 0 && text != null && text != "" )
				{
				// first call
					Add( text );
				}

				if( cursor > 0 )
				{
				// down
					cursor--;
					if( cursor > 0 ) return entries[cursor-1];
					// Stepping forward past the newest entry returns an empty string.
					return "";
				}
				return "";
			}
		}

		#endregion

		////////////////////////////////
		// streamsocket class
		////////////////////////////////
		#region streamsocket class

		internal partial class IdentServer2
		{
			private const int BufferSize = 1024;

			private IrcControl owner;
			public string UserName;
			public System.Net.Sockets.Socket ClientSocket;
			public System.Net.Sockets.Socket ListenSocket;

			internal int state;
			private System.Windows.Forms.MethodInvoker callback;
			private System.Threading.Thread worker;
			public int StatusCode;
			public string StatusText;

			public IdentServer2( IrcControl owner, System.Windows.Forms.MethodInvoker callback, string userName )
			{
				this.owner = owner;
				UserName = userName;
				ClientSocket = null;
				ListenSocket = null;
				state = 0;

				// Without an owner, no callback is kept.
				this.callback = ( this.owner == null ? null : callback );

				// The worker thread starts only when a user name is given. The 100 ms sleep gives
				// the listener time to start before the constructor returns.
				if( UserName != null )
				{
					worker = new Thread( new ThreadStart(this.RunServer) );
					worker.Name = string.Format( "Ident" );
					worker.Start();
					Thread.Sleep(100);	// give it time to start
				}
			}
			public void Stop()
			{
				// The callback is cleared first so that the worker cannot report back while it is
				// being stopped.
				callback = null;
				if( worker != null && worker.IsAlive )
				{
					worker.Abort();
					worker = null;
				}

				if( ClientSocket != null )
				{
					try
					{
						// Shutdown can throw on a socket that is not connected; Close still runs.
						ClientSocket.Shutdown( System.Net.Sockets.SocketShutdown.Both );
					}
					catch{}
					ClientSocket.Close();
					ClientSocket = null;
				}

				if( ListenSocket != null )
				{
					try
					{
						ListenSocket.Shutdown( System.Net.Sockets.SocketShutdown.Both );
					}
					catch{}
					ListenSocket.Close();
					ListenSocket = null;
				}
			}
		}
		#endregion
	}
}
