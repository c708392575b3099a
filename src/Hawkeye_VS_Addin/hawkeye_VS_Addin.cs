/*
 * The Visual Studio package entry point and a process launcher. InitializeAsync switches to the UI
 * thread, stores the package in Main_Properties and loads the General options. It then registers
 * the command that opens the Hawkeye tool window, along with the code window context menu
 * commands. ProcessHelper builds a process with no window and with standard output redirected, and
 * starts it if asked.
 */
using System;
using System.ComponentModel.Design;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.VisualStudio.Shell;
using System.Diagnostics;
using Microsoft.VisualStudio.Shell.Interop;
using Community.VisualStudio.Toolkit;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.TextManager.Interop;
using CommandCodeWindowContextMenu;
using Task = System.Threading.Tasks.Task;

namespace Microsoft.Hawkeye_VS_Addin
{
    /// <summary>
    /// The package Visual Studio starts: it registers the tool window, the options page and the menus.
    /// </summary>
    [PackageRegistration(UseManagedResourcesOnly = true, AllowsBackgroundLoading = true)]
    [ProvideMenuResource("Menus.ctmenu", 1)]
    [ProvideToolWindow(typeof(Hawkeye_Search_Window))]
    [ProvideOptionPage(typeof(OptionsProvider.GeneralOptions), "Hawkeye", "General", 0, 0, true)]
    [Guid(GuidList.guidHawkeye_VS_AddinPkgString)]
    public sealed class Hawkeye_VS_AddinPackage : AsyncPackage
    {
        protected override async Task InitializeAsync(CancellationToken cancellationToken, IProgress<ServiceProgressData> progress)
        {
            // The steps below run on the UI thread, which command registration and the dialog page
            // load rely on.
            await JoinableTaskFactory.SwitchToMainThreadAsync(cancellationToken);
            Main_Properties.Instance.AddinPackageRef = this;
            // Loads the stored options into General.Instance.
            GetDialogPage(typeof(OptionsProvider.GeneralOptions));

            // If the menu command service is not available, neither the tool window command nor
            // the context menu commands are registered.
            if (await GetServiceAsync(typeof(IMenuCommandService)) is OleMenuCommandService mcs)
            {
                mcs.AddCommand(new MenuCommand(ShowToolWindow, new CommandID(GuidList.guidHawkeye_VS_AddinCmdSet, (int)PkgCmdIDList.cmdidHawkeye)));
                CodeWindowContextMenuCommands.Initialize(this, mcs);
            }
        }

        private void ShowToolWindow(object sender, EventArgs e)
        {
            ThreadHelper.ThrowIfNotOnUIThread();
            // Asks for instance 0 with create set, so the window is created on first use and the
            // same one is shown on later calls.
            ToolWindowPane window = FindToolWindow(typeof(Hawkeye_Search_Window), 0, true);
            if (window == null || window.Frame == null)
            {
                throw new NotSupportedException(Resources.CanNotCreateWindow);
            }
            ErrorHandler.ThrowOnFailure(((IVsWindowFrame)window.Frame).Show());
        }
    }

    public class ProcessHelper
    {
        /// <summary>
        /// UseShellExecute must be false for RedirectStandardOutput to work. With startInstant
        /// false, the process is returned configured but not started, for the caller to Start.
        /// Callers must read or close the redirected output; btn_generate_Click closes it before
        /// waiting.
        /// </summary>
        public static Process StartProcessWithParameters(string exePath, string parameters, bool startInstant)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo(exePath);
            startInfo.Arguments = parameters;
            startInfo.UseShellExecute = false;
            startInfo.RedirectStandardOutput = true;
            startInfo.CreateNoWindow = true;
            Process process = new Process();
            process.StartInfo = startInfo;
            if (startInstant)
            {
                process.Start();
            }
            return process;
        }
    }
}
