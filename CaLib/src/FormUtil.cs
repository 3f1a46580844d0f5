/*
 * Helpers for the foreground window handle and for saving and restoring a form's bounds as
 * comma-separated text.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using WinApi;

namespace CaLib.User
{
	/// <summary>
	/// フォームに関する便利関数です。
	/// </summary>
	public static class FormUtil
	{
		/// <summary>
		/// 前面にあるウィンドウのハンドルを返します。
		/// </summary>
		public static IntPtr GetActiveWindow()
		{
			return User32.GetForegroundWindow();
		}

		/// <summary>
		/// フォームの位置と大きさを "X,Y,幅,高さ" の文字列にします。最小化・最大化中は通常時の値を使います。
		/// </summary>
		public static string GeometryToString(Form form)
		{
			Rectangle r = form.WindowState == FormWindowState.Normal ? form.Bounds : form.RestoreBounds;
			// Example: a form at (100,50) sized 640×480 gives "100,50,640,480".
			return string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", r.X, r.Y, r.Width, r.Height);
		}

		/// <summary>
		/// GeometryToString の文字列をフォームに戻します。空文字列ならフォームはそのままです。
		/// </summary>
		public static void GeometryFromString(string geometry, Form form)
		{
			if (string.IsNullOrEmpty(geometry)) return;

			// The string needs at least four integer parts; fewer throws IndexOutOfRangeException,
			// and a part that is not a number throws FormatException.
			string[] v = geometry.Split(',');
			// Manual start position stops the form's StartPosition from moving it when it is
			// shown.
			form.StartPosition = FormStartPosition.Manual;
			form.Bounds = new Rectangle(int.Parse(v[0], CultureInfo.InvariantCulture), int.Parse(v[1], CultureInfo.InvariantCulture),
				int.Parse(v[2], CultureInfo.InvariantCulture), int.Parse(v[3], CultureInfo.InvariantCulture));
		}
	}
}
