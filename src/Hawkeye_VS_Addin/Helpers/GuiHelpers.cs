using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Microsoft.Hawkeye_VS_Addin
{
	public static class GuiHelpers
	{
		/// <summary>
		/// Text and background of the highlighted parts of a result, which Hawkeye_Viewer takes from the IDE's theme.
		/// </summary>
		public static SolidColorBrush HighlightTextColor { get; set; }
		public static SolidColorBrush HighlightColor { get; set; }

		/// <summary>
		/// The size of the text when it is drawn in the font of the given box.
		/// </summary>
		public static Size MeasureString(string text, TextBox textBox)
		{
			var formattedText = new FormattedText(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
				new Typeface(textBox.FontFamily, textBox.FontStyle, textBox.FontWeight, textBox.FontStretch),
				textBox.FontSize, Brushes.Black, VisualTreeHelper.GetDpi(textBox).PixelsPerDip);
			return new Size(formattedText.Width, formattedText.Height);
		}
	}
}
