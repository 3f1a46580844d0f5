/*
 * Sorts a clipboard data object into one of three kinds, checking file drop first, then text, then
 * bitmap, and fills only the field for that kind; the others stay null.
 */
using System;
using System.Collections.Specialized;
using System.Drawing;
using System.Windows.Forms;

namespace CaLib.User
{
	/// <summary>
	/// クリップボードの変更通知で渡す内容です。
	/// </summary>
	public class ClipboardEventNotifyArgs : EventArgs
	{
		/// <summary>
		/// 内容の大分類
		/// </summary>
		public enum MajorDivision
		{
			Text,
			FileDrioList,
			Image,
		}

		public IDataObject dataObject_;

		public MajorDivision division_;

		public string text_;

		public StringCollection fileDropList_;

		public Image image_;

		/// <summary>
		/// クリップボードの内容から分類を決めます。ファイル一覧、テキスト、画像の順に調べます。
		/// </summary>
		public ClipboardEventNotifyArgs(IDataObject data)
		{
			dataObject_ = data;
			// Text is the fallback, so a null object, or one with none of the three formats, ends
			// as Text with text_ null.
			division_ = MajorDivision.Text;
			if (data == null) return;

			if (data.GetDataPresent(DataFormats.FileDrop))
			{
				division_ = MajorDivision.FileDrioList;
				fileDropList_ = new StringCollection();
				object files = data.GetData(DataFormats.FileDrop);
				// FileDrop data may come as string[] or StringCollection; any other shape leaves
				// the list empty.
				if (files is string[])
				{
					fileDropList_.AddRange((string[])files);
				}
				else if (files is StringCollection)
				{
					foreach (string file in (StringCollection)files)
					{
						fileDropList_.Add(file);
					}
				}
			}
			else if (data.GetDataPresent(DataFormats.UnicodeText) || data.GetDataPresent(DataFormats.Text))
			{
				// UnicodeText wins when it yields a value; a result that is not a string becomes
				// null.
				text_ = (data.GetData(DataFormats.UnicodeText) ?? data.GetData(DataFormats.Text)) as string;
			}
			else if (data.GetDataPresent(DataFormats.Bitmap))
			{
				division_ = MajorDivision.Image;
				// The division stays Image even if the cast gives null.
				image_ = data.GetData(DataFormats.Bitmap) as Image;
			}
		}
	}

	/// <summary>
	/// クリップボードの変更を受け取ります。
	/// </summary>
	public delegate void cbEventNotifyHandler(object sender, ClipboardEventNotifyArgs args);
}
