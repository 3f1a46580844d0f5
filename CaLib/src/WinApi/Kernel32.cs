/*
 * Declares one kernel32 import, SearchPath, which fills a buffer sized by the caller with the path
 * of a found file.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace WinApi
{
	/// <summary>
	/// kernel32.dll の宣言です。
	/// </summary>
	public static class Kernel32
	{
		[DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
		public static extern uint SearchPath(string path, string file, string ext, int size, StringBuilder buffer, out IntPtr filePart);
	}
}
