/*
 * Registers the editor context-menu commands, one OleMenuCommand for each non-none shortcutsType,
 * all handled by one shared instance. Each time a menu's status is queried, its visibility is
 * re-read from the General options. On execution, the Hawkeye_Search_Window tool window is found
 * or created. It is then either given focus, sent the C/C++ counterpart of the active file, or
 * sent the selected text with the matching search command. The commands exist only after
 * Initialize has run against the package's command service.
 */
using System;
using System.ComponentModel.Design;
using System.IO;
using System.Linq;
using Microsoft.Hawkeye_VS_Addin;
using Microsoft.VisualStudio.Shell;

namespace CommandCodeWindowContextMenu
{
    public enum shortcutsType
    {
        TYPE_NONE = 0,
        /// <summary>
        /// Each value is 256 plus a small index, so TYPE_FINDTEXTTAB is 257 (0x101). Initialize
        /// uses the value as is for the command ID in the editor command set, so changing a value
        /// changes which menu command it binds to.
        /// </summary>
        TYPE_FINDTEXTTAB = (1 << 8) + 1,
        TYPE_FINDTEXTNEWTAB = (1 << 8) + 2,
        TYPE_FOCUSONHAWKEYE = (1 << 8) + 3,
        TYPE_SEARCHFORFILES = (1 << 8) + 4,
        TYPE_FINDLINKEDFILE = (1 << 8) + 5,
        TYPE_FINDINEXTERNAL = (1 << 8) + 6
    }

    public enum optionType
    {
        OPTION_NONE = 0,
        OPTION_TRIGGERSEARCHDELAY = 1,
        OPTION_INITIALRESULTS = 2
    }

    /// <summary>
    /// The code window's context menu commands, one for each shortcutsType, each shown while its option is on.
    /// </summary>
    internal sealed class CodeWindowContextMenuCommands
    {
        /// <summary>
        /// The order within each group decides which counterpart wins when several exist on disk,
        /// so .cpp is tried before .c.
        /// </summary>
        private static readonly string[] s_headerExtensions = { ".h", ".hpp", ".hxx", ".hh" };
        private static readonly string[] s_sourceExtensions = { ".cpp", ".c", ".cxx", ".cc" };

        private readonly AsyncPackage m_package;

        private CodeWindowContextMenuCommands(AsyncPackage package)
        {
            m_package = package;
        }

        public static void Initialize(AsyncPackage package, OleMenuCommandService commandService)
        {
            var commands = new CodeWindowContextMenuCommands(package);
            // TYPE_NONE is skipped, so six commands are registered, and all of them share the same
            // instance's handlers.
            foreach (shortcutsType type in Enum.GetValues(typeof(shortcutsType)))
            {
                if (type != shortcutsType.TYPE_NONE)
                {
                    var command = new OleMenuCommand(commands.Execute, new CommandID(GuidList.guidHawkeye_VS_AddinEditorCmdSet, (int)type));
                    command.BeforeQueryStatus += commands.BeforeQueryStatus;
                    commandService.AddCommand(command);
                }
            }
        }

        private void BeforeQueryStatus(object sender, EventArgs e)
        {
            var command = (OleMenuCommand)sender;
            General options = General.Instance;
            // Because visibility is recomputed on every status query, an option change shows the
            // next time the menu opens. Among the registered commands, only TYPE_FINDINEXTERNAL
            // falls to the default arm.
            command.Visible = (shortcutsType)command.CommandID.ID switch
            {
                shortcutsType.TYPE_FINDTEXTTAB => options.OptionFindTextInTab,
                shortcutsType.TYPE_FINDTEXTNEWTAB => options.OptionFindTextInNewTab,
                shortcutsType.TYPE_FOCUSONHAWKEYE => options.OptionFocusOnHawkeye,
                shortcutsType.TYPE_SEARCHFORFILES => options.OptionSearchForFiles,
                shortcutsType.TYPE_FINDLINKEDFILE => options.OptionGoToLinkedFile,
                _ => options.OptionSearchInExternal,
            };
        }

        private void Execute(object sender, EventArgs e)
        {
            // FindToolWindow and the editor helpers below must run on the UI thread, and this call
            // throws otherwise.
            ThreadHelper.ThrowIfNotOnUIThread();
            // Passing true for create means the window is created if it is not open yet.
            var window = (Hawkeye_Search_Window)m_package.FindToolWindow(typeof(Hawkeye_Search_Window), 0, true);
            var type = (shortcutsType)((MenuCommand)sender).CommandID.ID;
            if (type == shortcutsType.TYPE_FOCUSONHAWKEYE)
            {
                window.SetFocusOnApplication();
            }
            else if (type == shortcutsType.TYPE_FINDLINKEDFILE)
            {
                // When no counterpart exists, GetLinkedFile returns an empty string, and that
                // empty string is passed on to the window.
                window.ExecuteCommand(ExecuteToolCommand.COMMAND_FIND_LINKED_FILE, GetLinkedFile(IDEHelp.GetActiveFilePath(m_package)));
            }
            else
            {
                // The default arm is reached only by TYPE_FINDINEXTERNAL here, because the other
                // types are handled above.
                ExecuteToolCommand toolCommand = type switch
                {
                    shortcutsType.TYPE_FINDTEXTTAB => ExecuteToolCommand.COMMAND_FIND_IN_CURRENT_TAB,
                    shortcutsType.TYPE_FINDTEXTNEWTAB => ExecuteToolCommand.COMMAND_FIND_IN_NEW_TAB,
                    shortcutsType.TYPE_SEARCHFORFILES => ExecuteToolCommand.COMMAND_FIND_FILES,
                    _ => ExecuteToolCommand.COMMAND_FIND_IN_HAWKEYE_EXTERNAL,
                };
                window.ExecuteCommand(toolCommand, IDEHelp.GetSelection(m_package).Text);
            }
        }

        /// <summary>
        /// The file beside the given one that is its counterpart, such as the .cpp of a .h; empty when there is none.
        /// </summary>
        internal static string GetLinkedFile(string path)
        {
            // Lowercasing lets Foo.H match .h. A path with no extension gives an empty extension,
            // so no counterparts are tried.
            string extension = Path.GetExtension(path).ToLowerInvariant();
            string[] counterparts = s_headerExtensions.Contains(extension) ? s_sourceExtensions
                : s_sourceExtensions.Contains(extension) ? s_headerExtensions : new string[0];
            // For src/foo.h this checks foo.cpp, foo.c, foo.cxx and foo.cc in that order and
            // returns the first that exists on disk, or string.Empty if none does.
            return counterparts.Select(counterpart => Path.ChangeExtension(path, counterpart)).FirstOrDefault(File.Exists) ?? string.Empty;
        }
    }
}
