/*
 * Event handlers for an options form keep its controls consistent: choosing a preset sets the
 * three level combos, and changing any of those combos clears the preset. The two numeric boxes
 * are kept in order so the minimum never exceeds the maximum. Closing the form, or pressing
 * Escape, clears the owner's reference to it.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace CALVOLIO
{
	internal partial class OptionsForm : System.Windows.Forms.Form
	{
		private void HandleFormClosing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			owner.Irc.optionsWindow = null;
		}

		private void HandleSelectionChanged(object sender, System.EventArgs e)
		{
			if (sender.Equals(PresetCombo))
			{
				if (PresetCombo.SelectedIndex == 0)
				{
					ThirdLevelCombo.SelectedIndex = 0;
					
					// Preset 0 sets the first two levels from ModeCombo; a mode index other than 0
					// or 1 leaves them as they were.
					if (ModeCombo.SelectedIndex == 0)
					{
						FirstLevelCombo.SelectedIndex = 0;
						SecondLevelCombo.SelectedIndex = 1;
					}
					else if (ModeCombo.SelectedIndex == 1)
					{
						FirstLevelCombo.SelectedIndex = 1;
						SecondLevelCombo.SelectedIndex = 0;
					}
				}
				else if (PresetCombo.SelectedIndex == 1)
				{
					ThirdLevelCombo.SelectedIndex = 2;
					FirstLevelCombo.SelectedIndex = 2;
					SecondLevelCombo.SelectedIndex = 2;
				}
				else if (PresetCombo.SelectedIndex == 2)
				{
					ThirdLevelCombo.SelectedIndex = 3;
					FirstLevelCombo.SelectedIndex = 3;
					SecondLevelCombo.SelectedIndex = 3;
				}
			}
			else if (sender.Equals(SecondLevelCombo) || sender.Equals(FirstLevelCombo) || sender.Equals(ThirdLevelCombo) || sender.Equals(ModeCombo) || sender.Equals(ExtraCombo))
			{
				// Index -1 leaves the preset combo with no selection.
				PresetCombo.SelectedIndex = -1;
			}
		}

		private void CancelTreeSelection(object sender, System.Windows.Forms.TreeViewCancelEventArgs e)
		{
			// Cancelling here blocks every node selection, so the tree cannot be selected from.
			e.Cancel = true;
		}

		private void HandleRangeChanged(object sender, System.EventArgs e)
		{
			if (sender.Equals(MinimumUpDown))
			{
				// This raises the maximum rather than rejecting the edit; a minimum set to 7
				// against a maximum of 5 makes the maximum 7.
				if (MaximumUpDown.Value < MinimumUpDown.Value) MaximumUpDown.Value = MinimumUpDown.Value;
			}
			else if (sender.Equals(MaximumUpDown))
			{
				if (MinimumUpDown.Value > MaximumUpDown.Value) MinimumUpDown.Value = MaximumUpDown.Value;
			}
		}

		private void HandleEscapeKey(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			// Character 27 is the ASCII Escape key.
			if (e.KeyChar == 27)
			{
				e.Handled = true;
				// Clears the owner's reference as HandleFormClosing does, since disposing is done
				// here directly.
				Dispose(); owner.Irc.optionsWindow = null;
			}
		}
	}
}
