using System.Collections.ObjectModel;

namespace Microsoft.Hawkeye_VS_Addin
{
    public interface Result_Data_View_Interface
    {
        /// <summary>
        /// Search results for the view.
        /// </summary>
        ObservableCollection<FileInfo_Json> SearchItems { get; set; }

        /// <summary>
        /// for each single result, we measure the longest string.
        /// </summary>
        double LongestCharSizeResults { get; set; }

        /// <summary>
        /// For each group, there is a longest file name.
        /// </summary>
        double LongestCharSizeFile { get; set; }

        /// <summary>
        /// The text we wish to search
        /// </summary>
        System.Windows.Controls.TextBox QueryBox { get; set; }

        System.Windows.Controls.Button MoreHitsButton { get; set; }

        void RunResize();
        void UpdateHeader();

        /// <summary>
        /// Track and display how many results have been returned.
        /// </summary>
        int TotalFilesLoaded { get; set; }

        /// <summary>
        /// Limit the number of initial search results.
        /// </summary>
        int NumResultsLimit { get; set; }
    }
}
