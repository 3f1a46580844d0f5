using System;

namespace CaLib.User.DynamicProperty
{
	/// <summary>
	/// 文字列との相互変換ができ、PropertyGrid に見せるプロパティを実行時に変えられるオブジェクトです。
	/// </summary>
	public interface IReversible
	{
		/// <summary>
		/// 文字列にします。
		/// </summary>
		string Encode();

		/// <summary>
		/// Encode の文字列から値を戻します。
		/// </summary>
		void Decode(string value);

		/// <summary>
		/// 型記述子が返すプロパティの一覧を書き換えます。
		/// </summary>
		void ModifyDynamicProperties(PropertyDescriptorList pdl);
	}
}
