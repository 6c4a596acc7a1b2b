using System;
using System.Windows;
using System.IO;
using CyvaRia;

namespace PhotoSelector
{
	/// <summary>
	/// Window for renaming a photo
	/// </summary>
	public partial class Rename : Window
	{
		/// <summary>
		/// Full path to the original file
		/// </summary>
		public string OldName { get; private set; }
		
		/// <summary>
		/// Full path to the file after renaming is done
		/// </summary>
		public string NewName { get; private set; }

		/// <summary>
		/// Takes the full path of the file to rename. The proposed name is the capture time plus
		/// the lowercased old extension; without a capture time it falls back to the current file
		/// name.
		/// </summary>
		public Rename(string path)
		{
			InitializeComponent();

			OldName = path;
			oldName.Text = Path.GetFileName(path);

			var dt = MainWindow.Exif.GetCreationTime(path);
			if (dt != null)
				newName.Text = dt.Value.ToString("yyyyMMdd-HHmmss") + (Path.GetExtension(path) ?? "").ToLower();
			else
				newName.Text = oldName.Text;			

			// Focus and select all so typing replaces the whole proposal.
			newName.Focus();
			newName.SelectAll();
		}

		private void ok_Click(object sender, RoutedEventArgs e)
		{
			if (newName.Text.Length == 0)
			{
				Alerts.Error("Must give a valid new filename");
				return;
			}

			// The old extension is appended when the typed one is missing or differs. A typed
			// ".jpg" for "a.JPG" is kept, since the case is ignored.
			var newExt = Path.GetExtension(newName.Text);
			var oldExt = Path.GetExtension(OldName);

			if (string.IsNullOrEmpty(OldName)) throw new Exception("Filename without extension: " + OldName);

			// Use extension from old path if new path has no or a different extension
			if (string.IsNullOrEmpty(newExt) || !string.Equals(newExt, oldExt, StringComparison.OrdinalIgnoreCase))
				newName.Text += oldExt;

			if (!newName.Text.IsValidFilename())
			{
				Alerts.Error("Invalid filename");
				return;
			}

			NewName = Path.Combine(Path.GetDirectoryName(OldName), newName.Text);
			// Renaming to the same path, or one differing only in case, skips the move but still
			// closes with success.
			if (!string.Equals(OldName, NewName, StringComparison.OrdinalIgnoreCase))
			{
				if (File.Exists(NewName))
				{
					if (!Alerts.Ask($"'{NewName}'{Environment.NewLine}already exists. Do you want to overwrite it?")) return;
					// The existing target is deleted before the move because File.Move fails when
					// the destination exists.
					File.Delete(NewName);
				}
				File.Move(OldName, NewName);
			}

			DialogResult = true;
		}

		private void cancel_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = false;
		}
	}
}
