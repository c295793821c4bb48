using System;
using System.Windows.Forms;

namespace GarsaLio
{
    /// <summary>
    /// A folder or file in the browser's tree. Name holds the raw name on the host and Text what
    /// the user sees.
    /// </summary>
    public class AATreeNode : TreeNode
    {
        public string RawFullPath;
        public bool isLeaf = true;
        /// <summary>
        /// The .aad file paired with this folder in retrieve mode.
        /// </summary>
        public string dirFileName;

        public AATreeNode childNodeWithName(string name)
        {
            return (AATreeNode)Nodes[name];
        }

        /// <summary>
        /// The path below the tree's root, e.g. "/a/b"; empty for the root itself.
        /// </summary>
        public string DisplayFullPath()
        {
            string path = "";
            for (TreeNode node = this; node.Parent != null; node = node.Parent)
            {
                path = "/" + node.Name + path;
            }
            return path;
        }
    }
}
