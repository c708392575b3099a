/*
 * Turns a bound string into a TextBlock in which each span between the |~S~| and |~E~| markers is
 * shown bold in the highlight brushes from GuiHelpers; tabs become four spaces first, and a
 * non-string value gives null.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Controls;

namespace Microsoft.Hawkeye_VS_Addin
{
    class StringToXamlConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string converted = value as string;
            String tabSize = new string(' ', 4);
            converted = converted?.Replace("\t", tabSize);

            if (converted != null)
            {
				
                TextBlock textBlock = new TextBlock();
				textBlock.HorizontalAlignment = HorizontalAlignment.Stretch;
				textBlock.TextWrapping = TextWrapping.NoWrap;

				string data = converted;

				// Each pass adds the text before the start marker, then the marked text in bold,
				// and continues after the end marker, skipping the five marker characters;
				// "a|~S~|b|~E~|c" gives a, bold b, then c.
				while (data.IndexOf("|~S~|") != -1 && data.IndexOf("|~E~|") != -1)
				{
					textBlock.Inlines.Add(new Run(data.Substring(0, data.IndexOf("|~S~|"))));
					textBlock.Inlines.Add(new Run(data.Substring(data.IndexOf("|~S~|") + 5, data.IndexOf("|~E~|") - (data.IndexOf("|~S~|") + 5))) { FontWeight = FontWeights.Bold, Foreground = GuiHelpers.HighlightTextColor, Background = GuiHelpers.HighlightColor });
					data = data.Substring(data.IndexOf("|~E~|") + 5);
				}

				// Text after the last marker, or the whole string when there are no markers,
				// becomes a plain run.
				if (data.Length > 0)
				{
					textBlock.Inlines.Add(new Run(data));
				}

				return textBlock;
			}
            return null;
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException("This converter cannot be used in two-way binding.");
        }
    }
}
