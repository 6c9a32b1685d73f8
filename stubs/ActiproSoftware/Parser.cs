// Stands in for the SyntaxEditor library's semantic parser base and its token-based outlining:
// the document calls the parser after each lexing, and pairs the Start and End actions the
// parser gives its tokens into outlining nodes.
using System.Collections.Generic;

namespace ActiproSoftware.SyntaxEditor
{
	public enum AutomaticOutliningSupportType
	{
		None,
		TokenBased
	}

	public enum OutliningNodeAction
	{
		None,
		Start,
		End
	}

	public enum OutliningMode
	{
		None,
		Automatic
	}

	public class SemanticParser
	{
	}

	public class SemanticDefaultParser : SemanticParser
	{
		public virtual AutomaticOutliningSupportType AutomaticOutliningSupportType
		{
			get { return AutomaticOutliningSupportType.None; }
		}

		/// <summary>Called with the stream on each token; a Start and an End of one key form a node.</summary>
		public virtual void GetTokenOutliningAction(TokenStream tokenStream, ref string outliningKey, ref OutliningNodeAction tokenAction)
		{
		}

		public virtual void SetOutliningNodeCollapsedText(OutliningNode node)
		{
		}

		public virtual void PreParse(Document document, DocumentModification modification)
		{
		}

		public virtual void PostParse(Document document, DocumentModification modification)
		{
		}
	}

	public partial class OutliningManager
	{
		Document m_document;
		OutliningNode m_root;

		internal OutliningManager(Document document)
		{
			m_document = document;
			m_root = new OutliningNode(document, null, null, 0);
			Mode = OutliningMode.None;
		}

		public OutliningNode RootNode { get { return m_root; } }

		/// <summary>
		/// Builds the nodes anew from the parser's token actions: an End closes the innermost open
		/// node of its key (nodes opened inside it and left open are dropped), nodes still open at
		/// the end are dropped. Each node then gets its collapsed text; those collapsed before stay so.
		/// </summary>
		internal void Build(SemanticDefaultParser parser)
		{
			HashSet<string> collapsed = TakeCollapsed();
			m_root = new OutliningNode(m_document, null, null, 0);
			if (Mode != OutliningMode.Automatic || parser == null || parser.AutomaticOutliningSupportType != AutomaticOutliningSupportType.TokenBased)
				return;
			TokenCollection tokens = m_document.Tokens;
			List<OutliningNode> open = new List<OutliningNode>();
			List<OutliningNode> closed = new List<OutliningNode>();
			for (int i = 0; i < tokens.Count; i++)
			{
				string key = null;
				OutliningNodeAction action = OutliningNodeAction.None;
				parser.GetTokenOutliningAction(m_document.GetTokenStream(i), ref key, ref action);
				if (action == OutliningNodeAction.Start)
				{
					OutliningNode parent = open.Count > 0 ? open[open.Count - 1] : m_root;
					OutliningNode node = new OutliningNode(m_document, parent, key, tokens[i].StartOffset);
					node.m_expanded = !collapsed.Contains(Mark(key, node.StartOffset));
					parent.m_children.Add(node);
					open.Add(node);
				}
				else if (action == OutliningNodeAction.End)
				{
					int index = open.FindLastIndex(candidate => candidate.Key == key);
					if (index < 0)
						continue;
					OutliningNode node = open[index];
					node.m_endOffset = tokens[i].EndOffset + 1;
					node.m_children.RemoveAll(child => child.m_endOffset < 0);
					open.RemoveRange(index, open.Count - index);
					closed.Add(node);
				}
			}
			m_root.m_children.RemoveAll(child => child.m_endOffset < 0);
			foreach (OutliningNode node in closed)
				parser.SetOutliningNodeCollapsedText(node);
		}
	}

	public partial class OutliningNode
	{
		Document m_document;
		OutliningNode m_parent;
		internal List<OutliningNode> m_children = new List<OutliningNode>();
		internal int m_endOffset = -1;
		int m_startOffset;
		internal bool m_expanded = true;

		internal OutliningNode(Document document, OutliningNode parent, string key, int startOffset)
		{
			m_document = document;
			m_parent = parent;
			m_startOffset = startOffset;
			Key = key;
			CollapsedText = "...";
		}

		public string Key { get; private set; }
		public Document Document { get { return m_document; } }
		public OutliningNode ParentNode { get { return m_parent; } }
		public int StartOffset { get { return m_startOffset; } }

		/// <summary>The offset after the node's end token; the root spans the whole text.</summary>
		public int EndOffset { get { return m_parent == null ? m_document.Length : m_endOffset; } }

		public bool Expanded { get { return m_expanded; } }
		public string CollapsedText { get; set; }
		public int Count { get { return m_children.Count; } }
		public OutliningNode this[int index] { get { return m_children[index]; } }

		public void ToggleExpansion()
		{
			if (m_parent != null)
				SetExpanded(!m_expanded);
		}

		public void CollapseDescendants()
		{
			CollapseDescendants(null);
		}

		/// <summary>Collapses the nodes below this one, only those of the key when one is given.</summary>
		public void CollapseDescendants(string key)
		{
			foreach (OutliningNode child in m_children)
			{
				if (key == null || child.Key == key)
					child.SetExpanded(false);
				child.CollapseDescendants(key);
			}
		}

		public void ExpandDescendants()
		{
			foreach (OutliningNode child in m_children)
			{
				child.SetExpanded(true);
				child.ExpandDescendants();
			}
		}

		/// <summary>The deepest node below this one holding the offset, or null.</summary>
		public OutliningNode FindNodeRecursive(int offset)
		{
			foreach (OutliningNode child in m_children)
			{
				if (child.StartOffset <= offset && offset < child.EndOffset)
					return child.FindNodeRecursive(offset) ?? child;
			}
			return null;
		}
	}
}
