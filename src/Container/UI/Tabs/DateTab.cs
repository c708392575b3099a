/*
 * Concrete Tab that only sets its header to the given title.
 */
using System.Windows;
using System.Windows.Controls;

namespace Microsoft.Hawkeye_VS_Addin.Tabs
{
    public class DateTab : Tab
    {
        public DateTab(string tabTitle) : base()
        {
            this.Header = tabTitle;
        }

    }
}
