using System;
using System.Collections.Generic;
using Foundation;

namespace MacMBoxExport
{
	/// <summary>
	/// One row of the Tab2 folder tree: the top node, a source file, its "Root" or a folder.
	/// State is the checkbox: 1 off, 2 on, 3 mixed.
	/// </summary>
	public class Node : NSObject
	{
		public string Name { get; set; } = "";
		public int State { get; set; } = 1;
		public Node Parent { get; set; }
		public List<Node> NodeList { get; } = new List<Node>();
		// The tree delegate walks the children under this name.
		public List<Node> leaf { get { return NodeList; } }
		public bool HasChildren { get { return NodeList.Count > 0; } }
		// Index of the source in inputOSTFilesList (-1 for the top node) and the folder's path as
		// ReadFolderStructure builds it ("Root/Inbox"), "" for a node that is no folder.
		public int SourceIndex { get; set; } = -1;
		public string TreePath { get; set; } = "";
		// The folder holds no item ("Exclude empty folders").
		public bool Empty { get; set; }

		public Node(string name, Node parent)
		{
			Name = name;
			Parent = parent;
			if (parent != null)
			{
				parent.NodeList.Add(this);
			}
		}
	}
}
