/*
 * History list that keeps newest entries first. It inherits the item cap, removal hook and stream
 * format from LimitedListBox and passes Read and Save straight to the base helpers.
 */
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using CaLib.User;

namespace ClipClop.View
{
	/// <summary>
	/// クリップボード履歴のリストボックスです。新しいものが先頭に来ます。
	/// </summary>
	public class ClipboardListBox : LimitedListBox
	{
		/// <summary>
		/// 文字列を先頭に挿入します。空の文字列は記録しません。
		/// </summary>
		public void InsertHead( string text )
		{
			// Blocks null and empty text; text that is only whitespace is still recorded.
			if( string.IsNullOrEmpty( text ) )
			{
				return;
			}
			// This is an overload, not an override, so base code that calls InsertHead with an
			// object, such as ReadTexts, skips this check.
			base.InsertHead( text );
		}

		/// <summary>
		/// 末尾(最も古い)の履歴を削除します。
		/// </summary>
		public void RemoveLast()
		{
			if( Items.Count < 1 )
			{
				return;
			}
			// The last index holds the oldest entry; going through RemoveItemAt fires
			// OnRemoveItem.
			RemoveItemAt( Items.Count - 1 );
		}

		/// <summary>
		/// 選択された履歴をリストから外してクリップボードに置きます。
		/// クリップボードの監視によって、その文字列が先頭に戻ります。
		/// </summary>
		/// <param name="removeNewLines">trueなら改行を削除してから置く</param>
		public void MoveHead( bool removeNewLines )
		{
			if( SelectedIndex < 0 )
			{
				return;
			}
			string text = SelectedItem.ToString();
			if( removeNewLines )
			{
				text = text.Replace( "\r", "" ).Replace( "\n", "" );
			}
			// Calls Items.RemoveAt directly, so OnRemoveItem is not raised for this removal,
			// unlike RemoveItemAt.
			Items.RemoveAt( SelectedIndex );
			try
			{
				ClipboardAdapter.SetDataObject( text, true );
			}
			catch( ExternalException )
			{
				// クリップボードを他のプロセスが使用中。
			}
		}

		/// <summary>
		/// 履歴ファイルを読み込みます。ファイルがなければなにもしません。
		/// </summary>
		public void Read( string path )
		{
			ReadTexts( path );
		}

		/// <summary>
		/// 履歴を書き込みます。
		/// </summary>
		public void Save( Stream stream )
		{
			SaveTexts( stream );
		}
	}
}
