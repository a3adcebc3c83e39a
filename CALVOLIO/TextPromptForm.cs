using System;
using System.Drawing;
using System.Windows.Forms;

namespace CALVOLIO
{
	/// <summary>
	/// The non-modal dialog of a queued request: its title, a text box holding SelectedPath (none
	/// when that is null) and a button for each of Extra1 to Extra3 that is set. Button N runs
	/// command N of the request with the text typed; closing completes the request, which shows
	/// the next one.
	/// </summary>
	internal class TextPromptForm : Form
	{
		private IrcControl.DialogQueue.DialogRequest request;
		internal TextBox Input;
		internal Button[] Buttons = new Button[3];

		public TextPromptForm(IrcControl.DialogQueue.DialogRequest request)
		{
			this.request = request;
			Form host = request.Owner.Irc.FindForm();
			Text = host != null ? host.Text : "";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterScreen;

			Label label = new Label();
			label.Text = request.Title;
			label.Location = new Point(10, 10);
			label.Size = new Size(340, label.GetPreferredSize(new Size(340, 0)).Height);
			Controls.Add(label);
			int y = label.Bottom + 8;
			if (request.SelectedPath != null)
			{
				Input = new TextBox();
				Input.Text = request.SelectedPath;
				Input.Location = new Point(10, y);
				Input.Width = 340;
				Controls.Add(Input);
				y = Input.Bottom + 8;
			}
			string[] labels = { request.Extra1, request.Extra2, request.Extra3 };
			for (int i = 0; i < 3; i++)
			{
				if (labels[i] == null)
					continue;
				Buttons[i] = new Button();
				Buttons[i].Text = labels[i];
				Buttons[i].Tag = i + 1;
				Buttons[i].Location = new Point(110 + i * 80, y);
				Buttons[i].Click += new EventHandler(OnButtonClick);
				Controls.Add(Buttons[i]);
				// The last button, as "OK", answers Enter.
				AcceptButton = Buttons[i];
			}
			ClientSize = new Size(360, y + 33);
			Closed += new EventHandler(OnClosed);
			Show();
		}

		private void OnButtonClick(object sender, EventArgs e)
		{
			IrcControl.DialogQueue.SendResult(request, (int)((Button)sender).Tag, Input != null ? Input.Text : null);
			Close();
		}

		private void OnClosed(object sender, EventArgs e)
		{
			IrcControl.DialogQueue.Complete(request);
		}
	}
}
