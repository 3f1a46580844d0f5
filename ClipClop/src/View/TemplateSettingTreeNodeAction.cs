using System;
using System.Windows.Forms;

namespace ClipClop.View
{
	/// <summary>
	/// TemplateSettingTreeNode 間の操作を表すクラスです。
	/// 必要になったら拡張してください。
	/// </summary>
	public class TemplateSettingTreeNodeAction
	{
		// 操作元のノード
		private readonly TemplateSettingTreeNode source_;
		// 操作先のノード
		private readonly TemplateSettingTreeNode target_;
		// ドロップエフェクト
		private readonly DragDropEffects effect_;

		/// <summary>
		/// ctor
		/// </summary>
		/// <param name="source">操作元のノード</param>
		/// <param name="target">操作先のノード</param>
		/// <param name="effect">ドロップエフェクト</param>
		public TemplateSettingTreeNodeAction(TemplateSettingTreeNode source, TemplateSettingTreeNode target, DragDropEffects effect)
		{
			this.source_ = source;
			this.target_ = target;
			this.effect_ = effect;

			// コンストラクタで逮捕！
			if (target == null) throw new Exception();
			if (target == source) throw new Exception();
		}

		/// <summary>
		///  ルートの移動であるかどうか
		/// </summary>
		public bool IsMoveRoot
		{
			get
			{
				// Copy or other effects always give false, even when the source is the root.
				if (this.effect_ != DragDropEffects.Move) return false;
				return this.source_.IsRoot();
			}
		}

		/// <summary>
		///  ルートの複製であるかどうか
		/// </summary>
		public bool IsCopyRoot
		{
			get
			{
				if (this.effect_ != DragDropEffects.Copy) return false;
				return this.source_.IsRoot();
			}
		}

		/// <summary>
		/// 降順かどうか(降順とは：操作先が操作元の子であること。)
		/// </summary>
		public bool IsDescendingOrder
		{
			get
			{
				// True when the target lies anywhere below the source, which would mean dropping a
				// node into its own subtree.
				return IsChildNode(this.source_, this.target_);
			}
		}

		/// <summary>
		/// target が source の子孫かどうか。
		/// </summary>
		/// <param name="source">祖先かどうかを判定する対象</param>
		/// <param name="target">子孫かどうかを判定する対象</param>
		/// <returns></returns>
		public static bool IsChildNode(TreeNode source, TreeNode target)
		{
			// Walks up from target through its parents; reaching a null parent ends the search
			// with false.
			if (target.Parent == source) return true;
			if (target.Parent == null) return false;
			return IsChildNode(source, target.Parent);
		}
	}
}
