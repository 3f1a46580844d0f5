/*
 * Declares the user32 imports and constants used for the clipboard viewer chain, hotkeys and the
 * foreground window.
 */
using System;
using System.Runtime.InteropServices;

namespace WinApi
{
	/// <summary>
	/// user32.dll の宣言です。
	/// </summary>
	public static class User32
	{
		/// <summary>ウィンドウメッセージ</summary>
		public enum Message
		{
			/// <summary>
			/// Values must equal the Win32 message numbers, since they are compared directly with
			/// Message.Msg.
			/// </summary>
			WM_ACTIVATE = 0x0006,
			WM_DRAWCLIPBOARD = 0x0308,
			WM_CHANGECBCHAIN = 0x030D,
			WM_HOTKEY = 0x0312,
			WM_PASTE = 0x0302,
		}

		/// <summary>RegisterHotKey の修飾キー</summary>
		[Flags]
		public enum MOD_KEY
		{
			/// <summary>
			/// Flags are combined with | for RegisterHotKey's modifiers argument; Hotkey builds
			/// them from the Keys modifier bits.
			/// </summary>
			ALT = 0x0001,
			CONTROL = 0x0002,
			SHIFT = 0x0004,
		}

		[DllImport("user32.dll")]
		public static extern bool SetForegroundWindow(IntPtr hWnd);

		[DllImport("user32.dll")]
		public static extern IntPtr GetForegroundWindow();

		/// <summary>
		/// Used to forward clipboard chain messages with their parameters unchanged.
		/// </summary>
		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		public static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

		[DllImport("user32.dll")]
		public static extern bool RegisterHotKey(IntPtr hWnd, int id, int modifiers, int key);

		[DllImport("user32.dll")]
		public static extern bool UnregisterHotKey(IntPtr hWnd, int id);

		[DllImport("user32.dll")]
		public static extern IntPtr SetClipboardViewer(IntPtr hWndNewViewer);

		[DllImport("user32.dll")]
		public static extern bool ChangeClipboardChain(IntPtr hWndRemove, IntPtr hWndNewNext);
	}
}
