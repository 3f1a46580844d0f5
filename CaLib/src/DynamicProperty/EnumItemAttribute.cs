using System;

namespace CaLib.User.DynamicProperty
{
	/// <summary>
	/// EnumEditorUI での列挙値の見せ方を指定します。
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public class EnumItemAttribute : Attribute
	{
		/// <summary>
		/// 一覧に出すかどうか(既定 true)
		/// </summary>
		public bool Browsable { get; set; } = true;

		/// <summary>
		/// 選んだ時に出す説明文
		/// </summary>
		public string Description { get; set; }
	}
}
