using System;
using System.Collections;
using System.Windows.Forms;

namespace CALVOLIO
{
	public partial class IrcControl : UserControl
	{
		public partial class ChannelWindow
		{
		}
	}
}
