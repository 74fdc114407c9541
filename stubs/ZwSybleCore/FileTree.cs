// Stand-in for the Syble host's library ZwSybleCore: the tree of a device's files,
// written from its callers in src/. Not the host's code.
using System;
using System.Collections.Generic;

namespace ZwSybleCore.File
{
    public enum NodeType
    {
        None,
        Root,
        Directory,
        File,
    }

    public abstract class FileSystemNode
    {
        private string m_name;
        private DirectoryNode m_parent;

        protected FileSystemNode(DirectoryNode parent, string name)
        {
            m_parent = parent;
            m_name = name;
        }

        public string Name { get { return m_name; } }

        public DirectoryNode Parent { get { return m_parent; } internal set { m_parent = value; } }

        public abstract bool IsFile { get; }

        public bool Rename(string name)
        {
            if (m_parent == null || string.IsNullOrEmpty(name))
            {
                return false;
            }
            FileSystemNode sibling = m_parent.GetSubNode(name);
            if (sibling != null && sibling != this)
            {
                return false;
            }
            m_name = name;
            return true;
        }

        // The path from the root, with no leading separator; "" for the root.
        public string GetNodePath(char separator)
        {
            if (m_parent == null)
            {
                return string.Empty;
            }
            string parentPath = m_parent.GetNodePath(separator);
            if (parentPath.Length == 0)
            {
                return m_name;
            }
            return parentPath + separator + m_name;
        }

        // Names compare as Windows compares them: case and trailing dots ignored.
        internal static bool SameName(string a, string b)
        {
            return string.Equals(a.TrimEnd('.'), b.TrimEnd('.'), StringComparison.OrdinalIgnoreCase);
        }
    }

    public class DirectoryNode : FileSystemNode
    {
        private List<FileSystemNode> m_subNodes = new List<FileSystemNode>();

        public DirectoryNode(DirectoryNode parent, string name)
            : base(parent, name)
        {
        }

        public override bool IsFile { get { return false; } }

        // A copy: the caller may change this folder while it walks it.
        public FileSystemNode[] GetSubNodes()
        {
            return m_subNodes.ToArray();
        }

        public FileSystemNode GetSubNode(string name)
        {
            foreach (FileSystemNode node in m_subNodes)
            {
                if (SameName(node.Name, name))
                {
                    return node;
                }
            }
            return null;
        }

        public void AddSubNode(FileSystemNode node)
        {
            node.Parent = this;
            m_subNodes.Add(node);
        }

        public void RemoveSubNode(FileSystemNode node)
        {
            m_subNodes.Remove(node);
        }
    }

    public class FileNode : FileSystemNode
    {
        private IFile m_file;

        public FileNode(DirectoryNode parent, IFile file)
            : base(parent, file.NameWithExtension)
        {
            m_file = file;
        }

        public override bool IsFile { get { return true; } }

        public IFile FileObject { get { return m_file; } }
    }

    public class FileTree
    {
        private char m_pathSeparator;
        private DirectoryNode m_root = new DirectoryNode(null, string.Empty);

        public char PathSeparator { get { return m_pathSeparator; } set { m_pathSeparator = value; } }

        public DirectoryNode Root { get { return m_root; } }

        // The node at a path relative to the root, empty parts skipped; "" is the root.
        public FileSystemNode FindNode(string path)
        {
            if (path == null)
            {
                return null;
            }
            FileSystemNode node = m_root;
            foreach (string part in path.Split(new char[] { m_pathSeparator }, StringSplitOptions.RemoveEmptyEntries))
            {
                DirectoryNode dir = node as DirectoryNode;
                if (dir == null)
                {
                    return null;
                }
                node = dir.GetSubNode(part);
                if (node == null)
                {
                    return null;
                }
            }
            return node;
        }
    }
}
