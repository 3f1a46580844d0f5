/*
 * Fixed names that tie the definition XML to the code. These are the element and root names, the
 * type-attribute values and the root attribute names, together with where the schema lives and the
 * version text the program writes. The enum member names are themselves the XML names, so renaming
 * a member changes the text it stands for.
 */
using System;
using System.IO;

namespace ClipClop.User
{
	/// <summary>
	/// 定型文定義ファイル(XML)の要素名・属性名・種別の定義です。
	/// </summary>
	public static class ContextMenuSettingDefinition
	{
		/// <summary>定型文の要素名(Classification.sentence と同じ名前)</summary>
		public const string Sentence_ = "sentence";
		/// <summary>フォルダの要素名(Classification.folder と同じ名前)</summary>
		public const string Folder_ = "folder";
		/// <summary>ルートの要素名(ドキュメントのルートはMenuタグ)</summary>
		public const string Root_ = "Menu";

		/// <summary>要素の分類。要素名はこの名前で作られます。</summary>
		public enum Classification
		{
			/// <summary>
			/// The spelling must stay identical to Sentence_, and folder to Folder_, since both
			/// describe the same element names.
			/// </summary>
			sentence,
			folder,
			separator,
			root,
		}

		/// <summary>定型文の種類(type属性の値)</summary>
		public enum SentenceType
		{
			non,
			template,
			execute,
			editfile,
			clipboardhistory,
			complex,
		}

		/// <summary>ルート要素の属性名</summary>
		public enum RootAttribute
		{
			magicnumber,
			version,
			encryption,
		}

		/// <summary>
		/// プログラムと一緒に配置されるスキーマファイルのパスを返します。
		/// </summary>
		public static string GetXsdFilePath()
		{
			// BaseDirectory is the program's own folder, so the schema is found beside the
			// executable whatever the current directory is.
			return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ContextMenuSetting.xsd");
		}

		/// <summary>
		/// このプログラムが書くファイルのバージョン(16進数)を返します。
		/// </summary>
		public static string GetCurrentVersion()
		{
			return "10000";
		}
	}
}
