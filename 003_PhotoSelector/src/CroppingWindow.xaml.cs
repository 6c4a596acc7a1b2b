using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using CyvaRia;
using DRAW = System.Drawing;

namespace PhotoSelector
{
	/// <summary>
	/// Crops an image file to a rectangle dragged over its picture
	/// </summary>
	public partial class CroppingWindow : Window
	{
		private readonly string path;
		private Point start;

		public CroppingWindow(ImageStruct img)
		{
			InitializeComponent();
			path = img.ImgPath;
			image.Source = img.Bmp;
			if (img.NeedsRotation)
				area.LayoutTransform = new RotateTransform(img.Orientation);
			Title = $"{Title} - {path}";
		}

		private void area_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			start = e.GetPosition(area);
			area.CaptureMouse();
			SetSelection(start);
			selection.Visibility = Visibility.Visible;
		}

		private void area_MouseMove(object sender, MouseEventArgs e)
		{
			if (area.IsMouseCaptured)
				SetSelection(e.GetPosition(area));
		}

		private void area_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			area.ReleaseMouseCapture();
		}

		/// <summary>
		/// Spans the selection from the start point to p, kept inside the picture
		/// </summary>
		private void SetSelection(Point p)
		{
			double x = Math.Min(Math.Max(p.X, 0), area.ActualWidth);
			double y = Math.Min(Math.Max(p.Y, 0), area.ActualHeight);
			Canvas.SetLeft(selection, Math.Min(start.X, x));
			Canvas.SetTop(selection, Math.Min(start.Y, y));
			selection.Width = Math.Abs(x - start.X);
			selection.Height = Math.Abs(y - start.Y);
		}

		private void save_Click(object sender, RoutedEventArgs e)
		{
			if (selection.Visibility != Visibility.Visible || selection.Width < 1 || selection.Height < 1)
			{
				Alerts.Error("Drag a rectangle over the part to keep first");
				return;
			}
			try
			{
				string tmp = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
				using (var bmp = new DRAW.Bitmap(path))
				{
					// The shown picture may be decoded smaller than the file, so the rectangle is
					// scaled from the shown size to the file's pixels.
					double sx = bmp.Width / area.ActualWidth, sy = bmp.Height / area.ActualHeight;
					var rect = new DRAW.Rectangle((int)(Canvas.GetLeft(selection) * sx), (int)(Canvas.GetTop(selection) * sy),
						(int)(selection.Width * sx), (int)(selection.Height * sy));
					rect.Intersect(new DRAW.Rectangle(0, 0, bmp.Width, bmp.Height));
					using (var cropped = bmp.Clone(rect, bmp.PixelFormat))
					{
						// The tags, orientation among them, go with the cropped picture.
						foreach (var item in bmp.PropertyItems)
							cropped.SetPropertyItem(item);
						cropped.Save(tmp, bmp.RawFormat);
					}
				}
				EXIFextractor.ReplaceFile(tmp, path);
			}
			catch (Exception exc)
			{
				Alerts.Error("Cropping failed: " + exc.Message);
				return;
			}
			DialogResult = true;
		}
	}
}
