using System;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace CALVOLIO {
public partial class IrcControl: UserControl {

public partial class ChatNode {

internal IrcControl Owner;
/// <summary>
/// Index is kept as it stands; nothing in this part sets or reads it.
/// </summary>
public int Index;
internal CALVOLIO.IrcUserWindowControl Tab;
internal TreeNode Node;

} // End of class.
	
}   // End of partial class: IrcControl
}   // End of namespace: CALVOLIO
