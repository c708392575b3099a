/*
 * A dialog that lets the user choose which solution projects, folders and file extensions become
 * Hawkeye search groups. SetupProjects builds a checkable tree from
 * SolutionProjects.GatherProjectInfo: project nodes hold location nodes, and each location has an
 * Include and an Exclude branch of extension nodes. Extensions listed in m_excludeExtensions start
 * under Exclude. Context menus move an extension between the two branches through its IncParent
 * and ExlParent links. Generate turns the checked nodes into ProjNodeJson objects, passes them as
 * JSON to the program given to SetupProjects with --setupgroups, and waits for it to exit before
 * closing with DialogResult true.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Shapes;
using System.Diagnostics.CodeAnalysis;
using Microsoft.VisualStudio.Shell;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Microsoft.Hawkeye_VS_Addin
{
    /// <summary>
    /// Interaction logic for ProjectSelectionWindow.xaml
    /// </summary>
    public partial class ProjectSelectionWindow : Window
    {
        /// <summary>
        /// The executable that Generate runs; only SetupProjects sets it, so SetupProjects must be
        /// called before Generate.
        /// </summary>
        private string m_pathToProgram;
        public ProjNode m_projNodeParent;
        /// <summary>
        /// Extensions moved to Exclude when the tree is built; a node matches only when its
        /// FilterName is exactly equal, case included, so ".PNG" would stay under Include.
        /// </summary>
        private List<string> m_excludeExtensions = new List<string>();

        /// <summary>
        /// Constructor.
        /// </summary>
        public ProjectSelectionWindow()
        {
            InitializeComponent();
            m_excludeExtensions.Add(".png");
            m_excludeExtensions.Add(".pdb");
            m_excludeExtensions.Add(".rc");
            m_excludeExtensions.Add(".ico");
            m_excludeExtensions.Add(".cbt");
            m_excludeExtensions.Add(".aps");
            m_excludeExtensions.Add(".rej");
            m_excludeExtensions.Add(".bak");
            m_excludeExtensions.Add(".ts");
            m_excludeExtensions.Add(".obj");
            m_excludeExtensions.Add(".exe");
            m_excludeExtensions.Add(".res");
            m_excludeExtensions.Add(".suo");
            m_excludeExtensions.Add(".db");
            m_excludeExtensions.Add(".ipch");
            m_excludeExtensions.Add(".filters");
            m_excludeExtensions.Add(".ods");
            m_excludeExtensions.Add(".vcxproj");
            m_excludeExtensions.Add(".user");
            m_excludeExtensions.Add(".suo");
            m_excludeExtensions.Add(".vcproj");
            m_excludeExtensions.Add(".csv");
            m_excludeExtensions.Add(".resx");
            m_excludeExtensions.Add(".sdf");
            m_excludeExtensions.Add(".sln");
            m_excludeExtensions.Add(".fnt");
            m_excludeExtensions.Add(".tga");
            m_excludeExtensions.Add(".dds");
        }

        void ProjList_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<Object> e)
        {
            // Only filter nodes get a context menu, and which menu depends on the branch the node
            // sits in now, so the choice is made again on each selection change.
            ProjNode node = projectList.SelectedItem as ProjNode;
            if (node == null ||
                (node.NodeType != NodeType_t.NODETYPE_FILTER_EXCLUDE &&
                node.NodeType != NodeType_t.NODETYPE_FILTER_INCLUDE))
            {
                projectList.ContextMenu = null;
            }
            else
            {
                switch (node.NodeType)
                {
                    case NodeType_t.NODETYPE_FILTER_INCLUDE:
                        projectList.ContextMenu = projectList.Resources["Extension_Include"] as ContextMenu;
                        break;
                    case NodeType_t.NODETYPE_FILTER_EXCLUDE:
                        projectList.ContextMenu = projectList.Resources["Extension_Exclude"] as ContextMenu;
                        break;
                }
            }
        }

        /// <summary>
        /// Adds one include node for each extension found at the location and links each to both
        /// branches so it can move either way later. It then adds an All node as the last child.
        /// That position matters because the JSON walk visits children in order and All clears
        /// whatever came before it.
        /// </summary>
        public void AddFileIncludes(LocationInfo locInfo, ref ProjNode includeNode, ref ProjNode excludeNode)
        {
            for (int j = 0; j < locInfo.m_extensions.Count; j++)
            {
                ProjNode extensionNode = new ProjNode(true, locInfo.m_extensions[j], NodeType_t.NODETYPE_FILTER_INCLUDE);
                extensionNode.IncParent = includeNode;
                extensionNode.ExlParent = excludeNode;
                includeNode.Children.Add(extensionNode);
            }

            ProjNode allNode = new ProjNode(false, "All", NodeType_t.NODETYPE_FILTER_INCLUDE);
            allNode.IncParent = includeNode;
            allNode.ExlParent = excludeNode;
            includeNode.Children.Add(allNode);
        }

        public void AddDefaultFileExcludes(ref ProjNode includeNode, ref ProjNode excludeNode)
        {
            int inc = 0;
            // inc advances only when the child stayed, because Remove shifts the later children
            // down. For [.h, .png, .cpp, All]: .h stays (inc becomes 1), .png is moved, and index
            // 1 now holds .cpp.
            while (inc < includeNode.Children.Count)
            {
                bool found = false;
                foreach (string excludeExtension in m_excludeExtensions)
                {
                    ProjNode item = includeNode.Children[inc];
                    if (item.FilterName == excludeExtension)
                    {
                        // NodeType must match the branch, because both the context menu choice and
                        // the JSON walk depend on it.
                        item.NodeType = NodeType_t.NODETYPE_FILTER_EXCLUDE;
                        includeNode.Children.Remove(item);
                        excludeNode.Children.Add(item);
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    ++inc;
                }
            }
        }

        public void SetupProjects(string pathToProgram)
        {
            m_pathToProgram = pathToProgram;
            // Cleared so that calling SetupProjects again does not add a second copy of the tree.
            projectList.Items.Clear();

            try
            {
                List<ProjectInfo> projInfos = new List<ProjectInfo>();
                SolutionProjects.GatherProjectInfo(ref projInfos);
                // Nodes are collected in this local list and reach the control only at the end, so
                // an exception while building leaves the tree empty instead of half-filled.
                List<ProjNode> ProjNodes = new List<ProjNode>();
                foreach (ProjectInfo projInfo in projInfos)
                {
                    // A project with no locations would give an empty group, so it gets no node.
                    if (projInfo.m_locations.Count == 0)
                    {
                        continue;
                    }
                    ProjNode projParentNode = new ProjNode(true, projInfo.m_groupName, NodeType_t.NODETYPE_TOP_NODE_PROJECT);
                    projParentNode.IsExpanded = true;
                    ProjNodes.Add(projParentNode);
                    foreach (LocationInfo locInfo in projInfo.m_locations)
                    {
                        ProjNode pathNode = new ProjNode(true, locInfo.m_path, NodeType_t.NODETYPE_LOCATION);
                        ProjNode excludeNode = new ProjNode(true, "Exclude", NodeType_t.NODETYPE_TREEITEM);
                        ProjNode includeNode = new ProjNode(true, "Include", NodeType_t.NODETYPE_TREEITEM);
                        includeNode.IsExpanded = true;

                        AddFileIncludes(locInfo, ref includeNode, ref excludeNode);
                        AddDefaultFileExcludes(ref includeNode, ref excludeNode);

                        pathNode.Children.Add(includeNode);
                        pathNode.Children.Add(excludeNode);
                        projParentNode.Children.Add(pathNode);
                    }
                }

                foreach (ProjNode projNode in ProjNodes)
                {
                    projectList.Items.Add(projNode);
                }
            }
            catch (Exception e)
            {
                // The exception's type name and message are joined with no separator.
                MessageBox.Show(e.GetType().Name + e.Message);
            }
        }

        private void AddToInclude_Click(object sender, RoutedEventArgs e)
        {
            ProjNode node = projectList.SelectedItem as ProjNode;
            // Nodes without a branch link stay where they are.
            if (node.ExlParent == null)
            {
                return;
            }
            node.NodeType = NodeType_t.NODETYPE_FILTER_INCLUDE;
            // The same object is moved to the other branch, so its check state goes with it;
            // Refresh and UpdateLayout redraw the tree with the changed child lists.
            node.ExlParent.Children.Remove(node);
            node.IncParent.Children.Add(node);
            projectList.Items.Refresh();
            projectList.UpdateLayout();
        }

        private void AddToExclude_Click(object sender, RoutedEventArgs e)
        {
            ProjNode node = projectList.SelectedItem as ProjNode;
            if (node.IncParent == null)
            {
                return;
            }

            node.NodeType = NodeType_t.NODETYPE_FILTER_EXCLUDE;
            node.IncParent.Children.Remove(node);
            node.ExlParent.Children.Add(node);
            projectList.Items.Refresh();
            projectList.UpdateLayout();
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            base.Close();
        }

        private void btn_generate_Click(object sender, RoutedEventArgs e)
        {
            List<ProjNodeJson> ProjNodes = new List<ProjNodeJson>();
            GetJsonDataForProject(ref ProjNodes);

            // Nothing checked, or no checked location with an extension to include, so the dialog
            // closes as cancelled and the program is not run.
            if (ProjNodes.Count == 0)
            {
                DialogResult = false;
                base.Close();
                return;
            }

            // The list is serialized first and stored as a string value, so Projects holds JSON
            // text inside the JSON object, as in {"Projects":"[{...}]"}; Formatting.None keeps it
            // on one line for the command line.
            string data = JsonConvert.SerializeObject(ProjNodes);
            JObject joData = new JObject();
            joData.Add("Projects", data);
            string jsonData = joData.ToString(Newtonsoft.Json.Formatting.None);
            string arguments = string.Format("--setupgroups {0}", jsonData);
            // Starts right away with standard output redirected; the stream is closed instead of
            // read, and WaitForExit blocks the dialog until the program exits.
            System.Diagnostics.Process setupGroupsFromDialog = ProcessHelper.StartProcessWithParameters(m_pathToProgram, arguments, true);
            setupGroupsFromDialog.StandardOutput.Close();
            setupGroupsFromDialog.WaitForExit();
  
            DialogResult = true;
            base.Close();
        }

        void GetJsonDataForProject(ref List<ProjNodeJson> projNodes)
        {
            // Visits only the root items; each must be a checked project node, and a project whose
            // walk finds no locations is left out.
            var selectedProjects = projectList.Items.OfType<ProjNode>();
            foreach (ProjNode itemNode in selectedProjects)
            {
                if (itemNode.NodeType == NodeType_t.NODETYPE_TOP_NODE_PROJECT)
                {
                    if (itemNode.IsChecked)
                    {
                        ProjNodeJson parentData = new ProjNodeJson();
                        parentData.Name = itemNode.FilterName;
                        parentData.TopNode = true;
                        parentData.Locations = new List<ProjNodeLocation>();

                        GetJsonDataForSubItem(itemNode, ref parentData);
                        if (parentData.Locations.Count != 0)
                        {
                            projNodes.Add(parentData);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Collects each checked location of a project with its include list. A location whose list
        /// is empty, or whose only entry contains ".filter" (as ".filters" does), is not sent.
        /// </summary>
        void GetJsonDataForSubItem(ProjNode node, ref ProjNodeJson parentData)
        {
            foreach (ProjNode childNode in node.Children)
            {
                if (childNode.IsChecked && childNode.NodeType == NodeType_t.NODETYPE_LOCATION)
                {
                    ProjNodeLocation subData = new ProjNodeLocation();
                    subData.Path = childNode.FilterName;
                    subData.Include = new List<string>();
                    foreach (ProjNode subChildNode in childNode.Children)
                    {
                        GetJsonDataForSubItem(subChildNode, ref subData);
                    }
                    if (subData.Include.Count > 0 && !(subData.Include.Count == 1 && (subData.Include[0].Contains(".filter"))))
                    {
                        parentData.Locations.Add(subData);
                    }
                }
            }
        }

        /// <summary>
        /// Goes into a checked Include or Exclude branch and adds each checked include extension;
        /// children of the Exclude branch have the exclude type and are never added. A checked All
        /// clears the entries gathered so far and adds .*.
        /// </summary>
        void GetJsonDataForSubItem(ProjNode node, ref ProjNodeLocation sendData)
        {
            if (node.IsChecked && node.NodeType == NodeType_t.NODETYPE_TREEITEM)
            {
                foreach (ProjNode n in node.Children)
                {
                    GetJsonDataForSubItem(n, ref sendData);
                }
            }
            else if (node.IsChecked && node.NodeType == NodeType_t.NODETYPE_FILTER_INCLUDE)
            {
                if (node.FilterName == "All")
                {
                    sendData.Include.Clear();
                    sendData.Include.Add(".*");
                }
                else
                {
                    sendData.Include.Add(node.FilterName);
                }
            }
        }
    }

    /// <summary>
    /// One folder of a project and the file extensions found in it; SetupProjects turns it into a
    /// location node with one include child per extension.
    /// </summary>
    public class LocationInfo
    {
        public string m_path;
        public List<string> m_extensions = new List<string>();

        public LocationInfo(string path)
        {
            m_path = path;
        }
    }

    /// <summary>
    /// A project's group name and its locations, as returned by SolutionProjects.GatherProjectInfo;
    /// SetupProjects gives it a node only if it has a location.
    /// </summary>
    public class ProjectInfo
    {
        public string m_groupName;
        public List<LocationInfo> m_locations = new List<LocationInfo>();
    }
}
