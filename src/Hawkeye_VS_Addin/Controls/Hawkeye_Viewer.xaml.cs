/*
 * Hosts the tool window's search UI: toolbar clicks, key bindings and IDE commands all lead either
 * to the TabViewer control or to TaskManager, which runs the external executable with command-line
 * arguments. HawkeyeIsUsable finds and validates that executable once and caches the result in
 * StartupVerified and HawkeyeStartupUsable. When validation succeeds, it asks TaskManager to load
 * groups into toolbarSearch. Search combines the selected tab's text with the checked group
 * buttons into one argument string and passes it to TaskManager along with the current tab. Every
 * launch shares PathToHawkeyeExe, and inside this class only HawkeyeIsUsable sets it to a real
 * path.
 */
using Microsoft.Hawkeye_VS_Addin.Dialogs;
using Microsoft.Hawkeye_VS_Addin.QuickFilter;
using Microsoft.Hawkeye_VS_Addin.Tabs;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Task = System.Threading.Tasks.Task;

namespace Microsoft.Hawkeye_VS_Addin
{
    /// <summary>
    /// Interaction logic for Hawkeye_Viewer.xaml
    /// </summary>
    public partial class Hawkeye_Viewer : UserControl
    {
		public Hawkeye_Viewer()
		{			
			InitializeComponent();

			AllowErrorMessage = false;
			PathToHawkeyeExe = "";
			StartupVerified = false;
			HawkeyeStartupUsable = false;
			SavedOpenFileSearch = "";

			// Gives TabViewer a reference back to this control before any command can reach it.
			TabViewer.MainInstance = this;

			// The commands below only raise these events, so the handlers are attached here to
			// give the key bindings an effect.
			this.StepNextRequested += OnStepNextRequested;
			this.StepPrevRequested += OnStepPrevRequested;
			this.NewTabRequested += OnNewTabRequested;
			this.CloseTabRequested += OnCloseTabRequested;

			BindNext.Command = StepNextCommand;
			BindPrev.Command = StepPreviousCommand;
			BindNewTab.Command = NewTabCommand;
			BindCloseTab.Command = CloseTabCommand;

			// Theme brushes are turned into SolidColorBrush values through their string form;
			// StringToXamlConverter paints highlighted matches with them.
			Brush hightlightTextColor = (Brush)this.FindResource(VsBrushes.FileTabSelectedTextKey);
			GuiHelpers.HighlightTextColor = (SolidColorBrush)(new BrushConverter().ConvertFrom(hightlightTextColor.ToString()));

			Brush hightlightColor = (Brush)this.FindResource(VsBrushes.FileTabSelectedGradientTopKey);
			GuiHelpers.HighlightColor = (SolidColorBrush)(new BrushConverter().ConvertFrom(hightlightColor.ToString()));

			this.Focusable = true;
			// Takes keyboard focus once loaded so that the key bindings on this control receive
			// key presses.
			this.Loaded += new RoutedEventHandler(delegate (object s, RoutedEventArgs e) {
				Keyboard.Focus(this);
			});
		}

		public ICommand? _StepNextCommand { get; set; }

		public event EventHandler? StepNextRequested;
		public ICommand StepNextCommand
		{
			get
			{
				// Created on first access and cached in the backing property, so later reads
				// return the same instance; running it raises StepNextRequested only when a
				// handler is attached.
				return _StepNextCommand ?? (_StepNextCommand = new ActionCommand(p =>
				{
					if (this.StepNextRequested != null)
						this.StepNextRequested(this, EventArgs.Empty);
				}));
			}
		}

		public ICommand? _StepPreviousCommand { get; set; }
		public event EventHandler? StepPrevRequested;
		public ICommand StepPreviousCommand
		{
			get
			{
				return _StepPreviousCommand ?? (_StepPreviousCommand = new ActionCommand(p =>
				{
					if (this.StepPrevRequested != null)
						this.StepPrevRequested(this, EventArgs.Empty);
				}));
			}
		}

		public ICommand? _NewTabCommand { get; set; }

		public event EventHandler? NewTabRequested;
		public ICommand NewTabCommand
		{
			get
			{
				return _NewTabCommand ?? (_NewTabCommand = new ActionCommand(p =>
				{
					if (this.NewTabRequested != null)
						this.NewTabRequested(this, EventArgs.Empty);
				}));
			}
		}

		public ICommand? _CloseTabCommand { get; set; }
		public event EventHandler? CloseTabRequested;
		public ICommand CloseTabCommand
		{
			get
			{
				return _CloseTabCommand ?? (_CloseTabCommand = new ActionCommand(p =>
				{
					if (this.CloseTabRequested != null)
						this.CloseTabRequested(this, EventArgs.Empty);
				}));
			}
		}

