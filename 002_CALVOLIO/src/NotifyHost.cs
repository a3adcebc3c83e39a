using System;
using System.Windows.Forms;

namespace CALVOLIO
{
	internal partial class NotifyHost : UserControl
	{
	}
}
