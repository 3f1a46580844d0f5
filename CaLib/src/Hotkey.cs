/*
 * Registers system-wide hotkeys on one window and dispatches them. Register turns a Keys value
 * into modifier flags and a key code and stores the input under its id. The window must pass its
 * messages to OnKeyDown, which calls the handler for the WM_HOTKEY id, and Clear unregisters every
 * stored id.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using WinApi;

namespace CaLib.User
{
	/// <summary>
	/// ホットキーが押された時に呼ばれます。
	/// </summary>
	public delegate void HotkeyEventHandler();

	/// <summary>
	/// ウィンドウにシステム全体のホットキーを登録し、WM_HOTKEY を登録したハンドラへ渡します。
	/// </summary>
	public class Hotkey
	{
		/// <summary>
		/// 登録するキー(修飾キー込み)とハンドラの組です。
		/// </summary>
		public class Input
		{
			public Keys Key { get; private set; }

			public HotkeyEventHandler Handler { get; private set; }

			public Input(Keys key, HotkeyEventHandler handler)
			{
				Key = key;
				Handler = handler;
			}
		}

		private readonly IntPtr hwnd_;

		private readonly Dictionary<int, Input> inputs_ = new Dictionary<int, Input>();

		public Hotkey(IntPtr hwnd)
		{
			hwnd_ = hwnd;
		}

		/// <summary>
		/// id でホットキーを登録します。失敗したら false を返します。
		/// </summary>
		public bool Register(int id, Input input)
		{
			User32.MOD_KEY mod = 0;
			if ((input.Key & Keys.Control) == Keys.Control) mod |= User32.MOD_KEY.CONTROL;
			if ((input.Key & Keys.Shift) == Keys.Shift) mod |= User32.MOD_KEY.SHIFT;
			if ((input.Key & Keys.Alt) == Keys.Alt) mod |= User32.MOD_KEY.ALT;
			// Example: Ctrl+Alt+Z gives the modifiers CONTROL|ALT (0x3) and the key code Keys.Z,
			// with the modifier bits masked off by Keys.KeyCode.
			if (!User32.RegisterHotKey(hwnd_, id, (int)mod, (int)(input.Key & Keys.KeyCode)))
			{
				return false;
			}
			// Stored only on success; a repeated id replaces the earlier input.
			inputs_[id] = input;
			return true;
		}

		/// <summary>
		/// 登録したホットキーをすべて解除します。
		/// </summary>
		public void Clear()
		{
			foreach (int id in inputs_.Keys)
			{
				User32.UnregisterHotKey(hwnd_, id);
			}
			inputs_.Clear();
		}

		/// <summary>
		/// WM_HOTKEY なら、その id に登録したハンドラを呼びます。
		/// </summary>
		public void OnKeyDown(Message m)
		{
			if (m.Msg != (int)User32.Message.WM_HOTKEY) return;

			Input input;
			// WParam carries the id that was given to RegisterHotKey; unknown ids are ignored.
			if (inputs_.TryGetValue(m.WParam.ToInt32(), out input))
			{
				input.Handler();
			}
		}
	}
}
