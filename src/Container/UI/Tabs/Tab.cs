/*
 * Base view model for a result tab: it holds the header, search text, current selection and a
 * collection of FileInfo_Json results, and raises change notifications through
 * BaseObservableObject. The owner must assign TabListView and MoreHitsButton before calling
 * RunResize or UpdateHeader. Those methods decide whether the "show more" button is visible from
 * the result count, NumResultsLimit and Main_Properties.Instance.InitialResultCount, and then size
 * every grid column to LongestCharSizeResults. Closing is passed to the owner through the
 * CloseRequested event.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Microsoft.Hawkeye_VS_Addin.Tabs
{
    public abstract class Tab : BaseObservableObject, Result_Data_View_Interface
    {
        public string _SearchText { get; set; }
        public string _Header { get; set; }
        public ICommand _CloseCommand { get; set; }
        public event EventHandler CloseRequested;

		public FileInfo_Json _SelectedListItem { get; set; }
		public int _SelectedIndex { get; set; }
		public string _SelectedText { get; set; }

		public ListView TabListView { get; set; }
		public ObservableCollection<FileInfo_Json> SearchItems { get; set; }

		public double LongestCharSizeResults { get; set; }
		public double LongestCharSizeFile { get; set; }
		public int TotalFilesLoaded { get; set; }
		public TextBox QueryBox { get; set; }
		public Button MoreHitsButton { get; set; }
		public int NumResultsLimit { get; set; }

		public Tab() : base()
		{
			this.SearchItems = new ObservableCollection<FileInfo_Json>();
			_SelectedListItem = new FileInfo_Json();
		}

        public ICommand CloseCommand
        {
            get
            {
                // Created on first access and cached in _CloseCommand; executing it only raises
                // CloseRequested with this tab as sender, and does nothing when no handler is
                // attached.
                return _CloseCommand ?? (_CloseCommand = new ActionCommand(p =>
                {
					CloseRequested?.Invoke(this, EventArgs.Empty);
				}));
            }
        }

        public string Header
        {
            get { return _Header; }
            set
            {
                // Notifies only on an actual change, so setting the same value again raises no
                // event.
                if (_Header != value)
                {
                    _Header = value;
                    OnPropertyChanged("Header");
                }
            }
        }

		public string SearchText
		{
			get { return _SearchText; }
			set
			{
				if (_SearchText != value)
				{
					_SearchText = value;
					OnPropertyChanged("SearchText");
				}
			}
		}

		public int SelectedIndex
		{
			get { return _SelectedIndex; }
			set
			{
				if (_SelectedIndex != value)
				{
					_SelectedIndex = value;
					OnPropertyChanged("SelectedIndex");
				}
			}
		}

		public FileInfo_Json SelectedListItem
		{
			get { return _SelectedListItem; }
			set
			{
				if (_SelectedListItem != value)
				{
					_SelectedListItem = value;
					OnPropertyChanged("SelectedListItem");
				}
			}
		}

		public string SelectedText
		{
			get { return _SelectedText; }
			set
			{
				if (_SelectedText != value)
				{
					_SelectedText = value;
					OnPropertyChanged("SelectedText");
				}
			}
		}


		public void RunResize()
		{
			// Example: with InitialResultCount 100 and 100 items, a limit of 0 shows the button
			// labelled with 100, a limit of 200 hides it, and a limit of 50 leaves it visible with
			// its current label.
			if (this.SearchItems.Count >= Main_Properties.Instance.InitialResultCount)
			{
				MoreHitsButton.Visibility = Visibility.Visible;
				if (NumResultsLimit == 0)
				{
					this.MoreHitsButton.Content = "Showing " + Main_Properties.Instance.InitialResultCount.ToString() + " Results. Click to show more!";
				}
                else if (NumResultsLimit >= Main_Properties.Instance.InitialResultCount)
                {
					this.MoreHitsButton.Visibility = Visibility.Collapsed;
				}
			}
			else
			{
				MoreHitsButton.Visibility = Visibility.Collapsed;
			}

            
            // Runs in every case; if the list's view is not a GridView, the helper just returns.
            AutoResizeGridViewColumns(TabListView.View as GridView, LongestCharSizeResults);
		}

		public void UpdateHeader()
		{
			// Hides the button when at most one result remains, unless the limit equals the
			// initial result count.
			if (this.SearchItems.Count <= 1 && this.NumResultsLimit != Main_Properties.Instance.InitialResultCount)
			{
				this.MoreHitsButton.Visibility = Visibility.Collapsed;
			}
		}

		private static void AutoResizeGridViewColumns(GridView view, double longestSize)
		{
			if (view == null || view.Columns.Count < 1)
			{
				return;
			}

			foreach (GridViewColumn column in view.Columns)
			{
				// Setting 1 first makes the next assignment a real change even when longestSize
				// matches the current width.
				column.Width = 1;
				column.Width = longestSize;
			}
		}
	}

	
}
