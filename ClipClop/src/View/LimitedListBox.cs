/*
 * List box capped at a maximum count. New items go in at index 0, and whenever the count exceeds
 * the cap the last items are dropped. Every removal through RemoveItemAt calls the OnRemoveItem
 * hook so subclasses can react. The texts can be written to a binary stream and read back in
 * display order.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace ClipClop.View
{
	/// <summary>
	/// 件数に上限のあるリストボックスです。先頭に追加し、上限を超えた古い要素は末尾から削除します。
	/// </summary>
	public class LimitedListBox : ListBox
	{
		/// <summary>
		/// int.MaxValue means no limit until SetMax is called.
		/// </summary>
		private int max_ = int.MaxValue;

		/// <summary>
		/// リストの先頭に挿入します。上限を超えた分は末尾から削除します。
		/// </summary>
		public virtual void InsertHead( object s )
		{
			Items.Insert( 0, s );
			// Trimming runs after the insert: with max 3 and [c,b,a], inserting d gives [d,c,b]
			// and removes a.
			RemoveOver();
		}

		/// <summary>
		/// リストの要素が削除された時に呼ばれます。
		/// </summary>
		public virtual void OnRemoveItem( object item, int index )
		{
		}

		/// <summary>
		/// 選択された要素を削除します。
		/// </summary>
		public void DeleteSelectedItem()
		{
			if( SelectedIndex < 0 )
			{
				return;
			}
			RemoveItemAt( SelectedIndex );
		}

		/// <summary>
		/// 全ての要素を削除します。
		/// </summary>
		public void Clear()
		{
			while( Items.Count > 0 )
			{
				// Removing from the end avoids shifting; each removal fires the hook with the
				// current last index.
				RemoveItemAt( Items.Count - 1 );
			}
		}

		/// <summary>
		/// 上限件数を設定します。超えている分は末尾から削除します。
		/// </summary>
		public void SetMax( int max )
		{
			max_ = max;
			// SetMax(0) empties the list through the hook.
			RemoveOver();
		}

		/// <summary>
		/// 指定位置の要素を削除して OnRemoveItem を呼びます。
		/// </summary>
		protected void RemoveItemAt( int index )
		{
			// The item is captured before removal so the hook receives it with its former index.
			object item = Items[index];
			Items.RemoveAt( index );
			OnRemoveItem( item, index );
		}

		private void RemoveOver()
		{
			while( Items.Count > max_ )
			{
				RemoveItemAt( Items.Count - 1 );
			}
		}

		/// <summary>
		/// 文字列の要素を先頭から順に書き込みます(件数と、UTF-8の長さ付き文字列)。
		/// </summary>
		protected void SaveTexts( Stream stream )
		{
			// Disposing the writer also closes the caller's stream. The layout is an Int32 count,
			// then each string as its UTF-8 byte length, 7-bit encoded, followed by the bytes.
			using( BinaryWriter writer = new BinaryWriter( stream, Encoding.UTF8 ) )
			{
				writer.Write( Items.Count );
				foreach( object o in Items )
				{
					writer.Write( o.ToString() );
				}
			}
		}

		/// <summary>
		/// SaveTexts で書いたファイルを読み、同じ順に並べます。ファイルがなければなにもしません。
		/// </summary>
		protected void ReadTexts( string path )
		{
			if( !File.Exists( path ) )
			{
				return;
			}
			List<string> texts = new List<string>();
			using( BinaryReader reader = new BinaryReader( File.OpenRead( path ), Encoding.UTF8 ) )
			{
				// Strings come back in saved order, head first.
				for( int n = reader.ReadInt32(); n > 0; n-- )
				{
					texts.Add( reader.ReadString() );
				}
			}
			// 古いものから先頭に挿入して、保存時の順序に戻す。
			for( int i = texts.Count - 1; i >= 0; i-- )
			{
				// Goes through InsertHead, so the cap applies: five saved texts with max 3 leave
				// the first three, because later inserts push the oldest out.
				InsertHead( texts[i] );
			}
		}
	}
}
