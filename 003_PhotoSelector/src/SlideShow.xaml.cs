using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using CyvaRia;
using PhotoSelector.Properties;
using PhotoTools;

namespace PhotoSelector
{
	/// <summary>
	/// Full-screen slideshow of a directory, or of the files a file list names
	/// </summary>
	public partial class SlideShow : Window
	{
		public static readonly DependencyProperty RunningProperty = DependencyProperty.Register(nameof(Running), typeof(bool), typeof(SlideShow));

		/// <summary>
		/// False while paused; shown through StatusConverter
		/// </summary>
		public bool Running
		{
			get { return (bool)GetValue(RunningProperty); }
			set { SetValue(RunningProperty, value); }
		}

		private readonly string dir;
		private readonly List<string> files;
		private readonly ImageStruct img = new ImageStruct();
		private readonly DispatcherTimer timer = new DispatcherTimer();
		private int idx;

		/// <summary>
		/// Starts at file when given and found in the list, otherwise at the first image. Throws
		/// when there is no image to show.
		/// </summary>
		public SlideShow(string dir, string file = null)
		{
			InitializeComponent();
			this.dir = dir;
			files = FileList.IsFileList(dir) ? new FileList(dir, true).ToList() : ExtensionMethods.EnumerateFiles(dir, Settings.Default.SelectedExtensions).ToList();
			if (files.Count == 0)
				throw new Exception("No images in " + dir);
			if (file != null)
				idx = Math.Max(files.FindIndex(f => string.Equals(f, file, StringComparison.OrdinalIgnoreCase)), 0);
			timer.Interval = TimeSpan.FromSeconds(5);
			timer.Tick += (s, e) =>
			{
				idx = (idx + 1) % files.Count;
				ShowImage();
			};
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			ShowImage();
			Running = true;
			timer.Start();
		}

		private void ShowImage()
		{
			// Only the orientation is needed from the tags.
			if (!img.LoadImage(files[idx], (int)SystemParameters.PrimaryScreenWidth, MainWindow.TagReadingOptions.None))
			{
				Alerts.Debug($"Can not show {files[idx]}: {img.ErrorMessage}");
				image.Source = null;
				return;
			}
			image.Source = img.Bmp;
			image.LayoutTransform = img.NeedsRotation ? new RotateTransform(img.Orientation) : Transform.Identity;
		}

		private void Window_KeyUp(object sender, KeyEventArgs e)
		{
			switch (e.Key)
			{
				case Key.Space:
					Running = !Running;
					timer.IsEnabled = Running;
					break;
				case Key.Escape:
					Close();
					break;
			}
		}

		private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			timer.Stop();
			// Read back by "Slideshow from last position".
			Settings.Default.LastSlideshowFile = files[idx];
			Settings.Default.LastSlideshowDirectory = dir;
			Settings.Default.Save();
		}
	}
}
