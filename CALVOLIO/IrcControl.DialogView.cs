/*
 * Shows the owner's RegexTriggers in an events list pane. The constructor docks the pane by
 * configuration and adds a tree node. It then adds one row per trigger, linking the row's Tag to
 * the trigger and the trigger's Row to the row; RefreshItem rewrites a row after a trigger
 * changes. UpdateSummary puts the row count in the title, UpdateState alerts when the pane is
 * unfocused, and SortBy reorders rows with TriggerSorter. Release clears Owner and ListPanel, so
 * no other method may be called after it.
 */
using System;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace CALVOLIO {
	public partial class IrcControl: UserControl {

/// <summary>
/// A class that handles the definitions (events) GUI display for a session.
/// </summary>
public class DialogView {

internal IrcControl Owner;
public int ViewId;                            // The id of the view this manager is associated with. 
internal TriggerSorter Sorter;                // Only internal use.
internal CALVOLIO.EventListControl ListPanel;     // Only internal use.
internal TreeNode Node;

/// <summary>
/// You don't need this constructor.
/// </summary>
public DialogView(IrcControl owner) {
	this.Owner=owner;
	this.ViewId=owner.Config.GetAlarmNewData();

	// The sorter starts on column 0, so sorting is off until SortBy picks a column.
	this.Sorter=new TriggerSorter(0);
	this.ListPanel=new CALVOLIO.EventListControl(new CALVOLIO.IrcControl.ClientContext(this));
	// DefaultPanelEvents uses the same mapping as the transfers pane: 0 left, 1 bottom, 2 right,
	// and 3 right and popped out. Other values dock nothing.
	if(owner.Config.DefaultPanelEvents==1) {
	    owner.BottomDock.AddPage(this.ListPanel.DockPane);
		owner.BottomDock.SelectPage(this.ListPanel.DockPane);
    } 
	else if(owner.Config.DefaultPanelEvents==2) {
	    owner.RightDock.AddPage(this.ListPanel.DockPane);
		owner.RightDock.SelectPage(this.ListPanel.DockPane);
    } 
    else if(owner.Config.DefaultPanelEvents==0) {
	    owner.LeftDock.AddPage(this.ListPanel.DockPane);
		owner.LeftDock.SelectPage(this.ListPanel.DockPane);
	} 
	else if(owner.Config.DefaultPanelEvents==3) {
	    owner.RightDock.AddPage(this.ListPanel.DockPane);
		this.ListPanel.DockPane.PopOutAtHost();
	}
	
	if(owner.treeWindow!=null) {
		this.Node=owner.treeWindow.AddNode(this);
	}
	else {
		this.Node=null;
	}
      
    foreach (RegexTrigger trigger in owner.RegexTriggers) {
		trigger.Row=this.AddItem(trigger);
	}
    this.UpdateSummary();
}
/// <summary>
/// Closes down this manager and detaches all of the event objects in it.
/// </summary>
public void Release() {
	// Unlinks every trigger from its row so the triggers survive the pane's disposal.
	foreach (RegexTrigger trigger in this.Owner.RegexTriggers) {
	    if(trigger.Row!=null) {
			trigger.Row.Tag=null;
			trigger.Row.SubItems.Clear();
			trigger.Row=null;
		}
	}
	if(this.Owner.treeWindow!=null) {
		this.Owner.treeWindow.RemoveNode(this);
	}
	this.ListPanel.Dispose();
	this.ListPanel=null;
	this.Owner=null;
}
public void UpdateState() {
	// Same alert rule as the transfers pane: act only when unfocused in its group, pin or activate
	// according to the side flag, and play a sound according to the style.
	if(this.ListPanel.DockPane.IsFocusedInGroup()==false) {
     	if(ConfigStore.AlarmKind.HasSideFlag(this.ViewId)==true) {
			this.ListPanel.DockPane.SetIsPinned(true);
		}
		else {
			this.ListPanel.DockPane.SetIsActive(true);
		}
		if(ConfigStore.AlarmKind.HasStyle(this.ViewId)==true) {
			this.Owner.PlaySoundForEvent(ConfigStore.AlarmKind.GetStyle(this.ViewId));
		}
	}
}
public void UpdateSummary() {
	string title="Events";
	int count;
	// Example: three rows give "Events: 3", and an empty list shows just "Events".
	if((count=this.ListPanel.eventList.Items.Count)>0) {
		title+=": "+count.ToString();
	}
	
	this.ListPanel.DockPane.Text=title; 
}
/// <summary>
/// Private.
/// </summary>
public ListViewItem AddItem(IrcControl.RegexTrigger trigger) {
	ListViewItem item;
	// Column order is count, sender, pattern, command, and RefreshItem writes the same four
	// subitems by index.
	string[] columns=new string[4];
	columns[0]=trigger.MatchCount.ToString();
	columns[1]=trigger.Sender;
	columns[2]=trigger.Pattern;
	columns[3]=trigger.Command;
    item=new ListViewItem(columns);
	item.Checked=trigger.IsEnabled;
	item.Tag=trigger;
    this.ListPanel.eventList.Items.Add(item);
	return item;
}
/// <summary>
/// Private.
/// </summary>
public void RefreshItem(IrcControl.RegexTrigger trigger) {
	// Triggers without a row are left alone.
	if(trigger.Row!=null) {
	    trigger.Row.Checked=trigger.IsEnabled;
        trigger.Row.SubItems[0].Text=trigger.MatchCount.ToString();
		trigger.Row.SubItems[1].Text=trigger.Sender;
		trigger.Row.SubItems[2].Text=trigger.Pattern;
		trigger.Row.SubItems[3].Text=trigger.Command;
	}
}
/// <summary>
/// Private.
/// </summary>
public void ClearItems() {
	this.ListPanel.eventList.Items.Clear();
}
public void SortBy(int column) {
	Sorter.Column=column;
	// Column 0 turns sorting off, and fewer than two rows need no work; the column is still saved.
	if(column==0 || this.ListPanel.eventList.Items.Count<2) {
		return;
	}

	if(column==TriggerSorter.TriggerColumn.Count || column==TriggerSorter.TriggerColumn.Pattern || column==TriggerSorter.TriggerColumn.Command || column==TriggerSorter.TriggerColumn.Sender) {
		// The hint is painted at once with Update before the sort holds the thread. UpdateSummary
		// afterwards rewrites the title, which removes it.
		ListPanel.DockPane.Text+="  [Sorting...]";
		ListPanel.DockPane.Update();
		
		ListViewItem[] items=new ListViewItem[this.ListPanel.eventList.Items.Count];
		this.ListPanel.eventList.Items.CopyTo(items, 0);
		System.Array.Sort(items, Sorter);
		this.ListPanel.eventList.Items.Clear();
		this.ListPanel.eventList.Items.AddRange(items);
		this.UpdateSummary();
	}
}
public class TriggerSorter: System.Collections.IComparer {
	public int Column;
	public TriggerSorter(int column) {
		this.Column=column;
	}
	public int Compare(object x, object y) {
		// Column N compares SubItems[N-1].
		int index=this.Column-1;
	
		if(this.Column==TriggerColumn.None) {
			return 0;
		}
		// Sort by total.
		else if(this.Column==TriggerColumn.Count) {
			// Null texts sort last, and a text that isn't an integer makes the pair compare equal.
			if(((ListViewItem) x).SubItems[index].Text==null && ((ListViewItem) y).SubItems[index].Text==null) {
				return 0;
			}
			else if(((ListViewItem) x).SubItems[index].Text==null) {
				return 1;
			}
			else if(((ListViewItem) y).SubItems[index].Text==null) {
				return -1;
			}
			int first;
			int second;
			try {
				first=int.Parse(((ListViewItem) x).SubItems[index].Text);
			}
			catch {
				return 0;
			}
			try {
				second=int.Parse(((ListViewItem) y).SubItems[index].Text);
			}
			catch {
				return 0;
			}
			// Comparing "5" with "12" returns 7, so "12" goes first and counts sort descending.
			return second-first;
		}
		// Sort by other strings.
		else if(this.Column==TriggerColumn.Pattern || this.Column==TriggerColumn.Command || this.Column==TriggerColumn.Sender) {
			if(((ListViewItem) x).SubItems[index].Text==null && ((ListViewItem) y).SubItems[index].Text==null) {
				return 0;
			}
			else if(((ListViewItem) x).SubItems[index].Text==null) {
				return 1;
			}
			else if(((ListViewItem) y).SubItems[index].Text==null) {
				return -1;
			}
			// Empty texts come after non-empty ones, and the rest compare case-insensitively.
			if(((ListViewItem) x).SubItems[index].Text=="" && ((ListViewItem) y).SubItems[index].Text=="") {
				return 0;
			}
			else if(((ListViewItem) x).SubItems[index].Text=="") {
				return 1;
			}
			else if(((ListViewItem) y).SubItems[index].Text=="") {
				return -1;
			}
			return String.Compare(((ListViewItem) x).SubItems[index].Text, ((ListViewItem) y).SubItems[index].Text, true);
		}
		return 0;
	}

	public class TriggerColumn {                  // Sorting columns (0 == inactive).
		public const int None=0;
		public const int Count=1;
		public const int Pattern=2;
		public const int Command=3;
		public const int Sender=4;
	}
 
} // End of class.
	
} // End of class.

}   // End of partial class: IrcControl
}   // End of namespace: CALVOLIO
