using System;
using System.Windows.Controls;
using System.Windows.Input;

namespace PhotoSelector
{
	/// <summary>
	/// Five stars showing a rating from 0 to 5; clicking a star sets the rating to it, clicking
	/// the highest lit star clears it.
	/// </summary>
	public partial class RatingControl
	{
		private int ratingValue;

		/// <summary>
		/// Raised whenever RatingValue changes, by a click or from code.
		/// </summary>
		public event Action OnRatingChanged;

		public RatingControl()
		{
			InitializeComponent();
			for (int i = 1; i <= 5; i++)
			{
				int value = i;
				var star = new TextBlock { Text = "☆", FontSize = 18, Cursor = Cursors.Hand, Padding = new System.Windows.Thickness(1, 0, 1, 0) };
				star.MouseLeftButtonUp += (s, e) => RatingValue = RatingValue == value ? 0 : value;
				stars.Children.Add(star);
			}
		}

		public int RatingValue
		{
			get { return ratingValue; }
			set
			{
				value = Math.Max(0, Math.Min(5, value));
				if (value == ratingValue) return;
				ratingValue = value;
				for (int i = 0; i < stars.Children.Count; i++)
					((TextBlock)stars.Children[i]).Text = i < ratingValue ? "★" : "☆";
				OnRatingChanged?.Invoke();
			}
		}
	}
}
