/*
 * Tree view for editing the template menu. Setup builds one node per XML node from a document, and
 * CreateDocument walks the tree back into a new document. AppendChild and DeleteNode act on the
 * selected node. InsertNode holds the placement rule that drag and drop shares: a root or folder
 * target takes the node as its last child, and any other target gets it as the next sibling.
 * During a drag, Judge is run on enter, over and drop, so the cursor feedback and the final action
 * agree.
 */
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using ClipClop.Properties;
using ClipClop.User;

namespace ClipClop.View
{
	/// <summary>
	/// 定型文の設定を木構造で編集する TreeView。ノードのドラッグ＆ドロップで移動(Ctrl で複製)できる。
	/// </summary>
	public class TemplateSettingTreeView : TreeView
	{
		public delegate void DragDropEventHandler();

		/// <summary>ドラッグ＆ドロップでノードが変わった時</summary>
		public event DragDropEventHandler DragDropItemChanged;

		/// <summary>
		/// Owned by this control and disposed with it.
		/// </summary>
		private readonly ImageList imageList_ = new ImageList();

		public TemplateSettingTreeView()
		{
			// TemplateSettingTreeNodeData.ImageListItem の順に並べる
			imageList_.ColorDepth = ColorDepth.Depth32Bit;
			// Position matters here: a node's ImageIndex is the int value of its ImageItem, so
			// inserting or reordering an image shifts every node's icon.
			imageList_.Images.AddRange(new Image[] {
				Resources.paste,			// eRoot
				Resources.ui_splitter,		// eSplitter
				Resources.edit,				// eTemplate
				Resources.folders_stack,	// eFolder
				Resources.application,		// eExecute
				Resources.EditPen,			// eEdit
				Resources.eventlog,			// eHistory
				Resources.CopyHS,			// eComplex
			});
			ImageList = imageList_;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				imageList_.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// ドキュメントからノードを作り直す。
		/// </summary>
		public void Setup(XmlCipheredDocument doc)
		{
			// BeginUpdate/EndUpdate suppress redraws during the rebuild. Clearing first means a
			// second Setup does not leave two top nodes.
			BeginUpdate();
			Nodes.Clear();
			TemplateSettingTreeNode root = CreateNode(doc.GetRoot());
			Nodes.Add(root);
			root.Expand();
			SelectedNode = root;
			EndUpdate();
		}

		private static TemplateSettingTreeNode CreateNode(XmlNode xmlNode)
		{
			TemplateSettingTreeNode node = new TemplateSettingTreeNode(new TemplateSettingTreeNodeData(xmlNode));
			// Every child in ChildNodes becomes a tree node, whatever its XML node type, and the
			// recursion follows the document to any depth.
			foreach (XmlNode child in xmlNode.ChildNodes)
			{
				node.Nodes.Add(CreateNode(child));
			}
			return node;
		}

		/// <summary>
		/// ツリーからドキュメントを作る(Setup の逆)。暗号化属性は呼び出し側で設定する。
		/// </summary>
		public XmlCipheredDocument CreateDocument()
		{
			XmlCipheredDocument doc = XmlCipheredDocument.CreateEmptyDocument();
			// The top tree node maps to the new document's root and is not written as a new
			// element, so only its descendants are carried over.
			foreach (TreeNode root in Nodes)
			{
				AppendXmlNodes(doc.GetRoot(), root, doc);
			}
			return doc;
		}

		private static void AppendXmlNodes(XmlNode parent, TreeNode node, XmlDocument doc)
		{
			// Every node below the top must be a TemplateSettingTreeNode, because the foreach
			// casts each child and throws InvalidCastException otherwise.
			foreach (TemplateSettingTreeNode child in node.Nodes)
			{
				XmlElement element = XmlNodeHelper.CreateXmlNodeEx(child.Classification, child.SentenceType,
					child.NameAttribute, child.ValueAttribute, child.LatterAttribute, doc);
				parent.AppendChild(element);
				// Writes the child's subtree under the element just created, so nesting and
				// sibling order in the XML match the tree.
				AppendXmlNodes(element, child, doc);
			}
		}

		public void AppendChild(TemplateSettingTreeNodeData data)
		{
			AppendChild(new TemplateSettingTreeNode(data));
		}

		/// <summary>
		/// 選択ノードがルートかフォルダならその子の末尾に、それ以外ならその次に追加する。
		/// </summary>
		public void AppendChild(TemplateSettingTreeNode node)
		{
			// With nothing selected, the top node is the target. Nodes[0] throws on an empty tree,
			// so Setup must run first.
			InsertNode((TemplateSettingTreeNode)(SelectedNode ?? Nodes[0]), node);
		}

		private static void InsertNode(TemplateSettingTreeNode target, TreeNode node)
		{
			// Example: if the target is a folder with 3 children, the node becomes its 4th child
			// and the folder expands. If the target is a sentence at index 2, the node goes to
			// index 3 in the same parent.
			if (target.IsAddable())
			{
				target.Nodes.Add(node);
				target.Expand();
			}
			else
			{
				target.Parent.Nodes.Insert(target.Index + 1, node);
			}
		}

		/// <summary>
		/// 選択ノードを削除する(ルートは消さない)。
		/// </summary>
		public void DeleteNode()
		{
			TemplateSettingTreeNode node = SelectedNode as TemplateSettingTreeNode;
			// Nothing happens with no selection or when the root is selected. Removing a node also
			// removes its whole subtree.
			if (node != null && !node.IsRoot())
			{
				node.Remove();
			}
		}

		protected override void OnNodeMouseClick(TreeNodeMouseClickEventArgs e)
		{
			// 右クリックでも選択して、コンテキストメニューの判定と操作の対象をそろえる
			SelectedNode = e.Node;
			base.OnNodeMouseClick(e);
		}

		#region ドラッグ＆ドロップ
		protected override void OnItemDrag(ItemDragEventArgs e)
		{
			base.OnItemDrag(e);
			// The dragged node itself is packed into the DataObject, so Judge can read it back by
			// type. Both Move and Copy are offered, so Judge can choose by key state.
			DoDragDrop(new DataObject(e.Item), DragDropEffects.Move | DragDropEffects.Copy);
		}

		protected override void OnDragEnter(DragEventArgs e)
		{
			base.OnDragEnter(e);
			TemplateSettingTreeNode source, target;
			// Setting Effect on enter and on every over lets the cursor track the pointer and the
			// Ctrl key. The out nodes are not needed here.
			e.Effect = Judge(e, out source, out target);
		}

		protected override void OnDragOver(DragEventArgs e)
		{
			base.OnDragOver(e);
			TemplateSettingTreeNode source, target;
			e.Effect = Judge(e, out source, out target);
		}

		protected override void OnDragDrop(DragEventArgs e)
		{
			base.OnDragDrop(e);
			TemplateSettingTreeNode source, target;
			// Judge runs again at drop time, since the target or key state may have changed since
			// the last DragOver.
			DragDropEffects effect = Judge(e, out source, out target);
			if (effect == DragDropEffects.None)
			{
				return;
			}

			TreeNode node = source;
			if (effect == DragDropEffects.Copy)
			{
				// Copy inserts a clone of the whole subtree and leaves the source where it was.
				node = (TreeNode)source.Clone();
			}
			else
			{
				// The source must be detached first, because a TreeNode can sit in only one
				// collection. InsertNode then reads target.Index after the removal, so the index
				// is already shifted when both share a parent.
				source.Remove();
			}
			InsertNode(target, node);
			// Selecting the dropped node makes AppendChild and DeleteNode act on it next.
			SelectedNode = node;

			// Raised only after a drop; AppendChild and DeleteNode do not raise it.
			if (DragDropItemChanged != null)
			{
				DragDropItemChanged();
			}
		}

		/// <summary>
		/// ドロップ位置のノードへ落とせるか判定し、できる効果(移動か複製)を返す。できなければ None。
		/// </summary>
		private DragDropEffects Judge(DragEventArgs e, out TemplateSettingTreeNode source, out TemplateSettingTreeNode target)
		{
			// as gives null when the dragged data is not one of these nodes, and the drop is then
			// refused.
			source = e.Data.GetData(typeof(TemplateSettingTreeNode)) as TemplateSettingTreeNode;
			// e.X and e.Y are screen coordinates, so they are converted to client coordinates
			// before hit testing. Empty space under the pointer gives null.
			target = GetNodeAt(PointToClient(new Point(e.X, e.Y))) as TemplateSettingTreeNode;
			if (source == null || target == null || source == target)
			{
				return DragDropEffects.None;
			}

			// Ctrl で複製。Mono は KeyState を渡さないので ModifierKeys も見る
			DragDropEffects effect = ((e.KeyState & 8) != 0 || (ModifierKeys & Keys.Control) != 0) ?
				DragDropEffects.Copy : DragDropEffects.Move;
			// The chosen effect is passed in, so move and copy are judged separately. The drop is
			// refused when any of the three checks on the action is true.
			TemplateSettingTreeNodeAction action = new TemplateSettingTreeNodeAction(source, target, effect);
			if (action.IsMoveRoot || action.IsCopyRoot || action.IsDescendingOrder)
			{
				return DragDropEffects.None;
			}
			return effect;
		}
		#endregion
	}
}