		public static string DownloadHawkeyeLink = "http://ixrovex.example/downloads";
		public string PathToHawkeyeExe { get; set; }

		public bool StartupVerified { get; set; }
		public bool HawkeyeStartupUsable { get; set; }
		public bool AllowErrorMessage { get; set; }

		public int CaseSensitivityIndex { get; set; }

		public string SavedOpenFileSearch { get; set; }

		TaskManager taskManager = new TaskManager();

		public String SearchHelpText = "Search for, -term to exclude, .txt or .cpp for filename, \"Exact Phrase\" (\"Quoted term\")";

		void OnStepNextRequested(object? sender, EventArgs e)
		{
			// Steps TabViewer by +1 and then refocuses this control so that later key presses
			// still reach its bindings.
			TabViewer.Move(1);
			Keyboard.Focus(this);
		}

		void OnStepPrevRequested(object? sender, EventArgs e)
		{
			TabViewer.Move(-1);
			Keyboard.Focus(this);
		}

		void OnNewTabRequested(object? sender, EventArgs e)
		{
			TabViewer.NewTab("");
		}

		void OnCloseTabRequested(object? sender, EventArgs e)
		{
			TabViewer.CloseTab(TabViewer.GetSelectedTab());
		}

		[SuppressMessage("Microsoft.Globalization", "CA1300:SpecifyMessageBoxOptions")]
		public void Rescanreload_click(object sender, EventArgs arguments)
        {
			// Passes true as the first flag, whereas Reload_click passes false and searches
			// afterwards only when TriggerAction returns true.
			taskManager.TriggerAction(true, true, "", PathToHawkeyeExe);
		}
		
		[SuppressMessage("Microsoft.Globalization", "CA1300:SpecifyMessageBoxOptions")]
		public void Reload_click(object sender, EventArgs arguments)
		{
			// A false result returns before Search, so the current tab's results are not cleared.
			if (taskManager.TriggerAction(false, true, "", PathToHawkeyeExe) == false)
			{
				return;
            }

			Search(Main_Properties.Instance.InitialResultCount);
		}

		public void options_click(object sender, EventArgs arguments)
        {
			Package package = (Package)Main_Properties.Instance.AddinPackageRef;
			package.ShowOptionPage(typeof(OptionsProvider.GeneralOptions));
		}

		public void LostConnection()
        {
			HawkeyeStartupUsable = false;
		}

		public bool HawkeyeIsUsable()
        {
			// After the first check, the cached answer is returned with no new lookup;
			// connectToHawkeye_click clears StartupVerified to force a recheck.
			if (StartupVerified)
            {
				return HawkeyeStartupUsable;
			}
			StartupVerified = true;
			PathToHawkeyeExe = IDEHelp.GetAppPath("hawkeye");
			// An empty path from GetAppPath stays empty instead of becoming a bare file name;
			// otherwise a folder dir becomes dir\hawkeye.exe.
			if (PathToHawkeyeExe.Length != 0)
			{
				PathToHawkeyeExe = PathToHawkeyeExe + "\\hawkeye.exe";
			}
			if (IDEHelp.ValidateProcess(PathToHawkeyeExe, AllowErrorMessage))
			{
				HawkeyeStartupUsable = true;
			}
			else
			{
				// When validation fails, HawkeyeStartupUsable keeps its earlier value and no group
				// fetch starts.
				return HawkeyeStartupUsable;
			}
			
			// Only a validated executable is asked for its groups, which then fill toolbarSearch.
			taskManager.StartGroupSearch(PathToHawkeyeExe, "--getgroups", toolbarSearch, this);
			return HawkeyeStartupUsable;
		}

		internal void connectToHawkeye_click(object sender, EventArgs e)
		{
			StartupVerified = false;
			// Turns on AllowErrorMessage, which is passed to ValidateProcess, so a manual connect
			// may report problems that the first automatic check keeps quiet.
			AllowErrorMessage = true;
			HawkeyeIsUsable();
		}
		
		[SuppressMessage("Microsoft.Globalization", "CA1300:SpecifyMessageBoxOptions")]
		public void gengroups_click(object sender, EventArgs arguments)
		{
			taskManager.StartGroupSearch(PathToHawkeyeExe, "--getgroups", toolbarSearch, this);
		}

		internal void sensitivity_click(object sender, EventArgs e)
		{
			Search(Main_Properties.Instance.InitialResultCount);
		}

		[SuppressMessage("Microsoft.Globalization", "CA1300:SpecifyMessageBoxOptions")]
		public void genfromsolution_click(object sender, EventArgs arguments)
		{
			ProjectSelectionWindow win = new ProjectSelectionWindow();
			win.Owner = Application.Current.MainWindow;
			win.SetupProjects(PathToHawkeyeExe);
			var result = win.ShowDialog();
			// Groups are fetched again only when the dialog returns true.
			if (result.Value)
			{
				taskManager.StartGroupSearch(PathToHawkeyeExe, "--getgroups", toolbarSearch, this);
			}
		}
		[SuppressMessage("Microsoft.Globalization", "CA1300:SpecifyMessageBoxOptions")]
		public void newtab_click(object sender, EventArgs arguments)
		{
			TabViewer.NewTab("");
		}

