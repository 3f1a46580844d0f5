using System;
using System.ComponentModel;

namespace CaLib.User.PropertyGridUtil
{
	/// <summary>
	/// 説明文をリソースクラスから読む DescriptionAttribute です。
	/// </summary>
	[AttributeUsage(AttributeTargets.All)]
	public class DescriptionLocalizedAttribute : DescriptionAttribute
	{
		/// <param name="resources">厳密に型指定されたリソースクラス</param>
		/// <param name="key">文字列リソースの名前</param>
		public DescriptionLocalizedAttribute(Type resources, string key) : base(LocalizedText.Get(resources, key))
		{
		}
	}
}
