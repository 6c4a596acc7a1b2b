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

		private void up_Click(object sender, RoutedEventArgs e)
		{
			Move(-1);
		}

		private void down_Click(object sender, RoutedEventArgs e)
		{
			Move(1);
		}

		/// <summary>
		/// Moves the selected entry by step places and keeps it selected; nothing moves past
		/// either end.
		/// </summary>
		private void Move(int step)
		{
			int idx = dirs.SelectedIndex;
			if (idx < 0 || idx + step < 0 || idx + step >= dirs.Items.Count)
				return;
			var item = dirs.Items[idx];
			dirs.Items.RemoveAt(idx);
			dirs.Items.Insert(idx + step, item);
			dirs.SelectedIndex = idx + step;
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