		[SuppressMessage("Microsoft.Globalization", "CA1300:SpecifyMessageBoxOptions")]
		public void filesonly_click(object sender, EventArgs arguments)
		{
			OpenFilesWindow win = new OpenFilesWindow(this, taskManager, SavedOpenFileSearch);
			win.Owner = Application.Current.MainWindow;
			win.ShowDialog();
		}

		public void SaveSearchFromFileWindow(string text)
        {
			SavedOpenFileSearch = text;
		}

		public void Groups_Unchecked(object sender, RoutedEventArgs e)
		{
			Search(Main_Properties.Instance.InitialResultCount);
		}

		public void Groups_Checked(object sender, RoutedEventArgs e)
		{
			Search(Main_Properties.Instance.InitialResultCount);
		}

		public void SearchWithCommand(ExecuteToolCommand toolCommand, string text)
		{
			if (toolCommand == ExecuteToolCommand.COMMAND_FIND_IN_CURRENT_TAB)
            {
				TabViewer.SearchInCurrentTab(text);
			}
			else if (toolCommand == ExecuteToolCommand.COMMAND_FIND_IN_NEW_TAB)
			{
				TabViewer.SearchInNewTab(text, false);
			}
			else if (toolCommand == ExecuteToolCommand.COMMAND_FIND_FILES)
			{
				// With empty text, the dialog reopens with the last query stored by
				// SaveSearchFromFileWindow.
				OpenFilesWindow win = new OpenFilesWindow(this, taskManager, (text.Length == 0) ? SavedOpenFileSearch : text);
				win.Owner = Application.Current.MainWindow;
				win.ShowDialog();
			}
			else if (toolCommand == ExecuteToolCommand.COMMAND_FIND_LINKED_FILE)
			{
				// The file is opened only if the path exists; otherwise the command does nothing.
				if (System.IO.File.Exists(text))
				{
					IDEHelp.OpenFileInProject(text, 0);
				}
			}
			else if (toolCommand == ExecuteToolCommand.COMMAND_FIND_IN_HAWKEYE_EXTERNAL)
			{
				taskManager.TriggerAction(false, false, text, PathToHawkeyeExe);
			}
		}

		public void SetFocusOnActiveTab()
		{
			TabViewer.SetFocusOnActiveTab();
		}

		public void GetJsonGroups(ref JArray groups, bool force)
        {
			// Each toolbar item is cast to ToggleButton and its Tag to int, so any other kind of
			// item throws; force adds every group whether it is checked or not.
			for (int i = 0; i < toolbarSearch.Items.Count; i++)
			{
				ToggleButton button = (ToggleButton)toolbarSearch.Items.GetItemAt(i);
				if ((button.IsChecked == true) || force)
				{
					groups.Add((int)button.Tag);
				}
			}
		}

		public void Search(int limit)
		{
			string text = TabViewer.GetSelectedTabText();
			// Empty tab text ends the search before any results are cleared.
			if (text.Length < 1)
            {
				return;
            }
			// A limit of 0 means the configured initial result count.
			if (limit == 0)
            {
				limit = Main_Properties.Instance.InitialResultCount;
			}

			TabViewer.ClearSelectedTabResults();

			var array = new JArray();
			GetJsonGroups(ref array, false);

			int amountEnabled = array.Count;
			// With no group checked, the method returns after clearing, which leaves the tab
			// empty.
			if (amountEnabled == 0)
			{
				return;
			}

			// Example: text "foo", limit 50, case index 1 and groups 2 and 5 give --search "Zm9v"
			// --limit 50 --casesens 1 --files 0 --groups [2,5]; Base64 keeps quotes and spaces in
			// the query from breaking the argument string.
			string searchArguments = string.Format("--search \"{0}\" --limit {1} --casesens {2} --files {3} --groups {4}",
				Base64Encode(text), limit, CaseSensitivityIndex, 0, array.ToString(Newtonsoft.Json.Formatting.None));

			taskManager.StartSearch(text, PathToHawkeyeExe, searchArguments, TabViewer.GetTabItem(), false);
		}
		public static string Base64Encode(string plainText)
		{
			var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText);
			return System.Convert.ToBase64String(plainTextBytes);
		}

		void NewTabCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
		}

		void NewTabCommand_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			Application.Current.Shutdown();
		}

		void CloseTabCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
		}

		void CloseTabCommand_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			Application.Current.Shutdown();
		}
	}
}
