/*
 * Keeps a transfers list pane in step with the owner's DccTransfers collection. The constructor
 * docks the pane according to configuration and registers a tree node. It then creates one row per
 * existing transfer, storing the row in the transfer's Item and the transfer in the row's Tag.
 * UpdateSummary rebuilds the pane title from the transfers currently moving data, UpdateState
 * raises the pane and may play an alert sound, and SortBy reorders rows through TransferSorter.
 * Release must be the last call, since it clears Owner and ListPanel, which the other methods
 * dereference.
 */
using System;
using System.Collections;
using System.Text;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Globalization;

namespace CALVOLIO {
	public partial class IrcControl: UserControl {

/// <summary>
/// A class that handles the DCC GUI display for a session.
/// </summary>
public class DccFileItem {

internal IrcControl Owner;
public int ViewId;                             // The id of the view this DCC manager is associated with. 
internal TransferSorter Sorter;                // Only internal use.
internal CALVOLIO.TransferListControl ListPanel;   // Only internal use.
internal TreeNode Node;

/// <summary>
/// You don't need this constructor.
/// </summary>
public DccFileItem(IrcControl owner) {
	this.Owner=owner;
	// ViewId is later passed to ConfigStore.AlarmKind in UpdateState to pick the alert behaviour.
	this.ViewId=owner.Config.GetAlarmNewData();

	// The sorter begins on column 1, but nothing is sorted until SortBy runs.
	this.Sorter=new TransferSorter(1);
	this.ListPanel=new CALVOLIO.TransferListControl(new CALVOLIO.IrcControl.ClientContext(this));
	// DefaultPanelTransfers 0, 1 and 2 put the pane in the left, bottom or right dock and select
	// it. 3 adds it to the right dock and pops it out. Any other value leaves the pane in no dock.
	if(owner.Config.DefaultPanelTransfers==1) {
	    owner.BottomDock.AddPage(this.ListPanel.tree);
		owner.BottomDock.SelectPage(this.ListPanel.tree);
    } 
	else if(owner.Config.DefaultPanelTransfers==2) {
	    owner.RightDock.AddPage(this.ListPanel.tree);
		owner.RightDock.SelectPage(this.ListPanel.tree);
    } 
    else if(owner.Config.DefaultPanelTransfers==0) {
	    owner.LeftDock.AddPage(this.ListPanel.tree);
		owner.LeftDock.SelectPage(this.ListPanel.tree);
	} 
	else if(owner.Config.DefaultPanelTransfers==3) {
	    owner.RightDock.AddPage(this.ListPanel.tree);
		this.ListPanel.tree.PopOutAtHost();
	}
	
	// Without a tree window Node stays null, and Release then skips node removal as well.
	if(owner.treeWindow!=null) {
		this.Node=owner.treeWindow.AddNode(this);
	}
	else {
		this.Node=null;
	}
      
    // AddItem creates each row empty; UpdateListItem is called on each transfer once its Item
    // points at the new row.
    foreach (CALVOLIO.IrcControl.DccTransfer transfer in owner.DccTransfers) {
        transfer.Item=this.AddItem(transfer);
		transfer.UpdateListItem();
    }
    this.UpdateSummary();
}
/// <summary>
/// Closes down this DCC manager and detaches all of the DCC objects in it.
/// </summary>
public void Release() {
	// Breaking both links (row Tag and transfer Item) lets the transfers outlive this pane. The
	// rows are cleared but not removed one by one, since the pane itself is disposed just below.
	foreach (CALVOLIO.IrcControl.DccTransfer transfer in this.Owner.DccTransfers) {
	    if(transfer.Item!=null) {
			transfer.Item.Tag=null;
			transfer.Item.SubItems.Clear();
			transfer.Item=null;
		}
	}
	if(this.Owner.treeWindow!=null) {
		this.Owner.treeWindow.RemoveNode(this);
	}
	this.ListPanel.Dispose();
	this.ListPanel=null;
	this.Owner=null;
}
/// <summary>
/// Private.
/// </summary>
public ListViewItem AddItem(IrcControl.DccTransfer transfer) {
	ListViewItem item;
	// Nine null columns match the nine sortable TransferColumn values; TransferSorter reads column
	// N from SubItems[N-1].
	string[] columns=new string[9];
    item=new ListViewItem(columns);
	// The numeric sort branches read the transfer through this Tag back-reference.
	item.Tag=transfer;
    this.ListPanel.transferList.Items.Add(item);
	return item;
}
public void UpdateState() {
	// Alerts only when the pane isn't already focused in its dock group. A side flag for ViewId
	// pins the pane, otherwise it is just made active, and a configured style also plays a sound.
	if(this.ListPanel.tree.IsFocusedInGroup()==false) {
     	if(IrcControl.ConfigStore.AlarmKind.HasSideFlag(this.ViewId)==true) {
			this.ListPanel.tree.SetIsPinned(true);
		}
		else {
			this.ListPanel.tree.SetIsActive(true);
		}
		if(IrcControl.ConfigStore.AlarmKind.HasStyle(this.ViewId)==true) {
			this.Owner.PlaySoundForEvent(IrcControl.ConfigStore.AlarmKind.GetStyle(this.ViewId));
		}
	}
}
public void UpdateSummary() {
	StringBuilder text=new StringBuilder("Transfers"); 
	
	int inCount=0;           // Receiving.
	int inRate=0;            // Receiving - bytes per second.
	int outCount=0;          // Sending.
	int outRate=0;           // Sending - bytes per second.
	
	// Only transfers in the Transferring phase count, and each one's Progress is added to its
	// direction's rate.
	foreach (CALVOLIO.IrcControl.DccTransfer transfer in this.Owner.DccTransfers) {
		if(transfer.Phase==CALVOLIO.IrcControl.DccTransfer.TransferPhase.Transferring) {
			if(transfer.IsDownload==true) {
				inCount++;
				inRate+=transfer.Progress;
			}
			else {
				outCount++;
				outRate+=transfer.Progress;
			}
		}
	}
	
	// Example: two downloads with Progress 2048 and 1024 and no uploads give "Transfers: [IN: 2 /
	// 3.0 K/s]". With nothing moving, the title stays just "Transfers".
	if(inCount>0 || outCount>0) {
		text.Append(':');
	}
	if(inCount>0) {
		text.Append(" [IN: ");
		text.Append(inCount.ToString());
		text.Append(" / ");
		// Format "n1" with the invariant culture gives one decimal and comma group separators, so
		// 1536000 shows as "1,500.0".
		text.Append(((double) (inRate / 1024.00)).ToString("n1", CultureInfo.InvariantCulture.NumberFormat));
		text.Append(" K/s]");
	}
	if(outCount>0) {
		text.Append(" [OUT: ");
		text.Append(outCount.ToString());
		text.Append(" / ");
		text.Append(((double) (outRate / 1024.00)).ToString("n1", CultureInfo.InvariantCulture.NumberFormat));
		text.Append(" K/s]");
	}
	// The combined total is added only when both directions are active at once.
	if(inCount>0 && outCount>0) {
		text.Append(" [ALL: ");
		text.Append(Convert.ToString(inCount+outCount));
		text.Append(" / ");
		text.Append(((double) ((inRate+outRate) / 1024.00)).ToString("n1", CultureInfo.InvariantCulture.NumberFormat));
		text.Append(" K/s]");
	}
	
	string title=text.ToString();
	this.ListPanel.tree.Text=title;
}
public void SortBy(int column) {
	// The column is stored even when no sort runs, so Compare uses it on later calls.
	this.Sorter.Column=column;
	// Column 0 means sorting is off, and with fewer than two rows there is nothing to reorder.
	if(column==0 || this.ListPanel.transferList.Items.Count<2) {
		return;
	}

	// Rows are copied into an array and sorted there with Sorter, then the list is cleared and
	// refilled in the new order.
	ListViewItem[] items=new ListViewItem[this.ListPanel.transferList.Items.Count];
	this.ListPanel.transferList.Items.CopyTo(items, 0);
	System.Array.Sort(items, this.Sorter);
	this.ListPanel.transferList.Items.Clear();
	this.ListPanel.transferList.Items.AddRange(items);
}
public class TransferSorter: IComparer {
	public int Column;
	public TransferSorter(int column) {
		this.Column=column;
	}
	public int Compare(object x, object y) {
		// Column N compares the text or transfer behind SubItems[N-1].
		int index=this.Column-1;
		
		if(this.Column==0) {
			return 0;
		}
		// Sort by text.
		else if(this.Column==TransferColumn.Nick || this.Column==TransferColumn.FileName || this.Column==TransferColumn.Host || this.Column==TransferColumn.Progress) {
			// Null texts sort after non-null ones, then empty texts after non-empty ones. The rest
			// compare case-insensitively, so "bob" and "Bob" tie.
			if(((ListViewItem) x).SubItems[index].Text==null && ((ListViewItem) y).SubItems[index].Text==null) {
				return 0;
			}
			else if(((ListViewItem) x).SubItems[index].Text==null) {
				return 1;
			}
			else if(((ListViewItem) y).SubItems[index].Text==null) {
				return -1;
			}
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
		// Sort by bytes transferred.
		else if(this.Column==TransferColumn.Speed) {
		    // The numeric branches read the DccTransfer held in each row's Tag, and rows without
		    // one sort last.
		    IrcControl.DccTransfer first=(IrcControl.DccTransfer) ((ListViewItem) x).Tag;
		    IrcControl.DccTransfer second=(IrcControl.DccTransfer) ((ListViewItem) y).Tag;
			if(first==null && second==null) {
				return 0;
			}
			else if(first==null) {
				return 1;
			}
			else if(second==null) {
				return -1;
			}
			// The larger BytesTransferred comes first, so this column sorts descending.
			if(second.BytesTransferred<first.BytesTransferred) {
				return -1;
			}
			else if(second.BytesTransferred>first.BytesTransferred) {
				return 1;
			}
			return 0;
		}
		// Sort by percent done.
		else if(this.Column==TransferColumn.Elapsed) {
		    IrcControl.DccTransfer first=(IrcControl.DccTransfer) ((ListViewItem) x).Tag;
		    IrcControl.DccTransfer second=(IrcControl.DccTransfer) ((ListViewItem) y).Tag;
			if(first==null && second==null) {
				return 0;
			}
			else if(first==null) {
				return 1;
			}
			else if(second==null) {
				return -1;
			}
			// Descending by PercentDone, with equal values tying.
			if(second.PercentDone<first.PercentDone) {
				return -1;
			}
			else if(second.PercentDone>first.PercentDone) {
				return 1;
			}
			return 0;
		}
		// Sort by transfer speed.
		else if(this.Column==TransferColumn.Status) {
		    IrcControl.DccTransfer first=(IrcControl.DccTransfer) ((ListViewItem) x).Tag;
		    IrcControl.DccTransfer second=(IrcControl.DccTransfer) ((ListViewItem) y).Tag;
			if(first==null && second==null) {
				return 0;
			}
			else if(first==null) {
				return 1;
			}
			else if(second==null) {
				return -1;
			}
			// Descending by Progress, with equal values tying.
			if(second.Progress<first.Progress) {
				return -1;
			}
			else if(second.Progress>first.Progress) {
				return 1;
			}
			return 0;
		}
		// Sort by elapsed time.
		else if(this.Column==TransferColumn.Remaining) {
		    IrcControl.DccTransfer first=(IrcControl.DccTransfer) ((ListViewItem) x).Tag;
		    IrcControl.DccTransfer second=(IrcControl.DccTransfer) ((ListViewItem) y).Tag;
			if(first==null && second==null) {
				return 0;
			}
			else if(first==null) {
				return 1;
			}
			else if(second==null) {
				return -1;
			}
			// Descending by Elapsed, with equal values tying.
			if(second.Elapsed<first.Elapsed) {
				return -1;
			}
			else if(second.Elapsed>first.Elapsed) {
				return 1;
			}
			return 0;
		}
		// Sort by remaining time.
		else if(this.Column==TransferColumn.Priority) {
		    IrcControl.DccTransfer first=(IrcControl.DccTransfer) ((ListViewItem) x).Tag;
		    IrcControl.DccTransfer second=(IrcControl.DccTransfer) ((ListViewItem) y).Tag;
			if(first==null && second==null) {
				return 0;
			}
			else if(first==null) {
				return 1;
			}
			else if(second==null) {
				return -1;
			}
			// Unlike the other numeric columns this one is ascending: the smaller Remaining comes
			// first, e.g. 30 before 120.
			if(second.Remaining>first.Remaining) {
				return -1;
			}
			else if(second.Remaining<first.Remaining) {
				return 1;
			}
			return 0;
		}
		// Any other column number compares as equal, leaving the order unchanged.
		return 0;
	}
	/// <summary>
	/// Column numbers are 1-based, and the matching SubItems index is one less.
	/// </summary>
	public class TransferColumn {                  // Sorting columns (0 == inactive).
		public const int None=0;
		public const int Nick=1;
		public const int FileName=2;
		public const int Host=3;
		public const int Speed=4;
		public const int Progress=5;
		public const int Elapsed=6;
		public const int Status=7;
		public const int Remaining=8;
		public const int Priority=9;
	}
}

} // End of class.

}   // End of partial class: IrcControl
}   // End of namespace: CALVOLIO
