/*
 * Holds the numeric command IDs for the package's menu and toolbar commands, along with enums that
 * name the search commands sent to the tool window and the kinds of tree node.
 */
namespace Microsoft.Hawkeye_VS_Addin
{
    /// <summary>
    /// Helper class that exposes all command IDs used across VS Package.
    /// </summary>
    internal static class PkgCmdIDList
    {
        /// <summary>
        /// These two are uint while the other IDs are int, so passing them where an int is
        /// expected, such as a CommandID, needs a cast.
        /// </summary>
        public const uint cmdidHawkeye = 0x101;
        public const uint cmdidWindowsMedia = 0x100;

        public const int cmdidWindowsMediaOpen = 0x132;

        // Toolbar command IDs
        public const int cmdidLoadGroups = 0x133;
        public const int cmdidGenerate = 0x134;
        public const int cmdidReload = 0x135;
        public const int cmdidOptionsAddin = 0x136;
        public const int cmdidNewTab = 0x137;
        public const int cmdidConnectToHawkeye = 0x138;

        public const int cmdidSens_Auto = 0x141;
        public const int cmdidSens_On = 0x142;
        public const int cmdidSens_Off = 0x143;
        public const int cmdidFilesOnly = 0x150;

        public const int ToolbarID = 0x1000;
    };

    public enum ExecuteToolCommand
    {
        COMMAND_FIND_IN_CURRENT_TAB,

        COMMAND_FIND_IN_NEW_TAB,

        COMMAND_FIND_FILES,

        COMMAND_FIND_LINKED_FILE,

        COMMAND_FIND_IN_HAWKEYE_EXTERNAL,

        /// <summary>
        /// COMMAND_NUM takes the default value 5, the count of the commands declared before it, and
        /// is not itself a command.
        /// </summary>
        COMMAND_NUM
    };

    public enum NodeType_t
    {
        NODETYPE_NONE,
        NODETYPE_LOCATION,
        NODETYPE_FILTER_INCLUDE,
        NODETYPE_FILTER_EXCLUDE,
        NODETYPE_TREEITEM,
        NODETYPE_TOP_NODE_PROJECT
    }

}
