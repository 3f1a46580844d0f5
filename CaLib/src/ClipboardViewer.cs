/*
 * Subclasses the owner form's window to join the clipboard viewer chain, raising
 * ClipboardNotifyHandler on each clipboard change and passing chain messages on to the next
 * viewer. It joins when the handle exists and again on each HandleCreated, and it leaves on
 * HandleDestroyed.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using WinApi;

namespace CaLib.User
{
	/// <summary>
	/// フォームのウィンドウをクリップボードビューアチェインに加え、変更のたびに内容を通知します。
	/// </summary>
	public class ClipboardViewer : NativeWindow
	{
		/// <summary>
		/// Next window in the chain; zero means there is nothing to forward to.
		/// </summary>
		private IntPtr nextViewer_ = IntPtr.Zero;

		/// <summary>
		/// クリップボードの内容が変わった時に発生します。Valid が false の間は発生しません。
		/// </summary>
		public event cbEventNotifyHandler ClipboardNotifyHandler;

		/// <summary>
		/// 取り込みが有効かどうか
		/// </summary>
		public bool Valid { get; set; }

		public ClipboardViewer(Form owner)
		{
			Valid = true;
			owner.HandleCreated += (sender, e) => Join(owner);
			owner.HandleDestroyed += (sender, e) => Leave();
			// A handle made before this constructor raises no HandleCreated, so join at once.
			if (owner.IsHandleCreated)
			{
				Join(owner);
			}
		}

		private void Join(Form owner)
		{
			AssignHandle(owner.Handle);
			nextViewer_ = User32.SetClipboardViewer(Handle);
		}

		private void Leave()
		{
			// Must run before ReleaseHandle, which clears Handle.
			User32.ChangeClipboardChain(Handle, nextViewer_);
			nextViewer_ = IntPtr.Zero;
			ReleaseHandle();
		}

		protected override void WndProc(ref Message m)
		{
			switch ((User32.Message)m.Msg)
			{
				case User32.Message.WM_DRAWCLIPBOARD:
					if (Valid && ClipboardNotifyHandler != null)
					{
						// 読めないクリップボード(他のプログラムが開いている、Mono が変換できない形式など)はこの通知だけ飛ばす
						ClipboardEventNotifyArgs args = null;
						try
						{
							args = new ClipboardEventNotifyArgs(Clipboard.GetDataObject());
						}
						catch (Exception ex)
						{
							Trace.WriteLine("ClipboardViewer: " + ex.Message);
						}
						if (args != null)
						{
							ClipboardNotifyHandler(this, args);
						}
					}
					// Forwards even when Valid is false or the read failed, so viewers after this
					// one are still told.
					if (nextViewer_ != IntPtr.Zero)
					{
						User32.SendMessage(nextViewer_, m.Msg, m.WParam, m.LParam);
					}
					break;

				case User32.Message.WM_CHANGECBCHAIN:
					// 外れるウィンドウが次のビューアなら付け替え、そうでなければ次へ渡す
					if (m.WParam == nextViewer_)
					{
						// WParam is the window leaving the chain and LParam is its successor.
						nextViewer_ = m.LParam;
					}
					else if (nextViewer_ != IntPtr.Zero)
					{
						User32.SendMessage(nextViewer_, m.Msg, m.WParam, m.LParam);
					}
					break;
			}
			// Every message still reaches the form's own procedure.
			base.WndProc(ref m);
		}
	}
}
