/*
 * Tree node that wraps a TemplateSettingTreeNodeData and exposes its fields, plus checks the tree
 * view uses to decide where nodes may be added or removed. Text and icon come from the data only
 * in Update, so after EditAttribute the caller must call Update for the change to show. Clone
 * duplicates the data and recurses through the child nodes, so a whole subtree can be copied.
 */
using System.Windows.Forms;
using ClipClop.User;

namespace ClipClop.View
{
	/// <summary>
	/// TemplateSettingTreeView のノード。XmlNode の内容を TemplateSettingTreeNodeData として持つ。
	/// </summary>
	public class TemplateSettingTreeNode : TreeNode
	{
		private readonly TemplateSettingTreeNodeData data_;

		public TemplateSettingTreeNode(TemplateSettingTreeNodeData data)
		{
			data_ = data;
			// Sets the text and icon at construction, so a new node shows correctly before any
			// edit.
			Update();
		}

		/// <summary>ルート(Menu)かどうか</summary>
		public bool IsRoot()
		{
			return data_.classification_ == ContextMenuSettingDefinition.Classification.root;
		}

		/// <summary>子を追加できる(ルートかフォルダ)かどうか</summary>
		public bool IsAddable()
		{
			return IsRoot() || data_.classification_ == ContextMenuSettingDefinition.Classification.folder;
		}

		/// <summary>編集できる(フォルダか定型文)かどうか</summary>
		public bool IsEditable()
		{
			return data_.classification_ == ContextMenuSettingDefinition.Classification.folder ||
				data_.classification_ == ContextMenuSettingDefinition.Classification.sentence;
		}

		public ContextMenuSettingDefinition.Classification Classification
		{
			get { return data_.classification_; }
		}

		public ContextMenuSettingDefinition.SentenceType SentenceType
		{
			get { return data_.sentenceType_; }
		}

		public string NameAttribute
		{
			get { return data_.nameAttribute_; }
		}

		public string ValueAttribute
		{
			get { return data_.valueAttribute_; }
		}

		public string LatterAttribute
		{
			get { return data_.latterAttribute_; }
		}

		public string DisplayString
		{
			get { return data_.DisplayString; }
		}

		public string DisplayValue
		{
			get { return data_.DisplayValue; }
		}

		/// <summary>
		/// 属性を書き換える。表示(Text・画像)は Update() で反映する。
		/// </summary>
		public void EditAttribute(ContextMenuSettingDefinition.SentenceType sentenceType, string name, string value, string latter)
		{
			// Classification is not changed here, so a folder stays a folder and a sentence stays
			// a sentence.
			data_.sentenceType_ = sentenceType;
			data_.nameAttribute_ = name;
			data_.valueAttribute_ = value;
			data_.latterAttribute_ = latter;
		}

		/// <summary>
		/// データから表示文字列と画像を設定し直す。
		/// </summary>
		public void Update()
		{
			Text = data_.DisplayString;
			// The enum value is used as an index into the tree view's image list, so the enum
			// order and the image order must match.
			ImageIndex = (int)data_.ImageItem;
			// Without this, a selected node would show the tree's default selected image instead
			// of its own icon.
			SelectedImageIndex = ImageIndex;
		}

		/// <summary>
		/// 子ノードも含めて複製する。
		/// </summary>
		public override object Clone()
		{
			// TreeNode.Clone is virtual, so child.Clone below calls this override for nodes of
			// this type, and the copy recurses to any depth.
			TemplateSettingTreeNode node = new TemplateSettingTreeNode((TemplateSettingTreeNodeData)data_.Clone());
			foreach (TreeNode child in Nodes)
			{
				node.Nodes.Add((TreeNode)child.Clone());
			}
			return node;
		}
	}
}
