using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Microsoft.Hawkeye_VS_Addin
{
    /// <summary>
    /// A node of the project tree in ProjectSelectionWindow: a project, a location, the Include and Exclude lists, or a file extension.
    /// </summary>
    public class ProjNode
    {
        /// <summary>
        /// IsExpanded and both parent links are left unset; callers set them.
        /// </summary>
        public ProjNode(bool isChecked, string filterName, NodeType_t nodeType)
        {
            IsChecked = isChecked;
            FilterName = filterName;
            NodeType = nodeType;
        }

        public string FilterName { get; set; }
        public NodeType_t NodeType { get; set; }
        public bool IsChecked { get; set; }
        public bool IsExpanded { get; set; }
        public ObservableCollection<ProjNode> Children { get; } = new ObservableCollection<ProjNode>();

        /// <summary>
        /// The Include and Exclude nodes an extension moves between.
        /// </summary>
        public ProjNode IncParent { get; set; }
        /// <summary>
        /// Both links are null on nodes that are not extensions, and the move menu items then do
        /// nothing.
        /// </summary>
        public ProjNode ExlParent { get; set; }
    }

    /// <summary>
    /// A project as --setupgroups receives it.
    /// </summary>
    public class ProjNodeJson
    {
        /// <summary>
        /// The property names become the JSON keys that btn_generate_Click passes on the command
        /// line.
        /// </summary>
        public string Name { get; set; }
        public bool TopNode { get; set; }
        public List<ProjNodeLocation> Locations { get; set; }
    }

    /// <summary>
    /// A folder of a project and the file extensions to search in it.
    /// </summary>
    public class ProjNodeLocation
    {
        public string Path { get; set; }
        /// <summary>
        /// Extensions such as .cpp, or the single entry .* when the All node is checked.
        /// </summary>
        public List<string> Include { get; set; }
    }
}
