/*
 * List box of kept strings built on LimitedListBox. Register puts text at the head, Read and Save
 * hand a path or stream to the base class, and a double-click copies the selected item to the
 * clipboard.
 */
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using CaLib.User;

namespace ClipClop.View
{
	/// <summary>
	/// 文字列を取っておくバッファーのリストボックスです。ダブルクリックでクリップボードに置きます。
	/// </summary>
	public class TextKeepListBox : LimitedListBox
	{
		/// <summary>
		/// コンストラクタです。
		/// </summary>
		public TextKeepListBox()
		{
			MouseDoubleClick += new MouseEventHandler( TextKeepListBox_MouseDoubleClick );
		}

		/// <summary>
		/// 文字列を先頭に登録します。
		/// </summary>
		public void Register( string text )
		{
			InsertHead( text );
		}

		/// <summary>
		/// バッファーファイルを読み込みます。ファイルがなければなにもしません。
		/// </summary>
		public void Read( string path )
		{
			ReadTexts( path );
		}

		/// <summary>
		/// バッファーを書き込みます。
		/// </summary>
		public void Save( Stream stream )
		{
			SaveTexts( stream );
		}

		private void TextKeepListBox_MouseDoubleClick( object sender, MouseEventArgs e )
		{
			// Nothing is copied when no item is selected.
			if( SelectedIndex < 0 )
			{
				return;
			}
			try
			{
				// The item's ToString text is what lands on the clipboard. When the clipboard is
				// busy, ExternalException is swallowed and the double-click simply does nothing.
				ClipboardAdapter.SetDataObject( SelectedItem.ToString(), true );
			}
			catch( ExternalException )
			{
				// クリップボードを他のプロセスが使用中。
			}
		}
	}
}
