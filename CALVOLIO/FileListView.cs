using System;
using System.IO;
using System.Windows.Forms;

namespace CALVOLIO
{
	/// <summary>
	/// File browser of the Files panel: a folder tree beside the file list, with an optional
	/// location line above and status bar below.
	/// </summary>
	internal partial class FileListView : UserControl
	{
		/// <summary>
		/// The state only changes the status bar text.
		/// </summary>
		public enum HubState { Active, Inactive }

		public delegate void FileActionHandler(object sender, FileActionArgs e);

		public class FileActionArgs : EventArgs
		{
			private FileSystemInfo entry;

			public FileActionArgs(FileSystemInfo entry)
			{
				this.entry = entry;
			}

			public FileEntry GetEntry()
			{
				// Every call wraps the entry in a new FileEntry.
				return new FileEntry(entry);
			}
		}

		public class FileEntry
		{
			private FileSystemInfo info;

			public FileEntry(FileSystemInfo info)
			{
				this.info = info;
			}

			public string GetName()
			{
				// A drive root has no name of its own, so its full path stands for it.
				return info.Name != "" ? info.Name : info.FullName;
			}
		}

		public event KeyEventHandler ListKeyDown;
		public event MouseEventHandler ListMouseDown;
		public event KeyPressEventHandler ListKeyPress;
		public event FileActionHandler FolderChanged;

		private TreeView folderTree;
		private Splitter splitter;
		private ListView fileList;
		private TextBox location;
		private StatusBar statusBar;
		private HubState state = HubState.Inactive;
		private bool autoReconnect = false;

		public FileListView()
		{
			folderTree = new TreeView();
			splitter = new Splitter();
			fileList = new ListView();
			location = new TextBox();
			statusBar = new StatusBar();
			SuspendLayout();
			folderTree.Dock = DockStyle.Left;
			folderTree.Width = 180;
			folderTree.HideSelection = false;
			folderTree.BeforeExpand += new TreeViewCancelEventHandler(folderTree_BeforeExpand);
			folderTree.AfterSelect += new TreeViewEventHandler(folderTree_AfterSelect);
			folderTree.KeyDown += new KeyEventHandler(OnListKeyDown);
			folderTree.MouseDown += new MouseEventHandler(OnListMouseDown);
			folderTree.KeyPress += new KeyPressEventHandler(OnListKeyPress);
			splitter.Dock = DockStyle.Left;
			fileList.Dock = DockStyle.Fill;
			fileList.View = View.Details;
			fileList.FullRowSelect = true;
			fileList.Columns.Add("Name", 200, HorizontalAlignment.Left);
			fileList.Columns.Add("Size", 80, HorizontalAlignment.Right);
			fileList.Columns.Add("Date", 120, HorizontalAlignment.Left);
			fileList.KeyDown += new KeyEventHandler(OnListKeyDown);
			fileList.MouseDown += new MouseEventHandler(OnListMouseDown);
			fileList.KeyPress += new KeyPressEventHandler(OnListKeyPress);
			location.Dock = DockStyle.Top;
			location.ReadOnly = true;
			statusBar.Dock = DockStyle.Bottom;
			// The Fill list must be added first, because later controls dock first. The status bar
			// and location line then span the full width, and the splitter sits right of the tree.
			Controls.Add(fileList);
			Controls.Add(splitter);
			Controls.Add(folderTree);
			Controls.Add(location);
			Controls.Add(statusBar);
			ResumeLayout(false);

			// Each drive becomes a root node whose subfolders are read only when it is first
			// expanded.
			foreach (string drive in Directory.GetLogicalDrives())
			{
				folderTree.Nodes.Add(CreateFolderNode(new DirectoryInfo(drive)));
			}
			UpdateStatus();
		}

		public void SetListMenu(ContextMenu menu)
		{
			fileList.ContextMenu = menu;
		}

		public void SetFolderMenu(ContextMenu menu)
		{
			folderTree.ContextMenu = menu;
		}

		public void SetShowLocation(bool value)
		{
			location.Visible = value;
		}

