using System.Collections.Specialized;
using System.IO;
using System.Windows;
using PhotoSelector.Properties;

namespace PhotoSelector
{
	/// <summary>
	/// Edits the list of target directories offered for copy and move
	/// </summary>
	public partial class EditCopyTarget : Window
	{
		public EditCopyTarget()
		{
			InitializeComponent();
			if (Settings.Default.TargetDirectoryList != null)
				foreach (string dir in Settings.Default.TargetDirectoryList)
					dirs.Items.Add(dir);
		}

		private void add_Click(object sender, RoutedEventArgs e)
		{
			using (var dbr = new System.Windows.Forms.FolderBrowserDialog())
			{
				if (dbr.ShowDialog() != System.Windows.Forms.DialogResult.OK)
					return;
				// Stored with a trailing separator, the way MainWindow keeps its history entries.
				string dir = dbr.SelectedPath + Path.DirectorySeparatorChar;
				if (!dirs.Items.Contains(dir))
					dirs.Items.Add(dir);
				dirs.SelectedItem = dir;
			}
		}

		private void remove_Click(object sender, RoutedEventArgs e)
		{
			if (dirs.SelectedIndex >= 0)
				dirs.Items.RemoveAt(dirs.SelectedIndex);
		}

		private void ok_Click(object sender, RoutedEventArgs e)
		{
			var list = new StringCollection();
			foreach (string dir in dirs.Items)
				list.Add(dir);
			Settings.Default.TargetDirectoryList = list;
			Settings.Default.Save();
			DialogResult = true;
		}
	}
}
