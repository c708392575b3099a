/*
 * Keeps a list of search tabs for a WPF user control, tracks which tab is selected, and routes
 * text, keyboard and mouse events to the state of that tab. Each tab holds its search text, its
 * results and its selected result, plus references to its own query box, list view and more-hits
 * button, which the Loaded and DataContextChanged handlers record as the templates are built.
 * Typing restarts a DispatcherTimer, and when it ticks MainInstance is asked to search. NewTab,
 * CloseTab and the rebinding handlers set skipNextDataContextChange so the next TextChanged from a
 * rebound box does not overwrite the tab's text. Most members index TabItems by SelectedTabIndex,
 * so that index has to stay inside the collection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;
using Microsoft.VisualStudio.Shell;

namespace Microsoft.Hawkeye_VS_Addin.Tabs
{
    /// <summary>
    /// Interaction logic for TabController.xaml
    /// </summary>
    public partial class TabController : UserControl
    {
        /// <summary>
        /// Backing store for TabItems, created on first access to that property so the
        /// collection-changed handler gets attached along with it.
        /// </summary>
        public ObservableCollection<Tab> _TabItems;
        public const float MAGIC_SIZE_VALUE = 5.37f;
        /// <summary>
        /// Raised only through RaisePropertyChanged, which in this class is called only for
        /// SelectedTabIndex.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string name)
        {
            // Copying the delegate to a local means a handler removed between the null check and
            // the call cannot leave a null delegate to invoke.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        // create a struct that would store all the possible reasons in which the selected tab index will change
        private struct TabChangedValidation_t
        {
            public TextBox TextBoxValidate { get; set; }
            public DateTab TabValidate { get; set; }
        }

        private TabChangedValidation_t validate;

        /// <summary>
        /// Raw index; assigning it directly skips the change notification that SelectedTabIndex
        /// raises.
        /// </summary>
        public int _SelectedTabIndex { get; set; }

        public int SelectedTabIndex
        {
            get
            {
                return _SelectedTabIndex;
            }
            set
            {
                // Notification is raised only on a real change, so assigning the same index twice
                // fires once.
                if (_SelectedTabIndex != value)
                {
                    _SelectedTabIndex = value;
                    this.RaisePropertyChanged("SelectedTabIndex");
                }
            }
        }

        private void _TabItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                SelectedTabIndex = _TabItems.IndexOf((Tab)(e.NewItems[0]));
            }
        }

        private void tabPanel_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The exact type comparison with DateTab means items of any other type, including
            // subclasses, are ignored.
            if (e.AddedItems.Count > 0 && e.AddedItems[0].GetType() == typeof(DateTab))
            {
                SelectedTabIndex = _TabItems.IndexOf((Tab)(e.AddedItems[0]));

                // Landing on a tab ends any pending skip, so the next edit in that tab's box is
                // handled by TextBox_Search.
                skipNextDataContextChange = false;

                if (validate.TabValidate != null && validate.TabValidate == (DateTab)(e.AddedItems[0]))
                {
                    validate.TabValidate.QueryBox = validate.TextBoxValidate;
                    validate.TabValidate.QueryBox.Focus();
                }
            }
        }

        public ObservableCollection<Tab> TabItems
        {
            get
            {
                // Lazy creation runs once; the same instance, with one subscription to
                // Tabs_CollectionChanged, is returned from then on.
                if (_TabItems == null)
                {
                    _TabItems = new ObservableCollection<Tab>();
                    _TabItems.CollectionChanged += Tabs_CollectionChanged;
                }
                return _TabItems;
            }
        }

        public ICommand NewTabCommand { get; }

        public ICollection<Tab> TabData { get; }

        public Hawkeye_Viewer MainInstance { get; set; }

        private DispatcherTimer searchTriggered;

        private TimeSpan searchStarted { get; set; }

        //number of characters (in number) of widest() item in the listview
        public int WidestItemCharSize { get; set; }

        private bool skipNextDataContextChange;

        // constructor for our user control
        public TabController()
        {
            // Has to run first, because tabPanel is created by the XAML and used below.
            InitializeComponent();

            // No interval is set here; TextBox_Search sets it before each Start.
            searchTriggered = new DispatcherTimer();

            searchTriggered.Tick += search_triggered_Tick;
            NewTabCommand = new ActionCommand(p => NewTab(""));

            // TabData and TabItems are the same collection, so adding through TabData raises
            // Tabs_CollectionChanged and hooks up CloseRequested.
            TabData = TabItems;
            tabPanel.ItemsSource = TabData;
            // Opening one tab here makes index 0 valid before any handler reads
            // TabItems[SelectedTabIndex].
            NewTab("");
        }

        /// <summary>
        /// Fires after typing pauses, resets the tab's result limit to 0, searches with that limit,
        /// and stops the timer so it fires only once per pause.
        /// </summary>
        public void search_triggered_Tick(object sender, EventArgs e)
        {
            TabItems[SelectedTabIndex].NumResultsLimit = 0;
            MainInstance.Search(TabItems[SelectedTabIndex].NumResultsLimit);
            searchTriggered.Stop();
        }

        // clear the selected tab results
        public void ClearSelectedTabResults()
        {
            // Only the result list is emptied; the search text and header stay.
            TabItems[SelectedTabIndex].SearchItems.Clear();
        }

        // to show the results of a search in the current tab
        public void SearchInCurrentTab(string text)
        {
            TabItems[SelectedTabIndex].SearchText = text;
            // The tab header follows the query text.
            TabItems[SelectedTabIndex].Header = text;
            MainInstance.Search(TabItems[SelectedTabIndex].NumResultsLimit);

            SetFocusOnActiveTab();
        }

        public void SetFocusOnActiveTab()
        {
            // Puts the caret after the last character; needs QueryBox to have been recorded by a
            // Loaded or DataContextChanged handler.
            TabItems[SelectedTabIndex].QueryBox.CaretIndex = TabItems[SelectedTabIndex].SearchText.Length;
            TabItems[SelectedTabIndex].QueryBox.Focus();
            Keyboard.Focus(TabItems[SelectedTabIndex].QueryBox);
        }

        // to show the results of a search in a new tab
        public void SearchInNewTab(string text, bool clearText)
        {
            var tab_item = NewTab(text);
            if (text.Length == 0 & clearText == true)
                tab_item.SearchText = "";
            // Selecting the tab in the panel runs tabPanel_SelectionChanged, which sets
            // SelectedTabIndex before the search below runs.
            tabPanel.SelectedItem = tab_item;
            MainInstance.Search(tab_item.NumResultsLimit);
        }

        // to get the selected tab in our tab controller
        public Tab GetSelectedTab()
        {
            // Only negative indexes give null; an index past the end is not checked here.
            if (SelectedTabIndex >= 0)
                return TabItems[SelectedTabIndex];
            else return null;
        }

        // to get the text in the search box of the selected tab
        public string GetSelectedTabText()
        {
            // With no tabs this returns an empty string instead of indexing.
            if (TabItems.Count == 0)
            {
                return "";
            }
            else
            {
                return TabItems[SelectedTabIndex].SearchText;
            }
        }

        // to create a new tab
        public Tab NewTab(string tabText)
        {
            Tab tab;
            if (tabText.Length == 0)
            {
                // The new tab's query box gets rebound, and its first TextChanged is then ignored
                // by TextBox_Search.
                skipNextDataContextChange = true;
                // Header numbers come from the count, e.g. two open tabs give "Tab 3"; after a
                // close, numbers can repeat.
                tab = new DateTab(string.Format("Tab {0}", TabData.Count + 1));
                // Both indexes are set to Count before Add, so they point at the slot the new tab
                // will take, e.g. index 2 when two tabs exist.
                tabPanel.SelectedIndex = TabData.Count;
                SelectedTabIndex = TabData.Count;
                // Adding raises Tabs_CollectionChanged, which subscribes the tab's CloseRequested.
                TabData.Add(tab);
                tab.SearchText = "";
                tab.NumResultsLimit = 0;
                return tab;
            }
            else
            {
                skipNextDataContextChange = true;
                var tab_new = new DateTab(tabText);
                tabPanel.SelectedIndex = TabData.Count;
                SelectedTabIndex = TabData.Count;
                TabData.Add(tab_new);
                tab_new.NumResultsLimit = 0;
                tab_new.SearchText = tabText;

                return tab_new;
            }
        }

        // to open the corresponding file in the editor
        public void OpenFileInEditor(int listIndex)
        {
            // A listIndex of -1 uses the tab's SelectedListItem; any other value is read from
            // SearchItems only if it is below the count.
            FileInfo_Json selectedItem;

            //-1 uses SelectedListItem
            if (listIndex == -1)
            {
                selectedItem = TabItems[SelectedTabIndex].SelectedListItem;
            } //List index must be valid
            else if (TabItems[SelectedTabIndex].SearchItems.Count > listIndex)
            {
                selectedItem = TabItems[SelectedTabIndex].SearchItems[listIndex];
            }
            else
            {
                return;
            }

            // Entries whose Line is -1, or that have an empty file path, are not opened.
            if (selectedItem == null || selectedItem.Line == -1 || selectedItem.File.Length <= 0)
            {
                return;
            }

            IDEHelp.OpenFileInProject(selectedItem.File, selectedItem.Line);
            // Keyboard focus goes back to this control after the editor call.
            Keyboard.Focus(this);
        }

        // to get the selected tabitem
        public Tab GetTabItem()
        {
            return TabItems[SelectedTabIndex];
        }

        // to close tab if it was requested/ or if a new tab was added
        private void Tabs_CollectionChanged(object sender,NotifyCollectionChangedEventArgs e)
        {
            // Only the first item in NewItems or OldItems is wired or unwired; other actions are
            // ignored.
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    ((Tab)e.NewItems[0]).CloseRequested += OnTabCloseRequested;
                    break;
                case NotifyCollectionChangedAction.Remove:
                    ((Tab)e.OldItems[0]).CloseRequested -= OnTabCloseRequested;
                    break;
            }
        }

        // to close tab if it was requested
        private void OnTabCloseRequested(object sender, EventArgs e)
        {
            CloseTab((Tab)sender);
        }

        public void CloseTab(Tab tab)
        {
            // The last remaining tab is never closed.
            if (TabData.Count > 1)
            {
                // A null tab means the last tab in the list.
                if (tab == null)
                    tab = TabItems[TabItems.Count - 1];

                skipNextDataContextChange = true;
                int index = TabItems.IndexOf(tab);
                // Closing a tab at or before the selection shifts the index down one, clamped at
                // 0; e.g. selected 2 and closing 0 gives 1, still the same tab once it is removed.
                if (index != -1 && index <= SelectedTabIndex)
                {
                    SelectedTabIndex -= 1;
                    if (SelectedTabIndex < 0)
                        SelectedTabIndex = 0;
                }
                // Removing raises Tabs_CollectionChanged, which detaches CloseRequested.
                TabData.Remove(tab);
            }
        }

        // to search in the search textbox
        public void TextBox_Search(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // Guards against an index past the end while the collection is changing.
            if (SelectedTabIndex >= TabItems.Count || TabItems[SelectedTabIndex] == null)
            {
                return;
            }

            var textBox = sender as TextBox;
            // Only text that differs from what the tab holds counts as an edit.
            if (textBox != null && TabItems[SelectedTabIndex].SearchText != textBox.Text)
            {
                //Cant clean out old date, causes databinding error
                if(skipNextDataContextChange)
                {
                    skipNextDataContextChange = false;
                    return;
                }

                TabItems[SelectedTabIndex].SearchText = textBox.Text;
                TabItems[SelectedTabIndex].Header = textBox.Text;
            }
            else
            {
                // When the box already shows the tab's text, only the caret moves to the end and
                // no search is scheduled.
                textBox.CaretIndex = textBox.Text.Length;
                textBox.ScrollToEnd();
                return;
            }

            //to search new text in the active tab
            if (TabItems[SelectedTabIndex].QueryBox == null)
                TabItems[SelectedTabIndex].QueryBox = textBox;

            // Stopping and restarting resets the countdown, e.g. with 300 ms and keystrokes 100 ms
            // apart only one search fires, 300 ms after the last key.
            searchTriggered.Stop();
            searchTriggered.Interval = TimeSpan.FromMilliseconds(General.Instance.OptionTriggerDuration);
            searchTriggered.Start();
        }

        // to open the file in the editor using double click
        private void SearchHitsView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            OpenFileInEditor(-1);
        }

        private void TabListView_KeyUp(object sender, KeyEventArgs e)
        {
            // Return opens the selected result; Tab sends focus back to the query box.
            if (e.Key == Key.Return)
            {
                OpenFileInEditor(-1);
                return;
            }

            if (e.Key == Key.Tab)
            {
                TabItems[SelectedTabIndex].QueryBox.Focus();
                e.Handled = true;
            }
        }

        private void TabListView_KeyDown(object sender, KeyEventArgs e)
        {
            // Up on the first row leaves the list and moves to the previous focusable element.
            if (e.Key == Key.Up && TabItems[SelectedTabIndex].SelectedIndex == 0)
            {
                Keyboard.ClearFocus();
                // Focusing the list view first makes the traversal start from it.
                Keyboard.Focus(TabItems[SelectedTabIndex].TabListView);
                TraversalRequest request = new TraversalRequest(FocusNavigationDirection.Previous);
                (Keyboard.FocusedElement as UIElement)?.MoveFocus(request);
                e.Handled = true;
            }
        }

        void TabListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var tabListView = sender as ListView;
            if (e.AddedItems.Count > 0 && e.AddedItems[0].GetType() == typeof(FileInfo_Json))
            {
                // The chosen result is stored on the tab, and the list scrolls so it stays
                // visible.
                TabItems[SelectedTabIndex].SelectedListItem = (FileInfo_Json)(e.AddedItems[0]);
                tabListView.ScrollIntoView(TabItems[SelectedTabIndex].SelectedListItem);
            }
        }

        // to open context menu on right click with more information
        private void HawkeyeListView_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            var menu = FindResource("hawkeye_search_menu") as ContextMenu;
            menu.PlacementTarget = sender as Button;
            menu.IsOpen = true;
        }

        // to open the file location in windows explorer
        private void OpenFileLocation_Click(object sender, RoutedEventArgs e)
        {
            // Applies the same filters as OpenFileInEditor before showing the file's location.
            if(TabItems[SelectedTabIndex].SelectedListItem == null)
            {
                return;
            }

            FileInfo_Json selectedItem;
            selectedItem = TabItems[SelectedTabIndex].SelectedListItem;
            if(selectedItem.Line == -1 || selectedItem.File.Length <= 0)
            {
                return;
            }

            IDEHelp.OpenFileLocation(selectedItem.File);
        }

        // to move through the search result
        public void Move(int movement)
        {
            // The starting index is kept so a file is opened only if the selection moves.
            int selectedIndex = TabItems[SelectedTabIndex].SelectedIndex;

            //Positive down
            if (movement > 0)
            {
                int newSelectedIndex = TabItems[SelectedTabIndex].SelectedIndex + movement;
                if (newSelectedIndex < TabItems[SelectedTabIndex].SearchItems.Count)
                {
                    // A target row with Line -1 is stepped over once, e.g. from 3 with movement 1
                    // and row 4 at -1, row 5 is chosen if it exists.
                    if (TabItems[SelectedTabIndex].SearchItems[newSelectedIndex].Line != -1)
                    {
                        TabItems[SelectedTabIndex].SelectedIndex = newSelectedIndex;
                    }
                    else
                    {
                        newSelectedIndex += movement;
                        if (newSelectedIndex < TabItems[SelectedTabIndex].SearchItems.Count)
                        {
                            TabItems[SelectedTabIndex].SelectedIndex = newSelectedIndex;
                        }
                    }
                }
            }
            else
            {
                int newSelectedIndex = TabItems[SelectedTabIndex].SelectedIndex + movement;
                // The check requires an index above 0, so moving back never selects row 0; e.g.
                // from 1 with -1 nothing changes.
                if (newSelectedIndex > 0)
                {
                    if (TabItems[SelectedTabIndex].SearchItems[newSelectedIndex].Line != -1)
                    {
                        TabItems[SelectedTabIndex].SelectedIndex = newSelectedIndex;
                    }
                    else
                    {
                        newSelectedIndex += movement;
                        if (newSelectedIndex > 0)
                        {
                            TabItems[SelectedTabIndex].SelectedIndex = newSelectedIndex;
                        }
                    }
                }
            }

            // Opening by index sends the new selection through the same checks as a direct open.
            if (selectedIndex != TabItems[SelectedTabIndex].SelectedIndex)
            {
                OpenFileInEditor(TabItems[SelectedTabIndex].SelectedIndex);
            }
        }

        // to move the search result to next
        private void NextResult_Click(object sender, RoutedEventArgs e)
        {
            Move(1);
        }

        // to move the search result to previous
        private void PreviousResult_Click(object sender, RoutedEventArgs e)
        {
            Move(-1);
        }

        // to open new tab
        private void NewTab_Click(object sender, RoutedEventArgs e)
        {
            NewTab("");
        }

        // to close a tab
        private void CloseTab_Click(object sender, RoutedEventArgs e)
        {
            // Closes the tab that is currently selected.
            CloseTab(this.GetSelectedTab());
        }

        // to focus on the search textbox
        private void searchQuery_GotFocus(object sender, RoutedEventArgs e)
        {
            var queryTextbox = sender as TextBox;
            // When focus arrives without the box being focused, the caret is put at the end of the
            // text and the box is focused.
            if (!queryTextbox.IsFocused)
            {
                queryTextbox.CaretIndex = queryTextbox.Text.Length;
                queryTextbox.ScrollToEnd();
                queryTextbox.Focus();
            }
        }

        private void searchQuery_Loaded(object sender, RoutedEventArgs e)
        {
            var queryTextbox = sender as TextBox;
            if (queryTextbox != null)
            {
                // The loaded box is recorded as the selected tab's query box and given focus.
                TabItems[SelectedTabIndex].QueryBox = queryTextbox;
                if ( TabItems[SelectedTabIndex].QueryBox.IsFocused == false)
                {
                    TabItems[SelectedTabIndex].QueryBox.Focus();
                }
                // Loading ends the skip started by NewTab, CloseTab or a rebind.
                skipNextDataContextChange = false;
            }
        }

        private void searchQuery_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var newDataContext = e.NewValue as DateTab;
            var queryTextbox = sender as TextBox;
            if (newDataContext != null && queryTextbox != null)
            {
                // The binding update that follows would raise TextChanged, so the flag makes
                // TextBox_Search ignore it; the box is recorded on the selected tab.
                skipNextDataContextChange = true;
                TabItems[SelectedTabIndex].QueryBox = queryTextbox;
                TabItems[SelectedTabIndex].QueryBox.Focus();
            }
        }

        private void searchQuery_KeyUp(object sender, KeyEventArgs e)
        {
            // Tab or Down moves focus into the result list and on to the next element.
            if (e.Key == Key.Tab || e.Key == Key.Down)
            {
                Keyboard.ClearFocus();
                Keyboard.Focus(TabItems[SelectedTabIndex].TabListView);
                TraversalRequest request = new TraversalRequest(FocusNavigationDirection.Next);
                (Keyboard.FocusedElement as UIElement)?.MoveFocus(request);
                e.Handled = true;
                return;
            }
            else if (e.Key == Key.Return && this.TabItems[SelectedTabIndex].NumResultsLimit != Main_Properties.Instance.InitialResultCount)
            {
                // Raising Click runs moreHitsButton_Click; this needs MoreHitsButton to have been
                // recorded, and it is skipped once the limit already equals InitialResultCount.
                this.TabItems[SelectedTabIndex].MoreHitsButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }

        }

        private void listView_Loaded(object sender, RoutedEventArgs e)
        {
            var tabListView = sender as ListView;
            if (tabListView != null)
            {
                // Records the tab's result list so keyboard handlers can move focus to it.
                TabItems[SelectedTabIndex].TabListView = tabListView;
            }
        }

        private void listView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var tabListView = sender as ListView;
            if (tabListView != null)
            {
                // Rebinding the template moves the list view reference to the selected tab.
                TabItems[SelectedTabIndex].TabListView = tabListView;
            }
        }

        private void tabPanel_RequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
        }

        private void moreHitsButton_Click(object sender, RoutedEventArgs e)
        {
            var hitsbutton = sender as Button;
            TabItems[SelectedTabIndex].MoreHitsButton = hitsbutton;
            // Setting the limit to InitialResultCount also stops Return in the query box from
            // clicking the button again.
            TabItems[SelectedTabIndex].NumResultsLimit = Main_Properties.Instance.InitialResultCount;
            // Searches with a fixed limit of 1000 and then hides the button.
            MainInstance.Search(1000);
            hitsbutton.Visibility = Visibility.Collapsed;
        }

        private void moreHitsButton_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var tab = e.NewValue as DateTab;
            var hitsbutton = sender as Button;
            if (tab != null && hitsbutton != null)
            {
                tab.MoreHitsButton = hitsbutton;
                // The button shows only with limit 0 and more results than InitialResultCount,
                // e.g. 80 results over 50; it hides when the limit exceeds that count or there are
                // no results, and otherwise keeps its visibility.
                if (tab.NumResultsLimit == 0 && tab.SearchItems.Count > Main_Properties.Instance.InitialResultCount)
                {
                    hitsbutton.Content = ($"Showing {Main_Properties.Instance.InitialResultCount} Results. Click to show more!");
                    hitsbutton.Visibility = Visibility.Visible;
                }
                else if (tab.NumResultsLimit > Main_Properties.Instance.InitialResultCount || tab.SearchItems.Count == 0)
                {
                    hitsbutton.Visibility = Visibility.Collapsed;
                }
            }
        }

        private void moreHitsButton_Loaded(object sender, RoutedEventArgs e)
        {
            var hitsbutton = sender as Button;
            if (hitsbutton != null)
            {
                // Records the button on the selected tab so Return in the query box can click it.
                TabItems[SelectedTabIndex].MoreHitsButton = hitsbutton;
            }
        }
    }
}
