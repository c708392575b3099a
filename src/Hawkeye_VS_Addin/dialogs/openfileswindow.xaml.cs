namespace Microsoft.Hawkeye_VS_Addin.Dialogs
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Microsoft.Hawkeye_VS_Addin.QuickFilter;
    using Microsoft.VisualStudio.Shell;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// Interaction logic for OpenFilesWindow.xaml
    /// </summary>
    public partial class OpenFilesWindow : Window
    {
        /// <summary>
        /// the view which manages data updates.
        /// </summary>
        public FileFilterData filterData { get; set; }

        /// <summary>
        /// Reference to viewer.
        /// </summary>
        public Hawkeye_Viewer viewer { get; set; }

        /// <summary>
        /// Information text in the header
        /// </summary>
        public string HelpText { get; set; }

        /// <summary>
        /// Reference to the toolbar object we clicked the context menu from 
        /// </summary>
        public System.Windows.Controls.Primitives.ToggleButton ClickedButton { get; set; }

        /// <summary>
        /// Search text given to this window. This window then uses its own list.
        /// </summary>
        public string InitialSearchText { get; set; }

        /// <summary>
        /// the task manager which runs the searches.
        /// </summary>
        public TaskManager taskManager;

        /// <summary>
        /// a timer which allows us to delay the text change even till after X ms.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer fileWindowSearchTriggered;

         /// <summary>
        /// Text displayed in filewindow title bar.
        /// </summary>
        public string StatusText { get; set; }
        /// <summary>
        /// make window requires some data from the main viewer.
        /// </summary>
        public OpenFilesWindow(Hawkeye_Viewer _viewer, TaskManager _taskManager, string _searchText)
        {
            // Replaced below with filterData.StatusText once filterData exists.
            StatusText = "Open File Window";
            InitializeComponent();
            this.viewer = _viewer;
            this.taskManager = _taskManager;
            InitialSearchText = _searchText;
            filterData = new FileFilterData(this);

            fileWindowSearchTriggered = new System.Windows.Threading.DispatcherTimer();
            // Typing restarts this timer, so one search runs once typing pauses for the configured
            // number of milliseconds.
            fileWindowSearchTriggered.Interval = TimeSpan.FromMilliseconds(General.Instance.OptionTriggerDuration);
            fileWindowSearchTriggered.Tick += new EventHandler(this.filewindow_search_Tick);
            this.StatusText = filterData.StatusText;

            HelpText = _viewer.SearchHelpText;
            openFileView.ItemsSource = filterData.SearchItems;

            // Every item in the viewer toolbar must be a ToggleButton, or the cast throws. The
            // state is copied once, so later changes here do not reach the viewer.
            for (int i=0;i<_viewer.toolbarSearch.Items.Count;i++)
            {
                var viewerButton = (System.Windows.Controls.Primitives.ToggleButton)_viewer.toolbarSearch.Items.GetItemAt(i);

                // make a new button and copy the properties across that we use.
                var groupButton = new System.Windows.Controls.Primitives.ToggleButton();
                toolbarGroups.Items.Add(groupButton);
                groupButton.IsChecked = viewerButton.IsChecked;
                groupButton.Content = viewerButton.Content;
                // Tag carries the group id, and GetJsonGroups casts it to int.
                groupButton.Tag = viewerButton.Tag;
                groupButton.Margin = new Thickness(0);
                // Handlers are attached after IsChecked is copied, so building the toolbar starts
                // no searches.
                groupButton.Checked += this.Groups_Checked;
                groupButton.Unchecked += this.Groups_Unchecked;

                // but we create our own mouse events so we have stand alone behavior here.
                groupButton.PreviewMouseLeftButtonDown += this.Groups_MouseLeftClicked;
                groupButton.MouseRightButtonUp += this.Groups_MouseRightClicked;
                groupButton.ContextMenu = FindResource("GroupButtonContextMenu") as System.Windows.Controls.ContextMenu;
                groupButton.UpdateLayout();
            }
            toolbarGroups.UpdateLayout();
        }

        /// <summary>
        /// The click event for every extension button on this window.
        /// </summary>
        private void Groups_MouseLeftClicked(object sender, MouseButtonEventArgs e)
        {
            var b = sender as System.Windows.Controls.Primitives.ToggleButton;
            // Only with left Alt. The preview runs before the button toggles, so IsChecked is
            // still the old state. Alt-clicking an unchecked button leaves it the only checked
            // one; on a checked button it is left the only unchecked one.
            if (b != null && System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftAlt))
            {
                this.ClickedButton = b;
                // IsChecked is nullable; null is treated as unchecked.
                if (this.ClickedButton.IsChecked.HasValue == true && this.ClickedButton.IsChecked.Value == true)
                {
                    this.SetGroupCheckStateIgnoreSelf(true);
                }
                else
                {
                    this.SetGroupCheckStateIgnoreSelf(false);
                }
            }
        }

        /// <summary>
        /// The right click event for every extension button on this window.
        /// </summary>
        private void Groups_MouseRightClicked(object sender, MouseButtonEventArgs e)
        {
            var controller = sender as System.Windows.Controls.Primitives.ToggleButton;
            if (controller != null)
            {
                this.ClickedButton = controller;
                controller.ContextMenu.IsOpen = true;
                controller.ContextMenu.Placement = ContextMenuService.GetPlacement(controller);
                controller.ContextMenu.PlacementTarget = controller;
            }
        }

        /// <summary>
        /// Search delay timer has triggered to notify a search should take place.
        /// </summary>
        public void filewindow_search_Tick(object sender, EventArgs e)
        {
            // Each typed search resets the limit to the initial count, undoing a More hits
            // increase.
            this.filterData.NumResultsLimit = Main_Properties.Instance.InitialResultCount;
            Search(filterData.QueryBox.Text);
            // Stopped so one pause triggers one search.
            fileWindowSearchTriggered.Stop();
        }

        /// <summary>
        /// set the check state of all groups except the clicked one.
        /// </summary>
        public void SetGroupCheckStateIgnoreSelf(bool state)
        {
            // ClickedButton is null until a group button has been clicked.
            if (ClickedButton == null) return;

            for (int i = 0; i < this.toolbarGroups.Items.Count; i++)
            {
                var b = (System.Windows.Controls.Primitives.ToggleButton)toolbarGroups.Items.GetItemAt(i);
                if (ClickedButton != b) b.IsChecked = state;
            }
        }

        /// <summary>
        /// set the check state of the clicked group.  All other groups get the inverted state.
        /// </summary>
        public void SetGroupCheckState(bool state)
        {
            // Every button whose state changes raises Checked or Unchecked, so this can start one
            // search per changed button.
            if (ClickedButton == null) return;

            for (int i = 0; i < toolbarGroups.Items.Count; i++)
            {
                var b = (System.Windows.Controls.Primitives.ToggleButton)toolbarGroups.Items.GetItemAt(i);
                if (ClickedButton == b)
                    b.IsChecked = state;
                else 
                    b.IsChecked = !state;
            }
        }

        /// <summary>
        /// When we click on a control on the tool bar to deselect an extension, we do a search again.
        /// Here we show only extension which are checked.
        /// </summary>
        public void Groups_Unchecked(object sender, RoutedEventArgs e)
        {
            // Each change searches again at once with the initial limit, not through the delay
            // timer.
            this.filterData.NumResultsLimit = Main_Properties.Instance.InitialResultCount;
            Search(this.filterData.QueryBox.Text);
        }

        /// <summary>
        /// When we click on a control on the tool bar to select a extension, we do a search again.
        /// Here we show only extension which are checked.
        /// </summary>
        public void Groups_Checked(object sender, RoutedEventArgs e)
        {
            this.filterData.NumResultsLimit = Main_Properties.Instance.InitialResultCount;
            Search(this.filterData.QueryBox.Text);
        }

        /// <summary>
        /// Try and tell the viewer we have a selection and the window can now close.
        /// </summary>
        private void TrySelectClose()
        {
            // The window closes even with no selection, and the query is still saved to the
            // viewer.
            if (filterData.SelectedListItem != null)
            {
                IDEHelp.OpenFileInProject(filterData.SelectedListItem.Result, 1);
            }
            viewer.SaveSearchFromFileWindow(filterData.QueryBox.Text);
            this.Close();
        }

        /// <summary>
        /// User pressed cancel button.
        /// </summary>
        private void btn_press_cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// User pressed ok button.
        /// </summary>
        private void btn_pressed_ok_Click(object sender, RoutedEventArgs e)
        {
            TrySelectClose();
        }

        /// <summary>
        /// Adds the checked group buttons to a Json array.
        /// For example: groups: [1,2,3]
        /// </summary>
        public void GetJsonGroups(ref JArray groups)
        {
            // A null IsChecked counts as unchecked.
            for (int i = 0; i < toolbarGroups.Items.Count; i++)
            {
                var b = (System.Windows.Controls.Primitives.ToggleButton)toolbarGroups.Items.GetItemAt(i);
                if (b.IsChecked.HasValue == true)
                {
                    if (b.IsChecked.Value)
                    {
                        // Tag must hold a boxed int, or the cast throws.
                        groups.Add((int)b.Tag);
                    }
                }
            }
        }

        private void Search(string text)
        {
            JArray groups = new JArray();
            GetJsonGroups(ref groups);
            // With no group checked there is no search, and the list keeps its previous results.
            if (groups.Count == 0)
                return;

            // The query is Base64-encoded for the command line. Groups go as compact JSON, e.g.
            // [1,2,3].
            var searchArguments = $"--search \"{Hawkeye_Viewer.Base64Encode(text)}\" --limit {filterData.NumResultsLimit} --casesens {viewer.CaseSensitivityIndex} " +
                $"--files 1 " +
                $"--groups {groups.ToString(Formatting.None)}";

            taskManager.StartSearch(text, viewer.PathToHawkeyeExe, searchArguments, filterData, true);
        }

        /// <summary>
        /// User typed a character.  Search after a delay.
        /// </summary>
        private void txtSearchBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            var tb = sender as TextBox;
            // An empty box does not restart the timer, so clearing the text runs no search and old
            // results stay.
            if (tb == null || tb.Text.Length < 1) return;
            fileWindowSearchTriggered.Stop();
            fileWindowSearchTriggered.Start();
        }

        private void openFileView_Loaded(object sender, RoutedEventArgs e)
        {
            var lv = sender as ListView;
            if (lv != null)
                this.filterData.FileView = lv;
        }

        /// <summary>
        /// This saves a reference to the text control and searches for the initial search and selects all.
        /// </summary>
        private void txtSearchBox_Loaded(object sender, RoutedEventArgs e)
        {
            var tb = sender as TextBox;
            if (tb != null)
            {
                this.filterData.QueryBox = tb;

                // Give the window initial text and selections
                filterData.QueryBox.Text = InitialSearchText;
                filterData.QueryBox.Focus();
                System.Windows.Input.Keyboard.Focus(this.filterData.QueryBox);
                // Everything is selected so typing replaces the initial text.
                if (InitialSearchText.Length > 0)
                {
                    filterData.QueryBox.Select(0, filterData.QueryBox.Text.Length);
                }
                // The first search runs at once instead of waiting for the delay timer.
                Search(tb.Text);
            }
        }

        /// <summary>
        /// Deals with the user arrow up/down key up
        /// moving the listview selections.
        /// </summary>
        private void window_KeyUp(object sender, KeyEventArgs e)
        {
            bool handle = false;
            var lv = openFileView;

            switch (e.Key)
            {
                case Key.Return:
                    // if we select a search result and user has not loaded more than the initial
                    // search and there are more than search limit, load more results.
                    if (filterData.QueryBox.IsFocused)
                    {
                        // With the initial limit of, say, 50: if 50 results came back, Return
                        // loads more; with 49, it opens the selection. Once the limit was raised,
                        // Return in the box does neither.
                        if (this.filterData.NumResultsLimit == Main_Properties.Instance.InitialResultCount && 
                            this.filterData.SearchItems.Count >= Main_Properties.Instance.InitialResultCount)
                        {
                            // Raising Click runs moreHitsButton_Click as a real click would.
                            // MoreHitsButton is stored when the button loads.
                            this.filterData.MoreHitsButton.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
                        }
                        // otherwise see if we have enough results to select the file and close window
                        else if (this.filterData.SearchItems.Count < Main_Properties.Instance.InitialResultCount)
                        {
                            TrySelectClose();
                        }
                    }
                    else
                        // If we are clicking on a listview object, select and close.
                        TrySelectClose();
                    break;

                case Key.Up:
                    handle = true;
                    // Moving past either end fails, so the selection is pinned to the first or
                    // last item.
                    if (lv.Items.MoveCurrentToPrevious() == false)
                    {
                        lv.Items.MoveCurrentToFirst();
                    }
                    break;

                case Key.Down:
                    handle = true;
                    if (lv.Items.MoveCurrentToNext() == false)
                    {
                        lv.Items.MoveCurrentToLast();
                    }
                    break;
            }

            // We handle the list view up/down arrow keys, and then we don't recieve events
            // from this function, otherwise this will "handle" the arrow keys and
            // we can't use them to move listview items up/down.
            e.Handled = handle;
            if (lv != null && lv.SelectedItem != null)
            {
                if (e.Handled == true)
                {
                    (Keyboard.FocusedElement as UIElement).MoveFocus(
                        new TraversalRequest(FocusNavigationDirection.Next));
                }
            }
        }

        /// <summary>
        /// Arrow key downs are swallowed so the list's own navigation does not also move the
        /// selection.
        /// </summary>
        private void listView_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Up:
                case Key.Down:
                    e.Handled = true;
                    break;
            }
        }

        /// <summary>
        /// Up/Down arrows are handled elsewhere, here we handle the return key to close.
        /// </summary>
        private void openFileView_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                TrySelectClose();
                return;
            }
            if (e.Key == Key.Down || e.Key == Key.Up)
            {
                // Marked handled so handlers further up the route, unless registered for handled
                // events, do not act on it again.
                e.Handled = true;
                return;
            }
        }

        /// <summary>
        /// User double clicked file results.  Select the file and close.
        /// </summary>
        private void openFileView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Walks up from the clicked element and stops at the list. Only a double click inside
            // an item opens a file, not blank space or a scrollbar.
            for (
                DependencyObject obj = (DependencyObject)e.OriginalSource;
                obj != null && obj != openFileView;
                obj = System.Windows.Media.VisualTreeHelper.GetParent(obj))
            {
                if (obj.GetType() == typeof(System.Windows.Controls.ListViewItem))
                {
                    TrySelectClose();
                    break;
                }
            }
        }

        /// <summary>
        /// Keep track of which item we have selected.
        /// </summary>
        private void openFileView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                // Only exact FileInfo_Json items count. An empty AddedItems leaves the previous
                // SelectedListItem in place.
                if (e.AddedItems[0].GetType() == typeof(FileInfo_Json))
                {
                    filterData.SelectedListItem = e.AddedItems[0] as FileInfo_Json;
                }
            }
        }

        /// <summary>
        /// More results clicked in list window, hide button and search using a higher limit.
        /// </summary>
        private void moreHitsButton_Click(object sender, RoutedEventArgs e)
        {
            var b = sender as Button;
            filterData.MoreHitsButton = b;
            // The limit rises to 1000 for this search only; later typed or group-change searches
            // reset it to InitialResultCount.
            this.filterData.NumResultsLimit = 1000;
            b.Visibility = System.Windows.Visibility.Collapsed;
            Search(filterData.QueryBox.Text);
        }

        /// <summary>
        /// more hits in search window initialized.
        /// </summary>
        private void moreHitsButton_Loaded(object sender, RoutedEventArgs e)
        {
            // Stored so Return in the query box can click it.
            filterData.MoreHitsButton = sender as Button;
        }

        /// <summary>
        /// make all the rest check state false.
        /// </summary>
        private void MenuItemCheckOnlyThis_Click(object sender, RoutedEventArgs e)
        {
            // ClickedButton was set by the right click that opened this menu.
            this.SetGroupCheckState(true);
        }
        
        /// <summary>
        /// make this check state false and all the rest true.
        /// </summary>
        private void MenuItemCheckAllButThis_Click(object sender, RoutedEventArgs e)
        {
            this.SetGroupCheckState(false);
        }
    }
}
