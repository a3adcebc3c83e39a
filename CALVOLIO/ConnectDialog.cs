using System;
using System.Drawing;
using System.Windows.Forms;

namespace CALVOLIO
{
	/// <summary>
	/// The lock password prompt, shown modally by LoadConf (LockOnStart), by IrcControl.Lock and
	/// by the Options dialog before the Restrict fields can be changed. It closes with OK only
	/// when the typed text's IrcControl.LockCode equals Config.LockCode, the lock code the
	/// Options dialog stores for the password; Cancel closes it with Cancel.
	/// </summary>
	public class ConnectDialog : Form
	{
		private IrcControl owner;
		internal TextBox passwordBox;
		internal Button okButton;
		private Button cancelButton;

		public ConnectDialog(IrcControl owner)
		{
			this.owner = owner;

			Label label = new Label();
			label.Text = "Lock password:";
			label.SetBounds(8, 10, 224, 16);

			passwordBox = new TextBox();
			passwordBox.PasswordChar = '*';
			passwordBox.SetBounds(8, 30, 224, 20);

			okButton = new Button();
			okButton.Text = "OK";
			okButton.SetBounds(76, 60, 75, 23);
			okButton.Click += new EventHandler(OnOkClick);

			cancelButton = new Button();
			cancelButton.Text = "Cancel";
			cancelButton.DialogResult = DialogResult.Cancel;
			cancelButton.SetBounds(157, 60, 75, 23);

			Controls.AddRange(new Control[] { label, passwordBox, okButton, cancelButton });
			AcceptButton = okButton;
			CancelButton = cancelButton;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			StartPosition = FormStartPosition.CenterScreen;
			ClientSize = new Size(240, 91);
		}

		private void OnOkClick(object sender, EventArgs e)
		{
			// A wrong password keeps the dialog open with the text selected for another try.
			if (IrcControl.LockCode(passwordBox.Text) == owner.Config.LockCode)
			{
				DialogResult = DialogResult.OK;
				return;
			}
			passwordBox.SelectAll();
			passwordBox.Focus();
		}
	}
}
