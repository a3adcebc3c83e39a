/*
 * Holds one channel-list window's owner, view, target, timestamp flag, window index, log writer
 * and tree node.
 */
using System.IO;
using System.Windows.Forms;
using System.Net.Sockets;

namespace CALVOLIO
{
	public partial class IrcControl : UserControl
	{
    public partial class ChannelList
    {
			internal IrcControl Owner;
			internal CALVOLIO.IrcUserWindowControl View = null;

			public string Target;

			public bool ShowTimestamps;
			public int WindowIndex;

			public StreamWriter Log = null;

			internal TreeNode TreeNode = null;
		}
	}
}
