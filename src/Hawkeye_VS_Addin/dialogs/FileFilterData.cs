namespace Microsoft.Hawkeye_VS_Addin.QuickFilter
{
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using Microsoft.Hawkeye_VS_Addin.Dialogs;

    /// <summary>
    /// The results of the open files window, which the task manager fills.
    /// </summary>
    public class FileFilterData : Result_Data_View_Interface
    {
        /// <summary>
        /// The window that shows these results.
        /// </summary>
        private readonly OpenFilesWindow m_window;

        public FileFilterData(OpenFilesWindow window)
        {
            m_window = window;
            StatusText = window.StatusText;
            SearchItems = new ObservableCollection<FileInfo_Json>();
            NumResultsLimit = Main_Properties.Instance.InitialResultCount;
            window.Title = StatusText;
        }

        /// <summary>
        /// Text displayed in filewindow title bar.
        /// </summary>
        public string StatusText { get; set; }

        public ObservableCollection<FileInfo_Json> SearchItems { get; set; }
        public double LongestCharSizeResults { get; set; }
        public double LongestCharSizeFile { get; set; }
        public TextBox QueryBox { get; set; }
        public Button MoreHitsButton { get; set; }
        public int TotalFilesLoaded { get; set; }
        public int NumResultsLimit { get; set; }

        /// <summary>
        /// The list that shows the files.
        /// </summary>
        public ListView FileView { get; set; }

        public FileInfo_Json SelectedListItem { get; set; }

        /// <summary>
        /// Shows the more results button while the first results fill the list, and sizes the columns to the longest file and path.
        /// </summary>
        public void RunResize()
        {
            if (SearchItems.Count >= Main_Properties.Instance.InitialResultCount && NumResultsLimit <= Main_Properties.Instance.InitialResultCount)
            {
                MoreHitsButton.Content = "Showing " + Main_Properties.Instance.InitialResultCount.ToString() + " Results. Click to show more!";
                MoreHitsButton.Visibility = Visibility.Visible;
            }
            else
            {
                MoreHitsButton.Visibility = Visibility.Collapsed;
            }

            var view = FileView?.View as GridView;
            if (view != null && view.Columns.Count > 1)
            {
                view.Columns[0].Width = LongestCharSizeFile;
                view.Columns[1].Width = LongestCharSizeResults;
            }
        }

        /// <summary>
        /// Shows in the title how many files were found and searched.
        /// </summary>
        public void UpdateHeader()
        {
            StatusText = string.Format("Open File Window - {0} found in {1} files", SearchItems.Count(item => item.Line != -1), TotalFilesLoaded);
            m_window.Title = StatusText;
        }
    }
}
