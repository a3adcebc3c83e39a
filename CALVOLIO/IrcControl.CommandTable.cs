/*
 * Sets up static color data and command lookup for the control, and keeps its settings. A static
 * constructor fills the event name list and two color arrays indexed by the palette's style
 * constants. CommandTable maps a command name to a numeric id, or refuses it with -2 when it is
 * disabled, short of parameters, or needs a connection or login the context lacks. It also steps
 * through names for completion, sorts its table once on demand, and switches entries off or all
 * back on. ConfigStore keeps settings behind setters that trim, default or reject values. IsLoaded
 * is set only by a successful key check in SetKey and cleared by SetTitle, and it decides whether
 * SetQuitMessage keeps a custom message.
 */
#pragma warning disable 1591
namespace CALVOLIO {
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Collections;
using System.ComponentModel.Design;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Resources;
public partial class IrcControl : System.Windows.Forms.UserControl {
public partial class ColorPalette {
/// <summary>
/// Runs once, before ColorPalette is first used, and fills the shared static arrays that the rest
/// of the palette reads. Both color arrays are sized by StyleCount, so any index this constructor
/// never assigns keeps the default Color value.
/// </summary>
static ColorPalette(){
	// Holds 21 display names, one per assignment in each color array below.
	EventNames=new string[]{"User","Quit","Topic","Join","Part","Kick","Mode","Action","Own","Info","NickChange","Server","Status","CTCP","Invite","Notice","DNS","Error","Important","Ident","DCC"};
	System.Drawing.Color[] normal;
	normal=new System.Drawing.Color[StyleCount];
	// Each slot is addressed through its named index constant rather than its position, so the
	// result stays correct if the constants are renumbered, as long as each stays below
	// StyleCount.
	normal[IrcControl.ColorPalette.UserIndex]=System.Drawing.Color.Black;
	normal[IrcControl.ColorPalette.QuitIndex]=System.Drawing.Color.DarkBlue;
	normal[IrcControl.ColorPalette.TopicIndex]=System.Drawing.Color.DarkBlue;
	normal[IrcControl.ColorPalette.JoinIndex]=System.Drawing.Color.DarkGreen;
	normal[IrcControl.ColorPalette.PartIndex]=System.Drawing.Color.DarkGreen;
	normal[IrcControl.ColorPalette.KickIndex]=System.Drawing.Color.DarkGreen;
	normal[IrcControl.ColorPalette.ModeIndex]=System.Drawing.Color.DarkGreen;
	normal[IrcControl.ColorPalette.ActionIndex]=System.Drawing.Color.FromArgb(159,0,159);
	normal[IrcControl.ColorPalette.OwnIndex]=System.Drawing.Color.FromArgb(127,0,0);
	normal[IrcControl.ColorPalette.InfoIndex]=System.Drawing.Color.DarkGreen;
	normal[IrcControl.ColorPalette.NickChangeIndex]=System.Drawing.Color.DarkGreen;
	normal[IrcControl.ColorPalette.ServerIndex]=System.Drawing.Color.Black;
	normal[IrcControl.ColorPalette.StatusIndex]=System.Drawing.Color.DarkBlue;
	normal[IrcControl.ColorPalette.CtcpIndex]=System.Drawing.Color.Red;
	normal[IrcControl.ColorPalette.InviteIndex]=System.Drawing.Color.DarkGreen;
	normal[IrcControl.ColorPalette.NoticeIndex]=System.Drawing.Color.FromArgb(127,0,0);
	normal[IrcControl.ColorPalette.DnsIndex]=System.Drawing.Color.FromArgb(159,0,159);
	normal[IrcControl.ColorPalette.ErrorIndex]=System.Drawing.Color.Red;
	normal[IrcControl.ColorPalette.ImportantIndex]=System.Drawing.Color.Red;
	normal[IrcControl.ColorPalette.IdentIndex]=System.Drawing.Color.FromArgb(159,0,159);
	normal[IrcControl.ColorPalette.DccIndex]=System.Drawing.Color.DarkBlue;
	NormalColors=normal;
	// A second, separate array instance, so changing one palette's entries leaves the other
	// untouched. As written, it holds the same color as the normal array at every assigned index.
	System.Drawing.Color[] alt;
	alt=new System.Drawing.Color[StyleCount];
	alt[IrcControl.ColorPalette.UserIndex]=System.Drawing.Color.Black;
	alt[IrcControl.ColorPalette.QuitIndex]=System.Drawing.Color.DarkBlue;
	alt[IrcControl.ColorPalette.TopicIndex]=System.Drawing.Color.DarkBlue;
	alt[IrcControl.ColorPalette.JoinIndex]=System.Drawing.Color.DarkGreen;
	alt[IrcControl.ColorPalette.PartIndex]=System.Drawing.Color.DarkGreen;
	alt[IrcControl.ColorPalette.KickIndex]=System.Drawing.Color.DarkGreen;
	alt[IrcControl.ColorPalette.ModeIndex]=System.Drawing.Color.DarkGreen;
	alt[IrcControl.ColorPalette.ActionIndex]=System.Drawing.Color.FromArgb(159,0,159);
	alt[IrcControl.ColorPalette.OwnIndex]=System.Drawing.Color.FromArgb(127,0,0);
	alt[IrcControl.ColorPalette.InfoIndex]=System.Drawing.Color.DarkGreen;
	alt[IrcControl.ColorPalette.NickChangeIndex]=System.Drawing.Color.DarkGreen;
	alt[IrcControl.ColorPalette.ServerIndex]=System.Drawing.Color.Black;
	alt[IrcControl.ColorPalette.StatusIndex]=System.Drawing.Color.DarkBlue;
	alt[IrcControl.ColorPalette.CtcpIndex]=System.Drawing.Color.Red;
	alt[IrcControl.ColorPalette.InviteIndex]=System.Drawing.Color.DarkGreen;
	alt[IrcControl.ColorPalette.NoticeIndex]=System.Drawing.Color.FromArgb(127,0,0);
	alt[IrcControl.ColorPalette.DnsIndex]=System.Drawing.Color.FromArgb(159,0,159);
	alt[IrcControl.ColorPalette.ErrorIndex]=System.Drawing.Color.Red;
	alt[IrcControl.ColorPalette.ImportantIndex]=System.Drawing.Color.Red;
	alt[IrcControl.ColorPalette.IdentIndex]=System.Drawing.Color.FromArgb(159,0,159);
	alt[IrcControl.ColorPalette.DccIndex]=System.Drawing.Color.DarkBlue;
	// Each array is stored in its static field only after every slot is written, so readers of
	// NormalColors or AltColors never see a half-filled array.
	AltColors=alt;
}
}
/// <summary>
/// Holds 57 integer constants, from Setting0 through Setting56, whose values equal the number in
/// their names.
/// </summary>
internal class SettingIds {
public const int Setting0=0;
public const int Setting1=1;
public const int Setting2=2;
public const int Setting3=3;
public const int Setting4=4;
public const int Setting5=5;
public const int Setting6=6;
public const int Setting7=7;
public const int Setting8=8;
public const int Setting9=9;
public const int Setting10=10;
public const int Setting11=11;
public const int Setting12=12;
public const int Setting13=13;
public const int Setting14=14;
public const int Setting15=15;
public const int Setting16=16;
public const int Setting17=17;
public const int Setting18=18;
public const int Setting19=19;
public const int Setting20=20;
public const int Setting21=21;
public const int Setting22=22;
public const int Setting23=23;
public const int Setting24=24;
public const int Setting25=25;
public const int Setting26=26;
public const int Setting27=27;
public const int Setting28=28;
public const int Setting29=29;
public const int Setting30=30;
public const int Setting31=31;
public const int Setting32=32;
public const int Setting33=33;
public const int Setting34=34;
public const int Setting35=35;
public const int Setting36=36;
public const int Setting37=37;
public const int Setting38=38;
public const int Setting39=39;
public const int Setting40=40;
public const int Setting41=41;
public const int Setting42=42;
public const int Setting43=43;
public const int Setting44=44;
public const int Setting45=45;
public const int Setting46=46;
public const int Setting47=47;
public const int Setting48=48;
public const int Setting49=49;
public const int Setting50=50;
public const int Setting51=51;
public const int Setting52=52;
public const int Setting53=53;
public const int Setting54=54;
public const int Setting55=55;
public const int Setting56=56;
}
/// <summary>
/// Holds one static table shared by every control instance, so sorting it or disabling an entry
/// affects every caller at once.
/// </summary>
internal class CommandTable {
/// <summary>
/// Returns the entry's Id on success, -1 when no entry has this name, and -2 when the name is known
/// but refused. Checks run in a fixed order: disabled, then parameter count, then connection, then
/// login. Each refusal except disabled writes one line to the context's session. Example: "join"
/// with paramCount 0 fails the MinParams check of 1 and returns -2 after printing the parameter
/// message.
/// </summary>
public static int ResolveCommand(CALVOLIO.IrcControl.ClientContext context,int paramCount,string name) {
	// Every table name is lowercase, so lowercasing the input makes the lookup case-insensitive. A
	// null name throws here.
	name=name.ToLower();
	// The hash is computed once and compared before the string. Entries cache their hash with the
	// same call, so equal names always pass the cheap check first.
	int hash=name.GetHashCode();
	// The table is scanned from start to end, and the first entry with this name decides the
	// result. The array's order does not matter here because Id, not position, is returned.
	foreach(IrcControl.CommandTable.CommandEntry entry in commandTable) {
		if(hash==entry.NameHash&&name==entry.Name) {
			// A disabled command is refused silently, before any parameter or connection message
			// is printed.
			if((entry.Flags&CommandFlags.Disabled)!=0) {
				return -2;
			}
			if(paramCount<entry.MinParams) {
				context.GetSession().WriteLine(12,"*** Not enough parameters !",new object[0]);
				return -2;
			}
			// NeedsConnection is bit 2. Entries such as "raw", "quote" and "ajoin" carry it alone,
			// while "say" carries 10, which is NeedsConnection plus AllowOffline.
			if((entry.Flags&CommandFlags.NeedsConnection)!=0&&!context.GetSession().IsConnected()) {
				// AllowOffline only helps in a group context whose group state is Connected.
				// Example: "say" in a group window passes when the session is not connected but
				// the group is, while "raw" in the same window is refused.
				if(!context.IsGroup||(entry.Flags&CommandFlags.AllowOffline)==0||context.Group.State!=IrcControl.ButtonItem.ChatStates.Connected) {
					context.GetSession().WriteLine(12,"*** Not connected !",new object[0]);
					return -2;
				}
			}
			// The login check mirrors the connection check, using bit 4. "me" and "action" carry
			// 12, which is NeedsLogin plus AllowOffline, so they get the same group exception.
			if((entry.Flags&CommandFlags.NeedsLogin)!=0&&!context.GetSession().IsRegistered()) {
				if(!context.IsGroup||(entry.Flags&CommandFlags.AllowOffline)==0||context.Group.State!=IrcControl.ButtonItem.ChatStates.Connected) {
					context.GetSession().WriteLine(12,"*** Not logged !",new object[0]);
					return -2;
				}
			}
			// Id is fixed at construction and survives SortCommandTable reordering the array, so
			// callers can switch on it safely.
			return entry.Id;
		}
	}
	// Returns -1 for names absent from the table. This tells the caller the name is not a built-in
	// command, unlike the -2 refusal.
	return -1;
}
/// <summary>
/// Returns the next or previous enabled command name whose start matches a filter
/// case-insensitively, wrapping around the table, or null when none matches. When current equals
/// filter, current is taken as a name already offered: the search starts just past it and uses
/// prefix as the new filter. The order of names follows the array, which is alphabetical only after
/// SortCommandTable has run.
/// </summary>
public static string CycleCommandName(bool forward,string current,string prefix,string filter) {
	int start=0;
	int count=commandTable.Length;
	// The equality test is ordinal and case-sensitive and happens before lowercasing. Lowercasing
	// only affects the lookup below.
	if(current!=null&&current==filter) {
		current=current.ToLower();
		for(int index=0;index<count;index++) {
			// If current is not in the table, no branch runs and start stays 0, but the filter is
			// still replaced by prefix below.
			if(current.GetHashCode()==commandTable[index].NameHash&&current==commandTable[index].Name) {
				if(forward) {
					// Moving forward from the last entry wraps to index 0. Moving backward from
					// index 0 wraps to the last entry.
					start=index+1;
					if(start<count) {
						break;
					}
					start=0;
					break;
				}
				else {
					start=index-1;
					if(start>=0) {
						break;
					}
					start=count-1;
					break;
				}
			}
		}
		// Switches the match to the original prefix, so repeated calls step through every name
		// sharing it. Example: with current and filter both "join" and prefix "j", the next
		// enabled name starting with "j" after "join" is returned, and the scan wraps back to
		// "join" itself if it is the only one.
		filter=prefix==null?"":prefix;
	}
	int i=start;
	// Counting down from the table length visits each entry at most once. This ends the loop even
	// when nothing matches.
	for(int remaining=count;remaining>0;remaining--) {
		// Compares at most filter.Length characters of the name with the filter, ignoring case. A
		// name shorter than the filter therefore never matches, and an empty filter matches every
		// name.
		if(filter==""||String.Compare(commandTable[i].Name,0,filter,0,filter.Length,true)==0) {
			// Disabled entries are skipped but still advance the cursor, so completion never
			// offers a command that ResolveCommand would refuse for being disabled.
			if((commandTable[i].Flags&CommandFlags.Disabled)==0) {
				return commandTable[i].Name;
			}
		}
		if(forward) {
			i++;
			if(i>=count) {
				i=0;
			}
		}
		else {
			i--;
			if(i<0) {
				i=count-1;
			}
		}
	}
	// Returns null when every entry is either disabled or fails the filter.
	return null;
}
/// <summary>
/// Sorts the shared table by name with String.Compare's default culture-sensitive, case-sensitive
/// ordering, only on the first call. Sorting changes only the order CycleCommandName walks;
/// ResolveCommand results are unaffected because they return Id.
/// </summary>
public static void SortCommandTable() {
	if(!commandsSorted) {
		Array.Sort(commandTable,new IrcControl.CommandTable.CommandNameComparer());
		commandsSorted=true;
	}
}
/// <summary>
/// A null argument clears the Disabled bit on every entry, and this is the only way to re-enable a
/// command. Otherwise one leading slash is stripped and the first entry matching case-insensitively
/// gets the Disabled bit; unknown names change nothing.
/// </summary>
public static void DisableCommand(string command) {
	if(command==null) {
		foreach(IrcControl.CommandTable.CommandEntry entry in commandTable) {
			// CommandEntry is a class, so changing Flags through the foreach variable updates the
			// shared table entry itself.
			entry.Flags&=~CommandFlags.Disabled;
		}
		return;
	}
	if(command.StartsWith("/")) {
		command=command.Substring(1);
	}
	foreach(IrcControl.CommandTable.CommandEntry entry in commandTable) {
		if(String.Compare(entry.Name,command,true)==0) {
			entry.Flags|=CommandFlags.Disabled;
			// Stops at the first match, since each lookup elsewhere also stops at the first entry
			// with a given name.
			break;
		}
	}
}
/// <summary>
/// Guards SortCommandTable so the table is sorted only on its first call. Nothing shown ever resets
/// it.
/// </summary>
private static bool commandsSorted=false;
/// <summary>
/// Each entry gives an id, a lowercase name, a minimum parameter count and flag bits. The ids run
/// from 0 to 165 in declaration order. The flag values used are 0, 2, 4, 10 and 12, so no entry
/// starts out disabled.
/// </summary>
private static IrcControl.CommandTable.CommandEntry[] commandTable={new IrcControl.CommandTable.CommandEntry(0,"server",0,0),new IrcControl.CommandTable.CommandEntry(1,"newserver",0,0),new IrcControl.CommandTable.CommandEntry(2,"reconnect",0,0),new IrcControl.CommandTable.CommandEntry(3,"newstatus",0,0),new IrcControl.CommandTable.CommandEntry(4,"raw",1,2),new IrcControl.CommandTable.CommandEntry(5,"quote",1,2),new IrcControl.CommandTable.CommandEntry(6,"nick",1,0),new IrcControl.CommandTable.CommandEntry(7,"gnick",1,0),new IrcControl.CommandTable.CommandEntry(8,"alias",2,0),new IrcControl.CommandTable.CommandEntry(9,"aliases",0,0),new IrcControl.CommandTable.CommandEntry(10,"unalias",1,0),new IrcControl.CommandTable.CommandEntry(11,"timers",0,0),new IrcControl.CommandTable.CommandEntry(12,"timer",1,0),new IrcControl.CommandTable.CommandEntry(13,"set",0,0),new IrcControl.CommandTable.CommandEntry(14,"unset",1,0),new IrcControl.CommandTable.CommandEntry(15,"unsetall",0,0),new IrcControl.CommandTable.CommandEntry(16,"inc",1,0),new IrcControl.CommandTable.CommandEntry(17,"dec",1,0),new IrcControl.CommandTable.CommandEntry(18,"vars",0,0),new IrcControl.CommandTable.CommandEntry(19,"variables",0,0),new IrcControl.CommandTable.CommandEntry(20,"echo",0,0),new IrcControl.CommandTable.CommandEntry(21,"say",1,10),new IrcControl.CommandTable.CommandEntry(22,"me",1,12),new IrcControl.CommandTable.CommandEntry(23,"action",1,12),new IrcControl.CommandTable.CommandEntry(24,"ame",1,4),new IrcControl.CommandTable.CommandEntry(25,"aaction",1,4),new IrcControl.CommandTable.CommandEntry(26,"actionall",1,4),new IrcControl.CommandTable.CommandEntry(27,"describe",2,4),new IrcControl.CommandTable.CommandEntry(28,"amsg",1,4),new IrcControl.CommandTable.CommandEntry(29,"msgall",1,4),new IrcControl.CommandTable.CommandEntry(30,"away",0,4),new IrcControl.CommandTable.CommandEntry(31,"gaway",0,0),new IrcControl.CommandTable.CommandEntry(32,"gtimestamp",0,0),new IrcControl.CommandTable.CommandEntry(33,"gts",0,0),new IrcControl.CommandTable.CommandEntry(34,"timestamp",0,0),new IrcControl.CommandTable.CommandEntry(35,"ts",0,0),new IrcControl.CommandTable.CommandEntry(36,"ajoin",0,2),new IrcControl.CommandTable.CommandEntry(37,"join",1,4),new IrcControl.CommandTable.CommandEntry(38,"dialog",1,0),new IrcControl.CommandTable.CommandEntry(39,"partall",0,0),new IrcControl.CommandTable.CommandEntry(40,"part",0,0),new IrcControl.CommandTable.CommandEntry(41,"leave",0,0),new IrcControl.CommandTable.CommandEntry(42,"copy",2,0),new IrcControl.CommandTable.CommandEntry(43,"cycle",0,4),new IrcControl.CommandTable.CommandEntry(44,"hop",1,4),new IrcControl.CommandTable.CommandEntry(45,"clipboard",1,0),new IrcControl.CommandTable.CommandEntry(46,"log",0,0),new IrcControl.CommandTable.CommandEntry(47,"disconnect",0,0),new IrcControl.CommandTable.CommandEntry(48,"quit",0,0),new IrcControl.CommandTable.CommandEntry(49,"exit",0,0),new IrcControl.CommandTable.CommandEntry(50,"gquit",0,0),new IrcControl.CommandTable.CommandEntry(51,"gdisconnect",0,0),new IrcControl.CommandTable.CommandEntry(52,"close",0,0),new IrcControl.CommandTable.CommandEntry(53,"closemsg",0,0),new IrcControl.CommandTable.CommandEntry(54,"msg",2,4),new IrcControl.CommandTable.CommandEntry(55,"notice",2,4),new IrcControl.CommandTable.CommandEntry(56,"ctcpreply",2,4),new IrcControl.CommandTable.CommandEntry(57,"version",0,0),new IrcControl.CommandTable.CommandEntry(58,"about",0,0),new IrcControl.CommandTable.CommandEntry(59,"help",0,0),new IrcControl.CommandTable.CommandEntry(60,"ping",1,4),new IrcControl.CommandTable.CommandEntry(61,"ctcp",2,4),new IrcControl.CommandTable.CommandEntry(62,"remove",1,0),new IrcControl.CommandTable.CommandEntry(63,"write",1,0),new IrcControl.CommandTable.CommandEntry(64,"kick",1,4),new IrcControl.CommandTable.CommandEntry(65,"ban",1,4),new IrcControl.CommandTable.CommandEntry(66,"kickbanignore",1,4),new IrcControl.CommandTable.CommandEntry(67,"kickban",1,4),new IrcControl.CommandTable.CommandEntry(68,"bankickignore",1,4),new IrcControl.CommandTable.CommandEntry(69,"bankick",1,4),new IrcControl.CommandTable.CommandEntry(70,"qmsg",1,4),new IrcControl.CommandTable.CommandEntry(71,"ohmsg",1,4),new IrcControl.CommandTable.CommandEntry(72,"omsg",1,4),new IrcControl.CommandTable.CommandEntry(73,"hmsg",1,4),new IrcControl.CommandTable.CommandEntry(74,"vmsg",1,4),new IrcControl.CommandTable.CommandEntry(75,"chanctrl",0,0),new IrcControl.CommandTable.CommandEntry(76,"channel",0,0),new IrcControl.CommandTable.CommandEntry(77,"move",2,0),new IrcControl.CommandTable.CommandEntry(78,"whois",1,4),new IrcControl.CommandTable.CommandEntry(79,"swhois",1,4),new IrcControl.CommandTable.CommandEntry(80,"loadscheme",1,0),new IrcControl.CommandTable.CommandEntry(81,"savescheme",1,0),new IrcControl.CommandTable.CommandEntry(82,"resetscheme",0,0),new IrcControl.CommandTable.CommandEntry(83,"whowas",1,4),new IrcControl.CommandTable.CommandEntry(84,"rename",2,0),new IrcControl.CommandTable.CommandEntry(85,"invite",2,4),new IrcControl.CommandTable.CommandEntry(86,"dir",0,0),new IrcControl.CommandTable.CommandEntry(87,"ls",0,0),new IrcControl.CommandTable.CommandEntry(88,"query",1,0),new IrcControl.CommandTable.CommandEntry(89,"private",1,0),new IrcControl.CommandTable.CommandEntry(90,"kill",1,4),new IrcControl.CommandTable.CommandEntry(91,"dns",1,0),new IrcControl.CommandTable.CommandEntry(92,"nslookup",1,0),new IrcControl.CommandTable.CommandEntry(93,"op",1,4),new IrcControl.CommandTable.CommandEntry(94,"dop",1,4),new IrcControl.CommandTable.CommandEntry(95,"deop",1,4),new IrcControl.CommandTable.CommandEntry(96,"voice",1,4),new IrcControl.CommandTable.CommandEntry(97,"devoice",1,4),new IrcControl.CommandTable.CommandEntry(98,"mkdir",1,0),new IrcControl.CommandTable.CommandEntry(99,"rmdir",1,0),new IrcControl.CommandTable.CommandEntry(100,"dcc",2,0),new IrcControl.CommandTable.CommandEntry(101,"notify",0,0),new IrcControl.CommandTable.CommandEntry(102,"ignore",0,0),new IrcControl.CommandTable.CommandEntry(103,"url",0,0),new IrcControl.CommandTable.CommandEntry(104,"cd",1,0),new IrcControl.CommandTable.CommandEntry(105,"pwd",0,0),new IrcControl.CommandTable.CommandEntry(106,"run",1,0),new IrcControl.CommandTable.CommandEntry(107,"exec",1,0),new IrcControl.CommandTable.CommandEntry(108,"qnotice",1,4),new IrcControl.CommandTable.CommandEntry(109,"ohnotice",1,4),new IrcControl.CommandTable.CommandEntry(110,"onotice",1,4),new IrcControl.CommandTable.CommandEntry(111,"hnotice",1,4),new IrcControl.CommandTable.CommandEntry(112,"vnotice",1,4),new IrcControl.CommandTable.CommandEntry(113,"eonotice",1,4),new IrcControl.CommandTable.CommandEntry(114,"eomsg",1,0),new IrcControl.CommandTable.CommandEntry(115,"topic",0,4),new IrcControl.CommandTable.CommandEntry(116,"mode",1,4),new IrcControl.CommandTable.CommandEntry(117,"umode",0,4),new IrcControl.CommandTable.CommandEntry(118,"links",0,4),new IrcControl.CommandTable.CommandEntry(119,"map",0,4),new IrcControl.CommandTable.CommandEntry(120,"list",0,4),new IrcControl.CommandTable.CommandEntry(121,"save",1,0),new IrcControl.CommandTable.CommandEntry(122,"find",0,0),new IrcControl.CommandTable.CommandEntry(123,"clear",0,0),new IrcControl.CommandTable.CommandEntry(124,"clearall",0,0),new IrcControl.CommandTable.CommandEntry(125,"launch",1,0),new IrcControl.CommandTable.CommandEntry(126,"browse",1,0),new IrcControl.CommandTable.CommandEntry(127,"panelstyle",2,0),new IrcControl.CommandTable.CommandEntry(128,"show",1,0),new IrcControl.CommandTable.CommandEntry(129,"free",0,0),new IrcControl.CommandTable.CommandEntry(130,"dock",0,0),new IrcControl.CommandTable.CommandEntry(131,"ident",0,0),new IrcControl.CommandTable.CommandEntry(132,"proxy",0,0),new IrcControl.CommandTable.CommandEntry(133,"setalarm",1,0),new IrcControl.CommandTable.CommandEntry(134,"setcolor",1,0),new IrcControl.CommandTable.CommandEntry(135,"resetcolor",0,0),new IrcControl.CommandTable.CommandEntry(136,"setfont",1,0),new IrcControl.CommandTable.CommandEntry(137,"resetfont",0,0),new IrcControl.CommandTable.CommandEntry(138,"setconf",1,0),new IrcControl.CommandTable.CommandEntry(139,"getconf",1,0),new IrcControl.CommandTable.CommandEntry(140,"saveconf",0,0),new IrcControl.CommandTable.CommandEntry(141,"resetconf",0,0),new IrcControl.CommandTable.CommandEntry(142,"sort",1,0),new IrcControl.CommandTable.CommandEntry(143,"nicklist",1,0),new IrcControl.CommandTable.CommandEntry(144,"showintaskbar",1,0),new IrcControl.CommandTable.CommandEntry(145,"ontop",1,0),new IrcControl.CommandTable.CommandEntry(146,"opacity",1,0),new IrcControl.CommandTable.CommandEntry(147,"transparency",1,0),new IrcControl.CommandTable.CommandEntry(148,"sysinfo",0,0),new IrcControl.CommandTable.CommandEntry(149,"uptime",0,0),new IrcControl.CommandTable.CommandEntry(150,"beep",0,0),new IrcControl.CommandTable.CommandEntry(151,"sound",0,0),new IrcControl.CommandTable.CommandEntry(152,"play",1,0),new IrcControl.CommandTable.CommandEntry(153,"splay",1,0),new IrcControl.CommandTable.CommandEntry(154,"homepage",0,0),new IrcControl.CommandTable.CommandEntry(155,"register",0,0),new IrcControl.CommandTable.CommandEntry(156,"config",0,0),new IrcControl.CommandTable.CommandEntry(157,"configure",0,0),new IrcControl.CommandTable.CommandEntry(158,"uwin",1,0),new IrcControl.CommandTable.CommandEntry(159,"userwindow",1,0),new IrcControl.CommandTable.CommandEntry(160,"event",3,0),new IrcControl.CommandTable.CommandEntry(161,"events",0,0),new IrcControl.CommandTable.CommandEntry(162,"load",1,0),new IrcControl.CommandTable.CommandEntry(163,"lock",0,0),new IrcControl.CommandTable.CommandEntry(164,"dccserver",0,0),new IrcControl.CommandTable.CommandEntry(165,"update",0,0)};
/// <summary>
/// Bit values that are combined with bitwise OR in each entry's Flags. AllowOffline has an effect
/// only together with NeedsConnection or NeedsLogin, and only in a group context.
/// </summary>
private class CommandFlags {
public const int None=0;
public const int Disabled=1;
public const int NeedsConnection=2;
public const int NeedsLogin=4;
public const int AllowOffline=8;
}
/// <summary>
/// One mutable row of the command table. Flags must be a writable field, because DisableCommand
/// toggles its Disabled bit in place.
/// </summary>
private class CommandEntry {
public int Id;
public string Name;
public int MinParams;
public int Flags;
/// <summary>
/// Cached at construction so lookups hash only the input name. The name itself must not be null, or
/// the constructor throws.
/// </summary>
public int NameHash;
public CommandEntry(int id,string name,int minParams,int flags) {
	Id=id;
	Name=name;
	MinParams=minParams;
	Flags=flags;
	NameHash=name.GetHashCode();
}
}
/// <summary>
/// Orders entries by Name for Array.Sort. Any object that is not a CommandEntry makes the cast
/// throw.
/// </summary>
private class CommandNameComparer:IComparer {
public int Compare(object first,object second) {
	return String.Compare(((IrcControl.CommandTable.CommandEntry)first).Name,((IrcControl.CommandTable.CommandEntry)second).Name);
}
}
}
public partial class ConfigStore {
/// <summary>
/// The control whose ident server and left dock the setters below update directly.
/// </summary>
private IrcControl owner;
public int ConfigVersion;
/// <summary>
/// Backing value returned by GetTitle and used by SetKey as the third input to the checksum.
/// </summary>
private string nickOverride;
private string key;
public bool Beginner;
public bool LoadServers;
private string nickname;
private string altNickName;
private string userName;
private string realName;
private string quitMessage;
private int mainPanelStyle;
private int verticalPanelStyle;
private DockStyle verticalPanelDocking;
private int panelWidth;
private int horizontalPanelStyle;
private DockStyle horizontalPanelDocking;
private int horizontalPanelHeight;
public int DefaultPanelTree;
public int DefaultPanelNotify;
public int DefaultPanelIgnore;
public int DefaultPanelBrowser;
public int DefaultPanelFiles;
public int DefaultPanelStatus;
public int DefaultPanelChannel;
public int DefaultPanelQuery;
public int DefaultPanelChannelList;
public int DefaultPanelLinkList;
public int DefaultPanelChat;
public int DefaultPanelUserWindow;
public int DefaultPanelTransfers;
public int DefaultPanelRaw;
public int DefaultPanelEvents;
public int DefaultPanelUrl;
public bool GroupChannel;
public bool GroupQuery;
public bool GroupChat;
public bool GroupUserWindow;
private bool panelLinked;
private bool panelSorted;
private bool panelMultiLine;
private bool panelBalloon;
private bool showTree;
private bool showNotify;
private bool showIgnore;
private bool showBrowser;
private bool showFiles;
private bool showTransfers;
private bool showRaw;
private bool showEvents;
private bool showUrl;
private System.Windows.Forms.FormWindowState windowState;
private string windowLocation;
private string size;
private bool windowOnTop;
private int opacityPercent;
private bool windowTransparency;
private bool windowToolBar;
private bool windowStatusBar;
public int StatusBarSelection;
private bool windowShowInTaskBar;
private bool windowTrayIcon;
private bool useProxy;
public int ProxyType;
public string ProxyHost;
public int ProxyPort;
public string ProxyUser;
public string ProxyPassword;
public bool ServerThroughProxy;
public bool ChatThroughProxy;
public bool TransfersThroughProxy;
private int identType;
private int identPort;
public bool IdentShowRequests;
public int ConnectionRetry;
public int ConnectionRetryTimeout;
public bool AutoReconnect;
public bool AutoAway;
public int AutoAwayTimeout;
public bool RedirectToActiveInvite;
public bool RedirectToActiveNotice;
public bool RedirectToActiveNotify;
public bool RedirectToActiveWhois;
public bool RedirectToActiveCtcp;
public bool RedirectToActiveDns;
public bool RedirectToActiveIdent;
public bool RedirectToActiveDcc;
public bool ShowPingPong;
public bool PingServer;
public bool SkipMotd;
public bool ModeInvisible;
public bool IgnoreCtcp;
private bool recoverNick;
public bool FilterChannelTopic;
public bool FilterChannelQuit;
public bool FilterChannelJoin;
public bool FilterChannelPart;
public bool FilterChannelKick;
public bool FilterChannelMode;
public bool FilterChannelNickChange;
public bool FilterChannelUserHost;
private int nickList;
private int nickListWidth;
private bool nickListColors;
public bool NickListAutoFocus;
public bool NickListBalloon;
public bool AutoJoinOnInvite;
public bool AutoRejoinOnReconnect;
public bool AutoRejoinOnKick;
public bool PrefixNick;
private bool channelStats;
private bool hideChannelKey;
public bool IgnoreKick;
private int inputLines;
private int recallLines;
private int bufferedLines;
private bool autoLog;
private string directoryLog;
public bool CatchUrl;
public int MaximumUrl;
public bool LogUrl;
private bool timeStamp;
public bool Highlight;
public bool HighlightOwnNick;
public bool HighlightWindow;
private System.Drawing.Color nickListPrefixColor;
private System.Drawing.Color nickListOwnColor;
private System.Drawing.Color nickListNotifyColor;
private System.Drawing.Color nickListIgnoreColor;
public System.Drawing.Color HighlightColor;
public System.Drawing.Color NickHighlightColor;
private System.Drawing.Color transparencyColor;
public string FileSoundOne;
public string FileSoundTwo;
public string FileSoundThree;
public string FileSoundFour;
public string FileSoundFive;
public string FileSoundSix;
public bool PcSpeaker;
public int AlarmNewData;
public int AlarmHighlight;
public int AlarmNotice;
public int AlarmDisconnected;
public int AlarmInvited;
public int AlarmKicked;
public int AlarmNewQuery;
public int AlarmChatRequest;
public int AlarmChatDisconnected;
public int AlarmReceiveRequest;
public int AlarmReceiveDone;
public int AlarmSendDone;
public int AlarmNotifyOnline;
public int AlarmNotifyOffline;
public int ActionChatRequest;
public int ActionReceiveRequest;
private string directoryReceive;
private string directorySend;
public bool TransfersClearCompleted;
public bool TransfersClearIncomplete;
public int TransfersTimeout;
public int ListeningPortFirst;
public int ListeningPortLast;
private bool dccServer;
private int dccServerPort;
private bool dccServerChat;
private bool dccServerSend;
private string outsideIp;
private bool filesShowLocation;
private bool filesShowTree;
private bool filesShowStatusBar;
private bool filesTrueIcons;
public bool BrowserInternal;
private bool browserShowFavorites;
private bool browserSortFavoritesByName;
private bool browserShowStatusBar;
public int LockCode;
public bool LockOnStart;
public bool WhoisOnQuery;
public bool NewQueryToBack;
public int HostMaskLevel;
public int WhoOnJoinLimit;
public bool ConfirmExit;
public bool SpareMemory;
public bool SocketKeepAlive;
public bool SaveOnExit;
private string baseFolder;
public string LicenseType;
public string LicenseNumber;
private static string[] keyNames;
private static string[] panelNames;
public System.Collections.ArrayList Groups;
public CALVOLIO.IrcControl.ConfigStore.ConfigValue HighlightGroup;
public CALVOLIO.IrcControl.ConfigStore.ConfigValue DoubleClickGroup;
public CALVOLIO.IrcControl.ConfigStore.ConfigValue AliasGroup;
/// <summary>
/// Along with IsUpdating, decides whether SetKey shows message boxes: they appear only when
/// IsUpdating is true and IsBusy is false.
/// </summary>
internal bool IsBusy;
internal bool IsUpdating;
/// <summary>
/// Selects which key type SetKey accepts, 2 when true and 1 when false, and which default text
/// SetQuitMessage uses for null.
/// </summary>
internal bool IsVisible;
/// <summary>
/// True only after SetKey accepts a key. SetTitle clears it, SetKey does nothing while it is set,
/// and SetQuitMessage ignores non-null values while it is clear.
/// </summary>
internal bool IsLoaded;
internal bool IsEnabled;
internal int ConnectTimeout;
internal System.DateTime LastActivity;
public string GetTitle() {
	return nickOverride;
}
/// <summary>
/// A value that differs from the stored one, even only by surrounding spaces, clears IsLoaded
/// before the trimmed value is stored, so the next SetKey checks the key again against the new
/// title.
/// </summary>
public void SetTitle(string value) {
	if(nickOverride!=value) {
		IsLoaded=false;
		if(value!=null) {
			nickOverride=value.Trim();
		}
		else {
			nickOverride=null;
		}
	}
}
public string GetKey() {
	return key;
}
/// <summary>
/// Stores the trimmed key, then checks it only when IsLoaded is false and both key and title are
/// non-null. The key must read as three integers separated by dashes: type, number and checksum.
/// Example: "2-15-300" passes only if IsVisible is true, both 2 and 15 are above zero, and
/// IrcControl.x81(2,15,title) returns 300.
/// </summary>
public void SetKey(string value) {
	if(!IsLoaded) {
		if(value!=null) {
			key=value.Trim();
		}
		else {
			key=null;
		}
		// Without a title there is nothing to check against, so the key is kept and IsLoaded stays
		// false.
		if(key!=null&&GetTitle()!=null) {
			int licenseType;
			licenseType=0;
			int licenseNumber;
			licenseNumber=0;
			int checksum;
			checksum=0;
			int length;
			length=GetKey().Length;
			int expectedType;
			expectedType=!IsVisible?1:2;
			bool valid;
			valid=true;
			int firstDash;
			firstDash=GetKey().IndexOf('-');
			// Requires at least one character after the first dash. A key starting with a dash
			// also fails, because parsing the empty type part throws.
			if(firstDash!=-1&&length>firstDash+1) {
				// Any parse failure, whether a non-digit or an overflowing number, is caught and
				// only marks the key invalid, so a bad key never throws to the caller.
				try { licenseType=int.Parse(GetKey().Substring(0,firstDash)); } catch { valid=false; }
				if(valid) {
					int secondDash;
					secondDash=GetKey().IndexOf('-',firstDash+1);
					if(secondDash!=-1&&length>secondDash+1) {
						try { licenseNumber=int.Parse(GetKey().Substring(firstDash+1,secondDash-firstDash-1)); } catch { valid=false; }
						if(valid) {
							// The checksum is everything after the second dash, so a further dash
							// inside it usually makes the parse fail.
							try { checksum=int.Parse(GetKey().Substring(secondDash+1)); } catch { valid=false; }
						}
					}
					else {
						valid=false;
					}
				}
			}
			else {
				valid=false;
			}
			// All five conditions must hold. A zero or negative type or number, or a type that
			// does not match IsVisible, fails even when the checksum matches.
			if(valid&&licenseType>0&&licenseNumber>0&&expectedType==licenseType&&IrcControl.x81(licenseType,licenseNumber,GetTitle())==checksum) {
				IsLoaded=true;
				LicenseType=licenseType.ToString();
				LicenseNumber=licenseNumber.ToString();
				// On success, the configuration is written with IrcControl.NamesText and then a
				// message box is shown, but only in the IsUpdating, not IsBusy state.
				if(!IsBusy&&IsUpdating) {
					WriteConfig(IrcControl.NamesText);
					MessageBox.Show(IrcControl.ErrorText);
				}
			}
			else if(!IsBusy&&IsUpdating) {
				MessageBox.Show(IrcControl.ConnectText);
			}
		}
	}
}
public string GetNickname() {
	return nickname;
}
public string GetAltNickname() {
	return altNickName;
}
/// <summary>
/// The value must be null, empty, or accepted by IsValidNick. A value equal to the current nickname,
/// ignoring case, is ignored. A null or empty value assigns the default text to the alternate.
/// </summary>
public void SetAltNickname(string value) {
	// The first check is ordinal and case-sensitive, so setting the exact current value does
	// nothing at all.
	if(altNickName!=value) {
		if(value==null||value==""||IrcControl.IsValidNick(value,true)) {
			if(value==null||value=="") {
				altNickName=IrcControl.DefaultAltNickname;
			}
			else {
				// A value that matches the nickname ignoring case is dropped silently and the
				// previous alternate stays. Example: with nickname "Bob", "BOB" changes nothing.
				if(String.Compare(value,GetNickname(),true)!=0) {
					altNickName=value;
				}
			}
		}
	}
}
public string GetUserName() {
	return userName;
}
/// <summary>
/// The value must be null, empty, or accepted by IsValidUserName. Null or empty becomes a default text. The
/// result is also pushed to the ident server when one exists, so the two stay in step.
/// </summary>
public void SetUserName(string value) {
	if(userName!=value) {
		if(value==null||value==""||IrcControl.IsValidUserName(value)) {
			if(value==null||value=="") {
				userName=IrcControl.DefaultUserName;
			}
			else {
				userName=value;
			}
			// The ident server is updated only when a value was accepted, so a rejected name
			// leaves both it and userName unchanged.
			if(owner.IdentServer!=null) {
				owner.IdentServer.UserName=userName;
			}
		}
	}
}
public string GetRealName() {
	return realName;
}
/// <summary>
/// Unlike the other name setters, any non-empty text is accepted without validation. Null or empty
/// becomes the default text.
/// </summary>
public void SetRealName(string value) {
	if(realName!=value) {
		if(value==null||value=="") {
			realName=IrcControl.DefaultRealName;
		}
		else {
			realName=value;
		}
	}
}
public string GetQuitMessage() {
	return quitMessage;
}
/// <summary>
/// Null always restores the default chosen by IsVisible, even before a key is accepted. A non-null
/// value is kept only while IsLoaded is true and is otherwise ignored silently.
/// </summary>
public void SetQuitMessage(string value) {
	if(value==null) {
		quitMessage=IsVisible?IrcControl.InviteText:IrcControl.ModeText;
	}
	else {
		if(IsLoaded) {
			quitMessage=value;
		}
	}
}
public int GetStyle() {
	return mainPanelStyle;
}
/// <summary>
/// Does nothing when the style equals the current one, so reapplying the same number never
/// refreshes the dock. Even styles put the tabs on top and odd ones at the bottom. Styles 0 and 1
/// use normal tabs filling to the right with padding (5,4). Styles 2 and 3 use buttons, and 4 and 5
/// flat buttons, all with padding (5,3).
/// </summary>
public void SetStyle(int style) {
	if(mainPanelStyle!=style) {
		// The tabs are saved before the dock's appearance changes and restored by RestoreTabs
		// after it resumes.
		owner.LeftDock.SaveTabs();
		// The layout changes are bracketed by SetSuspended(true) before them and SetSuspended(false) after them.
		owner.LeftDock.SetSuspended(true);
		switch(style) {
		// Any style outside 0 to 5 gets the same layout as 0, but the raw number is still stored,
		// so GetStyle returns it unchanged. Example: 7 lays out like 0 and GetStyle then returns
		// 7.
		default:
			owner.LeftDock.SetAlignment(TabAlignment.Top);
			owner.LeftDock.SetAppearance(TabAppearance.Normal);
			owner.LeftDock.SetSizeMode(TabSizeMode.FillToRight);
			// Padding is assigned only when it differs from the target, so an already matching
			// dock keeps its current Point.
			if(owner.LeftDock.GetPadding().X!=5||owner.LeftDock.GetPadding().Y!=4) {
				owner.LeftDock.SetPadding(new Point(5,4));
			}
			break;
		case 0:
			owner.LeftDock.SetAlignment(TabAlignment.Top);
			owner.LeftDock.SetAppearance(TabAppearance.Normal);
			owner.LeftDock.SetSizeMode(TabSizeMode.FillToRight);
			if(owner.LeftDock.GetPadding().X!=5||owner.LeftDock.GetPadding().Y!=4) {
				owner.LeftDock.SetPadding(new Point(5,4));
			}
			break;
		case 1:
			owner.LeftDock.SetAlignment(TabAlignment.Bottom);
			owner.LeftDock.SetAppearance(TabAppearance.Normal);
			owner.LeftDock.SetSizeMode(TabSizeMode.FillToRight);
			if(owner.LeftDock.GetPadding().X!=5||owner.LeftDock.GetPadding().Y!=4) {
				owner.LeftDock.SetPadding(new Point(5,4));
			}
			break;
		case 2:
			owner.LeftDock.SetAlignment(TabAlignment.Top);
			owner.LeftDock.SetAppearance(TabAppearance.Buttons);
			owner.LeftDock.SetSizeMode(TabSizeMode.Normal);
			if(owner.LeftDock.GetPadding().X!=5||owner.LeftDock.GetPadding().Y!=3) {
				owner.LeftDock.SetPadding(new Point(5,3));
			}
			break;
		case 3:
			owner.LeftDock.SetAlignment(TabAlignment.Bottom);
			owner.LeftDock.SetAppearance(TabAppearance.Buttons);
			owner.LeftDock.SetSizeMode(TabSizeMode.Normal);
			if(owner.LeftDock.GetPadding().X!=5||owner.LeftDock.GetPadding().Y!=3) {
				owner.LeftDock.SetPadding(new Point(5,3));
			}
			break;
		case 4:
			owner.LeftDock.SetAlignment(TabAlignment.Top);
			owner.LeftDock.SetAppearance(TabAppearance.FlatButtons);
			owner.LeftDock.SetSizeMode(TabSizeMode.Normal);
			if(owner.LeftDock.GetPadding().X!=5||owner.LeftDock.GetPadding().Y!=3) {
				owner.LeftDock.SetPadding(new Point(5,3));
			}
			break;
		case 5:
			owner.LeftDock.SetAlignment(TabAlignment.Bottom);
			owner.LeftDock.SetAppearance(TabAppearance.FlatButtons);
			owner.LeftDock.SetSizeMode(TabSizeMode.Normal);
			if(owner.LeftDock.GetPadding().X!=5||owner.LeftDock.GetPadding().Y!=3) {
				owner.LeftDock.SetPadding(new Point(5,3));
			}
			break;
		}
		// The style is stored before SetSuspended(false), RestoreTabs and RefreshLayout run, so those calls already see the
		// new value.
		mainPanelStyle=style;
		owner.LeftDock.SetSuspended(false);
		owner.LeftDock.RestoreTabs();
		// Runs last, after the dock has resumed and its tabs are restored, so the layout is
		// rebuilt from the final state.
		RefreshLayout();
	}
}
/// <summary>
/// Returns the stored number as is, with no range check.
/// </summary>
public int GetVerticalPanelStyle() {
	return verticalPanelStyle;
}
}
}
}
