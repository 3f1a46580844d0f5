/*
 * Loads a menu definition through a reader chosen by file format and keeps the resulting document.
 * It skips the load when the same path is asked for again with an unchanged write time and a
 * document that is not still enciphered. The last path and write time are updated only after the
 * reader returns, so a read that throws leaves the previous document and cache key in place.
 */
using System;
using System.IO;
using System.Xml;

namespace ClipClop.User
{
	/// <summary>
	/// 定型文定義ファイルを読み込み、ポップアップメニューの元になるドキュメントを保持します。
	/// </summary>
	public class ContextMenuSettingManager
	{
		/// <summary>定義ファイルの形式</summary>
		public enum FileType
		{
			/// <summary>XML(ツリー形式)</summary>
			TreeXml,
			/// <summary>QTClipの配置ファイル</summary>
			QtClip,
		}

		/// <summary>
		/// Compared by exact string, so the same file reached through a differently written path is
		/// read again.
		/// </summary>
		private string lastPath_;
		private DateTime lastWriteTime_;

		/// <summary>読み込んだドキュメント</summary>
		public XmlCipheredDocument Document { get; set; }

		/// <summary>ドキュメントのルートノード。未読込ならnull。</summary>
		public XmlNode RootNode
		{
			get { return Document == null ? null : Document.GetRoot(); }
		}

		/// <summary>
		/// 定義ファイルを読み込みます。前回読み込んでから変わっていなければ読み込みません。
		/// </summary>
		/// <returns>読み込んだらtrue</returns>
		/// <exception cref="CaLib.User.FundamentalException">読み込みに失敗した時</exception>
		public bool Read(string path, FileType type)
		{
			// 同じファイルが更新されておらず、復号済み(または平文)ならば読み直さない
			DateTime writeTime = File.GetLastWriteTime(path);
			// A document whose status is still ciphered is read again even when path and time
			// match.
			if (Document != null && path == lastPath_ && writeTime == lastWriteTime_ &&
				Document.Status != XmlCipheredDocument.CipheringStatus.ciphered)
			{
				return false;
			}

			IContextMenuReader reader;
			// Any value other than TreeXml, not just QtClip, selects the second reader.
			if (type == FileType.TreeXml)
				reader = new XmlContextMenuReader();
			else
				reader = new QtClipContextMenuReader();
			// Exceptions pass straight out of Read, before Document is replaced.
			reader.Read(path);

			Document = reader.GetDocument();
			lastPath_ = path;
			lastWriteTime_ = writeTime;
			return true;
		}
	}
}
