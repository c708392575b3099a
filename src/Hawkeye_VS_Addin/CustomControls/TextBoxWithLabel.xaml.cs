/*
 * A WPF text box subclass whose appearance comes from its paired XAML markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace Microsoft.Hawkeye_VS_Addin.CustomControls
{
    /// <summary>
    /// Interaction logic for TextBoxWithLabel.xaml
    /// </summary>
    public partial class TextBoxWithLabel : TextBox
    {
        public TextBoxWithLabel()
        {
            // Loads that XAML markup; without this call the markup's settings are never applied.
            InitializeComponent();
        }
    }
}
