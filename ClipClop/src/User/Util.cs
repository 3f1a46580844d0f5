/*
 * Static helpers used by the forms. They show message boxes titled with the product name, open a
 * file with the system's default handler, turn history text into a file name, and gzip one file
 * into another.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Windows.Forms;

namespace ClipClop.User
{
	/// <summary>
	/// メッセージ表示やファイル操作の小道具です。
	/// </summary>
	public static class Util
	{
		/// <summary>ファイル名にする文字数の上限</summary>
		private const int MAX_FILENAME_LENGTH_ = 32;
		/// <summary>ファイル名に使えない文字</summary>
		private const string INVALID_CHARS_ = "\\/:*?\"<>|";

		/// <summary>
		/// 文書を既定のアプリで開きます。Mono 6 の Process.Start は文書を既定のアプリに渡せないので、
		/// Windows 以外では xdg-open に渡します。
		/// </summary>
		public static void OpenDocument(string path)
		{
			if (Environment.OSVersion.Platform == PlatformID.Unix)
			{
				// The path is wrapped in quotes so a path containing spaces stays a single
				// argument.
				System.Diagnostics.Process.Start("xdg-open", "\"" + path + "\"");
			}
			else
			{
				System.Diagnostics.Process.Start(path);
			}
		}

		/// <summary>エラーを表示します。</summary>
		public static void ShowError(string message)
		{
			MessageBox.Show(message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
		}

		/// <summary>警告を表示します。</summary>
		public static void ShowWarn(string message)
		{
			MessageBox.Show(message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
		}

		/// <summary>確認を求めます。「はい」ならtrueを返します。</summary>
		public static bool Confirm(string message)
		{
			// Any result other than Yes, including closing the box, gives false.
			return MessageBox.Show(message, Application.ProductName, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
		}

		/// <summary>
		/// 履歴の文字列からファイル名を作ります。最初の行から使えない文字を除き、長さを切り詰めます。
		/// </summary>
		public static string MakeFileName(string text)
		{
			// Windowsでファイル名に使えない文字と制御文字を除く
			StringBuilder sb = new StringBuilder();
			// Only the first line after leading whitespace counts: "  abc\r\ndef" uses "abc".
			// Split on empty text still yields one empty element, so index 0 always exists.
			foreach (char c in text.TrimStart().Split('\r', '\n')[0])
			{
				if (!char.IsControl(c) && INVALID_CHARS_.IndexOf(c) < 0)
				{
					sb.Append(c);
				}
			}
			// Trimming comes after removal, so spaces left beside removed characters go too; "a:
			// b" becomes "a b". Truncation counts UTF-16 chars, so a 40-char line keeps its first
			// 32.
			string name = sb.ToString().Trim();
			if (name.Length > MAX_FILENAME_LENGTH_)
			{
				name = name.Substring(0, MAX_FILENAME_LENGTH_);
			}
			// Reached when nothing usable remains, for example text that is all whitespace or all
			// "?".
			if (name.Length == 0)
			{
				name = "無題";
			}
			return name + ".txt";
		}

		/// <summary>
		/// source をgzipで圧縮して destination に書き込みます。
		/// </summary>
		public static void Compress(string source, string destination)
		{
			// The destination is created or overwritten. The inner using ends first, and disposing
			// the GZipStream writes the gzip trailer and closes the file stream it wraps.
			using (FileStream input = File.OpenRead(source))
			using (GZipStream output = new GZipStream(File.Create(destination), CompressionMode.Compress))
			{
				input.CopyTo(output);
			}
		}
	}
}
