using System;
using System.Windows.Forms;

namespace CaLib.User
{
	/// <summary>
	/// クリップボードへの書き込みをまとめます。
	/// </summary>
	public static class ClipboardAdapter
	{
		/// <summary>
		/// データをクリップボードに置きます。copy が true ならアプリケーション終了後も残します。
		/// </summary>
		public static void SetDataObject(object data, bool copy)
		{
			Clipboard.SetDataObject(data, copy);
		}
	}
}
