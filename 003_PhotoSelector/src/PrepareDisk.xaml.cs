using System;
using System.IO;
using System.Windows;
using PhotoSelector.Properties;

namespace PhotoSelector
{
	/// <summary>
	/// Shows how many images a directory holds, their size and on which disks they fit
	/// </summary>
	public partial class PrepareDisk : Window
	{
		/// <summary>
		/// Total size in MB, rounded up, in the unit SizeToEnabledConverter compares
		/// </summary>
		public int SizeMb { get; private set; }

		public PrepareDisk(string dir)
		{
			InitializeComponent();
			long size = 0;
			int count = 0;
			foreach (string file in ExtensionMethods.EnumerateFiles(dir, Settings.Default.SelectedExtensions))
			{
				count++;
				size += new FileInfo(file).Length;
			}
			SizeMb = (int)Math.Ceiling(size / 1024.0 / 1024.0);
			info.Text = $"{dir}{Environment.NewLine}{count} image files, {size / 1024.0 / 1024.0:N2} MB";
			DataContext = this;
		}

		private void close_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}
	}
}
