/*
 * Bar chart control that draws one bottom-aligned rectangle per data value, each in an equal-width
 * grid column. Conv scales values to bar heights according to ScaleMode, and ConvBack reverses it,
 * so DataSource reads the values back from the current heights. MaxVal is set on each data load
 * and used by the ToMax mode.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
#pragma warning disable 419
#pragma warning disable 1570
#pragma warning disable 1584
#pragma warning disable 1591

namespace PhotoSelector
{
	/// <summary>
	/// Логика взаимодействия для Histogram.xaml
	/// </summary>
	public partial class Histogram 
	{
		public Histogram()
		{
			InitializeComponent();
			ScaleMode = ScaleModes.ToMax;
			ScaleCustomVal = 100;
			ScaleToHeight = 100;
		}

		private Brush brush = Brushes.DarkBlue;

		/// <summary> Заливка, по умолчанию DarkBlue </summary>
		/// <example><code>Brush = new SolidColorBrush(Colors.Black)</code></example>
		public Brush Brush
		{
			get { return brush; }
			set
			{
				brush = value;
				// Repaints the existing bars at once; new bars take the current brush when they
				// are created.
				foreach (Rectangle r in grid.Children)
					r.Fill = brush;
			}
		}

		/// <summary>Получает/задаёт набор данных в диапазоне [0;max(dataSource)]</summary>
		public double[] DataSource
		{
			get
			{
				double[] ret=new double[grid.Children.Count];
				for (int i=0;i<ret.Length;i++)
					ret[i] = ConvBack(((Rectangle)grid.Children[i]).Height);
				return ret;
			}
			set { SetData(value); }
		}

		public void SetDataSource(int[] ds) { SetData(ds); }

		private void SetData<T>(T[] v)
		{
			// An empty int or double array also fails, since Enumerable.Max throws on an empty
			// sequence of values.
			if (v == null) throw new ArgumentNullException("v", "DataSource can not be null");
			MaxVal = Convert.ToDouble(System.Linq.Enumerable.Max(v));

			// Columns are rebuilt only when the value count changes; with the same count only the
			// heights are updated.
			if (grid.Children.Count != v.Length) {
				grid.Children.Clear();
				grid.ColumnDefinitions.Clear();
				for (int i = 0; i < v.Length; i++) {
					grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
					var rect = new Rectangle() {
						Height = Conv(v[i]),
						Fill = Brush,
						Margin = new Thickness(0),
						Stretch = Stretch.Fill,
						StrokeThickness = 0,
						HorizontalAlignment = HorizontalAlignment.Stretch,
						VerticalAlignment = VerticalAlignment.Bottom
					};
					grid.Children.Add(rect);
					Grid.SetRow(rect, 0);
					Grid.SetColumn(rect, i);
				}
			} else for (int i = 0; i < v.Length; i++)
				((Rectangle)grid.Children[i]).Height = Conv(v[i]);
		}

		/// <summary>Задаёт все значения равными указанной высоте</summary>
		public void Set(double v = 0)
		{
			foreach (Rectangle r in grid.Children)
				r.Height = Conv(v);
		}

		private double Conv(object ox) { return Conv(Convert.ToDouble(ox)); }
		private double Conv(double x)
		{
			switch (ScaleMode) {
				case ScaleModes.None: return x;
				// For example, in ToMax with ScaleToHeight 100 and MaxVal 50, a value of 25
				// becomes a bar 50 units high. Custom divides by ScaleCustomVal instead.
				default: return ScaleToHeight * x / (ScaleMode == ScaleModes.ToMax ? MaxVal : ScaleCustomVal);
			}
		}
		private double ConvBack(double x)
		{
			switch (ScaleMode) {
				case ScaleModes.None: return x;
				// This is the inverse of Conv, so reading DataSource after changing ScaleMode or
				// its values returns numbers scaled by the new settings.
				default: return x * (ScaleMode == ScaleModes.ToMax ? MaxVal : ScaleCustomVal) / ScaleToHeight;
			}
		}

		/// <summary>
		/// Changing these does not resize existing bars; they take effect on the next SetData or
		/// Set.
		/// </summary>
		public ScaleModes ScaleMode { get; set; }
		public double ScaleCustomVal { get; set; }
		public double MaxVal { get; private set; }
		public double ScaleToHeight { get; set; }

		public enum ScaleModes { None, ToMax, Custom }
	}
}
