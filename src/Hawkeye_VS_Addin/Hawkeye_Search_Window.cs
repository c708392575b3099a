/*
 * Hosts the Hawkeye_Viewer control in a Visual Studio tool window pane and wires the pane's
 * toolbar commands to the viewer's handlers. Commands registered as dynamic are kept in a list, so
 * their enabled state can be changed together when the connection state changes. A DispatcherTimer
 * polls for a running hawkeye process. When it finds none, it stops, tells the viewer the
 * connection is lost and shows the connect button again; a connect that changes the viewer's state
 * restarts it. The case-sensitivity buttons map their command ids onto the viewer's
 * CaseSensitivityIndex by their offset from cmdidSens_Auto.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Threading;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using System.Windows.Controls;
using EnvDTE;
using System.Diagnostics;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.TextManager.Interop;
using Microsoft.VisualStudio.Text;
using System.Diagnostics.CodeAnalysis;

namespace Microsoft.Hawkeye_VS_Addin
{
    [Guid(GuidList.guidToolWindowPersistanceString)]
    public class Hawkeye_Search_Window : ToolWindowPane
    {
        public Hawkeye_Viewer m_control;
        /// <summary>
        /// Commands whose Enabled state is updated in bulk from HawkeyeIsUsable; the connect button
        /// is among them, because it is registered as dynamic.
        /// </summary>
        private List<OleMenuCommand> m_addedCommands;
        /// <summary>
        /// Polls for the external process, every 2 s from construction and every 5 s after it is
        /// restarted by a connect.
        /// </summary>
        private DispatcherTimer m_verifyLostConnectionTimer;

        public Hawkeye_Search_Window() :
            base(null)
        {
            this.BitmapResourceID = 301;
            this.BitmapIndex = 1;
            this.ToolBar = new CommandID(GuidList.guidHawkeye_VS_AddinCmdSet, PkgCmdIDList.ToolbarID);
            this.ToolBarLocation = (int)VSTWT_LOCATION.VSTWT_TOP;
            this.Caption = Resources.ToolWindowTitle;

            // The first tick comes one interval after Start, on this dispatcher, so m_control is
            // already set when verify_hawkeye_process first runs.
            m_verifyLostConnectionTimer = new DispatcherTimer();
            m_verifyLostConnectionTimer.Interval = TimeSpan.FromSeconds(2);
            m_verifyLostConnectionTimer.Tick += verify_hawkeye_process;
            m_verifyLostConnectionTimer.Start();

            m_addedCommands = new List<OleMenuCommand>();
            // Created before SetupToolbar, because every button binds one of the viewer's click
            // handlers.
            m_control = new Hawkeye_Viewer();
            SetupToolbar();
            this.Content = m_control;
        }

        public async void SetupToolbar()
        {
            // Commands are registered on the UI thread; if the pane has no OleMenuCommandService,
            // no toolbar buttons are added.
            await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
            if (this.GetService(typeof(IMenuCommandService)) is OleMenuCommandService mcs)
            {
                AddToolbarButton(mcs, m_control.options_click, new CommandID(GuidList.guidHawkeye_VS_AddinCmdSet, PkgCmdIDList.cmdidOptionsAddin), BeforeQueryStatusCallback, true);
                AddToolbarButton(mcs, m_control.Reload_click, new CommandID(GuidList.guidHawkeye_VS_AddinCmdSet, PkgCmdIDList.cmdidReload), BeforeQueryStatusCallback, true);
                AddToolbarButton(mcs, m_control.gengroups_click, new CommandID(GuidList.guidHawkeye_VS_AddinCmdSet, PkgCmdIDList.cmdidLoadGroups), BeforeQueryStatusCallback, true);
                AddToolbarButton(mcs, m_control.genfromsolution_click, new CommandID(GuidList.guidHawkeye_VS_AddinCmdSet, PkgCmdIDList.cmdidGenerate), BeforeQueryStatusCallback, true);
                // New tab is not dynamic and has no status callback, so no code here changes its
                // state when the connection changes.
                AddToolbarButton(mcs, m_control.newtab_click, new CommandID(GuidList.guidHawkeye_VS_AddinCmdSet, PkgCmdIDList.cmdidNewTab), null, false);
                AddToolbarButton(mcs, connectToHawkeye_click, new CommandID(GuidList.guidHawkeye_VS_AddinCmdSet, PkgCmdIDList.cmdidConnectToHawkeye), BeforeQueryStatusCallback, true);
                // Registers every id from cmdidSens_Auto to cmdidSens_Off inclusive, so the
                // sensitivity ids must be contiguous; each id maps to index id - cmdidSens_Auto,
                // so the first id gives 0.
                for (int i = PkgCmdIDList.cmdidSens_Auto; i <= PkgCmdIDList.cmdidSens_Off; ++i)
                {
                    var item = AddToolbarButton(mcs, OnMCSensClicked, new CommandID(GuidList.guidHawkeye_VS_AddinCmdSet, i), OnBeforeQueryStatusSens, true);
                    // Off is the startup choice: its button starts checked, and the viewer index
                    // is set to Off's offset.
                    if (PkgCmdIDList.cmdidSens_Off == i)
                    {
                        item.Checked = true;
                        m_control.CaseSensitivityIndex = (i - PkgCmdIDList.cmdidSens_Auto);
                    }
                }
                // Files-only has a status callback but is not dynamic, so its state follows each
                // status query but not the bulk updates.
                AddToolbarButton(mcs, m_control.filesonly_click, new CommandID(GuidList.guidHawkeye_VS_AddinCmdSet, PkgCmdIDList.cmdidFilesOnly), BeforeQueryStatusCallback, false);
            }
        }

        /// <summary>
        /// Registers the command with the service and returns it so the caller can set its initial
        /// state; dynamic commands are also recorded in m_addedCommands.
        /// </summary>
        OleMenuCommand AddToolbarButton(OleMenuCommandService mcs,EventHandler invoke, CommandID id, EventHandler queryStatus, bool dynamic)
        {
            var item = new OleMenuCommand(invoke, id);
            item.BeforeQueryStatus += queryStatus;
            mcs.AddCommand(item);
            if (dynamic)
            {
                m_addedCommands.Add(item);
            }
            return item;
        }

        internal void connectToHawkeye_click(object sender, EventArgs e)
        {
            // Read before delegating, so the bulk update below runs only when the viewer's connect
            // attempt changed HawkeyeStartupUsable.
            var usable = m_control.HawkeyeStartupUsable;
            m_control.connectToHawkeye_click(sender, e);
            if (usable != m_control.HawkeyeStartupUsable)
            {
                var useable = m_control.HawkeyeIsUsable();
                foreach (var item in m_addedCommands)
                {
                    item.Enabled = useable;
                }
                // Set after the loop, which also set this command's Enabled; when Hawkeye is
                // usable, the connect button ends up hidden and disabled.
                var connect = (OleMenuCommand)sender;
                connect.Visible = !useable;
                connect.Enabled = !useable;
                // The timer stops itself when the connection is lost; restarting it here resumes
                // polling, now every 5 s.
                if (!m_verifyLostConnectionTimer.IsEnabled)
                {
                    m_verifyLostConnectionTimer.Interval = TimeSpan.FromSeconds(5);
                    m_verifyLostConnectionTimer.Start();
                }
            }
        }

        private void verify_hawkeye_process(object sender, EventArgs e)
        {
            // Looks the process up by name, without an extension; an empty array means no such
            // process is running.
            var hawkeyeProcess = System.Diagnostics.Process.GetProcessesByName("hawkeye");
            if (hawkeyeProcess.Length == 0)
            {
                // Stopped so the lost-connection handling runs only once; connectToHawkeye_click
                // restarts the timer.
                m_verifyLostConnectionTimer.Stop();
                m_control.LostConnection();
                var useable = m_control.HawkeyeIsUsable();
                foreach (var item in m_addedCommands)
                {
                    if (PkgCmdIDList.cmdidConnectToHawkeye != item.CommandID.ID)
                    {
                        item.Enabled = useable;
                    }
                    else
                    {
                        // The connect button is always turned back on here, whatever
                        // HawkeyeIsUsable returns, so the user can reconnect.
                        item.Enabled = true;
                        item.Visible = true;
                    }
                }
            }
        }

        /// <summary>
        /// Shared status callback: the connect button is visible only while Hawkeye is unusable,
        /// and every other command that uses it is enabled only while Hawkeye is usable.
        /// </summary>
        void BeforeQueryStatusCallback(object sender, EventArgs e)
        {
            OleMenuCommand command = (OleMenuCommand)sender;
            var usable = m_control.HawkeyeIsUsable();
            if (PkgCmdIDList.cmdidConnectToHawkeye == command.CommandID.ID)
            {
                command.Visible = !usable;
            }
            else
            {
                command.Enabled = usable;
            }
        }

        public void FocusOnToolwindowPane()
        {
            // Frame is null until the pane is placed in a window frame, and then nothing is shown.
            IVsWindowFrame windowFrame = (IVsWindowFrame)this.Frame;
            if (windowFrame != null)
            {
                ErrorHandler.ThrowOnFailure(windowFrame.Show());
            }
        }

        public void ExecuteCommand(ExecuteToolCommand toolCommand, string selectedText) 
        {
            // Only the two find commands bring the pane forward; other commands reach the viewer
            // without showing the pane.
            if (toolCommand == ExecuteToolCommand.COMMAND_FIND_IN_CURRENT_TAB || toolCommand == ExecuteToolCommand.COMMAND_FIND_IN_NEW_TAB) 
            {
                FocusOnToolwindowPane();
            }
            m_control.SearchWithCommand(toolCommand, selectedText);
        }

        public void SetFocusOnApplication()
        {
            FocusOnToolwindowPane();
            m_control.SetFocusOnActiveTab();
        }

        private void OnBeforeQueryStatusSens(object sender, EventArgs e)
        {
            if (sender is OleMenuCommand command)
            {
                // Checks only the button whose id matches the viewer's current index, so exactly
                // one sensitivity button appears checked.
                command.Checked = command.CommandID.ID == (m_control.CaseSensitivityIndex + PkgCmdIDList.cmdidSens_Auto);
            }
        }

        private void OnMCSensClicked(object sender, EventArgs e)
        {
            if (sender is OleMenuCommand command)
            {
                m_control.CaseSensitivityIndex = command.CommandID.ID - PkgCmdIDList.cmdidSens_Auto;
                m_control.sensitivity_click(sender, e);
            }
        }
    }
}
