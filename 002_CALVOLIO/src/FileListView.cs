using System;
using System.Windows.Forms;

namespace CALVOLIO
{
	internal partial class FileListView : UserControl
	{
		public class FileActionArgs : EventArgs
		{
		}
	}
}
