/*
 * Image helpers built around one table of five save formats: thumbnails, a save-dialog filter that
 * lists each format's extensions, and a lookup from an extension to an ImageFormat.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Text;

namespace CaLib.User
{
	/// <summary>
	/// 画像に関する便利関数です。
	/// </summary>
	public static class ImageUtil
	{
		// 保存できる画像形式と拡張子(先頭が既定の拡張子)
		private static readonly Tuple<string, ImageFormat, string[]>[] formats_ = new Tuple<string, ImageFormat, string[]>[]
		{
			Tuple.Create("PNG", ImageFormat.Png, new string[] { ".png" }),
			Tuple.Create("JPEG", ImageFormat.Jpeg, new string[] { ".jpg", ".jpeg", ".jpe" }),
			Tuple.Create("BMP", ImageFormat.Bmp, new string[] { ".bmp" }),
			Tuple.Create("GIF", ImageFormat.Gif, new string[] { ".gif" }),
			Tuple.Create("TIFF", ImageFormat.Tiff, new string[] { ".tif", ".tiff" }),
		};

		/// <summary>
		/// 縦横比を保って maxWidth × maxHeight に収めた縮小画像を、周りに margin の余白を付けて作ります。
		/// 元画像より大きくはしません。
		/// </summary>
		public static Image CreateThumbnail(Image image, int maxWidth, int maxHeight, int margin)
		{
			// Scale is capped at 1, so images already inside the box keep their size. Example:
			// 800×600 into 200×200 with margin 4 gives scale 0.25, so a 200×150 image is drawn on
			// a 208×158 bitmap.
			double scale = Math.Min(1.0, Math.Min((double)maxWidth / image.Width, (double)maxHeight / image.Height));
			// Truncation could reach zero for very thin images, so each side is at least one
			// pixel.
			int w = Math.Max(1, (int)(image.Width * scale));
			int h = Math.Max(1, (int)(image.Height * scale));
			Bitmap thumbnail = new Bitmap(w + margin * 2, h + margin * 2);
			using (Graphics g = Graphics.FromImage(thumbnail))
			{
				g.InterpolationMode = InterpolationMode.HighQualityBicubic;
				g.DrawImage(image, margin, margin, w, h);
			}
			return thumbnail;
		}

		/// <summary>
		/// 保存ダイアログ用のフィルタ文字列を返します。
		/// </summary>
		public static string GetFilter()
		{
			StringBuilder sb = new StringBuilder();
			foreach (var f in formats_)
			{
				// Example: JPEG becomes "JPEG ファイル (*.jpg;*.jpeg;*.jpe)|*.jpg;*.jpeg;*.jpe", and
				// the entries are joined by '|'.
				string patterns = "*" + string.Join(";*", f.Item3);
				if (sb.Length > 0) sb.Append('|');
				sb.AppendFormat("{0} ファイル ({1})|{1}", f.Item1, patterns);
			}
			return sb.ToString();
		}

		/// <summary>
		/// 拡張子(".png" など)から画像形式を返します。知らない拡張子は ArgumentException です。
		/// </summary>
		public static ImageFormat FindImageFormat(string extension)
		{
			foreach (var f in formats_)
			{
				// Lower-casing lets ".PNG" match; the extension must include the dot, so "png"
				// throws.
				if (Array.IndexOf(f.Item3, extension.ToLowerInvariant()) >= 0) return f.Item2;
			}
			throw new ArgumentException(string.Format("対応していない画像形式です。({0})", extension));
		}
	}
}
