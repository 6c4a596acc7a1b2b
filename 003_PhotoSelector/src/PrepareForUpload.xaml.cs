/*
 * Collects a source folder, a target folder, and resize and clear choices, checks the source and
 * the size, then shows PreparingForUpload modally with them. Both folder fields use the shared
 * Browse helper. This window closes with DialogResult true only once that dialog has returned
 * without an exception.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using CyvaRia;

namespace PhotoSelector
{
	/// <summary>
	/// Asks where the images of a directory go for upload and how they are resized, then runs
	/// PreparingForUpload
	/// </summary>
	public partial class PrepareForUpload : Window
	{
		public PrepareForUpload(string dir)
		{
			InitializeComponent();
			source.Text = dir;
		}

		private void browseSource_Click(object sender, RoutedEventArgs e)
		{
			Browse(source);
		}

		private void browseTarget_Click(object sender, RoutedEventArgs e)
		{
			Browse(target);
		}

		private static void Browse(TextBox box)
		{
			using (var dbr = new System.Windows.Forms.FolderBrowserDialog { SelectedPath = box.Text })
			{
				if (dbr.ShowDialog() == System.Windows.Forms.DialogResult.OK)
					box.Text = dbr.SelectedPath;
			}
		}

		private void ok_Click(object sender, RoutedEventArgs e)
		{
			if (string.IsNullOrEmpty(source.Text) || !Directory.Exists(source.Text))
			{
				Alerts.Error("Must select an existing source directory");
				return;
			}
			int imgSize = 0;
			// When resize is unchecked the size text is ignored and imgSize stays 0. Any integer
			// passes this check, including 0 or a negative number.
			if (resize.IsChecked == true && !int.TryParse(size.Text, out imgSize))
			{
				Alerts.Error("The size must be a whole number of pixels");
				return;
			}

			// If the upload dialog throws, the error is shown and this window stays open so the
			// user can try again.
			try
			{
				new PreparingForUpload(source.Text, target.Text, resize.IsChecked == true, imgSize, clear.IsChecked == true) { Owner = this }.ShowDialog();
			}
			catch (Exception exc)
			{
				Alerts.Error(exc);
				return;
			}
			DialogResult = true;
		}
	}
}
