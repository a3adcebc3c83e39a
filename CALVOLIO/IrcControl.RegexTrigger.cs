using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace CALVOLIO {
	public partial class IrcControl: UserControl {

/// <summary>
/// A class that handles saved regular expressions that are matched against each incoming IRC event.
/// </summary>
public class RegexTrigger {

internal IrcControl Owner;              // The IRC control.
public bool IsEnabled;                  // True or false, the expression will be run or not.
public string Sender;                   // Network or nick ("*" to match every session).
public string Pattern;                  // The raw regular expression, just as you typed it.
public string Command;                  // The command to run when the event matches.
public int MatchCount;                  // How many times this expression has been matched.
public string ErrorMessage;             // The input expression was incorrect, so this string contains exception.Message.
private Regex Matcher;                  // The compiled, case-insensitive regex.
internal ListViewItem Row;              // Only internal use.

/// <summary>
/// You don't need this method. The internal use is to restore expressions from a saved file.
/// </summary>
public static RegexTrigger FromConfigLine(IrcControl owner, string line) {
	// A null or empty line yields null.
	if(line==null || line=="") {
		return null;
	}
	
	RegexTrigger trigger=null;
	
	// Expects "On|Off sender pattern [command...]"; Rest[3] keeps the whole rest of the line as
	// the command. A line that ends after the pattern is a trigger whose command was cleared.
	IrcControl.CommandLine words=new CALVOLIO.IrcControl.CommandLine(line, true, 0);
		if(words.Count>2) {
			// Any first word other than "On" (compared case-insensitively) means disabled.
			trigger=new RegexTrigger(owner, (string.Compare(words.Words[0], "On", true)==0) ? true : false, words.Words[1], words.Words[2], words.Count>3 ? words.Rest[3] : null);
			// An invalid pattern is discarded instead of being kept as a disabled entry.
			if(trigger.ErrorMessage!=null) {
				trigger.Detach();
				trigger=null;
			}
		}
	words.Clear();
	
	return trigger;
}
/// <summary>
/// Constructor. 
/// </summary>
/// <param name="regstr">Valid regular expression, for example: "myexpression(test)?[0-9]+\.exe"</param>
/// <param name="cmd">Command to execute on match. Groups of the expression are passed as the command's parameters.</param>
public RegexTrigger(IrcControl owner, bool enabled, string sender, string regstr, string cmd) {
	this.Owner=owner;
	this.IsEnabled=enabled;
	this.Sender=sender;
	this.Pattern=regstr;
	this.Command=cmd;
	this.MatchCount=0;
	this.ErrorMessage=null;
	
	// A bad pattern does not throw out of the constructor: the message is stored with line breaks
	// removed, and the trigger gets no row.
	try {
		this.Matcher=new Regex(regstr, RegexOptions.IgnoreCase | RegexOptions.Compiled);
	}
	catch(Exception ex) {
		this.Matcher=null;
		this.ErrorMessage=ex.Message.Replace("\r\n", " ");
	}
	
	if(this.Matcher!=null) {
	    if(owner.eventsWindow!=null) {
			this.Row=owner.eventsWindow.AddItem(this);
		}
		else {
		    this.Row=null;
		}
		// The summary refresh is skipped while the configuration is busy.
		if(owner.Config.IsBusy==false && owner.eventsWindow!=null) {
			owner.eventsWindow.UpdateSummary();
			owner.eventsWindow.UpdateState();
		}
	}
	else {
	    this.Row=null;
	}
}
/// <summary>
/// For internal use only.
/// </summary>
public void Detach() {
	if(this.Row!=null) {
		this.Row.SubItems.Clear();
		this.Row.Remove();
		this.Row=null;
	}
	this.Matcher=null;
	this.Owner=null;
}
/// <summary>
/// Private.
/// </summary>
public override string ToString() {
	// Quotes only the pattern; FromConfigLine reads this text back.
	return (this.IsEnabled ? "On" : "Off")+' '+Sender+" \""+Pattern+"\" "+this.Command;
} 
/// <summary>
/// Edits the event in place, for example if you enable or disable it.
/// </summary>
/// <param name="regstr">New raw regular expression, or null to keep the current one.</param>
/// <param name="cmd">New command to execute on match, or null to keep the current one; an empty string clears it.</param>
public string Update(bool enabled, string sender, string regstr, string cmd) {
	// The pattern is recompiled only when it changes. On failure the message is returned and
	// nothing is changed, including the enabled flag.
	if(regstr!=null && string.Compare(this.Pattern, regstr)!=0) {
	    Regex regex;
		try {
			regex=new Regex(regstr, RegexOptions.IgnoreCase | RegexOptions.Compiled);
		}
		catch(Exception ex) {
			return ex.Message.Replace("\r\n", " ");
		}
		this.Pattern=regstr;
		this.ErrorMessage=null;
		this.Matcher=regex;
	}
	this.IsEnabled=enabled;
	if(sender!=null) {
		this.Sender=sender;
	}
	if(cmd!=null) {
		// An empty string clears the command to null; null keeps the current command.
		this.Command=(cmd=="") ? null : cmd;
	}
	if(this.Owner.eventsWindow!=null) {
		this.Owner.eventsWindow.RefreshItem(this);
	}
	return null;
}
/// <summary>
/// Private.
/// </summary>
public void Evaluate(IrcControl.IrcConnection session, string text) {
	// A "*" sender matches every session; otherwise the sender must equal the session nick or the
	// remote host, ignoring case.
	if(this.Matcher==null || (this.Sender!="*" && (session.Nick==null || string.Compare(this.Sender, session.Nick, true)!=0) && string.Compare(this.Sender, session.Session.RemoteHost, true)!=0)) {
		return;
	}
	Match match=Matcher.Match(text);
	if(match.Success) {
		this.MatchCount++;
		if(this.Row!=null) {
			this.Row.SubItems[0].Text=this.MatchCount.ToString();
		}
		if(this.Owner.eventsWindow!=null) {
			this.Owner.eventsWindow.UpdateState();
		}
		// Only commands that begin with "/" and have text after the slash are run.
		if(this.Command!=null && this.Command.StartsWith("/") && this.Command.Length>1) {
		    IrcControl.CommandLine line=new CALVOLIO.IrcControl.CommandLine();
			// Words[0] is "-" and the groups follow from index 1, so Rest[t] joins words t and
			// onward with spaces. For example, groups a, b give Rest[1] = "a b".
			if(match.Groups.Count>1) {
				line.Count=match.Groups.Count;
				line.Words=new string[line.Count];
				line.Rest=new string[line.Count];
				line.Words[0]="-";
				for(int g=1, u=line.Count;g<u;g++) {
				    line.Words[g]=match.Groups[g].Value;
				}
				for(int t=0;t<line.Count;t++) {
				    StringBuilder rest=new StringBuilder();
                    for(int s=t;s<line.Count;s++) {
						if(s!=t) {
                            rest.Append(' ');
						}
                        rest.Append(line.Words[s]);
					}
                    line.Rest[t]=rest.ToString();
				}
			}
        	this.Owner.SendMessage(line, new CALVOLIO.IrcControl.ClientContext(session), this.Command);
        	line.Clear();
		}
	}
}

} // End of class.
        
}   // End of partial class: IrcControl
}   // End of namespace: CALVOLIO