		public void SetShowStatusBar(bool value)
		{
			statusBar.Visible = value;
		}

		public void SetState(HubState value)
		{
			state = value;
			UpdateStatus();
		}

		public void SetAutoReconnect(bool value)
		{
			autoReconnect = value;
		}

		/// <summary>Shows or hides the folder tree (FilesShowTree).</summary>
		public void SetCanClose(bool value)
		{
			// The splitter is shown and hidden with the tree.
			folderTree.Visible = splitter.Visible = value;
		}

		/// <summary>The Files fill and text colours reach the list, the folder tree and the location line.</summary>
		protected override void OnBackColorChanged(EventArgs e)
		{
			base.OnBackColorChanged(e);
			fileList.BackColor = folderTree.BackColor = location.BackColor = BackColor;
		}

		protected override void OnForeColorChanged(EventArgs e)
		{
			base.OnForeColorChanged(e);
			fileList.ForeColor = folderTree.ForeColor = location.ForeColor = ForeColor;
		}

		private static TreeNode CreateFolderNode(DirectoryInfo folder)
		{
			TreeNode node = new TreeNode(folder.Name != "" ? folder.Name : folder.FullName);
			node.Tag = folder;
			// A placeholder child gives every folder an expander; it is replaced on first expand.
			node.Nodes.Add(new TreeNode());
			return node;
		}

		private void folderTree_BeforeExpand(object sender, TreeViewCancelEventArgs e)
		{
			// A folder with exactly one real subfolder has a tagged child, so it is never read
			// twice.
			if (e.Node.Nodes.Count == 1 && e.Node.Nodes[0].Tag == null)
			{
				// Cleared before reading, so a failure leaves no placeholder behind, and the
				// folder is not retried.
				e.Node.Nodes.Clear();
				try
				{
					foreach (DirectoryInfo folder in ((DirectoryInfo)e.Node.Tag).GetDirectories())
					{
						e.Node.Nodes.Add(CreateFolderNode(folder));
					}
				}
				catch (Exception)
				{
					// An unreadable folder simply shows no subfolders.
				}
			}
		}

		private void folderTree_AfterSelect(object sender, TreeViewEventArgs e)
		{
			// Every tree node is made by CreateFolderNode, so the Tag is always a DirectoryInfo.
			DirectoryInfo folder = (DirectoryInfo)e.Node.Tag;
			fileList.BeginUpdate();
			fileList.Items.Clear();
			try
			{
				foreach (FileInfo file in folder.GetFiles())
				{
					// Values follow the Name, Size, Date columns. "n0" adds group separators, so
					// 1234567 is "1,234,567" in an en-US culture.
					fileList.Items.Add(new ListViewItem(new string[] { file.Name, file.Length.ToString("n0"), file.LastWriteTime.ToString("g") }));
				}
			}
			catch (Exception)
			{
				// An unreadable folder shows an empty list.
			}
			// Outside the try, so updating resumes even when listing fails.
			fileList.EndUpdate();
			location.Text = folder.FullName;
			UpdateStatus();
			// Raised after the list and location are updated, and also for folders whose listing
			// failed.
			if (FolderChanged != null)
				FolderChanged(this, new FileActionArgs(folder));
		}

		private void UpdateStatus()
		{
			// Gives, for example, "12 files  Active".
			statusBar.Text = fileList.Items.Count.ToString() + " files  " + (state == HubState.Active ? "Active" : "Inactive");
		}

		private void OnListKeyDown(object sender, KeyEventArgs e)
		{
			// The tree and the list share these forwarders, so sender is the inner control, not
			// this view.
			if (ListKeyDown != null)
				ListKeyDown(sender, e);
		}

		private void OnListMouseDown(object sender, MouseEventArgs e)
		{
			if (ListMouseDown != null)
				ListMouseDown(sender, e);
		}

		private void OnListKeyPress(object sender, KeyPressEventArgs e)
		{
			if (ListKeyPress != null)
				ListKeyPress(sender, e);
		}
	}
}
